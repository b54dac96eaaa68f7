// Channel-manager sync (In1, eRes, Staah, SiteMinder, Booking.com): availability pushes waiting per manager (SdAvailability
// Updated_ flags), reservations waiting to go (WebUpdated, IsTransmited), undownloadable web bookings, managers' room codes.
using System;
using System.Linq;
using LANREVO;
using Xunit;
using Sync = LANREVO.SdlReservation.SyncType;

namespace Tests.Lanrevo.Venues
{
    public class SyncTests
    {
        /// <summary>
        /// The availability rows for the venue still waiting to be pushed to one manager.
        /// </summary>
        static SdlReservation.availStruct[] Pending(int pVenueID, Sync pSync)
        {
            return SdlReservation.getReservations(pVenueID, pSync).Cast<SdlReservation.availStruct>().ToArray();
        }

        [Fact]
        public void BookedAvailabilityIsPendingUntilEachManagerHasIt()
        {
            SdlVenue v = Make.Venue("Pushed");
            DateTime arrive = DateTime.Today.AddDays(5);
            // A two-night stay, so the availability row runs from arrive to arrive + 2.
            SdlReservation r = Make.Reservation(v.VenueID, Make.RoomType(v.VenueID, "Queen", 1), arrive, 2, -1);

            SdlReservation.availStruct a = Pending(v.VenueID, Sync.SiteMinder).Single();
            Assert.Equal(new object[] { r.ProductID, arrive, arrive.AddDays(2) }, new object[] { a.ProductID, a.DateArrival, a.DateDeparture });
            // Marking the row for SiteMinder clears it for SiteMinder only. eRes still sees the
            // same AvailabilityID.
            Assert.True(SdlReservation.setWebUpdated(a.AvailabilityID, Sync.SiteMinder));
            Assert.Empty(Pending(v.VenueID, Sync.SiteMinder));
            Assert.Equal(a.AvailabilityID, Pending(v.VenueID, Sync.eRes).Single().AvailabilityID);

            // UpdateAvail queues a push for the one manager named; the others are marked as having it.
            SdlReservation.UpdateAvail(arrive, arrive.AddDays(1), r.ProductID, v.VenueID, Sync.Staah);
            // Staah has the booking's row and the new push, which makes 2. In1 still has only the
            // booking's row.
            Assert.Equal(2, Pending(v.VenueID, Sync.Staah).Length);
            Assert.Single(Pending(v.VenueID, Sync.In1));
        }

        // A reservation waits in LoadSyncReservations until setWebUpdated; TransmitReservations sends it once more, once.
        [Fact]
        public void ReservationWaitsUntilWebUpdated()
        {
            SdlVenue v = Make.Venue("Transmitting");
            int channel = Make.Link(v.VenueID, Make.Channel("Sync desk").ChannelID).ChannelID;
            SdlReservation r = Make.Reservation(v.VenueID, Make.RoomType(v.VenueID, "Bunk", 1), DateTime.Today.AddDays(8), 1, channel);
            // The channel's reservations still waiting to be synced, read afresh on each call.
            Func<SdlReservation.HeldRes[]> waiting = () => SdlReservation.LoadSyncReservations(channel).Cast<SdlReservation.HeldRes>().ToArray();

            SdlReservation.HeldRes h = waiting().Single();   // Guest: ISNULL(FirstName, ' ') + ' ' + ISNULL(LastName, ' ')
            Assert.Equal(new object[] { r.Row_ReservationID, "Ann Guest", v.Name }, new object[] { h.Folio, h.Guest, h.Venue });
            // 4321 is stored as the reservation's ReservationID and WebUpdated is set.
            // Row_ReservationID stays the local key used to load it.
            Assert.True(SdlReservation.setWebUpdated(r.Row_ReservationID, 4321, v.VenueID));
            Assert.Empty(waiting());
            SdlReservation b = new SdlReservation();
            b.load(r.Row_ReservationID);
            Assert.Equal(new object[] { 4321, true }, new object[] { b.ReservationID, b.WebUpdated });

            // This puts the reservation back in the waiting list a single time.
            SdlReservation.TransmitReservations(v.VenueID);
            Assert.Single(waiting());
            SdlReservation.setWebUpdated(r.Row_ReservationID, 4321, v.VenueID);
            // After the second setWebUpdated, a further TransmitReservations does not queue it
            // again.
            SdlReservation.TransmitReservations(v.VenueID);
            Assert.Empty(waiting());
        }

        // deleteAllReservations takes the venue's downloaded (WebUpdated) reservations with their rate rows.
        [Fact]
        public void DeleteAllReservationsTakesTheirRates()
        {
            SdlVenue v = Make.Venue("Redownloaded");
            SdlReservation r = Make.Reservation(v.VenueID, Make.RoomType(v.VenueID, "Loft", 1), DateTime.Today.AddDays(3), 1, -1);
            // The reservation is flagged as downloaded and saved together with one rate row for
            // its arrival day.
            r.WebUpdated = true;
            r.addRateDetails(r.DateArrival, 450m);
            Assert.True(r.save());
            // Each count uses a fresh connection, so it sees what the previous call committed.
            Assert.Equal(1, SdlDB.countRows("SdReservationRates", "WHERE VenueID=" + v.VenueID, SdlDB.newConnection()));
            Assert.True(SdlReservation.deleteAllReservations(v.VenueID));
            Assert.Equal(0, SdlDB.countRows("SdReservationRates", "WHERE VenueID=" + v.VenueID, SdlDB.newConnection()));
            Assert.Equal(0, SdlDB.countRows("SdReservations", "WHERE VenueID=" + v.VenueID, SdlDB.newConnection()));
        }

        // A web booking that could not be downloaded is remembered by its web reservation number.
        [Fact]
        public void UndownloadableBookingIsRemembered()
        {
            // A random suffix keeps the number unique, so the first IsUndownloadable check is not
            // hit by rows from earlier runs.
            SdlReservation r = new SdlReservation { VenueID = Make.Venue("Unmapped").VenueID, WebResNumber = "WEB" + Guid.NewGuid().ToString("N").Substring(0, 12) };
            Assert.False(SdlReservation.IsUndownloadable(r.WebResNumber));
            r.AddToUndownloadables("HOTEL1", "ROOMX");
            Assert.True(SdlReservation.IsUndownloadable(r.WebResNumber));
            Assert.True(SdlReservation.IsUndownloadable(""));
        }

        // Each manager's room code maps to a room type and back, through a room of that type (SELECT TOP 1 ...).
        [Fact]
        public void RoomCodesMapPerManager()
        {
            SdlVenue v = Make.Venue("Mapped");
            SdlRoomType t = Make.RoomType(v.VenueID, "Garden", 1);
            // Codes are read back by product, so a room of the type is needed.
            int product = SdlRoom.getProductID(t.ProductTypeID, v.VenueID);
            Assert.True(SdlRoomType.setSiteMinderRoomCodes(v.VenueID, t.ProductTypeID, "GDN"));
            Assert.True(SdlRoomType.setBookingComRoomCodes(v.VenueID, t.ProductTypeID, "BK1", "R1", "", ""));
            Assert.Equal("GDN", SdlRoomType.GetRoomCode(product, v.VenueID, Sync.SiteMinder));
            // No eRes code was set, so the lookup gives an empty string.
            Assert.Equal("", SdlRoomType.GetRoomCode(product, v.VenueID, Sync.eRes));
            Assert.Equal(t.ProductTypeID, SdlRoomType.GetProductTypeID("BK1", v.VenueID, Sync.BookingCom));
            SdlRoomType.BookingCom b = SdlRoomType.GetBookingComRoomInfo(product, v.VenueID);
            Assert.Equal(new[] { "BK1", "R1", "" }, new[] { b.RoomCode, b.Rate1Code, b.Rate2Code });   // empty is stored as '?'
        }
    }
}
