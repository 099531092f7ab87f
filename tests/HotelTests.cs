/*
 * Drives the hotel booking calls end to end. NewBooking inserts a booking, then one room per room
 * number, and returns the BRN and the RoomDetailsIDs the replies hand back. Later tests attach
 * cancellation policies to those rooms and update rooms by room number or by room row. They read
 * everything back through GetHotelBookingDetails, whose reply holds the booking, its rooms and its
 * policies as tables 0, 1 and 2. Requests are XML built by Xml from name and value pairs, so a
 * field can be changed by swapping one pair or by string replacement. Hold-list checks place
 * deadlines relative to the current time so they fall inside or outside a buffer of hours.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Xunit;
using static Backend.Tests.Requests;

namespace Backend.Tests
{
    /// <summary>Hotel bookings, their rooms, cancellation policies, holds and quotations.</summary>
    public class HotelTests
    {
        /// <summary>
        /// This instance is shared by every test. NewAgency locks it before each draw, because
        /// Random is not safe for concurrent use.
        /// </summary>
        private static readonly Random random = new Random();

        // ---------------------------------------------------------------- request builders

        /// <summary>A unique numeric agency id: the agency listing takes the agency as an int.</summary>
        private static int NewAgency()
        {
            // The result runs from 800000000 to 899999999, inside int range; e.g. Next returning
            // 42 gives 800000042. A fresh agency lets the per-agency listing expect exactly one
            // booking.
            lock (random) return 800000000 + random.Next(100000000);
        }

        /// <summary>
        /// Dates are written day first, as the first test shows by reading them back. NewBooking
        /// passes its room count here, so the header agrees with the number of room rows it
        /// inserts.
        /// </summary>
        private static string BookingXml(int agency, string brnId, string checkIn = "25/12/2031", string rooms = "2") =>
            Xml("HotelBookingDetails", ("UserID", "u" + agency), ("AgencyID", agency), ("BRNID", brnId),
                ("Destination", "Dubai"), ("CheckIn", checkIn), ("CheckOut", "27/12/2031"), ("GuestName", "Ann Lee"),
                ("NumberOfRooms", rooms), ("Adults", "3"), ("Children", "1"), ("GuestNationality", "IN"),
                ("HotelName", "Palm View"), ("RoomType", "Deluxe"), ("BoardType", "BB"), ("HotelCode", "H77"),
                ("RatePlanCode", "RP1"), ("RoomTypeCode", "RT1"), ("SessionID", "S1"), ("EmailID", "ann@example.com"),
                ("PhoneNumber", "12345"), ("Address", "1 Road"), ("City", "Dubai"), ("State", "DU"), ("Country", "AE"),
                ("ZipCode", "000"), ("ReservationID", "R1"), ("BookingDate", "10/01/2031 14:30"),
                ("BookingTimeZone", "10/01/2031"), ("CancellationDate", "20/12/2031"), ("BranchID", "7"),
                ("BranchCurrency", "AED"), ("BookingAmount", "1200.50"), ("RefundAmount", ""), ("VendorId", "SUP1"),
                ("QuoteNo", "Q1"), ("AgencyRemark", "a"), ("SupplierRemark", "s"), ("ContractRemark", "c"),
                ("InvoiceThrough", "Agency"), ("HotelAddress", "Beach"), ("HotelCity", "Dubai"), ("HotelCountry", "AE"),
                ("HotelContactNo", "555"), ("HotelRating", "4"), ("Longitude", "55.1"), ("Latitude", "25.2"));

        /// <summary>
        /// RoomNo is the room's position within the booking, which later updates address. IsChild
        /// goes in as text and reads back as 0 or 1.
        /// </summary>
        private static string RoomXml(int brn, string brnId, int roomNo, string firstName, string isChild = "false") =>
            Xml("HotelRoomDetails", ("BRN", brn), ("BRNID", brnId), ("HotelCode", "H77"), ("RoomNo", roomNo),
                ("Title", "Ms"), ("FirstName", firstName), ("LastName", "Lee"), ("IsChild", isChild), ("Age", "30"),
                ("BookingID", ""), ("ConfirmationNumber", ""), ("CancellationID", ""), ("SupplierName", "SUP1"),
                ("SupplierCurrency", "USD"), ("SupplierAmount", "300"), ("SupplierMarkup", "P"),
                ("SupplierMarkupValue", "10"), ("BranchCurrency", "AED"), ("CurrencyAmount", "1100"),
                ("UserMarkup", "0"), ("AgencyMarkup", "5"), ("CostToAgent", "1100"), ("CostToSupplier", "300"),
                ("CostToCustomer", "1200"), ("LanvetixIncome", "50"), ("AgentIncome", "0"), ("BranchMarkup", "0"),
                ("BranchIncome", "0"));

        /// <summary>
        /// Ties a policy to one room by its RoomDetailsID. The amount fills both NightRateTotal and
        /// CancellationAmount, and the deadline is day first with an optional time.
        /// </summary>
        private static string CancellationXml(int brn, string brnId, int roomDetailsId, string deadline, string amount = "100") =>
            Xml("CancellationDetails", ("BRN", brn), ("BRN_ID", brnId), ("HotelCode", "H77"),
                ("RoomDetailsID", roomDetailsId), ("CancelPolicy", "Free until deadline"),
                ("TMCancelPolicy", "Free until deadline"), ("CancellationDeadline", deadline),
                ("BookingCurrency", "AED"), ("NightRateTotal", amount), ("SurchargeTotal", "0"), ("OtherAmount", "0"),
                ("CancellationAmount", amount));

        /// <summary>
        /// Addresses a room by booking and room number, or by room row when roomDetailsId is given.
        /// The confirmation number is built as CF, the BRN, a dash and the room, e.g. CF5-2 for
        /// room 2 of booking 5, and the tests expect that exact text later.
        /// </summary>
        private static string RoomUpdateXml(int brn, int roomNo, string bookingStatus, string roomDetailsId = null) =>
            Xml("UpdateHTL_RoomDetails", ("HRD_RMDTLSEQ", roomDetailsId), ("HBK_BKINGSEQ", brn), ("HRD_ROOMNO", roomNo),
                ("HRD_BOOKINGID", "BK" + roomNo), ("HRD_CONFNUMBER", "CF" + brn + "-" + roomNo),
                ("HBK_BKINGMODE", "Credit"), ("HRD_STATUS", "Confirmed"), ("HRD_BKSTATUS", bookingStatus),
                ("HRD_UPDATEDBY", "u1"));

        /// <summary>
        /// Single makes the test fail on a reply with no Status element or with several, wherever
        /// they sit in the tree.
        /// </summary>
        private static string Status(string xml) => System.Xml.Linq.XDocument.Parse(xml).Descendants("Status").Single().Value;

        /// <summary>A booking with the given rooms through the service; returns its BRN and the rooms' RoomDetailsIDs.</summary>
        private static (int Brn, string BrnId, int[] Rooms) NewBooking(int agency, int rooms = 2)
        {
            string brnId = Service.Unique("TM");
            DataSet booking = Service.Client.InsertHotelBookingDetails(BookingXml(agency, brnId, rooms: rooms.ToString()));
            // The new BRN comes back in the first table of the insert reply and is needed by every
            // room insert.
            int brn = Convert.ToInt32(booking.Tables[0].Rows[0]["BRN"]);
            // Rooms are numbered from 1. Each insert returns its RoomDetailsID, which is kept in
            // room-number order.
            int[] ids = Enumerable.Range(1, rooms).Select(no => Convert.ToInt32(
                Service.Client.InsertHotelRoomDetails(RoomXml(brn, brnId, no, "Guest" + no)).Tables[0].Rows[0]["RoomDetailsID"])).ToArray();
            return (brn, brnId, ids);
        }

        /// <summary>
        /// The booking is read by its BRN, sent under the element name Id.
        /// </summary>
        private static DataSet Booking(int brn) =>
            Service.Client.GetHotelBookingDetails(Xml("HotelBookingDetails", ("Id", brn)));

        /// <summary>
        /// The listing covers all bookings, so its rows are narrowed to the one BRN. The buffer in
        /// hours and the type sit in a Filter nested inside HTL_BookingDetails.
        /// </summary>
        private static DataRow[] HoldList(int bufferHours, string type, int brn) =>
            Service.Client.GetHoldBookingsCancellationData(Xml("Request", ("HTL_BookingDetails",
                Xml("Filter", ("CancellationAlertBuffer", bufferHours), ("Type", type)))))
                .Tables[0].Rows.Cast<DataRow>().Where(r => Convert.ToInt32(r["HBK_BKINGSEQ"]) == brn).ToArray();

        /// <summary>
        /// Gives local time, day first, to the minute; e.g. 5 hours from 09:00 gives 14:00 the same
        /// day, and -2 gives a deadline already past.
        /// </summary>
        private static string Deadline(double hoursFromNow) => DateTime.Now.AddHours(hoursFromNow).ToString("dd/MM/yyyy HH:mm");

        // ---------------------------------------------------------------- jobs

        [Fact]
        public void BookingWithTwoRoomsIsStoredReadUpdatedAndFoundByBrn()
        {
            int agency = NewAgency();
            string brnId = Service.Unique("TM");
            DataSet inserted = Service.Client.InsertHotelBookingDetails(BookingXml(agency, brnId));
            int brn = Convert.ToInt32(inserted.Tables[0].Rows[0]["BRN"]);
            Service.Client.InsertHotelRoomDetails(RoomXml(brn, brnId, 1, "Ann"));
            // The child room is sent as "True" with a capital letter and still reads back as 1.
            Service.Client.InsertHotelRoomDetails(RoomXml(brn, brnId, 2, "Bo", isChild: "True"));
            // IsChild must be true or false: "yes" stops the room before the database, with the error
            Assert.Contains("<Error>", Service.Fault(() => Service.Client.InsertHotelRoomDetails(RoomXml(brn, brnId, 3, "Cy", isChild: "yes"))));
            // An empty booking element is refused with a fault that carries the error.
            Assert.Contains("<Error>", Service.Fault(() => Service.Client.InsertHotelBookingDetails("<HotelBookingDetails/>")));

            DataSet read = Booking(brn);
            DataRow b = read.Tables[0].Rows.Cast<DataRow>().Single();
            Assert.Equal(brnId, b["BRNID"]);
            Assert.Equal("Palm View", b["HotelName"]);
            Assert.Equal(new DateTime(2031, 12, 25), Convert.ToDateTime(b["CheckIn"]));
            // BookingDate was sent with a time of 14:30 but reads back at midnight, so only its
            // date is kept.
            Assert.Equal(new DateTime(2031, 1, 10), Convert.ToDateTime(b["BookingDate"]));
            Assert.Equal(1200.50m, Convert.ToDecimal(b["BookingAmount"]));
            // Rooms come back in room-number order, with IsChild as 0 and 1.
            Assert.Equal(new[] { "Ann:0", "Bo:1" }, read.Tables[1].Rows.Cast<DataRow>()
                .Select(r => r["FirstName"] + ":" + Convert.ToInt32(r["IsChild"])).ToArray());

            DataRow listed = Service.Client.GetHotelBookingDetailsForAgency(Xml("HotelBookingDetails", ("Id", agency)))
                .Tables[0].Rows.Cast<DataRow>().Single();
            Assert.Equal(brn, Convert.ToInt32(listed["BRN"]));
            // A non-numeric agency id is refused with a fault rather than an empty listing.
            Assert.Contains("<Error>", Service.Fault(() => Service.Client.GetHotelBookingDetailsForAgency(Xml("HotelBookingDetails", ("Id", "x")))));

            // This update addresses room 1 by BRN and room number. Its reply says "Updated
            // Successfully", while UpdateHTL_RoomDetails says "Submit Successfully".
            string update = Xml("UpdateHotelRoomDetails", ("BRN", brn), ("RoomNo", 1), ("BookingID", "SB-1"),
                ("ConfirmationNumber", "SC-1"), ("PaymentMethod", "Credit"), ("Status", "Confirmed"), ("Count", 1),
                ("BranchID", 7), ("Amount", "1200"));
            Assert.Equal("Updated Successfully", Status(Service.Client.UpdateHotelRoomDetails(update)));
            Assert.Equal("Submit Successfully", Status(Service.Client.UpdateHTL_RoomDetails(RoomUpdateXml(brn, 2, "Confirmed"))));

            DataTable rooms = Booking(brn).Tables[1];
            // Room 1 shows the supplier confirmation SC-1 and room 2 the number built by
            // RoomUpdateXml; both are Confirmed.
            Assert.Equal(new[] { "SC-1:Confirmed", "CF" + brn + "-2:Confirmed" }, rooms.Rows.Cast<DataRow>()
                .Select(r => r["ConfirmationNumber"] + ":" + r["Status"]).ToArray());
            // After the room updates the booking row's own Status also reads Confirmed.
            Assert.Equal("Confirmed", Booking(brn).Tables[0].Rows[0]["Status"]);

            // GetTMIDbyBRN with service "Hotel" returns the BRNID the booking was inserted with.
            Assert.Equal(brnId, Service.Client.GetTMIDbyBRN(brn.ToString(), "Hotel"));
        }

        [Fact]
        public void CancellationPolicyIsStoredUpdatedWithItsNumbersAndReadBack()
        {
            var booking = NewBooking(NewAgency());
            int brn = booking.Brn;
            // One policy per room, each answering "Submitted Successfully".
            foreach (int roomId in booking.Rooms)
                Assert.Equal("Submitted Successfully", Status(Service.Client.InsertCancellationDetails(
                    CancellationXml(brn, booking.BrnId, roomId, "20/12/2031 12:00"))));
            // RoomDetailsID must be a whole number: nothing is stored and the error is answered
            Assert.Contains("<Error>", Service.Client.InsertCancellationDetails(
                CancellationXml(brn, booking.BrnId, 0, "20/12/2031").Replace("<RoomDetailsID>0<", "<RoomDetailsID>x<")));

            // The reply is a run of CancellationDetails elements with no single root, so it is
            // wrapped in an r element before parsing.
            var rows = System.Xml.Linq.XDocument.Parse("<r>" + Service.Client.GetCancellationDetailsForUpdate(
                Xml("CancellationDetails", ("BRN", brn))) + "</r>").Root.Elements("CancellationDetails").ToArray();
            // The policies come back in room-number order. The first CancellationID is kept for
            // the updates by id below.
            Assert.Equal(new[] { "1", "2" }, rows.Select(r => r.Element("RoomNo").Value).ToArray());
            string firstId = rows[0].Element("CancellationID").Value;

            // This call names only the BRN. The read-back shows HB-1 and HBC-1 on the second
            // policy, while the first, addressed by its CancellationID in the next call, ends with
            // B-1 and C-1.
            Assert.Equal("Updated Successfully", Status(Service.Client.UpdateCancellationDetailsForHB(
                Xml("UpdateCancellationDetailsForHB", ("BRN", brn), ("BookingID", "HB-1"), ("ConfirmationNumber", "HBC-1")))));
            Assert.Equal("Updated Successfully", Status(Service.Client.UpdateCancellationDetails(
                Xml("UpdateCancellationDetails", ("CancellationID", firstId), ("BRN", brn), ("BookingID", "B-1"),
                    ("ConfirmationNumber", "C-1"), ("PaymentMethod", "Credit")))));
            // Sets the ROE of room 1 and links its CancellationID; both are read from the first
            // room row at the end.
            Assert.Equal("Updated Successfully", Status(Service.Client.UpdateHotelRoomCancellationDetails(
                Xml("CancellationDetails", ("CancellationID", firstId), ("RoomNo", 1), ("BRN", brn), ("ROE", "3.6725"),
                    ("ModifiedUserId", "u1")))));
            // The cancellation number is matched by confirmation number C-1 within the BRN, so
            // only the first policy gets X-1.
            Assert.Equal("Updated Successfully", Status(Service.Client.UpdateCancellationNumber(
                Xml("CancellationDetails", ("ConfirmationNumber", "C-1"), ("BRN", brn), ("CancellationNumber", "X-1")))));

            DataTable policies = Booking(brn).Tables[2];
            // The second policy has no payment method or cancellation number, which shows as
            // nothing between the slashes.
            Assert.Equal(new[] { "B-1/C-1/Credit/X-1", "HB-1/HBC-1//" }, policies.Rows.Cast<DataRow>()
                .Select(r => r["BookingID"] + "/" + r["ConfirmationNumber"] + "/" + r["PaymentMethod"] + "/" + r["CancellationNumber"]).ToArray());
            // The deadline keeps its time of day, 12:00.
            Assert.Equal(new DateTime(2031, 12, 20, 12, 0, 0), Convert.ToDateTime(policies.Rows[0]["CancellationDeadline"]));

            // The booking comes in table 0 and the per-room policies in table 1; the amount of 100
            // is formatted as 100.00 for the compare.
            DataSet forCancel = Service.Client.GetBookingDetailsForCancellation(Xml("CancellationDetails", ("BRN", brn)));
            Assert.Equal(booking.BrnId, forCancel.Tables[0].Rows[0]["BRNID"]);
            Assert.Equal(new[] { "1:" + firstId + ":100.00", "2:" + rows[1].Element("CancellationID").Value + ":100.00" },
                forCancel.Tables[1].Rows.Cast<DataRow>().Select(r => r["RoomNo"] + ":" + r["CancellationID"] + ":"
                    + Convert.ToDecimal(r["CancellationAmount"]).ToString("0.00")).ToArray());
            DataRow room1 = Booking(brn).Tables[1].Rows[0];
            Assert.Equal(firstId, room1["CancellationID"].ToString());
            // The ROE comes back as the decimal 3.6725 it was sent as.
            Assert.Equal(3.6725m, Convert.ToDecimal(room1["ROE"]));
        }

        [Fact]
        public void HeldBookingIsListedForCancellationAndChangedToCancelled()
        {
            var booking = NewBooking(NewAgency());
            int brn = booking.Brn;
            // Only room 1 is put on Hold.
            Assert.Equal("Submit Successfully", Status(Service.Client.UpdateHTL_RoomDetails(RoomUpdateXml(brn, 1, "Hold"))));
            Service.Client.InsertCancellationDetails(CancellationXml(brn, booking.BrnId, booking.Rooms[0], Deadline(5)));
            // The held room's deadline is 5 hours out, inside a 24-hour buffer; room 2's is 30
            // hours out and not held. The listing has a single row for the booking.
            Service.Client.InsertCancellationDetails(CancellationXml(brn, booking.BrnId, booking.Rooms[1], Deadline(30)));

            DataRow held = HoldList(24, "Cancel", brn).Single();
            Assert.Equal(booking.BrnId, held["HBK_TMID"]);

            // The booking is cancelled by its BRN, sent as BkID.
            string cancel = Xml("PayLog", ("BkID", brn), ("UserId", "u1"), ("Status", "Cancelled"));
            Assert.Equal("Submit Successfully", Status(Service.Client.ChangeStatusHTLToCancel(cancel)));
            // a booking already cancelled changes no row, and the caller is told so
            Assert.Equal("Not Submited", Status(Service.Client.ChangeStatusHTLToCancel(cancel)));
            // Once cancelled, the booking drops out of the hold list, and its own Status reads
            // Cancelled.
            Assert.Empty(HoldList(24, "Cancel", brn));
            Assert.Equal("Cancelled", Booking(brn).Tables[0].Rows[0]["Status"]);
        }

        [Fact]
        public void QuotationsAreStored()
        {
            string user = Service.Unique("q");
            // Two quotes for one fresh user, each answering "Submitted Successfully".
            foreach (string hotel in new[] { "Palm View", "Sea Side" })
                Assert.Equal("Submitted Successfully", Status(Service.Client.InsertQuotation(Xml("QuotationMaster",
                    ("UserID", user), ("EMailID", "ann@example.com"), ("FirstName", "Ann"), ("CheckIn", "25/12/2031"),
                    ("QuotedDt", "10/01/2031"), ("QuoteFileId", user + ".pdf"), ("City", "Dubai"), ("HotelName", hotel),
                    ("Status", "Sent")))));
            // a missing element is answered with the error, and nothing is stored
            Assert.Contains("<Error>", Service.Client.InsertQuotation(Xml("QuotationMaster", ("UserID", user))));

            // Read straight from the table by the fresh user and ordered by QuoteID. Only the two
            // accepted quotes are there, so the refused request added no row.
            DataTable stored = Db.Query("SELECT HotelName, QuoteFileId FROM QuotationMaster WHERE UserID = @u ORDER BY QuoteID",
                new SqlParameter("@u", user));
            Assert.Equal(new[] { "Palm View", "Sea Side" }, stored.Rows.Cast<DataRow>().Select(r => r["HotelName"]).ToArray());
        }

        // ---------------------------------------------------------------- rules and error paths

        [Fact]
        public void HoldListTakesHeldBookingsWithinTheBufferAndAlertOnlyBeforeTheDeadline()
        {
            var soon = NewBooking(NewAgency(), 1);
            var past = NewBooking(NewAgency(), 1);
            // Three one-room bookings: two held, with deadlines 10 hours ahead and 2 hours past,
            // and one confirmed with a deadline one hour ahead.
            var confirmed = NewBooking(NewAgency(), 1);
            foreach (var b in new[] { soon, past })
                Service.Client.UpdateHTL_RoomDetails(RoomUpdateXml(b.Brn, 1, "Hold"));
            Service.Client.UpdateHTL_RoomDetails(RoomUpdateXml(confirmed.Brn, 1, "Confirmed"));
            Service.Client.InsertCancellationDetails(CancellationXml(soon.Brn, soon.BrnId, soon.Rooms[0], Deadline(10)));
            Service.Client.InsertCancellationDetails(CancellationXml(past.Brn, past.BrnId, past.Rooms[0], Deadline(-2)));
            Service.Client.InsertCancellationDetails(CancellationXml(confirmed.Brn, confirmed.BrnId, confirmed.Rooms[0], Deadline(1)));

            // Alert lists held bookings whose deadline lies ahead within the buffer; 10 hours
            // falls inside 24.
            Assert.Single(HoldList(24, "Alert", soon.Brn));
            Assert.Empty(HoldList(5, "Alert", soon.Brn));       // deadline beyond the buffer
            Assert.Empty(HoldList(24, "Alert", past.Brn));      // deadline gone: no alert any more
            Assert.Single(HoldList(0, "Cancel", past.Brn));     // but it is due for cancelling
            Assert.Empty(HoldList(24, "Cancel", confirmed.Brn)); // not on hold
            // a buffer that is no number is an error, not "nothing due"
            Assert.Contains("<Error>", Service.Fault(() => Service.Client.GetHoldBookingsCancellationData(Xml("Request", ("HTL_BookingDetails",
                Xml("Filter", ("CancellationAlertBuffer", "x"), ("Type", "Cancel")))))));
        }

        [Fact]
        public void RoomUpdatesByRoomRowAndPaymentChargesAreStored()
        {
            var booking = NewBooking(NewAgency());
            int brn = booking.Brn;
            // Room 2's RoomDetailsID goes in HRD_RMDTLSEQ, so this update addresses the room row
            // directly.
            string room2 = booking.Rooms[1].ToString();
            Assert.Equal("Submit Successfully", Status(Service.Client.UpdateHTL_RoomDetailsForExpedia(RoomUpdateXml(brn, 2, "Confirmed", room2))));
            // Room 1 is updated by its RoomDetailsID with payment method Card and status
            // Vouchered.
            Assert.Equal("Updated Successfully", Status(Service.Client.UpdateHotelRoomDetailsForExpedia(Xml("UpdateHotelRoomDetails",
                ("RoomDetailsID", booking.Rooms[0]), ("BRN", brn), ("RoomNo", 1), ("BookingID", "E-1"),
                ("ConfirmationNumber", "EC-1"), ("PaymentMethod", "Card"), ("Status", "Vouchered")))));
            // Charges go on the booking row: bank charge type P with value 12.5, gateway charge
            // type F with value 3. The booking amount of 1315.5 is sent as given.
            Assert.Equal("Submit Successfully", Status(Service.Client.UpdateHTL_RoomDetailsForPG(Xml("UpdateHTL_PGDetails",
                ("HBK_BKINGSEQ", brn), ("HBK_BANKCHARGES", "P"), ("HBK_BANKCHARGESVALUE", "12.5"), ("HBK_PGCHARGES", "F"),
                ("HBK_PGCHARGESVAL", "3"), ("HBK_DISPLAYEDSELLINGPRICE", "1300"), ("HBK_BOOKINGAMOUNT", "1315.5"),
                ("HBK_RESAMOUNT", "1200"), ("HBK_COSTTOAGN", "1100"), ("HBK_COSTTOCUS", "1300")))));

            // This read returns the raw HBK_ and HRD_ columns, with the booking in table 0 and the
            // rooms in table 1. A non-numeric BRN is a fault.
            DataSet read = Service.Client.GetHTL_BookingDetails(Xml("HTL_BookingDetails", ("HBK_BKINGSEQ", brn)));
            Assert.Contains("<Error>", Service.Fault(() => Service.Client.GetHTL_BookingDetails(Xml("HTL_BookingDetails", ("HBK_BKINGSEQ", "x")))));
            DataRow b = read.Tables[0].Rows[0];
            Assert.Equal(1315.5m, Convert.ToDecimal(b["HBK_BOOKINGAMOUNT"]));
            Assert.Equal(12.5m, Convert.ToDecimal(b["HBK_BANKCHARGESVALUE"]));
            // After the room 1 update the booking's HBK_STATUS reads Vouchered.
            Assert.Equal("Vouchered", b["HBK_STATUS"]);
            // Room 1 carries EC-1 with Card. Room 2 carries its built confirmation number with
            // Credit, the HBK_BKINGMODE that RoomUpdateXml sends.
            Assert.Equal(new[] { "EC-1:Card", "CF" + brn + "-2:Credit" }, read.Tables[1].Rows.Cast<DataRow>()
                .Select(r => r["HRD_CONFNUMBER"] + ":" + r["HRD_PAYMENTMETHOD"]).ToArray());
        }

        [Fact]
        public void UnknownBookingsAndRoomsAreRefused()
        {
            var booking = NewBooking(NewAgency(), 1);
            // A BRN one million above a fresh one serves as a booking that does not exist.
            int none = booking.Brn + 1000000;
            // rooms and policies only for a stored booking
            Assert.Contains("No hotel booking", Service.Fault(() => Service.Client.InsertHotelRoomDetails(RoomXml(none, "TMX", 1, "Ann"))));
            // InsertCancellationDetails puts the error in its reply, whereas
            // InsertHotelRoomDetails raises a fault.
            Assert.Contains("<Error>", Service.Client.InsertCancellationDetails(CancellationXml(none, "TMX", booking.Rooms[0], "20/12/2031")));
            // updates name a room the booking has
            Assert.Contains("<Error>", Service.Client.UpdateHTL_RoomDetails(RoomUpdateXml(booking.Brn, 2, "Hold")));
            // CancellationID 1 with room 2 names a room that this one-room booking does not have.
            Assert.Contains("<Error>", Service.Client.UpdateHotelRoomCancellationDetails(Xml("CancellationDetails",
                ("CancellationID", 1), ("RoomNo", 2), ("BRN", booking.Brn), ("ROE", "1"), ("ModifiedUserId", "u1"))));
            // A confirmation number that matches no policy is an error.
            Assert.Contains("<Error>", Service.Client.UpdateCancellationNumber(Xml("CancellationDetails",
                ("ConfirmationNumber", "nope"), ("BRN", booking.Brn), ("CancellationNumber", "X"))));
            // Cancelling a booking that does not exist changes no row, so it gets the same "Not
            // Submited" as a repeated cancel.
            Assert.Equal("Not Submited", Status(Service.Client.ChangeStatusHTLToCancel(
                Xml("PayLog", ("BkID", none), ("UserId", "u1"), ("Status", "Cancelled")))));
            // reads of a booking without rows
            Assert.Equal("<Exception><NoOfRecord>0</NoOfRecord></Exception>",
                Service.Client.GetCancellationDetailsForUpdate(Xml("CancellationDetails", ("BRN", booking.Brn))));
            // An unknown BRN gives an empty string.
            Assert.Equal("", Service.Client.GetTMIDbyBRN(none.ToString(), "Hotel"));
            // A known BRN asked for under service "Flight" gives "0".
            Assert.Equal("0", Service.Client.GetTMIDbyBRN(booking.Brn.ToString(), "Flight"));
        }
    }
}
