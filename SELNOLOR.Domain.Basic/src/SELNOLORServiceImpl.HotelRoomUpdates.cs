/*
 * Each public method turns an XML request string into one SQL Server stored-procedure call and
 * reports the outcome back. SqlHelper runs every call on a new SqlConnection built from the
 * class's strConnectionString. Request values are read by element name, with nothing checked
 * before the database call. The update and insert methods return an XML status string and catch
 * every failure into an <Exception><Error> fragment. The DataSet methods instead rethrow any
 * failure as a FaultException carrying that same fragment.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Xml.Linq;
using System.Web.Configuration;
using System.ServiceModel;
using SELNOLOR.Interface.Basic;
using SELNOLOR.Domain.Basic.DAL;

namespace SELNOLOR.Domain.Basic
{
    public partial class SELNOLORServiceImpl : IB2BTMPService
    {
        /// <summary>
        /// Returns the procedure's result sets unchanged. Any parse or database failure becomes a
        /// FaultException, so the caller never receives a partly filled DataSet.
        /// </summary>
        public System.Data.DataSet GetHotelBookingDetailsForAgency(string xmlRequest)
        {
            StringBuilder sbXML = new StringBuilder();
            DataSet dsHotelBookingDetailsForAgency = new DataSet();
            try
            {


                // Takes the first Id child of the first HotelBookingDetails element anywhere in
                // the request, re-parses it as its own document and reads its text. For example,
                // <HotelBookingDetails><Id>42</Id></HotelBookingDetails> gives 42. A missing
                // element makes First throw, and text that is not an integer makes int.Parse
                // throw; both reach the catch below.
                int Id = int.Parse(XDocument.Parse((XDocument.Parse(xmlRequest)).Descendants("HotelBookingDetails").Elements("Id").First().ToString()).Descendants("Id").First().Value);

                dsHotelBookingDetailsForAgency = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "B2B_GetHotelBookingDetailsforAgency",
                new SqlParameter("@Id", Id)
                );
            }
            catch (Exception ex)
            {

                // ex.Message is inserted as-is between the tags, and the fragment becomes the
                // fault reason text.
                sbXML.Append("<Exception>");
                sbXML.Append("<Error>" + ex.Message.ToString() + "</Error>");
                sbXML.Append("</Exception>");
                throw new FaultException(sbXML.ToString());
            }

            // Any failure has ended in the fault above, so this is the procedure's result.
            return dsHotelBookingDetailsForAgency;
        }

        /// <summary>
        /// Sends the first UpdateHotelRoomDetails element's nine children to the procedure. The
        /// reply is a small XML document whose Status reports success only for a return value of
        /// -1.
        /// </summary>
        public string UpdateHotelRoomDetails(string xmlRequest)
        {
            StringBuilder sbXML = new StringBuilder();
            try
            {
                // The request is parsed once here. Each parameter below then re-parses its own
                // child element, so its Value is that child's full text content.
                XDocument xdoc = XDocument.Parse(xmlRequest);

                // Every named child must exist, or First throws and the method returns the
                // Exception fragment. RoomNo, Count and BranchID must be integer text and Amount
                // must be decimal text in the current culture. The other values are passed as
                // strings for the procedure to convert.
                int iResult = SqlHelper.ExecuteNonQuery(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "B2B_UpdateHotelRoomDetails",
                new SqlParameter("@BRN", XDocument.Parse((xdoc.Descendants("UpdateHotelRoomDetails").Elements("BRN").First()).ToString()).Descendants("BRN").First().Value),
                new SqlParameter("@RoomNo", int.Parse(XDocument.Parse((xdoc.Descendants("UpdateHotelRoomDetails").Elements("RoomNo").First()).ToString()).Descendants("RoomNo").First().Value)),
                new SqlParameter("@BookingID", XDocument.Parse((xdoc.Descendants("UpdateHotelRoomDetails").Elements("BookingID").First()).ToString()).Descendants("BookingID").First().Value),
                new SqlParameter("@ConfirmationNumber", XDocument.Parse((xdoc.Descendants("UpdateHotelRoomDetails").Elements("ConfirmationNumber").First()).ToString()).Descendants("ConfirmationNumber").First().Value),
                  new SqlParameter("@PaymentMethod", XDocument.Parse((xdoc.Descendants("UpdateHotelRoomDetails").Elements("PaymentMethod").First()).ToString()).Descendants("PaymentMethod").First().Value),
                  new SqlParameter("@Status", XDocument.Parse((xdoc.Descendants("UpdateHotelRoomDetails").Elements("Status").First()).ToString()).Descendants("Status").First().Value),

                  new SqlParameter("@Count", Convert.ToInt32(XDocument.Parse((xdoc.Descendants("UpdateHotelRoomDetails").Elements("Count").First()).ToString()).Descendants("Count").First().Value)),
                  new SqlParameter("@BranchID", Convert.ToInt32(XDocument.Parse((xdoc.Descendants("UpdateHotelRoomDetails").Elements("BranchID").First()).ToString()).Descendants("BranchID").First().Value)),
                 new SqlParameter("@Amount", Convert.ToDecimal(XDocument.Parse((xdoc.Descendants("UpdateHotelRoomDetails").Elements("Amount").First()).ToString()).Descendants("Amount").First().Value))

                );

                // Built only after the procedure call returns, so a failed call never leaves a
                // half-written wrapper in the output.
                sbXML.Append("<UpdateHotelRoomDetails>");

                // ExecuteNonQuery returns -1 when the procedure reports no row count. A reported
                // count such as 1 affected row therefore produces "Updated Failed" even though the
                // procedure ran.
                if (Convert.ToString(iResult) == "-1")
                {
                    sbXML.Append("<Status>Updated Successfully</Status>");
                }
                else
                {
                    sbXML.Append("<Status>Updated Failed</Status>");
                }
                sbXML.Append("</UpdateHotelRoomDetails>");

            }
            catch (Exception ex)
            {

                // Reached with sbXML still empty, because every throwing step comes before the
                // first Append. The reply is then only the Exception element.
                sbXML.Append("<Exception>");
                sbXML.Append("<Error>" + ex.Message.ToString() + "</Error>");
                sbXML.Append("</Exception>");
            }

            return sbXML.ToString();

        }

        /// <summary>
        /// Updates cancellation details for one room from the first CancellationDetails element.
        /// All five values, including RoomNo and ROE, go to the procedure as strings, so any type
        /// conversion happens on the database side.
        /// </summary>
        public string UpdateHotelRoomCancellationDetails(string xmlRequest)
        {


            StringBuilder sbXML = new StringBuilder();
            try
            {
                XDocument xdoc = XDocument.Parse(xmlRequest);

                // A missing CancellationID, RoomNo, BRN, ROE or ModifiedUserId child makes First
                // throw before the procedure runs.
                int iResult = SqlHelper.ExecuteNonQuery(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "UpdateHTL_RoomCancellationDetails",
                new SqlParameter("@CancellationID", XDocument.Parse((xdoc.Descendants("CancellationDetails").Elements("CancellationID").First()).ToString()).Descendants("CancellationID").First().Value),
                new SqlParameter("@RoomNo", XDocument.Parse((xdoc.Descendants("CancellationDetails").Elements("RoomNo").First()).ToString()).Descendants("RoomNo").First().Value),
                new SqlParameter("@BRN", XDocument.Parse((xdoc.Descendants("CancellationDetails").Elements("BRN").First()).ToString()).Descendants("BRN").First().Value),
                new SqlParameter("@ROE", XDocument.Parse((xdoc.Descendants("CancellationDetails").Elements("ROE").First()).ToString()).Descendants("ROE").First().Value),
                new SqlParameter("@ModifiedUserId", XDocument.Parse((xdoc.Descendants("CancellationDetails").Elements("ModifiedUserId").First()).ToString()).Descendants("ModifiedUserId").First().Value)


                );

                sbXML.Append("<UpdateHotelRoomCancellationDetails>");

                // Success is reported only for -1, matching the other update methods.
                if (Convert.ToString(iResult) == "-1")
                {
                    sbXML.Append("<Status>Updated Successfully</Status>");
                }
                else
                {
                    sbXML.Append("<Status>Updated Failed</Status>");
                }
                sbXML.Append("</UpdateHotelRoomCancellationDetails>");

            }
            catch (Exception ex)
            {

                // Returns the message inside an Exception element instead of throwing, so callers
                // must check which root element came back.
                sbXML.Append("<Exception>");
                sbXML.Append("<Error>" + ex.Message.ToString() + "</Error>");
                sbXML.Append("</Exception>");
            }

            return sbXML.ToString();
        }

        /// <summary>
        /// Reads from an element with the same name as UpdateHotelRoomDetails, but needs
        /// RoomDetailsID and takes no Count, BranchID or Amount. A request that also carries
        /// RoomDetailsID can feed both methods, because extra children are ignored.
        /// </summary>
        public string UpdateHotelRoomDetailsForExpedia(string xmlRequest)
        {
            StringBuilder sbXML = new StringBuilder();
            try
            {
                XDocument xdoc = XDocument.Parse(xmlRequest);

                int iResult = SqlHelper.ExecuteNonQuery(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "B2B_UpdateHotelRoomDetailsForExpedia",
                new SqlParameter("@RoomDetailsID", XDocument.Parse((xdoc.Descendants("UpdateHotelRoomDetails").Elements("RoomDetailsID").First()).ToString()).Descendants("RoomDetailsID").First().Value),
                new SqlParameter("@BRN", XDocument.Parse((xdoc.Descendants("UpdateHotelRoomDetails").Elements("BRN").First()).ToString()).Descendants("BRN").First().Value),
                new SqlParameter("@RoomNo", int.Parse(XDocument.Parse((xdoc.Descendants("UpdateHotelRoomDetails").Elements("RoomNo").First()).ToString()).Descendants("RoomNo").First().Value)),
                new SqlParameter("@BookingID", XDocument.Parse((xdoc.Descendants("UpdateHotelRoomDetails").Elements("BookingID").First()).ToString()).Descendants("BookingID").First().Value),
                new SqlParameter("@ConfirmationNumber", XDocument.Parse((xdoc.Descendants("UpdateHotelRoomDetails").Elements("ConfirmationNumber").First()).ToString()).Descendants("ConfirmationNumber").First().Value),
                new SqlParameter("@PaymentMethod", XDocument.Parse((xdoc.Descendants("UpdateHotelRoomDetails").Elements("PaymentMethod").First()).ToString()).Descendants("PaymentMethod").First().Value),
                new SqlParameter("@Status", XDocument.Parse((xdoc.Descendants("UpdateHotelRoomDetails").Elements("Status").First()).ToString()).Descendants("Status").First().Value)

                );

                sbXML.Append("<UpdateHotelRoomDetailsForExpedia>");

                // Only -1 counts as success; see the note on the first update method.
                if (Convert.ToString(iResult) == "-1")
                {
                    sbXML.Append("<Status>Updated Successfully</Status>");
                }
                else
                {
                    sbXML.Append("<Status>Updated Failed</Status>");
                }
                sbXML.Append("</UpdateHotelRoomDetailsForExpedia>");

            }
            catch (Exception ex)
            {

                sbXML.Append("<Exception>");
                sbXML.Append("<Error>" + ex.Message.ToString() + "</Error>");
                sbXML.Append("</Exception>");
            }

            return sbXML.ToString();

        }

        /// <summary>
        /// Looks up conversion rows for a base and branch currency pair and renders each returned
        /// row as XML.
        /// </summary>
        public string CurrencyConvertion(string xmlRequest)
        {
            StringBuilder sbXML = new StringBuilder();
            try
            {
                XDocument xdoc = XDocument.Parse(xmlRequest);
                // Both currency codes are passed as strings taken from the first
                // CurrencyConvertion element.
                DataSet dsCurrencyConvertion = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "B2B_CurrencyConvertion",
                new SqlParameter("@BaseCurrency", XDocument.Parse((xdoc.Descendants("CurrencyConvertion").Elements("BaseCurrency").First()).ToString()).Descendants("BaseCurrency").First().Value),
                new SqlParameter("@BranchCurrency", XDocument.Parse((xdoc.Descendants("CurrencyConvertion").Elements("BranchCurrency").First()).ToString()).Descendants("BranchCurrency").First().Value)
                );

                DataTable dtCurrencyConvertion = new DataTable();
                // Only the first result set is used. If the procedure returns none, this indexing
                // throws and the catch produces the Exception fragment.
                dtCurrencyConvertion = dsCurrencyConvertion.Tables[0];

                if (dtCurrencyConvertion.Rows.Count >= 1)
                {

                    // Each row becomes its own CurrencyConvertion element with no enclosing root.
                    // Two rows give two sibling elements, so a caller parsing the reply as one XML
                    // document must wrap it first.
                    foreach (DataRow dr in dtCurrencyConvertion.Rows)
                    {
                        sbXML.Append("<CurrencyConvertion>");
                        sbXML.Append("<CurrencyID>" + dr["CurrencyID"].ToString() + "</CurrencyID>");
                        sbXML.Append("<BaseCurrency>" + dr["BaseCurrency"].ToString() + "</BaseCurrency>");
                        sbXML.Append("<BranchCurrency>" + dr["BranchCurrency"].ToString() + "</BranchCurrency>");
                        // Column values are written with ToString, so a database NULL appears as
                        // an empty element and numbers use the server's current culture.
                        sbXML.Append("<BranchCurrencyValue>" + dr["BranchCurrencyValue"].ToString() + "</BranchCurrencyValue>");
                        sbXML.Append("</CurrencyConvertion>");

                    }
                }
                else
                {
                    // An empty result set is reported with the same Exception root as errors, but
                    // with a NoOfRecord of 0 instead of an Error.
                    sbXML.Append("<Exception>");
                    sbXML.Append("<NoOfRecord>" + dtCurrencyConvertion.Rows.Count.ToString() + "</NoOfRecord>");
                    sbXML.Append("</Exception>");

                }



            }
            catch (Exception ex)
            {

                // Any parse, database or missing-column failure, such as an absent
                // BranchCurrencyValue column, lands here.
                sbXML.Append("<Exception>");
                sbXML.Append("<Error>" + ex.Message.ToString() + "</Error>");
                sbXML.Append("</Exception>");
            }

            return sbXML.ToString();

        }

        /// <summary>
        /// Takes no input and returns the procedure's result sets directly.
        /// </summary>
        public System.Data.DataSet GetCurrencyMasterDetails()
        {
            StringBuilder sbXML = new StringBuilder();
            DataSet dsCurrencyMasterDetails = new DataSet();
            try
            {
                dsCurrencyMasterDetails = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "B2B_GetCurrencyMasterDetails");



            }
            catch (Exception ex)
            {

                sbXML.Append("<Exception>");
                sbXML.Append("<Error>" + ex.Message.ToString() + "</Error>");
                sbXML.Append("</Exception>");
                // Failures are rethrown as a fault, as in the booking-details method, instead of
                // being returned as XML.
                throw new FaultException(sbXML.ToString());
            }

            return dsCurrencyMasterDetails;
        }

        /// <summary>
        /// Sends the first QuotationMaster element's nine children to the procedure as strings.
        /// CheckIn and QuotedDt are passed as plain text, so their date format is interpreted by
        /// the database.
        /// </summary>
        public string InsertQuotation(string xmlRequest)
        {
            StringBuilder sbXML = new StringBuilder();
            try
            {
                XDocument xdoc = XDocument.Parse(xmlRequest);

                int iResult = SqlHelper.ExecuteNonQuery(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "B2B_sp_Pms_Quotation",
                new SqlParameter("@UserID", XDocument.Parse((xdoc.Descendants("QuotationMaster").Elements("UserID").First()).ToString()).Descendants("UserID").First().Value),
                new SqlParameter("@EMailID", XDocument.Parse((xdoc.Descendants("QuotationMaster").Elements("EMailID").First()).ToString()).Descendants("EMailID").First().Value),
                new SqlParameter("@FirstName", XDocument.Parse((xdoc.Descendants("QuotationMaster").Elements("FirstName").First()).ToString()).Descendants("FirstName").First().Value),
                new SqlParameter("@CheckIn", XDocument.Parse((xdoc.Descendants("QuotationMaster").Elements("CheckIn").First()).ToString()).Descendants("CheckIn").First().Value),
                 new SqlParameter("@QuotedDt", XDocument.Parse((xdoc.Descendants("QuotationMaster").Elements("QuotedDt").First()).ToString()).Descendants("QuotedDt").First().Value),
                 new SqlParameter("@QuoteFileId", XDocument.Parse((xdoc.Descendants("QuotationMaster").Elements("QuoteFileId").First()).ToString()).Descendants("QuoteFileId").First().Value),
                 new SqlParameter("@City", XDocument.Parse((xdoc.Descendants("QuotationMaster").Elements("City").First()).ToString()).Descendants("City").First().Value),
                 new SqlParameter("@HotelName", XDocument.Parse((xdoc.Descendants("QuotationMaster").Elements("HotelName").First()).ToString()).Descendants("HotelName").First().Value),
                 new SqlParameter("@Status", XDocument.Parse((xdoc.Descendants("QuotationMaster").Elements("Status").First()).ToString()).Descendants("Status").First().Value)
                );

                sbXML.Append("<sp_Pms_Quotation>");

                // Uses the same -1 rule as the update methods, with "Submitted" wording and an
                // sp_Pms_Quotation root.
                if (Convert.ToString(iResult) == "-1")
                {
                    sbXML.Append("<Status>Submitted Successfully</Status>");
                }
                else
                {
                    sbXML.Append("<Status>Submitted Failed</Status>");
                }
                sbXML.Append("</sp_Pms_Quotation>");

            }
            catch (Exception ex)
            {

                sbXML.Append("<Exception>");
                sbXML.Append("<Error>" + ex.Message.ToString() + "</Error>");
                sbXML.Append("</Exception>");
            }

            return sbXML.ToString();

        }

        /// <summary>
        /// Returns the procedure's report rows for the filters in the first VendorReport element.
        /// Any failure is turned into a FaultException.
        /// </summary>
        public System.Data.DataSet GetVendorReportDetails(string xmlRequest)
        {
            StringBuilder sbXML = new StringBuilder();
            DataSet dsSupplierReport = new DataSet();
            try
            {
                XDocument xdoc = XDocument.Parse(xmlRequest);



                // Values are read straight from each child's Value without re-parsing. FromDate
                // and ToDate go through DateTime.Parse in the current culture, UserID and Status
                // must be integer text, and AgencyID, BranchID and VendorCode stay strings.
                dsSupplierReport = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "B2B_SupplierReportDetails",
                new SqlParameter("@FromDate", DateTime.Parse((xdoc.Descendants("VendorReport").Elements("FromDate").First()).Value)),
                new SqlParameter("@ToDate", DateTime.Parse((xdoc.Descendants("VendorReport").Elements("ToDate").First()).Value)),
                new SqlParameter("@AgencyID", (xdoc.Descendants("VendorReport").Elements("AgencyID").First()).Value),
                 new SqlParameter("@BranchID", (xdoc.Descendants("VendorReport").Elements("BranchID").First()).Value),
                 new SqlParameter("@UserID", int.Parse((xdoc.Descendants("VendorReport").Elements("UserID").First()).Value)),
                 new SqlParameter("@VendorCode", (xdoc.Descendants("VendorReport").Elements("VendorCode").First()).Value),
                  new SqlParameter("@Status", int.Parse((xdoc.Descendants("VendorReport").Elements("Status").First()).Value))
                );


            }
            catch (Exception ex)
            {

                // A bad date or number, or a missing child, ends here before any database call is
                // made.
                sbXML.Append("<Exception>");
                sbXML.Append("<Error>" + ex.Message.ToString() + "</Error>");
                sbXML.Append("</Exception>");
                throw new FaultException(sbXML.ToString());
            }

            // Reached only when the procedure call returned without throwing.
            return dsSupplierReport;

        }
    }




}
