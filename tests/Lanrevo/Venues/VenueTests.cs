// Venues: SdlVenue and SdlVenues.
using System;
using System.Linq;
using LANREVO;
using Xunit;

namespace Tests.Lanrevo.Venues
{
    public class VenueTests
    {
        [Fact]
        public void SavedVenueLoadsBackAndIsListed()
        {
            SdlVenue v = Make.Venue("Lodge");
            v.PhysicalCity = "Knysna";
            v.CommPerc = 12.5f;
            v.SinglesFrom = 450.50m;
            v.EnforceCC = true;
            v.Location.Add("Coast");
            v.ReservationText1 = "Diet";
            v.Website = "https://lodge.example";   // a secure site keeps its scheme
            v.SiteMinderHotelCode = "SM" + v.VenueID;   // the channel managers' log-ins: UpdateIntegrators
            Assert.True(v.save(SdlDB.newConnection()));   // the UPDATE branch
            Assert.True(v.UpdateIntegrators(SdlDB.newConnection()));

            SdlVenue b = new SdlVenue();
            Assert.True(b.load(v.VenueID, SdlDB.newConnection()));
            Assert.Equal(new object[] { v.Name, "Knysna", 12.5f, 450.50m, true, "Diet", "https://lodge.example" },
                new object[] { b.Name, b.PhysicalCity, b.CommPerc, b.SinglesFrom, b.EnforceCC, b.ReservationText1, b.Website });
            Assert.Contains("Coast", b.Location.Cast<string>());
            Assert.Equal(v.Name, SdlVenue.GetVenueName(v.VenueID));
            Assert.Equal("Diet", SdlVenues.getVenue(v.VenueID).ReservationText1);
            Assert.Equal("SM" + v.VenueID, SdlVenues.getSiteMinderHotelCode(v.VenueID));
            // the venue's admin user LO<id>, made on its first save, has a password that its name does not give
            SdlUser admin = SdlUsers.getUserFromVenue(v.VenueID);
            Assert.True(SdlUsers.Exist("LO" + v.VenueID, admin.Password, v.VenueID));
            Assert.False(SdlUsers.Exist("LO" + v.VenueID, "LO" + v.VenueID, v.VenueID));
        }

        // Stored procedure DeleteVenue removes the venue with its rooms and room types.
        [Fact]
        public void DeleteVenueProcedureRemovesVenueAndRooms()
        {
            SdlVenue v = Make.Venue("Gone");
            Make.RoomType(v.VenueID, "Double", 2);
            Assert.True(SdlVenues.delete(v.VenueID));
            Assert.False(new SdlVenue().load(v.VenueID, SdlDB.newConnection()));
            Assert.Empty(SdlRoom.loadAll(v.VenueID));
            Assert.Empty(SdlRoomType.LoadAll(v.VenueID));
        }

        // Stored procedure GetActivityFirstAvailDate: a fully booked day is skipped; @Next (a bit) starts a day later.
        [Fact]
        public void FirstAvailableActivityDateSkipsBookedDays()
        {
            SdlVenue v = Make.Venue("Rafting");
            DateTime day = DateTime.Today.AddDays(10);
            Make.Reservation(v.VenueID, Make.RoomType(v.VenueID, "Boat", 1), day, 1, -1);
            DateTime d = day;
            Assert.True(SdlVenues.GetFirstAvailableDate(ref d, v.VenueID, 1, 0, false));
            Assert.Equal(day.AddDays(1), d);
            d = day.AddDays(-2);
            Assert.True(SdlVenues.GetFirstAvailableDate(ref d, v.VenueID, 1, 0, true));
            Assert.Equal(day.AddDays(-1), d);
        }

        // The #TempResers batches (SELECT ... INTO #TempResers; DECLARE/SET/WHILE giving a result set per day) and [Count].
        [Fact]
        public void AvailabilityByDayCountsBookingsPerRoomType()
        {
            SdlVenue v = Make.Venue("Guesthouse");
            SdlRoomType t = Make.RoomType(v.VenueID, "Twin", 3);
            DateTime day = DateTime.Today.AddDays(20);
            Make.Reservation(v.VenueID, t, day.AddDays(1), 1, -1);

            var days = SdlVenues.GetAvailProductTypesByDay(day, day.AddDays(2), v.VenueID);
            Assert.Equal(new[] { day, day.AddDays(1), day.AddDays(2) }, days.Select(x => x.Date));
            Assert.Equal(new[] { 3, 2, 3 }, days.Select(x => x.Products.Single(p => p.ProductTypeID == t.ProductTypeID).Count));
            Assert.Equal(new[] { 3, 2, 3 }, SdlVenues.GetAvailRoomCountByDay(day, day.AddDays(2), v.VenueID, 3).Select(x => x.CountAvail));

            t.DisplayTime = "09:30";   // an activity's start time, kept on its room type
            Assert.True(t.save());
            SdlVenues.activityProduct slot = SdlVenues.GetAvailActivityProducts(day.AddDays(1), v.VenueID, 10).Single();
            Assert.Equal(new[] { t.ProductTypeID, 9, 1 }, new[] { slot.ProductTypeID, slot.StartTime.Hour, slot.Guests });
        }
    }
}
