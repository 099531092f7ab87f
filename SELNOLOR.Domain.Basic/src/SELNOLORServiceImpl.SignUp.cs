/*
 * Exposes service operations that take an XML request string, pull named child elements out of a
 * fixed wrapper element, and pass their text to stored procedures through SqlHelper on a new
 * SqlConnection built from strConnectionString. The password lookup, sign-up and enquiry
 * operations build their reply as an XML string in a StringBuilder. They turn any exception into
 * an Exception/Error fragment instead of throwing. The two booking-report operations return the
 * helper's DataSet directly and wrap failures in a FaultException whose message is that same kind
 * of fragment. The affiliate operation returns only a status string, falling back to "0"; the
 * operations share only class members such as strConnectionString and BareAmpersand, and none
 * depends on another having run first.
 */
using System;
using System.Linq;
using System.Text;
using System.Security;
using System.Web;
using System.Data;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Net.Mail;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.Data.SqlClient;
using SELNOLOR.Domain.Basic.DAL;
using SELNOLOR.Interface.Basic;

namespace SELNOLOR.Domain.Basic
{
    public partial class SELNOLORServiceImpl : IB2BTMPService
    {
        /// <summary>
        /// Looks up the stored details for an e-mail and agency pair under LoginValues and returns
        /// them as PasswordDetails XML. It returns an Exception fragment when the lookup does not
        /// yield exactly one row or when anything throws.
        /// </summary>
        public string GetForgotPassword(string xmlRequest)
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                string parsedValues = string.Empty;
                XDocument xDocumentRequest = XDocument.Parse(xmlRequest);
                // Each field is found as the first matching child of any LoginValues element,
                // serialized and re-parsed into its own document, then read back by name. A
                // missing element makes First throw InvalidOperationException, which the catch
                // turns into an Error reply.
                XDocument xDocEmailID = XDocument.Parse(xDocumentRequest.Descendants("LoginValues").Elements("EMailID").First().ToString());
                XDocument xDocAgencyID = XDocument.Parse(xDocumentRequest.Descendants("LoginValues").Elements("AgencyID").First().ToString());

                String strDBConstring = this.strConnectionString.ToString();
                String EMailID = xDocEmailID.Descendants("EMailID").First().Value;
                String AgencyID = xDocAgencyID.Descendants("AgencyID").First().Value;
                if (xDocumentRequest.Descendants("userType").Any())
                {
                    String userType = xDocumentRequest.Descendants("userType").First().Value;
                }
                // AgencyID must be numeric text within Int32 range. "12" becomes 12, while "12a"
                // or an empty value throws FormatException and "99999999999" throws
                // OverflowException; both end in the catch block before any reply data is written.
                DataSet ds = SqlHelper.ExecuteDataset(new SqlConnection(strDBConstring), CommandType.StoredProcedure, "CUG_GetPassword", new SqlParameter("@EMailID", EMailID), new SqlParameter("@AgencyID", Convert.ToInt32(AgencyID)));
                DataTable dt = new DataTable();
                dt = ds.Tables[0];
                // Only a unique match produces details, so the loop below runs exactly once. Zero
                // rows or duplicate rows fall to the else branch.
                if (dt.Rows.Count == 1)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        sb.Append("<PasswordDetails>");
                        // SecurityElement.Escape turns &, <, > and quotes into entities, so a
                        // value such as "A&B" stays well-formed as "A&amp;B". The e-mail echoed
                        // here is the requested one, not a column from the row.
                        sb.Append("<EmailID>" + SecurityElement.Escape(EMailID) + "</EmailID>");
                        sb.Append("<FirstName>" + SecurityElement.Escape(row["FirstName"].ToString()) + "</FirstName>");
                        sb.Append("<LastName>" + SecurityElement.Escape(row["LastName"].ToString()) + "</LastName>");
                        sb.Append("<Password>" + SecurityElement.Escape(row["Password"].ToString()) + "</Password>");
                        sb.Append("</PasswordDetails>");
                    }
                }
                else
                {
                    sb.Append("<Exception>");
                    // The row count tells the caller which case occurred, for example NoOfRecord 0
                    // for an unknown user or 2 for a duplicate.
                    sb.Append("<NoOfRecord>" + dt.Rows.Count.ToString() + "</NoOfRecord>");
                    sb.Append("</Exception>");
                }
            }
            catch (Exception ex)
            {
                sb.Append("<Exception>");
                // Errors from parsing, conversion or the database all end here with their message
                // inside the Error element. Callers must therefore check for an Exception root
                // rather than expect a thrown error.
                sb.Append("<Error>" + ex.Message.ToString() + "</Error>");
                sb.Append("</Exception>");
            }
            return sb.ToString();
        }
        /// <summary>
        /// Registers a new user from the seven SignUpValues fields. It first asks CUG_IsExistisUser
        /// whether the e-mail is taken and only calls CUG_InsertSignUpDetails when that check
        /// returns no rows.
        /// </summary>
        public String StoreSignUpDetails(string xmlRequest)
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                XDocument xDocumentRequest = XDocument.Parse(xmlRequest);
                // All seven elements are read before any database call, so a request missing any
                // one of them fails with an Error reply and nothing is written.
                XDocument xDocFirstName = XDocument.Parse(xDocumentRequest.Descendants("SignUpValues").Elements("FirstName").First().ToString());
                XDocument xDocLastName = XDocument.Parse(xDocumentRequest.Descendants("SignUpValues").Elements("LastName").First().ToString());
                XDocument xDocMobile = XDocument.Parse(xDocumentRequest.Descendants("SignUpValues").Elements("Mobile").First().ToString());
                XDocument xDocEmail = XDocument.Parse(xDocumentRequest.Descendants("SignUpValues").Elements("Email").First().ToString());
                XDocument xDocPassword = XDocument.Parse(xDocumentRequest.Descendants("SignUpValues").Elements("Password").First().ToString());
                XDocument xDocAGENCY = XDocument.Parse(xDocumentRequest.Descendants("SignUpValues").Elements("AGENCY").First().ToString());
                XDocument xDocBRANCH = XDocument.Parse(xDocumentRequest.Descendants("SignUpValues").Elements("BRANCH").First().ToString());

                String strDBConstring = this.strConnectionString.ToString();
                String FirstName = xDocFirstName.Descendants("FirstName").First().Value;
                String LastName = xDocLastName.Descendants("LastName").First().Value;
                String Mobile = xDocMobile.Descendants("Mobile").First().Value;
                String Email = xDocEmail.Descendants("Email").First().Value;
                String Password = xDocPassword.Descendants("Password").First().Value;
                String AGENCY = xDocAGENCY.Descendants("AGENCY").First().Value;
                String BRANCH = xDocBRANCH.Descendants("BRANCH").First().Value;
                // The same connection object is passed to both the existence check and the insert.
                SqlConnection cn = new SqlConnection(strDBConstring.ToString());
                SqlParameter[] param ={ 
                                      new SqlParameter("@EMailID",Email)
                                      };
                    DataSet ds = SqlHelper.ExecuteDataset(cn, CommandType.StoredProcedure, "CUG_IsExistisUser", param);
                    DataTable dt = new DataTable();
                    // Any row in the first result table counts as an existing account. The check
                    // matches on e-mail only, not on agency or branch.
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        sb.Append("<Exception>");
                        sb.Append("<Error>Email ID already exists</Error>");
                        sb.Append("</Exception>");
                    }
                    else
                    {
                        // AGENCY and BRANCH are passed as text here, unlike the password lookup,
                        // which converts its agency to an integer first.
                        SqlParameter[] param2 ={ 
                                          new SqlParameter("@FirstName", FirstName),
                                          new SqlParameter("@LastName", LastName),
                                          new SqlParameter("@MobileNo", Mobile),
                                          new SqlParameter("@EMailID",Email),
                                          new SqlParameter("@Password",Password),
                                          new SqlParameter("@AgencyID",AGENCY),
                                          new SqlParameter("@BranchID",BRANCH)
                                      };

                        int iResult = SqlHelper.ExecuteNonQuery(cn, CommandType.StoredProcedure, "CUG_InsertSignUpDetails", param2);
                        sb.Append("<CUG_InsertSignUpDetails>");
                        // Success is recognised only when the helper reports -1. Any other value,
                        // such as 1 for one affected row or 0, gives Submitted Failed with no
                        // echoed fields, so this test depends on how the procedure reports its row
                        // count.
                        if (Convert.ToString(iResult) == "-1")
                        {
                            sb.Append("<Status>Submitted Successfully</Status>");
                            // On success the submitted values are echoed back escaped, including
                            // the password but not the mobile number.
                            sb.Append("<FirstName>" + SecurityElement.Escape(FirstName) + "</FirstName>");
                            sb.Append("<LastName>" + SecurityElement.Escape(LastName) + "</LastName>");
                            sb.Append("<EmailId>" + SecurityElement.Escape(Email) + "</EmailId>");
                            sb.Append("<Password>" + SecurityElement.Escape(Password) + "</Password>");
                            sb.Append("<AGENCY>" + SecurityElement.Escape(AGENCY) + "</AGENCY>");
                            sb.Append("<BRANCH>" + SecurityElement.Escape(BRANCH) + "</BRANCH>");
                        }
                        else
                        {
                            sb.Append("<Status>Submitted Failed</Status>");
                        }
                        sb.Append("</CUG_InsertSignUpDetails>");
                    }                   
            }
            catch (Exception ex)
            {
                sb.Append("<Exception>");
                sb.Append("<Error>" + ex.Message.ToString() + "</Error>");
                sb.Append("</Exception>");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Records a package enquiry from fifteen EnquiryValues fields through a single call to
        /// CUG_InsertEnquiryDetails. It runs no duplicate check and replies with a
        /// CUG_InsertEnquiryDetails status element.
        /// </summary>
        public String StoreEnquiryDetails(string xmlRequest)
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                XDocument xDocumentRequest = XDocument.Parse(xmlRequest);
                // Every one of the fifteen elements, including UserID, is required. Element names
                // are case-sensitive, so sending City instead of city makes First throw and
                // produces an Error reply.
                XDocument xDocFirstName = XDocument.Parse(xDocumentRequest.Descendants("EnquiryValues").Elements("FirstName").First().ToString());
                XDocument xDocMobile = XDocument.Parse(xDocumentRequest.Descendants("EnquiryValues").Elements("Mobile").First().ToString());
                XDocument xDocEmail = XDocument.Parse(xDocumentRequest.Descendants("EnquiryValues").Elements("Email").First().ToString());
                XDocument xDocEnquiry = XDocument.Parse(xDocumentRequest.Descendants("EnquiryValues").Elements("Enquiry").First().ToString());
                XDocument xDocSubject = XDocument.Parse(xDocumentRequest.Descendants("EnquiryValues").Elements("Subject").First().ToString());
                XDocument xDocAddress = XDocument.Parse(xDocumentRequest.Descendants("EnquiryValues").Elements("Address").First().ToString());
                XDocument xDocLastName = XDocument.Parse(xDocumentRequest.Descendants("EnquiryValues").Elements("LastName").First().ToString());
                XDocument xDoccity = XDocument.Parse(xDocumentRequest.Descendants("EnquiryValues").Elements("city").First().ToString());
                XDocument xDocDate = XDocument.Parse(xDocumentRequest.Descendants("EnquiryValues").Elements("Date").First().ToString());
                XDocument xDocnoofnight = XDocument.Parse(xDocumentRequest.Descendants("EnquiryValues").Elements("noofnight").First().ToString());
                XDocument xDocadults = XDocument.Parse(xDocumentRequest.Descendants("EnquiryValues").Elements("adults").First().ToString());
                XDocument xDocchildren = XDocument.Parse(xDocumentRequest.Descendants("EnquiryValues").Elements("children").First().ToString());
                XDocument xDocinfant = XDocument.Parse(xDocumentRequest.Descendants("EnquiryValues").Elements("infant").First().ToString());
                XDocument xDocreference = XDocument.Parse(xDocumentRequest.Descendants("EnquiryValues").Elements("reference").First().ToString());
                XDocument xDocUserID = XDocument.Parse(xDocumentRequest.Descendants("EnquiryValues").Elements("UserID").First().ToString());

                String strDBConstring = this.strConnectionString.ToString();
                String FirstName = xDocFirstName.Descendants("FirstName").First().Value;
                String Mobile = xDocMobile.Descendants("Mobile").First().Value;
                String Email = xDocEmail.Descendants("Email").First().Value;
                String Enquiry = xDocEnquiry.Descendants("Enquiry").First().Value;
                String Subject = xDocSubject.Descendants("Subject").First().Value;
                String Address = xDocAddress.Descendants("Address").First().Value;
                String LastName = xDocLastName.Descendants("LastName").First().Value;
                String city = xDoccity.Descendants("city").First().Value;
                String Date = xDocDate.Descendants("Date").First().Value;
                String noofnight = xDocnoofnight.Descendants("noofnight").First().Value;
                String adults = xDocadults.Descendants("adults").First().Value;
                String children = xDocchildren.Descendants("children").First().Value;
                String infant = xDocinfant.Descendants("infant").First().Value;
                String reference = xDocreference.Descendants("reference").First().Value;
                String LOGINUSER = xDocUserID.Descendants("UserID").First().Value;
                SqlConnection cn = new SqlConnection(strDBConstring.ToString());

                // All values, including Date and the guest counts, are passed as strings. The
                // UserID element feeds @PKG_LOGINUSER and Enquiry feeds @PKG_MESSAGE.
                int iResult = SqlHelper.ExecuteNonQuery(cn, CommandType.StoredProcedure, "CUG_InsertEnquiryDetails", new SqlParameter("@PKG_LOGINUSER", LOGINUSER), new SqlParameter("@PKG_NAME", FirstName), new SqlParameter("@PKG_MOBILE", Mobile), new SqlParameter("@PKG_EMAIL", Email), new SqlParameter("@PKG_MESSAGE", Enquiry), new SqlParameter("@PKG_SUBJECT", Subject), new SqlParameter("@PKG_ADDRESS", Address), new SqlParameter("@PKG_LASTNAME", LastName), new SqlParameter("@PKG_CITY", city), new SqlParameter("@PKG_NOOFNIGHTS", noofnight), new SqlParameter("@PKG_ADULTS", adults), new SqlParameter("@PKG_CHILDREN", children), new SqlParameter("@PKG_INFANT", infant), new SqlParameter("@PKG_REFERENCE", reference), new SqlParameter("@PKG_DATE", Date));
                sb.Append("<CUG_InsertEnquiryDetails>");
                // As with sign-up, only a reported -1 counts as success; any other result gives
                // Submitted Failed.
                if (Convert.ToString(iResult) == "-1")
                {
                    sb.Append("<Status>Submitted Successfully</Status>");
                    // The echo covers only a subset of the fields and leaves out LastName, Address
                    // and reference.
                    sb.Append("<FirstName>" + FirstName + "</FirstName>");
                    sb.Append("<EmailId>" + Email + "</EmailId>");
                    sb.Append("<Mobile>" + Mobile + "</Mobile>");
                    sb.Append("<Enquiry>" + Enquiry + "</Enquiry>");
                    sb.Append("<city>" + city + "</city>");
                    sb.Append("<Date>" + Date + "</Date>");
                    sb.Append("<noofnight>" + noofnight + "</noofnight>");
                    sb.Append("<adults>" + adults + "</adults>");
                    sb.Append("<children>" + children + "</children>");
                    sb.Append("<infant>" + infant + "</infant>");
                    sb.Append("<Subject>" + Subject + "</Subject>");
                }
                else
                {
                    sb.Append("<Status>Submitted Failed</Status>");
                }
                sb.Append("</CUG_InsertEnquiryDetails>");
            }
            catch (Exception ex)
            {
                sb.Append("<Exception>");
                sb.Append("<Error>" + ex.Message.ToString() + "</Error>");
                sb.Append("</Exception>");
            }
            return sb.ToString();
        }
        #region "Find Itinerary"
        /// <summary>
        /// Returns the hotel booking report DataSet for an agency, branch and login user given
        /// under HotelBookingReport, passing the procedure's result tables through as the helper
        /// returns them.
        /// </summary>
        public DataSet CUGGetHotelBookingReportUserWise(string xmlRequest)
        {
            StringBuilder sb = new StringBuilder();
            DataSet ds = new DataSet();
            try
            {
                XDocument xDocumentRequest = XDocument.Parse(xmlRequest);
                XDocument xDocAgencyCode = XDocument.Parse(xDocumentRequest.Descendants("HotelBookingReport").Elements("AgencyCode").First().ToString());
                XDocument xDocBranchCode = XDocument.Parse(xDocumentRequest.Descendants("HotelBookingReport").Elements("BranchCode").First().ToString());
                XDocument xDocLoginUserID = XDocument.Parse(xDocumentRequest.Descendants("HotelBookingReport").Elements("LoginUserID").First().ToString());
                XDocument xDocFlag = XDocument.Parse(xDocumentRequest.Descendants("HotelBookingReport").Elements("Flag").First().ToString());


                // Flag must parse as an int. "1" is passed as 1, while "" or "x" throws
                // FormatException before the procedure runs; the other three values go through as
                // strings.
                ds = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "CUG_HotelBookingReportUserWise", new SqlParameter("@AgencyCode", xDocAgencyCode.Descendants("AgencyCode").First().Value), new SqlParameter("@BranchCode", xDocBranchCode.Descendants("BranchCode").First().Value), new SqlParameter("@Flag", int.Parse(xDocFlag.Descendants("Flag").First().Value)), new SqlParameter("@LoginUserID", xDocLoginUserID.Descendants("LoginUserID").First().Value));
            }
            catch (Exception ex)
            {
                // Unlike the string-returning operations, failures are thrown as a FaultException
                // whose message is the Exception XML. WCF callers therefore see a fault, and the
                // empty DataSet created above is never returned on error.
                sb.Append("<Exception>");
                sb.Append("<Error>" + ex.Message.ToString() + "</Error>");
                sb.Append("</Exception>");
                throw new FaultException(sb.ToString());
            }

            return ds;
        }

        #endregion
       
        #region "TRANSFERS TB"
        /// <summary>
        /// Follows the same shape as the hotel report but reads TransferBookingReport and has no
        /// Flag. Only missing elements or database errors reach the fault path.
        /// </summary>
        public DataSet CUGGetTransfeReportUserWise(string xmlRequest)
        {
            StringBuilder sb = new StringBuilder();
            DataSet ds = new DataSet();
            try
            {
                XDocument xDocumentRequest = XDocument.Parse(xmlRequest);
                XDocument xDocAgencyCode = XDocument.Parse(xDocumentRequest.Descendants("TransferBookingReport").Elements("AgencyCode").First().ToString());
                XDocument xDocBranchCode = XDocument.Parse(xDocumentRequest.Descendants("TransferBookingReport").Elements("BranchCode").First().ToString());
                XDocument xDocLoginUserID = XDocument.Parse(xDocumentRequest.Descendants("TransferBookingReport").Elements("LoginUserID").First().ToString());

                ds = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "CUG_TRF_GetTransferReportUserWise", new SqlParameter("@AgencyCode", xDocAgencyCode.Descendants("AgencyCode").First().Value), new SqlParameter("@BranchCode", xDocBranchCode.Descendants("BranchCode").First().Value), new SqlParameter("@LoginUserID", xDocLoginUserID.Descendants("LoginUserID").First().Value));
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
        #region "AFFILIATE"
        /// <summary>
        /// Records an affiliate deposit's status through sp_AffiliateTransectionStatus. It returns
        /// the UPDATECHECK value of the single result row, or "0" for any other outcome.
        /// </summary>
        public String AffiliateTransectionStatus(string xmlRequest)
        {
            // "0" is the reply for an exception, an empty result or more than one row. Callers
            // cannot tell those cases apart from a row whose UPDATECHECK is itself 0.
            String strResult = "0";
            try
            {
                // The request text goes through BareAmpersand.Replace with the word and before
                // parsing, so values may reach the database changed from what the caller sent.
                XDocument xDocumentRequest = XDocument.Parse(BareAmpersand.Replace(xmlRequest, "and"));
                // Elements are read straight from AffiliateDeposit without the re-parse used
                // elsewhere, and all ten values are sent as strings. DorlalixID maps to @DPID and
                // status maps to @ApprovalStatus.
                DataSet ds = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "sp_AffiliateTransectionStatus",
                    new SqlParameter("@AgencyName",Convert.ToString(xDocumentRequest.Descendants("AffiliateDeposit").Elements("AgencyName").First().Value.ToString())), 
                    new SqlParameter("@DPID",Convert.ToString(xDocumentRequest.Descendants("AffiliateDeposit").Elements("DorlalixID").First().Value.ToString())),
                    new SqlParameter("@vCurrency", Convert.ToString(xDocumentRequest.Descendants("AffiliateDeposit").Elements("vCurrency").First().Value.ToString())),
                    new SqlParameter("@vAMOUNT", Convert.ToString(xDocumentRequest.Descendants("AffiliateDeposit").Elements("vAMOUNT").First().Value.ToString())),
                    new SqlParameter("@vPGSupplier", Convert.ToString(xDocumentRequest.Descendants("AffiliateDeposit").Elements("vPGSupplier").First().Value.ToString())),
                    new SqlParameter("@vCreateDate", Convert.ToString(xDocumentRequest.Descendants("AffiliateDeposit").Elements("vCreateDate").First().Value.ToString())),
                    new SqlParameter("@vStatus", Convert.ToString(xDocumentRequest.Descendants("AffiliateDeposit").Elements("vStatus").First().Value.ToString())),
                    new SqlParameter("@vORDERID", Convert.ToString(xDocumentRequest.Descendants("AffiliateDeposit").Elements("vORDERID").First().Value.ToString())),
                    new SqlParameter("@vRemarks", Convert.ToString(xDocumentRequest.Descendants("AffiliateDeposit").Elements("vRemarks").First().Value.ToString())),
                    new SqlParameter("@ApprovalStatus", Convert.ToString(xDocumentRequest.Descendants("AffiliateDeposit").Elements("status").First().Value.ToString())));
                DataTable dt = new DataTable();
                dt = ds.Tables[0];
                // Only a result table of exactly one row yields its UPDATECHECK value, so the loop
                // runs once.
                if (dt.Rows.Count == 1)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        strResult = row["UPDATECHECK"].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is swallowed and reported as "0". This covers parse errors, a
                // missing element, database failures and a result row without an UPDATECHECK
                // column.
                strResult = "0";
            }
            return strResult;
        }
        #endregion
    }
}
