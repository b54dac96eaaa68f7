/*
 * Stores and maintains date-ranged allocations in SdAllocations, each tied to a product and a
 * venue and carrying a ResetDays value. LoadAll asks SdlDB.countRows for the number of matching
 * rows, sizes an array from it, then fills the array from an ordered SELECT that uses the same
 * WHERE text. InsertNew takes an ID from SdlDB.getNextValue and inserts the current object, and
 * Delete removes one row by ID. RemoveOldAllocations deletes and trims rows against the database
 * server's clock. Each method gets its own connection from SdlDB.newConnection, closes it on the
 * error path, and rethrows the error wrapped in a new Exception.
 */
namespace LANREVO
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Web;
    using System.Windows.Forms;

    /// <summary>
    /// New instances get IDs of -1, a range from today to tomorrow, ResetDays -7 and empty strings,
    /// through initNew.
    /// </summary>
    [Serializable]
    public class SdlAllocation
    {
        private int mAllocationID;
        private int mProductID;
        private int mVenueID;
        private DateTime mStartDate;
        private DateTime mEndDate;
        private int mResetDays;
        private string mCompany;
        private string mComment;
        private string mRoomInfo;
        public int AllocationID { get { return mAllocationID; } set { mAllocationID = value; } }
        public int ProductID { get { return mProductID; } set { mProductID = value; } }
        public int VenueID { get { return mVenueID; } set { mVenueID = value; } }
        public DateTime StartDate { get { return mStartDate; } set { mStartDate = value; } }
        public DateTime EndDate { get { return mEndDate; } set { mEndDate = value; } }
        public int ResetDays { get { return mResetDays; } set { mResetDays = value; } }
        public string Company { get { return mCompany; } set { mCompany = value; } }
        public string Comment { get { return mComment; } set { mComment = value; } }
        public string RoomInfo { get { return mRoomInfo; } set { mRoomInfo = value; } }
        public SdlAllocation() { initNew(); }

        /// <summary>
        /// The -1 IDs are the unset state. InsertNew overwrites AllocationID, but ProductID and
        /// VenueID must be set by the caller before inserting.
        /// </summary>
        private void initNew()
        {
            mAllocationID = -1;
            mProductID = -1;
            mVenueID = -1;
            mStartDate = DateTime.Today;
            mEndDate = DateTime.Today.AddDays(1);
            // In RemoveOldAllocations the cutoff is GETDATE() minus ResetDays days. For -7 that is
            // seven days ahead of now; for 7 it is seven days ago.
            mResetDays = -7;
            mCompany = "";
            mComment = "";
            mRoomInfo = "";
        }

        /// <summary>
        /// Returns allocations that overlap the window: EndDate after pStartDate and StartDate on
        /// or before pEndDate. For a window from day 10 to day 12, a row ending on day 10 is
        /// excluded and one starting on day 12 is included. Returns null, not an empty array, when
        /// the count is zero. Rows come ordered by ProductID.
        /// </summary>
        public static SdlAllocation[] LoadAll(int pVenueID, int pChannelID, DateTime pStartDate, DateTime pEndDate)
        {
            int mCounter = 0;

            int j = 0;
            SdlAllocation[] a = null;
            string mysql;
            SqlCommand sqlCommand;
            SqlDataReader rxReader;
            SqlConnection OpenPMSDB = SdlDB.newConnection();
            try
            {
                string lookfor = " WHERE EndDate>@StartDate AND StartDate<=@EndDate";
                // A venue ID takes precedence over a channel ID. When both are zero or below, rows
                // for all venues are returned.
                if (pVenueID > 0) lookfor += " AND VenueID=" + pVenueID;
                else if (pChannelID > 0) lookfor += " AND VenueID IN (SELECT VenueID FROM SdVenueChannels WHERE ChannelID = " + pChannelID + ")";

                // The array size is fixed by this separate count. Rows added before the SELECT
                // runs are dropped by the guard below; if fewer rows come back, the trailing array
                // slots stay null.
                j = SdlDB.countRows("SdAllocations", pStartDate, pEndDate, lookfor, "@StartDate", "@EndDate", OpenPMSDB);
                if (j > 0)
                {
                    a = new SdlAllocation[j];
                    mysql = "SELECT AllocationID, ProductID, VenueID, StartDate, EndDate, ResetDays, Company, Comment, RoomInfo FROM SdAllocations" + lookfor + " ORDER BY ProductID";


                    OpenPMSDB.Open();
                    sqlCommand = new SqlCommand(mysql,OpenPMSDB);
                    // Only the date part is bound, so a window ending at any time on a day
                    // includes allocations starting on that day.
                    sqlCommand.Parameters.Add("@StartDate", SqlDbType.DateTime).Value = pStartDate.Date;
                    sqlCommand.Parameters.Add("@EndDate", SqlDbType.DateTime).Value = pEndDate.Date;

                    rxReader = sqlCommand.ExecuteReader();
                    mCounter = 0;
                    while (rxReader.Read())
                    {
                        // Stops reading once the array is full, so extra rows cannot overrun it.
                        if (!(mCounter < j))
                        {
                            break;
                        }

                        a[mCounter] = new SdlAllocation();
                        a[mCounter].AllocationID = SdlDB.SQLGetId(rxReader, 0);
                        a[mCounter].ProductID = SdlDB.SQLGetId(rxReader, 1);
                        a[mCounter].VenueID = SdlDB.SQLGetId(rxReader, 2);
                        a[mCounter].StartDate = rxReader.GetDateTime(3);
                        a[mCounter].EndDate = rxReader.GetDateTime(4);
                        // ResetDays is read with no NULL check; a NULL there throws and fails the
                        // whole load.
                        a[mCounter].ResetDays = rxReader.GetInt32(5);
                        a[mCounter].Company = SdlDB.SQLGetString(rxReader, 6);
                        a[mCounter].Comment = SdlDB.SQLGetString(rxReader, 7);
                        a[mCounter].RoomInfo = SdlDB.SQLGetString(rxReader, 8);
                        mCounter++;
                    }
                    rxReader.Close();
                    OpenPMSDB.Close();
                }
            }
            catch (Exception ex)
            {
                OpenPMSDB.Close();
                throw new Exception("SdAllocations : Error in Allocations table, could not load Allocations...", ex);
            }
            return a;
        }

        /// <summary>
        /// Always inserts a new row, replacing any AllocationID the object already had, so calling
        /// it twice creates two rows. Returns true on success and throws a wrapped exception
        /// otherwise.
        /// </summary>
        public bool InsertNew()
        {
            string mysql;
            SqlCommand sqlCommand;
            SqlConnection OpenPMSDB =  SdlDB.newConnection();
            try
            {
                
                mAllocationID = SdlDB.getNextValue(OpenPMSDB, "AllocationID", "SdAllocations");
                // Only negative values are rejected, so an ID of 0 from the sequence is accepted
                // here.
                if (mAllocationID < 0)
                {
                    throw new Exception("SdAllocations : Error: Allocations Sequence returned -1");
                }
                mysql = "INSERT INTO SdAllocations (AllocationID, ProductID, VenueID, StartDate, EndDate, ResetDays, Company, Comment, RoomInfo ";
                mysql = mysql + ")VALUES (@AllocationID,@ProductID,@VenueID,@StartDate,@EndDate,@ResetDays,@Company,@Comment,@RoomInfo)";
                OpenPMSDB.Open();
                sqlCommand = new SqlCommand(mysql, OpenPMSDB);
                sqlCommand.Parameters.Add("@AllocationID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mAllocationID); 
                sqlCommand.Parameters.Add("@ProductID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mProductID);
                sqlCommand.Parameters.Add("@VenueID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mVenueID);
                // Only the date part of the start and end is stored, so any time of day on the
                // object is lost.
                sqlCommand.Parameters.Add("@StartDate", SqlDbType.DateTime).Value = mStartDate.Date;
                sqlCommand.Parameters.Add("@EndDate", SqlDbType.DateTime).Value = mEndDate.Date;
                sqlCommand.Parameters.Add("@ResetDays", SqlDbType.Int).Value = mResetDays;
                sqlCommand.Parameters.Add("@Company", SqlDbType.VarChar).Value = SdlDB.setStringPar(mCompany, true); 
                sqlCommand.Parameters.Add("@Comment", SqlDbType.VarChar).Value = SdlDB.setStringPar(mComment, true);
                sqlCommand.Parameters.Add("@RoomInfo", SqlDbType.VarChar).Value = SdlDB.setStringPar(mRoomInfo, true);
                sqlCommand.ExecuteNonQuery();
                OpenPMSDB.Close();
            }
            catch (Exception ex)
            {
                OpenPMSDB.Close();
                throw new Exception("Error saving SdlAllocation ID " + mAllocationID.ToString(), ex);
            }
            return true;
        }

        /// <summary>
        /// Returns true if a row was removed, and false when no allocation has that ID.
        /// </summary>
        public static bool Delete(int pAllocationID)
        {
            bool b = false;
            string mysql;
            SqlCommand sqlC; 
            SqlConnection OpenPMSDB = SdlDB.newConnection(); 
            try
            {

                OpenPMSDB.Open();
                mysql = "DELETE FROM SdAllocations WHERE AllocationID=" + pAllocationID.ToString();
                sqlC = new SqlCommand(mysql, OpenPMSDB);
                b = (sqlC.ExecuteNonQuery() > 0);
                OpenPMSDB.Close();
            }
            catch (Exception ex)
            {
                OpenPMSDB.Close();
                throw new Exception("Could not delete allocation", ex);
            }
            return b;
        }

        /// <summary>
        /// Runs the delete before the reset, so the UPDATE only touches rows that survive. Each
        /// statement uses the row's own ResetDays and the server's current time. The two statements
        /// run separately, so an error in the second leaves the first applied. Returns true or
        /// throws.
        /// </summary>
        public static bool RemoveOldAllocations()
        {
            string mysql;
            SqlCommand sqlC; 
            SqlConnection OpenPMSDB = SdlDB.newConnection(); 
            try
            {
                OpenPMSDB.Open();
                // Delete
                mysql = "DELETE FROM SdAllocations WHERE EndDate<=dateadd(d,-ResetDays,GETDATE())";
                sqlC = new SqlCommand(mysql, OpenPMSDB);
                sqlC.ExecuteNonQuery();
                // Reset
                mysql = "UPDATE SdAllocations SET StartDate=dateadd(d,-ResetDays,GETDATE()) WHERE StartDate<dateadd(d,-ResetDays,GETDATE())";
                sqlC = new SqlCommand(mysql, OpenPMSDB);
                sqlC.ExecuteNonQuery();
                OpenPMSDB.Close();
            }
            catch (Exception ex)
            {
                OpenPMSDB.Close();
                throw new Exception("Could not delete allocation", ex);
            }
            return true;
        }
    }
}
