/*
 * Maps rows of the SdRooms table to room objects, one per product at a venue, each with display
 * flags and a sort order. Instance `load`/`save` work on one row. `save` resolves its ID by first
 * looking for an existing row with the same product, type and venue. Static helpers delete rooms,
 * list a venue's rooms, and look up products by type or free rooms by reservation counts.
 * `UpdateRooms` tops a venue up to a target room count, finding or creating a room type first and
 * saving each new room through `save`. Every method opens its own connection from
 * `SdlDB.newConnection` and closes it on the normal path and in its error handler.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;


namespace LANREVO
{
    [Serializable]
    public class SdlRoom
    {

        
        public enum RoomFilter
        {
            All = 0,
            CRS = 1,
            Website = 2,
            Integrator = 3,
        }

        #region Properties

        /// <summary>
        /// -1 means not stored; `save` treats any value of zero or below as new.
        /// </summary>
        private int mRoomID = -1;
        private int mProductID = -1;
        private int mProductTypeID = -1;
        private int mDispSequence = 0;
        private int mVenueID = -1;
        private string mProductName = "";
        private bool mShowCRS = true;
        private bool mShowWebsite = true;
        private bool mShowIntegrator = true;
        private string mDescription = "";
      
        public string Description
        {
            get { return mDescription; }
            set { mDescription = value; }
        }
     
        public bool ShowCRS
        {
            get { return mShowCRS; }
            set { mShowCRS = value; }
        }
        public bool ShowWebsite
        {
            get { return mShowWebsite; }
            set { mShowWebsite = value; }
        }
        public bool ShowIntegrator
        {
            get { return mShowIntegrator; }
            set { mShowIntegrator = value; }
        }

        public int RoomID
        {
            get { return mRoomID; }
            set { mRoomID = value; }
        }
      
        public int ProductID
        {
            get { return mProductID; }
            set { mProductID = value; }
        }

        public int ProductTypeID
        {
            get { return mProductTypeID; }
            set { mProductTypeID = value; }
        }

        public int DispSequence
        {
            get { return mDispSequence; }
            set { mDispSequence = value; }
        }
   
        public int VenueID
        {
            get { return mVenueID; }
            set { mVenueID = value; }
        }
       
        public string ProductName
        {
            get { return mProductName; }
            set { mProductName = value; }
        }

        #endregion Properties

        #region constructor
        public SdlRoom()
        {
            initNew();

        }

        /// <summary>
        /// Shared by the constructor and `load`, so an object that fails to load carries these
        /// defaults instead of stale values.
        /// </summary>
        private void initNew()
        {
            mRoomID = -1;
            mProductID = -1;
            mProductTypeID = -1;
            mDispSequence = 0;
            mVenueID = -1;
            mProductName = "";
            mShowCRS = true;
            mShowWebsite = true;
            mShowIntegrator = true;
            mDescription = "";
        }

        #endregion

        #region table functions
        /// <summary>
        /// Because the fields are reset first, a false result, whether from an ID of zero or below
        /// or from no matching row, leaves a blank room with `RoomID` -1.
        /// </summary>
        public bool load(int roomID)
        {
            initNew();

            if (roomID <= 0) return false;
            bool retval = false;
            string lSQL;
            SqlCommand lCmd;
            SqlDataReader lReader;


            SqlConnection lConnection = SdlDB.newConnection();

            try
            {
                lSQL = "SELECT RoomID,ProductID,ProductTypeID,DispSequence,VenueID,ProductName,ShowCRS,ShowWebsite,ShowIntegrator,Description";
                lSQL += " FROM SdRooms ";
                lSQL += " WHERE RoomID=" + roomID.ToString();

                lCmd = new SqlCommand(lSQL, lConnection);
                lConnection.Open();
                lReader = lCmd.ExecuteReader();
                if (lReader.Read())
                {

                    retval = true;
                    this.mRoomID = SdlDB.SQLGetId(lReader, 0);
                    this.mProductID = SdlDB.SQLGetId(lReader, 1);
                    this.mProductTypeID = SdlDB.SQLGetId(lReader, 2);
                    this.mDispSequence = SdlDB.SQLGetId(lReader, 3);
                    this.mVenueID = SdlDB.SQLGetId(lReader, 4);
                    this.mProductName = (lReader.IsDBNull(5) ? "" : lReader.GetString(5));
                    // Unlike the text columns, the three flag columns get no NULL check, so a NULL
                    // there surfaces as the wrapped exception below.
                    this.mShowCRS = lReader.GetBoolean(6);
                    this.mShowWebsite = lReader.GetBoolean(7);
                    this.mShowIntegrator = lReader.GetBoolean(8);
                    this.mDescription = (lReader.IsDBNull(9) ? "" : lReader.GetString(9));
                    
                }
                
                
                lReader.Close();
                lConnection.Close();


            }
            catch (Exception e)
            {
                lConnection.Close();
                throw (new Exception("SdlRoom : Error in Rooms table, could not load Room (" + roomID.ToString() + ")'s details...", e));

            }
            return retval;

        }
        
       
        /// <summary>
        /// Resolves the ID before writing. With no ID, it reuses the `RoomID` of any row with the
        /// same `ProductID`, `ProductTypeID` and `VenueID`, so saving a new object that matches an
        /// existing row updates that row. With an ID that has no row, it inserts under a newly
        /// generated ID. Example: `RoomID` 42 absent from the table ends up inserted under the next
        /// sequence value, not 42.
        /// </summary>
        public bool save()
        {
            string SQL;
            SqlCommand lCmd;
            SqlConnection lConnection = SdlDB.newConnection();
            try
            {
                if (mRoomID <= 0)
                {
                    mRoomID = getRoomID();
                }
                else
                {
                    if (SdlDB.countRows("SdRooms", " WHERE RoomID=" + mRoomID, SdlDB.newConnection()) <= 0)
                        mRoomID = -1;
                }
                if (mRoomID <= 0)
                {
                    // Reached for new rooms, and for ids that `getRoomID` or the existence check
                    // could not place; a negative sequence value aborts before anything is
                    // written.
                    mRoomID = SdlDB.getNextValue(lConnection, "RoomID", "SdRooms");
                    if (mRoomID < 0)
                    {
                        throw (new Exception("SdlRoom : Error: Rooms Sequence returned -1"));

                    }
                    // Both statements bind the same ten parameters, so the parameter block below
                    // serves the INSERT and the UPDATE alike.
                    SQL = "INSERT INTO SdRooms (ProductID,ProductTypeID,DispSequence,VenueID,ProductName,ShowCRS,ShowWebsite,ShowIntegrator,Description,RoomID )VALUES (@ProductID,@ProductTypeID,@DispSequence,@VenueID,@ProductName,@ShowCRS,@ShowWebsite,@ShowIntegrator,@Description,@RoomID)";
                }
                else
                {
                    SQL = "UPDATE SdRooms SET ProductID=@ProductID,ProductTypeID=@ProductTypeID,DispSequence=@DispSequence,VenueID=@VenueID,ProductName=@ProductName,ShowCRS=@ShowCRS,ShowWebsite=@ShowWebsite,ShowIntegrator=@ShowIntegrator,Description=@Description WHERE RoomID=@RoomID";
                }

                lConnection.Open();
                lCmd = new SqlCommand(SQL, lConnection);

                lCmd.Parameters.Add("@ProductID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mProductID);
                lCmd.Parameters.Add("@ProductTypeID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mProductTypeID);
                lCmd.Parameters.Add("@DispSequence", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mDispSequence);
                lCmd.Parameters.Add("@VenueID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mVenueID);
                lCmd.Parameters.Add("@ProductName", SqlDbType.VarChar).Value = SdlDB.setStringPar(mProductName, false);
                lCmd.Parameters.Add("@ShowCRS", SqlDbType.Bit).Value = mShowCRS;
                lCmd.Parameters.Add("@ShowWebsite", SqlDbType.Bit).Value = mShowWebsite;
                lCmd.Parameters.Add("@ShowIntegrator", SqlDbType.Bit).Value = mShowIntegrator;
                lCmd.Parameters.Add("@Description", SqlDbType.VarChar).Value = SdlDB.setStringPar(mDescription, false);
                // For an UPDATE this is the WHERE key; for an INSERT it is the freshly assigned
                // ID.
                lCmd.Parameters.Add("@RoomID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mRoomID);

                lCmd.ExecuteNonQuery();

                lConnection.Close();
            }
            catch (Exception e)
            {
                lConnection.Close();
                
                // The message shows the ID as it stood at failure, which may already be the newly
                // generated one; the field is not rolled back.
                throw (new Exception("Error saving SdlRoom ID " + mRoomID.ToString() + "",  e));
            }
            
            
            return true;
        }

        /// <summary>
        /// Returns the `RoomID` of the first row matching this object's product, product type and
        /// venue, or -1 when none matches.
        /// </summary>
        private int getRoomID()
        {
            int retval = -1;
            string lSQL;
            SqlCommand lCmd;
            SqlDataReader lReader;


            SqlConnection lConnection = SdlDB.newConnection();
            

            try
            {
                lConnection.Open();
                lSQL = "SELECT RoomID FROM SdRooms WHERE ProductID=" + mProductID + " AND ProductTypeID=" + mProductTypeID + " AND VenueID=" + mVenueID;
                lCmd = new SqlCommand(lSQL, lConnection);
                lReader = lCmd.ExecuteReader();
                if (lReader.Read())
                {
                    retval = SdlDB.SQLGetId(lReader, 0);
                }
                lReader.Close();
                lConnection.Close();


            }
            catch (Exception e)
            {
                lConnection.Close();
                throw (new Exception("SdlRooms : Error in Rooms table, could not load Room (" + mRoomID.ToString() + ")'s details...", e));

            }
            return retval;

        }
        
        #endregion

        #region deletion functions
        /// <summary>
        /// Returns false without querying unless both ids are positive; the venue condition keeps a
        /// room ID from deleting a row belonging to another venue.
        /// </summary>
        public static bool delete(int pRoomID,int pVenueID)
        {
            string SQL;
            SqlCommand lCmd;
            SqlConnection lConnection = SdlDB.newConnection();
            try
            {
                if (pRoomID <= 0 || pVenueID <= 0) return (false);
                SQL = "DELETE FROM SdRooms WHERE RoomID = " + pRoomID + " AND VenueID = " + pVenueID;
                lConnection.Open();
                lCmd = new SqlCommand(SQL, lConnection);
                lCmd.ExecuteNonQuery();
                lConnection.Close();

            }
            catch (Exception e)
            {
                lConnection.Close();
                throw (new Exception("Error deleting Room \n", e));
            }

            return (true);
        }

        /// <summary>
        /// Removes every room of the venue in one statement; a venue ID of zero or below returns
        /// false.
        /// </summary>
        public static bool deletaAll(int pVenueID)
        {
            string SQL;
            SqlCommand lCmd;
            SqlConnection lConnection = SdlDB.newConnection();

            try
            {
                if (pVenueID <= 0) return (false);

                SQL = "DELETE FROM SdRooms WHERE VenueID = " + pVenueID;
                lConnection.Open();
                lCmd = new SqlCommand(SQL, lConnection);
                lCmd.ExecuteNonQuery();
                lConnection.Close();


            }
            catch (Exception e)
            {
                lConnection.Close();
                throw (new Exception("Error deleting Rooms \n", e));
            }

            return (true);
        }
        #endregion

        #region static

        /// <summary>
        /// Returns an empty array, not null, when the venue has no rooms.
        /// </summary>
        public static SdlRoom[] loadAll(int venueID)
        {
            return loadRooms(venueID, RoomFilter.All);
        }

        private static SdlRoom[] loadRooms(int pVenueID ,RoomFilter pFilter)
        {
            SdlRoom tRoom = null;
            List<SdlRoom> lRooms = new List<SdlRoom>();
            
            string lSQL;
            SqlCommand lCmd;
            SqlDataReader lReader;


            SqlConnection lConnection = SdlDB.newConnection();



            try
            {
               lSQL = "SELECT RoomID,ProductID,ProductTypeID,DispSequence,VenueID,ProductName,ShowCRS,ShowWebsite,ShowIntegrator,Description";
                lSQL += " FROM SdRooms WHERE VenueID=" + pVenueID.ToString();
                // This ordering also fixes the index positions that `getFirstAvailRoom` relies on.
                lSQL += " ORDER BY DispSequence,ProductTypeID,ProductName";

                lConnection.Open();

                lCmd = new SqlCommand(lSQL, lConnection);
                lReader = lCmd.ExecuteReader();
                while (lReader.Read())
                {
                    tRoom = new SdlRoom();
                    tRoom.RoomID = SdlDB.SQLGetId(lReader, 0);
                    tRoom.ProductID = SdlDB.SQLGetId(lReader, 1);
                    tRoom.ProductTypeID = SdlDB.SQLGetId(lReader, 2);
                    tRoom.DispSequence = SdlDB.SQLGetId(lReader, 3);
                    tRoom.VenueID = SdlDB.SQLGetId(lReader, 4);
                    tRoom.ProductName = (lReader.IsDBNull(5) ? "" : lReader.GetString(5));
                    tRoom.ShowCRS = lReader.GetBoolean(6);
                    tRoom.ShowWebsite = lReader.GetBoolean(7);
                    tRoom.ShowIntegrator = lReader.GetBoolean(8);
                    tRoom.Description = (lReader.IsDBNull(9) ? "" : lReader.GetString(9));
                    lRooms.Add(tRoom);
                   
                }
                lReader.Close();
                lConnection.Close();

            }
            catch (Exception e)
            {
                lConnection.Close();
                throw (new Exception("SdlRoom : Error in Rooms table, could not load Rooms...", e));

            }

            return lRooms.ToArray();


        }

        
       

        /// <summary>
        /// Grows the array by one and appends the value through the ref parameter; the caller's old
        /// array is left as it was. Example: [4,7] with 9 becomes a new [4,7,9]; null becomes [9].
        /// </summary>
        public static void addProductIDToArray(int pProductID, ref int[] pRoomIDs)
        {
            int[] tRoomIDs = null;

            if (pRoomIDs == null)
            {
                pRoomIDs = new int[1];
                pRoomIDs[0] = pProductID;
            }
            else
            {

                tRoomIDs = new int[pRoomIDs.Length + 1];

                for (int i = 0; i < pRoomIDs.Length; i++)
                {
                    tRoomIDs[i] = pRoomIDs[i];
                }

                tRoomIDs[pRoomIDs.Length] = pProductID;

            }
            if (tRoomIDs != null) pRoomIDs = tRoomIDs;
        }
        
        /// <summary>
        /// Reads the i-th reservation count as belonging to the i-th room in `loadAll` order. It
        /// returns the `ProductID` of the first room with zero reservations and the requested type,
        /// else -1. Example: counts [2,0,0], room types [1,2,1], type 1 requested: index 1 is free
        /// but of type 2, so index 2's `ProductID` is returned.
        /// </summary>
        public static int getFirstAvailRoom(int pProductTypeID, DateTime  pArrival, DateTime  pDeparture, int venueID)
        {
            int retval = -1;
            int[] lROOMCNT;
            SdlRoom[] lRooms = loadAll(venueID);


            if ((lROOMCNT = SdlReservation.countReservationsOnAllProducts(pArrival, pDeparture, venueID)) != null)
            {

                if (lROOMCNT != null)
                {
                    for (int i = 0; i < lROOMCNT.Length; i++)
                    {
                        if (lROOMCNT[i] == 0)
                        {
                          
                            if (pProductTypeID == lRooms[i].ProductTypeID)
                            {
                                retval = lRooms[i].ProductID;
                                break;
                            }
                        }
                    }

                }

            }
            return retval;

        }

        /// <summary>
        /// Only `ProductID` is filled; every other field keeps its `initNew` default. Returns null
        /// rather than an empty array when the venue has no rooms.
        /// </summary>
        public static SdlRoom[] getProductID(int venueID) 
        {
            SdlRoom[] retval = null;
            List<SdlRoom> lRooms = new List<SdlRoom>();
            
            string SQL = "SELECT ProductID FROM SdRooms WHERE VenueID=" + venueID;
            SqlConnection myConnection = SdlDB.newConnection();
            SqlCommand myCommand = new SqlCommand(SQL, myConnection);
            myCommand.CommandType = CommandType.Text;

            try
            {
                myConnection.Open();

                SqlDataReader myReader = myCommand.ExecuteReader();

                while (myReader.Read())
                {
                    SdlRoom tRoom = new SdlRoom();
                    tRoom.ProductID = myReader.GetInt32(0);
                    lRooms.Add(tRoom);
                }

                myReader.Close();
                myConnection.Close();

                if (lRooms.Count > 0) retval = lRooms.ToArray();



            }
            catch (Exception e)
            {
                myConnection.Close();
                throw (new Exception("SdlRoom : Error in Rooms table, could not load ProductID...", e));

            }


            return retval;
        }
           
        /// <summary>
        /// Picks the first room of the given type in `loadAll` order (`DispSequence`,
        /// `ProductTypeID`, `ProductName`), or -1 when the venue has none of that type.
        /// </summary>
        public static int getProductID(int pProductTypeID,int venueID)
        {
            int retval = -1;
            SdlRoom[] lRooms;
            lRooms = SdlRoom.loadAll(venueID);
            if (lRooms != null)
            {
                for (int i = 0; i < lRooms.Length; i++)
                {
                    if (pProductTypeID == lRooms[i].ProductTypeID)
                    {
                        retval = lRooms[i].ProductID;
                        break;

                    }
                }
            }


            return retval ;
        }
   
        /// <summary>
        /// Returns -1 both when no row matches and when the stored type is NULL; with several
        /// matches, the first row read wins.
        /// </summary>
        public static int GetProductTypeID(int pProductID, int pVenueID)
        {
            int retval = -1;
            SqlConnection lConnection = SdlDB.newConnection();
  
            string lSQL = "Select ProductTypeID From SdRooms Where ProductID=@ProductID AND VenueID=@VenueID";
            SqlCommand lQuery = new SqlCommand(lSQL, lConnection);
            try
            {
                lConnection.Open();

                lQuery.Parameters.Add("@ProductID", SqlDbType.Int).Value = pProductID;
                lQuery.Parameters.Add("@VenueID", SqlDbType.Int).Value = pVenueID;
                SqlDataReader lReader = lQuery.ExecuteReader();
                if (lReader.Read())
                {
                    retval = (lReader.IsDBNull(0) ? -1 : lReader.GetInt32(0));

                }

                lReader.Close();
                lConnection.Close();

                return retval;
            }
            catch (Exception e)
            {
                throw (new Exception("SdlRoom : Error in Rooms table, could not load Product typeID...", e));

            }

        }

        /// <summary>
        /// Only ever adds rooms: if the venue already has `pRooms` or more, it returns true without
        /// changes. Example: 3 existing and a target of 5 inserts 2 rooms. Each new room uses the
        /// venue's first room type, or a newly created "Accommodation" type when the venue has
        /// none. It returns false if no usable type results, before any room is inserted.
        /// </summary>
        public static bool UpdateRooms(int pVenueID, int pRooms)
        {
            if (pVenueID <= 0 || pRooms <= 0) return false;

            SqlConnection lConnection = SdlDB.newConnection();
            // The count is taken with `lConnection`, which is later opened and closed for the type
            // lookup and then passed to the ID generator.
            int tRooms = SdlDB.countRows("SdRooms", "WHERE VenueID=" + pVenueID, lConnection); 
            if (tRooms < pRooms)
            {//then we need to create more rooms...

                int roomsToInsert = pRooms - tRooms;

                SdlRoom tRoom;
                string lSQL;
                SqlCommand lCmd;
                SqlDataReader lReader;
                int tProductTypeID = -1;

                try
                {

                    lConnection.Open();
                    lSQL = "SELECT TOP 1 RoomTypeID FROM SdRoomTypes WHERE VenueID=" + pVenueID;
                    lCmd = new SqlCommand(lSQL, lConnection);
                    
                    lReader = lCmd.ExecuteReader();
                    if (lReader.Read())
                    {
                        tProductTypeID = SdlDB.SQLGetId(lReader, 0);
                    }
                    lReader.Close();
                    lConnection.Close();

                    SdlRoomType tRoomType = new SdlRoomType();
                    if (tProductTypeID <= 0)
                    {//Create new Accommodation Room Type

                        tRoomType.VenueID = pVenueID;
                        tRoomType.ProductTypeName = "Accommodation";
                        tRoomType.ProductTypeDescription = "Accommodation";
                        tRoomType.save();
                    }
                    else
                        tRoomType.load(tProductTypeID);

                    if (tRoomType.ProductTypeID <= 0) return false; //could not load nor createRommType

                    

                    for (int i = 0; i < roomsToInsert; i++)
                    {
                        tRoom = new SdlRoom();
                        tRoom.VenueID = pVenueID;
                        // Each room's `ProductID` comes from a venue-scoped sequence and must be
                        // positive, or the whole top-up aborts; rooms already saved in this loop
                        // stay saved.
                        tRoom.ProductID = SdlDB.getNextValue(lConnection, "ProductID", "SdRooms", pVenueID);
                        if (tRoom.ProductID <= 0)
                        {
                            throw (new Exception("SdlRoom : Error: Rooms Sequence returned -1"));

                        }
                        // The new room is named after its own product number, e.g. `ProductID` 12
                        // becomes "12".
                        tRoom.mProductName = tRoom.mProductID.ToString(); 
                        tRoom.mProductTypeID = tRoomType.ProductTypeID;
                        // `RoomID` is still -1 here, so `save` runs its product/type/venue lookup
                        // and then inserts.
                        tRoom.save();

                    }

                    // The room type counts are refreshed once, after all inserts have finished.
                    SdlRoomType.UpdateRoomTypesCount(pVenueID); // update room types count

                }
                catch (Exception e)
                {
                    lConnection.Close();
                    throw (new Exception("Error updating rooms SdlRooms venueID " + pVenueID.ToString(), e));
                }
            }

            return true;
        }

        #endregion

    }

}
