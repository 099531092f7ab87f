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
        /// Registers a branch from a &lt;BranchMaster&gt; request by calling
        /// B2B_InsertBranchMaster. It always returns a string and never throws. The reply is either
        /// &lt;InsertBranchMaster&gt; with a Status and, on success, an ID, or
        /// &lt;Exception&gt;&lt;Error&gt;message&lt;/Error&gt;&lt;/Exception&gt;. For example, a
        /// successful insert gives "&lt;InsertBranchMaster&gt;&lt;Status&gt;Submitted
        /// Successfully&lt;/Status&gt;&lt;ID&gt;42&lt;/ID&gt;&lt;/InsertBranchMaster&gt;".
        /// </summary>
        public string InsertBranch(string xmlRequest)
        {
            // This is declared outside the try so that the catch can write the error reply into
            // the same builder that is returned.
            StringBuilder strQuery = new StringBuilder();
            try
            {
                // A request that is not well-formed XML throws here and is answered with an
                // <Exception> reply rather than a status.
                XDocument QXDoc = XDocument.Parse(xmlRequest);
                // Each field is taken from the first matching child of any BranchMaster element,
                // at any depth and in document order. First() throws InvalidOperationException
                // when a field element is absent, so every one of these 26 elements must be
                // present, even the optional-looking ones such as Address2 or FaxNo. The throw is
                // caught below and returned as an <Exception> reply, and nothing is saved.
                XDocument xDoc = XDocument.Parse((QXDoc.Descendants("BranchMaster").Elements("AgencyID")).First().ToString());
                XDocument xDoc1 = XDocument.Parse((QXDoc.Descendants("BranchMaster").Elements("AdminID")).First().ToString());
                XDocument xDoc2 = XDocument.Parse((QXDoc.Descendants("BranchMaster").Elements("BranchName")).First().ToString());
                XDocument xDoc3 = XDocument.Parse((QXDoc.Descendants("BranchMaster").Elements("ContactName")).First().ToString());
                XDocument xDoc4 = XDocument.Parse((QXDoc.Descendants("BranchMaster").Elements("Address1")).First().ToString());
                XDocument xDoc5 = XDocument.Parse((QXDoc.Descendants("BranchMaster").Elements("Address2")).First().ToString());
                XDocument xDoc6 = XDocument.Parse((QXDoc.Descendants("BranchMaster").Elements("City")).First().ToString());
                XDocument xDoc7 = XDocument.Parse((QXDoc.Descendants("BranchMaster").Elements("State")).First().ToString());
                XDocument xDoc8 = XDocument.Parse((QXDoc.Descendants("BranchMaster").Elements("Country")).First().ToString());
                XDocument xDoc9 = XDocument.Parse((QXDoc.Descendants("BranchMaster").Elements("Zipcode")).First().ToString());
                XDocument xDoc10 = XDocument.Parse((QXDoc.Descendants("BranchMaster").Elements("PrimaryEmailID")).First().ToString());
                XDocument xDoc11 = XDocument.Parse((QXDoc.Descendants("BranchMaster").Elements("SecondaryEmailID")).First().ToString());
                XDocument xDoc12 = XDocument.Parse((QXDoc.Descendants("BranchMaster").Elements("PhoneNo1")).First().ToString());
                XDocument xDoc13 = XDocument.Parse((QXDoc.Descendants("BranchMaster").Elements("PhoneNo2")).First().ToString());
                XDocument xDoc14 = XDocument.Parse((QXDoc.Descendants("BranchMaster").Elements("MobileNo")).First().ToString());
                XDocument xDoc15 = XDocument.Parse((QXDoc.Descendants("BranchMaster").Elements("FaxNo")).First().ToString());
                XDocument xDoc16 = XDocument.Parse((QXDoc.Descendants("BranchMaster").Elements("BranchCurrency")).First().ToString());
                XDocument xDoc17 = XDocument.Parse((QXDoc.Descendants("BranchMaster").Elements("Status")).First().ToString());
                XDocument xDoc18 = XDocument.Parse((QXDoc.Descendants("BranchMaster").Elements("BranchLogo")).First().ToString());
                XDocument xDoc19 = XDocument.Parse((QXDoc.Descendants("BranchMaster").Elements("EmailSignature")).First().ToString());
                XDocument xDoc20 = XDocument.Parse((QXDoc.Descendants("BranchMaster").Elements("Website")).First().ToString());
                XDocument xDoc21 = XDocument.Parse((QXDoc.Descendants("BranchMaster").Elements("PAN_Number")).First().ToString());
                XDocument xDoc22 = XDocument.Parse((QXDoc.Descendants("BranchMaster").Elements("ServiceTaxRegNo")).First().ToString());
                XDocument xDoc23 = XDocument.Parse((QXDoc.Descendants("BranchMaster").Elements("CreatedBy")).First().ToString());
                 XDocument xDoc24 = XDocument.Parse((QXDoc.Descendants("BranchMaster").Elements("BalanceType")).First().ToString());
                XDocument xDoc25 = XDocument.Parse((QXDoc.Descendants("BranchMaster").Elements("BalanceCheck")).First().ToString());
                


                string conString = strConnectionString.ToString();
                // Value joins all text inside the element, so <City/> or <City></City> gives an
                // empty string, not null. An empty string is then passed to the procedure as that
                // parameter.
                string AgencyID = (xDoc.Descendants("AgencyID")).First().Value;
                string AdminID = (xDoc1.Descendants("AdminID")).First().Value;
                string BranchName = (xDoc2.Descendants("BranchName")).First().Value;
                string ContactName = (xDoc3.Descendants("ContactName")).First().Value;
                string Address1 = (xDoc4.Descendants("Address1")).First().Value;
                string Address2 = (xDoc5.Descendants("Address2")).First().Value;
                string City = (xDoc6.Descendants("City")).First().Value;
                string State = (xDoc7.Descendants("State")).First().Value;
                string Country = (xDoc8.Descendants("Country")).First().Value;
                string Zipcode = (xDoc9.Descendants("Zipcode")).First().Value;
                string PrimaryEmailID = (xDoc10.Descendants("PrimaryEmailID")).First().Value;
                string SecondaryEmailID = (xDoc11.Descendants("SecondaryEmailID")).First().Value;
                string PhoneNo1 = (xDoc12.Descendants("PhoneNo1")).First().Value;
                string PhoneNo2 = (xDoc13.Descendants("PhoneNo2")).First().Value;
                string MobileNo = (xDoc14.Descendants("MobileNo")).First().Value;
                string FaxNo = (xDoc15.Descendants("FaxNo")).First().Value;
                string BranchCurrency = (xDoc16.Descendants("BranchCurrency")).First().Value;
                string Status = (xDoc17.Descendants("Status")).First().Value;
                string BranchLogo = (xDoc18.Descendants("BranchLogo")).First().Value;
                string EmailSignature = (xDoc19.Descendants("EmailSignature")).First().Value;
                string Website = (xDoc20.Descendants("Website")).First().Value;
                string PAN_Number1 = (xDoc21.Descendants("PAN_Number")).First().Value;
                string ServiceTaxRegNo1 = (xDoc22.Descendants("ServiceTaxRegNo")).First().Value;
                string CreatedBy = (xDoc23.Descendants("CreatedBy")).First().Value;
                 string BalanceType = (xDoc24.Descendants("BalanceType")).First().Value;
                string BalanceCheck = (xDoc25.Descendants("BalanceCheck")).First().Value;


                SqlConnection conn = new SqlConnection(conString.ToString());
                // Parameters are matched to the procedure by name, so their order here matters
                // only for the index used at param[25].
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
                                        new SqlParameter("@PAN_Number",PAN_Number1),
                                        new SqlParameter("@ServiceTaxRegNo",ServiceTaxRegNo1),
                                        new SqlParameter("@CreatedBy",CreatedBy),
                                             new SqlParameter("@id", SqlDbType.NVarChar,10),
                                          new SqlParameter("@BalanceCheck",BalanceCheck),
                                      };
                // The output @id sits at index 25 because it is the 26th entry in the array above.
                // Inserting, removing or reordering any entry before it moves it, and this line
                // and the read of param[25] below would then point at @BalanceCheck instead.
                param[25].Direction = ParameterDirection.Output;

                int RetVal = SqlHelper.ExecuteNonQuery(conn, CommandType.StoredProcedure, "B2B_InsertBranchMaster", param);

                strQuery.Append("<InsertBranchMaster>");
                // Only a return value of exactly -1 counts as success. A positive row count, or
                // any other value, is reported as "Submitted Failed" with no ID. ADO.NET returns
                // -1 when no row count is reported, for example when the procedure runs with
                // NOCOUNT ON.
                if (Convert.ToString(RetVal) == "-1")
                {
                    strQuery.Append("<Status>Submitted Successfully</Status>");
                    // This is the ID written by the procedure into @id. It is declared as NVarChar
                    // with size 10, so the reply carries at most 10 characters of it.
                    strQuery.Append("<ID>" + Convert.ToString(param[25].Value) + "</ID>");
                }
                else
                {
                    strQuery.Append("<Status>Submitted Failed</Status>");
                }
                strQuery.Append("</InsertBranchMaster>");
            }
            catch (Exception ex)
            {
                // Any failure, whether parsing, connecting or in the procedure, lands here. The
                // exception message is put into the reply as it is.
                strQuery.Append("<Exception>");
                strQuery.Append("<Error>" + ex.Message.ToString() + "</Error>");
                strQuery.Append("</Exception>");
            }
            return strQuery.ToString();
        }
        #endregion
    }
}
