/*
 * Checks the payment calls against the database. Gateway attempts are inserted and then closed
 * once, as failed or paid. Payment info, logs and refunds are written and read back per booking.
 * ManagePayment stores or updates payments that CheckPayment then filters, and affiliate and bank
 * deposits are created and reported. Requests are XML built by Xml from name and value pairs,
 * except ManagePayment, which takes a typed object. Results are checked both through the service's
 * own reads and directly with Db.Query. Refused input shows up in two ways: some methods answer
 * with an Exception element, others throw a FaultException to the client, and each test expects
 * the way its method uses.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.ServiceModel;
using System.Text;
using SELNOLOR.Interface.Basic;
using Xunit;
using static Backend.Tests.Requests;

namespace Backend.Tests
{
    /// <summary>Payment gateway attempts, payment records, ManagePayment/CheckPayment, affiliate and account deposits.</summary>
    public class PaymentTests
    {
        // ---------------------------------------------------------------- payment gateway

        private static string PgInsertXml(string tmid, string amount = "250.75") =>
            Xml("PGTransaction", ("PMI_TMID", tmid), ("PMI_SERVICE", "Hotel"), ("PMI_ACTIONURL", "https://pg.example/pay"),
                ("PMI_BILLINGCUR", "AED"), ("PMI_BILLINGAMOUNT", amount), ("PMI_ISREQUESTED", "1"), ("PMI_ISAPPROVED", "0"),
                ("PMI_PGSUPPLIER", "PGX"), ("PMI_STATUS", "Requested"), ("PMI_REMARK", "start"));

        /// <summary>
        /// Shared by the failed and the paid close, so the two requests differ only in status,
        /// error and the paid close's extra fields. PMI_PAYINFOSEQ picks the attempt by the
        /// sequence InsertPGTransaction returned.
        /// </summary>
        private static (string, object)[] PgCloseFields(int seq, string status, string error) => new (string, object)[]
        {
            ("PMI_PAYINFOSEQ", seq), ("PMI_CARDTYPE", "CC"), ("PMI_CARDNO", "4111XXXXXXXX1111"), ("PMI_CUSNAME", "Ann Lee"),
            ("PMI_EXPMY", "1231"), ("PMI_BRAND", "VISA"), ("PMI_SHASIGN", "AB12"), ("PMI_ACTIONURL", "https://pg.example/back"),
            ("PMI_NCERRORCARDNO", ""), ("PMI_NCERRORCN", ""), ("PMI_NCERRORCVC", ""), ("PMI_NCERRORED", ""),
            ("PMI_NCERROR", error), ("PMI_REMARK", "closed"), ("PMI_STATUS", status),
        };

        private static string PgFailedXml(int seq, string error = "Card declined") =>
            Xml("PGTransaction", PgCloseFields(seq, "Failed", error));

        /// <summary>
        /// A paid close puts alias, order id and pay id in front of the shared fields. The pay id
        /// is PAY- plus the order id, e.g. O1 gives PAY-O1.
        /// </summary>
        private static string PgSuccessXml(int seq, string orderId) =>
            Xml("PGTransaction", new (string, object)[] { ("PMI_ALIAS", "ALIAS1"), ("PMI_ORDERID", orderId), ("PMI_PAYID", "PAY-" + orderId) }
                .Concat(PgCloseFields(seq, "Success", "")).ToArray());

        /// <summary>
        /// Reads the stored attempt directly by its sequence. Rows[0] throws when the attempt is
        /// missing, which fails the test.
        /// </summary>
        private static DataRow PgRow(int seq) =>
            Db.Query("SELECT PMI_TMID, PMI_BILLINGAMOUNT, PMI_STATUS, PMI_RESULT, PMI_ORDERID, PMI_NCERROR, PMI_CLOSEDDATE " +
                     "FROM PGTransactionDetails WHERE PMI_PAYINFOSEQ = @s", new SqlParameter("@s", seq)).Rows[0];

        [Fact]
        public void PaymentGateway_AttemptsInsertedThenClosedAsFailedOrPaid()
        {
            var svc = Service.Client;
            string tmFailed = Service.Unique("TM"), tmPaid = Service.Unique("TM"), order = Service.Unique("ORD");
            // Each insert returns the new sequence, and the later insert gets the higher one.
            int failed = svc.InsertPGTransaction(PgInsertXml(tmFailed));
            int paid = svc.InsertPGTransaction(PgInsertXml(tmPaid, "99"));
            Assert.True(failed > 0 && paid > failed, $"sequences {failed}, {paid}");

            // a close request missing an element is refused and changes nothing
            Assert.ThrowsAny<FaultException>(() => svc.UpdateFailedPGTransaction(PgFailedXml(failed).Replace("<PMI_SHASIGN>AB12</PMI_SHASIGN>", "")));
            // A close answers the number of rows it changed: 1 for an attempt still open.
            Assert.Equal(1, svc.UpdateFailedPGTransaction(PgFailedXml(failed)));
            Assert.Equal(1, svc.UpdateSuccessPGTransaction(PgSuccessXml(paid, order)));

            var f = PgRow(failed);
            Assert.Equal(tmFailed, f["PMI_TMID"]);
            Assert.Equal(250.75m, f["PMI_BILLINGAMOUNT"]);
            // The close sets PMI_RESULT to the same value as PMI_STATUS and keeps the gateway's
            // error text.
            Assert.Equal(("Failed", "Failed", "Card declined"), (f["PMI_STATUS"], f["PMI_RESULT"], f["PMI_NCERROR"]));
            // A failed close stores no order id, which reads as DBNull.
            Assert.IsType<DBNull>(f["PMI_ORDERID"]);
            var p = PgRow(paid);
            Assert.Equal(("Success", "Success", order), (p["PMI_STATUS"], p["PMI_RESULT"], p["PMI_ORDERID"]));
            // A paid close stamps PMI_CLOSEDDATE.
            Assert.IsType<DateTime>(p["PMI_CLOSEDDATE"]);
        }

        [Fact]
        public void PaymentGateway_AnAttemptClosesOnlyOnce_AndUnknownOrBadInputChangesNothing()
        {
            var svc = Service.Client;
            int seq = svc.InsertPGTransaction(PgInsertXml(Service.Unique("TM")));
            // The first close wins. Later closes of either kind match no row and answer 0, and
            // order O1 stays on the row.
            Assert.Equal(1, svc.UpdateSuccessPGTransaction(PgSuccessXml(seq, "O1")));
            Assert.Equal(0, svc.UpdateFailedPGTransaction(PgFailedXml(seq)));          // already closed
            Assert.Equal(0, svc.UpdateSuccessPGTransaction(PgSuccessXml(seq, "O2")));
            Assert.Equal(("Success", "O1"), (PgRow(seq)["PMI_RESULT"], PgRow(seq)["PMI_ORDERID"]));

            Assert.Equal(0, svc.UpdateFailedPGTransaction(PgFailedXml(int.MaxValue))); // no such attempt
            Assert.ThrowsAny<FaultException>(() => svc.UpdateFailedPGTransaction("<PGTransaction>"));   // bad XML is refused
            // InsertPGTransaction has no catch: a non-numeric amount comes back as a fault, nothing stored
            string tm = Service.Unique("TM");
            Assert.ThrowsAny<FaultException>(() => svc.InsertPGTransaction(PgInsertXml(tm, "abc")));
            // The query is by the unique TMID, so zero rows means the faulted insert left nothing
            // behind.
            Assert.Equal(0, Db.Query("SELECT 1 FROM PGTransactionDetails WHERE PMI_TMID = @t", new SqlParameter("@t", tm)).Rows.Count);
        }

        // ---------------------------------------------------------------- payment records

        private static string PaymentInfoXml(string booking, string order, string amount = "1200.50") =>
            Xml("PaymentDetails", ("Year", "2031"), ("Month", "12"), ("CardNo", "4111XXXXXXXX1111"), ("Brand", "VISA"),
                ("AMOUNT", amount), ("COM", "CC"), ("CURRENCY", "AED"), ("ORDERID", order), ("PayID", "PAY-" + order),
                ("BkID", booking), ("ErrorMsg", ""), ("Status", "Captured"), ("UserID", "u1"));

        /// <summary>
        /// The log names its fields BkID, OrderId and Commentstr. GetPaymentDetails later filters
        /// the comment under the name Comment.
        /// </summary>
        private static string PaymentLogXml(string booking, string order, string comment, string amount, string status) =>
            Xml("PayLog", ("BkID", booking), ("OrderId", order), ("PayID", "PAY-" + order), ("Commentstr", comment),
                ("Amount", amount), ("Status", status), ("ErrorMsg", ""), ("UserID", "u1"), ("Currency", "AED"));

        /// <summary>
        /// Carries RefundStatus Refunded, which comes back in the third table of GetPaymentDetails.
        /// </summary>
        private static string RefundXml(string booking, string order) =>
            Xml("PayLog", ("OrderID", order), ("PAYID", "PAY-" + order), ("Comment", "HotelBooking"), ("ErrorCode", "0"),
                ("ErrorMsg", ""), ("RefundStatus", "Refunded"), ("Operation", "Cancel"), ("BookingID", booking), ("UserID", "u1"));

        /// <summary>
        /// The exact reply all three inserts give on success; it is compared whole.
        /// </summary>
        private const string Submitted = "<PayLog><Status>Submit Successfully</Status></PayLog>";

        /// <summary>
        /// An empty comment returns every log for the booking. A comment narrows the logs and, as
        /// the Retry read shows, the refunds too.
        /// </summary>
        private static DataSet PaymentDetails(string booking, string comment) =>
            Service.Client.GetPaymentDetails(Xml("PayLog", ("BkingId", booking), ("Comment", comment)));

        [Fact]
        public void PaymentRecords_InfoLogsAndRefundStoredAndFoundByBooking()
        {
            var svc = Service.Client;
            string booking = Service.Unique("BK"), order = Service.Unique("OR");
            Assert.Equal(Submitted, svc.InsertPaymentInfo(PaymentInfoXml(booking, order)));
            Assert.Equal(Submitted, svc.InsertPaymentLog(PaymentLogXml(booking, order, "HotelBooking", "1200.50", "Success")));
            Assert.Equal(Submitted, svc.InsertPaymentLog(PaymentLogXml(booking, order, "Retry", "10", "Failed")));
            // the refund request names its elements differently: a payment-log shaped one is refused, nothing written
            Assert.StartsWith("<Exception>", svc.InsertRefundLog(PaymentLogXml(booking, order, "HotelBooking", "1", "x")));
            Assert.Equal(Submitted, svc.InsertRefundLog(RefundXml(booking, order)));

            var all = PaymentDetails(booking, "");
            // Three tables come back: logs, payment info and refunds.
            Assert.Equal(3, all.Tables.Count);
            // Logs come back in insertion order, and the amount as the decimal 1200.50.
            Assert.Equal(new[] { "HotelBooking", "Retry" }, all.Tables[0].Rows.Cast<DataRow>().Select(r => (string)r["Comment"]));
            Assert.Equal(1200.50m, all.Tables[0].Rows[0]["Amount"]);
            var info = all.Tables[1].Rows.Cast<DataRow>().Single();
            // Stored payment info uses other names: ORDERID is PYI_TRNXCTID, Brand is
            // PYI_CARDTYPE, AMOUNT is PYI_TOTAMT and Status is PYI_PAYSTAT.
            Assert.Equal((order, "VISA", 1200.50m, "Captured"), (info["PYI_TRNXCTID"], info["PYI_CARDTYPE"], info["PYI_TOTAMT"], info["PYI_PAYSTAT"]));
            Assert.Equal("Refunded", all.Tables[2].Rows.Cast<DataRow>().Single()["RefundStatus"]);

            var retry = PaymentDetails(booking, "Retry");
            // The Retry filter leaves one log, with status Failed, and no refund, since the
            // refund's comment is HotelBooking.
            Assert.Equal(("Failed", 1, 0), ((string)retry.Tables[0].Rows[0]["Status"], retry.Tables[0].Rows.Count, retry.Tables[2].Rows.Count));
        }

        [Fact]
        public void PaymentRecords_BadAmountOrMissingElementIsAnExceptionReply_AndNothingIsStored()
        {
            var svc = Service.Client;
            string booking = Service.Unique("BK"), order = Service.Unique("OR");
            Assert.StartsWith("<Exception><Error>", svc.InsertPaymentInfo(PaymentInfoXml(booking, order, "twelve")));
            // An amount with a comma as the thousands separator is refused just as a word is.
            Assert.StartsWith("<Exception><Error>", svc.InsertPaymentLog(PaymentLogXml(booking, order, "C", "1,200.50", "Success")));
            // Renaming Commentstr to Comment leaves the log without the element it reads.
            Assert.StartsWith("<Exception><Error>", svc.InsertPaymentLog(PaymentLogXml(booking, order, "C", "1", "S").Replace("Commentstr", "Comment")));
            var details = PaymentDetails(booking, "");
            // Summed over every table, the booking has no rows at all.
            Assert.Equal(0, details.Tables.Cast<DataTable>().Sum(t => t.Rows.Count));
            // malformed XML is parsed before the method's try: a fault
            Assert.ThrowsAny<FaultException>(() => svc.GetPaymentDetails("<PayLog>"));
        }

        // ---------------------------------------------------------------- ManagePayment / CheckPayment

        private static ManagePayment Payment(string order, string paymentId, string booking, decimal amount, string status) =>
            new ManagePayment
            {
                PayId = Guid.NewGuid(), OrderId = order, PaymentId = paymentId, BookingId = booking, Product = "Hotel",
                PGCode = "PGX", Currency = "AED", Amount = amount, PaymentStatus = status, PaymentStatusCode = "00",
                ResponseMessage = "Approved by bank", PaymentMethod = "Card", AuthenticationRefNo = "3DS-1", CreatedBy = 42,
            };

        /// <summary>
        /// The exact reply ManagePayment gives on success.
        /// </summary>
        private const string Managed = "<ManagePaymentDetails><Status>Submit Successfully</Status></ManagePaymentDetails>";

        [Fact]
        public void ManagePayment_StoresPayments_CheckPaymentFindsTheMatchingOne()
        {
            var svc = Service.Client;
            string order = Service.Unique("OR"), booking = Service.Unique("BK");
            var first = Payment(order, Service.Unique("P"), booking, 100.25m, "Pending");
            // The two payments share order and booking but have their own PaymentId and PayId.
            var second = Payment(order, Service.Unique("P"), booking, 300m, "Paid");
            Assert.Equal(Managed, svc.ManagePayment(first));
            Assert.Equal(Managed, svc.ManagePayment(second));
            // sent again under the same PayId, the payment is updated, not doubled
            first.PaymentStatus = "Paid";
            Assert.Equal(Managed, svc.ManagePayment(first));
            // A null payment is answered with an Exception element, not a fault.
            Assert.StartsWith("<Exception><Error>", svc.ManagePayment(null));

            // Filtering on order, payment id and booking together finds only the second payment.
            var found = svc.CheckPayment(new ManagePayment { OrderId = order, PaymentId = second.PaymentId, BookingId = booking });
            var row = found.Tables[0].Rows.Cast<DataRow>().Single();
            // The stored PayId is lower-cased before the compare, because Guid.ToString gives
            // lower case. CreatedBy reads back as the int 42.
            Assert.Equal((second.PayId.ToString(), 300m, "Paid", "Approved by bank", 42),
                (((string)row["PayId"]).ToLowerInvariant(), row["Amount"], row["PaymentStatus"], row["ResponseMessage"], row["CreatedBy"]));

            var byOrder = svc.CheckPayment(new ManagePayment { OrderId = order });
            // By order alone both payments come back, both Paid, because the first was re-sent as
            // Paid.
            Assert.Equal(new[] { "Paid", "Paid" }, byOrder.Tables[0].Rows.Cast<DataRow>().Select(r => (string)r["PaymentStatus"]));
            // A booking that does not match empties the result even though the order matches.
            Assert.Empty(svc.CheckPayment(new ManagePayment { OrderId = order, BookingId = "other" }).Tables[0].Rows.Cast<DataRow>());
        }

        // ---------------------------------------------------------------- affiliate deposits

        private static string DepositXml(string agency, string amount, string remarks = "topup") =>
            Xml("AffiliateDeposit", ("AD_AGNCODE", agency), ("AD_BRNCODE", "BR1"), ("AD_DEPOSITTYPEID", "1"),
                ("AD_CURRENCY", "AED"), ("AD_AMOUNT", amount), ("AD_BANKCHARGES", "Percentage"), ("AD_BANKCHARGESVALUE", ""),
                ("AD_PGCHARGES", "Fixed"), ("AD_PGCHARGESVAL", "5"), ("AD_TOTALAMOUNT", ""), ("AD_APPROVALTYPE", "Auto"),
                ("AD_ISAPPROVED", "Pending"), ("AD_STATUS", "Initiated"), ("AD_EBOSSSTATUS", ""), ("AD_RECIEPTNO", ""),
                ("AD_CREATEDBY", "u1"), ("AD_REMARKS", remarks));

        /// <summary>
        /// This request names the deposit id DorlalixID, puts the gateway figures in v-prefixed
        /// fields and carries the approval in status.
        /// </summary>
        private static string StatusXml(string agencyName, string dpid, string pgStatus, string order, string approval) =>
            Xml("AffiliateDeposit", ("AgencyName", agencyName), ("DorlalixID", dpid), ("vCurrency", "AED"), ("vAMOUNT", "505"),
                ("vPGSupplier", "PGX"), ("vCreateDate", "2031-01-10"), ("vStatus", pgStatus), ("vORDERID", order),
                ("vRemarks", "gateway ok"), ("status", approval));

        /// <summary>
        /// AD_DEPOSITTYPEID holds either a deposit type or an existing deposit id. AD_BANKCHARGES
        /// carries the bank name, which reads back as AD_BANKNAME.
        /// </summary>
        private static string BankXml(string agency, string dpid, string approval) =>
            Xml("AffiliateDeposit", ("AD_AGNCODE", agency), ("AD_DEPOSITTYPEID", dpid), ("AD_CURRENCY", "AED"),
                ("AD_AMOUNT", "750"), ("AD_BANKCHARGES", "Gulf Bank"), ("AD_APPROVALTYPE", "Manual"),
                ("AD_ISAPPROVED", approval), ("AD_CREATEDBY", "u2"));

        [Fact]
        public void AffiliateDeposit_InsertedStatusChangedAndShownInBothReports()
        {
            var svc = Service.Client;
            string agency = Service.Unique("AG"), order = Service.Unique("OR");
            string paidId = svc.InsertAffiliateDeposit(DepositXml(agency, "500", "Tom & Co"));
            string openId = svc.InsertAffiliateDeposit(DepositXml(agency, "80"));
            // Deposit ids start with DP and differ from one deposit to the next.
            Assert.StartsWith("DP", paidId);
            Assert.NotEqual(paidId, openId);
            Assert.Equal("0", svc.InsertAffiliateDeposit(DepositXml(agency, "")));      // an amount is required

            // Approving the deposit answers "1" and puts the gateway's order id on it.
            Assert.Equal("1", svc.AffiliateTransectionStatus(StatusXml("Sun & Sand Travel", paidId, "Success", order, "Approved")));

            var details = svc.GetAffiliateDepositDetails(paidId).Tables[0].Rows.Cast<DataRow>().Single();
            // An ampersand in the remarks is stored as "and". With total and bank-charge value
            // sent empty, the total reads as the amount, 500, and the gateway charge of 5 is kept
            // as given.
            Assert.Equal(("Tom and Co", 500m, 500m, 5m, "Success", "Approved", order),
                (details["AD_REMARKS"], details["AD_AMOUNT"], details["AD_TOTALAMOUNT"], details["AD_PGCHARGESVAL"],
                 details["AD_STATUS"], details["AD_ISAPPROVED"], details["AD_ORDERID"]));

            var deposits = svc.GetAffiliateDepositReport(agency).Tables[0].Rows.Cast<DataRow>().ToList();
            // The report lists the later deposit first here: the open one, then the paid one.
            Assert.Equal(new[] { openId, paidId }, deposits.Select(r => (string)r["AD_TMID"]));
            Assert.Equal(new[] { "Initiated", "Success" }, deposits.Select(r => (string)r["AD_STATUS"]));

            string today = DateTime.Today.ToString("yyyy-MM-dd");
            // Filtering from today to today in yyyy-MM-dd form finds both deposits made in this
            // test.
            var report = svc.GetAffiliateTransactionReport(agency, "", "", "", "", "", today, today).Tables[0];
            Assert.Equal(2, report.Rows.Count);
            // Order id, gateway status and approval alone find the paid deposit. PGAmount shows
            // the 505 the gateway reported, not the 500 deposited, and the agency name's ampersand
            // becomes "and".
            var paid = svc.GetAffiliateTransactionReport("", "", order, "", "Success", "Approved", "", "").Tables[0].Rows.Cast<DataRow>().Single();
            Assert.Equal((paidId, "Sun and Sand Travel", 505m, "PGX"), (paid["DPID"], paid["AgencyName"], paid["PGAmount"], paid["PGSupplier"]));
        }

        [Fact]
        public void AffiliateDeposit_StatusOfUnknownDeposit_BankDeposits_AndReportFilters()
        {
            var svc = Service.Client;
            string agency = Service.Unique("AG");
            string dpid = svc.InsertAffiliateDeposit(DepositXml(agency, "40"));
            // A status for an unknown deposit, or a request without its fields, answers "0".
            Assert.Equal("0", svc.AffiliateTransectionStatus(StatusXml("X", "DP-none", "Success", "O", "Approved")));
            Assert.Equal("0", svc.AffiliateTransectionStatus("<AffiliateDeposit><AgencyName>X</AgencyName></AffiliateDeposit>"));

            // a bank deposit is a new deposit (1); naming an existing deposit updates its bank and approval (2)
            Assert.Equal("1", svc.InsertBankDeposit(BankXml(agency, "2", "Pending")));
            Assert.Equal("2", svc.InsertBankDeposit(BankXml(agency, dpid, "Approved")));
            // A non-numeric amount answers "0" and adds no deposit; the report below still has two
            // rows.
            Assert.Equal("0", svc.InsertBankDeposit(BankXml(agency, "2", "Pending").Replace("750", "lots")));
            var rows = svc.GetAffiliateDepositReport(agency).Tables[0].Rows.Cast<DataRow>().ToList();
            // The new bank deposit comes first. The updated one keeps type 1 and its 40 but takes
            // the approval and the bank name.
            Assert.Equal(new[] { ("2", "Pending", 750m), ("1", "Approved", 40m) },
                rows.Select(r => ((string)r["AD_DEPOSITTYPEID"], (string)r["AD_ISAPPROVED"], (decimal)r["AD_AMOUNT"])));
            Assert.Equal(new[] { "Gulf Bank", "Gulf Bank" }, rows.Select(r => (string)r["AD_BANKNAME"]));

            // Only the updated deposit is Approved.
            Assert.Equal(1, svc.GetAffiliateTransactionReport(agency, "", "", "", "", "Approved", "", "").Tables[0].Rows.Count);
            Assert.Equal(1, svc.GetAffiliateTransactionReport(agency, dpid, "", "", "", "", "", "").Tables[0].Rows.Count);
            // Date filters also take day-first dates; a range that leaves out today finds none.
            Assert.Equal(0, svc.GetAffiliateTransactionReport(agency, "", "", "", "", "", "01/01/2020", "31/12/2020").Tables[0].Rows.Count);
            // A start date with no end finds both of the agency's deposits.
            Assert.Equal(2, svc.GetAffiliateTransactionReport(agency, "", "", "", "", "", DateTime.Today.ToString("dd/MM/yyyy"), "").Tables[0].Rows.Count);
            // Details for an unknown id give an empty table, not an error.
            Assert.Empty(svc.GetAffiliateDepositDetails("DP-none").Tables[0].Rows.Cast<DataRow>());
        }

        // ---------------------------------------------------------------- deposit accounts and account books

        private static string DepositAccountXml(string agency, string depositType, string amount) =>
            Xml("DepositAccountDetails", ("AgencyID", "17"), ("AgencyCode", agency), ("BranchID", "3"), ("BranchCode", "BR3"),
                ("DepositType", depositType), ("Currency", "AED"), ("TransactionID", "TX-" + agency),
                ("TransactionDate", "2031-01-10"), ("AccountNumber", "1012345678901"), ("DepositedTo", "B2B Travel LLC"),
                ("BankName", "Emirates Bank"), ("BranchName", "Deira"), ("ChequeNumber", "000123"),
                ("ChequeDate", "2031-01-09"), ("DepositedAmount", amount), ("MobileNumber", "0501234567"),
                ("CreatedBy", "u1"), ("Remarks", "cheque"));

        [Fact]
        public void DepositAccount_ReportedDepositStoredWithItsId_AndAccountBooksListedByCountry()
        {
            var svc = Service.Client;
            string agency = Service.Unique("AG");
            // The reply carries the new DepositID, which the regex takes out to read the row.
            string reply = svc.InsertDepositAccountDetails(DepositAccountXml(agency, "2", "2500.40"));
            var m = System.Text.RegularExpressions.Regex.Match(reply,
                "^<InsertDepositAccountDetails><Status>Submitted Successfully</Status><ID>(\\d+)</ID></InsertDepositAccountDetails>$");
            Assert.True(m.Success, reply);
            var row = Db.Query("SELECT AgencyCode, DepositType, DepositedAmount, Status FROM B2B_DepositAccountDetails WHERE DepositID = @id",
                new SqlParameter("@id", int.Parse(m.Groups[1].Value))).Rows[0];
            // DepositType is stored as the number 2, and Status starts as Pending.
            Assert.Equal((agency, 2, 2500.40m, "Pending"), (row["AgencyCode"], row["DepositType"], row["DepositedAmount"], row["Status"]));
            // DepositType must be a number, and the amount too
            Assert.StartsWith("<Exception><Error>", svc.InsertDepositAccountDetails(DepositAccountXml(agency, "Cheque", "1")));
            Assert.StartsWith("<Exception><Error>", svc.InsertDepositAccountDetails(DepositAccountXml(agency, "2", "abc")));
            // Only the one valid request left a row for the agency.
            Assert.Equal(1, Db.Query("SELECT 1 FROM B2B_DepositAccountDetails WHERE AgencyCode = @a", new SqlParameter("@a", agency)).Rows.Count);

            // Account books for AE come back ordered AED then USD, all with country AE. An unknown
            // country gives an empty table.
            var books = svc.GetB2B_AccountBookMaster("AE");
            Assert.Equal(new[] { "AED", "USD" }, books.Rows.Cast<DataRow>().Select(r => (string)r["ABM_CURRENCY"]));
            Assert.All(books.Rows.Cast<DataRow>(), r => Assert.Equal("AE", r["ABM_COUNTRYCODE"]));
            Assert.Empty(svc.GetB2B_AccountBookMaster("ZZ").Rows.Cast<DataRow>());
        }
    }
}
