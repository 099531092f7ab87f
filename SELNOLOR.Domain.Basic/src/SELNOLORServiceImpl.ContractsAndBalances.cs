/*
 * Reads request values from XML strings or plain arguments, runs stored procedures (plus one
 * inline query) through SqlHelper, and reports the outcome to the caller. Each database call gets
 * a new SqlConnection built from the shared strConnectionString field, and no other state is
 * shared, so the methods can be called in any order. Write-style methods turn the affected-row
 * count from ExecuteNonQuery into a Status string inside a small XML reply. Lookup methods return
 * either one value wrapped in XML or the procedure's whole DataSet. On failure, most methods
 * return an Exception element or throw a FaultException carrying that same markup, while a few let
 * the exception escape unchanged.
 */
using System;
using System.Linq;
using System.Text;
using SELNOLOR.Interface.Basic;
using System.Data;
using System.Data.SqlClient;
using SELNOLOR.Domain.Basic.DAL;
using System.Xml.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;


namespace SELNOLOR.Domain.Basic
{
    public partial class SELNOLORServiceImpl : IB2BTMPService
    {
        /// <summary>
        /// Reads seven values from the InsertContractDetails element and passes them, all as
        /// strings, to B2B_InsertContractDetails. The reply is an InsertContractDetails element
        /// whose Status depends on the affected-row count, or an Exception element if any step
        /// throws.
        /// </summary>
        public string InsertContractDetails(string xmlRequest)
        {
            StringBuilder sbXml = new StringBuilder();
            try
            {
                var xmlDocRequest = System.Xml.Linq.XDocument.Parse(xmlRequest);
                // Each field is the first matching child of any InsertContractDetails element,
                // serialized and then parsed again as its own document. First() throws
                // InvalidOperationException when the element is absent, so all seven elements are
                // required, including OldContract and OldCheque.
                var xmlContractAgencyCode = System.Xml.Linq.XDocument.Parse(xmlDocRequest.Descendants("InsertContractDetails").Elements("AgencyCode").First().ToString());
                var xmlContract = System.Xml.Linq.XDocument.Parse(xmlDocRequest.Descendants("InsertContractDetails").Elements("Contract").First().ToString());
                var xmlCheque = System.Xml.Linq.XDocument.Parse(xmlDocRequest.Descendants("InsertContractDetails").Elements("Cheque").First().ToString());
                var xmlOldContract = System.Xml.Linq.XDocument.Parse(xmlDocRequest.Descendants("InsertContractDetails").Elements("OldContract").First().ToString());
                var xmlOldCheque = System.Xml.Linq.XDocument.Parse(xmlDocRequest.Descendants("InsertContractDetails").Elements("OldCheque").First().ToString());
                var xmlType = System.Xml.Linq.XDocument.Parse(xmlDocRequest.Descendants("InsertContractDetails").Elements("Type").First().ToString());
                var xmlCreatedBy = System.Xml.Linq.XDocument.Parse(xmlDocRequest.Descendants("InsertContractDetails").Elements("CreatedBy").First().ToString());


                string vConnectionString = strConnectionString.ToString();

                // Value joins all text inside the element. For example,
                // <AgencyCode>A1</AgencyCode> yields "A1", and that text is sent unchanged to the
                // procedure.
                string vAgencyCode = xmlContractAgencyCode.Descendants("AgencyCode").First().Value;
                string vContract = xmlContract.Descendants("Contract").First().Value;
                string vCheque = xmlCheque.Descendants("Cheque").First().Value;
                string vOldContract = xmlOldContract.Descendants("OldContract").First().Value;
                string vOldCheque = xmlOldCheque.Descendants("OldCheque").First().Value;
                string vCreatedBy = xmlCreatedBy.Descendants("CreatedBy").First().Value;
                string vType = xmlType.Descendants("Type").First().Value;

                // Every parameter is built from a string, so conversion to the procedure's
                // declared parameter types happens on the server. A value that cannot convert
                // makes this call throw, and control moves to the catch block.
                int result = SqlHelper.ExecuteNonQuery(new SqlConnection(vConnectionString.ToString()), CommandType.StoredProcedure, "B2B_InsertContractDetails",
                  new SqlParameter("@AgencyCode", vAgencyCode), 
                  new SqlParameter("@Contract", vContract),
                  new SqlParameter("@OldContractValue", vOldContract),
                  new SqlParameter("@OldChequeValue", vOldCheque),
                  new SqlParameter("@Type", vType),
                  new SqlParameter("@Cheque", vCheque),
                  new SqlParameter("@CreatedBy", vCreatedBy)

                  );

                sbXml.Append("<InsertContractDetails>");

                // result is the count returned by SqlHelper.ExecuteNonQuery, compared as text. For
                // example, 2 becomes "2", which matches and gives "Updated Successfully". A count
                // of 0, -1 or 3 gives "Updated Failed". Compare UpdateMarkupDetails below, which
                // accepts only -1.
                string strresult = Convert.ToString(result);

                if (strresult == "2" || strresult=="1")
                {
                    sbXml.Append("<Status>Updated Successfully</Status>");
                }
                else
                {
                    sbXml.Append("<Status>Updated Failed</Status>");
                }

                sbXml.Append("</InsertContractDetails>");
            }
            catch (Exception Ex)
            {
                // The reply's opening tag is appended only after the database call, so a failure
                // in parsing or in the call leaves sbXml empty at this point. The returned string
                // therefore holds just the Exception element with the message text.
                sbXml.Append("<Exception>");
                sbXml.Append("<Error>" + Ex.Message.ToString() + "</Error>");
                sbXml.Append("</Exception>");

                return sbXml.ToString();
            }
            return sbXml.ToString();

        }

        /// <summary>
        /// Reads seven values from the UpdateMarkupDetails element and passes them as strings to
        /// B2B_UpdateMarkupDetails. Any parse or database failure returns an Exception element
        /// instead of a status.
        /// </summary>
        public string UpdateMarkupDetails(string xmlRequest)
        {
            StringBuilder sbXml = new StringBuilder();
            try
            {
                var xmlDocRequest = System.Xml.Linq.XDocument.Parse(xmlRequest);
                var xmlAgencyCode = System.Xml.Linq.XDocument.Parse(xmlDocRequest.Descendants("UpdateMarkupDetails").Elements("AgencyCode").First().ToString());
                var xmlServiceType = System.Xml.Linq.XDocument.Parse(xmlDocRequest.Descendants("UpdateMarkupDetails").Elements("ServiceType").First().ToString());
                var xmlAirlineCode = System.Xml.Linq.XDocument.Parse(xmlDocRequest.Descendants("UpdateMarkupDetails").Elements("AirlineCode").First().ToString());
                var xmlAirlineName = System.Xml.Linq.XDocument.Parse(xmlDocRequest.Descendants("UpdateMarkupDetails").Elements("AirlineName").First().ToString());
                // XML names are case-sensitive, so the request must spell this element exactly
                // "MarkUpType", even though the amount element is spelled "MarkupAmount". With any
                // other spelling, First() throws.
                var xmlMarkupType = System.Xml.Linq.XDocument.Parse(xmlDocRequest.Descendants("UpdateMarkupDetails").Elements("MarkUpType").First().ToString());
                var xmlMarkupAmount = System.Xml.Linq.XDocument.Parse(xmlDocRequest.Descendants("UpdateMarkupDetails").Elements("MarkupAmount").First().ToString());
                var xmlModifiedBy = System.Xml.Linq.XDocument.Parse(xmlDocRequest.Descendants("UpdateMarkupDetails").Elements("ModifiedBy").First().ToString());

                string vConnectionString = strConnectionString.ToString();
                string vAgencyCode = xmlAgencyCode.Descendants("AgencyCode").First().Value;
                string vServiceType = xmlServiceType.Descendants("ServiceType").First().Value;
                string vAirlineCode = xmlAirlineCode.Descendants("AirlineCode").First().Value;
                string vAirlineName = xmlAirlineName.Descendants("AirlineName").First().Value;
                string vMarkupType = xmlMarkupType.Descendants("MarkUpType").First().Value;
                string vMarkupAmount = xmlMarkupAmount.Descendants("MarkupAmount").First().Value;
                string vModifiedBy = xmlModifiedBy.Descendants("ModifiedBy").First().Value;

                int result = SqlHelper.ExecuteNonQuery(new SqlConnection(vConnectionString.ToString()), CommandType.StoredProcedure, "B2B_UpdateMarkupDetails",
                    new SqlParameter("@AgencyCode", vAgencyCode), 
                    new SqlParameter("@ServiceType", vServiceType),
                    new SqlParameter("@AirlineCode", vAirlineCode),
                    new SqlParameter("@AirlineName", vAirlineName),
                    new SqlParameter("@MarkUpType",vMarkupType),
                    new SqlParameter("@MarkupAmount", vMarkupAmount),
                    new SqlParameter("@ModifiedBy", vModifiedBy)

                    );

                // The reply root is InsertMarkupDetails, not UpdateMarkupDetails, so callers must
                // look for that name.
                sbXml.Append("<InsertMarkupDetails>");

                // Only a count of -1 counts as success here. For example, if the procedure reports
                // one affected row, "1" does not equal "-1" and the reply says "Updated Failed".
                // This is the reverse of the rule in InsertContractDetails.
                if (Convert.ToString(result) == "-1")
                {
                    sbXml.Append("<Status>Updated Successfully</Status>");
                }
                else
                {
                    sbXml.Append("<Status>Updated Failed</Status>");
                }

                sbXml.Append("</InsertMarkupDetails>");
            }
            catch (Exception ex)
            {
                sbXml.Append("<Exception>");
                sbXml.Append("<Error>" + ex.Message.ToString() + "</Error>");
                sbXml.Append("</Exception>");
                return sbXml.ToString();

            }
            return sbXml.ToString();

        }

        /// <summary>
        /// Uses the same UpdateMarkupDetails root element as UpdateMarkupDetails, but reads a
        /// different set of four child elements. It sends them as branch-level parameters to a
        /// procedure named "B2b_UpdateMarkupDetails".
        /// </summary>
        public string UpdateMarkupDetailsForBranch(string xmlRequest)
        {
            StringBuilder sbXml = new StringBuilder();

            try
            {
                var xmlDocRequest = System.Xml.Linq.XDocument.Parse(xmlRequest);
                // Amount is sent as @BranchMarkUpValue and MarkUpPercentage as
                // @BranchMarkUpPercentage. The element names and parameter names do not match, so
                // the pairing is set only here.
                var xmlAmount = System.Xml.Linq.XDocument.Parse(xmlDocRequest.Descendants("UpdateMarkupDetails").Elements("Amount").First().ToString());
                var xmlMarkupPercentage = System.Xml.Linq.XDocument.Parse(xmlDocRequest.Descendants("UpdateMarkupDetails").Elements("MarkUpPercentage").First().ToString());
                var xmlBranchCode = System.Xml.Linq.XDocument.Parse(xmlDocRequest.Descendants("UpdateMarkupDetails").Elements("BranchCode").First().ToString());
                // Opt is passed through unchanged as @Opt. Its meaning is decided inside the
                // procedure.
                var xmlOpt = System.Xml.Linq.XDocument.Parse(xmlDocRequest.Descendants("UpdateMarkupDetails").Elements("Opt").First().ToString());



                string vConnectionString = strConnectionString.ToString();

                string vAmount = xmlAmount.Descendants("Amount").First().Value;
                string vMarkupPercentage = xmlMarkupPercentage.Descendants("MarkUpPercentage").First().Value;
                string vBranchCode = xmlBranchCode.Descendants("BranchCode").First().Value;
                string vOpt = xmlOpt.Descendants("Opt").First().Value;

                int result = SqlHelper.ExecuteNonQuery(new SqlConnection(vConnectionString.ToString()), CommandType.StoredProcedure, "B2b_UpdateMarkupDetails",
                    new SqlParameter("@BranchMarkUpPercentage", vMarkupPercentage),
                    new SqlParameter("@BranchMarkUpValue", vAmount),                    
                    new SqlParameter("@BranchCode", vBranchCode),                    
                    new SqlParameter("@Opt", vOpt)
                    );

              
                // As in UpdateMarkupDetails, only a count of -1 yields "Updated Successfully". The
                // reply root here is UpdateMarkupDetails.
                sbXml.Append("<UpdateMarkupDetails>");

                if (Convert.ToString(result) == "-1")
                {
                    sbXml.Append("<Status>Updated Successfully</Status>");
                }
                else
                {
                    sbXml.Append("<Status>Updated Failed</Status>");
                }

                sbXml.Append("</UpdateMarkupDetails>");
            }
            catch (Exception Ex)
            {
                sbXml.Append("<Exception>");
                sbXml.Append("<Error>" + Ex.Message.ToString() + "</Error>");
                sbXml.Append("</Exception>");

                return sbXml.ToString();
            }
            return sbXml.ToString();

        }

        /// <summary>
        /// Runs inline SQL text with no try block, so connection or query errors reach the caller
        /// unchanged. An aggregate with no GROUP BY returns exactly one row. On an empty
        /// BRANCHMASTER that row holds NULL, and DBNull's ToString gives an empty string, so the
        /// method returns "".
        /// </summary>
        public string GetMaxBranchID()
        {
            string  strBranchCode = "";
            DataSet ds = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString()), CommandType.Text,
              "SELECT MAX(BRANCHID) AS BranchCode FROM BRANCHMASTER"
             );



            // The loop keeps the last row it sees. With the single aggregate row, that row is the
            // result, for example "57" when the highest BRANCHID is 57.
            foreach (DataRow drw in ds.Tables[0].Rows)
            {
                strBranchCode = drw["BranchCode"].ToString();
            }
                 return strBranchCode;
        }

        public string CheckBalance(string AgencyID, string Amount)
        {

            StringBuilder sbXml = new StringBuilder();

            try
            {
                DataSet ds = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "B2B_BranchBalanceCheck",
                  new SqlParameter("@BranchID", Convert.ToInt32(AgencyID)),
                  new SqlParameter("@Amount", Convert.ToDecimal(Amount))
                 );


                DataTable dt = new DataTable();
                // The empty DataTable is replaced at once by the first result set. If the
                // procedure returns no result set, ds.Tables[0] throws, and the catch block
                // reports that.
                dt = ds.Tables[0];

                // Only a single-row result produces a reply. Zero or several rows leave sbXml
                // empty, so the caller receives an empty string. The Status element carries the
                // ReturnValue column as text, with no interpretation.
                if (dt.Rows.Count == 1)
                {
                    foreach (DataRow drw in dt.Rows)
                    {
                        sbXml.Append("<CheckBalance>");
                        sbXml.Append("<Status>" + drw["ReturnValue"].ToString() + "</Status>");
                        sbXml.Append("</CheckBalance>");
                    }
                }
            }
            catch (Exception Ex)
            {
                sbXml.Append("<Exception>");
                sbXml.Append("<Error>" + Ex.Message.ToString() + "</Error>");
                sbXml.Append("</Exception>");

                return sbXml.ToString();
            }
            return sbXml.ToString();

        }

        /// <summary>
        /// Reads four values from an AgencyMaster element and returns the raw count from
        /// ExecuteNonQuery. There is no try block, so malformed XML, a missing element or a
        /// database error propagates to the caller rather than becoming an XML reply.
        /// </summary>
        public int UpdateLowBalanceDetailsforbranch(string xmlRequest)
        {

            var xmlDocRequest = System.Xml.Linq.XDocument.Parse(xmlRequest);
            var xmlAgencyID = System.Xml.Linq.XDocument.Parse(xmlDocRequest.Descendants("AgencyMaster").Elements("AgencyID").First().ToString());
            var xmlLowBalanceAmount = System.Xml.Linq.XDocument.Parse(xmlDocRequest.Descendants("AgencyMaster").Elements("LowBalanceAmount").First().ToString());
            var xmlLowBalanceAlertTo = System.Xml.Linq.XDocument.Parse(xmlDocRequest.Descendants("AgencyMaster").Elements("LowBalanceAlertTo").First().ToString());
            var xmlModifiedBy = System.Xml.Linq.XDocument.Parse(xmlDocRequest.Descendants("AgencyMaster").Elements("ModifiedBy").First().ToString());

            string vAgencyID = xmlAgencyID.Descendants("AgencyID").First().Value;
            string vLowBalanceAmount = xmlLowBalanceAmount.Descendants("LowBalanceAmount").First().Value;
            string vLowBalanceAlertTo = xmlLowBalanceAlertTo.Descendants("LowBalanceAlertTo").First().Value;

            // The order of these reads does not matter. All values are gathered before the single
            // procedure call.
            string vConnectionString = strConnectionString.ToString();

            string vModifiedBy = xmlModifiedBy.Descendants("ModifiedBy").First().Value;


            int result = SqlHelper.ExecuteNonQuery(new SqlConnection(vConnectionString.ToString()), CommandType.StoredProcedure, "B2B_UpdateLowBalance",
              new SqlParameter("@AgencyID", vAgencyID),
              new SqlParameter("@LowBalanceAmount", vLowBalanceAmount),
              new SqlParameter("@LowBalanceAlertTo", vLowBalanceAlertTo),
              new SqlParameter("@ModifiedBy", vModifiedBy)
              );

            return result;

        }

        public string AgencyBalanceCheck(string AgencyID, string Amount)
        {

            StringBuilder sbXml = new StringBuilder();

            try
            {
                DataSet ds = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "B2B_AgencyBalanceCheck",
                  new SqlParameter("@AgencyID", Convert.ToInt32(AgencyID)),
                  new SqlParameter("@Amount", Convert.ToDecimal(Amount))
                 );


                DataTable dt = new DataTable();
                dt = ds.Tables[0];

                // As in CheckBalance, any row count other than one returns an empty string.
                if (dt.Rows.Count == 1)
                {
                    foreach (DataRow drw in dt.Rows)
                    {
                        sbXml.Append("<CheckBalance>");
                        sbXml.Append("<Status>" + drw["ReturnValue"].ToString() + "</Status>");
                        sbXml.Append("</CheckBalance>");
                    }
                }
            }
            catch (Exception Ex)
            {
                sbXml.Append("<Exception>");
                sbXml.Append("<Error>" + Ex.Message.ToString() + "</Error>");
                sbXml.Append("</Exception>");

                return sbXml.ToString();
            }
            return sbXml.ToString();

        }

        /// <summary>
        /// The whole request is parsed before the try block, so malformed XML throws out of the
        /// method instead of producing an Exception element. Only the CountryCode lookup and the
        /// database call are inside the try.
        /// </summary>
        public string Currency(string xmlRequest)
        {
            var xmlDocRequest = System.Xml.Linq.XDocument.Parse(xmlRequest);


            StringBuilder sbXml = new StringBuilder();
            DataTable dtResult = new DataTable();

            try
            {
                var strCountryCode = System.Xml.Linq.XDocument.Parse(xmlDocRequest.Descendants("Currency").Elements("CountryCode").First().ToString());

                DataSet ds = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "B2B_GetCurrency",
                  new SqlParameter("@CountryCode", strCountryCode.Descendants("CountryCode").First().Value)
                 );

                // When the procedure returns at least one result set, a reply is built only if the
                // first table has exactly one row. Otherwise an empty string is returned.
                if (ds.Tables.Count >= 1)
                {
                    DataTable dt = new DataTable();
                    dt = ds.Tables[0];


                    if (dt.Rows.Count == 1)
                    {
                        foreach (DataRow drw in dt.Rows)
                        {
                            sbXml.Append("<Currency>");
                            sbXml.Append("<CurrencyCode>" + drw["CurrencyCode"].ToString() + "</CurrencyCode>");
                            sbXml.Append("</Currency>");
                        }
                    }
                }

                else
                {
                    // dtResult is the fresh, empty DataTable created above, so NoOfRecord here
                    // reads "0" whenever no result set comes back.
                    sbXml.Append("<Exception>");
                    sbXml.Append("<NoOfRecord>" + dtResult.Rows.Count.ToString() + "</NoOfRecord>");
                    sbXml.Append("</Exception>");

                }
            }
            catch (Exception Ex)
            {
                sbXml.Append("<Exception>");
                sbXml.Append("<Error>" + Ex.Message.ToString() + "</Error>");
                sbXml.Append("</Exception>");

                return sbXml.ToString();
            }
            return sbXml.ToString();

        }

        /// <summary>
        /// Returns the procedure's DataSet unchanged. On failure it throws a FaultException whose
        /// reason text is the Exception markup, so a service client receives the error message as a
        /// fault rather than as a return value.
        /// </summary>
        public DataSet GetAgency(int UserID)
        {
            StringBuilder sbXml = new StringBuilder();
            DataSet dsResult = new DataSet();
            try
            {
                dsResult = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "B2B_GetAgency",
                    new SqlParameter("@UserID", UserID)
                   );


            }
            catch (Exception Ex)
            {
                sbXml.Append("<Exception>");
                sbXml.Append("<Error>" + Ex.Message.ToString() + "</Error>");
                sbXml.Append("</Exception>");
                throw new FaultException(sbXml.ToString());
            }
            return dsResult;
        }

        /// <summary>
        /// Follows the same pattern as GetAgency for B2B_GetAgencyBalance, keyed by AgencyID.
        /// </summary>
        public DataSet GetAgencyBalance(int AgencyID)
        {
            StringBuilder sbXml = new StringBuilder();
            DataSet dsResult = new DataSet();
            try
            {
                dsResult = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "B2B_GetAgencyBalance",
                    new SqlParameter("@AgencyID", AgencyID)
                   );
            }
            catch (Exception Ex)
            {
                sbXml.Append("<Exception>");
                sbXml.Append("<Error>" + Ex.Message.ToString() + "</Error>");
                sbXml.Append("</Exception>");
                throw new FaultException(sbXml.ToString());
            }
            return dsResult;
        }

        

        /// <summary>
        /// Unlike the neighbouring lookups, failures are rethrown with a bare throw. Callers get
        /// the original exception and its stack trace rather than a FaultException.
        /// </summary>
        public DataSet GetBranchBalanceNew(int BranchID)
        {
            DataSet dsResult = new DataSet();
            try
            {
                dsResult = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "B2B_GetBranchBalanceByBranchID",
                    new SqlParameter("@BranchID", BranchID)
                   );
            }
            catch (Exception)
            {
                throw;
            }
            return dsResult;
        }

        /// <summary>
        /// All three integers go straight to B2B_GetAgencyBranch. Any filtering by role or user
        /// happens in the procedure.
        /// </summary>
        public DataSet GetAgencyBranch(int AgencyID, int RoleID, int UserID)
        {
            StringBuilder sbXml = new StringBuilder();
            DataSet dsResult = new DataSet();
            try
            {
                dsResult = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "B2B_GetAgencyBranch",
                    new SqlParameter("@AgencyID", AgencyID),
                    new SqlParameter("@RoleID", RoleID),
                    new SqlParameter("@UserID", UserID)
                   );
            }
            catch (Exception Ex)
            {
                sbXml.Append("<Exception>");
                sbXml.Append("<Error>" + Ex.Message.ToString() + "</Error>");
                sbXml.Append("</Exception>");
                throw new FaultException(sbXml.ToString());
            }
            return dsResult;
        }

        public DataSet GetBranchSupervisor(int AgencyID, int BranchId, string strOpt)
        {
            StringBuilder sbXml = new StringBuilder();
            DataSet dsResult = new DataSet();
            try
            {
                dsResult = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "B2B_GetBranchSupervisor",
                    new SqlParameter("@AgencyID", AgencyID),
                    new SqlParameter("@BranchID", BranchId),
                    new SqlParameter("@Opt", strOpt)
                   );
            }
            catch (Exception Ex)
            {
                sbXml.Append("<Exception>");
                sbXml.Append("<Error>" + Ex.Message.ToString() + "</Error>");
                sbXml.Append("</Exception>");
                throw new FaultException(sbXml.ToString());
            }
            return dsResult;
        }

        /// <summary>
        /// All four elements must be present under LocationDetails, or First() throws and the error
        /// comes back as a FaultException. Their text is passed as string parameters to
        /// B2B_GetCountry.
        /// </summary>
        public DataSet GetCountry(string xmlRequest)
        {
            StringBuilder sbXml = new StringBuilder();
            DataSet dsResult = new DataSet();

            try
            {
                var xmlDocRequest = System.Xml.Linq.XDocument.Parse(xmlRequest);
                var xmlDepartmentID = System.Xml.Linq.XDocument.Parse(xmlDocRequest.Descendants("LocationDetails").Elements("DepartmentID").First().ToString());
                var xmlDesignationID = System.Xml.Linq.XDocument.Parse(xmlDocRequest.Descendants("LocationDetails").Elements("DesignationID").First().ToString());
                var xmlBusinessTypeID = System.Xml.Linq.XDocument.Parse(xmlDocRequest.Descendants("LocationDetails").Elements("BusinessTypeID").First().ToString());
                var xmlGeographyID = System.Xml.Linq.XDocument.Parse(xmlDocRequest.Descendants("LocationDetails").Elements("GeographyID").First().ToString());


                dsResult = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "B2B_GetCountry",
                    new SqlParameter("@DepartmentID", xmlDepartmentID.Descendants("DepartmentID").First().Value),
                   new SqlParameter("@DesignationID", xmlDesignationID.Descendants("DesignationID").First().Value),
                   new SqlParameter("@BusinessTypeID", xmlBusinessTypeID.Descendants("BusinessTypeID").First().Value),
                   new SqlParameter("@GeographyID", xmlGeographyID.Descendants("GeographyID").First().Value)


                   );

            }

            catch (Exception Ex)
            {
                sbXml.Append("<Exception>");
                sbXml.Append("<Error>" + Ex.Message.ToString() + "</Error>");
                sbXml.Append("</Exception>");
                throw new FaultException(sbXml.ToString());
            }
            return dsResult;
        }

        /// <summary>
        /// Reads only LocationDetails/UserID and passes its text to USP_B2B_GetCountryByUserID. The
        /// DataSet is returned as is, and errors are reported as a FaultException.
        /// </summary>
        public DataSet GetCountryByUserID(string xmlRequest)
        {
            StringBuilder sbXml = new StringBuilder();
            DataSet dsResult = new DataSet();

            try
            {
                var xmlDocRequest = System.Xml.Linq.XDocument.Parse(xmlRequest);
                var xmlUserID = System.Xml.Linq.XDocument.Parse(xmlDocRequest.Descendants("LocationDetails").Elements("UserID").First().ToString());

                dsResult = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "USP_B2B_GetCountryByUserID",
                    new SqlParameter("@UserID", xmlUserID.Descendants("UserID").First().Value)
                   );

            }

            catch (Exception Ex)
            {
                sbXml.Append("<Exception>");
                sbXml.Append("<Error>" + Ex.Message.ToString() + "</Error>");
                sbXml.Append("</Exception>");
                throw new FaultException(sbXml.ToString());
            }
            return dsResult;
        }
    }
}
