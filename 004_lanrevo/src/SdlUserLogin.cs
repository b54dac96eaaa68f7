/*
 * Tracks which users are logged on to which venue through rows in SsLoggedInUsers keyed on VenueID
 * and UserID. Each method opens its own connection from SdlDB.newConnection, runs one SQL batch
 * and closes the connection again; errors close it and are rethrown wrapped. LogIn and IsLoggedOn
 * both insert the row when it is missing, so the row exists after either call, and LogOut deletes
 * it.
 */
using System;
using System.Data.SqlClient;

namespace LANREVO
{
    [Serializable]
    public class SdlUserLogin
    {
        #region Methods
        /// <summary>
        /// Returns true only if the row already existed before this call: a first call inserts the
        /// row and returns false, and a second call returns true. Non-positive IDs return false
        /// without touching the database.
        /// </summary>
        public static bool IsLoggedOn(int pVenueID, int pCurrentUserID)
        {
            bool ret = false;

            if (pCurrentUserID <= 0 || pVenueID <= 0)
                return ret;

            string SQLStr;
            SqlCommand comm;
            SqlDataReader myReader;
            SqlConnection conn = SdlDB.newConnection();

            try
            {
                //will create the login record if it does not exist
                SQLStr = "IF " +
                    "((SELECT COUNT (*) FROM SsLoggedInUsers WHERE UserID=" + pCurrentUserID.ToString() + " AND VenueID=" + pVenueID.ToString() + ") = 0) " +
                    "BEGIN " +
                    "INSERT INTO SsLoggedInUsers " +
                    "(VenueID,UserID) " +
                    "VALUES (" + SdlDB.SQLSetIdStr(pVenueID) + "," + SdlDB.SQLSetIdStr(pCurrentUserID) + ") " +
                    "SELECT 0 " +
                    "END " +
                    "ELSE " +
                    "SELECT 1";

                conn.Open();
                comm = new SqlCommand(SQLStr, conn);
                myReader = comm.ExecuteReader();
                // The batch yields one row, 0 from the insert branch or 1 from the else branch, so
                // the result is true only when the value is above zero.
                if (myReader.Read())
                {
                    ret = (SdlDB.SQLGetId(myReader, 0) > 0);
                }

                myReader.Close(); // Close the Reader 
                conn.Close();
            }
            catch (Exception ex)
            {
                conn.Close(); // close the database connection
                throw new Exception("Could not load user details", ex);
            }
            return ret;
        }
        #endregion

        #region Create/remove session
        /// <summary>
        /// Returns true whenever no exception occurs, whether or not a row was inserted; returns
        /// false only for non-positive IDs.
        /// </summary>
        public static bool LogIn(int pVenueID, int pCurrentUserID)
        {
            // This will add a login row for this user and venue
            // it will check if the record already exists
            if (pCurrentUserID <= 0 || pVenueID <= 0)
                return false;

            string SQLStr;
            SqlCommand comm;
            SqlConnection conn = SdlDB.newConnection();
            try
            {
                // The existence check and the insert run as one batch, so repeated calls leave a
                // single row for the venue and user pair.
                SQLStr = "IF " +
                    "((SELECT COUNT (*) FROM SsLoggedInUsers WHERE UserID=" + pCurrentUserID.ToString() + " AND VenueID=" + pVenueID.ToString() + ") = 0) " +
                    "INSERT INTO SsLoggedInUsers " +
                    "(VenueID,UserID) " +
                    "VALUES (" + SdlDB.SQLSetIdStr(pVenueID) + "," + SdlDB.SQLSetIdStr(pCurrentUserID) + ")";
                conn.Open();
                comm = new SqlCommand(SQLStr, conn);
                comm.ExecuteNonQuery();
                conn.Close();
            }
            catch (Exception ex)
            {
                conn.Close(); // close the database connection
                throw new Exception("Could not add user reservations", ex);
            }
            return true;
        }
        /// <summary>
        /// Returns true only if at least one row was deleted; non-positive IDs or a missing row
        /// return false.
        /// </summary>
        public static bool LogOut(int pVenueID, int pCurrentUserID)
        {
            // This function removes the login record for this user and venue
            bool ret = false;

            string SQLStr;
            SqlCommand comm;
            SqlConnection conn = SdlDB.newConnection();

            if ((pCurrentUserID > 0) && pVenueID > 0)
            {
                try
                {
                    conn.Open();

                    SQLStr = "DELETE FROM SsLoggedInUsers WHERE UserID=" + pCurrentUserID.ToString() + " AND VenueID=" + pVenueID.ToString();
                    comm = new SqlCommand(SQLStr, conn);
                    ret = (comm.ExecuteNonQuery() > 0);
                    conn.Close();

                }
                catch (Exception ex)
                {
                    conn.Close();
                    throw new Exception("Could not remove reservation", ex);
                }
            }

            return ret;
        }
        #endregion
    }
}
