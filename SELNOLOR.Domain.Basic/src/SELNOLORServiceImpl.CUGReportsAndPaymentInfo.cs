/*
 * Runs report queries and write operations against stored procedures through SqlHelper, building
 * each call's SqlConnection from the shared strConnectionString field. Four operations take an XML
 * request, pull named child elements from a single wrapper element, convert some of them to int or
 * DateTime, and pass them all as stored-procedure parameters. GetAgentBalance takes its two values
 * as plain arguments instead. The report and balance methods return data and turn any failure into
 * a FaultException carrying an Exception/Error XML fragment. The two insert methods return a small
 * status XML string and return that same error fragment as ordinary output instead of throwing. No
 * state is kept between calls, so they may be made in any order.
 */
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
        /// <summary>
        /// Reads sixteen filter fields plus BookingType, PaymentType and PromoApplied from the
        /// HotelBookingReport element and passes all nineteen to CUG_HotelBookingReport, returning
        /// whatever DataSet comes back. Every element is required: a missing one faults the call
        /// rather than being sent as an empty or default value.
        /// </summary>
        public DataSet GetCUGHotelBookingReport(String xmlRequest)
        {
            // Used only in the catch block, to build the text of the fault message.
            StringBuilder resXml = new StringBuilder();
            DataSet dst = new DataSet();
            try
            {
                // Malformed XML makes XDocument.Parse throw an XmlException, which the catch below
                // turns into a FaultException.
                XDocument xdoc = XDocument.Parse(xmlRequest);
                // Each child is serialized, re-parsed into its own document and then looked up
                // again by name, which gives the same text as reading the element's Value
                // directly. Descendants matches HotelBookingReport at any depth, and First takes
                // the first matching child across all of them. If the child is absent, First
                // throws InvalidOperationException and the whole call faults.
                XDocument xAgencyCode = XDocument.Parse(xdoc.Descendants("HotelBookingReport").Elements("AgencyCode").First().ToString());
                XDocument xBranchCode = XDocument.Parse(xdoc.Descendants("HotelBookingReport").Elements("BranchCode").First().ToString());
                XDocument xUserID = XDocument.Parse(xdoc.Descendants("HotelBookingReport").Elements("UserID").First().ToString());
                XDocument xFlag = XDocument.Parse(xdoc.Descendants("HotelBookingReport").Elements("Flag").First().ToString());
                XDocument xStatus = XDocument.Parse(xdoc.Descendants("HotelBookingReport").Elements("Status").First().ToString());
                XDocument xDatetype = XDocument.Parse(xdoc.Descendants("HotelBookingReport").Elements("Datetype").First().ToString());
                XDocument xFromDate = XDocument.Parse(xdoc.Descendants("HotelBookingReport").Elements("FromDate").First().ToString());
                XDocument xToDate = XDocument.Parse(xdoc.Descendants("HotelBookingReport").Elements("ToDate").First().ToString());
                XDocument xCityName = XDocument.Parse(xdoc.Descendants("HotelBookingReport").Elements("CityName").First().ToString());
                XDocument xHotelName = XDocument.Parse(xdoc.Descendants("HotelBookingReport").Elements("HotelName").First().ToString());
                XDocument xOpt = XDocument.Parse(xdoc.Descendants("HotelBookingReport").Elements("Opt").First().ToString());
                XDocument xFName = XDocument.Parse(xdoc.Descendants("HotelBookingReport").Elements("FName").First().ToString());
                XDocument xLName = XDocument.Parse(xdoc.Descendants("HotelBookingReport").Elements("LName").First().ToString());
                XDocument xTMID = XDocument.Parse(xdoc.Descendants("HotelBookingReport").Elements("TMID").First().ToString());
                XDocument xSupplierConfNumber = XDocument.Parse(xdoc.Descendants("HotelBookingReport").Elements("SupplierConfNumber").First().ToString());
                XDocument xLoginUserID = XDocument.Parse(xdoc.Descendants("HotelBookingReport").Elements("LoginUserID").First().ToString());
                
                // Value joins all text inside the element, so <AgencyCode>AB<x>1</x></AgencyCode>
                // yields "AB1". An empty element yields "", which is sent as an empty string and
                // not as a database null.
                string AgencyCode = xAgencyCode.Descendants("AgencyCode").First().Value;
                string BranchCode = xBranchCode.Descendants("BranchCode").First().Value;
                string UserID = xUserID.Descendants("UserID").First().Value;
                // int.Parse accepts "2" but throws FormatException on "", "2.0" or "two", so Flag,
                // Datetype and Opt must be whole numbers or the request faults.
                int Flag = int.Parse(xFlag.Descendants("Flag").First().Value);
                string Status = xStatus.Descendants("Status").First().Value;
                int Datetype = int.Parse(xDatetype.Descendants("Datetype").First().Value);
                // DateTime.Parse reads the text using the server thread's current culture, so
                // whether a numeric date is read day-first or month-first depends on that setting.
                DateTime FromDate = DateTime.Parse(xFromDate.Descendants("FromDate").First().Value);
                DateTime ToDate = DateTime.Parse(xToDate.Descendants("ToDate").First().Value);
                String CityName = xCityName.Descendants("CityName").First().Value;
                String HotelName = xHotelName.Descendants("HotelName").First().Value;
                int Opt = int.Parse(xOpt.Descendants("Opt").First().Value);
                String FName = xFName.Descendants("FName").First().Value;
                String LName = xLName.Descendants("LName").First().Value;
                String TMID = xTMID.Descendants("TMID").First().Value;
                string SupplierConfNumber = xSupplierConfNumber.Descendants("SupplierConfNumber").First().Value;
                string LoginUserID = xLoginUserID.Descendants("LoginUserID").First().Value;
                // strConnectionString is a field of the partial class. Every method here builds a
                // new SqlConnection from it.
                string conn = strConnectionString.ToString();
                // These three elements are read straight from the parsed request without the
                // re-parse step, which gives the same value. They are still mandatory, because
                // First throws when they are missing.
                string BookType = xdoc.Descendants("HotelBookingReport").Elements("BookingType").First().Value;
                string PaymentType = xdoc.Descendants("HotelBookingReport").Elements("PaymentType").First().Value;
                string PromoApplied = xdoc.Descendants("HotelBookingReport").Elements("PromoApplied").First().Value;
                // SqlParameter(name, value) infers the SQL type from the .NET value: string
                // becomes NVarChar, int becomes Int and DateTime becomes DateTime. Parameter names
                // must match the procedure's declarations, or the database call fails and the
                // method faults.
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
                // The exception message is wrapped in Exception/Error tags and thrown as a
                // FaultException, so the service caller receives a fault instead of a partial
                // DataSet.
                resXml.Append("<Exception>");
                resXml.Append("<Error>" + ee.Message.ToString() + "</Error>");
                resXml.Append("</Exception>");
                throw new FaultException(resXml.ToString());
            }
            return dst;
        }

        /// <summary>
        /// Reads Source, AgencyCode, FromDate and ToDate from the AccountsBookingReport element and
        /// returns the DataSet produced by B2B_GetAccountsReport. It uses the same
        /// required-element, parse and fault rules as the hotel booking report.
        /// </summary>
        public DataSet GetAccountsReport(string xmlRequest)
        {
            StringBuilder resXml = new StringBuilder();
            DataSet dst = new DataSet();
            try
            {
                XDocument xdoc = XDocument.Parse(xmlRequest);
                XDocument xSource = XDocument.Parse(xdoc.Descendants("AccountsBookingReport").Elements("Source").First().ToString());
                XDocument xAgencyCode = XDocument.Parse(xdoc.Descendants("AccountsBookingReport").Elements("AgencyCode").First().ToString());
                XDocument xFromDate = XDocument.Parse(xdoc.Descendants("AccountsBookingReport").Elements("FromDate").First().ToString());
                XDocument xToDate = XDocument.Parse(xdoc.Descendants("AccountsBookingReport").Elements("ToDate").First().ToString());
                
                string Source = xSource.Descendants("Source").First().Value;
                string AgencyCode = xAgencyCode.Descendants("AgencyCode").First().Value;
                // The dates are parsed with the current culture. Text that does not parse, such as
                // an empty FromDate, throws FormatException and becomes a fault.
                DateTime FromDate = DateTime.Parse(xFromDate.Descendants("FromDate").First().Value);
                DateTime ToDate = DateTime.Parse(xToDate.Descendants("ToDate").First().Value);               
                string conn = strConnectionString.ToString();
                // Only four parameters are passed, in the order Source, AgencyCode, FromDate,
                // ToDate.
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
        /// <summary>
        /// Records one payment attempt by sending thirteen PaymentDetails fields to
        /// PaymentInfo_InsertDetails. It returns
        /// &lt;PayLog&gt;&lt;Status&gt;…&lt;/Status&gt;&lt;/PayLog&gt;, or an &lt;Exception&gt;
        /// fragment when anything fails; it never throws to the caller.
        /// </summary>
        public String InsertPaymentInfo(string xmlRequest)
        {
            StringBuilder resXml = new StringBuilder();
            try
            {
                string conn = strConnectionString.ToString();
                XDocument doc = XDocument.Parse(xmlRequest);
                // All thirteen elements are required. A missing one makes First throw, and the
                // method returns the error fragment instead of a status.
                XDocument xYear = XDocument.Parse(doc.Descendants("PaymentDetails").Elements("Year").First().ToString());
                XDocument xMonth = XDocument.Parse(doc.Descendants("PaymentDetails").Elements("Month").First().ToString());
                XDocument xCardNo = XDocument.Parse(doc.Descendants("PaymentDetails").Elements("CardNo").First().ToString());
                XDocument xBrand = XDocument.Parse(doc.Descendants("PaymentDetails").Elements("Brand").First().ToString());
                XDocument xAMOUNT = XDocument.Parse(doc.Descendants("PaymentDetails").Elements("AMOUNT").First().ToString());
                XDocument xCOM = XDocument.Parse(doc.Descendants("PaymentDetails").Elements("COM").First().ToString());
                XDocument xCURRENCY = XDocument.Parse(doc.Descendants("PaymentDetails").Elements("CURRENCY").First().ToString());
                XDocument xORDERID = XDocument.Parse(doc.Descendants("PaymentDetails").Elements("ORDERID").First().ToString());
                XDocument xPayID = XDocument.Parse(doc.Descendants("PaymentDetails").Elements("PayID").First().ToString());
                XDocument xBkID = XDocument.Parse(doc.Descendants("PaymentDetails").Elements("BkID").First().ToString());
                XDocument xErrorMsg = XDocument.Parse(doc.Descendants("PaymentDetails").Elements("ErrorMsg").First().ToString());
                XDocument xStatus = XDocument.Parse(doc.Descendants("PaymentDetails").Elements("Status").First().ToString());
                XDocument xUserID = XDocument.Parse(doc.Descendants("PaymentDetails").Elements("UserID").First().ToString());
                
                // Every field, including AMOUNT, stays a string. Any numeric or date conversion is
                // left to the database.
                string Year = xYear.Descendants("Year").First().Value;
                string Month = xMonth.Descendants("Month").First().Value;
                string CardNo = xCardNo.Descendants("CardNo").First().Value;
                string Brand = xBrand.Descendants("Brand").First().Value;
                string AMOUNT = xAMOUNT.Descendants("AMOUNT").First().Value;
                string COM = xCOM.Descendants("COM").First().Value;
                string CURRENCY = xCURRENCY.Descendants("CURRENCY").First().Value;
                string ORDERID = xORDERID.Descendants("ORDERID").First().Value;
                string PayID = xPayID.Descendants("PayID").First().Value;
                string BkID = xBkID.Descendants("BkID").First().Value;
                string Status = xStatus.Descendants("Status").First().Value;
                string ErrorMsg = xErrorMsg.Descendants("ErrorMsg").First().Value;
                string UserID = xUserID.Descendants("UserID").First().Value;
                // Request names differ from parameter names: Brand maps to card type, COM to pay
                // mode, ORDERID to the transaction id, BkID to the trace id and PayID to the pay
                // id. Keep this mapping if either side changes.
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
                    new SqlParameter("@PYI_PAYSTAT", Status),
                    new SqlParameter("@PYI_ERRORMSG", ErrorMsg),
                    new SqlParameter("@PYI_USRID", UserID)
                    );
                
                // The PayLog wrapper is added only after the database call returns. An exception
                // earlier therefore leaves the output as just the Exception fragment.
                resXml.Append("<PayLog>");
                // Comparing the string form is the same as testing i == 1. Only a count of exactly
                // one counts as success, so 0 or 2 both report Not Submited.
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
                // The error is returned as the method's normal result, so callers must look for an
                // Exception element rather than catch a fault.
                resXml.Append("<Exception>");
                resXml.Append("<Error>" + ee.Message.ToString() + "</Error>");
                resXml.Append("</Exception>");
            }
            return resXml.ToString();
        }

        /// <summary>
        /// Writes one audit row for a changed user field to B2B_InsertUserLog and returns a UserLog
        /// status fragment or an Exception fragment. Like InsertPaymentInfo, it does not throw to
        /// the caller.
        /// </summary>
        public String InsertUserLog(string xmlRequest)
        {
            StringBuilder resXml = new StringBuilder();
            try
            {
                string conn = strConnectionString.ToString();
                XDocument doc = XDocument.Parse(xmlRequest);
                // All six UserLog children are required. Each is read with the same
                // re-parse-then-lookup pattern as the other methods.
                XDocument xUserID = XDocument.Parse(doc.Descendants("UserLog").Elements("UserID").First().ToString());
                XDocument xFieldName = XDocument.Parse(doc.Descendants("UserLog").Elements("FieldName").First().ToString());
                XDocument xOldValue = XDocument.Parse(doc.Descendants("UserLog").Elements("OldValue").First().ToString());
                XDocument xNewValue = XDocument.Parse(doc.Descendants("UserLog").Elements("NewValue").First().ToString());
                XDocument xUserUpdatedEmailId = XDocument.Parse(doc.Descendants("UserLog").Elements("UserUpdatedEmailId").First().ToString());
                XDocument xUpdatedBy = XDocument.Parse(doc.Descendants("UserLog").Elements("UpdatedBy").First().ToString());

                string UserID = xUserID.Descendants("UserID").First().Value;
                string FieldName = xFieldName.Descendants("FieldName").First().Value;
                string OldValue = xOldValue.Descendants("OldValue").First().Value;
                string NewValue = xNewValue.Descendants("NewValue").First().Value;
                string UserUpdatedEmailId = xUserUpdatedEmailId.Descendants("UserUpdatedEmailId").First().Value;
                string UpdatedBy = xUpdatedBy.Descendants("UpdatedBy").First().Value;
                // TypeOfChange is fixed to "Update" no matter what the request contains, so this
                // method cannot log any other kind of change.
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
                // Success here means a result of exactly -1, the opposite of InsertPaymentInfo's
                // test. A result of 1 would report Not Submited, so the two checks must not be
                // aligned without checking each procedure's result.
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
                // Failures are returned in the string, not thrown. A missing element, for example,
                // produces the Exception fragment with the First error message.
                resXml.Append("<Exception>");
                resXml.Append("<Error>" + ee.Message.ToString() + "</Error>");
                resXml.Append("</Exception>");
            }
            return resXml.ToString();
        }
        /// <summary>
        /// Returns the first table from USP_B2B_AgencyBranchBalance for the given agency and
        /// branch. The result is null when the procedure gives back no DataSet or no table, and a
        /// table with zero rows is still returned.
        /// </summary>
        public DataTable GetAgentBalance(string AgencyCode, string BranchCode)
        {
            DataTable dt = null;
            StringBuilder resXml = new StringBuilder();
            try
            {
                DataSet ds = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "USP_B2B_AgencyBranchBalance",
                     new SqlParameter("@AgencyCode", AgencyCode),
                     new SqlParameter("@BranchCode", BranchCode));
                // The checks run from left to right with short-circuiting, so Tables[0] is only
                // read once at least one table is known to exist.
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
                // Database errors come back to the caller as a FaultException carrying the message
                // in Exception/Error tags, the same way the report methods handle them.
                throw new FaultException(resXml.ToString());
            }
            return dt;
        }
    }
}
