/*
 * Loads, edits and stores one rate name's month of rates for a venue, where each RateValues entry
 * holds a product or product type plus 31-slot arrays of prices and quantities. The constructors
 * call load, which reads SdMonthRates rows, keeps only rows from the first month and year
 * returned, and parses each comma-separated price column into the arrays. add appends zeroed
 * entries and skips an existing product or product type, and Update filters entries against a list
 * of IDs. save deletes the stored rows matching the first entry's keys and inserts one row per
 * entry. The static helpers getRateType and deletaAll work on the same table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;

namespace LANREVO
{
    [Serializable]
    public partial class SdhRate
    {
        /// <summary>
        /// Both are copied from the first loaded entry by the parameterised constructors; -1 for
        /// mRateNameID means nothing was loaded.
        /// </summary>
        bool mIsPackage = false;
        int mRateNameID = -1;

        public SdhRate()
        {
            mRateNameID = -1;
            // Leaving mRateVals null makes save return false and Update do nothing until add or
            // load fills it.
            mRateVals = null;
        }

        public SdhRate Clone()
        {
            // The copy is shallow: the clone shares the same mRateVals array, so assigning to
            // clone.mRateVals[i] fields also changes the original's entries.
            return (SdhRate)this.MemberwiseClone();
        }

        public SdhRate(int pVenueID, int pChannelID, int pMonth, int pYear, int rateNameID)
        {
            mRateNameID = -1;
            mRateVals = null;

            // A rate name ID of zero or less skips the database and leaves an empty object with
            // mRateNameID at -1.
            if (rateNameID > 0)
            {
                load(rateNameID, pVenueID, pChannelID, pMonth, pYear,false,false);
                // load leaves mRateVals non-null only after add has created at least one entry, so
                // index 0 exists here.
                if (mRateVals != null)
                {
                    mRateNameID = mRateVals[0].mRateNameID;
                    mIsPackage = mRateVals[0].mIsPackage;
                }
            } 
        }

        /// <summary>
        /// The same as the five-argument constructor, but the company and BookNow flags change
        /// which channel filter load applies.
        /// </summary>
        public SdhRate(int pVenueID, int pChannelID, int pMonth, int pYear, int rateNameID, bool pIsCompanyRate, bool pFromBookNow)
        {
            mRateNameID = -1;
            mRateVals = null;

            if (rateNameID > 0)
            {
                load(rateNameID, pVenueID, pChannelID, pMonth, pYear, pIsCompanyRate,pFromBookNow);
                if (mRateVals != null)
                {
                    mRateNameID = mRateVals[0].mRateNameID;
                    mIsPackage = mRateVals[0].mIsPackage;
                }
            }
        }

        /// <summary>
        /// A struct, so mRateVals[i].field = x changes the array element in place, while copying an
        /// element to a local and editing it does not; the arrays inside are references and are
        /// shared by any such copy.
        /// </summary>
        [Serializable]
        public struct RateValues
        {
            public int mMonthRateID;
            public int mProductID;
            public int mProductTypeID;
            public int mVenueID;
            public int mChannelID;
            public int mMonth;
            public int mYear;
            public int mRateType;
            public int mRateNameID;
            public bool mIsActive;
            public bool mIsPackage;
            /// <summary>
            /// Each array has 31 slots, filled from the first 31 comma-separated values of the
            /// column with the same name.
            /// </summary>
            public int[] mQuantity;
            public Decimal[] mSingle;
            public Decimal[] mSharing;
            public Decimal[] mExtraAdult;
            public Decimal[] mChild1;
            public Decimal[] mChild2;
            public Decimal[] mChild3;
            public Decimal[] mUnit;
            public Decimal[] mAdultpp;
            public Decimal[] mChild1pp;
            public Decimal[] mChild2pp;
            public Decimal[] mChild3pp;
        }
        /// <summary>
        /// Null means no entries; add never leaves an empty array, but Update can, when no entry
        /// passes its filter.
        /// </summary>
        public RateValues[] mRateVals = null;


        /// <summary>
        /// Passing -1 as the product ID makes add compare this entry by product type.
        /// </summary>
        public void addProductType(int pProdTypeID, int pRateType, int pVenueID, int pRateNameID)
        {
            add(-1, pProdTypeID, pVenueID, pRateNameID, pRateType);
        }

        /// <summary>
        /// Passing -1 as the product type makes add compare this entry by product ID.
        /// </summary>
        public void addProduct(int pProdID, int pVenueID, int pRateNameID, int rateType)
        {
            add(pProdID, -1, pVenueID, pRateNameID, rateType);
        }

        /// <summary>
        /// The duplicate check compares an existing entry by product ID when that is positive,
        /// otherwise by product type; e.g. an existing {product 5, type -1} plus add(-1, 5, ...)
        /// compares 5 with -1, finds no match and appends. New entries whose IDs are both zero or
        /// less never match and are always appended.
        /// </summary>
        void add(int pProdID, int pProdTypeID, int pVenueID, int pRateNameID, int pRateType)
        {

            if (mRateVals != null)
            {
                for (int index = 0; index < mRateVals.Length; index++)
                {
                    if (mRateVals[index].mProductID > 0)
                    {
                        if (mRateVals[index].mProductID == pProdID)
                        {
                            return; // Already in array so no need to add...
                        }
                    }
                    else if (mRateVals[index].mProductTypeID > 0)
                    {
                        if (mRateVals[index].mProductTypeID == pProdTypeID)
                        {
                            return; // Already in array so no need to add...
                        }
                    }
                }
            }

            // Resize the array to include this product 
            if (mRateVals == null)
            {
                mRateVals = new RateValues[1];
            }
            else
            {
                // Each add allocates a new array one longer and copies the old entries across, so
                // the new entry is always the last element.
                RateValues[] tmpArray = new RateValues[mRateVals.Length + 1];
                Array.Copy(mRateVals, tmpArray, mRateVals.Length);
                mRateVals = tmpArray;
            }

            if (mRateVals != null)
            {  
                // Set the new product's Rates to default values...
                mRateVals[mRateVals.Length - 1].mMonthRateID = -1; // It is new so no MonthRateID yet...
                mRateVals[mRateVals.Length - 1].mProductID = pProdID;
                mRateVals[mRateVals.Length - 1].mProductTypeID = pProdTypeID;
                mRateVals[mRateVals.Length - 1].mVenueID = pVenueID;
                // New entries default to the current month and year; load overwrites these, but
                // entries from addProduct or addProductType keep them, and save deletes by the
                // first entry's month and year.
                mRateVals[mRateVals.Length - 1].mMonth = DateTime.Now.Month;
                mRateVals[mRateVals.Length - 1].mYear = DateTime.Now.Year;
                mRateVals[mRateVals.Length - 1].mRateType = pRateType;
                mRateVals[mRateVals.Length - 1].mRateNameID = pRateNameID;
                mRateVals[mRateVals.Length - 1].mIsActive = true;
                mRateVals[mRateVals.Length - 1].mIsPackage = false; // Do not set this to true anywhere, this is set according to the ProductTypeID if it is a package...

                // Every day array has 31 slots, matching the 31 values load parses and save writes
                // per column.
                mRateVals[mRateVals.Length - 1].mQuantity = new int[31];
                mRateVals[mRateVals.Length - 1].mSingle = new Decimal[31];
                mRateVals[mRateVals.Length - 1].mSharing = new Decimal[31];
                mRateVals[mRateVals.Length - 1].mExtraAdult = new Decimal[31];
                mRateVals[mRateVals.Length - 1].mChild1 = new Decimal[31];
                mRateVals[mRateVals.Length - 1].mChild2 = new Decimal[31];
                mRateVals[mRateVals.Length - 1].mChild3 = new Decimal[31];
                mRateVals[mRateVals.Length - 1].mUnit = new Decimal[31];
                mRateVals[mRateVals.Length - 1].mAdultpp = new Decimal[31];
                mRateVals[mRateVals.Length - 1].mChild1pp = new Decimal[31];
                mRateVals[mRateVals.Length - 1].mChild2pp = new Decimal[31];
                mRateVals[mRateVals.Length - 1].mChild3pp = new Decimal[31];

                // New Decimal and int arrays already hold zeros, so this loop sets again the
                // values they start with.
                for (int index = 0; index < 31; index++)
                {
                    mRateVals[mRateVals.Length - 1].mQuantity[index] = 0;
                    mRateVals[mRateVals.Length - 1].mSingle[index] = 0;
                    mRateVals[mRateVals.Length - 1].mSharing[index] = 0;
                    mRateVals[mRateVals.Length - 1].mExtraAdult[index] = 0;
                    mRateVals[mRateVals.Length - 1].mChild1[index] = 0;
                    mRateVals[mRateVals.Length - 1].mChild2[index] = 0;
                    mRateVals[mRateVals.Length - 1].mChild3[index] = 0;
                    mRateVals[mRateVals.Length - 1].mUnit[index] = 0;
                    mRateVals[mRateVals.Length - 1].mAdultpp[index] = 0;
                    mRateVals[mRateVals.Length - 1].mChild1pp[index] = 0;
                    mRateVals[mRateVals.Length - 1].mChild2pp[index] = 0;
                    mRateVals[mRateVals.Length - 1].mChild3pp[index] = 0;
                }
            }
        }

        /// <summary>
        /// With pIsAccom true, every product entry is kept and a product-type entry stays only if
        /// its type is in pIDs; with false it is the reverse. Entries with neither ID positive are
        /// dropped in both modes. Example: entries {product 3}, {type 7}, {type 9}, pIDs [7],
        /// pIsAccom true, keeps product 3 and type 7.
        /// </summary>
        public void Update(List<int> pIDs, bool pIsAccom)
        {
            if (mRateVals != null)
            {
                List<RateValues> tmpList = new List<RateValues>();
                for (int index = 0; index < mRateVals.Length; index++)
                {
                    if (pIsAccom)
                    {
                        if (mRateVals[index].mProductID > 0)
                        {
                            tmpList.Add(mRateVals[index]);
                        }
                        else if (mRateVals[index].mProductTypeID > 0)
                        {
                            foreach (int id in pIDs)
                            {
                                if (mRateVals[index].mProductTypeID == id)
                                {
                                    tmpList.Add(mRateVals[index]);
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (mRateVals[index].mProductID > 0)
                        {
                            foreach (int id in pIDs)
                            {
                                if (mRateVals[index].mProductID == id)
                                {
                                    tmpList.Add(mRateVals[index]);
                                    break;
                                }
                            }
                        }
                        else if (mRateVals[index].mProductTypeID > 0)
                        {
                            tmpList.Add(mRateVals[index]);
                        }
                    }
                }

                // The result may be an empty array, not null; save then deletes nothing, inserts
                // nothing and returns true.
                mRateVals = tmpList.ToArray();
            }
        }

        /// <summary>
        /// The same as the full overload with VenueOnlyRates false, so rate name, month, year and
        /// channel all filter the rows.
        /// </summary>
        public bool load(int pRateNameID, int pVenueID, int pChannelID, int pMonth, int pYear, bool pIsCompanyRate, bool pFromBookNow)
        {
            return load(pRateNameID, pVenueID, pChannelID, pMonth, pYear, pIsCompanyRate, pFromBookNow, false);
        }

        /// <summary>
        /// Builds the query from the parameters, reads rows in year and month order and appends one
        /// entry per new product or product type of the first month seen. It returns true if any
        /// row was read.
        /// </summary>
        public bool load(int pRateNameID, int pVenueID, int pChannelID, int pMonth, int pYear, bool pIsCompanyRate, bool pFromBookNow, bool VenueOnlyRates)
        {
            int index = 0, monthRateID = 0;
            int tPrevMonthVal = 0, tPrevYearVal = 0;
            int tProdID = 0, tProdTypeID = 0, tRateType = 2;
            bool retVal = false;
            char[] splitter = { ',' };
            string[] splittedStr = null;
            string single = "", sharing = "", extra = "", child1 = "", child2 = "", child3 = "", unit = "";
            string adultpp = "", child1pp = "", child2pp = "", child3pp = "", quantity = "";

            string loadQry;
            SqlCommand cmd;
            SqlConnection conn = SdlDB.newConnection();
            // Cleared before the ID check, so a call with pRateNameID of zero or less also
            // discards previously loaded entries.
            mRateVals = null;

            if (pRateNameID <= 0)
                return false;
            else
            {
                try
                {
                    // With VenueOnlyRates true only the venue filters, so rows of every rate name,
                    // month and channel come back, but only the earliest month's rows are kept
                    // below.
                    loadQry = "SELECT MonthRateID,ProductID,ProductTypeID,VenueID,MonthVal,YearVal,RateType,IsActive,IsPackage,Single,Sharing,ExtraAdult,Child1,Child2,Child3,Unit,Adultpp,Child1pp,Child2pp,Child3pp,Quantity,ChannelID FROM SdMonthRates WHERE VenueID=" + pVenueID;
                    if (!VenueOnlyRates)
                    {
                        loadQry = loadQry + " AND RateNameID=" + pRateNameID + " AND MonthVal=" + pMonth + " AND YearVal=" + pYear;
                        // With pFromBookNow, the rate name must be one linked to this venue and
                        // channel in SdVenueChannels (its CompanyRateNameID column for company
                        // rates), and the month rate's own ChannelID is not checked; otherwise
                        // ChannelID must match directly.
                        if (pFromBookNow) loadQry = loadQry + " AND RateNameID IN (SELECT " + (pIsCompanyRate ? "CompanyRateNameID" : "RateNameID") + " FROM SdVenueChannels WHERE VenueID=" + pVenueID + " AND ChannelID=" + pChannelID + ")";
                        else loadQry = loadQry + " AND ChannelID=" + pChannelID;
                    }

                    conn.Open();

                    // Year then month order puts the earliest month first, which is the one kept.
                    // Product type then product order sets the order of entries in mRateVals.
                    loadQry = loadQry + " ORDER BY YearVal,MonthVal,ProductTypeID,ProductID";

                    cmd = new SqlCommand(loadQry, conn);
                    SqlDataReader reader = cmd.ExecuteReader();

                    while (reader.Read())
                    {
                        // Set on any row, even if every row is later skipped as a duplicate or as
                        // another month.
                        retVal = true;

                        // Zero marks that no row has been read yet; the first row fixes the month
                        // and year that every later row must match.
                        if (tPrevMonthVal == 0 || tPrevYearVal == 0)
                        {
                            // GetByte and GetInt16 require tinyint and smallint columns; another
                            // column type throws InvalidCastException, which the catch wraps.
                            tPrevMonthVal = reader.GetByte(4);
                            tPrevYearVal = reader.GetInt16(5);
                        }

                        // Rows of later months are skipped, not ended on, so the reader still
                        // reads through all remaining rows.
                        if (tPrevMonthVal == reader.GetByte(4) && tPrevYearVal == reader.GetInt16(5))
                        {
                            monthRateID = SdlDB.SQLGetId(reader, 0);
                            tProdID = SdlDB.SQLGetId(reader, 1);
                            tProdTypeID = SdlDB.SQLGetId(reader, 2);
                            tRateType = reader.GetByte(6);

                            // add returns nothing, so comparing the length before and after is how
                            // a duplicate product or type is detected; the first row for it wins.
                            int tPrevCount = (mRateVals == null) ? 0 : mRateVals.Length;
                            add(tProdID, tProdTypeID, pVenueID, pRateNameID, tRateType);
                            if (mRateVals.Length == tPrevCount)
                                continue;

                            // These overwrite add's defaults with the row's values; mRateNameID is
                            // the requested ID because RateNameID is not selected.
                            mRateVals[mRateVals.Length - 1].mMonthRateID = monthRateID;
                            mRateVals[mRateVals.Length - 1].mProductID = tProdID;
                            mRateVals[mRateVals.Length - 1].mProductTypeID = tProdTypeID;
                            mRateVals[mRateVals.Length - 1].mVenueID = pVenueID;
                            mRateVals[mRateVals.Length - 1].mMonth = reader.GetByte(4);
                            mRateVals[mRateVals.Length - 1].mYear = reader.GetInt16(5);
                            mRateVals[mRateVals.Length - 1].mRateType = tRateType;
                            mRateVals[mRateVals.Length - 1].mRateNameID = pRateNameID;
                            mRateVals[mRateVals.Length - 1].mIsActive = reader.GetBoolean(7);
                            mRateVals[mRateVals.Length - 1].mIsPackage = reader.GetBoolean(8);

                            // Each price column is a comma-separated string of at least 31 values,
                            // parsed into the arrays below.
                            single = SdlDB.SQLGetString(reader, 9);
                            sharing = SdlDB.SQLGetString(reader, 10);
                            extra = SdlDB.SQLGetString(reader, 11);
                            child1 = SdlDB.SQLGetString(reader, 12);
                            child2 = SdlDB.SQLGetString(reader, 13);
                            child3 = SdlDB.SQLGetString(reader, 14);
                            unit = SdlDB.SQLGetString(reader, 15);
                            adultpp = SdlDB.SQLGetString(reader, 16);
                            child1pp = SdlDB.SQLGetString(reader, 17);
                            child2pp = SdlDB.SQLGetString(reader, 18);
                            child3pp = SdlDB.SQLGetString(reader, 19);
                            quantity = SdlDB.SQLGetString(reader, 20);
                            mRateVals[mRateVals.Length - 1].mChannelID = SdlDB.SQLGetId(reader, 21);

                            // Split the string array...
                            splittedStr = single.Split(splitter);
                            // Example: "100.00,100.00,95.50,..." splits into parts, each converted
                            // with the invariant culture so '.' is the decimal point. Fewer than
                            // 31 parts throws IndexOutOfRangeException, and parts past the 31st
                            // are ignored.
                            index = 0;
                            for (; index < 31; index++)
                            {
                                mRateVals[mRateVals.Length - 1].mSingle[index] = Convert.ToDecimal(splittedStr[index], CultureInfo.InvariantCulture);
                            }

                            splittedStr = sharing.Split(splitter);
                            index = 0;
                            for (; index < 31; index++)
                            {
                                mRateVals[mRateVals.Length - 1].mSharing[index] = Convert.ToDecimal(splittedStr[index], CultureInfo.InvariantCulture);
                            }

                            splittedStr = extra.Split(splitter);
                            index = 0;
                            for (; index < 31; index++)
                            {
                                mRateVals[mRateVals.Length - 1].mExtraAdult[index] = Convert.ToDecimal(splittedStr[index], CultureInfo.InvariantCulture);
                            }

                            splittedStr = child1.Split(splitter);
                            index = 0;
                            for (; index < 31; index++)
                            {
                                mRateVals[mRateVals.Length - 1].mChild1[index] = Convert.ToDecimal(splittedStr[index], CultureInfo.InvariantCulture);
                            }

                            splittedStr = child2.Split(splitter);
                            index = 0;
                            for (; index < 31; index++)
                            {
                                mRateVals[mRateVals.Length - 1].mChild2[index] = Convert.ToDecimal(splittedStr[index], CultureInfo.InvariantCulture);
                            }

                            splittedStr = child3.Split(splitter);
                            index = 0;
                            for (; index < 31; index++)
                            {
                                mRateVals[mRateVals.Length - 1].mChild3[index] = Convert.ToDecimal(splittedStr[index], CultureInfo.InvariantCulture);
                            }

                            splittedStr = unit.Split(splitter);
                            index = 0;
                            for (; index < 31; index++)
                            {
                                mRateVals[mRateVals.Length - 1].mUnit[index] = Convert.ToDecimal(splittedStr[index], CultureInfo.InvariantCulture);
                            }

                            splittedStr = adultpp.Split(splitter);
                            index = 0;
                            for (; index < 31; index++)
                            {
                                mRateVals[mRateVals.Length - 1].mAdultpp[index] = Convert.ToDecimal(splittedStr[index], CultureInfo.InvariantCulture);
                            }

                            splittedStr = child1pp.Split(splitter);
                            index = 0;
                            for (; index < 31; index++)
                            {
                                mRateVals[mRateVals.Length - 1].mChild1pp[index] = Convert.ToDecimal(splittedStr[index], CultureInfo.InvariantCulture);
                            }

                            splittedStr = child2pp.Split(splitter);
                            index = 0;
                            for (; index < 31; index++)
                            {
                                mRateVals[mRateVals.Length - 1].mChild2pp[index] = Convert.ToDecimal(splittedStr[index], CultureInfo.InvariantCulture);
                            }

                            splittedStr = child3pp.Split(splitter);
                            index = 0;
                            for (; index < 31; index++)
                            {
                                mRateVals[mRateVals.Length - 1].mChild3pp[index] = Convert.ToDecimal(splittedStr[index], CultureInfo.InvariantCulture);
                            }

                            splittedStr = quantity.Split(splitter);
                            index = 0;
                            for (; index < 31; index++)
                            {
                                // Quantities are parsed as whole numbers with Convert.ToInt32.
                                mRateVals[mRateVals.Length - 1].mQuantity[index] = Convert.ToInt32(splittedStr[index]);
                            }
                        }
                    }

                    // Closed only on success; on failure the catch closes the connection.
                    reader.Close();
                    conn.Close();
                }
                catch (Exception ee)
                {
                    conn.Close();
                    // Every failure, including a parse error in one column, surfaces as this
                    // generic exception with the original as InnerException.
                    throw new Exception("Could not load the Rate", ee);
                }

                return retVal;
            }
        }

        /// <summary>
        /// Replaces the stored rows for the first entry's month, year, rate name, venue and channel
        /// with one inserted row per entry. It returns false only when mRateVals is null or those
        /// keys are missing.
        /// </summary>
        public bool save()
        {
            int index = 0;
            string qry;
            SqlCommand cmd;
            SqlConnection conn = SdlDB.newConnection();

            // Null returns false without opening the connection, while an empty array falls
            // through and returns true.
            if (mRateVals == null)
                return false;
            else
            {
                try
                {
                    conn.Open();

                    if (mRateVals.Length > 0)
                    {
                        // Returns false only when both venue and channel are zero or less; one
                        // positive value is enough to continue.
                        if (mRateVals[0].mVenueID <= 0 && mRateVals[0].mChannelID <= 0)
                            return false;

                        // The delete is keyed on the first entry only, so rows matching the keys
                        // of later entries with another month, venue or channel are not removed
                        // before those entries are inserted.
                        qry = "DELETE FROM SdMonthRates WHERE MonthVal=" + mRateVals[0].mMonth +
                              " AND YearVal=" + mRateVals[0].mYear + " AND RateNameID=" +
                              mRateVals[0].mRateNameID + " AND VenueID=" + mRateVals[0].mVenueID + " AND ChannelID=" + mRateVals[0].mChannelID;

                        cmd = new SqlCommand(qry, conn);
                        cmd.ExecuteNonQuery();
                    }

                    for (int counter = 0; counter < mRateVals.Length; ++counter)
                    {
                        // Entries with neither a product nor a product type are not written,
                        // although their month's rows were already deleted above.
                        if (mRateVals[counter].mProductTypeID <= 0 && mRateVals[counter].mProductID <= 0)
                            continue;

                        // Each insert takes a new ID from getNextValue on the open connection and
                        // stores it back in the entry, replacing any ID load read.
                        mRateVals[counter].mMonthRateID = SdlDB.getNextValue(conn, "MonthRateID", "SdMonthRates");
                        
                        // Month, year and rate type are cast to Byte and Int16 to match the
                        // tinyint and smallint columns load reads.
                        qry = "INSERT INTO SdMonthRates (MonthRateID,ProductID,ProductTypeID,VenueID,MonthVal,YearVal," +
                              "RateType,RateNameID,IsActive,IsPackage,Single,Sharing,ExtraAdult,Child1,Child2,Child3,Unit,Adultpp,Child1pp,Child2pp,Child3pp,Quantity,ChannelID) " +
                              "VALUES (" +
                              SdlDB.SQLSetIdStr(mRateVals[counter].mMonthRateID) + "," +
                              SdlDB.SQLSetIdStr(mRateVals[counter].mProductID) + "," +
                              SdlDB.SQLSetIdStr(mRateVals[counter].mProductTypeID) + "," +
                              SdlDB.SQLSetIdStr(mRateVals[counter].mVenueID) + "," +
                              (Byte)mRateVals[counter].mMonth + "," +
                              (Int16)mRateVals[counter].mYear + "," +
                              (Byte)mRateVals[counter].mRateType + "," +
                              SdlDB.SQLSetIdStr(mRateVals[counter].mRateNameID) + "," +
                              SdlDB.SQLBoolean(mRateVals[counter].mIsActive) + "," +
                              SdlDB.SQLBoolean(mRateVals[counter].mIsPackage);

                        // Each day array is written as one quoted comma-separated string;
                        // Substring drops the trailing comma, e.g. 31 values of 100 give
                        // '100,100,...,100'. The invariant culture matches load's parsing.
                        qry = qry + ",'";
                        for (index = 0; index < 31; index++)
                        {
                            qry = qry + mRateVals[counter].mSingle[index].ToString(CultureInfo.InvariantCulture) + ",";
                        }
                        qry = qry.Substring(0, qry.Length - 1);
                        qry = qry + "'";

                        qry = qry + ",'";
                        for (index = 0; index < 31; index++)
                        {
                            qry = qry + mRateVals[counter].mSharing[index].ToString(CultureInfo.InvariantCulture) + ",";
                        }
                        qry = qry.Substring(0, qry.Length - 1);
                        qry = qry + "'";

                        qry = qry + ",'";
                        for (index = 0; index < 31; index++)
                        {
                            qry = qry + mRateVals[counter].mExtraAdult[index].ToString(CultureInfo.InvariantCulture) + ",";
                        }
                        qry = qry.Substring(0, qry.Length - 1);
                        qry = qry + "'";

                        qry = qry + ",'";
                        for (index = 0; index < 31; index++)
                        {
                            qry = qry + mRateVals[counter].mChild1[index].ToString(CultureInfo.InvariantCulture) + ",";
                        }
                        qry = qry.Substring(0, qry.Length - 1);
                        qry = qry + "'";

                        qry = qry + ",'";
                        for (index = 0; index < 31; index++)
                        {
                            qry = qry + mRateVals[counter].mChild2[index].ToString(CultureInfo.InvariantCulture) + ",";
                        }
                        qry = qry.Substring(0, qry.Length - 1);
                        qry = qry + "'";

                        qry = qry + ",'";
                        for (index = 0; index < 31; index++)
                        {
                            qry = qry + mRateVals[counter].mChild3[index].ToString(CultureInfo.InvariantCulture) + ",";
                        }
                        qry = qry.Substring(0, qry.Length - 1);
                        qry = qry + "'";

                        qry = qry + ",'";
                        for (index = 0; index < 31; index++)
                        {
                            qry = qry + mRateVals[counter].mUnit[index].ToString(CultureInfo.InvariantCulture) + ",";
                        }
                        qry = qry + "'";

                        qry = qry + ",'";
                        for (index = 0; index < 31; index++)
                        {
                            qry = qry + mRateVals[counter].mAdultpp[index].ToString(CultureInfo.InvariantCulture) + ",";
                        }
                        qry = qry.Substring(0, qry.Length - 1);
                        qry = qry + "'";

                        qry = qry + ",'";
                        for (index = 0; index < 31; index++)
                        {
                            qry = qry + mRateVals[counter].mChild1pp[index].ToString(CultureInfo.InvariantCulture) + ",";
                        }
                        qry = qry.Substring(0, qry.Length - 1);
                        qry = qry + "'";

                        qry = qry + ",'";
                        for (index = 0; index < 31; index++)
                        {
                            qry = qry + mRateVals[counter].mChild2pp[index].ToString(CultureInfo.InvariantCulture) + ",";
                        }
                        qry = qry.Substring(0, qry.Length - 1);
                        qry = qry + "'";

                        qry = qry + ",'";
                        for (index = 0; index < 31; index++)
                        {
                            qry = qry + mRateVals[counter].mChild3pp[index].ToString(CultureInfo.InvariantCulture) + ",";
                        }
                        qry = qry.Substring(0, qry.Length - 1);
                        qry = qry + "'";

                        qry = qry + ",'";
                        for (index = 0; index < 31; index++)
                        {
                            qry = qry + mRateVals[counter].mQuantity[index].ToString() + ",";
                        }
                        // The closing quote of the quantity list is appended on the next line,
                        // together with the channel ID.
                        qry = qry.Substring(0, qry.Length - 1);

                        qry = qry + "'," + SdlDB.SQLSetIdStr(mRateVals[counter].mChannelID);

                        qry = qry + ")";

                        cmd = new SqlCommand(qry, conn);
                        cmd.ExecuteNonQuery();
                    }

                    conn.Close();
                }
                catch (Exception ee)
                {
                    conn.Close();
                    throw new Exception("Could not save the Rate", ee);
                }

                // True even when every entry was skipped for having no product or product type.
                return true;
            }
        }

        /// <summary>
        /// Loads the rate for the date's month and year and returns the rate type of the first
        /// product-type entry matching pProductTypeID; product entries are ignored. The result is
        /// Sliding when nothing loads or nothing matches.
        /// </summary>
        public static SdlDB.RateTypeConsts getRateType(int pProductTypeID, int rateNameID, DateTime date, int pVenueID, int pChannelID)
        {
            SdlDB.RateTypeConsts retVal = SdlDB.RateTypeConsts.Sliding;

            // The five-argument constructor passes false for both flags, so the month rate's
            // ChannelID must equal pChannelID.
            SdhRate rate = new SdhRate(pVenueID, pChannelID, date.Month, date.Year, rateNameID);
            if (rate.mRateVals != null)
            {
                if (rate.mRateVals.Length > 0)
                {
                    for (int index = 0; index < rate.mRateVals.Length; index++)
                    {
                        if (rate.mRateVals[index].mProductTypeID > 0)
                        {
                            if (rate.mRateVals[index].mProductTypeID == pProductTypeID)
                            {
                                // The stored byte is cast straight to the enum; a number the enum
                                // does not define still passes through as that value.
                                retVal = (SdlDB.RateTypeConsts)rate.mRateVals[index].mRateType;
                                break;
                            }
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Deletes every month rate of the venue across all rate names, months and channels, and
        /// returns true once the delete has run, even if it removed no rows.
        /// </summary>
        public static bool deletaAll(int pVenueID)
        {
            bool retVal = false;
            string qry;
            SqlCommand cmd;
            SqlConnection conn = SdlDB.newConnection();
            
            try
            {
                // This return is inside the try but before Open, so a venue ID of zero or less
                // never touches the database.
                if (pVenueID <= 0)
                    return false;

                qry = "DELETE FROM SdMonthRates WHERE VenueID = " + pVenueID;
                conn.Open();
                cmd = new SqlCommand(qry, conn);
                cmd.ExecuteNonQuery();
                conn.Close();

                retVal = true;
            }
            catch (Exception ee)
            {
                conn.Close();
                throw new Exception("Error deleting Rates \n", ee);
            }
    
            return retVal;
        }
    }
}
