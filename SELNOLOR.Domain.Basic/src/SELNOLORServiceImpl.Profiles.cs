/*
 * Turns DataTable rows into XML fragments for two kinds of user profile, and applies a profile
 * update sent as an XML request. Each profile builder walks every row and appends one element per
 * row with escaped column values and an empty Password. On zero rows it appends an Exception
 * element instead. UpdateProfileDetails reads fifteen fields from the request's UserDetails
 * children and passes them as stored procedure parameters on the class's strConnectionString. It
 * returns either a status element or an Exception element carrying the error message.
 */
#pragma warning disable 1591

namespace SELNOLOR.Domain.Basic
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Security;
    using System.Data;
    using System.Data.SqlClient;
    using SELNOLOR.Domain.Basic.DAL;
    using System.Xml.Linq;
    using SELNOLOR.Interface.Basic;
    using System.ServiceModel;
    using System.ServiceModel.Activation;
    using System.Web;

    public partial class SELNOLORServiceImpl : IB2BTMPService
    {
        //BranchUserPrfoile XML

        private StringBuilder GetBranchUserProfile(DataTable dt)
        {
            // The result has no single root element: two rows give two sibling BranchUserProfile
            // elements, so a caller must wrap them before parsing as a document.
            StringBuilder strXML = new StringBuilder();
            // A null table throws NullReferenceException here, because nothing guards dt.
            if (dt.Rows.Count >= 1)
            {
                foreach (DataRow dtRow in dt.Rows)
                {
                    strXML.Append("<BranchUserProfile>");
                    // Escape replaces <, >, &, quote and apostrophe with entities, so column text
                    // cannot break the markup; a DBNull cell becomes an empty element, and a
                    // missing column throws ArgumentException from the row indexer.
                    strXML.Append("<UserID>" + SecurityElement.Escape(dtRow["UserID"].ToString()) + "</UserID>");
                    strXML.Append("<BranchID>" + SecurityElement.Escape(dtRow["BranchID"].ToString()) + "</BranchID>");
                    strXML.Append("<AdminID>" + SecurityElement.Escape(dtRow["AdminID"].ToString()) + "</AdminID>");
                    strXML.Append("<BranchManagerID>" + SecurityElement.Escape(dtRow["BranchManagerID"].ToString()) + "</BranchManagerID>");
                    strXML.Append("<BranchUserID>" + SecurityElement.Escape(dtRow["BranchUserID"].ToString()) + "</BranchUserID>");
                    strXML.Append("<BranchCode>" + SecurityElement.Escape(dtRow["BranchCode"].ToString()) + "</BranchCode>");
                    strXML.Append("<AdminName>" + SecurityElement.Escape(dtRow["AdminName"].ToString()) + "</AdminName>");
                    strXML.Append("<BranchName>" + SecurityElement.Escape(dtRow["BranchName"].ToString()) + "</BranchName>");
                    strXML.Append("<EMailID>" + SecurityElement.Escape(dtRow["EMailID"].ToString()) + "</EMailID>");
                    // Password is written as an empty element whatever the row holds, so no
                    // password column is read.
                    strXML.Append("<Password></Password>");
                    strXML.Append("<FirstName>" + SecurityElement.Escape(dtRow["FirstName"].ToString()) + "</FirstName>");
                    strXML.Append("<LastName>" + SecurityElement.Escape(dtRow["LastName"].ToString()) + "</LastName>");
                    strXML.Append("<MobileNo>" + SecurityElement.Escape(dtRow["MobileNo"].ToString()) + "</MobileNo>");
                    strXML.Append("<Status>" + SecurityElement.Escape(dtRow["Status"].ToString()) + "</Status>");
                    strXML.Append("<BranchCurrency>" + SecurityElement.Escape(dtRow["BranchCurrency"].ToString()) + "</BranchCurrency>");
                    strXML.Append("<BranchCurrencyValue>" + SecurityElement.Escape(dtRow["BranchCurrencyValue"].ToString()) + "</BranchCurrencyValue>");
                    strXML.Append("<PhoneNo>" + SecurityElement.Escape(dtRow["PhoneNo"].ToString()) + "</PhoneNo>");
                    strXML.Append("</BranchUserProfile>");
                }
            }
            else
            {
                strXML.Append("<Exception>");
                // This branch runs only when the count is below one, so the value written is
                // always 0.
                strXML.Append("<NoOfRecord>" + dt.Rows.Count.ToString() + "</NoOfRecord>");
                strXML.Append("</Exception>");
            }
            return strXML;
        }

        //ProduuctUserPrfoile XML

        private StringBuilder GetProductUserProfile(DataTable dt)
        {
            // This has the same shape as the branch builder, but it writes ProductUserID where
            // that writes BranchUserID, and it has no PhoneNo element; both must list the same
            // columns as the query that fills dt.
            StringBuilder strXML = new StringBuilder();
            if (dt.Rows.Count >= 1)
            {
                foreach (DataRow dtRow in dt.Rows)
                {
                    strXML.Append("<ProductUserProfile>");
                    strXML.Append("<UserID>" + SecurityElement.Escape(dtRow["UserID"].ToString()) + "</UserID>");
                    strXML.Append("<BranchID>" + SecurityElement.Escape(dtRow["BranchID"].ToString()) + "</BranchID>");
                    strXML.Append("<AdminID>" + SecurityElement.Escape(dtRow["AdminID"].ToString()) + "</AdminID>");
                    strXML.Append("<BranchManagerID>" + SecurityElement.Escape(dtRow["BranchManagerID"].ToString()) + "</BranchManagerID>");
                    strXML.Append("<ProductUserID>" + SecurityElement.Escape(dtRow["ProductUserID"].ToString()) + "</ProductUserID>");
                    strXML.Append("<BranchCode>" + SecurityElement.Escape(dtRow["BranchCode"].ToString()) + "</BranchCode>");
                    strXML.Append("<AdminName>" + SecurityElement.Escape(dtRow["AdminName"].ToString()) + "</AdminName>");
                    strXML.Append("<BranchName>" + SecurityElement.Escape(dtRow["BranchName"].ToString()) + "</BranchName>");
                    strXML.Append("<EMailID>" + SecurityElement.Escape(dtRow["EMailID"].ToString()) + "</EMailID>");
                    strXML.Append("<Password></Password>");
                    strXML.Append("<FirstName>" + SecurityElement.Escape(dtRow["FirstName"].ToString()) + "</FirstName>");
                    strXML.Append("<LastName>" + SecurityElement.Escape(dtRow["LastName"].ToString()) + "</LastName>");
                    strXML.Append("<MobileNo>" + SecurityElement.Escape(dtRow["MobileNo"].ToString()) + "</MobileNo>");
                    strXML.Append("<Status>" + SecurityElement.Escape(dtRow["Status"].ToString()) + "</Status>");
                    strXML.Append("<BranchCurrency>" + SecurityElement.Escape(dtRow["BranchCurrency"].ToString()) + "</BranchCurrency>");
                    strXML.Append("<BranchCurrencyValue>" + SecurityElement.Escape(dtRow["BranchCurrencyValue"].ToString()) + "</BranchCurrencyValue>");
                    strXML.Append("</ProductUserProfile>");
                }
            }
            else
            {
                strXML.Append("<Exception>");
                strXML.Append("<NoOfRecord>" + dt.Rows.Count.ToString() + "</NoOfRecord>");
                strXML.Append("</Exception>");
            }
            return strXML;
        }

        //This service will update the profile details

        public string UpdateProfileDetails(string xmlRequest)
        {
            StringBuilder strXML = new StringBuilder();
            try
            {
                // Malformed request text throws XmlException, which the catch below turns into an
                // Exception response.
                XDocument xDoc = XDocument.Parse(xmlRequest);
                // Descendants finds UserDetails at any depth, Elements takes only its direct
                // children, and First throws InvalidOperationException when the element is absent,
                // so all fifteen fields are required even if empty. The element is serialized and
                // reparsed into its own document only to be read back below.
                XDocument xUserId = XDocument.Parse(xDoc.Descendants("UserDetails").Elements("UserID").First().ToString());
                XDocument xEMailID = XDocument.Parse(xDoc.Descendants("UserDetails").Elements("EMailID").First().ToString());
                XDocument xPassword = XDocument.Parse(xDoc.Descendants("UserDetails").Elements("Password").First().ToString());
                XDocument xFirstName = XDocument.Parse(xDoc.Descendants("UserDetails").Elements("FirstName").First().ToString());
                XDocument xLastName = XDocument.Parse(xDoc.Descendants("UserDetails").Elements("LastName").First().ToString());
                XDocument xPhoneNo = XDocument.Parse(xDoc.Descendants("UserDetails").Elements("PhoneNo").First().ToString());
                XDocument xMobileNo = XDocument.Parse(xDoc.Descendants("UserDetails").Elements("MobileNo").First().ToString());
                XDocument xRoleType = XDocument.Parse(xDoc.Descendants("UserDetails").Elements("RoleType").First().ToString());
                XDocument xStatus = XDocument.Parse(xDoc.Descendants("UserDetails").Elements("Status").First().ToString());
                XDocument xModifiedBy = XDocument.Parse(xDoc.Descendants("UserDetails").Elements("ModifiedBy").First().ToString());
                XDocument xIsTripmakerUser = XDocument.Parse(xDoc.Descendants("UserDetails").Elements("IsTripmakerUser").First().ToString());
                XDocument xGeographyId = XDocument.Parse(xDoc.Descendants("UserDetails").Elements("GeographyId").First().ToString());
                XDocument xCountryId = XDocument.Parse(xDoc.Descendants("UserDetails").Elements("CountryId").First().ToString());
                XDocument xStateId = XDocument.Parse(xDoc.Descendants("UserDetails").Elements("StateId").First().ToString());
                XDocument xCityId = XDocument.Parse(xDoc.Descendants("UserDetails").Elements("CityId").First().ToString());

                // The connection string comes from the class field strConnectionString.
                String strConnString = strConnectionString.ToString();
                // Value joins all text inside the element, so <UserID>42</UserID> gives "42", and
                // an empty <UserID/> gives an empty string rather than null.
                String strUserId = xUserId.Descendants("UserID").First().Value;
                String strEMailId = xEMailID.Descendants("EMailID").First().Value;
                String strPassword = xPassword.Descendants("Password").First().Value;
                String strFirstName = xFirstName.Descendants("FirstName").First().Value;
                String strLastName = xLastName.Descendants("LastName").First().Value;
                String strPhoneNo = xPhoneNo.Descendants("PhoneNo").First().Value;
                String strMobileNo = xMobileNo.Descendants("MobileNo").First().Value;
                String strRoleType = xRoleType.Descendants("RoleType").First().Value;
                String strStatus = xStatus.Descendants("Status").First().Value;
                String strModifiedBy = xModifiedBy.Descendants("ModifiedBy").First().Value;
                String strIsTripmakerUser = xIsTripmakerUser.Descendants("IsTripmakerUser").First().Value;
                String strGeograpygId = xGeographyId.Descendants("GeographyId").First().Value;
                String strCountryId = xCountryId.Descendants("CountryId").First().Value;
                String strStateId = xStateId.Descendants("StateId").First().Value;
                String strCityId = xCityId.Descendants("CityId").First().Value;

                // Every parameter is passed as a string, so any conversion to numeric or bit types
                // happens on the database side. The call passes a new, unopened SqlConnection to
                // SqlHelper.
                int intNoOfRecords = SqlHelper.ExecuteNonQuery(new SqlConnection(strConnString.ToString()), CommandType.StoredProcedure,
                    "B2B_UpdateProfileDetails", new SqlParameter("@UserID", strUserId), new SqlParameter("@EMailID", strEMailId),
                    new SqlParameter("@Password", strPassword), new SqlParameter("@FirstName", strFirstName), new SqlParameter("@LastName", strLastName),
                     new SqlParameter("@PhoneNo", strPhoneNo), new SqlParameter("@MobileNo", strMobileNo),
                    new SqlParameter("@RoleType", strRoleType), new SqlParameter("@Status", strStatus), new SqlParameter("@IsTripmakerUser", strIsTripmakerUser),
                    new SqlParameter("@GeographyId", strGeograpygId), new SqlParameter("@CountryId", strCountryId), new SqlParameter("@StateId", strStateId),
                    new SqlParameter("@CityId", strCityId), 
                    new SqlParameter("@ModifiedBy", strModifiedBy));
                strXML.Append("<UpdateProfileDetails>");

                // Only the exact count -1 counts as success. For example, a result of 1 affected
                // row produces "Submitted Failed".
                if (Convert.ToString(intNoOfRecords) == "-1")
                {
                    strXML.Append("<Status>Updated Successfully</Status>");
                }
                else
                {
                    strXML.Append("<Status>Submitted Failed</Status>");
                }
                strXML.Append("</UpdateProfileDetails>");
            }
            catch (Exception ex)
            {
                strXML.Append("<Exception>");
                // Any exception from parsing, a missing field or the database call ends up here,
                // so the method returns an XML string instead of throwing; the message is escaped
                // so it cannot break the element.
                strXML.Append("<Error>" + SecurityElement.Escape(ex.Message.ToString()) + "</Error>");
                strXML.Append("</Exception>");
            }
            return strXML.ToString();
        }
    }
}
