/*
 * Exposes branch-user lookup and hotel cancellation record operations. Each takes an XML request
 * string, reads named child elements out of it and passes their text to one stored procedure per
 * method, over a new connection built from strConnectionString. Write methods answer with a small
 * XML string whose Status depends on the procedure's return count being -1; read methods either
 * format rows into repeated XML elements or hand back the raw DataTable or DataSet. The two
 * methods returning data objects turn any error into a FaultException carrying an Exception/Error
 * fragment, while the string-returning methods return that same fragment instead of throwing. The
 * methods share only the connection string, so no call order is required.
 */
using System;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Web;
using System.Xml.Linq;
using System.Data;
using SELNOLOR.Interface.Basic;
using SELNOLOR.Domain.Basic.DAL;
using System.ServiceModel;
using System.ServiceModel.Activation;

namespace SELNOLOR.Domain.Basic
{
    public partial class SELNOLORServiceImpl : IB2BTMPService
    {
        /// <summary>
        /// (HB2B)  Retrive branch user details by passing user Id
        /// </summary>
        /// <param name="xmlRequest"></param>
        /// <returns></returns>
        public DataTable GetBranchUserDetails(string xmlRequest)
        {
            // Failures are written to this builder and reach the caller as a fault, so an empty
            // table means no users or no result set.
            StringBuilder stbError = new StringBuilder("");
            // Starts as an empty table, so a procedure that yields no result set still gives the
            // caller a non-null table with no rows.
            DataTable dtUserDetail = new DataTable();
            // Every parameter below is read the same way. The first element with that name
            // directly under any UserDetails element is serialized and reparsed as its own
            // document, and its Value is taken: the concatenated text of the element and all its
            // descendants. If any of the seven elements is absent, First throws
            // InvalidOperationException and the catch turns it into a fault, so a request must
            // carry all seven even when some are blank. All values are passed as strings.
            try
            {
                // Any malformed request throws here and is caught below, which yields the fault.
                XDocument xDoc = XDocument.Parse(xmlRequest);
                //To pass connection string
                DataSet ds = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "B2B_GetBranchUser",
                    new SqlParameter("@AgencyID", XDocument.Parse(xDoc.Descendants("UserDetails").Elements("AgencyID")
                                                .First().ToString()).Descendants("AgencyID").First().Value),
                    new SqlParameter("@BranchID", XDocument.Parse(xDoc.Descendants("UserDetails").Elements("BranchID")
                                                .First().ToString()).Descendants("BranchID").First().Value),
                    new SqlParameter("@AgencyAdminID", XDocument.Parse(xDoc.Descendants("UserDetails").Elements("AgencyAdminID")
                                                .First().ToString()).Descendants("AgencyAdminID").First().Value),
                     new SqlParameter("@BranchManagerID", XDocument.Parse(xDoc.Descendants("UserDetails").Elements("BranchManagerID")
                                                .First().ToString()).Descendants("BranchManagerID").First().Value),
                    new SqlParameter("@BranchSupervisorID", XDocument.Parse(xDoc.Descendants("UserDetails").Elements("BranchSupervisorID")
                                                .First().ToString()).Descendants("BranchSupervisorID").First().Value),
                    new SqlParameter("@Opt", XDocument.Parse(xDoc.Descendants("UserDetails").Elements("Opt")
                                                .First().ToString()).Descendants("Opt").First().Value),
                    new SqlParameter("@UserID", XDocument.Parse(xDoc.Descendants("UserDetails").Elements("UserID")
                                                .First().ToString()).Descendants("UserID").First().Value));
                // Only the first result set is returned; any further tables the procedure produces
                // are ignored.
                if (ds.Tables.Count >= 1)
                    dtUserDetail = ds.Tables[0];
                else
                {
                    stbError.Append("<Exception>");
                    stbError.Append("<NoOfRecord>" + dtUserDetail.Rows.Count.ToString() + "</NoOfRecord>");
                    stbError.Append("</Exception>");
                }
            }
            catch (Exception ex)
            {
                // The exception message is placed between the Error tags, and the whole fragment
                // becomes the FaultException reason, so callers see a service fault rather than a
                // returned value.
                stbError.Append("<Exception>");
                stbError.Append("<Error>" + ex.Message.ToString() + "</Error>");
                stbError.Append("</Exception>");
                throw new FaultException(stbError.ToString());
            }
            // Reached only without an exception; the table is either the procedure's first result
            // set or the empty table created above.
            return dtUserDetail;
        }

        #region Cancellation

        /// <summary>
        /// To insert cancellation policy details
        /// </summary>
        /// <param name="xmlRequest"></param>
        /// <returns></returns>
        public string InsertCancellationDetails(string xmlRequest)
        {
            // Holds either the Status response or the Exception fragment, and whatever it holds is
            // the method's return value.
            StringBuilder stbError = new StringBuilder("");
            try
            {
                // A request that is not well-formed XML throws here and comes back as an Error
                // element rather than a fault.
                XDocument xDoc = XDocument.Parse(xmlRequest);
                // Twelve elements under CancellationDetails are read with the same
                // first-match-and-reparse pattern. RoomDetailsID is the only one converted, via
                // int.Parse, so a value such as "12a", or one above Int32.MaxValue, throws before
                // the procedure runs. The amount, deadline and policy fields are passed as raw
                // text, leaving any conversion to the stored procedure.
                int result = SqlHelper.ExecuteNonQuery(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "B2B_InsertHotelCancellationDetails",
                    new SqlParameter("@BRN", XDocument.Parse(xDoc.Descendants("CancellationDetails").Elements("BRN")
                                                .First().ToString()).Descendants("BRN").First().Value),
                     new SqlParameter("@BRN_ID", XDocument.Parse(xDoc.Descendants("CancellationDetails").Elements("BRN_ID")
                                                .First().ToString()).Descendants("BRN_ID").First().Value),
                    new SqlParameter("@HotelCode", XDocument.Parse(xDoc.Descendants("CancellationDetails").Elements("HotelCode")
                                                .First().ToString()).Descendants("HotelCode").First().Value),
                      new SqlParameter("@RoomDetailsID", int.Parse(XDocument.Parse(xDoc.Descendants("CancellationDetails").Elements("RoomDetailsID")
                                                .First().ToString()).Descendants("RoomDetailsID").First().Value)),
                     new SqlParameter("@CancelPolicy", XDocument.Parse(xDoc.Descendants("CancellationDetails").Elements("CancelPolicy")
                                                .First().ToString()).Descendants("CancelPolicy").First().Value),
                      new SqlParameter("@TMCancelPolicy", XDocument.Parse(xDoc.Descendants("CancellationDetails").Elements("TMCancelPolicy")
                                                .First().ToString()).Descendants("TMCancelPolicy").First().Value),
                        new SqlParameter("@CancellationDeadline", XDocument.Parse(xDoc.Descendants("CancellationDetails").Elements("CancellationDeadline")
                                                .First().ToString()).Descendants("CancellationDeadline").First().Value),
                     new SqlParameter("@BookingCurrency", XDocument.Parse(xDoc.Descendants("CancellationDetails").Elements("BookingCurrency")
                                                .First().ToString()).Descendants("BookingCurrency").First().Value),
                     new SqlParameter("@NightRateTotal", XDocument.Parse(xDoc.Descendants("CancellationDetails").Elements("NightRateTotal")
                                                .First().ToString()).Descendants("NightRateTotal").First().Value),
                     new SqlParameter("@SurchargeTotal", XDocument.Parse(xDoc.Descendants("CancellationDetails").Elements("SurchargeTotal")
                                                .First().ToString()).Descendants("SurchargeTotal").First().Value),
                      new SqlParameter("@OtherAmount", XDocument.Parse(xDoc.Descendants("CancellationDetails").Elements("OtherAmount")
                                                .First().ToString()).Descendants("OtherAmount").First().Value),
                      new SqlParameter("@CancellationAmount", XDocument.Parse(xDoc.Descendants("CancellationDetails").Elements("CancellationAmount")
                                                .First().ToString()).Descendants("CancellationAmount").First().Value));

                // The wrapper element is opened only after the procedure has returned, so an
                // exception leaves just the Exception fragment in the builder.
                stbError.Append("<InsertCancellationPolicyDetails>");
                // Only a return value of exactly -1 counts as success; a result of 0 or 1, for
                // example, produces the failed status.
                if (Convert.ToString(result) == "-1")
                {
                    stbError.Append("<Status>Submitted Successfully</Status>");
                }
                else
                {
                    stbError.Append("<Status>Submitted Failed</Status>");
                }
                stbError.Append("</InsertCancellationPolicyDetails>");
            }
            catch (Exception ex)
            {
                // Any failure (parsing, a missing element, the integer conversion or the database
                // call) ends up here and is returned as text instead of thrown.
                stbError.Append("<Exception>");
                stbError.Append("<Error>" + ex.Message.ToString() + "</Error>");
                stbError.Append("</Exception>");
            }
            return stbError.ToString();
        }


        /// <summary>
        /// Get cancellation policy Details for update
        /// </summary>
        /// <param name="xmlRequest"></param>
        /// <returns></returns>
        public string GetCancellationDetailsForUpdate(string xmlRequest)
        {
            StringBuilder stbError = new StringBuilder("");
            try
            {
                // BRN is parsed as a 64-bit int, as the update methods take it. A value that is not
                // a whole number in that range throws, which is reported as an Error element.
                DataSet ds = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "B2B_GetCancellationDetailsForUpdate",
                    new SqlParameter("@BRN", Int64.Parse(XDocument.Parse(XDocument.Parse(xmlRequest).Descendants("CancellationDetails").Elements("BRN")
                                                .First().ToString()).Descendants("BRN").First().Value)));

                DataTable dt = new DataTable();
                // If the procedure returns no result set, indexing Tables[0] throws and the catch
                // reports it as an Error element.
                dt = ds.Tables[0];

                // Each row becomes its own CancellationDetails element, appended side by side.
                // With two rows, the text holds two sibling elements and no single root element.
                if (dt.Rows.Count >= 1)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        stbError.Append("<CancellationDetails>");
                        // DBNull column values convert to an empty string, giving an empty
                        // element.
                        stbError.Append("<CancellationID>" + dr["CancellationID"].ToString() + "</CancellationID>");
                        stbError.Append("<BRN>" + dr["BRN"].ToString() + "</BRN>");
                        stbError.Append("<RoomNo>" + dr["RoomNo"].ToString() + "</RoomNo>");
                        stbError.Append("</CancellationDetails>");
                    }
                }
                else
                {
                    stbError.Append("<Exception>");
                    // This branch runs only when the table has no rows, so NoOfRecord is always 0
                    // here.
                    stbError.Append("<NoOfRecord>" + dt.Rows.Count.ToString() + "</NoOfRecord>");
                    stbError.Append("</Exception>");
                }
            }
            catch (Exception ex)
            {
                stbError.Append("<Exception>");
                stbError.Append("<Error>" + ex.Message.ToString() + "</Error>");
                stbError.Append("</Exception>");
            }
            // Returns the row elements, the zero-record Exception fragment or the Error fragment.
            return stbError.ToString();
        }


        /// <summary>
        /// Update cancellation details
        /// </summary>
        /// <param name="xmlRequest"></param>
        /// <returns></returns>
        public string UpdateCancellationDetails(string xmlRequest)
        {
            StringBuilder stbError = new StringBuilder("");
            try
            {
                // Parsed once and reused for all five lookups under UpdateCancellationDetails.
                XDocument xDoc = XDocument.Parse(xmlRequest);
                // CancellationID and BRN go through Int64.Parse, so a value such as "1.0" or one
                // containing letters throws before the procedure runs. BookingID,
                // ConfirmationNumber and PaymentMethod are passed as text. All five elements must
                // exist, or First throws and the Error fragment is returned.
                int result = SqlHelper.ExecuteNonQuery(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "B2B_UpdateCancellationDetails",
                    new SqlParameter("@CancellationID", Int64.Parse(XDocument.Parse(xDoc.Descendants("UpdateCancellationDetails").Elements("CancellationID")
                                                .First().ToString()).Descendants("CancellationID").First().Value)),
                    new SqlParameter("@BRN", Int64.Parse(XDocument.Parse(xDoc.Descendants("UpdateCancellationDetails").Elements("BRN")
                                               .First().ToString()).Descendants("BRN").First().Value)),
                     new SqlParameter("@BookingID", XDocument.Parse(xDoc.Descendants("UpdateCancellationDetails").Elements("BookingID")
                                               .First().ToString()).Descendants("BookingID").First().Value),
                    new SqlParameter("@ConfirmationNumber", XDocument.Parse(xDoc.Descendants("UpdateCancellationDetails").Elements("ConfirmationNumber")
                                                .First().ToString()).Descendants("ConfirmationNumber").First().Value),
                     new SqlParameter("@PaymentMethod", XDocument.Parse(xDoc.Descendants("UpdateCancellationDetails").Elements("PaymentMethod")
                                               .First().ToString()).Descendants("PaymentMethod").First().Value));
                stbError.Append("<UpdateCancellationDetails>");
                // As with the insert, only a result of exactly -1 yields the success status.
                if (Convert.ToString(result) == "-1")
                {
                    stbError.Append("<Status>Updated Successfully</Status>");
                }
                else
                {
                    stbError.Append("<Status>Updated Failed</Status>");
                }
                stbError.Append("</UpdateCancellationDetails>");
            }
            catch (Exception ex)
            {
                stbError.Append("<Exception>");
                stbError.Append("<Error>" + ex.Message.ToString() + "</Error>");
                stbError.Append("</Exception>");
            }
            return stbError.ToString();
        }

        /// <summary>
        /// Update cancellation details
        /// </summary>
        /// <param name="xmlRequest"></param>
        /// <returns></returns>
        public string UpdateCancellationDetailsForHB(string xmlRequest)
        {
            StringBuilder stbError = new StringBuilder("");
            try
            {
                XDocument xDoc = XDocument.Parse(xmlRequest);
                // Same shape as UpdateCancellationDetails, but it reads only BRN, BookingID and
                // ConfirmationNumber from an UpdateCancellationDetailsForHB element and calls a
                // separate procedure.
                int result = SqlHelper.ExecuteNonQuery(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "B2B_UpdateCancellationDetailsForHB",
                    new SqlParameter("@BRN", Int64.Parse(XDocument.Parse(xDoc.Descendants("UpdateCancellationDetailsForHB").Elements("BRN")
                                               .First().ToString()).Descendants("BRN").First().Value)),
                     new SqlParameter("@BookingID", XDocument.Parse(xDoc.Descendants("UpdateCancellationDetailsForHB").Elements("BookingID")
                                               .First().ToString()).Descendants("BookingID").First().Value),
                    new SqlParameter("@ConfirmationNumber", XDocument.Parse(xDoc.Descendants("UpdateCancellationDetailsForHB").Elements("ConfirmationNumber")
                                                .First().ToString()).Descendants("ConfirmationNumber").First().Value));
                stbError.Append("<UpdateCancellationDetailsForHB>");
                // Success again means the procedure returned exactly -1.
                if (Convert.ToString(result) == "-1")
                {
                    stbError.Append("<Status>Updated Successfully</Status>");
                }
                else
                {
                    stbError.Append("<Status>Updated Failed</Status>");
                }
                stbError.Append("</UpdateCancellationDetailsForHB>");
            }
            catch (Exception ex)
            {
                stbError.Append("<Exception>");
                stbError.Append("<Error>" + ex.Message.ToString() + "</Error>");
                stbError.Append("</Exception>");
            }
            return stbError.ToString();
        }

        /// <summary>
        /// Get Booking Details For Cancellation
        /// </summary>
        /// <param name="xmlRequest"></param>
        /// <returns></returns>
        public DataSet GetBookingDetailsForCancellation(string xmlRequest)
        {
            // Errors collected here reach the caller as a fault.
            StringBuilder stbError = new StringBuilder("");
            // Overwritten on success; on failure the method throws, so this empty set is never
            // what the caller receives.
            DataSet dsBooking = new DataSet();
            try
            {
                // BRN goes through the same 64-bit parse as the update lookup.
                dsBooking = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "B2B_GetBookingDetailsForCancellation",
                    new SqlParameter("@BRN", Int64.Parse(XDocument.Parse(XDocument.Parse(xmlRequest).Descendants("CancellationDetails").Elements("BRN")
                                                .First().ToString()).Descendants("BRN").First().Value)));
            }

            catch (Exception ex)
            {
                stbError.Append("<Exception>");
                stbError.Append("<Error>" + ex.Message.ToString() + "</Error>");
                stbError.Append("</Exception>");
                // A missing BRN, a non-numeric BRN or a database error all reach the caller as a
                // service fault rather than as an Error element in a return value.
                throw new FaultException(stbError.ToString());
            }
            return dsBooking;
        }

        /// <summary>
        /// Records a cancellation number against a booking. ConfirmationNumber, BRN and
        /// CancellationNumber are read from the first matching elements under CancellationDetails,
        /// BRN is converted to a 64-bit integer, and the procedure's return count decides the
        /// Status text.
        /// </summary>
        public string UpdateCancellationNumber(string xmlRequest)
        {
            StringBuilder stbError = new StringBuilder("");
            try
            {
                // The connection below is built from this local copy of the connection string.
                String strConnString = strConnectionString.ToString();
                XDocument xDoc = XDocument.Parse(xmlRequest);
                // All three lookups run before any database work, so a missing element stops the
                // method before a connection is created.
                XDocument xConfirmationNumber = XDocument.Parse(xDoc.Descendants("CancellationDetails").Elements("ConfirmationNumber").First().ToString());
                XDocument xBrn = XDocument.Parse(xDoc.Descendants("CancellationDetails").Elements("BRN").First().ToString());
                XDocument xCancellationNumber = XDocument.Parse(xDoc.Descendants("CancellationDetails").Elements("CancellationNumber").First().ToString());

                String ConfirmationNumber = xConfirmationNumber.Descendants("ConfirmationNumber").First().Value;
                // Int64.Parse allows only digits with an optional sign and surrounding spaces;
                // empty text or anything else throws and is returned as an Error element.
                Int64 BRN = Int64.Parse(xBrn.Descendants("BRN").First().Value);
                String CancellationNumber = xCancellationNumber.Descendants("CancellationNumber").First().Value;

                // BRN is passed as an Int64 value here, so SqlParameter infers a bigint parameter,
                // while the two numbers stay strings.
                int result = SqlHelper.ExecuteNonQuery(new SqlConnection(strConnString.ToString()), CommandType.StoredProcedure, "B2B_UpdateCancellationNumber",
                    new SqlParameter("@ConfirmationNumber", ConfirmationNumber),
                    new SqlParameter("@BRN", BRN),
                    new SqlParameter("@CancellationNumber", CancellationNumber));

                stbError.Append("<UpdateCancellationNumber>");
                // Only -1 counts as success, matching the other update methods.
                if (Convert.ToString(result) == "-1")
                {
                    stbError.Append("<Status>Updated Successfully</Status>");
                }
                else
                {
                    stbError.Append("<Status>Updated Failed</Status>");
                }
                stbError.Append("</UpdateCancellationNumber>");
            }
            catch (Exception ex)
            {
                // Errors come back inside the return value, not as a fault, so callers need to
                // check for an Exception root before reading Status.
                stbError.Append("<Exception>");
                stbError.Append("<Error>" + ex.Message.ToString() + "</Error>");
                stbError.Append("</Exception>");
            }
            return stbError.ToString();
        }


        #endregion
    }
}
