/*
 * Serves login, reference-data and reporting calls, each opening a new SqlConnection from the
 * class's strConnectionString and running one stored procedure or inline query through SqlHelper.
 * Request fields arrive as XML strings and are read with LINQ to XML, taking the first matching
 * element for each field. Results come back either as hand-built XML strings from a StringBuilder
 * or as DataSet/DataTable objects. Failures are handled per method: some return an Exception
 * element, one raises a FaultException, one returns null, and the rest let exceptions reach the
 * caller. No state is kept between calls apart from the shared connection string.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Security;
using SELNOLOR.Interface.Basic;
using SELNOLOR.Domain.Basic.DAL;
using System.Xml;
using System.Xml.Linq;
using System.IO;
using System.Linq;
using System.ServiceModel;

namespace SELNOLOR.Domain.Basic
{
    public partial class SELNOLORServiceImpl : IB2BTMPService
    {
        /// <summary>
        /// Gets Affiliate Transaction Report filtered by agency, order, payment status, approval status and date range
        /// </summary>
        public DataSet GetAffiliateTransactionReport(string AGNCODE, string DPID, string OrderId, string AgencyName, string PGStatus,
         string ApprovalStatus, string FrmDate, string ToDate)
        {
            // This empty DataSet is replaced by the query result; because any failure is rethrown
            // below, a caller never receives it empty as a sign of an error.
            DataSet dstransaction = new DataSet();
            try
            {
                // All eight filters are passed as strings exactly as received, dates included, so
                // the stored procedure alone decides how FrmDate and ToDate are parsed and how
                // blank filters are treated.
                dstransaction = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "SP_B2B_GetAffiliatePaymentReport",
             new SqlParameter("@AGNCODE", AGNCODE), new SqlParameter("@DPID", DPID), new SqlParameter("@OrderId", OrderId), new SqlParameter("@AgencyName", AgencyName),
             new SqlParameter("@PGStatus", PGStatus), new SqlParameter("@ApprovalStatus", ApprovalStatus), new SqlParameter("@FrmDate", FrmDate), new SqlParameter("@ToDate", ToDate));

            }
            catch (Exception)
            {
                // A bare throw rethrows with the original stack trace, so database and connection
                // errors reach the caller unchanged.
                throw;
            }
            return dstransaction;
        }

        /// <summary>
        /// Method to convert the xml data to dataset
        /// </summary>
        /// <param name="xmlData">xml data in string</param>
        public DataSet ConvertXMLToDataSet(string xmlData)
        {
            // The reader is declared outside the try block so the finally block can close it
            // whether ReadXml succeeds or throws.
            XmlTextReader xmlSpecReader = null;
            try
            {
                DataSet xmlDS = new DataSet();
                // A null xmlData makes the StringReader constructor throw inside the try block, so
                // null input ends in the catch and returns null like malformed XML does.
                xmlSpecReader = new XmlTextReader(new System.IO.StringReader(xmlData));
                // With no resolver, DTDs and external entities named in the input are not fetched
                // while the text is read.
                xmlSpecReader.XmlResolver = null;
                // ReadXml infers a schema from the data, so each repeating element becomes its own
                // table; for example, two <Row> siblings under one root give a table named Row
                // with two rows.
                xmlDS.ReadXml(xmlSpecReader);
                return xmlDS;
            }
            catch
            {
                // Every failure is collapsed to null with no detail, so callers must check for
                // null before using the result.
                return null;
            }
            finally
            {
                // The reader exists only if its constructor succeeded, so this null check stops
                // the finally block from throwing after an early failure.
                if (xmlSpecReader != null)
                { xmlSpecReader.Close(); }
            }
        }
        /// <summary>
        /// Method to Get LoginDetails
        /// </summary>
        /// <param name="xmlRequest">xml data for login</param>
        public string GetLoginDetails(string xmlRequest)
        {
            // The builder is declared outside the try block so the catch can add an Exception
            // element and the method always returns a string instead of throwing.
            StringBuilder sb = new StringBuilder();
            try
            {
                // When the request has no userType element, this empty string is what the stored
                // procedure receives as @UserType.
                string UserType = string.Empty;
                XDocument doc = XDocument.Parse(xmlRequest);
                // Each field is taken from the first EMailID or Password child under any
                // LoginValues element, re-parsed as its own document and then read; a missing
                // element makes First throw, which the catch turns into an Error element.
                XDocument docEmail = XDocument.Parse(doc.Descendants("LoginValues").Elements("EMailID").First().ToString());
                XDocument docPassword = XDocument.Parse(doc.Descendants("LoginValues").Elements("Password").First().ToString());
                string connecting = strConnectionString.ToString();
                // Value joins all text inside the element, so nested markup in EMailID would be
                // flattened into a single string.
                string EmailID = docEmail.Descendants("EMailID").First().Value;
                string Password = docPassword.Descendants("Password").First().Value;
                // userType is matched anywhere in the document with that exact lower-case
                // spelling, not only under LoginValues.
                if (doc.Descendants("userType").Any())
                {
                    UserType = doc.Descendants("userType").First().Value;
                }
                // Email, password and user type are the only inputs sent; which row matches them
                // is decided entirely by B2B_GetLoginDetails.
                DataSet dsLoginDetails = SqlHelper.ExecuteDataset(new SqlConnection(connecting), CommandType.StoredProcedure, "B2B_GetLoginDetails",
                    new SqlParameter("@EMailID", EmailID),
                    new SqlParameter("@Password", Password),
                    new SqlParameter("@UserType", UserType));
                System.Data.DataTable dtLoginDetails = new DataTable();
                dtLoginDetails = dsLoginDetails.Tables[0];

                // Only exactly one matching row counts as a login; zero or several rows fall to
                // the else branch, so two matching rows give <NoOfRecord>2</NoOfRecord>.
                if (dtLoginDetails.Rows.Count == 1)
                {
                    foreach (DataRow drow in dtLoginDetails.Rows)
                    {
                        sb.Append("<LoginDetails>");
                        // Each column is escaped with SecurityElement.Escape so characters such as
                        // < and & cannot break the XML, and a DBNull value becomes an empty
                        // element; every named column must exist in the result, or the lookup
                        // throws partway through and the catch adds its Exception element after
                        // the LoginDetails text already written.
                        sb.Append("<RoleType>" + SecurityElement.Escape(drow["RoleType"].ToString()) + "</RoleType>");
                        sb.Append("<UserID>" + SecurityElement.Escape(drow["UserID"].ToString()) + "</UserID>");
                        sb.Append("<AgencyAdminID>" + SecurityElement.Escape(drow["AgencyAdminID"].ToString()) + "</AgencyAdminID>");
                        sb.Append("<AgencyID>" + SecurityElement.Escape(drow["AgencyID"].ToString()) + "</AgencyID>");
                        sb.Append("<BranchID>" + SecurityElement.Escape(drow["BranchID"].ToString()) + "</BranchID>");
                        sb.Append("<BranchManagerID>" + SecurityElement.Escape(drow["BranchManagerID"].ToString()) + "</BranchManagerID>");
                        sb.Append("<BranchSupervisorID>" + SecurityElement.Escape(drow["BranchSupervisorID"].ToString()) + "</BranchSupervisorID>");
                        sb.Append("<BranchUserID>" + SecurityElement.Escape(drow["BranchUserID"].ToString()) + "</BranchUserID>");
                        sb.Append("<EMailID>" + SecurityElement.Escape(drow["EMailID"].ToString()) + "</EMailID>");
                        sb.Append("<LastLoginDate>" + SecurityElement.Escape(drow["LastLoginDate"].ToString()) + "</LastLoginDate>");
                        sb.Append("<FirstName>" + SecurityElement.Escape(drow["FirstName"].ToString()) + "</FirstName>");
                        sb.Append("<LastName>" + SecurityElement.Escape(drow["LastName"].ToString()) + "</LastName>");
                        // Name joins both columns with a space, so FirstName "Ana" and LastName
                        // "Ruiz" give "Ana Ruiz", while an empty LastName leaves "Ana " with a
                        // trailing space.
                        sb.Append("<Name>" + SecurityElement.Escape(drow["FirstName"].ToString() + " " + drow["LastName"].ToString()) + "</Name>");
                        // DisplayName carries the first name alone, for example "Ana" for the row
                        // above.
                        sb.Append("<DisplayName>" + SecurityElement.Escape(drow["FirstName"].ToString()) + "</DisplayName>"); ;
                        sb.Append("<PhoneNo>" + SecurityElement.Escape(drow["PhoneNo"].ToString()) + "</PhoneNo>");
                        sb.Append("<MobileNo>" + SecurityElement.Escape(drow["MobileNo"].ToString()) + "</MobileNo>");
                        sb.Append("<Country>" + SecurityElement.Escape(drow["Country"].ToString()) + "</Country>");
                        sb.Append("<State>" + SecurityElement.Escape(drow["State"].ToString()) + "</State>");
                        sb.Append("<PageTitle>" + SecurityElement.Escape(drow["PageTitle"].ToString()) + "</PageTitle>");
                        sb.Append("<AgencyLogo>" + SecurityElement.Escape(drow["AgencyLogo"].ToString()) + "</AgencyLogo>");
                        sb.Append("<AgencyAvailableBalance>" + SecurityElement.Escape(drow["AgencyAvailableBalance"].ToString()) + "</AgencyAvailableBalance>");
                        sb.Append("<AgencyCurrency>" + SecurityElement.Escape(drow["AgencyCurrency"].ToString()) + "</AgencyCurrency>");
                        sb.Append("<PccSlabID>" + SecurityElement.Escape(drow["PccSlabID"].ToString()) + "</PccSlabID>");
                        sb.Append("<AgencyCurrencyValue>" + SecurityElement.Escape(drow["AgencyCurrencyValue"].ToString()) + "</AgencyCurrencyValue>");
                        sb.Append("<BranchLogo>" + SecurityElement.Escape(drow["BranchLogo"].ToString()) + "</BranchLogo>");
                        sb.Append("<BranchAvailableBalance>" + SecurityElement.Escape(drow["BranchAvailableBalance"].ToString()) + "</BranchAvailableBalance>");
                        sb.Append("<BranchCurrency>" + SecurityElement.Escape(drow["BranchCurrency"].ToString()) + "</BranchCurrency>");
                        sb.Append("<BranchCurrencyValue>" + SecurityElement.Escape(drow["BranchCurrencyValue"].ToString()) + "</BranchCurrencyValue>");
                        sb.Append("<MarkUpType>" + SecurityElement.Escape(drow["MarkUpType"].ToString()) + "</MarkUpType>");
                        sb.Append("<MarkupAmount>" + SecurityElement.Escape(drow["MarkupAmount"].ToString()) + "</MarkupAmount>");
                        sb.Append("<LowBalanceAmount>" + SecurityElement.Escape(drow["LowBalanceAmount"].ToString()) + "</LowBalanceAmount>");
                        sb.Append("<displaylogoonvoucher>" + SecurityElement.Escape(drow["displaylogoonvoucher"].ToString()) + "</displaylogoonvoucher>");// For Hotel Voucher
                        sb.Append("<displaylogooneticket>" + SecurityElement.Escape(drow["displaylogooneticket"].ToString()) + "</displaylogooneticket>");// For Flight Ticket
                        sb.Append("<LowBalanceAlertTo>" + SecurityElement.Escape(drow["LowBalanceAlertTo"].ToString()) + "</LowBalanceAlertTo>");
                        // The IsSuperAdmin column is written under a tag with a different name, so
                        // consumers must read that tag and not one named after the column.
                        sb.Append("<IsMeldavoUser>" + SecurityElement.Escape(drow["IsSuperAdmin"].ToString()) + "</IsMeldavoUser>");
                        sb.Append("<AgencyCode>" + SecurityElement.Escape(drow["AgencyCode"].ToString()) + "</AgencyCode>");
                        sb.Append("<AgencyStatus>" + SecurityElement.Escape(drow["AgencyStatus"].ToString()) + "</AgencyStatus>");
                        sb.Append("<BranchCode>" + SecurityElement.Escape(drow["BranchCode"].ToString()) + "</BranchCode>");
                        sb.Append("<BalanceCheck>" + SecurityElement.Escape(drow["BalanceCheck"].ToString()) + "</BalanceCheck>");
                        sb.Append("<PGOption>" + SecurityElement.Escape(drow["PGOption"].ToString()) + "</PGOption>");
                        sb.Append("<IsCMTUser>" + SecurityElement.Escape(drow["IsCMTUser"].ToString()) + "</IsCMTUser>");
                        sb.Append("<ImportpnrStatus>" + SecurityElement.Escape(drow["ImportpnrStatus"].ToString()) + "</ImportpnrStatus>");
                        sb.Append("<EnabledSupplierList>" + SecurityElement.Escape(drow["EnabledSupplierList"].ToString()) + "</EnabledSupplierList>");
                        sb.Append("<RequestTimeFlag>" + SecurityElement.Escape(drow["RequestTimeFlag"].ToString()) + "</RequestTimeFlag>");
                        sb.Append("<IsEnableUserMarkup>" + SecurityElement.Escape(drow["IsEnableUserMarkup"].ToString()) + "</IsEnableUserMarkup>");
                        sb.Append("<IsShowUserMarkup>" + SecurityElement.Escape(drow["IsShowUserMarkup"].ToString()) + "</IsShowUserMarkup>");
                        sb.Append("<AgencyType>" + SecurityElement.Escape(drow["AgencyType"].ToString()) + "</AgencyType>");
                        sb.Append("</LoginDetails>");
                    }
                }
                else
                {
                    // A row count other than one is reported as data inside an Exception element,
                    // not as a thrown error.
                    sb.Append("<Exception>");
                    sb.Append("<NoOfRecord>" + dtLoginDetails.Rows.Count.ToString() + "</NoOfRecord>");
                    sb.Append("</Exception>");
                }
            }
            catch (Exception ex)
            {
                // Parsing, database and column errors all end up here; the message is escaped so
                // it stays valid inside the Error element.
                sb.Append("<Exception>");
                sb.Append("<Error>" + SecurityElement.Escape(ex.Message.ToString()) + "</Error>");
                sb.Append("</Exception>");
            }
            return sb.ToString();
        }
        /// <summary>
        /// Method To Get Max AgencyId From AgencyMaster
        /// </summary>
        public string GetMaxAgencyID()
        {

            // This empty string is returned when the query gives no row.
            string strAgencyID = "";
            // MAX over an empty AGENCYMASTER gives a single NULL row, which ToString turns into an
            // empty string; the value is read through the alias AgencyCode although it comes from
            // the AgencyID column.
            DataSet ds = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString()), CommandType.Text, @"SELECT Max(AgencyID) As AgencyCode FROM AGENCYMASTER");
            System.Data.DataTable dt = new DataTable();
            // The aggregate yields one row, so the loop runs once and keeps that row's value;
            // nothing here is wrapped in try, so query errors reach the caller.
            foreach (DataRow drow in ds.Tables[0].Rows)
            {
                strAgencyID = drow["AgencyCode"].ToString();
            }
            return strAgencyID;
        }
        /// <summary>
        /// Method To Update Low Balance Details
        /// </summary>
        /// <param name="xmlRequest">xmlRequest</param>
        public int UpdateLowBalanceDetails(string xmlRequest)
        {
            // Malformed XML throws here, and nothing in this method catches it.
            XDocument doc = XDocument.Parse(xmlRequest);
            // Each value is the first matching child under any BalanceMaster element and is sent
            // as text; a missing element makes First throw. The return value is the count
            // ExecuteNonQuery reports, which ADO.NET sets to -1 when the procedure reports no
            // affected rows, for example under SET NOCOUNT ON.
            return SqlHelper.ExecuteNonQuery(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "B2B_UpdateLowBalance",
                new SqlParameter("@BranchCode", XDocument.Parse(doc.Descendants("BalanceMaster").Elements("BranchCode").First().ToString()).Descendants("BranchCode").First().Value),
                new SqlParameter("@LowBalanceAmount", XDocument.Parse(doc.Descendants("BalanceMaster").Elements("LowBalanceAmount").First().ToString()).Descendants("LowBalanceAmount").First().Value),
                new SqlParameter("@ModifiedBy", XDocument.Parse(doc.Descendants("BalanceMaster").Elements("ModifiedBy").First().ToString()).Descendants("ModifiedBy").First().Value)
                );
        }

        /// <summary>
        /// Method to StoreLoginDetails
        /// </summary>
        /// <param name="xmlRequest">xmlRequest</param>
        public string StoreLoginDetails(string xmlRequest)
        {
            // The builder collects either a status element or an Exception element, so the caller
            // always receives a string.
            StringBuilder sb = new StringBuilder();
            try
            {
                XDocument doc = XDocument.Parse(xmlRequest);
                // All ten LoginDetails fields are required and read as the first matching child
                // under any LoginDetails element; any missing one makes First throw before the
                // procedure runs, and the catch reports it.
                int result = SqlHelper.ExecuteNonQuery(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "B2B_StoreLoginDetails",
                       new SqlParameter("@UserName", (XDocument.Parse(doc.Descendants("LoginDetails").Elements("UserName").First().ToString()).Descendants("UserName").First().Value)),
                       new SqlParameter("@Password", (XDocument.Parse(doc.Descendants("LoginDetails").Elements("Password").First().ToString()).Descendants("Password").First().Value)),
                       new SqlParameter("@OSName", (XDocument.Parse(doc.Descendants("LoginDetails").Elements("OSName").First().ToString()).Descendants("OSName").First().Value)),
                       new SqlParameter("@MechineName", (XDocument.Parse(doc.Descendants("LoginDetails").Elements("MechineName").First().ToString()).Descendants("MechineName").First().Value)),
                       new SqlParameter("@WindowsUser", (XDocument.Parse(doc.Descendants("LoginDetails").Elements("WindowsUser").First().ToString()).Descendants("WindowsUser").First().Value)),
                       new SqlParameter("@DomainName", (XDocument.Parse(doc.Descendants("LoginDetails").Elements("DomainName").First().ToString()).Descendants("DomainName").First().Value)),
                       new SqlParameter("@IPAddress", (XDocument.Parse(doc.Descendants("LoginDetails").Elements("IPAddress").First().ToString()).Descendants("IPAddress").First().Value)),
                       new SqlParameter("@Processor", (XDocument.Parse(doc.Descendants("LoginDetails").Elements("Processor").First().ToString()).Descendants("Processor").First().Value)),
                       new SqlParameter("@Browser", (XDocument.Parse(doc.Descendants("LoginDetails").Elements("Browser").First().ToString()).Descendants("Browser").First().Value)),
                       new SqlParameter("@SessionID", (XDocument.Parse(doc.Descendants("LoginDetails").Elements("SessionID").First().ToString()).Descendants("SessionID").First().Value))
                       );
                sb.Append("<B2B_StoreLoginDetails>");
                // Only -1 counts as success, so a procedure that reports an affected-row count
                // such as 1 produces "Submitted Failed".
                if (Convert.ToString(result) == "-1")
                {
                    sb.Append("<Status>Submitted Successfully</Status>");
                }
                else
                {
                    sb.Append("<Status>Submitted Failed</Status>");
                }
                sb.Append("</B2B_StoreLoginDetails>");
            }
            catch (Exception ex)
            {
                sb.Append("<Exception>");
                // The exception message is inserted as it stands into the Error element.
                sb.Append("<Error>" + ex.Message.ToString() + "</Error>");
                sb.Append("</Exception>");
            }
            return sb.ToString();
        }
        /// <summary>
        /// Method To Get Country , State ,CityMaster
        /// </summary>
        public DataTable GetCountryMaster(string xmlRequest)
        {
            // Parsing happens before the try block, so malformed XML reaches the caller as an
            // XmlException and not as a FaultException.
            XDocument doc = XDocument.Parse(xmlRequest);
            StringBuilder sb = new StringBuilder();
            DataTable dtcountrymaster = new DataTable();
            try
            {
                XDocument xCountryCode = XDocument.Parse(doc.Descendants("CityMaster").Elements("CountryCode").First().ToString());
                XDocument xStateId = XDocument.Parse(doc.Descendants("CityMaster").Elements("StateId").First().ToString());
                XDocument xUserId = XDocument.Parse(doc.Descendants("CityMaster").Elements("UserId").First().ToString());
                XDocument xOpt = XDocument.Parse(doc.Descendants("CityMaster").Elements("Opt").First().ToString());
                // Parameters are bound by name, so their order here need not match the order the
                // fields were read; Opt is passed through as text, and its meaning is settled by
                // B2B_ToGetCountryMaster.
                DataSet dscountrymaster = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure,
                                          "B2B_ToGetCountryMaster",
                                          new SqlParameter("@CountryCode", xCountryCode.Descendants("CountryCode").First().Value),
                                          new SqlParameter("@UserId", xUserId.Descendants("UserId").First().Value),
                                          new SqlParameter("@StateId", xStateId.Descendants("StateId").First().Value),
                                          new SqlParameter("@Opt", xOpt.Descendants("Opt").First().Value)
                                         );
                // Only the first result set is used; if the procedure returns none, the method
                // returns the empty DataTable created above, which has no columns.
                if (dscountrymaster.Tables.Count >= 1)
                {
                    dtcountrymaster = dscountrymaster.Tables[0];
                }
                else
                {
                    sb.Append("<Exception>");
                    sb.Append("<NoOfRecord>" + dtcountrymaster.Rows.Count.ToString() + "</NoOfRecord>");
                    sb.Append("</Exception>");
                }
            }
            catch (Exception ex)
            {
                sb.Append("<Exception>");
                sb.Append("<Error>" + ex.Message.ToString() + "</Error>");
                sb.Append("</Exception>");
                // Errors inside the try block reach the caller as a FaultException whose reason
                // text is the Exception/Error XML built just above.
                throw new FaultException(sb.ToString());
            }
            // The first table is returned as it is, so its columns are whatever
            // B2B_ToGetCountryMaster selects for the chosen option.
            return dtcountrymaster;
        }
        /// <summary>
        /// Method to Get CurrencyMaster Details
        /// </summary>
        /// <returns>Xml Request</returns>
        public string GetCurrencyMaster()
        {
            // All outcomes, including errors, are returned as XML text from this builder.
            StringBuilder sb = new StringBuilder();
            try
            {
                DataSet dsCurrencyMaster = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure,
                                            "B2B_GetCurrencyMaster");
                System.Data.DataTable dtCurrencyMaster = new DataTable();
                dtCurrencyMaster = dsCurrencyMaster.Tables[0];
                // Only the first result set is read; if the procedure returns none, Tables[0]
                // throws and the catch reports that as an Error element.
                if (dtCurrencyMaster.Rows.Count >= 1)
                {
                    sb.Append("<GetCurrencyMaster>");
                    // Each row becomes one CurrencyMaster element, so two currency rows give a
                    // GetCurrencyMaster root holding two CurrencyMaster children.
                    foreach (DataRow drow in dtCurrencyMaster.Rows)
                    {
                        sb.Append("<CurrencyMaster>");
                        sb.Append("<BranchCurrency>" + drow["BranchCurrency"].ToString() + "</BranchCurrency>");
                        sb.Append("<BranchCurrencyValue>" + drow["BranchCurrencyValue"].ToString() + "</BranchCurrencyValue>");
                        sb.Append("</CurrencyMaster>");
                    }
                    sb.Append("</GetCurrencyMaster>");
                }
                else
                {
                    // An empty table is reported inside an Exception element with NoOfRecord set
                    // to 0.
                    sb.Append("<Exception>");
                    sb.Append("<NoOfRecord>" + dtCurrencyMaster.Rows.Count.ToString() + "</NoOfRecord>");
                    sb.Append("</Exception>");
                }
            }
            catch (Exception ex)
            {
                // Connection and procedure errors are returned as text inside an Exception
                // element, not thrown.
                sb.Append("<Exception>");
                sb.Append("<Error>" + ex.Message.ToString() + "</Error>");
                sb.Append("</Exception>");
            }
            return sb.ToString();
        }
    }
}
