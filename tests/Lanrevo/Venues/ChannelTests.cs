// Channels, venue channels, integrators: SdlChannel, SdlChannels, SdlVenueChannel, SdlIntegrator(s).
using System;
using System.Linq;
using LANREVO;
using Xunit;

namespace Tests.Lanrevo.Venues
{
    /// <summary>
    /// Exercises channels, integrators and venue channels end to end against the database. The
    /// first test saves an integrator, attaches it to a channel from Make.Channel and saves the
    /// channel again. It then checks each lookup on SdlChannels and SdlIntegrators before deleting
    /// both. The second test links a venue to a channel with Make.Link and saves extra
    /// venue-channel fields and rate info. It then checks authorisation and the page-ID lookup
    /// before deleting the link.
    /// </summary>
    public class ChannelTests
    {
        [Fact]
        public void SavedChannelLoadsBackAndIsListed()
        {
            // The random suffix keeps integrator names distinct between runs, so the joined
            // IntegratorName checked below comes from this integrator.
            SdlIntegrator i = new SdlIntegrator { Name = "Hub " + Guid.NewGuid().ToString("N").Substring(0, 6), APIName = "hub" };
            Assert.True(i.save(SdlDB.newConnection()));
            SdlChannel c = Make.Channel("Travel Desk");
            c.IntegratorID = i.IntegratorID;
            c.IsLiteChannel = true;
            c.WebsitePanelColor = System.Drawing.Color.FromArgb(10, 20, 30);
            c.save(SdlDB.newConnection());   // the UPDATE branch

            SdlChannel b = new SdlChannel();
            Assert.True(b.load(c.ChannelID, SdlDB.newConnection()));
            // FromArgb(10, 20, 30) has a blue byte of 30, so B shows the colour survived the round
            // trip; IntegratorName is read back through the channel and never set on it.
            Assert.Equal(new object[] { "Travel Desk", i.Name, true, (byte)30 }, new object[] { b.Name, b.IntegratorName, b.IsLiteChannel, b.WebsitePanelColor.B });
            Assert.Equal("Travel Desk", SdlChannels.GetName(c.ChannelID));
            Assert.Equal("Travel Desk", SdlChannels.getChannel(c.ChannelID).Name);
            Assert.Equal("hub", SdlIntegrators.getIntegrator(i.IntegratorID).APIName);
            // The leading space still matches, so the user name is compared after the space is
            // dropped as well as without regard to case.
            Assert.Equal(c.ChannelID, SdlChannels.GetChannelID(" " + c.UserName.ToUpper(), "Secret"));   // user name in any case
            // The password match depends on case: Make.Channel saved Secret, so secret gives -1.
            Assert.Equal(-1, SdlChannels.GetChannelID(c.UserName, "secret"));
            Assert.Equal("Jo Smit", SdlChannels.GetChannelBookedByDetails(c.ChannelID).ContactPerson);   // AdminFirstname + ' ' + AdminLastname
            SdlChannels.mChannels = new[] { c };   // the list can be set

            Assert.True(SdlChannels.delete(c.ChannelID, SdlDB.newConnection()));
            Assert.True(SdlIntegrators.delete(i.IntegratorID, SdlDB.newConnection()));
            // Once deleted, both getters return null.
            Assert.Null(SdlChannels.getChannel(c.ChannelID));
            Assert.Null(SdlIntegrators.getIntegrator(i.IntegratorID));
        }

        // One venue channel per venue and channel (saving again replaces it); it authorises the venue on the channel.
        // A Facebook page names a venue channel, or failing that a channel.
        [Fact]
        public void VenueChannelLinksVenueToChannel()
        {
            SdlChannel c = Make.Channel("Portal");
            // The page ID is built from the channel's own ID, so it can be set only after
            // Make.Channel has saved the channel, which then has to be saved again.
            c.FacebookPageID = "page" + c.ChannelID;
            c.save(SdlDB.newConnection());
            SdlVenue v = Make.Venue("Linked");
            SdlVenueChannel vc = Make.Link(v.VenueID, c.ChannelID);
            vc.DepositPerc = 30f;
            vc.FacebookPageID = "fb" + v.VenueID;
            Assert.True(vc.save());
            // The last argument comes back below as CompanyRateNameID 8, and the first text as
            // IncludedPriceText.
            Assert.True(SdlVenueChannel.UpdateRateInfo(c.ChannelID, v.VenueID, "Breakfast included", "Rack", 7, "", "Corporate", 8));

            SdlVenueChannel b = new SdlVenueChannel();
            Assert.True(b.load(c.ChannelID, v.VenueID));
            Assert.Equal(new object[] { 30f, "Breakfast included", 8 }, new object[] { b.DepositPerc, b.IncludedPriceText, b.CompanyRateNameID });
            Assert.Equal(v.VenueID, SdlVenues.loadChannelVenues(c.ChannelID).Single().VenueID);
            Assert.True(SdlVenues.IsAuthorised(v.VenueID, c.ChannelID));
            int ch, ven;
            SdlVenueChannel.GetFaceBookChannelIDVenueID("fb" + v.VenueID, out ch, out ven);
            Assert.Equal(new[] { c.ChannelID, v.VenueID }, new[] { ch, ven });
            SdlVenueChannel.GetFaceBookChannelIDVenueID("page" + c.ChannelID, out ch, out ven);
            // The page ID made from the channel matches no venue channel, so only the channel is
            // found and the venue comes back as -1.
            Assert.Equal(new[] { c.ChannelID, -1 }, new[] { ch, ven });

            Assert.True(SdlVenueChannel.Delete(c.ChannelID, v.VenueID));
            // Deleting the venue channel is what removes the venue's authorisation on that
            // channel.
            Assert.False(SdlVenues.IsAuthorised(v.VenueID, c.ChannelID));
        }
    }
}
