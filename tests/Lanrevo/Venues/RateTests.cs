// Rates and rate names: SdhRate (a month's rates per room type or product), SdhRateName(s), SdhRatePrices.
using System;
using System.Linq;
using LANREVO;
using Xunit;

namespace Tests.Lanrevo.Venues
{
    public class RateTests
    {
        // A venue, channel, room type and rate name, and a month's rate for the room type (prices on day 15).
        static SdhRate Rate(string pName, int pType, out SdhRateName pRateName, out SdlRoomType pRoomType)
        {
            SdlVenue v = Make.Venue(pName);
            pRoomType = Make.RoomType(v.VenueID, "Sea View", 1);
            pRateName = new SdhRateName { VenueID = v.VenueID, ChannelID = Make.Channel(pName).ChannelID, Name = pName, WebGUID = Guid.NewGuid() };
            Assert.True(pRateName.save());
            SdhRate r = new SdhRate();
            r.addProductType(pRoomType.ProductTypeID, pType, v.VenueID, pRateName.RateNameID);
            // The rate row is given the rate name's channel, which getPrice and the loading
            // constructor look up by.
            r.mRateVals[0].mChannelID = pRateName.ChannelID;
            return r;
        }

        /// <summary>
        /// Reads the prices for day 15 of this month, the day Rate's callers fill at index 14, and
        /// returns single, sharing and unit only.
        /// </summary>
        static decimal[] Price(SdhRateName n, SdlRoomType t, out int pType)
        {
            decimal single, sharing, extra, adult, unit;
            // Day 15 sits at index 14 of the month arrays, so mSingle[14] = 700 comes back here as
            // 700.
            DateTime day = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 15);
            SdhRatePrices.getPrice(n.RateNameID, n.VenueID, n.ChannelID, t.ProductTypeID, day, out single, out sharing, out extra, out adult, out unit, out pType);
            return new[] { single, sharing, unit };
        }

        [Fact]
        public void SavedRatesLoadBackAndPriceARoom()
        {
            SdhRateName n;
            SdlRoomType t;
            SdhRate r = Rate("Rack", SdhRate.RATE_TYPE_AUTH, out n, out t);
            n.Description = "Walk-in";
            n.IsInternet = true;
            Assert.True(n.save());   // the UPDATE branch
            SdhRateName nb = SdhRateNames.LoadAll(n.VenueID, n.ChannelID).Single();
            Assert.Equal(new object[] { n.RateNameID, "Walk-in", true, true, false, n.WebGUID }, new object[] { nb.RateNameID, nb.Description, nb.IsActive, nb.IsInternet, nb.IsPackage, nb.WebGUID });

            // Only day 15 is priced; every other day of the month stays at zero.
            r.mRateVals[0].mSingle[14] = 700;
            r.mRateVals[0].mSharing[14] = 450;
            Assert.True(r.save());
            Assert.True(r.save());   // a month's rates are replaced, not added
            SdhRate rb = new SdhRate(n.VenueID, n.ChannelID, DateTime.Today.Month, DateTime.Today.Year, n.RateNameID);
            Assert.Equal(700m, rb.mRateVals.Single().mSingle[14]);

            int type;
            Assert.Equal(new[] { 700m, 450m, 0m }, Price(n, t, out type));
            // A rate saved as RATE_TYPE_AUTH comes back from getPrice as the Sliding rate type.
            Assert.Equal(SdlDB.RateTypeConsts.Sliding, (SdlDB.RateTypeConsts)type);
        }

        // Loading a venue's rates takes its first month only (the rows come by year and month).
        [Fact]
        public void VenueRatesLoadTheFirstMonthOnly()
        {
            SdhRateName n;
            SdlRoomType t;
            SdhRate r = Rate("Seasons", SdhRate.RATE_TYPE_AUTH, out n, out t);
            // A fixed year with two months gives two separate rows. March has day 1 at 300 and
            // April has day 1 at 400.
            r.mRateVals[0].mYear = 2031;
            foreach (int month in new[] { 3, 4 })
            {
                r.mRateVals[0].mMonth = month;
                r.mRateVals[0].mSingle[0] = 100 * month;
                Assert.True(r.save());
            }
            SdhRate rb = new SdhRate();
            // Month and year are passed as 0, and only the earliest month, March at 300, comes
            // back.
            Assert.True(rb.load(n.RateNameID, n.VenueID, n.ChannelID, 0, 0, false, false, true));
            Assert.Equal(new object[] { 3, 300m }, new object[] { Assert.Single(rb.mRateVals).mMonth, rb.mRateVals[0].mSingle[0] });
        }

        // A package rate adds its per-unit inclusions (product rows of the same rate) to the room's price.
        [Fact]
        public void PackageRateAddsItsInclusions()
        {
            SdhRateName n;
            SdlRoomType t;
            SdhRate r = Rate("Golf break", SdhRate.RATE_TYPE_UNIT, out n, out t);
            r.addProduct(77, n.VenueID, n.RateNameID, SdhRate.RATE_TYPE_UNIT);
            // The product row added by addProduct needs the channel set as well, like the room
            // row.
            r.mRateVals[1].mChannelID = n.ChannelID;
            // Both rows are marked as package. The expected unit price is then 1000 + 250 = 1250,
            // with single and sharing left at 0.
            r.mRateVals[0].mIsPackage = r.mRateVals[1].mIsPackage = true;
            r.mRateVals[0].mUnit[14] = 1000;
            r.mRateVals[1].mUnit[14] = 250;
            r.save();
            int type;
            Assert.Equal(new[] { 0m, 0m, 1250m }, Price(n, t, out type));
            Assert.Equal(SdhRate.RATE_TYPE_UNIT, type);
        }

        // (SELECT TOP 1 RateNameID FROM SdVenueChannels ...) as a whole statement: the venue channel's public or company rate.
        [Fact]
        public void VenueChannelGivesPublicOrCompanyRateName()
        {
            SdlVenue v = Make.Venue("Tariffs");
            SdlVenueChannel vc = Make.Link(v.VenueID, Make.Channel("Tariff desk").ChannelID);
            vc.RateNameID = 11;
            vc.CompanyRateNameID = 12;
            vc.save();
            // true gives the channel's RateNameID (11) and false gives its CompanyRateNameID (12).
            Assert.Equal(11, SdhRatePrices.getRateNameID(vc.ChannelID, v.VenueID, true));
            Assert.Equal(12, SdhRatePrices.getRateNameID(vc.ChannelID, v.VenueID, false));
            Assert.True(SdlVenue.UpdateDefaultRatenameID(v.VenueID, 11));
            Assert.Equal(11, SdlVenue.GetDefaultRatenameID(v.VenueID));
        }
    }
}
