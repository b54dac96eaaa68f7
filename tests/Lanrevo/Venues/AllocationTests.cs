// Allocations: SdlAllocation (rooms held for a company over a period, released ResetDays before it ends).
using System;
using System.Linq;
using LANREVO;
using Xunit;

namespace Tests.Lanrevo.Venues
{
    /// <summary>
    /// Checks SdlAllocation against the database. Each test inserts allocations for a new venue
    /// through Allocate, which sets dates as day offsets from today and asserts that InsertNew
    /// succeeds. The tests then read them back through List, which wraps LoadAll over an offset
    /// window. The first test covers the field round trip, the overlap rule for venue and channel
    /// lookups, and deletion. The second covers RemoveOldAllocations deleting an allocation that
    /// has ended and moving the start of one still running.
    /// </summary>
    public class AllocationTests
    {
        static SdlAllocation Allocate(int pVenueID, int pFromDays, int pToDays, int pResetDays)
        {
            SdlAllocation a = new SdlAllocation { VenueID = pVenueID, ProductID = 3, Company = "Tours Ltd", ResetDays = pResetDays };
            a.StartDate = DateTime.Today.AddDays(pFromDays);
            a.EndDate = DateTime.Today.AddDays(pToDays);
            Assert.True(a.InsertNew());
            return a;
        }

        static SdlAllocation[] List(int pVenueID, int pChannelID, int pFromDays, int pToDays)
        {
            // Tests pass -1 for whichever of venue or channel they do not filter on.
            return SdlAllocation.LoadAll(pVenueID, pChannelID, DateTime.Today.AddDays(pFromDays), DateTime.Today.AddDays(pToDays));
        }

        // Listed when the period overlaps (EndDate > start, StartDate <= end); by channel, for the channel's venues.
        [Fact]
        public void InsertedAllocationIsListedThenDeleted()
        {
            SdlVenue v = Make.Venue("Allocated");
            int channel = Make.Link(v.VenueID, Make.Channel("Allocations desk").ChannelID).ChannelID;
            SdlAllocation a = Allocate(v.VenueID, 60, 70, 7);
            SdlAllocation b = List(v.VenueID, -1, 62, 63).Single();
            Assert.Equal(new object[] { a.AllocationID, a.StartDate, a.EndDate, 7, "Tours Ltd", "" }, new object[] { b.AllocationID, b.StartDate, b.EndDate, b.ResetDays, b.Company, b.Comment });
            Assert.Equal(a.AllocationID, List(-1, channel, 69, 80).Single().AllocationID);
            // A window from day 70 finds nothing, because EndDate 70 is not greater than 70;
            // LoadAll gives null, not an empty array, when nothing matches.
            Assert.Null(List(-1, channel, 70, 80));
            Assert.Null(List(v.VenueID, -1, 50, 59));
            Assert.True(SdlAllocation.Delete(a.AllocationID));
            Assert.Null(List(v.VenueID, -1, 60, 70));
        }

        // dateadd(d,-ResetDays,GETDATE()): ended allocations go; started ones restart at today less ResetDays.
        [Fact]
        public void OldAllocationsAreRemovedOrReset()
        {
            SdlVenue v = Make.Venue("Released");
            Allocate(v.VenueID, -10, -3, 2);
            SdlAllocation running = Allocate(v.VenueID, -10, 5, 2);
            Assert.True(SdlAllocation.RemoveOldAllocations());
            SdlAllocation left = List(v.VenueID, -1, -20, 20).Single();
            Assert.Equal(running.AllocationID, left.AllocationID);
            // ResetDays 2 puts the cutoff at today minus 2. The allocation ending at day -3 is
            // gone, and the one from day -10 to day 5 survives with its start moved up to day -2.
            Assert.Equal(DateTime.Today.AddDays(-2), left.StartDate.Date);
        }
    }
}
