/*
 * Exposes service operations that take an XML request string, read named child values out of it,
 * pass them to SQL Server stored procedures through SqlHelper and answer with a small XML status
 * string; GetSalesManagerDetails instead returns a DataSet and throws a FaultException on failure.
 * Every operation builds its own SqlConnection from the shared strConnectionString field, so that
 * field must be set before any call. CallEBoss posts an XML body to a caller-given URL with a
 * NetworkCredential, derives a status and selected figures from the reply according to TblName,
 * records request, reply and status through B2B_UpdateEBossStatus, and returns a string whose
 * shape also depends on TblName. The string-returning operations catch their failures and answer
 * with an Exception/Error fragment instead of throwing.
 */
using SELNOLOR.Domain.Basic.DAL;
using SELNOLOR.Interface.Basic;
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Security;
using System.Xml.Linq;
using System.ServiceModel;


namespace SELNOLOR.Domain.Basic
{
    public partial class SELNOLORServiceImpl : IB2BTMPService
    {

        /// <summary>
        /// Reads eight values from UpdateHTL_RoomDetails elements found anywhere in the request,
        /// sends them to the UpdateHTL_RoomDetails procedure and answers with an
        /// UpdateHTL_RoomDetails element holding a Status. A missing child makes First() throw, and
        /// a non-integer HRD_ROOMNO makes int.Parse throw. Both end in the catch before the
        /// procedure runs, so nothing is written.
        /// </summary>
        public string UpdateHTL_RoomDetails(string xmlRequest)
        {
            StringBuilder strReturnData = new StringBuilder();
            try
            {
                XDocument sd = XDocument.Parse(xmlRequest);
                
                // Each child is serialized, reparsed into its own document and read back by name
                // below. If a child name occurs more than once, the first in document order wins.
                // The value read is the element's whole text, including the text of any nested
                // elements.
                XDocument xmlHBK_BKINGSEQ = XDocument.Parse((sd.Descendants("UpdateHTL_RoomDetails").Elements("HBK_BKINGSEQ")).First().ToString());
                XDocument xmlHRD_ROOMNO = XDocument.Parse((sd.Descendants("UpdateHTL_RoomDetails").Elements("HRD_ROOMNO")).First().ToString());
                XDocument xmlHRD_BOOKINGID = XDocument.Parse((sd.Descendants("UpdateHTL_RoomDetails").Elements("HRD_BOOKINGID")).First().ToString());
                XDocument xmlHRD_CONFNUMBER = XDocument.Parse((sd.Descendants("UpdateHTL_RoomDetails").Elements("HRD_CONFNUMBER")).First().ToString());
                XDocument xmlHBK_BKINGMODE = XDocument.Parse((sd.Descendants("UpdateHTL_RoomDetails").Elements("HBK_BKINGMODE")).First().ToString());
                XDocument xmlHRD_STATUS = XDocument.Parse((sd.Descendants("UpdateHTL_RoomDetails").Elements("HRD_STATUS")).First().ToString());
                XDocument xmlHRD_BKSTATUS = XDocument.Parse((sd.Descendants("UpdateHTL_RoomDetails").Elements("HRD_BKSTATUS")).First().ToString());
                XDocument xmlHRD_UPDATEDBY = XDocument.Parse((sd.Descendants("UpdateHTL_RoomDetails").Elements("HRD_UPDATEDBY")).First().ToString());


                // Only the connection object is built here. It is handed to SqlHelper, which runs
                // the procedure on it.
                string strConnectionString = this.strConnectionString.ToString();
                SqlConnection con = new SqlConnection(strConnectionString.ToString());

                string HBK_BKINGSEQ = (xmlHBK_BKINGSEQ.Descendants("HBK_BKINGSEQ")).First().Value;
                // int.Parse accepts surrounding whitespace, so " 12 " gives 12. "12.0" or an empty
                // element throws and produces the Exception reply.
                int HRD_ROOMNO = int.Parse((xmlHRD_ROOMNO.Descendants("HRD_ROOMNO")).First().Value);
                string HRD_BOOKINGID = (xmlHRD_BOOKINGID.Descendants("HRD_BOOKINGID")).First().Value;
                string HRD_CONFNUMBER = (xmlHRD_CONFNUMBER.Descendants("HRD_CONFNUMBER")).First().Value;
                string HBK_BKINGMODE = (xmlHBK_BKINGMODE.Descendants("HBK_BKINGMODE")).First().Value;
                string HRD_STATUS = (xmlHRD_STATUS.Descendants("HRD_STATUS")).First().Value;
                string HRD_BKSTATUS = (xmlHRD_BKSTATUS.Descendants("HRD_BKSTATUS")).First().Value;
                string HRD_UPDATEDBY = (xmlHRD_UPDATEDBY.Descendants("HRD_UPDATEDBY")).First().Value;
                
                // Names must match the procedure's parameters. A stored-procedure call binds by
                // name, so @HRD_BKSTATUS sitting last does not matter. The room number goes as an
                // int and all other values as strings.
                SqlParameter[] _arParms = new SqlParameter[8];
                _arParms[0] = new SqlParameter("@HBK_BKINGSEQ", HBK_BKINGSEQ);
                _arParms[1] = new SqlParameter("@HRD_ROOMNO", HRD_ROOMNO);
                _arParms[2] = new SqlParameter("@HRD_BOOKINGID", HRD_BOOKINGID);
                _arParms[3] = new SqlParameter("@HRD_CONFNUMBER", HRD_CONFNUMBER);
                _arParms[4] = new SqlParameter("@HBK_BKINGMODE", HBK_BKINGMODE);
                _arParms[5] = new SqlParameter("@HRD_STATUS", HRD_STATUS);
                _arParms[6] = new SqlParameter("@HRD_UPDATEDBY", HRD_UPDATEDBY);
                _arParms[7] = new SqlParameter("@HRD_BKSTATUS", HRD_BKSTATUS);

                    int retValue = SqlHelper.ExecuteNonQuery(con, CommandType.StoredProcedure, "UpdateHTL_RoomDetails", _arParms);

                strReturnData.Append("<UpdateHTL_RoomDetails>");
                // Only a return of exactly -1 counts as success. Any other value, such as 1,
                // produces "Not Submited".
                if (Convert.ToString(retValue) == "-1")
                { strReturnData.Append("<Status>Submit Successfully</Status>"); }
                else { strReturnData.Append("<Status>Not Submited</Status>"); }
                strReturnData.Append("</UpdateHTL_RoomDetails>");
            }
            catch (Exception ex)
            {
                // The exception message is escaped, so characters such as '<' or '&' in it keep
                // the returned XML well-formed.
                strReturnData.Append("<Exception>");
                strReturnData.Append("<Error>" + SecurityElement.Escape(ex.Message.ToString()) + "</Error>");
                strReturnData.Append("</Exception>");

            }
            return strReturnData.ToString();
        }

        
        /// <summary>
        /// Follows the same flow as UpdateHTL_RoomDetails but also reads HRD_RMDTLSEQ and sends it
        /// as the first of nine parameters to UpdateHTL_RoomDetailsForExpedia. Request and reply
        /// still use the UpdateHTL_RoomDetails element name, so a request built for the other
        /// operation works here only if it also carries HRD_RMDTLSEQ.
        /// </summary>
        public string UpdateHTL_RoomDetailsForExpedia(string xmlRequest)
        {
            StringBuilder strReturnData = new StringBuilder();
            try
            {
                XDocument sd = XDocument.Parse(xmlRequest);

                XDocument xmlHRD_RMDTLSEQ = XDocument.Parse((sd.Descendants("UpdateHTL_RoomDetails").Elements("HRD_RMDTLSEQ")).First().ToString());
                XDocument xmlHBK_BKINGSEQ = XDocument.Parse((sd.Descendants("UpdateHTL_RoomDetails").Elements("HBK_BKINGSEQ")).First().ToString());
                XDocument xmlHRD_ROOMNO = XDocument.Parse((sd.Descendants("UpdateHTL_RoomDetails").Elements("HRD_ROOMNO")).First().ToString());
                XDocument xmlHRD_BOOKINGID = XDocument.Parse((sd.Descendants("UpdateHTL_RoomDetails").Elements("HRD_BOOKINGID")).First().ToString());
                XDocument xmlHRD_CONFNUMBER = XDocument.Parse((sd.Descendants("UpdateHTL_RoomDetails").Elements("HRD_CONFNUMBER")).First().ToString());
                XDocument xmlHBK_BKINGMODE = XDocument.Parse((sd.Descendants("UpdateHTL_RoomDetails").Elements("HBK_BKINGMODE")).First().ToString());
                XDocument xmlHRD_STATUS = XDocument.Parse((sd.Descendants("UpdateHTL_RoomDetails").Elements("HRD_STATUS")).First().ToString());
                XDocument xmlHRD_BKSTATUS = XDocument.Parse((sd.Descendants("UpdateHTL_RoomDetails").Elements("HRD_BKSTATUS")).First().ToString());
                XDocument xmlHRD_UPDATEDBY = XDocument.Parse((sd.Descendants("UpdateHTL_RoomDetails").Elements("HRD_UPDATEDBY")).First().ToString());

                string strConnectionString = this.strConnectionString.ToString();
                SqlConnection con = new SqlConnection(strConnectionString.ToString());

                // HRD_RMDTLSEQ stays a string, unlike HRD_ROOMNO, so its content is not checked
                // here.
                string HRD_RMDTLSEQ = (xmlHRD_RMDTLSEQ.Descendants("HRD_RMDTLSEQ")).First().Value;
                string HBK_BKINGSEQ = (xmlHBK_BKINGSEQ.Descendants("HBK_BKINGSEQ")).First().Value;
                int HRD_ROOMNO = int.Parse((xmlHRD_ROOMNO.Descendants("HRD_ROOMNO")).First().Value);
                string HRD_BOOKINGID = (xmlHRD_BOOKINGID.Descendants("HRD_BOOKINGID")).First().Value;
                string HRD_CONFNUMBER = (xmlHRD_CONFNUMBER.Descendants("HRD_CONFNUMBER")).First().Value;
                string HBK_BKINGMODE = (xmlHBK_BKINGMODE.Descendants("HBK_BKINGMODE")).First().Value;
                string HRD_STATUS = (xmlHRD_STATUS.Descendants("HRD_STATUS")).First().Value;
                string HRD_BKSTATUS = (xmlHRD_BKSTATUS.Descendants("HRD_BKSTATUS")).First().Value;
                string HRD_UPDATEDBY = (xmlHRD_UPDATEDBY.Descendants("HRD_UPDATEDBY")).First().Value;

                SqlParameter[] _arParms = new SqlParameter[9];
                _arParms[0] = new SqlParameter("@HRD_RMDTLSEQ", HRD_RMDTLSEQ);
                _arParms[1] = new SqlParameter("@HBK_BKINGSEQ", HBK_BKINGSEQ);
                _arParms[2] = new SqlParameter("@HRD_ROOMNO", HRD_ROOMNO);
                _arParms[3] = new SqlParameter("@HRD_BOOKINGID", HRD_BOOKINGID);
                _arParms[4] = new SqlParameter("@HRD_CONFNUMBER", HRD_CONFNUMBER);
                _arParms[5] = new SqlParameter("@HBK_BKINGMODE", HBK_BKINGMODE);
                _arParms[6] = new SqlParameter("@HRD_STATUS", HRD_STATUS);
                _arParms[7] = new SqlParameter("@HRD_UPDATEDBY", HRD_UPDATEDBY);
                _arParms[8] = new SqlParameter("@HRD_BKSTATUS", HRD_BKSTATUS);

                 int retValue = SqlHelper.ExecuteNonQuery(con, CommandType.StoredProcedure, "UpdateHTL_RoomDetailsForExpedia", _arParms);

                strReturnData.Append("<UpdateHTL_RoomDetails>");
                if (Convert.ToString(retValue) == "-1")
                { strReturnData.Append("<Status>Submit Successfully</Status>"); }
                else { strReturnData.Append("<Status>Not Submited</Status>"); }
                strReturnData.Append("</UpdateHTL_RoomDetails>");
            }
            catch (Exception ex)
            {
                strReturnData.Append("<Exception>");
                strReturnData.Append("<Error>" + ex.Message.ToString() + "</Error>");
                strReturnData.Append("</Exception>");

            }
            return strReturnData.ToString();
        }
        /// <summary>
        /// Records one click by reading Page, ButtonID, UserID and UserSession from ClickEventLog
        /// children and sending them, all as strings, to InsertClickEventLog. The connection object
        /// is built before parsing, but nothing contacts the database until SqlHelper runs. A
        /// malformed request therefore still leaves the database untouched.
        /// </summary>
        public string InsertClickEventLog(string xmlRequest)
        {
            StringBuilder strReturnData = new StringBuilder();
            try
            {

                string strConnectionString = this.strConnectionString.ToString();
                SqlConnection con = new SqlConnection(strConnectionString.ToString());

                XDocument sd = XDocument.Parse(xmlRequest);
                XDocument xmlPage = XDocument.Parse((sd.Descendants("ClickEventLog").Elements("Page")).First().ToString());
                XDocument xmlButtonID = XDocument.Parse((sd.Descendants("ClickEventLog").Elements("ButtonID")).First().ToString());
                XDocument xmlUserID = XDocument.Parse((sd.Descendants("ClickEventLog").Elements("UserID")).First().ToString());
                XDocument xmlUserSession = XDocument.Parse((sd.Descendants("ClickEventLog").Elements("UserSession")).First().ToString());

                string Page = (xmlPage.Descendants("Page")).First().Value;
                string ButtonID = (xmlButtonID.Descendants("ButtonID")).First().Value;
                string UserID = (xmlUserID.Descendants("UserID")).First().Value;
                string UserSession = (xmlUserSession.Descendants("UserSession")).First().Value;

                SqlParameter[] _arParms = new SqlParameter[4];
                _arParms[0] = new SqlParameter("@Page", Page);
                _arParms[1] = new SqlParameter("@ButtonID", ButtonID);
                _arParms[2] = new SqlParameter("@UserID", UserID);
                _arParms[3] = new SqlParameter("@UserSession", UserSession);

                  // The same -1 success rule as the room-detail updates decides the Status text
                  // below.
                  int retValue = SqlHelper.ExecuteNonQuery(con, CommandType.StoredProcedure, "InsertClickEventLog",_arParms);

                strReturnData.Append("<InsertClickEventLog>");
                if (Convert.ToString(retValue) == "-1")
                { strReturnData.Append("<Status>Submit Successfully</Status>"); }
                else { strReturnData.Append("<Status>Not Submited</Status>"); }
                strReturnData.Append("</InsertClickEventLog>");
            }
            catch (Exception ex)
            {
                strReturnData.Append("<Exception>");
                strReturnData.Append("<Error>" + ex.Message.ToString() + "</Error>");
                strReturnData.Append("</Exception>");

            }
            return strReturnData.ToString();
        }
        /// <summary>
        /// Stores one mail record through InsertEmailDetails. Nothing in this method sends mail.
        /// The nine values come from the first EmailDetails children of each name.
        /// </summary>
        public string InsertEmailDetails(string xmlRequest)
        {
            StringBuilder strReturnData = new StringBuilder();
            try
            {

                string strConnectionString = this.strConnectionString.ToString();
                SqlConnection con = new SqlConnection(strConnectionString.ToString());

                XDocument sd = XDocument.Parse(xmlRequest);
                XDocument xmlFrom = XDocument.Parse((sd.Descendants("EmailDetails").Elements("From")).First().ToString());
                XDocument xmlTo = XDocument.Parse((sd.Descendants("EmailDetails").Elements("To")).First().ToString());
                XDocument xmlCc = XDocument.Parse((sd.Descendants("EmailDetails").Elements("Cc")).First().ToString());
                XDocument xmlBcc = XDocument.Parse((sd.Descendants("EmailDetails").Elements("Bcc")).First().ToString());
                XDocument xmlSubject = XDocument.Parse((sd.Descendants("EmailDetails").Elements("Subject")).First().ToString());
                XDocument xmlMailBody = XDocument.Parse((sd.Descendants("EmailDetails").Elements("MailBody")).First().ToString());
                XDocument xmlIsBodyHtml = XDocument.Parse((sd.Descendants("EmailDetails").Elements("IsBodyHtml")).First().ToString());
                XDocument xmlStatus = XDocument.Parse((sd.Descendants("EmailDetails").Elements("Status")).First().ToString());
                XDocument xmlRemark = XDocument.Parse((sd.Descendants("EmailDetails").Elements("Remark")).First().ToString());

                string From = (xmlFrom.Descendants("From")).First().Value;
                string To = (xmlTo.Descendants("To")).First().Value;
                string Cc = (xmlCc.Descendants("Cc")).First().Value;
                string Bcc = (xmlBcc.Descendants("Bcc")).First().Value;
                string Subject = (xmlSubject.Descendants("Subject")).First().Value;
                string MailBody = (xmlMailBody.Descendants("MailBody")).First().Value;
                // IsBodyHtml and Status must be integer text such as 1 or 0. "true" fails
                // int.Parse and ends in the Exception reply. An empty Cc or Bcc element is
                // accepted and passed as an empty string.
                int IsBodyHtml = int.Parse((xmlIsBodyHtml.Descendants("IsBodyHtml")).First().Value);
                int Status = int.Parse((xmlStatus.Descendants("Status")).First().Value);
                string Remark = (xmlRemark.Descendants("Remark")).First().Value;
                SqlParameter[] _arParms = new SqlParameter[9];
                _arParms[0] = new SqlParameter("@From", From);
                _arParms[1] = new SqlParameter("@To", To);
                _arParms[2] = new SqlParameter("@Cc", Cc);
                _arParms[3] = new SqlParameter("@Bcc", Bcc);
                _arParms[4] = new SqlParameter("@Subject", Subject);
                _arParms[5] = new SqlParameter("@MailBody", MailBody);
                _arParms[6] = new SqlParameter("@IsBodyHtml", IsBodyHtml);
                _arParms[7] = new SqlParameter("@Status", Status);
                _arParms[8] = new SqlParameter("@Remark", Remark);

                    int retValue = SqlHelper.ExecuteNonQuery(con, CommandType.StoredProcedure, "InsertEmailDetails", _arParms);

                strReturnData.Append("<InsertEmailDetails>");
                if (Convert.ToString(retValue) == "-1")
                { strReturnData.Append("<Status>Submit Successfully</Status>"); }
                else { strReturnData.Append("<Status>Not Submited</Status>"); }
                strReturnData.Append("</InsertEmailDetails>");
            }
            catch (Exception ex)
            {
                strReturnData.Append("<Exception>");
                strReturnData.Append("<Error>" + ex.Message.ToString() + "</Error>");
                strReturnData.Append("</Exception>");

            }
            return strReturnData.ToString();
        }
        /// <summary>
        /// Returns the procedure's result set for one sales manager. On any failure the caller gets
        /// a fault carrying the error text built in the catch block, so a failure is not taken for
        /// "no data".
        /// </summary>
        public System.Data.DataSet GetSalesManagerDetails(int SalesManagerId)
        {
            StringBuilder strReturnData = new StringBuilder();
            // Starts as an empty DataSet and is replaced by the helper's result. It reaches the
            // caller only on success, because the catch always throws.
            DataSet dsResult=new DataSet();
            try
            {
                string Connect = strConnectionString.ToString();
                // The single @SalesManagerID parameter carries the int argument as it is. No range
                // check is made, so zero or a negative id goes to the procedure unchanged.
                dsResult= SqlHelper.ExecuteDataset(new SqlConnection(Connect.ToString()), CommandType.StoredProcedure, "B2B_GetSalesManagerDetails",new  SqlParameter("@SalesManagerID", SalesManagerId));
                
            }
            catch (Exception ex)
            {
                strReturnData.Append("<Exception>");
                strReturnData.Append("<Error>" + ex.Message.ToString() + "</Error>");
                strReturnData.Append("</Exception>");
                throw new FaultException(strReturnData.ToString());
            }
            return dsResult;
        }
        #region EBOSS Service
        /// <summary>
        /// Posts EBossXML and interprets the reply by TblName. TblName is compared
        /// case-sensitively, but B2B_UpdateEBossStatus receives it lowercased. For example,
        /// "Receipt" matches none of the checks, keeps status "0", returns "0" and is recorded as
        /// "receipt". The database record is written only after the HTTP exchange and reply parsing
        /// succeed; an exception before that skips it.
        /// </summary>
        public string CallEBoss(string EBossXML, string strURL, string TblName, string ID, string Username, string Password)
        {
            StringBuilder strReturnData = new StringBuilder();
            string docXML = string.Empty;
            HttpWebResponse httpRes = null;
            Stream stPost = null;
            // These defaults stay in place unless the reply overwrites them. A successful
            // HTL_Invoice call sets only InvoiceNumber, so it answers the balance default "AED
            // 0.00". strDate comes from the local clock in the current culture as weekday, day,
            // month name, year and 24-hour time, and is used only in the creditcheck answer.
            string DepositBalanceCurrency = "AED", DepositBalance = "0.00", AvailableCreditBalance = "0.00", CreditValidityPeriod = "0", strDate = DateTime.Now.ToString("dddd, dd MMMM yyyy HH:mm:ss"), CreditNoteNumber = string.Empty, InvoiceNumber = string.Empty, ReceiptNumber = string.Empty, balance = "AED 0.00", ReceiptStatus = string.Empty;
            
            
            try
            {
                // UTF-8 keeps every character of the request, accented names included.
                // ContentLength must equal this byte count, or the write below fails.
                byte[] byteArray = Encoding.UTF8.GetBytes(EBossXML);
                // A URL whose scheme does not yield an HttpWebRequest fails this cast. The failure
                // ends in the catch, and no status is recorded.
                HttpWebRequest httpReq = (HttpWebRequest)WebRequest.Create(strURL);
                httpReq.Method = "POST";
                httpReq.ContentType = "text/xml";
                httpReq.ContentLength = byteArray.Length;
                httpReq.Credentials = new NetworkCredential(Username, Password);

                // Closing the stream after the write completes the body before GetResponse. The
                // finally block disposes it again, which a closed stream tolerates.
                stPost = httpReq.GetRequestStream();
                stPost.Write(byteArray, 0, byteArray.Length);
                stPost.Close();

                // GetResponse throws WebException for an error HTTP status. Such a reply goes to
                // the catch, so no status row is written for it.
                httpRes = (HttpWebResponse)httpReq.GetResponse();
                // The whole reply is read as text. Without a byte order mark, the StreamReader
                // decodes it as UTF-8.
                docXML = new StreamReader(httpRes.GetResponseStream()).ReadToEnd();
                // status is "1" for success and "0" otherwise. It is sent to the database and is,
                // for several tables, the answer itself.
                string status = "0";
                string CreditNumber = string.Empty;
                if (TblName == "branch" || TblName == "agency")
                {
                    // The check only searches the text, case-insensitively via ToLower, so any
                    // reply containing "successfully" counts, and no parsing happens.
                    if (docXML.ToLower().Contains("successfully"))
                    {
                        status = "1";
                    }
                    else
                    {
                        status = "0";
                    }
                }
                // These two checks are separate ifs. A TblName in neither list keeps status "0"
                // and skips all parsing.
                if (TblName == "receipt" || TblName == "creditcheck" || TblName == "HTL_Invoice" || TblName == "HTL_CreditNote" || TblName == "HTL_InvoiceDetails" || TblName == "HTL_CreditNoteStatus" || TblName == "RecieptStatus" || TblName == "DepositStatus" || TblName=="statementofaccounts")
                {
                    // Failure for these tables is detected only by the phrase "processing error".
                    // Any other reply sets status "1" and then goes to the table-specific parsing,
                    // where a missing table, row or column throws.
                    if (docXML.ToLower().Contains("processing error"))
                    {
                       
                        status = "0";
                        if (TblName == "HTL_CreditNote")
                        {
                            DataSet ds = ConvertXMLToDataSet(docXML.ToString());
                            // A failed credit note answers "0$" followed by the first column of
                            // the first Detail row. The caller gets the status and that value in
                            // one string split at the dollar sign.
                            CreditNumber = status + "$" + ds.Tables["Detail"].Rows[0][0].ToString();
                        }
                    }
                    else
                    {
                        status = "1";
                        if (TblName == "creditcheck")
                        {
                            DataSet ds = ConvertXMLToDataSet(docXML.ToString());
                            // The creditcheck fields are read by fixed column positions. If the
                            // reply's element order changes, the wrong values are picked up
                            // silently. If a table is missing, the call ends in the catch.
                            DepositBalanceCurrency = ds.Tables["DepositBalance"].Rows[0][0].ToString();
                            DepositBalance = ds.Tables["DepositBalance"].Rows[0][1].ToString();
                            AvailableCreditBalance = ds.Tables["AvailableCreditBalance"].Rows[0][1].ToString();
                            CreditValidityPeriod = ds.Tables["Body"].Rows[0][5].ToString();
                        }
                        else if (TblName == "receipt")
                        {
                            DataSet ds = ConvertXMLToDataSet(docXML.ToString());
                            // Joins columns 0 and 1 of the first AgencyGlobalBalance row with a
                            // space. A row holding AED and 150.00 gives "AED 150.00", the same
                            // shape as the default.
                            balance = ds.Tables["AgencyGlobalBalance"].Rows[0][0].ToString() + " " + ds.Tables["AgencyGlobalBalance"].Rows[0][1].ToString();
                            // ReceiptNumber is read by column name and stored through @RecieptNo.
                            // The caller gets balance instead.
                            ReceiptNumber = ds.Tables["Body"].Rows[0]["ReceiptNumber"].ToString();
                        }
                        else if (TblName == "HTL_Invoice")
                        {
                            DataSet ds = ConvertXMLToDataSet(docXML.ToString());
                            // InvoiceNumber reaches only the database through @InvoiceNo.
                            InvoiceNumber = ds.Tables["Body"].Rows[0]["InvoiceNumber"].ToString();
                        }
                        else if (TblName == "HTL_CreditNote")
                        {

                            DataSet ds = ConvertXMLToDataSet(docXML.ToString());
                            // CreditNoteNumber is stored separately through @CreditNoteNumber.
                            CreditNoteNumber = ds.Tables["Body"].Rows[0]["CreditNoteNumber"].ToString();
                            // On success the whole raw reply is kept, and it is later returned in
                            // place of balance.
                            CreditNumber = docXML.ToString();
                        }

                        else if (TblName == "HTL_InvoiceDetails")
                        {
                            DataSet ds = ConvertXMLToDataSet(docXML.ToString());
                            // Unlike the receipt case, currency and amount are read by column
                            // name, so column order in InvoiceDetails does not matter here.
                            balance = ds.Tables["InvoiceDetails"].Rows[0]["AgencyBalanceCurrency"].ToString() + " " + ds.Tables["InvoiceDetails"].Rows[0]["AgencyBalance"].ToString();
                        }
                        else if (TblName == "HTL_CreditNoteStatus")
                        {
                            DataSet ds = ConvertXMLToDataSet(docXML.ToString());
                            // Columns 4 and 5 of the first CreditNoteDetails row are read by
                            // position and joined with a space. A reply with fewer than six
                            // columns throws and ends in the catch.
                            balance = ds.Tables["CreditNoteDetails"].Rows[0][4].ToString() + " " + ds.Tables["CreditNoteDetails"].Rows[0][5].ToString();
                        }
                        else if (TblName == "RecieptStatus")
                        {
                            DataSet ds = ConvertXMLToDataSet(docXML.ToString());
                            // Reads the second table by index, not by name, and the eighth column
                            // of its first row. A change in the reply's structure shifts which
                            // value is returned.
                            ReceiptStatus = ds.Tables[1].Rows[0][7].ToString();
                        }
                    }

                }
                // The status row is written for every TblName that got this far, including names
                // none of the checks know, which are recorded with status "0".
                string ConnectionString = this.strConnectionString.ToString();
                SqlConnection con = new SqlConnection(ConnectionString.ToString());
                SqlParameter parTblName = new SqlParameter("@TblName", TblName.ToLower());
                SqlParameter parID = new SqlParameter("@ID", ID);
                SqlParameter parEBossStatus = new SqlParameter("@EBossStatus", status);
                SqlParameter parCreditNoteNumber = new SqlParameter("@CreditNoteNumber", CreditNoteNumber);
                // Both the request and the raw reply are stored, so the record holds the full
                // exchange whatever the status.
                SqlParameter parEBossReq = new SqlParameter("@EBossReq", EBossXML);
                SqlParameter parEBossRes = new SqlParameter("@EBossRes", docXML.ToString());
                SqlParameter parRecieptNo = new SqlParameter("@RecieptNo", ReceiptNumber);
                SqlParameter parInvoiceNo = new SqlParameter("@InvoiceNo", InvoiceNumber);
                int ret = SqlHelper.ExecuteNonQuery(con, CommandType.StoredProcedure, "B2B_UpdateEBossStatus", parTblName, parID, parEBossStatus, parCreditNoteNumber, parEBossReq, parEBossRes, parRecieptNo, parInvoiceNo);
                
                // For these five tables a failure answers "0" (or the "0$..." string for a credit
                // note). A success answers balance (or the raw reply for a credit note). receipt,
                // HTL_InvoiceDetails and HTL_CreditNoteStatus thus return a "currency amount"
                // text, while HTL_Invoice returns the unchanged default.
                if (TblName == "receipt" || TblName == "HTL_Invoice" || TblName == "HTL_CreditNote" || TblName == "HTL_InvoiceDetails" || TblName == "HTL_CreditNoteStatus")
                {
                    if (status == "0")
                    {
                        if (TblName == "HTL_CreditNote")
                        { status = CreditNumber; }
                        return status;
                    }
                    else
                    {
                        if (TblName == "HTL_CreditNote")
                        {
                            balance = CreditNumber;
                        }
                        return balance;
                    }
                    
                }
                else if (TblName == "creditcheck")
                {
                    // Joins five fields with slashes, e.g. "AED/1000.00/500.00/30/" followed by
                    // the date. The date format adds no slash of its own, so a caller can split on
                    // "/".
                    return DepositBalanceCurrency + "/" + DepositBalance + "/" + AvailableCreditBalance + "/" + CreditValidityPeriod + "/" + strDate;
                }
                else if (TblName == "DepositStatus" || TblName == "statementofaccounts")
                {
                    // Both tables return the raw reply whatever the status, so a "processing
                    // error" reply is passed on as it is.
                    return docXML;
                }
                else if (TblName == "RecieptStatus")
                {
                    // A failure answers "0", and a success answers the value read from the reply.
                    if (status == "0")
                    {
                        return status;
                    }
                    else
                    {
                        return ReceiptStatus;
                    }
                }
                else
                {
                    // This branch covers branch, agency and any TblName not handled above. It
                    // answers only "0" or "1".
                    return status;
                }                
            }
            catch (Exception ex)
            {
                // The failure is answered with its error detail in place of the status.
                strReturnData.Append("<Exception>");
                strReturnData.Append("<Error>" + ex.Message.ToString() + "</Error>");
                strReturnData.Append("</Exception>");
            }
            finally
            {
                // The finally block also runs after each return in the try block, so the response
                // is closed on success as well as failure.
                if (stPost != null)
                    stPost.Dispose();
                if (httpRes != null)
                    httpRes.Close();
            }            
            // Reached only after an exception. The caller receives the error detail.
            return strReturnData.ToString();
        }        
        #endregion EBOSS Service
    }
}
