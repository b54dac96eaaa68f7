/*
 * Maps rows of the SdRoomTypes table to SdlRoomType objects and back, and offers static helpers
 * that read or write single columns of that table for a venue. Instance use runs through load,
 * which fills the fields from one row by RoomTypeID, or through the setters, and then save, which
 * picks INSERT or UPDATE from the ids it holds. The static methods each open their own connection
 * from SdlDB.newConnection, run one statement, close the connection and wrap any failure in a new
 * Exception with the original as inner exception. Several lookups go from a product in SdRooms to
 * its ProductTypeID and then to the matching SdRoomTypes row in the same venue. RoomCount is never
 * taken from the object; every query that writes or reads it recounts the SdRooms rows with the
 * same ProductTypeID and VenueID.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace LANREVO
{
    /// <summary>
    /// In-memory copy of one SdRoomTypes row. Its fields start at the same values initNew assigns,
    /// so a new instance and a reset instance look alike. Marked serializable, so every field,
    /// including the ImagesLoaded list, is part of the serialized form.
    /// </summary>
    [Serializable]
    public class SdlRoomType
    {
        /// <summary>
        /// Per-venue product type number; -1 or any value up to 0 tells save to draw a new one from
        /// SdlDB.getNextValue, scoped to mVenueID.
        /// </summary>
        private int mProductTypeID = -1;
        public int ProductTypeID
        {
            get { return mProductTypeID; }
            set { mProductTypeID = value; }
        }

        /// <summary>
        /// Owning venue; save returns false without touching the database while this is 0 or less,
        /// and most lookups filter on it.
        /// </summary>
        private int mVenueID = -1;
        public int VenueID
        {
            get { return mVenueID; }
            set { mVenueID = value; }
        }

        /// <summary>
        /// Total occupancy; load and loadRoomTypes put 2 here when the column is NULL, while a new
        /// object starts at 0.
        /// </summary>
        private int mMaxPax = 0;
        public int MaxPax
        {
            get
            {
                return mMaxPax;
            }
            set
            {
                mMaxPax = value;
            }
        }

        /// <summary>
        /// Written to and read from the column named MaxPaxAdult (singular); load substitutes 2 and
        /// loadRoomTypes substitutes 0 when it is NULL.
        /// </summary>
        private int mMaxPaxAdults = 0;
        public int MaxPaxAdults
        {
            get { return mMaxPaxAdults; }
            set { mMaxPaxAdults = value; }
        }

        /// <summary>
        /// The three child limits are read from MaxPaxChild1..3 as 16-bit values; load defaults a
        /// NULL to 2, loadRoomTypes to 0.
        /// </summary>
        private int mMaxPaxChild1 = 0;
        public int MaxPaxChild1
        {
            get { return mMaxPaxChild1; }
            set { mMaxPaxChild1 = value; }
        }

        private int mMaxPaxChild2 = 0;
        public int MaxPaxChild2
        {
            get { return mMaxPaxChild2; }
            set { mMaxPaxChild2 = value; }
        }

        private int mMaxPaxChild3 = 0;
        public int MaxPaxChild3
        {
            get { return mMaxPaxChild3; }
            set { mMaxPaxChild3 = value; }
        }

        /// <summary>
        /// Starts true; load and loadRoomTypes also give true when the column is NULL.
        /// </summary>
        private bool mAlwaysVisible = true;
        public bool AlwaysVisible
        {
            get { return mAlwaysVisible; }
            set { mAlwaysVisible = value; }
        }

        /// <summary>
        /// Kept as text and passed through unparsed; "06:00" is both the starting value and what
        /// load uses for a NULL column.
        /// </summary>
        private string mDisplayTime = "06:00";
        public string DisplayTime
        {
            get { return mDisplayTime; }
            set { mDisplayTime = value; }
        }

        private string mProductTypeName = "";
        public string ProductTypeName
        {
            get { return mProductTypeName; }
            set { mProductTypeName = value; }
        }

        /// <summary>
        /// Like the other room-code strings below, this is filled by load and loadRoomTypes but is
        /// not in save's column list; it reaches the table only through the matching static
        /// set...RoomCodes method.
        /// </summary>
        private string meResRoomCode = "";
        public string eResRoomCode
        {
            get { return meResRoomCode; }
            set { meResRoomCode = value; }
        }

        private string mIn1RoomCode = "";
        public string In1RoomCode
        {
            get { return mIn1RoomCode; }
            set { mIn1RoomCode = value; }
        }

        private string mStaahRoomCode = "";
        public string StaahRoomCode
        {
            get { return mStaahRoomCode; }
            set { mStaahRoomCode = value; }
        }

        private string mSiteMinderRoomCode = "";
        public string SiteMinderRoomCode
        {
            get { return mSiteMinderRoomCode; }
            set { mSiteMinderRoomCode = value; }
        }

        private string mProductTypeDescription = "";
        public string ProductTypeDescription
        {
            get { return mProductTypeDescription; }
            set { mProductTypeDescription = value; }
        }

        /// <summary>
        /// Holds the numbers 1 to 4 of those Image columns that are not NULL, e.g. only Image1 and
        /// Image3 set gives [1, 3]; the image data itself is never read here.
        /// </summary>
        private List<int> mImagesLoaded = new List<int>();
        public List<int> ImagesLoaded
        {
            get { return mImagesLoaded; }
            set { mImagesLoaded = value; }
        }

        /// <summary>
        /// The three Show flags start true and are saved as bit parameters; they are read with
        /// GetBoolean without a NULL check.
        /// </summary>
        private bool mShowCRS = true;
        public bool ShowCRS
        {
            get { return mShowCRS; }
            set { mShowCRS = value; }
        }

        private bool mShowWebsite = true;
        public bool ShowWebsite
        {
            get { return mShowWebsite; }
            set { mShowWebsite = value; }
        }

        private bool mShowIntegrator = true;
        public bool ShowIntegrator
        {
            get { return mShowIntegrator; }
            set { mShowIntegrator = value; }
        }

        /// <summary>
        /// Primary key of the row; -1 marks an object not yet matched to a row, and save resolves
        /// or allocates it before writing.
        /// </summary>
        private int mRoomTypeID = -1;
        public int RoomTypeID
        {
            get { return mRoomTypeID; }
            set { mRoomTypeID = value; }
        }

        /// <summary>
        /// First sort key in loadRoomTypes, ahead of ProductTypeID.
        /// </summary>
        private int mDisplaySequence = 0;
        public int DisplaySequence
        {
            get { return mDisplaySequence; }
            set { mDisplaySequence = value; }
        }

        /// <summary>
        /// Number of SdRooms rows sharing this ProductTypeID and VenueID, as computed by the query
        /// that loaded the object; save ignores this value and has SQL recount it.
        /// </summary>
        private int mRoomCount = 0;
        public int RoomCount
        {
            get { return mRoomCount; }
            set { mRoomCount = value; }
        }

        /// <summary>
        /// The four BookingCom strings are filled by load and loadRoomTypes and written only by
        /// setBookingComRoomCodes, never by save.
        /// </summary>
        private string mBookingComRoomCode = "";
        public string BookingComRoomCode
        {
            get { return mBookingComRoomCode; }
            set { mBookingComRoomCode = value; }
        }

        private string mBookingComRate1Code = "";
        public string BookingComRate1Code
        {
            get { return mBookingComRate1Code; }
            set { mBookingComRate1Code = value; }
        }

        private string mBookingComRate2Code = "";
        public string BookingComRate2Code
        {
            get { return mBookingComRate2Code; }
            set { mBookingComRate2Code = value; }
        }

        private string mBookingComRate3Code = "";
        public string BookingComRate3Code
        {
            get { return mBookingComRate3Code; }
            set { mBookingComRate3Code = value; }
        }

        /// <summary>
        /// Filter choice taken by loadRoomTypes; both LoadAll overloads pass All.
        /// </summary>
        public enum RoomFilter
        {
            All,
            CRS,
            Website,
            Integrator
        }

        /// <summary>
        /// Return type of GetBookingComRoomInfo; its four strings are set to "" there before any
        /// row is read, so none is null on return.
        /// </summary>
        public struct BookingCom
        {
            public string RoomCode;
            public string Rate1Code;
            public string Rate2Code;
            public string Rate3Code;
        }

        /// <summary>
        /// Lightweight summary row produced by GetProductTypes; it carries no ids, only name,
        /// description, capacity and room count.
        /// </summary>
        [Serializable]
        public struct RoomType
        {
            public string Name;
            public string WebDescription;
            public int MaxPax;
            public int RoomCount;
        }

        /// <summary>
        /// Goes through initNew so the defaults live in one place shared with load.
        /// </summary>
        public SdlRoomType()
        {
            initNew();
        }

        /// <summary>
        /// Resets the ids, capacities, flags, display values and image list to their starting
        /// values. The room-code strings are not assigned here, so on a reused instance they keep
        /// whatever they already held.
        /// </summary>
        private void initNew()
        {
            mRoomTypeID = -1;
            mProductTypeID = -1;
            mVenueID = -1;
            mProductTypeName = "";
            mProductTypeDescription = "";
            mMaxPax = 0;
            mMaxPaxAdults = 0;
            mMaxPaxChild1 = 0;
            mMaxPaxChild2 = 0;
            mMaxPaxChild3 = 0;
            mAlwaysVisible = true;
            mDisplayTime = "06:00";
            // A fresh list rather than Clear, so a clone made by Clone, which shares the same list
            // reference, is not altered by the reset.
            mImagesLoaded = new List<int>();
            mShowCRS = true;
            mShowWebsite = true;
            mShowIntegrator = true;
            mDisplaySequence = 0;
            mRoomCount = 0;
        }

        /// <summary>
        /// Fills this instance from the SdRoomTypes row with the given RoomTypeID. Returns true
        /// when the row exists, false when the id is 0 or less or no row matches, and throws a
        /// wrapping Exception when the query or a column read fails.
        /// </summary>
        public bool load(int RoomTypeID)
        {
            string sql;
            SqlCommand cmd;
            SqlDataReader dr;
            bool success = false;
            SqlConnection myConnection = SdlDB.newConnection();
            // Runs before the id check, so even a call with RoomTypeID 0 leaves the object at its
            // defaults.
            initNew();
            if (RoomTypeID <= 0) return false;
            try
            {
                // The reads below depend on the column order here: 0 to 10 are plain columns, 11
                // to 14 are 0/1 flags for the four Image columns, 24 is the correlated count of
                // SdRooms rows, and 25 to 28 are the BookingCom codes. Adding or moving a column
                // means shifting every ordinal after it, here and in loadRoomTypes.
                sql = "SELECT RoomTypeID,ProductTypeID,VenueID,ProductTypeName,eResRoomCode,In1RoomCode," +
                        "MaxPax,StaahRoomCode,ProductTypeDescription,AlwaysVisible,DisplayTime," +
                        "(CASE WHEN (Image1 IS NULL) THEN 0 ELSE 1 end) AS Image1Loaded," +
                        "(CASE WHEN (Image2 IS NULL) THEN 0 ELSE 1 end) AS Image2Loaded," +
                        "(CASE WHEN (Image3 IS NULL) THEN 0 ELSE 1 end) AS Image3Loaded," +
                        "(CASE WHEN (Image4 IS NULL) THEN 0 ELSE 1 end) AS Image4Loaded," +
                        "SiteMinderRoomCode,MaxPaxChild1,MaxPaxChild2,MaxPaxChild3,MaxPaxAdult," +
                        "ShowCRS,ShowWebsite,ShowIntegrator,DisplaySequence,"+
                        "(SELECT COUNT(*) FROM SdRooms P WHERE P.ProductTypeID=SdRoomTypes.ProductTypeID AND P.VenueID = SdRoomTypes.VenueID),"+
                        "BookingComRoomCode,BookingComRate1Code,BookingComRate2Code,BookingComRate3Code " +
                        "FROM SdRoomTypes WHERE RoomTypeID=" + RoomTypeID.ToString();
                cmd = new SqlCommand(sql, myConnection);
                myConnection.Open();
                dr = cmd.ExecuteReader();
                // RoomTypeID is the only filter, so at most the first returned row is used.
                if (dr.Read())
                {
                    success = true;
                    // Ids and DisplaySequence go through SdlDB.SQLGetId, while strings use
                    // IsDBNull with "" as the fallback.
                    mRoomTypeID = SdlDB.SQLGetId(dr, 0);
                    mProductTypeID = SdlDB.SQLGetId(dr, 1);
                    mVenueID = SdlDB.SQLGetId(dr, 2);
                    mProductTypeName = dr.IsDBNull(3) ? "" : dr.GetString(3);
                    meResRoomCode = dr.IsDBNull(4) ? "" : dr.GetString(4);
                    mIn1RoomCode = dr.IsDBNull(5) ? "" : dr.GetString(5);
                    // GetInt16 means the column is read as a 16-bit integer; a NULL becomes 2
                    // through Int16.Parse("2").
                    mMaxPax = (!dr.IsDBNull(6) ? dr.GetInt16(6) : Int16.Parse("2"));
                    mStaahRoomCode = dr.IsDBNull(7) ? "" : dr.GetString(7);
                    mProductTypeDescription = dr.IsDBNull(8) ? "" : dr.GetString(8);
                    mAlwaysVisible = dr.IsDBNull(9) ? true : dr.GetBoolean(9);
                    mDisplayTime = !dr.IsDBNull(10) ? dr.GetString(10) : "06:00";
                    mImagesLoaded = new List<int>();
                    // Each CASE column is 0 or 1, so the list grows in order 1 to 4, e.g. flags
                    // 1,0,0,1 give [1, 4].
                    if (dr.GetInt32(11)>0) mImagesLoaded.Add(1);
                    if (dr.GetInt32(12)>0) mImagesLoaded.Add(2);
                    if (dr.GetInt32(13)>0) mImagesLoaded.Add(3);
                    if (dr.GetInt32(14)>0) mImagesLoaded.Add(4);
                    mSiteMinderRoomCode = dr.IsDBNull(15) ? "" : dr.GetString(15);
                    // Here NULL child and adult limits become 2; the same columns read by
                    // loadRoomTypes become 0 instead.
                    mMaxPaxChild1 = (!dr.IsDBNull(16) ? dr.GetInt16(16) : Int16.Parse("2"));
                    mMaxPaxChild2 = (!dr.IsDBNull(17) ? dr.GetInt16(17) : Int16.Parse("2"));
                    mMaxPaxChild3 = (!dr.IsDBNull(18) ? dr.GetInt16(18) : Int16.Parse("2"));
                    mMaxPaxAdults = (!dr.IsDBNull(19) ? dr.GetInt16(19) : Int16.Parse("2"));
                    // GetBoolean throws on a NULL value, and that exception leaves through the
                    // catch below as the wrapping Exception.
                    mShowCRS = dr.GetBoolean(20);
                    mShowWebsite = dr.GetBoolean(21);
                    mShowIntegrator = dr.GetBoolean(22);
                    mDisplaySequence = SdlDB.SQLGetId(dr, 23);
                    // Column 24 is the subquery count, not a stored RoomCount value, so it
                    // reflects SdRooms at the moment of the query.
                    mRoomCount = (dr.IsDBNull(24) ? 0 : dr.GetInt32(24));
                    mBookingComRoomCode = dr.IsDBNull(25) ? "" : dr.GetString(25);
                    mBookingComRate1Code = dr.IsDBNull(26) ? "" : dr.GetString(26);
                    mBookingComRate2Code = dr.IsDBNull(27) ? "" : dr.GetString(27);
                    mBookingComRate3Code = dr.IsDBNull(28) ? "" : dr.GetString(28);
                }
                // Closing the reader before the connection is the normal order; on the success
                // path both are released here.
                dr.Close();
                myConnection.Close();
            }
            catch (Exception ex)
            {
                // The connection is closed before rethrowing, and the new Exception names the
                // RoomTypeID with the database error as its inner exception.
                myConnection.Close();
                throw new Exception("SdlRoomType : Error in RoomTypes table, could not load RoomType (" + RoomTypeID.ToString() + ")'s details...", ex);
            }
            return success;
        }

        /// <summary>
        /// MemberwiseClone is a shallow copy: value fields and strings are independent, but the
        /// clone and the original point to the same ImagesLoaded list until one of them replaces
        /// it.
        /// </summary>
        public SdlRoomType Clone()
        {
            return (SdlRoomType) MemberwiseClone();
        }

        /// <summary>
        /// get a room type id, by using the product type and venue of the member fields
        /// </summary>
        private int getRoomTypeID()
        {
            // Returns -1 when no SdRoomTypes row has this mProductTypeID and mVenueID; save relies
            // on that value to choose an INSERT.
            int CRSID = -1;
            string sql;
            SqlCommand cmd;
            SqlDataReader dr;
            SqlConnection myConnection = SdlDB.newConnection();
            try
            {
                myConnection.Open();
                // The two ids come from the fields as they stand, so mProductTypeID must be
                // settled before this is called, which save does first.
                sql = "SELECT RoomTypeID FROM SdRoomTypes WHERE ProductTypeID=" + mProductTypeID + " AND VenueID=" + mVenueID;
                cmd = new SqlCommand(sql, myConnection);
                dr = cmd.ExecuteReader();
                // Only the first matching row is used if several share the product type and venue.
                if (dr.Read())
                {
                    CRSID = SdlDB.SQLGetId(dr, 0);
                }
                dr.Close();
                myConnection.Close();
            }
            catch (Exception ex)
            {
                myConnection.Close();
                throw new Exception("SdlRoom Types : Error in Room Types table, could not load Room Type (" + mRoomTypeID.ToString() + ")'s details...", ex);
            }
            // Either the found RoomTypeID or the initial -1.
            return CRSID;
        }

        /// <summary>
        /// Writes this object to SdRoomTypes, inserting or updating as the ids decide, and returns
        /// true when the statement affected at least one row. The order matters: the product type
        /// id is settled first, then the room type id is resolved from it, then the statement is
        /// chosen.
        /// </summary>
        public bool save()
        {
            bool success = false;
            string sql;
            SqlCommand cmd;
            SqlConnection myConnection = SdlDB.newConnection();
            // Without a venue no row is written, and the ids stay unchanged.
            if (mVenueID <= 0) return false;
            try
            {
                // A new product type number is drawn per venue, since mVenueID is passed to
                // getNextValue, and is kept in the field even if the write later fails.
                if (mProductTypeID <= 0) mProductTypeID = SdlDB.getNextValue(myConnection, "ProductTypeID", "SdRoomTypes", mVenueID);
                if (mProductTypeID < 0) throw new Exception("SdlRoom Type : Error: Room  Types Sequence returned -1 for ProductTypeID");
                // An object with no RoomTypeID is matched to an existing row by product type and
                // venue before a new id is drawn, so saving such an object again reaches the row
                // that already exists and updates it.
                if (mRoomTypeID <= 0)
                {
                    mRoomTypeID = getRoomTypeID();
                }
                else
                {
                    // A RoomTypeID that no longer exists in the table is dropped, which turns the
                    // save into an INSERT under a newly drawn id, not the old one.
                    if (SdlDB.countRows("SdRoomTypes", " WHERE RoomTypeID=" + mRoomTypeID, SdlDB.newConnection()) <= 0) mRoomTypeID = -1;
                }
                // Reached with 0 or less only when neither the given id nor the product/venue
                // lookup found a row.
                if (mRoomTypeID <= 0)
                {
                    // The new RoomTypeID is stored in the field before the INSERT runs, so the
                    // caller sees it after a successful save.
                    mRoomTypeID = SdlDB.getNextValue(myConnection, "RoomTypeID", "SdRoomTypes");
                    if (mRoomTypeID < 0) throw new Exception("SdlRoom Type : Error: Room  Types Sequence returned -1 for RoomTypeID");
                    // RoomCount is filled by a subquery over SdRooms instead of a parameter, and
                    // none of the room-code columns appear, so they start as the table's defaults.
                    sql = "INSERT INTO SdRoomTypes " +
                                "(VenueID,ProductTypeName,MaxPax,ProductTypeDescription,AlwaysVisible," +
                                "DisplayTime,MaxPaxChild1,MaxPaxChild2,MaxPaxChild3,MaxPaxAdult," +
                                "ShowCRS,ShowWebsite,ShowIntegrator,ProductTypeID,DisplaySequence,RoomCount,RoomTypeID " +
                                ")" +
                                "VALUES " +
                                "(@VenueID,@ProductTypeName,@MaxPax,@ProductTypeDescription,@AlwaysVisible," +
                                "@DisplayTime,@MaxPaxChild1,@MaxPaxChild2,@MaxPaxChild3,@MaxPaxAdult," +
                                "@ShowCRS,@ShowWebsite,@ShowIntegrator,@ProductTypeID,@DisplaySequence,"+
                                "(SELECT COUNT(*) FROM SdRooms P WHERE P.ProductTypeID=@ProductTypeID AND P.VenueID = @VenueID),"+
                                "@RoomTypeID)";
                }
                else
                {
                    // Overwrites every field save manages, including VenueID and ProductTypeID,
                    // and recounts RoomCount; room-code and image columns are left as they are.
                    sql = "UPDATE SdRoomTypes SET VenueID=@VenueID,ProductTypeName=@ProductTypeName,MaxPax=@MaxPax,ProductTypeDescription=@ProductTypeDescription," +
                                "AlwaysVisible=@AlwaysVisible,DisplayTime=@DisplayTime,MaxPaxChild1=@MaxPaxChild1,MaxPaxChild2=@MaxPaxChild2,MaxPaxChild3=@MaxPaxChild3,"+
                                "MaxPaxAdult=@MaxPaxAdult,ShowCRS=@ShowCRS,ShowWebsite=@ShowWebsite,ShowIntegrator=@ShowIntegrator,ProductTypeID=@ProductTypeID,DisplaySequence=@DisplaySequence,"+
                                "RoomCount=(SELECT COUNT(*) FROM SdRooms P WHERE P.ProductTypeID=SdRoomTypes.ProductTypeID AND P.VenueID = @VenueID)" +
                                " WHERE RoomTypeID=@RoomTypeID";
                }
                myConnection.Open();
                cmd = new SqlCommand(sql, myConnection);
                // Both statements use the same parameter set, so every parameter is added whether
                // the INSERT or the UPDATE was chosen.
                cmd.Parameters.Add("@VenueID", System.Data.SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mVenueID);
                cmd.Parameters.Add("@ProductTypeName", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar(mProductTypeName, false);
                cmd.Parameters.Add("@MaxPax", System.Data.SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mMaxPax);
                cmd.Parameters.Add("@ProductTypeDescription", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar(mProductTypeDescription, true);
                cmd.Parameters.Add("@AlwaysVisible", System.Data.SqlDbType.Bit).Value = mAlwaysVisible;
                cmd.Parameters.Add("@DisplayTime", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar(mDisplayTime, true);
                cmd.Parameters.Add("@MaxPaxChild1", System.Data.SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mMaxPaxChild1);
                cmd.Parameters.Add("@MaxPaxChild2", System.Data.SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mMaxPaxChild2);
                cmd.Parameters.Add("@MaxPaxChild3", System.Data.SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mMaxPaxChild3);
                cmd.Parameters.Add("@MaxPaxAdult", System.Data.SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mMaxPaxAdults);
                cmd.Parameters.Add("@ShowCRS", System.Data.SqlDbType.Bit).Value = mShowCRS;
                cmd.Parameters.Add("@ShowWebsite", System.Data.SqlDbType.Bit).Value = mShowWebsite;
                cmd.Parameters.Add("@ShowIntegrator", System.Data.SqlDbType.Bit).Value = mShowIntegrator;
                cmd.Parameters.Add("@ProductTypeID", System.Data.SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mProductTypeID);
                cmd.Parameters.Add("@DisplaySequence", System.Data.SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mDisplaySequence);
                cmd.Parameters.Add("@RoomTypeID", System.Data.SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mRoomTypeID);
                // An UPDATE whose RoomTypeID vanished between the check above and this point
                // affects 0 rows and yields false.
                success = cmd.ExecuteNonQuery() > 0;
                myConnection.Close();
            }
            catch (Exception ex)
            {
                myConnection.Close();
                // The message carries mProductTypeID, not mRoomTypeID, and the database error is
                // kept as the inner exception.
                throw new Exception("Error saving SdRoomType, ID " + mProductTypeID.ToString(), ex);
            }
            return success;
        }

        /// <summary>
        /// Recomputes RoomCount for every room type of one venue in a single UPDATE. Returns false
        /// for a venue id of 0 or less, and true otherwise even when the venue has no room types.
        /// </summary>
        public static bool UpdateRoomTypesCount(int pVenueID)
        {
            string sql;
            SqlCommand cmd;
            SqlConnection myConnection = SdlDB.newConnection();
            try
            {
                // This check sits inside the try, so the early return happens before the
                // connection is opened.
                if (pVenueID <= 0) return false;
                // The correlated subquery counts SdRooms rows per ProductTypeID, so a type with no
                // rooms gets 0.
                sql = "UPDATE SdRoomTypes SET RoomCount=(SELECT COUNT(*) FROM SdRooms P WHERE P.ProductTypeID=SdRoomTypes.ProductTypeID AND P.VenueID = @VenueID) WHERE VenueID=@VenueID";
                myConnection.Open();
                cmd = new SqlCommand(sql, myConnection);
                cmd.Parameters.Add("@VenueID", System.Data.SqlDbType.Int).Value = SdlDB.SQLSetIdParm(pVenueID);
                cmd.ExecuteNonQuery();
                myConnection.Close();
            }
            catch (Exception ex)
            {
                myConnection.Close();
                throw new Exception("Error saving SdlRoom ID", ex);
            }
            return true;
        }

        /// <summary>
        /// Sets eResRoomCode on the room type matching the product type and venue. Returns false
        /// only when pProductTypeID is 0 or less; pVenueID is not checked, and the affected row
        /// count is not inspected, so true also comes back when nothing matched.
        /// </summary>
        public static bool seteResRoomCodes(int pVenueID, int pProductTypeID, string peResTypeCode)
        {
            string sql;
            SqlCommand cmd;
            SqlConnection myConnection = SdlDB.newConnection();
            try
            {
                if (pProductTypeID <= 0) return false;
                // Every row with this ProductTypeID and VenueID pair gets the same code.
                sql = "UPDATE SdRoomTypes SET eResRoomCode=@eResRoomCode WHERE ProductTypeID=@ProductTypeID AND VenueID=@VenueID";
                myConnection.Open();
                cmd = new SqlCommand(sql, myConnection);
                cmd.Parameters.Add("@eResRoomCode", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar(peResTypeCode, false);
                cmd.Parameters.Add("@ProductTypeID", System.Data.SqlDbType.Int).Value = SdlDB.SQLSetIdParm(pProductTypeID);
                cmd.Parameters.Add("@VenueID", System.Data.SqlDbType.Int).Value = SdlDB.SQLSetIdParm(pVenueID);

                // The return value of ExecuteNonQuery is discarded, so this method cannot tell a
                // matched row from no match.
                cmd.ExecuteNonQuery();
                myConnection.Close();
            }
            catch (Exception ex)
            {
                myConnection.Close();
                throw new Exception("Error saving SdlRoom ID", ex);
            }
            return true;
        }

        /// <summary>
        /// Same pattern as seteResRoomCodes, writing the In1RoomCode column: false only for a
        /// product type id of 0 or less, true after any run that does not throw.
        /// </summary>
        public static bool setIn1RoomCodes(int pVenueID, int pProductTypeID, string pIn1TypeCode)
        {
            string sql;
            SqlCommand cmd;
            SqlConnection myConnection = SdlDB.newConnection();
            try
            {
                if (pProductTypeID <= 0) return false;
                sql = "UPDATE SdRoomTypes SET In1RoomCode=@In1RoomCode WHERE ProductTypeID=@ProductTypeID AND VenueID=@VenueID";
                myConnection.Open();
                cmd = new SqlCommand(sql, myConnection);
                cmd.Parameters.Add("@In1RoomCode", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar(pIn1TypeCode, false);
                cmd.Parameters.Add("@ProductTypeID", System.Data.SqlDbType.Int).Value = SdlDB.SQLSetIdParm(pProductTypeID);
                cmd.Parameters.Add("@VenueID", System.Data.SqlDbType.Int).Value = SdlDB.SQLSetIdParm(pVenueID);
                cmd.ExecuteNonQuery();
                myConnection.Close();
            }
            catch (Exception ex)
            {
                myConnection.Close();
                throw new Exception("Error saving SdlRoom", ex);
            }
            return true;
        }

        /// <summary>
        /// Same pattern for the StaahRoomCode column; the venue id is passed through SQLSetIdParm
        /// but is not range-checked here.
        /// </summary>
        public static bool setStaahRoomCodes(int pVenueID, int pProductTypeID, string pStaahTypeCode)
        {
            string sql;
            SqlCommand cmd;
            SqlConnection myConnection = SdlDB.newConnection();
            try
            {
                if (pProductTypeID <= 0) return false;
                sql = "UPDATE SdRoomTypes SET StaahRoomCode=@StaahRoomCode WHERE ProductTypeID=@ProductTypeID AND VenueID=@VenueID";
                myConnection.Open();
                cmd = new SqlCommand(sql, myConnection);
                cmd.Parameters.Add("@StaahRoomCode", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar(pStaahTypeCode, false);
                cmd.Parameters.Add("@ProductTypeID", System.Data.SqlDbType.Int).Value = SdlDB.SQLSetIdParm(pProductTypeID);
                cmd.Parameters.Add("@VenueID", System.Data.SqlDbType.Int).Value = SdlDB.SQLSetIdParm(pVenueID);

                cmd.ExecuteNonQuery();
                myConnection.Close();
            }
            catch (Exception ex)
            {
                myConnection.Close();
                throw new Exception("Error saving SdlRoom", ex);
            }
            return true;
        }

        /// <summary>
        /// Same pattern for the SiteMinderRoomCode column, with a connection opened and closed just
        /// for this one UPDATE.
        /// </summary>
        public static bool setSiteMinderRoomCodes(int pVenueID, int pProductTypeID, string pSiteMinderTypeCode)
        {
            string sql;
            SqlCommand cmd;
            SqlConnection myConnection = SdlDB.newConnection();
            try
            {
                if (pProductTypeID <= 0) return false;
                sql = "UPDATE SdRoomTypes SET SiteMinderRoomCode=@SiteMinderRoomCode WHERE ProductTypeID=@ProductTypeID AND VenueID=@VenueID";
                myConnection.Open();
                cmd = new SqlCommand(sql, myConnection);
                cmd.Parameters.Add("@SiteMinderRoomCode", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar(pSiteMinderTypeCode, false);
                cmd.Parameters.Add("@ProductTypeID", System.Data.SqlDbType.Int).Value = SdlDB.SQLSetIdParm(pProductTypeID);
                cmd.Parameters.Add("@VenueID", System.Data.SqlDbType.Int).Value = SdlDB.SQLSetIdParm(pVenueID);
                cmd.ExecuteNonQuery();
                myConnection.Close();
            }
            catch (Exception ex)
            {
                myConnection.Close();
                throw new Exception("Error saving SdlRoom", ex);
            }
            return true;
        }

        /// <summary>
        /// Removes the room type with this RoomTypeID; returns false for an id of 0 or less and
        /// true after any run that does not throw, whether or not a row existed.
        /// </summary>
        public static bool Delete(int pRoomTypeID)
        {
            string sql;
            SqlCommand cmd;
            SqlConnection myConnection = SdlDB.newConnection();
            try
            {
                if (pRoomTypeID <= 0) return false;
                sql = "DELETE FROM SdRoomTypes WHERE RoomTypeID = " + pRoomTypeID;
                myConnection.Open();
                cmd = new SqlCommand(sql, myConnection);
                cmd.ExecuteNonQuery();
                myConnection.Close();
            }
            catch (Exception ex)
            {
                myConnection.Close();
                throw new Exception("Error deleting Roomtype \n", ex);
            }

            return true;
        }

        /// <summary>
        /// Removes every room type with this product type and venue; both ids must be above 0 or
        /// nothing runs and false is returned.
        /// </summary>
        public static bool Delete(int pProdTypeID, int pVenueID)
        {
            string sql;
            SqlCommand cmd;
            SqlConnection myConnection = SdlDB.newConnection();
            try
            {
                if (pProdTypeID <= 0 || pVenueID <=0) return false;
                sql = "DELETE FROM SdRoomTypes WHERE ProductTypeID = " + pProdTypeID + " AND VenueID = "+pVenueID;
                myConnection.Open();
                cmd = new SqlCommand(sql, myConnection);
                cmd.ExecuteNonQuery();
                myConnection.Close();
            }
            catch (Exception ex)
            {
                myConnection.Close();
                throw new Exception("Error deleting Roomtype \n", ex);
            }

            return true;
        }

        /// <summary>
        /// Removes all room types of one venue; false for a venue id of 0 or less, true otherwise,
        /// even if the venue had none.
        /// </summary>
        public static bool deleteAll(int pVenueID)
        {
            string sql;
            SqlCommand cmd;
            SqlConnection myConnection = SdlDB.newConnection();
            try
            {
                if (pVenueID <= 0) return false;
                sql = "DELETE FROM SdRoomTypes WHERE VenueID = " + pVenueID;
                myConnection.Open();
                cmd = new SqlCommand(sql, myConnection);
                cmd.ExecuteNonQuery();
                myConnection.Close();
            }
            catch (Exception ex)
            {
                myConnection.Close();
                throw new Exception("Error deleting SdRoomTypes \n", ex);
            }
            return true;
        }
		
        /// <summary>
        /// Every room type of the venue, without a name filter, in DisplaySequence then
        /// ProductTypeID order.
        /// </summary>
        public static SdlRoomType[] LoadAll(int venueID)
        {
            return loadRoomTypes(venueID, RoomFilter.All, "");
        }

        /// <summary>
        /// As the one-argument overload, but keeps only room types whose ProductTypeName equals
        /// pRoomType ignoring case; a null or empty pRoomType returns the whole venue.
        /// </summary>
        public static SdlRoomType[] LoadAll(int venueID, string pRoomType)
        {
            return loadRoomTypes(venueID, RoomFilter.All, pRoomType);
        }

        /// <summary>
        /// Builds one SdlRoomType per row of the venue and returns them as an array, empty when no
        /// row matches. Each object is filled through its property setters, not through load, so
        /// only one query runs for the whole list.
        /// </summary>
        private static SdlRoomType[] loadRoomTypes(int pVenueID, RoomFilter pFilter, string pRoomType)
        {
            SdlRoomType mRoomType = null;
            List<SdlRoomType> RoomTypes = new List<SdlRoomType>();
            string sql;
            SqlCommand cmd;
            SqlDataReader dr;
            SqlConnection myConnection = SdlDB.newConnection();
            try
            {
                sql = "SELECT RoomTypeID,ProductTypeID,VenueID,ProductTypeName,eResRoomCode,In1RoomCode,MaxPax,StaahRoomCode,ProductTypeDescription,AlwaysVisible,DisplayTime," +
                        "(CASE WHEN (Image1 IS NULL) THEN 0 ELSE 1 end) AS Image1Loaded," +
                        "(CASE WHEN (Image2 IS NULL) THEN 0 ELSE 1 end) AS Image2Loaded," +
                        "(CASE WHEN (Image3 IS NULL) THEN 0 ELSE 1 end) AS Image3Loaded," +
                        "(CASE WHEN (Image4 IS NULL) THEN 0 ELSE 1 end) AS Image4Loaded," +
                        "SiteMinderRoomCode,MaxPaxChild1,MaxPaxChild2,MaxPaxChild3,MaxPaxAdult,"+
                        "ShowCRS,ShowWebsite,ShowIntegrator,DisplaySequence,"+
                        "(SELECT COUNT(*) FROM SdRooms P WHERE P.ProductTypeID=SdRoomTypes.ProductTypeID AND P.VenueID = SdRoomTypes.VenueID),"+
                        "BookingComRoomCode,BookingComRate1Code,BookingComRate2Code,BookingComRate3Code "+
                        "FROM SdRoomTypes WHERE VenueID=" + pVenueID.ToString();
                // The same IsNullOrEmpty test guards both the SQL text and the parameter, so the
                // two stay in step.
                if (!string.IsNullOrEmpty(pRoomType))
                {
                    sql += " AND LOWER(ProductTypeName) = @RoomType";
                }
                // DisplaySequence sorts first, and ProductTypeID breaks ties, so types sharing one
                // sequence value still come back in a fixed order.
                sql += " ORDER BY DisplaySequence, ProductTypeID";
                myConnection.Open();
                cmd = new SqlCommand(sql, myConnection);
                if (!string.IsNullOrEmpty(pRoomType))
                {
                    // Both sides are lowered, e.g. pRoomType "Deluxe" becomes "deluxe" and matches
                    // a stored "DELUXE".
                    cmd.Parameters.Add("@RoomType", System.Data.SqlDbType.VarChar).Value = pRoomType.ToLower();
                }
                dr = cmd.ExecuteReader();
                // A new object per row, so the array entries share no state, ImagesLoaded
                // included.
                while (dr.Read())
                {
                    mRoomType = new SdlRoomType();
                    mRoomType.RoomTypeID = SdlDB.SQLGetId(dr, 0);
                    mRoomType.ProductTypeID = SdlDB.SQLGetId(dr, 1);
                    mRoomType.VenueID = SdlDB.SQLGetId(dr, 2);
                    mRoomType.ProductTypeName = dr.IsDBNull(3) ? "" : dr.GetString(3);
                    mRoomType.eResRoomCode = dr.IsDBNull(4) ? "" : dr.GetString(4);
                    mRoomType.In1RoomCode = dr.IsDBNull(5) ? "" : dr.GetString(5);
                    // The ordinals match the SELECT above and the layout used by load; here a NULL
                    // MaxPax becomes 2.
                    mRoomType.MaxPax = (!dr.IsDBNull(6) ? dr.GetInt16(6) : Int16.Parse("2"));
                    mRoomType.StaahRoomCode = dr.IsDBNull(7) ? "" : dr.GetString(7);
                    mRoomType.ProductTypeDescription = dr.IsDBNull(8) ? "" : dr.GetString(8);
                    mRoomType.AlwaysVisible = dr.IsDBNull(9) ? true : dr.GetBoolean(9);
                    mRoomType.DisplayTime = !dr.IsDBNull(10) ? dr.GetString(10) : "06:00";
                    mRoomType.ImagesLoaded = new List<int>();
                    if (dr.GetInt32(11)>0) mRoomType.ImagesLoaded.Add(1);
                    if (dr.GetInt32(12)>0) mRoomType.ImagesLoaded.Add(2);
                    if (dr.GetInt32(13)>0) mRoomType.ImagesLoaded.Add(3);
                    if (dr.GetInt32(14)>0) mRoomType.ImagesLoaded.Add(4);
                    mRoomType.SiteMinderRoomCode = dr.IsDBNull(15) ? "" : dr.GetString(15);
                    // In this method a NULL child or adult limit becomes 0, unlike load, which
                    // uses 2 for these columns.
                    mRoomType.MaxPaxChild1 = (!dr.IsDBNull(16) ? dr.GetInt16(16) : Int16.Parse("0"));
                    mRoomType.MaxPaxChild2 = (!dr.IsDBNull(17) ? dr.GetInt16(17) : Int16.Parse("0"));
                    mRoomType.MaxPaxChild3 = (!dr.IsDBNull(18) ? dr.GetInt16(18) : Int16.Parse("0"));
                    mRoomType.MaxPaxAdults = (!dr.IsDBNull(19) ? dr.GetInt16(19) : Int16.Parse("0"));
                    mRoomType.ShowCRS = dr.GetBoolean(20);
                    mRoomType.ShowWebsite = dr.GetBoolean(21);
                    mRoomType.ShowIntegrator = dr.GetBoolean(22);
                    // Read with GetInt32 and an IsDBNull check, whereas load reads the same column
                    // through SdlDB.SQLGetId.
                    mRoomType.DisplaySequence = (dr.IsDBNull(23) ? 0 : dr.GetInt32(23));
                    mRoomType.RoomCount = (dr.IsDBNull(24) ? 0 : dr.GetInt32(24));
                    mRoomType.BookingComRoomCode = dr.IsDBNull(25) ? "" : dr.GetString(25);
                    mRoomType.BookingComRate1Code = dr.IsDBNull(26) ? "" : dr.GetString(26);
                    mRoomType.BookingComRate2Code = dr.IsDBNull(27) ? "" : dr.GetString(27);
                    mRoomType.BookingComRate3Code = dr.IsDBNull(28) ? "" : dr.GetString(28);
                    // Objects are added in reader order, so the array keeps the ORDER BY sequence.
                    RoomTypes.Add(mRoomType);
                }
                dr.Close();
                myConnection.Close();

            }
            catch (Exception ex)
            {
                myConnection.Close();
                throw new Exception("SdlRoom : Error in Rooms table, could not load Rooms...", ex);
            }
            // The list is copied into a new array; the caller gets an empty array when no row
            // matched.
            return RoomTypes.ToArray();
        }

        /// <summary>
        /// Returns In1RoomCode for the product type and venue, or "" when no row matches or the
        /// column is NULL.
        /// </summary>
        public static string getIn1RoomCode(int productTypeID, int venueID)
        {
            string In1RoomCode = "";
            string sql;
            SqlCommand cmd;
            SqlDataReader dr;
            SqlConnection myConnection = SdlDB.newConnection();
            try
            {
                myConnection.Open();
                // Both ids go straight into the SQL text; only the first matching row is read.
                sql = "SELECT In1RoomCode FROM SdRoomTypes WHERE VenueID=" + venueID.ToString() + " AND ProductTypeID=" + productTypeID.ToString();
                cmd = new SqlCommand(sql, myConnection);
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    In1RoomCode = dr.IsDBNull(0) ? "" : dr.GetString(0);
                }
                dr.Close();
                myConnection.Close();

            }
            catch (Exception ex)
            {
                myConnection.Close();
                throw new Exception("SdlRoomTypes : Error in RoomTypes table, could not load RoomType details...", ex);
            }
            return In1RoomCode;
        }

        /// <summary>
        /// Same lookup as getIn1RoomCode for the eResRoomCode column, returning "" for no row or
        /// NULL.
        /// </summary>
        public static string geteResRoomCode(int productTypeID, int venueID)
        {
            string eResRoomCode = "";
            string sql;
            SqlCommand cmd;
            SqlDataReader dr;
            SqlConnection myConnection = SdlDB.newConnection();
            try
            {
                myConnection.Open();
                sql = "SELECT eResRoomCode FROM SdRoomTypes WHERE VenueID=" + venueID.ToString() + " AND ProductTypeID=" + productTypeID.ToString();
                cmd = new SqlCommand(sql, myConnection);
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    eResRoomCode = dr.IsDBNull(0) ? "" : dr.GetString(0);
                }
                dr.Close();
                myConnection.Close();

            }
            catch (Exception ex)
            {
                myConnection.Close();
                throw new Exception("SdlRoomTypes : Error in RoomTypes table, could not load RoomType details...", ex);
            }
            return eResRoomCode;
        }

        /// <summary>
        /// Same lookup for the SiteMinderRoomCode column, returning "" for no row or NULL.
        /// </summary>
        public static string getSiteMinderRoomCode(int productTypeID, int venueID)
        {
            string SiteMinderRoomCode = "";
            string sql;
            SqlCommand cmd;
            SqlDataReader dr;
            SqlConnection myConnection = SdlDB.newConnection();
            try
            {
                myConnection.Open();
                sql = "SELECT SiteMinderRoomCode FROM SdRoomTypes WHERE VenueID=" + venueID.ToString() + " AND ProductTypeID=" + productTypeID.ToString();
                cmd = new SqlCommand(sql, myConnection);
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    SiteMinderRoomCode = dr.IsDBNull(0) ? "" : dr.GetString(0);
                }
                dr.Close();
                myConnection.Close();

            }
            catch (Exception ex)
            {
                myConnection.Close();
                throw new Exception("SdlRoomTypes : Error in RoomTypes table, could not load RoomType details...", ex);
            }
            return SiteMinderRoomCode;
        }

        /// <summary>
        /// Reverse lookup: finds the ProductTypeID whose SiteMinderRoomCode equals the given code
        /// in this venue, or -1 when none does; with several matches the first row returned wins.
        /// </summary>
        public static int getSiteMinderProductTypeID(string siteMinderRoomCode, int venueID)
        {
            int productTypeID = -1;
            string sql;
            SqlCommand cmd;
            SqlDataReader dr;
            SqlConnection myConnection = SdlDB.newConnection();
            try
            {
                myConnection.Open();
                sql = "SELECT ProductTypeID FROM SdRoomTypes WHERE VenueID=" + venueID.ToString() + " AND SiteMinderRoomCode=@RoomCode";
                cmd = new SqlCommand(sql, myConnection);
                // A null code is sent as "", so it matches only rows holding an empty string,
                // never NULL columns.
                cmd.Parameters.Add("@RoomCode", System.Data.SqlDbType.VarChar).Value = siteMinderRoomCode ?? "";
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    productTypeID = SdlDB.SQLGetId(dr, 0);
                }
                dr.Close();
                myConnection.Close();

            }
            catch (Exception ex)
            {
                myConnection.Close();
                throw new Exception("SdlRoomTypes : Error in RoomTypes table, could not load RoomType details...", ex);
            }
            return productTypeID;
        }

        /// <summary>
        /// Reverse lookup on StaahRoomCode: the ProductTypeID for the code in this venue, -1 when
        /// there is none, with a null code searched as "".
        /// </summary>
        public static int GetStaahProductTypeID(string StaahRoomCode, int venueID)
        {
            int productTypeID = -1;
            string sql;
            SqlCommand cmd;
            SqlDataReader dr;
            SqlConnection myConnection = SdlDB.newConnection();
            try
            {
                myConnection.Open();
                sql = "SELECT ProductTypeID FROM SdRoomTypes WHERE VenueID=" + venueID.ToString() + " AND StaahRoomCode=@RoomCode";
                cmd = new SqlCommand(sql, myConnection);
                cmd.Parameters.Add("@RoomCode", System.Data.SqlDbType.VarChar).Value = StaahRoomCode ?? "";
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    productTypeID = SdlDB.SQLGetId(dr, 0);
                }
                dr.Close();
                myConnection.Close();

            }
            catch (Exception ex)
            {
                myConnection.Close();
                throw new Exception("SdlRoomTypes : Error in RoomTypes table, could not load RoomType details...", ex);
            }
            return productTypeID;
        }

        /// <summary>
        /// Takes a product id, not a product type id: the subquery finds the first SdRooms row for
        /// that product in the venue, and its ProductTypeID selects the room type whose
        /// StaahRoomCode is returned.
        /// </summary>
        public static string GetStaahRoomCode(int productID, int venueID)
        {
            string StaahRoomCode = "";
            string sql;
            SqlCommand cmd;
            SqlDataReader dr;
            SqlConnection myConnection = SdlDB.newConnection();
            try
            {
                myConnection.Open();
                // If no SdRooms row matches, the subquery yields NULL, the equality fails for
                // every row, and the method returns "".
                sql = "SELECT StaahRoomCode FROM SdRoomTypes WHERE VenueID=" + venueID.ToString() + " AND ProductTypeID = (SELECT TOP 1 R.ProductTypeID FROM SdRooms R WHERE R.VenueID=" + venueID.ToString() + " AND R.ProductID=" + productID.ToString() + ")";
                cmd = new SqlCommand(sql, myConnection);
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    StaahRoomCode = dr.IsDBNull(0) ? "" : dr.GetString(0);
                }
                dr.Close();
                myConnection.Close();

            }
            catch (Exception ex)
            {
                myConnection.Close();
                throw new Exception("SdlRoomTypes : Error in RoomTypes table, could not load RoomType details...", ex);
            }
            return StaahRoomCode;
        }

        /// <summary>
        /// Reverse lookup on In1RoomCode, returning the ProductTypeID or -1, with a null code
        /// searched as "".
        /// </summary>
        public static int getIn1ProductTypeID(string In1RoomCode, int venueID)
        {
            int productTypeID = -1;
            string sql;
            SqlCommand cmd;
            SqlDataReader dr;
            SqlConnection myConnection = SdlDB.newConnection();
            try
            {
                myConnection.Open();
                sql = "SELECT ProductTypeID FROM SdRoomTypes WHERE VenueID=" + venueID.ToString() + " AND In1RoomCode=@RoomCode";
                cmd = new SqlCommand(sql, myConnection);
                cmd.Parameters.Add("@RoomCode", System.Data.SqlDbType.VarChar).Value = In1RoomCode ?? "";
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    productTypeID = SdlDB.SQLGetId(dr, 0);
                }
                dr.Close();
                myConnection.Close();

            }
            catch (Exception ex)
            {
                myConnection.Close();
                throw new Exception("SdlRoomTypes : Error in RoomTypes table, could not load RoomType details...", ex);
            }
            return productTypeID;
        }

        /// <summary>
        /// Reverse lookup on eResRoomCode, returning the ProductTypeID or -1, with a null code
        /// searched as "".
        /// </summary>
        public static int geteResProductTypeID(string eResRoomCode, int venueID)
        {
            int productTypeID = -1;
            string sql;
            SqlCommand cmd;
            SqlDataReader dr;
            SqlConnection myConnection = SdlDB.newConnection();
            try
            {
                myConnection.Open();
                sql = "SELECT ProductTypeID FROM SdRoomTypes WHERE VenueID=" + venueID.ToString() + " AND eResRoomCode=@RoomCode";
                cmd = new SqlCommand(sql, myConnection);
                cmd.Parameters.Add("@RoomCode", System.Data.SqlDbType.VarChar).Value = eResRoomCode ?? "";
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    productTypeID = SdlDB.SQLGetId(dr, 0);
                }
                dr.Close();
                myConnection.Close();

            }
            catch (Exception ex)
            {
                myConnection.Close();
                throw new Exception("SdlRoomTypes : Error in RoomTypes table, could not load RoomType details...", ex);
            }
            return productTypeID;
        }

        /// <summary>
        /// Writes the BookingCom room code and three rate codes together for one product type and
        /// venue. Returns false only for a product type id of 0 or less and true after any run that
        /// does not throw, matched or not.
        /// </summary>
        public static bool setBookingComRoomCodes(int pVenueID, int pProductTypeID, string pBookingComRoomCode,string pBookingComRate1Code,string pBookingComRate2Code,string pBookingComRate3Code)
        {
            string sql;
            SqlCommand cmd;
            SqlConnection myConnection = SdlDB.newConnection();
            try
            {
                if (pProductTypeID <= 0) return false;
                // All four columns are set in one statement, so passing "" for a rate code
                // overwrites any stored value rather than leaving it alone.
                sql = "UPDATE SdRoomTypes SET BookingComRoomCode=@BookingComRoomCode, BookingComRate1Code=@BookingComRate1Code, BookingComRate2Code=@BookingComRate2Code, BookingComRate3Code=@BookingComRate3Code "+
                        "WHERE ProductTypeID=@ProductTypeID AND VenueID=@VenueID";
                myConnection.Open();
                cmd = new SqlCommand(sql, myConnection);
                cmd.Parameters.Add("@BookingComRoomCode", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar(pBookingComRoomCode, false);
                cmd.Parameters.Add("@BookingComRate1Code", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar(pBookingComRate1Code, false);
                cmd.Parameters.Add("@BookingComRate2Code", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar(pBookingComRate2Code, false);
                cmd.Parameters.Add("@BookingComRate3Code", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar(pBookingComRate3Code, false);
                cmd.Parameters.Add("@ProductTypeID", System.Data.SqlDbType.Int).Value = SdlDB.SQLSetIdParm(pProductTypeID);
                cmd.Parameters.Add("@VenueID", System.Data.SqlDbType.Int).Value = SdlDB.SQLSetIdParm(pVenueID);
                cmd.ExecuteNonQuery();
                myConnection.Close();
            }
            catch (Exception ex)
            {
                myConnection.Close();
                throw new Exception("Error saving SdlRoom", ex);
            }
            return true;
        }

        /// <summary>
        /// Summarises a venue's room types as RoomType values with name, MaxPax, room count and
        /// description. Returns an empty list when the venue has none.
        /// </summary>
        public static List<RoomType> GetProductTypes(int pVenueID)
        {
            List<RoomType> sdrTypes = new List<RoomType>();
            RoomType RoomType;
            SqlConnection myConnection = SdlDB.newConnection();
            // The GROUP BY merges rows that agree on ProductTypeID, name, MaxPax and description,
            // and the correlated subquery counts SdRooms rows per ProductTypeID for the same
            // venue.
            string sql = "SELECT ProductTypeName, MaxPax, (SELECT COUNT(*) FROM SdRooms P WHERE P.ProductTypeID=SdRoomTypes.ProductTypeID AND P.VenueID = @VenueID), ProductTypeDescription FROM SdRoomTypes "+
                            "WHERE VenueID=@VenueID GROUP BY ProductTypeID, ProductTypeName, MaxPax, ProductTypeDescription";
            SqlCommand cmd = new SqlCommand(sql, myConnection);
            try
            {
                myConnection.Open();
                // The venue id is added as a plain int here rather than through SdlDB.SQLSetIdParm
                // as the other methods do.
                cmd.Parameters.Add("@VenueID", System.Data.SqlDbType.Int).Value = pVenueID;

                SqlDataReader dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    // The struct local has no initializer, so C# requires all four fields to be
                    // assigned before the Add; a field added to RoomType must also be assigned
                    // here.
                    RoomType.Name = SdlDB.SQLGetString(dr, 0);
                    // MaxPax is read as a 16-bit value with 0 for NULL, unlike load, which gives
                    // 2.
                    RoomType.MaxPax = (!dr.IsDBNull(1) ? dr.GetInt16(1) : 0);
                    RoomType.RoomCount = (dr.IsDBNull(2) ? 0 : dr.GetInt32(2));
                    RoomType.WebDescription = (dr.IsDBNull(3) ? "" : dr.GetString(3));
                    // RoomType is a struct, so Add stores a copy, and reusing the same local on
                    // the next row does not change entries already in the list.
                    sdrTypes.Add(RoomType);
                }
                dr.Close();
                myConnection.Close();
            }
            catch (Exception ex)
            {
                // The wrapping Exception keeps the database error as its inner exception.
                throw new Exception("SdlRoom : Error in Rooms table, could not load Product typeID...", ex);
            }

            return sdrTypes;
        }

        /// <summary>
        /// Returns the room code that the given sync type uses for the room type a product belongs
        /// to, found through the product's SdRooms row. Rows where that code is NULL or exactly "?"
        /// count as not found, so the result is then "".
        /// </summary>
        public static string GetRoomCode(int productID, int venueID, SdlReservation.SyncType pSyncType)
        {
            string RoomCode = "";
            string sql;
            SqlCommand cmd;
            SqlDataReader dr;
            SqlConnection myConnection = SdlDB.newConnection();
            try
            {
                sql = "SELECT ";
                // The sync type picks which column is selected; the second switch below must name
                // the same column.
                switch (pSyncType)
                {
                    case SdlReservation.SyncType.In1: sql += "In1RoomCode"; break;
                    case SdlReservation.SyncType.eRes: sql += "eResRoomCode"; break;
                    case SdlReservation.SyncType.Staah: sql += "StaahRoomCode"; break;
                    case SdlReservation.SyncType.SiteMinder: sql += "SiteMinderRoomCode"; break;
                    case SdlReservation.SyncType.BookingCom: sql += "BookingComRoomCode"; break;
                }
                // The product is mapped to its room type by the first SdRooms row with this
                // ProductID and venue.
                sql += " FROM SdRoomTypes WHERE VenueID=" + venueID.ToString() + " AND ProductTypeID = (SELECT TOP 1 R.ProductTypeID FROM SdRooms R WHERE R.VenueID=" + venueID.ToString() + " AND R.ProductID=" + productID.ToString() + ")";
                // With SyncType.Staah the full text ends up as SELECT StaahRoomCode FROM
                // SdRoomTypes WHERE VenueID=... AND ProductTypeID=(...) AND StaahRoomCode IS NOT
                // NULL AND StaahRoomCode<>'?'.
                switch (pSyncType)
                {
                    case SdlReservation.SyncType.In1: sql += " AND In1RoomCode IS NOT NULL AND In1RoomCode<>'?'"; break;
                    case SdlReservation.SyncType.eRes: sql += " AND eResRoomCode IS NOT NULL AND eResRoomCode<>'?'"; break;
                    case SdlReservation.SyncType.Staah: sql += " AND StaahRoomCode IS NOT NULL AND StaahRoomCode<>'?'"; break;
                    case SdlReservation.SyncType.SiteMinder: sql += " AND SiteMinderRoomCode IS NOT NULL AND SiteMinderRoomCode<>'?'"; break;
                    case SdlReservation.SyncType.BookingCom: sql += " AND BookingComRoomCode IS NOT NULL AND BookingComRoomCode<>'?'"; break;
                }
                myConnection.Open();
                cmd = new SqlCommand(sql, myConnection);
                dr = cmd.ExecuteReader();
                // Only the first row is read; after the filter above, a NULL value cannot reach
                // this point, but the IsDBNull check keeps the "" fallback.
                if (dr.Read())
                {
                    RoomCode = dr.IsDBNull(0) ? "" : dr.GetString(0);
                }
                dr.Close();
                myConnection.Close();

            }
            catch (Exception ex)
            {
                myConnection.Close();
                throw new Exception("SdlRoom : Error in Rooms table, could not load Room details...", ex);
            }
            return RoomCode;
        }

        /// <summary>
        /// Returns the four BookingCom codes of the room type a product belongs to. If the product
        /// or room type is not found, all four stay "".
        /// </summary>
        public static BookingCom GetBookingComRoomInfo(int productID, int venueID)
        {
            BookingCom RoomCode;
            // Every field starts as "", so the Replace calls below never run on null even when no
            // row is read.
            RoomCode = new BookingCom();
            RoomCode.RoomCode = "";
            RoomCode.Rate1Code = "";
            RoomCode.Rate2Code = "";
            RoomCode.Rate3Code = "";
            string sql;
            SqlCommand cmd;
            SqlDataReader dr;
            SqlConnection myConnection = SdlDB.newConnection();
            try
            {
                sql = "SELECT BookingComRoomCode, BookingComRate1Code, BookingComRate2Code, BookingComRate3Code FROM SdRoomTypes WHERE VenueID=" +
                    venueID.ToString() + " AND ProductTypeID = (SELECT TOP 1 R.ProductTypeID FROM SdRooms R WHERE R.VenueID=" + venueID.ToString() + " AND R.ProductID=" + productID.ToString() + ")";
                myConnection.Open();
                cmd = new SqlCommand(sql, myConnection);
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    RoomCode.RoomCode = dr.IsDBNull(0) ? "" : dr.GetString(0);
                    RoomCode.Rate1Code = dr.IsDBNull(1) ? "" : dr.GetString(1);
                    RoomCode.Rate2Code = dr.IsDBNull(2) ? "" : dr.GetString(2);
                    RoomCode.Rate3Code = dr.IsDBNull(3) ? "" : dr.GetString(3);
                }
                dr.Close();
                myConnection.Close();
                // Question marks are stripped from the three rate codes only, e.g. "?" becomes ""
                // and "R1?" becomes "R1"; RoomCode is returned as stored.
                RoomCode.Rate1Code = RoomCode.Rate1Code.Replace("?","");
                RoomCode.Rate2Code = RoomCode.Rate2Code.Replace("?", "");
                RoomCode.Rate3Code = RoomCode.Rate3Code.Replace("?", "");
            }
            catch (Exception ex)
            {
                myConnection.Close();
                throw new Exception("SdlRoom : Error in Rooms table, could not load Room details...", ex);
            }
            return RoomCode;
        }

        /// <summary>
        /// Reverse lookup for any sync type: finds the ProductTypeID whose code in the chosen
        /// column equals pRoomCode in this venue, or -1 when none does.
        /// </summary>
        public static int GetProductTypeID(string pRoomCode, int venueID, SdlReservation.SyncType pSyncType)
        {
            int productTypeID = -1;
            string sql;
            SqlCommand cmd;
            SqlDataReader dr;
            SqlConnection myConnection = SdlDB.newConnection();
            try
            {
                sql = "SELECT ProductTypeID FROM SdRoomTypes WHERE VenueID=" + venueID.ToString() + " AND ";
                switch (pSyncType)
                {
                    case SdlReservation.SyncType.In1: sql += "In1RoomCode"; break;
                    case SdlReservation.SyncType.eRes: sql += "eResRoomCode"; break;
                    case SdlReservation.SyncType.Staah: sql += "StaahRoomCode"; break;
                    case SdlReservation.SyncType.SiteMinder: sql += "SiteMinderRoomCode"; break;
                    case SdlReservation.SyncType.BookingCom: sql += "BookingComRoomCode"; break;
                }
                // The code is sent as a parameter, with null turned into "", so NULL columns never
                // match.
                sql += "=@RoomCode";
                myConnection.Open();
                cmd = new SqlCommand(sql, myConnection);
                cmd.Parameters.Add("@RoomCode", System.Data.SqlDbType.VarChar).Value = pRoomCode ?? "";
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    productTypeID = SdlDB.SQLGetId(dr, 0);
                }
                dr.Close();
                myConnection.Close();

            }
            catch (Exception ex)
            {
                myConnection.Close();
                throw new Exception("SdlRoomType : Error in Room Types table, could not load Room Type details...", ex);
            }
            return productTypeID;
        }

        /// <summary>
        /// Returns the ProductTypeName of the room type a product belongs to, found through the
        /// first SdRooms row for that product, or "" when no room or room type matches.
        /// </summary>
        public static string getProductTypeName(int productID, int venueID)
        {
            string ProductTypeName = "";
            string sql;
            SqlCommand cmd;
            SqlDataReader dr;
            SqlConnection myConnection = SdlDB.newConnection();
            try
            {
                myConnection.Open();
                sql = "SELECT ProductTypeName FROM SdRoomTypes WHERE VenueID=" + venueID.ToString() + " AND ProductTypeID = (SELECT TOP 1 R.ProductTypeID FROM SdRooms R WHERE R.VenueID=" + venueID.ToString() + " AND R.ProductID=" + productID.ToString() + ")";
                cmd = new SqlCommand(sql, myConnection);
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    ProductTypeName = dr.IsDBNull(0) ? "" : dr.GetString(0);
                }
                dr.Close();
                myConnection.Close();
            }
            catch (Exception ex)
            {
                myConnection.Close();
                throw new Exception("SdlRoomType : Error in Room Types table, could not load Room Type details...", ex);
            }
            return ProductTypeName;

        }
    }
}
