/*
 * Exercises the balance calls against the endpoint at Url. Call wraps a body in a Request envelope
 * whose TblName is the kind and sends it through CallEBoss. Balance parses the XML reply of
 * DisplayMyBalance. Exchanges reads back the EBossExchangeLog rows written under one caller ID,
 * and Stored reads the figures saved per agency and branch through UpdateAgencyBranchBalance. Each
 * test takes fresh codes from Service.Unique, so it works on its own accounts. It opens the
 * accounts first, then moves money and checks both the replies and the logged exchanges.
 */
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Backend.Tests
{
    /// <summary>DisplayMyBalance, CallEBoss and UpdateAgencyBranchBalance against the eBoss stand-in.</summary>
    public class EBossTests
    {
        /// <summary>
        /// These are the address and credentials BalanceTests uses, so both classes talk to the
        /// same endpoint.
        /// </summary>
        const string Url = BalanceTests.EBossUrl, User = BalanceTests.EBossUser, Password = BalanceTests.EBossPassword;

        /// <summary>
        /// The kind goes both into the TblName header and into the kind argument of CallEBoss. The
        /// id is the caller ID the exchange is logged under, which Exchanges later filters on.
        /// </summary>
        static string Call(string kind, string id, string body) => Service.Client.CallEBoss(
            $"<Request><Header><TblName>{kind}</TblName></Header><Body>{body}</Body></Request>", Url, kind, id, User, Password);

        /// <summary>
        /// An empty branch sends an empty branch code and name, so the agency's own account is
        /// read. Otherwise the names are built with a fixed prefix, e.g. agency AG1 gives "Agency
        /// AG1".
        /// </summary>
        static XElement Balance(string agency, string branch = "") =>
            XDocument.Parse(Service.Client.DisplayMyBalance(agency, "Agency " + agency, branch, branch == "" ? "" : "Branch " + branch)).Root;

        /// <summary>The exchanges recorded for one caller ID, oldest first: kind, status, receipt, invoice, credit note.</summary>
        static string[][] Exchanges(string id) => Db.Query(
            "SELECT EBX_TBLNAME, EBX_STATUS, IFNULL(EBX_RECEIPTNO, ''), IFNULL(EBX_INVOICENO, ''), IFNULL(EBX_CREDITNOTENO, '') FROM EBossExchangeLog WHERE EBX_REFID = @id ORDER BY EBX_ID",
            new SqlParameter("@id", id)).Rows.Cast<DataRow>().Select(r => r.ItemArray.Select(v => v.ToString()).ToArray()).ToArray();

        /// <summary>
        /// GET with empty currency and figures only reads. The reply is three figures and the
        /// stored time, joined by " / ", which the tests compare by prefix.
        /// </summary>
        static string Stored(string agency, string branch = "") =>
            Service.Client.UpdateAgencyBranchBalance(agency, branch, "", "", "", "", "GET", "2024-01-01 00:00:00");

        [Fact]
        public void ReceiptAndInvoiceShowInTheAgencysBalance()
        {
            string agency = Service.Unique("AG");
            BalanceTests.OpenEBossAgency(agency, 500);
            var before = Balance(agency);
            // A new agency opened with 500 shows 500.00 deposit, 0.00 held and 500.00 balance, all
            // in AED.
            Assert.Equal(new[] { "Success", "AED", "500.00", "0.00", "500.00" },
                new[] { "Status", "AgencyCurrency", "DepositBalance", "HoldBalance", "Balance" }.Select(n => before.Element(n).Value));

            // An invoice of 120 answers "AED 0.00". The balance then reads 500 - 120 = 380.00, as
            // both deposit and balance.
            Assert.Equal("AED 0.00", Call("HTL_Invoice", agency, $"<AgencyCode>{agency}</AgencyCode><Amount>120</Amount><Reference>BRN-1</Reference>"));
            var after = Balance(agency);
            Assert.Equal(new[] { "380.00", "380.00" }, new[] { after.Element("DepositBalance").Value, after.Element("Balance").Value });
            // DisplayMyBalance saves what it showed, so the GET that follows returns 380.00
            // deposit and 0.00 hold.
            Assert.StartsWith("380.00 / 0.00 / 0 / ", Stored(agency));                // what DisplayMyBalance stored

            var log = Exchanges(agency);
            // Three exchanges are logged under the agency code in this order: the agency, the
            // receipt from the opening, and the invoice. Each has status "1"; the calls refused in
            // UnknownAccountsGetEBossErrors log "0".
            Assert.Equal(new[] { "agency", "receipt", "htl_invoice" }, log.Select(x => x[0]));
            Assert.All(log, x => Assert.Equal("1", x[1]));
            Assert.StartsWith("RC", log[1][2]);
            Assert.StartsWith("IN", log[2][3]);
            // The two Balance calls log their credit checks under the agency code with "_"
            // appended, apart from the agency's own exchanges.
            Assert.Equal(2, Exchanges(agency + "_").Count(x => x[0] == "creditcheck"));
        }

        [Fact]
        public void BranchAccountTakesInvoicesAndCreditNotes()
        {
            string agency = Service.Unique("AG"), branch = Service.Unique("BR");
            BalanceTests.OpenEBossAgency(agency, 100);
            // Registering the branch under the agency answers "1". Later requests carry both codes
            // so that they post to the branch account.
            Assert.Equal("1", Call("branch", branch, $"<AgencyCode>{agency}</AgencyCode><BranchCode>{branch}</BranchCode><BranchName>Branch {branch}</BranchName>"));
            string account = $"<AgencyCode>{agency}</AgencyCode><BranchCode>{branch}</BranchCode>";
            // A receipt answers with the new balance as currency and amount.
            Assert.Equal("AED 300.00", Call("receipt", branch, account + "<Amount>300</Amount>"));
            Call("HTL_Invoice", branch, account + "<Amount>100</Amount>");
            // The invoice number is taken from the invoice column of the last logged exchange,
            // because the invoice reply is not used.
            string invoice = Exchanges(branch).Last()[3];
            string creditNote = Call("HTL_CreditNote", branch, account + $"<InvoiceNumber>{invoice}</InvoiceNumber><Amount>40</Amount>");
            Assert.Contains("<CreditNoteNumber>CN", creditNote);                       // the raw reply
            Assert.StartsWith("CN", Exchanges(branch).Last()[4]);

            // The branch has 300 received, 100 invoiced and 40 credited back: 300 - 100 + 40 =
            // 240.00. The agency keeps its opening 100.00.
            Assert.Equal("240.00", Balance(agency, branch).Element("Balance").Value);
            Assert.Equal("100.00", Balance(agency).Element("Balance").Value);            // the agency's own account is apart
            // A credit note against an invoice number that was never issued answers a reply
            // starting "0$".
            Assert.StartsWith("0$", Call("HTL_CreditNote", branch, account + "<InvoiceNumber>IN999999</InvoiceNumber>"));
        }

        [Fact]
        public void UnknownAccountsGetEBossErrors()
        {
            string agency = Service.Unique("NOAG");
            var reply = Balance(agency);
            // An agency that was never opened comes back with Status Error and code ER-303. Its
            // description names the agency, in any letter case.
            Assert.Equal(new[] { "Error", "ER-303" }, new[] { reply.Element("Status").Value, reply.Element("StatusCode").Value });
            Assert.Contains(agency, reply.Element("eBossDescription").Value, System.StringComparison.OrdinalIgnoreCase);

            // For an unknown agency a receipt answers "0" and a credit check answers AED with zero
            // figures. Both are logged under the agency with status "0".
            Assert.Equal("0", Call("receipt", agency, $"<AgencyCode>{agency}</AgencyCode><Amount>5</Amount>"));
            Assert.StartsWith("AED/0.00/0.00/0/", Call("creditcheck", agency, $"<AgencyCode>{agency}</AgencyCode>"));
            Assert.Equal(new[] { "0", "0" }, Exchanges(agency).Select(x => x[1]));
            // refused credentials: the error, not an empty answer
            Assert.StartsWith("<Exception><Error>", Service.Client.CallEBoss("<Request/>", Url, "agency", agency, User, "wrong"));
            // CallEBossNew, reached through Service.Impl rather than the client, answers a wrong
            // password the same way.
            Assert.StartsWith("<Exception><Error>", Service.Impl().CallEBossNew("<Request/>", Url, "agency", agency, User, "wrong"));
        }

        [Fact]
        public void AnOverdrawnAccountKeepsANegativeBalance()
        {
            string agency = Service.Unique("AG");
            // An agency opened with a credit limit of 100 and no receipt starts at zero. An
            // invoice of 50 then leaves -50.00 in both Balance and DisplayDB.
            Assert.Equal("1", Call("agency", agency, $"<AgencyCode>{agency}</AgencyCode><Currency>AED</Currency><CreditLimit>100</CreditLimit>"));
            Call("HTL_Invoice", agency, $"<AgencyCode>{agency}</AgencyCode><Amount>50</Amount>");
            var owed = Balance(agency);
            Assert.Equal(new[] { "-50.00", "-50.00" }, new[] { owed.Element("Balance").Value, owed.Element("DisplayDB").Value });

            // A hold of 30 on the overdrawn account is still accepted with the reply "Hold".
            Assert.Equal("Hold", Service.Client.MakePayment($"<HoldandCommit><BRN>{Service.Unique("9")}</BRN><Service>Hotel</Service><AgencyID></AgencyID>" +
                $"<AgencyCode>{agency}</AgencyCode><BranchID></BranchID><Currency>AED</Currency><Amount>30</Amount><HoldStatus>Hold</HoldStatus><Status>Pending</Status><HoldUser>u1</HoldUser></HoldandCommit>"));
            var held = Balance(agency);
            // The hold shows in HoldBalance and comes off the balance: -50 - 30 = -80.00, and
            // DisplayDB follows.
            Assert.Equal(new[] { "30.00", "-80.00", "-80.00" }, new[] { "HoldBalance", "Balance", "DisplayDB" }.Select(n => held.Element(n).Value));
            // MakeMyPayment in Hold mode for a further 10 answers StatusCode "0".
            Assert.Equal("0", XDocument.Parse(Service.Client.MakeMyPayment(
                $"<MakeMyPayment><BRN>{Service.Unique("9")}</BRN><Service>Hotel</Service><AgencyCode>{agency}</AgencyCode><AgencyName>x</AgencyName><BranchCode></BranchCode>" +
                "<BranchName></BranchName><Currency>AED</Currency><Amount>10</Amount><HoldUser>u1</HoldUser></MakeMyPayment>", "Hold")).Root.Element("StatusCode").Value);
        }

        [Fact]
        public void StoredBalanceChangesOnlyOnUpdate()
        {
            string agency = Service.Unique("AG");
            Assert.StartsWith("0 / 0 / 0 / ", Stored(agency));                      // nothing stored yet
            // UPDATE writes the figures given and echoes them with the time. The GET that follows
            // returns the same time written out with weekday and month name.
            Assert.StartsWith("250.00 / 75.00 / 15 / ", Service.Client.UpdateAgencyBranchBalance(agency, "", "AED", "250.00", "75.00", "15", "UPDATE", "2024-03-01 10:00:00"));
            Assert.Equal("250.00 / 75.00 / 15 / Friday, 01 March 2024 10:00:00", Stored(agency));
            // Figures are kept per agency and branch pair, so branch BR1 of the same agency still
            // reads zeros. Only the first three fields are compared; the time part is left out.
            Assert.Equal("0 / 0 / 0", string.Join(" / ", Stored(agency, "BR1").Split('/').Take(3).Select(s => s.Trim())));

            BalanceTests.OpenEBossAgency(agency, 400);                                 // an invoice through CallEBossNew stores eBoss's figures
            Service.Impl().CallEBossNew($"<Request><Header><TblName>HTL_Invoice</TblName></Header><Body><AgencyCode>{agency}</AgencyCode><Amount>150</Amount></Body></Request>",
                Url, "HTL_Invoice", agency, User, Password, agency + "~");
            // After opening with 400 and invoicing 150, the stored figures become 400 - 150 =
            // 250.00 with 0.00 held. These replace the 75.00 hold written by UPDATE.
            Assert.StartsWith("250.00 / 0.00 / 0 / ", Stored(agency));

            string named = Service.Unique("AG");                                       // an accented name reaches eBoss as it is
            Service.Impl().CallEBossNew($"<Request><Header><TblName>agency</TblName></Header><Body><AgencyCode>{named}</AgencyCode>" +
                "<AgencyName>Agence \u00C9toile</AgencyName><Currency>AED</Currency></Body></Request>", Url, "agency", named, User, Password);
            // DepositStatus reads the stored name back, so the check sees what the endpoint
            // received, accented letter included.
            Assert.Contains("<AgencyName>Agence \u00C9toile</AgencyName>", Call("DepositStatus", named, $"<AgencyCode>{named}</AgencyCode>"));
        }
    }
}
