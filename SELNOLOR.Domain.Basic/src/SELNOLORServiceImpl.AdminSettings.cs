/*
 * Admin-side operations of the service class. Each one takes a single XML request string, pulls
 * named children out of a fixed wrapper element, and passes their text to SQL Server through
 * SqlHelper. Most go to stored procedures, but the branch settings use a parameterized UPDATE
 * statement. Every field is read the same way: the first matching child is serialized, re-parsed
 * as its own XDocument and its text read back, so a missing element makes First() throw. The
 * methods share only strConnectionString and need no call order. Failures surface three ways: the
 * report throws a FaultException, the two insert methods return an XML error string, and the two
 * settings updates let exceptions reach the caller unchanged.
 */
using SELNOLOR.Interface.Basic;
using System.ServiceModel.Activation;
using System.ServiceModel;
using System;
using System.Xml.Linq;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using SELNOLOR.Domain.Basic.DAL;

namespace SELNOLOR.Domain.Basic
{
    public partial class SELNOLORServiceImpl : IB2BTMPService
    {

        /// <summary>
        /// admin manages
        /// </summary>
        #region "Admin Report"
        //get AdminReport details
        public DataSet GetAdminReport(string xmlRequest)
        {
            // The builder is only used to assemble the fault text in the catch block.
            StringBuilder strb = new StringBuilder();
            DataSet dsResult = new DataSet();
            try
            {
                // The request must contain an AdminReport element with FromDate, ToDate, AgencyID,
                // BranchID, UserID and Status children. Any missing child makes First() throw
                // InvalidOperationException, which the catch turns into a fault.
                XDocument xdoc = XDocument.Parse(xmlRequest);
                XDocument FromDate = XDocument.Parse(xdoc.Descendants("AdminReport").Elements("FromDate").First().ToString());
                XDocument ToDate = XDocument.Parse(xdoc.Descendants("AdminReport").Elements("ToDate").First().ToString());
                XDocument AgencyID = XDocument.Parse(xdoc.Descendants("AdminReport").Elements("AgencyID").First().ToString());
                XDocument BranchID = XDocument.Parse(xdoc.Descendants("AdminReport").Elements("BranchID").First().ToString());
                XDocument UserID = XDocument.Parse(xdoc.Descendants("AdminReport").Elements("UserID").First().ToString());
                XDocument Status = XDocument.Parse(xdoc.Descendants("AdminReport").Elements("Status").First().ToString());
                // DateTime.Parse follows the host's current culture, so the day and month order of
                // FromDate and ToDate depends on where the service runs. UserID must be an integer
                // string, and an empty or non-numeric one throws FormatException. BranchID,
                // AgencyID and Status go through as raw strings for the procedure to interpret.
                dsResult = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure,
                    "B2B_HotelBookingReport",
                    new SqlParameter("@FromDate", DateTime.Parse(FromDate.Descendants("FromDate").First().Value)),
                    new SqlParameter("@ToDate", DateTime.Parse(ToDate.Descendants("ToDate").First().Value)),
                    new SqlParameter("@BranchID", BranchID.Descendants("BranchID").First().Value),
                    new SqlParameter("@UserID", int.Parse(UserID.Descendants("UserID").First().Value)),
                    new SqlParameter("@AgencyID", AgencyID.Descendants("AgencyID").First().Value),
                    new SqlParameter("@Status", Status.Descendants("Status").First().Value));
            }
            catch (Exception ex)
            {
                // The exception message is wrapped in Exception and Error elements and sent as the
                // FaultException reason. The caller therefore receives a SOAP fault rather than an
                // empty DataSet.
                strb.Append("<Exception>");
                strb.Append("<Error>" + ex.Message.ToString() + "</Error>");
                strb.Append("</Exception>");
                throw new FaultException(strb.ToString());
            }
            // This line is reached only when the procedure call succeeded, so the result is
            // whatever ExecuteDataset returned, not the empty DataSet created at the start.
            return dsResult;
        }



        public string InsertDepositAccountDetails(string xmlRequest)
        {
            StringBuilder strb = new StringBuilder();
            DataTable DT = new DataTable();
            try
            {
                // The request must contain a DepositAccountDetails element with eighteen children.
                // A missing one throws before any database work is done, and the catch then
                // returns an error string instead of throwing.
                XDocument xdoc = XDocument.Parse(xmlRequest);
                XDocument AgencyID = XDocument.Parse(xdoc.Descendants("DepositAccountDetails").Elements("AgencyID").First().ToString());
                XDocument AgencyCode = XDocument.Parse(xdoc.Descendants("DepositAccountDetails").Elements("AgencyCode").First().ToString());
                XDocument BranchID = XDocument.Parse(xdoc.Descendants("DepositAccountDetails").Elements("BranchID").First().ToString());
                XDocument BranchCode = XDocument.Parse(xdoc.Descendants("DepositAccountDetails").Elements("BranchCode").First().ToString());
                XDocument DepositType = XDocument.Parse(xdoc.Descendants("DepositAccountDetails").Elements("DepositType").First().ToString());
                XDocument Currency = XDocument.Parse(xdoc.Descendants("DepositAccountDetails").Elements("Currency").First().ToString());
                XDocument TransactionID = XDocument.Parse(xdoc.Descendants("DepositAccountDetails").Elements("TransactionID").First().ToString());
                XDocument TransactionDate = XDocument.Parse(xdoc.Descendants("DepositAccountDetails").Elements("TransactionDate").First().ToString());
                XDocument AccountNumber = XDocument.Parse(xdoc.Descendants("DepositAccountDetails").Elements("AccountNumber").First().ToString());
                XDocument DepositedTo = XDocument.Parse(xdoc.Descendants("DepositAccountDetails").Elements("DepositedTo").First().ToString());
                XDocument BankName = XDocument.Parse(xdoc.Descendants("DepositAccountDetails").Elements("BankName").First().ToString());
                XDocument BranchName = XDocument.Parse(xdoc.Descendants("DepositAccountDetails").Elements("BranchName").First().ToString());
                XDocument ChequeNumber = XDocument.Parse(xdoc.Descendants("DepositAccountDetails").Elements("ChequeNumber").First().ToString());
                XDocument ChequeDate = XDocument.Parse(xdoc.Descendants("DepositAccountDetails").Elements("ChequeDate").First().ToString());
                XDocument DepositedAmount = XDocument.Parse(xdoc.Descendants("DepositAccountDetails").Elements("DepositedAmount").First().ToString());
                XDocument MobileNumber = XDocument.Parse(xdoc.Descendants("DepositAccountDetails").Elements("MobileNumber").First().ToString());
                XDocument CreatedBy = XDocument.Parse(xdoc.Descendants("DepositAccountDetails").Elements("CreatedBy").First().ToString());
                XDocument Remarks = XDocument.Parse(xdoc.Descendants("DepositAccountDetails").Elements("Remarks").First().ToString());


                string conn = strConnectionString.ToString();
                string _AgencyID = AgencyID.Descendants("AgencyID").First().Value;
                string _AgencyCode = AgencyCode.Descendants("AgencyCode").First().Value;
                string _BranchID = BranchID.Descendants("BranchID").First().Value;
                string _BranchCode = BranchCode.Descendants("BranchCode").First().Value;
                // DepositType is the only value converted here, and Convert.ToInt32 throws
                // FormatException on text such as an empty string. The dates, cheque number and
                // amount stay strings, so any conversion happens in SQL Server when the procedure
                // binds them.
                Int32 _DepositType = Convert.ToInt32(DepositType.Descendants("DepositType").First().Value);
                string _Currency = Currency.Descendants("Currency").First().Value;
                string _TransactionID = TransactionID.Descendants("TransactionID").First().Value;
                string _TransactionDate = TransactionDate.Descendants("TransactionDate").First().Value;
                string _AccountNumber = AccountNumber.Descendants("AccountNumber").First().Value;
                string _DepositedTo = DepositedTo.Descendants("DepositedTo").First().Value;
                string _BankName = BankName.Descendants("BankName").First().Value;
                string _BranchName = BranchName.Descendants("BranchName").First().Value;
                string _ChequeNumber = ChequeNumber.Descendants("ChequeNumber").First().Value;
                string _ChequeDate = ChequeDate.Descendants("ChequeDate").First().Value;
                string _DepositedAmount = DepositedAmount.Descendants("DepositedAmount").First().Value;
                string _MobileNumber = MobileNumber.Descendants("MobileNumber").First().Value;
                string _CreatedBy = CreatedBy.Descendants("CreatedBy").First().Value;
                string _Remarks = Remarks.Descendants("Remarks").First().Value;

                SqlConnection SQLCon = new SqlConnection(conn.ToString());
                // Order matters in this array. @id must stay at index 18 because the lines below
                // reach it by position, so inserting a parameter ahead of it means updating both
                // index uses.
                SqlParameter[] PARAMS = new SqlParameter[]
                {
                    new SqlParameter("@AgencyID",_AgencyID),
                    new SqlParameter("@AgencyCode",_AgencyCode),
                    new SqlParameter("@BranchID",_BranchID),
                    new SqlParameter("@BranchCode",_BranchCode),
                    new SqlParameter("@DepositType",_DepositType),
                    new SqlParameter("@Currency",_Currency),
                    new SqlParameter("@TransactionID",_TransactionID),
                    new SqlParameter("@TransactionDate",_TransactionDate),
                    new SqlParameter("@AccountNumber",_AccountNumber),
                    new SqlParameter("@DepositedTo",_DepositedTo),
                    new SqlParameter("@BankName",_BankName),
                    new SqlParameter("@BranchName",_BranchName),
                    new SqlParameter("@ChequeNumber",_ChequeNumber),
                    new SqlParameter("@ChequeDate",_ChequeDate),
                    new SqlParameter("@DepositedAmount",_DepositedAmount),
                    new SqlParameter("@MobileNumber",_MobileNumber),
                    new SqlParameter("@CreatedBy",_CreatedBy),
                    new SqlParameter("@Remarks",_Remarks),
                    new SqlParameter("@id", SqlDbType.NVarChar, 10)
                };
                // Marking @id as output lets the procedure hand back the new record's identifier.
                // The declared NVarChar size of 10 bounds the value that can come back.
                PARAMS[18].Direction = ParameterDirection.Output;
                int Result = SqlHelper.ExecuteNonQuery(SQLCon, CommandType.StoredProcedure, "B2B_InsertDepositAccountDetails", PARAMS);
                strb.Append("<InsertDepositAccountDetails>");
                // ExecuteNonQuery returns -1 when no row count is reported, as happens when the
                // procedure runs with SET NOCOUNT ON. Only that value is treated as success here.
                // For example, a procedure that reports 1 affected row would produce the
                // "Submitted Failed" status.
                if (Convert.ToString(Result) == "-1")
                {
                    strb.Append("<Status>Submitted Successfully</Status>");
                    // The output id is read only on the success branch, after the command has run
                    // and the output parameter has been filled.
                    strb.Append("<ID>" + System.Convert.ToString(PARAMS[18].Value) + "</ID>");
                }
                else
                {
                    strb.Append("<Status>Submitted Failed</Status>");
                }
                strb.Append("</InsertDepositAccountDetails>");
            }
            catch (Exception ex)
            {
                // Errors come back inside the returned string rather than as an exception. Callers
                // must look for an Exception element to tell a failure apart from a Status reply.
                strb.Append("<Exception>");
                strb.Append("<Error>" + ex.Message.ToString() + "</Error>");
                strb.Append("</Exception>");
            }

            return strb.ToString();
        }

        #endregion

        //update logo on voucher and eticket for agency
        //and also update search result rate and set enable markup/set markup

        public int UpdateAgencyBasicSettings(string xmlRequest)
        {
            XDocument xdoc = XDocument.Parse(xmlRequest);
            // Each flag becomes 1 only when the element text, lower-cased, equals "true". For
            // example, "True" or "TRUE" gives 1, while "1", "yes" or an empty element all give 0.
            // A missing element still throws from First().
            var _RequestTimeFlag = xdoc.Descendants("AgencyMaster").Elements("RequestTimeFlag").First().Value.ToString().ToLower() == "true" ? 1 : 0;
            var _IsEnableUserMarkup = xdoc.Descendants("AgencyMaster").Elements("IsEnableUserMarkup").First().Value.ToString().ToLower() == "true" ? 1 : 0;
            var _IsShowUserMarkup = xdoc.Descendants("AgencyMaster").Elements("IsShowUserMarkup").First().Value.ToString().ToLower() == "true" ? 1 : 0;
            // XML names are case-sensitive, so the agency code must arrive in an upper-case
            // AGENCYCODE element, and the AirResultRate element feeds @SearchResultRate. Nothing
            // here catches exceptions, so parse and SQL errors reach the caller directly. The
            // return value is the row count the procedure reports, which is -1 if it suppresses
            // counts.
            return SqlHelper.ExecuteNonQuery(strConnectionString.ToString(), CommandType.StoredProcedure, "B2B_UpdateAgencyBasicSettings",
            new SqlParameter("@DisplayLogoOnVoucher", XDocument.Parse(xdoc.Descendants("AgencyMaster").Elements("LogoOnVoucher").First().ToString()).Descendants("LogoOnVoucher").First().Value),
            new SqlParameter("@DisplayLogoOnETicket", XDocument.Parse(xdoc.Descendants("AgencyMaster").Elements("LogoOnETicket").First().ToString()).Descendants("LogoOnETicket").First().Value),
            new SqlParameter("@SearchResultRate", XDocument.Parse(xdoc.Descendants("AgencyMaster").Elements("AirResultRate").First().ToString()).Descendants("AirResultRate").First().Value),
            new SqlParameter("@HotelPriceDisplay", XDocument.Parse(xdoc.Descendants("AgencyMaster").Elements("HotelPriceDisplay").First().ToString()).Descendants("HotelPriceDisplay").First().Value),
            new SqlParameter("@AgencyCode", XDocument.Parse(xdoc.Descendants("AgencyMaster").Elements("AGENCYCODE").First().ToString()).Descendants("AGENCYCODE").First().Value),
             new SqlParameter("@RequestTimeFlag", _RequestTimeFlag),
             new SqlParameter("@IsEnableUserMarkup", _IsEnableUserMarkup),
             new SqlParameter("@IsShowUserMarkup", _IsShowUserMarkup)
            );
        }

        //update logo on voucher and eticket for branch
        //and also update search result rate and hotel price display
        public int UpdateBasicSettingsForBranch(string xmlRequest)
        {
            // The request must contain a BranchMaster element with ETicket, Voucher, Air, Hotel
            // and BranchCode children. A missing child throws InvalidOperationException straight
            // to the caller, because this method has no catch.
            XDocument xdoc = XDocument.Parse(xmlRequest);
            XDocument ETicket = XDocument.Parse(xdoc.Descendants("BranchMaster").Elements("ETicket").First().ToString());
            XDocument Voucher = XDocument.Parse(xdoc.Descendants("BranchMaster").Elements("Voucher").First().ToString());
            XDocument Air = XDocument.Parse(xdoc.Descendants("BranchMaster").Elements("Air").First().ToString());
            XDocument Hotel = XDocument.Parse(xdoc.Descendants("BranchMaster").Elements("Hotel").First().ToString());
            XDocument BranchCode = XDocument.Parse(xdoc.Descendants("BranchMaster").Elements("BranchCode").First().ToString());
            string conn = strConnectionString.ToString();
            string _ETicket = ETicket.Descendants("ETicket").First().Value;
            string _Voucher = Voucher.Descendants("Voucher").First().Value;
            string _Air = Air.Descendants("Air").First().Value;
            string _Hotel = Hotel.Descendants("Hotel").First().Value;
            string _BranchCode = BranchCode.Descendants("BranchCode").First().Value;
            SqlConnection SQLCon = new SqlConnection(conn.ToString());
          // This is a parameterized text command: Air maps to SearchResultRate and Hotel to
          // HotelPriceDisplay. The returned count is the number of BranchMaster rows whose
          // BranchCode matched. So 0 means no branch has that code, and a value above 1 means
          // several rows share it.
          return  SqlHelper.ExecuteNonQuery(SQLCon, CommandType.Text, "UPDATE BranchMaster SET "
                   + "DisplayLogoOnVoucher=@Voucher, "
                   + "DisplayLogoOnETicket=@ETicket,"
                   + "SearchResultRate=@Air, "
                   + "HotelPriceDisplay=@Hotel "
                   + "WHERE BranchCode=@BranchCode",
                   new SqlParameter("@Voucher", _Voucher),
                   new SqlParameter("@ETicket", _ETicket),
                   new SqlParameter("@Air", _Air),
                   new SqlParameter("@Hotel", _Hotel),
                   new SqlParameter("@BranchCode", _BranchCode));
        }

        public string InsertMarkupDetails(string xmlRequest)
        {
            StringBuilder strb = new StringBuilder();
            try
            {
                XDocument xdoc = XDocument.Parse(xmlRequest);
                // All seven values, including MarkUpType and MarkupAmount, are passed as strings,
                // leaving type conversion to SQL Server. A missing child under InsertMarkupDetails
                // throws here and is caught below.
                int returnstatus = SqlHelper.ExecuteNonQuery(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "B2B_InsertMarkupDetails",
                   new SqlParameter("@AgencyCode", XDocument.Parse(xdoc.Descendants("InsertMarkupDetails").Elements("AgencyCode").First().ToString()).Descendants("AgencyCode").First().Value),
                   new SqlParameter("@ServiceType", XDocument.Parse(xdoc.Descendants("InsertMarkupDetails").Elements("ServiceType").First().ToString()).Descendants("ServiceType").First().Value),
                   new SqlParameter("@AirlineCode", XDocument.Parse(xdoc.Descendants("InsertMarkupDetails").Elements("AirlineCode").First().ToString()).Descendants("AirlineCode").First().Value),
                   new SqlParameter("@AirlineName", XDocument.Parse(xdoc.Descendants("InsertMarkupDetails").Elements("AirlineName").First().ToString()).Descendants("AirlineName").First().Value),
                   new SqlParameter("@MarkUpType", XDocument.Parse(xdoc.Descendants("InsertMarkupDetails").Elements("MarkUpType").First().ToString()).Descendants("MarkUpType").First().Value),
                   new SqlParameter("@MarkupAmount", XDocument.Parse(xdoc.Descendants("InsertMarkupDetails").Elements("MarkupAmount").First().ToString()).Descendants("MarkupAmount").First().Value),
                   new SqlParameter("@CreatedBy", XDocument.Parse(xdoc.Descendants("InsertMarkupDetails").Elements("CreatedBy").First().ToString()).Descendants("CreatedBy").First().Value));

                strb.Append("<InsertMarkupDetails>");
                // This uses the same -1 convention as the deposit insert: success means the
                // procedure reported no row count. The status text says "Updated" even though the
                // procedure called is the insert procedure.
                if (Convert.ToString(returnstatus) == "-1")
                {
                    strb.Append("<Status>Updated Successfully</Status>");
                }
                else
                {
                    strb.Append("<Status>Updated Failed</Status>");
                }
                strb.Append("</InsertMarkupDetails>");
            }
            catch (Exception ex)
            {
                // As with deposits, failures are returned inside the string in an Exception and
                // Error wrapper, so this method never throws to its caller.
                strb.Append("<Exception>");
                strb.Append("<Error>" + ex.Message.ToString() + "</Error>");
                strb.Append("</Exception>");
            }

            return strb.ToString();
        }
    }
}
