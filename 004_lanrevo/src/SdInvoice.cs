/*
 * Represents one invoice row in SdInvoices, identified by invoice ID together with venue ID, plus
 * the transactions linked to it through SxInvoiceTransaction. Load reads the row, derives the
 * billed-to name from either the contact or the account, and then pulls the linked transactions
 * with GetTransactions. Save first totals Amount and Tax from the held transactions, then inserts
 * or updates the invoice row, and writes the transaction links with saveSXTableInfo only after
 * that write touched a row. ChangeInvoiceDate and VoidInvoice are static and update single columns
 * of an existing row without loading it. IDs of -1 mean unset throughout.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using LANREVO;

namespace LANREVO
{
    [System.Serializable]
    public class SdlInvoice
    {
        private int mInvoiceID;
        private int mUserID;
        private int mCancel_UserID;
        private int mRow_ReservationID;
        private int mContactID;
        private int mAccountID;
        private int mVenueID;
        private int mChannelID;
        private DateTime mDateCreated;
        private DateTime mCancel_Date;
        /// <summary>
        /// Billed-to name, filled only by Load from the computed InvTo column; Save never writes
        /// it.
        /// </summary>
        private string mInvoiceTo = "";
        private string mCancel_Reason;
        /// <summary>
        /// mAmount and mTax are overwritten by setInvoiceAmounts on every Save, so values set
        /// through the properties before saving are replaced by the transaction totals.
        /// </summary>
        private decimal mAmount;
        private decimal mTax;
        /// <summary>
        /// Transactions that Save links to this invoice. Load replaces this array with what
        /// GetTransactions returns.
        /// </summary>
        private SdlTransaction[] mTransactions;

        #region "Properties"
        public string InvoiceTo
        {
            get { return mInvoiceTo; }
            set { mInvoiceTo = value; }
        }

        public SdlTransaction[] Transactions
        {
            get { return mTransactions; }
            set { mTransactions = value; }
        }

        public int InvoiceID
        {
            get { return mInvoiceID; }
            set { mInvoiceID = value; }
        }

        public int UserID
        {
            get { return mUserID; }
            set { mUserID = value; }
        }

        public int Cancel_UserID
        {
            get { return mCancel_UserID; }
            set { mCancel_UserID = value; }
        }

        public int Row_ReservationID
        {
            get { return mRow_ReservationID; }
            set { mRow_ReservationID = value; }
        }

        public int ContactID
        {
            get { return mContactID; }
            set { mContactID = value; }
        }

        public int AccountID
        {
            get { return mAccountID; }
            set { mAccountID = value; }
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

        public DateTime DateCreated
        {
            get { return mDateCreated; }
            set { mDateCreated = value; }
        }

        public DateTime Cancel_Date
        {
            get { return mCancel_Date; }
            set { mCancel_Date = value; }
        }

        public string Cancel_Reason
        {
            get { return mCancel_Reason; }
            set { mCancel_Reason = value; }
        }

        public decimal Amount
        {
            get { return mAmount; }
            set { mAmount = value; }
        }

        public decimal Tax
        {
            get { return mTax; }
            set { mTax = value; }
        }
        #endregion

        public SdlInvoice()
        {
            initNew();
        }

        /// <summary>
        /// Resets every field so Load starts from a clean state. Both dates start at the current
        /// time, so a new invoice saved unchanged also stores today as its Cancel_Date.
        /// </summary>
        private void initNew()
        {
            mInvoiceID = -1;
            mUserID = -1;
            mCancel_UserID = -1;
            mRow_ReservationID = -1;
            mContactID = -1;
            mAccountID = -1;
            mVenueID = -1;
            mChannelID = -1;
            mDateCreated = DateTime.Now;
            mCancel_Date = DateTime.Now;
            mCancel_Reason = "";
            mAmount = 0;
            mTax = 0;
            mTransactions = null;
            mInvoiceTo = "";
        }

        /// <summary>
        /// The row must match both the invoice ID and the venue ID. Returns false for IDs of zero
        /// or below and when no row is found. Because initNew ran first, a miss leaves the object
        /// in its fresh state rather than holding stale values.
        /// </summary>
        public bool Load(int pInvoiceID, int pVenueID)
        {
            initNew();
            if (pInvoiceID <= 0)
                return false;

            bool blnretval = false;
            string strsql;
            SqlCommand clscmd;
            SqlDataReader clsReader;
            SqlConnection _conn = SdlDB.newConnection();

            try
            {
                // InvTo is the contact's first and last name joined by a space when ContactID is
                // not NULL, and otherwise the company name of the account. For example, first name
                // "A" and last name "B" give "A B".
                strsql = "SELECT I.InvoiceID,I.UserID,I.Cancel_UserID,I.Row_ReservationID,I.ContactID,I.AccountID,I.VenueID,I.ChannelID," +
                            "I.DateCreated,I.Cancel_Date,I.Cancel_Reason,I.Amount,I.Tax,(CASE " +
                                "WHEN (I.ContactID IS NOT NULL) " +
                                   "      THEN (SELECT (c.FirstName + ' ' + c.LastName) FROM SdContacts AS c WHERE c.Row_ContactID = I.ContactID) " +
                                   "      ELSE (SELECT a.CompanyName FROM SdAccounts AS a WHERE a.Row_AccountID = I.AccountID) end) as InvTo " +
                            "FROM SdInvoices AS I WHERE I.InvoiceID=" + pInvoiceID + " AND I.VenueID=" + pVenueID;

                _conn.Open();
                clscmd = new SqlCommand(strsql, _conn);
                clsReader = clscmd.ExecuteReader();
                if (clsReader.Read())
                {
                    blnretval = true;
                    mInvoiceID = SdlDB.SQLGetId(clsReader,0);
                    mUserID = SdlDB.SQLGetId(clsReader,1);
                    mCancel_UserID = SdlDB.SQLGetId(clsReader,2);
                    mRow_ReservationID = SdlDB.SQLGetId(clsReader,3);
                    mContactID = SdlDB.SQLGetId(clsReader,4);
                    mAccountID = SdlDB.SQLGetId(clsReader,5);
                    mVenueID = SdlDB.SQLGetId(clsReader,6);
                    mChannelID = SdlDB.SQLGetId(clsReader,7);
                    // NULL dates fall back to the current time rather than to DateTime.MinValue.
                    mDateCreated = (clsReader.IsDBNull(8)) ? DateTime.Now : clsReader.GetDateTime(8);
                    mCancel_Date = (clsReader.IsDBNull(9)) ? DateTime.Now : clsReader.GetDateTime(9);
                    mCancel_Reason = SdlDB.SQLGetString(clsReader, 10);
                    mAmount = SdlDB.SQLGetDecimal(clsReader,11);
                    mTax = SdlDB.SQLGetDecimal(clsReader,12);
                    mInvoiceTo = SdlDB.SQLGetString(clsReader, 13);
                }

                clsReader.Close();
                _conn.Close();

                // Runs after the reader is closed. On a miss mInvoiceID is still -1, so
                // GetTransactions returns null and Transactions stays null.
                mTransactions = GetTransactions(mInvoiceID, mVenueID);
            }
            catch (Exception ex)
            {
                _conn.Close();
                throw new Exception("SdlInvoice : Error in Invoice table, could not load Invoice (" + pInvoiceID + ")'s details...", ex);
            }
            return blnretval;
        }

        public bool Save()
        {
            bool blnretval = false;
            string strsql;
            SqlCommand clscmd;
            SqlConnection _conn = SdlDB.newConnection();

            try
            {
                // Totals are recomputed before anything is written, so the stored Amount and Tax
                // equal the sums over the Transactions held at save time.
                setInvoiceAmounts();

                // Any ID of zero or below is treated as new here, not only -1.
                if (mInvoiceID <= 0)
                {
                    // This overload of getNextValue also receives the venue ID. A negative result
                    // aborts the save before any SQL is built.
                    mInvoiceID = SdlDB.getNextValue(_conn, "InvoiceID", "SdInvoices", mVenueID);
                    if (mInvoiceID < 0)
                    {
                        throw new Exception("SdInvoices : Error: InvoiceID Sequence returned -1");
                    }

                    strsql = "INSERT INTO SdInvoices " +
                    "( UserID,Cancel_UserID,Row_ReservationID,ContactID,AccountID,VenueID," +
                    "ChannelID,DateCreated,Cancel_Date,Cancel_Reason,Amount,Tax,InvoiceID) " +
                    "VALUES (" + "@UserID,@Cancel_UserID,@Row_ReservationID,@ContactID,@AccountID,@VenueID," +
                    "@ChannelID,@DateCreated,@Cancel_Date,@Cancel_Reason,@Amount,@Tax,@InvoiceID)";
                }
                else
                {
                    strsql = "UPDATE SdInvoices SET UserID=@UserID,Cancel_UserID=@Cancel_UserID,Row_ReservationID=@Row_ReservationID," +
                    "ContactID=@ContactID,AccountID=@AccountID,VenueID=@VenueID,ChannelID=@ChannelID,DateCreated=@DateCreated," +
                    "Cancel_Date=@Cancel_Date,Cancel_Reason=@Cancel_Reason,Amount=@Amount,Tax=@Tax " +
                    "WHERE InvoiceID=@InvoiceID AND VenueID=@VenueID";
                }

                _conn.Open();
                clscmd = new SqlCommand(strsql, _conn);

                clscmd.Parameters.Add("@UserID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mUserID);
                clscmd.Parameters.Add("@Cancel_UserID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mCancel_UserID);
                clscmd.Parameters.Add("@Row_ReservationID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mRow_ReservationID);
                clscmd.Parameters.Add("@ContactID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mContactID);
                clscmd.Parameters.Add("@AccountID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mAccountID);
                clscmd.Parameters.Add("@VenueID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mVenueID);
                clscmd.Parameters.Add("@ChannelID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mChannelID);
                // Only the date part is stored, so 14:30 on a given day is saved as midnight of
                // that day. ChangeInvoiceDate, by contrast, stores the full value it is given.
                clscmd.Parameters.Add("@DateCreated", SqlDbType.DateTime).Value = mDateCreated.Date;
                clscmd.Parameters.Add("@Cancel_Date", SqlDbType.DateTime).Value = mCancel_Date.Date;
                clscmd.Parameters.Add("@Cancel_Reason", SqlDbType.VarChar).Value = SdlDB.setStringPar(mCancel_Reason, true);
                clscmd.Parameters.Add("@Amount", SqlDbType.Decimal).Value = mAmount;
                clscmd.Parameters.Add("@Tax", SqlDbType.Decimal).Value = mTax;
                clscmd.Parameters.Add("@InvoiceID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mInvoiceID);

                // True only when the INSERT or UPDATE touched a row. An UPDATE that matches no
                // invoice-and-venue pair returns false and skips the link step.
                blnretval = (clscmd.ExecuteNonQuery() > 0);
                _conn.Close();

                // Links are written on a separate connection, after the invoice row exists.
                if (blnretval)
                    saveSXTableInfo();
            }
            catch (Exception e)
            {
                _conn.Close();
                throw new Exception("Error saving SdlVenue ID " + mVenueID, e);
            }
            return blnretval;
        }
        
        /// <summary>
        /// Changes only DateCreated and keeps the time of day from pDate. Returns false when no
        /// invoice matches both IDs.
        /// </summary>
        public static bool ChangeInvoiceDate(int pInvoiceID, DateTime pDate, int pVenueID)
        {
            string strsql;
            SqlConnection _conn = SdlDB.newConnection();
            SqlCommand clscmd;
            bool blnRetVal = false;

            try
            {
                strsql = "UPDATE SdInvoices SET DateCreated=@DateCreated WHERE InvoiceID=@InvoiceID AND VenueID=@VenueID";

                _conn.Open();
                clscmd = new SqlCommand(strsql, _conn);
                clscmd.Parameters.Add("@DateCreated", SqlDbType.DateTime).Value = pDate;
                clscmd.Parameters.Add("@InvoiceID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(pInvoiceID);
                clscmd.Parameters.Add("@VenueID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(pVenueID);

                blnRetVal = (clscmd.ExecuteNonQuery() > 0);
                _conn.Close();
            }
            catch (Exception e)
            {
                _conn.Close();
                throw new Exception("Could not update Invoice", e);
            }
            return blnRetVal;
        }

        /// <summary>
        /// Voiding marks the row rather than deleting it. Cancel_Date gets the current date and
        /// time, and the reason and the cancelling user are recorded. Returns false when no row
        /// matches.
        /// </summary>
        public static bool VoidInvoice(int pInoviceID, string pReason, int pUserID, int pVenueID)
        {
            string strsql;
            SqlConnection _conn = SdlDB.newConnection();
            SqlCommand clscmd;
            bool blnRetVal = false;

            try
            {
                strsql = "UPDATE SdInvoices SET Cancel_Date=@Cancel_Date,Cancel_Reason=@Cancel_Reason,Cancel_UserID=@Cancel_UserID " +
                    "WHERE InvoiceID=@InvoiceID AND VenueID=@VenueID";

                _conn.Open();
                clscmd = new SqlCommand(strsql, _conn);
                clscmd.Parameters.Add("@Cancel_Date", SqlDbType.DateTime).Value = DateTime.Now;
                clscmd.Parameters.Add("@Cancel_Reason", SqlDbType.VarChar).Value = SdlDB.setStringPar(pReason, true);
                clscmd.Parameters.Add("@Cancel_UserID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(pUserID);
                clscmd.Parameters.Add("@InvoiceID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(pInoviceID);
                clscmd.Parameters.Add("@VenueID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(pVenueID);

                blnRetVal = (clscmd.ExecuteNonQuery() > 0);
                _conn.Close();
            }
            catch (Exception e)
            {
                _conn.Close();
                throw new Exception("Could not cancel Invoice", e);
            }
            return blnRetVal;
        }

        /// <summary>
        /// Returns null for an invoice ID of zero or below, but an empty array when a valid invoice
        /// has no linked transactions. Each ID found is loaded into a full SdlTransaction, in order
        /// of DateEffective.
        /// </summary>
        public static SdlTransaction[] GetTransactions(int pInvoiceID, int pVenueID)
        {
            string strsql;
            SqlCommand clscmd;
            SqlDataReader clsReader;
            SqlConnection _conn = SdlDB.newConnection();
            SdlTransaction _trans;
            System.Collections.Generic.List<SdlTransaction> _arrayList = new System.Collections.Generic.List<SdlTransaction>();

            if (pInvoiceID <= 0)
                return null;

            try
            {
                strsql = "SELECT SdTransactions.TransactionID FROM SdTransactions WHERE SdTransactions.TransactionID IN (SELECT TransactionID FROM SxInvoiceTransaction WHERE InvoiceID=" + pInvoiceID + " AND VenueID=" + pVenueID + ") " +
                                         "ORDER BY SdTransactions.DateEffective";
                clscmd = new SqlCommand(strsql, _conn);
                _conn.Open();
                clsReader = clscmd.ExecuteReader();

                while (clsReader.Read())
                {
                    _trans = new SdlTransaction();
                    // Load is called for each row while this reader is still open on _conn.
                    _trans.Load(SdlDB.SQLGetId(clsReader, 0));

                    _arrayList.Add(_trans);
                }

                clsReader.Close();
                _conn.Close();
            }
            catch (Exception e)
            {
                _conn.Close();
                throw new Exception("Could not load the invoice transactions",e);
            }
            return _arrayList.ToArray();
        }

        /// <summary>
        /// Example: transactions with Amount 100 and 50 and Tax 10 and 5 give mAmount 150 and mTax
        /// 15. When Transactions is null, both stay 0.
        /// </summary>
        private void setInvoiceAmounts()
        {
            mAmount = 0;
            mTax = 0;

            if (mTransactions == null)
                return;

            foreach (SdlTransaction _t in mTransactions)
            {
                mAmount += _t.Amount;
                mTax += _t.Tax;
            }
        }

        /// <summary>
        /// One connection serves the whole loop. A transaction without an ID stops the loop with an
        /// exception, but links already inserted for earlier transactions remain.
        /// </summary>
        private void saveSXTableInfo()
        {
            int iNextID;
            string strsql;
            SqlCommand clscmd;
            SqlConnection _conn = SdlDB.newConnection();

            if (mTransactions == null)
                return;

            try
            {
                _conn.Open();
                foreach (SdlTransaction _t in mTransactions)
                {
                    if (_t.TransactionID <= 0)
                        throw new Exception("Error updating Invoice Link : TransactionID was -1 for invoice ID " + mInvoiceID);

                    // A LinkID is drawn for every transaction, even when the link already exists
                    // and nothing is inserted.
                    iNextID = SdlDB.getNextValue(_conn, "LinkID", "SxInvoiceTransaction");
                    // The IF NOT EXISTS guard means repeated saves link the same invoice,
                    // transaction and venue only once. The INSERT lists no columns, so the table's
                    // column order has to match LinkID, InvoiceID, TransactionID, VenueID.
                    strsql = "IF NOT EXISTS (SELECT 1 FROM SxInvoiceTransaction WHERE InvoiceID=@InvoiceID AND TransactionID=@TransactionID AND VenueID=@VenueID) " +
                             "INSERT INTO SxInvoiceTransaction VALUES (@LinkID,@InvoiceID,@TransactionID,@VenueID)";
                    clscmd = new SqlCommand(strsql, _conn);
                    clscmd.Parameters.Add("@LinkID", SqlDbType.Int).Value = iNextID;
                    clscmd.Parameters.Add("@InvoiceID", SqlDbType.Int).Value = mInvoiceID;
                    clscmd.Parameters.Add("@TransactionID", SqlDbType.Int).Value = _t.TransactionID;
                    // The link's venue comes from the transaction, not from mVenueID.
                    clscmd.Parameters.Add("@VenueID", SqlDbType.Int).Value = _t.VenueID;
                    clscmd.ExecuteNonQuery();
                }
                _conn.Close();
            }
            catch (Exception e)
            {
                _conn.Close();
                throw new Exception("Error updating Invoice Link" + mInvoiceID, e);
            }
        }
    }
}
