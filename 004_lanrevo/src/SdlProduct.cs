/*
 * Maps rows of the SdProducts and SdExtraProducts tables to in-memory objects and writes them
 * back, using ADO.NET commands on connections from SdlDB.newConnection. SdlProduct loads one row
 * by ID or every row of a venue or channel. It saves by inserting under a fresh ID when ProductID
 * is not positive, or updating otherwise, and deletes rows by product and scope. SdlExtraProduct
 * holds the extra product lines of one reservation, and its SaveAll replaces that whole set by
 * deleting and then reinserting. The methods close their connection before rethrowing a failure
 * wrapped in a new Exception that carries the original as inner exception, and NULL columns fall
 * back to fixed defaults.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Collections.Generic;

namespace LANREVO {
    #region SPMS tables

    /// <summary>
    /// Product row from SdProducts. The ID, channel, venue and product type fields use -1 for "not
    /// set", and Save and the delete methods treat any value of zero or less as absent.
    /// </summary>
    [Serializable]
    public class SdlProduct {
        /// <summary>
        /// -1 marks an object not yet stored; Save chooses INSERT over UPDATE while this is zero or
        /// less.
        /// </summary>
        private int mProductID = -1;
        private int mProductTypeID = -1;
        public bool DisplayOnWeb {
            get { return mDisplayOnWeb; }
            set { mDisplayOnWeb = value; }
        }

        public int ProductTypeID {
            get { return mProductTypeID; }
            set { mProductTypeID = value; }
        }



        /// <summary>
        /// Holds the slot numbers 1 to 4 of the Image1..Image4 columns that were non-NULL at load
        /// time. Save never writes this list or the image columns.
        /// </summary>
        public List<int> ImagesLoaded {
            get { return mImagesLoaded; }
            set { mImagesLoaded = value; }
        }

        public int MaxQuantity {
            get { return mMaxQuantity; }
            set { mMaxQuantity = value; }
        }
        public int ProductID {
            get { return mProductID; }
            set { mProductID = value; }
        }
        public string Type {
            get { return mType; }
            set { mType = value; }
        }
        public string Code {
            get { return mCode; }
            set { mCode = value; }
        }
        public string Description {
            get { return mDescription; }
            set { mDescription = value; }
        }
        public decimal Price {
            get { return mPrice; }
            set { mPrice = value; }
        }
        public int ChannelID {
            get { return mChannelID; }
            set { mChannelID = value; }
        }
        public int VenueID {
            get { return mVenueID; }
            set { mVenueID = value; }
        }

        /// <summary>
        /// These initialisers are repeated in initNew, which the constructor runs anyway, so a
        /// changed default must be changed in both places.
        /// </summary>
        private int mMaxQuantity = 1;
        private string mType = "";
        private string mCode = "";
        private string mDescription = "";
        private decimal mPrice = 0;
        /// <summary>
        /// mTaxed and the two levy flags have no public property. They are set only by Load and
        /// LoadAll and persisted by Save, so a new object saves Taxed as true and both levies as
        /// false.
        /// </summary>
        private bool mTaxed = true;
        private int mChannelID = -1;
        private int mVenueID = -1;
        private List<int> mImagesLoaded = new List<int>();
        private bool mDisplayOnWeb = true;

        private bool mLevy1Applied = false;
        private bool mLevy2Applied = false;
   

        public SdlProduct() {
            initNew();
        }

        /// <summary>
        /// Resets every field to its default, including a fresh image list, so reusing an instance
        /// for Load never carries values over from a previous row.
        /// </summary>
        private void initNew() {
            mProductID = -1;
            mMaxQuantity = 1;
            mType = "";
            mCode = "";
            mDescription = "";
            mPrice = 0;
            mTaxed = true;
            mChannelID = -1;
            mVenueID = -1;
            mImagesLoaded = new List<int>();
            mDisplayOnWeb = true;
            mLevy1Applied = false;
            mLevy2Applied = false;
            mProductTypeID = -1;
        }



        /// <summary>
        /// For example, Type "Room", Code "A1" and Description "Deluxe" give "Room - A1 Deluxe".
        /// Empty fields still leave the separators.
        /// </summary>
        public override string ToString() {

            return mType + " - " + mCode + " " + mDescription;
        }


        /// <summary>
        /// Returns true only when a row with the given ID exists. A non-positive ID or a missing
        /// row returns false and leaves the object at its defaults. Database errors are rethrown
        /// wrapped with the ID in the message.
        /// </summary>
        public bool Load(int pProductID) {
            // Reset runs before the ID check so that a false result always leaves a blank object,
            // not stale data from an earlier load.
            initNew();

            if (pProductID <= 0) {
                return false;
            }

            bool ok = false;
            string SQL;
            SqlCommand cmd;
            SqlDataReader rdr;
            SqlConnection con = SdlDB.newConnection();
            try {
                // The column order here is relied on by the ordinals 0 to 16 read below. LoadAll
                // uses the same list, so both must change together.
                SQL = "SELECT ProductID,Type,Code,Description,Price,Taxed,ChannelID,VenueID,MaxQuantity,Image1,Image2,Image3,Image4,Levy1Applied,Levy2Applied,ProductTypeID,DisplayOnWeb" // 0-16
                      + " FROM SdProducts"
                      + " WHERE ProductID=" + pProductID;
                cmd = new SqlCommand(SQL, con);
                con.Open();
                rdr = cmd.ExecuteReader();

                if (rdr.Read()) {
                    ok = true;
                    mProductID = SdlDB.SQLGetId(rdr, 0);
                    mType = SdlDB.SQLGetString(rdr, 1);
                    mCode = SdlDB.SQLGetString(rdr, 2);
                    mDescription = SdlDB.SQLGetString(rdr, 3);
                    // A NULL Price becomes 0 and a NULL Taxed becomes true, matching the defaults
                    // of a new object.
                    mPrice = rdr.IsDBNull(4) ? 0.0M : rdr.GetDecimal(4);
                    mTaxed = rdr.IsDBNull(5) ? true : rdr.GetBoolean(5);
                    mChannelID = SdlDB.SQLGetId(rdr, 6);
                    mVenueID = SdlDB.SQLGetId(rdr, 7);
                    // MaxQuantity is read with no NULL check, so a NULL in that column throws here
                    // and surfaces as the wrapped load error.
                    mMaxQuantity = rdr.GetInt32(8);
                    mImagesLoaded = new List<int>();
                    // Only the NULL state of each image column is tested; the image data itself is
                    // never fetched into the object.
                    if (!rdr.IsDBNull(9)) mImagesLoaded.Add(1);
                    if (!rdr.IsDBNull(10)) mImagesLoaded.Add(2);
                    if (!rdr.IsDBNull(11)) mImagesLoaded.Add(3);
                    if (!rdr.IsDBNull(12)) mImagesLoaded.Add(4);
                    mLevy1Applied = rdr.IsDBNull(13) ? false : rdr.GetBoolean(13);
                    mLevy2Applied = rdr.IsDBNull(14) ? false : rdr.GetBoolean(14);
                    mProductTypeID = SdlDB.SQLGetId(rdr, 15);
                    // A NULL DisplayOnWeb counts as visible, the same as the default.
                    mDisplayOnWeb = rdr.IsDBNull(16) ? true : rdr.GetBoolean(16);
                }
                rdr.Close();
                con.Close();

            } catch (Exception ex) {
                con.Close();
                throw new Exception("SdProducts : Error in Products table, could not load Product (" + pProductID + ")'s details...", ex);
            }
            return ok;
        }


        /// <summary>
        /// Returns true on success. Every failure comes back as a thrown exception, never as false.
        /// </summary>
        public bool Save() {
            string SQL;
            SqlCommand cmd;
            SqlConnection con = SdlDB.newConnection();
            try {
                // New products get their ID from SdlDB.getNextValue over the ProductID column.
                // That ID is stored on the object before the INSERT, so the caller can read it
                // from ProductID after saving.
                if (mProductID <= 0) {
                    mProductID = SdlDB.getNextValue(con, "ProductID", "SdProducts");
                    if (mProductID < 0) {
                        throw new Exception("SdProducts : Error: Product Sequence returned -1");
                    }
                    // ProductID is the last column so that both the INSERT and the UPDATE can bind
                    // the same thirteen parameters added below.
                    SQL = "INSERT INTO SdProducts (Type,Code,Description,Price,Taxed,ChannelID,VenueID,MaxQuantity,Levy1Applied,Levy2Applied,ProductTypeID,DisplayOnWeb,ProductID)" // 0-12
                        + "VALUES (@Type,@Code,@Description,@Price,@Taxed,@ChannelID,@VenueID,@MaxQuantity,@Levy1Applied,@Levy2Applied,@ProductTypeID,@DisplayOnWeb,@ProductID)";
                }
                else {
                    SQL = "UPDATE SdProducts"
                        + " SET Type=@Type,Code=@Code,Description=@Description,Price=@Price,Taxed=@Taxed,ChannelID=@ChannelID,VenueID=@VenueID,MaxQuantity=@MaxQuantity,Levy1Applied=@Levy1Applied,Levy2Applied=@Levy2Applied,ProductTypeID=@ProductTypeID,DisplayOnWeb=@DisplayOnWeb"
                        + " WHERE ProductID=@ProductID";
                }

                con.Open();

                cmd = new SqlCommand(SQL, con);
                cmd.Parameters.Add("@Type", SqlDbType.VarChar).Value = SdlDB.setStringPar(mType, false);
                cmd.Parameters.Add("@Code", SqlDbType.VarChar).Value = SdlDB.setStringPar(mCode, false);
                cmd.Parameters.Add("@Description", SqlDbType.VarChar).Value = SdlDB.setStringPar(mDescription, false);
                cmd.Parameters.Add("@Price", SqlDbType.Decimal).Value = mPrice;
                cmd.Parameters.Add("@Taxed", SqlDbType.Bit).Value = mTaxed;
                cmd.Parameters.Add("@ChannelID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mChannelID);
                cmd.Parameters.Add("@VenueID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mVenueID);
                cmd.Parameters.Add("@MaxQuantity", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mMaxQuantity);
                cmd.Parameters.Add("@Levy1Applied", SqlDbType.Bit).Value = mLevy1Applied;
                cmd.Parameters.Add("@Levy2Applied", SqlDbType.Bit).Value = mLevy2Applied;
                cmd.Parameters.Add("@ProductTypeID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mProductTypeID);
                cmd.Parameters.Add("@DisplayOnWeb", SqlDbType.Bit).Value = mDisplayOnWeb;
                // Serves as the inserted key in the INSERT and as the row filter in the UPDATE.
                cmd.Parameters.Add("@ProductID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mProductID);

                cmd.ExecuteNonQuery();

                con.Close();

            } catch (Exception ex) {
                con.Close();
                throw new Exception("Error saving SdProducts ID " + mProductID, ex);
            }
            return true;
        }



        /// <summary>
        /// Needs a positive product ID and at least one positive scope, or it returns false without
        /// running SQL. When both scopes are positive, the channel wins: Delete(5, 2, 7) removes
        /// ProductID 5 only where ChannelID is 2, and the venue is ignored.
        /// </summary>
        public static bool Delete(int pProductID, int pChannelID, int pVenueID) {
            string SQL;
            SqlCommand cmd;
            SqlConnection con = SdlDB.newConnection();
            try {
                if (pProductID <= 0) {
                    return false;
                }
                if (pChannelID <= 0 && pVenueID <= 0) {
                    return false;
                }

                // The product ID alone is never enough; the extra channel or venue filter means a
                // product row outside that scope is left in place.
                if (pChannelID > 0) {
                    SQL = "DELETE FROM SdProducts WHERE ProductID = " + pProductID + " AND ChannelID = " + pChannelID;
                }
                else {
                    SQL = "DELETE FROM SdProducts WHERE ProductID = " + pProductID + " AND VenueID = " + pVenueID;
                }
                con.Open();
                cmd = new SqlCommand(SQL, con);

                cmd.ExecuteNonQuery();

                con.Close();
            } catch (Exception ex) {
                con.Close();
                throw new Exception("Error deleting Product \n", ex);
            }
            return true;
        }


        /// <summary>
        /// Removes every product of one channel or one venue, with the same channel-over-venue
        /// precedence and the same false result when neither is positive.
        /// </summary>
        public static bool DeleteAll(int pChannelID, int pVenueID) {
            string SQL;
            SqlCommand cmd;
            SqlConnection con = SdlDB.newConnection();
            try {
                if (pChannelID <= 0 && pVenueID <= 0) {
                    return false;
                }
                if (pChannelID > 0) {
                    SQL = "DELETE FROM SdProducts WHERE ChannelID = " + pChannelID;
                }
                else {
                    SQL = "DELETE FROM SdProducts WHERE VenueID = " + pVenueID;
                }
                con.Open();
                cmd = new SqlCommand(SQL, con);

                cmd.ExecuteNonQuery();

                con.Close();
            } catch (Exception ex) {
                con.Close();
                throw new Exception("Error deleting Products \n", ex);
            }
            return true;
        }


        /// <summary>
        /// Venue-only variant of DeleteAll that ignores channels entirely; it returns false for a
        /// non-positive venue ID.
        /// </summary>
        public static bool DeleteVenueAll(int pVenueID) {
            string SQL;
            SqlCommand cmd;
            SqlConnection con = SdlDB.newConnection();
            try {
                if (pVenueID <= 0) {
                    return false;
                }
                SQL = "DELETE FROM SdProducts WHERE VenueID = " + pVenueID;
                con.Open();
                cmd = new SqlCommand(SQL, con);

                cmd.ExecuteNonQuery();

                con.Close();
            } catch (Exception ex) {
                con.Close();
                throw new Exception("Error deleting Products \n", ex);
            }
            return true;
        }


        /// <summary>
        /// Passes -1 as the venue so only the channel filter can apply.
        /// </summary>
        public static SdlProduct[] LoadAll(int pChannelID) {
            return LoadAll(pChannelID, -1);
        }


        /// <summary>
        /// Unlike the delete methods, a positive venue takes precedence over the channel here.
        /// Returns null when neither ID is positive or when no rows match, so callers must test for
        /// null rather than for an empty array.
        /// </summary>
        public static SdlProduct[] LoadAll(int pChannelID, int pVenueID) {
            int ix = 0;
            int max = 0;
            SdlProduct[] ps = null;
            string SQL;
            SqlCommand cmd;
            SqlDataReader rdr;
            SqlConnection con = SdlDB.newConnection();
            if (pChannelID <= 0 && pVenueID <= 0) {
                return null;
            }
            try {
                // The row count is taken first to size the array. If rows are added before the
                // SELECT runs, the extras are dropped by the ix >= max check. If rows disappear,
                // the trailing array slots stay null.
                if (pVenueID > 0) max = SdlDB.countRows("SdProducts", "WHERE VenueID=" + pVenueID, con);
                else if (pChannelID > 0) max = SdlDB.countRows("SdProducts", "WHERE ChannelID=" + pChannelID, con);

                if (max > 0) {
                    ps = new SdlProduct[max];
                    SQL = "SELECT ProductID,Type,Code,Description,Price,Taxed,ChannelID,VenueID,MaxQuantity,Image1,Image2,Image3,Image4,Levy1Applied,Levy2Applied,ProductTypeID,DisplayOnWeb" // 0-16
                        + " FROM SdProducts WHERE";
                    // The WHERE clause must use the same precedence as the count above, or the
                    // array size and the rows read would not match.
                    if (pVenueID > 0) SQL = SQL + " VenueID=" + pVenueID;
                    else if (pChannelID > 0) SQL = SQL + " ChannelID=" + pChannelID;
                    // Ordering by ProductID gives a stable array order for the same data.
                    SQL = SQL + " ORDER BY ProductID";
                    con.Open();
                    cmd = new SqlCommand(SQL, con);
                    rdr = cmd.ExecuteReader();

                    ix = 0;
                    while (rdr.Read()) {
                        if (ix >= max) {
                            break;
                        }
                        ps[ix] = new SdlProduct();
                        ps[ix].ProductID = SdlDB.SQLGetId(rdr, 0);
                        ps[ix].Type = SdlDB.SQLGetString(rdr, 1);
                        ps[ix].Code = SdlDB.SQLGetString(rdr, 2);
                        ps[ix].Description = SdlDB.SQLGetString(rdr, 3);
                        ps[ix].Price = rdr.IsDBNull(4) ? 0.0M : rdr.GetDecimal(4);
                        // Taxed and the levy flags are assigned through private fields because the
                        // class exposes no setters for them; other fields go through properties.
                        ps[ix].mTaxed = rdr.IsDBNull(5) ? true : rdr.GetBoolean(5);
                        ps[ix].ChannelID = SdlDB.SQLGetId(rdr, 6);
                        ps[ix].VenueID = SdlDB.SQLGetId(rdr, 7);
                        // As in Load, a NULL MaxQuantity throws and becomes the wrapped load
                        // error.
                        ps[ix].MaxQuantity = rdr.GetInt32(8);
                        ps[ix].ImagesLoaded = new List<int>();
                        if (!rdr.IsDBNull(9)) ps[ix].ImagesLoaded.Add(1);
                        if (!rdr.IsDBNull(10)) ps[ix].ImagesLoaded.Add(2);
                        if (!rdr.IsDBNull(11)) ps[ix].ImagesLoaded.Add(3);
                        if (!rdr.IsDBNull(12)) ps[ix].ImagesLoaded.Add(4);
                        ps[ix].mLevy1Applied = rdr.IsDBNull(13) ? false : rdr.GetBoolean(13);
                        ps[ix].mLevy2Applied = rdr.IsDBNull(14) ? false : rdr.GetBoolean(14);
                        ps[ix].ProductTypeID = SdlDB.SQLGetId(rdr, 15);
                        ps[ix].DisplayOnWeb = rdr.IsDBNull(16) ? true : rdr.GetBoolean(16);
                        ix++;
                    }
                    rdr.Close();
                    con.Close();
                }
            } catch (Exception ex) {
                con.Close();
                throw new Exception("SdProducts : Error in Products table, could not load Products...", ex);
            }
            return ps;
        }

        /// <summary>
        /// Lightweight view of a product whose tax and levy flags come from its product type in
        /// SdProductTypes, not from the product row's own Taxed and levy columns.
        /// </summary>
        public struct PackageProduct {
            public string Description;
            public bool Taxed;
            public bool Levy1Applied;
            public bool Levy2Applied;
        }

        /// <summary>
        /// Returns a default struct, with a null Description and all flags false, for a
        /// non-positive ID or a missing product row.
        /// </summary>
        public static PackageProduct GetPackageProduct(int pProductID) {
            PackageProduct pp = new PackageProduct();
            if (pProductID <= 0) {
                return pp;
            }

            string SQL;
            SqlCommand cmd;
            SqlDataReader rdr;
            SqlConnection con = SdlDB.newConnection();
            try {
                // Each flag is a scalar subquery on the product's ProductTypeID. If no type
                // matches, the subquery yields NULL, which becomes false below. Here a missing
                // Taxed means untaxed, the opposite of Load's default.
                SQL = "SELECT p.Description" // 0
                    + ",(SELECT pt.Taxed FROM SdProductTypes AS pt WHERE pt.ProductTypeID = p.ProductTypeID)" // 1
                    + ",(SELECT pt.Levy1Applied FROM SdProductTypes AS pt WHERE pt.ProductTypeID = p.ProductTypeID)" // 2
                    + ",(SELECT pt.Levy2Applied FROM SdProductTypes AS pt WHERE pt.ProductTypeID = p.ProductTypeID)" // 3
                      + " FROM SdProducts AS p"
                      + " WHERE p.ProductID=" + pProductID;
                cmd = new SqlCommand(SQL, con);
                con.Open();
                rdr = cmd.ExecuteReader();

                if (rdr.Read()) {
                    pp.Description = SdlDB.SQLGetString(rdr, 0);
                    pp.Taxed = rdr.IsDBNull(1) ? false : rdr.GetBoolean(1);
                    pp.Levy1Applied = rdr.IsDBNull(2) ? false : rdr.GetBoolean(2);
                    pp.Levy2Applied = rdr.IsDBNull(3) ? false : rdr.GetBoolean(3);
                }
                rdr.Close();
                con.Close();

            } catch (Exception ex) {
                con.Close();
                throw new Exception("SdProducts : Error in Products table, could not load Product (" + pProductID + ")'s details...", ex);
            }
            return pp;
        }
    }


    /// <summary>
    /// Extra product line attached to one reservation in SdExtraProducts. It carries its own copy
    /// of type, code, description and price alongside the ProductID.
    /// </summary>
    [Serializable]
    public class SdlExtraProduct {
        private int mProductID = -1;
        public string Type {
            get { return mType; }
            set { mType = value; }
        }
        public string Code {
            get { return mCode; }
            set { mCode = value; }
        }

        public string Description {
            get { return mDescription; }
            set { mDescription = value; }
        }

        /// <summary>
        /// Defaults to 1 on a new object; SaveAll writes it through SdlDB.SQLSetIdParm like the ID
        /// columns.
        /// </summary>
        public int CRSChargeNo {
            get { return mCRSChargeNo; }
            set { mCRSChargeNo = value; }
        }

        public int ProductID {
            get { return mProductID; }
            set { mProductID = value; }
        }

        public int Quantity {
            get { return mQuantity; }
            set { mQuantity = value; }
        }
        public DateTime EffectiveDate {
            get { return mEffectiveDate; }
            set { mEffectiveDate = value; }
        }
        public decimal Price {
            get { return mPrice; }
            set { mPrice = value; }
        }

        private int mQuantity = 1;
        private int mCRSChargeNo = 1;
        /// <summary>
        /// The effective date defaults to the moment of construction, and initNew sets it again, so
        /// a new line is dated when it is created.
        /// </summary>
        private DateTime mEffectiveDate = DateTime.Now;
        private decimal mPrice = 0;

        private string mType = "";
        private string mCode = "";
        private string mDescription = "";

        public SdlExtraProduct() {
            initNew();
        }

        private void initNew() {
            mProductID = -1;
            mQuantity = 1;
            mCRSChargeNo = 1;
            mEffectiveDate = DateTime.Now;
            mPrice = 0;

            mType = "";
            mCode = "";
            mDescription = "";
        }


        /// <summary>
        /// Returns null when the reservation has no lines, and performs no check on the sign of the
        /// reservation ID. The array is sized by a prior count, with the same truncation and
        /// null-slot behaviour as SdlProduct.LoadAll.
        /// </summary>
        public static SdlExtraProduct[] LoadAll(int pRow_ReservationID) {
            int ix = 0;
            int max;
            SdlExtraProduct[] ps = null;
            string SQL;
            SqlCommand cmd;
            SqlDataReader rdr;
            SqlConnection con = SdlDB.newConnection();
            try {
                max = SdlDB.countRows("SdExtraProducts", "WHERE Row_ReservationID=" + pRow_ReservationID, con);
                if (max > 0) {
                    ps = new SdlExtraProduct[max];
                    SQL = "SELECT ProductID,Quantity,EffectiveDate,Price,Type,Code,Description,CRSChargeNo" // 0-7
                        + " FROM SdExtraProducts"
                        + " WHERE Row_ReservationID=" + pRow_ReservationID
                        + " ORDER BY ProductID";
                    con.Open();
                    cmd = new SqlCommand(SQL, con);
                    rdr = cmd.ExecuteReader();

                    ix = 0;
                    while (rdr.Read()) {
                        if (ix >= max) {
                            break;
                        }
                        ps[ix] = new SdlExtraProduct();
                        ps[ix].ProductID = SdlDB.SQLGetId(rdr, 0);
                        // Quantity and EffectiveDate are read without NULL checks, so a NULL in
                        // either throws and surfaces as the wrapped load error.
                        ps[ix].Quantity = rdr.GetInt32(1);
                        ps[ix].EffectiveDate = rdr.GetDateTime(2);
                        ps[ix].Price = rdr.IsDBNull(3) ? 0.0M : rdr.GetDecimal(3);
                        ps[ix].Type = SdlDB.SQLGetString(rdr, 4);
                        ps[ix].Code = SdlDB.SQLGetString(rdr, 5);
                        ps[ix].Description = SdlDB.SQLGetString(rdr, 6);
                        ps[ix].CRSChargeNo = SdlDB.SQLGetId(rdr, 7);
                        ix++;
                    }
                    rdr.Close();
                    con.Close();
                }
            } catch (Exception ex) {
                con.Close();
                throw new Exception("SdExtraProducts : Error in Products table, could not load Products...", ex);
            }
            return ps;
        }


        /// <summary>
        /// Replaces all lines of a reservation: the existing rows are deleted first, then each
        /// array element is inserted. A null or empty array therefore just clears the reservation.
        /// The DELETE and the INSERTs are separate commands with no transaction, so an exception
        /// partway leaves the old rows gone and only the earlier new rows present.
        /// </summary>
        public static void SaveAll(int pRow_ReservationID, SdlExtraProduct[] pExtraProducts) {
            string SQL;
            SqlCommand cmd;
            SqlConnection con = SdlDB.newConnection();
            try {
                con.Open();
                SQL = "DELETE FROM SdExtraProducts WHERE Row_ReservationID=" + pRow_ReservationID;
                cmd = new SqlCommand(SQL, con);
                cmd.ExecuteNonQuery();

                if (pExtraProducts != null) {
                    for (int ix = 0; ix < pExtraProducts.Length; ix++) {
                        SQL = "INSERT INTO SdExtraProducts (ExtraProductID,Row_ReservationID,ProductID,Quantity,EffectiveDate,Price,Type,Code,Description,CRSChargeNo)"
                        + " VALUES (@ExtraProductID,@Row_ReservationID,@ProductID,@Quantity,@EffectiveDate,@Price,@Type,@Code,@Description,@CRSChargeNo)";
                        cmd = new SqlCommand(SQL, con);
                        // A fresh ExtraProductID is fetched from SdlDB.getNextValue for every row
                        // on the already open connection, before that row's INSERT runs.
                        cmd.Parameters.Add("@ExtraProductID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(SdlDB.getNextValue(con, "ExtraProductID", "SdExtraProducts"));
                        cmd.Parameters.Add("@Row_ReservationID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(pRow_ReservationID);
                        // Reads the element's private fields directly, which the language allows
                        // within the same class. A null element throws here and is reported as
                        // "Could not save products".
                        cmd.Parameters.Add("@ProductID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(pExtraProducts[ix].mProductID);
                        cmd.Parameters.Add("@Quantity", SqlDbType.Int).Value = pExtraProducts[ix].mQuantity;
                        cmd.Parameters.Add("@EffectiveDate", SqlDbType.DateTime).Value = pExtraProducts[ix].mEffectiveDate;
                        cmd.Parameters.Add("@Price", SqlDbType.Decimal).Value = pExtraProducts[ix].mPrice;
                        cmd.Parameters.Add("@Type", SqlDbType.VarChar).Value = SdlDB.setStringPar(pExtraProducts[ix].mType, false);
                        cmd.Parameters.Add("@Code", SqlDbType.VarChar).Value = SdlDB.setStringPar(pExtraProducts[ix].mCode, false);
                        cmd.Parameters.Add("@Description", SqlDbType.VarChar).Value = SdlDB.setStringPar(pExtraProducts[ix].mDescription, false);
                        cmd.Parameters.Add("@CRSChargeNo", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(pExtraProducts[ix].mCRSChargeNo);

                        cmd.ExecuteNonQuery();
                    }
                }

                con.Close();
            } catch (Exception ex) {
                con.Close();
                throw new Exception("Could not save products", ex);
            }
        }

    }

    #endregion
}
