/*
 * Integration tests that drive the booking service's rate, supplier, logging and report calls
 * against a shared database. ReportData runs once per test class through xUnit's class fixture. It
 * creates two agencies with three branches, four hotel bookings made through the service itself,
 * and transfer and flight rows written straight to their tables. Each report test then builds a
 * request element, calls the service, and compares the set of distinct booking ids that come back.
 * The rate, supplier and logging tests create their own keys with Service.Unique and read their
 * results back through the service or through Db.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Backend.Tests
{
    /// <summary>Agencies, hotel bookings made through the service, and transfer and flight rows the
    /// other systems write, shared by the report tests.</summary>
    public class ReportData
    {
        /// <summary>
        /// The report window that Report and the admin, vendor and accounts requests send by
        /// default. These values are in yyyy-MM-dd form, while Book takes its booking dates as
        /// dd/MM/yyyy strings.
        /// </summary>
        public const string From = "2025-03-01", To = "2025-03-31";
        /// <summary>
        /// Agency A (type B2B) has two branches, A1 and A2. Agency Z (type CUG) has one branch.
        /// Filters on agency, branch and booking type are checked by splitting the bookings between
        /// them.
        /// </summary>
        public readonly int AgencyA, BranchA1, BranchA2, AgencyZ, BranchZ;
        /// <summary>
        /// UserA1 books in both agencies. UserA2 books only in branch A2, so a user filter can pick
        /// out H2 and T2 on their own.
        /// </summary>
        public readonly string CodeA, CodeA1, CodeA2, CodeZ, UserA1, UserA2, City, Supplier, Conf1;
        /// <summary>
        /// Ids of the rows the tests expect back: H1, H2, H3 and HToday are hotel BRNs, T1 to T3
        /// are transfer sequences, and F1 and F2 are flight sequences.
        /// </summary>
        public readonly int H1, H2, H3, HToday, T1, T2, T3, F1, F2;
        public string LastTmid;   // of the last booking made, HToday

        /// <summary>
        /// The order matters: the agencies must exist before their branches, and the BRNs must
        /// exist before the room update and the promo UPDATE. HToday is booked last so that
        /// LastTmid ends up holding its reference.
        /// </summary>
        public ReportData()
        {
            CodeA = Service.Unique("A"); CodeZ = Service.Unique("Z");
            CodeA1 = Service.Unique("B"); CodeA2 = Service.Unique("B");
            AgencyA = Agency(CodeA, "B2B"); AgencyZ = Agency(CodeZ, "CUG");
            BranchA1 = Branch(AgencyA, CodeA1); BranchA2 = Branch(AgencyA, CodeA2); BranchZ = Branch(AgencyZ, Service.Unique("B"));
            // Random.Next excludes its upper bound, so UserA1 is at most 999998 and UserA2 =
            // UserA1 + 1 stays six digits. GetWeeklyDetails later parses it back with int.Parse.
            UserA1 = new Random().Next(100000, 999999).ToString(); UserA2 = (int.Parse(UserA1) + 1).ToString();
            City = Service.Unique("City"); Supplier = Service.Unique("Sup"); Conf1 = Service.Unique("CF");

            // H1 is the only booking in agency A, branch A1 with two rooms, the supplier Supplier
            // and the promo code. Its second room guest and its confirmation number Conf1 are what
            // the name and confirmation filters must find.
            H1 = Book(AgencyA, BranchA1, UserA1, "05/03/2025", "20/03/2025", "Sea View", City, Supplier,
                      ("Ann", "Lee", Conf1), ("Bob", "Lee", Service.Unique("CF")));
            // H2 is in branch A2 and city "Elsewhere", with check-in in April. It is dropped by
            // the check-in date filter and by the City filter, but kept by the booking date
            // filter.
            H2 = Book(AgencyA, BranchA2, UserA2, "12/03/2025", "02/04/2025", "Park Inn", "Elsewhere", Supplier,
                      ("Cid", "Roe", Service.Unique("CF")));
            // H3 has the same hotel and city as H1, but it belongs to agency Z, UserA1 and
            // supplier "Other". It is found only when the report spans every agency.
            H3 = Book(AgencyZ, BranchZ, UserA1, "06/03/2025", "20/03/2025", "Sea View", City, "Other",
                      ("Dan", "Fox", Service.Unique("CF")));
            // HToday is booked and checks in on the current day. The assertions expect it to fall
            // outside the report window, to be found only by reference, and to be counted in the
            // last row of the weekly figures.
            string today = DateTime.Today.ToString("dd/MM/yyyy");
            HToday = Book(AgencyA, BranchA1, UserA1, today, today, "Late Stay", City, Supplier, ("Eve", "Ray", Service.Unique("CF")));
            // H2 confirmed and paid by credit, through the room update the booking flow uses
            Assert.Contains("Updated Successfully", Service.Client.UpdateHotelRoomDetails(Xml("UpdateHotelRoomDetails",
                "BRN", H2.ToString(), "RoomNo", "1", "BookingID", "BK", "ConfirmationNumber", "C2", "PaymentMethod", "Credit",
                "Status", "Confirmed", "Count", "1", "BranchID", BranchA2.ToString(), "Amount", "100")));
            // the promo code comes from the CUG front end, not through this service
            Db.Execute("UPDATE HTL_BookingDetails SET HBK_PROMOCODE = 'SPRING' WHERE HBK_BKINGSEQ = @b", new SqlParameter("@b", H1));

            // T1 and T3 share country AE and user UserA1 but are in different agencies. T2 is the
            // only transfer in branch A2 and the only one with a promo code. The null promo is
            // sent as DBNull by Insert.
            T1 = Transfer(AgencyA, BranchA1, UserA1, "2025-03-04", "AE", null);
            T2 = Transfer(AgencyA, BranchA2, UserA2, "2025-03-09", "GB", "P10");
            T3 = Transfer(AgencyZ, BranchZ, UserA1, "2025-03-09", "AE", null);
            // Both flights use the database's NOW() as the booking date, so they land on the
            // current day. They show up in the weekly figures but not in the accounts report for
            // the window.
            F1 = Flight(AgencyA, BranchA1, UserA1);
            F2 = Flight(AgencyZ, BranchZ, UserA1);
        }

        /// <summary>
        /// Builds one element named root with a child for each pair in kv, taken as name then
        /// value. For example, Xml("A", "B", "1") gives &lt;A&gt;&lt;B&gt;1&lt;/B&gt;&lt;/A&gt;. An
        /// odd count throws an IndexOutOfRangeException on the last name. XElement escapes the
        /// values.
        /// </summary>
        public static string Xml(string root, params string[] kv)
        {
            var e = new XElement(root);
            for (int i = 0; i < kv.Length; i += 2) e.Add(new XElement(kv[i], kv[i + 1]));
            return e.ToString();
        }

        /// <summary>Runs an INSERT whose @k is unique and answers the new row's id, read back by @k.</summary>
        static int Insert(string sql, string idSql, string key, params object[] values)
        {
            // Parameters are numbered @p0, @p1 and so on in the order of values, with null sent as
            // DBNull. @k is added last. The row id is read back through a second query on the same
            // key, so Insert depends on that key matching exactly one row.
            var p = values.Select((v, i) => new SqlParameter("@p" + i, v ?? DBNull.Value)).Append(new SqlParameter("@k", key));
            Db.Execute(sql, p.ToArray());
            return Convert.ToInt32(Db.Query(idSql, new SqlParameter("@k", key)).Rows[0][0]);
        }

        /// <summary>
        /// The agency code is stored both as AgencyCode and AgencyName. The report requests look
        /// agencies up by this code.
        /// </summary>
        static int Agency(string code, string type) => Insert("INSERT INTO AgencyMaster (AgencyCode, AgencyName, AgencyType, Status) " +
            "VALUES (@k, @k, @p0, 'Active')", "SELECT AgencyID FROM AgencyMaster WHERE AgencyCode = @k", code, type);

        static int Branch(int agency, string code) => Insert("INSERT INTO BranchMaster (BranchCode, AgencyID, BranchName) VALUES (@k, @p0, @k)",
            "SELECT BranchID FROM BranchMaster WHERE BranchCode = @k", code, agency);

        /// <summary>
        /// Every element InsertHotelBookingDetails is sent, in this order. Fill writes an empty
        /// element for each one that Book does not set.
        /// </summary>
        static readonly string[] BookingFields = ("UserID AgencyID BRNID Destination CheckIn CheckOut GuestName NumberOfRooms Adults " +
            "Children GuestNationality HotelName RoomType BoardType HotelCode RatePlanCode RoomTypeCode SessionID EmailID PhoneNumber " +
            "Address City State Country ZipCode ReservationID BookingDate BookingTimeZone CancellationDate BranchID BranchCurrency " +
            "BookingAmount RefundAmount VendorId QuoteNo AgencyRemark SupplierRemark ContractRemark InvoiceThrough HotelAddress " +
            "HotelCity HotelCountry HotelContactNo HotelRating Longitude Latitude").Split(' ');
        /// <summary>
        /// Every element InsertHotelRoomDetails is sent for one room, in this order. Book sets only
        /// the guest, confirmation and supplier figures.
        /// </summary>
        static readonly string[] RoomFields = ("BRN BRNID HotelCode RoomNo Title FirstName LastName IsChild Age BookingID " +
            "ConfirmationNumber CancellationID SupplierName SupplierCurrency SupplierAmount SupplierMarkup SupplierMarkupValue " +
            "BranchCurrency CurrencyAmount UserMarkup AgencyMarkup CostToAgent CostToSupplier CostToCustomer LanvetixIncome " +
            "AgentIncome BranchMarkup BranchIncome").Split(' ');

        /// <summary>
        /// Pairs each field name with its value from v, or "" when v has no entry. The request
        /// always carries the full list of elements, in field order.
        /// </summary>
        static string Fill(string root, string[] fields, Dictionary<string, string> v) =>
            Xml(root, fields.SelectMany(f => new[] { f, v.TryGetValue(f, out var s) ? s : "" }).ToArray());

        /// <summary>
        /// Makes one hotel booking the way the booking flow does: first the booking header, then
        /// one InsertHotelRoomDetails call per room tuple. It returns the BRN the service assigns.
        /// Each call keeps the TMID in LastTmid.
        /// </summary>
        int Book(int agency, int branch, string user, string booked, string checkIn, string hotel, string city, string supplier,
                 params (string first, string last, string conf)[] rooms)
        {
            // The TMID is sent as BRNID in the header and in each room. It is the reference the
            // report's TMID filter searches on.
            string tmid = Service.Unique("TM");
            // CheckOut is set equal to CheckIn and BookingTimeZone to the booking date. GuestName
            // is taken from the first room only, so rooms must not be empty, or rooms[0] throws.
            var v = new Dictionary<string, string> {
                ["UserID"] = user, ["AgencyID"] = agency.ToString(), ["BranchID"] = branch.ToString(), ["BRNID"] = tmid,
                ["Destination"] = city, ["HotelCity"] = city, ["HotelName"] = hotel, ["HotelCode"] = hotel.Replace(" ", ""),
                ["CheckIn"] = checkIn, ["CheckOut"] = checkIn, ["BookingDate"] = booked, ["BookingTimeZone"] = booked,
                ["NumberOfRooms"] = rooms.Length.ToString(), ["BranchCurrency"] = "AED", ["BookingAmount"] = "100", ["VendorId"] = supplier,
                ["GuestName"] = rooms[0].first + " " + rooms[0].last };
            DataSet ds = Service.Client.InsertHotelBookingDetails(Fill("HotelBookingDetails", BookingFields, v));
            // The new BRN is read from the first row of the first table the insert returns. The
            // room calls below need it to attach to this booking.
            int brn = Convert.ToInt32(ds.Tables[0].Rows[0]["BRN"]);
            LastTmid = tmid;
            // Rooms are numbered from 1. Each room has a supplier amount of 40 and a cost to
            // supplier of 30; the vendor report test checks the 30.
            for (int i = 0; i < rooms.Length; i++)
                Service.Client.InsertHotelRoomDetails(Fill("HotelRoomDetails", RoomFields, new Dictionary<string, string> {
                    ["BRN"] = brn.ToString(), ["BRNID"] = tmid, ["RoomNo"] = (i + 1).ToString(), ["IsChild"] = "false",
                    ["FirstName"] = rooms[i].first, ["LastName"] = rooms[i].last, ["ConfirmationNumber"] = rooms[i].conf,
                    ["SupplierName"] = supplier, ["SupplierCurrency"] = "EUR", ["SupplierAmount"] = "40", ["CostToSupplier"] = "30" }));
            return brn;
        }

        static int Transfer(int agency, int branch, string user, string booked, string country, string promo) => Insert(
            "INSERT INTO TRF_BookingDetails (TBK_TMID, TBK_USERID, TBK_AGENCYID, TBK_BRANCHID, TBK_BOOKINGDATE, TBK_SERVICEDATE, TBK_COUNTRY, " +
            "TBK_FIRSTNAME, TBK_LASTNAME, TBK_CURRENCY, TBK_AMOUNT, TBK_STATUS, TBK_PROMOCODE) " +
            "VALUES (@k, @p0, @p1, @p2, @p3, @p3, @p4, 'Gil', @k, 'AED', 60, 'Confirmed', @p5)",
            "SELECT TBK_BKINGSEQ FROM TRF_BookingDetails WHERE TBK_TMID = @k", Service.Unique("TR"),
            user, agency.ToString(), branch.ToString(), booked, country, promo);

        /// <summary>
        /// Writes a confirmed 700 AED flight booked at the database's current time, keyed by a TMID
        /// from Service.Unique, and returns its FBK_BKINGSEQ.
        /// </summary>
        static int Flight(int agency, int branch, string user) => Insert("INSERT INTO FLT_BookingDetails (FBK_TMID, FBK_USERID, " +
            "FBK_AGENCYID, FBK_BRANCHID, FBK_BOOKINGDATE, FBK_CURRENCY, FBK_AMOUNT, FBK_STATUS) VALUES (@k, @p0, @p1, @p2, NOW(), 'AED', 700, 'Confirmed')",
            "SELECT FBK_BKINGSEQ FROM FLT_BookingDetails WHERE FBK_TMID = @k", Service.Unique("FL"), user, agency.ToString(), branch.ToString());
    }

    /// <summary>
    /// All tests in this class share one ReportData instance, so they must not change the fixture's
    /// bookings in a way that breaks another test's expected sets.
    /// </summary>
    public class ReportTests : IClassFixture<ReportData>
    {
        readonly ReportData d;
        public ReportTests(ReportData data) { d = data; }

        static string Xml(string root, params string[] kv) => ReportData.Xml(root, kv);

        /// <summary>
        /// Report rows can be one per room, so the BRN column is de-duplicated and sorted. H1's two
        /// rooms therefore count once, and the result can be compared to Set.
        /// </summary>
        static int[] Ids(DataTable t) => t.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["BRN"])).Distinct().OrderBy(i => i).ToArray();
        static int[] Ids(DataSet ds) => Ids(ds.Tables[0]);
        /// <summary>
        /// Sorts the expected ids so the comparison is order-independent. Set() with no ids is the
        /// empty report.
        /// </summary>
        static int[] Set(params int[] ids) => ids.OrderBy(i => i).ToArray();

        /// <summary>A report request: the given elements over defaults of agency A, March 2025.</summary>
        string Report(string root, string names, string[] kv)
        {
            // Defaults are agency A, Flag 0, Datetype 1, Opt 0 and the report window. A pair in kv
            // overrides a default, and an empty value such as AgencyCode "" replaces it with an
            // empty element.
            var v = new Dictionary<string, string> { ["AgencyCode"] = d.CodeA, ["Flag"] = "0", ["Datetype"] = "1",
                ["FromDate"] = ReportData.From, ["ToDate"] = ReportData.To, ["Opt"] = "0" };
            for (int i = 0; i < kv.Length; i += 2) v[kv[i]] = kv[i + 1];
            // The common elements come first and the report's own names after them. Any name not
            // given is sent as an empty element, so every request has the same shape.
            return Xml(root, ("AgencyCode BranchCode UserID Flag Status Datetype FromDate ToDate Opt FName LName TMID SupplierConfNumber LoginUserID " + names)
                .Split(' ').SelectMany(n => new[] { n, v.TryGetValue(n, out var s) ? s : "" }).ToArray());
        }
        /// <summary>
        /// Hotel report requests add city, hotel name, booking type, payment type and promo filters
        /// to the common ones.
        /// </summary>
        string Hotel(params string[] kv) => Report("HotelBookingReport", "CityName HotelName BookingType PaymentType PromoApplied", kv);
        string TransferXml(params string[] kv) => Report("TransferBookingReport", "Country PromoCodeApplied", kv);


        [Fact]
        public void RatesAreStoredUpdatedAndUsedForConversion()
        {
            // The currency codes come from Service.Unique, so the rows this test adds can be told
            // apart from any other rates in the table.
            var svc = Service.Client;
            string bas = Service.Unique("B"), c1 = Service.Unique("C"), c2 = Service.Unique("D");
            // Stores two rates under the same base currency: 1.5 for c1 and 3.6725 for c2.
            foreach (var (cur, val) in new[] { (c1, "1.5"), (c2, "3.6725") })
                Assert.Contains("Submit Successfully", svc.InsertROEMaster(Xml("CurrencyMaster",
                    "BaseCurrency", bas, "BranchCurrency", cur, "BranchCurrencyValue", val, "Remark", "new")));
            // the pair is stored once: a second insert is refused
            Assert.Contains("<Error>", svc.InsertROEMaster(Xml("CurrencyMaster",
                "BaseCurrency", bas, "BranchCurrency", c2, "BranchCurrencyValue", "9", "Remark", "again")));

            // With an empty CurrencyID, GetROEMaster answers a run of CurrencyMaster elements.
            // They are wrapped in <r> to parse as one document, then narrowed to this test's base
            // currency.
            var rows = XElement.Parse("<r>" + svc.GetROEMaster(Xml("CurrencyMaster", "CurrencyID", "")) + "</r>")
                .Elements("CurrencyMaster").Where(e => (string)e.Element("BaseCurrency") == bas).ToList();
            // Two rows show that the refused duplicate (bas, c2) added nothing.
            Assert.Equal(2, rows.Count);
            // id2 is c2's row; the update, the conversion and the single-row lookup all refer to
            // it.
            string id2 = (string)rows.Single(e => (string)e.Element("BranchCurrency") == c2).Element("CurrencyID");

            // a value that is no number is caught and changes nothing
            Assert.Contains("<Error>", svc.UpdateROEMaster(Xml("CurrencyMaster",
                "CurrencyID", id2, "BranchCurrency", c2, "BranchCurrencyValue", "four", "Remark", "bad")));
            // The rate for c2 moves from 3.6725 to 3.75. The conversion below must return the
            // updated value, not the first one stored.
            Assert.Contains("Updated Successfully", svc.UpdateROEMaster(Xml("CurrencyMaster",
                "CurrencyID", id2, "BranchCurrency", c2, "BranchCurrencyValue", "3.75", "Remark", "upd")));

            var conv = XElement.Parse(svc.CurrencyConvertion(Xml("CurrencyConvertion", "BaseCurrency", bas, "BranchCurrency", c2)));
            Assert.Equal(id2, (string)conv.Element("CurrencyID"));
            Assert.Equal(3.75m, decimal.Parse((string)conv.Element("BranchCurrencyValue"), CultureInfo.InvariantCulture));
            // Given one CurrencyID, GetROEMaster answers a single CurrencyMaster element.
            Assert.Equal(c2, (string)XElement.Parse(svc.GetROEMaster(Xml("CurrencyMaster", "CurrencyID", id2))).Element("BranchCurrency"));

            // GetCurrencyMaster lists c1 with the rate 1.5 it was inserted with.
            var listed = XElement.Parse(svc.GetCurrencyMaster()).Elements("CurrencyMaster").Single(e => (string)e.Element("BranchCurrency") == c1);
            Assert.Equal(1.5m, decimal.Parse((string)listed.Element("BranchCurrencyValue"), CultureInfo.InvariantCulture));
            var details = svc.GetCurrencyMasterDetails().Tables[0].Rows.Cast<DataRow>().Where(r => (string)r["BaseCurrency"] == bas);
            // The remarks are "new" for c1 and "upd" for c2. Neither "again" from the refused
            // insert nor "bad" from the refused update was stored.
            Assert.Equal(new[] { "new", "upd" }, details.Select(r => (string)r["Remark"]).OrderBy(s => s));
        }

        [Fact]
        public void CountryCurrencyIsGivenOnceARateForItIsStored()
        {
            string country = Service.Unique("K"), cur = Service.Unique("Q");
            // A random CountryID up to 2000000000 keeps the inserted row apart from existing ones.
            // It is also the key the finally block deletes by.
            int countryId = new Random().Next(1000000, 2000000000);
            Db.Execute("INSERT INTO CountryMaster (CountryID, CountryCode, CountryName, GeographyID, CurrencyCode) VALUES (@i, @c, @c, 1, @u)",
                new SqlParameter("@i", countryId), new SqlParameter("@c", country), new SqlParameter("@u", cur));
            // The try/finally removes the country row even when an assertion fails, so the shared
            // database keeps no leftovers from this test.
            try
            {
                string request = Xml("Currency", "CountryCode", country);
                // Before any rate names cur as its branch currency, the lookup answers an empty
                // string, both through the client and through the implementation.
                Assert.Equal("", Service.Client.GetCurrencyCode(request));
                Assert.StartsWith("<Exception><Error>", Service.Client.GetCurrencyCode("<Currency/>"));   // an error, not "no currency"
                Assert.Equal("", Service.Impl().Currency(request));
                // Once a rate with cur as its branch currency is stored, both GetCurrencyCode and
                // Currency answer cur for the country.
                Assert.Contains("Submit Successfully", Service.Client.InsertROEMaster(Xml("CurrencyMaster",
                    "BaseCurrency", "AED", "BranchCurrency", cur, "BranchCurrencyValue", "2", "Remark", "")));
                Assert.Equal(cur, Service.Client.GetCurrencyCode(request));
                Assert.Equal("<Currency><CurrencyCode>" + cur + "</CurrencyCode></Currency>", Service.Impl().Currency(request));
            }
            finally { Db.Execute("DELETE FROM CountryMaster WHERE CountryID = @i", new SqlParameter("@i", countryId)); }
        }


        [Fact]
        public void AirSuppliersAreAddedUpdatedAndListed()
        {
            var svc = Service.Client;
            string p1 = Service.Unique("P"), p2 = Service.Unique("P");
            // Adds two PCCs, both Active. Inserting p1 a second time is then refused.
            foreach (var p in new[] { p1, p2 })
                Assert.Contains("success", svc.ManageAirSupplerDetails(Xml("Air", "FLT_UserId", "1", "FLT_PCC", p, "FLT_STATUS", "Active",
                    "FLT_Url", "http://air/" + p, "FLT_Username", "u", "FLT_Password", "pw", "FLT_QType", "INSERT")));
            Assert.Contains("<Error>", svc.ManageAirSupplerDetails(Xml("Air", "FLT_PCC", p1, "FLT_QType", "INSERT")));
            // an update with only a status keeps the other stored values
            Assert.Contains("success", svc.ManageAirSupplerDetails(Xml("Air", "FLT_UserId", "2", "FLT_PCC", p2,
                "FLT_STATUS", "Inactive", "FLT_QType", "UPDATE")));

            // The Single call proves the PCC filter yields one row. The URL is still the one from
            // the insert, while the status and FLT_ModifiedBy come from the update.
            DataRow r2 = svc.GetAirSupplerDetails(Xml("Air", "FLT_PCC", p2, "FLT_QType", "SELECT")).Tables[0].Rows.Cast<DataRow>().Single();
            Assert.Equal(new object[] { "Inactive", "http://air/" + p2, "2" }, new[] { r2["FLT_STATUS"], r2["FLT_Url"], r2["FLT_ModifiedBy"] });
            // The status filter lists p1 but no longer p2, now that p2 is Inactive.
            var active = svc.GetAirSupplerDetails(Xml("Air", "FLT_STATUS", "Active", "FLT_QType", "SELECT")).Tables[0]
                .Rows.Cast<DataRow>().Select(r => (string)r["FLT_PCC"]).ToList();
            Assert.Contains(p1, active);
            Assert.DoesNotContain(p2, active);
        }

        [Fact]
        public void HotelSuppliersAreAddedUpdatedAndListed()
        {
            var svc = Service.Client;
            string s1 = Service.Unique("S"), s2 = Service.Unique("S");
            // Adds two Active hotel suppliers, each with its own client id.
            foreach (var s in new[] { s1, s2 })
                Assert.Contains("success", svc.ManageHtlSupplerDetails(Xml("Htl", "HTL_UserId", "1", "HTL_SuppName", s, "HTL_STATUS", "Active",
                    "HTL_Url", "http://htl", "HTL_Username", "u", "HTL_Password", "pw", "HTL_ClIENTID", "c-" + s, "HTL_QType", "INSERT")));
            // Updates s1 with only a password. The status and client id it was inserted with must
            // stay unchanged.
            Assert.Contains("success", svc.ManageHtlSupplerDetails(Xml("Htl", "HTL_UserId", "3", "HTL_SuppName", s1,
                "HTL_Password", "pw2", "HTL_QType", "UPDATE")));

            // s1 is ordered first and s2 second, so the assertions below can index them.
            var rows = svc.GetHtlSupplerDetails(Xml("Htl", "HTL_STATUS", "Active", "HTL_QType", "SELECT")).Tables[0]
                .Rows.Cast<DataRow>().Where(r => (string)r["HTL_SuppName"] == s1 || (string)r["HTL_SuppName"] == s2)
                .OrderBy(r => (string)r["HTL_SuppName"] == s1 ? 0 : 1).ToList();
            Assert.Equal(2, rows.Count);
            // s1 has the new password, its original client id and ModifiedBy from the update user.
            // s2 keeps the inserted password "pw".
            Assert.Equal(new object[] { "pw2", "c-" + s1, "3" }, new[] { rows[0]["HTL_Password"], rows[0]["HTL_ClIENTID"], rows[0]["HTL_ModifiedBy"] });
            Assert.Equal("pw", rows[1]["HTL_Password"]);
        }

        [Fact]
        public void AnUnknownQTypeIsRefused()
        {
            // DELETE, an empty QType and LIST are each refused. The manage calls answer with an
            // <Error> text, while GetHtlSupplerDetails raises a fault that Service.Fault captures.
            Assert.Contains("<Error>", Service.Client.ManageAirSupplerDetails(Xml("Air", "FLT_PCC", "X", "FLT_QType", "DELETE")));
            Assert.Contains("<Error>", Service.Client.ManageHtlSupplerDetails(Xml("Htl", "HTL_SuppName", "X", "HTL_QType", "")));
            Assert.Contains("Unknown HTL_QType", Service.Fault(() => Service.Client.GetHtlSupplerDetails(Xml("Htl", "HTL_QType", "LIST"))));
        }


        [Fact]
        public void ClickAndEmailAreLogged()
        {
            // The session and subject from Service.Unique let the database checks find only this
            // test's rows.
            string session = Service.Unique("S"), subject = Service.Unique("Subj");
            foreach (var button in new[] { "btnSearch", "btnBook" })
                Assert.Contains("Submit Successfully", Service.Client.InsertClickEventLog(Xml("ClickEventLog",
                    "Page", "Hotel.aspx", "ButtonID", button, "UserID", "7", "UserSession", session)));
            // Each of the two clicks is stored as its own row.
            Assert.Equal(2, Db.Query("SELECT * FROM ClickEventLog WHERE UserSession = @s", new SqlParameter("@s", session)).Rows.Count);

            // A local helper that builds the e-mail request, with only IsBodyHtml varying between
            // calls.
            string Mail(string html) => Xml("EmailDetails", "From", "a@x.test", "To", "b@x.test", "Cc", "", "Bcc", "",
                "Subject", subject, "MailBody", "<p>hi</p>", "IsBodyHtml", html, "Status", "0", "Remark", "voucher");
            Assert.Contains("<Error>", Service.Client.InsertEmailDetails(Mail("true")));   // must be 0 or 1
            Assert.Contains("Submit Successfully", Service.Client.InsertEmailDetails(Mail("1")));
            // Single shows that the refused "true" request stored nothing. SentDate is read to
            // check that it is still DBNull.
            var mail = Db.Query("SELECT MailFrom, MailTo, MailBody, IsBodyHtml, SentDate FROM EmailDetails WHERE Subject = @s",
                new SqlParameter("@s", subject)).Rows.Cast<DataRow>().Single().ItemArray;   // queued: not sent
            // The IsBodyHtml column is compared as an int, so the check holds whatever integer
            // type the column has.
            Assert.Equal(new object[] { "a@x.test", "b@x.test", "<p>hi</p>", 1, DBNull.Value }, mail.Select((v, i) => i == 3 ? Convert.ToInt32(v) : v));
        }


        [Fact]
        public void HotelBookingReportSelectsByItsFilters()
        {
            // Each call returns the sorted distinct BRNs of the first table of the result.
            int[] run(string x) => Ids(Service.Client.GetHotelBookingReport(x));
            // The defaults select agency A's bookings dated in the window: H1 and H2. The
            // assertions expect HToday to fall outside the window.
            Assert.Equal(Set(d.H1, d.H2), run(Hotel()));
            Assert.Equal(Set(d.H2), run(Hotel("BranchCode", d.CodeA2)));
            Assert.Equal(Set(d.H1), run(Hotel("UserID", d.UserA1)));
            // Only H2 was confirmed and paid by credit through the room update in the fixture.
            Assert.Equal(Set(d.H2), run(Hotel("Status", "Confirmed", "PaymentType", "Credit")));
            // HotelName "Sea" finds "Sea View", and City removes H2. H3 matches both filters but
            // belongs to agency Z.
            Assert.Equal(Set(d.H1), run(Hotel("CityName", d.City, "HotelName", "Sea")));
            // The name filter matches any room's guest, not only the lead guest: Bob Lee is H1's
            // second room.
            Assert.Equal(Set(d.H1), run(Hotel("FName", "Bob", "LName", "Lee")));
            Assert.Equal(Set(d.H1), run(Hotel("SupplierConfNumber", d.Conf1)));
            // check-in dates: H2 checks in in April
            Assert.Equal(Set(d.H1), run(Hotel("Datetype", "2")));
            // by reference the dates do not apply
            Assert.Equal(Set(d.HToday), run(Hotel("Opt", "1", "TMID", d.LastTmid)));
            // With Opt 0, the TMID is combined with the date window, and HToday's date lies
            // outside it.
            Assert.Equal(Set(), run(Hotel("TMID", d.LastTmid)));
            // an agency user sees nothing without an agency; a back-office user sees every agency
            Assert.Equal(Set(), run(Hotel("AgencyCode", "", "CityName", d.City)));
            // Flag 1 spans every agency: H1 and H3 are in City, while HToday falls outside the
            // dates.
            Assert.Equal(Set(d.H1, d.H3), run(Hotel("AgencyCode", "", "Flag", "1", "CityName", d.City)));
            // Booking type CUG keeps only agency Z's booking, H3.
            Assert.Equal(Set(d.H3), run(Hotel("AgencyCode", "", "Flag", "1", "CityName", d.City, "BookingType", "CUG")));
            // Flag 2: only what the login user booked
            Assert.Equal(Set(d.H2), run(Hotel("Flag", "2", "LoginUserID", d.UserA2)));
            // an unreadable Flag is refused with the error, not answered as an empty report
            Assert.Contains("<Error>", Service.Fault(() => Service.Client.GetHotelBookingReport(Hotel("Flag", "x"))));
            Assert.Contains("<Error>", Service.Fault(() => Service.Client.GetHotelBookingReportHotels(Hotel("Flag", "x"))));

            // Sea View is the only hotel in City within the window: H1 has two rooms and H3 one,
            // giving 2 bookings and 3 rooms.
            var sea = Service.Client.GetHotelBookingReportHotels(Hotel("Flag", "1", "AgencyCode", "", "CityName", d.City)).Tables[0].Rows.Cast<DataRow>().Single();
            Assert.Equal(new object[] { "Sea View", 2L, 3m }, new[] { sea["HotelName"], Convert.ToInt64(sea["Bookings"]), Convert.ToDecimal(sea["Rooms"]) });
        }

        [Fact]
        public void CugHotelReportsSelectPromoAndTheLoginUsersBookings()
        {
            var impl = Service.Impl();
            // Yes selects H1, the one booking given a promo code by the fixture's UPDATE. No
            // selects H2 from agency A's other bookings in the window.
            Assert.Equal(Set(d.H1), Ids(impl.GetCUGHotelBookingReport(Hotel("PromoApplied", "Yes"))));
            Assert.Equal(Set(d.H2), Ids(impl.GetCUGHotelBookingReport(Hotel("PromoApplied", "No"))));
            // The user-wise request carries only agency, branch, login user and Flag, with no date
            // window. HToday is therefore found next to H1.
            string UserWise(string code, string flag, string user) => Xml("HotelBookingReport",
                "AgencyCode", code, "BranchCode", "", "LoginUserID", user, "Flag", flag);
            // Flag 0 returns both of UserA1's bookings in agency A. Flag 1 keeps only HToday, the
            // booking made on the current day, and Flag 2 only H1.
            Assert.Equal(Set(d.H1, d.HToday), Ids(impl.CUGGetHotelBookingReportUserWise(UserWise(d.CodeA, "0", d.UserA1))));
            Assert.Equal(Set(d.HToday), Ids(impl.CUGGetHotelBookingReportUserWise(UserWise(d.CodeA, "1", d.UserA1))));
            Assert.Equal(Set(d.H1), Ids(impl.CUGGetHotelBookingReportUserWise(UserWise(d.CodeA, "2", d.UserA1))));
            // Under agency Z, the same user's bookings are just H3.
            Assert.Equal(Set(d.H3), Ids(impl.CUGGetHotelBookingReportUserWise(UserWise(d.CodeZ, "0", d.UserA1))));
            Assert.Contains("<Error>", Service.Fault(() => impl.GetCUGHotelBookingReport(Hotel("Flag", "x"))));
            Assert.Contains("<Error>", Service.Fault(() => impl.CUGGetHotelBookingReportUserWise(UserWise(d.CodeA, "x", d.UserA1))));
        }

        [Fact]
        public void AdminSupportAndVendorReportsSelectByIdsDatesAndSupplier()
        {
            var svc = Service.Client;
            // A helper for admin requests over agency A and the window. In these assertions a
            // UserID of "0" puts no limit on the user.
            string Admin(string branch, string user, string status, string supplier = "") => Xml("AdminReport",
                "FromDate", ReportData.From, "ToDate", ReportData.To, "AgencyID", d.AgencyA.ToString(), "BranchID", branch,
                "UserID", user, "Status", status, "Supplier", supplier);
            // Neither the branch nor the status is set, so both of agency A's bookings in the
            // window come back.
            Assert.Equal(Set(d.H1, d.H2), Ids(svc.GetAdminReport(Admin("", "0", ""))));
            Assert.Equal(Set(d.H1), Ids(svc.GetAdminReport(Admin(d.BranchA1.ToString(), "0", ""))));
            Assert.Equal(Set(d.H2), Ids(svc.GetAdminReport(Admin("", d.UserA2, ""))));
            Assert.Equal(Set(d.H2), Ids(svc.GetAdminReport(Admin("", "0", "Confirmed"))));
            Assert.Contains("<Error>", Service.Fault(() => svc.GetAdminReport(Admin("", "x", ""))));

            // support: one row a room, of the supplier's bookings
            var rooms = svc.GetSupportReport(Admin("", "0", "", d.Supplier)).Tables[0];
            Assert.Equal(3, rooms.Rows.Count);
            Assert.Contains(d.Conf1, rooms.Rows.Cast<DataRow>().Select(r => r["ConfirmationNumber"] as string));
            Assert.Equal(0, svc.GetSupportReport(Admin("", "0", "", "Other")).Tables[0].Rows.Count);

            // The vendor request sends an empty agency and branch, so VendorCode and Status choose
            // the rows.
            string Vendor(string vendor, string status) => Xml("VendorReport", "FromDate", ReportData.From, "ToDate", ReportData.To,
                "AgencyID", "", "BranchID", "", "UserID", "0", "VendorCode", vendor, "Status", status);
            Assert.Equal(Set(d.H1, d.H2), Ids(svc.GetVendorReportDetails(Vendor(d.Supplier, "0"))));
            var confirmed = svc.GetVendorReportDetails(Vendor(d.Supplier, "1")).Tables[0];   // 1 = Confirmed
            Assert.Equal(Set(d.H2), Ids(confirmed));
            // The row carries the cost to supplier of 30 that Book gave each room.
            Assert.Equal(30m, Convert.ToDecimal(confirmed.Rows[0]["CostToSupplier"]));
            // H1 never went through the confirming room update, which is why it alone is selected
            // as Pending.
            Assert.Equal(Set(d.H1), Ids(svc.GetVendorReportDetails(Vendor(d.Supplier, "4"))));   // 4 = Pending
            Assert.Contains("<Error>", Service.Fault(() => svc.GetVendorReportDetails(Vendor(d.Supplier, "x"))));

            // The city list is expected to include the fixture's City.
            Assert.Contains(d.City, svc.GetHotelBookingCity().Rows.Cast<DataRow>().Select(r => r["CityName"] as string));
        }


        [Fact]
        public void TransferReportsSelectByTheirFilters()
        {
            int[] run(string x) => Ids(Service.Client.GetTransferBookingReport(x));
            // The default filters select agency A's transfers in the window, T1 and T2. T3 is in
            // agency Z.
            Assert.Equal(Set(d.T1, d.T2), run(TransferXml()));
            Assert.Equal(Set(d.T1), run(TransferXml("Country", "AE")));
            Assert.Equal(Set(d.T2), run(TransferXml("BranchCode", d.CodeA2)));
            // Flag 1 with no agency spans every agency, so UserA1's transfers T1 and T3 are both
            // found.
            Assert.Equal(Set(d.T1, d.T3), run(TransferXml("AgencyCode", "", "Flag", "1", "UserID", d.UserA1)));
            // Both T2 and T3 are booked on the 9th, before a FromDate of the 10th, and T1 on the
            // 4th, so nothing is left.
            Assert.Equal(Set(), run(TransferXml("FromDate", "2025-03-10")));
            var impl = Service.Impl();
            // T2 is the only transfer with a promo code, P10.
            Assert.Equal(Set(d.T2), Ids(impl.CUGGetTransferBookingReport(TransferXml("PromoCodeApplied", "Yes"))));
            Assert.Equal(Set(d.T1), Ids(impl.CUGGetTransfeReportUserWise(Xml("TransferBookingReport",
                "AgencyCode", d.CodeA, "BranchCode", "", "LoginUserID", d.UserA1))));
            Assert.Contains("<Error>", Service.Fault(() => impl.CUGGetTransfeReportUserWise("<TransferBookingReport/>")));
        }

        [Fact]
        public void FlightDashboardAndWeeklyFiguresKeepToTheAgency()
        {
            var svc = Service.Client;
            // In these calls the first argument picks the agency, the second a status, the fourth
            // a user, and the last turns on spanning every agency.
            Assert.Equal(Set(d.F1), Ids(svc.GetFLTReport_DashBoard(d.AgencyA.ToString(), "", "", "", "false")));
            Assert.Equal(Set(), Ids(svc.GetFLTReport_DashBoard(d.AgencyA.ToString(), "Cancelled", "", "", "false")));
            // A user with no agency and "false" returns nothing. With "true", both UserA1 flights
            // appear; the other rows are filtered out, since more bookings may exist in other
            // agencies.
            Assert.Equal(Set(), Ids(svc.GetFLTReport_DashBoard("", "", "", d.UserA1, "false")));
            Assert.Equal(Set(d.F1, d.F2), Ids(svc.GetFLTReport_DashBoard("", "", "", d.UserA1, "true"))
                .Where(i => i == d.F1 || i == d.F2).ToArray());

            // Seven rows, one per day, with the current day last at index 6.
            DataTable week = svc.GetWeeklyDetails(d.AgencyA.ToString(), false, 0, "").Tables[0];
            Assert.Equal(7, week.Rows.Count);
            DataRow today = week.Rows[6];
            Assert.Equal(DateTime.Today, Convert.ToDateTime(today["BookingDay"]));
            // On the current day agency A has HToday and F1, but no transfer.
            Assert.Equal(new[] { 1, 1, 0 }, new[] { "HotelBookings", "FlightBookings", "TransferBookings" }.Select(c => Convert.ToInt32(today[c])));
            // Given UserA2 as the user, the current day's hotel count drops to 0, because HToday
            // was booked by UserA1.
            Assert.Equal(0, Convert.ToInt32(svc.GetWeeklyDetails(d.AgencyA.ToString(), false, int.Parse(d.UserA2), "").Tables[0].Rows[6]["HotelBookings"]));
        }

        [Fact]
        public void AccountsReportListsTheProductsBookingsWithTheirPayments()
        {
            // H1's payment committed on the agency's ledger
            Assert.Equal("Commit", Service.Client.MakePayment(Xml("HoldandCommit", "BRN", d.H1.ToString(), "Service", "Hotel",
                "AgencyID", d.AgencyA.ToString(), "AgencyCode", d.CodeA, "BranchID", d.BranchA1.ToString(), "Currency", "AED",
                "Amount", "100", "HoldStatus", "Commit", "Status", "Paid", "HoldUser", d.UserA1)));
            // Source picks the product: HTL hotels, TRF transfers, and an empty value both of
            // them.
            DataTable Run(string source) => Service.Client.GetAccountsReport(Xml("AccountsBookingReport",
                "Source", source, "AgencyCode", d.CodeA, "FromDate", ReportData.From, "ToDate", ReportData.To)).Tables[0];
            DataTable hotels = Run("HTL");
            Assert.Equal(Set(d.H1, d.H2), Ids(hotels));
            // Each row becomes "BRN:HoldCommitStatus:PaymentStatus". H2 has no payment, so both of
            // its values come out empty, giving "H2::".
            var paid = hotels.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["BRN"]) + ":" + r["HoldCommitStatus"] + ":" + r["PaymentStatus"]);
            Assert.Equal(new[] { d.H1 + ":Commit:Paid", d.H2 + "::" }.OrderBy(x => x), paid.OrderBy(x => x));
            Assert.Equal(Set(d.T1, d.T2), Ids(Run("TRF")));
            // H1 and H2 plus T1 and T2 make 4 rows. F1 falls outside the window.
            Assert.Equal(4, Run("").Rows.Count);   // both, and no flight (booked today)
            Assert.Contains("<Error>", Service.Fault(() => Service.Client.GetAccountsReport(Xml("AccountsBookingReport",
                "Source", "HTL", "AgencyCode", d.CodeA, "FromDate", "x", "ToDate", ReportData.To))));
        }
    }
}
