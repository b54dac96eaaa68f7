// Data the venue tests need, made through LANREVO's own Save methods (Sql: for what no LANREVO method writes).
using System;
using System.Data.Common;
using LANREVO;
using Npgsql;

namespace Tests.Lanrevo.Venues
{
    /// <summary>
    /// Static factories shared by the venue tests. Each one builds an object, saves it through its
    /// own LANREVO save method and returns it with its database IDs filled in. Link and RoomType
    /// need a venue, and Reservation needs a venue and a room type, so tests call them in that
    /// order. Sql opens a direct PostgreSQL connection for statements that no LANREVO method
    /// covers.
    /// </summary>
    internal static class Make
    {
        public static SdlVenue Venue(string pName)
        {
            // The ID comes from getNextValue before the save and is appended to the name, so venue
            // names differ across calls, such as Lodge 57.
            SdlVenue v = new SdlVenue { VenueID = SdlDB.getNextValue(SdlDB.newConnection(), "VenueID", "SdVenues") };
            v.Name = pName + " " + v.VenueID;
            v.save(SdlDB.newConnection());
            return v;
        }

        public static SdlChannel Channel(string pName)
        {
            // A random nine-character user name keeps GetChannelID lookups unique. ChannelTests
            // checks against the fixed password Secret and the admin names.
            SdlChannel c = new SdlChannel { Name = pName, UserName = "u" + Guid.NewGuid().ToString("N").Substring(0, 9), Password = "Secret", AdminFirstname = "Jo", AdminLastname = "Smit" };
            c.save(SdlDB.newConnection());
            return c;
        }

        public static SdlVenueChannel Link(int pVenueID, int pChannelID)
        {
            SdlVenueChannel vc = new SdlVenueChannel { VenueID = pVenueID, ChannelID = pChannelID, IntegratorID = 2 };
            vc.save();
            return vc;
        }

        // A room type with pRooms rooms, their ProductIDs from the venue's own sequence.
        public static SdlRoomType RoomType(int pVenueID, string pName, int pRooms)
        {
            SdlRoomType t = new SdlRoomType { VenueID = pVenueID, ProductTypeName = pName, MaxPax = 2 };
            t.save();
            for (int i = 0; i < pRooms; i++)
            {
                SdlRoom r = new SdlRoom { VenueID = pVenueID, ProductTypeID = t.ProductTypeID };
                // ProductIDs come from a sequence scoped to the venue, so each room gets that
                // venue's next product number.
                r.ProductID = SdlDB.getNextValue(SdlDB.newConnection(), "ProductID", "SdRooms", pVenueID);
                r.ProductName = pName + " " + r.ProductID;
                r.save();
            }
            // RoomCount is refreshed by UpdateRoomTypesCount, and reloading the type picks up the
            // new count, for example 2 for a two-room type.
            SdlRoomType.UpdateRoomTypesCount(pVenueID);
            t.load(t.RoomTypeID);
            return t;
        }

        public static SdlReservation Reservation(int pVenueID, SdlRoomType pType, DateTime pArrive, int pNights, int pChannelID)
        {
            SdlReservation r = new SdlReservation { VenueID = pVenueID, ReservationID = 1, ChannelID = pChannelID, ProductTypeID = pType.ProductTypeID };
            r.DateArrival = pArrive;
            r.DateDeparture = pArrive.AddDays(pNights);
            r.addContact(new SdlContact { VenueID = pVenueID, FirstName = "Ann", LastName = "Guest" });
            // A failed save throws here, so a test stops at its setup step.
            if (!r.save()) throw new Exception("reservation not saved");
            return r;
        }

        public static void Sql(string pSql)
        {
            DbConnectionStringBuilder b = new DbConnectionStringBuilder { ConnectionString = SdlDB.getConnString() };
            NpgsqlConnectionStringBuilder pg = new NpgsqlConnectionStringBuilder
            {
                Host = ((string)b["Data Source"]).Split('\\', ',')[0], Database = (string)b["Initial Catalog"],
                Username = (string)b["User ID"], Password = (string)b["Password"]
            };
            using (NpgsqlConnection c = new NpgsqlConnection(pg.ConnectionString))
            {
                c.Open();
                new NpgsqlCommand(pSql, c).ExecuteNonQuery();
            }
        }
    }
}
