/*
 * Implements the agency, role and agency-admin operations of the service by turning each request
 * into one stored-procedure call through SqlHelper. The XML-driven methods parse the request and
 * take named child elements from the first matching AgencyMaster or UserDetails block. They pass
 * each element's text to the procedure as a string parameter. The update path reports its outcome
 * as a small XML string, while the three read paths return the first result table, or an empty
 * table if there is none. Each method builds a new SqlConnection from the shared
 * strConnectionString member and keeps no state between calls.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml.Linq;

using System.ServiceModel;
using System.ServiceModel.Activation;

using System.Data.SqlClient;
using SELNOLOR.Domain.Basic.DAL;

namespace SELNOLOR.Domain.Basic
{
    public partial class SELNOLORServiceImpl : SELNOLOR.Interface.Basic.IB2BTMPService
    {
        #region AgencyMaster
        /// <summary>
        /// Errors inside the body are caught and returned as text rather than thrown, so callers
        /// must inspect the returned XML. It is either an UpdateAgencyMaster element with a Status
        /// child or an Exception element with an Error child.
        /// </summary>
        public string UpdateAgencyDetails(string xmlRequest)
        {
            // Accumulates the response string. Only one of the two shapes is appended on a given
            // call.
            StringBuilder stb = new StringBuilder();
            try
            {
                // Parse throws on malformed or empty input, and the catch below turns that into
                // the Exception/Error reply.
                XDocument doc = XDocument.Parse(xmlRequest);
                // Descendants("AgencyMaster").Elements(...) yields matching children of every
                // AgencyMaster element in document order, and First takes the earliest one. If a
                // name is absent, First throws InvalidOperationException and the update stops
                // before any database call. All 29 elements below must therefore be present, even
                // if empty. Each match is re-parsed into its own document only so the value can be
                // read back out.
                XDocument xAgencyID = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("AgencyID").First().ToString());
                XDocument xAgencyName = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("AgencyName").First().ToString());
                XDocument xContactName = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("ContactName").First().ToString());
                XDocument xAddress1 = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("Address1").First().ToString());
                XDocument xAddress2 = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("Address2").First().ToString());
                XDocument xState = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("State").First().ToString());
                XDocument xCity = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("City").First().ToString());
                XDocument xCountry = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("Country").First().ToString());
                XDocument xZipCode = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("ZipCode").First().ToString());
                XDocument xPrimaryEmailID = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("PrimaryEmailID").First().ToString());
                XDocument xSecondaryEmailID = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("SecondaryEmailID").First().ToString());
                XDocument xPhoneNo1 = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("PhoneNo1").First().ToString());
                XDocument xPhoneNo2 = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("PhoneNo2").First().ToString());
                XDocument xMobileNo = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("MobileNo").First().ToString());
                XDocument xFaxNo = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("FaxNo").First().ToString());
                XDocument xAgencyLogo = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("AgencyLogo").First().ToString());
                XDocument xFlagLogo = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("FlagLogo").First().ToString());
                XDocument xStatus = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("Status").First().ToString());
                XDocument xPccSlabId = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("PccSlabId").First().ToString());
                XDocument xAgencyCurrency = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("AgencyCurrency").First().ToString());
                XDocument xWebsite = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("Website").First().ToString());
                XDocument xEmailSignature = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("EmailSignature").First().ToString());
                XDocument xPAN_Number = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("PAN_Number").First().ToString());
                XDocument xServiceTax_RegNo = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("ServiceTax_RegNo").First().ToString());
                XDocument xSalesManagerID = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("SalesManagerID").First().ToString());
                XDocument xModifiedby = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("Modifiedby").First().ToString());
                XDocument xAccountBookID = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("AccountBookID").First().ToString());
                XDocument xPGOption = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("PGOption").First().ToString());
                XDocument xEnabledSupplierList = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("EnabledSupplierList").First().ToString());


                // Read before the per-field values. All three database calls in this file use the
                // same connection string.
                string constr = strConnectionString.ToString();
                // Value joins all text inside the element, so <AgencyID>12</AgencyID> gives "12"
                // and an empty <Address2/> gives "". Empty strings are still sent as parameters.
                // Nothing is trimmed or validated here, and any conversion to numeric or other
                // column types is left to the stored procedure.
                string AgencyID = xAgencyID.Descendants("AgencyID").First().Value;
                string AgencyName = xAgencyName.Descendants("AgencyName").First().Value;
                string ContactName = xContactName.Descendants("ContactName").First().Value;
                string Address1 = xAddress1.Descendants("Address1").First().Value;
                string Address2 = xAddress2.Descendants("Address2").First().Value;
                string City = xCity.Descendants("City").First().Value;
                string State = xState.Descendants("State").First().Value;
                string Country = xCountry.Descendants("Country").First().Value;
                string ZipCode = xZipCode.Descendants("ZipCode").First().Value;
                string PrimaryEmailID = xPrimaryEmailID.Descendants("PrimaryEmailID").First().Value;
                string SecondaryEmailID = xSecondaryEmailID.Descendants("SecondaryEmailID").First().Value;
                string PhoneNo1 = xPhoneNo1.Descendants("PhoneNo1").First().Value;
                string PhoneNo2 = xPhoneNo2.Descendants("PhoneNo2").First().Value;
                string MobileNo = xMobileNo.Descendants("MobileNo").First().Value;
                string FaxNo = xFaxNo.Descendants("FaxNo").First().Value;
                string AgencyLogo = xAgencyLogo.Descendants("AgencyLogo").First().Value;
                string FlagLogo = xFlagLogo.Descendants("FlagLogo").First().Value;
                string Status = xStatus.Descendants("Status").First().Value;
                string PAN_Number = xPAN_Number.Descendants("PAN_Number").First().Value;
                string ServiceTax_RegNo = xServiceTax_RegNo.Descendants("ServiceTax_RegNo").First().Value;
                string AgencyCurrency = xAgencyCurrency.Descendants("AgencyCurrency").First().Value;
                string PccSlabId = xPccSlabId.Descendants("PccSlabId").First().Value;
                string Website = xWebsite.Descendants("Website").First().Value;
                string EmailSignature = xEmailSignature.Descendants("EmailSignature").First().Value;
                string SalesManagerID = xSalesManagerID.Descendants("SalesManagerID").First().Value;
                string Modifiedby = xModifiedby.Descendants("Modifiedby").First().Value;

                // These three fields are sent to the procedure like the others, as raw element
                // text.
                string AccountBookID = xAccountBookID.Descendants("AccountBookID").First().Value;
                string PGOption = xPGOption.Descendants("PGOption").First().Value;
                string EnabledSupplierList = xEnabledSupplierList.Descendants("EnabledSupplierList").First().Value;

                // For a stored-procedure command, SqlClient binds parameters by name, not
                // position. The order here, which puts @State before @City and @PccSlabId before
                // @FlagLogo, is therefore irrelevant. Each name, including the "@Zipcode"
                // spelling, must match the procedure's declaration. Every value is a string, so
                // each parameter is typed as text.
                int Result = SqlHelper.ExecuteNonQuery(new SqlConnection(constr.ToString()), CommandType.StoredProcedure, "B2B_UpdateAgencyMaster", new SqlParameter("@AgencyID", AgencyID), new SqlParameter("@AgencyName", AgencyName), new SqlParameter("@ContactName", ContactName), new SqlParameter("@Address1", Address1), new SqlParameter("@Address2", Address2), new SqlParameter("@State", State), new SqlParameter("@City", City), new SqlParameter("@Country", Country), new SqlParameter("@Zipcode", ZipCode), new SqlParameter("@PrimaryEmailID", PrimaryEmailID), new SqlParameter("@SecondaryEmailID", SecondaryEmailID), new SqlParameter("@PhoneNo1", PhoneNo1), new SqlParameter("@PhoneNo2", PhoneNo2), new SqlParameter("@MobileNo", MobileNo), new SqlParameter("@FaxNo", FaxNo), new SqlParameter("@AgencyLogo", AgencyLogo), new SqlParameter("@PccSlabId", PccSlabId), new SqlParameter("@FlagLogo", FlagLogo), new SqlParameter("@Status", Status), new SqlParameter("@AgencyCurrency", AgencyCurrency), new SqlParameter("@Website", Website), new SqlParameter("@EmailSignature", EmailSignature), new SqlParameter("@PAN_Number", PAN_Number), new SqlParameter("@ServiceTax_RegNo", ServiceTax_RegNo), new SqlParameter("@SalesManagerID", SalesManagerID), new SqlParameter("@Modifiedby", Modifiedby), new SqlParameter("@AccountBookID", AccountBookID), new SqlParameter("@PGOption", PGOption), new SqlParameter("@EnabledSupplierList", EnabledSupplierList));

                stb.Append("<UpdateAgencyMaster>");
                // Only a result of exactly -1 counts as success. Any other value, for example 1 or
                // 0, produces the failure status. Comparing the string form is equivalent to
                // Result == -1.
                if (Convert.ToString(Result) == "-1")
                {
                    stb.Append("<Status>Updated Successfully</Status>");
                }
                else
                {
                    stb.Append("<Status>Updated Failed</Status>");
                }
                stb.Append("</UpdateAgencyMaster>");

            }
            catch (Exception ex)
            {

                // Reached for any parse, lookup or database error. The exception's message becomes
                // the Error text, and its type and stack are not included in the reply.
                stb.Append("<Exception>");
                stb.Append("<Error>" + ex.Message.ToString() + "</Error>");
                stb.Append("</Exception>");

            }
            return stb.ToString();
        }

        /// <summary>
        /// Reads AgencyID, UserID and Opt from the first AgencyMaster block and returns the first
        /// table the procedure produces. Unlike UpdateAgencyDetails, failures are raised as a
        /// FaultException whose reason text is the Exception/Error XML. A WCF client therefore
        /// receives a fault rather than an error string.
        /// </summary>
        public DataTable GetAgencyDetails(string xmlRequest)
        {
            StringBuilder stb = new StringBuilder();
            // Starts as an empty table, so a call that yields no result tables returns a DataTable
            // with no columns and no rows instead of null.
            DataTable dt = new DataTable();
            try
            {
                XDocument doc = XDocument.Parse(xmlRequest);
                string constr = strConnectionString.ToString();
                // Same rule as the update: each of these three elements must exist, or First
                // throws and the method faults.
                XDocument xAgencyID = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("AgencyID").First().ToString());
                XDocument xUserID = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("UserID").First().ToString());
                XDocument xOpt = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("Opt").First().ToString());
                string AgencyID = xAgencyID.Descendants("AgencyID").First().Value;
                string UserID = xUserID.Descendants("UserID").First().Value;
                string Opt = xOpt.Descendants("Opt").First().Value;

                // All three values go to the procedure as strings. What Opt selects is decided by
                // the procedure, not here.
                DataSet ds = SqlHelper.ExecuteDataset(new SqlConnection(constr.ToString()), CommandType.StoredProcedure, "B2B_GetAgencyMaster", new SqlParameter("@AgencyID", AgencyID), new SqlParameter("@UserID", UserID), new SqlParameter("@Opt", Opt));

                // Only the first result table is returned, and any further tables the procedure
                // emits are dropped.
                if (ds.Tables.Count >= 1)
                {
                    dt = ds.Tables[0];
                }
                else
                {
                    stb.Append("<Exception>");
                    stb.Append("<NoOfRecord>" + dt.Rows.Count.ToString() + "</NoOfRecord>");
                    stb.Append("</Exception>");
                }
            }
            catch (Exception ex)
            {
                stb.Append("<Exception>");
                stb.Append("<Error>" + ex.Message.ToString() + "</Error>");
                stb.Append("</Exception>");
                // Rethrows as a FaultException carrying only the formatted message. The original
                // exception type and stack trace are not passed to the caller.
                throw new FaultException(stb.ToString());
            }
            return dt;
        }

        #endregion AgencyMaster

        #region RoleMaster
        /// <summary>
        /// Takes two plain integers, so there is no XML to parse. Otherwise it follows the same
        /// pattern as the other read methods: the first result table, an empty table when there is
        /// none, and a FaultException with the error XML on failure.
        /// </summary>
        public DataTable GetRoleAccess(int RoleID, int IsTripmakersUser)
        {
            StringBuilder stb = new StringBuilder();
            DataTable dt = new DataTable();
            try
            {
                string constr = strConnectionString.ToString();

                // Integer arguments become integer-typed parameters, so no conversion is needed in
                // the procedure. The two names must match B2B_GetRoleAccess exactly, because
                // binding is by name.
                DataSet ds = SqlHelper.ExecuteDataset(new SqlConnection(constr.ToString()), CommandType.StoredProcedure, "B2B_GetRoleAccess", new SqlParameter("@RoleID", RoleID), new SqlParameter("@IsTripmakersUser", IsTripmakersUser));

                if (ds.Tables.Count >= 1)
                {
                    // Extra result tables beyond the first are ignored, as in the other read
                    // methods.
                    dt = ds.Tables[0];
                }
                else
                {
                    stb.Append("<Exception>");
                    stb.Append("<NoOfRecord>" + dt.Rows.Count.ToString() + "</NoOfRecord>");
                    stb.Append("</Exception>");
                }
            }
            catch (Exception ex)
            {
                stb.Append("<Exception>");
                stb.Append("<Error>" + ex.Message.ToString() + "</Error>");
                stb.Append("</Exception>");
                throw new FaultException(stb.ToString());
            }
            return dt;
        }

        #endregion RoleMaster

        #region AgencyAdmin
        /// <summary>
        /// Reads its four fields from the first UserDetails block rather than from AgencyMaster, so
        /// requests to this method use a different root than the agency methods. Missing elements,
        /// malformed XML or database errors all surface as a FaultException with the
        /// Exception/Error XML as its reason.
        /// </summary>
        public DataTable GetAgencyAdminDetails(string xmlRequest)
        {
            StringBuilder stb = new StringBuilder();
            DataTable dt = new DataTable();
            try
            {
                XDocument doc = XDocument.Parse(xmlRequest);

                string constr = strConnectionString.ToString();

                // AgencyAdminID, UserID, Opt and AgencyID must all be present, even if empty, or
                // First throws before the database is reached.
                XDocument xAgencyAdminID = XDocument.Parse(doc.Descendants("UserDetails").Elements("AgencyAdminID").First().ToString());
                XDocument xUserID = XDocument.Parse(doc.Descendants("UserDetails").Elements("UserID").First().ToString());
                XDocument xOpt = XDocument.Parse(doc.Descendants("UserDetails").Elements("Opt").First().ToString());
                XDocument xAgencyID = XDocument.Parse(doc.Descendants("UserDetails").Elements("AgencyID").First().ToString());

                // Text content only. An element such as <AgencyID/> yields "" and is still passed
                // to the procedure.
                string AgencyAdminID = xAgencyAdminID.Descendants("AgencyAdminID").First().Value;
                string UserID = xUserID.Descendants("UserID").First().Value;
                string Opt = xOpt.Descendants("Opt").First().Value;
                string AgencyID = xAgencyID.Descendants("AgencyID").First().Value;

                // Binds four string parameters by name to B2B_GetAdminMaster. AgencyID is sent
                // last here, but by-name binding makes that order irrelevant.
                DataSet ds = SqlHelper.ExecuteDataset(new SqlConnection(constr.ToString()), CommandType.StoredProcedure, "B2B_GetAdminMaster", new SqlParameter("@AgencyAdminID", AgencyAdminID), new SqlParameter("@UserID", UserID), new SqlParameter("@Opt", Opt), new SqlParameter("@AgencyID", AgencyID));

                if (ds.Tables.Count >= 1)
                {
                    dt = ds.Tables[0];
                }
                else
                {
                    stb.Append("<Exception>");
                    stb.Append("<NoOfRecord>" + dt.Rows.Count.ToString() + "</NoOfRecord>");
                    stb.Append("</Exception>");
                }
            }
            catch (Exception ex)
            {
                stb.Append("<Exception>");
                stb.Append("<Error>" + ex.Message.ToString() + "</Error>");
                stb.Append("</Exception>");
                throw new FaultException(stb.ToString());
            }
            // Returns either the procedure's first table or the empty table created above.
            return dt;

        }

        #endregion 
       

    }

}
