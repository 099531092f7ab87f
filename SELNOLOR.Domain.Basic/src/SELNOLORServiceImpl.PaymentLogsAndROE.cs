/*
 * Exposes payment-log, refund-log, rate-of-exchange and report operations, each taking an XML
 * request string and handing named child elements of one wrapper element to a stored procedure
 * through SqlHelper. The only shared state is the strConnectionString field, and each call builds
 * its own new SqlConnection from it, so the methods can be called in any order. The insert, update
 * and lookup methods return small XML fragments and convert any exception into an Exception/Error
 * fragment rather than throwing. The two report methods return ADO.NET data and throw a
 * FaultException carrying that same fragment.
 */
using System;

using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.Text;
using System.Security;
using System.Net.Mail;



using System.Web;
using System.Data.SqlClient;
using System.Data.Common;
using System.Data;
using System.Xml.Linq;
using System.Security.Cryptography;
using SELNOLOR.Interface.Basic;
using SELNOLOR.Domain.Basic.DAL;

namespace SELNOLOR.Domain.Basic
{
    public partial class SELNOLORServiceImpl : IB2BTMPService
    {
        #region Common
        #region InsertPaymentLog
        /// <summary>
        /// Records one payment attempt. Nine elements are read from under PayLog, and any one that
        /// is missing stops the call before the database is touched. A missing element makes First
        /// throw InvalidOperationException, which the catch turns into an Exception fragment. Every
        /// value, Amount included, is passed as a string, so converting it to the column type is
        /// left to the parameter and the procedure.
        /// </summary>
        public string InsertPaymentLog(string xmlRequest)
        {
            StringBuilder strbuilder = new StringBuilder();
            try
            {
                string myConnection = strConnectionString.ToString();
                XDocument doc = XDocument.Parse(xmlRequest);
               
                // Each Elements(...).First() takes the first matching child of any PayLog element
                // in document order. It is serialised with ToString and parsed back into its own
                // XDocument, so the Descendants lookup below can only find that element or its own
                // children.
                XDocument BkID = XDocument.Parse(doc.Descendants("PayLog").Elements("BkID").First().ToString());
                XDocument OrderId = XDocument.Parse(doc.Descendants("PayLog").Elements("OrderId").First().ToString());
                XDocument PayID = XDocument.Parse(doc.Descendants("PayLog").Elements("PayID").First().ToString());
                XDocument Comment = XDocument.Parse(doc.Descendants("PayLog").Elements("Commentstr").First().ToString());
                XDocument Amount = XDocument.Parse(doc.Descendants("PayLog").Elements("Amount").First().ToString());
                XDocument Status = XDocument.Parse(doc.Descendants("PayLog").Elements("Status").First().ToString());
                XDocument ErrorMsg = XDocument.Parse(doc.Descendants("PayLog").Elements("ErrorMsg").First().ToString());
                XDocument UserID = XDocument.Parse(doc.Descendants("PayLog").Elements("UserID").First().ToString());
                XDocument Currency = XDocument.Parse(doc.Descendants("PayLog").Elements("Currency").First().ToString());

                // Value joins all descendant text of the element. An empty element such as an
                // empty BkID therefore yields an empty string, not null, and that string is still
                // sent to the procedure.
                string _BkID = BkID.Descendants("BkID").First().Value;
                string _OrderId = OrderId.Descendants("OrderId").First().Value;
                string _PayID = PayID.Descendants("PayID").First().Value;
                string _Comment = Comment.Descendants("Commentstr").First().Value;
                string _Amount = Amount.Descendants("Amount").First().Value;
                string _Status = Status.Descendants("Status").First().Value;
                string _ErrorMsg = ErrorMsg.Descendants("ErrorMsg").First().Value;
                string _UserID = UserID.Descendants("UserID").First().Value;
                string _Currency = Currency.Descendants("Currency").First().Value;

                // The XML and parameter names differ in two places: BkID is bound to @BkingSeqID,
                // and Commentstr to @Comment. Renaming either side needs the other changed to
                // match.
                int result = SqlHelper.ExecuteNonQuery(
                        new SqlConnection(myConnection.ToString()),
                        CommandType.StoredProcedure,
                        "B2B_InsertPaymentLog",
                        new SqlParameter("@BkingSeqID", _BkID),
                        new SqlParameter("@OrderId", _OrderId),
                        new SqlParameter("@PayID", _PayID),
                        new SqlParameter("@Comment", _Comment),
                        new SqlParameter("@Amount", _Amount),
                        new SqlParameter("@Currency", _Currency),
                        new SqlParameter("@Status", _Status),
                        new SqlParameter("@ErrorMsg", _ErrorMsg),
                        new SqlParameter("@UserID", _UserID)
                    );
                strbuilder.Append("<PayLog>");
                // Success means the returned count is exactly 1. A result of 1 becomes "1" and
                // reports Submit Successfully, while 0, 2 or -1 all report Not Submited even when
                // the procedure ran without error.
                if (Convert.ToString(result) == "1")
                {
                    strbuilder.Append("<Status>Submit Successfully</Status>");
                }
                else
                {
                    strbuilder.Append("<Status>Not Submited</Status>");
                }
                strbuilder.Append("</PayLog>");
            }
            catch (Exception ex)
            {
                strbuilder.Append("<Exception>");
                // SecurityElement.Escape replaces characters such as <, > and & in the exception
                // text, so a message that contains them still yields well-formed XML.
                strbuilder.Append("<Error>" + SecurityElement.Escape(ex.Message.ToString()) + "</Error>");
                strbuilder.Append("</Exception>");
            }
            return strbuilder.ToString();
        }
        #endregion
        #region InsertRefundLog
        /// <summary>
        /// Records one refund operation using the same PayLog wrapper as InsertPaymentLog, but with
        /// its own element names: OrderID, PAYID, Comment and BookingID. LINQ to XML matches names
        /// case-sensitively, so a request built for the payment log, with OrderId and PayID, fails
        /// here with an Exception fragment.
        /// </summary>
        public string InsertRefundLog(string xmlRequest)
        {
            StringBuilder strbuilder = new StringBuilder();
            try
            {
                string myConnection = strConnectionString.ToString();
                XDocument doc = XDocument.Parse(xmlRequest);

                // As in InsertPaymentLog, a missing element throws at First() before any database
                // work, and the caller gets an Exception fragment.
                XDocument OrderID = XDocument.Parse(doc.Descendants("PayLog").Elements("OrderID").First().ToString());
                XDocument PayId = XDocument.Parse(doc.Descendants("PayLog").Elements("PAYID").First().ToString());
                XDocument Comment = XDocument.Parse(doc.Descendants("PayLog").Elements("Comment").First().ToString());
                XDocument ErrorCode = XDocument.Parse(doc.Descendants("PayLog").Elements("ErrorCode").First().ToString());
                XDocument ErrorMsg = XDocument.Parse(doc.Descendants("PayLog").Elements("ErrorMsg").First().ToString());
                XDocument RefundStatus = XDocument.Parse(doc.Descendants("PayLog").Elements("RefundStatus").First().ToString());
                XDocument Operation = XDocument.Parse(doc.Descendants("PayLog").Elements("Operation").First().ToString());
                XDocument BookingId = XDocument.Parse(doc.Descendants("PayLog").Elements("BookingID").First().ToString());
                XDocument UserID = XDocument.Parse(doc.Descendants("PayLog").Elements("UserID").First().ToString());

                string _BookingId = BookingId.Descendants("BookingID").First().Value;
                string _OrderId = OrderID.Descendants("OrderID").First().Value;
                string _PayID = PayId.Descendants("PAYID").First().Value;
                string _Comment = Comment.Descendants("Comment").First().Value;
                string _ErrorCode = ErrorCode.Descendants("ErrorCode").First().Value;
                string _RefundStatus = RefundStatus.Descendants("RefundStatus").First().Value;
                string _ErrorMsg = ErrorMsg.Descendants("ErrorMsg").First().Value;
                string _UserID = UserID.Descendants("UserID").First().Value;
                string _Operation = Operation.Descendants("Operation").First().Value;

                // All nine values go to B2B_InsertRefund as strings, including ErrorCode and
                // RefundStatus. Any numeric conversion happens on the database side.
                int result = SqlHelper.ExecuteNonQuery(
                        new SqlConnection(myConnection.ToString()),
                        CommandType.StoredProcedure,
                        "B2B_InsertRefund",
                        new SqlParameter("@OrderID", _OrderId),
                        new SqlParameter("@PayId", _PayID),
                        new SqlParameter("@Comment", _Comment),
                        new SqlParameter("@ErrorCode", _ErrorCode),
                        new SqlParameter("@ErrorMsg", _ErrorMsg),
                        new SqlParameter("@RefundStatus", _RefundStatus),
                        new SqlParameter("@Operation", _Operation),
                        new SqlParameter("@BookingId", _BookingId),
                        new SqlParameter("@UserID", _UserID)
                    );
                strbuilder.Append("<PayLog>");
                // As with the payment log, only a returned count of exactly 1 reports Submit
                // Successfully.
                if (Convert.ToString(result) == "1")
                {
                    strbuilder.Append("<Status>Submit Successfully</Status>");
                }
                else
                {
                    strbuilder.Append("<Status>Not Submited</Status>");
                }
                strbuilder.Append("</PayLog>");
            }
            catch (Exception ex)
            {
                strbuilder.Append("<Exception>");
                strbuilder.Append("<Error>" + ex.Message.ToString() + "</Error>");
                strbuilder.Append("</Exception>");
            }
            return strbuilder.ToString();
        }
        #endregion
        #region GetSupportReport
        /// <summary>
        /// Runs the hotel support booking report for the filters in &lt;AdminReport&gt;. On any
        /// parse or database failure the caller gets a fault carrying the error text.
        /// </summary>
        public DataSet GetSupportReport(string xmlRequest)
        {
            StringBuilder strbuilder = new StringBuilder();
            DataSet ds = new DataSet();
            try
            {
                // FromDate and ToDate go through DateTime.Parse and UserID through int.Parse, so
                // they are converted in this process using the current culture. A value that
                // cannot be parsed throws before the procedure runs and ends up in the
                // FaultException below. The other filters are passed as raw strings.
                XDocument doc = XDocument.Parse(xmlRequest);
                XDocument FromDate = XDocument.Parse(doc.Descendants("AdminReport").Elements("FromDate").First().ToString());
                XDocument ToDate = XDocument.Parse(doc.Descendants("AdminReport").Elements("ToDate").First().ToString());
                XDocument AgencyID = XDocument.Parse(doc.Descendants("AdminReport").Elements("AgencyID").First().ToString());
                XDocument BranchID = XDocument.Parse(doc.Descendants("AdminReport").Elements("BranchID").First().ToString());
                XDocument UserID = XDocument.Parse(doc.Descendants("AdminReport").Elements("UserID").First().ToString());
                XDocument Status = XDocument.Parse(doc.Descendants("AdminReport").Elements("Status").First().ToString());
                XDocument supplier = XDocument.Parse(doc.Descendants("AdminReport").Elements("Supplier").First().ToString());
                string myConnection = strConnectionString.ToString();
                // The returned DataSet is whatever ExecuteDataset produces for
                // B2B_HotelSupportBookingReport. The report's table layout is defined by that
                // procedure, not here.
                ds = SqlHelper.ExecuteDataset(
                        new SqlConnection(myConnection.ToString()),
                        CommandType.StoredProcedure,
                        "B2B_HotelSupportBookingReport",
                        new SqlParameter("@FromDate", DateTime.Parse(FromDate.Descendants("FromDate").First().Value)),
                        new SqlParameter("@ToDate", DateTime.Parse(ToDate.Descendants("ToDate").First().Value)),
                        new SqlParameter("@BranchID", BranchID.Descendants("BranchID").First().Value),
                        new SqlParameter("@UserID", int.Parse(UserID.Descendants("UserID").First().Value)),
                        new SqlParameter("@AgencyID", AgencyID.Descendants("AgencyID").First().Value),
                        new SqlParameter("@Status", Status.Descendants("Status").First().Value),
                        new SqlParameter("@HBK_SUPPLIER", supplier.Descendants("Supplier").First().Value)
                    );
            }
            catch (Exception ex)
            {
                strbuilder.Append("<Exception>");
                strbuilder.Append("<Error>" + ex.Message.ToString() + "</Error>");
                strbuilder.Append("</Exception>");
                // The fault's reason text is the XML fragment built above, not the bare exception
                // message, so a client reading the reason has to strip the Exception/Error
                // wrapper.
                throw new FaultException(strbuilder.ToString());
            }
            return ds;
        }
        #endregion
        #endregion
        #region Currency

        /// <summary>
        /// Adds a rate-of-exchange row built from four elements under CurrencyMaster.
        /// BranchCurrencyValue is passed as the raw string here, whereas UpdateROEMaster parses it
        /// as a double first.
        /// </summary>
        public string InsertROEMaster(string xmlRequest)
        {
            StringBuilder strbuilder = new StringBuilder();
            try
            {
                XDocument doc = XDocument.Parse(xmlRequest);
                XDocument BaseCurrency = XDocument.Parse(doc.Descendants("CurrencyMaster").Elements("BaseCurrency").First().ToString());
                XDocument BranchCurrency = XDocument.Parse(doc.Descendants("CurrencyMaster").Elements("BranchCurrency").First().ToString());
                XDocument BranchCurrencyValue = XDocument.Parse(doc.Descendants("CurrencyMaster").Elements("BranchCurrencyValue").First().ToString());
                XDocument Remark = XDocument.Parse(doc.Descendants("CurrencyMaster").Elements("Remark").First().ToString());
                int result = SqlHelper.ExecuteNonQuery(
                        new SqlConnection(strConnectionString.ToString()),
                        CommandType.StoredProcedure,
                        "InsertROEMaster",
                        new SqlParameter("@BaseCurrency", BaseCurrency.Descendants("BaseCurrency").First().Value),
                        new SqlParameter("@BranchCurrency", BranchCurrency.Descendants("BranchCurrency").First().Value),
                        new SqlParameter("@BranchCurrencyValue", BranchCurrencyValue.Descendants("BranchCurrencyValue").First().Value),
                        new SqlParameter("@Remark", Remark.Descendants("Remark").First().Value)
                    );
                strbuilder.Append("<InsertCurrencyMaster>");
                // Success is tested against -1 here, the reverse of the payment methods. A
                // returned count of 1 therefore reports Not Submited, and only a result of -1
                // reports Submit Successfully.
                if (Convert.ToString(result) == "-1")
                {
                    strbuilder.Append("<Status>Submit Successfully</Status>");
                }
                else
                {
                    strbuilder.Append("<Status>Not Submited</Status>");
                }
                strbuilder.Append("</InsertCurrencyMaster>");
            }
            catch (Exception ex)
            {
                strbuilder.Append("<Exception>");
                strbuilder.Append("<Error>" + ex.Message.ToString() + "</Error>");
                strbuilder.Append("</Exception>");
            }
            return strbuilder.ToString();
        }
        /// <summary>
        /// Changes an existing rate identified by CurrencyID. BaseCurrency is neither read nor
        /// passed, so this call can only change the branch currency, its value and the remark.
        /// </summary>
        public string UpdateROEMaster(string xmlRequest)
        {
            StringBuilder strbuilder = new StringBuilder();
            try
            {
                XDocument doc = XDocument.Parse(xmlRequest);
                XDocument CurrencyID = XDocument.Parse(doc.Descendants("CurrencyMaster").Elements("CurrencyID").First().ToString());
                XDocument BranchCurrency = XDocument.Parse(doc.Descendants("CurrencyMaster").Elements("BranchCurrency").First().ToString());
                XDocument BranchCurrencyValue = XDocument.Parse(doc.Descendants("CurrencyMaster").Elements("BranchCurrencyValue").First().ToString());
                XDocument Remark = XDocument.Parse(doc.Descendants("CurrencyMaster").Elements("Remark").First().ToString());
                // double.Parse uses the current culture and runs while the parameter list is
                // built, so a non-numeric BranchCurrencyValue throws FormatException before the
                // procedure is called. The caller then gets an Exception fragment instead of a
                // status.
                int result = SqlHelper.ExecuteNonQuery(
                        new SqlConnection(strConnectionString.ToString()),
                        CommandType.StoredProcedure,
                        "UpdateROEMaster",
                        new SqlParameter("@CurrencyID", CurrencyID.Descendants("CurrencyID").First().Value),
                        new SqlParameter("@BranchCurrency", BranchCurrency.Descendants("BranchCurrency").First().Value),
                        new SqlParameter("@BranchCurrencyValue", double.Parse(BranchCurrencyValue.Descendants("BranchCurrencyValue").First().Value)),
                        new SqlParameter("@Remark", Remark.Descendants("Remark").First().Value)
                    );
                strbuilder.Append("<UpdateCurrencyMaster>");
                // As in InsertROEMaster, only a result of -1 counts as success. Any other count
                // reports Not Updated! Failed.
                if (Convert.ToString(result) == "-1")
                {
                    strbuilder.Append("<Status>Updated Successfully</Status>");
                }
                else
                {
                    strbuilder.Append("<Status>Not Updated! Failed.</Status>");
                }
                strbuilder.Append("</UpdateCurrencyMaster>");
            }
            catch (Exception ex)
            {
                strbuilder.Append("<Exception>");
                strbuilder.Append("<Error>" + ex.Message.ToString() + "</Error>");
                strbuilder.Append("</Exception>");
            }
            return strbuilder.ToString();
        }
        /// <summary>
        /// Looks up rates by CurrencyID and writes one CurrencyMaster element per returned row. The
        /// fragments are simply concatenated with no enclosing root, so two rows produce two
        /// top-level elements, and a caller parsing the string as one XML document needs to wrap it
        /// first.
        /// </summary>
        public string GetROEMaster(string xmlRequest)
        {
            StringBuilder strbuilder = new StringBuilder();
            try
            {
                XDocument doc = XDocument.Parse(xmlRequest);
                XDocument CurrencyID = XDocument.Parse(doc.Descendants("CurrencyMaster").Elements("CurrencyID").First().ToString());
                DataSet dscurrencyMaster = SqlHelper.ExecuteDataset(
                       new SqlConnection(strConnectionString.ToString()),
                       CommandType.StoredProcedure,
                       "GetCurrencyMaster",
                       new SqlParameter("@CurrencyID", CurrencyID.Descendants("CurrencyID").First().Value)
                   );
                DataTable dtCurrencyMaster = new DataTable();
                // Only the first result table is read. If the procedure returns no result set at
                // all, Tables[0] throws and the caller gets an Exception/Error fragment instead of
                // NoOfRecord.
                dtCurrencyMaster = dscurrencyMaster.Tables[0];
                if (dtCurrencyMaster.Rows.Count >= 1)
                {
                    foreach (DataRow drCurrencyMaster in dtCurrencyMaster.Rows)
                    {
                        strbuilder.Append("<CurrencyMaster>");
                        // Column values are written with ToString, so a DBNull column appears as
                        // an empty element, for example an empty BranchCurrencyValue.
                        strbuilder.Append("<CurrencyID>" + drCurrencyMaster["CurrencyID"].ToString() + "</CurrencyID>");
                        strbuilder.Append("<BaseCurrency>" + drCurrencyMaster["BaseCurrency"].ToString() + "</BaseCurrency>");
                        strbuilder.Append("<BranchCurrency>" + drCurrencyMaster["BranchCurrency"].ToString() + "</BranchCurrency>");
                        strbuilder.Append("<BranchCurrencyValue>" + drCurrencyMaster["BranchCurrencyValue"].ToString() + "</BranchCurrencyValue>");
                        strbuilder.Append("</CurrencyMaster>");
                    }
                }
                else
                {
                    // This branch runs only when the table has zero rows, so NoOfRecord is always
                    // 0. An empty lookup is reported inside an Exception element even though no
                    // error occurred.
                    strbuilder.Append("<Exception>");
                    strbuilder.Append("<NoOfRecord>" + dtCurrencyMaster.Rows.Count.ToString() + "</NoOfRecord>");
                    strbuilder.Append("</Exception>");
                }
            }
            catch (Exception ex)
            {
                strbuilder.Append("<Exception>");
                strbuilder.Append("<Error>" + ex.Message.ToString() + "</Error>");
                strbuilder.Append("</Exception>");
            }
            return strbuilder.ToString();
        }
        /// <summary>
        /// Lists the cities that have hotel bookings. On failure the caller gets a fault carrying the
        /// error text; when the procedure returns no result set, it returns an empty DataTable with
        /// no columns.
        /// </summary>
        public DataTable GetHotelBookingCity()
        {
            StringBuilder strbuilder = new StringBuilder();
            DataTable dtHotelBookingCity = new DataTable();
            try
            {
                DataSet dsHotelBookingCity = SqlHelper.ExecuteDataset(
                       new SqlConnection(strConnectionString.ToString()),
                       CommandType.StoredProcedure,
                       "B2B_GetHotelBookingCity"
                   );
                // Only the first result table is returned, and any later tables from
                // B2B_GetHotelBookingCity are ignored.
                if (dsHotelBookingCity.Tables.Count >= 1)
                {                  
                    dtHotelBookingCity = dsHotelBookingCity.Tables[0];
                }
                else
                {
                    strbuilder.Append("<Exception>");
                    strbuilder.Append("<NoOfRecord>" + dtHotelBookingCity.Rows.Count.ToString() + "</NoOfRecord>");
                    strbuilder.Append("</Exception>");
                }
            }
            catch (Exception ex)
            {
                strbuilder.Append("<Exception>");
                strbuilder.Append("<Error>" + ex.Message.ToString() + "</Error>");
                strbuilder.Append("</Exception>");
                // As in GetSupportReport, the fault reason is the Exception/Error fragment rather
                // than the plain message. Connection or procedure failures therefore reach the
                // client as a fault, not as a return value.
                throw new FaultException(strbuilder.ToString());
            }
            return dtHotelBookingCity;
        }
        #endregion
    }
}
