/*
 * Maps rows of the SdReservationTexts table to objects and back. `load` fills one instance by its
 * ID. `Save` inserts or updates that row, depending on whether the ID is still -1. `Delete` and
 * `LoadAll` are static and work by ID, or by channel and optional venue. `load` and `Delete` each
 * open a connection from `SdlDB.newConnection`. `Save` and `LoadAll` open and close the shared
 * `SdlDB.Connection`, so each closes it again on both the success and the error path.
 */
using System;

using System.Data.SqlClient;
using System.Data;


namespace LANREVO
{
    [Serializable]
    public class SdReservationText
    {
        /// <summary>
        /// -1 marks a record not yet stored; `Save` chooses INSERT over UPDATE only when this is
        /// exactly -1.
        /// </summary>
        private int mReservationTextID;
        private int mChannelID;
        private string mName;
        private int mVenueID;

        public int VenueID
        {
            get { return this.mVenueID; }
            set { this.mVenueID = value; }
        }



        public int ReservationTextID
        {
            get { return mReservationTextID; }
            set { mReservationTextID = value; }
        }
        public int ChannelID
        {
            get { return mChannelID; }
            set { mChannelID = value; }
        }
        public string Name
        {
            get { return mName; }
            set { mName = value; }
        }

        /// <summary>
        /// Every ID starts at -1, so a fresh object inserts on its first `Save`, and `Name` starts
        /// as "" rather than null.
        /// </summary>
        public SdReservationText()
        {
            this.mReservationTextID = -1;
            this.mChannelID = -1;
            this.mName = "";
            this.mVenueID = -1;
        }

        /// <summary>
        /// Ids of zero or below return false without touching the database. A missing row also
        /// returns false, and the fields keep whatever they held before the call, because nothing
        /// is reset. Any database error closes the connection and is rethrown wrapped.
        /// </summary>
        public bool load(int reservationTextID)
        {
            if (reservationTextID <= 0) return false;
            bool lRetVal = false;
            string lSQL;
            SqlCommand lCmd;
            SqlDataReader lReader;
            SqlConnection lConnection = SdlDB.newConnection();

            try
            {
                lSQL = "SELECT ReservationTextID,ChannelID,Name,VenueID ";
                lSQL += " FROM SdReservationTexts ";
                lSQL += " WHERE ReservationTextID= " + reservationTextID.ToString();
                lConnection.Open();
                lCmd = new SqlCommand(lSQL, lConnection);
                lReader = lCmd.ExecuteReader();
                if (lReader.Read())
                {
                    this.mReservationTextID = SdlDB.SQLGetId(lReader, 0);
                    this.mChannelID = SdlDB.SQLGetId(lReader, 1);
                    // A NULL name is read as "", so `Name` is never null after a successful load.
                    this.mName = (lReader.IsDBNull(2) ? "" : lReader.GetString(2));
                    this.mVenueID = SdlDB.SQLGetId(lReader, 3);
                    lRetVal = true;
                }
                lReader.Close();
                lConnection.Close();



            }
            catch (System.Exception e)
            {
                lConnection.Close();
                throw (new Exception("Could not load ReservationTexts", e));

            }

            return lRetVal;

        }

        //SAVES ONE RECORD< 
        public bool Save()
        {
            string SQL;
            SqlCommand lCmd;
            // The new/existing decision is captured before the ID is assigned below, so the catch
            // block can tell whether to roll the ID back.
            bool lIsNew = (mReservationTextID == -1);
            if (mReservationTextID == -1)
            {
                // The ID comes from `SdlDB.getNextValue` on the shared connection before that
                // connection is opened for the insert itself.
                mReservationTextID = SdlDB.getNextValue(SdlDB.Connection, "ReservationTextID", "SdReservationTexts");
                SQL = "INSERT INTO SdReservationTexts ";
                SQL += "   (ReservationTextID,ChannelID,Name,VenueID) VALUES (";
                SQL += SdlDB.SQLSetIdStr(mReservationTextID);
                SQL += ",";
                SQL += SdlDB.SQLSetIdStr(mChannelID);
                SQL += ",";
                // The name goes in as the @Name parameter, which is bound below for both the
                // INSERT and the UPDATE; the ids are written into the text through `SQLSetIdStr`.
                SQL += "@Name";
                SQL += ",";
                SQL += SdlDB.SQLSetIdStr(mVenueID);
                SQL += ")";
            }
            else
            {
                SQL = "UPDATE SdReservationTexts SET ";
                SQL += " ChannelID =" + SdlDB.SQLSetIdStr(mChannelID);
                SQL += ",Name =@Name";
                SQL += ",VenueID =" + SdlDB.SQLSetIdStr(mVenueID);
                SQL += " WHERE ReservationTextID =" + mReservationTextID.ToString();
            }
            try
            {
                SdlDB.Connection.Open();
                lCmd = new SqlCommand(SQL, SdlDB.Connection);
                // A null name is stored as "".
                lCmd.Parameters.Add("@Name", SqlDbType.VarChar).Value = (mName == null ? "" : mName);
                lCmd.ExecuteNonQuery();
                SdlDB.Connection.Close();
            }
            catch (Exception e)
            {
                SdlDB.Connection.Close();
                
                // The message is built before the rollback, so it reports the ID that was
                // attempted.
                Exception lEx = new Exception("Could not save Reservation Text " + mReservationTextID.ToString() , e);
                // Restoring -1 on a failed insert makes a later `Save` try the INSERT again with a
                // fresh ID instead of updating a row that was never written.
                if (lIsNew) mReservationTextID = -1;
                throw (lEx);
            }

            return true;

        } //save


        /// <summary>
        /// Any exception is swallowed and reported as false. True means only that the statement
        /// ran; it is also returned when no row had that ID.
        /// </summary>
        public static bool Delete(int reservationTextID)
        {
            try
            {
                SqlConnection lConnection = SdlDB.newConnection();
                SqlCommand lQuery;
                string lSQL = "DELETE FROM SdReservationTexts WHERE ReservationTextID = " + reservationTextID;

                lQuery = new SqlCommand(lSQL, lConnection);

                lQuery.CommandType = CommandType.Text;

                lConnection.Open();
                lQuery.ExecuteNonQuery();
                lConnection.Close();


                return true;

            }
            catch
            {

                return false;
            }


        }

        /// <summary>
        /// Passing -1 as the venue makes the query filter on channel alone.
        /// </summary>
        public static SdReservationText[] LoadAll(int pChannelID)
        {
            return LoadAll(pChannelID, -1);
        }

        /// <summary>
        /// Counts the matching rows first to size the array, then reads them ordered by name.
        /// Returns null when the channel is not positive, and also when the count is zero. Example:
        /// channel 5, venue 0 gives the channel-only filter; channel 0, venue 3 returns null.
        /// </summary>
        public static SdReservationText[] LoadAll(int pChannelID, int pVenueID)
        {
            int i = 0;
            int cnt = 0;
            string SQL;
            SqlCommand lCmd;
            SqlDataReader lReader;  //must close connection
            SdReservationText[] ReservationTexts = null;
            cnt = 0;


            //COUNT TOTAL
            try
            {
                // A venue filter is applied only when both ids are positive; each count call gets
                // its own new connection.
                if ((pVenueID > 0 && pChannelID > 0))
                    cnt = SdlDB.countRows("SdReservationTexts", "WHERE VenueID=" + pVenueID + " AND ChannelID=" + pChannelID, SdlDB.newConnection());
                else if (pChannelID > 0)
                    cnt = SdlDB.countRows("SdReservationTexts", "WHERE ChannelID=" + pChannelID, SdlDB.newConnection());
                else
                    return null;


                if (cnt > 0)
                {
                    ReservationTexts = new SdReservationText[cnt];
                    SQL = "SELECT ReservationTextID,ChannelID,Name,VenueID";
                    SQL += " FROM SdReservationTexts";
                    SQL += " WHERE";
                    // Reaching this point with a positive venue implies the channel was positive
                    // too, so both conditions are used together.
                    if (pVenueID > 0)
                        SQL += " VenueID=" + pVenueID + " AND ChannelID=" + pChannelID;
                    else if(pChannelID > 0)
                        SQL += " ChannelID=" + pChannelID;
                    SQL += " ORDER BY Name";
                    lCmd = new SqlCommand(SQL, SdlDB.Connection);
                    SdlDB.Connection.Open();
                    lReader = lCmd.ExecuteReader();
                    i = 0;
                    while (lReader.Read())
                    {
                        // If more rows appear than were counted, the extras are dropped; if fewer
                        // appear, the trailing array slots stay null.
                        if (i >= cnt)
                        {
                            break; //dont overflow the array
                        }
                        ReservationTexts[i] = new SdReservationText();
                        ReservationTexts[i].ReservationTextID = SdlDB.SQLGetId(lReader, 0);
                        ReservationTexts[i].ChannelID = SdlDB.SQLGetId(lReader, 1);
                        ReservationTexts[i].Name = (lReader.IsDBNull(2) ? "" : lReader.GetString(2));
                        ReservationTexts[i].VenueID = SdlDB.SQLGetId(lReader, 3);
  
                        i++;
                    }
                    lReader.Close();
                    SdlDB.Connection.Close();
                }
            }
            catch (System.Exception e)
            {
                SdlDB.Connection.Close();
                throw (new Exception("Could not load Reservation Texts", e));

            }
            return ReservationTexts;



        } //LoadAll


    }

}
