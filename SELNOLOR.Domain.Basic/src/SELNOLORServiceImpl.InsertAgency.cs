/*
 * Turns an XML agency-registration request into a call to the "B2B_InsertAgencyMaster" stored
 * procedure and returns an XML reply string. InsertAgencyDetails reads 36 named child values of
 * AgencyMaster and passes them as string parameters. It adds one NVarChar output parameter, "@id",
 * and reads the procedure's generated ID back from it. The reply takes one of four shapes: a
 * success block with the ID, an error block when no ID came back, a "Submitted Failed" block for
 * an unexpected execution result, or an exception block built from any thrown error. Every failure
 * is reported inside the returned string rather than thrown to the caller.
 */
namespace SELNOLOR.Domain.Basic
{
    using SELNOLOR.Domain.Basic.DAL;
    using SELNOLOR.Interface.Basic;
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Text;
    using System.Security;
    using System.Xml.Linq;
    using System.ServiceModel.Activation;
    using System.ServiceModel;

    public partial class SELNOLORServiceImpl : IB2BTMPService
    {
        /// <summary>
        /// Never throws for bad input. A parse failure, a missing element or a database error is
        /// caught and returned as an
        /// &lt;Exception&gt;&lt;Error&gt;…&lt;/Error&gt;&lt;/Exception&gt; string. Callers must
        /// therefore inspect the root element of the reply to tell success from failure.
        /// </summary>
        public string InsertAgencyDetails(string xmlRequest)
        {
            // Holds the final reply text, which is always taken from the builder after the
            // try/catch, whichever branch ran.
            string returnvalue = "";
            // The builder is shared by the success, failure and catch paths. It is still empty
            // when parsing or the database call throws, so the catch produces a reply holding only
            // the exception block.
            StringBuilder sb = new StringBuilder();
            try
            {
                // Throws XmlException for malformed input, which lands in the catch and becomes
                // the error reply.
                XDocument xdAgencyInsert = XDocument.Parse(xmlRequest);

                // Each field is found as a direct child of any AgencyMaster element anywhere in
                // the document, and First() takes the first match across all of them. If a field
                // element is absent, First() throws InvalidOperationException, so all 36 elements
                // are required even when their values are blank. The element is serialized and
                // reparsed into its own document, whose root is that element.
                XDocument xdAgencyName = XDocument.Parse(xdAgencyInsert.Descendants("AgencyMaster").Elements("AgencyName").First().ToString());
                XDocument xdAgencyLogo = XDocument.Parse(xdAgencyInsert.Descendants("AgencyMaster").Elements("AgencyLogo").First().ToString());
                XDocument xdContactName = XDocument.Parse(xdAgencyInsert.Descendants("AgencyMaster").Elements("ContactName").First().ToString());
                XDocument xdAddress1 = XDocument.Parse(xdAgencyInsert.Descendants("AgencyMaster").Elements("Address1").First().ToString());
                XDocument xdAddress2 = XDocument.Parse(xdAgencyInsert.Descendants("AgencyMaster").Elements("Address2").First().ToString());
                XDocument xdState = XDocument.Parse(xdAgencyInsert.Descendants("AgencyMaster").Elements("State").First().ToString());
                XDocument xdCity = XDocument.Parse(xdAgencyInsert.Descendants("AgencyMaster").Elements("City").First().ToString());
                XDocument xdCountry = XDocument.Parse(xdAgencyInsert.Descendants("AgencyMaster").Elements("Country").First().ToString());
                XDocument xdZipCode = XDocument.Parse(xdAgencyInsert.Descendants("AgencyMaster").Elements("ZipCode").First().ToString());
                XDocument xdPrimaryEmailID = XDocument.Parse(xdAgencyInsert.Descendants("AgencyMaster").Elements("PrimaryEmailID").First().ToString());
                XDocument xdSecondaryEmailID = XDocument.Parse(xdAgencyInsert.Descendants("AgencyMaster").Elements("SecondaryEmailID").First().ToString());
                XDocument xdPhoneNo1 = XDocument.Parse(xdAgencyInsert.Descendants("AgencyMaster").Elements("PhoneNo1").First().ToString());
                XDocument xdPhoneNo2 = XDocument.Parse(xdAgencyInsert.Descendants("AgencyMaster").Elements("PhoneNo2").First().ToString());
                XDocument xdMobileNo = XDocument.Parse(xdAgencyInsert.Descendants("AgencyMaster").Elements("MobileNo").First().ToString());
                XDocument xdFaxNo = XDocument.Parse(xdAgencyInsert.Descendants("AgencyMaster").Elements("FaxNo").First().ToString());
                XDocument xdFlagLogo = XDocument.Parse(xdAgencyInsert.Descendants("AgencyMaster").Elements("FlagLogo").First().ToString());
                XDocument xdStatus = XDocument.Parse(xdAgencyInsert.Descendants("AgencyMaster").Elements("Status").First().ToString());
                XDocument xdCreatedBy = XDocument.Parse(xdAgencyInsert.Descendants("AgencyMaster").Elements("CreatedBy").First().ToString());
                XDocument xdAgencyCurrency = XDocument.Parse(xdAgencyInsert.Descendants("AgencyMaster").Elements("AgencyCurrency").First().ToString());
                XDocument xdPccSlabId = XDocument.Parse(xdAgencyInsert.Descendants("AgencyMaster").Elements("PccSlabId").First().ToString());
                XDocument xdWebsite = XDocument.Parse(xdAgencyInsert.Descendants("AgencyMaster").Elements("Website").First().ToString());
                XDocument xdEmailSignature = XDocument.Parse(xdAgencyInsert.Descendants("AgencyMaster").Elements("EmailSignature").First().ToString());
                XDocument xdPAN_Number = XDocument.Parse(xdAgencyInsert.Descendants("AgencyMaster").Elements("PAN_Number").First().ToString());
                XDocument xdServiceTax_RegNo = XDocument.Parse(xdAgencyInsert.Descendants("AgencyMaster").Elements("ServiceTax_RegNo").First().ToString());
                XDocument xdSalesManagerID = XDocument.Parse(xdAgencyInsert.Descendants("AgencyMaster").Elements("SalesManagerID").First().ToString());

                // The A_-prefixed fields come from the same AgencyMaster element as the agency
                // fields and map to the procedure's A_ parameters below.
                XDocument xd_Afirstname = XDocument.Parse(xdAgencyInsert.Descendants("AgencyMaster").Elements("A_FirstName").First().ToString());
                XDocument xd_AlastName = XDocument.Parse(xdAgencyInsert.Descendants("AgencyMaster").Elements("A_LastName").First().ToString());
                XDocument xd_Aphone = XDocument.Parse(xdAgencyInsert.Descendants("AgencyMaster").Elements("A_PhoneNo").First().ToString());
                XDocument xd_Amobile = XDocument.Parse(xdAgencyInsert.Descendants("AgencyMaster").Elements("A_MobileNo").First().ToString());
                XDocument xd_Aemail = XDocument.Parse(xdAgencyInsert.Descendants("AgencyMaster").Elements("A_EMailID").First().ToString());
                XDocument xd_Apassword = XDocument.Parse(xdAgencyInsert.Descendants("AgencyMaster").Elements("A_Password").First().ToString());
                XDocument xd_Astatus = XDocument.Parse(xdAgencyInsert.Descendants("AgencyMaster").Elements("A_Status").First().ToString());
                XDocument xd_AIST = XDocument.Parse(xdAgencyInsert.Descendants("AgencyMaster").Elements("A_ISTripMakerUser").First().ToString());

                // These three fields are required like the rest. In the parameter array they come
                // after the "@id" output parameter, so they do not shift its index.
                XDocument xdAccountBookID = XDocument.Parse(xdAgencyInsert.Descendants("AgencyMaster").Elements("AccountBookID").First().ToString());
                XDocument xdPGOption = XDocument.Parse(xdAgencyInsert.Descendants("AgencyMaster").Elements("PGOption").First().ToString());
                XDocument xdEnabledSupplierList = XDocument.Parse(xdAgencyInsert.Descendants("AgencyMaster").Elements("EnabledSupplierList").First().ToString());



                // Built from a member of the partial class that is not declared here, and used
                // only to create the connection handed to SqlHelper.
                string connectString = strConnectionString.ToString();
                // Descendants on a document includes its root element, so this returns the element
                // reparsed above. Value joins all nested text, so an empty element such as
                // <AgencyName/> yields "" rather than null.
                string _agencyName = xdAgencyName.Descendants("AgencyName").First().Value;
                string _agencyLogo = xdAgencyLogo.Descendants("AgencyLogo").First().Value;
                string _contactName = xdContactName.Descendants("ContactName").First().Value;
                string _address1 = xdAddress1.Descendants("Address1").First().Value;
                string _address2 = xdAddress2.Descendants("Address2").First().Value;
                string _state = xdState.Descendants("State").First().Value;
                string _city = xdCity.Descendants("City").First().Value;
                string _country = xdCountry.Descendants("Country").First().Value;
                string _zipCode = xdZipCode.Descendants("ZipCode").First().Value;
                string _primaryEmailaddress = xdPrimaryEmailID.Descendants("PrimaryEmailID").First().Value;
                string _secondaryEmailaddress = xdSecondaryEmailID.Descendants("SecondaryEmailID").First().Value;
                string _phoneno1 = xdPhoneNo1.Descendants("PhoneNo1").First().Value;
                string _phoneno2 = xdPhoneNo2.Descendants("PhoneNo2").First().Value;
                string _mobileno = xdMobileNo.Descendants("MobileNo").First().Value;
                string _faxno = xdFaxNo.Descendants("FaxNo").First().Value;
                string _flaglogo = xdFlagLogo.Descendants("FlagLogo").First().Value;
                string _status = xdStatus.Descendants("Status").First().Value;
                string _createdby = xdCreatedBy.Descendants("CreatedBy").First().Value;
                string _agencyCurrency = xdAgencyCurrency.Descendants("AgencyCurrency").First().Value;
                string _PccSlabId = xdPccSlabId.Descendants("PccSlabId").First().Value;
                string _website = xdWebsite.Descendants("Website").First().Value;
                string _emailsignature = xdEmailSignature.Descendants("EmailSignature").First().Value;
                string _PAN_Number = xdPAN_Number.Descendants("PAN_Number").First().Value;
                string _ServiceTax_RegNo = xdServiceTax_RegNo.Descendants("ServiceTax_RegNo").First().Value;
                string _SalesManagerID = xdSalesManagerID.Descendants("SalesManagerID").First().Value;
                string _A_FirstName = xd_Afirstname.Descendants("A_FirstName").First().Value;
                string _A_LastName = xd_AlastName.Descendants("A_LastName").First().Value;
                string _A_Phone = xd_Aphone.Descendants("A_PhoneNo").First().Value;
                string _A_MobileNo = xd_Amobile.Descendants("A_MobileNo").First().Value;
                string _A_EMailID = xd_Aemail.Descendants("A_EMailID").First().Value;
                string _A_Password = xd_Apassword.Descendants("A_Password").First().Value;
                string _A_Status = xd_Astatus.Descendants("A_Status").First().Value;
                string _IST = xd_AIST.Descendants("A_ISTripMakerUser").First().Value;

                string _AccountBookID = xdAccountBookID.Descendants("AccountBookID").First().Value;
                string _PGOption = xdPGOption.Descendants("PGOption").First().Value;
                string _supplierlist = xdEnabledSupplierList.Descendants("EnabledSupplierList").First().Value;
               
                // The connection is created here and handed unopened to SqlHelper, which runs the
                // procedure on it.
                SqlConnection connection = new SqlConnection(connectString.ToString());
                // Every value is passed as a string, so SqlParameter infers NVarChar for each one.
                // Some parameter names differ from the XML element names (Zipcode, A_Phone,
                // A_Mobile, A_EmailID, SupplierList), and the procedure matches on these parameter
                // names. The array order matters only for the "@id" entry, which the code below
                // reads by position.
                SqlParameter[] parameters = new SqlParameter[] 
                { 
                    new SqlParameter("@AgencyName",_agencyName),
                    new SqlParameter("@AgencyLogo",_agencyLogo),
                    new SqlParameter("@ContactName",_contactName),
                    new SqlParameter("@Address1",_address1),
                    new SqlParameter("@Address2",_address2),
                    new SqlParameter("@State",_state),
                    new SqlParameter("@City",_city),
                    new SqlParameter("@Country",_country),
                    new SqlParameter("@Zipcode",_zipCode),
                    new SqlParameter("@PrimaryEmailID",_primaryEmailaddress),
                    new SqlParameter("@SecondaryEmailID",_secondaryEmailaddress),
                    new SqlParameter("@PhoneNo1",_phoneno1),
                    new SqlParameter("@PhoneNo2",_phoneno2),
                    new SqlParameter("@MobileNo",_mobileno),
                    new SqlParameter("@FaxNo",_faxno),
                    new SqlParameter("@FlagLogo",_flaglogo),
                    new SqlParameter("@EmailSignature",_emailsignature),
                    new SqlParameter("@Website",_website),
                    new SqlParameter("@PAN_Number",_PAN_Number),
                    new SqlParameter("@ServiceTax_RegNo",_ServiceTax_RegNo),
                    new SqlParameter("@AgencyCurrency",_agencyCurrency),
                    new SqlParameter("@PccSlabId",_PccSlabId),
                    new SqlParameter("@Status",_status),
                    new SqlParameter("@CreatedBy",_createdby),
                    new SqlParameter("@SalesManagerID",_SalesManagerID),
                    new SqlParameter("@A_FirstName",_A_FirstName),
                    new SqlParameter("@A_LastName",_A_LastName),
                    new SqlParameter("@A_Phone",_A_Phone),
                    new SqlParameter("@A_Mobile",_A_MobileNo),
                    new SqlParameter("@A_EmailID",_A_EMailID),
                    new SqlParameter("@A_Password",_A_Password),
                    new SqlParameter("@A_Status",_A_Status),
                    new SqlParameter("@A_ISTripMakerUser",_IST),
                    
                  new SqlParameter("@id", SqlDbType.NVarChar, 10),
                  new SqlParameter("@AccountBookID",_AccountBookID),
                  new SqlParameter("@PGOption",_PGOption),
                        new SqlParameter("@SupplierList",_supplierlist)

                };
                // Index 33 is "@id": 33 input parameters, from @AgencyName through
                // @A_ISTripMakerUser, come before it. Adding or removing any entry ahead of it
                // moves it to a different position, and then this line and the reads below would
                // target the wrong parameter. Its declared size of 10 caps the ID text that can
                // come back.
                parameters[33].Direction = ParameterDirection.Output;

                // The integer returned by SqlHelper is converted to text so it can be compared
                // with the string "-1" below.
                string publishRetVal = Convert.ToString(SqlHelper.ExecuteNonQuery(connection, CommandType.StoredProcedure, "B2B_InsertAgencyMaster", parameters));

                // Only a result of exactly -1 is treated as a completed insert. Any other value,
                // such as a positive count, falls through to the "Submitted Failed" reply.
                if (publishRetVal == "-1")
                {

                    // A NULL output comes back from ADO.NET as DBNull.Value, whose string form is
                    // "". A procedure that assigns no ID therefore takes the else branch and
                    // produces the country error message.
                    if ((parameters[33].Value.ToString() != "") && (parameters[33].Value != null))
                    {
                        sb.Append("<InsertAgencyMaster>");
                        sb.Append("<Status>Submitted Successfully</Status>");
                        // The ID is inserted without escaping. It is the output parameter's text,
                        // at most 10 characters.
                        sb.Append("<ID>" + Convert.ToString(parameters[33].Value) + "</ID>");
                        sb.Append("</InsertAgencyMaster>");

                    }
                    else
                    {
                        // Starts the error reply from a fresh builder, so only the exception block
                        // is returned.
                        sb = new StringBuilder();
                        sb.Append("<Exception>");
                        // The reason given in this message is fixed text. The code itself only
                        // knows that "@id" came back empty.
                        sb.Append("<Error>Sequence Generator not returned any value due to Country unavailability.</Error>");
                        sb.Append("</Exception>");
                    }
                }
                else
                {
                    // This reply has no ID element, so callers cannot tell it from success by the
                    // Status text alone. They also need to check whether an ID is present.
                    sb.Append("<InsertAgencyMaster>");
                    sb.Append("<Status>Submitted Failed</Status>");
                    sb.Append("</InsertAgencyMaster>");
                }
            }
            catch (Exception ex)
            {
                sb.Append("<Exception>");
                // SecurityElement.Escape replaces characters such as <, > and & in the exception
                // message, so the reply stays well-formed XML whatever the database or parser
                // reports.
                sb.Append("<Error>" + SecurityElement.Escape(ex.Message.ToString()) + "</Error>");
                sb.Append("</Exception>");
            }
            returnvalue = sb.ToString();
            return returnvalue;
        }
    }
}
