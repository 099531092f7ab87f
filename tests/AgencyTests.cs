/*
 * Runs agency, branch, staff, settings, markup and contract operations through Service.Client and
 * checks the replies. Replies come back either as XML text, whose Status, ID or Error element
 * Reply extracts, or as DataTables and DataSets read by column name. Tests create their own
 * agencies and branches with names from Service.Unique through NewAgency and NewBranch, which
 * assert success before returning ids. AgencyXml gives each admin a fresh unique email unless one
 * is passed in, so repeated agency inserts do not trip the duplicate-email refusal checked in
 * RefusedInsertsStoreNothing. Error paths are recognised by "<Exception><Error>" in a reply or by
 * "<Error>" in the text Service.Fault returns.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Xunit;
using static Backend.Tests.Requests;

namespace Backend.Tests
{
    /// <summary>Agencies, branches, their basic settings, markups and contracts, and the staff lists of a branch.</summary>
    public class AgencyTests
    {
        // ---------------------------------------------------------------- request builders

        private static string AgencyXml(string name, string country = "AE", string adminEmail = null) =>
            Xml("AgencyMaster", ("AgencyName", name), ("AgencyLogo", "logo.png"), ("ContactName", "Ann Lee"),
                ("Address1", "1 Creek Road"), ("Address2", "Deira"), ("State", "Dubai"), ("City", "Dubai"),
                ("Country", country), ("ZipCode", "00000"), ("PrimaryEmailID", "info@agency.example"),
                ("SecondaryEmailID", ""), ("PhoneNo1", "041234567"), ("PhoneNo2", ""), ("MobileNo", "0501234567"),
                ("FaxNo", ""), ("FlagLogo", "flag.png"), ("Status", "Active"), ("CreatedBy", "1"),
                ("AgencyCurrency", "AED"), ("PccSlabId", "1"), ("Website", "agency.example"), ("EmailSignature", "Regards"),
                ("PAN_Number", "PAN1"), ("ServiceTax_RegNo", "TRN1"), ("SalesManagerID", ""), ("A_FirstName", "Adam"),
                ("A_LastName", "Admin"), ("A_PhoneNo", "041111111"), ("A_MobileNo", "0502222222"),
                ("A_EMailID", adminEmail ?? Service.Unique("adm") + "@agency.example"), ("A_Password", "Secret1"),
                ("A_Status", "1"), ("A_ISTripMakerUser", "false"), ("AccountBookID", "AB1"), ("PGOption", "CC"),
                ("EnabledSupplierList", "HB,TBO"));

        /// <summary>
        /// Insert request for one branch under agencyId. BalanceType and BalanceCheck carry "true",
        /// the boolean spelling the service accepts; UpdateBranchXml's "yes" is what makes an
        /// update fail.
        /// </summary>
        private static string BranchXml(string agencyId, string name) =>
            Xml("BranchMaster", ("AgencyID", agencyId), ("AdminID", ""), ("BranchName", name), ("ContactName", "Bob"),
                ("Address1", "2 Sheikh Zayed Road"), ("Address2", ""), ("City", "Dubai"), ("State", "Dubai"),
                ("Country", "AE"), ("Zipcode", "00000"), ("PrimaryEmailID", "branch@agency.example"),
                ("SecondaryEmailID", ""), ("PhoneNo1", "043333333"), ("PhoneNo2", ""), ("MobileNo", "0504444444"),
                ("FaxNo", ""), ("BranchCurrency", "AED"), ("Status", "Active"), ("BranchLogo", "b.png"),
                ("EmailSignature", "Regards"), ("Website", "branch.example"), ("PAN_Number", "PAN2"),
                ("ServiceTaxRegNo", "TRN2"), ("CreatedBy", "1"), ("BalanceType", "true"), ("BalanceCheck", "true"));

        /// <summary>
        /// Update request keyed by BranchID that overwrites every listed field. BranchCurrency USD
        /// and Website new.example are the values BranchesAreCreatedListedAndUpdated reads back.
        /// balanceType lets a caller send an invalid value to drive the error path.
        /// </summary>
        private static string UpdateBranchXml(string branchId, string name, string balanceType = "false") =>
            Xml("BranchMaster", ("BranchID", branchId), ("BranchName", name), ("Website", "new.example"),
                ("ContactName", "Carl"), ("PrimaryEmailID", "p@b.example"), ("SecondaryEmailID", ""),
                ("PhoneNo1", "1"), ("PhoneNo2", ""), ("MobileNo", "2"), ("FaxNo", ""), ("PAN_Number", "PAN3"),
                ("ServiceTaxRegNo", "TRN3"), ("Address1", "3 Marina Walk"), ("Address2", ""), ("City", "Dubai"),
                ("State", "Dubai"), ("Country", "AE"), ("Zipcode", "1"), ("BranchCurrency", "USD"), ("Status", "Active"),
                ("BalanceType", balanceType), ("BranchLogo", "c.png"), ("EmailSignature", "Bye"), ("Modifiedby", "2"),
                ("BalanceCheck", "false"));

        /// <summary>
        /// Single() throws when the element is missing or appears more than once, so a reply
        /// without the expected Status, ID or Error fails at this call instead of yielding an empty
        /// string.
        /// </summary>
        private static string Reply(string xml, string element) => XElement.Parse(xml).Descendants(element).Single().Value;

        /// <summary>A new agency through InsertAgencyDetails: its AgencyID and AgencyCode.</summary>
        private static (string Id, string Code, string Name) NewAgency()
        {
            string name = Service.Unique("Agency ");
            string reply = Service.Client.InsertAgencyDetails(AgencyXml(name));
            Assert.Equal("Submitted Successfully", Reply(reply, "Status"));
            string id = Reply(reply, "ID");
            // The insert reply carries only the ID, so the AgencyCode is read back from the first
            // row of GetAgencyDetails. Settings, markup and contract requests are keyed by that
            // code.
            var row = Service.Client.GetAgencyDetails(Xml("AgencyMaster", ("AgencyID", id), ("UserID", ""), ("Opt", ""))).Rows[0];
            return (id, row["AgencyCode"].ToString(), name);
        }

        /// <summary>
        /// Returns only the new BranchID. A branch's BranchCode is not in the reply, so callers
        /// that need it read it through Branch.
        /// </summary>
        private static string NewBranch(string agencyId, string name)
        {
            string reply = Service.Client.InsertBranch(BranchXml(agencyId, name));
            Assert.Equal("Submitted Successfully", Reply(reply, "Status"));
            return Reply(reply, "ID");
        }

        /// <summary>
        /// Reads a single branch by id, with the other filters left empty.
        /// </summary>
        private static DataTable Branch(string branchId) =>
            Service.Client.GetBranchDetails(Xml("BranchMaster", ("BranchID", branchId), ("UserID", ""), ("AgencyID", ""), ("Opt", "")));

        // ---------------------------------------------------------------- jobs

        [Fact]
        public void AgenciesAreCreatedWithTheirAdminListedAndUpdated()
        {
            string name1 = Service.Unique("Agency "), name2 = Service.Unique("Agency ");
            string reply1 = Service.Client.InsertAgencyDetails(AgencyXml(name1));
            string reply2 = Service.Client.InsertAgencyDetails(AgencyXml(name2));
            Assert.Equal("Submitted Successfully", Reply(reply1, "Status"));
            string id1 = Reply(reply1, "ID"), id2 = Reply(reply2, "ID");
            // The second insert must get a numerically larger ID than the first. The max-ID check
            // uses >= so that agencies inserted by other tests in between still pass.
            Assert.True(int.Parse(id2) > int.Parse(id1));
            Assert.True(int.Parse(Service.Client.GetMaxAgencyID()) >= int.Parse(id2));

            // the harmless mistake: no country, so no code can be made; nothing is stored
            string noCountry = Service.Unique("Agency ");
            // An empty Country yields this exact error text. The duplicate check that follows
            // returns false, which shows that no agency row was stored under that name.
            Assert.Equal("Sequence Generator not returned any value due to Country unavailability.",
                Reply(Service.Client.InsertAgencyDetails(AgencyXml(noCountry, country: "")), "Error"));
            Assert.False(Service.Client.AgencyNameDuplicateCheck(noCountry));
            Assert.True(Service.Client.AgencyNameDuplicateCheck(name1));

            // The update is built by text replacement on AgencyXml's output: AgencyID is added as
            // the first child, the contact is changed, and CreatedBy becomes Modifiedby 7. If Xml
            // ever wrote these elements differently, Replace would match nothing and the request
            // would go out without its AgencyID.
            string update = AgencyXml(name1 + " LLC").Replace("<AgencyMaster>", "<AgencyMaster><AgencyID>" + id1 + "</AgencyID>")
                .Replace("<ContactName>Ann Lee</ContactName>", "<ContactName>Dan Roe</ContactName>")
                .Replace("<CreatedBy>1</CreatedBy>", "<Modifiedby>7</Modifiedby>");
            Assert.Equal("Updated Successfully", Reply(Service.Client.UpdateAgencyDetails(update), "Status"));

            var agency = Service.Client.GetAgencyDetails(Xml("AgencyMaster", ("AgencyID", id1), ("UserID", ""), ("Opt", "")));
            Assert.Equal(1, agency.Rows.Count);
            Assert.Equal(name1 + " LLC", agency.Rows[0]["AgencyName"]);
            Assert.Equal("Dan Roe", agency.Rows[0]["ContactName"]);
            // Compared as the string "7", so the ModifiedBy column must come back as text; a
            // numeric 7 would not equal it.
            Assert.Equal("7", agency.Rows[0]["ModifiedBy"]);
            Assert.StartsWith("AG", agency.Rows[0]["AgencyCode"].ToString());

            // Admin lookup by AgencyID alone. The second agency has exactly one admin, built from
            // the A_ fields, and the row joins in the agency's name.
            var admin = Service.Client.GetAgencyAdminDetails(
                Xml("UserDetails", ("AgencyAdminID", ""), ("UserID", ""), ("Opt", ""), ("AgencyID", id2)));
            Assert.Equal(1, admin.Rows.Count);
            Assert.Equal("Adam", admin.Rows[0]["FirstName"]);
            Assert.Equal(name2, admin.Rows[0]["AgencyName"]);
        }

        [Fact]
        public void BranchesAreCreatedListedAndUpdated()
        {
            var agency = NewAgency();
            string b1 = NewBranch(agency.Id, "Deira"), b2 = NewBranch(agency.Id, "Marina");
            Assert.True(int.Parse(Service.Client.GetMaxBranchID()) >= int.Parse(b2));

            // Assert.Equal on sequences checks order. Deira was inserted first and also sorts
            // first, so this passes whether the list is ordered by insertion or by name.
            var names = Service.Client.GetBranchDetailsByAgencyID(Xml("BranchMaster", ("AgencyID", agency.Id)));
            Assert.Equal(new[] { "Deira", "Marina" }, names.Rows.Cast<DataRow>().Select(r => r["BranchName"].ToString()));

            Assert.Equal("Updated Successfully", Reply(Service.Client.UpdateBranchDetails(UpdateBranchXml(b2, "Marina Walk")), "Status"));
            // the harmless mistake: BalanceType must be true/false; the branch keeps its values
            Assert.Contains("<Exception><Error>", Service.Client.UpdateBranchDetails(UpdateBranchXml(b1, "Deira 2", "yes")));

            var marina = Branch(b2).Rows[0];
            Assert.Equal("Marina Walk", marina["BranchName"]);
            Assert.Equal("USD", marina["BranchCurrency"]);
            Assert.Equal("new.example", marina["Website"]);
            // The branch row carries its agency's code, so a branch can be matched to NewAgency's
            // Code.
            Assert.Equal(agency.Code, marina["AgencyCode"]);
            Assert.Equal("Deira", Branch(b1).Rows[0]["BranchName"]);
            Assert.Equal("Deira", Service.Client.GetBranchDetails_Insert(Xml("BranchMaster", ("BranchID", b1), ("Opt", ""))).Rows[0]["BranchName"]);
            // a read without its ids is refused with the error, not answered as an empty list
            foreach (Func<DataTable> read in new Func<DataTable>[] { () => Service.Client.GetBranchDetailsByAgencyID("<BranchMaster/>"),
                () => Service.Client.GetBranchDetails("<BranchMaster/>"), () => Service.Client.GetBranchDetails_Insert("<BranchMaster/>") })
                Assert.Contains("<Error>", Service.Fault(() => read()));

            // Table 0 holds the agency and table 1 its branches. There are two rows: Deira and the
            // renamed Marina Walk.
            var both = Service.Client.GetAgencyandBranchDetails(agency.Id);
            Assert.Equal(agency.Name, both.Tables[0].Rows[0]["AgencyName"]);
            Assert.Equal(2, both.Tables[1].Rows.Count);
        }

        [Fact]
        public void SettingsMarkupsAndContractsAreKeptAndReadBack()
        {
            var agency = NewAgency();
            string branchId = NewBranch(agency.Id, "Deira");
            // Basic settings and branch markups are keyed by BranchCode, which only a read
            // returns.
            string branchCode = Branch(branchId).Rows[0]["BranchCode"].ToString();

            // The call returns the number of rows changed: 1 here, and 0 for an unknown code in
            // UnknownAgenciesAndBranchesChangeNothing. The flags are deliberately spelled "true",
            // "True" and "no"; they are read back below as 1, 1 and 0.
            Assert.Equal(1, Service.Client.UpdateAgencyBasicSettings(Xml("AgencyMaster", ("LogoOnVoucher", "true"),
                ("LogoOnETicket", "false"), ("AirResultRate", "Net"), ("HotelPriceDisplay", "PerNight"), ("AGENCYCODE", agency.Code),
                ("RequestTimeFlag", "True"), ("IsEnableUserMarkup", "true"), ("IsShowUserMarkup", "no"))));
            // The branch fields map onto the agency's column names on read: Voucher becomes
            // DisplayLogoOnVoucher, ETicket becomes DisplayLogoOnETicket, Air becomes
            // SearchResultRate and Hotel becomes HotelPriceDisplay.
            Assert.Equal(1, Service.Client.UpdateBasicSettingsForBranch(Xml("BranchMaster", ("ETicket", "true"),
                ("Voucher", "false"), ("Air", "Gross"), ("Hotel", "Total"), ("BranchCode", branchCode))));

            // The root names the operation and the last pair names the audit column: CreatedBy on
            // insert, ModifiedBy on update. Airline fields are filled only for the Air service.
            string Markup(string root, string service, string type, string amount, string by) =>
                Xml(root, ("AgencyCode", agency.Code), ("ServiceType", service), ("AirlineCode", service == "Air" ? "EK" : ""),
                    ("AirlineName", service == "Air" ? "Emirates" : ""), ("MarkUpType", type), ("MarkupAmount", amount), (by, "1"));
            Assert.Equal("Updated Successfully", Reply(Service.Client.InsertMarkupDetails(Markup("InsertMarkupDetails", "Hotel", "P", "5", "CreatedBy")), "Status"));
            Assert.Equal("Updated Successfully", Reply(Service.Client.InsertMarkupDetails(Markup("InsertMarkupDetails", "Air", "V", "20", "CreatedBy")), "Status"));
            // Changes the Hotel markup from P 5 to V 12.5. The single Hotel row read back below
            // shows that the update replaced the inserted row rather than adding one.
            Assert.Equal("Updated Successfully", Reply(Service.Client.UpdateMarkupDetails(Markup("UpdateMarkupDetails", "Hotel", "V", "12.5", "ModifiedBy")), "Status"));
            // Branch-level markup. Amount and MarkUpPercentage are read back as BranchMarkUpValue
            // 15 and BranchMarkUpPercentage 2.5.
            Assert.Equal("Updated Successfully", Reply(Service.Client.UpdateMarkupDetailsForBranch(Xml("UpdateMarkupDetails",
                ("Amount", "15"), ("MarkUpPercentage", "2.5"), ("BranchCode", branchCode), ("Opt", "1"))), "Status"));

            // OldContract names the value being replaced: empty for a first contract, the previous
            // amount for a change.
            string Contract(string code, string contract, string cheque, string oldContract) =>
                Service.Client.InsertContractDetails(Xml("InsertContractDetails", ("AgencyCode", code), ("Contract", contract),
                    ("Cheque", cheque), ("OldContract", oldContract), ("OldCheque", ""), ("Type", "Contract"), ("CreatedBy", "1")));
            Assert.Equal("Updated Successfully", Reply(Contract(agency.Code, "10000", "C-1", ""), "Status"));   // 1 row: new
            Assert.Equal("Updated Successfully", Reply(Contract(agency.Code, "15000", "C-2", "10000"), "Status")); // 2: changed

            var details = Service.Client.GetAgencyandBranchDetails(agency.Id);
            var a = details.Tables[0].Rows[0];
            Assert.Equal(("true", "false", "Net", "PerNight"), (a["DisplayLogoOnVoucher"].ToString(), a["DisplayLogoOnETicket"].ToString(),
                a["SearchResultRate"].ToString(), a["HotelPriceDisplay"].ToString()));
            // Convert.ToInt32 accepts both bit and integer columns, so this checks only that
            // "true" and "True" were stored as 1 and "no" as 0.
            Assert.Equal((1, 1, 0), (Convert.ToInt32(a["RequestTimeFlag"]), Convert.ToInt32(a["IsEnableUserMarkup"]), Convert.ToInt32(a["IsShowUserMarkup"])));
            // After the change from 10000 to 15000 the agency row shows the latest contract and
            // cheque.
            Assert.Equal(("15000", "C-2"), (a["ContractValue"].ToString(), a["ChequeValue"].ToString()));
            var b = details.Tables[1].Rows[0];
            Assert.Equal(("false", "true", "Gross", "Total"), (b["DisplayLogoOnVoucher"].ToString(), b["DisplayLogoOnETicket"].ToString(),
                b["SearchResultRate"].ToString(), b["HotelPriceDisplay"].ToString()));
            // Convert.ToDecimal accepts both text and numeric columns, so only the stored amounts
            // are checked.
            Assert.Equal((2.5m, 15m), (Convert.ToDecimal(b["BranchMarkUpPercentage"]), Convert.ToDecimal(b["BranchMarkUpValue"])));
            // Each markup is flattened to service/airline/type/amount with one decimal place; the
            // Hotel row has an empty airline. The expected order is Air before Hotel.
            var markups = details.Tables[2].Rows.Cast<DataRow>()
                .Select(r => r["ServiceType"] + "/" + r["AirlineCode"] + "/" + r["MarkUpType"] + "/" + Convert.ToDecimal(r["MarkupAmount"]).ToString("0.0"));
            Assert.Equal(new[] { "Air/EK/V/20.0", "Hotel//V/12.5" }, markups);
        }

        [Fact]
        public void BranchStaffAreListedUnderTheirBranchAndManager()
        {
            var agency = NewAgency();
            string b1 = NewBranch(agency.Id, "Deira"), b2 = NewBranch(agency.Id, "Marina");
            // Inserts a staff member with a unique email and finds its UserID by looking that
            // email up, since the insert reply is only checked for success. reportsTo fills
            // BranchSupervisorID: the manager for a supervisor, and the supervisor for a plain
            // user.
            string User(string first, int role, string branch, string reportsTo)
            {
                string email = Service.Unique(first) + "@agency.example";
                Assert.Contains("Submitted Successfully", Service.Client.InsertUserDetails(Xml("UserDetails", ("FirstName", first),
                    ("LastName", "Staff"), ("PhoneNo", "1"), ("MobileNo", "2"), ("EMailID", email), ("Password", "pw"),
                    ("RoleType", role), ("AgencyID", agency.Id), ("BranchID", branch), ("BranchSupervisorID", reportsTo),
                    ("Status", "1"), ("DepartmentID", ""), ("DesignationID", ""), ("BusinessTypeID", ""), ("GeographyID", ""),
                    ("CountryID", ""), ("StateID", ""), ("CityID", ""), ("IsLanvetixUser", "false"), ("CreatedBy", "1"))));
                return Service.Client.B2B_CheckEmailID(Xml("UserDetails", ("EMailID", email))).Rows[0]["UserID"].ToString();
            }
            // Role 2 is used for managers, 3 for the supervisor and 4 for plain users. The two
            // managers sit in different branches.
            string manager = User("Mia", 2, b1, ""), other = User("Max", 2, b2, "");
            string supervisor = User("Sam", 3, b1, manager), user1 = User("Uma", 4, b1, supervisor), user2 = User("Ugo", 4, b1, supervisor);

            // Joins one column of every row with commas in row order; a table with no rows gives
            // "".
            string Ids(DataTable t, string column) => string.Join(",", t.Rows.Cast<DataRow>().Select(r => r[column].ToString()));
            var managers = Service.Client.GetBranchManagerDetails(Xml("UserDetails", ("AgencyID", agency.Id), ("BranchID", ""),
                ("UserID", ""), ("AgencyAdminID", ""), ("BranchManagerID", ""), ("Opt", "")));
            // Both sides are sorted before comparing, so the row order of the manager list does
            // not matter. Both branches' managers must appear for the agency.
            Assert.Equal(new[] { manager, other }.OrderBy(x => x), Ids(managers, "UserID").Split(',').OrderBy(x => x));
            Assert.Equal(manager, Ids(Service.Client.GetBranchManagerDetailsByBranchID(Xml("UserDetails", ("BranchID", b1))), "BranchManagerID"));
            Assert.Equal(supervisor, Ids(Service.Client.GetBranchSupervisorDetailsByBranchManagerID(
                Xml("UserDetails", ("BranchManagerID", manager), ("BranchID", b1))), "BranchSupervisorID"));
            // The other manager belongs to b2 and has no supervisor in b1, so the result is empty.
            Assert.Equal("", Ids(Service.Client.GetBranchSupervisorDetailsByBranchManagerID(
                Xml("UserDetails", ("BranchManagerID", other), ("BranchID", b1))), "BranchSupervisorID"));
            var supervisors = Service.Client.GetBranchSupervisorDetails(Xml("UserDetails", ("AgencyID", agency.Id), ("BranchID", b1),
                ("UserID", ""), ("AgencyAdminID", ""), ("BranchManagerID", manager), ("BranchSupervisorID", ""), ("Opt", "")));
            Assert.Equal(supervisor, Ids(supervisors, "UserID"));
            // Only Sam holds role 3 in this agency, so the supervisor list has his id alone.
            Assert.Equal(supervisor, Ids(Service.Client.GetBranchSupervisor(int.Parse(agency.Id), 0, "").Tables[0], "UserID"));
            var users = Service.Client.GetBranchUserDetails(Xml("UserDetails", ("AgencyID", ""), ("BranchID", ""), ("AgencyAdminID", ""),
                ("BranchManagerID", manager), ("BranchSupervisorID", ""), ("Opt", ""), ("UserID", "")));
            // Ugo sorts before Uma ('g' before 'm'), so user2 comes first even though user1 was
            // inserted earlier.
            Assert.Equal(new[] { user2, user1 }, Ids(users, "UserID").Split(','));   // by first name
            Assert.Equal(supervisor, users.Rows[0]["BranchSupervisorID"].ToString());
            foreach (Func<DataTable> read in new Func<DataTable>[] { () => Service.Client.GetBranchManagerDetails("<UserDetails/>"),
                () => Service.Client.GetBranchSupervisorDetails("<UserDetails/>"), () => Service.Client.GetBranchManagerDetailsByBranchID("<UserDetails/>"),
                () => Service.Client.GetBranchSupervisorDetailsByBranchManagerID("<UserDetails/>") })
                Assert.Contains("<Error>", Service.Fault(() => read()));

            // the agency, and the branches a role may pick: the admin all, a branch user their own
            int adminId = Convert.ToInt32(Service.Client.GetAgencyAdminDetails(
                Xml("UserDetails", ("AgencyAdminID", ""), ("UserID", ""), ("Opt", ""), ("AgencyID", agency.Id))).Rows[0]["UserID"]);
            // The admin sees exactly one agency, the one created here.
            Assert.Equal(agency.Code, Service.Client.GetAgency(adminId).Tables[0].Rows.Cast<DataRow>().Single()["AgencyCode"]);
            // Role 1 with the admin's id lists both branches in b1,b2 order. Role 4 with user1
            // lists only user1's own branch, b1.
            Assert.Equal(b1 + "," + b2, Ids(Service.Client.GetAgencyBranch(int.Parse(agency.Id), 1, adminId).Tables[0], "BranchID"));
            Assert.Equal(b1, Ids(Service.Client.GetAgencyBranch(int.Parse(agency.Id), 4, int.Parse(user1)).Tables[0], "BranchID"));
        }

        // ---------------------------------------------------------------- rules and error paths

        [Fact]
        public void NamesAreDuplicatesOnlyWithinTheirScope()
        {
            var first = NewAgency();
            var second = NewAgency();
            NewBranch(first.Id, "Deira");
            Assert.True(Service.Client.AgencyNameDuplicateCheck(first.Name));
            Assert.False(Service.Client.AgencyNameDuplicateCheck(Service.Unique("Agency ")));
            // Branch names are unique per agency: Deira counts as a duplicate under the first
            // agency but not under the second, which has no branches.
            Assert.True(Service.Client.BranchNameDuplicateCheck("Deira", first.Id));
            Assert.False(Service.Client.BranchNameDuplicateCheck("Deira", second.Id));
        }

        [Fact]
        public void UnknownAgenciesAndBranchesChangeNothing()
        {
            // A fresh unique string, so no agency or branch can carry it as a code. 999999999
            // below is likewise expected to be an unused AgencyID.
            string missing = Service.Unique("ZZ");
            Assert.Contains("Agency not found", Service.Client.InsertBranch(BranchXml("999999999", "Nowhere")));
            // Settings keyed by an unknown code update no rows and return 0 instead of failing.
            Assert.Equal(0, Service.Client.UpdateAgencyBasicSettings(Xml("AgencyMaster", ("LogoOnVoucher", "true"), ("LogoOnETicket", "true"),
                ("AirResultRate", "Net"), ("HotelPriceDisplay", "Total"), ("AGENCYCODE", missing), ("RequestTimeFlag", "true"),
                ("IsEnableUserMarkup", "true"), ("IsShowUserMarkup", "true"))));
            Assert.Equal(0, Service.Client.UpdateBasicSettingsForBranch(Xml("BranchMaster", ("ETicket", "true"), ("Voucher", "true"),
                ("Air", "Net"), ("Hotel", "Total"), ("BranchCode", missing))));
            // An unknown agency code gives the literal status "Updated Failed", not an exception
            // reply.
            Assert.Equal("Updated Failed", Reply(Service.Client.InsertContractDetails(Xml("InsertContractDetails", ("AgencyCode", missing),
                ("Contract", "1"), ("Cheque", "1"), ("OldContract", ""), ("OldCheque", ""), ("Type", "Contract"), ("CreatedBy", "1"))), "Status"));
        }

        [Fact]
        public void RefusedInsertsStoreNothing()
        {
            var agency = NewAgency();
            string email = Service.Client.GetAgencyAdminDetails(Xml("UserDetails", ("AgencyAdminID", ""), ("UserID", ""), ("Opt", ""),
                ("AgencyID", agency.Id))).Rows[0]["EMailID"].ToString();
            string name = Service.Unique("Agency ");
            // The admin email is taken from the existing agency, so the insert is refused. The
            // duplicate check then shows the new agency name was not stored either.
            Assert.Contains("already exists", Service.Client.InsertAgencyDetails(AgencyXml(name, adminEmail: email)));
            Assert.False(Service.Client.AgencyNameDuplicateCheck(name));

            string markup = Xml("InsertMarkupDetails", ("AgencyCode", agency.Code), ("ServiceType", "Hotel"), ("AirlineCode", ""),
                ("AirlineName", ""), ("MarkUpType", "P"), ("MarkupAmount", "5"), ("CreatedBy", "1"));
            Assert.Equal("Updated Successfully", Reply(Service.Client.InsertMarkupDetails(markup), "Status"));
            // A second Hotel markup for the same agency is refused even with a different amount
            // (7). The next request changes both the service and the amount to invalid values, so
            // it checks only that the combination is refused.
            Assert.Contains("<Exception><Error>", Service.Client.InsertMarkupDetails(markup.Replace(">5<", ">7<")));
            Assert.Contains("<Exception><Error>", Service.Client.InsertMarkupDetails(markup.Replace("Hotel", "Car").Replace(">5<", ">five<")));
            var markups = Service.Client.GetAgencyandBranchDetails(agency.Id).Tables[2];
            // Only the first markup survives, with its amount of 5.
            Assert.Equal(5m, Convert.ToDecimal(markups.Rows.Cast<DataRow>().Single()["MarkupAmount"]));
        }
    }
}
