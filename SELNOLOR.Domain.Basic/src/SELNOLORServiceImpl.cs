/*
 * Fetches an agency branch's balance from a remote XML endpoint, subtracts amounts already held in
 * the database, and uses the result to decide whether a booking amount may be held against that
 * branch. DisplayMyBalance posts a templated XML request, logs the exchange, stores the reported
 * balances through a stored procedure that also returns the current hold total, and builds an XML
 * reply. MakeMyPayment's Hold mode calls DisplayMyBalance and parses that reply before inserting a
 * ledger row, while Commit, Release and Invoiced only update the row keyed by the BRN value. The
 * other methods wrap single stored procedures or, in CheckMyBalance, a pure calculation.
 * DisplayMyBalance and MakeMyPayment turn caught exceptions into XML error replies.
 * UpdatePayment's FaultException, and exceptions from methods with no catch, reach the caller as
 * faults, with exception detail included because of the service behavior.
 */
using SELNOLOR.Domain.Basic.DAL;
using SELNOLOR.Interface.Basic;
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Net;
using System.Web;
using System.ServiceModel;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.ServiceModel.Activation;
using System.Web.UI.WebControls;
using EVDEFEN.ErrorLog;


namespace SELNOLOR.Domain.Basic
{
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)] 
    [ServiceBehavior( IncludeExceptionDetailInFaults = true)]
    public partial class SELNOLORServiceImpl : IB2BTMPService
    { 
       /// <summary>
       /// Returns an XML Response string in one of three forms. It is Error with ER-303 when the
       /// remote reply reports a processing error, and Error with ER-305 for any exception.
       /// Otherwise it is Success, carrying the raw remote balances, the hold total and three
       /// derived figures. Balance is the figure MakeMyPayment compares against a booking amount;
       /// DisplayDB and DisplayCB split it for display.
       /// </summary>
       public string DisplayMyBalance(string AGNCODE, string AGNNAME, string BRNCODE, string BRNNAME)
       {
           StringBuilder strXmlResponse = new StringBuilder();
           string strRequest = string.Empty;
           // Declared outside the try so the finally block can release them whether the call
           // succeeds or throws.
           HttpWebResponse objResponse = null;
           Stream eBossStream = null;
           try
           {
               // The display figures start at zero, so a branch below that assigns neither of them
               // reports 0.00.
               decimal decDisplayDB = 0, decDisplayCB = 0, decBalance = 0;

               // The endpoint URL and credentials come from appSettings; a missing key makes
               // ToString throw on null, which ends in the ER-305 reply.
               string strURL = System.Configuration.ConfigurationSettings.AppSettings["eBossURL"].ToString();
               string strUserName = System.Configuration.ConfigurationSettings.AppSettings["eBossUID"].ToString();
               string strPassword = System.Configuration.ConfigurationSettings.AppSettings["eBossPWD"].ToString();

               string strBalancePath = System.Configuration.ConfigurationSettings.AppSettings["eBossBalancePath"].ToString();
               // The template file is resolved against the application root after stripping
               // leading ~ and / characters, so ~/x.xml and x.xml name the same file. Its text is
               // a format string whose placeholders 0 to 5 receive user name, password, agency
               // name, agency code, branch name and branch code in that order, so any other
               // literal brace must be doubled or Format throws. Ampersands are then written as
               // &amp;, so an agency name A & B is sent as A &amp; B.
               strRequest = string.Format(XDocument.Load(Path.Combine(HttpRuntime.AppDomainAppPath, strBalancePath.TrimStart('~', '/'))).ToString(), strUserName, strPassword, AGNNAME, AGNCODE, BRNNAME, BRNCODE).Replace("&", "&amp;");

               // ContentLength is set from the UTF-8 byte count, not the character count, because
               // a non-ASCII name takes more than one byte per character.
               byte[] requestBytes = System.Text.Encoding.UTF8.GetBytes(strRequest);
               HttpWebRequest objRequest = (HttpWebRequest)System.Net.WebRequest.Create(strURL);
               objRequest.Method = "POST";
               objRequest.ContentType = "text/xml";
               objRequest.ContentLength = requestBytes.Length;

               // The credentials travel twice: inside the XML body and as HTTP credentials
               // answered when the endpoint issues an authentication challenge.
               objRequest.Credentials = new NetworkCredential(strUserName, strPassword);

               // The body must be written and the stream closed before GetResponse, which
               // completes the send and waits for the reply.
               eBossStream = objRequest.GetRequestStream();
               eBossStream.Write(requestBytes, 0, requestBytes.Length);
               eBossStream.Close();

               // GetResponse throws WebException for HTTP error statuses, so those surface as
               // ER-305 rather than ER-303.
               objResponse = (HttpWebResponse)objRequest.GetResponse();

               string strResult = new StreamReader(objResponse.GetResponseStream()).ReadToEnd();
               string strEBossStatus;
               string strEBossDescription = string.Empty;


               // The stored status is 0 for every logged call, including a reply that later turns
               // out to be a processing error.
               strEBossStatus = "0";

               // Every reply is logged with its request before it is inspected; the row ID joins
               // agency and branch codes with an underscore, so A1 and B7 give A1_B7.
               SqlHelper.ExecuteNonQuery(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "B2B_UpdateEBossStatus", new SqlParameter("@TblName", "creditcheck"),
                    new SqlParameter("@ID", AGNCODE + "_" + BRNCODE), new SqlParameter("@EBossStatus", strEBossStatus), new SqlParameter("@CreditNoteNumber", ""),
                    new SqlParameter("@EBossReq", strRequest), new SqlParameter("@EBossRes", strResult.ToString()), new SqlParameter("@RecieptNo", ""), new SqlParameter("@InvoiceNo", ""));

               // Detection is a case-insensitive substring test on the whole reply text, so the
               // phrase anywhere in the body selects the error path.
               if (strResult.ToLower().Contains("processing error"))
               {
                   // Bare ampersands become 'and' so parsing does not fail on them. The first
                   // detail element's text is passed back as eBossDescription, and a reply without
                   // one throws and ends as ER-305.
                   XDocument xdoc = XDocument.Parse(strResult.Replace("&", "and"));
                   strEBossDescription = xdoc.Descendants("detail").First().Value;
                   strXmlResponse.Append("<Response>");
                   strXmlResponse.Append("<Status>Error</Status>");
                   strXmlResponse.Append("<StatusCode>ER-303</StatusCode>");
                   strXmlResponse.Append("<Description>eBoss Processing Error. Please refer the log for more details.</Description>");
                   strXmlResponse.Append("<eBossDescription>" + strEBossDescription + "</eBossDescription>");
                   strXmlResponse.Append("</Response>");
               }
               else
               {
                   // The reply becomes a DataSet whose tables are named after XML elements. The
                   // column ordinals below therefore depend on the child-element order of the
                   // remote reply, so a reordered reply shifts every value.
                   DataSet dsBalance = ConvertXMLToDataSet(strResult.ToString());

                   // DepositBalance column 0 is read as the currency and column 1 as the amount.
                   // AvailableCreditBalance column 1 is its amount and Body column 5 the payment
                   // cycle days. A missing table or row throws and ends as ER-305.
                   string strAgencyCurrency = dsBalance.Tables["DepositBalance"].Rows[0][0].ToString();
                   string strDepositBalance = dsBalance.Tables["DepositBalance"].Rows[0][1].ToString();
                   string strAvailableCreditBalance = dsBalance.Tables["AvailableCreditBalance"].Rows[0][1].ToString();
                   string strPaymentCycleDays = dsBalance.Tables["Body"].Rows[0][5].ToString();

                   // Formatting the clock and parsing it back drops fractional seconds, so the
                   // stored update time is whole-second; both steps use the current culture.
                   DateTime dtReponseTime = DateTime.Parse(DateTime.Now.ToString("dddd, dd MMMM yyyy HH:mm:ss"));

                   // The procedure stores the remote balances for this agency and branch, and its
                   // first result cell is read as the total currently on hold for them, which the
                   // calculations below subtract.
                   string strCycleHoldBalance = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "UpdateAgencyBranchBalance",
                    new SqlParameter("@ABB_AGNCODE", AGNCODE), new SqlParameter("@ABB_BRNCODE", BRNCODE),
                                                            new SqlParameter("@ABB_AGNCUR", strAgencyCurrency), new SqlParameter("@ABB_AVLBLNC", strDepositBalance),
                                                            new SqlParameter("@ABB_CRDBLNC", strAvailableCreditBalance), new SqlParameter("@ABB_CYCDAYS", strPaymentCycleDays),
                                                            new SqlParameter("@STATUS", "UPDATEBAL"), new SqlParameter("@UPDATEDATE", dtReponseTime)).Tables[0].Rows[0][0].ToString();

                   // A database NULL reads as an empty string through ToString, and the literal
                   // text null is handled the same way; both mean nothing is held.
                   if (strCycleHoldBalance == "" || strCycleHoldBalance == "null")
                   {
                       strCycleHoldBalance = "0";
                   }


                   // These conversions use the current culture; a non-numeric value, or cycle days
                   // with a fractional part, throws and yields ER-305.
                   decimal decDepositBalance = Convert.ToDecimal(strDepositBalance.ToString());
                   decimal decAvailableCreditBalance = Convert.ToDecimal(strAvailableCreditBalance.ToString());
                   long iPaymentCycleDays = Convert.ToInt64(strPaymentCycleDays.ToString());
                   decimal decCycleHoldBalance = Convert.ToDecimal(strCycleHoldBalance);

                   // The first pass computes Balance. Deposit 500 with hold 200 gives 300. Deposit
                   // 200, hold 200, credit 1000 and 30 cycle days use up the deposit, so credit
                   // minus hold, 800, is taken instead.
                   if (decDepositBalance >= decCycleHoldBalance)
                   {
                       decBalance = decDepositBalance - decCycleHoldBalance;
                       if (decBalance == 0 && iPaymentCycleDays > 0)
                       {
                           decBalance = decAvailableCreditBalance - decCycleHoldBalance;
                       }
                   }
                   else if (decDepositBalance >= 0)
                   {
                       // Reached only when the deposit is non-negative but below the hold, so
                       // decDiff is always negative here and the inner test always passes.
                       // DisplayDB becomes minus the uncovered part, so deposit 100 and hold 150
                       // give -50, and the second pass leaves that value in place.
                       decimal decDiff = decDepositBalance - decCycleHoldBalance;
                       decimal decCollectedHB = Math.Abs(decDiff);

                       decDisplayDB = decDisplayDB - decCollectedHB;

                       if (decDiff < 0)
                       {
                           if (iPaymentCycleDays > 0)
                           {
                               // With a credit cycle the uncovered part comes out of credit:
                               // credit 1000, deposit 100 and hold 150 give 950 as both DisplayCB
                               // and Balance. This reassigns decAvailableCreditBalance for the
                               // rest of the method, while the reply still shows the raw credit
                               // string.
                               decAvailableCreditBalance = decAvailableCreditBalance + decDiff;
                               decDisplayCB = decAvailableCreditBalance;
                               decBalance = decDisplayCB;
                           }
                           else
                           {
                               // Without a cycle, zero deposit and zero credit give minus the
                               // hold, so hold 150 gives -150. Otherwise the deposit itself is the
                               // balance, for example 100, with no hold subtracted.
                               decBalance = (decDepositBalance == 0 && decAvailableCreditBalance == 0) ? (decDepositBalance - decAvailableCreditBalance) - decCycleHoldBalance : decDepositBalance;
                           }
                       }
                   }
                   else if (iPaymentCycleDays > 0)
                   {
                       // A negative deposit with a credit cycle falls back on credit alone: credit
                       // 1000 and hold 150 give 850, and the negative deposit is not subtracted.
                       decBalance = decAvailableCreditBalance - decCycleHoldBalance;
                   }
                   else
                   {
                       // A negative deposit without a cycle adds debt and hold into one negative
                       // figure: deposit -50 and hold 30 give -80.
                       decBalance = (Math.Abs(decDepositBalance) + Math.Abs(decCycleHoldBalance)) * -1;
                   }

                   // The second pass repeats the same four-way split on deposit versus hold but
                   // sets only the display figures; decBalance is final at this point.
                   if (decDepositBalance >= decCycleHoldBalance)
                   {
                       decDisplayDB = decDepositBalance - decCycleHoldBalance;
                       decDisplayCB = decAvailableCreditBalance;

                       // When deposit-after-holds plus credit is zero on a credit-cycle account,
                       // the figures switch to the same negative-deposit form used in the last two
                       // branches below.
                       if ((decDisplayDB + decDisplayCB == 0) && iPaymentCycleDays > 0)
                       {
                           decimal decDiff = decAvailableCreditBalance - decCycleHoldBalance;
                           decDisplayDB = (Math.Abs(decDepositBalance) + Math.Abs(decCycleHoldBalance)) * -1;
                           decDisplayCB = decDiff;
                       }
                   }
                   else if (decDepositBalance >= 0)
                   {
                       // This branch can change only DisplayCB, and only for credit-cycle
                       // accounts. DisplayDB keeps the negative uncovered amount from the first
                       // pass, and without a cycle DisplayCB stays 0.
                       decimal decDiff = (decDepositBalance - decCycleHoldBalance);

                       if (decDiff < 0)
                       {
                           if (iPaymentCycleDays > 0)
                           {
                               decDisplayCB = decAvailableCreditBalance + decDiff;
                           }
                       }
                   }
                   else if (iPaymentCycleDays > 0)
                   {
                       // For a negative deposit, DisplayDB is debt plus hold, negated, and
                       // DisplayCB is credit minus hold. Deposit -50, hold 30 and credit 1000 give
                       // -80 and 970.
                       decimal decDiff = decAvailableCreditBalance - decCycleHoldBalance;
                       decDisplayDB = (Math.Abs(decDepositBalance) + Math.Abs(decCycleHoldBalance)) * -1;
                       decDisplayCB = decDiff;
                   }
                   else
                   {
                       // Same result as the branch above, so the cycle test makes no difference to
                       // the display figures for a negative deposit.
                       decimal decDiff = decAvailableCreditBalance - decCycleHoldBalance;
                       decDisplayDB = (Math.Abs(decDepositBalance) + Math.Abs(decCycleHoldBalance)) * -1;
                       decDisplayCB = decDiff;
                   }

                   // Remote balances are echoed as the received strings. The display figures are
                   // formatted to two decimals while Balance keeps the decimal's own scale, and
                   // LastUpdate reads the clock again rather than reusing the stored time.
                   strXmlResponse.Append("<Response>");
                   strXmlResponse.Append("<Status>Success</Status>");
                   strXmlResponse.Append("<AgencyCurrency>" + strAgencyCurrency.ToString() + "</AgencyCurrency>");
                   strXmlResponse.Append("<DepositBalance>" + strDepositBalance.ToString() + "</DepositBalance>");
                   strXmlResponse.Append("<AvailableCreditBalance>" + strAvailableCreditBalance.ToString() + "</AvailableCreditBalance>");
                   strXmlResponse.Append("<PaymentCycleDays>" + strPaymentCycleDays.ToString() + "</PaymentCycleDays>");
                   strXmlResponse.Append("<HoldBalance>" + decCycleHoldBalance.ToString() + "</HoldBalance>");
                   strXmlResponse.Append("<LastUpdate>" + DateTime.Now.ToString("dddd, dd MMMM yyyy HH:mm:ss") + "</LastUpdate>");
                   strXmlResponse.Append("<DisplayDB>" + decDisplayDB.ToString("0.00") + "</DisplayDB>");
                   strXmlResponse.Append("<DisplayCB>" + decDisplayCB.ToString("0.00") + "</DisplayCB>");
                   strXmlResponse.Append("<Balance>" + decBalance.ToString() + "</Balance>");
                   strXmlResponse.Append("</Response>");
               }

           }
           catch (Exception ee)
           {
               // Configuration, network, parsing and database exceptions all end here. The
               // description carries the inner exception's full text, including its stack trace,
               // when there is one, otherwise just the message.
               strXmlResponse.Append("<Response>");
               strXmlResponse.Append("<Status>Error</Status>");
               strXmlResponse.Append("<StatusCode>ER-305</StatusCode>");
               strXmlResponse.Append("<Description>" + (ee.InnerException != null ? ee.InnerException.ToString() : ee.Message) + "</Description>");
               strXmlResponse.Append("</Response>");
           }
           finally
           {
               // The request stream was already closed after writing, so disposing it again has no
               // further effect; closing the response releases its connection on both success and
               // failure.
               if (eBossStream != null) eBossStream.Dispose();
               if (objResponse != null) objResponse.Close();
           }
           return strXmlResponse.ToString();
       }

       /// <summary>
       /// strMode selects one of four ledger operations for a booking. Any other value, including a
       /// different casing, returns an empty string because no branch appends anything.
       /// </summary>
       public string MakeMyPayment(string xmlRequest, string strMode)
       {
           StringBuilder strXmlResponse = new StringBuilder();
           decimal decBalance = 0;
           try
           {
               // Hold reads every field from the first MakeMyPayment element. A missing child
               // makes First throw, which is logged and returned as ER-305, and Amount must be a
               // decimal in the current culture.
               if (strMode == "Hold")
               {
                   XDocument doc = XDocument.Parse(xmlRequest);
                   string BRN = Convert.ToString((from el in doc.Descendants("MakeMyPayment").Elements("BRN") select el).First().Value.ToString());
                   string Service = Convert.ToString((from el in doc.Descendants("MakeMyPayment").Elements("Service") select el).First().Value.ToString());
                   string AgencyCode = Convert.ToString((from el in doc.Descendants("MakeMyPayment").Elements("AgencyCode") select el).First().Value.ToString());
                   string AgencyName = Convert.ToString((from el in doc.Descendants("MakeMyPayment").Elements("AgencyName") select el).First().Value.ToString());
                   string BranchCode = Convert.ToString((from el in doc.Descendants("MakeMyPayment").Elements("BranchCode") select el).First().Value.ToString());
                   string BranchName = Convert.ToString((from el in doc.Descendants("MakeMyPayment").Elements("BranchName") select el).First().Value.ToString());

                   string Currency = Convert.ToString((from el in doc.Descendants("MakeMyPayment").Elements("Currency") select el).First().Value.ToString());
                   decimal decAmount = Convert.ToDecimal((from el in doc.Descendants("MakeMyPayment").Elements("Amount") select el).First().Value.ToString());
                   string HoldUser = Convert.ToString((from el in doc.Descendants("MakeMyPayment").Elements("HoldUser") select el).First().Value.ToString());

                   // Names arrive with and_ standing in for an ampersand and are restored before
                   // the balance lookup, so A and_ B becomes A & B.
                   string strReplacedAgencyName = AgencyName.Replace("and_", "&");
                   string strReplacedBranchName = BranchName.Replace("and_", "&");

                   // The balance reply is built by concatenation and can carry raw ampersands from
                   // remote text, so they are replaced with 'and' before parsing.
                   XDocument xDocBalance = XDocument.Parse(DisplayMyBalance(AgencyCode, strReplacedAgencyName, BranchCode, strReplacedBranchName).Replace("&", "and"));
                   // Balance errors are passed through with their code and description.
                   // eBossDescription exists only on ER-303 replies, so for ER-305 the cast yields
                   // null and ?? substitutes an empty string.
                   if (xDocBalance.Element("Response").Element("Status").Value == "Error")
                   {
                       string StatusCode = xDocBalance.Element("Response").Element("StatusCode").Value.ToString();
                       string Desc = xDocBalance.Element("Response").Element("Description").Value.ToString();
                       string SMSDesc = "Error Code: " + StatusCode + ". " + Desc;
                       string eBossDesc = (string)xDocBalance.Element("Response").Element("eBossDescription") ?? "";

                       strXmlResponse.Append("<Response>");
                       strXmlResponse.Append("<Status>Error</Status>");
                       strXmlResponse.Append("<StatusCode>" + StatusCode.ToString() + "</StatusCode>");
                       strXmlResponse.Append("<Description>" + Desc.ToString() + "</Description>");
                       strXmlResponse.Append("<eBossDescription>" + eBossDesc.ToString() + "</eBossDescription>");
                       strXmlResponse.Append("</Response>");
                   }
                   else
                   {
                       decBalance = Convert.ToDecimal(xDocBalance.Element("Response").Element("Balance").Value.ToString());
                       // Funds suffice when the computed balance is at least the amount: balance
                       // 300 allows 300, while 299.99 does not. Only then is the ledger row
                       // inserted under the hold user.
                       if (decBalance >= decAmount)
                       {
                           SqlHelper.ExecuteNonQuery(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "B2B_InsertLedgerTransaction",
                              new SqlParameter("@ATD_BRN", BRN), new SqlParameter("@ATD_SERVICE", Service), new SqlParameter("@ATD_AGENCYCODE", AgencyCode),
                              new SqlParameter("@ATD_BRANCHCODE", BranchCode), new SqlParameter("@ATD_CURRENCY", Currency), new SqlParameter("@ATD_AMOUNT", decAmount), new SqlParameter("@ATD_USERID", HoldUser));

                           strXmlResponse.Append("<Response>");
                           strXmlResponse.Append("<Status>Success</Status>");
                           strXmlResponse.Append("<StatusCode>1</StatusCode>");
                           strXmlResponse.Append("<Description>" + "This Booking has been Hold Successfully" + "</Description>");
                           strXmlResponse.Append("</Response>");
                       }
                       else
                       {
                           // Insufficient balance is reported with StatusCode 0, and no ledger row
                           // is written.
                           strXmlResponse.Append("<Response>");
                           strXmlResponse.Append("<Status>Error</Status>");
                           strXmlResponse.Append("<StatusCode>0</StatusCode>");
                           strXmlResponse.Append("<Description>Processing Error, Customer does not have Sufficient Balance" + "</Description>");
                           strXmlResponse.Append("</Response>");
                       }
                   }
               }
               else if (strMode == "Commit")
               {
                   // Commit, Release and Invoiced differ only in the MODE value passed. Each reads
                   // just the BRN, ignores how many rows the procedure affected, and echoes the
                   // BRN in StatusCode.
                   XDocument doc = XDocument.Parse(xmlRequest);
                   string myBRN = Convert.ToString((from el in doc.Descendants("MakeMyPayment").Elements("BRN") select el).First().Value.ToString());
                   SqlHelper.ExecuteNonQuery(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "B2B_UpdateLedgerTransaction", new SqlParameter("@ATD_BRN", myBRN), new SqlParameter("@MODE", "Commit"));

                   strXmlResponse.Append("<Response>");
                   strXmlResponse.Append("<Status>Success</Status>");
                   strXmlResponse.Append("<StatusCode>" + myBRN.ToString() + "</StatusCode>");
                   strXmlResponse.Append("<Description>" + "This Booking has been Commit Successfully" + "</Description>");
                   strXmlResponse.Append("</Response>");
               }
               else if (strMode == "Release")
               {
                   // Same steps as Commit, with MODE Release.
                   XDocument doc = XDocument.Parse(xmlRequest);
                   string myBRN = Convert.ToString((from el in doc.Descendants("MakeMyPayment").Elements("BRN") select el).First().Value.ToString());
                   SqlHelper.ExecuteNonQuery(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "B2B_UpdateLedgerTransaction", new SqlParameter("@ATD_BRN", myBRN), new SqlParameter("@MODE", "Release"));

                   strXmlResponse.Append("<Response>");
                   strXmlResponse.Append("<Status>Success</Status>");
                   strXmlResponse.Append("<StatusCode>" + myBRN.ToString() + "</StatusCode>");
                   strXmlResponse.Append("<Description>" + "This Booking has been Release Successfully" + "</Description>");
                   strXmlResponse.Append("</Response>");
               }
               else if (strMode == "Invoiced")
               {
                   // Same steps as Commit, with MODE Invoiced.
                   XDocument doc = XDocument.Parse(xmlRequest);
                   string myBRN = Convert.ToString((from el in doc.Descendants("MakeMyPayment").Elements("BRN") select el).First().Value.ToString());
                   SqlHelper.ExecuteNonQuery(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "B2B_UpdateLedgerTransaction", new SqlParameter("@ATD_BRN", myBRN), new SqlParameter("@MODE", "Invoiced"));

                   strXmlResponse.Append("<Response>");
                   strXmlResponse.Append("<Status>Success</Status>");
                   strXmlResponse.Append("<StatusCode>" + myBRN.ToString() + "</StatusCode>");
                   strXmlResponse.Append("<Description>" + "This Booking has been Invoiced Successfully" + "</Description>");
                   strXmlResponse.Append("</Response>");
               }
           }
           catch (Exception ee)
           {
               // Failures from any mode are written to the shared error log before the ER-305
               // reply is built.
               ErrorLog ErrorLog = new ErrorLog();
               ErrorLog.InsertExceptionLogging("B2B", ee, "SELNOLOR.Domain.Basic", "SELNOLORServiceImpl", "SELNOLORServiceImpl", "MakePayment", "http://uat.service.example/Service.svc");

               strXmlResponse.Append("<Response>");
               strXmlResponse.Append("<Status>Error</Status>");
               strXmlResponse.Append("<StatusCode>ER-305</StatusCode>");
               strXmlResponse.Append("<Description>" + (ee.InnerException != null ? ee.InnerException.ToString() : ee.Message) + "</Description>");
               strXmlResponse.Append("</Response>");
           }
           return strXmlResponse.ToString();
       }

       /// <summary>
       /// Returns the affected-row count reported by ExecuteNonQuery. There is no catch, so
       /// database errors reach the client as a fault.
       /// </summary>
       public int UpdateBookingStatus(string BRN, string Remark)
       {
           return SqlHelper.ExecuteNonQuery(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "HTL_UpdateBookingStatus",
            new SqlParameter("@BRN", BRN), new SqlParameter("@Remark", Remark));
       }

       /// <summary>
       /// Calls the MakePayment procedure with fields from the first HoldandCommit element and
       /// returns the STATUS value of its single result row.
       /// </summary>
       public string MakePayment(string xmlRequest)
       {
           StringBuilder strXmlResponse = new StringBuilder();
           string strResponse = string.Empty;
           try
           {
               XDocument doc = XDocument.Parse(xmlRequest);
               // Amount is converted to decimal before being passed and every other field goes
               // through as text; a missing element makes First throw into the catch below.
               DataSet ds = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "MakePayment", new SqlParameter("@ATD_BRN", Convert.ToString((from el in doc.Descendants("HoldandCommit").Elements("BRN") select el).First().Value.ToString())), new SqlParameter("@ATD_SERVICE", Convert.ToString((from el in doc.Descendants("HoldandCommit").Elements("Service") select el).First().Value.ToString())), new SqlParameter("@ATD_AGENCYID", Convert.ToString((from el in doc.Descendants("HoldandCommit").Elements("AgencyID") select el).First().Value.ToString())), new SqlParameter("@ATD_AGENCYCODE", Convert.ToString((from el in doc.Descendants("HoldandCommit").Elements("AgencyCode") select el).First().Value.ToString())), new SqlParameter("@ATD_BRANCHID", Convert.ToString((from el in doc.Descendants("HoldandCommit").Elements("BranchID") select el).First().Value.ToString())), new SqlParameter("@ATD_CURRENCY", Convert.ToString((from el in doc.Descendants("HoldandCommit").Elements("Currency") select el).First().Value.ToString())), new SqlParameter("@ATD_AMOUNT", Convert.ToDecimal((from el in doc.Descendants("HoldandCommit").Elements("Amount") select el).First().Value.ToString())), new SqlParameter("@ATD_HOLDCOMMITSTATUS", Convert.ToString((from el in doc.Descendants("HoldandCommit").Elements("HoldStatus") select el).First().Value.ToString())), new SqlParameter("@ATD_STATUS", Convert.ToString((from el in doc.Descendants("HoldandCommit").Elements("Status") select el).First().Value.ToString())), new SqlParameter("@ATD_USERID", Convert.ToString((from el in doc.Descendants("HoldandCommit").Elements("HoldUser") select el).First().Value.ToString())));
               DataTable dtUser = new DataTable();
               dtUser = ds.Tables[0];

               // Only exactly one row yields a status. Zero or several rows return an empty
               // string, which a caller cannot tell apart from a blank STATUS.
               if (dtUser.Rows.Count == 1)
               {
                   foreach (DataRow dr in dtUser.Rows)
                   {
                       strResponse = dr["STATUS"].ToString();
                   }
               }
           }
           catch (Exception ex)
           {
               // An error returns an Exception XML fragment carrying the message in place of a
               // status value, so callers must check for that shape.
               ErrorLog ErrorLog = new ErrorLog();
               ErrorLog.InsertExceptionLogging("B2B", ex, "SELNOLOR.Domain.Basic", "SELNOLORServiceImpl", "SELNOLORServiceImpl", "MakePayment", "http://uat.service.example/Service.svc");

               strXmlResponse.Append("<Exception>");
               strXmlResponse.Append("<Error>" + ex.Message.ToString() + "</Error>");
               strXmlResponse.Append("</Exception>");
               return strXmlResponse.ToString();
           }

           return strResponse;
       }

       /// <summary>
       /// Passes the first UpdatePayment element's fields to the UpdatePayment procedure and
       /// returns the affected-row count.
       /// </summary>
       public int UpdatePayment(string xmlRequest)
       {
           int iStatus = 0;
           StringBuilder strXmlResponse = new StringBuilder();
           string strResponse = string.Empty;
           try
           {
               XDocument doc = XDocument.Parse(xmlRequest);
               // INVOICESTATUS goes through Convert.ToBoolean, which accepts only True or False in
               // any casing, so 1 or yes throws and becomes a fault.
               iStatus = SqlHelper.ExecuteNonQuery(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "UpdatePayment", new SqlParameter("@ATD_BKINGSEQ", Convert.ToString((from el in doc.Descendants("UpdatePayment").Elements("BKINGSEQ") select el).First().Value.ToString())), new SqlParameter("@ATD_STATUS", Convert.ToString((from el in doc.Descendants("UpdatePayment").Elements("STATUS") select el).First().Value.ToString())), new SqlParameter("@ATD_AGENCYID", Convert.ToString((from el in doc.Descendants("UpdatePayment").Elements("AGENCYID") select el).First().Value.ToString())), new SqlParameter("@ATD_BRANCHID", Convert.ToString((from el in doc.Descendants("UpdatePayment").Elements("BRANCHID") select el).First().Value.ToString())), new SqlParameter("@ATD_INVOICESTATUS", Convert.ToBoolean((from el in doc.Descendants("UpdatePayment").Elements("INVOICESTATUS") select el).First().Value.ToString())));
           }
           catch (Exception ex)
           {
               // Failures are logged, then rethrown as a FaultException whose reason is the
               // message wrapped in Exception XML. The caller therefore gets a fault rather than a
               // status of 0.
               ErrorLog ErrorLog = new ErrorLog();
               ErrorLog.InsertExceptionLogging("B2B", ex, "SELNOLOR.Domain.Basic", "SELNOLORServiceImpl", "SELNOLORServiceImpl", "UpdatePayment", "http://uat.service.example/Service.svc");

               strXmlResponse.Append("<Exception>");
               strXmlResponse.Append("<Error>" + ex.Message.ToString() + "</Error>");
               strXmlResponse.Append("</Exception>");
               throw new FaultException(strXmlResponse.ToString());
           }
           return iStatus;
       }

       /// <summary>
       /// Returns 1 when the procedure yields at least one row in its first result set, whatever
       /// that row holds, and 0 otherwise; database errors are not caught.
       /// </summary>
       public int IsBalanceEnabledBranch(string BranchCode)
       {
           int Status = 0;
           DataSet ds = SqlHelper.ExecuteDataset(new SqlConnection(strConnectionString.ToString()), CommandType.StoredProcedure, "IsBalanceEnabledBranch",
               new SqlParameter("@BranchCode", BranchCode));
           if (ds.Tables.Count >= 1 && ds.Tables[0].Rows.Count >= 1)
           {
               Status = 1;
           }
           return Status;
       }

       /// <summary>
       /// Checks whether a booking amount fits the given balances, returning 1 or 0. It uses only
       /// its arguments and, unlike DisplayMyBalance, subtracts no hold amounts.
       /// </summary>
       public int CheckMyBalance(decimal DepositBalance, decimal AvailableCreditBalance, int PaymentCycleDays, decimal BookingAmount)
       {
           int iStatus = 0;
           decimal balance = 0m;

           // Without a payment cycle only the deposit counts, so a deposit of 100 against a
           // booking of 150 returns 0.
           if (PaymentCycleDays <= 0)
           {
               balance = DepositBalance;
           }
           else
           {
               // With a cycle a positive deposit adds to credit, so 100 plus 500 gives 600. A zero
               // or negative deposit is ignored and only credit counts, so a deposit of -100 with
               // credit 500 still allows a booking of 450.
               if (DepositBalance > 0)
               {
                   balance = DepositBalance + AvailableCreditBalance;
               }
               else
               {
                   balance = AvailableCreditBalance;
               }
           }

           // Equality passes: a balance exactly equal to the booking amount returns 1.
           if (balance >= BookingAmount)
           {
               iStatus = 1;
           }
           else
           {
               iStatus = 0;
           }

           return iStatus;
       }
    }
}
