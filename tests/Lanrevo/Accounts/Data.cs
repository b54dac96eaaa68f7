// What the tests make: fresh ids, contacts, reservations and charges through LANREVO's own Save,
// and rows of tables LANREVO only reads, written with Npgsql as LANREVO connects.
using System;
using System.Data.Common;
using LANREVO;
using Npgsql;
using Xunit;

namespace Tests.Lanrevo.Accounts
{
    static class Data
    {
        // venues: random ids far above the ones other tests and the setup name (the venue sequence starts at 1 on a new database)
        static readonly Random Rnd = new Random(Guid.NewGuid().GetHashCode());
        /// <summary>
        /// Random is not thread-safe and xUnit runs test classes in parallel, hence the lock. The
        /// Guid seed keeps separate processes off the same sequence.
        /// </summary>
        public static int Venue() { lock (Rnd) return Rnd.Next(100000000, 2000000000); }
        public static int Channel() => SdlDB.getNextValue(SdlDB.newConnection(), "ChannelID", "SdChannels");
        /// <summary>
        /// Eight upper-case hex characters, enough to keep the names of different runs apart.
        /// </summary>
        public static string Tag() => Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant();

        public static SdlContact Contact(int venue, string first, string last)
        {
            SdlContact c = new SdlContact { VenueID = venue, FirstName = first, LastName = last };
            Assert.True(c.save());
            return c;
        }

        public static SdlReservation Res(int venue, int channel, DateTime arrive, int nights, decimal accomTotal)
        {
            // Product 7 is the accommodation product throughout. The 2 adults are what the reports
            // expect.
            SdlReservation r = new SdlReservation { VenueID = venue, ChannelID = channel, ProductID = 7, Adults = 2, DateArrival = arrive,
                DateDeparture = arrive.AddDays(nights), AccommodationTotal = accomTotal };
            // The guest's last name is "G" plus a tag, which the arrivals report is checked
            // against.
            r.addContact(Contact(venue, "Guest", "G" + Tag()));
            Assert.True(r.save());
            return r;
        }

        // a charge (product > 0) or a payment (payType > 0) on the reservation
        public static SdlTransaction Tran(SdlReservation r, int product, int payType, decimal amount, bool onAccount = false)
        {
            SdlTransaction t = new SdlTransaction { VenueID = r.VenueID, ChannelID = r.ChannelID, Row_ReservationID = r.Row_ReservationID,
                ProductID = product, PaymentTypeID = payType, Amount = amount, OnAccount = onAccount, IsAccommodation = product == 7, DateEffective = r.DateArrival };
            // Only on-account charges carry tax, at 15%.
            Assert.True(t.Save(onAccount ? 15f : 0));
            return t;
        }

        public static void Sql(bool webHD, string sql, params object[] namesAndValues)
        {
            // The connection strings use SQL Server keys, and these are mapped onto Npgsql's.
            DbConnectionStringBuilder s = new DbConnectionStringBuilder { ConnectionString = webHD ? SdlDB.SHDConnection.ConnectionString : SdlDB.getConnString() };
            // The host is what comes before any instance name or port: "db\\main,1433" gives "db".
            NpgsqlConnectionStringBuilder pg = new NpgsqlConnectionStringBuilder { Host = ((string)s["Data Source"]).Split('\\', ',')[0],
                Database = (string)s["Initial Catalog"], Username = (string)s["User ID"], Password = (string)s["Password"] };
            using (NpgsqlConnection c = new NpgsqlConnection(pg.ConnectionString))
            {
                c.Open();
                NpgsqlCommand cmd = new NpgsqlCommand(sql, c);
                // Arguments come in name, value pairs.
                for (int i = 0; i < namesAndValues.Length; i += 2) cmd.Parameters.AddWithValue((string)namesAndValues[i], namesAndValues[i + 1]);
                cmd.ExecuteNonQuery();
            }
        }
    }
}
