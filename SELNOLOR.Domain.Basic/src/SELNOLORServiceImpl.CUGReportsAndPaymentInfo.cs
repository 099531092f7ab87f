using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using SELNOLOR.Interface.Basic;
using System.ServiceModel;
using System.Xml.Linq;
using SELNOLOR.Domain.Basic.DAL;
using System.Web;
using System.ServiceModel.Activation;

namespace SELNOLOR.Domain.Basic
{
    public partial class SELNOLORServiceImpl : IB2BTMPService
    {
        public DataSet GetCUGHotelBookingReport(String xmlRequest)
        {
            StringBuilder resXml = new StringBuilder();
            DataSet dst = new DataSet();
            try
            {
                XDocument doc1 = XDocument.Parse(xmlRequest);
                XDocument doc2 = XDocument.Parse(doc1.Descendants("HotelBookingReport").Elements("AgencyCode").First().ToString());
                XDocument doc3 = XDocument.Parse(doc1.Descendants("HotelBookingReport").Elements("BranchCode").First().ToString());
                XDocument doc4 = XDocument.Parse(doc1.Descendants("HotelBookingReport").Elements("UserID").First().ToString());
                XDocument doc5 = XDocument.Parse(doc1.Descendants("HotelBookingReport").Elements("Flag").First().ToString());
                XDocument doc6 = XDocument.Parse(doc1.Descendants("HotelBookingReport").Elements("Status").First().ToString());
                XDocument doc7 = XDocument.Parse(doc1.Descendants("HotelBookingReport").Elements("Datetype").First().ToString());
                XDocument doc8 = XDocument.Parse(doc1.Descendants("HotelBookingReport").Elements("FromDate").First().ToString());
                XDocument doc9 = XDocument.Parse(doc1.Descendants("HotelBookingReport").Elements("ToDate").First().ToString());
                XDocument doc10 = XDocument.Parse(doc1.Descendants("HotelBookingReport").Elements("CityName").First().ToString());
                XDocument doc11 = XDocument.Parse(doc1.Descendants("HotelBookingReport").Elements("HotelName").First().ToString());
                XDocument doc12 = XDocument.Parse(doc1.Descendants("HotelBookingReport").Elements("Opt").First().ToString());
                XDocument doc13 = XDocument.Parse(doc1.Descendants("HotelBookingReport").Elements("FName").First().ToString());
                XDocument doc14 = XDocument.Parse(doc1.Descendants("HotelBookingReport").Elements("LName").First().ToString());
                XDocument doc15 = XDocument.Parse(doc1.Descendants("HotelBookingReport").Elements("TMID").First().ToString());
                XDocument doc16 = XDocument.Parse(doc1.Descendants("HotelBookingReport").Elements("SupplierConfNumber").First().ToString());
                XDocument doc17 = XDocument.Parse(doc1.Descendants("HotelBookingReport").Elements("LoginUserID").First().ToString());
                
                string AgencyCode = doc2.Descendants("AgencyCode").First().Value;
                string BranchCode = doc3.Descendants("BranchCode").First().Value;
                string UserID = doc4.Descendants("UserID").First().Value;
                int Flag = int.Parse(doc5.Descendants("Flag").First().Value);
                string Status = doc6.Descendants("Status").First().Value;
                int Datetype = int.Parse(doc7.Descendants("Datetype").First().Value);
                DateTime FromDate = DateTime.Parse(doc8.Descendants("FromDate").First().Value);
                DateTime ToDate = DateTime.Parse(doc9.Descendants("ToDate").First().Value);
                String CityName = doc10.Descendants("CityName").First().Value;
                String HotelName = doc11.Descendants("HotelName").First().Value;
                int Opt = int.Parse(doc12.Descendants("Opt").First().Value);
                String FName = doc13.Descendants("FName").First().Value;
                String LName = doc14.Descendants("LName").First().Value;
                String TMID = doc15.Descendants("TMID").First().Value;
                string SupplierConfNumber = doc16.Descendants("SupplierConfNumber").First().Value;
                string LoginUserID = doc17.Descendants("LoginUserID").First().Value;
                string conn = strConnectionString.ToString();
                string BookType = doc1.Descendants("HotelBookingReport").Elements("BookingType").First().Value;
                string PaymentType = doc1.Descendants("HotelBookingReport").Elements("PaymentType").First().Value;
                string PromoApplied = doc1.Descendants("HotelBookingReport").Elements("PromoApplied").First().Value;
                dst = SqlHelper.ExecuteDataset(new SqlConnection(conn.ToString()), CommandType.StoredProcedure, "CUG_HotelBookingReport",
                       new SqlParameter("@AgencyCode", AgencyCode),
                       new SqlParameter("@BranchCode", BranchCode),
                       new SqlParameter("@UserID", UserID),
                       new SqlParameter("@Flag", Flag),
                       new SqlParameter("@Status", Status),
                       new SqlParameter("@Datetype", Datetype),
                       new SqlParameter("@FromDate", FromDate),
                       new SqlParameter("@ToDate", ToDate),
                       new SqlParameter("@CityName", CityName),
                       new SqlParameter("@HotelName", HotelName),
                       new SqlParameter("@Opt", Opt),
                       new SqlParameter("@FName", FName),
                       new SqlParameter("@LName", LName),
                       new SqlParameter("@TMID", TMID),
                       new SqlParameter("@SupplierConfNumber", SupplierConfNumber),
                       new SqlParameter("@LoginUserID", LoginUserID),
                       new SqlParameter("@BookingType", BookType),
                       new SqlParameter("@PaymentType", PaymentType),
                       new SqlParameter("@PromoApplied", PromoApplied)

                       );
            }
            catch (Exception ee)
            {
                resXml.Append("<Exception>");
                resXml.Append("<Error>" + ee.Message.ToString() + "</Error>");
                resXml.Append("</Exception>");
                throw new FaultException(resXml.ToString());
            }
            return dst;
        }

        public DataSet GetAccountsReport(string xmlRequest)
        {
            StringBuilder resXml = new StringBuilder();
            DataSet dst = new DataSet();
            try
            {
                XDocument doc1 = XDocument.Parse(xmlRequest);
                XDocument doc2 = XDocument.Parse(doc1.Descendants("AccountsBookingReport").Elements("Source").First().ToString());
                XDocument doc3 = XDocument.Parse(doc1.Descendants("AccountsBookingReport").Elements("AgencyCode").First().ToString());
                XDocument doc4 = XDocument.Parse(doc1.Descendants("AccountsBookingReport").Elements("FromDate").First().ToString());
                XDocument doc5 = XDocument.Parse(doc1.Descendants("AccountsBookingReport").Elements("ToDate").First().ToString());
                
                string Source = doc2.Descendants("Source").First().Value;
                string AgencyCode = doc3.Descendants("AgencyCode").First().Value;
                DateTime FromDate = DateTime.Parse(doc4.Descendants("FromDate").First().Value);
                DateTime ToDate = DateTime.Parse(doc5.Descendants("ToDate").First().Value);               
                string conn = strConnectionString.ToString();
                dst = SqlHelper.ExecuteDataset(new SqlConnection(conn.ToString()), CommandType.StoredProcedure, "B2B_GetAccountsReport",
                       new SqlParameter("@Source", Source),
                       new SqlParameter("@AgencyCode", AgencyCode),
                       new SqlParameter("@FromDate", FromDate),
                       new SqlParameter("@ToDate", ToDate)    
                       );
            }
            catch (Exception ee)
            {
                resXml.Append("<Exception>");
                resXml.Append("<Error>" + ee.Message.ToString() + "</Error>");
                resXml.Append("</Exception>");
                throw new FaultException(resXml.ToString());
            }
            return dst;
        }
        public String InsertPaymentInfo(string xmlRequest)
        {
            StringBuilder resXml = new StringBuilder();
            try
            {
                string conn = strConnectionString.ToString();
                XDocument doc = XDocument.Parse(xmlRequest);
                XDocument doc1 = XDocument.Parse(doc.Descendants("PaymentDetails").Elements("Year").First().ToString());
                XDocument doc2 = XDocument.Parse(doc.Descendants("PaymentDetails").Elements("Month").First().ToString());
                XDocument doc3 = XDocument.Parse(doc.Descendants("PaymentDetails").Elements("CardNo").First().ToString());
                XDocument doc4 = XDocument.Parse(doc.Descendants("PaymentDetails").Elements("Brand").First().ToString());
                XDocument doc5 = XDocument.Parse(doc.Descendants("PaymentDetails").Elements("AMOUNT").First().ToString());
                XDocument doc6 = XDocument.Parse(doc.Descendants("PaymentDetails").Elements("COM").First().ToString());
                XDocument doc7 = XDocument.Parse(doc.Descendants("PaymentDetails").Elements("CURRENCY").First().ToString());
                XDocument doc8 = XDocument.Parse(doc.Descendants("PaymentDetails").Elements("ORDERID").First().ToString());
                XDocument doc9 = XDocument.Parse(doc.Descendants("PaymentDetails").Elements("PayID").First().ToString());
                XDocument doc10 = XDocument.Parse(doc.Descendants("PaymentDetails").Elements("BkID").First().ToString());
                XDocument doc11 = XDocument.Parse(doc.Descendants("PaymentDetails").Elements("ErrorMsg").First().ToString());
                XDocument doc12 = XDocument.Parse(doc.Descendants("PaymentDetails").Elements("Status").First().ToString());
                XDocument doc13 = XDocument.Parse(doc.Descendants("PaymentDetails").Elements("UserID").First().ToString());
                
                string Year = doc1.Descendants("Year").First().Value;
                string Month = doc2.Descendants("Month").First().Value;
                string CardNo = doc3.Descendants("CardNo").First().Value;
                string Brand = doc4.Descendants("Brand").First().Value;
                string AMOUNT = doc5.Descendants("AMOUNT").First().Value;
                string COM = doc6.Descendants("COM").First().Value;
                string CURRENCY = doc7.Descendants("CURRENCY").First().Value;
                string ORDERID = doc8.Descendants("ORDERID").First().Value;
                string PayID = doc9.Descendants("PayID").First().Value;
                string BkID = doc10.Descendants("BkID").First().Value;
                string Status1 = doc12.Descendants("Status").First().Value;
                string ErrorMsg = doc11.Descendants("ErrorMsg").First().Value;
                string UserID = doc13.Descendants("UserID").First().Value;
                int i = SqlHelper.ExecuteNonQuery(new SqlConnection(conn.ToString()), CommandType.StoredProcedure, "PaymentInfo_InsertDetails",
                    new SqlParameter("@PYI_EXPYEAR", Year),
                    new SqlParameter("@PYI_EXPMONTH", Month),
                    new SqlParameter("@PYI_CARDNO", CardNo),
                    new SqlParameter("@PYI_CARDTYPE ", Brand),
                    new SqlParameter("@PYI_TOTAMT", AMOUNT),
                    new SqlParameter("@PYI_PAYMODE", COM),
                    new SqlParameter("@PYI_CURRCD ", CURRENCY),
                    new SqlParameter("@PYI_TRNXCTID", ORDERID),
                    new SqlParameter("@PYI_TRACEID", BkID),
                    new SqlParameter("@PYI_PAYID", PayID),
                    new SqlParameter("@PYI_PAYSTAT", Status1),
                    new SqlParameter("@PYI_ERRORMSG", ErrorMsg),
                    new SqlParameter("@PYI_USRID", UserID)
                    );
                
                resXml.Append("<PayLog>");
                if (Convert.ToString(i) == "1")
                {
                    resXml.Append("<Status>Submit Successfully</Status>");
                }
                else
                {
                    resXml.Append("<Status>Not Submited</Status>");
                }
                resXml.Append("</PayLog>");
            }
            catch (Exception ee)
            {
                resXml.Append("<Exception>");
                resXml.Append("<Error>" + ee.Message.ToString() + "</Error>");
                resXml.Append("</Exception>");
            }
            return resXml.ToString();
        }

        public String InsertUserLog(string xmlRequest)
        {
            StringBuilder resXml = new StringBuilder();
            try
            {
                string conn = strConnectionString.ToString();
                XDocument doc = XDocument.Parse(xmlRequest);
                XDocument doc1 = XDocument.Parse(doc.Descendants("UserLog").Elements("UserID").First().ToString());
                XDocument doc2 = XDocument.Parse(doc.Descendants("UserLog").Elements("FieldName").First().ToString());
                XDocument doc3 = XDocument.Parse(doc.Descendants("UserLog").Elements("OldValue").First().ToString());
                XDocument doc4 = XDocument.Parse(doc.Descendants("UserLog").Elements("NewValue").First().ToString());
                XDocument doc5 = XDocument.Parse(doc.Descendants("UserLog").Elements("UserUpdatedEmailId").First().ToString());
                XDocument doc6 = XDocument.Parse(doc.Descendants("UserLog").Elements("UpdatedBy").First().ToString());

                string UserID = doc1.Descendants("UserID").First().Value;
                string FieldName = doc2.Descendants("FieldName").First().Value;
                string OldValue = doc3.Descendants("OldValue").First().Value;
                string NewValue = doc4.Descendants("NewValue").First().Value;
                string UserUpdatedEmailId = doc5.Descendants("UserUpdatedEmailId").First().Value;
                string UpdatedBy = doc6.Descendants("UpdatedBy").First().Value;
                int i = SqlHelper.ExecuteNonQuery(new SqlConnection(conn.ToString()), CommandType.StoredProcedure, "B2B_InsertUserLog",
                    new SqlParameter("@UserID", UserID),
                    new SqlParameter("@TypeOfChange", "Update"),
                    new SqlParameter("@FieldName", FieldName),
                    new SqlParameter("@OldValue", OldValue),
                    new SqlParameter("@NewValue", NewValue),
                    new SqlParameter("@UserUpdatedEmailId", UserUpdatedEmailId),
                    new SqlParameter("@UpdatedBy", UpdatedBy)
                    );
                resXml.Append("<UserLog>");
                if (Convert.ToString(i) == "-1")
                {
                    resXml.Append("<Status>Submit Successfully</Status>");
                }
                else
                {
                    resXml.Append("<Status>Not Submited</Status>");
                }
                resXml.Append("</UserLog>");
            }
            catch (Exception ee)
            {
                resXml.Append("<Exception>");
                resXml.Append("<Error>" + ee.Message.ToString() + "</Error>");
                resXml.Append("</Exception>");
            }
            return resXml.ToString();
        }
        public DataTable GetAgentBalance(string AgencyCode, string BranchCode)
        {
            DataTable dt = null;
            StringBuilder resXml = new StringBuilder();
            try
            {
                DataSet ds = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString().ToString()), CommandType.StoredProcedure, "USP_B2B_AgencyBranchBalance",
                     new SqlParameter("@AgencyCode", AgencyCode),
                     new SqlParameter("@BranchCode", BranchCode));
                if (ds != null && ds.Tables != null && ds.Tables.Count > 0 && ds.Tables[0].Rows != null)
                {
                    dt = ds.Tables[0];
                }
            }
            catch (Exception ee)
            {
                resXml.Append("<Exception>");
                resXml.Append("<Error>" + ee.Message.ToString() + "</Error>");
                resXml.Append("</Exception>");
                throw new FaultException(resXml.ToString());
            }
            return dt;
        }
    }
}
