/*
 * Turns an XML branch request into a call to the stored procedure B2B_InsertBranchMaster and
 * returns the outcome as XML text. Each BranchMaster child element is read as text and bound to a
 * named SQL parameter, using the class's strConnectionString for the connection. The reply is an
 * InsertBranchMaster element carrying a Status, plus the new ID from an output parameter when the
 * procedure call returns -1. Any exception along the way is caught and returned as an Exception
 * element holding its message.
 */
using System;
using System.Linq;
using System.Web;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.Xml.Linq;
using SELNOLOR.Domain.Basic.DAL;
using SELNOLOR.Interface.Basic;

namespace SELNOLOR.Domain.Basic
{
    public partial class SELNOLORServiceImpl : IB2BTMPService
    {
        #region Branch Master
        /// <summary>
        /// Expects xmlRequest to contain a BranchMaster element with all the children read below.
        /// Errors come back to the caller inside the returned string rather than as a thrown
        /// exception, so callers must inspect the reply's root element.
        /// </summary>
        public string InsertBranch(string xmlRequest)
        {
            // Declared outside the try so that both the success path and the catch block write to
            // the same builder, and the single return sends whichever reply was built.
            StringBuilder strQuery = new StringBuilder();
            try
            {
                // Malformed XML makes Parse throw an XmlException, which the catch below turns
                // into an Exception reply.
                XDocument xdoc = XDocument.Parse(xmlRequest);
                // Descendants finds BranchMaster elements at any depth, and Elements keeps only
                // their direct children of the given name. First takes the first match across all
                // of them, so with two BranchMaster blocks the first one supplies every field.
                // First throws InvalidOperationException when a child is absent, so all 26
                // elements are required even when their content is empty. Each match is
                // reserialized and parsed into its own small document.
                XDocument xAgencyID = XDocument.Parse(xdoc.Descendants("BranchMaster").Elements("AgencyID").First().ToString());
                XDocument xAdminID = XDocument.Parse(xdoc.Descendants("BranchMaster").Elements("AdminID").First().ToString());
                XDocument xBranchName = XDocument.Parse(xdoc.Descendants("BranchMaster").Elements("BranchName").First().ToString());
                XDocument xContactName = XDocument.Parse(xdoc.Descendants("BranchMaster").Elements("ContactName").First().ToString());
                XDocument xAddress1 = XDocument.Parse(xdoc.Descendants("BranchMaster").Elements("Address1").First().ToString());
                XDocument xAddress2 = XDocument.Parse(xdoc.Descendants("BranchMaster").Elements("Address2").First().ToString());
                XDocument xCity = XDocument.Parse(xdoc.Descendants("BranchMaster").Elements("City").First().ToString());
                XDocument xState = XDocument.Parse(xdoc.Descendants("BranchMaster").Elements("State").First().ToString());
                XDocument xCountry = XDocument.Parse(xdoc.Descendants("BranchMaster").Elements("Country").First().ToString());
                XDocument xZipcode = XDocument.Parse(xdoc.Descendants("BranchMaster").Elements("Zipcode").First().ToString());
                XDocument xPrimaryEmailID = XDocument.Parse(xdoc.Descendants("BranchMaster").Elements("PrimaryEmailID").First().ToString());
                XDocument xSecondaryEmailID = XDocument.Parse(xdoc.Descendants("BranchMaster").Elements("SecondaryEmailID").First().ToString());
                XDocument xPhoneNo1 = XDocument.Parse(xdoc.Descendants("BranchMaster").Elements("PhoneNo1").First().ToString());
                XDocument xPhoneNo2 = XDocument.Parse(xdoc.Descendants("BranchMaster").Elements("PhoneNo2").First().ToString());
                XDocument xMobileNo = XDocument.Parse(xdoc.Descendants("BranchMaster").Elements("MobileNo").First().ToString());
                XDocument xFaxNo = XDocument.Parse(xdoc.Descendants("BranchMaster").Elements("FaxNo").First().ToString());
                XDocument xBranchCurrency = XDocument.Parse(xdoc.Descendants("BranchMaster").Elements("BranchCurrency").First().ToString());
                XDocument xStatus = XDocument.Parse(xdoc.Descendants("BranchMaster").Elements("Status").First().ToString());
                XDocument xBranchLogo = XDocument.Parse(xdoc.Descendants("BranchMaster").Elements("BranchLogo").First().ToString());
                XDocument xEmailSignature = XDocument.Parse(xdoc.Descendants("BranchMaster").Elements("EmailSignature").First().ToString());
                XDocument xWebsite = XDocument.Parse(xdoc.Descendants("BranchMaster").Elements("Website").First().ToString());
                XDocument xPAN_Number = XDocument.Parse(xdoc.Descendants("BranchMaster").Elements("PAN_Number").First().ToString());
                XDocument xServiceTaxRegNo = XDocument.Parse(xdoc.Descendants("BranchMaster").Elements("ServiceTaxRegNo").First().ToString());
                XDocument xCreatedBy = XDocument.Parse(xdoc.Descendants("BranchMaster").Elements("CreatedBy").First().ToString());
                 XDocument xBalanceType = XDocument.Parse(xdoc.Descendants("BranchMaster").Elements("BalanceType").First().ToString());
                XDocument xBalanceCheck = XDocument.Parse(xdoc.Descendants("BranchMaster").Elements("BalanceCheck").First().ToString());
                


                string conString = strConnectionString.ToString();
                // Value joins all text inside the element, so an empty element yields an empty
                // string, not null, and that empty string is what gets sent to the procedure.
                string AgencyID = xAgencyID.Descendants("AgencyID").First().Value;
                string AdminID = xAdminID.Descendants("AdminID").First().Value;
                string BranchName = xBranchName.Descendants("BranchName").First().Value;
                string ContactName = xContactName.Descendants("ContactName").First().Value;
                string Address1 = xAddress1.Descendants("Address1").First().Value;
                string Address2 = xAddress2.Descendants("Address2").First().Value;
                string City = xCity.Descendants("City").First().Value;
                string State = xState.Descendants("State").First().Value;
                string Country = xCountry.Descendants("Country").First().Value;
                string Zipcode = xZipcode.Descendants("Zipcode").First().Value;
                string PrimaryEmailID = xPrimaryEmailID.Descendants("PrimaryEmailID").First().Value;
                string SecondaryEmailID = xSecondaryEmailID.Descendants("SecondaryEmailID").First().Value;
                string PhoneNo1 = xPhoneNo1.Descendants("PhoneNo1").First().Value;
                string PhoneNo2 = xPhoneNo2.Descendants("PhoneNo2").First().Value;
                string MobileNo = xMobileNo.Descendants("MobileNo").First().Value;
                string FaxNo = xFaxNo.Descendants("FaxNo").First().Value;
                string BranchCurrency = xBranchCurrency.Descendants("BranchCurrency").First().Value;
                string Status = xStatus.Descendants("Status").First().Value;
                string BranchLogo = xBranchLogo.Descendants("BranchLogo").First().Value;
                string EmailSignature = xEmailSignature.Descendants("EmailSignature").First().Value;
                string Website = xWebsite.Descendants("Website").First().Value;
                string PAN_Number = xPAN_Number.Descendants("PAN_Number").First().Value;
                string ServiceTaxRegNo = xServiceTaxRegNo.Descendants("ServiceTaxRegNo").First().Value;
                string CreatedBy = xCreatedBy.Descendants("CreatedBy").First().Value;
                 string BalanceType = xBalanceType.Descendants("BalanceType").First().Value;
                string BalanceCheck = xBalanceCheck.Descendants("BalanceCheck").First().Value;


                // The connection is only constructed here; it is handed unopened to SqlHelper
                // along with the parameters.
                SqlConnection conn = new SqlConnection(conString.ToString());
                // The parameter names must match the procedure's. The request's AdminID is bound
                // as @AgencyAdminID. Values passed as strings are typed by SqlClient from the
                // string value. @id is the one parameter without a value: it is declared as
                // NVarChar of size 10 to receive the new branch ID.
                SqlParameter[] param ={
                                        new SqlParameter("@AgencyID",AgencyID),
                                        new SqlParameter("@AgencyAdminID",AdminID),
                                        new SqlParameter("@BranchName",BranchName),
                                        new SqlParameter("@ContactName",ContactName),
                                        new SqlParameter("@Address1",Address1),
                                        new SqlParameter("@Address2",Address2),
                                        new SqlParameter("@City",City),
                                        new SqlParameter("@State",State),
                                        new SqlParameter("@Country",Country),
                                        new SqlParameter("@Zipcode",Zipcode),
                                        new SqlParameter("@PrimaryEmailID",PrimaryEmailID),
                                        new SqlParameter("@SecondaryEmailID",SecondaryEmailID),
                                        new SqlParameter("@PhoneNo1",PhoneNo1),
                                        new SqlParameter("@PhoneNo2",PhoneNo2),
                                        new SqlParameter("@MobileNo",MobileNo),
                                        new SqlParameter("@FaxNo",FaxNo),
                                        new SqlParameter("@BranchCurrency",BranchCurrency),
                                        new SqlParameter("@Status",Status),
                                        new SqlParameter("@BalanceType",BalanceType),
                                        new SqlParameter("@BranchLogo",BranchLogo),
                                        new SqlParameter("@EmailSignature",EmailSignature),
                                        new SqlParameter("@Website",Website),
                                        new SqlParameter("@PAN_Number",PAN_Number),
                                        new SqlParameter("@ServiceTaxRegNo",ServiceTaxRegNo),
                                        new SqlParameter("@CreatedBy",CreatedBy),
                                             new SqlParameter("@id", SqlDbType.NVarChar,10),
                                          new SqlParameter("@BalanceCheck",BalanceCheck),
                                      };
                // Index 25 is @id, counting from @AgencyID at 0. Adding or removing a parameter
                // above it shifts the index, so the wrong parameter would become the output and
                // the reply would report the wrong value. Output values longer than the declared
                // size of 10 characters come back truncated.
                param[25].Direction = ParameterDirection.Output;

                // RetVal is the count that SqlHelper returns for the procedure call, and only that
                // number decides the Status written below.
                int RetVal = SqlHelper.ExecuteNonQuery(conn, CommandType.StoredProcedure, "B2B_InsertBranchMaster", param);

                strQuery.Append("<InsertBranchMaster>");
                // This string comparison is the same as RetVal == -1. For example, RetVal 1 or 0
                // goes to the failure branch and no ID element is written.
                if (Convert.ToString(RetVal) == "-1")
                {
                    strQuery.Append("<Status>Submitted Successfully</Status>");
                    // Convert.ToString gives an empty string for both null and DBNull, so the ID
                    // element is empty rather than missing if the procedure leaves @id unset.
                    strQuery.Append("<ID>" + Convert.ToString(param[25].Value) + "</ID>");
                }
                else
                {
                    // Only the Status is reported on failure; no ID element is written.
                    strQuery.Append("<Status>Submitted Failed</Status>");
                }
                strQuery.Append("</InsertBranchMaster>");
            }
            catch (Exception ex)
            {
                // Anything thrown by parsing, a missing element, the connection or the procedure
                // ends up here. The reply root is then Exception instead of InsertBranchMaster,
                // and only the message text is kept.
                strQuery.Append("<Exception>");
                strQuery.Append("<Error>" + ex.Message.ToString() + "</Error>");
                strQuery.Append("</Exception>");
            }
            // Returns the success, failure or exception reply, whichever the steps above built.
            return strQuery.ToString();
        }
        #endregion
    }
}
