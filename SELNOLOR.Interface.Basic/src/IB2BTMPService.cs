/*
 * Declares the WCF service contract for a B2B back end, whose operation names cover balances and
 * funds, payment-gateway records, users and profiles, markups, cancellations, bookings, reports,
 * currency rates, suppliers and privileges. Each method carries OperationContract, so each is a
 * separate remote operation. The contract itself keeps no shared state and requires no call order.
 * Many operations take a single XML document as a string and return a string, an int, a DataTable
 * or a DataSet, so the request and result shapes are agreed outside the contract. Only
 * ManagePayment and CheckPayment take a typed object, the ManagePayment class.
 */
using System;
using System.Data;
using System.ServiceModel;

namespace SELNOLOR.Interface.Basic
{
    /// <summary>
    /// With no Name or Namespace set, WCF uses the interface name as the contract name along with
    /// its default namespace. Each operation's SOAP action is built from the contract and method
    /// names, so renaming the interface or a method breaks existing clients. WCF also rejects two
    /// operations with the same name, so an overload here would need its own Name on its
    /// OperationContract.
    /// </summary>
    [ServiceContract]
    public interface IB2BTMPService
    {
        /// <summary>
        /// Parameter names such as AGNCODE become element names in the request message, so renaming
        /// one changes the wire format even though C# callers still compile unchanged.
        /// </summary>
        [OperationContract]
        string DisplayMyBalance(string AGNCODE, string AGNNAME, string BRNCODE, string BRNNAME);

        /// <summary>
        /// The mode travels as free text beside the XML request, and nothing in the contract limits
        /// its values.
        /// </summary>
        [OperationContract]
        string MakeMyPayment(string xmlRequest, string strMode);

        [OperationContract]
        int UpdateBookingStatus(string BRN, string Remark);

        /// <summary>
        /// These three payment-gateway operations share one shape, an XML string in and an int out;
        /// what the int encodes is not described by the contract.
        /// </summary>
        [OperationContract]
        int InsertPGTransaction(string xmlRequest);

        [OperationContract]
        int UpdateFailedPGTransaction(string xmlRequest);

        [OperationContract]
        int UpdateSuccessPGTransaction(string xmlRequest);

        [OperationContract]
        string GetTMIDbyBRN(string BRN, string Service);

        /// <summary>
        /// The XML document arrives as a plain string, so its structure is not in the service
        /// metadata and WCF does not validate it. Under the default binding reader quotas, a string
        /// longer than 8192 characters is rejected unless the configuration raises
        /// MaxStringContentLength.
        /// </summary>
        [OperationContract]
        string GetLoginDetails(string xmlRequest);

        /// <summary>
        /// All eight values, including the balances, cycle days and update date, cross the wire as
        /// strings, so number and date formats are an agreement between client and implementation.
        /// </summary>
        [OperationContract]
        string UpdateAgencyBranchBalance(string AGNCODE, string BRNCODE, string AGNCUR, string AVLBLNC, string CRDBLNC, string ABB_CYCDAYS, string STATUS, string UPDATEDATE);

        /// <summary>
        /// AgencyBranchFundUpdate below has the identical parameter list, so the two are told apart
        /// only by their operation names.
        /// </summary>
        [OperationContract]
        string AgencyBranchFundAllocation(string AgencyId, string AgencyName, string BranchId, string BranchName, string Amount);

        [OperationContract]
        string AgencyBranchFundUpdate(string AgencyId, string AgencyName, string BranchId, string BranchName, string Amount);


        [OperationContract]
        int IsBalanceEnabledBranch(string BranchCode);

        [OperationContract]
        string StoreLoginDetails(string xmlRequest);


        [OperationContract]
        string GetForgotPassword(string xmlRequest);

        /// <summary>
        /// A DataTable returned over WCF must have a non-empty TableName, or serialization fails
        /// when the reply is written; this applies to every DataTable-returning operation in this
        /// contract.
        /// </summary>
        [OperationContract]
        DataTable GetCountryMaster(string xmlRequest);

        /// <summary>
        /// Takes no input and returns the currency list as one string, whereas
        /// GetCurrencyMasterDetails returns a DataSet.
        /// </summary>
        [OperationContract]
        string GetCurrencyMaster();


        [OperationContract]
        DataTable GetBranchDetails_Insert(string xmlRequest);

        [OperationContract]
        DataTable GetBranchDetailsByAgencyID(string xmlRequest);

        [OperationContract]
        DataTable GetBranchManagerDetailsByBranchID(string xmlRequest);

        [OperationContract]
        DataTable GetBranchSupervisorDetailsByBranchManagerID(string xmlRequest);

        [OperationContract]
        DataTable B2B_CheckEmailID(string xmlRequest);

        [OperationContract]
        string InsertUserDetails(string xmlRequest);


        [OperationContract]
        DataTable GetProfileDetails(string xmlRequest);

        [OperationContract]
        string UpdateProfileDetails(string xmlRequest);

        [OperationContract]
        string InsertAgencyDetails(string xmlRequest);

        [OperationContract]
        string UpdateAgencyDetails(string xmlRequest);

        [OperationContract]
        DataTable GetAgencyDetails(string xmlRequest);

        [OperationContract]
        DataTable GetAgencyAdminDetails(string xmlRequest);

        [OperationContract]
        string InsertBranch(string xmlRequest);

        [OperationContract]
        string UpdateBranchDetails(string xmlRequest);

        [OperationContract]
        DataTable GetBranchDetails(string xmlRequest);

        [OperationContract]
        DataTable GetBranchManagerDetails(string xmlRequest);

        [OperationContract]
        DataTable GetBranchSupervisorDetails(string xmlRequest);

        [OperationContract]
        DataTable GetBranchUserDetails(string xmlRequest);

        [OperationContract]
        string InsertMarkupDetails(string xmlRequest);

        [OperationContract]
        string InsertContractDetails(string xmlRequest);

        [OperationContract]
        string GetCancellationDetailsForUpdate(string xmlRequest);

        [OperationContract]
        string InsertCancellationDetails(string xmlRequest);

        [OperationContract]
        string UpdateCancellationDetails(string xmlRequest);

        [OperationContract]
        string UpdateCancellationDetailsForHB(string xmlRequest);

        /// <summary>
        /// A DataSet reply is serialized as XML with its schema embedded, which .NET clients can
        /// rebuild directly while other clients must parse the schema and data themselves.
        /// </summary>
        [OperationContract]
        DataSet GetBookingDetailsForCancellation(string xmlRequest);

        [OperationContract]
        string UpdateCancellationNumber(string xmlRequest);

        [OperationContract]
        string InsertAffiliateDeposit(string xmlRequest);

        [OperationContract]
        string AffiliateTransectionStatus(string xmlRequest);

        /// <summary>
        /// This operation and GetAffiliateDepositReport take a single key string rather than an XML
        /// document.
        /// </summary>
        [OperationContract]
        DataSet GetAffiliateDepositDetails(string DEPOSITSEQ);

        [OperationContract]
        DataSet GetAffiliateDepositReport(string AgencyCode);


        [OperationContract]
        DataSet InsertHotelRoomDetails(string xmlRequest);

        [OperationContract]
        DataSet GetAgencyandBranchDetails(string AgencyID);

        [OperationContract]
        DataSet InsertHotelBookingDetails(string xmlRequest);

        [OperationContract]
        DataSet GetHotelBookingDetails(string xmlRequest);

        [OperationContract]
        DataSet GetHotelBookingDetailsForAgency(string xmlRequest);

        [OperationContract]
        string UpdateHotelRoomDetails(string xmlRequest);

        [OperationContract]
        string UpdateHotelRoomCancellationDetails(string xmlRequest);

        [OperationContract]
        string UpdateHotelRoomDetailsForExpedia(string xmlRequest);

        [OperationContract]
        string CurrencyConvertion(string xmlRequest);

        [OperationContract]
        DataSet GetCurrencyMasterDetails();


        [OperationContract]
        string InsertQuotation(string xmlRequest);

        [OperationContract]
        DataSet GetAdminReport(string xmlRequest);

        [OperationContract]
        DataSet GetVendorReportDetails(string xmlRequest);

        [OperationContract]
        string InsertDepositAccountDetails(string xmlRequest);

        /// <summary>
        /// Takes no input and returns the identifier as a string; the contract does not say how it
        /// is formatted.
        /// </summary>
        [OperationContract]
        string GetMaxAgencyID();

        [OperationContract]
        string GetMaxBranchID();

        [OperationContract]
        int UpdateLowBalanceDetails(string xmlRequest);

        #region Update in basic settings page in agency on 27/10/16
        [OperationContract]
        int UpdateAgencyBasicSettings(string xmlRequest);

        [OperationContract]
        int UpdateBasicSettingsForBranch(string xmlRequest);

        #endregion

        #region [Agency branch mark up updation on 08/11/16]
        [OperationContract]
        string UpdateMarkupDetailsForBranch(string xmlRequest);
        #endregion

        /// <summary>
        /// Amount is passed as text here and in AgencyBalanceCheck, while CheckMyBalance takes
        /// decimal amounts, so callers must match each signature.
        /// </summary>
        [OperationContract]
        string CheckBalance(string AgencyID, string Amount);

        #region LowBalnce Update in basic settings page in agency on 09/23/17
        [OperationContract]
        int UpdateLowBalanceDetailsforbranch(string xmlRequest);
        #endregion

        [OperationContract]
        string AgencyBalanceCheck(string AgencyID, string Amount);

        #region flight booking
        [OperationContract]
        DataSet GetRolePrivilege(string RoleId);
        #endregion

        [OperationContract]
        DataSet GetRolePrivilegeNew(string RoleId);


        /// <summary>
        /// The Meldavos flag is an int here, a bool in GetWeeklyDetails and a string in
        /// GetFLTReport_DashBoard, so each caller must supply the type its operation declares.
        /// </summary>
        [OperationContract]
        DataTable GetRoleAccess(int RoleID, int IsMeldavosUser);

        [OperationContract]
        DataSet GetCountry(string xmlRequest);

        [OperationContract]
        DataSet GetCountryByUserID(string xmlRequest);

        [OperationContract]
        DataSet GetState(string xmlRequest);

        [OperationContract]
        DataSet GetCity(string xmlRequest);

        [OperationContract]
        DataSet GetDepartment();

        /// <summary>
        /// Ids here and in the other Int32 lookups are typed, so WCF rejects a non-numeric value
        /// during deserialization, before the implementation runs.
        /// </summary>
        [OperationContract]
        DataSet GetDesignation(Int32 DepartmentID);

        [OperationContract]
        DataSet GetBussinessType();

        [OperationContract]
        DataSet GetAgency(Int32 UserID);

        [OperationContract]
        DataSet GetAgencyBalance(Int32 AgencyID);

        [OperationContract]
        DataSet GetBranchBalanceNew(Int32 BranchID);

        [OperationContract]
        DataSet GetAgencyBranch(Int32 AgencyID, Int32 RoleID, Int32 UserID);

        [OperationContract]
        DataSet GetBranchSupervisor(Int32 AgencyID, Int32 BranchID, string opt);

        /// <summary>
        /// The filters, including the date range, are eight separate strings whose names and order
        /// form the message, so adding or reordering them changes the contract.
        /// </summary>
        [OperationContract]
        DataSet GetAffiliateTransactionReport(string AGNCODE, string DPID, string OrderId, string AgencyName, string PGStatus, string ApprovalStatus, string FrmDate, string ToDate);

        [OperationContract]
        int CheckMultiUserAllowed(string xmlRequest);

        //Currency Conversion By Hotel Currency Code
        [OperationContract]
        string GetCurrencyCode(string xmlRequest);

        [OperationContract]
        DataSet GetBranchFundAllocation(string AgencyID);

        [OperationContract]
        DataSet UpdateFundAllocation(string xmlRequest);

        [OperationContract]
        DataSet GetHTL_BookingDetails(string xmlRequest);

        [OperationContract]
        DataSet GetHoldBookingsCancellationData(string xmlRequest);

        [OperationContract]
        DataSet GetCityFromCountry(int Country);

        [OperationContract]
        string InsertClickEventLog(string xmlRequest);

        [OperationContract]
        string InsertEmailDetails(string xmlRequest);

        [OperationContract]
        string UpdateHTL_RoomDetails(string xmlRequest);

        [OperationContract]
        string UpdateHTL_RoomDetailsForExpedia(string xmlRequest);

        [OperationContract]
        DataSet GetSalesManagers(string CountryId, string StateId, string CityId);

        /// <summary>
        /// The target URL, user name and password are ordinary message parameters, so their
        /// protection in transit depends entirely on the binding's security settings.
        /// </summary>
        [OperationContract]
        string CallEBoss(string EBossXML, string strURL, string TblName, string ID, string Username, string Password);

        [OperationContract]
        DataSet GetSalesManagerDetails(int SalesManagerId);
        [OperationContract]
        string UpdateMarkupDetails(string xmlRequest);


        [OperationContract]
        string GetBranchBalance(int BranchID);

        /// <summary>
        /// Both duplicate checks answer with a bool; BranchNameDuplicateCheck also takes the agency
        /// id as a second string.
        /// </summary>
        [OperationContract]
        bool AgencyNameDuplicateCheck(string AgencyName);
        [OperationContract]
        bool BranchNameDuplicateCheck(string BranchName, string AgencyId);
        [OperationContract]
        string MakePayment(string xmlRequest);

        [OperationContract]
        int UpdatePayment(string xmlRequest);

        [OperationContract]
        DataTable GetFLTReport_DashBoard(string AgencyId, string Status, string BranchID, string UserId, string IsMeldavoUser);

        [OperationContract]
        DataSet GetWeeklyDetails(string AgencyId, bool IsMeldavoUser, int UserId, string BranchID);

        [OperationContract]
        DataTable GetMeldavosUserDetails(string xmlRequest);
        [OperationContract]
        DataSet GetPaymentDetails(string xmlRequest);

        [OperationContract]
        string InsertRefundLog(string xmlRequest);

        [OperationContract]
        string ChangeStatusHTLToCancel(string xmlRequest);

        [OperationContract]
        string InsertPaymentLog(string xmlRequest);

        [OperationContract]
        DataSet GetSupportReport(string xmlRequest);

        #region Currency Conversion
        [OperationContract]
        string InsertROEMaster(string xmlRequest);
        [OperationContract]
        string UpdateROEMaster(string xmlRequest);
        [OperationContract]
        string GetROEMaster(string xmlRequest);
        #endregion
        #region Added on 15-04-2018

        [OperationContract]
        string InsertPaymentInfo(string xmlRequest);
        #endregion

        #region Hotel Booking Report
        [OperationContract]
        DataTable GetHotelBookingCity();
        [OperationContract]
        DataSet GetHotelBookingReport(string xmlRequest);
        [OperationContract]
        DataSet GetHotelBookingReportHotels(string xmlRequest);
        #endregion
        #region Supplier Report
        [OperationContract]
        DataSet GetAccountsReport(string xmlRequest);
        #endregion

        #region  [Insert B2B user Login Log]
        [OperationContract]
        string InsertUserLog(string xmlRequest);
        #endregion

        #region [GetAgentBalance]
        [OperationContract]
        DataTable GetAgentBalance(string AgencyCode, string BranchCode);
        #endregion
        #region [UpdatePGId,PGStatus after XMLRequest has generated]
        [OperationContract]
        string UpdateHTL_RoomDetailsForPG(string xmlRequest);
        #endregion

        [OperationContract]
        DataTable GetB2B_AccountBookMaster(string xmlRequest);

        #region [Update B2B Credit Balance by Deducting the lastUpdateUser amount]
        /// <summary>
        /// Every input here is typed, with three decimals and an int for the cycle days, and an int
        /// is returned; what that int signals is not part of the contract.
        /// </summary>
        [OperationContract]
        int CheckMyBalance(decimal DepositBalance, decimal AvailableCreditBalance, int PaymentCycleDays, decimal BookingAmount);
        #endregion

        [OperationContract]
        DataSet GetTransferBookingReport(string xmlRequest);

        #region Hotel and Air Supplier Reports
        [OperationContract]
        DataSet GetAirSupplerDetails(string xmlRequest);

        [OperationContract]
        DataSet GetHtlSupplerDetails(string xmlRequest);

        [OperationContract]
        DataSet GetPrivilegeDetails(string xmlRequest);

        [OperationContract]
        string ManageHtlSupplerDetails(string xmlRequest);

        [OperationContract]
        string ManageAirSupplerDetails(string xmlRequest);

        [OperationContract]
        string ManagePrivilegeDetails(string xmlRequest);

        [OperationContract]
        string InsertBankDeposit(string xmlRequest);
        #endregion

        #region Payment
        /// <summary>
        /// ManagePayment has no DataContract attribute, so WCF serializes all of its public
        /// read-write properties by name. Adding, renaming or removing a property therefore changes
        /// what clients send here and to CheckPayment.
        /// </summary>
        [OperationContract]
        string ManagePayment(ManagePayment managePayment);
        /// <summary>
        /// Takes the same payment object but returns a DataSet instead of a string.
        /// </summary>
        [OperationContract]
        DataSet CheckPayment(ManagePayment managePayment);
        #endregion
    }
}
