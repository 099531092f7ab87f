/*
 * Implements two service operations that turn an XML request string into a stored-procedure call
 * and return the procedure's DataSet. The insert operation finds each expected child of
 * HotelBookingDetails and reads its text. It rewrites the day-first date fields into year-first
 * form and binds every value as a named parameter for B2B_InsertHotelBookingDetails. The lookup
 * operation reads one integer Id for B2B_GetHotelBookingDetails. Both read the connection string
 * from strConnectionString and share one error path: any exception is caught and rethrown as a
 * FaultException whose reason wraps the exception message.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Data;
using SELNOLOR.Domain.Basic.DAL;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.Data.SqlClient;
using SELNOLOR.Interface.Basic;

namespace SELNOLOR.Domain.Basic
{
    public partial class SELNOLORServiceImpl : IB2BTMPService
    {

        /// <summary>
        /// Reads a HotelBookingDetails request, reformats its four date fields, and passes all
        /// values to B2B_InsertHotelBookingDetails. Returns whatever the procedure returns; if parsing
        /// or the database call fails, the caller gets a fault carrying the error text.
        /// </summary>
        public DataSet InsertHotelBookingDetails(string xmlRequest)
        {
            // The builder is only written in the catch block, where it assembles the fault reason;
            // on success it stays empty.
            StringBuilder sb = new StringBuilder();
            // A normal return always carries the value assigned from ExecuteDataset below. Every
            // other path leaves by throwing, so this empty DataSet is never handed back.
            var result = new DataSet();
            try
            {
                // Malformed XML throws XmlException here, and a null request throws
                // ArgumentNullException. Both land in the catch and become a fault.
                XDocument xdoc = XDocument.Parse(xmlRequest);

                // Each of these lines takes the first matching child across all
                // HotelBookingDetails elements in document order. It serializes that element and
                // parses it again as a standalone document, and the values are read back further
                // down. Names match case-sensitively and without a namespace, so a missing or
                // differently named element makes First throw InvalidOperationException and the
                // whole request fails.
                XDocument xUserId = XDocument.Parse(xdoc.Descendants("HotelBookingDetails").Elements("UserID").First().ToString());

                XDocument xAgencyId = XDocument.Parse(xdoc.Descendants("HotelBookingDetails").Elements("AgencyID").First().ToString());
                XDocument xBRNID = XDocument.Parse(xdoc.Descendants("HotelBookingDetails").Elements("BRNID").First().ToString());
                XDocument xDestination = XDocument.Parse(xdoc.Descendants("HotelBookingDetails").Elements("Destination").First().ToString());
                XDocument xCheckIn = XDocument.Parse(xdoc.Descendants("HotelBookingDetails").Elements("CheckIn").First().ToString());
                XDocument xCheckOut = XDocument.Parse(xdoc.Descendants("HotelBookingDetails").Elements("CheckOut").First().ToString());
                XDocument xGuestName = XDocument.Parse(xdoc.Descendants("HotelBookingDetails").Elements("GuestName").First().ToString());
                XDocument xNumberOfRooms = XDocument.Parse(xdoc.Descendants("HotelBookingDetails").Elements("NumberOfRooms").First().ToString());
                XDocument xAdults = XDocument.Parse(xdoc.Descendants("HotelBookingDetails").Elements("Adults").First().ToString());
                XDocument xChildren = XDocument.Parse(xdoc.Descendants("HotelBookingDetails").Elements("Children").First().ToString());
                XDocument xGuestNationality = XDocument.Parse(xdoc.Descendants("HotelBookingDetails").Elements("GuestNationality").First().ToString());
                XDocument xHotelName = XDocument.Parse(xdoc.Descendants("HotelBookingDetails").Elements("HotelName").First().ToString());
                XDocument xRoomType = XDocument.Parse(xdoc.Descendants("HotelBookingDetails").Elements("RoomType").First().ToString());
                XDocument xBoardType = XDocument.Parse(xdoc.Descendants("HotelBookingDetails").Elements("BoardType").First().ToString());
                XDocument xHotelCode = XDocument.Parse(xdoc.Descendants("HotelBookingDetails").Elements("HotelCode").First().ToString());
                XDocument xRatePlanCode = XDocument.Parse(xdoc.Descendants("HotelBookingDetails").Elements("RatePlanCode").First().ToString());
                XDocument xRoomTypeCode = XDocument.Parse(xdoc.Descendants("HotelBookingDetails").Elements("RoomTypeCode").First().ToString());
                XDocument xSessionID = XDocument.Parse(xdoc.Descendants("HotelBookingDetails").Elements("SessionID").First().ToString());
                XDocument xEmailID = XDocument.Parse(xdoc.Descendants("HotelBookingDetails").Elements("EmailID").First().ToString());
                XDocument xPhoneNumber = XDocument.Parse(xdoc.Descendants("HotelBookingDetails").Elements("PhoneNumber").First().ToString());
                XDocument xAddress = XDocument.Parse(xdoc.Descendants("HotelBookingDetails").Elements("Address").First().ToString());
                XDocument xCity = XDocument.Parse(xdoc.Descendants("HotelBookingDetails").Elements("City").First().ToString());
                XDocument xState = XDocument.Parse(xdoc.Descendants("HotelBookingDetails").Elements("State").First().ToString());
                XDocument xCountry = XDocument.Parse(xdoc.Descendants("HotelBookingDetails").Elements("Country").First().ToString());
                XDocument xZipCode = XDocument.Parse(xdoc.Descendants("HotelBookingDetails").Elements("ZipCode").First().ToString());
                XDocument xReservationID = XDocument.Parse(xdoc.Descendants("HotelBookingDetails").Elements("ReservationID").First().ToString());
                XDocument xBookingDate = XDocument.Parse(xdoc.Descendants("HotelBookingDetails").Elements("BookingDate").First().ToString());
                XDocument xBookingTimeZone = XDocument.Parse(xdoc.Descendants("HotelBookingDetails").Elements("BookingTimeZone").First().ToString());
                // CancellationDate must be present for First to succeed, yet its text is never
                // read; @CancellationDate is bound to an empty string further down.
                XDocument xCancellationDate = XDocument.Parse(xdoc.Descendants("HotelBookingDetails").Elements("CancellationDate").First().ToString());
                XDocument xBranchID = XDocument.Parse(xdoc.Descendants("HotelBookingDetails").Elements("BranchID").First().ToString());
                XDocument xBranchCurrency = XDocument.Parse(xdoc.Descendants("HotelBookingDetails").Elements("BranchCurrency").First().ToString());
                XDocument xBookingAmount = XDocument.Parse(xdoc.Descendants("HotelBookingDetails").Elements("BookingAmount").First().ToString());
                XDocument xRefundAmount = XDocument.Parse(xdoc.Descendants("HotelBookingDetails").Elements("RefundAmount").First().ToString());
                XDocument xVendorId = XDocument.Parse(xdoc.Descendants("HotelBookingDetails").Elements("VendorId").First().ToString());
                XDocument xQuoteNo = XDocument.Parse(xdoc.Descendants("HotelBookingDetails").Elements("QuoteNo").First().ToString());
                XDocument xAgencyRemark = XDocument.Parse(xdoc.Descendants("HotelBookingDetails").Elements("AgencyRemark").First().ToString());
                XDocument xSupplierRemark = XDocument.Parse(xdoc.Descendants("HotelBookingDetails").Elements("SupplierRemark").First().ToString());
                XDocument xContractRemark = XDocument.Parse(xdoc.Descendants("HotelBookingDetails").Elements("ContractRemark").First().ToString());
                XDocument xInvoiceThrough = XDocument.Parse(xdoc.Descendants("HotelBookingDetails").Elements("InvoiceThrough").First().ToString());
                XDocument xHotelAddress = XDocument.Parse(xdoc.Descendants("HotelBookingDetails").Elements("HotelAddress").First().ToString());
                XDocument xHotelCity = XDocument.Parse(xdoc.Descendants("HotelBookingDetails").Elements("HotelCity").First().ToString());
                XDocument xHotelCountry = XDocument.Parse(xdoc.Descendants("HotelBookingDetails").Elements("HotelCountry").First().ToString());
                XDocument xHotelContactNo = XDocument.Parse(xdoc.Descendants("HotelBookingDetails").Elements("HotelContactNo").First().ToString());
                XDocument xHotelRating = XDocument.Parse(xdoc.Descendants("HotelBookingDetails").Elements("HotelRating").First().ToString());
                XDocument xLongitude = XDocument.Parse(xdoc.Descendants("HotelBookingDetails").Elements("Longitude").First().ToString());
                XDocument xLatitude = XDocument.Parse(xdoc.Descendants("HotelBookingDetails").Elements("Latitude").First().ToString());

                // The connection string is only read after every required element has been found,
                // so a request missing an element never reaches the database code.
                string constr =  strConnectionString.ToString();

                // Value returns the concatenated text of the element and any descendants, so an
                // empty element yields "" rather than null. Every value is passed on as text,
                // without trimming or validation.
                string strAgencyID = xAgencyId.Descendants("AgencyID").First().Value;
                string strUserID = xUserId.Descendants("UserID").First().Value;
                string strBRNID = xBRNID.Descendants("BRNID").First().Value;
                string strDestination = xDestination.Descendants("Destination").First().Value;

                string[] straDate = xCheckIn.Descendants("CheckIn").First().Value.Split('/', ' ');
                // Reorders the slash-separated parts as third/second/first and drops any time
                // part. For example "25/12/2015 14:30" splits on '/' and ' ' into
                // ["25","12","2015","14:30"], giving "2015/12/25 00:00:00". Input with fewer than
                // three parts throws IndexOutOfRangeException here, which the catch reports.
                string strDateFormatCheckIn = straDate[2] + "/" + straDate[1] + "/" + straDate[0] + " 00:00:00";

                // CheckOut goes through the same reordering as CheckIn. Input that is already
                // year-first, such as "2015/12/25", is reversed to "25/12/2015 00:00:00". Input
                // with no slash or space, such as "2015-12-25", yields a single part, and indexing
                // [1] throws.
                string[] straCheckOutDate = xCheckOut.Descendants("CheckOut").First().Value.Split('/', ' ');
                string strDateFormatCheckOut = straCheckOutDate[2] + "/" + straCheckOutDate[1] + "/" + straCheckOutDate[0] + " 00:00:00";

                string strGuestName = xGuestName.Descendants("GuestName").First().Value;
                string strNumberOfRooms = xNumberOfRooms.Descendants("NumberOfRooms").First().Value;
                // Calling ToString on a string returns the same text, so this value matches what
                // the other fields get from Value alone.
                string strAdults = xAdults.Descendants("Adults").First().Value.ToString();
                string strChildren = xChildren.Descendants("Children").First().Value;
                string strGuestNationality = xGuestNationality.Descendants("GuestNationality").First().Value;
                string strHotelName = xHotelName.Descendants("HotelName").First().Value;
                string strRoomType = xRoomType.Descendants("RoomType").First().Value;
                string strBoardType = xBoardType.Descendants("BoardType").First().Value;
                string strHotelCode = xHotelCode.Descendants("HotelCode").First().Value;
                string strRatePlanCode = xRatePlanCode.Descendants("RatePlanCode").First().Value.ToString();
                string strRoomTypeCode = xRoomTypeCode.Descendants("RoomTypeCode").First().Value;
                string strSessionID = xSessionID.Descendants("SessionID").First().Value;
                string strEmailID = xEmailID.Descendants("EmailID").First().Value;
                string strPhoneNumber = xPhoneNumber.Descendants("PhoneNumber").First().Value;
                string strAddress = xAddress.Descendants("Address").First().Value;
                string strCity = xCity.Descendants("City").First().Value;
                string strState = xState.Descendants("State").First().Value;
                string strCountry = xCountry.Descendants("Country").First().Value;
                string strZipCode = xZipCode.Descendants("ZipCode").First().Value;
                string strReservationID = xReservationID.Descendants("ReservationID").First().Value;

                // BookingDate follows the same rule: "03/01/2016" becomes "2016/01/03 00:00:00".
                // Any time of day in the input is dropped, because only the first three parts are
                // used.
                string[] straBookDate = xBookingDate.Descendants("BookingDate").First().Value.Split('/', ' ');
                string strDateFormatugBooDate = straBookDate[2] + "/" + straBookDate[1] + "/" + straBookDate[0] + " 00:00:00";

                // BookingTimeZone is split and reordered exactly like a date, so its text must
                // contain at least three parts separated by '/' or ' '. For example, "a/b/c"
                // becomes "c/b/a 00:00:00", and a value such as "UTC" throws
                // IndexOutOfRangeException.
                string[] straBookTimeZone = xBookingTimeZone.Descendants("BookingTimeZone").First().Value.Split('/', ' ');
                string strDateFormatBookingTimeZone = straBookTimeZone[2] + "/" + straBookTimeZone[1] + "/" + straBookTimeZone[0] + " 00:00:00";

                // The procedure receives an empty string for the cancellation date whatever the
                // request holds.
                string strCancellationDate = String.Empty;
                string strBranchID = xBranchID.Descendants("BranchID").First().Value;
                string strBranchCurrency = xBranchCurrency.Descendants("BranchCurrency").First().Value;
                string strBookingAmount = xBookingAmount.Descendants("BookingAmount").First().Value;
                string strRefundAmount = xRefundAmount.Descendants("RefundAmount").First().Value;
                string strVendorId = xVendorId.Descendants("VendorId").First().Value;
                string strQuoteNo = xQuoteNo.Descendants("QuoteNo").First().Value;
                string strAgencyRemark = xAgencyRemark.Descendants("AgencyRemark").First().Value;
                string strSupplierRemark = xSupplierRemark.Descendants("SupplierRemark").First().Value;
                string strContractRemark = xContractRemark.Descendants("ContractRemark").First().Value;
                string strInvoiceThrough = xInvoiceThrough.Descendants("InvoiceThrough").First().Value;
                string strHotelAddress = xHotelAddress.Descendants("HotelAddress").First().Value;
                string strHotelCity = xHotelCity.Descendants("HotelCity").First().Value.ToString();
                string strHotelCountry = xHotelCountry.Descendants("HotelCountry").First().Value;
                string strHotelContactNo = xHotelContactNo.Descendants("HotelContactNo").First().Value;
                string strHotelRating = xHotelRating.Descendants("HotelRating").First().Value;
                string strLongitude = xLongitude.Descendants("Longitude").First().Value;
                string strLatitude = xLatitude.Descendants("Latitude").First().Value;

                // Each SqlParameter built from a string value is inferred as NVarChar. Any
                // conversion to dates or numbers is left to the procedure's own parameter types.
                // The parameters are bound by name for a stored procedure, so their order in this
                // list does not matter. A new SqlConnection object is created on every call from
                // the shared connection string.
                result = SqlHelper.ExecuteDataset(new SqlConnection(constr.ToString()), CommandType.StoredProcedure, "B2B_InsertHotelBookingDetails",
                      new SqlParameter("@UserID",strUserID),
                        new SqlParameter("@BRNID",strBRNID),
                        new SqlParameter("@Destination",strDestination),
                        new SqlParameter("@CheckIn",strDateFormatCheckIn),
                        new SqlParameter("@CheckOut",strDateFormatCheckOut),
                        new SqlParameter("@GuestName",strGuestName),
                        new SqlParameter("@NumberOfRooms",strNumberOfRooms),
                        new SqlParameter("@Adults",strAdults),
                        new SqlParameter("@Children",strChildren),
                        new SqlParameter("@GuestNationality",strGuestNationality),
                        new SqlParameter("@HotelName",strHotelName),
                        new SqlParameter("@RoomType",strRoomType),
                        new SqlParameter("@BoardType",strBoardType),
                        new SqlParameter("@HotelCode",strHotelCode),
                        new SqlParameter("@RatePlanCode",strRatePlanCode),
                        new SqlParameter("@RoomTypeCode",strRoomTypeCode),
                        new SqlParameter("@SessionID",strSessionID),
                        new SqlParameter("@EmailID",strEmailID),
                        new SqlParameter("@PhoneNumber",strPhoneNumber),
                        new SqlParameter("@Address",strAddress),
                        new SqlParameter("@City",strCity),
                        new SqlParameter("@State",strState),
                        new SqlParameter("@Country",strCountry),
                        new SqlParameter("@ZipCode",strZipCode),
                        new SqlParameter("@ReservationID",strReservationID),
                        new SqlParameter("@BookingDate",strDateFormatugBooDate),
                        new SqlParameter("@BookingTimeZone",strDateFormatBookingTimeZone),
                        new SqlParameter("@CancellationDate",strCancellationDate),
                        new SqlParameter("@BranchID",strBranchID),
                        new SqlParameter("@AgencyID",strAgencyID),
                        new SqlParameter("@BranchCurrency",strBranchCurrency),
                        new SqlParameter("@BookingAmount",strBookingAmount),
                        new SqlParameter("@RefundAmount",strRefundAmount),
                        new SqlParameter("@VendorId",strVendorId),
                        new SqlParameter("@QuoteNo",strQuoteNo),
                        new SqlParameter("@AgencyRemark",strAgencyRemark),
                        new SqlParameter("@SupplierRemark",strSupplierRemark),
                        new SqlParameter("@ContractRemark",strContractRemark),
                        new SqlParameter("@InvoiceThrough",strInvoiceThrough),
                        new SqlParameter("@HotelAddress",strHotelAddress),
                        new SqlParameter("@HotelCity", strHotelCity),
                        new SqlParameter("@HotelCountry", strHotelCountry),
                        new SqlParameter("@HotelContactNo",strHotelContactNo),
                        new SqlParameter("@HotelRating",strHotelRating),
                        new SqlParameter("@Longitude",strLongitude),
                        new SqlParameter("@Latitude",strLatitude)
                    );

            }
            catch (Exception ex)
            {
                // The error text built here reaches the caller as the fault's reason, so a failure
                // is not taken for a lookup that found nothing.
                sb.Append("<Exception>");
                // Only the exception's Message reaches the caller. The exception type, the stack
                // trace and any inner exception are not included.
                sb.Append("<Error>" + ex.Message.ToString() + "</Error>");
                sb.Append("</Exception>");
                // The original exception is replaced, so a WCF client sees a FaultException whose
                // reason is the wrapped text, for example "<Exception><Error>Sequence contains no
                // elements</Error></Exception>" when an element is missing.
                throw new FaultException(sb.ToString());
            }

            // This line is reached only after the stored procedure call has returned without
            // throwing.
            return result;
        }

        /// <summary>
        /// Looks up one booking by the integer Id found under the first HotelBookingDetails element
        /// and returns the procedure's result sets, or a fault with the error text on any failure.
        /// </summary>
        public DataSet GetHotelBookingDetails(string xmlRequest)
        {
            // As in the insert method, the builder is used only to compose the fault reason when
            // something fails.
            StringBuilder sb = new StringBuilder();

            // The DataSet is overwritten by ExecuteDataset on the only path that returns, so
            // callers never receive this empty instance.
            var result = new DataSet();
            try
            {
                // Unlike the insert method, the connection string is read before the request is
                // parsed.
                string constr = strConnectionString.ToString();

                // A malformed or null request throws here and is turned into a fault by the catch
                // block below.
                XDocument xdoc = XDocument.Parse(xmlRequest);

                // The first Id child under any HotelBookingDetails element is taken. Other
                // children of that element are ignored, and a request without an Id element makes
                // First throw InvalidOperationException.
                XDocument xId = XDocument.Parse(xdoc.Descendants("HotelBookingDetails").Elements("Id").First().ToString());

                // int.Parse throws FormatException on empty, non-numeric or out-of-range text;
                // that and a missing Id element both end in the catch below and a fault.
                int sourceId = int.Parse(xId.Descendants("Id").First().Value);

                // Because sourceId is an int, the @Id parameter is inferred as an Int. For
                // example, a request whose Id text is "42" results in one call with @Id = 42, and
                // all result sets the procedure returns come back in the DataSet.
                result = SqlHelper.ExecuteDataset(new SqlConnection(constr.ToString()), CommandType.StoredProcedure, "B2B_GetHotelBookingDetails",
                      new SqlParameter("@Id", sourceId)
                    );

            }
            catch (Exception ex)
            {

                // As in the insert method, this message reaches the caller as the fault's reason.
                sb.Append("<Exception>");
                // The same Exception/Error wrapping as the insert method is used, so callers can
                // handle faults from both operations the same way.
                sb.Append("<Error>" + ex.Message.ToString() + "</Error>");
                sb.Append("</Exception>");
                // Rethrowing as FaultException discards the original exception type. Parse errors,
                // missing elements and database errors therefore all look alike to the caller
                // except for the message text.
                throw new FaultException(sb.ToString());

            }

            // A normal return carries whatever B2B_GetHotelBookingDetails produced. A DataSet with
            // no rows means the procedure found nothing, which is distinct from the fault thrown
            // on failure.
            return result;

        }

    }

    
}
