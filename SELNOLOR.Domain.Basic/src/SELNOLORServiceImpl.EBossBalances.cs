/*
 * Sends XML requests to an external balance service over HTTP and records each exchange through
 * stored procedures; the other methods each run one stored procedure on the shared connection
 * string strConnectionString. CallEBossNew is the only network path: it posts the XML, judges
 * success from the response text, pulls balances or document numbers out of the parsed response,
 * writes the outcome, and returns a value whose shape depends on TblName. The wrappers either hand
 * back the procedure's data, reduce it to a string or flag, or report failure as an
 * `<Exception><Error>` string or a FaultException carrying that text. No method here needs another
 * to be called first.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Data;
using System.Data.SqlClient;
using System.ServiceModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Serialization;
using SELNOLOR.Domain.Basic.DAL;
using SELNOLOR.Interface.Basic;
using System.Data.SqlTypes;

namespace SELNOLOR.Domain.Basic
{
    public partial class SELNOLORServiceImpl : IB2BTMPService
    {
        /// <summary>
        /// Returns different things by TblName: an amount string or "0" for receipt and hotel
        /// document kinds, a slash-joined balance summary for creditcheck, the raw response for
        /// DepositStatus and statementofaccounts, a payment link for a successful RecieptStatus,
        /// otherwise the status "0" or "1". Any exception yields an
        /// `&lt;Exception&gt;&lt;Error&gt;` string instead.
        /// </summary>
        public string CallEBossNew(string EBossXML, string strURL, string TblName, string ID, string Username, string Password, string AgencyInfo = "")
        {
            StringBuilder objSB1 = new StringBuilder();
            string vEBossRespJson = string.Empty;
            HttpWebResponse objWebResp = null;
            System.IO.Stream rStream = null;
            // Defaults survive into the return value when the matching branch does not overwrite
            // them, e.g. a receipt whose parsing is skipped still reports "AED 0.00".
            string EbosAmount = "AED 0.00";
            string strRecieptNumber = string.Empty, strInvoiceNo = string.Empty, strCreditNo = string.Empty;
            string strCurrency = "AED";
            string strAvailableBalance = "0.00";
            string strCreditBalance = "0.00";
            string strPayCycleDays = "0";
            // Captured before the call and appended as the last field of the creditcheck result.
            string updatedatetime = DateTime.Now.ToString("dddd, dd MMMM yyyy HH:mm:ss");

            try
            {
                // ContentLength must be the UTF-8 byte count, not the character count; a non-ASCII
                // character such as "é" takes two bytes.
                byte[] postBytes = System.Text.Encoding.UTF8.GetBytes(EBossXML);

                HttpWebRequest req = System.Net.WebRequest.Create(strURL) as HttpWebRequest;
                req.Method = "POST";
                req.ContentType = "text/xml";
                req.ContentLength = postBytes.Length;
                System.Net.NetworkCredential credential = new System.Net.NetworkCredential(Username, Password);
                // The username and password go to the remote service as network credentials on
                // each request.
                req.Credentials = credential;

                rStream = req.GetRequestStream();
                rStream.Write(postBytes, 0, postBytes.Length);
                // Closing the request stream finishes the body so GetResponse can send it.
                rStream.Close();

                // A non-success HTTP status makes GetResponse throw, so control jumps to the catch
                // and no status row is written for this call.
                objWebResp = req.GetResponse() as HttpWebResponse;
                // Despite the variable name, the body is treated as XML by every branch below.
                vEBossRespJson = new System.IO.StreamReader(objWebResp.GetResponseStream()).ReadToEnd();

                string strEBossStatus = "0";
                string strPaymentLink = string.Empty;
                // Branch and agency requests count as successful when the response contains
                // "successfully", in any letter case.
                if (TblName == "branch" | TblName == "agency")
                {
                    strEBossStatus = vEBossRespJson.ToLower().Contains("successfully") == true ? "1" : "0";
                }

                // For these kinds, any response without the text "processing error" is taken as
                // success, even if it carries no data.
                if (TblName == "receipt" | TblName == "creditcheck" | TblName == "HTL_Invoice" | TblName == "HTL_CreditNote" | TblName == "HTL_InvoiceDetails" | TblName == "HTL_CreditNoteStatus" | TblName == "RecieptStatus" | TblName == "DepositStatus" |
                    TblName == "statementofaccounts")
                {
                    if (vEBossRespJson.ToLower().Contains("processing error"))
                    {
                        strEBossStatus = "0";
                    }
                    else
                    {
                        strEBossStatus = "1";
                        if (TblName == "creditcheck")
                        {
                            // The lookups below assume the parsed DataSet has tables named
                            // DepositBalance, AvailableCreditBalance and Body, each with a row; a
                            // missing table or row throws into the outer catch, which skips the
                            // status update.
                            DataSet dsCreditCheck = ConvertXMLToDataSet(vEBossRespJson.ToString());
                            // Columns are read by position: column 0 is taken as the currency and
                            // column 1 as the amount.
                            strCurrency = dsCreditCheck.Tables["DepositBalance"].Rows[0][0].ToString();
                            strAvailableBalance = dsCreditCheck.Tables["DepositBalance"].Rows[0][1].ToString();
                            strCreditBalance = dsCreditCheck.Tables["AvailableCreditBalance"].Rows[0][1].ToString();
                            // Column 5 of the Body row is taken as the payment cycle days.
                            strPayCycleDays = dsCreditCheck.Tables["Body"].Rows[0][5].ToString();
                        }

                        else if (TblName == "receipt")
                        {
                            DataSet dsReceipt = ConvertXMLToDataSet(vEBossRespJson.ToString());
                            // Joins currency and amount with a space, e.g. "AED" and "1500.00"
                            // give "AED 1500.00", which is returned on success.
                            EbosAmount = dsReceipt.Tables["AgencyGlobalBalance"].Rows[0][0].ToString() + " " + dsReceipt.Tables["AgencyGlobalBalance"].Rows[0][1].ToString();
                            strRecieptNumber = dsReceipt.Tables["Body"].Rows[0]["ReceiptNumber"].ToString();
                        }
                        else if (TblName == "HTL_Invoice")
                        {
                            DataSet dsInvoice = ConvertXMLToDataSet(vEBossRespJson.ToString());
                            // Read outside the inner try, so a response without InvoiceNumber
                            // fails the whole call through the outer catch.
                            strInvoiceNo = dsInvoice.Tables["Body"].Rows[0]["InvoiceNumber"].ToString();
                            // Any failure while updating the stored balance is swallowed here, so
                            // the invoice number and status are still recorded below.
                            try
                            {
                                if (!string.IsNullOrEmpty(strInvoiceNo) && !string.IsNullOrEmpty(AgencyInfo))
                                {
                                    // AgencyInfo is expected as "agency~branch", e.g. "12~3" gives
                                    // agency "12" and branch "3"; a value with no "~" throws on
                                    // ls[1] and lands in the inner catch.
                                    string[] ls = AgencyInfo.Split('~');
                                    string agencyID = ls[0];
                                    string branchID = ls[1];
                                    string defaultPaymentAgent = string.Empty, defaultPaymentBranch = string.Empty, paymentAgent = string.Empty;
                                    // Formatting and parsing back drops fractions of a second,
                                    // leaving a whole-second timestamp.
                                    DateTime lastupdate = DateTime.Parse(DateTime.Now.ToString("dddd, dd MMMM yyyy HH:mm:ss"));


                                    string depositBalance = dsInvoice.Tables["DepositBalance"].Rows[0][1].ToString();

                                    string strCreditLimit = dsInvoice.Tables["AvailableCreditBalance"].Rows[0][1].ToString();
                                    string agencyBalanceCurr = dsInvoice.Tables["AvailableCreditBalance"].Rows[0][0].ToString();
                                    string invoiceDetailsAgent = dsInvoice.Tables["Body"].Rows[0]["PaymentCycleDays"].ToString();

                                    // The balance row is updated only when deposit, credit limit
                                    // and cycle days are all non-empty.
                                    if (!string.IsNullOrEmpty(depositBalance) && !string.IsNullOrEmpty(strCreditLimit) & !string.IsNullOrEmpty(invoiceDetailsAgent))
                                    {
                                        string B2B_ConnStr = strConnectionString.ToString();
                                        SqlConnection con_B2B1 = new SqlConnection(B2B_ConnStr.ToString());
                                        SqlHelper.ExecuteNonQuery(con_B2B1, CommandType.StoredProcedure, "usp_UpdateAgencyBranchBalance", new SqlParameter("@ABB_AGNCODE", agencyID),
                                        new SqlParameter("@ABB_BRNCODE", branchID), new SqlParameter("@ABB_AGNCUR", agencyBalanceCurr), new SqlParameter("@ABB_AVLBLNC", depositBalance), new SqlParameter("@ABB_CRDBLNC", strCreditLimit),
                                        new SqlParameter("@ABB_CYCDAYS", invoiceDetailsAgent), new SqlParameter("@STATUS", "UPDATE"), new SqlParameter("@UPDATEDATE", lastupdate));
                                    }
                                }
                            }
                            catch (Exception ex)
                            {

                            }
                        }
                        else if (TblName == "HTL_CreditNote")
                        {
                            // The credit note number is later stored with the status and reaches
                            // the caller only through that record.
                            strCreditNo = ConvertXMLToDataSet(vEBossRespJson.ToString()).Tables["Body"].Rows[0]["CreditNoteNumber"].ToString();
                        }
                        else if (TblName == "HTL_InvoiceDetails")
                        {
                            DataSet dsInvoiceDetails = ConvertXMLToDataSet(vEBossRespJson.ToString());
                            // Unlike the other branches, these columns are read by name, in the
                            // form "currency amount".
                            EbosAmount = dsInvoiceDetails.Tables["InvoiceDetails"].Rows[0]["AgencyBalanceCurrency"].ToString() + " " + dsInvoiceDetails.Tables["InvoiceDetails"].Rows[0]["AgencyBalance"].ToString();
                        }
                        else if (TblName == "HTL_CreditNoteStatus")
                        {
                            DataSet dsCreditNoteStatus = ConvertXMLToDataSet(vEBossRespJson.ToString());
                            // Columns 4 and 5 of CreditNoteDetails are joined with a space, in the
                            // same "currency amount" form as EbosAmount elsewhere.
                            EbosAmount = dsCreditNoteStatus.Tables["CreditNoteDetails"].Rows[0][4].ToString() + " " + dsCreditNoteStatus.Tables["CreditNoteDetails"].Rows[0][5].ToString();
                        }
                        else if (TblName == "RecieptStatus")
                        {
                            // Relies on table order: the second table of the parsed response,
                            // column 7 of its first row, is returned as the payment link.
                            strPaymentLink = ConvertXMLToDataSet(vEBossRespJson.ToString()).Tables[1].Rows[0][7].ToString();
                        }
                    }
                }

                // Reached for every TblName, including responses judged failed from their text, so
                // request, response and status are recorded either way.
                string B2B_ConnStr1 = strConnectionString.ToString();
                SqlConnection con_B2B = new SqlConnection(B2B_ConnStr1.ToString());
                // TblName is lowered here, so "HTL_Invoice" is passed as "htl_invoice", while the
                // comparisons above are case-sensitive.
                SqlHelper.ExecuteNonQuery(con_B2B, CommandType.StoredProcedure, "B2B_UpdateEBossStatus", new SqlParameter("@TblName", TblName.ToLower()),
                    new SqlParameter("@ID", ID), new SqlParameter("@EBossStatus", strEBossStatus), new SqlParameter("@CreditNoteNumber", strCreditNo),
                    new SqlParameter("@EBossReq", EBossXML), new SqlParameter("@EBossRes", vEBossRespJson), new SqlParameter("@RecieptNo", strRecieptNumber),
                    new SqlParameter("@InvoiceNo", strInvoiceNo));


                if (TblName == "receipt" | TblName == "HTL_Invoice" | TblName == "HTL_CreditNote" | TblName == "HTL_InvoiceDetails" | TblName == "HTL_CreditNoteStatus")
                {
                    // On failure the caller gets "0" instead of an amount, so callers tell the
                    // outcomes apart by that value.
                    if (strEBossStatus == "0") { return strEBossStatus; }
                    return EbosAmount;
                }
                else if (TblName == "creditcheck")
                {
                    // Slash-joined in a fixed order, e.g. "AED/1000.00/5000.00/30/" followed by
                    // the timestamp; a failed credit check still returns the defaults
                    // "AED/0.00/0.00/0/".
                    return (strCurrency + "/" + strAvailableBalance + "/" + strCreditBalance
                                        + "/" + strPayCycleDays + "/" + updatedatetime);
                }
                else if (TblName == "DepositStatus" | TblName == "statementofaccounts") return vEBossRespJson;
                else if (TblName == "RecieptStatus" && strEBossStatus == "1") { return strPaymentLink; }
                else { return strEBossStatus; };
            }
            catch (Exception ex)
            {
                // The exception message is wrapped in XML and returned, so callers must check for
                // this prefix rather than catch an exception.
                objSB1.Append("<Exception>");
                objSB1.Append("<Error>" + ex.Message.ToString() + "</Error>");
                objSB1.Append("</Exception>");
            }
            finally
            {
                // Runs after the returns inside try as well, releasing the request stream and the
                // response in every path.
                if (rStream != null)
                    rStream.Dispose();
                if (objWebResp != null)
                    objWebResp.Close();
            }
            return objSB1.ToString();
        }

        /// <summary>
        /// Runs the balance procedure with the given STATUS and reads the first row back, returning
        /// "deposit / credit / cycle days / last update", e.g. "1000 / 5000 / 30 / " plus the time.
        /// No result set gives "", an empty table gives "0 / 0 / 0 / " plus the current time.
        /// </summary>
        public string UpdateAgencyBranchBalance(string AGNCODE, string BRNCODE, string AGNCUR, string AVLBLNC, string CRDBLNC, string ABB_CYCDAYS, 
                                                string STATUS, string UPDATEDATE)
        {
            string agencyAvailableBalance = "0", agencyCreditLimit = "0", agencyPaymentCycleDays = "0", agencyLastUpdate = DateTime.Now.ToString("dddd, dd MMMM yyyy HH:mm:ss");
            string result = "";
            // No try block here, so an UPDATEDATE that DateTime.Parse cannot read under the
            // current culture throws straight to the caller.
            DateTime lastupdate = DateTime.Parse(UPDATEDATE);
            DataSet ds = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "UpdateAgencyBranchBalance", new SqlParameter("@ABB_AGNCODE", AGNCODE),
                                                        new SqlParameter("@ABB_BRNCODE", BRNCODE), new SqlParameter("@ABB_AGNCUR", AGNCUR), new SqlParameter("@ABB_AVLBLNC", AVLBLNC), new SqlParameter("@ABB_CRDBLNC", CRDBLNC),
                                                        new SqlParameter("@ABB_CYCDAYS", ABB_CYCDAYS), new SqlParameter("@STATUS", STATUS), new SqlParameter("@UPDATEDATE", lastupdate));

            DataTable dt = new DataTable();
            if (ds.Tables.Count >= 1)
            {
                DataTable dte = ds.Tables[0];
                if (dte.Rows.Count >= 1)
                {
                    // The break limits reading to the first row; any further rows are ignored.
                    foreach (DataRow row in dte.Rows)
                    {
                        agencyAvailableBalance = row["DepositBalance"].ToString();
                        agencyCreditLimit = row["AvailableCreditBalance"].ToString();
                        agencyPaymentCycleDays = row["PaymentCycleDays"].ToString();
                        agencyLastUpdate = row["LastUpdate"].ToString();
                        break;
                    }
                }
                // Built only when at least one table came back; otherwise result stays an empty
                // string.
                result = agencyAvailableBalance + " / " + agencyCreditLimit + " / " + agencyPaymentCycleDays + " / " + agencyLastUpdate;
            }
            return result;
        }

        /// <summary>
        /// Runs the fund allocation procedure and signals success with an empty string; any rows it
        /// returns are not read. Failures come back as an `&lt;Exception&gt;&lt;Error&gt;` string
        /// rather than a thrown exception.
        /// </summary>
        public string AgencyBranchFundAllocation(string AgencyId, string AgencyName, string BranchId, string BranchName, string Amount)
        {
            try
            {
                string result = "";
                DataSet ds = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "SP_AgencyBranchFundAllocation", new SqlParameter("@AgencyId", AgencyId), new SqlParameter("@AgencyName", AgencyName), new SqlParameter("@BranchId", BranchId), new SqlParameter("@BranchName", BranchName), new SqlParameter("@TansferAmount", Amount));
                return result;
            }
            catch (Exception e)
            {
                return string.Empty + "<Exception><Error>" + e.Message.ToString() + "</Error></Exception>";
            }
        }

        /// <summary>
        /// Same shape as the allocation call above but runs the fund update procedure; success is
        /// an empty string, failure the error string.
        /// </summary>
        public string AgencyBranchFundUpdate(string AgencyId, string AgencyName, string BranchId, string BranchName, string Amount)
        {
            try
            {
                string result = "";
                DataSet ds = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "SP_AgencyBranchFundUpdate", new SqlParameter("@AgencyId", AgencyId), new SqlParameter("@AgencyName", AgencyName), new SqlParameter("@BranchId", BranchId), new SqlParameter("@BranchName", BranchName), new SqlParameter("@TansferAmount", Amount));
                return result;
            }
            catch (Exception e)
            {
                return string.Empty + "<Exception><Error>" + e.Message.ToString() + "</Error></Exception>";
            }
        }

        /// <summary>
        /// Database errors are rethrown as a FaultException whose message is the XML error text, so
        /// service clients receive them as faults.
        /// </summary>
        public DataSet GetSalesManagers(string CountryId, string StateId, string CityId)
        {
            StringBuilder objSB1 = new StringBuilder();
            DataSet ds = new DataSet();
            try
            {
                ds = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "B2B_GetSalesManagers",
                    new SqlParameter("@CountryId", CountryId),
                    new SqlParameter("@StateId", StateId),
                    new SqlParameter("@CityId", CityId)
                    );
            }
            catch (Exception ex)
            {
                objSB1.Append("<Exception>");
                objSB1.Append("<Error>" + ex.Message.ToString() + "</Error>");
                objSB1.Append("</Exception>");
                // Throwing here means ds is never returned on failure; callers see no partial
                // DataSet.
                throw new FaultException(objSB1.ToString());
            }
            return ds;
        }

        /// <summary>
        /// Returns the first cell of the first row as the balance text, falling back to "AED 0.00"
        /// when nothing comes back; errors are returned as the XML error string, not thrown.
        /// </summary>
        public string GetBranchBalance(int BranchID)
        {
            string result = "AED 0.00";
            try
            {
                DataSet ds = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "B2B_GetBranchBalanceByBranchID",
                    new SqlParameter("@BranchID", BranchID)
                    );
                // Each check guards the next index, so an empty result keeps the default instead
                // of throwing.
                if (ds != null && ds.Tables != null && ds.Tables.Count > 0 && ds.Tables[0].Rows != null && ds.Tables[0].Rows.Count > 0)
                {
                    result = ds.Tables[0].Rows[0][0].ToString();
                }
            }
            catch (Exception e)
            {
                return string.Empty + "<Exception><Error>" + e.Message.ToString() + "</Error></Exception>";
            }
            return result;
        }

        /// <summary>
        /// Returns true when the first cell is anything but "0", e.g. "2" gives true; no rows give
        /// false. The bare rethrow keeps the original stack trace.
        /// </summary>
        public bool AgencyNameDuplicateCheck(string AgencyName)
        {

            bool result = false;
            try
            {
                DataSet ds = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "B2B_AgencyNameDuplicateCheck",
                    new SqlParameter("@AgencyName", AgencyName)
                    );
                if (ds != null && ds.Tables != null && ds.Tables.Count > 0 && ds.Tables[0].Rows != null && ds.Tables[0].Rows.Count > 0)
                {
                    result = ds.Tables[0].Rows[0][0].ToString() == "0" ? false : true;
                }
            }
            catch
            {
                throw;
            }
            return result;
        }

        /// <summary>
        /// Same rule as the agency check, but the name is checked within one agency.
        /// </summary>
        public bool BranchNameDuplicateCheck(string BranchName, string AgencyId)
        {

            bool result = false;
            try
            {
                DataSet ds = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "B2B_BranchNameDuplicateCheck",
                    new SqlParameter("@BranchName", BranchName),
                    new SqlParameter("@AgencyID", AgencyId)
                    );
                if (ds != null && ds.Tables != null && ds.Tables.Count > 0 && ds.Tables[0].Rows != null && ds.Tables[0].Rows.Count > 0)
                {
                    result = ds.Tables[0].Rows[0][0].ToString() == "0" ? false : true;
                }
            }
            catch
            {
                throw;
            }
            return result;
        }

        /// <summary>
        /// Empty strings become "0" before the call; null values are passed through unchanged.
        /// </summary>
        public DataTable GetFLTReport_DashBoard(string AgencyId, string Status, string BranchID, string UserId, string IsMeldavoUser)
        {
            StringBuilder objSB1 = new StringBuilder();
            DataSet ds = new DataSet();
            try
            {
                if (AgencyId == "") { AgencyId = "0"; }
                if (BranchID == "") { BranchID = "0"; }
                if (UserId == "") { UserId = "0";}
                ds = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "B2B_GetFLTReport", new SqlParameter("@AgencyId", AgencyId),
                    new SqlParameter("@Status", Status),
                    new SqlParameter("@BranchID", BranchID),
                    new SqlParameter("@UserId", UserId),
                    new SqlParameter("@IsMeldavoUser", IsMeldavoUser));
            }
            catch (Exception ex)
            {
                objSB1.Append("<Exception>");
                objSB1.Append("<Error>" + ex.Message.ToString() + "</Error>");
                objSB1.Append("</Exception>");
                throw new FaultException(objSB1.ToString());
            }
            // Outside the try, so a procedure that returns no result set throws
            // IndexOutOfRangeException here instead of a FaultException.
            return ds.Tables[0];
        }

        /// <summary>
        /// Unlike the dashboard report, the flag and user id are typed as bool and int and no
        /// empty-string defaults are applied.
        /// </summary>
        public DataSet GetWeeklyDetails(string AgencyId, bool IsMeldavoUser, int UserId, string BranchID)
        {
            StringBuilder objSB1 = new StringBuilder();
            DataSet ds = new DataSet();
            try
            {
                ds = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure,
                    "B2B_WeeklyDetails", new SqlParameter("@AgencyId", AgencyId),
                    new SqlParameter("@IsMeldavoUser", IsMeldavoUser),
                    new SqlParameter("@UserId", UserId),
                    new SqlParameter("@BranchID", BranchID)
                    );
            }
            catch (Exception ex)
            {
                objSB1.Append("<Exception>");
                objSB1.Append("<Error>" + ex.Message.ToString() + "</Error>");
                objSB1.Append("</Exception>");
                throw new FaultException(objSB1.ToString());
            }
            return ds;
        }
        /// <summary>
        /// Expects a UserDetails element with GeographyID, UserID and Opt children; each value is
        /// taken from the first match. A missing element makes First() throw, which becomes a
        /// FaultException.
        /// </summary>
        public DataTable GetMeldavosUserDetails(string xmlRequest)
        {
            StringBuilder objSB1 = new StringBuilder();
            DataTable dt = new DataTable();
            try
            {
                XDocument doc = XDocument.Parse(xmlRequest);
                DataSet ds = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "B2B_GetMeldavoUser", new SqlParameter("@GeographyID", XDocument.Parse(doc.Descendants("UserDetails").Elements("GeographyID").First().ToString()).Descendants("GeographyID").First().Value),
                    new SqlParameter("@UserID", XDocument.Parse(doc.Descendants("UserDetails").Elements("UserID").First().ToString()).Descendants("UserID").First().Value),
                    new SqlParameter("@Opt", XDocument.Parse(doc.Descendants("UserDetails").Elements("Opt").First().ToString()).Descendants("Opt").First().Value)
                );
                // With no result set the method still returns normally, handing back the empty
                // DataTable created above.
                if (ds.Tables.Count >= 1)
                {
                    dt = ds.Tables[0];
                }
                else
                {
                    objSB1.Append("<Exception>");
                    objSB1.Append("<NoOfRecord>" + dt.Rows.Count.ToString() + "</NoOfRecord>");
                    objSB1.Append("</Exception>");
                }
            }
            catch (Exception ex)
            {
                objSB1.Append("<Exception>");
                objSB1.Append("<Error>" + ex.Message.ToString() + "</Error>");
                objSB1.Append("</Exception>");
                throw new FaultException(objSB1.ToString());
            }

            return dt;
        }
        /// <summary>
        /// Parsing happens before the try, so malformed XML throws an XmlException directly rather
        /// than a FaultException.
        /// </summary>
        public DataSet GetPaymentDetails(string xmlRequest)
        {
            string connectionString = strConnectionString.ToString();
            XDocument oDOC = XDocument.Parse(xmlRequest);
            DataSet ds = new DataSet();
            StringBuilder objSB1 = new StringBuilder();
            try
            {
                // Reads the first BkingId and Comment under PayLog; either missing makes First()
                // throw into the catch.
                XDocument xBkingId = XDocument.Parse(oDOC.Descendants("PayLog").Elements("BkingId").First().ToString());
                XDocument xComment = XDocument.Parse(oDOC.Descendants("PayLog").Elements("Comment").First().ToString());
                var BkingId = xBkingId.Descendants("BkingId").First().Value;
                var Comment = xComment.Descendants("Comment").First().Value;
                ds = SqlHelper.ExecuteDataset(new SqlConnection(connectionString.ToString()), CommandType.StoredProcedure, "B2B_GetPaymentDetails", new SqlParameter("@BkingId", BkingId),
                    new SqlParameter("@Comment", Comment));
            }
            catch (Exception ex)
            {
                objSB1.Append("<Exception>");
                objSB1.Append("<Error>" + ex.Message.ToString() + "</Error>");
                objSB1.Append("</Exception>");
                throw new FaultException(objSB1.ToString());
            }
            return ds;
        }
        /// <summary>
        /// Reads BkID, UserId and Status from the first PayLog match and reports the outcome as a
        /// small PayLog XML fragment.
        /// </summary>
        public string ChangeStatusHTLToCancel(string xmlRequest)
        {
            StringBuilder objSB1 = new StringBuilder();
            try
            {
                XDocument oDOC = XDocument.Parse(xmlRequest);

                int result = SqlHelper.ExecuteNonQuery(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "B2B_HTLStatusToCancel",
                    new SqlParameter("@BkID", Convert.ToString(oDOC.Descendants("PayLog").Elements("BkID").First().Value.ToString())),
                    new SqlParameter("@UserId", Convert.ToString(oDOC.Descendants("PayLog").Elements("UserId").First().Value.ToString())),
                    new SqlParameter("@Status", Convert.ToString(oDOC.Descendants("PayLog").Elements("Status").First().Value.ToString())));

                objSB1.Append("<PayLog>");
                // Exactly one affected row counts as success; zero or several rows produce "Not
                // Submited".
                if (result == 1) { objSB1.Append("<Status>Submit Successfully</Status>"); }
                else { objSB1.Append("<Status>Not Submited</Status>"); }
                objSB1.Append("</PayLog>");
            }
            catch (Exception ex)
            {
                // Errors are returned in the result string rather than thrown, so the caller
                // receives either a PayLog or an Exception fragment.
                objSB1.Append("<Exception>");
                objSB1.Append("<Error>" + ex.Message.ToString() + "</Error>");
                objSB1.Append("</Exception>");
            }
            return objSB1.ToString();
        }
    }
}
