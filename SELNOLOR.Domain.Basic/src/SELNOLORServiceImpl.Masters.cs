/*
 * Exposes master-data lookups, role privileges, currency lookup, fund allocation updates and hotel
 * booking queries as service operations. Each makes a single stored-procedure call through
 * SqlHelper.ExecuteDataset, on a new SqlConnection built from strConnectionString. Methods that
 * take XML parse the request, pick the first child element with a given name under a wrapper
 * element, parse that element again as its own document, and pass its text as a parameter value.
 * Failures are wrapped as an <Exception><Error>message</Error></Exception> string and thrown as a
 * FaultException, except in GetCurrencyCode, which returns that string. No state besides the
 * connection string is shared, so the methods can be called in any order.
 */
using System;
using System.Linq;
using System.Text;
using SELNOLOR.Interface.Basic;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.Data;
using System.Data.SqlClient;
using SELNOLOR.Domain.Basic.DAL;
using System.Xml.Linq;

namespace SELNOLOR.Domain.Basic
{
    public partial class SELNOLORServiceImpl: IB2BTMPService
    {
        /// <summary>
        /// Expects an XML request whose LocationDetails element holds DepartmentID, DesignationID,
        /// BusinessTypeID, GeographyID and CountryID children, and returns whatever B2B_GetState
        /// selects for them.
        /// </summary>
        public DataSet GetState(string xmlRequest)
        {
            StringBuilder error = new StringBuilder();
            DataSet ds = new DataSet();
            try
            {
                XDocument xdoc = XDocument.Parse(xmlRequest);
                // Each value is found by taking the first matching child among all LocationDetails
                // elements, serializing it, parsing it again, and reading the text of its first
                // same-named node. For example, <DepartmentID>3</DepartmentID> becomes
                // @DepartmentID = "3". The values are passed as strings, so SQL Server converts
                // them to the procedure's declared types. If any of the five children is missing,
                // First throws before the call and the request ends as a fault.
                ds = SqlHelper.ExecuteDataset(new SqlConnection(this.strConnectionString.ToString()), CommandType.StoredProcedure, "B2B_GetState", new SqlParameter("@DepartmentID", XDocument.Parse(xdoc.Descendants("LocationDetails").Elements("DepartmentID").First().ToString()).Descendants("DepartmentID").First().Value), new SqlParameter("@DesignationID", XDocument.Parse(xdoc.Descendants("LocationDetails").Elements("DesignationID").First().ToString()).Descendants("DesignationID").First().Value), new SqlParameter("@BusinessTypeID", XDocument.Parse(xdoc.Descendants("LocationDetails").Elements("BusinessTypeID").First().ToString()).Descendants("BusinessTypeID").First().Value), new SqlParameter("@GeographyID", XDocument.Parse(xdoc.Descendants("LocationDetails").Elements("GeographyID").First().ToString()).Descendants("GeographyID").First().Value), new SqlParameter("@CountryID", XDocument.Parse(xdoc.Descendants("LocationDetails").Elements("CountryID").First().ToString()).Descendants("CountryID").First().Value));
            }
            catch (Exception ex)
            {
                // The caller sees the fault reason as this small XML string. For a missing element
                // it reads "<Exception><Error>Sequence contains no elements</Error></Exception>".
                error.Append("<Exception>");
                error.Append("<Error>" + ex.Message.ToString() + "</Error>");
                error.Append("</Exception>");
                throw new FaultException(error.ToString());
            }
            return ds;
        }
        /// <summary>
        /// Same request shape as GetState, plus a StateID child under LocationDetails, and the
        /// values go to B2B_GetCity.
        /// </summary>
        public DataSet GetCity(string xmlRequest)
        {
            StringBuilder error = new StringBuilder();
            DataSet ds = new DataSet();
            try
            {
                XDocument xdoc = XDocument.Parse(xmlRequest);
                // All six children must be present. The values are extracted the same way as in
                // GetState and passed as strings.
                ds = SqlHelper.ExecuteDataset(new SqlConnection(this.strConnectionString.ToString()), CommandType.StoredProcedure, "B2B_GetCity", new SqlParameter("@DepartmentID", XDocument.Parse(xdoc.Descendants("LocationDetails").Elements("DepartmentID").First().ToString()).Descendants("DepartmentID").First().Value), new SqlParameter("@DesignationID", XDocument.Parse(xdoc.Descendants("LocationDetails").Elements("DesignationID").First().ToString()).Descendants("DesignationID").First().Value), new SqlParameter("@BusinessTypeID", XDocument.Parse(xdoc.Descendants("LocationDetails").Elements("BusinessTypeID").First().ToString()).Descendants("BusinessTypeID").First().Value), new SqlParameter("@GeographyID", XDocument.Parse(xdoc.Descendants("LocationDetails").Elements("GeographyID").First().ToString()).Descendants("GeographyID").First().Value), new SqlParameter("@CountryID", XDocument.Parse(xdoc.Descendants("LocationDetails").Elements("CountryID").First().ToString()).Descendants("CountryID").First().Value), new SqlParameter("@StateID", XDocument.Parse(xdoc.Descendants("LocationDetails").Elements("StateID").First().ToString()).Descendants("StateID").First().Value));
            }
            catch (Exception ex)
            {
                error.Append("<Exception>");
                error.Append("<Error>" + ex.Message.ToString() + "</Error>");
                error.Append("</Exception>");
                throw new FaultException(error.ToString());
            }
            return ds;
        }
        /// <summary>
        /// Takes no input and returns the result sets of B2B_GetDepartment unchanged.
        /// </summary>
        public DataSet GetDepartment()
        {
            StringBuilder error = new StringBuilder();
            DataSet ds = new DataSet();
            try
            {
                ds = SqlHelper.ExecuteDataset(new SqlConnection(this.strConnectionString.ToString()), CommandType.StoredProcedure, "B2B_GetDepartment");
            }
            catch (Exception ex)
            {
                error.Append("<Exception>");
                error.Append("<Error>" + ex.Message.ToString() + "</Error>");
                error.Append("</Exception>");
                throw new FaultException(error.ToString());
            }
            return ds;
        }
        /// <summary>
        /// Unlike the XML-based lookups, DepartmentID arrives as an int, so the parameter is typed
        /// as an integer rather than a string.
        /// </summary>
        public DataSet GetDesignation(int DepartmentID)
        {
            StringBuilder error = new StringBuilder();
            DataSet ds = new DataSet();
            try
            {
                ds = SqlHelper.ExecuteDataset(new SqlConnection(this.strConnectionString.ToString()), CommandType.StoredProcedure, "B2B_GetDesignation", new SqlParameter("@DepartmentID", DepartmentID));
            }
            catch (Exception ex)
            {
                error.Append("<Exception>");
                error.Append("<Error>" + ex.Message.ToString() + "</Error>");
                error.Append("</Exception>");
                throw new FaultException(error.ToString());
            }
            return ds;
        }
        /// <summary>
        /// The procedure called here is B2B_GetBussiness. Its result sets are returned as they come
        /// back.
        /// </summary>
        public DataSet GetBussinessType()
        {
            StringBuilder error = new StringBuilder();
            DataSet ds = new DataSet();
            try
            {
                ds = SqlHelper.ExecuteDataset(new SqlConnection(this.strConnectionString.ToString()), CommandType.StoredProcedure, "B2B_GetBussiness");
            }
            catch (Exception ex)
            {
                error.Append("<Exception>");
                error.Append("<Error>" + ex.Message.ToString() + "</Error>");
                error.Append("</Exception>");
                throw new FaultException(error.ToString());
            }
            return ds;
        }

        /// <summary>
        /// Reads seven IDs, from DepartmentID through CityID, from the UserDetails element. Returns
        /// the Status column of the first result table from B2B_CheckMultiUserAllowed as an int.
        /// </summary>
        public int CheckMultiUserAllowed(string xmlRequest)
        {
            StringBuilder error = new StringBuilder();
            int result = 0;
            try
            {
                XDocument xdoc = XDocument.Parse(xmlRequest);
                // Every ID is read from the first matching child among the UserDetails elements
                // and passed as a string. A missing child throws before the database is reached.
                DataSet ds = SqlHelper.ExecuteDataset(new SqlConnection(this.strConnectionString.ToString()), CommandType.StoredProcedure, "B2B_CheckMultiUserAllowed", new SqlParameter("@DepartmentID", XDocument.Parse(xdoc.Descendants("UserDetails").Elements("DepartmentID").First().ToString()).Descendants("DepartmentID").First().Value), new SqlParameter("@DesignationID", XDocument.Parse(xdoc.Descendants("UserDetails").Elements("DesignationID").First().ToString()).Descendants("DesignationID").First().Value), new SqlParameter("@BusinessTypeID", XDocument.Parse(xdoc.Descendants("UserDetails").Elements("BusinessTypeID").First().ToString()).Descendants("BusinessTypeID").First().Value), new SqlParameter("@GeographyID", XDocument.Parse(xdoc.Descendants("UserDetails").Elements("GeographyID").First().ToString()).Descendants("GeographyID").First().Value), new SqlParameter("@CountryID", XDocument.Parse(xdoc.Descendants("UserDetails").Elements("CountryID").First().ToString()).Descendants("CountryID").First().Value), new SqlParameter("@StateID", XDocument.Parse(xdoc.Descendants("UserDetails").Elements("StateID").First().ToString()).Descendants("StateID").First().Value), new SqlParameter("@CityID", XDocument.Parse(xdoc.Descendants("UserDetails").Elements("CityID").First().ToString()).Descendants("CityID").First().Value));
                // Each row overwrites result, so the last row wins. Rows with Status 1 then 0
                // yield 0, and no rows leave the initial 0. If the procedure returns no table at
                // all, Tables[0] throws and a fault is raised.
                foreach (DataRow dataRow in ds.Tables[0].Rows)
                {
                    // A NULL Status gives an empty string from DBNull.ToString, and
                    // Convert.ToInt32 rejects that with a FormatException. Non-numeric text fails
                    // the same way, and either case becomes a fault.
                    result = Convert.ToInt32(dataRow["Status"].ToString());
                }
            }
            catch (Exception ex)
            {
                error.Append("<Exception>");
                error.Append("<Error>" + ex.Message.ToString() + "</Error>");
                error.Append("</Exception>");
                throw new FaultException(error.ToString());
            }
            return result;
        }

        /// <summary>
        /// Looks up a currency code from the CountryCode child of the Currency element. Failures
        /// are returned rather than thrown, so the caller must tell a code apart from a string
        /// starting with "&lt;Exception&gt;".
        /// </summary>
        public string GetCurrencyCode(string xmlRequest)
        {
            StringBuilder error = new StringBuilder();
            string currencyCode = string.Empty;
            DataSet ds = new DataSet();
            try
            {
                XDocument requestDoc = XDocument.Parse(xmlRequest);
                ds = SqlHelper.ExecuteDataset(new SqlConnection(this.strConnectionString.ToString()), CommandType.StoredProcedure, "B2B_GetCurrencyCode", new SqlParameter("@CountryCode", XDocument.Parse(requestDoc.Descendants("Currency").Elements("CountryCode").First().ToString()).Descendants("CountryCode").First().Value));
                // As in CheckMultiUserAllowed, the last row's CurrencyCode is kept. An empty first
                // table returns string.Empty.
                foreach (DataRow dataRow in ds.Tables[0].Rows)
                {
                    currencyCode = dataRow["CurrencyCode"].ToString();
                }
            }
            catch (Exception ex)
            {
                error.Append("<Exception>");
                error.Append("<Error>" + ex.Message.ToString() + "</Error>");
                error.Append("</Exception>");
                // Here the error envelope is the method's return value, and the client receives no
                // fault.
                return error.ToString();
            }
            return currencyCode;
        }

        /// <summary>
        /// RoleId is passed to B2B_GetRolePrivilege as a string parameter, and the result sets come
        /// back unchanged.
        /// </summary>
        public DataSet GetRolePrivilege(string RoleId)
        {

            StringBuilder error = new StringBuilder();
            DataSet ds = new DataSet();
            try
            {
                ds = SqlHelper.ExecuteDataset(new SqlConnection(this.strConnectionString.ToString()), CommandType.StoredProcedure, "B2B_GetRolePrivilege", new SqlParameter("@RoleId", RoleId));
            }
            catch (Exception ex)
            {
                error.Append("<Exception>");
                error.Append("<Error>" + ex.Message.ToString() + "</Error>");
                error.Append("</Exception>");
                throw new FaultException(error.ToString());
            }
            return ds;
        }

        /// <summary>
        /// Same shape as GetRolePrivilege, but it calls B2B_GetRolePrivilegeNew, so the columns
        /// returned depend on that procedure.
        /// </summary>
        public DataSet GetRolePrivilegeNew(string RoleId)
        {

            StringBuilder error = new StringBuilder();
            DataSet ds = new DataSet();
            try
            {
                ds = SqlHelper.ExecuteDataset(new SqlConnection(this.strConnectionString.ToString()), CommandType.StoredProcedure, "B2B_GetRolePrivilegeNew", new SqlParameter("@RoleId", RoleId));
            }
            catch (Exception ex)
            {
                error.Append("<Exception>");
                error.Append("<Error>" + ex.Message.ToString() + "</Error>");
                error.Append("</Exception>");
                throw new FaultException(error.ToString());
            }
            return ds;
        }

        /// <summary>
        /// CountryID is passed as an integer parameter to B2B_GetCityFromCountry.
        /// </summary>
        public DataSet GetCityFromCountry(int CountryID)
        {
            StringBuilder error = new StringBuilder();
            DataSet ds = new DataSet();
            try
            {
                ds = SqlHelper.ExecuteDataset(new SqlConnection(this.strConnectionString.ToString()), CommandType.StoredProcedure, "B2B_GetCityFromCountry", new SqlParameter("@CountryID", CountryID));
            }
            catch (Exception ex)
            {
                error.Append("<Exception>");
                error.Append("<Error>" + ex.Message.ToString() + "</Error>");
                error.Append("</Exception>");
                throw new FaultException(error.ToString());
            }
            return ds;
        }

        public DataSet GetBranchFundAllocation(string AgencyID)
        {
            StringBuilder error = new StringBuilder();
            DataSet ds = new DataSet();
            try
            {
                ds = SqlHelper.ExecuteDataset(new SqlConnection(this.strConnectionString.ToString()), CommandType.StoredProcedure, "B2b_BranchList", new SqlParameter("@AgencyId", AgencyID));
            }
            catch (Exception ex)
            {
                error.Append("<Exception>");
                error.Append("<Error>" + ex.Message.ToString() + "</Error>");
                error.Append("</Exception>");
                throw new FaultException(error.ToString());
            }
            return ds;
        }

        /// <summary>
        /// Expects an UpdateFundAllocation element containing BalanceID, TXNType, Amount, UserID,
        /// Remarks, BranchId and AgencyId. Returns the result sets of B2b_UpdateFundAllocation.
        /// </summary>
        public DataSet UpdateFundAllocation(string xmlRequest)
        {
            StringBuilder error = new StringBuilder();
            DataSet ds = new DataSet();

            try
            {
                XDocument xdoc = XDocument.Parse(xmlRequest);

                // All seven elements are extracted before the connection is created. If any is
                // missing, First throws and the stored procedure is never executed. Element names
                // are case-sensitive, so "BranchID" would not match "BranchId".
                XDocument BalanceID = XDocument.Parse(xdoc.Descendants("UpdateFundAllocation").Elements("BalanceID").First().ToString());
                XDocument TXNType = XDocument.Parse(xdoc.Descendants("UpdateFundAllocation").Elements("TXNType").First().ToString());
                XDocument Amount = XDocument.Parse(xdoc.Descendants("UpdateFundAllocation").Elements("Amount").First().ToString());
                XDocument UserID = XDocument.Parse(xdoc.Descendants("UpdateFundAllocation").Elements("UserID").First().ToString());
                XDocument Remarks = XDocument.Parse(xdoc.Descendants("UpdateFundAllocation").Elements("Remarks").First().ToString());
                XDocument BranchId = XDocument.Parse(xdoc.Descendants("UpdateFundAllocation").Elements("BranchId").First().ToString());
                XDocument AgencyId = XDocument.Parse(xdoc.Descendants("UpdateFundAllocation").Elements("AgencyId").First().ToString());



                string conn = strConnectionString.ToString();

                // Every value, including Amount, is sent as a string, for example "1500.00". Any
                // conversion or validation is left to the procedure's parameter types.
                ds = SqlHelper.ExecuteDataset(new SqlConnection(conn.ToString()), CommandType.StoredProcedure, "B2b_UpdateFundAllocation"
                    , new SqlParameter("@BalanceID", BalanceID.Descendants("BalanceID").First().Value)
                    , new SqlParameter("@TXNType", TXNType.Descendants("TXNType").First().Value)
                    , new SqlParameter("@Amount", Amount.Descendants("Amount").First().Value)
                    , new SqlParameter("@UserID", UserID.Descendants("UserID").First().Value)
                    , new SqlParameter("@Remarks", Remarks.Descendants("Remarks").First().Value)
                    , new SqlParameter("@BranchId", BranchId.Descendants("BranchId").First().Value)
                    , new SqlParameter("@AgencyId", AgencyId.Descendants("AgencyId").First().Value)
                    );


            }
            catch (Exception ex)
            {
                error.Append("<Exception>");
                error.Append("<Error>" + ex.Message.ToString() + "</Error>");
                error.Append("</Exception>");
                throw new FaultException(error.ToString());
            }
            return ds;
        }
        /// <summary>
        /// Returns the rows of GetHTL_BookingDetails for one booking sequence number, taken from
        /// the HBK_BKINGSEQ child of HTL_BookingDetails.
        /// </summary>
        public DataSet GetHTL_BookingDetails(string xmlRequest)
        {
            StringBuilder error = new StringBuilder();
            DataSet ds = new DataSet();
            try
            {
                XDocument xdoc = XDocument.Parse(xmlRequest);
                // Int32.Parse runs before the call, so a value like "abc" raises a FormatException
                // and "3000000000" raises an OverflowException. Either one reaches the caller as a
                // fault. Surrounding whitespace, as in " 42 ", is accepted and gives 42.
                ds = SqlHelper.ExecuteDataset(new SqlConnection(this.strConnectionString.ToString()), CommandType.StoredProcedure, "GetHTL_BookingDetails", new SqlParameter("@HBK_BKINGSEQ", Int32.Parse(XDocument.Parse(xdoc.Descendants("HTL_BookingDetails").Elements("HBK_BKINGSEQ").First().ToString()).Descendants("HBK_BKINGSEQ").First().Value.ToString())));
            }
            catch (Exception ex)
            {
                error.Append("<Exception>");
                error.Append("<Error>" + ex.Message.ToString() + "</Error>");
                error.Append("</Exception>");
                throw new FaultException(error.ToString());
            }
            return ds;
        }
        /// <summary>
        /// Reads CancellationAlertBuffer and Type from the first HTL_BookingDetails element and
        /// passes them to Htl_Usp_GetHoldBookingsCancellationData.
        /// </summary>
        public DataSet GetHoldBookingsCancellationData(string xmlRequest)
        {
            StringBuilder error = new StringBuilder();
            DataSet ds = new DataSet();
            try
            {
                // Only the first HTL_BookingDetails element is kept. Because the lookups below use
                // Descendants, CancellationAlertBuffer and Type may sit at any depth inside it,
                // not just as direct children.
                XDocument HoldDet = XDocument.Parse(XDocument.Parse(xmlRequest).Descendants("HTL_BookingDetails").First().ToString());

                // CancellationAlertBuffer must parse as an int, or the request faults before the
                // call. Type is passed through as text.
                ds = SqlHelper.ExecuteDataset(new SqlConnection(this.strConnectionString.ToString()), CommandType.StoredProcedure, "Htl_Usp_GetHoldBookingsCancellationData",
                    new SqlParameter("@CancellationAlertBuffer", Int32.Parse(HoldDet.Descendants("CancellationAlertBuffer").First().Value.ToString())),
                    new SqlParameter("@Type", HoldDet.Descendants("Type").First().Value)
                    );
            }
            catch (Exception ex)
            {
                error.Append("<Exception>");
                error.Append("<Error>" + ex.Message.ToString() + "</Error>");
                error.Append("</Exception>");
                throw new FaultException(error.ToString());
            }
            return ds;
        }

    }
}
