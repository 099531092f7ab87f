/*
 * Both methods turn an XML request of report filters into a call to a stored procedure and return
 * the resulting DataSet. Each parses the request and finds every filter element under a
 * HotelBookingReport element. Each value is read as text and some are converted to int or
 * DateTime. All eighteen values are bound as named SqlParameters and run with
 * SqlHelper.ExecuteDataset over a new SqlConnection built from the class member
 * strConnectionString. Any exception on this path is turned into a FaultException with the message
 * wrapped in Exception and Error elements. The two methods differ only in the procedure name.
 */
using System;
using System.Linq;
using System.ServiceModel.Web;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Xml.XPath;
using System.Xml.Linq;
using System.Web.UI;
using SELNOLOR.Domain.Basic.DAL;
using SELNOLOR.Interface.Basic;
using System.ServiceModel.Activation;
using System.ServiceModel;
using System.Web;

namespace SELNOLOR.Domain.Basic
{
    public partial class SELNOLORServiceImpl: SELNOLOR.Interface.Basic.IB2BTMPService
    {
        /// <summary>
        /// Reads the filters from a request whose filter elements sit under a HotelBookingReport
        /// element and returns what B2B_HotelBookingReportNew yields. On any failure the caller
        /// gets a fault carrying the error text.
        /// </summary>
        public DataSet GetHotelBookingReport(string xmlRequest)
        {
            // The builder is used only in the catch, to assemble the fault reason.
            StringBuilder strErr = new StringBuilder();
            DataSet dataSet = new DataSet();
            try
            {

                // Malformed XML throws here and ends in the catch, so the method ends in a fault.
                XDocument requestXML = XDocument.Parse(xmlRequest);
                // Each element is serialized with ToString and re-parsed into its own XDocument,
                // whose root is that element; the reads below take the root's value from it. If
                // the request holds several HotelBookingReport elements, First() takes the match
                // that comes first in document order. For example, <Flag>2</Flag> gives a document
                // rooted at Flag whose value is "2".
                XDocument agencycode = XDocument.Parse(requestXML.Descendants("HotelBookingReport").Elements("AgencyCode").First().ToString());
                XDocument branchcode = XDocument.Parse(requestXML.Descendants("HotelBookingReport").Elements("BranchCode").First().ToString());
                XDocument userID = XDocument.Parse(requestXML.Descendants("HotelBookingReport").Elements("UserID").First().ToString());
                XDocument flag = XDocument.Parse(requestXML.Descendants("HotelBookingReport").Elements("Flag").First().ToString());
                XDocument status = XDocument.Parse(requestXML.Descendants("HotelBookingReport").Elements("Status").First().ToString());
                XDocument datetype = XDocument.Parse(requestXML.Descendants("HotelBookingReport").Elements("Datetype").First().ToString());
                XDocument fromdate = XDocument.Parse(requestXML.Descendants("HotelBookingReport").Elements("FromDate").First().ToString());
                XDocument Todate = XDocument.Parse(requestXML.Descendants("HotelBookingReport").Elements("ToDate").First().ToString());
                XDocument cityname = XDocument.Parse(requestXML.Descendants("HotelBookingReport").Elements("CityName").First().ToString());
                XDocument hotelname = XDocument.Parse(requestXML.Descendants("HotelBookingReport").Elements("HotelName").First().ToString());
                XDocument opt = XDocument.Parse(requestXML.Descendants("HotelBookingReport").Elements("Opt").First().ToString());
                XDocument fname = XDocument.Parse(requestXML.Descendants("HotelBookingReport").Elements("FName").First().ToString());
                XDocument lname = XDocument.Parse(requestXML.Descendants("HotelBookingReport").Elements("LName").First().ToString());
                XDocument tmid = XDocument.Parse(requestXML.Descendants("HotelBookingReport").Elements("TMID").First().ToString());
                XDocument supplierconfno = XDocument.Parse(requestXML.Descendants("HotelBookingReport").Elements("SupplierConfNumber").First().ToString());
                XDocument loginuserid = XDocument.Parse(requestXML.Descendants("HotelBookingReport").Elements("LoginUserID").First().ToString());

                // Value joins all text inside the element, so an empty <AgencyCode/> is passed to
                // the procedure as an empty string, not as null.
                string parmAgencyCode = agencycode.Descendants("AgencyCode").First().Value;
                string parmBranchCode = branchcode.Descendants("BranchCode").First().Value;
                string parmUserID = userID.Descendants("UserID").First().Value;
                // int.Parse throws FormatException on text such as "" or "x", and
                // OverflowException beyond the Int32 range; either ends in the fault below.
                int parmFlag = int.Parse(flag.Descendants("Flag").First().Value);
                string parmStatus = status.Descendants("Status").First().Value;
                int parmDatetype = int.Parse(datetype.Descendants("Datetype").First().Value);
                // DateTime.Parse uses the server's current culture, so a numeric day-and-month
                // value can be read in either order depending on that culture. An unparsable date
                // ends in the fault.
                DateTime parmFromDate = DateTime.Parse(fromdate.Descendants("FromDate").First().Value);
                DateTime parmToDate = DateTime.Parse(Todate.Descendants("ToDate").First().Value);
                string parmCityName = cityname.Descendants("CityName").First().Value;
                string parmHotelName = hotelname.Descendants("HotelName").First().Value;
                int parmOpt = int.Parse(opt.Descendants("Opt").First().Value);
                string parmFName = fname.Descendants("FName").First().Value;
                string parmLName = lname.Descendants("LName").First().Value;
                string parmTMID = tmid.Descendants("TMID").First().Value;
                string parmSupplierConfNumber = supplierconfno.Descendants("SupplierConfNumber").First().Value;
                string parmLoginUserID = loginuserid.Descendants("LoginUserID").First().Value;
                
                // The connection string comes from the class member, not from the request.
                string Connectionstring = strConnectionString.ToString();
                // These two are read straight from the request without re-parsing, with the same
                // outcome: the element's text, or a fault if the element is missing.
                string parmBookingType = requestXML.Descendants("HotelBookingReport").Elements("BookingType").First().Value;
                string parmPaymenttype = requestXML.Descendants("HotelBookingReport").Elements("PaymentType").First().Value;
                
                // Parameters are matched to the procedure by name, not position. The
                // SqlParameter(string, object) constructor infers the SQL type from the value, so
                // the three ints go as Int, the two dates as DateTime and the strings as NVarChar.
                dataSet = SqlHelper.ExecuteDataset(new SqlConnection(Connectionstring.ToString()), CommandType.StoredProcedure, "B2B_HotelBookingReportNew",
                                  new SqlParameter("@AgencyCode", parmAgencyCode),
                                  new SqlParameter("@BranchCode", parmBranchCode),
                                  new SqlParameter("@UserID", parmUserID),
                                  new SqlParameter("@Flag", parmFlag),
                                  new SqlParameter("@Status", parmStatus),
                                  new SqlParameter("@Datetype", parmDatetype),
                                  new SqlParameter("@FromDate", parmFromDate),
                                  new SqlParameter("@ToDate", parmToDate),
                                  new SqlParameter("@CityName", parmCityName),
                                  new SqlParameter("@HotelName", parmHotelName),
                                  new SqlParameter("@Opt", parmOpt),
                                  new SqlParameter("@FName", parmFName),
                                  new SqlParameter("@LName", parmLName),
                                  new SqlParameter("@TMID", parmTMID),
                                  new SqlParameter("@SupplierConfNumber", parmSupplierConfNumber),
                                  new SqlParameter("@LoginUserID", parmLoginUserID),
                                  new SqlParameter("@BookingType", parmBookingType),
                                  new SqlParameter("@PaymentType", parmPaymenttype));


            }
            catch (Exception Ex)
            {
                // The error text reaches the caller as the fault's reason.
                strErr.Append("<Exception>");
                // The caller receives a string of the form
                // <Exception><Error>message</Error></Exception>. For example, a missing Flag
                // element yields the InvalidOperationException message from First(). The exception
                // type and stack trace are not included.
                strErr.Append("<Error>" + Ex.Message.ToString() + "</Error>");
                strErr.Append("</Exception>");
                // A FaultException built from a plain string carries only a reason, so clients get
                // the wrapped text and no typed detail.
                throw new FaultException(strErr.ToString());
            }
            // An empty DataSet here means a procedure that returned no result sets; a failure has
            // ended in the fault above.
            return dataSet;
        }

        /// <summary>
        /// Takes the same request shape and the same eighteen filters as GetHotelBookingReport but
        /// runs B2B_HotelBookingReportNew_Hotel. The same rules apply: every filter element is
        /// required, three values must be integers, two must be dates, and any failure ends in a
        /// fault with the message wrapped in Exception and Error elements.
        /// </summary>
        public DataSet GetHotelBookingReportHotels(string xmlRequest)
        {
            // Used only in the catch to build the fault reason.
            StringBuilder strErr = new StringBuilder();
            // This initial DataSet is replaced by the procedure's result or never returned,
            // because every failure throws.
            DataSet dataSet = new DataSet();
            try
            {

                // Malformed XML throws here and the method ends in a fault.
                XDocument requestXML = XDocument.Parse(xmlRequest);
                // As in the booking report, every filter element is required. A missing element
                // makes First() throw and yields a fault.
                XDocument agencycode = XDocument.Parse(requestXML.Descendants("HotelBookingReport").Elements("AgencyCode").First().ToString());
                XDocument branchcode = XDocument.Parse(requestXML.Descendants("HotelBookingReport").Elements("BranchCode").First().ToString());
                XDocument userID = XDocument.Parse(requestXML.Descendants("HotelBookingReport").Elements("UserID").First().ToString());
                XDocument flag = XDocument.Parse(requestXML.Descendants("HotelBookingReport").Elements("Flag").First().ToString());
                XDocument status = XDocument.Parse(requestXML.Descendants("HotelBookingReport").Elements("Status").First().ToString());
                XDocument datetype = XDocument.Parse(requestXML.Descendants("HotelBookingReport").Elements("Datetype").First().ToString());
                XDocument fromdate = XDocument.Parse(requestXML.Descendants("HotelBookingReport").Elements("FromDate").First().ToString());
                XDocument Todate = XDocument.Parse(requestXML.Descendants("HotelBookingReport").Elements("ToDate").First().ToString());
                XDocument cityname = XDocument.Parse(requestXML.Descendants("HotelBookingReport").Elements("CityName").First().ToString());
                XDocument hotelname = XDocument.Parse(requestXML.Descendants("HotelBookingReport").Elements("HotelName").First().ToString());
                XDocument opt = XDocument.Parse(requestXML.Descendants("HotelBookingReport").Elements("Opt").First().ToString());
                XDocument fname = XDocument.Parse(requestXML.Descendants("HotelBookingReport").Elements("FName").First().ToString());
                XDocument lname = XDocument.Parse(requestXML.Descendants("HotelBookingReport").Elements("LName").First().ToString());
                XDocument tmid = XDocument.Parse(requestXML.Descendants("HotelBookingReport").Elements("TMID").First().ToString());
                // The element name here is SupplierConfNumber; the local name differs and is only
                // a variable name.
                XDocument supplierconfno = XDocument.Parse(requestXML.Descendants("HotelBookingReport").Elements("SupplierConfNumber").First().ToString());
                XDocument loginuserid = XDocument.Parse(requestXML.Descendants("HotelBookingReport").Elements("LoginUserID").First().ToString());

                // Each copied document has the filter element as its root, so Descendants finds
                // exactly that element. An element that is present but empty gives an empty
                // string.
                string parmAgencyCode = agencycode.Descendants("AgencyCode").First().Value;
                string parmBranchCode = branchcode.Descendants("BranchCode").First().Value;
                string parmUserID = userID.Descendants("UserID").First().Value;
                // Flag, Datetype and Opt must be integers in the current culture's format.
                // Otherwise the report fails with a fault.
                int parmFlag = int.Parse(flag.Descendants("Flag").First().Value);
                string parmStatus = status.Descendants("Status").First().Value;
                int parmDatetype = int.Parse(datetype.Descendants("Datetype").First().Value);
                // FromDate and ToDate are parsed with the server culture. Nothing here checks that
                // FromDate comes before ToDate; the pair goes to the procedure as given.
                DateTime parmFromDate = DateTime.Parse(fromdate.Descendants("FromDate").First().Value);
                DateTime parmToDate = DateTime.Parse(Todate.Descendants("ToDate").First().Value);
                string parmCityName = cityname.Descendants("CityName").First().Value;
                string parmHotelName = hotelname.Descendants("HotelName").First().Value;
                int parmOpt = int.Parse(opt.Descendants("Opt").First().Value);
                string parmFName = fname.Descendants("FName").First().Value;
                string parmLName = lname.Descendants("LName").First().Value;
                string parmTMID = tmid.Descendants("TMID").First().Value;
                string parmSupplierConfNumber = supplierconfno.Descendants("SupplierConfNumber").First().Value;
                string parmLoginUserID = loginuserid.Descendants("LoginUserID").First().Value;

                // Every call opens its connection from the class-level connection string; the
                // request cannot choose the database.
                string Connectionstring = strConnectionString.ToString();
                // BookingType and PaymentType are read straight from the request tree as text,
                // without conversion. A missing element still makes First() throw and ends in the
                // fault.
                string parmBookingType = requestXML.Descendants("HotelBookingReport").Elements("BookingType").First().Value;
                string parmPaymenttype = requestXML.Descendants("HotelBookingReport").Elements("PaymentType").First().Value;

                // Only the procedure name differs from GetHotelBookingReport. The parameter names
                // and value types must match what B2B_HotelBookingReportNew_Hotel declares, or the
                // SQL call throws and the caller gets a fault.
                dataSet = SqlHelper.ExecuteDataset(new SqlConnection(Connectionstring.ToString()), CommandType.StoredProcedure, "B2B_HotelBookingReportNew_Hotel",
                                  new SqlParameter("@AgencyCode", parmAgencyCode),
                                  new SqlParameter("@BranchCode", parmBranchCode),
                                  new SqlParameter("@UserID", parmUserID),
                                  new SqlParameter("@Flag", parmFlag),
                                  new SqlParameter("@Status", parmStatus),
                                  new SqlParameter("@Datetype", parmDatetype),
                                  new SqlParameter("@FromDate", parmFromDate),
                                  new SqlParameter("@ToDate", parmToDate),
                                  new SqlParameter("@CityName", parmCityName),
                                  new SqlParameter("@HotelName", parmHotelName),
                                  new SqlParameter("@Opt", parmOpt),
                                  new SqlParameter("@FName", parmFName),
                                  new SqlParameter("@LName", parmLName),
                                  new SqlParameter("@TMID", parmTMID),
                                  new SqlParameter("@SupplierConfNumber", parmSupplierConfNumber),
                                  new SqlParameter("@LoginUserID", parmLoginUserID),
                                  new SqlParameter("@BookingType", parmBookingType),
                                  new SqlParameter("@PaymentType", parmPaymenttype));


            }
            catch (Exception Ex)
            {
                // The reason is built in the same format as in GetHotelBookingReport, so clients
                // can handle faults from both methods the same way.
                strErr.Append("<Exception>");
                strErr.Append("<Error>" + Ex.Message.ToString() + "</Error>");
                strErr.Append("</Exception>");
                // The original exception is not attached; only its message reaches the client
                // inside the fault reason.
                throw new FaultException(strErr.ToString());
            }
            // A failure has ended in the fault above.
            return dataSet;
        }
    }
}
