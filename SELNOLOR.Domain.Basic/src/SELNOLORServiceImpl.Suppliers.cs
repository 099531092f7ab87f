/*
 * Provides service operations that read and write air supplier, hotel supplier, privilege, bank
 * deposit and payment records through stored procedures, plus a small file logger. Most methods
 * parse an XML request string with XDocument and copy the text of named elements into
 * SqlParameters, using an empty string for an absent element except the query-type element, which
 * must exist. Each call then runs one procedure via SqlHelper on a new connection built from the
 * ConnString app setting. Read methods return the DataSet and turn failures into a FaultException
 * whose reason is an Exception/Error XML body. Write methods return a small XML string, either
 * Status success or that same Exception body, instead of throwing.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.ServiceModel;
using System.Xml.Linq;
using System.Text.RegularExpressions;
using EVDEFEN.ErrorLog;
using SELNOLOR.Domain.Basic.DAL;
using SELNOLOR.Interface.Basic;
using System.ServiceModel.Activation;
using System.Data;

namespace SELNOLOR.Domain.Basic
{
    public partial class SELNOLORServiceImpl : IB2BTMPService
    {

        #region "-------------------DECLARATION-----------------"
        SELNOLOR.Domain.Basic.common.CommonClass ObjCommonClass = new common.CommonClass();
        EVDEFEN.ErrorLog.ErrorLog ObjErrorLog = new ErrorLog();
        /// <summary>
        /// Read once when the instance is built; if the ConnString key is absent this is null, so
        /// every later strConnectionString.ToString() throws NullReferenceException, which then
        /// lands in that method's catch.
        /// </summary>
        String strConnectionString = System.Configuration.ConfigurationSettings.AppSettings["ConnString"];
        // A bare '&' in an affiliate deposit request, one that starts no entity such as &amp;.
        static readonly Regex BareAmpersand = new Regex("&(?!(amp|lt|gt|quot|apos|#[0-9]+|#x[0-9a-fA-F]+);)");
        #endregion
        #region Get Air suppler details        
        /// <summary>
        /// Reads air supplier rows: each FLT_ element present in the request fills its parameter
        /// and an absent one becomes an empty string, so a request holding only FLT_QType sends six
        /// empty strings plus the query type.
        /// </summary>
        public DataSet GetAirSupplerDetails(string xmlRequest)
        {
            var sb = new StringBuilder();
            var ds = new DataSet();
            // Parsing sits outside the try, so malformed XML escapes as an XmlException rather
            // than as a FaultException.
            XDocument xdoc = XDocument.Parse(xmlRequest);
            try
            {
                // FLT_QType is read with First() and no Any() guard, so a request without it
                // throws InvalidOperationException, which the catch turns into a fault;
                // Descendants matches at any depth and the first match wins when a tag repeats.
                ds = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "sp_GetAirSupplierDetails", new SqlParameter("@FLT_UserId", Convert.ToString(xdoc.Descendants("FLT_UserId").Any() == true ? xdoc.Descendants("FLT_UserId").First().Value : "")), new SqlParameter("@FLT_PCC", Convert.ToString(xdoc.Descendants("FLT_PCC").Any() == true ? xdoc.Descendants("FLT_PCC").First().Value : "")), new SqlParameter("@FLT_STATUS", Convert.ToString(xdoc.Descendants("FLT_STATUS").Any() == true ? xdoc.Descendants("FLT_STATUS").First().Value : "")), new SqlParameter("@FLT_Url", Convert.ToString(xdoc.Descendants("FLT_Url").Any() == true ? xdoc.Descendants("FLT_Url").First().Value : "")), new SqlParameter("@FLT_Username", Convert.ToString(xdoc.Descendants("FLT_Username").Any() == true ? xdoc.Descendants("FLT_Username").First().Value : "")), new SqlParameter("@FLT_Password", Convert.ToString(xdoc.Descendants("FLT_Password").Any() == true ? xdoc.Descendants("FLT_Password").First().Value : "")), new SqlParameter("@FLT_QType", Convert.ToString(xdoc.Descendants("FLT_QType").First().Value)));
            }
            catch (Exception ex)
            {
                sb.Append("<Exception>");
                sb.Append("<Error>" + ex.Message.ToString() + "</Error>");
                sb.Append("</Exception>");
                // Callers receive the error as a FaultException whose reason text is the
                // Exception/Error XML built above, not as a returned DataSet.
                throw new FaultException(sb.ToString());
            }
            return ds;
        }

        #endregion
        #region 'ADMIN SIDE -Manage Air suppler'
        /// <summary>
        /// Sends the same seven air supplier parameters to the same procedure as
        /// GetAirSupplerDetails but through ExecuteNonQuery, so any rows are discarded and the
        /// outcome is reported as XML text.
        /// </summary>
        public string ManageAirSupplerDetails(string xmlRequest)
        {
            var sb = new StringBuilder();
            DataSet ds = new DataSet();
            // As in the read method, a malformed request throws here before the try and never
            // becomes an Exception string.
            XDocument xdoc = XDocument.Parse(xmlRequest);
            try
            {
                SqlHelper.ExecuteNonQuery(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "sp_GetAirSupplierDetails", new SqlParameter("@FLT_UserId", Convert.ToString(xdoc.Descendants("FLT_UserId").Any() == true ? xdoc.Descendants("FLT_UserId").First().Value : "")), new SqlParameter("@FLT_PCC", Convert.ToString(xdoc.Descendants("FLT_PCC").Any() == true ? xdoc.Descendants("FLT_PCC").First().Value : "")), new SqlParameter("@FLT_STATUS", Convert.ToString(xdoc.Descendants("FLT_STATUS").Any() == true ? xdoc.Descendants("FLT_STATUS").First().Value : "")), new SqlParameter("@FLT_Url", Convert.ToString(xdoc.Descendants("FLT_Url").Any() == true ? xdoc.Descendants("FLT_Url").First().Value : "")), new SqlParameter("@FLT_Username", Convert.ToString(xdoc.Descendants("FLT_Username").Any() == true ? xdoc.Descendants("FLT_Username").First().Value : "")), new SqlParameter("@FLT_Password", Convert.ToString(xdoc.Descendants("FLT_Password").Any() == true ? xdoc.Descendants("FLT_Password").First().Value : "")), new SqlParameter("@FLT_QType", Convert.ToString(xdoc.Descendants("FLT_QType").First().Value)));
                // Success only means the call returned without an exception; the affected row
                // count is not examined.
                sb.Append("<Response>");
                sb.Append("<Status>success</Status>");
                sb.Append("</Response>");
            }
            catch (Exception ex)
            {
                // Failures are returned, not thrown, so callers must look for an Exception root in
                // the string to detect an error.
                sb.Append("<Exception>");
                sb.Append("<Error>" + ex.Message.ToString() + "</Error>");
                sb.Append("</Exception>");
            }
            return sb.ToString();
        }
        #endregion
        #region Get Hotel suppler details        
        /// <summary>
        /// Same pattern as the air read, using HTL_ elements; only four parameters are sent, so
        /// HTL_Url, HTL_Username, HTL_Password or HTL_ClIENTID in a request are ignored here.
        /// </summary>
        public DataSet GetHtlSupplerDetails(string xmlRequest)
        {
            var sb = new StringBuilder();
            var ds = new DataSet();
            XDocument xdoc = XDocument.Parse(xmlRequest);
            try
            {
                ds = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "sp_GetHtlSupplerDetails", new SqlParameter("@HTL_UserId", Convert.ToString(xdoc.Descendants("HTL_UserId").Any() == true ? xdoc.Descendants("HTL_UserId").First().Value : "")), new SqlParameter("@HTL_SuppName", Convert.ToString(xdoc.Descendants("HTL_SuppName").Any() == true ? xdoc.Descendants("HTL_SuppName").First().Value : "")), new SqlParameter("@HTL_STATUS", Convert.ToString(xdoc.Descendants("HTL_STATUS").Any() == true ? xdoc.Descendants("HTL_STATUS").First().Value : "")), new SqlParameter("@HTL_QType", Convert.ToString(xdoc.Descendants("HTL_QType").First().Value)));
            }
            catch (Exception ex)
            {
                sb.Append("<Exception>");
                sb.Append("<Error>" + ex.Message.ToString() + "</Error>");
                sb.Append("</Exception>");
                throw new FaultException(sb.ToString());
            }
            return ds;
        }

        #endregion
        #region 'ADMIN SIDE -Manage Hotel suppler'
        /// <summary>
        /// Sends eight HTL_ parameters, including URL, credentials and client id, to
        /// sp_GetHtlSupplerDetails; element names are case-sensitive, so the request must spell
        /// HTL_ClIENTID exactly as written in the call.
        /// </summary>
        public string ManageHtlSupplerDetails(string xmlRequest)
        {
            var sb = new StringBuilder();
            DataSet ds = new DataSet();
            XDocument xdoc = XDocument.Parse(xmlRequest);
            try
            {
                // HTL_QType is mandatory as in the read method; when it is missing the caller gets
                // the Exception string instead of success.
                SqlHelper.ExecuteNonQuery(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "sp_GetHtlSupplerDetails", new SqlParameter("@HTL_UserId", Convert.ToString(xdoc.Descendants("HTL_UserId").Any() == true ? xdoc.Descendants("HTL_UserId").First().Value : "")), new SqlParameter("@HTL_SuppName", Convert.ToString(xdoc.Descendants("HTL_SuppName").Any() == true ? xdoc.Descendants("HTL_SuppName").First().Value : "")), new SqlParameter("@HTL_STATUS", Convert.ToString(xdoc.Descendants("HTL_STATUS").Any() == true ? xdoc.Descendants("HTL_STATUS").First().Value : "")), new SqlParameter("@HTL_Url", Convert.ToString(xdoc.Descendants("HTL_Url").Any() == true ? xdoc.Descendants("HTL_Url").First().Value : "")), new SqlParameter("@HTL_Username", Convert.ToString(xdoc.Descendants("HTL_Username").Any() == true ? xdoc.Descendants("HTL_Username").First().Value : "")), new SqlParameter("@HTL_Password", Convert.ToString(xdoc.Descendants("HTL_Password").Any() == true ? xdoc.Descendants("HTL_Password").First().Value : "")), new SqlParameter("@HTL_ClIENTID", Convert.ToString(xdoc.Descendants("HTL_ClIENTID").Any() == true ? xdoc.Descendants("HTL_ClIENTID").First().Value : "")), new SqlParameter("@HTL_QType", Convert.ToString(xdoc.Descendants("HTL_QType").First().Value)));
                sb.Append("<Response>");
                sb.Append("<Status>success</Status>");
                sb.Append("</Response>");
            }
            catch (Exception ex)
            {
                sb.Append("<Exception>");
                sb.Append("<Error>" + ex.Message.ToString() + "</Error>");
                sb.Append("</Exception>");
            }
            return sb.ToString();
        }
        #endregion

        #region 'ADMIN SIDE -Get Privilege'
        /// <summary>
        /// The query-type element here is plain QType without a prefix, and since Descendants
        /// searches the whole document, a QType element at any depth satisfies it.
        /// </summary>
        public DataSet GetPrivilegeDetails(string xmlRequest)
        {
            var sb = new StringBuilder();
            var ds = new DataSet();
            XDocument xdoc = XDocument.Parse(xmlRequest);
            try
            {
                ds = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "sp_PrivilegeDetails", new SqlParameter("@PrivilegeID", Convert.ToString(xdoc.Descendants("PrivilegeID").Any() == true ? xdoc.Descendants("PrivilegeID").First().Value : "")), new SqlParameter("@PrivilegeName", Convert.ToString(xdoc.Descendants("PrivilegeName").Any() == true ? xdoc.Descendants("PrivilegeName").First().Value : "")), new SqlParameter("@PrivilegeDescription", Convert.ToString(xdoc.Descendants("PrivilegeDescription").Any() == true ? xdoc.Descendants("PrivilegeDescription").First().Value : "")), new SqlParameter("@PrivilegeGroupID", Convert.ToString(xdoc.Descendants("PrivilegeGroupID").Any() == true ? xdoc.Descendants("PrivilegeGroupID").First().Value : "")), new SqlParameter("@LinkText", Convert.ToString(xdoc.Descendants("LinkText").Any() == true ? xdoc.Descendants("LinkText").First().Value : "")), new SqlParameter("@LinkURL", Convert.ToString(xdoc.Descendants("LinkURL").Any() == true ? xdoc.Descendants("LinkURL").First().Value : "")), new SqlParameter("@QType", Convert.ToString(xdoc.Descendants("QType").First().Value)));
            }
            catch (Exception ex)
            {
                sb.Append("<Exception>");
                sb.Append("<Error>" + ex.Message.ToString() + "</Error>");
                sb.Append("</Exception>");
                throw new FaultException(sb.ToString());
            }
            return ds;
        }

        #endregion
        #region 'ADMIN SIDE -Manage Privilege suppler'
        public string ManagePrivilegeDetails(string xmlRequest)
        {
            var sb = new StringBuilder();
            DataSet ds = new DataSet();
            XDocument xdoc = XDocument.Parse(xmlRequest);
            try
            {
                // Sends the same seven privilege parameters as GetPrivilegeDetails, with QType
                // again required and the other six defaulting to empty strings.
                SqlHelper.ExecuteNonQuery(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "sp_PrivilegeDetails", new SqlParameter("@PrivilegeID", Convert.ToString(xdoc.Descendants("PrivilegeID").Any() == true ? xdoc.Descendants("PrivilegeID").First().Value : "")), new SqlParameter("@PrivilegeName", Convert.ToString(xdoc.Descendants("PrivilegeName").Any() == true ? xdoc.Descendants("PrivilegeName").First().Value : "")), new SqlParameter("@PrivilegeDescription", Convert.ToString(xdoc.Descendants("PrivilegeDescription").Any() == true ? xdoc.Descendants("PrivilegeDescription").First().Value : "")), new SqlParameter("@PrivilegeGroupID", Convert.ToString(xdoc.Descendants("PrivilegeGroupID").Any() == true ? xdoc.Descendants("PrivilegeGroupID").First().Value : "")), new SqlParameter("@LinkText", Convert.ToString(xdoc.Descendants("LinkText").Any() == true ? xdoc.Descendants("LinkText").First().Value : "")), new SqlParameter("@LinkURL", Convert.ToString(xdoc.Descendants("LinkURL").Any() == true ? xdoc.Descendants("LinkURL").First().Value : "")), new SqlParameter("@QType", Convert.ToString(xdoc.Descendants("QType").First().Value)));
                sb.Append("<Response>");
                sb.Append("<Status>success</Status>");
                sb.Append("</Response>");
            }
            catch (Exception ex)
            {
                sb.Append("<Exception>");
                sb.Append("<Error>" + ex.Message.ToString() + "</Error>");
                sb.Append("</Exception>");
            }
            return sb.ToString();
        }
        #endregion



        /**************************BOOKING ENGINE*****************/
        public string InsertBankDeposit(string xmlRequest)
        {
            // "0" is the answer for every failure path and for any result that does not have
            // exactly one row.
            string output = "0";
            try
            {
                // Every ampersand is replaced with the word "and" before parsing, so text such as
                // "A & B" in a field parses as "A and B" instead of failing the XML parse.
                XDocument objXML = XDocument.Parse(xmlRequest.Replace("&", "and"));
                DataSet ds = new DataSet();
                // Each value comes from a direct child of an AffiliateDeposit element via First(),
                // so all eight children are required and a missing one throws and yields "0";
                // pairing is by position, for example AD_BANKCHARGES feeds @Bank_Name and
                // AD_CREATEDBY feeds @DP_CreateDate.
                ds = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "SP_InsertUpdateAffiliateBankDeposit", new SqlParameter("@Bank_DP_AgencyName", Convert.ToString(objXML.Descendants("AffiliateDeposit").Elements("AD_AGNCODE").First().Value.ToString())), new SqlParameter("@Bank_DP_DPID", Convert.ToString(objXML.Descendants("AffiliateDeposit").Elements("AD_DEPOSITTYPEID").First().Value.ToString())), new SqlParameter("@Bank_DP_Currency", Convert.ToString(objXML.Descendants("AffiliateDeposit").Elements("AD_CURRENCY").First().Value.ToString())), new SqlParameter("@Bank_DP_Amount", Convert.ToString(objXML.Descendants("AffiliateDeposit").Elements("AD_AMOUNT").First().Value.ToString())), new SqlParameter("@Bank_Name", Convert.ToString(objXML.Descendants("AffiliateDeposit").Elements("AD_BANKCHARGES").First().Value.ToString())), new SqlParameter("@Bank_DP_Status", Convert.ToString(objXML.Descendants("AffiliateDeposit").Elements("AD_APPROVALTYPE").First().Value.ToString())), new SqlParameter("@Bank_DP_ApprovalStatus", Convert.ToString(objXML.Descendants("AffiliateDeposit").Elements("AD_ISAPPROVED").First().Value.ToString())), new SqlParameter("@DP_CreateDate", Convert.ToString(objXML.Descendants("AffiliateDeposit").Elements("AD_CREATEDBY").First().Value.ToString())));
                DataTable mydt = new DataTable();
                // Tables[0] throws if the procedure returns no result set, which also ends in "0".
                mydt = ds.Tables[0];
                // Only a single-row result is read: with zero or several rows output stays "0",
                // and with one row the loop runs once and returns that row's UPDATECHECK text.
                if (mydt.Rows.Count == 1)
                {

                    foreach (DataRow dr in mydt.Rows)
                    {
                        output = dr["UPDATECHECK"].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                output = "0";
            }
            return output;
        }
        /// <summary>
        /// Writes one payment record from the ManagePayment object's fields through
        /// Sp_ManagePayment and answers with a ManagePaymentDetails XML status.
        /// </summary>
        public string ManagePayment(ManagePayment managePayment)
        {
            var sb = new StringBuilder();
            try
            {
                string strConString = strConnectionString.ToString();

                // Parameters are matched by name, so their order here does not matter to the
                // procedure; @ResponseMessage is always sent as an empty string, while the
                // object's ResponseMessage goes to @PgResponseMessage.
                SqlParameter[] spParams = { new SqlParameter("@PayId", managePayment.PayId),
                                          new SqlParameter("@OrderId", managePayment.OrderId),
                                          new SqlParameter("@PaymentId", managePayment.PaymentId),
                                          new SqlParameter("@BookingId", managePayment.BookingId),
                                          new SqlParameter("@Product", managePayment.Product),
                                          new SqlParameter("@PGCode", managePayment.PGCode),
                                          new SqlParameter("@Currency", managePayment.Currency),
                                          new SqlParameter("@Amount", managePayment.Amount),
                                          new SqlParameter("@PaymentStatusCode", managePayment.PaymentStatusCode),
                                          new SqlParameter("@PgResponseMessage", managePayment.ResponseMessage),
                                          new SqlParameter("@PaymentMethod", managePayment.PaymentMethod),
                                          new SqlParameter("@AuthenticationRefNo", managePayment.AuthenticationRefNo),
                                          new SqlParameter("@CreatedBy", managePayment.CreatedBy),
                                          new SqlParameter("@PaymentStatus", managePayment.PaymentStatus),
                                          new SqlParameter("@ResponseMessage", ""),
                                      };

                // ExecuteNonQuery returns the number of rows affected, or -1 when the procedure
                // reports no count, for example under SET NOCOUNT ON.
                int iResult = SqlHelper.ExecuteNonQuery(new SqlConnection(strConString.ToString()), CommandType.StoredProcedure, "Sp_ManagePayment", spParams);

                sb.Append("<ManagePaymentDetails>");
                // Only exactly -1 counts as success; a procedure that reports, say, 1 affected row
                // produces Not Submited.
                if (Convert.ToString(iResult) == "-1")
                {
                    sb.Append("<Status>Submit Successfully</Status>");
                }
                else
                {
                    sb.Append("<Status>Not Submited</Status>");
                }
                sb.Append("</ManagePaymentDetails>");
            }
            catch (Exception ex)
            {
                // Errors are returned inside the string rather than thrown, matching the Manage
                // methods above.
                sb.Append("<Exception>");
                sb.Append("<Error>" + ex.Message.ToString() + "</Error>");
                sb.Append("</Exception>");
            }
            return sb.ToString();
        }

        /*--------Check Payment ------------*/
        public DataSet CheckPayment(ManagePayment managePayment)
        {
            StringBuilder sb = new StringBuilder();
            DataSet dsCheckPayment = new DataSet();
            try
            {
                // Looks up a payment by OrderId, PaymentId and BookingId through Sp_CheckPayment
                // and returns whatever result sets the procedure produces; the StringBuilder above
                // only builds the fault message.
                dsCheckPayment = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "Sp_CheckPayment",
                new SqlParameter("@OrderId", managePayment.OrderId)
            , new SqlParameter("@PaymentId", managePayment.PaymentId)
               , new SqlParameter("@BookingId", managePayment.BookingId)



                );
            }
            catch (Exception ex)
            {
                sb.Append("<Exception>");
                sb.Append("<Error>" + ex.Message.ToString() + "</Error>");
                sb.Append("</Exception>");
                // Like the other read methods, errors surface as a FaultException carrying the
                // Exception/Error XML.
                throw new FaultException(sb.ToString());

            }
            return dsCheckPayment;
        }




    }//end of class

    /// <summary>
    /// Appends text messages to log files under a per-day folder tree on the D: drive; both the
    /// path setup and the write are wrapped in catches that swallow failures, so a logging problem
    /// does not propagate to the caller.
    /// </summary>
    internal class Logger
    {
        /// <summary>
        /// Arguments map to path segments in order: directry, folder and Subfolder become nested
        /// folders, and FileName plus filetype form the file name, so
        /// ("Air","Search","Req","log","txt") gives
        /// D:\Log\ErrorLog\&lt;day&gt;\Air\Search\Req\log.txt.
        /// </summary>
        internal static void WriteLog(string directry, string folder, string Subfolder, string FileName, String message, string filetype)
        {
            try
            {
                // The day folder uses the local clock in day-month-year form, so each new day
                // starts a fresh folder tree.
                string Path = (DateTime.Now).ToString("dd-MM-yyyy");

                string sPathName = @"D:\Log\ErrorLog" + "\\" + Path + "\\" + directry + "\\" + folder + "\\" + Subfolder + "\\";
                string sFileName = sPathName + FileName + "." + filetype;

                // The test looks for a directory at the full file path rather than at sPathName,
                // so CreateDirectory is usually called; that does nothing when the folder already
                // exists and otherwise creates every missing level.
                if (!System.IO.Directory.Exists(Convert.ToString(sFileName)))
                {
                    System.IO.Directory.CreateDirectory(Convert.ToString(sPathName));
                }

                if (!System.IO.File.Exists(sFileName))
                {
                    // File.Create returns an open stream, and closing it at once releases the
                    // handle so AppendText below can open the file.
                    System.IO.File.Create(sFileName).Close();
                }

                try
                {
                    // AppendText opens in append mode, so each call adds one line after the
                    // existing content; Flush and Close write it out and free the file for the
                    // next call.
                    System.IO.StreamWriter sw = System.IO.File.AppendText(sFileName);
                    sw.WriteLine(message);
                    sw.Flush();
                    sw.Close();
                }
                catch (Exception ex)
                {
                    // Write errors are discarded here; clearing Data has no other effect, so the
                    // message is simply lost.
                    ex.Data.Clear();
                }
            }
            catch (Exception ex)
            {
                // Path and directory errors are discarded the same way, leaving no log entry and
                // no exception.
                ex.Data.Clear();
            }
        }/*close WriteLog Method*/
    }/*close Logger Class*/
}/*close namespace*/
