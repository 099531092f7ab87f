/*
 * Exercises the service's agency and branch balance operations end to end through Service.Client
 * and checks each reply against rows read back with Db.Query. The helpers set up the accounts
 * first: they create agencies and branches directly in the database, open funded accounts through
 * CallEBoss, or store balances through UpdateAgencyBranchBalance. Every code and BRN comes from
 * Service.Unique, so the tests can share tables without reading each other's rows. The tests cover
 * holds and their later modes, booking payments and the ledger, balance checks, low-balance
 * settings, fund allocation, and the exception log.
 */
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Backend.Tests
{
    /// <summary>Holds and payments on an agency's balance, balance checks, low balance, fund allocation, error log.</summary>
    public class BalanceTests
    {
        /// <summary>
        /// The endpoint and credentials go with each CallEBoss call in OpenEBossAgency; the fields
        /// are internal, so other test classes in the assembly can reach them.
        /// </summary>
        internal const string EBossUrl = "http://127.0.0.1:8091/", EBossUser = "b2bapi", EBossPassword = "b2bapi-secret";

        /// <summary>Opens an agency account at the eBoss stand-in and books a receipt on it.</summary>
        internal static void OpenEBossAgency(string code, decimal receipt)
        {
            // Opening the agency must answer exactly "1" before the receipt is booked, because the
            // receipt needs the agency to exist.
            Assert.Equal("1", Service.Client.CallEBoss(
                $"<Request><Header><TblName>agency</TblName></Header><Body><AgencyCode>{code}</AgencyCode><AgencyName>Agency {code}</AgencyName><Currency>AED</Currency></Body></Request>",
                EBossUrl, "agency", code, EBossUser, EBossPassword));
            // The receipt reply echoes the currency and the amount to two decimals, so a receipt
            // of 500 must answer "AED 500.00".
            Assert.Equal($"AED {receipt:0.00}", Service.Client.CallEBoss(
                $"<Request><Header><TblName>receipt</TblName></Header><Body><AgencyCode>{code}</AgencyCode><Amount>{receipt}</Amount></Body></Request>",
                EBossUrl, "receipt", code, EBossUser, EBossPassword));
        }

        /// <summary>
        /// Inserts an active AED agency straight into AgencyMaster and reads back the generated
        /// AgencyID by code; the unique code makes Rows[0] the new row.
        /// </summary>
        static (int Id, string Code) NewAgency()
        {
            string code = Service.Unique("AG");
            Db.Execute("INSERT INTO AgencyMaster (AgencyCode, AgencyName, AgencyCurrency, Status) VALUES (@c, @n, 'AED', 'Active')",
                new SqlParameter("@c", code), new SqlParameter("@n", "Agency " + code));
            return (System.Convert.ToInt32(Db.Query("SELECT AgencyID FROM AgencyMaster WHERE AgencyCode = @c", new SqlParameter("@c", code)).Rows[0][0]), code);
        }

        /// <summary>
        /// With the defaults, the branch has its own balance and checks enabled. The tests pass
        /// balanceType 1 for a branch that spends from its agency's account, and balanceCheck
        /// "false" to make IsBalanceEnabledBranch answer 0.
        /// </summary>
        static (int Id, string Code) NewBranch(int agencyId, int balanceType = 0, string balanceCheck = "true")
        {
            string code = Service.Unique("BR");
            Db.Execute("INSERT INTO BranchMaster (BranchCode, AgencyID, BranchName, BranchCurrency, BalanceType, BalanceCheck) VALUES (@c, @a, @n, 'AED', @t, @k)",
                new SqlParameter("@c", code), new SqlParameter("@a", agencyId), new SqlParameter("@n", "Branch " + code),
                new SqlParameter("@t", balanceType), new SqlParameter("@k", balanceCheck));
            return (System.Convert.ToInt32(Db.Query("SELECT BranchID FROM BranchMaster WHERE BranchCode = @c", new SqlParameter("@c", code)).Rows[0][0]), code);
        }

        /// <summary>Stores an account's balance as eBoss gave it, through the UpdateAgencyBranchBalance operation.</summary>
        static void StoreBalance(string agencyCode, string branchCode, decimal deposit, decimal credit, int days) =>
            Service.Client.UpdateAgencyBranchBalance(agencyCode, branchCode, "AED", deposit.ToString("0.00"), credit.ToString("0.00"),
                days.ToString(), "UPDATE", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

        /// <summary>
        /// Sends a MakeMyPayment request in mode "Hold" with an empty branch code and name, so only
        /// the agency code names the account; callers parse or search the reply text.
        /// </summary>
        static string Hold(string brn, string agencyCode, decimal amount) => Service.Client.MakeMyPayment(
            $"<MakeMyPayment><BRN>{brn}</BRN><Service>Hotel</Service><AgencyCode>{agencyCode}</AgencyCode><AgencyName>Agency {agencyCode}</AgencyName>" +
            $"<BranchCode></BranchCode><BranchName></BranchName><Currency>AED</Currency><Amount>{amount}</Amount><HoldUser>u1</HoldUser></MakeMyPayment>", "Hold");

        /// <summary>
        /// Only builds the HoldandCommit XML. Later a test replaces "&gt;Hold&lt;" to move the
        /// booking to Commit, and this touches only HoldStatus because no other element holds
        /// exactly "Hold".
        /// </summary>
        static string BookingPayment(string brn, (int Id, string Code) agency, int branchId, decimal amount) =>
            $"<HoldandCommit><BRN>{brn}</BRN><Service>Hotel</Service><AgencyID>{agency.Id}</AgencyID><AgencyCode>{agency.Code}</AgencyCode>" +
            $"<BranchID>{branchId}</BranchID><Currency>AED</Currency><Amount>{amount}</Amount><HoldStatus>Hold</HoldStatus><Status>Pending</Status><HoldUser>u1</HoldUser></HoldandCommit>";

        /// <summary>
        /// Sends only the BRN with the new mode, so the service must find the earlier hold by BRN
        /// alone.
        /// </summary>
        static string Mode(string brn, string mode) => Service.Client.MakeMyPayment($"<MakeMyPayment><BRN>{brn}</BRN></MakeMyPayment>", mode);

        /// <summary>
        /// Reads the Balance element of the DisplayMyBalance reply with the branch arguments empty;
        /// a reply without that element makes the test throw instead of comparing.
        /// </summary>
        static decimal Balance(string agencyCode) =>
            decimal.Parse(XDocument.Parse(Service.Client.DisplayMyBalance(agencyCode, "Agency " + agencyCode, "", "")).Root.Element("Balance").Value);

        /// <summary>
        /// Orders by ATD_TXNID descending, so Rows[0] is the newest ledger row for the BRN and
        /// reflects its latest mode.
        /// </summary>
        static string LedgerStatus(string brn) =>
            (string)Db.Query("SELECT ATD_HOLDCOMMITSTATUS FROM AgencyTransactionDetails WHERE ATD_BRN = @b ORDER BY ATD_TXNID DESC",
                new SqlParameter("@b", brn)).Rows[0][0];

        /// <summary>
        /// The log keeps rows from every test, so callers compare counts taken before and after
        /// their calls rather than absolute numbers.
        /// </summary>
        static int ExceptionRows(string method) => System.Convert.ToInt32(Db.Query(
            "SELECT COUNT(*) FROM ExceptionLogDetails WHERE ELD_EXMETHOD = @m", new SqlParameter("@m", method)).Rows[0][0]);

        [Fact]
        public void HoldsLowerTheBalanceUntilReleasedOrInvoiced()
        {
            string agency = Service.Unique("AG");
            // The receipt of 500 is the starting balance for the whole trace below.
            OpenEBossAgency(agency, 500);
            string brn1 = Service.Unique("9"), brn2 = Service.Unique("9"), brn3 = Service.Unique("9");

            // Holding 120 out of 500 leaves 380.
            Assert.Contains("Hold Successfully", Hold(brn1, agency, 120));
            Assert.Equal(380m, Balance(agency));
            // 400 is more than the 380 left, so the hold is refused with StatusCode "0".
            var refused = XDocument.Parse(Hold(brn2, agency, 400)).Root;               // more than is left
            Assert.Equal("0", refused.Element("StatusCode").Value);
            Assert.Contains("does not have Sufficient Balance", refused.Element("Description").Value);
            // The second hold of 100 fits and leaves 280.
            Assert.Contains("Hold Successfully", Hold(brn3, agency, 100));
            Assert.Equal(280m, Balance(agency));

            Assert.Contains("Commit Successfully", Mode(brn1, "Commit"));              // committed, not yet invoiced: still held
            Assert.Equal("Commit", LedgerStatus(brn1));
            Assert.Equal(280m, Balance(agency));
            // Releasing brn3 returns its 100, taking the balance from 280 to 380.
            Assert.Contains("Release Successfully", Mode(brn3, "Release"));
            Assert.Equal("Release", LedgerStatus(brn3));
            Assert.Equal(380m, Balance(agency));
            // Invoicing brn1 returns its 120, taking the balance from 380 back to the full 500.
            Assert.Contains("Invoiced Successfully", Mode(brn1, "Invoiced"));
            Assert.Equal("Invoiced", LedgerStatus(brn1));
            Assert.Equal(500m, Balance(agency));
            // The refused hold wrote no ledger row at all.
            Assert.Equal(0, Db.Query("SELECT 1 FROM AgencyTransactionDetails WHERE ATD_BRN = @b", new SqlParameter("@b", brn2)).Rows.Count);
        }

        [Fact]
        public void HoldPassesOnDisplayMyBalanceErrors()
        {
            // The agency code was never opened with CallEBoss, so the balance lookup fails, and
            // Hold reports ER-303 with the lookup's own text in eBossDescription.
            var reply = XDocument.Parse(Hold(Service.Unique("9"), Service.Unique("NOAG"), 10)).Root;
            Assert.Equal("ER-303", reply.Element("StatusCode").Value);
            Assert.Contains("eBoss Processing Error", reply.Element("Description").Value);
            Assert.NotEqual("", reply.Element("eBossDescription").Value);
            // An unknown mode gives an empty reply, not an error element.
            Assert.Equal("", Mode(Service.Unique("9"), "hold"));                       // modes are case-sensitive
        }

        [Fact]
        public void BookingPaymentIsRecordedUpdatedAndGivenToTheBooking()
        {
            var agency = NewAgency();
            var branch = NewBranch(agency.Id);
            // The two rounds use amounts 75 and 150, so each booking can be checked for its own
            // amount.
            foreach (int n in new[] { 1, 2 })
            {
                string tmid = Service.Unique("TM");
                Db.Execute("INSERT INTO HTL_BookingDetails (HBK_TMID, HBK_AGENCYID, HBK_STATUS) VALUES (@t, @a, 'Hold')",
                    new SqlParameter("@t", tmid), new SqlParameter("@a", agency.Id.ToString()));
                // The booking's generated HBK_BKINGSEQ serves as the BRN for the payment calls.
                string brn = Db.Query("SELECT HBK_BKINGSEQ FROM HTL_BookingDetails WHERE HBK_TMID = @t", new SqlParameter("@t", tmid)).Rows[0][0].ToString();
                string payment = BookingPayment(brn, agency, branch.Id, n * 75);
                Assert.Equal("Hold", Service.Client.MakePayment(payment));
                Assert.Equal("Commit", Service.Client.MakePayment(payment.Replace(">Hold<", ">Commit<")));   // the same booking moves on
                Assert.Equal(1, Service.Client.UpdatePayment(
                    $"<UpdatePayment><BKINGSEQ>{brn}</BKINGSEQ><STATUS>Confirmed</STATUS><AGENCYID>{agency.Id}</AGENCYID><BRANCHID>{branch.Id}</BRANCHID><INVOICESTATUS>true</INVOICESTATUS></UpdatePayment>"));
                Assert.Equal(1, Service.Client.UpdateBookingStatus(brn, "paid " + n));
                var booking = Db.Query("SELECT HBK_STATUS, HBK_REMARK FROM HTL_BookingDetails WHERE HBK_BKINGSEQ = @b", new SqlParameter("@b", brn)).Rows[0];
                Assert.Equal(new object[] { "Confirmed", "paid " + n }, booking.ItemArray);
                var ledger = Db.Query("SELECT ATD_HOLDCOMMITSTATUS, ATD_BRANCHCODE, ATD_AMOUNT, ATD_INVOICESTATUS FROM AgencyTransactionDetails WHERE ATD_BRN = @b",
                    new SqlParameter("@b", brn));
                Assert.Single(ledger.Rows);
                // The ledger row holds the branch code resolved from the BranchID that was sent,
                // and the amount n * 75, for example 150 in the second round.
                Assert.Equal(new object[] { "Commit", branch.Code, n * 75m }, ledger.Rows[0].ItemArray.Take(3).ToArray());
                // INVOICESTATUS "true" is stored as 1.
                Assert.Equal(1, System.Convert.ToInt32(ledger.Rows[0][3]));
            }
            Assert.Equal(0, Service.Client.UpdateBookingStatus("0", "none"));         // no such booking

            var shared = NewBranch(agency.Id, balanceType: 1);                         // spends from its agency's account
            // The agency account is stored with 1000 and no credit.
            StoreBalance(agency.Code, "", 1000, 0, 0);
            Assert.Equal("Hold", Service.Client.MakePayment(BookingPayment(Service.Unique("9"), agency, shared.Id, 900)));
            // The balanceType 1 branch reports its agency's account, so 1000 minus the 900 hold
            // gives "AED 100.00".
            Assert.Equal("AED 100.00", Service.Client.GetBranchBalance(shared.Id));
        }

        [Fact]
        public void BadPaymentRequestsAreLoggedAsExceptions()
        {
            int make = ExceptionRows("MakePayment"), update = ExceptionRows("UpdatePayment");
            // A HoldandCommit request with only a BRN answers with error text instead of throwing.
            Assert.StartsWith("<Exception><Error>", Service.Client.MakePayment("<HoldandCommit><BRN>1</BRN></HoldandCommit>"));
            // UpdatePayment fails as a fault, not as a reply; the logged type is FormatException.
            Assert.Contains("<Error>", Service.Fault(() => Service.Client.UpdatePayment(
                "<UpdatePayment><BKINGSEQ>1</BKINGSEQ><STATUS>x</STATUS><AGENCYID>1</AGENCYID><BRANCHID>1</BRANCHID><INVOICESTATUS>1</INVOICESTATUS></UpdatePayment>")));
            // MakeMyPayment with an empty request in Commit mode answers ER-305, and its failure
            // is logged under MakePayment.
            Assert.StartsWith("<Response><Status>Error</Status><StatusCode>ER-305</StatusCode>", Service.Client.MakeMyPayment("<MakeMyPayment/>", "Commit"));
            Assert.Equal(make + 2, ExceptionRows("MakePayment"));
            Assert.Equal(update + 1, ExceptionRows("UpdatePayment"));
            var row = Db.Query("SELECT ELD_EXSERVICE, ELD_EXTYP, ELD_EXCLASS FROM ExceptionLogDetails WHERE ELD_EXMETHOD = 'UpdatePayment' ORDER BY ELD_ID DESC").Rows[0];
            Assert.Equal(new object[] { "B2B", "FormatException", "SELNOLORServiceImpl" }, row.ItemArray);
        }

        [Fact]
        public void BalanceChecksAnswerFromTheStoredAccounts()
        {
            var agency = NewAgency();
            var own = NewBranch(agency.Id);
            var shared = NewBranch(agency.Id, balanceType: 1, balanceCheck: "false");
            // The agency's own account has 500, stored with an empty branch code.
            StoreBalance(agency.Code, "", 500, 0, 0);
            StoreBalance(agency.Code, own.Code, 100, 50, 30);                          // cycle days: credit counts too

            // The agency check passes at exactly 500 and fails at 500.01, so an amount equal to
            // the balance is allowed.
            Assert.Equal("<CheckBalance><Status>1</Status></CheckBalance>", Service.Client.AgencyBalanceCheck(agency.Id.ToString(), "500"));
            Assert.Equal("<CheckBalance><Status>0</Status></CheckBalance>", Service.Client.AgencyBalanceCheck(agency.Id.ToString(), "500.01"));
            // The own branch has 100 deposit plus 50 credit, so 150 passes and 151 fails.
            Assert.Equal("<CheckBalance><Status>1</Status></CheckBalance>", Service.Client.CheckBalance(own.Id.ToString(), "150"));
            Assert.Equal("<CheckBalance><Status>0</Status></CheckBalance>", Service.Client.CheckBalance(own.Id.ToString(), "151"));
            // The branch with balanceCheck "false" is still answered from the agency's 500.
            Assert.Equal("<CheckBalance><Status>1</Status></CheckBalance>", Service.Client.CheckBalance(shared.Id.ToString(), "500"));  // the agency's account
            // An unknown branch ID answers Status 0, while a non-numeric amount answers error
            // text.
            Assert.Equal("<CheckBalance><Status>0</Status></CheckBalance>", Service.Client.CheckBalance("0", "1"));
            Assert.StartsWith("<Exception><Error>", Service.Client.CheckBalance(own.Id.ToString(), "ten"));

            Assert.Equal("AED 150.00", Service.Client.GetBranchBalance(own.Id));
            Assert.Equal("AED 500.00", Service.Client.GetBranchBalance(shared.Id));
            // Branch ID 0 matches nothing and answers a zero balance.
            Assert.Equal("AED 0.00", Service.Client.GetBranchBalance(0));
            var agencyRow = Service.Client.GetAgencyBalance(agency.Id).Tables[0].Rows[0];
            Assert.Equal(500m, agencyRow["Balance"]);
            Assert.Equal(agency.Code, agencyRow["AgencyCode"]);
            Assert.Equal(150m, Service.Client.GetBranchBalanceNew(own.Id).Tables[0].Rows[0]["Balance"]);
            var accounts = Service.Client.GetAgentBalance(agency.Code, "");
            // With an empty branch code, both the agency account (branch code "") and the branch
            // account come back, in that order; a branch code narrows this to one row.
            Assert.Equal(new[] { "", own.Code }, accounts.Rows.Cast<DataRow>().Select(r => (string)r["BranchCode"]).ToArray());
            Assert.Single(Service.Client.GetAgentBalance(agency.Code, own.Code).Rows);

            // Only the branch stored with balanceCheck "true" answers 1; the unchecked and unknown
            // branches both answer 0.
            Assert.Equal(1, Service.Client.IsBalanceEnabledBranch(own.Code));
            Assert.Equal(0, Service.Client.IsBalanceEnabledBranch(shared.Code));
            Assert.Equal(0, Service.Client.IsBalanceEnabledBranch("nobranch"));
        }

        [Fact]
        public void LowBalanceIsStoredForTheBranchOrTheAgency()
        {
            var agency = NewAgency();
            var branch = NewBranch(agency.Id);
            // Finds the branch by code and writes its LowBalanceAmount; the reply counts the rows
            // changed.
            Assert.Equal(1, Service.Client.UpdateLowBalanceDetails(
                $"<BalanceMaster><BranchCode>{branch.Code}</BranchCode><LowBalanceAmount>75.50</LowBalanceAmount><ModifiedBy>u1</ModifiedBy></BalanceMaster>"));
            // This call carries an AgencyMaster request keyed by AgencyID, and its values are read
            // back from the agency, not from a branch.
            Assert.Equal(1, Service.Client.UpdateLowBalanceDetailsforbranch(
                $"<AgencyMaster><AgencyID>{agency.Id}</AgencyID><LowBalanceAmount>200</LowBalanceAmount><LowBalanceAlertTo>a@b.example</LowBalanceAlertTo><ModifiedBy>u1</ModifiedBy></AgencyMaster>"));
            Assert.Equal(75.50m, Db.Query("SELECT LowBalanceAmount FROM BranchMaster WHERE BranchID = @b", new SqlParameter("@b", branch.Id)).Rows[0][0]);
            var agencyRow = Service.Client.GetAgencyBalance(agency.Id).Tables[0].Rows[0];
            Assert.Equal(new object[] { 200m, "a@b.example" }, new[] { agencyRow["LowBalanceAmount"], agencyRow["LowBalanceAlertTo"] });
            // An unknown branch code changes no row and answers 0.
            Assert.Equal(0, Service.Client.UpdateLowBalanceDetails(
                "<BalanceMaster><BranchCode>nobranch</BranchCode><LowBalanceAmount>1</LowBalanceAmount><ModifiedBy>u1</ModifiedBy></BalanceMaster>"));
        }

        [Fact]
        public void FundsAreAllocatedToBranchesAndMovedOnlyWithinWhatIsAllocated()
        {
            var agency = NewAgency();
            var first = NewBranch(agency.Id);
            var second = NewBranch(agency.Id);
            string id = agency.Id.ToString(), name = "Agency " + agency.Code;
            // A successful allocation answers an empty string.
            Assert.Equal("", Service.Client.AgencyBranchFundAllocation(id, name, first.Id.ToString(), "first", "200"));
            // A second allocation adds to the first, so this branch holds 200 + 50 = 250.
            Assert.Equal("", Service.Client.AgencyBranchFundAllocation(id, name, first.Id.ToString(), "first", "50"));   // added
            Assert.Equal("", Service.Client.AgencyBranchFundAllocation(id, name, second.Id.ToString(), "second", "100"));
            // AgencyBranchFundUpdate replaces the 100 with 300 instead of adding.
            Assert.Equal("", Service.Client.AgencyBranchFundUpdate(id, name, second.Id.ToString(), "second", "300"));    // replaced
            // an amount that is no number is an error, not the empty success answer
            Assert.StartsWith("<Exception><Error>", Service.Client.AgencyBranchFundAllocation(id, name, first.Id.ToString(), "first", "abc"));
            // A non-numeric amount fails in the update call just as it does in the allocation
            // call.
            Assert.StartsWith("<Exception><Error>", Service.Client.AgencyBranchFundUpdate(id, name, second.Id.ToString(), "second", "abc"));

            var list = Service.Client.GetBranchFundAllocation(id).Tables[0].Rows.Cast<DataRow>().ToList();
            // The rows come back with the first branch first, so list[0] and balanceId belong to
            // the branch holding 250.
            Assert.Equal(new[] { 250m, 300m }, list.Select(r => (decimal)r["AllocatedAmount"]).ToArray());
            string balanceId = list[0]["BalanceID"].ToString();

            // Each move targets the first branch's allocation unless a BalanceID is given, and
            // returns the single result row.
            DataRow Move(string txn, string amount, string balance = null) => Service.Client.UpdateFundAllocation(
                $"<UpdateFundAllocation><BalanceID>{balance ?? balanceId}</BalanceID><TXNType>{txn}</TXNType><Amount>{amount}</Amount><UserID>u1</UserID>" +
                $"<Remarks>test</Remarks><BranchId>{first.Id}</BranchId><AgencyId>{id}</AgencyId></UpdateFundAllocation>").Tables[0].Rows[0];
            // A debit of 100 takes 250 down to 150.
            var debit = Move("Debit", "100");
            Assert.Equal(new object[] { "Success", 150m }, new[] { debit["Status"], debit["AllocatedAmount"] });
            // A credit of 20 raises 150 to 170.
            Assert.Equal(170m, Move("Credit", "20")["AllocatedAmount"]);
            // 170.01 exceeds the 170 allocated, so the debit is refused.
            Assert.Equal("Insufficient Fund", Move("Debit", "170.01")["Status"]);
            // Only Debit and Credit are accepted as transaction types, and an unknown BalanceID is
            // refused as well.
            Assert.Equal("Invalid Transaction", Move("Refund", "1")["Status"]);
            Assert.Equal("Invalid Transaction", Move("Credit", "1", "999999999")["Status"]);
            // The refused moves left the allocation at 170.
            Assert.Equal(170m, Service.Client.GetBranchFundAllocation(id).Tables[0].Rows[0]["AllocatedAmount"]);
            // An empty request fails as a fault rather than as a status row.
            Assert.Contains("<Error>", Service.Fault(() => Service.Client.UpdateFundAllocation("<UpdateFundAllocation/>")));
        }
    }
}
