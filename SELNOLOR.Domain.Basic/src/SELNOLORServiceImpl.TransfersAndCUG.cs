/*
 * Each method takes an XML request string or a plain value, reads its inputs, calls one stored
 * procedure through SqlHelper on a new SqlConnection built from the class's strConnectionString,
 * and returns the result. There are three ways results come back: XML text assembled in a
 * StringBuilder, a DataSet, or a DataTable. Requests are read with LINQ to XML, taking the first
 * matching child element under a fixed parent name. The string-returning methods turn any
 * exception into an <Exception><Error> block. The DataSet methods put that same text into a
 * FaultException, and the DataTable method lets exceptions pass to its caller.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Security;
using System.Web;
using SELNOLOR.Domain.Basic.DAL;
using SELNOLOR.Interface.Basic;
using System.Xml.Linq;

namespace SELNOLOR.Domain.Basic
{
    public partial class SELNOLORServiceImpl : IB2BTMPService
    {
        /// <summary>
        /// Writes ten payment and pricing values from the first UpdateHTL_PGDetails children to the
        /// procedure of the same name and reports the outcome as an UpdateHTL_PGDetails XML status.
        /// Any parsing or database failure is returned as XML rather than thrown.
        /// </summary>
        public string UpdateHTL_RoomDetailsForPG(string xmlRequest)
        {

            // Starts empty and ends up holding exactly one of two responses: the status block or
            // the exception block.
            StringBuilder strResponse = new StringBuilder();
            try
            {
                // Malformed XML throws here, and the catch block turns that into an Error
                // response, so no database call is made.
                XDocument xdoc = XDocument.Parse(xmlRequest);
                // For each parameter, the first child with that name under any UpdateHTL_PGDetails
                // is serialised, parsed again as its own document, and its Value read back.
                // Because XDocument.Descendants includes the root, this yields the same text as
                // that element's Value. A missing child makes First throw
                // InvalidOperationException, which becomes an Error response. All values go to the
                // procedure as strings, so their conversion to numeric columns happens on the
                // database side.
                int iResult = SqlHelper.ExecuteNonQuery(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "UpdateHTL_RoomDetailsForPG", new SqlParameter("@HBK_BKINGSEQ", XDocument.Parse(xdoc.Descendants("UpdateHTL_PGDetails").Elements("HBK_BKINGSEQ").First().ToString()).Descendants("HBK_BKINGSEQ").First().Value), new SqlParameter("@HBK_BANKCHARGES", XDocument.Parse(xdoc.Descendants("UpdateHTL_PGDetails").Elements("HBK_BANKCHARGES").First().ToString()).Descendants("HBK_BANKCHARGES").First().Value), new SqlParameter("@HBK_BANKCHARGESVALUE", XDocument.Parse(xdoc.Descendants("UpdateHTL_PGDetails").Elements("HBK_BANKCHARGESVALUE").First().ToString()).Descendants("HBK_BANKCHARGESVALUE").First().Value), new SqlParameter("@HBK_PGCHARGES", XDocument.Parse(xdoc.Descendants("UpdateHTL_PGDetails").Elements("HBK_PGCHARGES").First().ToString()).Descendants("HBK_PGCHARGES").First().Value), new SqlParameter("@HBK_PGCHARGESVAL", XDocument.Parse(xdoc.Descendants("UpdateHTL_PGDetails").Elements("HBK_PGCHARGESVAL").First().ToString()).Descendants("HBK_PGCHARGESVAL").First().Value), new SqlParameter("@HBK_DISPLAYEDSELLINGPRICE", XDocument.Parse(xdoc.Descendants("UpdateHTL_PGDetails").Elements("HBK_DISPLAYEDSELLINGPRICE").First().ToString()).Descendants("HBK_DISPLAYEDSELLINGPRICE").First().Value), new SqlParameter("@HBK_BOOKINGAMOUNT", XDocument.Parse(xdoc.Descendants("UpdateHTL_PGDetails").Elements("HBK_BOOKINGAMOUNT").First().ToString()).Descendants("HBK_BOOKINGAMOUNT").First().Value), new SqlParameter("@HBK_RESAMOUNT", XDocument.Parse(xdoc.Descendants("UpdateHTL_PGDetails").Elements("HBK_RESAMOUNT").First().ToString()).Descendants("HBK_RESAMOUNT").First().Value), new SqlParameter("@HBK_COSTTOAGN", XDocument.Parse(xdoc.Descendants("UpdateHTL_PGDetails").Elements("HBK_COSTTOAGN").First().ToString()).Descendants("HBK_COSTTOAGN").First().Value), new SqlParameter("@HBK_COSTTOCUS", XDocument.Parse(xdoc.Descendants("UpdateHTL_PGDetails").Elements("HBK_COSTTOCUS").First().ToString()).Descendants("HBK_COSTTOCUS").First().Value));
                strResponse.Append("<UpdateHTL_PGDetails>");
                // Only a return of exactly -1 counts as success. Any other count, such as 0 or 1,
                // produces the Not Submited status, so a change in what the procedure reports for
                // affected rows changes the status text.
                if (Convert.ToString(iResult) == "-1")
                {
                    strResponse.Append("<Status>Submit Successfully</Status>");
                }
                else
                {
                    strResponse.Append("<Status>Not Submited</Status>");
                }
                strResponse.Append("</UpdateHTL_PGDetails>");
            }
            catch (Exception ex)
            {
                // Reached before anything else is appended, because every step that can throw runs
                // ahead of the opening tag, so the caller gets only this block.
                strResponse.Append("<Exception>");
                strResponse.Append("<Error>" + ex.Message.ToString() + "</Error>");
                strResponse.Append("</Exception>");
            }
            return strResponse.ToString();
        }

        /// <summary>
        /// Returns the first result set of GetB2B_AccountBookMaster for the given country code.
        /// There is no catch, so connection or procedure errors reach the caller directly.
        /// </summary>
        public DataTable GetB2B_AccountBookMaster(string ABM_COUNTRYCODE)
        {

            // This empty table is replaced on the next line and never returned.
            DataTable objDt = new DataTable();
            // Tables[0] throws if the procedure returns no result set, and that exception also
            // reaches the caller.
            objDt = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "GetB2B_AccountBookMaster", new SqlParameter("@ABM_COUNTRYCODE", ABM_COUNTRYCODE)).Tables[0];
            return objDt;
        }

        /// <summary>
        /// Reads fifteen filter values from the first children of TransferBookingReport and returns
        /// every result set of TRF_GetTransferReport as a DataSet. Failures are raised as a
        /// FaultException whose reason is XML error text, so a service client receives a fault
        /// rather than an empty DataSet.
        /// </summary>
        public DataSet GetTransferBookingReport(string xmlRequest)
        {

            // Used only to build the fault reason in the catch block.
            StringBuilder strResponse = new StringBuilder();
            // Replaced by the procedure result on success; the initial empty set is never
            // returned, because every failure throws.
            DataSet dsTransferReport = new DataSet();
            try
            {
                XDocument xdoc = XDocument.Parse(xmlRequest);
                // Every one of these elements is required: a missing one makes First throw, which
                // ends in a fault. An element that is present but empty gives an empty string, and
                // that is passed on unchanged.
                string AgencyCode = xdoc.Descendants("TransferBookingReport").Elements("AgencyCode").First().Value;
                string BranchCode = xdoc.Descendants("TransferBookingReport").Elements("BranchCode").First().Value;
                string UserID = xdoc.Descendants("TransferBookingReport").Elements("UserID").First().Value;
                string Flag = xdoc.Descendants("TransferBookingReport").Elements("Flag").First().Value;
                string Status = xdoc.Descendants("TransferBookingReport").Elements("Status").First().Value;
                string Datetype = xdoc.Descendants("TransferBookingReport").Elements("Datetype").First().Value;
                // Kept as text here and converted with Convert.ToDateTime only when the parameters
                // are built. It is parsed with the server thread's culture, so the day and month
                // order of the request has to match that culture.
                string FromDate = xdoc.Descendants("TransferBookingReport").Elements("FromDate").First().Value;
                string ToDate = xdoc.Descendants("TransferBookingReport").Elements("ToDate").First().Value;
                string Country = xdoc.Descendants("TransferBookingReport").Elements("Country").First().Value;
                string Opt = xdoc.Descendants("TransferBookingReport").Elements("Opt").First().Value;
                string FName = xdoc.Descendants("TransferBookingReport").Elements("FName").First().Value;
                string LName = xdoc.Descendants("TransferBookingReport").Elements("LName").First().Value;
                string TMID = xdoc.Descendants("TransferBookingReport").Elements("TMID").First().Value;
                string SupplierConfNumber = xdoc.Descendants("TransferBookingReport").Elements("SupplierConfNumber").First().Value;
                string LoginUserID = xdoc.Descendants("TransferBookingReport").Elements("LoginUserID").First().Value;
                // The procedure name is passed as written, including its trailing space.
                // SqlParameter objects are matched by name for stored procedures, so their order
                // here does not need to follow the order in which the XML was read.
                dsTransferReport = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "TRF_GetTransferReport ", new SqlParameter("@AgencyCode", AgencyCode), new SqlParameter("@BranchCode", BranchCode), new SqlParameter("@UserID", UserID), new SqlParameter("@Flag", Flag), new SqlParameter("@Status", Status), new SqlParameter("@Datetype", Datetype), new SqlParameter("@FromDate", Convert.ToDateTime(FromDate)), new SqlParameter("@ToDate", Convert.ToDateTime(ToDate)), new SqlParameter("@Country", Country), new SqlParameter("@LoginUserID", LoginUserID), new SqlParameter("@Opt", Opt), new SqlParameter("@FName", FName), new SqlParameter("@LName", LName), new SqlParameter("@TMID", TMID), new SqlParameter("@SupplierConfNumber", SupplierConfNumber));
            }
            catch (Exception ex)
            {
                strResponse.Append("<Exception>");
                strResponse.Append("<Error>" + ex.Message.ToString() + "</Error>");
                strResponse.Append("</Exception>");
                // Throwing here means the return below runs only after a successful query. The
                // fault reason text keeps the same XML shape that the string-returning methods
                // send back.
                throw new FaultException(strResponse.ToString());
            }
            return dsTransferReport;
        }

        /// <summary>
        /// Same flow as GetTransferBookingReport, but with one more required element,
        /// PromoCodeApplied, and a different procedure, CUG_TRF_GetTransferReport. Changes to the
        /// shared fifteen filters usually need to be made in both methods.
        /// </summary>
        public DataSet CUGGetTransferBookingReport(string xmlRequest)
        {

            StringBuilder strResponse = new StringBuilder();
            DataSet dsTransferReport = new DataSet();
            try
            {
                XDocument xdoc = XDocument.Parse(xmlRequest);
                string AgencyCode = xdoc.Descendants("TransferBookingReport").Elements("AgencyCode").First().Value;
                string BranchCode = xdoc.Descendants("TransferBookingReport").Elements("BranchCode").First().Value;
                string UserID = xdoc.Descendants("TransferBookingReport").Elements("UserID").First().Value;
                string Flag = xdoc.Descendants("TransferBookingReport").Elements("Flag").First().Value;
                string Status = xdoc.Descendants("TransferBookingReport").Elements("Status").First().Value;
                string Datetype = xdoc.Descendants("TransferBookingReport").Elements("Datetype").First().Value;
                string FromDate = xdoc.Descendants("TransferBookingReport").Elements("FromDate").First().Value;
                string ToDate = xdoc.Descendants("TransferBookingReport").Elements("ToDate").First().Value;
                string Country = xdoc.Descendants("TransferBookingReport").Elements("Country").First().Value;
                string Opt = xdoc.Descendants("TransferBookingReport").Elements("Opt").First().Value;
                string FName = xdoc.Descendants("TransferBookingReport").Elements("FName").First().Value;
                string LName = xdoc.Descendants("TransferBookingReport").Elements("LName").First().Value;
                string TMID = xdoc.Descendants("TransferBookingReport").Elements("TMID").First().Value;
                string SupplierConfNumber = xdoc.Descendants("TransferBookingReport").Elements("SupplierConfNumber").First().Value;
                string LoginUserID = xdoc.Descendants("TransferBookingReport").Elements("LoginUserID").First().Value;
                // Required like the other filters; a request without PromoCodeApplied ends in a
                // fault even if all fifteen shared elements are present.
                string PromoCodeApplied = xdoc.Descendants("TransferBookingReport").Elements("PromoCodeApplied").First().Value;
                // The trailing space in the procedure name is passed as written, as in the non-CUG
                // report.
                dsTransferReport = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "CUG_TRF_GetTransferReport ", new SqlParameter("@AgencyCode", AgencyCode), new SqlParameter("@BranchCode", BranchCode), new SqlParameter("@UserID", UserID), new SqlParameter("@Flag", Flag), new SqlParameter("@Status", Status), new SqlParameter("@Datetype", Datetype), new SqlParameter("@FromDate", Convert.ToDateTime(FromDate)), new SqlParameter("@ToDate", Convert.ToDateTime(ToDate)), new SqlParameter("@Country", Country), new SqlParameter("@LoginUserID", LoginUserID), new SqlParameter("@Opt", Opt), new SqlParameter("@FName", FName), new SqlParameter("@LName", LName), new SqlParameter("@TMID", TMID), new SqlParameter("@SupplierConfNumber", SupplierConfNumber), new SqlParameter("@PromoCodeApplied", PromoCodeApplied));
            }
            catch (Exception ex)
            {
                strResponse.Append("<Exception>");
                strResponse.Append("<Error>" + ex.Message.ToString() + "</Error>");
                strResponse.Append("</Exception>");
                throw new FaultException(strResponse.ToString());
            }
            return dsTransferReport;
        }

        /// <summary>
        /// Looks up a user by e-mail and password through B2B_GetLoginDetails and returns the
        /// single matching row as a LoginDetails XML element. A count of matches is returned when
        /// there is not exactly one, and an Error block when anything throws.
        /// </summary>
        public string CUGGetLoginDetails(string xmlRequest)
        {

            StringBuilder strResponse = new StringBuilder();
            try
            {
                string UserType = string.Empty;

                XDocument xdoc = XDocument.Parse(xmlRequest);
                // EMailID and Password are the first such children under any LoginValues element;
                // if either is missing, First throws and the response is an Error block.
                XDocument xEMailID = XDocument.Parse(xdoc.Descendants("LoginValues").Elements("EMailID").First().ToString());
                XDocument xPassword = XDocument.Parse(xdoc.Descendants("LoginValues").Elements("Password").First().ToString());
                string strconn = strConnectionString.ToString();
                // The serialise-and-parse round trip above leaves the element's own text, which
                // goes to the procedure exactly as sent, without trimming.
                string eMail = xEMailID.Descendants("EMailID").First().Value;
                string pass = xPassword.Descendants("Password").First().Value;
                if (xdoc.Descendants("userType").Any())
                {
                    UserType = xdoc.Descendants("userType").First().Value;
                }
                else
                {
                    UserType = "";

                }
                // The user type parameter is the fixed text CUG for every call, whatever the
                // request contains.
                DataSet objDs = SqlHelper.ExecuteDataset(new SqlConnection(strconn.ToString()), CommandType.StoredProcedure, "B2B_GetLoginDetails", new SqlParameter("@EMailID", eMail), new SqlParameter("@Password", pass), new SqlParameter("@UserType", "CUG"));
                DataTable dtLogin = new DataTable();
                dtLogin = objDs.Tables[0];
                // Exactly one row is needed. With zero rows, for example a wrong password, or with
                // several rows, the NoOfRecord block is returned instead, so the loop below runs
                // at most once.
                if (dtLogin.Rows.Count == 1)
                {
                    foreach (DataRow drow in dtLogin.Rows)
                    {
                        strResponse.Append("<LoginDetails>");
                        // SecurityElement.Escape replaces <, >, &, double and single quotes with
                        // XML entities, so column text cannot break the response. A DBNull column
                        // becomes an empty string and gives an empty element. A column name the
                        // result set lacks throws ArgumentException, which moves control to the
                        // catch block.
                        strResponse.Append("<RoleType>" + SecurityElement.Escape(drow["RoleType"].ToString()) + "</RoleType>");
                        strResponse.Append("<UserID>" + SecurityElement.Escape(drow["UserID"].ToString()) + "</UserID>");
                        strResponse.Append("<AgencyAdminID>" + SecurityElement.Escape(drow["AgencyAdminID"].ToString()) + "</AgencyAdminID>");
                        strResponse.Append("<AgencyID>" + SecurityElement.Escape(drow["AgencyID"].ToString()) + "</AgencyID>");
                        strResponse.Append("<BranchID>" + SecurityElement.Escape(drow["BranchID"].ToString()) + "</BranchID>");
                        strResponse.Append("<BranchManagerID>" + SecurityElement.Escape(drow["BranchManagerID"].ToString()) + "</BranchManagerID>");
                        strResponse.Append("<BranchSupervisorID>" + SecurityElement.Escape(drow["BranchSupervisorID"].ToString()) + "</BranchSupervisorID>");
                        strResponse.Append("<BranchUserID>" + SecurityElement.Escape(drow["BranchUserID"].ToString()) + "</BranchUserID>");
                        strResponse.Append("<EMailID>" + SecurityElement.Escape(drow["EMailID"].ToString()) + "</EMailID>");
                        // The date is written with DataRow's ToString, so its format follows the
                        // server culture and not a fixed XML date format.
                        strResponse.Append("<LastLoginDate>" + SecurityElement.Escape(drow["LastLoginDate"].ToString()) + "</LastLoginDate>");
                        strResponse.Append("<FirstName>" + SecurityElement.Escape(drow["FirstName"].ToString()) + "</FirstName>");
                        strResponse.Append("<LastName>" + SecurityElement.Escape(drow["LastName"].ToString()) + "</LastName>");
                        // Joins first and last name with one space. For example, Ann and Lee give
                        // Ann Lee, while a null LastName gives Ann followed by a trailing space.
                        // The pair is escaped as one string.
                        strResponse.Append("<Name>" + SecurityElement.Escape(drow["FirstName"].ToString() + " " + drow["LastName"].ToString()) + "</Name>");
                        // DisplayName carries only the first name, unlike Name above.
                        strResponse.Append("<DisplayName>" + SecurityElement.Escape(drow["FirstName"].ToString()) + "</DisplayName>");
                        strResponse.Append("<PhoneNo>" + SecurityElement.Escape(drow["PhoneNo"].ToString()) + "</PhoneNo>");
                        strResponse.Append("<MobileNo>" + SecurityElement.Escape(drow["MobileNo"].ToString()) + "</MobileNo>");
                        strResponse.Append("<Country>" + SecurityElement.Escape(drow["Country"].ToString()) + "</Country>");
                        strResponse.Append("<State>" + SecurityElement.Escape(drow["State"].ToString()) + "</State>");
                        strResponse.Append("<PageTitle>" + SecurityElement.Escape(drow["PageTitle"].ToString()) + "</PageTitle>");
                        strResponse.Append("<AgencyLogo>" + SecurityElement.Escape(drow["AgencyLogo"].ToString()) + "</AgencyLogo>");
                        // Balances and currency values also go through ToString, so their decimal
                        // separator depends on the server culture.
                        strResponse.Append("<AgencyAvailableBalance>" + SecurityElement.Escape(drow["AgencyAvailableBalance"].ToString()) + "</AgencyAvailableBalance>");
                        strResponse.Append("<AgencyCurrency>" + SecurityElement.Escape(drow["AgencyCurrency"].ToString()) + "</AgencyCurrency>");
                        strResponse.Append("<PccSlabID>" + SecurityElement.Escape(drow["PccSlabID"].ToString()) + "</PccSlabID>");
                        strResponse.Append("<AgencyCurrencyValue>" + SecurityElement.Escape(drow["AgencyCurrencyValue"].ToString()) + "</AgencyCurrencyValue>");
                        strResponse.Append("<BranchLogo>" + SecurityElement.Escape(drow["BranchLogo"].ToString()) + "</BranchLogo>");
                        strResponse.Append("<BranchAvailableBalance>" + SecurityElement.Escape(drow["BranchAvailableBalance"].ToString()) + "</BranchAvailableBalance>");
                        strResponse.Append("<BranchCurrency>" + SecurityElement.Escape(drow["BranchCurrency"].ToString()) + "</BranchCurrency>");
                        strResponse.Append("<BranchCurrencyValue>" + SecurityElement.Escape(drow["BranchCurrencyValue"].ToString()) + "</BranchCurrencyValue>");
                        strResponse.Append("<MarkUpType>" + SecurityElement.Escape(drow["MarkUpType"].ToString()) + "</MarkUpType>");
                        strResponse.Append("<MarkupAmount>" + SecurityElement.Escape(drow["MarkupAmount"].ToString()) + "</MarkupAmount>");
                        strResponse.Append("<LowBalanceAmount>" + SecurityElement.Escape(drow["LowBalanceAmount"].ToString()) + "</LowBalanceAmount>");
                        strResponse.Append("<displaylogoonvoucher>" + SecurityElement.Escape(drow["displaylogoonvoucher"].ToString()) + "</displaylogoonvoucher>");
                        strResponse.Append("<displaylogooneticket>" + SecurityElement.Escape(drow["displaylogooneticket"].ToString()) + "</displaylogooneticket>");
                        strResponse.Append("<LowBalanceAlertTo>" + SecurityElement.Escape(drow["LowBalanceAlertTo"].ToString()) + "</LowBalanceAlertTo>");
                        strResponse.Append("<IsTripmakerUser>" + SecurityElement.Escape(drow["IsTripmakerUser"].ToString()) + "</IsTripmakerUser>");
                        strResponse.Append("<AgencyCode>" + SecurityElement.Escape(drow["AgencyCode"].ToString()) + "</AgencyCode>");
                        strResponse.Append("<AgencyStatus>" + SecurityElement.Escape(drow["AgencyStatus"].ToString()) + "</AgencyStatus>");
                        strResponse.Append("<BranchCode>" + SecurityElement.Escape(drow["BranchCode"].ToString()) + "</BranchCode>");
                        strResponse.Append("<BalanceCheck>" + SecurityElement.Escape(drow["BalanceCheck"].ToString()) + "</BalanceCheck>");
                        strResponse.Append("<PGOption>" + SecurityElement.Escape(drow["PGOption"].ToString()) + "</PGOption>");
                        strResponse.Append("<IsCMTUser>" + SecurityElement.Escape(drow["IsCMTUser"].ToString()) + "</IsCMTUser>");
                        strResponse.Append("<ImportpnrStatus>" + SecurityElement.Escape(drow["ImportpnrStatus"].ToString()) + "</ImportpnrStatus>");
                        // Written as one escaped string; any structure inside it is left for the
                        // caller to split.
                        strResponse.Append("<EnabledSupplierList>" + SecurityElement.Escape(drow["EnabledSupplierList"].ToString()) + "</EnabledSupplierList>");
                        strResponse.Append("<RequestTimeFlag>" + SecurityElement.Escape(drow["RequestTimeFlag"].ToString()) + "</RequestTimeFlag>");
                        strResponse.Append("<IsEnableUserMarkup>" + SecurityElement.Escape(drow["IsEnableUserMarkup"].ToString()) + "</IsEnableUserMarkup>");
                        strResponse.Append("<IsShowUserMarkup>" + SecurityElement.Escape(drow["IsShowUserMarkup"].ToString()) + "</IsShowUserMarkup>");
                        strResponse.Append("<AgencyType>" + SecurityElement.Escape(drow["AgencyType"].ToString()) + "</AgencyType>");
                        strResponse.Append("</LoginDetails>");
                    }
                }
                else
                {
                    strResponse.Append("<Exception>");
                    // The count tells the caller whether the match failed, as 0, or was ambiguous,
                    // such as 2.
                    strResponse.Append("<NoOfRecord>" + dtLogin.Rows.Count.ToString() + "</NoOfRecord>");
                    strResponse.Append("</Exception>");
                }
            }
            catch (Exception ex)
            {
                // If a failure happens while the row is being written, the LoginDetails elements
                // already appended stay in front of this block in the returned text.
                strResponse.Append("<Exception>");
                strResponse.Append("<Error>" + ex.Message.ToString() + "</Error>");
                strResponse.Append("</Exception>");
            }
            return strResponse.ToString();
        }
    }
}
