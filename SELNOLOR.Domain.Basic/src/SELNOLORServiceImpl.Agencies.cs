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
        public string UpdateAgencyDetails(string xmlRequest)
        {
            StringBuilder stb = new StringBuilder();
            try
            {
                XDocument doc = XDocument.Parse(xmlRequest);
                XDocument doc1 = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("AgencyID").First().ToString());
                XDocument doc2 = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("AgencyName").First().ToString());
                XDocument doc3 = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("ContactName").First().ToString());
                XDocument doc4 = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("Address1").First().ToString());
                XDocument doc5 = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("Address2").First().ToString());
                XDocument doc6 = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("State").First().ToString());
                XDocument doc7 = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("City").First().ToString());
                XDocument doc8 = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("Country").First().ToString());
                XDocument doc9 = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("ZipCode").First().ToString());
                XDocument doc10 = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("PrimaryEmailID").First().ToString());
                XDocument doc11 = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("SecondaryEmailID").First().ToString());
                XDocument doc12 = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("PhoneNo1").First().ToString());
                XDocument doc13 = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("PhoneNo2").First().ToString());
                XDocument doc14 = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("MobileNo").First().ToString());
                XDocument doc15 = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("FaxNo").First().ToString());
                XDocument doc16 = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("AgencyLogo").First().ToString());
                XDocument doc17 = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("FlagLogo").First().ToString());
                XDocument doc18 = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("Status").First().ToString());
                XDocument doc19 = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("PccSlabId").First().ToString());
                XDocument doc20 = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("AgencyCurrency").First().ToString());
                XDocument doc21 = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("Website").First().ToString());
                XDocument doc22 = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("EmailSignature").First().ToString());
                XDocument doc23 = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("PAN_Number").First().ToString());
                XDocument doc24 = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("ServiceTax_RegNo").First().ToString());
                XDocument doc25 = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("SalesManagerID").First().ToString());
                XDocument doc26 = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("Modifiedby").First().ToString());
                XDocument doc27 = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("AccountBookID").First().ToString());
                XDocument doc28 = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("PGOption").First().ToString());
                XDocument doc29 = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("EnabledSupplierList").First().ToString());


                string constr = strConnectionString.ToString();
                string AgencyID = doc1.Descendants("AgencyID").First().Value;
                string AgencyName = doc2.Descendants("AgencyName").First().Value;
                string ContactName = doc3.Descendants("ContactName").First().Value;
                string Address1 = doc4.Descendants("Address1").First().Value;
                string Address2 = doc5.Descendants("Address2").First().Value;
                string City = doc7.Descendants("City").First().Value;
                string State = doc6.Descendants("State").First().Value;
                string Country = doc8.Descendants("Country").First().Value;
                string ZipCode = doc9.Descendants("ZipCode").First().Value;
                string PrimaryEmailID = doc10.Descendants("PrimaryEmailID").First().Value;
                string SecondaryEmailID = doc11.Descendants("SecondaryEmailID").First().Value;
                string PhoneNo1 = doc12.Descendants("PhoneNo1").First().Value;
                string PhoneNo2 = doc13.Descendants("PhoneNo2").First().Value;
                string MobileNo = doc14.Descendants("MobileNo").First().Value;
                string FaxNo = doc15.Descendants("FaxNo").First().Value;
                string AgencyLogo = doc16.Descendants("AgencyLogo").First().Value;
                string FlagLogo = doc17.Descendants("FlagLogo").First().Value;
                string Status = doc18.Descendants("Status").First().Value;
                string PAN_Number = doc23.Descendants("PAN_Number").First().Value;
                string ServiceTax_RegNo = doc24.Descendants("ServiceTax_RegNo").First().Value;
                string AgencyCurrency = doc20.Descendants("AgencyCurrency").First().Value;
                string PccSlabId = doc19.Descendants("PccSlabId").First().Value;
                string Website = doc21.Descendants("Website").First().Value;
                string EmailSignature = doc22.Descendants("EmailSignature").First().Value;
                string SalesManagerID = doc25.Descendants("SalesManagerID").First().Value;
                string Modifiedby = doc26.Descendants("Modifiedby").First().Value;

                string AccountBookID = doc27.Descendants("AccountBookID").First().Value;
                string PGOption = doc28.Descendants("PGOption").First().Value;
                string EnabledSupplierList = doc29.Descendants("EnabledSupplierList").First().Value;

                int Result = SqlHelper.ExecuteNonQuery(new SqlConnection(constr.ToString()), CommandType.StoredProcedure, "B2B_UpdateAgencyMaster", new SqlParameter("@AgencyID", AgencyID), new SqlParameter("@AgencyName", AgencyName), new SqlParameter("@ContactName", ContactName), new SqlParameter("@Address1", Address1), new SqlParameter("@Address2", Address2), new SqlParameter("@State", State), new SqlParameter("@City", City), new SqlParameter("@Country", Country), new SqlParameter("@Zipcode", ZipCode), new SqlParameter("@PrimaryEmailID", PrimaryEmailID), new SqlParameter("@SecondaryEmailID", SecondaryEmailID), new SqlParameter("@PhoneNo1", PhoneNo1), new SqlParameter("@PhoneNo2", PhoneNo2), new SqlParameter("@MobileNo", MobileNo), new SqlParameter("@FaxNo", FaxNo), new SqlParameter("@AgencyLogo", AgencyLogo), new SqlParameter("@PccSlabId", PccSlabId), new SqlParameter("@FlagLogo", FlagLogo), new SqlParameter("@Status", Status), new SqlParameter("@AgencyCurrency", AgencyCurrency), new SqlParameter("@Website", Website), new SqlParameter("@EmailSignature", EmailSignature), new SqlParameter("@PAN_Number", PAN_Number), new SqlParameter("@ServiceTax_RegNo", ServiceTax_RegNo), new SqlParameter("@SalesManagerID", SalesManagerID), new SqlParameter("@Modifiedby", Modifiedby), new SqlParameter("@AccountBookID", AccountBookID), new SqlParameter("@PGOption", PGOption), new SqlParameter("@EnabledSupplierList", EnabledSupplierList));

                stb.Append("<UpdateAgencyMaster>");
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

                stb.Append("<Exception>");
                stb.Append("<Error>" + ex.Message.ToString() + "</Error>");
                stb.Append("</Exception>");

            }
            return stb.ToString();
        }

        public DataTable GetAgencyDetails(string xmlRequest)
        {
            StringBuilder stb = new StringBuilder();
            DataTable dt = new DataTable();
            try
            {
                XDocument doc = XDocument.Parse(xmlRequest);
                string constr = strConnectionString.ToString();
                XDocument doc1 = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("AgencyID").First().ToString());
                XDocument doc2 = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("UserID").First().ToString());
                XDocument doc5 = XDocument.Parse(doc.Descendants("AgencyMaster").Elements("Opt").First().ToString());
                string AgencyID = doc1.Descendants("AgencyID").First().Value;
                string UserID = doc2.Descendants("UserID").First().Value;
                string Flag = doc5.Descendants("Opt").First().Value;

                DataSet ds = SqlHelper.ExecuteDataset(new SqlConnection(constr.ToString().ToString()), CommandType.StoredProcedure, "B2B_GetAgencyMaster", new SqlParameter("@AgencyID", AgencyID), new SqlParameter("@UserID", UserID), new SqlParameter("@Opt", Flag));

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
            return dt;
        }

        #endregion AgencyMaster

        #region RoleMaster
        public DataTable GetRoleAccess(int RoleID, int IsTripmakersUser)
        {
            StringBuilder stb = new StringBuilder();
            DataTable dt = new DataTable();
            try
            {
                string constr = strConnectionString.ToString();

                DataSet ds = SqlHelper.ExecuteDataset(new SqlConnection(constr.ToString().ToString()), CommandType.StoredProcedure, "B2B_GetRoleAccess", new SqlParameter("@RoleID", RoleID), new SqlParameter("@IsTripmakersUser", IsTripmakersUser));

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
            return dt;
        }

        #endregion RoleMaster

        #region AgencyAdmin
        public DataTable GetAgencyAdminDetails(string xmlRequest)
        {
            StringBuilder stb = new StringBuilder();
            DataTable dt = new DataTable();
            try
            {
                XDocument doc = XDocument.Parse(xmlRequest);

                string constr = strConnectionString.ToString();

                XDocument doc1 = XDocument.Parse(doc.Descendants("UserDetails").Elements("AgencyAdminID").First().ToString());
                XDocument doc2 = XDocument.Parse(doc.Descendants("UserDetails").Elements("UserID").First().ToString());
                XDocument doc3 = XDocument.Parse(doc.Descendants("UserDetails").Elements("Opt").First().ToString());
                XDocument doc5 = XDocument.Parse(doc.Descendants("UserDetails").Elements("AgencyID").First().ToString());

                string AgentID = doc1.Descendants("AgencyAdminID").First().Value;
                string UserID = doc2.Descendants("UserID").First().Value;
                string Flag = doc3.Descendants("Opt").First().Value;
                string AgencyID = doc5.Descendants("AgencyID").First().Value;

                DataSet ds = SqlHelper.ExecuteDataset(new SqlConnection(constr.ToString().ToString()), CommandType.StoredProcedure, "B2B_GetAdminMaster", new SqlParameter("@AgencyAdminID", AgentID), new SqlParameter("@UserID", UserID), new SqlParameter("@Opt", Flag), new SqlParameter("@AgencyID", AgencyID));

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
            return dt;

        }

        #endregion 
       

    }

}
