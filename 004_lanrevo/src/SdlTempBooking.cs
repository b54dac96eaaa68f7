/*
 * Keeps a pending booking in the TempReservation table and its product lines in TempRoom, and
 * moves them between those tables and an in-memory object. A caller fills the properties and the
 * Products list, then calls save. save takes a new BookID from SdlDB.getNextValue, inserts the
 * header row, then inserts one TempRoom row per product under that BookID. load does the reverse
 * for a given BookID: it reads the header, then the rooms through loadRooms. The static methods
 * act on every header row that shares one VCS reference number, looking rows up, renaming them,
 * flagging them as saved or deleting them, and each call opens its own connection from
 * SdlDB.newConnection and wraps any database error in a new Exception naming the table.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;

namespace LANREVO
{
    /// <summary>
    /// An instance is written at most once. BookID stays -1 until save assigns one, and save only
    /// inserts, so an object that was loaded or already saved is not written again.
    /// </summary>
    public class SdlTempBooking
    {
        /// <summary>
        /// One product line of the booking, matching a TempRoom row column for column; Adults maps
        /// to the Pax column. This is a struct, so items read out of Products are boxed copies:
        /// changing a field on a copy leaves the list entry unchanged until the copy is stored
        /// back.
        /// </summary>
        public struct ProductInfo
        {
            public int ProductID;
            public DateTime DateArrive;
            public DateTime DateDepart;
            public int Adults;
            public int Child1;
            public int Child2;
            public int Child3;
            public string Description;
            public decimal Amount;
            public decimal DepositAmount;
            /// <summary>
            /// Written to the IsAccommodation column. loadRooms treats a NULL there as true.
            /// </summary>
            public bool IsAccom;
        };

        /// <summary>
        /// The result of GetReserType: BookNow when IsActivity is false, Activity when it is true,
        /// and None when no row matches or the column is NULL.
        /// </summary>
        public enum ReserType
        {
            BookNow = 0,
            Activity = 1,
            None = 2
        }

        /// <summary>
        /// Any value of 0 or less marks a booking with no TempReservation row yet. save tests this
        /// to decide whether to insert.
        /// </summary>
        private int mBookID = -1;
        private int mVenueID;
        private int mChannelID;
        private string mTitle;
        private string mLastName;
        private string mFirstName;
        private string mPhone;
        private string mCell;
        private string mAddress;
        private string mCity;
        private string mProvince;
        private string mCountry;
        private string mPostalCode;
        private string mEmail;
        private string mRemarks;
        /// <summary>
        /// Holds boxed ProductInfo values. The foreach in saveRooms casts each item to ProductInfo,
        /// so any other item type throws InvalidCastException part way through the save.
        /// </summary>
        private System.Collections.ArrayList mProducts;
        private DateTime mDateCreated;
        /// <summary>
        /// load falls back to "12:00" when the column is NULL, while a new object starts with an
        /// empty string.
        /// </summary>
        private string mETA;
        private string mVCSRefNum;
        private int mFromVenueID;
        private int mFromChannelID;
        private string mBusinessSource;
        private int mAccountID;
        /// <summary>
        /// These five fields are set only through write-only properties and are only sent in the
        /// insert. load never reads them back, so on a loaded object they keep their defaults: null
        /// strings, zero and false.
        /// </summary>
        private string mVCSTerminal;
        private float mCommissionPerc;
        private Decimal mCommissionAmount;
        private string mBookedByName;
        private bool mCommDeducted;
        /// <summary>
        /// Mirrors the Saved column after load. save neither writes that column nor changes this
        /// flag, and UpdateBookingSaved changes only the column.
        /// </summary>
        private bool mSaved = false;
        private bool mIsActivity = false;

        /// <summary>
        /// Gives string fields empty values and id fields -1, so that save has a value for most
        /// parameters. DateCreated takes the construction time, and that is what save inserts
        /// unless it is overwritten.
        /// </summary>
        public SdlTempBooking()
        {
            mBookID = -1;
            mVenueID = -1;
            mChannelID = -1;
            mTitle = "";
            mLastName = "";
            mFirstName = "";
            mPhone = "";
            mCell = "";
            mAddress = "";
            mCity = "";
            mProvince = "";
            mCountry = "";
            mPostalCode = "";
            mEmail = "";
            mRemarks = "";
            mProducts = new System.Collections.ArrayList();
            mDateCreated = DateTime.Now;
            mETA = "";
            mVCSRefNum = "";
            mFromVenueID = -1;
            mFromChannelID = -1;
            mBusinessSource = "";
            mAccountID = -1;
            mSaved = false;
            mIsActivity = false;
        }

        public bool IsActivity
        {
            get { return mIsActivity; }
            set { mIsActivity = value; }
        }

        /// <summary>
        /// Write-only, like the four properties after it: the value reaches the database only
        /// through the insert in save.
        /// </summary>
        public bool CommDeducted
        {
            set { mCommDeducted = value; }
        }

        public string BookedByName
        {
            set { mBookedByName = value; }
        }

        public Decimal CommissionAmount
        {
            set { mCommissionAmount = value; }
        }

        public string VCSTerminal
        {
            set { mVCSTerminal = value; }
        }

        public float CommissionPerc
        {
            set { mCommissionPerc = value; }
        }

        /// <summary>
        /// Read-only here; its value comes only from load.
        /// </summary>
        public bool Saved
        {
            get { return mSaved; }
        }

        public int AccountID
        {
            get { return mAccountID; }
            set { mAccountID = value; }
        }

        public string BusinessSource
        {
            get { return mBusinessSource; }
            set { mBusinessSource = value; }
        }

        public int FromVenueID
        {
            get { return mFromVenueID; }
            set { mFromVenueID = value; }
        }

        public int FromChannelID
        {
            get { return mFromChannelID; }
            set { mFromChannelID = value; }
        }

        public string ETA
        {
            get { return mETA; }
            set { mETA = value; }
        }

        /// <summary>
        /// load does not read this column, so a loaded object keeps the time at which it was
        /// constructed.
        /// </summary>
        public DateTime DateCreated
        {
            get { return mDateCreated; }
            set { mDateCreated = value; }
        }

        /// <summary>
        /// Setting a positive value makes save skip the insert and return false.
        /// </summary>
        public int BookID
        {
            get { return mBookID; }
            set { mBookID = value; }
        }

        public int VenueID
        {
            get { return mVenueID; }
            set { mVenueID = value; }
        }

        public int ChannelID
        {
            get { return mChannelID; }
            set { mChannelID = value; }
        }

        public string Title
        {
            get { return mTitle; }
            set { mTitle = value; }
        }

        public string LastName
        {
            get { return mLastName; }
            set { mLastName = value; }
        }

        public string FirstName
        {
            get { return mFirstName; }
            set { mFirstName = value; }
        }

        public string Phone
        {
            get { return mPhone; }
            set { mPhone = value; }
        }

        public string Cell
        {
            get { return mCell; }
            set { mCell = value; }
        }

        public string Address
        {
            get { return mAddress; }
            set { mAddress = value; }
        }

        public string City
        {
            get { return mCity; }
            set { mCity = value; }
        }

        public string Province
        {
            get { return mProvince; }
            set { mProvince = value; }
        }

        public string Country
        {
            get { return mCountry; }
            set { mCountry = value; }
        }

        public string PostalCode
        {
            get { return mPostalCode; }
            set { mPostalCode = value; }
        }

        public string Email
        {
            get { return mEmail; }
            set { mEmail = value; }
        }

        public string Remarks
        {
            get { return mRemarks; }
            set { mRemarks = value; }
        }

        /// <summary>
        /// The setter replaces the list itself. A null list makes saveRooms return false, after
        /// save has already inserted the header.
        /// </summary>
        public System.Collections.ArrayList Products
        {
            get { return mProducts; }
            set { mProducts = value; }
        }

        /// <summary>
        /// Reads and writes mVCSRefNum, the value stored in the VCSRefNum column that the static
        /// methods match on.
        /// </summary>
        public string VCFRefNum
        {
            get { return mVCSRefNum; }
            set { mVCSRefNum = value; }
        }

        /// <summary>
        /// Fills this object from the TempReservation row with pBookID, then replaces Products with
        /// that booking's TempRoom rows. If no header row matches, the fields keep their current
        /// values but the room query still runs, so Products becomes an empty list when there are
        /// no rooms either. An id of zero or less returns at once without touching the object.
        /// </summary>
        public void load(int pBookID)
        {

            string SQL;
            SqlCommand _cmd;
            SqlDataReader _datRead;

            SqlConnection _sqlConn = SdlDB.newConnection();

            if (pBookID <= 0)
            {//Nothing to load
                return;
            }

            try
            {

                // The positions in this column list are the ordinals read below. Adding or
                // reordering a column means shifting every index that follows it.
                SQL = "SELECT VenueID, Title, LastName, FirstName, Phone, Cell, Email, "
                        + "Address, City, Province, PostalCode, Country, Remarks, ETA, VCSRefNum, ChannelID, FromVenueID, "
                        + "BusinessSource, AccountID, Saved, FromChannelID, IsActivity FROM "
                        + "TempReservation WHERE BookID=" + pBookID;

                _sqlConn.Open();

                _cmd = new SqlCommand(SQL, _sqlConn);
                _datRead = _cmd.ExecuteReader();

                // Only the first matching row is read.
                if (_datRead.Read())
                {//There is one in the database
                    // Id columns go through SdlDB.SQLGetId, and each text column turns NULL into
                    // an empty string, so none of the string fields read here ends up null.
                    mVenueID = SdlDB.SQLGetId(_datRead, 0);
                    mTitle = ((_datRead.IsDBNull(1)) ? "" : _datRead.GetString(1));
                    mLastName = ((_datRead.IsDBNull(2)) ? "" : _datRead.GetString(2));
                    mFirstName = ((_datRead.IsDBNull(3)) ? "" : _datRead.GetString(3));
                    mPhone = ((_datRead.IsDBNull(4)) ? "" : _datRead.GetString(4));
                    mCell = ((_datRead.IsDBNull(5)) ? "" : _datRead.GetString(5));
                    mEmail = ((_datRead.IsDBNull(6)) ? "" : _datRead.GetString(6));
                    mAddress = ((_datRead.IsDBNull(7)) ? "" : _datRead.GetString(7));
                    mCity = ((_datRead.IsDBNull(8)) ? "" : _datRead.GetString(8));
                    mProvince = ((_datRead.IsDBNull(9)) ? "" : _datRead.GetString(9));
                    mPostalCode = ((_datRead.IsDBNull(10)) ? "" : _datRead.GetString(10));
                    mCountry = ((_datRead.IsDBNull(11)) ? "" : _datRead.GetString(11));
                    mRemarks = ((_datRead.IsDBNull(12)) ? "" : _datRead.GetString(12));
                    mETA = (_datRead.IsDBNull(13)) ? "12:00" : _datRead.GetString(13);
                    mVCSRefNum = (_datRead.IsDBNull(14)) ? "" : _datRead.GetString(14);
                    mChannelID = SdlDB.SQLGetId(_datRead, 15);
                    mFromVenueID = SdlDB.SQLGetId(_datRead, 16);
                    mBusinessSource = ((_datRead.IsDBNull(17)) ? "" : _datRead.GetString(17));
                    mAccountID = SdlDB.SQLGetId(_datRead, 18);
                    // Saved has no NULL check, so a NULL in that column makes GetBoolean throw,
                    // and the catch rethrows it as the wrapped exception.
                    mSaved = _datRead.GetBoolean(19);
                    mFromChannelID = SdlDB.SQLGetId(_datRead, 20);
                    // NULL counts as false here, unlike IsAccommodation in loadRooms, where NULL
                    // counts as true.
                    mIsActivity = (!_datRead.IsDBNull(21) && (_datRead.GetBoolean(21) == true));
                }

                // The reader and connection are closed before loadRooms runs, because it opens its
                // own connection.
                _datRead.Close();
                _sqlConn.Close();

                mProducts = loadRooms(pBookID);

            }

            catch (Exception e)
            {
                _sqlConn.Close();
                throw new Exception("TempReservation : Error in TempReservation table, could not read temp reservation details...\n", e);
            }

        }

        /// <summary>
        /// Reads every TempRoom row for pBookID into a new list of ProductInfo values, in the order
        /// the server returns them. With no rows the list is empty, not null.
        /// </summary>
        private System.Collections.ArrayList loadRooms(int pBookID)
        {

            string _stSQL;

            SqlCommand _cmd;
            SqlDataReader _datRead;

            // One struct variable is reused for every row. Add boxes a copy, so each list entry
            // keeps its own values. Every field is assigned on each pass, which the compiler
            // requires before the struct can be boxed.
            ProductInfo _product;
            System.Collections.ArrayList _products = new System.Collections.ArrayList();

            SqlConnection _sqlConn = SdlDB.newConnection();

            try
            {

                _stSQL =
                        "SELECT ProductID, "
                            + "DateArrive, "
                            + "DateDepart, "
                            + "Pax, "
                            + "Child1, "
                            + "Child2, "
                            + "Child3, "
                            + "Description, "
                            + "Amount, "
                            + "IsAccommodation, "
                            + "DepositAmount "
                            + "FROM TempRoom WHERE BookID=" + pBookID;

                _sqlConn.Open();

                _cmd = new SqlCommand(_stSQL, _sqlConn);
                _datRead = _cmd.ExecuteReader();


                while (_datRead.Read())
                {

                    // NULL defaults are -1 for the product id and guest counts, the current time
                    // for dates, an empty string for the description, and zero for both amounts.
                    _product.ProductID = ((_datRead.IsDBNull(0)) ? -1 : _datRead.GetInt32(0));
                    _product.DateArrive = ((_datRead.IsDBNull(1)) ? DateTime.Now : _datRead.GetDateTime(1));
                    _product.DateDepart = ((_datRead.IsDBNull(2)) ? DateTime.Now : _datRead.GetDateTime(2));
                    _product.Adults = ((_datRead.IsDBNull(3)) ? -1 : _datRead.GetInt32(3));
                    _product.Child1 = ((_datRead.IsDBNull(4)) ? -1 : _datRead.GetInt32(4));
                    _product.Child2 = ((_datRead.IsDBNull(5)) ? -1 : _datRead.GetInt32(5));
                    _product.Child3 = ((_datRead.IsDBNull(6)) ? -1 : _datRead.GetInt32(6));
                    _product.Description = ((_datRead.IsDBNull(7)) ? "" : _datRead.GetString(7));
                    _product.Amount = ((_datRead.IsDBNull(8)) ? 0.0M : _datRead.GetDecimal(8));
                    _product.IsAccom = (_datRead.IsDBNull(9) || (_datRead.GetBoolean(9) == true));
                    _product.DepositAmount = ((_datRead.IsDBNull(10)) ? 0.0M : _datRead.GetDecimal(10));

                    // The order of entries is the order in which saveRooms later inserts them.
                    _products.Add(_product);
                }

                _datRead.Close();
                _sqlConn.Close();

            }

            catch (Exception e)
            {
                _sqlConn.Close();
                throw new Exception("TempRoom : Error in TempRoom table, could not read room details...\n", e);
            }

            return _products;
        }

        /// <summary>
        /// Inserts a new booking and its products. It returns true only when the header insert
        /// affected exactly one row and every product insert did too. With BookID already positive
        /// nothing is written and false is returned. The header and the rooms are separate inserts,
        /// so a failure among the rooms leaves the header row in the table.
        /// </summary>
        public bool save()
        {
            bool _valid = false;

            string _sqlSt;

            SqlCommand _sqlCmd;

            SqlConnection _sqlConn = SdlDB.newConnection();

            /* FIND KEY SEQUENCE NUMBERS */

            if (mBookID <= 0)
            {//New Reservation

                // getNextValue receives the connection before it is opened here and returns the
                // next BookID for TempReservation. A negative result stops the save before any
                // insert.
                mBookID = SdlDB.getNextValue(_sqlConn, "BookID", "TempReservation");

                if (mBookID < 0)
                {
                    // mBookID already holds the negative value at this point, so a later call to
                    // save on the same object tries again.
                    throw new Exception("TempReservation : Error: Reservation Sequence returned -1");
                }

                /* INSERT RESERVATION */
                _sqlSt =
               "INSERT INTO TempReservation ( "
                       + "VenueID,"
                       + "Title,"
                       + "LastName,"
                       + "FirstName,"
                       + "Phone,"
                       + "Cell,"
                       + "Email,"
                       + "Address,"
                       + "City,"
                       + "Province,"
                       + "PostalCode,"
                       + "Country,"
                       + "Remarks,"
                       + "BookID,"
                       + "DateCreated,"
                       + "ETA,"
                       + "VCSRefNum,"
                       + "ChannelID,"
                       + "FromVenueID,"
                       + "BusinessSource,"
                       + "AccountID,"
                       + "VCSTerminal,"
                       + "CommissionPerc,"
                       + "CommissionAmount,"
                       + "BookedByName,"
                       + "CommissionDeducted,"
                       + "FromChannelID,"
                       + "IsActivity)"
                       + "VALUES ("
                       + "@VenueID,"
                       + "@Title,"
                       + "@LastName,"
                       + "@FirstName,"
                       + "@Phone,"
                       + "@Cell,"
                       + "@Email,"
                       + "@Address,"
                       + "@City,"
                       + "@Province,"
                       + "@PostalCode,"
                       + "@Country,"
                       + "@Remarks,"
                       + "@BookID,"
                       + "@DateCreated,"
                       + "@ETA,"
                       + "@VCSRefNum,"
                       + "@ChannelID,"
                       + "@FromVenueID,"
                       + "@BusinessSource,"
                       + "@AccountID,"
                       + "@VCSTerminal,"
                       + "@CommissionPerc,"
                       + "@CommissionAmount,"
                       + "@BookedByName,"
                       + "@CommissionDeducted,"
                       + "@FromChannelID,"
                       + "@IsActivity)";

                _sqlConn.Open();

                _sqlCmd = new SqlCommand(_sqlSt, _sqlConn);

                // Ids go through SdlDB.SQLSetIdParm and text through SdlDB.setStringPar. The
                // second argument to setStringPar is false for LastName, Phone, ETA, VCSRefNum and
                // BusinessSource, and true for every other text field.
                _sqlCmd.Parameters.Add("@VenueID", System.Data.SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mVenueID);
                _sqlCmd.Parameters.Add("@Title", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar(mTitle, true);
                _sqlCmd.Parameters.Add("@LastName", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar(mLastName, false);
                _sqlCmd.Parameters.Add("@FirstName", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar(mFirstName, true);
                _sqlCmd.Parameters.Add("@Phone", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar(mPhone, false);
                _sqlCmd.Parameters.Add("@Cell", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar(mCell, true);
                _sqlCmd.Parameters.Add("@Email", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar(mEmail, true);
                _sqlCmd.Parameters.Add("@Address", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar(mAddress, true);
                _sqlCmd.Parameters.Add("@City", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar(mCity, true);
                _sqlCmd.Parameters.Add("@Province", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar(mProvince, true);
                _sqlCmd.Parameters.Add("@PostalCode", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar(mPostalCode, true);
                _sqlCmd.Parameters.Add("@Country", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar(mCountry, true);
                _sqlCmd.Parameters.Add("@Remarks", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar(mRemarks, true);
                _sqlCmd.Parameters.Add("@BookID", System.Data.SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mBookID);
                // DateCreated and the commission and flag values below are sent as stored, with no
                // helper.
                _sqlCmd.Parameters.Add("@DateCreated", System.Data.SqlDbType.DateTime).Value = mDateCreated;
                _sqlCmd.Parameters.Add("@ETA", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar(mETA, false);
                _sqlCmd.Parameters.Add("@VCSRefNum", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar(mVCSRefNum, false);
                _sqlCmd.Parameters.Add("@ChannelID", System.Data.SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mChannelID);
                _sqlCmd.Parameters.Add("@FromVenueID", System.Data.SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mFromVenueID);
                _sqlCmd.Parameters.Add("@BusinessSource", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar(mBusinessSource, false);
                _sqlCmd.Parameters.Add("@AccountID", System.Data.SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mAccountID);
                _sqlCmd.Parameters.Add("@VCSTerminal", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar(mVCSTerminal, true);
                _sqlCmd.Parameters.Add("@CommissionPerc", System.Data.SqlDbType.Real).Value = mCommissionPerc;
                _sqlCmd.Parameters.Add("@CommissionAmount", System.Data.SqlDbType.Money).Value = mCommissionAmount;
                _sqlCmd.Parameters.Add("@BookedByName", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar(mBookedByName, true);
                _sqlCmd.Parameters.Add("@CommissionDeducted", System.Data.SqlDbType.Bit).Value = mCommDeducted;
                _sqlCmd.Parameters.Add("@FromChannelID", System.Data.SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mFromChannelID);
                _sqlCmd.Parameters.Add("@IsActivity", System.Data.SqlDbType.Bit).Value = mIsActivity;
                // Only the execute sits in this try. A failure in Open or in building the
                // parameters above leaves the method without the wrapping message.
                try
                {
                    // A count other than one, including zero, makes _valid false, and the method
                    // then returns false without writing rooms.
                    _valid = (_sqlCmd.ExecuteNonQuery() == 1);

                    _sqlConn.Close();
                }

                catch (Exception e)
                {
                    _sqlConn.Close();
                    throw new Exception("Could not insert TempReservation info into database...\n", e);
                }
                // The rooms are written only after the header succeeds, and their result becomes
                // the method's result.
                if (_valid == true)
                {//Saved the booking details
                    _valid = saveRooms();
                }
                else
                {
                    return false;
                }
            }
            return _valid;
        }

        /// <summary>
        /// Inserts one TempRoom row for each entry in Products, all on one connection and all
        /// tagged with the current mBookID, stopping at the first insert that does not affect
        /// exactly one row. A null list returns false, and so does an empty list, because _valid is
        /// then never set. Arrive and depart values are cut to their date part, so times of day are
        /// not stored.
        /// </summary>
        private bool saveRooms()
        {
            bool _valid = false;

            string _sqlSt;

            SqlCommand _sqlCmd;

            SqlConnection _sqlConn = SdlDB.newConnection();

            if (mProducts == null)
            {//No products to save
                return false;
            }

            /* INSERT RESERVATION ROOM */

            _sqlSt = "INSERT INTO TempRoom ( "
                   + "ProductID,"
                   + "DateArrive,"
                   + "DateDepart,"
                   + "Pax,"
                   + "Child1,"
                   + "Child2,"
                   + "Child3,"
                   + "Description,"
                   + "Amount,"
                   + "IsAccommodation,"
                   + "DepositAmount,"
                   + "BookID)"
                   + "VALUES ("
                   + "@ProductID,"
                   + "@DateArrive,"
                   + "@DateDepart,"
                   + "@Pax,"
                   + "@Child1,"
                   + "@Child2,"
                   + "@Child3,"
                   + "@Description,"
                   + "@Amount,"
                   + "@IsAccommodation,"
                   + "@DepositAmount,"
                   + "@BookID)";

            try
            {
                // Here the connection is opened inside the try, unlike in save, so an Open failure
                // is wrapped too.
                _sqlConn.Open();

                foreach (ProductInfo _product in mProducts)
                {
                    // A new command is built for each product, so each insert gets its own set of
                    // parameters.
                    _sqlCmd = new SqlCommand(_sqlSt, _sqlConn);
                    // Per-product ids, guest counts and the BookID go through SdlDB.SQLSetIdStr, a
                    // different helper from the header's SQLSetIdParm.
                    _sqlCmd.Parameters.Add("@ProductID", System.Data.SqlDbType.Int).Value = SdlDB.SQLSetIdStr(_product.ProductID);
                    _sqlCmd.Parameters.Add("@DateArrive", System.Data.SqlDbType.DateTime).Value = (_product.DateArrive).Date;
                    _sqlCmd.Parameters.Add("@DateDepart", System.Data.SqlDbType.DateTime).Value = (_product.DateDepart).Date;
                    _sqlCmd.Parameters.Add("@Pax", System.Data.SqlDbType.Int).Value = SdlDB.SQLSetIdStr(_product.Adults);
                    _sqlCmd.Parameters.Add("@Child1", System.Data.SqlDbType.Int).Value = SdlDB.SQLSetIdStr(_product.Child1);
                    _sqlCmd.Parameters.Add("@Child2", System.Data.SqlDbType.Int).Value = SdlDB.SQLSetIdStr(_product.Child2);
                    _sqlCmd.Parameters.Add("@Child3", System.Data.SqlDbType.Int).Value = SdlDB.SQLSetIdStr(_product.Child3);
                    _sqlCmd.Parameters.Add("@Description", System.Data.SqlDbType.VarChar).Value = _product.Description;
                    _sqlCmd.Parameters.Add("@Amount", System.Data.SqlDbType.Decimal).Value = _product.Amount;
                    _sqlCmd.Parameters.Add("@IsAccommodation", System.Data.SqlDbType.Bit).Value = _product.IsAccom;
                    _sqlCmd.Parameters.Add("@DepositAmount", System.Data.SqlDbType.Decimal).Value = _product.DepositAmount;
                    _sqlCmd.Parameters.Add("@BookID", System.Data.SqlDbType.Int).Value = SdlDB.SQLSetIdStr(mBookID);

                    _valid = (_sqlCmd.ExecuteNonQuery() == 1);

                    if (_valid == false)
                    {
                        // Returning here keeps the rows already inserted, along with the header.
                        return false;
                    }
                }

                _sqlConn.Close();

            }

            catch (Exception e)
            {
                _sqlConn.Close();
                throw new Exception("Could not insert TempReservation info into database...\n", e);
            }

            return _valid;

        }

        /// <summary>
        /// Removes every temp booking that shares pVCSRef: first all their TempRoom rows, then
        /// their TempReservation rows. A null reference is matched as an empty string.
        /// </summary>
        public static void delete(string pVCSRef)
        {
            SqlCommand cmd;
            SqlConnection conn = SdlDB.newConnection();

            try
            {
                string SQL = "DELETE FROM TempRoom WHERE BookID IN (SELECT BookID FROM TempReservation WHERE VCSRefNum=@VCSRefNum)";

                conn.Open();

                cmd = new SqlCommand(SQL, conn);
                cmd.Parameters.Add("@VCSRefNum", System.Data.SqlDbType.VarChar).Value = pVCSRef ?? "";

                // The headers are deleted only when this statement removed at least one room, so
                // headers that have no rooms stay in the table.
                if (cmd.ExecuteNonQuery() > 0)
                {//Deleted the rooms - now delete the head

                    SQL = "DELETE FROM TempReservation WHERE VCSRefNum=@VCSRefNum";

                    cmd = new SqlCommand(SQL, conn);
                    cmd.Parameters.Add("@VCSRefNum", System.Data.SqlDbType.VarChar).Value = pVCSRef ?? "";
                    cmd.ExecuteNonQuery();
                }

                conn.Close();
            }

            catch (Exception e)
            {
                conn.Close();
                throw new Exception("TempReservation : Error in TempReservation table, could not delete selected Reservation details...\n", e);
            }
        }

        /// <summary>
        /// Reads IsActivity from one row with the reference. TOP 1 has no ORDER BY, so when several
        /// rows share the reference, the one used is whichever the server returns first.
        /// </summary>
        public static ReserType GetReserType(string pVCSRefNum)
        {
            ReserType retType = ReserType.None;

            string _stSQL;

            SqlCommand _cmd;
            SqlDataReader _datRead;

            SqlConnection _sqlConn = SdlDB.newConnection();

            try
            {
                _sqlConn.Open();

                _stSQL = "SELECT TOP 1 IsActivity FROM TempReservation WHERE VCSRefNum=@VCSRefNum";

                _cmd = new SqlCommand(_stSQL, _sqlConn);
                _cmd.Parameters.Add("@VCSRefNum", System.Data.SqlDbType.VarChar).Value = pVCSRefNum ?? "";
                _datRead = _cmd.ExecuteReader();

                if (_datRead.Read())
                {
                    if (!_datRead.IsDBNull(0))
                    {
                        if (_datRead.GetBoolean(0))
                            retType = ReserType.Activity;
                        else
                            retType = ReserType.BookNow;
                    }
                }

                _datRead.Close();
                _sqlConn.Close();
            }

            catch (Exception e)
            {
                _sqlConn.Close();
                throw new Exception("TempReservation : Error in TempReservation table, could not get BookIDs...\n", e);
            }

            return retType;
        }

        /// <summary>
        /// Returns the BookID of every TempReservation row holding the reference, so one reference
        /// can yield several ids. No match gives an empty list.
        /// </summary>
        public static List<int> GetBookIDs(string pVCSRefNum)
        {

            List<int> list = new List<int>();
            string _stSQL;

            SqlCommand _cmd;
            SqlDataReader _datRead;

            SqlConnection _sqlConn = SdlDB.newConnection();

            try
            {
                _sqlConn.Open();

                _stSQL = "SELECT BookID FROM TempReservation WHERE VCSRefNum=@VCSRefNum";

                _cmd = new SqlCommand(_stSQL, _sqlConn);
                _cmd.Parameters.Add("@VCSRefNum", System.Data.SqlDbType.VarChar).Value = pVCSRefNum ?? "";
                _datRead = _cmd.ExecuteReader();

                while (_datRead.Read())
                {
                    list.Add(_datRead.GetInt32(0));
                }

                _datRead.Close();
                _sqlConn.Close();
            }

            catch (Exception e)
            {
                _sqlConn.Close();
                throw new Exception("TempReservation : Error in TempReservation table, could not get BookIDs...\n", e);
            }

            return list;
        }

        /// <summary>
        /// Moves every row from the old reference to the new one in a single statement, and does
        /// not report when no row matches. Null arguments become empty strings, so passing null as
        /// the old value changes rows whose reference is empty.
        /// </summary>
        public static void UpdateVCSRef(string pOldVCSRefNum, string pNewVCSRefNum)
        {
            string SQL;

            SqlCommand _cmd;
            SqlConnection _sqlConn = SdlDB.newConnection();

            try
            {
                _sqlConn.Open();
                SQL = "UPDATE TempReservation SET VCSRefNum=@NewVCSRefNum  WHERE VCSRefNum=@OldVCSRefNum";

                _cmd = new SqlCommand(SQL, _sqlConn);
                _cmd.Parameters.Add("@NewVCSRefNum", System.Data.SqlDbType.VarChar).Value = pNewVCSRefNum ?? "";
                _cmd.Parameters.Add("@OldVCSRefNum", System.Data.SqlDbType.VarChar).Value = pOldVCSRefNum ?? "";
                _cmd.ExecuteNonQuery();

                _sqlConn.Close();
            }

            catch (Exception e)
            {
                _sqlConn.Close();
                throw new Exception("TempReservation : Error in TempReservation table, could not update VCS reference...\n", e);
            }
        }

        /// <summary>
        /// Sets WebResNumber on the header with pBookID and returns whether any row changed.
        /// Negative ids return false at once, while zero still runs the update and finds whatever
        /// row has that id.
        /// </summary>
        public static bool UpdateWebResNumber(int pBookID, string pWebResNumber)
        {
            string SQL;

            SqlCommand _cmd;
            SqlConnection _sqlConn = SdlDB.newConnection();

            if (pBookID < 0)
                return false;

            bool bResult = false;
            try
            {
                _sqlConn.Open();
                // The id is an int appended as digits, while the web number travels as a
                // parameter.
                SQL = "UPDATE TempReservation SET WebResNumber=@WebResNumber  WHERE BookID=" + pBookID;

                _cmd = new SqlCommand(SQL, _sqlConn);
                _cmd.Parameters.Add("@WebResNumber", System.Data.SqlDbType.VarChar).Value = pWebResNumber ?? "";
                bResult = _cmd.ExecuteNonQuery() > 0;    

                _sqlConn.Close();
            }

            catch (Exception e)
            {
                _sqlConn.Close();
                throw new Exception("TempReservation : Error in TempReservation table, could not update booking (BookID : " + pBookID + ", Webresnumber : " + pWebResNumber + ")...\n", e);
            }

            return bResult;
        }

        /// <summary>
        /// Builds one "venue name - web number" string per header with the reference, taking the
        /// name from SdVenues, so a name "Lodge" and a web number "W1" give "Lodge - W1". A null or
        /// empty reference returns null rather than an empty list.
        /// </summary>
        public static List<string> GetWebResNumbers(string pVCSRef)
        {
            string SQL;

            SqlCommand _cmd;
            SqlConnection _sqlConn = SdlDB.newConnection();

            SqlDataReader _datRead;

            List<string> retList = new List<string>();
            if (string.IsNullOrEmpty(pVCSRef))
                return null;

            try
            {
                SQL = "SELECT (SELECT ven.Name FROM SdVenues AS ven WHERE ven.VenueID = tmp.VenueID) + ' - ' + tmp.WebResNumber FROM TempReservation AS tmp WHERE tmp.VCSRefNum=@VCSRefNum";

                _sqlConn.Open();

                _cmd = new SqlCommand(SQL, _sqlConn);
                _cmd.Parameters.Add("@VCSRefNum", System.Data.SqlDbType.VarChar).Value = pVCSRef;
                _datRead = _cmd.ExecuteReader();

                while (_datRead.Read())
                {
                    // In SQL Server, joining strings with + gives NULL when either part is NULL
                    // (its default setting), so a header whose venue name or WebResNumber is
                    // missing is left out.
                    if (!_datRead.IsDBNull(0))
                        retList.Add(SdlDB.SQLGetString(_datRead, 0));
                }

                _datRead.Close();

                _sqlConn.Close();
            }

            catch (Exception e)
            {
                _sqlConn.Close();
                throw new Exception("TempReservation : Error in TempReservation table, could not get WebResNumber (VCSRefNum : " + pVCSRef + ")...\n", e);
            }

            return retList;
        }


        /// <summary>
        /// Flags every header with the reference as saved. After this, GetBookingEmail with its
        /// default check no longer finds those rows.
        /// </summary>
        public static void UpdateBookingSaved(string pVCSRefNum)
        {
            string SQL;

            SqlCommand _cmd;
            SqlConnection _sqlConn = SdlDB.newConnection();

            try
            {
                _sqlConn.Open();
                // The value from SdlDB.SQLBoolean(true) is spliced into the SQL text inside single
                // quotes, while GetBookingEmail splices SQLBoolean(false) without quotes.
                SQL = "UPDATE TempReservation SET Saved='" + SdlDB.SQLBoolean(true) + "'  WHERE VCSRefNum=@VCSRefNum";

                _cmd = new SqlCommand(SQL, _sqlConn);
                _cmd.Parameters.Add("@VCSRefNum", System.Data.SqlDbType.VarChar).Value = pVCSRefNum ?? "";
                _cmd.ExecuteNonQuery();

                _sqlConn.Close();
            }

            catch (Exception e)
            {
                _sqlConn.Close();
                throw new Exception("TempReservation : Error in TempReservation table, could not update booking (VCS Reference " + pVCSRefNum + ")...\n", e);
            }
        }

        /// <summary>
        /// Returns the venue and channel of one header with the reference through the out
        /// parameters, both -1 when no row matches. TOP 1 without ORDER BY leaves the choice of row
        /// to the server.
        /// </summary>
        public static void GetTop1VenueIDAndChannelID(string pVCSRefNum, out int pVenueID, out int pChannelID)
        {
            pVenueID = -1;
            pChannelID = -1;

            string _stSQL;

            SqlCommand _cmd;
            SqlDataReader _datRead;

            SqlConnection _sqlConn = SdlDB.newConnection();

            try
            {
                _sqlConn.Open();

                _stSQL = "SELECT TOP 1 VenueID, ChannelID FROM TempReservation WHERE VCSRefNum=@VCSRefNum";

                _cmd = new SqlCommand(_stSQL, _sqlConn);
                _cmd.Parameters.Add("@VCSRefNum", System.Data.SqlDbType.VarChar).Value = pVCSRefNum ?? "";
                _datRead = _cmd.ExecuteReader();

                if (_datRead.Read())
                {
                    pVenueID = SdlDB.SQLGetId(_datRead, 0);
                    pChannelID = SdlDB.SQLGetId(_datRead, 1);
                }

                _datRead.Close();
                _sqlConn.Close();

            }

            catch (Exception e)
            {
                _sqlConn.Close();
                throw new Exception("TempReservation : Error in TempReservation table, could not get VenueID...\n", e);
            }
        }

        /// <summary>
        /// The default overload searches only rows not yet saved.
        /// </summary>
        public static string GetBookingEmail(string pVCSRef)
        {
            return GetBookingEmail(pVCSRef, true);
        }

        /// <summary>
        /// Returns the email of the first matching header, or an empty string when none matches.
        /// </summary>
        public static string GetBookingEmail(string pVCSRef, bool pCheckIfSaved)
        {
            string SQL;
            SqlConnection conn = SdlDB.newConnection();
            SqlCommand cmd;
            SqlDataReader dr;

            string email = "";

            try
            {
                SQL = "SELECT Email FROM TempReservation WHERE VCSRefNum=@VCSRefNum";

                // With the check on, rows already flagged by UpdateBookingSaved are excluded, so
                // the result is empty once a booking is saved.
                if (pCheckIfSaved)
                    SQL = SQL + " AND Saved=" + SdlDB.SQLBoolean(false);

                conn.Open();

                cmd = new SqlCommand(SQL, conn);
                cmd.Parameters.Add("@VCSRefNum", System.Data.SqlDbType.VarChar).Value = pVCSRef ?? "";
                dr = cmd.ExecuteReader();

                if (dr.Read())
                {
                    email = SdlDB.SQLGetString(dr, 0);
                }

                dr.Close();

                conn.Close();

                // Commas are replaced by dots, so "x,y" becomes "x.y". The emptiness check keeps a
                // null result from SQLGetString from reaching Replace.
                if(!string.IsNullOrEmpty(email))
                    email = email.Replace(',', '.');
            }

            catch (Exception e)
            {
                conn.Close();
                throw new Exception("TempReservation : Error in TempReservation table, could not load temp booking email for VCS ref : " + pVCSRef + "\n\n", e);

            }

            return email;
        }

        /// <summary>
        /// Builds a reference from the venue id and the current time. The parts are the venue id, a
        /// two-digit year, then month, day, hour, minute and second as two digits each, then the
        /// milliseconds. Zero or negative ids give an empty string. Two calls for one venue within
        /// the same millisecond return the same value.
        /// </summary>
        public static string RandomRefNumber(int pVenueID)
        {
            string r = "";
            if (pVenueID > 0)
            {
                DateTime dt = DateTime.Now;

                r = pVenueID.ToString();
                r += dt.ToString("yy");

                r += dt.Month.ToString("00");
                r += dt.Day.ToString("00");
                r += dt.Hour.ToString("00");
                r += dt.Minute.ToString("00");
                r += dt.Second.ToString("00");
                // The "00" format pads milliseconds to at least two digits, so 7 ms adds "07" and
                // 345 ms adds "345", which makes the total length vary by one.
                r += dt.Millisecond.ToString("00");
            }

            return r.Trim();
        }
    }


}
