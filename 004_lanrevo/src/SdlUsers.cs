/*
 * Provides static lookups over the users in SdUsers. Every read of the mUsers property runs
 * loadAll(-1) and so queries the whole table again; getUser, getUserFromVenue, Exist and getUserID
 * each read it twice per call, once for the null check and once for the scan. Matches come from a
 * linear scan in Firstname, Lastname order, so the first match in that order wins. loadAll fills
 * SdlUser objects directly from rows with the same NULL handling as SdlUser.load, but does not
 * load rooms.
 */
using System;
using System.Text;
using System.Data.SqlClient;
using System.Data;

namespace LANREVO
{
    [Serializable]
    public class SdlUsers
    {
        private static SdlUser[] sUsers;

        /// <summary>
        /// Each get runs a full loadAll(-1) query and returns new objects, so a caller that holds
        /// the result in a local avoids repeated queries.
        /// </summary>
        public static SdlUser[] mUsers
        {
            get { return loadAll(-1); }
            set { sUsers = value; }
        }

        /// <summary>
        /// Returns the user with this ID, or null for a non-positive ID, an empty table or no
        /// match.
        /// </summary>
        public static SdlUser getUser(int userID)
        {

            if (mUsers != null && userID > 0)
            {
                foreach (SdlUser user in mUsers)
                {
                    if (userID == user.UserID)
                        return user;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first user in Firstname, Lastname order whose VenueID matches, or null.
        /// </summary>
        public static SdlUser getUserFromVenue(int venueID)
        {
            if (mUsers != null && venueID > 0)
            {
                foreach (SdlUser user in mUsers)
                {
                    if (venueID == user.VenueID)
                        return user;
                }
            }
            return null;
        }

        /// <summary>
        /// Opens the passed connection, so it must be closed on entry. A negative ID skips the
        /// delete and returns false, while zero still runs it. Rows in SxUserRooms are not touched
        /// here.
        /// </summary>
        public static bool delete(int userID, SqlConnection conn)
        {
            // Deletes a user by ID

            bool ret = false;

            conn.Open();

            if (userID >= 0)
            {
                string SQLStr = "DELETE FROM SdUsers WHERE UserID = " + userID.ToString();
                SqlCommand comm = new SqlCommand(SQLStr, conn);

                ret = (comm.ExecuteNonQuery() > 0);
            }
            conn.Close();
            return ret;
        }

        #region loadAllUsers
        /// <summary>
        /// Counts the matching rows first to size the array, then reads them in Firstname, Lastname
        /// order; returns null when the count is zero. If rows disappear between the count and the
        /// read, trailing slots stay null, and rows beyond the count are skipped by the break.
        /// </summary>
        public static SdlUser[] loadAll(int pVenueID)
        {
            // This function loads all users in the Database
            int rowCount, rows = 0;
            string SQLStr, whereStr = "";
            SqlCommand comm;
            SqlDataReader myReader;
            SqlConnection conn = SdlDB.newConnection();

            SdlUser[] users = null;

            try
            {
                // Zero or negative venue IDs leave whereStr empty, so the users of every venue are
                // loaded.
                if (pVenueID > 0)
                    whereStr = " WHERE VenueID=" + pVenueID.ToString();

                // The same whereStr feeds both the count and the select, so the array size and the
                // rows read cover the same filter.
                rowCount = SdlDB.countRows("SdUsers", whereStr, conn);

                if (rowCount > 0)
                {
                    users = new SdlUser[rowCount];
                    SQLStr = "SELECT " +
                              "UserID,VenueID,Lastname,Firstname,Password,Cell,Tell,Fax,Email,UserType,HasAdminRights,SyncStatus," +
                              "AllowDisplayChange,ThemeSelected " +
                              "FROM SdUsers" + whereStr +
                              " ORDER BY Firstname, Lastname"; // NB Order

                    rows = 0;
                    conn.Open();
                    comm = new SqlCommand(SQLStr, conn);
                    myReader = comm.ExecuteReader();
                    while (myReader.Read())
                    {
                        if (rows >= rowCount)
                            break;

                        users[rows] = new SdlUser();
                        users[rows].UserID = SdlDB.SQLGetId(myReader, 0);
                        users[rows].VenueID = SdlDB.SQLGetId(myReader, 1);
                        users[rows].Lastname = (myReader.IsDBNull(2)) ? "" : myReader.GetString(2);
                        users[rows].Firstname = (myReader.IsDBNull(3)) ? "" : myReader.GetString(3);
                        users[rows].Password = (myReader.IsDBNull(4)) ? "" : myReader.GetString(4);
                        users[rows].Cell = (myReader.IsDBNull(5)) ? "" : myReader.GetString(5);
                        users[rows].Tell = (myReader.IsDBNull(6)) ? "" : myReader.GetString(6);
                        users[rows].Fax = (myReader.IsDBNull(7)) ? "" : myReader.GetString(7);
                        users[rows].Email = (myReader.IsDBNull(8)) ? "" : myReader.GetString(8);
                        users[rows].UserType = SdlDB.SQLGetId(myReader, 9);
                        users[rows].HasAdminRights = (myReader.IsDBNull(10) || myReader.GetBoolean(10));
                        users[rows].SyncStatus = (myReader.IsDBNull(11) || myReader.GetBoolean(11));
                        users[rows].AllowDisplayChange = (myReader.IsDBNull(12) || myReader.GetBoolean(12));
                        users[rows].ThemeSelected = (myReader.IsDBNull(13)) ? -1 : myReader.GetInt32(13);
                        if (users[rows].UserType < 0)
                            users[rows].UserType = 4;
                        rows++;
                    }

                    myReader.Close(); // Close the Reader
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                conn.Close(); // close the database connection
                throw new Exception("SdlUser : Error in Users table, could not load Users...", ex);
            }
            return users;
        }
        #endregion

        /// <summary>
        /// Matches the venue, then Firstname ignoring case, then the password exactly, after
        /// trimming both inputs; stored values are not trimmed. For example, input ' ADMIN '
        /// matches a stored 'admin' only if the password also matches, including its case.
        /// </summary>
        public static bool Exist(string userName, string userPassword, int VenueID)
        {

            // Trim runs before any check, so a null name or password throws here.
            userName = userName.Trim();
            userPassword = userPassword.Trim();

            if (mUsers == null)
                return false;

            foreach (SdlUser user in mUsers)
            {
                if (VenueID == user.VenueID)
                {
                    if (String.Compare(user.Firstname, userName, true) == 0) // names must be case insensitive
                    {
                        if (String.Compare(user.Password, userPassword, false) == 0) // but passwords sensitive
                        {
                            return true;
                        }
                    }
                }
            }

            return false; // fail (didn't exist)
        }

        /// <summary>
        /// Uses the same name and password checks as Exist but across all venues, returning the
        /// UserID of the first match in Firstname, Lastname order, or -1.
        /// </summary>
        public static int getUserID(string userName, string userPassword)
        {
            userName = userName.Trim();
            userPassword = userPassword.Trim();

            if (mUsers == null)
                return -1;

            foreach (SdlUser user in mUsers)
            {
                if (String.Compare(user.Firstname, userName, true) == 0) // names must be case insensitive
                {
                    if (String.Compare(user.Password, userPassword, false) == 0) // but passwords sensitive
                    {
                        return user.UserID;
                    }
                }
            }

            return -1; // fail (didn't exist)
        }
    }
}
