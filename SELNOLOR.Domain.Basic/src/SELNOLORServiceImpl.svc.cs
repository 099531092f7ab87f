/*
 * Reads fields out of an XML request string, passes them as parameters to SQL Server stored
 * procedures through SqlHelper, and returns what comes back. InsertUserDetails reports its outcome
 * as a small XML string. The read operations return the first result table as a DataTable, and any
 * exception becomes a FaultException whose message is an XML Error fragment. Each operation builds
 * a new SqlConnection from strConnectionString, the only class state these methods read. A second
 * group of private helpers turns a DataTable into repeated XML profile elements with escaped
 * values, or into an Exception element carrying NoOfRecord when the table has no rows.
 */
using System;
using System.Linq;
using System.Text;
using System.Security;
using System.Web;
using System.Web.Configuration;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Data;
using System.Data.SqlClient;
using System.ServiceModel;
using SELNOLOR.Domain.Basic.DAL;



namespace SELNOLOR.Domain.Basic
{
    public partial class SELNOLORServiceImpl : SELNOLOR.Interface.Basic.IB2BTMPService
    {
        #region "Initial Login with in the Data source starts here"

        /// <summary>
        /// This method INSERTS user information
        /// </summary>
        public string InsertUserDetails(string xmlRequest)
        {
            // Collects the reply text. Both the success path and the catch block append to it, so
            // the caller always gets a single root element: either InsertUserDetails or Exception.
            StringBuilder sbContent = new StringBuilder();
            DataTable dtable = new DataTable();
            try
            {
                // The whole request is parsed once up front. Malformed XML therefore throws here
                // and is returned as an Exception/Error reply, and the database is never called.
                XDocument xmlDoc = XDocument.Parse(xmlRequest);

                // Each value comes from the first child element of that name under any UserDetails
                // element, in document order. That element is serialized, reparsed, and its root's
                // concatenated text is read. For example,
                // <UserDetails><StateID>12</StateID></UserDetails> gives @StateID = "12". All
                // twenty values are passed as strings. If any element is missing, First() throws
                // InvalidOperationException, so the insert never runs and the catch block reports
                // the error.
                SqlParameter[] parms = {
                   new SqlParameter("@FirstName",  XDocument.Parse(xmlDoc.Descendants("UserDetails").Elements("FirstName").First().ToString()).Descendants("FirstName").First().Value),
                   new SqlParameter("@LastName",  XDocument.Parse(xmlDoc.Descendants("UserDetails").Elements("LastName").First().ToString()).Descendants("LastName").First().Value),
                   new SqlParameter("@PhoneNo",  XDocument.Parse(xmlDoc.Descendants("UserDetails").Elements("PhoneNo").First().ToString()).Descendants("PhoneNo").First().Value),
                   new SqlParameter("@MobileNo",  XDocument.Parse(xmlDoc.Descendants("UserDetails").Elements("MobileNo").First().ToString()).Descendants("MobileNo").First().Value),
                   new SqlParameter("@EMailID",  XDocument.Parse(xmlDoc.Descendants("UserDetails").Elements("EMailID").First().ToString()).Descendants("EMailID").First().Value),
                   new SqlParameter("@Password",  XDocument.Parse(xmlDoc.Descendants("UserDetails").Elements("Password").First().ToString()).Descendants("Password").First().Value),
                   new SqlParameter("@RoleType",  XDocument.Parse(xmlDoc.Descendants("UserDetails").Elements("RoleType").First().ToString()).Descendants("RoleType").First().Value),
                   new SqlParameter("@AgencyID",  XDocument.Parse(xmlDoc.Descendants("UserDetails").Elements("AgencyID").First().ToString()).Descendants("AgencyID").First().Value),
                   new SqlParameter("@BranchID",  XDocument.Parse(xmlDoc.Descendants("UserDetails").Elements("BranchID").First().ToString()).Descendants("BranchID").First().Value),
                   new SqlParameter("@BranchSupervisorID",  XDocument.Parse(xmlDoc.Descendants("UserDetails").Elements("BranchSupervisorID").First().ToString()).Descendants("BranchSupervisorID").First().Value),
                   new SqlParameter("@Status",  XDocument.Parse(xmlDoc.Descendants("UserDetails").Elements("Status").First().ToString()).Descendants("Status").First().Value),
                   new SqlParameter("@DepartmentID",  XDocument.Parse(xmlDoc.Descendants("UserDetails").Elements("DepartmentID").First().ToString()).Descendants("DepartmentID").First().Value),
                   new SqlParameter("@DesignationID",  XDocument.Parse(xmlDoc.Descendants("UserDetails").Elements("DesignationID").First().ToString()).Descendants("DesignationID").First().Value),
                   new SqlParameter("@BusinessTypeID",  XDocument.Parse(xmlDoc.Descendants("UserDetails").Elements("BusinessTypeID").First().ToString()).Descendants("BusinessTypeID").First().Value),
                   new SqlParameter("@GeographyID",  XDocument.Parse(xmlDoc.Descendants("UserDetails").Elements("GeographyID").First().ToString()).Descendants("GeographyID").First().Value),
                   new SqlParameter("@CountryID",  XDocument.Parse(xmlDoc.Descendants("UserDetails").Elements("CountryID").First().ToString()).Descendants("CountryID").First().Value),
                   new SqlParameter("@StateID",  XDocument.Parse(xmlDoc.Descendants("UserDetails").Elements("StateID").First().ToString()).Descendants("StateID").First().Value),
                   new SqlParameter("@CityID",  XDocument.Parse(xmlDoc.Descendants("UserDetails").Elements("CityID").First().ToString()).Descendants("CityID").First().Value),
                   new SqlParameter("@IsLanvetixUser",  XDocument.Parse(xmlDoc.Descendants("UserDetails").Elements("IsLanvetixUser").First().ToString()).Descendants("IsLanvetixUser").First().Value),
                   new SqlParameter("@CreatedBy",  XDocument.Parse(xmlDoc.Descendants("UserDetails").Elements("CreatedBy").First().ToString()).Descendants("CreatedBy").First().Value), 
                 
                          };


                // Runs B2B_InsertUserDetails on a fresh connection built from the class's
                // connection string. The integer it returns is the only thing that decides which
                // status text is written below.
                int iNoOfReord = SqlHelper.ExecuteNonQuery(
                    new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure,
                    "B2B_InsertUserDetails", parms);

                sbContent.Append("<InsertUserDetails>");
                // Only a returned value of -1 is treated as success. Any other value, such as 1 or
                // 0, produces the "Submitted Failed" status, even though no exception was raised.
                if (Convert.ToString(iNoOfReord) == "-1")
                {
                    sbContent.Append("<Status>Submitted Successfully</Status>");
                }
                else
                {
                    sbContent.Append("<Status>Submitted Failed</Status>");
                }
                sbContent.Append("</InsertUserDetails>");

            }
            catch (Exception Ex)
            {
                // Failures from parsing, a missing element or the database are returned as text
                // instead of thrown, so a caller must look for an Exception root to detect them.
                // Ex.Message is inserted as is.
                sbContent.Append("<Exception>");
                sbContent.Append("<Error>" + Ex.Message.ToString() + "</Error>");
                sbContent.Append("</Exception>");
            }
            return sbContent.ToString();
        }

        /// <summary>
        /// Reads UserID from the first ProfileDetails/UserID element and returns the first result
        /// table of B2BGetProfileDetails. If the procedure yields no result set, the empty
        /// DataTable created below is returned with no columns. Any exception, including a missing
        /// UserID element, is rethrown as a FaultException.
        /// </summary>
        public DataTable GetProfileDetails(string xmlRequest)
        {
            StringBuilder sbContent = new StringBuilder();
            DataTable dtable = new DataTable();
            try
            {

                // The request is parsed inline, so malformed XML and a missing UserID both throw
                // from this statement and reach the catch block before any connection is made.
                SqlParameter[] parms = {
                    new SqlParameter("@UserID",    XDocument.Parse(XDocument.Parse(xmlRequest).Descendants("ProfileDetails").Elements("UserID").First().ToString()).Descendants("UserID").First().Value)
                    
                      };

                // Only the first table of the returned DataSet is used, so any further result sets
                // the procedure produces are ignored.
                DataSet ds = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "B2BGetProfileDetails", parms);
                // When there are zero tables, dtable stays the new empty DataTable. The caller
                // receives that instead of an error.
                if (ds.Tables.Count >= 1)
                {
                    dtable = ds.Tables[0];
                }
                else
                {
                    sbContent.Append("<Exception>");
                    sbContent.Append("<NoOfRecord>" + dtable.Rows.Count.ToString() + "</NoOfRecord>");
                    sbContent.Append("</Exception>");
                }
            }
            catch (Exception Ex)
            {
                sbContent.Append("<Exception>");
                sbContent.Append("<Error>" + Ex.Message.ToString() + "</Error>");
                sbContent.Append("</Exception>");
                // The XML text becomes the fault reason, so a client gets a fault rather than a
                // DataTable. Only the message text travels with it, not the original exception.
                throw new FaultException(sbContent.ToString());
            }
            return dtable;
        }
  
        /// <summary>
        /// Returns the branches for an agency. AgencyID is read from the first
        /// BranchMaster/AgencyID element and sent to B2B_GetBranchNameByAgencyID. The result, the
        /// empty-result case and the fault handling follow the same steps as GetProfileDetails.
        /// </summary>
        public DataTable GetBranchDetailsByAgencyID(string xmlRequest)
        {
            StringBuilder sbContent = new StringBuilder();
            DataTable dtable = new DataTable();
            try
            {

                // The element is looked up under BranchMaster. A request that puts AgencyID under
                // another parent finds no match and ends in a FaultException.
                SqlParameter[] parms = {
                    
                    new SqlParameter("@AgencyID",  XDocument.Parse(XDocument.Parse(xmlRequest).Descendants("BranchMaster").Elements("AgencyID").First().ToString()).Descendants("AgencyID").First().Value)
                    
                      };

                // A new connection is built for this call from the shared connection string;
                // nothing is kept between calls.
                DataSet ds = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "B2B_GetBranchNameByAgencyID", parms);
                if (ds.Tables.Count >= 1)
                {
                    dtable = ds.Tables[0];
                }
                else
                {
                    sbContent.Append("<Exception>");
                    sbContent.Append("<NoOfRecord>" + dtable.Rows.Count.ToString() + "</NoOfRecord>");
                    sbContent.Append("</Exception>");
                }
            }
            catch (Exception Ex)
            {
                sbContent.Append("<Exception>");
                sbContent.Append("<Error>" + Ex.Message.ToString() + "</Error>");
                sbContent.Append("</Exception>");
                // A missing AgencyID, bad XML and database errors all reach the client the same
                // way, as a fault whose reason wraps the message in Exception/Error.
                throw new FaultException(sbContent.ToString());
            }
            return dtable;
        }

       
        /// <summary>
        /// Reads BranchID from the first UserDetails/BranchID element and returns the first table
        /// produced by B2B_GetBranchManagerNameByBranchID. An empty DataTable is returned when the
        /// procedure yields no result set.
        /// </summary>
        public DataTable GetBranchManagerDetailsByBranchID(string xmlRequest)
        {
            StringBuilder sbContent = new StringBuilder();
            DataTable dtable = new DataTable();
            try
            {

                // The lookup here is under UserDetails, not BranchMaster, so this request has a
                // different shape from the one GetBranchDetailsByAgencyID expects.
                SqlParameter[] parms = {
                    new SqlParameter("@BranchID",  XDocument.Parse(XDocument.Parse(xmlRequest).Descendants("UserDetails").Elements("BranchID").First().ToString()).Descendants("BranchID").First().Value)
                    
                      };

                // The BranchID text is passed unconverted; any type conversion is left to the
                // procedure.
                DataSet ds = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "B2B_GetBranchManagerNameByBranchID", parms);
                if (ds.Tables.Count >= 1)
                {
                    dtable = ds.Tables[0];
                }
                else
                {
                    sbContent.Append("<Exception>");
                    sbContent.Append("<NoOfRecord>" + dtable.Rows.Count.ToString() + "</NoOfRecord>");
                    sbContent.Append("</Exception>");
                }
            }
            catch (Exception Ex)
            {
                sbContent.Append("<Exception>");
                sbContent.Append("<Error>" + Ex.Message.ToString() + "</Error>");
                sbContent.Append("</Exception>");
                // Errors are surfaced as a FaultException carrying the Exception/Error XML.
                throw new FaultException(sbContent.ToString());
            }
            return dtable;
        }

        
        /// <summary>
        /// Takes two values from the request, BranchManagerID and BranchID, both under UserDetails.
        /// It returns the first table of B2B_GetBranchSupervisorNameByBranchID. Both elements must
        /// be present: if either is missing, First() throws before the procedure runs and the
        /// caller receives a fault.
        /// </summary>
        public DataTable GetBranchSupervisorDetailsByBranchManagerID(string xmlRequest)
        {
            StringBuilder sbContent = new StringBuilder();
            DataTable dtable = new DataTable();
            try
            {
                // Parsed once and reused for both lookups below.
                XDocument xmlDoc = XDocument.Parse(xmlRequest);

                SqlParameter[] parms = {
                    new SqlParameter("@BranchManagerID",  XDocument.Parse(xmlDoc.Descendants("UserDetails").Elements("BranchManagerID").First().ToString()).Descendants("BranchManagerID").First().Value),
                     new SqlParameter("@BranchID",  XDocument.Parse(xmlDoc.Descendants("UserDetails").Elements("BranchID").First().ToString()).Descendants("BranchID").First().Value) 
                      };

                // With a stored-procedure command, SqlClient binds parameters by name, so the
                // order of @BranchManagerID and @BranchID in the array does not affect which value
                // each procedure parameter gets.
                DataSet ds = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "B2B_GetBranchSupervisorNameByBranchID", parms);
                // No result set leaves the empty, column-less DataTable in place as the return
                // value.
                if (ds.Tables.Count >= 1)
                {
                    dtable = ds.Tables[0];
                }
                else
                {
                    sbContent.Append("<Exception>");
                    sbContent.Append("<NoOfRecord>" + dtable.Rows.Count.ToString() + "</NoOfRecord>");
                    sbContent.Append("</Exception>");
                }
            }
            catch (Exception Ex)
            {
                sbContent.Append("<Exception>");
                sbContent.Append("<Error>" + Ex.Message.ToString() + "</Error>");
                sbContent.Append("</Exception>");
                throw new FaultException(sbContent.ToString());
            }
            return dtable;
        }


        /// <summary>
        /// Reads BranchID and Opt from the first matching children of BranchMaster and returns the
        /// first table of B2B_GetBranchMaster. Despite the method's name, the call goes through
        /// ExecuteDataset and returns rows.
        /// </summary>
        public DataTable GetBranchDetails_Insert(string xmlRequest)
        {
            StringBuilder sbContent = new StringBuilder();
            DataTable dtable = new DataTable();
            try
            {
                XDocument xmlDoc = XDocument.Parse(xmlRequest);

                // Opt is passed through as text, unchanged. Which rows come back for a given Opt
                // value is decided entirely by the procedure.
                SqlParameter[] parms = {
                    new SqlParameter("@BranchID",    XDocument.Parse(xmlDoc.Descendants("BranchMaster").Elements("BranchID").First().ToString()).Descendants("BranchID").First().Value),
                    new SqlParameter("@Opt", XDocument.Parse(xmlDoc.Descendants("BranchMaster").Elements("Opt").First().ToString()).Descendants("Opt").First().Value)
                    
                      };

                // Runs on its own connection; only the first result table is kept.
                DataSet ds = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "B2B_GetBranchMaster", parms);
                if (ds.Tables.Count >= 1)
                {
                    dtable = ds.Tables[0];
                }
                else
                {
                    sbContent.Append("<Exception>");
                    sbContent.Append("<NoOfRecord>" + dtable.Rows.Count.ToString() + "</NoOfRecord>");
                    sbContent.Append("</Exception>");
                }
            }
            catch (Exception Ex)
            {
                sbContent.Append("<Exception>");
                sbContent.Append("<Error>" + Ex.Message.ToString() + "</Error>");
                sbContent.Append("</Exception>");
                // Parse failures, a missing BranchID or Opt element, and database errors all end
                // here as a FaultException.
                throw new FaultException(sbContent.ToString());
            }
            return dtable;
        }

        /// <summary>
        /// Sends the EMailID text from the first UserDetails/EMailID element to the
        /// B2B_CheckEmailID procedure and returns its first result table. How the rows are read is
        /// up to the caller. An empty table comes back when no result set is produced, and a fault
        /// is raised on any exception.
        /// </summary>
        public DataTable B2B_CheckEmailID(string xmlRequest)
        {
            StringBuilder sbContent = new StringBuilder();
            DataTable dtable = new DataTable();
            try
            {

                // The e-mail value is passed exactly as it appears in the element text, including
                // any surrounding whitespace inside the element.
                SqlParameter[] parms = {
                    new SqlParameter("@EMailID",    XDocument.Parse(XDocument.Parse(xmlRequest).Descendants("UserDetails").Elements("EMailID").First().ToString()).Descendants("EMailID").First().Value)
                    
                      };

                DataSet ds = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "B2B_CheckEmailID", parms);
                if (ds.Tables.Count >= 1)
                {
                    dtable = ds.Tables[0];
                }
                else
                {
                    sbContent.Append("<Exception>");
                    sbContent.Append("<NoOfRecord>" + dtable.Rows.Count.ToString() + "</NoOfRecord>");
                    sbContent.Append("</Exception>");
                }
            }
            catch (Exception Ex)
            {
                sbContent.Append("<Exception>");
                sbContent.Append("<Error>" + Ex.Message.ToString() + "</Error>");
                sbContent.Append("</Exception>");
                throw new FaultException(sbContent.ToString());
            }
            return dtable;
        }


        #region Sample

        /// <summary>
        /// Turns each row of dt into one AdminProfile element, so a three-row table yields three
        /// sibling AdminProfile elements with no enclosing root; the caller has to wrap them.
        /// Fourteen columns are read by name. If any of them is missing, the row indexer throws
        /// ArgumentException, which this method does not catch. A DBNull value prints as an empty
        /// element.
        /// </summary>
        StringBuilder GetAdminProfile(DataTable dt)
        {
            StringBuilder sbContent = new StringBuilder();
            // dt must not be null, because Rows.Count is read without a check. An empty table
            // takes the else branch.
            if (dt.Rows.Count >= 1)
            {

                foreach (DataRow dRow in dt.Rows)
                {
                    sbContent.Append("<AdminProfile>");
                    // SecurityElement.Escape replaces <, >, &, " and ' with entities, so "A&B" is
                    // written as "A&amp;B" and cannot break the surrounding markup.
                    sbContent.Append("<UserID>" + SecurityElement.Escape(dRow["UserID"].ToString()) + "</UserID>");
                    sbContent.Append("<AdminID>" + SecurityElement.Escape(dRow["AdminID"].ToString()) + "</AdminID>");
                    sbContent.Append("<EMailID>" + SecurityElement.Escape(dRow["EMailID"].ToString()) + "</EMailID>");
                    // No Password column is read; the element is always written empty.
                    sbContent.Append("<Password></Password>");
                    sbContent.Append("<FirstName>" + SecurityElement.Escape(dRow["FirstName"].ToString()) + "</FirstName>");
                    sbContent.Append("<LastName>" + SecurityElement.Escape(dRow["LastName"].ToString()) + "</LastName>");
                    sbContent.Append("<MobileNo>" + SecurityElement.Escape(dRow["MobileNo"].ToString()) + "</MobileNo>");
                    sbContent.Append("<Address>" + SecurityElement.Escape(dRow["Address"].ToString()) + "</Address>");
                    sbContent.Append("<City>" + SecurityElement.Escape(dRow["City"].ToString()) + "</City>");
                    sbContent.Append("<State>" + SecurityElement.Escape(dRow["State"].ToString()) + "</State>");
                    // This element is the constant 0, not a column value, so the table needs no
                    // BranchManagerID column.
                    sbContent.Append("<BranchManagerID>0</BranchManagerID>");
                    sbContent.Append("<Country>" + SecurityElement.Escape(dRow["Country"].ToString()) + "</Country>");
                    sbContent.Append("<Zipcode>" + SecurityElement.Escape(dRow["Zipcode"].ToString()) + "</Zipcode>");
                    sbContent.Append("<Status>" + SecurityElement.Escape(dRow["Status"].ToString()) + "</Status>");
                    sbContent.Append("<BranchCurrency>" + SecurityElement.Escape(dRow["BranchCurrency"].ToString()) + "</BranchCurrency>");
                    sbContent.Append("<BranchCurrencyValue>" + SecurityElement.Escape(dRow["BranchCurrencyValue"].ToString()) + "</BranchCurrencyValue>");
                    sbContent.Append("</AdminProfile>");
                }


            }
            else
            {
                sbContent.Append("<Exception>");
                // Rows.Count is necessarily 0 on this branch, so the fragment is always
                // <Exception><NoOfRecord>0</NoOfRecord></Exception>.
                sbContent.Append("<NoOfRecord>" + dt.Rows.Count.ToString() + "</NoOfRecord>");
                sbContent.Append("</Exception>");
            }
            return sbContent;
        }


        /// <summary>
        /// Writes one BranchProfile element per row, covering the thirteen named branch columns
        /// from BranchID to BranchCurrency, each escaped. An empty table yields the same NoOfRecord
        /// 0 fragment as the other builders. Unlike the admin and manager builders, it reads no
        /// BranchCurrencyValue column, so a table without that column works here.
        /// </summary>
        StringBuilder GetBranchProfile(DataTable dt)
        {
            StringBuilder sbContent = new StringBuilder();
            // A null dt throws NullReferenceException at this check.
            if (dt.Rows.Count >= 1)
            {

                foreach (DataRow dRow in dt.Rows)
                {
                    sbContent.Append("<BranchProfile>");
                    // Columns are read by name, so the column order in the table does not matter.
                    // Element order in the output follows the order of these Append calls.
                    sbContent.Append("<BranchID>" + SecurityElement.Escape(dRow["BranchID"].ToString()) + "</BranchID>");
                    sbContent.Append("<BranchCode>" + SecurityElement.Escape(dRow["BranchCode"].ToString()) + "</BranchCode>");
                    sbContent.Append("<BranchName>" + SecurityElement.Escape(dRow["BranchName"].ToString()) + "</BranchName>");
                    sbContent.Append("<ContactName>" + SecurityElement.Escape(dRow["ContactName"].ToString()) + "</ContactName>");
                    sbContent.Append("<Address>" + SecurityElement.Escape(dRow["Address"].ToString()) + "</Address>");
                    sbContent.Append("<City>" + SecurityElement.Escape(dRow["City"].ToString()) + "</City>");
                    sbContent.Append("<State>" + SecurityElement.Escape(dRow["State"].ToString()) + "</State>");
                    sbContent.Append("<Country>" + SecurityElement.Escape(dRow["Country"].ToString()) + "</Country>");
                    sbContent.Append("<Zipcode>" + SecurityElement.Escape(dRow["Zipcode"].ToString()) + "</Zipcode>");
                    sbContent.Append("<EMailID>" + SecurityElement.Escape(dRow["EMailID"].ToString()) + "</EMailID>");
                    sbContent.Append("<PhoneNo>" + SecurityElement.Escape(dRow["PhoneNo"].ToString()) + "</PhoneNo>");
                    sbContent.Append("<Status>" + SecurityElement.Escape(dRow["Status"].ToString()) + "</Status>");
                    sbContent.Append("<BranchCurrency>" + SecurityElement.Escape(dRow["BranchCurrency"].ToString()) + "</BranchCurrency>");
                    sbContent.Append("</BranchProfile>");

                }


            }
            else
            {
                sbContent.Append("<Exception>");
                // Reached only when there are no rows, so the count shown is always 0.
                sbContent.Append("<NoOfRecord>" + dt.Rows.Count.ToString() + "</NoOfRecord>");
                sbContent.Append("</Exception>");
            }
            return sbContent;
        }

        /// <summary>
        /// Writes one BranchManagerProfile element per row. It needs all twenty-two named columns,
        /// from UserID through PhoneNo, and throws ArgumentException on the first missing one.
        /// Password is emitted empty without reading a column. Values are escaped as in
        /// GetAdminProfile, and an empty table yields the NoOfRecord 0 fragment.
        /// </summary>
        StringBuilder GetBranchManagerProfile(DataTable dt)
        {
            StringBuilder sbContent = new StringBuilder();
            if (dt.Rows.Count >= 1)
            {

                foreach (DataRow dRow in dt.Rows)
                {
                    sbContent.Append("<BranchManagerProfile>");
                    sbContent.Append("<UserID>" + SecurityElement.Escape(dRow["UserID"].ToString()) + "</UserID>");
                    sbContent.Append("<BranchID>" + SecurityElement.Escape(dRow["BranchID"].ToString()) + "</BranchID>");
                    sbContent.Append("<AdminID>" + SecurityElement.Escape(dRow["AdminID"].ToString()) + "</AdminID>");
                    // Here BranchManagerID comes from the row, unlike GetAdminProfile, which
                    // writes a fixed 0.
                    sbContent.Append("<BranchManagerID>" + SecurityElement.Escape(dRow["BranchManagerID"].ToString()) + "</BranchManagerID>");
                    sbContent.Append("<Role>" + SecurityElement.Escape(dRow["Role"].ToString()) + "</Role>");
                    sbContent.Append("<EMailID>" + SecurityElement.Escape(dRow["EMailID"].ToString()) + "</EMailID>");
                    // Always empty; no Password column is consulted.
                    sbContent.Append("<Password></Password>");
                    sbContent.Append("<FirstName>" + SecurityElement.Escape(dRow["FirstName"].ToString()) + "</FirstName>");
                    sbContent.Append("<LastName>" + SecurityElement.Escape(dRow["LastName"].ToString()) + "</LastName>");
                    sbContent.Append("<CompanyName>" + SecurityElement.Escape(dRow["CompanyName"].ToString()) + "</CompanyName>");
                    sbContent.Append("<Address>" + SecurityElement.Escape(dRow["Address"].ToString()) + "</Address>");
                    sbContent.Append("<City>" + SecurityElement.Escape(dRow["City"].ToString()) + "</City>");
                    sbContent.Append("<State>" + SecurityElement.Escape(dRow["State"].ToString()) + "</State>");
                    sbContent.Append("<Country>" + SecurityElement.Escape(dRow["Country"].ToString()) + "</Country>");
                    sbContent.Append("<Zipcode>" + SecurityElement.Escape(dRow["Zipcode"].ToString()) + "</Zipcode>");
                    sbContent.Append("<MobileNo>" + SecurityElement.Escape(dRow["MobileNo"].ToString()) + "</MobileNo>");
                    sbContent.Append("<Status>" + SecurityElement.Escape(dRow["Status"].ToString()) + "</Status>");
                    sbContent.Append("<AdminName>" + SecurityElement.Escape(dRow["AdminName"].ToString()) + "</AdminName>");
                    sbContent.Append("<BranchCode>" + SecurityElement.Escape(dRow["BranchCode"].ToString()) + "</BranchCode>");
                    sbContent.Append("<BranchName>" + SecurityElement.Escape(dRow["BranchName"].ToString()) + "</BranchName>");
                    sbContent.Append("<BranchCurrency>" + SecurityElement.Escape(dRow["BranchCurrency"].ToString()) + "</BranchCurrency>");
                    sbContent.Append("<BranchCurrencyValue>" + SecurityElement.Escape(dRow["BranchCurrencyValue"].ToString()) + "</BranchCurrencyValue>");
                    // PhoneNo is the last field written before the closing tag. The product
                    // manager builder below has no counterpart for it.
                    sbContent.Append("<PhoneNo>" + SecurityElement.Escape(dRow["PhoneNo"].ToString()) + "</PhoneNo>");

                      sbContent.Append("</BranchManagerProfile>");
                }

            }
            else
            {
                sbContent.Append("<Exception>");
                sbContent.Append("<NoOfRecord>" + dt.Rows.Count.ToString() + "</NoOfRecord>");
                // Only reached for a zero-row table, so NoOfRecord reads 0.
                sbContent.Append("</Exception>");
            }
            return sbContent;
        }

        /// <summary>
        /// Writes one ProductManagerProfile element per row. It has the same layout as
        /// GetBranchManagerProfile, except it reads ProductManagerID in place of BranchManagerID
        /// and writes no PhoneNo. That makes twenty-one required columns, while Password is always
        /// written empty.
        /// </summary>
        StringBuilder GetProductManagerProfile(DataTable dt)
        {
            StringBuilder sbContent = new StringBuilder();
            if (dt.Rows.Count >= 1)
            {

                foreach (DataRow dRow in dt.Rows)
                {
                    sbContent.Append("<ProductManagerProfile>");
                    sbContent.Append("<UserID>" + SecurityElement.Escape(dRow["UserID"].ToString()) + "</UserID>");
                    sbContent.Append("<BranchID>" + SecurityElement.Escape(dRow["BranchID"].ToString()) + "</BranchID>");
                    sbContent.Append("<AdminID>" + SecurityElement.Escape(dRow["AdminID"].ToString()) + "</AdminID>");
                    // Requires a ProductManagerID column; a table built for branch managers would
                    // throw ArgumentException here.
                    sbContent.Append("<ProductManagerID>" + SecurityElement.Escape(dRow["ProductManagerID"].ToString()) + "</ProductManagerID>");
                    sbContent.Append("<Role>" + SecurityElement.Escape(dRow["Role"].ToString()) + "</Role>");
                    sbContent.Append("<EMailID>" + SecurityElement.Escape(dRow["EMailID"].ToString()) + "</EMailID>");
                    // No Password column is read; the element is always written empty.
                    sbContent.Append("<Password></Password>");
                    sbContent.Append("<FirstName>" + SecurityElement.Escape(dRow["FirstName"].ToString()) + "</FirstName>");
                    sbContent.Append("<LastName>" + SecurityElement.Escape(dRow["LastName"].ToString()) + "</LastName>");
                    sbContent.Append("<CompanyName>" + SecurityElement.Escape(dRow["CompanyName"].ToString()) + "</CompanyName>");
                    sbContent.Append("<Address>" + SecurityElement.Escape(dRow["Address"].ToString()) + "</Address>");
                    sbContent.Append("<City>" + SecurityElement.Escape(dRow["City"].ToString()) + "</City>");
                    sbContent.Append("<State>" + SecurityElement.Escape(dRow["State"].ToString()) + "</State>");
                    sbContent.Append("<Country>" + SecurityElement.Escape(dRow["Country"].ToString()) + "</Country>");
                    sbContent.Append("<Zipcode>" + SecurityElement.Escape(dRow["Zipcode"].ToString()) + "</Zipcode>");
                    sbContent.Append("<MobileNo>" + SecurityElement.Escape(dRow["MobileNo"].ToString()) + "</MobileNo>");
                    sbContent.Append("<Status>" + SecurityElement.Escape(dRow["Status"].ToString()) + "</Status>");
                    sbContent.Append("<AdminName>" + SecurityElement.Escape(dRow["AdminName"].ToString()) + "</AdminName>");
                    sbContent.Append("<BranchCode>" + SecurityElement.Escape(dRow["BranchCode"].ToString()) + "</BranchCode>");
                    sbContent.Append("<BranchName>" + SecurityElement.Escape(dRow["BranchName"].ToString()) + "</BranchName>");
                    sbContent.Append("<BranchCurrency>" + SecurityElement.Escape(dRow["BranchCurrency"].ToString()) + "</BranchCurrency>");
                    // BranchCurrencyValue is the last value read. A DBNull value becomes an empty
                    // element because ToString on DBNull gives an empty string.
                    sbContent.Append("<BranchCurrencyValue>" + SecurityElement.Escape(dRow["BranchCurrencyValue"].ToString()) + "</BranchCurrencyValue>");

                    sbContent.Append("</ProductManagerProfile>");
                }

            }
            else
            {
                sbContent.Append("<Exception>");
                sbContent.Append("<NoOfRecord>" + dt.Rows.Count.ToString() + "</NoOfRecord>");
                // The empty-table fragment has the same shape as in the other builders, so callers
                // can test for an Exception root the same way for all four.
                sbContent.Append("</Exception>");
            }
            return sbContent;
        }


        #endregion


        #endregion

    }
}
