/*
 * Reads and writes account records in the SdAccounts table and runs related lookups against the
 * contact, rate-name and account-to-rate-name link tables. An instance holds one account row: load
 * or the private LoadAll fills its fields from the same 22 columns in the same order, and save
 * writes them back, inserting when the row id is not positive and updating otherwise. Each static
 * helper takes its own connection from SdlDB.newConnection, runs its query, closes the connection,
 * and rethrows any failure as a new Exception that carries the original as its inner exception.
 * GetAccountRateNames builds the editable rate-name list for an account, and SaveAccountRateNames
 * writes such a list back by deleting the link rows in the same scope and inserting the new ones.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;

using LANREVO;

namespace LANREVO
{
    /// <summary>
    /// Mirrors one SdAccounts row in private fields behind plain get/set properties; because it is
    /// marked serializable, every field, Password included, goes into the serialized form, and ids
    /// start at -1 until a row is loaded or saved.
    /// </summary>
    [Serializable()]
    public class SdlAccount
    {
        #region SdlAccount VARIABLES
        public string Email
        {
            get { return mEmail; }
            set { mEmail = value; }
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
        public string UserName
        {
            get { return mUserName; }
            set { mUserName = value; }
        }
        public string Password
        {
            get { return mPassword; }
            set { mPassword = value; }
        }
        public string PostalAddressProvince
        {
            get { return mPostalAddressProvince; }
            set { mPostalAddressProvince = value; }
        }
        public string PostalAddressCode
        {
            get { return mPostalAddressCode; }
            set { mPostalAddressCode = value; }
        }
        /// <summary>
        /// Backs onto the PostaladdressCity column; the property spelling differs from the column
        /// name, so search for both when renaming.
        /// </summary>
        public string PostalAddresCity
        {
            get { return mPostalAddresCity; }
            set { mPostalAddresCity = value; }
        }
        /// <summary>
        /// Decides the branch save takes: zero or negative means no row yet and an INSERT, positive
        /// means an UPDATE of that row.
        /// </summary>
        public int Row_AccountID
        {
            get { return mRow_AccountID; }
            set { mRow_AccountID = value; }
        }
        public string CompanyName
        {
            get { return mCompanyName; }
            set { mCompanyName = value; }
        }
        public int IntegratorID
        {
            get { return mIntegratorID; }
            set { mIntegratorID = value; }
        }
        public int ChannelID
        {
            get { return mChannelID; }
            set { mChannelID = value; }
        }
        public int VenueID
        {
            get { return mVenueID; }
            set { mVenueID = value; }
        }
        /// <summary>
        /// Holds the display text from GetAccountTypeText rather than the enum value, and that text
        /// is what gets stored in the Type column.
        /// </summary>
        public string Type
        {
            get { return mType; }
            set { mType = value; }
        }
        public string PostalAddressCountry
        {
            get { return mPostalAddressCountry; }
            set { mPostalAddressCountry = value; }
        }
        public bool TaxRegistered
        {
            get { return mTaxRegistrated; }
            set { mTaxRegistrated = value; }
        }
        public string TaxNumber
        {
            get { return mTaxNumber; }
            set { mTaxNumber = value; }
        }
        public string PostalAddress
        {
            get { return mPostalAddress; }
            set { mPostalAddress = value; }
        }
        /// <summary>
        /// Maps to the DefaultCommissionPercentage column, read with GetFloat and written as
        /// SqlDbType.Real, so the column must be a SQL real for load to work.
        /// </summary>
        public float OnlineCommissionPerc
        {
            get { return mOnlineCommissionPerc; }
            set { mOnlineCommissionPerc = value; }
        }
        /// <summary>
        /// Maps to the DepositPercentage column and, like the commission value, is read as a 4-byte
        /// real.
        /// </summary>
        public float OnlineDepositPercentage
        {
            get { return mOnlineDepositPercentage; }
            set { mOnlineDepositPercentage = value; }
        }
        public bool DeductFromDeposit
        {
            get { return mDeductFromDeposit; }
            set { mDeductFromDeposit = value; }
        }
        /// <summary>
        /// Turns an AccountType into the text stored in the Type column, for example
        /// IntTourOperator gives "Int. Tour Operator"; any value without its own case falls to the
        /// default and gives "Travel Agent", the same text as TravelAgent.
        /// </summary>
        public static String GetAccountTypeText(AccountType pAccountType)
        {
            switch (pAccountType)
            {
                case AccountType.TravelAgent : return "Travel Agent";
                case AccountType.TourOperator : return "Tour Operator";
                case AccountType.IntTourOperator :  return "Int. Tour Operator";
                case AccountType.CorporateCompany:  return "Corporate Company";
                case AccountType.InternetChannelOrWebsitePortal:  return "Internet Channel Or Website Portal";
                default: return "Travel Agent";
            }
        }
        #endregion


        /// <summary>
        /// -1 marks an account not yet stored; save tests for &lt;= 0, so 0 also counts as new.
        /// </summary>
        private int mRow_AccountID = -1;
        private string mCompanyName = "";
        private int mIntegratorID = -1;
        private int mChannelID = -1;
        private int mVenueID = -1;
        /// <summary>
        /// A new account starts as "Travel Agent", the same fallback load uses when the Type column
        /// is NULL.
        /// </summary>
        private string mType = GetAccountTypeText(AccountType.TravelAgent);
        private string mPostalAddressCountry = "";
        private bool mTaxRegistrated = false;
        private string mTaxNumber = "";
        private string mPostalAddress = "";
        private float mOnlineCommissionPerc = 0f;
        private float mOnlineDepositPercentage = 0f;
        private bool mDeductFromDeposit = false;
        private string mPostalAddressCode = "";
        private string mPostalAddresCity = "";
        private string mPostalAddressProvince = "";

        private string mUserName = "";
        private string mPassword = "";
        private string mEmail = "";
        private string mCell = "";
        private string mTell = "";
        private string mFax = "";

        #region SdlAccount METHODS
        /// <summary>
        /// Returns false at once for ids &lt;= 0 without touching the database, and true only when
        /// a row was read; when no row matches, every field keeps the value it had before, so
        /// reusing an instance for a missing id leaves the earlier account's data in place.
        /// </summary>
        public bool load(int Row_AccountID)
        {
            if (Row_AccountID <= 0)
                return false;

            bool success = false;

            string sql;
            SqlCommand myCommand;
            SqlDataReader myReader;
            SqlConnection conn = SdlDB.newConnection();
            try
            {
                // The ordinals read below (0 to 21) follow this column order exactly; adding or
                // reordering a column means changing every index after it here and in LoadAll.
                sql = "SELECT Row_AccountID,CompanyName,Type,TaxNumber,TaxRegistered,"
                    + "PostalAddressCountry,PostalAddressProvince,PostaladdressCity,"
                    + "PostalAddress,PostalAddressCode,DefaultCommissionPercentage,"
                    + "DeductFromDeposit,VenueID,ChannelID,IntegratorID,UserName,"
                    + "Password,Email,Cell,Tell,Fax,DepositPercentage FROM SdAccounts"
                    + " WHERE Row_AccountID= " + Row_AccountID.ToString();

                conn.Open();
                myCommand = new SqlCommand(sql, conn);
                myReader = myCommand.ExecuteReader();
                if (myReader.Read())
                {
                    success = true;
                    mRow_AccountID = SdlDB.SQLGetId(myReader, 0);
                    mCompanyName = SdlDB.SQLGetString(myReader, 1);
                    // A NULL Type becomes "Travel Agent" rather than an empty string, so the value
                    // always matches one of the texts GetAccountTypeText can produce or whatever
                    // text is stored.
                    mType = (myReader.IsDBNull(2))?GetAccountTypeText(AccountType.TravelAgent):myReader.GetString(2);
                    mTaxNumber = SdlDB.SQLGetString(myReader, 3);
                    // NULL bit columns read as false here and for DeductFromDeposit below, so
                    // unset and false can't be told apart afterwards.
                    mTaxRegistrated =  (myReader.IsDBNull(4)) ? false : myReader.GetBoolean(4) ;
                    mPostalAddressCountry = SdlDB.SQLGetString(myReader, 5);
                    mPostalAddressProvince = SdlDB.SQLGetString(myReader, 6);
                    mPostalAddresCity = SdlDB.SQLGetString(myReader, 7);
                    mPostalAddress = SdlDB.SQLGetString(myReader, 8);
                    mPostalAddressCode = SdlDB.SQLGetString(myReader, 9);
                    // SqlDataReader getters do no type conversion, so GetFloat needs a real
                    // column; NULL reads as 0.
                    mOnlineCommissionPerc = (myReader.IsDBNull(10)) ? 0.0F : myReader.GetFloat(10);
                    mDeductFromDeposit = (myReader.IsDBNull(11)) ? false : myReader.GetBoolean(11);
                    mVenueID = SdlDB.SQLGetId(myReader, 12);
                    mChannelID = SdlDB.SQLGetId(myReader, 13);
                    mIntegratorID = SdlDB.SQLGetId(myReader, 14);
                    mUserName = SdlDB.SQLGetString(myReader, 15);
                    mPassword = SdlDB.SQLGetString(myReader, 16);
                    mEmail = SdlDB.SQLGetString(myReader, 17);
                    mCell = SdlDB.SQLGetString(myReader, 18);
                    mTell = SdlDB.SQLGetString(myReader, 19);
                    mFax = SdlDB.SQLGetString(myReader, 20);
                    mOnlineDepositPercentage = (myReader.IsDBNull(21)) ? 0.0F : myReader.GetFloat(21);
                }
                // The reader is closed before the connection; if anything throws earlier, the
                // catch closes the connection, which also ends the open reader.
                myReader.Close();
                conn.Close();
            }
            catch (Exception ex)
            {
                conn.Close();
                // Any failure, including a type mismatch in a getter, reaches the caller as a
                // plain Exception naming the account id, with the original as the inner exception.
                throw new Exception("SdAccounts : Error in Account table, could not load Account (" + Row_AccountID.ToString() + ")'s details...", ex);
            }

            return success;
        }
        /// <summary>
        /// Inserts or updates this account and returns true, or throws; it never returns false.
        /// </summary>
        public bool save()
        {
            String sql;
            SqlCommand myCommand;

            SqlConnection myConnection = SdlDB.newConnection();

            try
            {
                // A new account gets its id from SdlDB.getNextValue before the INSERT, and the id
                // goes in as an explicit column value instead of being generated by the database.
                if (mRow_AccountID <= 0)
                {
                    mRow_AccountID = SdlDB.getNextValue(myConnection, "Row_AccountID", "SdAccounts");
                    // A negative sequence value stops the save before any SQL runs, and the catch
                    // wraps this exception as well.
                    if (mRow_AccountID < 0)
                    {
                        throw new Exception("SdAccounts : Error: Account Sequence returned -1");
                    }

                    // Column and parameter lists must stay in step; Row_AccountID is last in both.
                    sql = "INSERT INTO SdAccounts ("
                        + "CompanyName,IntegratorID,ChannelID,VenueID,Type,PostalAddressCountry,TaxRegistered,"
                        + "TaxNumber,PostalAddress,DefaultCommissionPercentage,DeductFromDeposit,PostalAddressCode,"
                        + "PostaladdressCity,PostalAddressProvince,UserName,Password,Email,Cell,Tell,Fax,DepositPercentage,Row_AccountID )"
                        + "VALUES ("
                        + "@CompanyName,@IntegratorID,@ChannelID,@VenueID,@Type,@PostalAddressCountry,@TaxRegistered,"
                        + "@TaxNumber,@PostalAddress,@DefaultCommissionPercentage,@DeductFromDeposit,@PostalAddressCode,"
                        + "@PostaladdressCity,@PostalAddressProvince,@UserName,@Password,@Email,@Cell,@Tell,@Fax,@DepositPercentage,@Row_AccountID)";
                }
                else
                {
                    // The UPDATE writes every column, so a save from an instance that was never
                    // loaded overwrites the whole row with the instance's defaults.
                    sql = "UPDATE SdAccounts SET "
                        + "CompanyName=@CompanyName,IntegratorID=@IntegratorID,ChannelID=@ChannelID,VenueID=@VenueID,Type=@Type,PostalAddressCountry=@PostalAddressCountry,"
                        + "TaxRegistered=@TaxRegistered,TaxNumber=@TaxNumber,PostalAddress=@PostalAddress,DefaultCommissionPercentage=@DefaultCommissionPercentage,"
                        + "DeductFromDeposit=@DeductFromDeposit,PostalAddressCode=@PostalAddressCode,PostaladdressCity=@PostaladdressCity,"
                        + "PostalAddressProvince=@PostalAddressProvince,UserName=@UserName,Password=@Password,Email=@Email,Cell=@Cell,Tell=@Tell,"
                        + "Fax=@Fax,DepositPercentage=@DepositPercentage "
                        + "WHERE Row_AccountID=@Row_AccountID";
                }

                // The connection is opened only here, after the SQL text is chosen, and each
                // parameter below is added whichever branch ran; the INSERT and UPDATE use the
                // same names.
                myConnection.Open();
                myCommand = new SqlCommand(sql, myConnection);

                myCommand.Parameters.Add("@CompanyName", SqlDbType.VarChar).Value = SdlDB.setStringPar(mCompanyName,false);
                myCommand.Parameters.Add("@IntegratorID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mIntegratorID);
                myCommand.Parameters.Add("@ChannelID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mChannelID);
                myCommand.Parameters.Add("@VenueID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mVenueID);
                myCommand.Parameters.Add("@Type", SqlDbType.VarChar).Value = SdlDB.setStringPar(mType, true);
                myCommand.Parameters.Add("@PostalAddressCountry", SqlDbType.VarChar).Value = SdlDB.setStringPar(mPostalAddressCountry, true);
                // Bit parameters take the bool fields directly, so false is written as 0 and never
                // as NULL.
                myCommand.Parameters.Add("@TaxRegistered", SqlDbType.Bit).Value = mTaxRegistrated;
                myCommand.Parameters.Add("@TaxNumber", SqlDbType.VarChar).Value = SdlDB.setStringPar(mTaxNumber,true);
                myCommand.Parameters.Add("@PostalAddress", SqlDbType.VarChar).Value = mPostalAddress;
                // SqlDbType.Real matches the GetFloat reads in load and LoadAll, so these values
                // make the round trip without a type change.
                myCommand.Parameters.Add("@DefaultCommissionPercentage", SqlDbType.Real).Value = mOnlineCommissionPerc;
                myCommand.Parameters.Add("@DeductFromDeposit", SqlDbType.Bit).Value = mDeductFromDeposit;
                myCommand.Parameters.Add("@PostalAddressCode", SqlDbType.VarChar).Value = mPostalAddressCode;
                myCommand.Parameters.Add("@PostaladdressCity", SqlDbType.VarChar).Value = mPostalAddresCity;
                myCommand.Parameters.Add("@PostalAddressProvince", SqlDbType.VarChar).Value = mPostalAddressProvince;
                myCommand.Parameters.Add("@UserName", SqlDbType.VarChar).Value = SdlDB.setStringPar(mUserName, true);
                myCommand.Parameters.Add("@Password", SqlDbType.VarChar).Value = SdlDB.setStringPar(mPassword, true);
                myCommand.Parameters.Add("@Email", SqlDbType.VarChar).Value = SdlDB.setStringPar(mEmail, true);
                myCommand.Parameters.Add("@Cell", SqlDbType.VarChar).Value = SdlDB.setStringPar(mCell, true);
                myCommand.Parameters.Add("@Tell", SqlDbType.VarChar).Value = SdlDB.setStringPar(mTell, true);
                myCommand.Parameters.Add("@Fax", SqlDbType.VarChar).Value = SdlDB.setStringPar(mFax, true);
                myCommand.Parameters.Add("@DepositPercentage", SqlDbType.Real).Value = mOnlineDepositPercentage;
                // In the UPDATE this is the WHERE key; in the INSERT it is the freshly assigned
                // id.
                myCommand.Parameters.Add("@Row_AccountID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mRow_AccountID);
                // The affected row count is not checked, so an UPDATE whose id matches no row
                // changes nothing and save still returns true.
                myCommand.ExecuteNonQuery();
                myConnection.Close();
            }
            catch (Exception ex)
            {
                myConnection.Close();
                throw new Exception("Error saving SdAccount ID " + mRow_AccountID.ToString(), ex);
            }

            return true;
        }
        /// <summary>
        /// Returns true when no account with this company name is found in the chosen scope and
        /// false when one is. The venue filter wins over the channel filter, and when neither id is
        /// positive the name is matched across every account; for example, venue 5 and channel 3
        /// search only VenueID = 5.
        /// </summary>
        public static bool CheckIfAccountExists(String pAccountName, int pChannelID, int pVenueID)
        {
            SqlConnection conn = null;
            SqlCommand myCommand = null;
            int pRow_AccountID = 0;

            try
            {
                conn = SdlDB.newConnection();

                String sql = "Select Row_AccountID From SdAccounts Where CompanyName=@CompanyName";

                if (pVenueID > 0)
                    sql += " AND VenueID=@VenueID";
                else if (pChannelID > 0)
                    sql += " AND ChannelID=@ChannelID";

                myCommand = new SqlCommand(sql, conn);
                myCommand.CommandType = CommandType.Text;

                conn.Open();
                // The name is upper-cased before comparison, so a match depends on the stored
                // CompanyName being upper case or on the column's collation; a null name throws
                // here and comes back wrapped by the catch.
                myCommand.Parameters.Add("@CompanyName", SqlDbType.VarChar).Value = pAccountName.ToUpper();
                // Both id parameters are always added, even when the SQL text names only one or
                // neither; SqlClient does not fail on parameters the statement does not use.
                myCommand.Parameters.Add("@ChannelID", SqlDbType.Int).Value = pChannelID;
                myCommand.Parameters.Add("@VenueID", SqlDbType.Int).Value = pVenueID;

                SqlDataReader myReader = myCommand.ExecuteReader();

                if (myReader.Read())
                {
                    // Only the first matching row is read; a NULL id becomes -1 and, like no row
                    // at all, is treated as not found, so the method returns true.
                    pRow_AccountID = (myReader.IsDBNull(0)) ? -1 : myReader.GetInt32(0);
                }
                myReader.Close();
                conn.Close();

                if (pRow_AccountID > 0)
                    return false;

                return true;
            }

            catch (Exception ex)
            {
                conn.Close();
                throw new Exception("Could not check if the account exist...", ex);
            }
        }
        /// <summary>
        /// Returns the accounts of one venue as a list, sorted by company name.
        /// </summary>
        public static List<SdlAccount> LoadVenueAccounts(int pVenueID)
        {
            return LoadAll(-1,pVenueID);
        }

        /// <summary>
        /// Returns the accounts of one channel as an array; the channel filter also takes in
        /// accounts of that channel's company-source channel, as LoadAll describes.
        /// </summary>
        public static SdlAccount[] LoadAll(int pChannelID)
        {
            List<SdlAccount> res = LoadAll(pChannelID, -1);
            if (res == null) return null;
            return res.ToArray();
            
        }

        /// <summary>
        /// Returns the accounts of one venue as an array, in the same order as LoadVenueAccounts.
        /// </summary>
        public static SdlAccount[] LoadAllVenue(int pVenueID)
        {
            List<SdlAccount> res = LoadAll(-1, pVenueID);
            if (res == null) return null;
            return res.ToArray();
        }

        /// <summary>
        /// Returns every matching account in CompanyName order, or an empty list when none match. A
        /// positive channel id selects by channel and ignores the venue id; otherwise it filters on
        /// VenueID = pVenueID even when that is -1.
        /// </summary>
        private static List<SdlAccount> LoadAll(int pChannelID, int pVenueID)
        {
            string sql;
            SqlCommand myCommand;
            SqlDataReader myReader;
            SdlAccount account;
            List<SdlAccount> accountArray = new List<SdlAccount>();

            SqlConnection conn = SdlDB.newConnection();
            try
            {
                sql = "SELECT Row_AccountID,CompanyName,Type,TaxNumber,TaxRegistered,"
                    + "PostalAddressCountry,PostalAddressProvince,PostaladdressCity,"
                    + "PostalAddress,PostalAddressCode,DefaultCommissionPercentage,"
                    + "DeductFromDeposit,VenueID,ChannelID,IntegratorID,UserName,Password,Email,"
                    + "Cell,Tell,Fax,DepositPercentage FROM SdAccounts";
                if (pChannelID > 0)
                {
                    // The OR clause also pulls in accounts whose ChannelID is the
                    // CompanySourceChannelID recorded for this channel in SdChannels; for example,
                    // if channel 7 lists source channel 2, accounts of channels 7 and 2 are both
                    // returned.
                    sql += " WHERE (ChannelID = " + pChannelID + ")";
                    sql += " OR (ChannelID IN (SELECT C.CompanySourceChannelID FROM SdChannels C WHERE C.CompanySourceChannelID IS NOT NULL AND C.ChannelID = " + pChannelID + "))"; 
                }
                else
                    sql += " WHERE VenueID = " + pVenueID;
                sql += " ORDER BY CompanyName";

                conn.Open();
                myCommand = new SqlCommand(sql, conn);
                myReader = myCommand.ExecuteReader();
                // Each row is copied with the same ordinals and NULL defaults as load, assigning
                // the private fields directly; any change to load's mapping has to be repeated
                // here.
                while (myReader.Read())
                {
                    account = new SdlAccount();
                    account.mRow_AccountID = SdlDB.SQLGetId(myReader, 0);
                    account.mCompanyName = SdlDB.SQLGetString(myReader, 1);
                    account.mType = (myReader.IsDBNull(2)) ? GetAccountTypeText(AccountType.TravelAgent) : myReader.GetString(2);
                    account.mTaxNumber = SdlDB.SQLGetString(myReader, 3);
                    account.mTaxRegistrated = (myReader.IsDBNull(4)) ? false : myReader.GetBoolean(4);
                    account.mPostalAddressCountry = SdlDB.SQLGetString(myReader, 5);
                    account.mPostalAddressProvince = SdlDB.SQLGetString(myReader, 6);
                    account.mPostalAddresCity = SdlDB.SQLGetString(myReader, 7);
                    account.mPostalAddress = SdlDB.SQLGetString(myReader, 8);
                    account.mPostalAddressCode = SdlDB.SQLGetString(myReader, 9);
                    account.mOnlineCommissionPerc = (myReader.IsDBNull(10)) ? 0.0F : myReader.GetFloat(10);
                    account.mDeductFromDeposit = (myReader.IsDBNull(11)) ? false : myReader.GetBoolean(11);
                    account.mVenueID = SdlDB.SQLGetId(myReader, 12);
                    account.mChannelID = SdlDB.SQLGetId(myReader, 13);
                    account.mIntegratorID = SdlDB.SQLGetId(myReader, 14);
                    account.mUserName = SdlDB.SQLGetString(myReader, 15);
                    account.mPassword = SdlDB.SQLGetString(myReader, 16);
                    account.mEmail = SdlDB.SQLGetString(myReader, 17);
                    account.mCell = SdlDB.SQLGetString(myReader, 18);
                    account.mTell = SdlDB.SQLGetString(myReader, 19);
                    account.mFax = SdlDB.SQLGetString(myReader, 20);
                    account.mOnlineDepositPercentage = (myReader.IsDBNull(21)) ? 0.0F : myReader.GetFloat(21);
                    
                    accountArray.Add(account);
                }
                myReader.Close();
                conn.Close();
            }
            catch (Exception ex)
            {
                conn.Close();
                throw new Exception("SdAccounts : Error in Account table, could not load Account details...", ex);
            }

            return accountArray;
        }
        /// <summary>
        /// Looks up an account id by login, returning -1 when nothing matches. Both inputs are
        /// trimmed, but stored values are not; the username compare ignores case while the password
        /// compare does not, so stored "Agent1"/"Pw" matches " agent1 "/"Pw" but not "agent1"/"pw".
        /// Null inputs throw before any query runs, and this exception is not wrapped.
        /// </summary>
        public static int GetRow_AccountID(int pChannelID, int pVenueID, String pUserName,String pPassword)
        {
            pUserName = pUserName.Trim();
            pPassword = pPassword.Trim();
            List<SdlAccount> accountArray = null;
            // Accounts of the channel (including its company-source channel) are searched first,
            // and the first match in CompanyName order wins.
            if (pChannelID>0)
            {
                accountArray = LoadAll(pChannelID, -1);

                if (accountArray != null)
                {
                    foreach (SdlAccount acc in accountArray)
                    {
                        if (String.Compare(acc.UserName, pUserName,true) == 0)
                        {
                            if (String.Compare(acc.Password, pPassword) == 0)
                            {
                                return acc.Row_AccountID;
                            }
                        }
                    }
                }
            }
            // Runs when the channel search found no match or was skipped, so a venue id is the
            // fallback scope.
            if (pVenueID > 0)
            {
                accountArray = LoadAll(-1, pVenueID);

                // LoadAll returns a list or throws, so in practice the loop below runs and an
                // empty list leads to the final -1.
                if (accountArray == null)
                    return -1;

                foreach (SdlAccount acc in accountArray)
                {
                    if (String.Compare(acc.UserName, pUserName,true) == 0)
                    {
                        if (String.Compare(acc.Password, pPassword) == 0)
                        {
                            return acc.Row_AccountID;
                        }
                    }
                }
            }
            
            
            return -1;
        }
        /// <summary>
        /// Returns the account's company name, or "" when there is no such row or the name is NULL.
        /// </summary>
        public static String GetAccountName(int pRow_AccountID)
        {
            String accountName = "";
            SqlConnection conn = SdlDB.newConnection();

            try
            {

                string sql = "SELECT CompanyName FROM SdAccounts WHERE Row_AccountID=" + pRow_AccountID;
                SqlCommand myCommand = new SqlCommand(sql, conn);
                myCommand.CommandType = CommandType.Text;

                conn.Open();
                SqlDataReader myReader = myCommand.ExecuteReader();

                if (myReader.Read())
                {
                    accountName = (myReader.IsDBNull(0)) ? "" : myReader.GetString(0);
                }
                myReader.Close();
                conn.Close();
                return accountName;
            }

            catch (Exception ex)
            {
                conn.Close();
                throw new Exception("SdAccounts : Error in Account table, could not load name...", ex);
            }

        }
        /// <summary>
        /// Returns the RateNameID of the rate name whose id equals the account's MonthRateID,
        /// restricted to the account's own venue and to the given channel; -1 when any of those
        /// conditions fails or the account does not exist.
        /// </summary>
        public static int GetAccountRateNameID(int pRow_AccountID, int pChannelID)
        {
            int pRateNameID = -1;
            SqlConnection conn = SdlDB.newConnection();

            try
            {
                string sql = "SELECT M.RateNameID FROM SdRateNames AS M WHERE M.RateNameID = (SELECT A.MonthRateID FROM SdAccounts AS A WHERE A.Row_AccountID=" +
                    pRow_AccountID + ") AND M.VenueID=(SELECT A.VenueID FROM SdAccounts AS A WHERE A.Row_AccountID=" +
                    pRow_AccountID + ") AND M.ChannelID=" + pChannelID;

                SqlCommand myCommand = new SqlCommand(sql, conn);
                myCommand.CommandType = CommandType.Text;

                conn.Open();
                SqlDataReader myReader = myCommand.ExecuteReader();

                if (myReader.Read())
                {
                    pRateNameID = SdlDB.SQLGetId(myReader, 0);
                }
                myReader.Close();
                conn.Close();
                return pRateNameID;
            }

            catch (Exception ex)
            {
                conn.Close();
                throw new Exception("SdAccounts : Error in Account table, could not load MonthRateID...", ex);
            }
        }
        /// <summary>
        /// Carries the company name and the contact fields GetAccountContactDetails returns.
        /// </summary>
        public struct AccContactDetails 
        {
            public String CompanyName;
            public String ContactPerson;
            public String ContactEmail;
            public String ContactTell;
        }
        /// <summary>
        /// For ids &lt;= 0, and for ids with no account row, the result is a default struct whose
        /// strings are all null; only a found row gives "" in place of NULL values.
        /// </summary>
        public static AccContactDetails GetAccountContactDetails(int pRow_AccountID)
        {
            AccContactDetails accContactDetails;
            accContactDetails = new AccContactDetails();

            if (pRow_AccountID <= 0)
                return accContactDetails;

            SqlConnection conn = SdlDB.newConnection();

            try
            {

                // Each contact column comes from its own TOP 1 subquery without ORDER BY, so
                // nothing ties the name, email and phone to the same contact row. The name
                // concatenation yields NULL, and so "", when either part is NULL under the
                // server's default concatenation setting.
                string sql = "SELECT A.CompanyName," +
                    "(SELECT TOP 1 (C.FirstName + ' ' + C.LastName) FROM SdContacts C WHERE C.CompanyID = A.Row_AccountID) AS ContactPerson," +
                    "(SELECT TOP 1 C.Email FROM SdContacts C WHERE C.CompanyID = A.Row_AccountID) AS Email," +
                    "(SELECT TOP 1 C.TellWork FROM SdContacts C WHERE C.CompanyID = A.Row_AccountID) AS Tel" +
                    " FROM SdAccounts A WHERE A.Row_AccountID=" + pRow_AccountID;

                SqlCommand myCommand = new SqlCommand(sql, conn);
                myCommand.CommandType = CommandType.Text;

                conn.Open();
                SqlDataReader myReader = myCommand.ExecuteReader();

                if (myReader.Read())
                {
                    accContactDetails = new AccContactDetails();
                    accContactDetails.CompanyName = (myReader.IsDBNull(0))?"":myReader.GetString(0);
                    accContactDetails.ContactPerson = (myReader.IsDBNull(1)) ? "" : myReader.GetString(1);
                    accContactDetails.ContactEmail = (myReader.IsDBNull(2)) ? "" : myReader.GetString(2);
                    accContactDetails.ContactTell = (myReader.IsDBNull(3)) ? "" : myReader.GetString(3);
                }
                myReader.Close();
                conn.Close();

                return accContactDetails;
            }

            catch (Exception ex)
            {
                conn.Close();
                throw new Exception("SdAccounts : Error in Account table, could not load details...", ex);
            }

        }
        /// <summary>
        /// Deletes the account row and returns true, or returns false if any exception occurs; the
        /// exception is discarded. The row count is not checked, so deleting a non-existent id also
        /// returns true.
        /// </summary>
        public static bool DeleteAcccount(int RowAccount_ID)
        {
            try
            {
                SqlConnection conn = SdlDB.newConnection();

                string sql = "DELETE FROM SdAccounts WHERE Row_AccountID = " + RowAccount_ID;
                SqlCommand myCommand = new SqlCommand(sql, conn);
                myCommand.CommandType = CommandType.Text;

                conn.Open();
                myCommand.ExecuteNonQuery();

                conn.Close();

                return true;
            }
            catch 
            {
                return false;
            }
        }
        /// <summary>
        /// Passes venue -1, so the lookup below filters by channel.
        /// </summary>
        public static int GetRow_AccountID(String CompanyName, int pChannelID)
        {
            return GetRow_AccountID(CompanyName, pChannelID, -1);
        }
        /// <summary>
        /// Finds an account id by exact company name, scoped to the venue when pVenueID is positive
        /// and otherwise to the channel. It returns 0 when no row matches and -1 when the stored id
        /// is NULL, so callers testing &gt; 0 treat both as not found; a null name is sent as "".
        /// </summary>
        public static int GetRow_AccountID(String CompanyName, int pChannelID,int pVenueID)
        {
            int pRow_AccountID = 0;
            SqlConnection conn = SdlDB.newConnection();

            try
            {
                string sql = "";
                if (pVenueID > 0)
                    sql = "SELECT Row_AccountID FROM SdAccounts WHERE CompanyName = @CompanyName AND VenueID=" + pVenueID;
                else
                    sql = "SELECT Row_AccountID FROM SdAccounts WHERE CompanyName = @CompanyName AND ChannelID=" + pChannelID;

                SqlCommand myCommand = new SqlCommand(sql, conn);
                myCommand.CommandType = CommandType.Text;
                myCommand.Parameters.Add("@CompanyName", SqlDbType.VarChar).Value = (object)CompanyName ?? "";

                conn.Open();
                SqlDataReader myReader = myCommand.ExecuteReader();

                if (myReader.Read())
                {
                    pRow_AccountID = (myReader.IsDBNull(0)) ? -1 : myReader.GetInt32(0);
                }
                myReader.Close();
                conn.Close();

                return pRow_AccountID;
            }

            catch (Exception ex)
            {
                conn.Close();
                throw new Exception("SdAccounts : Error in Account table, could not load AccountID...", ex);
            }

        }
        /// <summary>
        /// Finds a contact of the account by full name: "Ann Lee" matches FirstName "Ann" with
        /// LastName "Lee", while a contact with no first name matches on LastName alone, so "Lee"
        /// finds it. Returns -1 when no contact matches or the id is NULL, and reads only the first
        /// row.
        /// </summary>
        public static int GetAccountContactRowContactID(int pAccountID,String pNameAndSurname)
        {
           
            int pRow_ContactID  = -1;
            SqlConnection conn = SdlDB.newConnection();

            // The command is built outside the try, so only open, execute and read failures get
            // the wrapped message.
            String sql = "Select Row_ContactID From SdContacts WHERE ((LastName IS NOT NULL) AND (FirstName IS NOT NULL) AND (FirstName + ' ' + LastName = @NameAndSurname) AND (CompanyID = " + pAccountID + ")) OR "+
                "((LastName IS NOT NULL) AND (FirstName IS NULL) AND (LastName = @NameAndSurname) AND (CompanyID = " + pAccountID + "))";

            SqlCommand myCommand = new SqlCommand(sql, conn);
            myCommand.CommandType = CommandType.Text;
            myCommand.Parameters.Add("@NameAndSurname", SqlDbType.VarChar).Value = (object)pNameAndSurname ?? "";

            try
            {
                conn.Open();

                SqlDataReader myReader = myCommand.ExecuteReader();
                if (myReader.Read())
                {
                    pRow_ContactID = (myReader.IsDBNull(0)) ? -1 : myReader.GetInt32(0);
                }

                myReader.Close();
                conn.Close();
                return pRow_ContactID;
            }
            catch (Exception ex)
            {
                conn.Close();
                throw new Exception("SdlContact : Error in Contacts table, could not get Row Contact ID...", ex);
            }
        }
        /// <summary>
        /// One rate-name choice for an account. Row_RateNameID -1 stands for a custom rate with
        /// RateNameID -1 and the name "Custom Rate". IsAuthorised is true for entries linked to the
        /// account and for synthetic custom entries, and false for active rate names not yet
        /// linked.
        /// </summary>
        [Serializable()]
        public struct AccountRateNames 
        { 
            public int ChannelID;
            public int VenueID;
            public String VenueName;
            public int Row_RateNameID;
            public int RateNameID;
            public String RateName;
            public bool IsDefault;
            public double CommPerc;
            public double DepositPerc;
            public bool IsAuthorised;
        }

        /// <summary>
        /// Returns only the account's stored link rows for exactly this channel and venue, sorted
        /// by rate name; returns null when any id is not positive and an empty list when nothing is
        /// linked.
        /// </summary>
        public static List<AccountRateNames> GetAccountRateNamesForReser(int pRow_AccountID, int pChannelID, int pVenueID)
        {
            if (pRow_AccountID <= 0 || pChannelID <= 0 || pVenueID <= 0) return null;

            List<AccountRateNames> rateNames = new List<AccountRateNames>();
            AccountRateNames rateName = new AccountRateNames();

            SqlConnection conn = SdlDB.newConnection();

            try
            {
                // Link rows with Row_RateNameID <= 0 are custom rates: the CASE expressions give
                // them RateNameID -1 and the name "Custom Rate" without consulting SdRateNames.
                String sql = "Select sx.Row_RateNameID,"+
                            "CASE WHEN (sx.Row_RateNameID > 0) " +
                            "THEN (SELECT r.RateNameID FROM SdRateNames r WHERE r.Row_RateNameID = sx.Row_RateNameID) "+
                            "ELSE -1 END," +
                            "CASE WHEN (sx.Row_RateNameID > 0) " +
                            "THEN (SELECT r.Name FROM SdRateNames as r WHERE r.Row_RateNameID = sx.Row_RateNameID) "+
                            "ELSE 'Custom Rate' END," +
                            "sx.VenueID,sx.ChannelID," +
                            "(SELECT v.Name FROM SdVenues as v WHERE v.VenueID = sx.VenueID)," +
                            "sx.IsDefault,sx.CommPerc,sx.DepositPerc " +
                            "FROM SxAccountRateNames as sx "+
                            "WHERE sx.Row_AccountID=" + pRow_AccountID + " AND sx.ChannelID=" + pChannelID + " AND sx.VenueID=" + pVenueID;

                SqlCommand myCommand = new SqlCommand(sql, conn);
                myCommand.CommandType = CommandType.Text;

                conn.Open();

                SqlDataReader myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                    rateName = new AccountRateNames();

                    rateName.Row_RateNameID = SdlDB.SQLGetId(myReader, 0);
                    rateName.RateNameID = SdlDB.SQLGetId(myReader, 1);
                    rateName.RateName = SdlDB.SQLGetString(myReader, 2);
                    rateName.VenueID = SdlDB.SQLGetId(myReader, 3);
                    rateName.ChannelID = SdlDB.SQLGetId(myReader, 4);
                    rateName.VenueName = SdlDB.SQLGetString(myReader, 5);
                    // Ordinals 6 to 8 are read without NULL checks, so a NULL IsDefault, CommPerc
                    // or DepositPerc throws; GetDouble also needs the percentage columns to be SQL
                    // float.
                    rateName.IsDefault = myReader.GetBoolean(6);
                    rateName.CommPerc = myReader.GetDouble(7);
                    rateName.DepositPerc = myReader.GetDouble(8);
                    rateName.IsAuthorised = true;

                    rateNames.Add(rateName);
                }
                myReader.Close();
                conn.Close();
            }
            catch (Exception ex)
            {
                conn.Close();
                throw new Exception("SdlContact : Error in Contacts table, could not get Row Contact ID...", ex);
            }

            // Sorting happens after the connection is closed, so it sees only the rows already
            // read.
            rateNames.Sort(delegate(AccountRateNames s1, AccountRateNames s2) { return s1.RateName.CompareTo(s2.RateName); });

            return rateNames;
        }

        /// <summary>
        /// Builds the full editable list in three parts: the account's stored links marked
        /// authorised, then active rate names of the scope the account is not linked to, marked
        /// unauthorised with zero percentages, then one synthetic "Custom Rate" per venue that has
        /// no stored custom rate. A lite channel narrows the scope to one channel and venue;
        /// otherwise every venue of the channel is included. Returns null when any id is not
        /// positive.
        /// </summary>
        public static List<AccountRateNames> GetAccountRateNames(int pRow_AccountID, int pChannelID, int pVenueID, bool pIsLiteChannel)
        {
            if (pRow_AccountID <= 0 || pChannelID <= 0 || pVenueID <= 0) return null;

            List<AccountRateNames> rateNames = new List<AccountRateNames>();
            AccountRateNames rateName = new AccountRateNames();

            SqlConnection conn = SdlDB.newConnection();

            try
            {
                String sql = "Select sx.Row_RateNameID," +
                            "CASE WHEN (sx.Row_RateNameID > 0) " +
                            "THEN (SELECT r.RateNameID FROM SdRateNames r WHERE r.Row_RateNameID = sx.Row_RateNameID) " +
                            "ELSE -1 END," +
                            "CASE WHEN (sx.Row_RateNameID > 0) " +
                            "THEN (SELECT r.Name FROM SdRateNames as r WHERE r.Row_RateNameID = sx.Row_RateNameID) " +
                            "ELSE 'Custom Rate' END," +
                            "sx.VenueID,sx.ChannelID," +
                            "(SELECT v.Name FROM SdVenues as v WHERE v.VenueID = sx.VenueID)," +
                            "sx.IsDefault,sx.CommPerc,sx.DepositPerc " +
                            "FROM SxAccountRateNames as sx " +
                            "WHERE sx.Row_AccountID=" + pRow_AccountID + " AND " +
                            (pIsLiteChannel ? "(sx.ChannelID=" + pChannelID + " AND sx.VenueID=" + pVenueID + ")" : "sx.ChannelID=" + pChannelID) +
                            " ORDER BY sx.VenueID";

                SqlCommand myCommand = new SqlCommand(sql, conn);
                myCommand.CommandType = CommandType.Text;

                conn.Open();

                SqlDataReader myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                    rateName = new AccountRateNames();

                    rateName.Row_RateNameID = SdlDB.SQLGetId(myReader, 0);
                    rateName.RateNameID = SdlDB.SQLGetId(myReader, 1);
                    rateName.RateName = SdlDB.SQLGetString(myReader, 2);
                    rateName.VenueID = SdlDB.SQLGetId(myReader, 3);
                    rateName.ChannelID = SdlDB.SQLGetId(myReader, 4);
                    rateName.VenueName = SdlDB.SQLGetString(myReader, 5);
                    rateName.IsDefault = myReader.GetBoolean(6);
                    rateName.CommPerc = myReader.GetDouble(7);
                    rateName.DepositPerc = myReader.GetDouble(8);
                    rateName.IsAuthorised = true;

                    rateNames.Add(rateName);
                }
                // The first reader is closed before the second command runs, because a connection
                // without multiple active result sets allows only one open reader at a time.
                myReader.Close();

                // The NOT IN subquery filters by account only, so a rate name linked to this
                // account under any channel is left out of the unlinked part.
                sql = "Select r.Row_RateNameID,r.RateNameID,r.Name,r.VenueID,r.ChannelID," +
                            "(SELECT v.Name FROM SdVenues as v WHERE v.VenueID = r.VenueID) " +
                            "FROM SdRateNames as r WHERE " + (pIsLiteChannel ? "(r.ChannelID=" + pChannelID + " AND r.VenueID=" + pVenueID + ")" : "r.ChannelID=" + pChannelID) +
                            " AND r.IsActive=" + SdlDB.SQLBoolean(true) +
                            " AND r.Row_RateNameID NOT IN " +
                            "(SELECT sx.Row_RateNameID FROM SxAccountRateNames as sx WHERE sx.Row_AccountID=" + pRow_AccountID + ") ORDER BY r.VenueID";

                myCommand = new SqlCommand(sql, conn);
                myCommand.CommandType = CommandType.Text;

                myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                    rateName = new AccountRateNames();

                    rateName.Row_RateNameID = SdlDB.SQLGetId(myReader, 0);
                    rateName.RateNameID = SdlDB.SQLGetId(myReader, 1);
                    rateName.RateName = SdlDB.SQLGetString(myReader, 2);
                    rateName.VenueID = SdlDB.SQLGetId(myReader, 3);
                    rateName.ChannelID = SdlDB.SQLGetId(myReader, 4);
                    rateName.VenueName = SdlDB.SQLGetString(myReader, 5);
                    rateName.IsDefault = false;
                    rateName.CommPerc = 0.0;
                    rateName.DepositPerc = 0.0;
                    rateName.IsAuthorised = false;

                    rateNames.Add(rateName);
                }
                myReader.Close();

                conn.Close();

                // Finds venues needing a synthetic custom entry. The two result sets are each
                // ordered by VenueID but appended one after the other, so a venue can appear again
                // after others; venueListed keeps it from being added twice. Example: venue 4 with
                // links to rate rows 10 and 12 only gets a custom entry, while venue 5 with a
                // stored -1 link gets none.
                Object[] venueEntry = new Object[2];
                List<Array> venues = new List<Array>();
                int tmpVenueID = -1;
                String tmpVenueName = "";
                bool foundRateName = false;

                foreach (AccountRateNames rName in rateNames)
                {
                    // A venue is examined only when it differs from the previous entry's venue;
                    // tmpVenueID starts at -1, so leading entries with VenueID -1 are skipped.
                    if (tmpVenueID != rName.VenueID)
                    {
                        tmpVenueID = rName.VenueID;
                        tmpVenueName = rName.VenueName;
                        foundRateName = false;

                        foreach (AccountRateNames rName1 in rateNames)
                        {
                            if (rName1.VenueID != tmpVenueID)
                                continue;

                            // Row_RateNameID -1 comes only from stored custom links, since the
                            // unlinked query reads real SdRateNames ids.
                            if (rName1.Row_RateNameID == -1)
                            {
                                foundRateName = true;
                                break;
                            }
                        }
                        venueEntry = new Object[]{ tmpVenueID, tmpVenueName };
                        bool venueListed = false;
                        foreach (Object[] listed in venues)
                        {
                            if (Convert.ToInt32(listed[0]) == tmpVenueID)
                            {
                                venueListed = true;
                                break;
                            }
                        }
                        if (!foundRateName && !venueListed)
                            venues.Add(venueEntry);
                    }
                }

                // Synthetic entries are default and authorised with zero percentages, and take
                // pChannelID as their channel.
                foreach (Object[] venue in venues)
                {
                    rateName = new AccountRateNames();

                    rateName.Row_RateNameID = -1;
                    rateName.RateNameID = -1;
                    rateName.RateName = "Custom Rate";
                    rateName.VenueID = Convert.ToInt32(venue[0]);
                    rateName.ChannelID = pChannelID;
                    rateName.VenueName = Convert.ToString(venue[1]);
                    rateName.IsDefault = true;
                    rateName.CommPerc = 0.0;
                    rateName.DepositPerc = 0.0;
                    rateName.IsAuthorised = true;

                    rateNames.Add(rateName);
                }
            }
            catch (Exception ex)
            {
                conn.Close();
                throw new Exception("SdlContact : Error in Contacts table, could not get Row Contact ID...", ex);
            }

            // For a lite channel the result ends ordered by rate name; otherwise the second sort
            // puts it in venue-name order.
            rateNames.Sort(delegate(AccountRateNames s1, AccountRateNames s2) { return s1.RateName.CompareTo(s2.RateName); });
            if (!pIsLiteChannel)
            {
                rateNames.Sort(delegate(AccountRateNames s1, AccountRateNames s2) { return s1.VenueName.CompareTo(s2.VenueName); });
            }

            return rateNames;
        }

        /// <summary>
        /// Replaces the account's link rows in the same scope GetAccountRateNames reads: one
        /// channel and venue for a lite channel, otherwise the whole channel. A null or empty list
        /// only clears them. The statements run one by one without a transaction, so an insert
        /// failure leaves the delete and any earlier inserts in place.
        /// </summary>
        public static bool SaveAccountRateNames(List<AccountRateNames> pAccRateNames, int pChannelID, int pVenueID, bool pIsLiteChannel, int pRow_AccountID)
        {
            String sql;
            SqlCommand myCommand;

            SqlConnection myConnection = SdlDB.newConnection();

            try
            {
                sql = "DELETE FROM SxAccountRateNames WHERE " +
                    (pIsLiteChannel ? "(SxAccountRateNames.ChannelID=" + pChannelID + " AND SxAccountRateNames.VenueID=" + pVenueID + ")" : "SxAccountRateNames.ChannelID=" + pChannelID) +
                    " AND SxAccountRateNames.Row_AccountID=" + pRow_AccountID;

                myConnection.Open();
                myCommand = new SqlCommand(sql, myConnection);

                myCommand.ExecuteNonQuery();

                if (pAccRateNames != null && pAccRateNames.Count > 0)
                {
                    sql = "INSERT INTO SxAccountRateNames (Row_AccountID, Row_RateNameID, IsDefault, CommPerc, DepositPerc, VenueID, ChannelID) " +
                        "VALUES (@Row_AccountID, @Row_RateNameID, @IsDefault, @CommPerc, @DepositPerc, @VenueID, @ChannelID)";

                    // Every entry passed in is inserted, whatever its IsAuthorised value; a caller
                    // holding GetAccountRateNames' list is expected to pass only the entries it
                    // wants linked.
                    foreach (AccountRateNames accRateName in pAccRateNames)
                    {
                        // A new command per entry keeps each row's parameters separate on the
                        // shared open connection.
                        myCommand = new SqlCommand(sql, myConnection);

                        myCommand.Parameters.Add("@Row_AccountID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(pRow_AccountID);
                        // Written as given, so custom entries are stored with -1, which is what
                        // the reads' CASE expressions recognise as a custom rate.
                        myCommand.Parameters.Add("@Row_RateNameID", SqlDbType.Int).Value = accRateName.Row_RateNameID;
                        myCommand.Parameters.Add("@IsDefault", SqlDbType.Bit).Value = accRateName.IsDefault;
                        // SqlDbType.Float matches the GetDouble reads of CommPerc and DepositPerc.
                        myCommand.Parameters.Add("@CommPerc", SqlDbType.Float).Value = accRateName.CommPerc;
                        myCommand.Parameters.Add("@DepositPerc", SqlDbType.Float).Value = accRateName.DepositPerc;
                        // Each entry's own venue is stored rather than pVenueID, so a non-lite
                        // save can span all venues of the channel.
                        myCommand.Parameters.Add("@VenueID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(accRateName.VenueID);
                        myCommand.Parameters.Add("@ChannelID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(pChannelID);

                        myCommand.ExecuteNonQuery();
                    }
                }

                myConnection.Close();
            }
            catch (Exception ex)
            {
                myConnection.Close();
                throw new Exception("Error saving SxAccountRateNames", ex);
            }

            return true;
        }
        #endregion
    }
}
