// LANREVO reservations through LANREVO's own classes, against the LordaliaCRS database that stubs/setup.sh makes.
// Each test makes its own venue (a random id) with its rooms, contacts and channel link.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using LANREVO;
using Xunit;

namespace Tests.Lanrevo.Reservations
{
    /// <summary>
    /// Each test reads back what it saves through the reservation classes against a live database.
    /// It uses its own random venue and channel ids, and a tag that makes names unique, so searches
    /// and lists find only the test's own rows.
    /// </summary>
    public class ReservationTests
    {
        static readonly Random Rnd = new Random();
        /// <summary>
        /// Random.Next excludes its upper bound, so ids fall in 3000000–3999998. xUnit builds a new
        /// instance for each test, so each test draws new ids.
        /// </summary>
        readonly int mVenue = Rnd.Next(3000000, 3999999);
        readonly int mChannel = Rnd.Next(3000000, 3999999);
        /// <summary>
        /// "T" plus the first eight hex digits of a new GUID; it is appended to names, references
        /// and file paths to tell this test's data apart.
        /// </summary>
        readonly string mTag = "T" + Guid.NewGuid().ToString("N").Substring(0, 8);
        /// <summary>
        /// Static, so every test shares the same arrival date, thirty days ahead.
        /// </summary>
        static readonly DateTime Arrive = DateTime.Today.AddDays(30);

        // Two rooms of one room type ("Accommodation"), as LANREVO makes them; the venue linked to the test's channel.
        SdlRoom[] Rooms()
        {
            Assert.True(SdlRoom.UpdateRooms(mVenue, 2));
            new SdlVenueChannel { VenueID = mVenue, ChannelID = mChannel, IntegratorID = 1 }.save();
            return SdlRoom.loadAll(mVenue);
        }

        SdlReservation Res(int pProductID, string pLast, int pNights = 2)
        {
            SdlReservation r = new SdlReservation { VenueID = mVenue, ChannelID = mChannel, ProductID = pProductID, ProductTypeID = 1,
                DateArrival = Arrive, DateDeparture = Arrive.AddDays(pNights), Adults = 2, BookedByName = "Desk " + mTag };
            r.addContact(new SdlContact { VenueID = mVenue, FirstName = "Ann", LastName = pLast, Cell = "0821" + mVenue });
            Assert.True(r.save());
            return r;
        }

        /// <summary>
        /// Loads by row id into a new object, so assertions see what was stored rather than the
        /// in-memory copy that was saved.
        /// </summary>
        static SdlReservation Load(int pRow)
        {
            SdlReservation r = new SdlReservation();
            Assert.True(r.load(pRow));
            return r;
        }

        [Fact]
        public void Plumbing_ConnectionSequenceAndCount()
        {
            Assert.Contains("Initial Catalog=LordaliaCRS", SdlDB.getConnString());
            Assert.Equal(1, SdlDB.getNextValue(SdlDB.newConnection(), "ProductID", "SdRooms", mVenue));
            Assert.Equal(2, SdlDB.getNextValue(SdlDB.newConnection(), "ProductID", "SdRooms", mVenue));
            Assert.Equal(1, SdlDB.countRows("SsSequences", "WHERE VenueID=" + mVenue, SdlDB.newConnection()));
        }

        // A sequence not yet kept starts after the table's highest key.
        [Fact]
        public void Sequence_MissingStartsAfterTableMax()
        {
            // Saving a room with ProductID 41 does not touch the sequence; the first getNextValue
            // then starts one past the table's highest key, 42.
            new SdlRoom { VenueID = mVenue, ProductID = 41, ProductTypeID = 1, ProductName = "41" }.save();
            Assert.Equal(42, SdlDB.getNextValue(SdlDB.newConnection(), "ProductID", "SdRooms", mVenue));
        }

        [Fact]
        public void CountRows_MissingTable_Throws()
        {
            // ThrowsAny accepts any exception type; only the message naming the table is checked.
            Exception e = Assert.ThrowsAny<Exception>(() => SdlDB.countRows("NoSuchTable", "", SdlDB.newConnection()));
            Assert.Contains("NoSuchTable", e.Message);
        }

        // The log and trace paths are Windows paths: here each is one file name in the current directory.
        [Fact]
        public void Logging_WriteLogAndTrace()
        {
            // The current directory is moved to a temp folder named by the tag, so the log files,
            // written relative to it, land there. The finally block restores the directory and
            // deletes the folder with everything in it.
            string pOld = Environment.CurrentDirectory, pDir = Path.Combine(Path.GetTempPath(), mTag);
            Directory.CreateDirectory(pDir);
            try
            {
                Environment.CurrentDirectory = pDir;
                SdlDB.WriteLog("first " + mTag, mVenue, SdlDB.LogType.eRes);
                SdlDB.WriteLog("second", mVenue, SdlDB.LogType.eRes);
                // The venue's log under the eRes type is appended to, so the first message comes
                // before the second.
                string pLog = File.ReadAllText(SdlDB.LogFileDirectory + "eRes\\" + mVenue + ".txt");
                Assert.True(pLog.IndexOf("first " + mTag) < pLog.IndexOf("second"));

                SdlDB.WriteLog("saving", new Exception("boom " + mTag), SdlDB.LogType.BookSaveErrors, "http://x/" + mTag);
                // Error logs of this type go to one file per month, named with the current month
                // and year in MMyyyy form. The URL passed in is written after "URL:".
                string pErr = File.ReadAllText(SdlDB.LogFileDirectory + "BookSaveErrors-" + DateTime.Now.ToString("MMyyyy") + ".txt");
                Assert.Contains("boom " + mTag, pErr);
                Assert.Contains("URL:http://x/" + mTag, pErr);

                string pTrace;
                // NewTrace hands back the trace file's name through its out parameter. AddText
                // appends to that same file, which holds the "URL : " line and each step.
                LANREVO.Trace.NewTrace(mVenue, mChannel, "http://t/" + mTag, out pTrace);
                LANREVO.Trace.AddText("step " + mTag, pTrace);
                string pText = File.ReadAllText(SdlDB.TraceFileDirectory + pTrace);
                Assert.Contains("URL : http://t/" + mTag, pText);
                Assert.Contains("step " + mTag, pText);
            }
            finally
            {
                Environment.CurrentDirectory = pOld;
                Directory.Delete(pDir, true);
            }
        }

        // The reservation report charges only the nights that fall in its period.
        [Fact]
        public void Report_CountsOnlyTheNightsInsideThePeriod()
        {
            // The stay runs from the day before Arrive to five days after, at 100 a unit. Only the
            // nights of Arrive, Arrive+1 and Arrive+2 fall inside the period, so the report's end
            // date counts as included: 3 × 100 = 300.
            SdlReservation r = new SdlReservation { VenueID = mVenue, ChannelID = mChannel, ProductID = Rooms()[0].ProductID, ReservationID = 1, Adults = 2,
                DateArrival = Arrive.AddDays(-1), DateDeparture = Arrive.AddDays(5), PricePerDayUnit = 100m };
            r.addContact(new SdlContact { VenueID = mVenue, FirstName = "Ann", LastName = mTag });
            Assert.True(r.save());
            SdlReservation.reportInfo info = (SdlReservation.reportInfo)Assert.Single(SdlReservation.GetReservationReport(Arrive, Arrive.AddDays(2), mVenue, mChannel, ""));
            Assert.Equal(300m, info.AccomInclVAT);
        }

        [Fact]
        public void Reservation_SaveLoadWithContactsAndRates()
        {
            SdlRoom[] pRooms = Rooms();
            SdlReservation r = new SdlReservation { VenueID = mVenue, ChannelID = mChannel, ProductID = pRooms[0].ProductID,
                DateArrival = Arrive, DateDeparture = Arrive.AddDays(3), Adults = 2, Child1 = 1, Remarks = "Late " + mTag,
                BookedByName = "Agent", PricePerDaySingle = 450.5m, CommissionPerc = 5f };
            r.addContact(new SdlContact { VenueID = mVenue, FirstName = "Ann", LastName = "Main" + mTag, Email = "ann@example.com",
                CCardNumber = "4000123456789010", CCardCVVCode = "123" });
            r.addContact(new SdlContact { VenueID = mVenue, FirstName = "Bob", LastName = "Second" + mTag });
            r.addRateDetails(Arrive, 450.5m);
            Assert.True(r.save());

            SdlReservation b = Load(r.Row_ReservationID);
            // Assert.Equal on object arrays compares the boxed values with Equals, so Adults and
            // Child1 must be given as short to match the stored types. IsActive reads true for a
            // new reservation.
            Assert.Equal(new object[] { mVenue, pRooms[0].ProductID, Arrive, Arrive.AddDays(3), (short)2, (short)1, "Late " + mTag, "Agent", 450.5m, true },
                new object[] { b.VenueID, b.ProductID, b.DateArrival, b.DateDeparture, b.Adults, b.Child1, b.Remarks, b.BookedByName, b.PricePerDaySingle, b.IsActive });
            // Contacts are ordered by name because the load order is not asserted.
            Assert.Equal(new[] { "Ann", "Bob" }, b.Contacts.Select(c => c.FirstName).OrderBy(n => n));
            // The first contact added is read back as the main contact.
            Assert.Equal("Main" + mTag, b.GetMainContact().LastName);
            Assert.Equal("ann@example.com", b.GetMainContact().Email);
            Assert.Equal(new[] { "4000123456789010", "" }, new[] { b.GetMainContact().CCardNumber, b.GetMainContact().CCardCVVCode });   // no security code stored
            Assert.Equal(450.5m, ((rateInfo)b.RateDetails[0]).AmountAfterTax);

            // Saving the loaded object updates the same row, since the reload by the same
            // Row_ReservationID shows the new remarks.
            b.Remarks = "Early";
            Assert.True(b.save());
            Assert.Equal("Early", Load(r.Row_ReservationID).Remarks);
        }

        [Fact]
        public void Reservation_SaveRefusedWithoutVenueOrContact()
        {
            // Save is refused with no contact, and also on the next lines with a contact but no
            // VenueID.
            Assert.False(new SdlReservation { VenueID = mVenue, ProductID = 1 }.save());
            SdlReservation r = new SdlReservation { ProductID = 1 };
            r.addContact(new SdlContact { LastName = "Nobody" });
            Assert.False(r.save());
        }

        // A VCS (card payment) reference becomes the web reservation number "S<folio>-<ref>", which finds the reservation.
        [Fact]
        public void Reservation_VcsReferenceBecomesWebResNumber()
        {
            SdlReservation r = new SdlReservation { VenueID = mVenue, ProductID = Rooms()[0].ProductID, DateArrival = Arrive,
                DateDeparture = Arrive.AddDays(1), VCSReference = mTag };
            r.addContact(new SdlContact { VenueID = mVenue, LastName = "Web" });
            Assert.True(r.save());
            // For example, row 1234 with tag T1a2b3c4d gives "S1234-T1a2b3c4d", and looking up
            // that string returns 1234.
            Assert.Equal("S" + r.Row_ReservationID + "-" + mTag, Load(r.Row_ReservationID).WebResNumber);
            Assert.Equal(r.Row_ReservationID, SdlReservation.GetRow_ReservationIDFromWebResNum("S" + r.Row_ReservationID + "-" + mTag));
        }

        // The search matches names without regard to case (SQL Server's collation; LIKE is ILIKE here).
        [Fact]
        public void Search_FindsByNameFolioPhoneAndRoom()
        {
            SdlRoom[] pRooms = Rooms();
            SdlReservation r = Res(pRooms[1].ProductID, "Smith" + mTag);
            // The call is fixed to the shared dates, the test's channel and venue. The true, false
            // pair asks for active reservations; the cancel test swaps it to list cancelled ones.
            Func<int, string, string, string, ArrayList> find = (folio, last, tell, room) => SdlReservation.SearchReservation(folio, "", last, room, tell,
                Arrive, Arrive, false, false, mChannel, true, false, mVenue, "", "", 0, "", DateTime.Today);
            // The search runs four times, each on one key: lower-cased last name, folio, the
            // "0821" phone prefix, and room name. Each must return exactly this reservation.
            foreach (ArrayList pFound in new[] { find(0, "smith" + mTag.ToLower(), "", ""), find(r.Row_ReservationID, "", "", ""),
                find(0, "", "0821", ""), find(0, "", "", pRooms[1].ProductName) })
            {
                SdlReservation.SearchResult s = (SdlReservation.SearchResult)Assert.Single(pFound);
                // ProductTypeName is the room's name followed by " - Accommodation", the room type
                // that Rooms makes.
                Assert.Equal(new object[] { r.Row_ReservationID, "Ann", "Smith" + mTag, Arrive, pRooms[1].ProductName + " - Accommodation" },
                    new object[] { s.Row_ReservationID, s.FirstName, s.LastName, s.DateArrival, s.ProductTypeName });
            }
            Assert.Empty(find(0, "Jones", "", ""));
            // loadAll over the arrival night finds this venue's single reservation.
            Assert.Equal(r.Row_ReservationID, Assert.Single(SdlReservation.loadAll(Arrive, Arrive.AddDays(1), mVenue, true)).Row_ReservationID);
        }

        [Fact]
        public void Status_ChangeAndActiveOut()
        {
            SdlReservation r = Res(Rooms()[0].ProductID, "Status");
            string pMsg;
            System.Collections.Generic.List<SdlReservation.GroupReserStatus> pGroup;
            // The reservation is passed by ref, so the status call can replace the caller's
            // object. The new status is checked from the stored row.
            Assert.Equal((int)SdlReservation.StatusChangeAllowed.Allowed, SdlReservation.ChangeReservationStatus(ref r, SdlDB.RSvStatusConfirmed, false, out pMsg, out pGroup));
            Assert.Equal(SdlDB.RSvStatusConfirmed, Load(r.Row_ReservationID).ReservationStatusID);
            Assert.True(SdlReservation.MakeActiveOut(ref r, false, out pMsg));
            Assert.Equal(SdlDB.RSvStatusActiveOut, Load(r.Row_ReservationID).ReservationStatusID);
        }

        [Fact]
        public void Status_SecondInHouseInSameRoomRefused()
        {
            int pRoom = Rooms()[0].ProductID;
            SdlReservation a = Res(pRoom, "First"), b = Res(pRoom, "Second");
            string pMsg;
            System.Collections.Generic.List<SdlReservation.GroupReserStatus> pGroup;
            // Both reservations hold the same room on the same dates, so only one may be in house
            // at a time.
            Assert.Equal((int)SdlReservation.StatusChangeAllowed.Allowed, SdlReservation.ChangeReservationStatus(ref a, SdlDB.RSvStatusInHouse, false, out pMsg, out pGroup));
            // set again on the one in house: it does not count itself
            Assert.Equal((int)SdlReservation.StatusChangeAllowed.Allowed, SdlReservation.ChangeReservationStatus(ref a, SdlDB.RSvStatusInHouse, false, out pMsg, out pGroup));
            // The refused change returns None, explains itself in pMsg and leaves b's stored
            // status as provisional, the status a new reservation is saved with.
            Assert.Equal((int)SdlReservation.StatusChangeAllowed.None, SdlReservation.ChangeReservationStatus(ref b, SdlDB.RSvStatusInHouse, false, out pMsg, out pGroup));
            Assert.Contains("two InHouse", pMsg);
            Assert.Equal(SdlDB.RSvStatusProvisional, Load(b.Row_ReservationID).ReservationStatusID);
        }

        // Cancel: allowed with nothing invoiced (a DECLARE/SET batch); the cancelled reservation is listed and searchable as cancelled.
        [Fact]
        public void Cancel_AllowedThenListedAsCancelled()
        {
            SdlReservation r = Res(Rooms()[0].ProductID, "Gone" + mTag);
            Assert.True(SdlReservation.AllowCancel(r.Row_ReservationID));
            // Cancelling is a save with IsActive false, together with the reason, user and date
            // that the cancelled list reports.
            r.IsActive = false; r.CancelReason = "Ill"; r.CancelUser = "Desk"; r.CancelAmendedDate = DateTime.Now;
            Assert.True(r.save());
            // The cancelled list is looked up by channel and today's date, the day the
            // cancellation is saved. Guest is the first and last names joined by a space.
            SdlReservation.CancelledRes c = (SdlReservation.CancelledRes)Assert.Single(SdlReservation.LoadCancelledReservations(mChannel, DateTime.Today));
            Assert.Equal(new object[] { r.Row_ReservationID, "Ill", "Desk", "Ann Gone" + mTag }, new object[] { c.Folio, c.CancelReason, c.CancelledUser, c.Guest });
            Assert.Single(SdlReservation.SearchReservation(0, "", "Gone" + mTag, "", "", Arrive, Arrive, false, false, mChannel, false, true, mVenue, "", "", 0, "", DateTime.Today));
            Assert.Empty(SdlReservation.SearchReservation(0, "", "Gone" + mTag, "", "", Arrive, Arrive, false, false, mChannel, true, false, mVenue, "", "", 0, "", DateTime.Today));
        }

        // Hold: Held_UserID is sent as VarChar into an integer column (SQL Server converts it); the held list shows it until unheld.
        [Fact]
        public void Hold_ListedUntilUnheld()
        {
            int pUser = Rnd.Next(3000000, 3999999);
            SdlReservation r = Res(Rooms()[0].ProductID, "Held");
            r.Held_UserID = pUser;
            Assert.True(r.save());
            Assert.Equal(pUser, Load(r.Row_ReservationID).Held_UserID);
            // The held list is looked up by channel and the holding user, and the folio is the row
            // id.
            Assert.Equal(r.Row_ReservationID, ((SdlReservation.HeldRes)Assert.Single(SdlReservation.LoadHeldReservations(mChannel, pUser))).Folio);
            Assert.True(SdlReservation.UnHoldReservation(r.Row_ReservationID));
            Assert.Empty(SdlReservation.LoadHeldReservations(mChannel, pUser));
            // After unholding, the stored Held_UserID reads back as -1.
            Assert.Equal(-1, Load(r.Row_ReservationID).Held_UserID);
        }

        [Fact]
        public void OpenReservationLock_BlocksOtherUser()
        {
            // u2 falls in 3500000–3999998 while u1 is below 3500000, so the two users never share
            // an id.
            int u1 = Rnd.Next(3000000, 3499999), u2 = u1 + 500000;
            SdlReservation r = Res(Rooms()[0].ProductID, "Lock");
            string pMsg; int pBlocker;
            // The first caller finds no lock on the reservation, gets false and is then reported
            // as the holder to anyone else.
            Assert.False(SdlOpenReservations.reservationExist(r, u1, out pMsg, out pBlocker));
            Assert.True(SdlOpenReservations.reservationExist(r, u2, out pMsg, out pBlocker));
            Assert.Equal(u1, pBlocker);
            Assert.Contains("held by", pMsg);
            // Once u1 releases the reservation, u2 is no longer blocked.
            Assert.True(SdlOpenReservations.removeReservation(r.Row_ReservationID, u1));
            Assert.False(SdlOpenReservations.reservationExist(r, u2, out pMsg, out pBlocker));
            Assert.True(SdlOpenReservations.removeUserReservations(u2));
        }

        [Fact]
        public void Group_ConvertLoadStatusAndRemove()
        {
            SdlRoom[] pRooms = Rooms();
            SdlReservation a = Res(pRooms[0].ProductID, "Lead");
            // ConvertToGroup makes a the group's master under the given name. b joins by taking
            // a's row id as its CRS_GroupID.
            Assert.True(SdlReservation.ConvertToGroup(a.Row_ReservationID, "Choir " + mTag));
            SdlReservation b = new SdlReservation { VenueID = mVenue, ProductID = pRooms[1].ProductID, DateArrival = Arrive, DateDeparture = Arrive.AddDays(2),
                CRS_GroupID = a.Row_ReservationID, GroupName = "Choir " + mTag };
            b.addContact(new SdlContact { VenueID = mVenue, LastName = "Member" });
            Assert.True(b.save());

            Assert.Equal(new[] { a.Row_ReservationID, b.Row_ReservationID }, SdlReservation.LoadGroup(a.Row_ReservationID).Select(x => x.Row_ReservationID).OrderBy(x => x));
            // Groups are listed by venue and today's date, one per master, keyed by the master's
            // row id.
            SdlReservation.groupInfo g = (SdlReservation.groupInfo)Assert.Single(SdlReservation.GetGroups(mVenue, DateTime.Today));
            Assert.Equal(new object[] { a.Row_ReservationID, "Choir " + mTag }, new object[] { g.CRS_GroupReservationID, g.GroupName });
            Assert.Equal(a.Row_ReservationID, SdlReservation.GetGroupFolio(b.Row_ReservationID));

            // a is reloaded to pick up what ConvertToGroup stored, before its status is changed.
            a = Load(a.Row_ReservationID);
            string pMsg;
            System.Collections.Generic.List<SdlReservation.GroupReserStatus> pGroup;
            // The true argument applies the status to the whole group, so member b is confirmed as
            // well.
            SdlReservation.ChangeReservationStatus(ref a, SdlDB.RSvStatusConfirmed, true, out pMsg, out pGroup);
            Assert.Equal(SdlDB.RSvStatusConfirmed, Load(b.Row_ReservationID).ReservationStatusID);

            // After b is removed, LoadGroup returns only the master.
            Assert.True(SdlReservation.RemoveFromGroup(b.Row_ReservationID, a.Row_ReservationID, 1, out pMsg));
            Assert.Single(SdlReservation.LoadGroup(a.Row_ReservationID));
        }

        // A reservation saved with a PMS group folio and no CRS group is made a group's master (an UPDATE with a TOP (1) sub-select).
        [Fact]
        public void Group_PmsGroupFolioMakesGroup()
        {
            SdlReservation a = Res(Rooms()[0].ProductID, "One");
            a.GroupFolio = 77;
            Assert.True(a.save());
            // The group folio returned is the reservation's own row id, not the PMS folio 77 it
            // was saved with.
            Assert.Equal(a.Row_ReservationID, SdlReservation.GetGroupFolio(a.Row_ReservationID));
        }

        // A room is taken where the stay overlaps; the first free room of the type is offered.
        [Fact]
        public void Availability_CountsAndFirstFreeRoom()
        {
            SdlRoom[] pRooms = Rooms();
            // The booking holds room 1 from Arrive to Arrive+2.
            Res(pRooms[1].ProductID, "Booked");
            // Arrive+1 to Arrive+5 overlaps the stay, so the count is 1. A query starting on the
            // departure day, Arrive+2, does not overlap, so it counts 0.
            Assert.Equal(1, SdlReservation.countReservationsOnProduct(Arrive.AddDays(1), Arrive.AddDays(5), mVenue, pRooms[1].ProductID, -1));
            Assert.Equal(0, SdlReservation.countReservationsOnProduct(Arrive.AddDays(2), Arrive.AddDays(5), mVenue, pRooms[1].ProductID, -1));
            // Counts are per room in room order: room 0 is free and room 1 is taken for the
            // arrival night.
            Assert.Equal(new[] { 0, 1 }, SdlReservation.countReservationsOnAllProducts(Arrive, Arrive.AddDays(1), mVenue));
            Assert.Equal(pRooms[0].ProductID, SdlRoom.getFirstAvailRoom(pRooms[0].ProductTypeID, Arrive, Arrive.AddDays(1), mVenue));
        }

        // With no room of the type free, the reservation is kept in temporary storage and listed so.
        [Fact]
        public void Availability_FullTypeGoesToTempStorage()
        {
            SdlRoom[] pRooms = Rooms();
            Res(pRooms[0].ProductID, "A"); Res(pRooms[1].ProductID, "B");
            // ProductID -1 asks for any room of the type. Both rooms are taken, so the saved
            // reservation is flagged as temporary storage and parked on the first room, room 0.
            SdlReservation r = Res(-1, "Waiting" + mTag);
            SdlReservation b = Load(r.Row_ReservationID);
            Assert.True(b.IsTempStorage);
            Assert.Equal(pRooms[0].ProductID, b.ProductID);
            // Temporary reservations are listed by channel, with the folio and the guest's first
            // and last names.
            SdlReservation.TempStorage t = (SdlReservation.TempStorage)Assert.Single(SdlReservation.LoadTempReservations(mChannel));
            Assert.Equal(new object[] { r.Row_ReservationID, "Ann Waiting" + mTag }, new object[] { t.Folio, t.Guest });
        }

        /// <summary>
        /// Saves a web booking with one accommodation product, keyed by the reference "V" plus the
        /// tag. The lookups and e-mail test use that key.
        /// </summary>
        SdlTempBooking Booking()
        {
            SdlTempBooking t = new SdlTempBooking { VenueID = mVenue, ChannelID = mChannel, LastName = "Web" + mTag, FirstName = "Wes",
                Email = "wes@example,com", VCFRefNum = "V" + mTag, ETA = "14:00" };
            t.Products.Add(new SdlTempBooking.ProductInfo { ProductID = 5, DateArrive = Arrive, DateDepart = Arrive.AddDays(2), Adults = 2,
                Description = "Double", Amount = 900m, DepositAmount = 90m, IsAccom = true });
            Assert.True(t.save());
            return t;
        }

        [Fact]
        public void TempBooking_SaveLoadAndLookups()
        {
            SdlTempBooking t = Booking(), b = new SdlTempBooking();
            b.load(t.BookID);
            Assert.Equal(new object[] { mVenue, mChannel, "Web" + mTag, "14:00", "V" + mTag }, new object[] { b.VenueID, b.ChannelID, b.LastName, b.ETA, b.VCFRefNum });
            SdlTempBooking.ProductInfo p = (SdlTempBooking.ProductInfo)Assert.Single(b.Products);
            // Child1 is never set and reads back as 0.
            Assert.Equal(new object[] { 5, Arrive, 2, 0, 900m, 90m, true }, new object[] { p.ProductID, p.DateArrive, p.Adults, p.Child1, p.Amount, p.DepositAmount, p.IsAccom });

            Assert.Equal(new[] { t.BookID }, SdlTempBooking.GetBookIDs("V" + mTag));
            Assert.Equal(SdlTempBooking.ReserType.BookNow, SdlTempBooking.GetReserType("V" + mTag));
            int v, c;
            SdlTempBooking.GetTop1VenueIDAndChannelID("V" + mTag, out v, out c);
            Assert.Equal(new[] { mVenue, mChannel }, new[] { v, c });
            // UpdateVCSRef renames the key, so the booking is found under "N" plus the tag and
            // deleted by that name.
            SdlTempBooking.UpdateVCSRef("V" + mTag, "N" + mTag);
            Assert.Equal(new[] { t.BookID }, SdlTempBooking.GetBookIDs("N" + mTag));
            SdlTempBooking.delete("N" + mTag);
            Assert.Empty(SdlTempBooking.GetBookIDs("N" + mTag));
        }

        // The booking e-mail (commas read as dots) is given only while the booking is not yet saved as a reservation.
        [Fact]
        public void TempBooking_EmailOnlyUntilSaved()
        {
            Booking();
            Assert.Equal("wes@example.com", SdlTempBooking.GetBookingEmail("V" + mTag));
            SdlTempBooking.UpdateBookingSaved("V" + mTag);
            Assert.Equal("", SdlTempBooking.GetBookingEmail("V" + mTag));
            // Passing false drops the not-yet-saved condition, so the e-mail is returned even
            // after the booking is marked saved.
            Assert.Equal("wes@example.com", SdlTempBooking.GetBookingEmail("V" + mTag, false));
        }
    }
}
