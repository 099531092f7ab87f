/*
 * Reads payment-gateway and affiliate-deposit fields out of XML request strings, passes each one
 * as a string SqlParameter to a stored procedure, and also runs a few lookups that return raw
 * DataSets. Payment records are handled in two steps: InsertPGTransaction returns the
 * PMI_PAYINFOSEQ of the row it creates, and both update methods send a PMI_PAYINFOSEQ element
 * taken from their own request. Each method creates its own SqlConnection from the shared
 * strConnectionString and hands it to SqlHelper, so calls share no state beyond that string. Error
 * handling differs by method: GetTMIDbyBRN and InsertAffiliateDeposit turn any exception into "0",
 * and the others let exceptions reach the caller.
 */
using System;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using System.Data;
using System.Data.SqlClient;
using SELNOLOR.Interface.Basic;
using System.ServiceModel.Activation;
using System.ServiceModel;
using SELNOLOR.Domain.Basic.DAL;
namespace SELNOLOR.Domain.Basic
{
    public partial class SELNOLORServiceImpl : IB2BTMPService
    {
        /// <summary>
        /// Returns the PMI_PAYINFOSEQ value from the one row the InsertPGTransaction procedure
        /// returns, or 0 when the first result table has zero rows or several. There is no handler,
        /// so bad XML, a missing child element, a missing result table or a non-integer sequence
        /// value all reach the caller as exceptions. For example, a single row holding "1042" gives
        /// 1042, while two rows give 0 even if both hold numbers.
        /// </summary>
        public int InsertPGTransaction(string xmlRequest)
        {            
            int Output = 0;
            XDocument xmlReqDoc = XDocument.Parse(xmlRequest);
            // Descendants finds PGTransaction at any depth; if the request holds more than one,
            // Elements gathers children from all of them and First takes the earliest match in
            // document order. All ten children must be present. Values such as PMI_BILLINGAMOUNT
            // and PMI_ISAPPROVED are sent as text, leaving any conversion to the procedure.
            SqlParameter[] param = { new SqlParameter("@PMI_TMID",Convert.ToString(xmlReqDoc.Descendants("PGTransaction").Elements("PMI_TMID").First().Value.ToString())),
                                   new SqlParameter("@PMI_SERVICE", Convert.ToString(xmlReqDoc.Descendants("PGTransaction").Elements("PMI_SERVICE").First().Value.ToString())),
                                   new SqlParameter("@PMI_ACTIONURL",Convert.ToString(xmlReqDoc.Descendants("PGTransaction").Elements("PMI_ACTIONURL").First().Value.ToString())),
                                   new SqlParameter("@PMI_BILLINGCUR", Convert.ToString(xmlReqDoc.Descendants("PGTransaction").Elements("PMI_BILLINGCUR").First().Value.ToString())),
                                   new SqlParameter("@PMI_BILLINGAMOUNT",Convert.ToString(xmlReqDoc.Descendants("PGTransaction").Elements("PMI_BILLINGAMOUNT").First().Value.ToString())),
                                   new SqlParameter("@PMI_ISREQUESTED",Convert.ToString(xmlReqDoc.Descendants("PGTransaction").Elements("PMI_ISREQUESTED").First().Value.ToString())),
                                   new SqlParameter("@PMI_ISAPPROVED", Convert.ToString(xmlReqDoc.Descendants("PGTransaction").Elements("PMI_ISAPPROVED").First().Value.ToString())),
                                   new SqlParameter("@PMI_PGSUPPLIER", Convert.ToString(xmlReqDoc.Descendants("PGTransaction").Elements("PMI_PGSUPPLIER").First().Value.ToString())),                                  
                                   new SqlParameter("@PMI_STATUS",Convert.ToString(xmlReqDoc.Descendants("PGTransaction").Elements("PMI_STATUS").First().Value.ToString())),
                                   new SqlParameter("@PMI_REMARK", Convert.ToString(xmlReqDoc.Descendants("PGTransaction").Elements("PMI_REMARK").First().Value.ToString()))                
                                   };


           
            SqlConnection sqlConn = new SqlConnection(strConnectionString.ToString());                        
            DataSet output = SqlHelper.ExecuteDataset(sqlConn, CommandType.StoredProcedure , "InsertPGTransaction", param);
            DataTable XmlOutput = new DataTable();
            XmlOutput = output.Tables[0];
            // The single-row check means the loop below runs at most once; any other row count
            // keeps Output at 0.
            if (XmlOutput.Rows.Count == 1)
            {
                foreach (DataRow tRow in XmlOutput.Rows)
                {
                    // Convert.ToInt32 throws on text that is not an integer or lies outside the
                    // int range, and nothing in this method catches it.
                    Output = Convert.ToInt32(tRow["PMI_PAYINFOSEQ"].ToString());
                }
            }
            return Output;


        }



        /// <summary>
        /// Returns the row count from ExecuteNonQuery. Any exception, including bad XML or a
        /// missing element, reaches the caller, so 0 means "nothing updated".
        /// </summary>
        public int UpdateFailedPGTransaction(string xmlRequest)
        {

            // Created before the try so that the finally block can reach it; Close then runs
            // whether ExecuteNonQuery returns or the parse or the call throws.
            SqlConnection sqlConn = new SqlConnection(strConnectionString.ToString());

            try
            {
                XDocument xmlReqDoc = XDocument.Parse(xmlRequest);
                // All fifteen child elements must be present under PGTransaction, otherwise
                // First() throws and the caller gets the exception. Values are passed as strings,
                // and the stored procedure does any conversion.
                SqlParameter[] param = { new SqlParameter("@PMI_PAYINFOSEQ",Convert.ToString(xmlReqDoc.Descendants("PGTransaction").Elements("PMI_PAYINFOSEQ").First().Value.ToString())),
                                   new SqlParameter("@PMI_CARDTYPE", Convert.ToString(xmlReqDoc.Descendants("PGTransaction").Elements("PMI_CARDTYPE").First().Value.ToString())),
                                   new SqlParameter("@PMI_CARDNO",Convert.ToString(xmlReqDoc.Descendants("PGTransaction").Elements("PMI_CARDNO").First().Value.ToString())),
                                   new SqlParameter("@PMI_CUSNAME", Convert.ToString(xmlReqDoc.Descendants("PGTransaction").Elements("PMI_CUSNAME").First().Value.ToString())),
                                   new SqlParameter("@PMI_EXPMY",Convert.ToString(xmlReqDoc.Descendants("PGTransaction").Elements("PMI_EXPMY").First().Value.ToString())),
                                   new SqlParameter("@PMI_BRAND",Convert.ToString(xmlReqDoc.Descendants("PGTransaction").Elements("PMI_BRAND").First().Value.ToString())),
                                   new SqlParameter("@PMI_SHASIGN", Convert.ToString(xmlReqDoc.Descendants("PGTransaction").Elements("PMI_SHASIGN").First().Value.ToString())),
                                   new SqlParameter("@PMI_ACTIONURL",Convert.ToString(xmlReqDoc.Descendants("PGTransaction").Elements("PMI_ACTIONURL").First().Value.ToString())),   
                                   new SqlParameter("@PMI_NCERRORCARDNO",Convert.ToString(xmlReqDoc.Descendants("PGTransaction").Elements("PMI_NCERRORCARDNO").First().Value.ToString())),
                                   new SqlParameter("@PMI_NCERRORCN", Convert.ToString(xmlReqDoc.Descendants("PGTransaction").Elements("PMI_NCERRORCN").First().Value.ToString())),
                                   new SqlParameter("@PMI_NCERRORCVC",Convert.ToString(xmlReqDoc.Descendants("PGTransaction").Elements("PMI_NCERRORCVC").First().Value.ToString())),
                                   new SqlParameter("@PMI_NCERRORED", Convert.ToString(xmlReqDoc.Descendants("PGTransaction").Elements("PMI_NCERRORED").First().Value.ToString())),
                                   new SqlParameter("@PMI_NCERROR",Convert.ToString(xmlReqDoc.Descendants("PGTransaction").Elements("PMI_NCERROR").First().Value.ToString())),
                                   new SqlParameter("@PMI_REMARK", Convert.ToString(xmlReqDoc.Descendants("PGTransaction").Elements("PMI_REMARK").First().Value.ToString())),
                                   new SqlParameter("@PMI_STATUS", Convert.ToString(xmlReqDoc.Descendants("PGTransaction").Elements("PMI_STATUS").First().Value.ToString()))                
                                   };

                return SqlHelper.ExecuteNonQuery(sqlConn, CommandType.StoredProcedure, "UpdateFailedPGTransaction", param);
            }           
            catch (Exception ex)
            {
                // A bare throw rethrows the caught exception with its original stack trace, so
                // callers see the exception raised by XDocument.Parse, First or SqlHelper.
                throw;
            }
            finally
            {
                sqlConn.Close();
            }

        }

        /// <summary>
        /// Mirrors UpdateFailedPGTransaction but also sends PMI_ALIAS, PMI_ORDERID and PMI_PAYID. A
        /// return of 0 means no row was affected; an exception reaches the caller.
        /// </summary>
        public int UpdateSuccessPGTransaction(string xmlRequest)
        {
            
            // As in the failure update, the connection is created outside the try so the finally
            // block can close it on both the return path and the throw path.
            SqlConnection sqlConn = new SqlConnection(strConnectionString.ToString());
            try
            {
                XDocument xmlReqDoc = XDocument.Parse(xmlRequest);
                // All eighteen child elements must be present under PGTransaction. A request built
                // for UpdateFailedPGTransaction lacks PMI_ALIAS, PMI_ORDERID and PMI_PAYID, so
                // First throws for it and the exception reaches the caller.
                SqlParameter[] param = { new SqlParameter("@PMI_PAYINFOSEQ",Convert.ToString(xmlReqDoc.Descendants("PGTransaction").Elements("PMI_PAYINFOSEQ").First().Value.ToString())),
                                   new SqlParameter("@PMI_ALIAS", Convert.ToString(xmlReqDoc.Descendants("PGTransaction").Elements("PMI_ALIAS").First().Value.ToString())),
                                   new SqlParameter("@PMI_ORDERID",Convert.ToString(xmlReqDoc.Descendants("PGTransaction").Elements("PMI_ORDERID").First().Value.ToString())),
                                   new SqlParameter("@PMI_PAYID", Convert.ToString(xmlReqDoc.Descendants("PGTransaction").Elements("PMI_PAYID").First().Value.ToString())),
                                   new SqlParameter("@PMI_CARDTYPE",Convert.ToString(xmlReqDoc.Descendants("PGTransaction").Elements("PMI_CARDTYPE").First().Value.ToString())),
                                   new SqlParameter("@PMI_CARDNO",Convert.ToString(xmlReqDoc.Descendants("PGTransaction").Elements("PMI_CARDNO").First().Value.ToString())),
                                   new SqlParameter("@PMI_CUSNAME", Convert.ToString(xmlReqDoc.Descendants("PGTransaction").Elements("PMI_CUSNAME").First().Value.ToString())),
                                   new SqlParameter("@PMI_EXPMY",Convert.ToString(xmlReqDoc.Descendants("PGTransaction").Elements("PMI_EXPMY").First().Value.ToString())),
                                   new SqlParameter("@PMI_BRAND",Convert.ToString(xmlReqDoc.Descendants("PGTransaction").Elements("PMI_BRAND").First().Value.ToString())),
                                   new SqlParameter("@PMI_SHASIGN", Convert.ToString(xmlReqDoc.Descendants("PGTransaction").Elements("PMI_SHASIGN").First().Value.ToString())),
                                   new SqlParameter("@PMI_ACTIONURL",Convert.ToString(xmlReqDoc.Descendants("PGTransaction").Elements("PMI_ACTIONURL").First().Value.ToString())),   
                                   new SqlParameter("@PMI_NCERRORCARDNO",Convert.ToString(xmlReqDoc.Descendants("PGTransaction").Elements("PMI_NCERRORCARDNO").First().Value.ToString())),
                                   new SqlParameter("@PMI_NCERRORCN", Convert.ToString(xmlReqDoc.Descendants("PGTransaction").Elements("PMI_NCERRORCN").First().Value.ToString())),
                                   new SqlParameter("@PMI_NCERRORCVC",Convert.ToString(xmlReqDoc.Descendants("PGTransaction").Elements("PMI_NCERRORCVC").First().Value.ToString())),
                                   new SqlParameter("@PMI_NCERRORED", Convert.ToString(xmlReqDoc.Descendants("PGTransaction").Elements("PMI_NCERRORED").First().Value.ToString())),
                                   new SqlParameter("@PMI_NCERROR",Convert.ToString(xmlReqDoc.Descendants("PGTransaction").Elements("PMI_NCERROR").First().Value.ToString())),
                                   new SqlParameter("@PMI_REMARK", Convert.ToString(xmlReqDoc.Descendants("PGTransaction").Elements("PMI_REMARK").First().Value.ToString())),
                                   new SqlParameter("@PMI_STATUS", Convert.ToString(xmlReqDoc.Descendants("PGTransaction").Elements("PMI_STATUS").First().Value.ToString()))                
                                   };

                return SqlHelper.ExecuteNonQuery(sqlConn, CommandType.StoredProcedure, "UpdateSuccessPGTransaction", param);
            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {
                sqlConn.Close();
            }
           


        }

        /// <summary>
        /// Looks up the TMID stored for the hotel booking whose HBK_BKINGSEQ equals BRN. Only a
        /// Service of exactly "Hotel" sets a query, since == compares strings ordinally and is
        /// case-sensitive; for any other value strSql stays empty, and the result then depends on
        /// how SqlHelper treats empty command text. Any exception is caught and turned into "0". A
        /// query that returns no row or several rows leaves strTMOutput at its initial value.
        /// </summary>
        public string GetTMIDbyBRN(string BRN, string Service)
        {
            string strTMOutput = "";
            SqlConnection sqlCon = new SqlConnection(strConnectionString.ToString());
            try
            {
                string strSql = string.Empty;
                if (Service == "Hotel")
                {
                    strSql = "SELECT HBK_TMID AS HBK_TMID FROM HTL_BookingDetails WHERE HBK_BKINGSEQ=@BRN";
                }

                // BRN is bound as a parameter, not joined into the SQL text. A null BRN is sent as
                // DBNull.Value because a SqlParameter whose Value is null counts as not supplied.
                DataSet output = SqlHelper.ExecuteDataset(sqlCon, CommandType.Text , strSql, new SqlParameter("@BRN", (object)BRN ?? DBNull.Value));
                DataTable XmlOutput = new DataTable();
                XmlOutput = output.Tables[0];
                if (XmlOutput.Rows.Count == 1)
                {
                    foreach (DataRow tRow in XmlOutput.Rows)
                    {
                        strTMOutput = tRow["HBK_TMID"].ToString();
                    }
                }

            }
            catch (Exception ex)
            {
                // The caught exception is discarded, so "0" is the only sign of a failed lookup
                // that reaches the caller.
                strTMOutput = "0";
                
            }
            finally
            {
                sqlCon.Close();
            }

            return strTMOutput;

        }
        

        /// <summary>
        /// Returns the whole DataSet from GetAgencyandBranchDetails without filtering it, with
        /// AgencyID sent as a string. The method never opens or closes the connection itself, and
        /// because it has no handler, any SqlHelper exception reaches the caller.
        /// </summary>
        public DataSet GetAgencyandBranchDetails(string AgencyID)
        {
            DataSet output = new DataSet();            
            SqlConnection sqlCon = new SqlConnection(strConnectionString.ToString());
            output = SqlHelper.ExecuteDataset(sqlCon, CommandType.StoredProcedure, "GetAgencyandBranchDetails", new SqlParameter("@AgencyID", AgencyID));
            return output;          
        }

        /// <summary>
        /// Returns, as text, the TMID column from the single row that InsertAffiliateDeposit
        /// produces. Output starts at "0" and stays there when the result table has zero rows or
        /// several. The catch also resets it to "0" for any exception, including a parse failure or
        /// a missing AD_ element, so callers get "0" for every failure and never an exception. For
        /// example, one row with TMID "57" returns "57", and a request without AD_RECIEPTNO returns
        /// "0".
        /// </summary>
        public string InsertAffiliateDeposit(string xmlRequest)
        {
            string Output = "0";
            try
            {
                // Every bare '&' in the raw request, including any inside element values, is turned
                // into "and" before parsing, so stored text has "and" wherever the caller sent a
                // bare '&'. A bare '&' would otherwise make the XML fail to parse. An entity such
                // as &amp; is left for the parser.
                XDocument xmlReqDoc = XDocument.Parse(BareAmpersand.Replace(xmlRequest, "and"));
                // Seventeen AffiliateDeposit children are read and all must be present. Amounts
                // and charges such as AD_AMOUNT, AD_PGCHARGESVAL and AD_TOTALAMOUNT go in as
                // strings, and no total is computed or compared here, so AD_TOTALAMOUNT is
                // whatever the caller sent.
                SqlParameter[] param = { new SqlParameter("@AD_AGNCODE", Convert.ToString(xmlReqDoc.Descendants("AffiliateDeposit").Elements("AD_AGNCODE").First().Value.ToString())),
                                   new SqlParameter("@AD_BRNCODE", Convert.ToString(xmlReqDoc.Descendants("AffiliateDeposit").Elements("AD_BRNCODE").First().Value.ToString())),
                                   new SqlParameter("@AD_DEPOSITTYPEID", Convert.ToString(xmlReqDoc.Descendants("AffiliateDeposit").Elements("AD_DEPOSITTYPEID").First().Value.ToString())),
                                   new SqlParameter("@AD_CURRENCY", Convert.ToString(xmlReqDoc.Descendants("AffiliateDeposit").Elements("AD_CURRENCY").First().Value.ToString())),
                                   new SqlParameter("@AD_AMOUNT", Convert.ToString(xmlReqDoc.Descendants("AffiliateDeposit").Elements("AD_AMOUNT").First().Value.ToString())),
                                   new SqlParameter("@AD_BANKCHARGES", Convert.ToString(xmlReqDoc.Descendants("AffiliateDeposit").Elements("AD_BANKCHARGES").First().Value.ToString())),
                                   new SqlParameter("@AD_BANKCHARGESVALUE", Convert.ToString(xmlReqDoc.Descendants("AffiliateDeposit").Elements("AD_BANKCHARGESVALUE").First().Value.ToString())),                              
                                   new SqlParameter("@AD_PGCHARGES",Convert.ToString(xmlReqDoc.Descendants("AffiliateDeposit").Elements("AD_PGCHARGES").First().Value.ToString())),
                                   new SqlParameter("@AD_PGCHARGESVAL", Convert.ToString(xmlReqDoc.Descendants("AffiliateDeposit").Elements("AD_PGCHARGESVAL").First().Value.ToString())),
                                   new SqlParameter("@AD_TOTALAMOUNT",Convert.ToString(xmlReqDoc.Descendants("AffiliateDeposit").Elements("AD_TOTALAMOUNT").First().Value.ToString())),
                                   new SqlParameter("@AD_APPROVALTYPE",Convert.ToString(xmlReqDoc.Descendants("AffiliateDeposit").Elements("AD_APPROVALTYPE").First().Value.ToString())),
                                   new SqlParameter("@AD_ISAPPROVED", Convert.ToString(xmlReqDoc.Descendants("AffiliateDeposit").Elements("AD_ISAPPROVED").First().Value.ToString())),                                  
                                   new SqlParameter("@AD_STATUS",Convert.ToString(xmlReqDoc.Descendants("AffiliateDeposit").Elements("AD_STATUS").First().Value.ToString())),
                                   new SqlParameter("@AD_EBOSSSTATUS",Convert.ToString(xmlReqDoc.Descendants("AffiliateDeposit").Elements("AD_EBOSSSTATUS").First().Value.ToString())),
                                   new SqlParameter("@AD_RECIEPTNO", Convert.ToString(xmlReqDoc.Descendants("AffiliateDeposit").Elements("AD_RECIEPTNO").First().Value.ToString())),
                                   new SqlParameter("@AD_CREATEDBY", Convert.ToString(xmlReqDoc.Descendants("AffiliateDeposit").Elements("AD_CREATEDBY").First().Value.ToString())),
                                   new SqlParameter("@AD_REMARKS", Convert.ToString(xmlReqDoc.Descendants("AffiliateDeposit").Elements("AD_REMARKS").First().Value.ToString()))
                                   };

                SqlConnection sqlConn = new SqlConnection(strConnectionString.ToString());
                DataSet output = SqlHelper.ExecuteDataset(sqlConn, CommandType.StoredProcedure, "InsertAffiliateDeposit", param);
                DataTable XmlOutput = new DataTable();
                XmlOutput = output.Tables[0];
                // The same single-row rule as in InsertPGTransaction applies, but the value is
                // returned as text without numeric conversion, so a non-numeric TMID cannot throw
                // at this point.
                if (XmlOutput.Rows.Count == 1)
                {
                    foreach (DataRow tRow in XmlOutput.Rows)
                    {
                        Output = tRow["TMID"].ToString();
                    }
                }
            }
            catch(Exception ex)
            {
                Output = "0";
            }

            return Output;

        }

        /// <summary>
        /// Any exception reaches the caller.
        /// </summary>
        public DataSet GetAffiliateDepositDetails(string DEPOSITSEQ)
        {
            DataSet output = new DataSet();
            try
            {
                SqlConnection sqlCon = new SqlConnection(strConnectionString.ToString());
                // DEPOSITSEQ is passed as a string to @AD_DEPOSITSEQ, so a value such as "12"
                // reaches the procedure as text and any conversion is left to it. The returned
                // DataSet replaces the empty one created above.
                output = SqlHelper.ExecuteDataset(sqlCon, CommandType.StoredProcedure, "GetAffiliateDepositDetails", new SqlParameter("@AD_DEPOSITSEQ", DEPOSITSEQ));

            }
            catch (Exception ex)
            {
                throw;
            }

            return output;           
        }


        public DataSet GetAffiliateDepositReport(string AgencyCode)
        {
            DataSet output = new DataSet();           
            SqlConnection sqlCon = new SqlConnection(strConnectionString.ToString());
            output = SqlHelper.ExecuteDataset(sqlCon, CommandType.StoredProcedure, "B2B_GetAffiliatePaymentReport",new SqlParameter("@AGNCODE", AgencyCode));
            return output;
            
        }
      

    }
}
