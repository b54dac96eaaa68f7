/*
 * Holds one row of the SdContacts table in memory and moves it to and from SQL Server. Instance
 * methods load a row by Row_ContactID and save the current fields back. Static methods search
 * contacts, list them by venue, channel or account, look up a Row_ContactID and delete a contact.
 * Every method opens its own connection from SdlDB.newConnection and closes it after the work or
 * in the catch. Readers map columns by position, so each SELECT list and its reading code must
 * keep the same order. Save chooses between insert and update from the Row_ContactID it finds
 * through ContactID and VenueID, except for contacts flagged IsCRSContact.
 */
using System;
using System.Collections.Generic;

using System.Data;
using System.Data.SqlClient;

namespace LANREVO
{
    /// <summary>
    /// Serializable so instances can pass through .NET serialization; all state lives in the
    /// private fields below.
    /// </summary>
    [Serializable]
    public class SdlContact
    {
        /// <summary>
        /// Row_ContactID is the table key used by load, the UPDATE and DeleteContact. ContactID
        /// together with VenueID is the pair that save uses to find an existing row. Both start at
        /// -1.
        /// </summary>
        private int mRow_ContactID;
        private int mContactID;
        /// <summary>
        /// CompanyID is the column LoadAllAccountContacts filters on.
        /// </summary>
        private int mCompanyID;
        private int mVenueID;

        /// <summary>
        /// Text fields. The constructor and every loader keep them non-null, using empty strings
        /// for NULL columns.
        /// </summary>
        private string mIdentityNumber;
        private string mPosition;
        private string mTitle;
        private string mFirstName;
        private string mLastName;
        private string mEmail;
        private string mFaxHome;
        private string mCell;
        private string mTellHome;
        private string mTellWork;
        private string mAddress;
        private string mAddressCode;
        private string mAddressCity;
        private string mAddressCountry;
        /// <summary>
        /// Each date travels with a Known flag. Save writes NULL when the flag is false, whatever
        /// the date holds, and the loaders set the flag from whether the column was NULL.
        /// </summary>
        private DateTime mBirthDate;
        private bool mBirthDateKnown;
        private DateTime mAnniversaryDate;
        private bool mAnniversaryDateKnown;

        private string mCarReg;
        private string mSpecialRequirements;
        /// <summary>
        /// Card fields are loaded and saved as plain strings and ints, except that save always
        /// sends NULL for the CVV code while the loaders keep whatever the column holds.
        /// </summary>
        private string mCCardType;
        private string mCCardNumber;
        private string mCCardHolderName;
        private string mCCardCVVCode;
        /// <summary>
        /// Expiry month and year default to 1 and 2004 in the constructor, and in load when the
        /// columns are NULL.
        /// </summary>
        private int mCCardExpMonth;
        private int mCCardExpYear;
        private Boolean mIsBlackListed;
        private string mUserText1;
        private string mUserText2;
        /// <summary>
        /// When true, save keeps the Row_ContactID held in memory instead of looking it up by
        /// ContactID and VenueID.
        /// </summary>
        private Boolean mIsCRSContact;
        private string mNationality;
        private string mPassportNumber;
        private string mAddressProvince;

        /// <summary>
        /// Says whether BirthDate holds a real value. Set it to true after assigning BirthDate, or
        /// save will store NULL.
        /// </summary>
        public Boolean BirthDateKnown
        {
            get { return mBirthDateKnown; }
            set { mBirthDateKnown = value; }
        }

        /// <summary>
        /// Same rule as BirthDateKnown, applied to AnniversaryDate.
        /// </summary>
        public Boolean AnniversaryDateKnown
        {
            get { return mAnniversaryDateKnown; }
            set { mAnniversaryDateKnown = value; }
        }

        public string AddressProvince
        {
            get { return mAddressProvince; }
            set { mAddressProvince = value; }
        }

        /// <summary>
        /// Backed by mPassportNumber and mapped to the PassPortNumber column.
        /// </summary>
        public string PassPortNumber
        {
            get { return mPassportNumber; }
            set { mPassportNumber = value; }
        }

        /// <summary>
        /// For a contact flagged IsCRSContact, this value decides which row save updates. For other
        /// contacts, save overwrites it with the looked-up value.
        /// </summary>
        public int Row_ContactID
        {
            get { return mRow_ContactID; }
            set { mRow_ContactID = value; }
        }

        /// <summary>
        /// Together with VenueID, identifies the contact for the lookup in save. Changing either
        /// one can make save insert a new row instead of updating the loaded one.
        /// </summary>
        public int ContactID
        {
            get { return mContactID; }
            set { mContactID = value; }
        }

        public int CompanyID
        {
            get { return mCompanyID; }
            set { mCompanyID = value; }
        }
        /// <summary>
        /// Part of the lookup pair with ContactID, and the column that SearchContacts and
        /// LoadAllVenueContacts filter on.
        /// </summary>
        public int VenueID
        {
            get { return mVenueID; }
            set { mVenueID = value; }
        }

        public string IdentityNumber
        {
            get { return mIdentityNumber; }
            set { mIdentityNumber = value; }
        }

        public string Position
        {
            get { return mPosition; }
            set { mPosition = value; }
        }

        public string Title
        {
            get { return mTitle; }
            set { mTitle = value; }
        }

        public string FirstName
        {
            get { return mFirstName; }
            set { mFirstName = value; }
        }

        public string LastName
        {
            get { return mLastName; }
            set { mLastName = value; }
        }

        public string Email
        {
            get { return mEmail; }
            set { mEmail = value; }
        }

        public string FaxHome
        {
            get { return mFaxHome; }
            set { mFaxHome = value; }
        }
        
        public string Cell
        {
            get { return mCell; }
            set { mCell = value; }
        }

        public string TellHome
        {
            get { return mTellHome; }
            set { mTellHome = value; }
        }

        public string TellWork
        {
            get { return mTellWork; }
            set { mTellWork = value; }
        }

        public string Address
        {
            get { return mAddress; }
            set { mAddress = value; }
        }

        public string AddressCode
        {
            get { return mAddressCode; }
            set { mAddressCode = value; }
        }

        public string AddressCity
        {
            get { return mAddressCity; }
            set { mAddressCity = value; }
        }

        public string AddressCountry
        {
            get { return mAddressCountry; }
            set { mAddressCountry = value; }
        }

        /// <summary>
        /// Holds SqlDateTime.MinValue when unknown, because DateTime.MinValue is below the range a
        /// SQL datetime column accepts. Check BirthDateKnown rather than comparing this value.
        /// </summary>
        public DateTime BirthDate
        {
            get { return mBirthDate; }
            set { mBirthDate = value; }
        }

        /// <summary>
        /// Same convention as BirthDate, paired with AnniversaryDateKnown.
        /// </summary>
        public DateTime AnniversaryDate
        {
            get { return mAnniversaryDate; }
            set { mAnniversaryDate = value; }
        }

        public string CarReg
        {
            get { return mCarReg; }
            set { mCarReg = value; }
        }

        public string SpecialRequirements
        {
            get { return mSpecialRequirements; }
            set { mSpecialRequirements = value; }
        }

        public string CCardType
        {
            get { return mCCardType; }
            set { mCCardType = value; }
        }

        public string CCardNumber
        {
            get { return mCCardNumber; }
            set { mCCardNumber = value; }
        }

        public string CCardHolderName
        {
            get { return mCCardHolderName; }
            set { mCCardHolderName = value; }
        }

        public string CCardCVVCode
        {
            get { return mCCardCVVCode; }
            set { mCCardCVVCode = value; }
        }

        public int CCardExpMonth
        {
            get { return mCCardExpMonth; }
            set { mCCardExpMonth = value; }
        }

        public int CCardExpYear
        {
            get { return mCCardExpYear; }
            set { mCCardExpYear = value; }
        }

        public Boolean IsBlackListed
        {
            get { return mIsBlackListed; }
            set { mIsBlackListed = value; }
        }

        public string UserText1
        {
            get { return mUserText1; }
            set { mUserText1 = value; }
        }

        public string UserText2
        {
            get { return mUserText2; }
            set { mUserText2 = value; }
        }

        public Boolean IsCRSContact
        {
            get { return mIsCRSContact; }
            set { mIsCRSContact = value; }
        }

        public string Nationality
        {
            get { return mNationality; }
            set { mNationality = value; }
        }

        /// <summary>
        /// Fills this instance from the SdContacts row whose Row_ContactID equals pRow_ContactID
        /// and returns true. Returns false when no row matches, leaving all fields unchanged. A
        /// database failure is rethrown with the id in the message.
        /// </summary>
        public Boolean load(int pRow_ContactID)
        {
            // Ids of 0 or less are rejected before any connection is opened, so a new instance's
            // -1 returns false here.
            if (pRow_ContactID <= 0) return false;

            Boolean oResult = false;

            string lQuery;
            SqlCommand lSqlCommand;
            SqlDataReader lSqlReader;

            // Created before the try so the catch can close it after a failure.
            SqlConnection lSqlConnection = SdlDB.newConnection();

            try
            {
                lQuery = "SELECT Row_ContactID,ContactID,CompanyID,VenueID,Position,Title,FirstName,LastName,Email,Cell,TellHome,"
                    + "TellWork,Nationality,BirthDate,AnniversaryDate,CarReg,SpecialRequirements,CCardType,"
                    + "CCardNumber,CCardHolderName,CCardCVVCode,CCardExpMonth,CCardExpYear,IsBlackListed,UserText1,UserText2,IsCRSContact,IdentityNumber,FaxHome,Address,"
                    + "AddressCode,AddressCity,AddressCountry,PassPortNumber,AddressProvince";
                // Row_ContactID is the key, so at most one row is read.
                lQuery = lQuery + " FROM SdContacts WHERE Row_ContactID=" + pRow_ContactID.ToString();
                lSqlConnection.Open();
                lSqlCommand = new SqlCommand(lQuery, lSqlConnection);
                lSqlReader = lSqlCommand.ExecuteReader();

                // Columns are read by position 0 to 34, matching the SELECT list above.
                if (lSqlReader.Read())
                {
                    // Set as soon as a row is found; it stays false when the reader returns no
                    // row.
                    oResult = true;
                    // Ids go through SdlDB.SQLGetId, and text columns turn NULL into an empty
                    // string, so a loaded contact holds no null strings.
                    mRow_ContactID = SdlDB.SQLGetId(lSqlReader, 0);
                    mContactID  = SdlDB.SQLGetId(lSqlReader, 1);
                    mCompanyID = SdlDB.SQLGetId(lSqlReader, 2);
                    mVenueID = SdlDB.SQLGetId(lSqlReader, 3);
                    mPosition = (lSqlReader.IsDBNull(4) ? "" : lSqlReader.GetString(4));
                    mTitle = lSqlReader.IsDBNull(5) ? "" : lSqlReader.GetString(5);
                    mFirstName = lSqlReader.IsDBNull(6) ? "" : lSqlReader.GetString(6);
                    mLastName = lSqlReader.IsDBNull(7) ? "" : lSqlReader.GetString(7);
                    mEmail = lSqlReader.IsDBNull(8) ? "" : lSqlReader.GetString(8);
                    mCell = lSqlReader.IsDBNull(9) ? "" : lSqlReader.GetString(9);
                    mTellHome = lSqlReader.IsDBNull(10) ? "" : lSqlReader.GetString(10);
                    mTellWork = lSqlReader.IsDBNull(11) ? "" : lSqlReader.GetString(11);
                    mNationality = lSqlReader.IsDBNull(12) ? "" : lSqlReader.GetString(12);

                    // A NULL date becomes SqlDateTime.MinValue with the Known flag false, matching
                    // the constructor's defaults, so save writes NULL back.
                    if (lSqlReader.IsDBNull(13))
                    {
                        mBirthDate = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
                        mBirthDateKnown = false;
                    }
                    else
                    {
                        mBirthDate = lSqlReader.GetDateTime(13);
                        mBirthDateKnown = true;
                    }

                    if (lSqlReader.IsDBNull(14))
                    {
                        mAnniversaryDate = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
                        mAnniversaryDateKnown = false;
                    }
                    else
                    {
                        mAnniversaryDate = lSqlReader.GetDateTime(14);
                        mAnniversaryDateKnown = true;
                    }
                                        
                    mCarReg = lSqlReader.IsDBNull(15) ? "" : lSqlReader.GetString(15);
                    mSpecialRequirements = lSqlReader.IsDBNull(16) ? "" : lSqlReader.GetString(16);
                    mCCardType = lSqlReader.IsDBNull(17) ? "" : lSqlReader.GetString(17);
                    mCCardNumber = lSqlReader.IsDBNull(18) ? "" : lSqlReader.GetString(18);
                    mCCardHolderName = lSqlReader.IsDBNull(19) ? "" : lSqlReader.GetString(19);
                    mCCardCVVCode = lSqlReader.IsDBNull(20) ? "" : lSqlReader.GetString(20);
                    // NULL expiry columns fall back to the constructor's defaults of 1 and 2004.
                    mCCardExpMonth = lSqlReader.IsDBNull(21) ? 1 : lSqlReader.GetInt32(21);
                    mCCardExpYear = lSqlReader.IsDBNull(22) ? 2004 : lSqlReader.GetInt32(22);
                    // A NULL bit column reads as false; because of the short-circuit &&,
                    // GetBoolean is only reached for non-NULL values.
                    mIsBlackListed = !lSqlReader.IsDBNull(23) && lSqlReader.GetBoolean(23);
                    mUserText1 = lSqlReader.IsDBNull(24) ? "" : lSqlReader.GetString(24);
                    mUserText2 = lSqlReader.IsDBNull(25) ? "" : lSqlReader.GetString(25);
                    mIsCRSContact = !lSqlReader.IsDBNull(26) && lSqlReader.GetBoolean(26);
                    mIdentityNumber = lSqlReader.IsDBNull(27) ? "" : lSqlReader.GetString(27);
                    mFaxHome = lSqlReader.IsDBNull(28) ? "" : lSqlReader.GetString(28);
                    mAddress = lSqlReader.IsDBNull(29) ? "" : lSqlReader.GetString(29);
                    mAddressCode = lSqlReader.IsDBNull(30) ? "" : lSqlReader.GetString(30);
                    mAddressCity = lSqlReader.IsDBNull(31) ? "" : lSqlReader.GetString(31);
                    mAddressCountry = lSqlReader.IsDBNull(32) ? "" : lSqlReader.GetString(32);
                    mPassportNumber = lSqlReader.IsDBNull(33) ? "" : lSqlReader.GetString(33);
                    mAddressProvince = lSqlReader.IsDBNull(34) ? "" : lSqlReader.GetString(34);
                }
                lSqlReader.Close();
                lSqlConnection.Close();
            }
            catch (System.Exception e)
            {
                lSqlConnection.Close();
                throw new System.Exception("SdlContact : Error in Contacts table, could not load Contact (" + pRow_ContactID.ToString() + ")'s details...",e);
            }

            return oResult;
        }



    /// <summary>
    /// Joins first and last name with one space and skips empty parts. First X with an empty last
    /// name gives X, and both empty give an empty string. Trim removes the trailing space left when
    /// only the first name is present.
    /// </summary>
    public string getDisplayName()
        {
            string ret = "";
            ret += string.IsNullOrEmpty(mFirstName) ? "" : mFirstName + " ";

            ret += string.IsNullOrEmpty(mLastName) ? "" : mLastName;
            return ret.Trim();
        }

        /// <summary>
        /// Same joining rule with the title first. Title Dr, an empty first name and last name Y
        /// give Dr Y.
        /// </summary>
        public string GetTitleNameSurname()
        {
            string ret = "";
            ret += string.IsNullOrEmpty(mTitle) ? "" : mTitle + " ";
            ret += string.IsNullOrEmpty(mFirstName) ? "" : mFirstName + " ";
            
            ret += string.IsNullOrEmpty(mLastName) ? "" : mLastName;
            return ret.Trim();
        }

        /// <summary>
        /// Returns contacts of VenueID, plus, when ChannelID is above 0, those of any venue linked
        /// to that channel in SdVenueChannels, optionally narrowed by name prefixes. An empty
        /// FirstName or LastName adds no filter. A % or _ inside a name acts as a LIKE wildcard.
        /// The result is an array, empty when nothing matches, in no fixed order since the query
        /// has no ORDER BY.
        /// </summary>
        public static SdlContact[] SearchContacts(string FirstName, string LastName, int ChannelID, int VenueID)
        {
            List<SdlContact> vecContacts = new List<SdlContact>();

            SdlContact oContact = null;
            String lsDynamicQuery = "";

            SqlConnection lSqlConnection = SdlDB.newConnection();
            // The parenthesis opened after AND is closed by one of the two branches below, so the
            // channel OR stays inside the venue condition.
            string lQuery = "SELECT Row_ContactID,ContactID,CompanyID,VenueID,Position,Title,FirstName,LastName,Email,Cell,TellHome,"
                    + "TellWork,Nationality,BirthDate,AnniversaryDate,CarReg,SpecialRequirements,CCardType,"
                    + "CCardNumber,CCardHolderName,CCardCVVCode,CCardExpMonth,CCardExpYear,IsBlackListed,UserText1,UserText2,IsCRSContact,IdentityNumber,FaxHome,Address,"
                    + "AddressCode,AddressCity,AddressCountry,PassPortNumber FROM SdContacts " +
                    " WHERE "
                    + " Row_ContactID IS NOT NULL "
                    + " AND (VenueID = " + VenueID;

            // VenueID 5 with ChannelID 3 gives AND (VenueID = 5 OR VenueID in (... ChannelID=3));
            // ChannelID 0 gives AND (VenueID = 5).
            if (ChannelID > 0)
                lQuery += " OR VenueID in (Select VenueId From SdVenueChannels Where ChannelID=" + ChannelID + "))";
            else
                lQuery += ")";


            // Name filters are added under the same conditions that bind their parameters below,
            // so the query text and its parameters stay in step.
            if (FirstName != "")
            {
                lsDynamicQuery = lsDynamicQuery + " AND FirstName Like @FirstName ";
            }
            if(LastName != "")
            {
                lsDynamicQuery = lsDynamicQuery + " AND LastName Like @LastName ";
            }
            
            lQuery += lsDynamicQuery;
            try
            {
                SqlCommand lSqlCommand;
                SqlDataReader lSqlReader;
                lSqlConnection.Open();

                lSqlCommand = new SqlCommand(lQuery, lSqlConnection);
                lSqlCommand.CommandType = System.Data.CommandType.Text;
                // The appended % makes a prefix match, so Ab matches Abc. A null name also passes
                // the != check and becomes just %, which matches every non-NULL name.
                if (FirstName != "")
                    lSqlCommand.Parameters.Add("@FirstName", SqlDbType.VarChar).Value = FirstName + "%";
                if (LastName != "")
                    lSqlCommand.Parameters.Add("@LastName", SqlDbType.VarChar).Value = LastName + "%";

                lSqlReader = lSqlCommand.ExecuteReader();

                while (lSqlReader.Read())
                {
                    // Each row gets a fresh object whose fields are set through the public
                    // properties.
                    oContact = new SdlContact();
                    oContact.Row_ContactID = SdlDB.SQLGetId(lSqlReader, 0);
                    oContact.ContactID = SdlDB.SQLGetId(lSqlReader, 1);
                    oContact.CompanyID = SdlDB.SQLGetId(lSqlReader, 2);
                    oContact.VenueID = SdlDB.SQLGetId(lSqlReader, 3);

                    oContact.Position = lSqlReader.IsDBNull(4) ? "" : lSqlReader.GetString(4);
                    oContact.Title = lSqlReader.IsDBNull(5) ? "" : lSqlReader.GetString(5);
                    oContact.FirstName = lSqlReader.IsDBNull(6) ? "" : lSqlReader.GetString(6);
                    oContact.LastName = lSqlReader.IsDBNull(7) ? "" : lSqlReader.GetString(7);
                    oContact.Email = lSqlReader.IsDBNull(8) ? "" : lSqlReader.GetString(8);
                    oContact.Cell = lSqlReader.IsDBNull(9) ? "" : lSqlReader.GetString(9);
                    oContact.TellHome = lSqlReader.IsDBNull(10) ? "" : lSqlReader.GetString(10);
                    oContact.TellWork = lSqlReader.IsDBNull(11) ? "" : lSqlReader.GetString(11);
                    oContact.Nationality = lSqlReader.IsDBNull(12) ? "" : lSqlReader.GetString(12);

                    if (lSqlReader.IsDBNull(13))
                    {
                        oContact.BirthDate = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
                        oContact.BirthDateKnown = false;
                    }
                    else
                    {
                        oContact.BirthDate = lSqlReader.GetDateTime(13);
                        oContact.BirthDateKnown = true;
                    }

                    if (lSqlReader.IsDBNull(14))
                    {
                        oContact.AnniversaryDate = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
                        oContact.AnniversaryDateKnown = false;

                    }
                    else
                    {
                        oContact.AnniversaryDate = lSqlReader.GetDateTime(14);
                        oContact.AnniversaryDateKnown = true;
                    }                   
                                        
                    oContact.CarReg = lSqlReader.IsDBNull(15) ? "" : lSqlReader.GetString(15);
                    oContact.SpecialRequirements = lSqlReader.IsDBNull(16) ? "" : lSqlReader.GetString(16);
                    oContact.CCardType = lSqlReader.IsDBNull(17) ? "" : lSqlReader.GetString(17);
                    oContact.CCardNumber = lSqlReader.IsDBNull(18) ? "" : lSqlReader.GetString(18);
                    oContact.CCardHolderName = lSqlReader.IsDBNull(19) ? "" : lSqlReader.GetString(19);
                    oContact.CCardCVVCode = lSqlReader.IsDBNull(20) ? "" : lSqlReader.GetString(20);
                    oContact.CCardExpMonth = SdlDB.SQLGetId(lSqlReader, 21);
                    oContact.CCardExpYear = SdlDB.SQLGetId(lSqlReader, 22);
                    oContact.IsBlackListed = lSqlReader.GetBoolean(23);
                    oContact.UserText1 = lSqlReader.IsDBNull(24) ? "" : lSqlReader.GetString(24);
                    oContact.UserText2 = lSqlReader.IsDBNull(25) ? "" : lSqlReader.GetString(25);
                    oContact.IsCRSContact = lSqlReader.GetBoolean(26);
                    oContact.IdentityNumber = lSqlReader.IsDBNull(27) ? "" : lSqlReader.GetString(27);
                    oContact.FaxHome = lSqlReader.IsDBNull(28) ? "" : lSqlReader.GetString(28);
                    oContact.Address = lSqlReader.IsDBNull(29) ? "" : lSqlReader.GetString(29);
                    oContact.AddressCode = lSqlReader.IsDBNull(30) ? "" : lSqlReader.GetString(30);
                    oContact.AddressCity = lSqlReader.IsDBNull(31) ? "" : lSqlReader.GetString(31);
                    oContact.AddressCountry = lSqlReader.IsDBNull(32) ? "" : lSqlReader.GetString(32);
                    oContact.PassPortNumber = lSqlReader.IsDBNull(33) ? "" : lSqlReader.GetString(33);
                    
                    vecContacts.Add(oContact);
                }

                lSqlReader.Close();
                lSqlConnection.Close();
            }
            catch (System.Exception e)
            {
                lSqlConnection.Close();
                // The new exception's message is the whole text of the original exception,
                // including its stack trace; no inner exception is attached.
                throw new System.Exception("" + e);
            }
            return vecContacts.ToArray();
        }

        /// <summary>
        /// Writes all fields to SdContacts, inserting when no existing Row_ContactID is found and
        /// updating otherwise, and returns true. Any failure is rethrown with the Row_ContactID in
        /// the message. For a contact not flagged IsCRSContact, the row is found by ContactID and
        /// VenueID rather than by the Row_ContactID held in memory, and the lookup result replaces
        /// that value.
        /// </summary>
        public Boolean save()
        {
            string lQuery;
            SqlCommand lSqlCommand;
            SqlConnection lSqlConnection = SdlDB.newConnection();

            try
            {                    
                // getRow_ContactID returns -1 when no row has this ContactID and VenueID, which
                // leads to the insert below. ContactID 7 at VenueID 2 already stored as row 40
                // updates row 40; ContactID 7 at VenueID 3 with no row inserts.
                if(!IsCRSContact)
                    mRow_ContactID = getRow_ContactID();
                // For a CRS contact, the in-memory value decides: the constructor's -1 leads to an
                // insert, and a loaded id leads to an update.
                if (mRow_ContactID <= 0)
                {
                    // The new key comes from SdlDB.getNextValue for column Row_ContactID of
                    // SdContacts and is written explicitly by the INSERT. A negative result aborts
                    // before any SQL statement is sent.
                    mRow_ContactID = SdlDB.getNextValue(lSqlConnection, "Row_ContactID", "SdContacts");
                    if (mRow_ContactID < 0)
                    {
                        throw new System.Exception("SdlContact : Error: Contact Sequence returned -1");
                    }

                    // The column list and the VALUES list must stay in the same order; both end
                    // with Row_ContactID.
                    lQuery = "INSERT INTO SdContacts (ContactID,CompanyID,VenueID,Position,Title,FirstName,LastName,Email,Cell,TellHome,"
                      + "TellWork,Nationality,BirthDate,AnniversaryDate,CarReg,SpecialRequirements,"
                      + "CCardType,CCardNumber,CCardHolderName,CCardCVVCode,CCardExpMonth,CCardExpYear,IsBlackListed,UserText1,UserText2,IsCRSContact,"
                      + "IdentityNumber,FaxHome,Address,AddressCode,AddressCity,AddressCountry,PassPortNumber,AddressProvince,Row_ContactID"
                      + " )VALUES ("
                      + "@ContactID,@CompanyID,@VenueID,@Position,@Title,@FirstName,@LastName,@Email,@Cell,@TellHome,"
                      + "@TellWork,@Nationality,@BirthDate,@AnniversaryDate,@CarReg,@SpecialRequirements,@CCardType,"
                      + "@CCardNumber,@CCardHolderName,@CCardCVVCode,@CCardExpMonth,@CCardExpYear,@IsBlackListed,@UserText1,@UserText2,@IsCRSContact,"
                      + "@IdentityNumber,@FaxHome,@Address,@AddressCode,@AddressCity,@AddressCountry,@PassPortNumber,@AddressProvince,@Row_ContactID)";
                }
                else
                {
                    lQuery = "UPDATE SdContacts SET ContactID=@ContactID,CompanyID=@CompanyID,VenueID=@VenueID,Position=@Position,"
                      + "Title=@Title,FirstName=@FirstName,LastName=@LastName,Email=@Email,"
                      + "Cell=@Cell,TellHome=@TellHome,TellWork=@TellWork,Nationality=@Nationality,BirthDate=@BirthDate,AnniversaryDate=@AnniversaryDate,CarReg=@CarReg,SpecialRequirements=@SpecialRequirements,"
                      + "CCardType=@CCardType,CCardNumber=@CCardNumber,CCardHolderName=@CCardHolderName,CCardCVVCode=@CCardCVVCode,CCardExpMonth=@CCardExpMonth,CCardExpYear=@CCardExpYear,IsBlackListed=@IsBlackListed,UserText1=@UserText1,"
                      + "UserText2=@UserText2,IsCRSContact=@IsCRSContact,IdentityNumber=@IdentityNumber,FaxHome=@FaxHome,Address=@Address,AddressCode=@AddressCode,AddressCity=@AddressCity,"
                      + "AddressCountry=@AddressCountry,PassPortNumber=@PassPortNumber,AddressProvince=@AddressProvince";
                            // The UPDATE leaves Row_ContactID unchanged and targets only the row
                            // it names.
                            lQuery += " WHERE Row_ContactID=@Row_ContactID";
                }

                // Opened only after the insert-or-update decision and the key fetch.
                lSqlConnection.Open();

                lSqlCommand = new SqlCommand(lQuery, lSqlConnection);

                // Every placeholder used by either statement is bound here, so the same parameter
                // block serves both the INSERT and the UPDATE.
                lSqlCommand.Parameters.Add("@ContactID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mContactID);
                lSqlCommand.Parameters.Add("@CompanyID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mCompanyID);
                lSqlCommand.Parameters.Add("@VenueID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mVenueID);
                lSqlCommand.Parameters.Add("@Position", SqlDbType.VarChar).Value = SdlDB.setStringPar(mPosition,true);
                lSqlCommand.Parameters.Add("@Title", SqlDbType.VarChar).Value = SdlDB.setStringPar(mTitle,true);
                lSqlCommand.Parameters.Add("@FirstName", SqlDbType.VarChar).Value = SdlDB.setStringPar(mFirstName, true);
                lSqlCommand.Parameters.Add("@LastName", SqlDbType.VarChar).Value = SdlDB.setStringPar(mLastName, true);
                lSqlCommand.Parameters.Add("@Email", SqlDbType.VarChar).Value = SdlDB.setStringPar(mEmail, true);
                lSqlCommand.Parameters.Add("@Cell", SqlDbType.VarChar).Value = SdlDB.setStringPar(mCell, true);
                lSqlCommand.Parameters.Add("@TellHome", SqlDbType.VarChar).Value = SdlDB.setStringPar(mTellHome, true);
                lSqlCommand.Parameters.Add("@TellWork", SqlDbType.VarChar).Value = SdlDB.setStringPar(mTellWork, true);
                lSqlCommand.Parameters.Add("@Nationality", SqlDbType.VarChar).Value = SdlDB.setStringPar(mNationality, true);

                // When the Known flag is false the column gets NULL; otherwise only the date part
                // is stored, dropping any time of day.
                if(!mBirthDateKnown)
                    lSqlCommand.Parameters.Add("@BirthDate", SqlDbType.DateTime).Value = DBNull.Value;
                else
                    lSqlCommand.Parameters.Add("@BirthDate", SqlDbType.DateTime).Value = mBirthDate.Date;

                if (!mAnniversaryDateKnown)
                    lSqlCommand.Parameters.Add("@AnniversaryDate", SqlDbType.DateTime).Value = DBNull.Value;
                else
                    lSqlCommand.Parameters.Add("@AnniversaryDate", SqlDbType.DateTime).Value = mAnniversaryDate.Date;

                lSqlCommand.Parameters.Add("@CarReg", SqlDbType.VarChar).Value = SdlDB.setStringPar(mCarReg, true);
                lSqlCommand.Parameters.Add("@SpecialRequirements", SqlDbType.VarChar).Value = SdlDB.setStringPar(mSpecialRequirements, true);
                lSqlCommand.Parameters.Add("@CCardType", SqlDbType.VarChar).Value = SdlDB.setStringPar(mCCardType, true);
                lSqlCommand.Parameters.Add("@CCardNumber", SqlDbType.VarChar).Value = SdlDB.setStringPar(mCCardNumber, true);
                lSqlCommand.Parameters.Add("@CCardHolderName", SqlDbType.VarChar).Value = SdlDB.setStringPar(mCCardHolderName, true);
                // the card's security code (CVV) is not stored
                lSqlCommand.Parameters.Add("@CCardCVVCode", SqlDbType.VarChar).Value = DBNull.Value;
                lSqlCommand.Parameters.Add("@CCardExpMonth", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mCCardExpMonth); 
                lSqlCommand.Parameters.Add("@CCardExpYear", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mCCardExpYear);
                // Booleans go straight into bit parameters.
                lSqlCommand.Parameters.Add("@IsBlackListed", SqlDbType.Bit).Value = mIsBlackListed;
                lSqlCommand.Parameters.Add("@UserText1", SqlDbType.VarChar).Value = SdlDB.setStringPar(mUserText1, true);
                lSqlCommand.Parameters.Add("@UserText2", SqlDbType.VarChar).Value = SdlDB.setStringPar(mUserText2, true);
                lSqlCommand.Parameters.Add("@IsCRSContact", SqlDbType.Bit).Value = mIsCRSContact;
                lSqlCommand.Parameters.Add("@IdentityNumber", SqlDbType.VarChar).Value = SdlDB.setStringPar(mIdentityNumber, true);
                lSqlCommand.Parameters.Add("@FaxHome", SqlDbType.VarChar).Value = SdlDB.setStringPar(mFaxHome, true);
                lSqlCommand.Parameters.Add("@Address", SqlDbType.VarChar).Value = SdlDB.setStringPar(mAddress, true);
                lSqlCommand.Parameters.Add("@AddressCode", SqlDbType.VarChar).Value = SdlDB.setStringPar(mAddressCode, true);
                lSqlCommand.Parameters.Add("@AddressCity", SqlDbType.VarChar).Value = SdlDB.setStringPar(mAddressCity, true);
                lSqlCommand.Parameters.Add("@AddressCountry", SqlDbType.VarChar).Value = SdlDB.setStringPar(mAddressCountry, true);
                lSqlCommand.Parameters.Add("@PassPortNumber", SqlDbType.VarChar).Value = SdlDB.setStringPar(mPassportNumber, true);
                lSqlCommand.Parameters.Add("@AddressProvince", SqlDbType.VarChar).Value = SdlDB.setStringPar(mAddressProvince, true);
                // Bound last. In the INSERT it carries the newly fetched key, and in the UPDATE it
                // selects the row.
                lSqlCommand.Parameters.Add("@Row_ContactID", System.Data.SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mRow_ContactID);
                // The affected row count is not read, so an UPDATE that matches no row still
                // returns true.
                lSqlCommand.ExecuteNonQuery();

                lSqlConnection.Close();
            }
            catch (System.Exception e)
            {
                lSqlConnection.Close();
                throw new System.Exception("Error saving SdlContact ID " + mRow_ContactID.ToString(), e);
            }

            return true;
        }

        /// <summary>
        /// Looks up the row for this instance's ContactID and VenueID through the static overload.
        /// </summary>
        private int getRow_ContactID()
        {
            return getRow_ContactID(mContactID, mVenueID);
        }

        /// <summary>
        /// Returns the Row_ContactID of the first SdContacts row with this ContactID and VenueID,
        /// or -1 when none exists. With several matching rows, the one returned depends on the
        /// order the database yields, as the query has no ORDER BY.
        /// </summary>
        public static int getRow_ContactID(int pContactID, int pVenueID)
        {
            int liRow_ContactID = -1;

            string lQuery;
            SqlCommand lSqlCommand;
            SqlDataReader lSqlReader;

            SqlConnection lSqlConnection = SdlDB.newConnection();

            try
            {
                lSqlConnection.Open();
                lQuery = "SELECT Row_ContactID FROM SdContacts WHERE ContactID =" + pContactID + " AND VenueID=" + pVenueID;
                lSqlCommand = new SqlCommand(lQuery, lSqlConnection);
                lSqlReader = lSqlCommand.ExecuteReader();

                if (lSqlReader.Read())
                {
                    liRow_ContactID = SdlDB.SQLGetId(lSqlReader, 0);
                }
                lSqlReader.Close();
                lSqlConnection.Close();
            }
            catch (System.Exception e)
            {
                lSqlConnection.Close();
                throw new System.Exception("SdlContact : Error in Contacts table, could not load Contact (" + pContactID.ToString() + ")'s details...", e);
            }

            return liRow_ContactID;
        }

        /// <summary>
        /// Deletes the contact with this Row_ContactID unless SxReservationContacts references it.
        /// When it is referenced, pContactOnReservation becomes true, nothing is deleted and the
        /// result is false. Otherwise the DELETE runs and the result is true, including when no row
        /// had that id.
        /// </summary>
        public static Boolean DeleteContact(int pRow_ContactID, out Boolean pContactOnReservation)
        {
            pContactOnReservation = false;
            // The reference count runs through SdlDB.countRows on a separate new connection,
            // before the delete opens its own.
            if(SdlDB.countRows("SxReservationContacts", " Where Row_ContactID =" + pRow_ContactID.ToString(), SdlDB.newConnection()) > 0)
            {
                pContactOnReservation = true;
                return false;
            }

            SqlConnection lSqlConnection = SdlDB.newConnection();
            try
            {
                string lQuery = "DELETE From SdContacts WHERE Row_ContactID =" + pRow_ContactID.ToString();
                SqlCommand lCommand = new SqlCommand(lQuery, lSqlConnection);
                lCommand.CommandType = System.Data.CommandType.Text;
                lSqlConnection.Open();

                lCommand.ExecuteNonQuery();
                lSqlConnection.Close();
                return true;
            }
            catch (System.Exception e)
            {
                lSqlConnection.Close();
                throw new System.Exception("SdlContact : Error in Contacts table, could not delete Contact (" + pRow_ContactID.ToString() + ")'s details...", e);
            }
        }

        /// <summary>
        /// Contacts of every venue linked to the channel in SdVenueChannels; -1 switches off the
        /// other two filters.
        /// </summary>
        public static SdlContact[] LoadAllChannelContacts(int pRow_ChannelID)
        {
            return LoadAllContacts(pRow_ChannelID, -1, -1);
        }

        /// <summary>
        /// Contacts whose CompanyID equals pRow_AccountID.
        /// </summary>
        public static SdlContact[] LoadAllAccountContacts(int pRow_AccountID)
        {
            return LoadAllContacts(-1, -1, pRow_AccountID);
        }

        /// <summary>
        /// Contacts whose VenueID equals pVenueID.
        /// </summary>
        public static SdlContact[] LoadAllVenueContacts(int pVenueID)
        {
            return LoadAllContacts(-1, pVenueID, -1);
        }

        /// <summary>
        /// Shared loader for the three public wrappers. If no id is above 0, it returns an empty
        /// array without querying. Otherwise exactly one filter applies, checked in the order
        /// account, channel, venue. Results are sorted by FirstName, LastName, then ContactID and
        /// mapped as in load.
        /// </summary>
        private static SdlContact[] LoadAllContacts(int pChannelID, int pVenueID, int pAccountID)
        {
            List<SdlContact> vecContacts = new List<SdlContact>();

            if (pChannelID <= 0 && pVenueID <= 0 && pAccountID <= 0) return vecContacts.ToArray();

            SdlContact oContact = new SdlContact();

            SqlConnection lSqlConnection = SdlDB.newConnection();

            try
            {
                string lQuery = "SELECT Row_ContactID,ContactID,CompanyID,VenueID,Position,Title,FirstName,LastName,Email,Cell,TellHome,"
                    + "TellWork,Nationality,BirthDate,AnniversaryDate,CarReg,SpecialRequirements,CCardType,"
                    + "CCardNumber,CCardHolderName,CCardCVVCode,CCardExpMonth,CCardExpYear,IsBlackListed,UserText1,UserText2,IsCRSContact,IdentityNumber,FaxHome,Address,"
                    + "AddressCode,AddressCity,AddressCountry,PassPortNumber,AddressProvince";
                // The constant IS NOT NULL condition lets each filter below be appended with AND.
                lQuery += " From SdContacts WHERE Row_ContactID IS NOT NULL ";

                // pAccountID 12 with pVenueID 5 gives only AND CompanyID= 12, and the venue id is
                // ignored.
                if (pAccountID > 0)
                {
                    lQuery += " AND CompanyID= " + pAccountID;
                }
                else if (pChannelID > 0)
                {
                    lQuery += " AND VenueID in (Select VenueId From SdVenueChannels Where ChannelID=" + pChannelID + ")";
                }
                else if (pVenueID > 0)
                {
                    lQuery += " AND VenueID = " + pVenueID;
                }
                lQuery += " ORDER BY FirstName, LastName, ContactID";

                lSqlConnection.Open();

                SqlCommand lSqlCommand = new SqlCommand(lQuery, lSqlConnection);

                SqlDataReader lSqlReader = lSqlCommand.ExecuteReader();

                while (lSqlReader.Read())
                {
                    // Each row gets its own instance, whose private fields are set directly since
                    // this code is inside the same class.
                    oContact = new SdlContact();
                    oContact.mRow_ContactID = SdlDB.SQLGetId(lSqlReader, 0);
                    oContact.mContactID = SdlDB.SQLGetId(lSqlReader, 1);
                    oContact.mCompanyID = SdlDB.SQLGetId(lSqlReader, 2);
                    oContact.mVenueID = SdlDB.SQLGetId(lSqlReader, 3);

                    oContact.mPosition = lSqlReader.IsDBNull(4) ? "" : lSqlReader.GetString(4);
                    oContact.mTitle = lSqlReader.IsDBNull(5) ? "" : lSqlReader.GetString(5);
                    oContact.mFirstName = lSqlReader.IsDBNull(6) ? "" : lSqlReader.GetString(6);
                    oContact.mLastName = lSqlReader.IsDBNull(7) ? "" : lSqlReader.GetString(7);
                    oContact.mEmail = lSqlReader.IsDBNull(8) ? "" : lSqlReader.GetString(8);
                    oContact.mCell = lSqlReader.IsDBNull(9) ? "" : lSqlReader.GetString(9);
                    oContact.mTellHome = lSqlReader.IsDBNull(10) ? "" : lSqlReader.GetString(10);
                    oContact.mTellWork = lSqlReader.IsDBNull(11) ? "" : lSqlReader.GetString(11);
                    oContact.mNationality = lSqlReader.IsDBNull(12) ? "" : lSqlReader.GetString(12);
                    // NULL dates become SqlDateTime.MinValue with the Known flag false, as in
                    // load.
                    if (lSqlReader.IsDBNull(13))
                    {
                        oContact.mBirthDate = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
                        oContact.mBirthDateKnown = false;
                    }
                    else
                    {
                        oContact.mBirthDate = lSqlReader.GetDateTime(13);
                        oContact.mBirthDateKnown = true;
                    }

                    if (lSqlReader.IsDBNull(14))
                    {
                        oContact.mAnniversaryDate = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
                        oContact.mAnniversaryDateKnown = false;
                    }
                    else
                    {
                        oContact.mAnniversaryDate = lSqlReader.GetDateTime(14);
                        oContact.mAnniversaryDateKnown = true;
                    }
                                        
                    oContact.mCarReg = lSqlReader.IsDBNull(15) ? "" : lSqlReader.GetString(15);
                    oContact.mSpecialRequirements = lSqlReader.IsDBNull(16) ? "" : lSqlReader.GetString(16);
                    oContact.mCCardType = lSqlReader.IsDBNull(17) ? "" : lSqlReader.GetString(17);
                    oContact.mCCardNumber = lSqlReader.IsDBNull(18) ? "" : lSqlReader.GetString(18);
                    oContact.mCCardHolderName = lSqlReader.IsDBNull(19) ? "" : lSqlReader.GetString(19);
                    oContact.mCCardCVVCode = lSqlReader.IsDBNull(20) ? "" : lSqlReader.GetString(20);
                    oContact.mCCardExpMonth = lSqlReader.IsDBNull(21) ? 1 : lSqlReader.GetInt32(21);
                    oContact.mCCardExpYear = lSqlReader.IsDBNull(22) ? 2004 : lSqlReader.GetInt32(22);
                    oContact.mIsBlackListed = !lSqlReader.IsDBNull(23) && lSqlReader.GetBoolean(23);
                    oContact.mUserText1 = lSqlReader.IsDBNull(24) ? "" : lSqlReader.GetString(24);
                    oContact.mUserText2 = lSqlReader.IsDBNull(25) ? "" : lSqlReader.GetString(25);
                    oContact.mIsCRSContact = !lSqlReader.IsDBNull(26) && lSqlReader.GetBoolean(26);
                    oContact.mIdentityNumber = lSqlReader.IsDBNull(27) ? "" : lSqlReader.GetString(27);
                    oContact.mFaxHome = lSqlReader.IsDBNull(28) ? "" : lSqlReader.GetString(28);
                    oContact.mAddress = lSqlReader.IsDBNull(29) ? "" : lSqlReader.GetString(29);
                    oContact.mAddressCode = lSqlReader.IsDBNull(30) ? "" : lSqlReader.GetString(30);
                    oContact.mAddressCity = lSqlReader.IsDBNull(31) ? "" : lSqlReader.GetString(31);
                    oContact.mAddressCountry = lSqlReader.IsDBNull(32) ? "" : lSqlReader.GetString(32);
                    oContact.mPassportNumber = lSqlReader.IsDBNull(33) ? "" : lSqlReader.GetString(33);
                    oContact.mAddressProvince = lSqlReader.IsDBNull(34) ? "" : lSqlReader.GetString(34);
                    vecContacts.Add(oContact);
                }
                lSqlReader.Close();
                lSqlConnection.Close();
            }
            catch (System.Exception e)
            {
                lSqlConnection.Close();
                throw new System.Exception("SdlContact : Error in Contacts table, could not load Contact's details...", e);
            }

            // An empty array when no contact matches the filter.
            return vecContacts.ToArray();
        }


        /// <summary>
        /// Gives every field a defined default: ids -1, strings empty, dates SqlDateTime.MinValue
        /// with their Known flags false, card expiry 1 and 2004, and flags false. A new contact
        /// flagged IsCRSContact keeps Row_ContactID -1, which makes save insert.
        /// </summary>
        public SdlContact()
        {
            //  Initialise attrs.
            mRow_ContactID = -1;
            mContactID = -1;
            mCompanyID = -1;
            mVenueID = -1;

            mIdentityNumber = "";
            mPosition = "";
            mTitle = "";
            mFirstName = "";
            mLastName = "";
            mEmail = "";
            mFaxHome = "";
            mCell = "";
            mTellHome = "";
            mTellWork = "";
            mAddress = "";
            mAddressCode = "";
            mAddressCity = "";
            mAddressCountry = "";
            mBirthDate = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            mBirthDateKnown = false;
            mAnniversaryDate = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            mAnniversaryDateKnown = false;
            mCarReg = "";
            mSpecialRequirements = "";
            mCCardType = "";
            mCCardNumber = "";
            mCCardHolderName = "";
            mCCardCVVCode = "";
            mCCardExpMonth = 1;
            mCCardExpYear = 2004;
            mIsBlackListed = false;
            mUserText1 = "";
            mUserText2 = "";
            mIsCRSContact = false;
            mNationality = "";
            mPassportNumber = "";
            mAddressProvince = "";
        }
    }
}
