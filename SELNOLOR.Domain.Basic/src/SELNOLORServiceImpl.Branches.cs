/*
 * Exposes one branch update and three lookup operations, and all four follow the same path. Each
 * parses the XML request string, pulls single child values out of a fixed parent element and binds
 * them as named SqlParameters. It then runs one stored procedure through SqlHelper on a new
 * connection built from the class-level strConnectionString. The update reports its outcome as a
 * small XML status string and turns any exception into an XML error string instead of throwing.
 * The lookups return the first result table of their procedure and wrap any exception's message in
 * XML inside a FaultException, so a WCF caller sees a fault rather than an error document.
 */
using System;
using System.Linq;
using System.Text;
using SELNOLOR.Interface.Basic;
using System.Data;
using System.Data.SqlClient;
using System.Xml.Linq;
using System.Data.OleDb;
using System.ServiceModel.Activation;
using SELNOLOR.Domain.Basic.DAL;
using System.ServiceModel;

namespace SELNOLOR.Domain.Basic
{
    public partial class SELNOLORServiceImpl : IB2BTMPService
    {
        /// <summary>
        /// Requires twenty-five named children under a BranchMaster element somewhere in the
        /// request. If any one is missing, First() throws before the database is called, so nothing
        /// is updated and the error document is returned instead. The result is either an
        /// UpdateBranchMaster document with a Status element or an Exception document with an Error
        /// element.
        /// </summary>
        public string UpdateBranchDetails(string xmlRequest)
        {
            StringBuilder sb = new StringBuilder();

            try
            {
                XDocument xd = XDocument.Parse(xmlRequest);
                // Each field is copied into its own XDocument by serializing the first matching
                // child and parsing it again. Descendants("BranchMaster") searches at any depth,
                // so when several BranchMaster elements exist, each value comes from the first
                // matching child found in document order across all of them.
                XDocument xBranchID = XDocument.Parse(xd.Descendants("BranchMaster").Elements("BranchID").First().ToString());
                XDocument xBranchName = XDocument.Parse(xd.Descendants("BranchMaster").Elements("BranchName").First().ToString());
                XDocument xWebsite = XDocument.Parse(xd.Descendants("BranchMaster").Elements("Website").First().ToString());
                XDocument xContactName = XDocument.Parse(xd.Descendants("BranchMaster").Elements("ContactName").First().ToString());
                XDocument xPrimaryEmailID = XDocument.Parse(xd.Descendants("BranchMaster").Elements("PrimaryEmailID").First().ToString());
                XDocument xSecondaryEmailID = XDocument.Parse(xd.Descendants("BranchMaster").Elements("SecondaryEmailID").First().ToString());
                XDocument xPhoneNo1 = XDocument.Parse(xd.Descendants("BranchMaster").Elements("PhoneNo1").First().ToString());
                XDocument xPhoneNo2 = XDocument.Parse(xd.Descendants("BranchMaster").Elements("PhoneNo2").First().ToString());
                XDocument xMobileNo = XDocument.Parse(xd.Descendants("BranchMaster").Elements("MobileNo").First().ToString());
                XDocument xFaxNo = XDocument.Parse(xd.Descendants("BranchMaster").Elements("FaxNo").First().ToString());
                XDocument xPAN_Number = XDocument.Parse(xd.Descendants("BranchMaster").Elements("PAN_Number").First().ToString());
                XDocument xServiceTaxRegNo = XDocument.Parse(xd.Descendants("BranchMaster").Elements("ServiceTaxRegNo").First().ToString());
                XDocument xAddress1 = XDocument.Parse(xd.Descendants("BranchMaster").Elements("Address1").First().ToString());
                XDocument xAddress2 = XDocument.Parse(xd.Descendants("BranchMaster").Elements("Address2").First().ToString());
                XDocument xCity = XDocument.Parse(xd.Descendants("BranchMaster").Elements("City").First().ToString());
                XDocument xState = XDocument.Parse(xd.Descendants("BranchMaster").Elements("State").First().ToString());
                XDocument xCountry = XDocument.Parse(xd.Descendants("BranchMaster").Elements("Country").First().ToString());
                XDocument xZipcode = XDocument.Parse(xd.Descendants("BranchMaster").Elements("Zipcode").First().ToString());
                XDocument xBranchCurrency = XDocument.Parse(xd.Descendants("BranchMaster").Elements("BranchCurrency").First().ToString());
                XDocument xStatus = XDocument.Parse(xd.Descendants("BranchMaster").Elements("Status").First().ToString());
                XDocument xBalanceType = XDocument.Parse(xd.Descendants("BranchMaster").Elements("BalanceType").First().ToString());
                XDocument xBranchLogo = XDocument.Parse(xd.Descendants("BranchMaster").Elements("BranchLogo").First().ToString());
                XDocument xEmailSignature = XDocument.Parse(xd.Descendants("BranchMaster").Elements("EmailSignature").First().ToString());
                XDocument xModifiedby = XDocument.Parse(xd.Descendants("BranchMaster").Elements("Modifiedby").First().ToString());
                XDocument xBalanceCheck = XDocument.Parse(xd.Descendants("BranchMaster").Elements("BalanceCheck").First().ToString());

                String ConnectionString = strConnectionString.ToString();
                // Value returns the element's concatenated text, so an empty element such as
                // <Address2/> yields an empty string rather than null, and that empty string is
                // what reaches the procedure. Surrounding whitespace is kept, so <BranchID> 12
                // </BranchID> gives " 12 ".
                String BranchID = xBranchID.Descendants("BranchID").First().Value;
                String BranchName = xBranchName.Descendants("BranchName").First().Value;
                String ContactName = xContactName.Descendants("ContactName").First().Value;
                String Address1 = xAddress1.Descendants("Address1").First().Value;
                String Address2 = xAddress2.Descendants("Address2").First().Value;
                String City = xCity.Descendants("City").First().Value;
                String State = xState.Descendants("State").First().Value;
                String Country = xCountry.Descendants("Country").First().Value;
                String Zipcode = xZipcode.Descendants("Zipcode").First().Value;
                String PrimaryEmailID = xPrimaryEmailID.Descendants("PrimaryEmailID").First().Value;
                String SecondaryEmailID = xSecondaryEmailID.Descendants("SecondaryEmailID").First().Value;
                String PhoneNo1 = xPhoneNo1.Descendants("PhoneNo1").First().Value;
                String PhoneNo2 = xPhoneNo2.Descendants("PhoneNo2").First().Value;
                String MobileNo = xMobileNo.Descendants("MobileNo").First().Value;
                String FaxNo = xFaxNo.Descendants("FaxNo").First().Value;
                String BranchCurrency = xBranchCurrency.Descendants("BranchCurrency").First().Value;
                String Status = xStatus.Descendants("Status").First().Value;
                // Convert.ToBoolean accepts only "True" or "False" in any letter case, with
                // surrounding whitespace allowed. A value such as "1", or an empty element, throws
                // FormatException, which the catch below reports as an error document.
                Boolean BalanceType = Convert.ToBoolean(xBalanceType.Descendants("BalanceType").First().Value);
                String BranchLogo = xBranchLogo.Descendants("BranchLogo").First().Value;
                String EmailSignature = xEmailSignature.Descendants("EmailSignature").First().Value;
                String Websites = xWebsite.Descendants("Website").First().Value;
                String PAN_Number = xPAN_Number.Descendants("PAN_Number").First().Value;
                String ServiceTaxRegNo = xServiceTaxRegNo.Descendants("ServiceTaxRegNo").First().Value;
                String Modifiedby = xModifiedby.Descendants("Modifiedby").First().Value;
                String BalanceCheck = xBalanceCheck.Descendants("BalanceCheck").First().Value;

                // There are twenty-five parameters, one per extracted value. A stored procedure
                // binds them by name, so their order in the array does not matter, but each name
                // must match one the procedure declares. Parameter types are inferred from the
                // values, so the strings go out as NVarChar.
                SqlParameter[] param = new SqlParameter[25];
                param[0] = new SqlParameter("@BranchID", BranchID);
                param[1] = new SqlParameter("@BranchName", BranchName);
                param[2] = new SqlParameter("@ContactName", ContactName);
                param[3] = new SqlParameter("@Address1", Address1);
                param[4] = new SqlParameter("@Address2", Address2);
                param[5] = new SqlParameter("@City", City);
                param[6] = new SqlParameter("@State", State);
                param[7] = new SqlParameter("@Country", Country);
                param[8] = new SqlParameter("@Zipcode", Zipcode);
                param[9] = new SqlParameter("@PrimaryEmailID", PrimaryEmailID);
                param[10] = new SqlParameter("@SecondaryEmailID", SecondaryEmailID);
                param[11] = new SqlParameter("@PhoneNo1", PhoneNo1);
                param[12] = new SqlParameter("@PhoneNo2", PhoneNo2);
                param[13] = new SqlParameter("@MobileNo", MobileNo);
                param[14] = new SqlParameter("@FaxNo", FaxNo);
                param[15] = new SqlParameter("@BranchCurrency", BranchCurrency);
                param[16] = new SqlParameter("@Status", Status);
                param[17] = new SqlParameter("@BranchLogo", BranchLogo);
                param[18] = new SqlParameter("@EmailSignature", EmailSignature);
                param[19] = new SqlParameter("@WebsiteAddress", Websites);
                param[20] = new SqlParameter("@PAN_Number", PAN_Number);
                // The Boolean read from BalanceType is sent under this parameter name, and since
                // the value is a Boolean its type is inferred as Bit. BalanceCheck below stays a
                // string.
                param[21] = new SqlParameter("@GolbalAccountUsage", BalanceType);
                param[22] = new SqlParameter("@ServiceTaxRegNo", ServiceTaxRegNo);
                param[23] = new SqlParameter("@BalanceCheck", BalanceCheck);
                param[24] = new SqlParameter("@Modifiedby", Modifiedby);

                int ret;
                // The connection is disposed as soon as the procedure returns; only the integer
                // result is kept.
                using (var con = new SqlConnection(ConnectionString.ToString()))
                {
                    ret = SqlHelper.ExecuteNonQuery(con, CommandType.StoredProcedure, "B2B_UpdateBranchMaster", param);
                }
                // The reply wraps a single Status element, for example
                // <UpdateBranchMaster><Status>Updated Successfully</Status></UpdateBranchMaster>.
                sb.Append("<UpdateBranchMaster>");
                // Success is reported only when the returned value is exactly -1. Any other value,
                // including a positive affected-row count such as 1, produces the failure status.
                if (Convert.ToString(ret) == "-1")
                {
                    sb.Append("<Status>Updated Successfully</Status>");
                }
                else
                {
                    sb.Append("<Status>Updated Failed</Status>");
                }
                sb.Append("</UpdateBranchMaster>");

            }
            catch (Exception ex)
            {
                // Any exception from parsing, boolean conversion or the database call lands here.
                // Its message is inserted as it is, and the error document is returned normally
                // rather than thrown.
                sb.Append("<Exception>");
                sb.Append("<Error>" + ex.Message.ToString() + "</Error>");
                sb.Append("</Exception>");
            }

            return (sb.ToString());
        }

        /// <summary>
        /// Reads BranchID, UserID, AgencyID and Opt from the BranchMaster element and returns the
        /// first table produced by B2B_GetBranchMaster. Which rows come back for a given Opt is
        /// decided by the procedure.
        /// </summary>
        public DataTable GetBranchDetails(string xmlRequest)
        {
            StringBuilder sb = new StringBuilder();
            DataTable dt = new DataTable();
            try
            {
                XDocument xd = XDocument.Parse(xmlRequest);
                // Each value is extracted in one chained expression. The first child is serialized
                // and parsed, then the first descendant with the same name is taken, which is that
                // child itself, because Descendants on a document includes its root element.
                String BranchID = XDocument.Parse(xd.Descendants("BranchMaster").Elements("BranchID").First().ToString()).Descendants("BranchID").First().Value;
                String UserID = XDocument.Parse(xd.Descendants("BranchMaster").Elements("UserID").First().ToString()).Descendants("UserID").First().Value;
                String AgencyID = XDocument.Parse(xd.Descendants("BranchMaster").Elements("AgencyID").First().ToString()).Descendants("AgencyID").First().Value;
                String Opt = XDocument.Parse(xd.Descendants("BranchMaster").Elements("Opt").First().ToString()).Descendants("Opt").First().Value;

                String ConnectionString = strConnectionString.ToString();

                // All four values are strings; an empty element arrives as an empty string, not
                // DBNull.
                SqlParameter[] param = new SqlParameter[4];
                param[0] = new SqlParameter("@BranchID", BranchID);
                param[1] = new SqlParameter("@UserID", UserID);
                param[2] = new SqlParameter("@AgencyID", AgencyID);
                param[3] = new SqlParameter("@Opt", Opt);

                DataSet ds = new DataSet();
                // ExecuteDataset fills a disconnected DataSet, so its tables remain usable after
                // the connection is disposed at the end of this block.
                using (var con = new SqlConnection(ConnectionString.ToString()))
                {
                    ds = SqlHelper.ExecuteDataset(con, CommandType.StoredProcedure, "B2B_GetBranchMaster", param);
                }
                // Only the first result set is returned, and any further tables from the procedure
                // are dropped. When no table is produced, the caller receives the table created at
                // the start, which has no columns and no rows.
                if (ds.Tables.Count >= 1)
                {
                    dt = ds.Tables[0];
                }
                else
                {
                    sb.Append("<Exception>");
                    sb.Append("<NoOfRecord>" + dt.Rows.Count.ToString() + "</NoOfRecord>");
                    sb.Append("</Exception>");
                }
            }
            catch (Exception ex)
            {
                // The exception message is wrapped in the same Exception/Error XML and sent as the
                // FaultException reason, so callers get a fault instead of a table. A missing
                // request element surfaces the same way, because First() throws
                // InvalidOperationException.
                sb.Append("<Exception>");
                sb.Append("<Error>" + ex.Message.ToString() + "</Error>");
                sb.Append("</Exception>");
                throw new FaultException(sb.ToString());
            }
            return dt;
        }

        /// <summary>
        /// Follows the same flow as GetBranchDetails, but the values come from a UserDetails
        /// element and feed B2B_GetBranchManager.
        /// </summary>
        public DataTable GetBranchManagerDetails(string xmlRequest)
        {
            StringBuilder sb = new StringBuilder();
            DataTable dt = new DataTable();
            try
            {
                XDocument xd = XDocument.Parse(xmlRequest);
                // Each child is kept as its own XDocument, and its value is taken only when the
                // parameter is built below. A missing element still throws here, before the
                // procedure runs.
                XDocument xAgencyID = XDocument.Parse(xd.Descendants("UserDetails").Elements("AgencyID").First().ToString());
                XDocument xBranchID = XDocument.Parse(xd.Descendants("UserDetails").Elements("BranchID").First().ToString());
                XDocument xUserID = XDocument.Parse(xd.Descendants("UserDetails").Elements("UserID").First().ToString());
                XDocument xAgencyAdminID = XDocument.Parse(xd.Descendants("UserDetails").Elements("AgencyAdminID").First().ToString());
                XDocument xBranchManagerID = XDocument.Parse(xd.Descendants("UserDetails").Elements("BranchManagerID").First().ToString());
                XDocument xOpt = XDocument.Parse(xd.Descendants("UserDetails").Elements("Opt").First().ToString());

                String ConnectionString = strConnectionString.ToString();

                // AgencyAdminID and BranchManagerID are bound in a different order from how they
                // were read. This has no effect, because stored procedure parameters are matched
                // by name.
                SqlParameter[] param = new SqlParameter[6];
                param[0] = new SqlParameter("@AgencyID", xAgencyID.Descendants("AgencyID").First().Value);
                param[1] = new SqlParameter("@BranchID", xBranchID.Descendants("BranchID").First().Value);
                param[2] = new SqlParameter("@UserID", xUserID.Descendants("UserID").First().Value);
                param[3] = new SqlParameter("@BranchManagerID", xBranchManagerID.Descendants("BranchManagerID").First().Value);
                param[4] = new SqlParameter("@AgencyAdminID", xAgencyAdminID.Descendants("AgencyAdminID").First().Value);
                param[5] = new SqlParameter("@Opt", xOpt.Descendants("Opt").First().Value);


                DataSet ds = new DataSet();
                using (var con = new SqlConnection(ConnectionString.ToString()))
                {
                    // The connection is closed once the DataSet is filled; the returned table does
                    // not depend on it.
                    ds = SqlHelper.ExecuteDataset(con, CommandType.StoredProcedure, "B2B_GetBranchManager", param);
                }
                // The same rule applies as above: only the first table is returned, or an empty
                // default table when the procedure produces none.
                if (ds.Tables.Count >= 1)
                {
                    dt = ds.Tables[0];
                }
                else
                {
                    sb.Append("<Exception>");
                    sb.Append("<NoOfRecord>" + dt.Rows.Count.ToString() + "</NoOfRecord>");
                    sb.Append("</Exception>");
                }
            }
            catch (Exception ex)
            {
                sb.Append("<Exception>");
                sb.Append("<Error>" + ex.Message.ToString() + "</Error>");
                sb.Append("</Exception>");
                // The Exception/Error XML becomes the fault reason, so a failure here never
                // returns a partially filled table.
                throw new FaultException(sb.ToString());
            }
            return dt;
        }

        /// <summary>
        /// Reads seven values from UserDetails, which is the manager lookup's six plus
        /// BranchSupervisorID, and returns the first table of B2B_GetBranchSupervisor.
        /// </summary>
        public DataTable GetBranchSupervisorDetails(string xmlRequest)
        {
            StringBuilder sb = new StringBuilder();
            DataTable dt = new DataTable();
            try
            {
                XDocument xd = XDocument.Parse(xmlRequest);
                // Values are extracted in request order. Each line throws
                // InvalidOperationException from First() when its element is absent, and the catch
                // converts that into a FaultException.
                String AgencyID = XDocument.Parse(xd.Descendants("UserDetails").Elements("AgencyID").First().ToString()).Descendants("AgencyID").First().Value;
                String BranchID = XDocument.Parse(xd.Descendants("UserDetails").Elements("BranchID").First().ToString()).Descendants("BranchID").First().Value;
                String UserID = XDocument.Parse(xd.Descendants("UserDetails").Elements("UserID").First().ToString()).Descendants("UserID").First().Value;
                String AgencyAdminID = XDocument.Parse(xd.Descendants("UserDetails").Elements("AgencyAdminID").First().ToString()).Descendants("AgencyAdminID").First().Value;
                String BranchManagerID = XDocument.Parse(xd.Descendants("UserDetails").Elements("BranchManagerID").First().ToString()).Descendants("BranchManagerID").First().Value;
                String BranchSupervisorID = XDocument.Parse(xd.Descendants("UserDetails").Elements("BranchSupervisorID").First().ToString()).Descendants("BranchSupervisorID").First().Value;
                String Opt = XDocument.Parse(xd.Descendants("UserDetails").Elements("Opt").First().ToString()).Descendants("Opt").First().Value;

                String ConnectionString = strConnectionString.ToString();

                // There are seven named parameters, bound in the order they were read. Each name
                // must match one declared by B2B_GetBranchSupervisor.
                SqlParameter[] param = new SqlParameter[7];
                param[0] = new SqlParameter("@AgencyID", AgencyID);
                param[1] = new SqlParameter("@BranchID", BranchID);
                param[2] = new SqlParameter("@UserID", UserID);
                param[3] = new SqlParameter("@AgencyAdminID", AgencyAdminID);
                param[4] = new SqlParameter("@BranchManagerID", BranchManagerID);
                param[5] = new SqlParameter("@BranchSupervisorID", BranchSupervisorID);
                param[6] = new SqlParameter("@Opt", Opt);


                DataSet ds = new DataSet();
                using (var con = new SqlConnection(ConnectionString.ToString()))
                {
                    ds = SqlHelper.ExecuteDataset(con, CommandType.StoredProcedure, "B2B_GetBranchSupervisor", param);
                }
                // Only the first result set is kept; with no result set, the empty default table
                // is returned.
                if (ds.Tables.Count >= 1)
                {
                    dt = ds.Tables[0];
                }
                else
                {
                    sb.Append("<Exception>");
                    sb.Append("<NoOfRecord>" + dt.Rows.Count.ToString() + "</NoOfRecord>");
                    sb.Append("</Exception>");
                }
            }
            catch (Exception ex)
            {
                // This builds the same error XML as the other lookups and is then thrown as the
                // fault reason.
                sb.Append("<Exception>");
                sb.Append("<Error>" + ex.Message.ToString() + "</Error>");
                sb.Append("</Exception>");
                throw new FaultException(sb.ToString());
            }
            // This is reached only when no exception occurred. The returned table is either the
            // procedure's first result set or the empty default.
            return dt;
        }
    }
}
