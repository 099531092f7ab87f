/*
 * Records one hotel room guest sent as XML. The request is parsed, every required field of the
 * first HotelRoomDetails element is read as text, RoomNo and IsChild are converted to a number and
 * a boolean, and all values go as named parameters to the B2B_InsertHotelRoomDetails stored
 * procedure through SqlHelper, using the shared strConnectionString member. A malformed request, a
 * missing or badly formatted field, or a database error reaches the caller as a FaultException
 * whose reason wraps the error message in a small XML fragment.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Xml.Linq;
using System.Data;
using System.Data.SqlClient;
using System.ServiceModel.Activation;
using SELNOLOR.Domain.Basic.DAL;
using SELNOLOR.Interface.Basic;

namespace SELNOLOR.Domain.Basic
{
    public partial class SELNOLORServiceImpl : IB2BTMPService
    {
        /// <summary>
        /// Stores one room guest from the XML request through B2B_InsertHotelRoomDetails and
        /// returns whatever data set the procedure yields. Any failure while parsing or executing
        /// is caught and answered with a fault carrying the error text.
        /// </summary>
        public DataSet InsertHotelRoomDetails(string xmlRequest)
        {
            // A local builder per call, so text from one failed request never carries into the
            // next.
            StringBuilder strErrorMessageReply = new StringBuilder();
            // Created up front so the result is never null.
            DataSet dsReply = new DataSet();
            try
            {
                // An empty or malformed request makes Parse throw an XmlException before any field
                // is read, and the catch below turns it into a fault.
                XDocument doc = XDocument.Parse(xmlRequest);
                // Descendants matches HotelRoomDetails at any depth, and First takes the earliest
                // matching child in document order. If the request holds several HotelRoomDetails
                // elements, only the first guest's values are stored. A missing element makes
                // First throw InvalidOperationException, which the catch turns into a fault. Every
                // field below follows the same rule, so all of them are required.
                XDocument BRN = XDocument.Parse(doc.Descendants("HotelRoomDetails").Elements("BRN").First().ToString());
                // Each element found is turned back into markup by ToString and parsed again into
                // a standalone document whose root is that element. Elements matches only names
                // without a namespace, so a request that puts these fields in a default namespace
                // finds none of them and fails at First.
                XDocument BRNID = XDocument.Parse(doc.Descendants("HotelRoomDetails").Elements("BRNID").First().ToString());
                XDocument HotelCode = XDocument.Parse(doc.Descendants("HotelRoomDetails").Elements("HotelCode").First().ToString());
                XDocument RoomNo = XDocument.Parse(doc.Descendants("HotelRoomDetails").Elements("RoomNo").First().ToString());
                XDocument Title = XDocument.Parse(doc.Descendants("HotelRoomDetails").Elements("Title").First().ToString());
                XDocument FirstName = XDocument.Parse(doc.Descendants("HotelRoomDetails").Elements("FirstName").First().ToString());
                XDocument LastName = XDocument.Parse(doc.Descendants("HotelRoomDetails").Elements("LastName").First().ToString());
                XDocument IsChild = XDocument.Parse(doc.Descendants("HotelRoomDetails").Elements("IsChild").First().ToString());
                XDocument Age = XDocument.Parse(doc.Descendants("HotelRoomDetails").Elements("Age").First().ToString());
                XDocument BookingID = XDocument.Parse(doc.Descendants("HotelRoomDetails").Elements("BookingID").First().ToString());
                XDocument ConfirmationNumber = XDocument.Parse(doc.Descendants("HotelRoomDetails").Elements("ConfirmationNumber").First().ToString());
                XDocument CancellationID = XDocument.Parse(doc.Descendants("HotelRoomDetails").Elements("CancellationID").First().ToString());
                XDocument SupplierName = XDocument.Parse(doc.Descendants("HotelRoomDetails").Elements("SupplierName").First().ToString());
                XDocument SupplierCurrency = XDocument.Parse(doc.Descendants("HotelRoomDetails").Elements("SupplierCurrency").First().ToString());
                XDocument SupplierAmount = XDocument.Parse(doc.Descendants("HotelRoomDetails").Elements("SupplierAmount").First().ToString());
                XDocument SupplierMarkup = XDocument.Parse(doc.Descendants("HotelRoomDetails").Elements("SupplierMarkup").First().ToString());
                XDocument SupplierMarkupValue = XDocument.Parse(doc.Descendants("HotelRoomDetails").Elements("SupplierMarkupValue").First().ToString());
                XDocument BranchCurrency = XDocument.Parse(doc.Descendants("HotelRoomDetails").Elements("BranchCurrency").First().ToString());
                XDocument CurrencyAmount = XDocument.Parse(doc.Descendants("HotelRoomDetails").Elements("CurrencyAmount").First().ToString());
                XDocument UserMarkup = XDocument.Parse(doc.Descendants("HotelRoomDetails").Elements("UserMarkup").First().ToString());
                XDocument AgencyMarkup = XDocument.Parse(doc.Descendants("HotelRoomDetails").Elements("AgencyMarkup").First().ToString());
                
                // The cost and income fields follow the same extraction, and each one is required
                // just like those above.
                XDocument CostToAgent = XDocument.Parse(doc.Descendants("HotelRoomDetails").Elements("CostToAgent").First().ToString());
                XDocument CostToSupplier = XDocument.Parse(doc.Descendants("HotelRoomDetails").Elements("CostToSupplier").First().ToString());
                XDocument CostToCustomer = XDocument.Parse(doc.Descendants("HotelRoomDetails").Elements("CostToCustomer").First().ToString());
                XDocument LanvetixIncome = XDocument.Parse(doc.Descendants("HotelRoomDetails").Elements("LanvetixIncome").First().ToString());
                XDocument AgentIncome = XDocument.Parse(doc.Descendants("HotelRoomDetails").Elements("AgentIncome").First().ToString());


                // These two are read after AgentIncome, but the parameters below are named, so the
                // order they are read in need not match the order they are passed in.
                XDocument BranchMarkup = XDocument.Parse(doc.Descendants("HotelRoomDetails").Elements("BranchMarkup").First().ToString());
                XDocument BranchIncome = XDocument.Parse(doc.Descendants("HotelRoomDetails").Elements("BranchIncome").First().ToString());
                

                String connectionstr = strConnectionString.ToString();

                // On the standalone document, Descendants includes the root element itself, so
                // First returns the root. Its Value joins all text inside it, so an empty element
                // such as <BRN/> yields an empty string that is passed on rather than refused.
                String strBRN = BRN.Descendants("BRN").First().Value;
                String strBRNID = BRNID.Descendants("BRNID").First().Value;
                String strHotelCode = HotelCode.Descendants("HotelCode").First().Value;
                // Int32.Parse throws on an empty, non-numeric or out-of-range value, for example
                // "2.0" or "99999999999". The request is then refused with a fault.
                Int32 strRoomNo = Int32.Parse(RoomNo.Descendants("RoomNo").First().Value);
                String strTitle = Title.Descendants("Title").First().Value;
                String strFirstName = FirstName.Descendants("FirstName").First().Value;
                String strLastName = LastName.Descendants("LastName").First().Value;
                // Boolean.Parse accepts only "true" or "false", in any letter case and with
                // surrounding white space allowed. A value such as "1" or "yes" throws a
                // FormatException and the request ends in a fault.
                Boolean strIsChild = Boolean.Parse(IsChild.Descendants("IsChild").First().Value.ToString());
                // Age stays text, unlike RoomNo, so nothing here checks that it is numeric. The
                // procedure receives exactly what the request held.
                String strAge = Age.Descendants("Age").First().Value;
                String strBookingID = BookingID.Descendants("BookingID").First().Value;
                String strConfirmationNumber = ConfirmationNumber.Descendants("ConfirmationNumber").First().Value;
                String strCancellationID = CancellationID.Descendants("CancellationID").First().Value;
                String strSupplierName = SupplierName.Descendants("SupplierName").First().Value;
                String strSupplierCurrency = SupplierCurrency.Descendants("SupplierCurrency").First().Value;
                // Amounts and markups are passed as the raw strings from the request, with no
                // number or culture conversion here, so "12.50" reaches the procedure unchanged as
                // text.
                String strSupplierAmount = SupplierAmount.Descendants("SupplierAmount").First().Value;
                String strSupplierMarkup = SupplierMarkup.Descendants("SupplierMarkup").First().Value.ToString();
                String strSupplierMarkupValue = SupplierMarkupValue.Descendants("SupplierMarkupValue").First().Value;
                String strBranchCurrency = BranchCurrency.Descendants("BranchCurrency").First().Value;
                String strCurrencyAmount = CurrencyAmount.Descendants("CurrencyAmount").First().Value;
                String strUserMarkup = UserMarkup.Descendants("UserMarkup").First().Value;
                String strAgencyMarkup = AgencyMarkup.Descendants("AgencyMarkup").First().Value;

                // These cost and income values also stay strings and are checked only by whatever
                // the procedure does with them.
                String strCostToAgent = CostToAgent.Descendants("CostToAgent").First().Value;
                String strCostToSupplier = CostToSupplier.Descendants("CostToSupplier").First().Value;
                String strCostToCustomer = CostToCustomer.Descendants("CostToCustomer").First().Value;
                String strLanvetixIncome = LanvetixIncome.Descendants("LanvetixIncome").First().Value;
                String strAgentIncome = AgentIncome.Descendants("AgentIncome").First().Value;


                String strBranchMarkup = BranchMarkup.Descendants("BranchMarkup").First().Value;
                String strBranchIncome = BranchIncome.Descendants("BranchIncome").First().Value;
                
                // The SqlParameter name and value constructor infers the SQL type from the value:
                // strings become NVarChar, strRoomNo becomes Int and strIsChild becomes Bit.
                // Element values are never null, so every parameter carries a value. The data set
                // SqlHelper returns replaces the empty one created above.
                dsReply = SqlHelper.ExecuteDataset(new SqlConnection(connectionstr.ToString()), CommandType.StoredProcedure, "B2B_InsertHotelRoomDetails",
                            new SqlParameter("@BRN", strBRN),
                            new SqlParameter("@BRNID", strBRNID),
                            new SqlParameter("@HotelCode", strHotelCode),
                            new SqlParameter("@RoomNo", strRoomNo),
                            new SqlParameter("@Title", strTitle),
                            new SqlParameter("@FirstName", strFirstName),
                            new SqlParameter("@LastName", strLastName),
                            new SqlParameter("@IsChild", strIsChild),
                            new SqlParameter("@Age", strAge),
                            new SqlParameter("@BookingID", strBookingID),
                            new SqlParameter("@ConfirmationNumber", strConfirmationNumber),
                            new SqlParameter("@CancellationID", strCancellationID),
                            new SqlParameter("@SupplierName", strSupplierName),
                            new SqlParameter("@SupplierCurrency", strSupplierCurrency),
                            new SqlParameter("@SupplierAmount", strSupplierAmount),
                            new SqlParameter("@SupplierMarkup", strSupplierMarkup),
                            new SqlParameter("@SupplierMarkupValue", strSupplierMarkupValue),
                            new SqlParameter("@BranchCurrency", strBranchCurrency),
                            new SqlParameter("@CurrencyAmount", strCurrencyAmount),
                            new SqlParameter("@UserMarkup", strUserMarkup),
                            new SqlParameter("@AgencyMarkup", strAgencyMarkup),
                            new SqlParameter("@CostToAgent", strCostToAgent),
                            new SqlParameter("@CostToSupplier", strCostToSupplier),
                            new SqlParameter("@CostToCustomer", strCostToCustomer),
                            new SqlParameter("@LanvetixIncome", strLanvetixIncome),
                            new SqlParameter("@BranchMarkup", strBranchMarkup),
                            new SqlParameter("@BranchIncome", strBranchIncome),
                            new SqlParameter("@AgentIncome", strAgentIncome));
                
            }
            catch (Exception ex)
            {
                // Built only in the failure path, and handed to the caller as the fault's reason.
                strErrorMessageReply.Append(@"<Exception>");
                // Only the exception's message is kept, so the type and stack trace are lost. For
                // example, a request with no RoomNo element sends back the
                // InvalidOperationException message from First inside the Error element.
                strErrorMessageReply.Append(@"<Error>" + ex.Message.ToString() + @"</Error>");
                strErrorMessageReply.Append(@"</Exception>");
                // FaultException is the WCF way to return an error to the client. It is built from
                // the text alone, so the original exception is not attached and the client sees
                // only this fragment.
                throw new FaultException(strErrorMessageReply.ToString());
            }

            // Reached only when the procedure call returns without throwing. If the call did not
            // run, the method has already left through the fault above.
            return dsReply;
        }
    }
}
