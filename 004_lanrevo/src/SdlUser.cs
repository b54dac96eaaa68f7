/*
 * Holds one user's account and preference fields and moves them to and from the SdUsers table,
 * along with the user's room list in SxUserRooms. load first resets every field through initNew,
 * then reads one row by UserID and calls loadUserRooms. save inserts when UserID is not positive,
 * taking a new key from SdlDB.getNextValue, or updates otherwise, and then calls saveUserRooms.
 * load and save open and close the SqlConnection they are given, so it must be closed on entry.
 * The room helpers open their own connections from SdlDB.newConnection, and RoomVisible answers
 * from the room array held in memory.
 */
using System;
using System.Text;
using System.Data.SqlClient;
using System.Data;

namespace LANREVO
{
    [Serializable]
    public class SdlUser
    {
        // User details
        private int mUserID = -1;
        private int mVenueID = -1;
        private string mLastname = "";
        private string mFirstname = "";
        private string mPassword = "";
        private string mCell = "";
        private string mTell = "";
        private string mFax = "";
        private string mEmail = "";
        /// <summary>
        /// 4 is the default user type; load and SdlUsers.loadAll also replace any negative type
        /// read from the database with 4.
        /// </summary>
        private int mUserType = 4;
        /// <summary>
        /// These defaults match initNew, which load calls before reading, so a user that is never
        /// found keeps exactly these values.
        /// </summary>
        private bool mHasAdminRights = true;
        private bool mSyncStatus = true; // Room synchronization status : On or Off
        private bool mAllowDisplayChange = true; // Allow this user to modify the Venue Background Display Theme
        private int mThemeSelected = -1;
        /// <summary>
        /// Null or an empty array makes RoomVisible report every room as visible, and saveUserRooms
        /// then writes no link rows for this user.
        /// </summary>
        private int[] mRoomIDs = null;	// array of rooms that user can view
        #region Properties (public)
        public bool AllowDisplayChange
        {
            get { return mAllowDisplayChange; }
            set { mAllowDisplayChange = value; }
        }

        /// <summary>
        /// The array reference itself is returned and stored, so changes a caller makes to its
        /// elements are seen here and written by the next saveUserRooms.
        /// </summary>
        public int[] RoomIDs
        {
            get { return mRoomIDs; }
            set { mRoomIDs = value; }
        }

        public int ThemeSelected
        {
            get { return mThemeSelected; }
            set { mThemeSelected = value; }
        }

        public bool HasAdminRights
        {
            get { return mHasAdminRights; }
            set { mHasAdminRights = value; }
        }

        public bool SyncStatus
        {
            get { return mSyncStatus; }
            set { mSyncStatus = value; }
        }

        public int UserID
        {
            get { return mUserID; }
            set { mUserID = value; }
        }

        public int VenueID
        {
            get { return mVenueID; }
            set { mVenueID = value; }
        }

        public string Lastname
        {
            get { return mLastname; }
            set { mLastname = value; }
        }

        public string Firstname
        {
            get { return mFirstname; }
            set { mFirstname = value; }
        }

        public string Password
        {
            get { return mPassword; }
            set { mPassword = value; }
        }

        public string Cell
        {
            get { return mCell; }
            set { mCell = value; }
        }

        public string Tell
        {
            get { return mTell; }
            set { mTell = value; }
        }

        public string Fax
        {
            get { return mFax; }
            set { mFax = value; }
        }

        public string Email
        {
            get { return mEmail; }
            set { mEmail = value; }
        }

        public int UserType
        {
            get { return mUserType; }
            set { mUserType = value; }
        }

        /// <summary>
        /// First and last name are joined with one space; when both are empty the result is a
        /// single space.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return mFirstname + " " + mLastname;
            }
        }

        /// <summary>
        /// For example, a user with UserID 12 and SyncStatus false yields 12, while the same user
        /// with SyncStatus true yields -1.
        /// </summary>
        public int Held_UserID
        {
            get
            {
                return (mSyncStatus) ? -1 : this.mUserID;
            } // returns -1 if the user has left a room sync status on
        }
        #endregion

        #region Constructor

        public SdlUser()
        {
            initNew();
        }

        /// <summary>
        /// Restores every field to the values of a new user, so a lookup that finds no row leaves
        /// nothing behind from an earlier user held in this object.
        /// </summary>
        private void initNew()
        {
            mUserID = -1;
            mVenueID = -1;
            mLastname = "";
            mFirstname = "";
            mPassword = "";
            mCell = "";
            mTell = "";
            mFax = "";
            mEmail = "";
            mUserType = 4;
            mHasAdminRights = true;
            mSyncStatus = true;
            mAllowDisplayChange = true;
            mThemeSelected = -1;
            mRoomIDs = null;
        }

        #endregion

        #region Load from DB

        /// <summary>
        /// Returns true only when a row with this UserID exists, and false for a non-positive ID or
        /// when no row matches. Any database error closes the connection and is rethrown wrapped
        /// with the requested ID.
        /// </summary>
        public bool load(int userID, SqlConnection conn)
        {
            initNew();

            // IDs of zero or below are rejected before any query, leaving the defaults set by
            // initNew.
            if (!(userID > 0))
                return false;

            bool ret = false;

            try
            {
                // Get member properties from the database 
                string SQLStr = "SELECT UserID,VenueID,Lastname," +
                    "Firstname,Password,Cell,Tell,Fax,Email,UserType,HasAdminRights,SyncStatus," +
                    "AllowDisplayChange,ThemeSelected " +
                    "FROM SdUsers WHERE UserID=" + userID.ToString();
                SqlCommand comm = new SqlCommand(SQLStr, conn);

                conn.Open();
                SqlDataReader myReader = comm.ExecuteReader();

                // Only the first matching row is read.
                if (myReader.Read())
                {
                    ret = true;
                    mUserID = SdlDB.SQLGetId(myReader, 0);
                    mVenueID = SdlDB.SQLGetId(myReader, 1);
                    // NULL text columns become empty strings, so the string fields are never null
                    // after a load.
                    mLastname = (myReader.IsDBNull(2)) ? "" : myReader.GetString(2);
                    mFirstname = (myReader.IsDBNull(3)) ? "" : myReader.GetString(3);
                    mPassword = (myReader.IsDBNull(4)) ? "" : myReader.GetString(4);
                    mCell = (myReader.IsDBNull(5)) ? "" : myReader.GetString(5);
                    mTell = (myReader.IsDBNull(6)) ? "" : myReader.GetString(6);
                    mFax = (myReader.IsDBNull(7)) ? "" : myReader.GetString(7);
                    mEmail = (myReader.IsDBNull(8)) ? "" : myReader.GetString(8);
                    mUserType = SdlDB.SQLGetId(myReader, 9);
                    // A NULL bit counts as true, matching the field defaults; only a stored false
                    // gives false.
                    mHasAdminRights = (myReader.IsDBNull(10) || myReader.GetBoolean(10));
                    mSyncStatus = (myReader.IsDBNull(11) || myReader.GetBoolean(11));
                    mAllowDisplayChange = (myReader.IsDBNull(12) || myReader.GetBoolean(12));
                    // A NULL theme becomes -1, the same value initNew sets.
                    mThemeSelected = (myReader.IsDBNull(13)) ? -1 : myReader.GetInt32(13);
                    if (mUserType < 0) mUserType = 4;
                }

                // The reader and the caller's connection are closed before loadUserRooms, which
                // opens a connection of its own.
                myReader.Close(); // Close the Reader
                conn.Close(); // close the database connection

                // This also runs when no user row matched; mUserID is then -1, so the room query
                // selects on UserID=-1.
                loadUserRooms();
            }
            catch (Exception ex)
            {
                conn.Close(); // close the database connection
                throw new Exception("SdlUser : Error in Users table, could not load User (" + userID.ToString() + ")'s details...", ex);
            }

            return ret;
        }

        #endregion

        #region Save to DB

        /// <summary>
        /// Returns true whenever no exception is thrown; failures surface as exceptions wrapped
        /// with the user ID. The user row is written before the rooms because saveUserRooms keys
        /// its rows on mUserID, which a new user only receives here.
        /// </summary>
        public bool save(SqlConnection conn)
        {
            try
            {
                string SQLStr;

                // A non-positive ID means the row does not exist yet. The key is taken before the
                // statement is chosen, so the same @UserID parameter serves both INSERT and
                // UPDATE.
                if (mUserID <= 0) // New User, set Primary Key)
                {
                    mUserID = SdlDB.getNextValue(conn, "UserID", "SdUsers");
                    // A negative value from the sequence aborts before anything is written.
                    if (mUserID < 0)
                    {
                        throw new Exception("SdlUser : Error: Users Sequence returned -1");
                    }

                    SQLStr = "INSERT INTO SdUsers " +
                        "(VenueID,Lastname," +
                        "Firstname,Password,Cell,Tell,Fax,Email,UserType" +
                        ",HasAdminRights,SyncStatus,AllowDisplayChange,ThemeSelected,UserID " +
                        ")VALUES " +
                        "(@VenueID,@Lastname," +
                        "@Firstname,@Password,@Cell,@Tell,@Fax,@Email,@UserType" +
                        ",@HasAdminRights,@SyncStatus,@AllowDisplayChange,@ThemeSelected,@UserID" +
                        ")";
                }
                else
                {
                    SQLStr = "UPDATE SdUsers SET VenueID=@VenueID,Lastname=@Lastname," +
                        "Firstname=@Firstname,Password=@Password,Cell=@Cell," +
                        "Tell=@Tell,Fax=@Fax,Email=@Email,UserType=@UserType" +
                        ",HasAdminRights =@HasAdminRights,SyncStatus =@SyncStatus" +
                        ",AllowDisplayChange=@AllowDisplayChange,ThemeSelected =@ThemeSelected " +
                        "WHERE UserID=@UserID ";
                }

                // getNextValue has already been handed this connection before it is opened here.
                conn.Open();
                SqlCommand comm = new SqlCommand(SQLStr, conn);

                comm.Parameters.Add("@VenueID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mVenueID);
                comm.Parameters.Add("@Lastname", SqlDbType.VarChar).Value = SdlDB.setStringPar(mLastname, false);
                comm.Parameters.Add("@Firstname", SqlDbType.VarChar).Value = SdlDB.setStringPar(mFirstname, true);
                comm.Parameters.Add("@Password", SqlDbType.VarChar).Value = SdlDB.setStringPar(mPassword, true);
                comm.Parameters.Add("@Cell", SqlDbType.VarChar).Value = SdlDB.setStringPar(mCell, true);
                comm.Parameters.Add("@Tell", SqlDbType.VarChar).Value = SdlDB.setStringPar(mTell, true);
                comm.Parameters.Add("@Fax", SqlDbType.VarChar).Value = SdlDB.setStringPar(mFax, true);
                comm.Parameters.Add("@Email", SqlDbType.VarChar).Value = SdlDB.setStringPar(mEmail, true);
                comm.Parameters.Add("@UserType", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mUserType);
                comm.Parameters.Add("@HasAdminRights", SqlDbType.Bit).Value = mHasAdminRights;
                comm.Parameters.Add("@SyncStatus", SqlDbType.Bit).Value = mSyncStatus;
                comm.Parameters.Add("@AllowDisplayChange", SqlDbType.Bit).Value = mAllowDisplayChange;
                // ThemeSelected is sent as is, so -1 is stored directly rather than passed through
                // SQLSetIdParm like the other integer fields.
                comm.Parameters.Add("@ThemeSelected", SqlDbType.Int).Value = mThemeSelected;
                comm.Parameters.Add("@UserID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mUserID);

                comm.ExecuteNonQuery();// Execute the query on the DataBase

                conn.Close();// close the database connection 

                // Runs only after the user row was written, on a separate connection, so an error
                // here is reported as a save failure even though the user row is already stored.
                saveUserRooms();
            }
            catch (Exception ex)
            {
                conn.Close();
                throw new Exception("Error saving SdlUser ID " + mUserID.ToString(), ex);
            }
            return true;
        }

        #endregion

        /// <summary>
        /// Rebuilds mRoomIDs from SxUserRooms for the current mUserID. When no rows match, the
        /// array stays null, which RoomVisible treats as every room visible.
        /// </summary>
        private void loadUserRooms()
        {
            // This function loads the rooms this user can view

            string SQLStr;
            SqlCommand comm;
            SqlDataReader myReader;
            SqlConnection conn = SdlDB.newConnection();

            try
            {
                // Cleared first so that IDs from a previous load are not kept.
                mRoomIDs = null;
                SQLStr = "SELECT ProductID FROM SxUserRooms WHERE UserID=" + mUserID;
                conn.Open();
                comm = new SqlCommand(SQLStr, conn);
                myReader = comm.ExecuteReader();
                while (myReader.Read())
                {
                    // The array is passed by ref, so addProductIDToArray can replace mRoomIDs with
                    // a new array on each row.
                    SdlRoom.addProductIDToArray(SdlDB.SQLGetId(myReader, 0), ref mRoomIDs);
                }

                myReader.Close(); // Close the Reader
                conn.Close();
            }
            catch (Exception ex)
            {
                conn.Close(); // close the database connection
                throw new Exception("Could not load user rooms", ex);
            }
        }

        /// <summary>
        /// Deletes every link row for mUserID, then inserts one row per entry in mRoomIDs,
        /// duplicates included. When mRoomIDs is null only the delete runs, leaving the user with
        /// no link rows. Each statement runs on its own, so an error partway leaves the delete and
        /// any rows already inserted in the table.
        /// </summary>
        private void saveUserRooms()
        {
            // This function saves the room allocation
            // it will be more efficient to reset (ie delete then save) the rooms

            string SQLStr;
            SqlCommand comm;
            SqlConnection conn = SdlDB.newConnection();

            try
            {
                conn.Open();

                SQLStr = "DELETE FROM SxUserRooms WHERE UserID=" + mUserID;
                comm = new SqlCommand(SQLStr, conn);
                comm.ExecuteNonQuery();

                if (mRoomIDs != null)
                {
                    for (int i = 0; i < mRoomIDs.Length; i++)
                    {
                        SQLStr = "INSERT INTO SxUserRooms" +
                            "(LinkID,UserID,ProductID " +
                            ")VALUES " +
                            "(@LinkID,@UserID,@ProductID" +
                            ")";

                        comm = new SqlCommand(SQLStr, conn);

                        // A fresh LinkID is requested on the same open connection before each
                        // insert.
                        comm.Parameters.Add("@LinkID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(SdlDB.getNextValue(conn, "LinkID", "SxUserRooms"));
                        comm.Parameters.Add("@UserID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mUserID);
                        comm.Parameters.Add("@ProductID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mRoomIDs[i]);

                        comm.ExecuteNonQuery();
                    }
                }

                conn.Close();
            }
            catch (Exception ex)
            {
                conn.Close();
                throw new Exception("Could not save user rooms", ex);
            }
        }

        /// <summary>
        /// For example, with mRoomIDs {3, 7}, 7 returns true and 5 returns false; with a null or
        /// empty array, every ID returns true.
        /// </summary>
        public bool RoomVisible(int pProductID)
        {
            // This function determines if a room is Visible to this user

            if (mRoomIDs == null || mRoomIDs.Length <= 0)
            {
                return true; // no array, so every room is visible
            }

            foreach (int id in mRoomIDs)
            {
                if(id == pProductID)
                {
                    return true; 
                }
            }

            return false; // this room is not visible
        }

        /// <summary>
        /// Delegates to SdlUsers.loadAll: a venue ID of zero or below loads the users of all
        /// venues, and a result with no users is null rather than an empty array.
        /// </summary>
        public static SdlUser[] loadAllVenueUsers(int pVenueID)
        {
            return SdlUsers.loadAll(pVenueID);
        }

    }
}
