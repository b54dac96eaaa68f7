// Lookup lists: countries with provinces and cities (read only, so the rows are written here), and the contact
// and reservation texts a channel keeps per venue.
using System;
using System.Linq;
using LANREVO;
using Xunit;

namespace Tests.Lanrevo.Accounts
{
    /// <summary>
    /// Writes country, province and city rows straight into the read-only lookup tables, reads them
    /// back through the library's lookup classes, then puts back the cached country list and
    /// deletes the rows.
    /// </summary>
    public class LookupListsTests
    {
        /// <summary>
        /// The inserted rows are removed in the finally block, so a failed assertion still leaves
        /// the tables as they were.
        /// </summary>
        [Fact]
        public void CountriesLoadWithTheirProvincesAndCities()
        {
            // Next gives 100000 to 899999, so c runs from 1,000,000 to 8,999,990 in steps of ten.
            // The ids c, c+1 and c+2 stay inside one block of ten, and two runs with different c
            // cannot share an id.
            int c = new Random().Next(100000, 900000) * 10;
            string name = "Zland " + Data.Tag();
            // The static cache is saved here so the finally block can restore it for other tests.
            SdlCountry[] before = SdlCountries.mCountries;
            try
            {
                // Country c has two provinces and country c+1 has none. Stellenbosch and Cape Town
                // go in province c and Pretoria in province c+1. The second country's name is
                // built in SQL as the name plus "2", which is why it is expected as name + "2"
                // below. Parameters are passed as name and value pairs.
                Data.Sql(false, "INSERT INTO SlCountries VALUES (@c, @n, 27, 1, 'Province'), (@c + 1, @n || '2', 28, 0, 'State');"
                    + "INSERT INTO SdlProvinces VALUES (@c, 'Western Cape', @c), (@c + 1, 'Gauteng', @c);"
                    + "INSERT INTO SdlCities VALUES (@c, 'Stellenbosch', @c, @c), (@c + 1, 'Cape Town', @c, @c), (@c + 2, 'Pretoria', @c, @c + 1)", "c", c, "n", name);
                // The cache is replaced with a fresh load so the lookups below see the rows just
                // inserted.
                SdlCountries.mCountries = SdlCountries.LoadCountries();
                SdlCountry z = SdlCountries.CountryGet(name), flat = SdlCountries.CountryGet(c + 1);
                // Looking a country up by name and by id is expected to give the same instance,
                // not an equal copy.
                Assert.Same(z, SdlCountries.CountryGet(c));
                // The country without provinces is expected to have a null ProvStateStr and null
                // divisions, even though its row holds 'State'.
                Assert.Equal(new object[] { 27, "Province", name + "2", null, null }, new object[] { z.Code, z.ProvStateStr, flat.Name, flat.ProvStateStr, flat.divisions });
                // Divisions come back in name order, so Gauteng comes first although it was
                // inserted second.
                Assert.Equal(new[] { "Gauteng", "Western Cape" }, z.divisions.Cast<SdlDivision>().Select(d => d.Name));
                // The country's city list covers all its provinces, sorted by name.
                Assert.Equal(new[] { "Cape Town", "Pretoria", "Stellenbosch" }, z.cities.Cast<SdlCity>().Select(x => x.Name));
                // After sorting, divisions[1] is Western Cape, so Pretoria, which is in Gauteng,
                // is left out.
                Assert.Equal(new[] { "Cape Town", "Stellenbosch" }, new SdlCities(z.divisions[1]).Cast<SdlCity>().Select(x => x.Name));
            }
            finally
            {
                // The original cache is restored before the rows are deleted.
                SdlCountries.mCountries = before;
                // Cities and provinces are deleted before the country rows that they point to.
                Data.Sql(false, "DELETE FROM SdlCities WHERE CountryID = @c; DELETE FROM SdlProvinces WHERE CountryID = @c;"
                    + "DELETE FROM SlCountries WHERE CountryID IN (@c, @c + 1)", "c", c);
            }
        }

        // Each kind of text is saved (and renamed), loaded, listed by channel (and venue) in name order, and deleted.
        static void Texts<T>(string idName, Func<int, int, T[]> loadAll, Func<int, bool> delete) where T : new()
        {
            // Reads a property by name through reflection, so this one helper serves all three
            // text types, which share the property names used here.
            Func<T, string, object> get = (x, p) => typeof(T).GetProperty(p).GetValue(x);
            int channel = Data.Channel(), venue = Data.Venue();
            // A save with id -1 creates a row, and saving an existing id keeps that id (checked
            // below). The id is read back from the object after Save.
            Func<int, string, int, int> save = (id, name, v) =>
            {
                T x = new T();
                Type t = typeof(T);
                t.GetProperty(idName).SetValue(x, id); t.GetProperty("ChannelID").SetValue(x, channel);
                t.GetProperty("Name").SetValue(x, name); t.GetProperty("VenueID").SetValue(x, v);
                Assert.True((bool)t.GetMethod("Save").Invoke(x, null));
                return (int)get(x, idName);
            };
            // LoadAll gives null when nothing matches (checked at the end), so list turns null
            // into an empty array.
            Func<int, T[]> list = v => loadAll(channel, v) ?? new T[0];
            // Zulu is saved before Alpha, so getting Alpha first below shows the list is sorted by
            // name and not by insert order.
            int zulu = save(-1, "Zulu", venue);
            save(-1, "Alpha", venue);
            // This row is in another venue of the same channel, so the venue filter should leave
            // it out.
            save(-1, "Elsewhere", venue + 100000);
            Assert.Equal(new[] { "Alpha", "Zulu" }, list(venue).Select(x => get(x, "Name")));
            // Venue -1 lists every venue of the channel: Zulu, Alpha and Elsewhere, three rows.
            Assert.Equal(3, list(-1).Length);
            // Renaming Zulu to Beta keeps its id, so the same row is updated and no new row is
            // made.
            Assert.Equal(zulu, save(zulu, "Beta", venue));
            T one = new T();
            // The instance method load takes the id and fills the object in place.
            Assert.True((bool)typeof(T).GetMethod("load").Invoke(one, new object[] { zulu }));
            Assert.Equal("Beta", get(one, "Name"));
            Assert.True(delete(zulu));
            Assert.Equal(new[] { "Alpha" }, list(venue).Select(x => get(x, "Name")));
            // Channel -1 matches nothing, and the result is null rather than an empty array.
            Assert.Null(loadAll(-1, venue));
        }

        [Fact]
        public void ContactAndReservationTextsListedByChannelAndVenue()
        {
            // Each type names its id property differently, so the name is passed in.
            Texts<SdContactText1>("ContactText1ID", SdContactText1.LoadAll, SdContactText1.Delete);
            Texts<SdContactText2>("ContactText2ID", SdContactText2.LoadAll, SdContactText2.Delete);
            Texts<SdReservationText>("ReservationTextID", SdReservationText.LoadAll, SdReservationText.Delete);
        }
    }
}
