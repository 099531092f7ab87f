/*
 * Drives the user, login, privilege and master-data calls end to end through the shared service
 * client, checking answers against the exact strings, rows and columns the service returns. Db
 * seeds what the service offers no call for (agencies, branches, balances, role grants) and reads
 * back rows the service wrote. The local Xml helper builds every request from flat name/value
 * pairs. Every e-mail, code and subject passes through Service.Unique, so repeated runs against
 * one database never collide. Several assertions depend on seeded master rows (countries, states,
 * cities, departments, designations, roles, privilege groups) having the ids and names the tests
 * expect.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace Backend.Tests
{
    /// <summary>Users and login, roles and privileges, location and organisation masters (07_users.sql).</summary>
    public class UserTests
    {
        // ------------------------------------------------------------------ helpers

        static string Xml(string root, params string[] nameValues)
        {
            // Unlike Requests.Xml, each value is escaped with SecurityElement.Escape, so Xml("L",
            // "EMailID", "a&b") gives "<L><EMailID>a&amp;b</EMailID></L>". Element names are
            // written as given.
            var sb = new StringBuilder("<" + root + ">");
            // Pairs are read two at a time. An odd count throws IndexOutOfRangeException on the
            // missing value instead of dropping the last name.
            for (int i = 0; i < nameValues.Length; i += 2)
                sb.Append("<" + nameValues[i] + ">" + SecurityElement.Escape(nameValues[i + 1]) + "</" + nameValues[i] + ">");
            return sb.Append("</" + root + ">").ToString();
        }

        /// <summary>
        /// Fills the UserDetails request for InsertUserDetails with a fixed last name "Tester",
        /// status 1 and business type 1. reportsTo lands in BranchSupervisorID, and operatorStaff
        /// in IsLanvetixUser. Optional fields default to empty strings, which operator staff also
        /// use for agency and branch.
        /// </summary>
        static string UserXml(string first, string email, string password, string role, string agencyId, string branchId,
            string reportsTo = "", string department = "", string designation = "", string country = "", string state = "",
            string city = "", string operatorStaff = "0", string geography = "")
        {
            return Xml("UserDetails", "FirstName", first, "LastName", "Tester", "PhoneNo", "04-1234567", "MobileNo", "0501234567",
                "EMailID", email, "Password", password, "RoleType", role, "AgencyID", agencyId, "BranchID", branchId,
                "BranchSupervisorID", reportsTo, "Status", "1", "DepartmentID", department, "DesignationID", designation,
                "BusinessTypeID", "1", "GeographyID", geography, "CountryID", country, "StateID", state, "CityID", city,
                "IsLanvetixUser", operatorStaff, "CreatedBy", "UserTests");
        }

        /// <summary>
        /// Returns the raw answer string. A match parses as a LoginDetails element, while no match
        /// is the literal
        /// &lt;Exception&gt;&lt;NoOfRecord&gt;0&lt;/NoOfRecord&gt;&lt;/Exception&gt;.
        /// </summary>
        static string Login(string email, string password) =>
            Service.Client.GetLoginDetails(Xml("LoginValues", "EMailID", email, "Password", password));

        /// <summary>
        /// Takes the first row of the e-mail check. An unregistered e-mail gives an empty table,
        /// and Rows[0] then throws IndexOutOfRangeException.
        /// </summary>
        static string UserIdOf(string email) =>
            Service.Client.B2B_CheckEmailID(Xml("UserDetails", "EMailID", email)).Rows[0]["UserID"].ToString();

        static string Email(string prefix) => Service.Unique(prefix) + "@users.test";

        /// <summary>An agency with one branch (06_agency's tables), for the users to belong to.</summary>
        static (string AgencyId, string BranchId, string AgencyCode, string BranchCode) NewAgencyAndBranch()
        {
            // Unique codes let the SELECTs below find exactly the row just inserted.
            string agencyCode = Service.Unique("UA"), branchCode = Service.Unique("UB");
            // The agency name carries an "&", which the login test uses to show the value comes
            // back unescaped.
            Db.Execute("INSERT INTO AgencyMaster (AgencyName, AgencyCode, Country, State, AgencyCurrency, Status, PGOption) " +
                       "VALUES (@n, @c, 'United Arab Emirates', 'Dubai', 'AED', 'Active', 'Both')",
                new SqlParameter("@n", "Users & agency " + agencyCode), new SqlParameter("@c", agencyCode));
            // Execute returns only the affected-row count, so the generated id is read back by
            // code.
            string agencyId = Db.Query("SELECT AgencyID FROM AgencyMaster WHERE AgencyCode = @c",
                new SqlParameter("@c", agencyCode)).Rows[0][0].ToString();
            // BalanceCheck 'true' and currency 'AED' are what a branch user's login later reports.
            Db.Execute("INSERT INTO BranchMaster (AgencyID, BranchName, BranchCode, BranchCurrency, BalanceCheck) " +
                       "VALUES (@a, 'Main', @c, 'AED', 'true')",
                new SqlParameter("@a", agencyId), new SqlParameter("@c", branchCode));
            string branchId = Db.Query("SELECT BranchID FROM BranchMaster WHERE BranchCode = @c",
                new SqlParameter("@c", branchCode)).Rows[0][0].ToString();
            // Codes are returned too, because login answers carry codes rather than ids.
            return (agencyId, branchId, agencyCode, branchCode);
        }

        // ------------------------------------------------------------------ jobs

        [Fact]
        public void UsersAreCreatedAndFoundByLogin()
        {
            // Every test makes its own agency, so users never share one across tests or runs.
            var agency = NewAgencyAndBranch();
            string admin = Email("adm"), clerk = Email("usr");

            // Zero rows before the insert shows the generated e-mail is fresh.
            Assert.Equal(0, Service.Client.B2B_CheckEmailID(Xml("UserDetails", "EMailID", admin)).Rows.Count);
            // Role "1" with no supervisor. The login below shows such a user is its own agency
            // admin.
            Assert.Contains("Submitted Successfully",
                Service.Client.InsertUserDetails(UserXml("Ann", admin, "Adm-Pw1", "1", agency.AgencyId, agency.BranchId)));
            // The admin's id is needed to make the clerk report to it.
            string adminId = UserIdOf(admin);
            // reportsTo = adminId is what the clerk's BranchSupervisorID must equal on login.
            Assert.Contains("Submitted Successfully",
                Service.Client.InsertUserDetails(UserXml("Bob", clerk, "Usr-Pw2", "4", agency.AgencyId, agency.BranchId, adminId)));
            // the e-mail is now taken: the check finds it and a second user with it is refused
            Assert.Equal(1, Service.Client.B2B_CheckEmailID(Xml("UserDetails", "EMailID", admin)).Rows.Count);
            // Service.Fault requires a FaultException and returns its message. An empty request
            // must fault rather than return an empty table.
            Assert.Contains("<Error>", Service.Fault(() => Service.Client.B2B_CheckEmailID("<UserDetails/>")));   // not "the e-mail is free"
            // A duplicate is refused in the answer text, not by a fault, unlike the empty check
            // above.
            Assert.StartsWith("<Exception><Error>",
                Service.Client.InsertUserDetails(UserXml("Dup", admin, "x", "4", agency.AgencyId, agency.BranchId)));

            // The admin's own id appears as both UserID and AgencyAdminID.
            var a = XElement.Parse(Login(admin, "Adm-Pw1"));
            Assert.Equal(adminId, (string)a.Element("UserID"));
            Assert.Equal(adminId, (string)a.Element("AgencyAdminID"));
            Assert.Equal("Ann Tester", (string)a.Element("Name"));
            Assert.Equal(agency.AgencyCode, (string)a.Element("AgencyCode"));
            Assert.Equal(agency.BranchCode, (string)a.Element("BranchCode"));
            // "0" follows from UserXml's default operatorStaff.
            Assert.Equal("0", (string)a.Element("IsMeldavoUser"));
            Assert.Equal("Users & agency " + agency.AgencyCode, (string)a.Element("PageTitle"));   // markup in a value is escaped
            // Empty until the front end has reported a login through StoreLoginDetails.
            Assert.Equal("", (string)a.Element("LastLoginDate"));

            // the agency's balance as eBoss last gave it (05_eboss's mirror)
            Db.Execute("INSERT INTO AgencyBranchBalance (ABB_AGNCODE, ABB_BRNCODE, ABB_AGNCUR, ABB_AVLBLNC, ABB_CRDBLNC, ABB_CYCDAYS) " +
                       "VALUES (@c, '', 'AED', 500, 0, 0)", new SqlParameter("@c", agency.AgencyCode));
            // The balance row is keyed by agency code with an empty branch code, and the clerk's
            // login reports its 500.
            var b = XElement.Parse(Login(clerk, "Usr-Pw2"));
            // Parsed with the invariant culture so the decimal separator does not depend on the
            // test machine.
            Assert.Equal(500m, decimal.Parse((string)b.Element("AgencyAvailableBalance"), System.Globalization.CultureInfo.InvariantCulture));
            string clerkId = (string)b.Element("UserID");
            // For a branch user, BranchUserID is the user's own id.
            Assert.Equal(clerkId, (string)b.Element("BranchUserID"));
            Assert.Equal(adminId, (string)b.Element("BranchSupervisorID"));
            Assert.Equal("AED", (string)b.Element("BranchCurrency"));
            Assert.Equal("true", (string)b.Element("BalanceCheck"));

            // a wrong password (case counts) finds no user
            Assert.Equal("<Exception><NoOfRecord>0</NoOfRecord></Exception>", Login(clerk, "usr-pw2"));

            // the front end reports the login; the next login carries its date
            Assert.Equal("<B2B_StoreLoginDetails><Status>Submitted Successfully</Status></B2B_StoreLoginDetails>",
                Service.Client.StoreLoginDetails(Xml("LoginDetails", "UserName", clerk, "Password", "Usr-Pw2", "OSName", "Linux",
                    "MechineName", "pc1", "WindowsUser", "bob", "DomainName", "office", "IPAddress", "10.0.0.5",
                    "Processor", "x64", "Browser", "Firefox", "SessionID", "s-1")));
            // Only after StoreLoginDetails does the next login carry a non-empty LastLoginDate.
            Assert.NotEqual("", (string)XElement.Parse(Login(clerk, "Usr-Pw2")).Element("LastLoginDate"));
            // Exactly one row, because the clerk's e-mail is unique to this run.
            Assert.Equal("1", Db.Query("SELECT COUNT(*) FROM UserLoginDetails WHERE UserName = @u AND IPAddress = '10.0.0.5'",
                new SqlParameter("@u", clerk)).Rows[0][0].ToString());
        }

        /// <summary>
        /// The created user starts at country, state and city "1", which the test expects to name
        /// Dubai. The update then moves it to ids the test expects to be Pune, India.
        /// </summary>
        [Fact]
        public void ProfileIsUpdatedAndReadBack()
        {
            var agency = NewAgencyAndBranch();
            string email = Email("prf"), newEmail = Email("prf2");
            Service.Client.InsertUserDetails(UserXml("Carl", email, "Old-Pw", "2", agency.AgencyId, agency.BranchId,
                country: "1", state: "1", city: "1"));
            string id = UserIdOf(email);

            // Read before updating, so the later values can be told from the originals.
            DataTable before = Service.Client.GetProfileDetails(Xml("ProfileDetails", "UserID", id));
            Assert.Equal("Carl", before.Rows[0]["FirstName"].ToString());
            Assert.Equal("Dubai", before.Rows[0]["CityName"].ToString());

            // a blank password keeps the stored one
            Assert.Equal("<UpdateProfileDetails><Status>Updated Successfully</Status></UpdateProfileDetails>",
                Service.Client.UpdateProfileDetails(Xml("UserDetails", "UserID", id, "EMailID", newEmail, "Password", "",
                    "FirstName", "Carla", "LastName", "Moss", "PhoneNo", "04-7654321", "MobileNo", "0559876543",
                    "RoleType", "3", "Status", "1", "ModifiedBy", "admin", "IsTripmakerUser", "0", "GeographyId", "2",
                    "CountryId", "3", "StateId", "4", "CityId", "6")));
            // This call answers "Submit Successfully", a different wording from the other inserts.
            Assert.Contains("Submit Successfully", Service.Client.InsertUserLog(Xml("UserLog", "UserID", id, "FieldName", "FirstName",
                "OldValue", "Carl", "NewValue", "Carla", "UserUpdatedEmailId", newEmail, "UpdatedBy", "admin")));

            // Read again after the update to compare names, e-mail, role and the place resolved
            // from the new ids.
            DataRow after = Service.Client.GetProfileDetails(Xml("ProfileDetails", "UserID", id)).Rows[0];
            Assert.Equal(new[] { "Carla", "Moss", newEmail, "3", "Pune", "India" },
                new[] { "FirstName", "LastName", "EMailID", "RoleType", "CityName", "CountryName" }.Select(c => after[c].ToString()));
            Assert.False(after.Table.Columns.Contains("Password"));   // the stored password is not sent back
            // A request without UserID must fault.
            Assert.Contains("<Error>", Service.Fault(() => Service.Client.GetProfileDetails("<ProfileDetails/>")));
            // The new e-mail logs in with the original password, so the stored one was kept.
            Assert.StartsWith("<LoginDetails>", Login(newEmail, "Old-Pw"));
            // The change-log row written by InsertUserLog is found by user and TypeOfChange
            // 'Update'.
            Assert.Equal("Carla", Db.Query("SELECT NewValue FROM UserChangeLog WHERE UserID = @u AND TypeOfChange = 'Update'",
                new SqlParameter("@u", id)).Rows[0][0].ToString());
        }

        /// <summary>
        /// Sign-up users form a group apart from B2B users, with their own login, password lookup
        /// and enquiries.
        /// </summary>
        [Fact]
        public void ClosedUserGroupSignsUpLogsInAndEnquires()
        {
            // These methods are called in-process, because sign-up, its login and enquiries are
            // reached through Impl rather than the client.
            var impl = Service.Impl();
            var agency = NewAgencyAndBranch();
            string first = Email("cug"), second = Email("cug");
            // Binds the test's agency and branch and a fixed password, so only name and e-mail
            // vary.
            Func<string, string, string> signUp = (name, email) => impl.StoreSignUpDetails(Xml("SignUpValues", "FirstName", name,
                "LastName", "Guest", "Mobile", "0501112223", "Email", email, "Password", "Cug-Pw", "AGENCY", agency.AgencyId,
                "BRANCH", agency.BranchId));

            Assert.Contains("<Status>Submitted Successfully</Status>", signUp("Dina", first));
            Assert.Contains("<Status>Submitted Successfully</Status>", signUp("Eli", second));
            // A repeated e-mail gets this exact error string, not a fault.
            Assert.Equal("<Exception><Error>Email ID already exists</Error></Exception>", signUp("Again", first));

            // The group's own login finds the second sign-up and joins its agency's code.
            var login = XElement.Parse(impl.CUGGetLoginDetails(Xml("LoginValues", "EMailID", second, "Password", "Cug-Pw")));
            Assert.Equal("Eli Guest", (string)login.Element("Name"));
            Assert.Equal("0", (string)login.Element("IsTripmakerUser"));
            Assert.Equal(agency.AgencyCode, (string)login.Element("AgencyCode"));
            // a sign-up is no B2B user
            Assert.Equal("<Exception><NoOfRecord>0</NoOfRecord></Exception>", Login(second, "Cug-Pw"));

            // The answer echoes the e-mail, names and password exactly as signed up.
            Assert.Equal($"<PasswordDetails><EmailID>{first}</EmailID><FirstName>Dina</FirstName><LastName>Guest</LastName><Password>Cug-Pw</Password></PasswordDetails>",
                Service.Client.GetForgotPassword(Xml("LoginValues", "EMailID", first, "AgencyID", agency.AgencyId)));
            // The same e-mail under another AgencyID finds nothing, so the lookup is scoped to the
            // agency.
            Assert.Equal("<Exception><NoOfRecord>0</NoOfRecord></Exception>",
                Service.Client.GetForgotPassword(Xml("LoginValues", "EMailID", first, "AgencyID", "999999")));

            // A unique subject lets the query below find only this enquiry.
            string subject = Service.Unique("Goa ");
            Assert.Contains("<Status>Submitted Successfully</Status>", impl.StoreEnquiryDetails(Xml("EnquiryValues", "FirstName", "Dina",
                "Mobile", "0501112223", "Email", first, "Enquiry", "Family trip", "Subject", subject, "Address", "Street 1",
                "LastName", "Guest", "city", "Goa", "Date", "20/01/2027", "noofnight", "4", "adults", "2", "children", "1",
                "infant", "0", "reference", "web", "UserID", "7")));
            // Columns are selected in the order the ItemArray comparison expects. The date is kept
            // as the text sent.
            DataRow enquiry = Db.Query("SELECT PKG_EMAIL, PKG_NOOFNIGHTS, PKG_DATE FROM PackageEnquiryDetails WHERE PKG_SUBJECT = @s",
                new SqlParameter("@s", subject)).Rows[0];
            Assert.Equal(new[] { first, "4", "20/01/2027" }, enquiry.ItemArray.Select(v => v.ToString()));
        }

        /// <summary>
        /// Privileges are created, listed, renamed, deleted and granted, and each step is checked
        /// through the service's own reads.
        /// </summary>
        [Fact]
        public void PrivilegesAreAddedListedAndGrantedToRoles()
        {
            // The test expects group "3" to be named Administration and group "2" Reports.
            string group = "3", view = Service.Unique("View users "), edit = Service.Unique("Edit users ");
            // Turns flat pairs into a Privilege request, so each call lists only the fields it
            // needs.
            Func<string[], string> manage = kv => Service.Client.ManagePrivilegeDetails(Xml("Privilege", kv));
            // Lists a group's privileges from the first table of the returned DataSet.
            Func<string, DataTable> listGroup = g => Service.Client.GetPrivilegeDetails(Xml("Privilege", "PrivilegeGroupID", g, "QType", "Select")).Tables[0];

            foreach (string name in new[] { view, edit })
                Assert.Equal("<Response><Status>success</Status></Response>", manage(new[] { "PrivilegeName", name,
                    "PrivilegeDescription", name, "PrivilegeGroupID", group, "LinkText", name, "LinkURL", "/admin/users", "QType", "Insert" }));
            // The group holds other privileges too, so only the two made here are kept.
            DataRow[] mine = listGroup(group).Select().Where(r => r["PrivilegeName"].ToString() == view || r["PrivilegeName"].ToString() == edit).ToArray();
            Assert.Equal(2, mine.Length);
            Assert.All(mine, r => Assert.Equal("Administration", r["GroupName"].ToString()));
            // Ids are read back by name, since an Insert answers only with a status.
            string viewId = mine.First(r => r["PrivilegeName"].ToString() == view)["PrivilegeID"].ToString();
            string editId = mine.First(r => r["PrivilegeName"].ToString() == edit)["PrivilegeID"].ToString();

            // the same name twice is refused; an unknown QType is an error
            Assert.StartsWith("<Exception><Error>", manage(new[] { "PrivilegeName", view, "QType", "Insert" }));
            // An unknown QType is refused in the answer text.
            Assert.StartsWith("<Exception><Error>", manage(new[] { "PrivilegeID", viewId, "QType", "Rename" }));

            // Moves the privilege to group "2". The select by PrivilegeID below shows the new
            // group name.
            manage(new[] { "PrivilegeID", viewId, "PrivilegeName", view, "PrivilegeDescription", "changed", "PrivilegeGroupID", "2",
                "LinkText", "Users", "LinkURL", "/admin/users/list", "QType", "Update" });
            DataRow changed = Service.Client.GetPrivilegeDetails(Xml("Privilege", "PrivilegeID", viewId, "QType", "Select")).Tables[0].Rows[0];
            Assert.Equal(new[] { "changed", "Reports", "/admin/users/list" },
                new[] { changed["PrivilegeDescription"], changed["GroupName"], changed["LinkURL"] }.Select(v => v.ToString()));

            // role 2 is granted both (by the administrators, in the table), then one privilege is deleted
            foreach (string id in new[] { viewId, editId })
                Db.Execute("INSERT INTO RolePrivilege (RoleID, PrivilegeID) VALUES (2, @p)", new SqlParameter("@p", id));
            // Deleted after being granted to role 2, so the role's list must drop it.
            manage(new[] { "PrivilegeID", editId, "QType", "Delete" });
            // role 2 still holds the privilege that was not deleted.
            var held = Service.Client.GetRolePrivilege("2").Tables[0].Select().Select(r => r["PrivilegeID"].ToString()).ToList();
            Assert.Contains(viewId, held);
            Assert.DoesNotContain(editId, held);
            // GetRolePrivilegeNew lists privileges with a HasAccess flag per role. Single also
            // asserts the id appears exactly once.
            var all = Service.Client.GetRolePrivilegeNew("3").Tables[0].Select();
            Assert.Equal("0", all.Single(r => r["PrivilegeID"].ToString() == viewId)["HasAccess"].ToString());
            Assert.Equal("1", Service.Client.GetRolePrivilegeNew("2").Tables[0].Select()
                .Single(r => r["PrivilegeID"].ToString() == viewId)["HasAccess"].ToString());
        }

        /// <summary>
        /// Operator staff users are checked for place limits, listing by place and designation, and
        /// their login flag.
        /// </summary>
        [Fact]
        public void OperatorStaffAreFoundByPlaceAndDesignation()
        {
            // a department no other run uses, so the place is free at the start
            string department = new Random().Next(100000, 999999).ToString();
            // Returns "1" when another user may take this department, designation and place, and
            // "0" when not.
            string check(string designation, string city) => Service.Client.CheckMultiUserAllowed(Xml("UserDetails", "DepartmentID", department,
                "DesignationID", designation, "BusinessTypeID", "1", "GeographyID", "2", "CountryID", "3", "StateID", "4", "CityID", city)).ToString();
            string pune = Email("smp"), mumbai = Email("smm");

            // Before any insert, designation 2 in city 6 is allowed.
            Assert.Equal("1", check("2", "6"));
            Assert.Contains("<Error>", Service.Fault(() => Service.Client.CheckMultiUserAllowed("<UserDetails/>")));   // no status of 0
            // Operator staff have no agency or branch, and operatorStaff "1" sets IsLanvetixUser.
            Service.Client.InsertUserDetails(UserXml("Priya", pune, "Sm-Pw", "6", "", "", department: department, designation: "2",
                geography: "2", country: "3", state: "4", city: "6", operatorStaff: "1"));
            Service.Client.InsertUserDetails(UserXml("Ravi", mumbai, "Sm-Pw", "6", "", "", department: department, designation: "2",
                geography: "2", country: "3", state: "4", city: "5", operatorStaff: "1"));
            // one sales manager a place; sales executives may share one
            Assert.Equal("0", check("2", "6"));
            // Designation 3 in the same city is still allowed.
            Assert.Equal("1", check("3", "6"));
            // Designation 2 in another city (7) is still allowed.
            Assert.Equal("1", check("2", "7"));

            string puneId = UserIdOf(pune), mumbaiId = UserIdOf(mumbai);
            // Lists sales managers for country 3, state 4 and city 6. Only the Pune user was
            // placed there.
            var inPune = Service.Client.GetSalesManagers("3", "4", "6").Tables[0].Select().Select(r => r["SalesManagerID"].ToString()).ToList();
            Assert.Contains(puneId, inPune);
            Assert.DoesNotContain(mumbaiId, inPune);
            // Takes an int id, so the string id is parsed first.
            DataRow details = Service.Client.GetSalesManagerDetails(int.Parse(mumbaiId)).Tables[0].Rows[0];
            Assert.Equal(new[] { "Ravi", "Mumbai", "Sales Manager" },
                new[] { details["FirstName"], details["CityName"], details["DesignationName"] }.Select(v => v.ToString()));

            // Empty UserID and Opt list all staff in geography 2.
            DataTable staff = Service.Client.GetMeldavosUserDetails(Xml("UserDetails", "GeographyID", "2", "UserID", "", "Opt", ""));
            Assert.Contains(puneId, staff.Select().Select(r => r["UserID"].ToString()));
            // Geography 3 with the Pune user's id returns no rows, because that user is in
            // geography 2.
            Assert.Equal(0, Service.Client.GetMeldavosUserDetails(Xml("UserDetails", "GeographyID", "3", "UserID", puneId, "Opt", "")).Rows.Count);
            // operatorStaff "1" surfaces on login as IsMeldavoUser "1".
            Assert.Equal("1", XElement.Parse(Login(pune, "Sm-Pw")).Element("IsMeldavoUser").Value);
            // The user's country resolves from its stored CountryID 3.
            Assert.Equal("India", Service.Client.GetCountryByUserID(Xml("LocationDetails", "UserID", puneId)).Tables[0].Rows[0]["CountryName"].ToString());
        }

        // ------------------------------------------------------------------ masters and roles

        static string[] Column(DataTable t, string column) => t.Select().Select(r => r[column].ToString()).ToArray();

        /// <summary>
        /// Each location call lists only the children of the ids the request carries, in the name
        /// order asserted here.
        /// </summary>
        [Fact]
        public void LocationsAreFilteredByTheIdsTheRequestCarries()
        {
            // Adds the fixed department, designation, business type and geography fields to
            // whatever ids a call supplies.
            string location(params string[] extra) => Xml("LocationDetails", new[] { "DepartmentID", "2", "DesignationID", "2",
                "BusinessTypeID", "1", "GeographyID", "1" }.Concat(extra).ToArray());

            Assert.Equal(new[] { "Saudi Arabia", "United Arab Emirates" }, Column(Service.Client.GetCountry(location()).Tables[0], "CountryName"));
            Assert.Equal(new[] { "Abu Dhabi", "Dubai" }, Column(Service.Client.GetState(location("CountryID", "1")).Tables[0], "StateName"));
            Assert.Equal(new[] { "Abu Dhabi", "Al Ain" }, Column(Service.Client.GetCity(location("CountryID", "1", "StateID", "2")).Tables[0], "CityName"));
            // Country 3 with state 2 gives no cities, so both ids must match.
            Assert.Empty(Service.Client.GetCity(location("CountryID", "3", "StateID", "2")).Tables[0].Rows.Cast<DataRow>());
            Assert.Equal(new[] { "Bengaluru", "Mumbai", "Pune" }, Column(Service.Client.GetCityFromCountry(3).Tables[0], "CityName"));

            // The column read is Opt plus "Name", so opt "State" reads StateName. The names are
            // joined with commas for comparison.
            string master(string country, string state, string opt) =>
                string.Join(",", Column(Service.Client.GetCountryMaster(Xml("CityMaster", "CountryCode", country, "StateId", state, "UserId", "", "Opt", opt)), opt + "Name"));
            // Country code "IN" lists its states.
            Assert.Equal("Karnataka,Maharashtra", master("IN", "", "State"));
            Assert.Equal("Mumbai,Pune", master("", "4", "City"));
            Assert.Contains("United Kingdom", master("", "", "Country"));
        }

        [Fact]
        public void OrganisationMastersAndRoleAccess()
        {
            // Each master list is compared as an ordered array of names.
            Assert.Equal(new[] { "Management", "Operations", "Sales" }, Column(Service.Client.GetDepartment().Tables[0], "DepartmentName"));
            Assert.Equal(new[] { "Sales Executive", "Sales Manager" }, Column(Service.Client.GetDesignation(2).Tables[0], "DesignationName"));
            Assert.Equal(new[] { "Flights", "Hotels", "Transfers" }, Column(Service.Client.GetBussinessType().Tables[0], "BusinessTypeName"));

            // a role grants only the roles of its side below it
            Assert.Equal(new[] { "2", "3", "4" }, Column(Service.Client.GetRoleAccess(1, 0), "RoleID"));
            // Role 3 may grant only role 4.
            Assert.Equal(new[] { "4" }, Column(Service.Client.GetRoleAccess(3, 0), "RoleID"));
            // Second argument 1 selects the other side, where role 5 may grant roles 6 and 7.
            Assert.Equal(new[] { "6", "7" }, Column(Service.Client.GetRoleAccess(5, 1), "RoleID"));
        }
    }
}
