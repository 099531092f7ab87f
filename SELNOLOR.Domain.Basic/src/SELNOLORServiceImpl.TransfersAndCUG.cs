using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Security;
using System.Web;
using SELNOLOR.Domain.Basic.DAL;
using SELNOLOR.Interface.Basic;
using System.Xml.Linq;

namespace SELNOLOR.Domain.Basic
{
    public partial class SELNOLORServiceImpl : IB2BTMPService
    {
        public string UpdateHTL_RoomDetailsForPG(string xmlRequest)
        {

            StringBuilder strResponse = new StringBuilder();
            try
            {
                XDocument document1 = XDocument.Parse(xmlRequest);
                object obj4 = this.strConnectionString;
                object[] paramValues = new object[] { XDocument.Parse(document1.Descendants("UpdateHTL_PGDetails").Elements<XElement>("HBK_BKINGSEQ").First<XElement>().ToString()).Descendants("HBK_BKINGSEQ").First<XElement>().Value, XDocument.Parse(document1.Descendants("UpdateHTL_PGDetails").Elements<XElement>("HBK_BANKCHARGES").First<XElement>().ToString()).Descendants("HBK_BANKCHARGES").First<XElement>().Value, XDocument.Parse(document1.Descendants("UpdateHTL_PGDetails").Elements<XElement>("HBK_BANKCHARGESVALUE").First<XElement>().ToString()).Descendants("HBK_BANKCHARGESVALUE").First<XElement>().Value, XDocument.Parse(document1.Descendants("UpdateHTL_PGDetails").Elements<XElement>("HBK_PGCHARGES").First<XElement>().ToString()).Descendants("HBK_PGCHARGES").First<XElement>().Value, XDocument.Parse(document1.Descendants("UpdateHTL_PGDetails").Elements<XElement>("HBK_PGCHARGESVAL").First<XElement>().ToString()).Descendants("HBK_PGCHARGESVAL").First<XElement>().Value, XDocument.Parse(document1.Descendants("UpdateHTL_PGDetails").Elements<XElement>("HBK_DISPLAYEDSELLINGPRICE").First<XElement>().ToString()).Descendants("HBK_DISPLAYEDSELLINGPRICE").First<XElement>().Value, XDocument.Parse(document1.Descendants("UpdateHTL_PGDetails").Elements<XElement>("HBK_BOOKINGAMOUNT").First<XElement>().ToString()).Descendants("HBK_BOOKINGAMOUNT").First<XElement>().Value, XDocument.Parse(document1.Descendants("UpdateHTL_PGDetails").Elements<XElement>("HBK_RESAMOUNT").First<XElement>().ToString()).Descendants("HBK_RESAMOUNT").First<XElement>().Value, XDocument.Parse(document1.Descendants("UpdateHTL_PGDetails").Elements<XElement>("HBK_COSTTOAGN").First<XElement>().ToString()).Descendants("HBK_COSTTOAGN").First<XElement>().Value, XDocument.Parse(document1.Descendants("UpdateHTL_PGDetails").Elements<XElement>("HBK_COSTTOCUS").First<XElement>().ToString()).Descendants("HBK_COSTTOCUS").First<XElement>().Value };
                int num3 = SqlHelper.ExecuteNonQuery(new SqlConnection(obj4.ToString().ToString()), CommandType.StoredProcedure, "UpdateHTL_RoomDetailsForPG", new SqlParameter("@HBK_BKINGSEQ", paramValues[0]), new SqlParameter("@HBK_BANKCHARGES", paramValues[1]), new SqlParameter("@HBK_BANKCHARGESVALUE", paramValues[2]), new SqlParameter("@HBK_PGCHARGES", paramValues[3]), new SqlParameter("@HBK_PGCHARGESVAL", paramValues[4]), new SqlParameter("@HBK_DISPLAYEDSELLINGPRICE", paramValues[5]), new SqlParameter("@HBK_BOOKINGAMOUNT", paramValues[6]), new SqlParameter("@HBK_RESAMOUNT", paramValues[7]), new SqlParameter("@HBK_COSTTOAGN", paramValues[8]), new SqlParameter("@HBK_COSTTOCUS", paramValues[9]));
                strResponse.Append("<UpdateHTL_PGDetails>");
                if (Convert.ToString(num3) == "-1")
                {
                    strResponse.Append("<Status>Submit Successfully</Status>");
                }
                else
                {
                    strResponse.Append("<Status>Not Submited</Status>");
                }
                strResponse.Append("</UpdateHTL_PGDetails>");
            }
            catch (Exception exception1)
            {
                strResponse.Append("<Exception>");
                strResponse.Append("<Error>" + exception1.Message.ToString() + "</Error>");
                strResponse.Append("</Exception>");
            }
            return strResponse.ToString();
        }

        public DataTable GetB2B_AccountBookMaster(string ABM_COUNTRYCODE)
        {

            DataTable objDt = new DataTable();
            object obj4 = this.strConnectionString;
            object[] paramValues = new object[] { ABM_COUNTRYCODE };
            objDt = SqlHelper.ExecuteDataset(new SqlConnection(obj4.ToString().ToString()), CommandType.StoredProcedure, "GetB2B_AccountBookMaster", new SqlParameter("@ABM_COUNTRYCODE", paramValues[0])).Tables[0];
            return objDt;
        }

        public DataSet GetTransferBookingReport(string xmlRequest)
        {

            StringBuilder strResponse = new StringBuilder();
            DataSet rq = new DataSet();
            try
            {
                XDocument document1 = XDocument.Parse(xmlRequest);
                string str = document1.Descendants("TransferBookingReport").Elements<XElement>("AgencyCode").First<XElement>().Value;
                string str1 = document1.Descendants("TransferBookingReport").Elements<XElement>("BranchCode").First<XElement>().Value;
                string str2 = document1.Descendants("TransferBookingReport").Elements<XElement>("UserID").First<XElement>().Value;
                string str3 = document1.Descendants("TransferBookingReport").Elements<XElement>("Flag").First<XElement>().Value;
                string str4 = document1.Descendants("TransferBookingReport").Elements<XElement>("Status").First<XElement>().Value;
                string str5 = document1.Descendants("TransferBookingReport").Elements<XElement>("Datetype").First<XElement>().Value;
                string str6 = document1.Descendants("TransferBookingReport").Elements<XElement>("FromDate").First<XElement>().Value;
                string str7 = document1.Descendants("TransferBookingReport").Elements<XElement>("ToDate").First<XElement>().Value;
                string str8 = document1.Descendants("TransferBookingReport").Elements<XElement>("Country").First<XElement>().Value;
                string str9 = document1.Descendants("TransferBookingReport").Elements<XElement>("Opt").First<XElement>().Value;
                string str10 = document1.Descendants("TransferBookingReport").Elements<XElement>("FName").First<XElement>().Value;
                string str11 = document1.Descendants("TransferBookingReport").Elements<XElement>("LName").First<XElement>().Value;
                string str12 = document1.Descendants("TransferBookingReport").Elements<XElement>("TMID").First<XElement>().Value;
                string str13 = document1.Descendants("TransferBookingReport").Elements<XElement>("SupplierConfNumber").First<XElement>().Value;
                string str14 = document1.Descendants("TransferBookingReport").Elements<XElement>("LoginUserID").First<XElement>().Value;
                object obj4 = this.strConnectionString;
                object[] paramValues = new object[] { str, str1, str2, str3, str4, str5, Convert.ToDateTime(str6), Convert.ToDateTime(str7), str8, str14, str9, str10, str11, str12, str13 };
                rq = SqlHelper.ExecuteDataset(new SqlConnection(obj4.ToString().ToString()), CommandType.StoredProcedure, "TRF_GetTransferReport ", new SqlParameter("@AgencyCode", paramValues[0]), new SqlParameter("@BranchCode", paramValues[1]), new SqlParameter("@UserID", paramValues[2]), new SqlParameter("@Flag", paramValues[3]), new SqlParameter("@Status", paramValues[4]), new SqlParameter("@Datetype", paramValues[5]), new SqlParameter("@FromDate", paramValues[6]), new SqlParameter("@ToDate", paramValues[7]), new SqlParameter("@Country", paramValues[8]), new SqlParameter("@LoginUserID", paramValues[9]), new SqlParameter("@Opt", paramValues[10]), new SqlParameter("@FName", paramValues[11]), new SqlParameter("@LName", paramValues[12]), new SqlParameter("@TMID", paramValues[13]), new SqlParameter("@SupplierConfNumber", paramValues[14]));
            }
            catch (Exception exception1)
            {
                strResponse.Append("<Exception>");
                strResponse.Append("<Error>" + exception1.Message.ToString() + "</Error>");
                strResponse.Append("</Exception>");
                throw new FaultException(strResponse.ToString());
            }
            return rq;
        }

        public DataSet CUGGetTransferBookingReport(string xmlRequest)
        {

            StringBuilder strResponse = new StringBuilder();
            DataSet rq = new DataSet();
            try
            {
                XDocument document1 = XDocument.Parse(xmlRequest);
                string str = document1.Descendants("TransferBookingReport").Elements<XElement>("AgencyCode").First<XElement>().Value;
                string str1 = document1.Descendants("TransferBookingReport").Elements<XElement>("BranchCode").First<XElement>().Value;
                string str2 = document1.Descendants("TransferBookingReport").Elements<XElement>("UserID").First<XElement>().Value;
                string str3 = document1.Descendants("TransferBookingReport").Elements<XElement>("Flag").First<XElement>().Value;
                string str4 = document1.Descendants("TransferBookingReport").Elements<XElement>("Status").First<XElement>().Value;
                string str5 = document1.Descendants("TransferBookingReport").Elements<XElement>("Datetype").First<XElement>().Value;
                string str6 = document1.Descendants("TransferBookingReport").Elements<XElement>("FromDate").First<XElement>().Value;
                string str7 = document1.Descendants("TransferBookingReport").Elements<XElement>("ToDate").First<XElement>().Value;
                string str8 = document1.Descendants("TransferBookingReport").Elements<XElement>("Country").First<XElement>().Value;
                string str9 = document1.Descendants("TransferBookingReport").Elements<XElement>("Opt").First<XElement>().Value;
                string str10 = document1.Descendants("TransferBookingReport").Elements<XElement>("FName").First<XElement>().Value;
                string str11 = document1.Descendants("TransferBookingReport").Elements<XElement>("LName").First<XElement>().Value;
                string str12 = document1.Descendants("TransferBookingReport").Elements<XElement>("TMID").First<XElement>().Value;
                string str13 = document1.Descendants("TransferBookingReport").Elements<XElement>("SupplierConfNumber").First<XElement>().Value;
                string str14 = document1.Descendants("TransferBookingReport").Elements<XElement>("LoginUserID").First<XElement>().Value;
                string str15 = document1.Descendants("TransferBookingReport").Elements<XElement>("PromoCodeApplied").First<XElement>().Value;
                object obj4 = this.strConnectionString;
                object[] paramValues = new object[] { str, str1, str2, str3, str4, str5, Convert.ToDateTime(str6), Convert.ToDateTime(str7), str8, str14, str9, str10, str11, str12, str13, str15 };
                rq = SqlHelper.ExecuteDataset(new SqlConnection(obj4.ToString().ToString()), CommandType.StoredProcedure, "CUG_TRF_GetTransferReport ", new SqlParameter("@AgencyCode", paramValues[0]), new SqlParameter("@BranchCode", paramValues[1]), new SqlParameter("@UserID", paramValues[2]), new SqlParameter("@Flag", paramValues[3]), new SqlParameter("@Status", paramValues[4]), new SqlParameter("@Datetype", paramValues[5]), new SqlParameter("@FromDate", paramValues[6]), new SqlParameter("@ToDate", paramValues[7]), new SqlParameter("@Country", paramValues[8]), new SqlParameter("@LoginUserID", paramValues[9]), new SqlParameter("@Opt", paramValues[10]), new SqlParameter("@FName", paramValues[11]), new SqlParameter("@LName", paramValues[12]), new SqlParameter("@TMID", paramValues[13]), new SqlParameter("@SupplierConfNumber", paramValues[14]), new SqlParameter("@PromoCodeApplied", paramValues[15]));
            }
            catch (Exception exception1)
            {
                strResponse.Append("<Exception>");
                strResponse.Append("<Error>" + exception1.Message.ToString() + "</Error>");
                strResponse.Append("</Exception>");
                throw new FaultException(strResponse.ToString());
            }
            return rq;
        }

        public string CUGGetLoginDetails(string xmlRequest)
        {

            StringBuilder strResponse = new StringBuilder();
            try
            {
                string str = string.Empty;

                XDocument document1 = XDocument.Parse(xmlRequest);
                XDocument document2 = XDocument.Parse(document1.Descendants("LoginValues").Elements<XElement>("EMailID").First<XElement>().ToString());
                XDocument document3 = XDocument.Parse(document1.Descendants("LoginValues").Elements<XElement>("Password").First<XElement>().ToString());
                string strconn = strConnectionString.ToString();
                string eMail = document2.Descendants("EMailID").First().Value;
                string pass = document3.Descendants("Password").First().Value;
                if (document1.Descendants("userType").Any())
                {
                    str = document1.Descendants("userType").First().Value;
                }
                else
                {
                    str = "";

                }
                DataSet objDs = SqlHelper.ExecuteDataset(new SqlConnection(strconn.ToString()), CommandType.StoredProcedure, "B2B_GetLoginDetails", new SqlParameter("@EMailID", eMail), new SqlParameter("@Password", pass), new SqlParameter("@UserType", "CUG"));
                DataTable dtLogin = new DataTable();
                dtLogin = objDs.Tables[0];
                if (dtLogin.Rows.Count == 1)
                {
                    foreach (DataRow rq in dtLogin.Rows)
                    {
                        strResponse.Append("<LoginDetails>");
                        strResponse.Append("<RoleType>" + SecurityElement.Escape(rq["RoleType"].ToString()) + "</RoleType>");
                        strResponse.Append("<UserID>" + SecurityElement.Escape(rq["UserID"].ToString()) + "</UserID>");
                        strResponse.Append("<AgencyAdminID>" + SecurityElement.Escape(rq["AgencyAdminID"].ToString()) + "</AgencyAdminID>");
                        strResponse.Append("<AgencyID>" + SecurityElement.Escape(rq["AgencyID"].ToString()) + "</AgencyID>");
                        strResponse.Append("<BranchID>" + SecurityElement.Escape(rq["BranchID"].ToString()) + "</BranchID>");
                        strResponse.Append("<BranchManagerID>" + SecurityElement.Escape(rq["BranchManagerID"].ToString()) + "</BranchManagerID>");
                        strResponse.Append("<BranchSupervisorID>" + SecurityElement.Escape(rq["BranchSupervisorID"].ToString()) + "</BranchSupervisorID>");
                        strResponse.Append("<BranchUserID>" + SecurityElement.Escape(rq["BranchUserID"].ToString()) + "</BranchUserID>");
                        strResponse.Append("<EMailID>" + SecurityElement.Escape(rq["EMailID"].ToString()) + "</EMailID>");
                        strResponse.Append("<LastLoginDate>" + SecurityElement.Escape(rq["LastLoginDate"].ToString()) + "</LastLoginDate>");
                        strResponse.Append("<FirstName>" + SecurityElement.Escape(rq["FirstName"].ToString()) + "</FirstName>");
                        strResponse.Append("<LastName>" + SecurityElement.Escape(rq["LastName"].ToString()) + "</LastName>");
                        strResponse.Append("<Name>" + SecurityElement.Escape(rq["FirstName"].ToString() + " " + rq["LastName"].ToString()) + "</Name>");
                        strResponse.Append("<DisplayName>" + SecurityElement.Escape(rq["FirstName"].ToString()) + "</DisplayName>");
                        strResponse.Append("<PhoneNo>" + SecurityElement.Escape(rq["PhoneNo"].ToString()) + "</PhoneNo>");
                        strResponse.Append("<MobileNo>" + SecurityElement.Escape(rq["MobileNo"].ToString()) + "</MobileNo>");
                        strResponse.Append("<Country>" + SecurityElement.Escape(rq["Country"].ToString()) + "</Country>");
                        strResponse.Append("<State>" + SecurityElement.Escape(rq["State"].ToString()) + "</State>");
                        strResponse.Append("<PageTitle>" + SecurityElement.Escape(rq["PageTitle"].ToString()) + "</PageTitle>");
                        strResponse.Append("<AgencyLogo>" + SecurityElement.Escape(rq["AgencyLogo"].ToString()) + "</AgencyLogo>");
                        strResponse.Append("<AgencyAvailableBalance>" + SecurityElement.Escape(rq["AgencyAvailableBalance"].ToString()) + "</AgencyAvailableBalance>");
                        strResponse.Append("<AgencyCurrency>" + SecurityElement.Escape(rq["AgencyCurrency"].ToString()) + "</AgencyCurrency>");
                        strResponse.Append("<PccSlabID>" + SecurityElement.Escape(rq["PccSlabID"].ToString()) + "</PccSlabID>");
                        strResponse.Append("<AgencyCurrencyValue>" + SecurityElement.Escape(rq["AgencyCurrencyValue"].ToString()) + "</AgencyCurrencyValue>");
                        strResponse.Append("<BranchLogo>" + SecurityElement.Escape(rq["BranchLogo"].ToString()) + "</BranchLogo>");
                        strResponse.Append("<BranchAvailableBalance>" + SecurityElement.Escape(rq["BranchAvailableBalance"].ToString()) + "</BranchAvailableBalance>");
                        strResponse.Append("<BranchCurrency>" + SecurityElement.Escape(rq["BranchCurrency"].ToString()) + "</BranchCurrency>");
                        strResponse.Append("<BranchCurrencyValue>" + SecurityElement.Escape(rq["BranchCurrencyValue"].ToString()) + "</BranchCurrencyValue>");
                        strResponse.Append("<MarkUpType>" + SecurityElement.Escape(rq["MarkUpType"].ToString()) + "</MarkUpType>");
                        strResponse.Append("<MarkupAmount>" + SecurityElement.Escape(rq["MarkupAmount"].ToString()) + "</MarkupAmount>");
                        strResponse.Append("<LowBalanceAmount>" + SecurityElement.Escape(rq["LowBalanceAmount"].ToString()) + "</LowBalanceAmount>");
                        strResponse.Append("<displaylogoonvoucher>" + SecurityElement.Escape(rq["displaylogoonvoucher"].ToString()) + "</displaylogoonvoucher>");
                        strResponse.Append("<displaylogooneticket>" + SecurityElement.Escape(rq["displaylogooneticket"].ToString()) + "</displaylogooneticket>");
                        strResponse.Append("<LowBalanceAlertTo>" + SecurityElement.Escape(rq["LowBalanceAlertTo"].ToString()) + "</LowBalanceAlertTo>");
                        strResponse.Append("<IsTripmakerUser>" + SecurityElement.Escape(rq["IsTripmakerUser"].ToString()) + "</IsTripmakerUser>");
                        strResponse.Append("<AgencyCode>" + SecurityElement.Escape(rq["AgencyCode"].ToString()) + "</AgencyCode>");
                        strResponse.Append("<AgencyStatus>" + SecurityElement.Escape(rq["AgencyStatus"].ToString()) + "</AgencyStatus>");
                        strResponse.Append("<BranchCode>" + SecurityElement.Escape(rq["BranchCode"].ToString()) + "</BranchCode>");
                        strResponse.Append("<BalanceCheck>" + SecurityElement.Escape(rq["BalanceCheck"].ToString()) + "</BalanceCheck>");
                        strResponse.Append("<PGOption>" + SecurityElement.Escape(rq["PGOption"].ToString()) + "</PGOption>");
                        strResponse.Append("<IsCMTUser>" + SecurityElement.Escape(rq["IsCMTUser"].ToString()) + "</IsCMTUser>");
                        strResponse.Append("<ImportpnrStatus>" + SecurityElement.Escape(rq["ImportpnrStatus"].ToString()) + "</ImportpnrStatus>");
                        strResponse.Append("<EnabledSupplierList>" + SecurityElement.Escape(rq["EnabledSupplierList"].ToString()) + "</EnabledSupplierList>");
                        strResponse.Append("<RequestTimeFlag>" + SecurityElement.Escape(rq["RequestTimeFlag"].ToString()) + "</RequestTimeFlag>");
                        strResponse.Append("<IsEnableUserMarkup>" + SecurityElement.Escape(rq["IsEnableUserMarkup"].ToString()) + "</IsEnableUserMarkup>");
                        strResponse.Append("<IsShowUserMarkup>" + SecurityElement.Escape(rq["IsShowUserMarkup"].ToString()) + "</IsShowUserMarkup>");
                        strResponse.Append("<AgencyType>" + SecurityElement.Escape(rq["AgencyType"].ToString()) + "</AgencyType>");
                        strResponse.Append("</LoginDetails>");
                    }
                }
                else
                {
                    strResponse.Append("<Exception>");
                    strResponse.Append("<NoOfRecord>" + dtLogin.Rows.Count.ToString() + "</NoOfRecord>");
                    strResponse.Append("</Exception>");
                }
            }
            catch (Exception exception1)
            {
                strResponse.Append("<Exception>");
                strResponse.Append("<Error>" + exception1.Message.ToString() + "</Error>");
                strResponse.Append("</Exception>");
            }
            return strResponse.ToString();
        }
    }
}
