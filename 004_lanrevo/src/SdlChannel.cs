/*
 * Holds one channel's settings as a serializable object that maps onto a single SdChannels row:
 * commissions, addresses, contacts, tax and levy rules, invoice texts, banking details and website
 * colors. The constructor and load both start from initNew, so every instance begins from the same
 * defaults. load then overwrites each mapped field from a SELECT keyed by ChannelID, using a
 * fallback for each NULL column. save picks INSERT or UPDATE from mChannelID, allocating an ID
 * first for a new channel, and binds one shared set of named parameters for both statements. load
 * and save open and close the connection they are given, while three static helpers find a
 * channel's logo, banner and source channel ID without needing an instance.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Reflection;
using System.IO;

namespace LANREVO
{
    /// <summary>
    /// Serializable lets a formatter copy the whole object, private fields included, so the Color
    /// values and every setting travel together. A field added later is serialized too unless it is
    /// marked otherwise.
    /// </summary>
    [Serializable()]
    public class SdlChannel
    {
        /// <summary>
        /// -1 marks a channel that has never been saved. save treats any value of zero or less as
        /// new and allocates an ID, and load returns false for such IDs without running a query.
        /// </summary>
        private int mChannelID = -1;
        /// <summary>
        /// The enum member is cast to int because both the IntegratorID property and the database
        /// column are plain ints. initNew restores this same value, and load replaces it with
        /// SQLGetId's result for column 1.
        /// </summary>
        private int mIntegratorID = (int)SdlDB.IntegratorID.Lordalia;
        /// <summary>
        /// Filled by load from a subquery on SdIntegrators, not from a column of SdChannels. save
        /// never writes it, so changing it on an instance does not change the stored row.
        /// </summary>
        private string mIntegratorName = "";
        private string mName = "";
        private string mUserName = "";
        private string mPassword = "";
        /// <summary>
        /// Venue commission is held four ways: percentage, fixed amount, monthly amount and a
        /// currency ID. load reads NULL amounts and a NULL percentage as zero, and after the reads
        /// it clamps a negative currency ID up to 0.
        /// </summary>
        private float mVenueCommPerc = 0;
        private decimal mVenueCommAmount = System.Decimal.Zero;
        private decimal mVenueCommMontlyAmount = System.Decimal.Zero;
        private int mVenueCommCurrency = 0;
        /// <summary>
        /// The second commission set mirrors the venue one, but its fixed amount defaults to 10
        /// rather than zero. The same 10 is used in initNew and when the column is NULL in load.
        /// Its currency column and parameter are named LordaliaCurrency, without the Comm part that
        /// the field name has.
        /// </summary>
        private float mLordaliaCommPerc = 0;
        private decimal mLordaliaCommAmount = new decimal(10);
        private decimal mLordaliaCommMontlyAmount = System.Decimal.Zero;
        private int mLordaliaCommCurrency = 0;
        /// <summary>
        /// DateTime.Today is evaluated when the instance is built and again in initNew, so the
        /// default is that day at midnight. load keeps Today for a NULL column, and save writes
        /// only the Date part.
        /// </summary>
        private DateTime mCommencementDate = DateTime.Today;
        private float mDepositPerc = 0;
        /// <summary>
        /// The symbol is held as plain text. "R" is the default here, in initNew, and in load when
        /// the column is NULL.
        /// </summary>
        private string mCurrencySymbol = "R";
        private string mPostalAddress = "";
        private string mPostalProv = "";
        private string mPostalCode = "";
        private string mPostalCity = "";
        /// <summary>
        /// 223 is the default country ID for both the postal and the physical address, here and in
        /// initNew. load replaces it with whatever SQLGetId returns for the column and has no
        /// explicit NULL fallback of its own.
        /// </summary>
        private int mPostalCountryID = 223;
        private string mPhysicalAddress = "";
        private string mPhysicalProv = "";
        private string mPhysicalCode = "";
        private string mPhysicalCity = "";
        private int mPhysicalCountryID = 223;
        private string mAdminLastname = "";
        private string mAdminFirstname = "";
        private string mAdminCell = "";
        private string mAdminTell = "";
        private string mAdminFax = "";
        private string mAdminEmail = "";
        private string mTechicalLastname = "";
        private string mTechicalFirstname = "";
        private string mTechicalCell = "";
        private string mTechicalTell = "";
        private string mTechicalFax = "";
        private string mTechicalEmail = "";
        /// <summary>
        /// CommissionDeducted and GuestPays default to true, and load keeps them true when their
        /// columns are NULL. PrivateChannel also defaults to true, but load reads a NULL
        /// PrivateChannel as false, so a loaded row with NULL there differs from a fresh instance.
        /// </summary>
        private bool mCommissionDeducted = true;
        private bool mGuestPays = true;
        private bool mPrivateChannel = true;
        private bool mAuthorised = false;
        /// <summary>
        /// The constructor runs initNew after these initializers, and initNew sets 14:00 and 10:00.
        /// load uses the same 14:00 and 10:00 for NULL columns, so 12:00 and 10:30 are never seen
        /// from outside. The times are stored and returned as text and are never parsed.
        /// </summary>
        private string mTimeArrive = "12:00";
        private string mTimeDepart = "10:30";
        /// <summary>
        /// These are placeholder label texts, exposed as ContactText1Label and ContactText2Label.
        /// load puts the placeholders back when the columns are NULL.
        /// </summary>
        private string mContactText1 = "ContactText1";
        private string mContactText2 = "ContactText2";
        /// <summary>
        /// initNew does not reset the four reservation texts, so they keep these empty initializers
        /// until load sets them from columns 127 to 130. A NULL column is read as an empty string.
        /// </summary>
        private string mReservationText1 = "";
        private string mReservationText2 = "";
        private string mReservationText3 = "";
        private string mReservationText4 = "";
        /// <summary>
        /// The database columns for these are named LabelChild1 to LabelChild3, and the properties
        /// are named Child1Label to Child3Label. load restores the "ChildN" placeholder for a NULL
        /// column.
        /// </summary>
        private string mChildLabel1 = "Child1";
        private string mChildLabel2 = "Child2";
        private string mChildLabel3 = "Child3";
        /// <summary>
        /// Tax is on at 14 percent by default. load treats a NULL UseTax as true and a NULL
        /// TaxPercentage as 14, so a row with empty tax columns behaves like a new channel.
        /// </summary>
        private bool mUseTax = true;
        private float mTaxPercentage = 14;
        private bool mOwnWebsiteChannel = false;
        private bool mUseChannelColors = false;
        private string mFont = "";
        /// <summary>
        /// -1 is the unset value for both source channel IDs. save converts them with
        /// SdlDB.SQLSetIdParm, like the other ID fields.
        /// </summary>
        private int mCompanySourceChannelID = -1;
        private bool mIsLiteChannel = false;
        private bool mIsWhitelabel = false;
        private bool mShowMultipleVenues = false;
        private string mVCSTerminal = "";
        private bool mShowExtraAvailability = false;
        private string mDefaultCountry = "";
        /// <summary>
        /// This is separate from DepositPerc and is held in its own column. Both are floats that
        /// load reads as 0 when NULL.
        /// </summary>
        private float mConfirmationDepositPercentage = 0;
        /// <summary>
        /// Two parallel levy definitions each have a name, percentage, accommodation-only flag,
        /// rate type and package-extras flag. A NULL flag loads as false and a NULL percentage as
        /// 0.
        /// </summary>
        private string mLevy1Name = "";
        private string mLevy2Name = "";
        private float mLevy1Percentage = 0;
        private float mLevy2Percentage = 0;
        private bool mLevy1AccomOnly = false;
        private bool mLevy2AccomOnly = false;
        /// <summary>
        /// Rate type defaults to 1, both here and for a NULL column in load. save binds it as
        /// TinyInt, so a stored value has to fit the 0 to 255 range of that SQL type.
        /// </summary>
        private int mLevy1RateType = 1;
        private int mLevy2RateType = 1;
        private string mTaxName = "";
        private bool mAllowInvoiceCancel = false;
        private bool mInvoiceSummaryDisplayed = false;
        private bool mApplyLevy1OnPackageExtras = false;
        private bool mApplyLevy2OnPackageExtras = false;
        /// <summary>
        /// Most invoice texts start empty here, but initNew sets InvoiceHeader to "Tax Invoice" and
        /// ProFormaHeader to "Invoice". load uses those same texts, and "Levy" for the heading,
        /// when the columns are NULL.
        /// </summary>
        private string mCancellationPolicy = "";
        private string mInvoiceHeader = "";
        private string mProFormaHeader = "";
        private string mLevyHeading = "Levy";
        private string mInvoiceMessage = "";
        private string mProFormaMessage = "";

        /// <summary>
        /// Each banking field is a plain string. load reads it through SdlDB.SQLGetString, and save
        /// writes it through setStringPar with true as the second argument.
        /// </summary>
        private string mBankName = "";
        private string mBankBranchName = "";
        private string mBankBranchCode = "";
        private string mBankAccountHolder = "";
        private string mBankAccountNumber = "";
        private string mBankSwiftCode = "";

        /// <summary>
        /// These four document flags default to false, and load also gives false for a NULL column.
        /// </summary>
        private bool mInvoiceBanking = false;
        private bool mProFormaBanking = false;
        private bool mInvoiceCancel = false;
        private bool mProFormaCancel = false;
        private string mCompanyRegNo = "";
        private string mVATRegNo = "";
        private string mWebsite = "";
        private string mCompanyInvoiceName = "";
        private int mSourceChannelID = -1;
        private string mFacebookPageID = "";
        /// <summary>
        /// Seven days is the default here and in initNew. load takes this value from SdlDB.SQLGetId
        /// with no explicit NULL fallback, and reads a NULL DepositDueFromDateCreated as true.
        /// </summary>
        private int mDepositDueDays = 7;
        private bool mDepositDueFromDateCreated = true;
        /// <summary>
        /// The nine Color fields have no initializer, and initNew does not touch them, so they hold
        /// default(Color) until load assigns them. Whenever load reads a row it sets all nine,
        /// either from the stored R, G and B columns or from a fixed fallback triple. save writes
        /// whatever R, G and B values these currently hold.
        /// </summary>
        private System.Drawing.Color mWebsiteBackgroundColor;
        private System.Drawing.Color mWebsitePanelColor;
        private System.Drawing.Color mWebsitePanelFontColor;
        private System.Drawing.Color mWebsiteGridHeaderColor;
        private System.Drawing.Color mWebsiteGridHeaderFontColor;
        private System.Drawing.Color mWebsiteButtonBackgroundColor;
        private System.Drawing.Color mWebsiteButtonFontColor;
        private System.Drawing.Color mWebsiteButtonHoverBackgroundColor;
        private System.Drawing.Color mWebsiteButtonHoverFontColor;
        /// <summary>
        /// The properties below pass values straight through to their backing fields with no
        /// checks. Values reach the database only through save, which reads the fields directly,
        /// except for three flags that it reads through their properties.
        /// </summary>
        public string ReservationText1
        {
            get { return mReservationText1; }
            set { mReservationText1 = value; }
        }
        public string ReservationText2
        {
            get { return mReservationText2; }
            set { mReservationText2 = value; }
        }
        public string ReservationText3
        {
            get { return mReservationText3; }
            set { mReservationText3 = value; }
        }
        public string ReservationText4
        {
            get { return mReservationText4; }
            set { mReservationText4 = value; }
        }
        public bool DepositDueFromDateCreated
        {
            get { return mDepositDueFromDateCreated; }
            set { mDepositDueFromDateCreated = value; }
        }
        public int DepositDueDays
        {
            get { return mDepositDueDays; }
            set { mDepositDueDays = value; }
        }
        public int SourceChannelID
        {
            get { return mSourceChannelID; }
            set { mSourceChannelID = value; }
        }
        public string CompanyInvoiceName
        {
            get { return mCompanyInvoiceName; }
            set { mCompanyInvoiceName = value; }
        }
        public string Website
        {
            get { return mWebsite; }
            set { mWebsite = value; }
        }
        public string CompanyRegNo
        {
            get { return mCompanyRegNo; }
            set { mCompanyRegNo = value; }
        }
        public string VATRegNo
        {
            get { return mVATRegNo; }
            set { mVATRegNo = value; }
        }
        public string InvoiceHeader
        {
            get { return mInvoiceHeader; }
            set { mInvoiceHeader = value; }
        }
        public string ProFormaHeader
        {
            get { return mProFormaHeader; }
            set { mProFormaHeader = value; }
        }
        public string LevyHeading
        {
            get { return mLevyHeading; }
            set { mLevyHeading = value; }
        }
        public string InvoiceMessage
        {
            get { return mInvoiceMessage; }
            set { mInvoiceMessage = value; }
        }
        public string ProFormaMessage
        {
            get { return mProFormaMessage; }
            set { mProFormaMessage = value; }
        }
        public string BankName
        {
            get { return mBankName; }
            set { mBankName = value; }
        }
        public string BankBranchName
        {
            get { return mBankBranchName; }
            set { mBankBranchName = value; }
        }
        public string BankBranchCode
        {
            get { return mBankBranchCode; }
            set { mBankBranchCode = value; }
        }
        public string BankAccountHolder
        {
            get { return mBankAccountHolder; }
            set { mBankAccountHolder = value; }
        }
        public string BankAccountNumber
        {
            get { return mBankAccountNumber; }
            set { mBankAccountNumber = value; }
        }
        public string BankSwiftCode
        {
            get { return mBankSwiftCode; }
            set { mBankSwiftCode = value; }
        }
        public bool InvoiceBanking
        {
            get { return mInvoiceBanking; }
            set { mInvoiceBanking = value; }
        }
        public bool ProFormaBanking
        {
            get { return mProFormaBanking; }
            set { mProFormaBanking = value; }
        }
        public bool InvoiceCancel
        {
            get { return mInvoiceCancel; }
            set { mInvoiceCancel = value; }
        }
        public bool ProFormaCancel
        {
            get { return mProFormaCancel; }
            set { mProFormaCancel = value; }
        }
        public string CancellationPolicy
        {
            get { return mCancellationPolicy; }
            set { mCancellationPolicy = value; }
        }
        public bool ApplyLevy1OnPackageExtras
        {
            get { return mApplyLevy1OnPackageExtras; }
            set { mApplyLevy1OnPackageExtras = value; }
        }
        public bool ApplyLevy2OnPackageExtras
        {
            get { return mApplyLevy2OnPackageExtras; }
            set { mApplyLevy2OnPackageExtras = value; }
        }
        public bool InvoiceSummaryDisplayed
        {
            get { return mInvoiceSummaryDisplayed; }
            set { mInvoiceSummaryDisplayed = value; }
        }
        public bool AllowInvoiceCancel
        {
            get { return mAllowInvoiceCancel; }
            set { mAllowInvoiceCancel = value; }
        }
        public string TaxName
        {
            get { return mTaxName; }
            set { mTaxName = value; }
        }
        public string DefaultCountry
        {
            get { return mDefaultCountry; }
            set { mDefaultCountry = value; }
        }
        public float ConfirmationDepositPercentage
        {
            get { return mConfirmationDepositPercentage; }
            set { mConfirmationDepositPercentage = value; }
        }
        public string Levy1Name
        {
            get { return mLevy1Name; }
            set { mLevy1Name = value; }
        }
        public string Levy2Name
        {
            get { return mLevy2Name; }
            set { mLevy2Name = value; }
        }
        public float Levy1Percentage
        {
            get { return mLevy1Percentage; }
            set { mLevy1Percentage = value; }
        }
        public float Levy2Percentage
        {
            get { return mLevy2Percentage; }
            set { mLevy2Percentage = value; }
        }
        public bool Levy1AccomOnly
        {
            get { return mLevy1AccomOnly; }
            set { mLevy1AccomOnly = value; }
        }
        public bool Levy2AccomOnly
        {
            get { return mLevy2AccomOnly; }
            set { mLevy2AccomOnly = value; }
        }
        public int Levy1RateType
        {
            get { return mLevy1RateType; }
            set { mLevy1RateType = value; }
        }
        public int Levy2RateType
        {
            get { return mLevy2RateType; }
            set { mLevy2RateType = value; }
        }
        /// <summary>
        /// The four button colors are set by load from columns 76 to 87. Like the other colors they
        /// stay at default(Color) on an instance that has never been loaded.
        /// </summary>
        public System.Drawing.Color WebsiteButtonBackgroundColor
        {
            get { return mWebsiteButtonBackgroundColor; }
            set { mWebsiteButtonBackgroundColor = value; }
        }
        public System.Drawing.Color WebsiteButtonFontColor
        {
            get { return mWebsiteButtonFontColor; }
            set { mWebsiteButtonFontColor = value; }
        }
        public System.Drawing.Color WebsiteButtonHoverBackgroundColor
        {
            get { return mWebsiteButtonHoverBackgroundColor; }
            set { mWebsiteButtonHoverBackgroundColor = value; }
        }
        public System.Drawing.Color WebsiteButtonHoverFontColor
        {
            get { return mWebsiteButtonHoverFontColor; }
            set { mWebsiteButtonHoverFontColor = value; }
        }
        public bool ShowExtraAvailability
        {
            get { return mShowExtraAvailability; }
            set { mShowExtraAvailability = value; }
        }
        public bool UseChannelColors
        {
            get { return mUseChannelColors; }
            set { mUseChannelColors = value; }
        }
        /// <summary>
        /// This is a terminal identifier string. It round-trips unchanged through columns read and
        /// written under the VCSTerminal name.
        /// </summary>
        public string VCSTerminal
        {
            get { return mVCSTerminal; }
            set { mVCSTerminal = value; }
        }
        public int CompanySourceChannelID
        {
            get { return mCompanySourceChannelID; }
            set { mCompanySourceChannelID = value; }
        }
        public bool IsLiteChannel
        {
            get { return mIsLiteChannel; }
            set { mIsLiteChannel = value; }
        }
        public bool IsWhitelabel
        {
            get { return mIsWhitelabel; }
            set { mIsWhitelabel = value; }
        }
        public bool OwnWebsiteChannel
        {
            get { return mOwnWebsiteChannel; }
            set { mOwnWebsiteChannel = value; }
        }
        public string Font
        {
            get { return mFont; }
            set { mFont = value; }
        }
        public System.Drawing.Color WebsiteBackgroundColor
        {
            get { return mWebsiteBackgroundColor; }
            set { mWebsiteBackgroundColor = value; }
        }
        public System.Drawing.Color WebsitePanelColor
        {
            get { return mWebsitePanelColor; }
            set { mWebsitePanelColor = value; }
        }
        public System.Drawing.Color WebsitePanelFontColor
        {
            get { return mWebsitePanelFontColor; }
            set { mWebsitePanelFontColor = value; }
        }
        public System.Drawing.Color WebsiteGridHeaderColor
        {
            get { return mWebsiteGridHeaderColor; }
            set { mWebsiteGridHeaderColor = value; }
        }
        public System.Drawing.Color WebsiteGridHeaderFontColor
        {
            get { return mWebsiteGridHeaderFontColor; }
            set { mWebsiteGridHeaderFontColor = value; }
        }
        /// <summary>
        /// The symbol is stored as plain text. Code that formats amounts reads it as it stands,
        /// with "R" as the fallback.
        /// </summary>
        public string CurrencySymbol
        {
            get { return mCurrencySymbol; }
            set { mCurrencySymbol = value; }
        }
        public bool ShowMultipleVenues
        {
            get { return mShowMultipleVenues; }
            set { mShowMultipleVenues = value; }
        }
        public bool UseTax
        {
            get { return mUseTax; }
            set { mUseTax = value; }
        }
        public float DepositPerc
        {
            get { return mDepositPerc; }
            set { mDepositPerc = value; }
        }
        public float TaxPercentage
        {
            get { return mTaxPercentage; }
            set { mTaxPercentage = value; }
        }
        public string Child3Label
        {
            get { return mChildLabel3; }
            set { mChildLabel3 = value; }
        }
        public string Child2Label
        {
            get { return mChildLabel2; }
            set { mChildLabel2 = value; }
        }
        public string Child1Label
        {
            get { return mChildLabel1; }
            set { mChildLabel1 = value; }
        }
        /// <summary>
        /// The "Label" suffix exists only on these property names. The field is mContactText1 and
        /// the column is ContactText1.
        /// </summary>
        public string ContactText1Label
        {
            get { return mContactText1; }
            set { mContactText1 = value; }
        }
        public string ContactText2Label
        {
            get { return mContactText2; }
            set { mContactText2 = value; }
        }
        public string TimeArrive
        {
            get { return mTimeArrive; }
            set { mTimeArrive = value; }
        }
        public string TimeDepart
        {
            get { return mTimeDepart; }
            set { mTimeDepart = value; }
        }
        /// <summary>
        /// This is filled by load from the SdIntegrators subquery and is never saved, so setting it
        /// only changes this instance.
        /// </summary>
        public string IntegratorName
        {
            get { return mIntegratorName; }
            set { mIntegratorName = value; }
        }
        public bool Authorised
        {
            get { return mAuthorised; }
            set { mAuthorised = value; }
        }
        public bool CommissionDeducted
        {
            get { return mCommissionDeducted; }
            set { mCommissionDeducted = value; }
        }
        public bool GuestPays
        {
            get { return mGuestPays; }
            set { mGuestPays = value; }
        }
        public bool PrivateChannel
        {
            get { return mPrivateChannel; }
            set { mPrivateChannel = value; }
        }
        /// <summary>
        /// A positive value makes the next save run an UPDATE against that ID. Zero or less makes
        /// save allocate a new ID and INSERT.
        /// </summary>
        public int ChannelID
        {
            get { return mChannelID; }
            set { mChannelID = value; }
        }
        public int IntegratorID
        {
            get { return mIntegratorID; }
            set { mIntegratorID = value; }
        }
        public string Name
        {
            get { return mName; }
            set { mName = value; }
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
        public float VenueCommPerc
        {
            get { return mVenueCommPerc; }
            set { mVenueCommPerc = value; }
        }
        public decimal VenueCommAmount
        {
            get { return mVenueCommAmount; }
            set { mVenueCommAmount = value; }
        }
        public decimal VenueCommMontlyAmount
        {
            get { return mVenueCommMontlyAmount; }
            set { mVenueCommMontlyAmount = value; }
        }
        public int VenueCommCurrency
        {
            get { return mVenueCommCurrency; }
            set { mVenueCommCurrency = value; }
        }
        public float LordaliaCommPerc
        {
            get { return mLordaliaCommPerc; }
            set { mLordaliaCommPerc = value; }
        }

        public decimal LordaliaCommAmount
        {
            get { return mLordaliaCommAmount; }
            set { mLordaliaCommAmount = value; }
        }
        public decimal LordaliaCommMontlyAmount
        {
            get { return mLordaliaCommMontlyAmount; }
            set { mLordaliaCommMontlyAmount = value; }
        }
        public int LordaliaCommCurrency
        {
            get { return mLordaliaCommCurrency; }
            set { mLordaliaCommCurrency = value; }
        }
        /// <summary>
        /// The setter keeps any time of day, but save binds only the Date part. For example, a
        /// value at 15:30 is stored as midnight of the same day.
        /// </summary>
        public DateTime CommencementDate
        {
            get { return mCommencementDate; }
            set { mCommencementDate = value; }
        }

        /// <summary>
        /// Postal and physical addresses are stored as four strings plus a country ID. Each string
        /// uses an empty-string fallback on load.
        /// </summary>
        public string PostalAddress
        {
            get { return mPostalAddress; }
            set { mPostalAddress = value; }
        }
        public string PostalProv
        {
            get { return mPostalProv; }
            set { mPostalProv = value; }
        }
        public string PostalCode
        {
            get { return mPostalCode; }
            set { mPostalCode = value; }
        }
        public string PostalCity
        {
            get { return mPostalCity; }
            set { mPostalCity = value; }
        }
        public int PostalCountryID
        {
            get { return mPostalCountryID; }
            set { mPostalCountryID = value; }
        }

        public string PhysicalAddress
        {
            get { return mPhysicalAddress; }
            set { mPhysicalAddress = value; }
        }
        public string PhysicalProv
        {
            get { return mPhysicalProv; }
            set { mPhysicalProv = value; }
        }
        public string PhysicalCode
        {
            get { return mPhysicalCode; }
            set { mPhysicalCode = value; }
        }
        public string PhysicalCity
        {
            get { return mPhysicalCity; }
            set { mPhysicalCity = value; }
        }
        public int PhysicalCountryID
        {
            get { return mPhysicalCountryID; }
            set { mPhysicalCountryID = value; }
        }

        public string AdminLastname
        {
            get { return mAdminLastname; }
            set { mAdminLastname = value; }
        }
        public string AdminFirstname
        {
            get { return mAdminFirstname; }
            set { mAdminFirstname = value; }
        }
        public string AdminCell
        {
            get { return mAdminCell; }
            set { mAdminCell = value; }
        }
        public string AdminTell
        {
            get { return mAdminTell; }
            set { mAdminTell = value; }
        }
        public string AdminFax
        {
            get { return mAdminFax; }
            set { mAdminFax = value; }
        }
        public string AdminEmail
        {
            get { return mAdminEmail; }
            set { mAdminEmail = value; }
        }

        public string TechicalLastname
        {
            get { return mTechicalLastname; }
            set { mTechicalLastname = value; }
        }
        public string TechicalFirstname
        {
            get { return mTechicalFirstname; }
            set { mTechicalFirstname = value; }
        }
        public string TechicalCell
        {
            get { return mTechicalCell; }
            set { mTechicalCell = value; }
        }
        public string TechicalTell
        {
            get { return mTechicalTell; }
            set { mTechicalTell = value; }
        }
        public string TechicalFax
        {
            get { return mTechicalFax; }
            set { mTechicalFax = value; }
        }
        public string TechicalEmail
        {
            get { return mTechicalEmail; }
            set { mTechicalEmail = value; }
        }
        public string FacebookPageID
        {
            get { return mFacebookPageID; }
            set { mFacebookPageID = value; }
        }

        /// <summary>
        /// The field initializers run first, and initNew then overwrites most of them. Where the
        /// two disagree, such as the arrival and departure times and the invoice headers, the
        /// values from initNew are the effective defaults of a new instance.
        /// </summary>
        public SdlChannel()
        {
            initNew();
        }

        /// <summary>
        /// Resets every field it lists to the new-channel default. load calls it first, so an
        /// invalid ID or a row that does not exist leaves default values instead of the previous
        /// channel's data. It leaves the nine Color fields and the four reservation texts as they
        /// were.
        /// </summary>
        private void initNew()
        {
            // -1 here is what makes a freshly reset instance save as an INSERT.
            mChannelID = -1;
            mIntegratorID = (int)SdlDB.IntegratorID.Lordalia;
            mName = "";
            mUserName = "";
            mPassword = "";

            mVenueCommPerc = 0;
            mVenueCommAmount = System.Decimal.Zero;
            mVenueCommMontlyAmount = System.Decimal.Zero;
            mVenueCommCurrency = 0;
            mLordaliaCommPerc = 0;
            // This 10 must match the NULL fallback for column 7 in load if the two are meant to
            // agree.
            mLordaliaCommAmount = new decimal(10);
            mLordaliaCommMontlyAmount = System.Decimal.Zero;
            mLordaliaCommCurrency = 0;
            mCommencementDate = DateTime.Today;
            mDepositPerc = 0;
            mCurrencySymbol = "R";

            mPostalAddress = "";
            mPostalProv = "";
            mPostalCode = "";
            mPostalCity = "";
            mPostalCountryID = 223;

            mPhysicalAddress = "";
            mPhysicalProv = "";
            mPhysicalCode = "";
            mPhysicalCity = "";
            mPhysicalCountryID = 223;

            mAdminLastname = "";
            mAdminFirstname = "";
            mAdminCell = "";
            mAdminTell = "";
            mAdminFax = "";
            mAdminEmail = "";

            mTechicalLastname = "";
            mTechicalFirstname = "";
            mTechicalCell = "";
            mTechicalTell = "";
            mTechicalFax = "";
            mTechicalEmail = "";
            // PrivateChannel is reset to true here, although load maps a NULL column to false.
            mCommissionDeducted = true;
            mGuestPays = true;
            mPrivateChannel = true;
            mAuthorised = false;

            mIntegratorName = "";
            // These replace the 12:00 and 10:30 initializers and match the NULL fallbacks used in
            // load.
            mTimeArrive = "14:00";
            mTimeDepart = "10:00";
            mContactText1 = "ContactText1";
            mContactText2 = "ContactText2";
            mChildLabel1 = "Child1";
            mChildLabel2 = "Child2";
            mChildLabel3 = "Child3";
            mUseTax = true;
            mTaxPercentage = 14;
            mFont = "";
            mIsLiteChannel = false;
            mIsWhitelabel = false;
            mOwnWebsiteChannel = false;
            mShowMultipleVenues = false;
            mCompanySourceChannelID = -1;
            mVCSTerminal = "";
            mUseChannelColors = false;
            mShowExtraAvailability = false;
            mDefaultCountry = "";
            mConfirmationDepositPercentage = 0;
            mLevy1Name = "";
            mLevy2Name = "";
            mLevy1Percentage = 0;
            mLevy2Percentage = 0;
            mLevy1AccomOnly = false;
            mLevy2AccomOnly = false;
            mLevy1RateType = 1;
            mLevy2RateType = 1;
            mTaxName = "";
            mAllowInvoiceCancel = false;
            mInvoiceSummaryDisplayed = false;
            mApplyLevy1OnPackageExtras = false;
            mApplyLevy2OnPackageExtras = false;
            mCancellationPolicy = "";
            // These header texts are the same ones load uses for NULL InvoiceHeader and
            // ProFormaHeader columns.
            mInvoiceHeader = "Tax Invoice";
            mProFormaHeader = "Invoice";
            mLevyHeading = "Levy";
            mInvoiceMessage = "";
            mProFormaMessage = "";

            mBankName = "";
            mBankBranchName = "";
            mBankBranchCode = "";
            mBankAccountHolder = "";
            mBankAccountNumber = "";
            mBankSwiftCode = "";

            mInvoiceBanking = false;
            mProFormaBanking = false;
            mInvoiceCancel = false;
            mProFormaCancel = false;
            mCompanyRegNo = "";
            mVATRegNo = "";
            mWebsite = "";
            mCompanyInvoiceName = "";
            // Both source channel IDs return to -1. save hands that value to SQLSetIdParm, the
            // same way it handles an unset integrator or currency ID.
            mSourceChannelID = -1;
            mFacebookPageID = "";
            mDepositDueDays = 7;
            mDepositDueFromDateCreated = true;
        }

        /// <summary>
        /// Fills this instance from the SdChannels row with the given ID. It returns true only when
        /// such a row exists, and false for an ID of zero or less or for an ID with no row. The
        /// connection passed in is opened and closed here, so it must be closed on entry, because
        /// SqlConnection.Open throws on an already open connection. Any failure is rethrown as a
        /// new Exception that names the channel ID and keeps the original as the inner exception.
        /// </summary>
        public bool load(int channelID, SqlConnection conn)
        {
            // Resetting before the guard means a call that returns false still leaves this
            // instance holding clean defaults.
            initNew();

            // No query runs for these IDs, because any ID of zero or less marks a channel that has
            // never been saved.
            if (channelID <= 0) return false;
            bool ret = false;
            try
            {
                // Every read below depends on the position of its column in this list, since each
                // GetXxx(n) call indexes into it. Adding or removing a column here shifts every
                // later index. Column 37 is a correlated subquery that fetches the integrator's
                // name. channelID is an int and is formatted into the text with ToString.
                string strSQL = "SELECT ChannelID,IntegratorID,VenueCommPerc,VenueCommAmount,VenueCommMontlyAmount,VenueCommCurrency,LordaliaCommPerc,LordaliaCommAmount,LordaliaCommMontlyAmount,LordaliaCurrency,CommencementDate," +
                                "PostalAddress,PostalProv,PostalCode,PostalCity,PostalCountryID," +
                                "PhysicalAddress,PhysicalProv,PhysicalCode,PhysicalCity,PhysicalCountryID," +
                                "AdminLastname,AdminFirstname,AdminCell,AdminTell,AdminFax,AdminEmail," +
                                "TechicalLastname,TechicalFirstname,TechicalCell,TechicalTell,TechicalFax,TechicalEmail," +
                                "Name,CommissionDeducted,GuestPays,PrivateChannel,(SELECT Name FROM SdIntegrators WHERE IntegratorID = SdChannels.IntegratorID)," +
                                "TimeArrive,TimeDepart,ContactText1,ContactText2,LabelChild1,LabelChild2,LabelChild3,ForceNewTrans,UseTax,TaxPercentage,AllowCRSHistory,DepositPerc,CurrencySymbol," +
                                "WebsiteBackgroundColorR,WebsiteBackgroundColorG,WebsiteBackgroundColorB,WebsitePanelColorR,WebsitePanelColorG,WebsitePanelColorB,WebsitePanelFontColorR,WebsitePanelFontColorG,WebsitePanelFontColorB," +
                                "WebsiteGridHeaderColorR,WebsiteGridHeaderColorG,WebsiteGridHeaderColorB,WebsiteGridHeaderFontColorR,WebsiteGridHeaderFontColorG,WebsiteGridHeaderFontColorB,ShowMultipleVenues,UserName,Password,Font,OwnWebsiteChannel,CompanySourceChannelID,VCSTerminal,IsLiteChannel,UseChannelColors," +
                                "ShowExtraAvailability,WebsiteButtonBackgroundColorR,WebsiteButtonBackgroundColorG,WebsiteButtonBackgroundColorB,WebsiteButtonFontColorR,WebsiteButtonFontColorG,WebsiteButtonFontColorB," +
                                "WebsiteButtonHoverBackgroundColorR,WebsiteButtonHoverBackgroundColorG,WebsiteButtonHoverBackgroundColorB,WebsiteButtonHoverFontColorR,WebsiteButtonHoverFontColorG,WebsiteButtonHoverFontColorB,DefaultCountry,Levy1Name,Levy2Name,Levy1Percentage,Levy2Percentage,Levy1AccomOnly,Levy2AccomOnly,Levy1RateType,Levy2RateType," +
                                "TaxName,AllowInvoiceCancel,InvoiceSummaryDisplayed,ApplyLevy1OnPackageExtras,ApplyLevy2OnPackageExtras,CancellationPolicy,InvoiceHeader,ProFormaHeader,LevyHeading,InvoiceMessage,ProFormaMessage," +
                                "BankName,BankBranchName,BankBranchCode,BankAccountHolder,BankAccountNumber,BankSwiftCode," +
                                "InvoiceBanking,ProFormaBanking,InvoiceCancel,ProFormaCancel," +
                                "CompanyRegNo,VATRegNo,ConfirmationDepositPercentage,Website,CompanyInvoiceName,SourceChannelID,FacebookPageID,DepositDueDays,DepositDueFromDateCreated," +
                                "ReservationText1,ReservationText2,ReservationText3,ReservationText4,IsWhitelabel " +
                                "FROM SdChannels " +
                                "WHERE ChannelID=" + channelID.ToString();
                SqlCommand dbCommand = new SqlCommand(strSQL, conn);
                // The connection is opened only after the command is built. It is closed on both
                // the normal path and the exception path below.
                conn.Open();
                System.Data.SqlClient.SqlDataReader dbReader = dbCommand.ExecuteReader();
                // Read moves to the first row. The filter is on ChannelID, and only that first row
                // is used. If there is no row, ret stays false and the fields keep the initNew
                // defaults.
                if (dbReader.Read())
                {
                    // ret is set before any column is read. If a read throws, the catch rethrows,
                    // so true is never returned for a half-read row.
                    ret = true;
                    // ID-like columns go through SdlDB.SQLGetId rather than GetInt32. Their NULL
                    // handling is whatever that helper does, unlike the explicit fallbacks used
                    // for the other columns.
                    mChannelID = SdlDB.SQLGetId(dbReader, 0);
                    mIntegratorID = SdlDB.SQLGetId(dbReader, 1);
                    // GetFloat expects a SQL real (single-precision) column. A double-precision
                    // column would raise InvalidCastException, and the catch would then wrap it.
                    mVenueCommPerc = (dbReader.IsDBNull(2) ? 0 : dbReader.GetFloat(2));
                    mVenueCommAmount = (dbReader.IsDBNull(3) ? System.Decimal.Zero : dbReader.GetDecimal(3));
                    mVenueCommMontlyAmount = (dbReader.IsDBNull(4) ? System.Decimal.Zero : dbReader.GetDecimal(4));
                    mVenueCommCurrency = SdlDB.SQLGetId(dbReader, 5);
                    mLordaliaCommPerc = (dbReader.IsDBNull(6) ? 0 : dbReader.GetFloat(6));
                    // A NULL fixed amount falls back to 10, the same default initNew uses. The
                    // venue amounts on either side fall back to zero.
                    mLordaliaCommAmount = (dbReader.IsDBNull(7) ? new decimal(10) : dbReader.GetDecimal(7));
                    mLordaliaCommMontlyAmount = (dbReader.IsDBNull(8) ? System.Decimal.Zero : dbReader.GetDecimal(8));
                    mLordaliaCommCurrency = SdlDB.SQLGetId(dbReader, 9);
                    mCommencementDate = (dbReader.IsDBNull(10) ? DateTime.Today : dbReader.GetDateTime(10));
                    // Each string column uses the same pattern: NULL becomes an empty string,
                    // otherwise GetString reads the value.
                    mPostalAddress = (dbReader.IsDBNull(11) ? "" : dbReader.GetString(11));
                    mPostalProv = (dbReader.IsDBNull(12) ? "" : dbReader.GetString(12));
                    mPostalCode = (dbReader.IsDBNull(13) ? "" : dbReader.GetString(13));
                    mPostalCity = (dbReader.IsDBNull(14) ? "" : dbReader.GetString(14));
                    mPostalCountryID = SdlDB.SQLGetId(dbReader, 15);
                    mPhysicalAddress = (dbReader.IsDBNull(16) ? "" : dbReader.GetString(16));
                    mPhysicalProv = (dbReader.IsDBNull(17) ? "" : dbReader.GetString(17));
                    mPhysicalCode = (dbReader.IsDBNull(18) ? "" : dbReader.GetString(18));
                    mPhysicalCity = (dbReader.IsDBNull(19) ? "" : dbReader.GetString(19));
                    mPhysicalCountryID = SdlDB.SQLGetId(dbReader, 20);
                    mAdminLastname = (dbReader.IsDBNull(21) ? "" : dbReader.GetString(21));
                    mAdminFirstname = (dbReader.IsDBNull(22) ? "" : dbReader.GetString(22));
                    mAdminCell = (dbReader.IsDBNull(23) ? "" : dbReader.GetString(23));
                    mAdminTell = (dbReader.IsDBNull(24) ? "" : dbReader.GetString(24));
                    mAdminFax = (dbReader.IsDBNull(25) ? "" : dbReader.GetString(25));
                    mAdminEmail = (dbReader.IsDBNull(26) ? "" : dbReader.GetString(26));
                    mTechicalLastname = (dbReader.IsDBNull(27) ? "" : dbReader.GetString(27));
                    mTechicalFirstname = (dbReader.IsDBNull(28) ? "" : dbReader.GetString(28));
                    mTechicalCell = (dbReader.IsDBNull(29) ? "" : dbReader.GetString(29));
                    mTechicalTell = (dbReader.IsDBNull(30) ? "" : dbReader.GetString(30));
                    mTechicalFax = (dbReader.IsDBNull(31) ? "" : dbReader.GetString(31));
                    mTechicalEmail = (dbReader.IsDBNull(32) ? "" : dbReader.GetString(32));
                    mName = (dbReader.IsDBNull(33) ? "" : dbReader.GetString(33));
                    // With ||, a NULL column gives true and GetBoolean is skipped. The
                    // short-circuit is needed because GetBoolean on a NULL value throws.
                    mCommissionDeducted = (dbReader.IsDBNull(34) || dbReader.GetBoolean(34));
                    mGuestPays = (dbReader.IsDBNull(35) || dbReader.GetBoolean(35));
                    // This is the opposite pattern to the line above: a NULL column gives false,
                    // and && keeps GetBoolean from running on NULL.
                    mPrivateChannel = (!dbReader.IsDBNull(36) && dbReader.GetBoolean(36));
                    mIntegratorName = (dbReader.IsDBNull(37) ? "" : dbReader.GetString(37));
                    // Arrival and departure times fall back to the same 14:00 and 10:00 that
                    // initNew uses.
                    mTimeArrive = (dbReader.IsDBNull(38) ? "14:00" : dbReader.GetString(38));
                    mTimeDepart = (dbReader.IsDBNull(39) ? "10:00" : dbReader.GetString(39));
                    // This is written as an if/else, but it behaves the same as the ternary reads
                    // around it: a NULL column restores the placeholder text.
                    if (!dbReader.IsDBNull(40)) mContactText1 = dbReader.GetString(40); else mContactText1 = "ContactText1";
                    if (!dbReader.IsDBNull(41)) mContactText2 = dbReader.GetString(41); else mContactText2 = "ContactText2";
                    mChildLabel1 = (dbReader.IsDBNull(42) ? "Child1" : dbReader.GetString(42));
                    mChildLabel2 = (dbReader.IsDBNull(43) ? "Child2" : dbReader.GetString(43));
                    mChildLabel3 = (dbReader.IsDBNull(44) ? "Child3" : dbReader.GetString(44));
                    mUseTax = (dbReader.IsDBNull(46) || dbReader.GetBoolean(46));
                    mTaxPercentage = (dbReader.IsDBNull(47) ? 14 : dbReader.GetFloat(47));
                    mDepositPerc = (dbReader.IsDBNull(49) ? 0 : dbReader.GetFloat(49));
                    mCurrencySymbol = (dbReader.IsDBNull(50) ? "R" : dbReader.GetString(50));
                    // r, g and b are reused for all nine colors. Each block assigns all three
                    // before FromArgb, so no component carries over from the previous color.
                    byte r = 0;
                    byte g = 0;
                    byte b = 0;
                    // Only the R column is tested for NULL. When R has a value, G and B are read
                    // with GetByte without their own checks, so the three columns must be NULL or
                    // non-NULL together. GetByte also expects the values to come back as single
                    // bytes.
                    if (dbReader.IsDBNull(51))
                    {
                        r = 234;
                        g = 244;
                        b = 255;
                    }
                    else
                    {
                        r = dbReader.GetByte(51);
                        g = dbReader.GetByte(52);
                        b = dbReader.GetByte(53);
                    }
                    // FromArgb with three arguments sets alpha to 255. For example, stored values
                    // 10, 20 and 30 give a Color with A=255, R=10, G=20 and B=30, while a NULL R
                    // gives 234, 244, 255.
                    mWebsiteBackgroundColor = System.Drawing.Color.FromArgb(r, g, b);
                    // The panel color uses its own fallback triple of 153, 204, 255, which differs
                    // from the background's.
                    if (dbReader.IsDBNull(54))
                    {
                        r = 153;
                        g = 204;
                        b = 255;
                    }
                    else
                    {
                        r = dbReader.GetByte(54);
                        g = dbReader.GetByte(55);
                        b = dbReader.GetByte(56);
                    }
                    mWebsitePanelColor = System.Drawing.Color.FromArgb(r, g, b);
                    // Font colors for the panel, grid header and buttons fall back to 0, 0, 0 when
                    // their R column is NULL.
                    if (dbReader.IsDBNull(57))
                    {
                        r = 0;
                        g = 0;
                        b = 0;
                    }
                    else
                    {
                        r = dbReader.GetByte(57);
                        g = dbReader.GetByte(58);
                        b = dbReader.GetByte(59);
                    }
                    mWebsitePanelFontColor = System.Drawing.Color.FromArgb(r, g, b);
                    // The grid header fallback is 206, 237, 250. Like the others, it is used only
                    // when column 60 is NULL.
                    if (dbReader.IsDBNull(60))
                    {
                        r = 206;
                        g = 237;
                        b = 250;
                    }
                    else
                    {
                        r = dbReader.GetByte(60);
                        g = dbReader.GetByte(61);
                        b = dbReader.GetByte(62);
                    }
                    mWebsiteGridHeaderColor = System.Drawing.Color.FromArgb(r, g, b);
                    if (dbReader.IsDBNull(63))
                    {
                        r = 0;
                        g = 0;
                        b = 0;
                    }
                    else
                    {
                        r = dbReader.GetByte(63);
                        g = dbReader.GetByte(64);
                        b = dbReader.GetByte(65);
                    }
                    mWebsiteGridHeaderFontColor = System.Drawing.Color.FromArgb(r, g, b);

                    // Both of these flags, ShowMultipleVenues and OwnWebsiteChannel, read NULL as
                    // false.
                    mShowMultipleVenues = (!dbReader.IsDBNull(66) && dbReader.GetBoolean(66));
                    mUserName = (dbReader.IsDBNull(67) ? "" : dbReader.GetString(67));
                    mPassword = (dbReader.IsDBNull(68) ? "" : dbReader.GetString(68));
                    mFont = (dbReader.IsDBNull(69) ? "" : dbReader.GetString(69));
                    mOwnWebsiteChannel = (!dbReader.IsDBNull(70) && dbReader.GetBoolean(70));
                    // CompanySourceChannelID is read through SQLGetId like the other IDs. It is
                    // separate from SourceChannelID, which comes from column 123.
                    mCompanySourceChannelID = SdlDB.SQLGetId(dbReader, 71);
                    mVCSTerminal = (dbReader.IsDBNull(72) ? "" : dbReader.GetString(72));
                    // IsLiteChannel, UseChannelColors and ShowExtraAvailability read NULL as
                    // false, the same as their defaults in initNew.
                    mIsLiteChannel = (!dbReader.IsDBNull(73) && dbReader.GetBoolean(73));
                    mUseChannelColors = (!dbReader.IsDBNull(74) && dbReader.GetBoolean(74));
                    mShowExtraAvailability = (!dbReader.IsDBNull(75) && dbReader.GetBoolean(75));

                    // Button background reuses the website background fallback of 234, 244, 255.
                    // The hover background below uses it as well.
                    if (dbReader.IsDBNull(76))
                    {
                        r = 234;
                        g = 244;
                        b = 255;
                    }
                    else
                    {
                        r = dbReader.GetByte(76);
                        g = dbReader.GetByte(77);
                        b = dbReader.GetByte(78);
                    }
                    mWebsiteButtonBackgroundColor = System.Drawing.Color.FromArgb(r, g, b);
                    if (dbReader.IsDBNull(79))
                    {
                        r = 0;
                        g = 0;
                        b = 0;
                    }
                    else
                    {
                        r = dbReader.GetByte(79);
                        g = dbReader.GetByte(80);
                        b = dbReader.GetByte(81);
                    }
                    mWebsiteButtonFontColor = System.Drawing.Color.FromArgb(r, g, b);
                    if (dbReader.IsDBNull(82))
                    {
                        r = 234;
                        g = 244;
                        b = 255;
                    }
                    else
                    {
                        r = dbReader.GetByte(82);
                        g = dbReader.GetByte(83);
                        b = dbReader.GetByte(84);
                    }
                    mWebsiteButtonHoverBackgroundColor = System.Drawing.Color.FromArgb(r, g, b);
                    if (dbReader.IsDBNull(85))
                    {
                        r = 0;
                        g = 0;
                        b = 0;
                    }
                    else
                    {
                        r = dbReader.GetByte(85);
                        g = dbReader.GetByte(86);
                        b = dbReader.GetByte(87);
                    }
                    mWebsiteButtonHoverFontColor = System.Drawing.Color.FromArgb(r, g, b);
                    // From here, several strings are read through SdlDB.SQLGetString instead of an
                    // explicit IsDBNull check. The NULL result for these columns therefore depends
                    // on that helper.
                    mDefaultCountry = SdlDB.SQLGetString(dbReader, 88);

                    mLevy1Name = SdlDB.SQLGetString(dbReader, 89);
                    mLevy2Name = SdlDB.SQLGetString(dbReader, 90);
                    mLevy1Percentage = (dbReader.IsDBNull(91) ? 0 : dbReader.GetFloat(91));
                    mLevy2Percentage = (dbReader.IsDBNull(92) ? 0 : dbReader.GetFloat(92));
                    mLevy1AccomOnly = (!dbReader.IsDBNull(93) && dbReader.GetBoolean(93));
                    mLevy2AccomOnly = (!dbReader.IsDBNull(94) && dbReader.GetBoolean(94));
                    // Convert.ToInt32 on the boxed value accepts whatever integer type the column
                    // returns, whereas GetInt32 requires an int column. For example, a tinyint
                    // holding 2 comes back as a byte 2 and converts to 2, and NULL gives 1.
                    mLevy1RateType = (dbReader.IsDBNull(95) ? 1 : System.Convert.ToInt32(dbReader.GetValue(95)));
                    mLevy2RateType = (dbReader.IsDBNull(96) ? 1 : System.Convert.ToInt32(dbReader.GetValue(96)));
                    mTaxName = SdlDB.SQLGetString(dbReader, 97);
                    mAllowInvoiceCancel = (!dbReader.IsDBNull(98) && dbReader.GetBoolean(98));
                    mInvoiceSummaryDisplayed = (!dbReader.IsDBNull(99) && dbReader.GetBoolean(99));
                    mApplyLevy1OnPackageExtras = (!dbReader.IsDBNull(100) && dbReader.GetBoolean(100));
                    mApplyLevy2OnPackageExtras = (!dbReader.IsDBNull(101) && dbReader.GetBoolean(101));
                    mCancellationPolicy = SdlDB.SQLGetString(dbReader, 102);
                    // The header fallbacks match initNew: "Tax Invoice", "Invoice" and "Levy" when
                    // the columns are NULL.
                    mInvoiceHeader = (dbReader.IsDBNull(103) ? "Tax Invoice" : dbReader.GetString(103));
                    mProFormaHeader = (dbReader.IsDBNull(104) ? "Invoice" : dbReader.GetString(104));
                    mLevyHeading = (dbReader.IsDBNull(105) ? "Levy" : dbReader.GetString(105));
                    mInvoiceMessage = SdlDB.SQLGetString(dbReader, 106);
                    mProFormaMessage = SdlDB.SQLGetString(dbReader, 107);

                    mBankName = SdlDB.SQLGetString(dbReader, 108);
                    mBankBranchName = SdlDB.SQLGetString(dbReader, 109);
                    mBankBranchCode = SdlDB.SQLGetString(dbReader, 110);
                    mBankAccountHolder = SdlDB.SQLGetString(dbReader, 111);
                    mBankAccountNumber = SdlDB.SQLGetString(dbReader, 112);
                    mBankSwiftCode = SdlDB.SQLGetString(dbReader, 113);

                    // These four flags, InvoiceBanking, ProFormaBanking, InvoiceCancel and
                    // ProFormaCancel, read NULL as false.
                    mInvoiceBanking = (!dbReader.IsDBNull(114) && dbReader.GetBoolean(114));
                    mProFormaBanking = (!dbReader.IsDBNull(115) && dbReader.GetBoolean(115));
                    mInvoiceCancel = (!dbReader.IsDBNull(116) && dbReader.GetBoolean(116));
                    mProFormaCancel = (!dbReader.IsDBNull(117) && dbReader.GetBoolean(117));
                    mCompanyRegNo = SdlDB.SQLGetString(dbReader, 118);
                    mVATRegNo = SdlDB.SQLGetString(dbReader, 119);
                    mConfirmationDepositPercentage = (dbReader.IsDBNull(120) ? 0 : dbReader.GetFloat(120));
                    mWebsite = SdlDB.SQLGetString(dbReader, 121);
                    mCompanyInvoiceName = SdlDB.SQLGetString(dbReader, 122);
                    // SourceChannelID is the same column that GetSource_ChannelID reads on its
                    // own, without loading the whole row.
                    mSourceChannelID = SdlDB.SQLGetId(dbReader, 123);
                    mFacebookPageID = (dbReader.IsDBNull(124) ? "" : dbReader.GetString(124));
                    // DepositDueDays is read through SQLGetId, so a NULL column is not turned into
                    // the 7-day default here. The flag on the next line reads NULL as true.
                    mDepositDueDays = SdlDB.SQLGetId(dbReader, 125);
                    mDepositDueFromDateCreated = (dbReader.IsDBNull(126) || dbReader.GetBoolean(126));
                    mReservationText1 = (dbReader.IsDBNull(127) ? "" : dbReader.GetString(127));
                    mReservationText2 = (dbReader.IsDBNull(128) ? "" : dbReader.GetString(128));
                    mReservationText3 = (dbReader.IsDBNull(129) ? "" : dbReader.GetString(129));
                    mReservationText4 = (dbReader.IsDBNull(130) ? "" : dbReader.GetString(130));
                    // The last column in the SELECT is index 131. Any new column appended to the
                    // list would start at 132.
                    mIsWhitelabel = (!dbReader.IsDBNull(131) && dbReader.GetBoolean(131));

                    // This runs only after a row has been read. A negative currency ID such as -1
                    // becomes 0, which matches the initNew default for both currency fields.
                    if (mVenueCommCurrency < 0) mVenueCommCurrency = 0;
                    if (mLordaliaCommCurrency < 0) mLordaliaCommCurrency = 0;
                }
                // The reader is closed before the connection. The same path is taken when no row
                // matched.
                dbReader.Close();
                conn.Close();
            }
            catch (Exception err)
            {
                // The connection is closed before the error is wrapped. The wrapped message names
                // the requested channelID, and the original exception is kept as the inner
                // exception.
                conn.Close();
                throw new Exception("SdlChannel : Error in Channels table, could not load Channel (" + channelID.ToString() + ")'s details...", err);
            }
            return ret;
        }

        /// <summary>
        /// Writes every persisted field to SdChannels, inserting when mChannelID is zero or less
        /// and updating otherwise. It returns true on success and throws on any failure, so it
        /// never returns false. Like load, it opens and closes the connection passed in, which must
        /// therefore be closed on entry.
        /// </summary>
        public bool save(SqlConnection conn)
        {
            try
            {
                string strSQL = "";
                // The same rule as in load applies here: zero or less means the channel has no row
                // yet.
                if (mChannelID <= 0)
                {
                    // The new ID is taken from SdlDB.getNextValue for the ChannelID column of
                    // SdChannels before the connection is opened here. It is stored in mChannelID
                    // straight away, so if the INSERT later fails the instance keeps that ID and
                    // its next save takes the UPDATE branch.
                    mChannelID = SdlDB.getNextValue(conn, "ChannelID", "SdChannels");
                    // A negative result stops the save before any SQL runs. The catch below closes
                    // the connection and wraps this exception.
                    if (mChannelID < 0)
                    {
                        throw new Exception("SdlChannel : Error: Channels Sequence returned -1");
                    }
                    // ChannelID is listed last, with the value allocated above rather than one
                    // chosen by the database. The column list and the VALUES list must stay in the
                    // same order, item for item. IntegratorName is not among the columns.
                    strSQL = "INSERT INTO SdChannels (IntegratorID,Name,VenueCommPerc,VenueCommAmount,VenueCommMontlyAmount,VenueCommCurrency,LordaliaCommPerc,LordaliaCommAmount,LordaliaCommMontlyAmount,LordaliaCurrency,CommencementDate," +
                                "PostalAddress,PostalProv,PostalCode,PostalCity,PostalCountryID," +
                                "PhysicalAddress,PhysicalProv,PhysicalCode,PhysicalCity,PhysicalCountryID," +
                                "AdminLastname,AdminFirstname,AdminCell,AdminTell,AdminFax,AdminEmail," +
                                "TechicalLastname,TechicalFirstname,TechicalCell,TechicalTell,TechicalFax,TechicalEmail," +
                                "CommissionDeducted,GuestPays,PrivateChannel,TimeArrive,TimeDepart,ContactText1,ContactText2,LabelChild1,LabelChild2,LabelChild3," +
                                "UseTax,TaxPercentage,DepositPerc,CurrencySymbol," +
                                "WebsiteBackgroundColorR,WebsiteBackgroundColorG,WebsiteBackgroundColorB,WebsitePanelColorR,WebsitePanelColorG,WebsitePanelColorB,WebsitePanelFontColorR,WebsitePanelFontColorG,WebsitePanelFontColorB," +
                                "WebsiteGridHeaderColorR,WebsiteGridHeaderColorG,WebsiteGridHeaderColorB,WebsiteGridHeaderFontColorR,WebsiteGridHeaderFontColorG,WebsiteGridHeaderFontColorB,ShowMultipleVenues,UserName,Password,Font,OwnWebsiteChannel,CompanySourceChannelID,VCSTerminal,IsLiteChannel,UseChannelColors," +
                                "ShowExtraAvailability,WebsiteButtonBackgroundColorR,WebsiteButtonBackgroundColorG,WebsiteButtonBackgroundColorB,WebsiteButtonFontColorR,WebsiteButtonFontColorG,WebsiteButtonFontColorB," +
                                "WebsiteButtonHoverBackgroundColorR,WebsiteButtonHoverBackgroundColorG,WebsiteButtonHoverBackgroundColorB,WebsiteButtonHoverFontColorR,WebsiteButtonHoverFontColorG,WebsiteButtonHoverFontColorB,DefaultCountry,ConfirmationDepositPercentage," +
                                "Levy1Name,Levy2Name,Levy1Percentage,Levy2Percentage,Levy1AccomOnly,Levy2AccomOnly,Levy1RateType,Levy2RateType,TaxName,AllowInvoiceCancel,InvoiceSummaryDisplayed,ApplyLevy1OnPackageExtras,ApplyLevy2OnPackageExtras,CancellationPolicy,InvoiceHeader,ProFormaHeader,LevyHeading,InvoiceMessage,ProFormaMessage," +
                                "BankName,BankBranchName,BankBranchCode,BankAccountHolder,BankAccountNumber,BankSwiftCode," +
                                "InvoiceBanking,ProFormaBanking,InvoiceCancel,ProFormaCancel,CompanyRegNo,VATRegNo,Website,CompanyInvoiceName,SourceChannelID,FacebookPageID,DepositDueDays,DepositDueFromDateCreated," +
                                "ReservationText1,ReservationText2,ReservationText3,ReservationText4,IsWhitelabel," +
                                "ChannelID ) " +
                                "VALUES (@IntegratorID,@Name,@VenueCommPerc,@VenueCommAmount,@VenueCommMontlyAmount,@VenueCommCurrency,@LordaliaCommPerc,@LordaliaCommAmount,@LordaliaCommMontlyAmount,@LordaliaCurrency,@CommencementDate," +
                                "@PostalAddress,@PostalProv,@PostalCode,@PostalCity,@PostalCountryID," +
                                "@PhysicalAddress,@PhysicalProv,@PhysicalCode,@PhysicalCity,@PhysicalCountryID," +
                                "@AdminLastname,@AdminFirstname,@AdminCell,@AdminTell,@AdminFax,@AdminEmail," +
                                "@TechicalLastname,@TechicalFirstname,@TechicalCell,@TechicalTell,@TechicalFax,@TechicalEmail," +
                                "@CommissionDeducted,@GuestPays,@PrivateChannel,@TimeArrive,@TimeDepart,@ContactText1,@ContactText2,@LabelChild1,@LabelChild2,@LabelChild3," +
                                "@UseTax,@TaxPercentage,@DepositPerc,@CurrencySymbol," +
                                "@WebsiteBackgroundColorR,@WebsiteBackgroundColorG,@WebsiteBackgroundColorB,@WebsitePanelColorR,@WebsitePanelColorG,@WebsitePanelColorB,@WebsitePanelFontColorR,@WebsitePanelFontColorG,@WebsitePanelFontColorB," +
                                "@WebsiteGridHeaderColorR,@WebsiteGridHeaderColorG,@WebsiteGridHeaderColorB,@WebsiteGridHeaderFontColorR,@WebsiteGridHeaderFontColorG,@WebsiteGridHeaderFontColorB,@ShowMultipleVenues,@UserName,@Password,@Font,@OwnWebsiteChannel,@CompanySourceChannelID,@VCSTerminal,@IsLiteChannel,@UseChannelColors," +
                                "@ShowExtraAvailability,@WebsiteButtonBackgroundColorR,@WebsiteButtonBackgroundColorG,@WebsiteButtonBackgroundColorB,@WebsiteButtonFontColorR,@WebsiteButtonFontColorG,@WebsiteButtonFontColorB," +
                                "@WebsiteButtonHoverBackgroundColorR,@WebsiteButtonHoverBackgroundColorG,@WebsiteButtonHoverBackgroundColorB,@WebsiteButtonHoverFontColorR,@WebsiteButtonHoverFontColorG,@WebsiteButtonHoverFontColorB,@DefaultCountry,@ConfirmationDepositPercentage," +
                                "@Levy1Name,@Levy2Name,@Levy1Percentage,@Levy2Percentage,@Levy1AccomOnly,@Levy2AccomOnly,@Levy1RateType,@Levy2RateType,@TaxName,@AllowInvoiceCancel,@InvoiceSummaryDisplayed,@ApplyLevy1OnPackageExtras,@ApplyLevy2OnPackageExtras,@CancellationPolicy,@InvoiceHeader,@ProFormaHeader,@LevyHeading,@InvoiceMessage,@ProFormaMessage," +
                                "@BankName,@BankBranchName,@BankBranchCode,@BankAccountHolder,@BankAccountNumber,@BankSwiftCode," +
                                "@InvoiceBanking,@ProFormaBanking,@InvoiceCancel,@ProFormaCancel,@CompanyRegNo,@VATRegNo,@Website,@CompanyInvoiceName,@SourceChannelID,@FacebookPageID,@DepositDueDays,@DepositDueFromDateCreated," +
                                "@ReservationText1,@ReservationText2,@ReservationText3,@ReservationText4,@IsWhitelabel," +
                                "@ChannelID)";
                }
                else
                {
                    // The UPDATE sets every column the INSERT writes, apart from ChannelID, which
                    // serves as the WHERE key. The row count from ExecuteNonQuery is not examined,
                    // so an UPDATE that matches no row still reaches return true.
                    strSQL = "UPDATE SdChannels " +
                                "SET IntegratorID=@IntegratorID,Name=@Name,VenueCommPerc=@VenueCommPerc,VenueCommAmount=@VenueCommAmount,VenueCommMontlyAmount=@VenueCommMontlyAmount,VenueCommCurrency=@VenueCommCurrency,LordaliaCommPerc=@LordaliaCommPerc,LordaliaCommAmount=@LordaliaCommAmount,LordaliaCommMontlyAmount=@LordaliaCommMontlyAmount,LordaliaCurrency=@LordaliaCurrency,CommencementDate=@CommencementDate," +
                                "PostalAddress=@PostalAddress,PostalProv=@PostalProv,PostalCode=@PostalCode,PostalCity=@PostalCity,PostalCountryID=@PostalCountryID," +
                                "PhysicalAddress=@PhysicalAddress,PhysicalProv=@PhysicalProv,PhysicalCode=@PhysicalCode,PhysicalCity=@PhysicalCity,PhysicalCountryID=@PhysicalCountryID," +
                                "AdminLastname=@AdminLastname,AdminFirstname=@AdminFirstname,AdminCell=@AdminCell,AdminTell=@AdminTell,AdminFax=@AdminFax,AdminEmail=@AdminEmail," +
                                "TechicalLastname=@TechicalLastname,TechicalFirstname=@TechicalFirstname,TechicalCell=@TechicalCell,TechicalTell=@TechicalTell,TechicalFax=@TechicalFax,TechicalEmail=@TechicalEmail," +
                                "CommissionDeducted=@CommissionDeducted,GuestPays=@GuestPays,PrivateChannel=@PrivateChannel,TimeArrive=@TimeArrive,TimeDepart=@TimeDepart,ContactText1=@ContactText1,ContactText2=@ContactText2,LabelChild1=@LabelChild1,LabelChild2=@LabelChild2,LabelChild3=@LabelChild3," +
                                "UseTax=@UseTax,TaxPercentage=@TaxPercentage,DepositPerc=@DepositPerc,CurrencySymbol=@CurrencySymbol," +
                                "WebsiteBackgroundColorR=@WebsiteBackgroundColorR,WebsiteBackgroundColorG=@WebsiteBackgroundColorG,WebsiteBackgroundColorB=@WebsiteBackgroundColorB,WebsitePanelColorR=@WebsitePanelColorR,WebsitePanelColorG=@WebsitePanelColorG,WebsitePanelColorB=@WebsitePanelColorB,WebsitePanelFontColorR=@WebsitePanelFontColorR,WebsitePanelFontColorG=@WebsitePanelFontColorG,WebsitePanelFontColorB=@WebsitePanelFontColorB," +
                                "WebsiteGridHeaderColorR=@WebsiteGridHeaderColorR,WebsiteGridHeaderColorG=@WebsiteGridHeaderColorG,WebsiteGridHeaderColorB=@WebsiteGridHeaderColorB,WebsiteGridHeaderFontColorR=@WebsiteGridHeaderFontColorR,WebsiteGridHeaderFontColorG=@WebsiteGridHeaderFontColorG,WebsiteGridHeaderFontColorB=@WebsiteGridHeaderFontColorB,ShowMultipleVenues=@ShowMultipleVenues,UserName=@UserName,Password=@Password,Font=@Font,OwnWebsiteChannel=@OwnWebsiteChannel,CompanySourceChannelID=@CompanySourceChannelID,VCSTerminal=@VCSTerminal,IsLiteChannel=@IsLiteChannel,UseChannelColors=@UseChannelColors," +
                                "ShowExtraAvailability=@ShowExtraAvailability,WebsiteButtonBackgroundColorR=@WebsiteButtonBackgroundColorR,WebsiteButtonBackgroundColorG=@WebsiteButtonBackgroundColorG,WebsiteButtonBackgroundColorB=@WebsiteButtonBackgroundColorB,WebsiteButtonFontColorR=@WebsiteButtonFontColorR,WebsiteButtonFontColorG=@WebsiteButtonFontColorG,WebsiteButtonFontColorB=@WebsiteButtonFontColorB," +
                                "WebsiteButtonHoverBackgroundColorR=@WebsiteButtonHoverBackgroundColorR,WebsiteButtonHoverBackgroundColorG=@WebsiteButtonHoverBackgroundColorG,WebsiteButtonHoverBackgroundColorB=@WebsiteButtonHoverBackgroundColorB,WebsiteButtonHoverFontColorR=@WebsiteButtonHoverFontColorR,WebsiteButtonHoverFontColorG=@WebsiteButtonHoverFontColorG,WebsiteButtonHoverFontColorB=@WebsiteButtonHoverFontColorB,DefaultCountry=@DefaultCountry,ConfirmationDepositPercentage=@ConfirmationDepositPercentage," +
                                "Levy1Name=@Levy1Name,Levy2Name=@Levy2Name,Levy1Percentage=@Levy1Percentage,Levy2Percentage=@Levy2Percentage,Levy1AccomOnly=@Levy1AccomOnly,Levy2AccomOnly=@Levy2AccomOnly,Levy1RateType=@Levy1RateType," +
                                "Levy2RateType=@Levy2RateType,TaxName=@TaxName,AllowInvoiceCancel=@AllowInvoiceCancel,InvoiceSummaryDisplayed=@InvoiceSummaryDisplayed,ApplyLevy1OnPackageExtras=@ApplyLevy1OnPackageExtras,ApplyLevy2OnPackageExtras=@ApplyLevy2OnPackageExtras,CancellationPolicy=@CancellationPolicy," +
                                "InvoiceHeader=@InvoiceHeader,ProFormaHeader=@ProFormaHeader,LevyHeading=@LevyHeading,InvoiceMessage=@InvoiceMessage,ProFormaMessage=@ProFormaMessage," +
                                "BankName=@BankName,BankBranchName=@BankBranchName,BankBranchCode=@BankBranchCode,BankAccountHolder=@BankAccountHolder,BankAccountNumber=@BankAccountNumber,BankSwiftCode=@BankSwiftCode," +
                                "InvoiceBanking=@InvoiceBanking,ProFormaBanking=@ProFormaBanking,InvoiceCancel=@InvoiceCancel,ProFormaCancel=@ProFormaCancel,CompanyRegNo=@CompanyRegNo,VATRegNo=@VATRegNo," +
                                "Website=@Website,CompanyInvoiceName=@CompanyInvoiceName,SourceChannelID=@SourceChannelID,FacebookPageID=@FacebookPageID,DepositDueDays=@DepositDueDays,DepositDueFromDateCreated=@DepositDueFromDateCreated," +
                                "ReservationText1=@ReservationText1,ReservationText2=@ReservationText2,ReservationText3=@ReservationText3,ReservationText4=@ReservationText4,IsWhitelabel=@IsWhitelabel " +
                                "WHERE ChannelID=@ChannelID";
                }
                // The connection is opened only after the statement text is chosen and any new ID
                // has been allocated.
                conn.Open();
                // Both statements share the parameter block below, so every @name used in either
                // text has to be added. SqlClient matches parameters by name, not by the order of
                // the Add calls.
                SqlCommand dbCommand = new SqlCommand(strSQL, conn);

                // ID fields go through SdlDB.SQLSetIdParm before binding. The unset value -1 is
                // passed to that helper rather than bound directly.
                dbCommand.Parameters.Add("@IntegratorID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mIntegratorID);
                // Name passes false as the second argument to setStringPar, and so does
                // LevyHeading. Every other string passes true.
                dbCommand.Parameters.Add("@Name", SqlDbType.VarChar).Value = SdlDB.setStringPar(mName, false);
                // Percentages are bound as Real to match the floats, and amounts as Money to match
                // the decimals.
                dbCommand.Parameters.Add("@VenueCommPerc", SqlDbType.Real).Value = mVenueCommPerc;
                dbCommand.Parameters.Add("@VenueCommAmount", SqlDbType.Money).Value = mVenueCommAmount;
                dbCommand.Parameters.Add("@VenueCommMontlyAmount", SqlDbType.Money).Value = mVenueCommMontlyAmount;
                dbCommand.Parameters.Add("@VenueCommCurrency", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mVenueCommCurrency);
                dbCommand.Parameters.Add("@LordaliaCommPerc", SqlDbType.Real).Value = mLordaliaCommPerc;
                dbCommand.Parameters.Add("@LordaliaCommAmount", SqlDbType.Money).Value = mLordaliaCommAmount;
                dbCommand.Parameters.Add("@LordaliaCommMontlyAmount", SqlDbType.Money).Value = mLordaliaCommMontlyAmount;
                dbCommand.Parameters.Add("@LordaliaCurrency", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mLordaliaCommCurrency);
                // Only the date is stored. A CommencementDate holding 15:30 is sent as midnight of
                // that day.
                dbCommand.Parameters.Add("@CommencementDate", SqlDbType.DateTime).Value = mCommencementDate.Date;
                dbCommand.Parameters.Add("@PostalAddress", SqlDbType.VarChar).Value = SdlDB.setStringPar(mPostalAddress, true);
                dbCommand.Parameters.Add("@PostalProv", SqlDbType.VarChar).Value = SdlDB.setStringPar(mPostalProv, true);
                dbCommand.Parameters.Add("@PostalCode", SqlDbType.VarChar).Value = SdlDB.setStringPar(mPostalCode, true);
                dbCommand.Parameters.Add("@PostalCity", SqlDbType.VarChar).Value = SdlDB.setStringPar(mPostalCity, true);
                dbCommand.Parameters.Add("@PostalCountryID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mPostalCountryID);
                dbCommand.Parameters.Add("@PhysicalAddress", SqlDbType.VarChar).Value = SdlDB.setStringPar(mPhysicalAddress, true);
                dbCommand.Parameters.Add("@PhysicalProv", SqlDbType.VarChar).Value = SdlDB.setStringPar(mPhysicalProv, true);
                dbCommand.Parameters.Add("@PhysicalCode", SqlDbType.VarChar).Value = SdlDB.setStringPar(mPhysicalCode, true);
                dbCommand.Parameters.Add("@PhysicalCity", SqlDbType.VarChar).Value = SdlDB.setStringPar(mPhysicalCity, true);
                dbCommand.Parameters.Add("@PhysicalCountryID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mPhysicalCountryID);
                dbCommand.Parameters.Add("@AdminLastname", SqlDbType.VarChar).Value = SdlDB.setStringPar(mAdminLastname, true);
                dbCommand.Parameters.Add("@AdminFirstname", SqlDbType.VarChar).Value = SdlDB.setStringPar(mAdminFirstname, true);
                dbCommand.Parameters.Add("@AdminCell", SqlDbType.VarChar).Value = SdlDB.setStringPar(mAdminCell, true);
                dbCommand.Parameters.Add("@AdminTell", SqlDbType.VarChar).Value = SdlDB.setStringPar(mAdminTell, true);
                dbCommand.Parameters.Add("@AdminFax", SqlDbType.VarChar).Value = SdlDB.setStringPar(mAdminFax, true);
                dbCommand.Parameters.Add("@AdminEmail", SqlDbType.VarChar).Value = SdlDB.setStringPar(mAdminEmail, true);
                dbCommand.Parameters.Add("@TechicalLastname", SqlDbType.VarChar).Value = SdlDB.setStringPar(mTechicalLastname, true);
                dbCommand.Parameters.Add("@TechicalFirstname", SqlDbType.VarChar).Value = SdlDB.setStringPar(mTechicalFirstname, true);
                dbCommand.Parameters.Add("@TechicalCell", SqlDbType.VarChar).Value = SdlDB.setStringPar(mTechicalCell, true);
                dbCommand.Parameters.Add("@TechicalTell", SqlDbType.VarChar).Value = SdlDB.setStringPar(mTechicalTell, true);
                dbCommand.Parameters.Add("@TechicalFax", SqlDbType.VarChar).Value = SdlDB.setStringPar(mTechicalFax, true);
                dbCommand.Parameters.Add("@TechicalEmail", SqlDbType.VarChar).Value = SdlDB.setStringPar(mTechicalEmail, true);
                // These three flags are bound through their properties rather than their fields.
                // The properties return the fields unchanged, so the values are the same.
                dbCommand.Parameters.Add("@CommissionDeducted", SqlDbType.Bit).Value = CommissionDeducted;
                dbCommand.Parameters.Add("@GuestPays", SqlDbType.Bit).Value = GuestPays;
                dbCommand.Parameters.Add("@PrivateChannel", SqlDbType.Bit).Value = PrivateChannel;
                dbCommand.Parameters.Add("@TimeArrive", SqlDbType.VarChar).Value = SdlDB.setStringPar(mTimeArrive, true);
                dbCommand.Parameters.Add("@TimeDepart", SqlDbType.VarChar).Value = SdlDB.setStringPar(mTimeDepart, true);
                dbCommand.Parameters.Add("@ContactText1", SqlDbType.VarChar).Value = SdlDB.setStringPar(mContactText1, true);
                dbCommand.Parameters.Add("@ContactText2", SqlDbType.VarChar).Value = SdlDB.setStringPar(mContactText2, true);
                dbCommand.Parameters.Add("@LabelChild1", SqlDbType.VarChar).Value = SdlDB.setStringPar(mChildLabel1, true);
                dbCommand.Parameters.Add("@LabelChild2", SqlDbType.VarChar).Value = SdlDB.setStringPar(mChildLabel2, true);
                dbCommand.Parameters.Add("@LabelChild3", SqlDbType.VarChar).Value = SdlDB.setStringPar(mChildLabel3, true);
                dbCommand.Parameters.Add("@UseTax", SqlDbType.Bit).Value = mUseTax;
                dbCommand.Parameters.Add("@TaxPercentage", SqlDbType.Real).Value = mTaxPercentage;
                dbCommand.Parameters.Add("@DepositPerc", SqlDbType.Real).Value = mDepositPerc;
                dbCommand.Parameters.Add("@CurrencySymbol", SqlDbType.VarChar).Value = SdlDB.setStringPar(mCurrencySymbol, true);
                // Each color component is a byte from 0 to 255, turned into its decimal string and
                // bound to a SmallInt parameter. SqlClient converts the string back to a number
                // when sending. For example, R=234 becomes "234" and is stored as 234.
                dbCommand.Parameters.Add("@WebsiteBackgroundColorR", SqlDbType.SmallInt).Value = mWebsiteBackgroundColor.R.ToString();
                dbCommand.Parameters.Add("@WebsiteBackgroundColorG", SqlDbType.SmallInt).Value = mWebsiteBackgroundColor.G.ToString();
                dbCommand.Parameters.Add("@WebsiteBackgroundColorB", SqlDbType.SmallInt).Value = mWebsiteBackgroundColor.B.ToString();
                dbCommand.Parameters.Add("@WebsitePanelColorR", SqlDbType.SmallInt).Value = mWebsitePanelColor.R.ToString();
                dbCommand.Parameters.Add("@WebsitePanelColorG", SqlDbType.SmallInt).Value = mWebsitePanelColor.G.ToString();
                dbCommand.Parameters.Add("@WebsitePanelColorB", SqlDbType.SmallInt).Value = mWebsitePanelColor.B.ToString();
                dbCommand.Parameters.Add("@WebsitePanelFontColorR", SqlDbType.SmallInt).Value = mWebsitePanelFontColor.R.ToString();
                dbCommand.Parameters.Add("@WebsitePanelFontColorG", SqlDbType.SmallInt).Value = mWebsitePanelFontColor.G.ToString();
                dbCommand.Parameters.Add("@WebsitePanelFontColorB", SqlDbType.SmallInt).Value = mWebsitePanelFontColor.B.ToString();
                dbCommand.Parameters.Add("@WebsiteGridHeaderColorR", SqlDbType.SmallInt).Value = mWebsiteGridHeaderColor.R.ToString();
                dbCommand.Parameters.Add("@WebsiteGridHeaderColorG", SqlDbType.SmallInt).Value = mWebsiteGridHeaderColor.G.ToString();
                dbCommand.Parameters.Add("@WebsiteGridHeaderColorB", SqlDbType.SmallInt).Value = mWebsiteGridHeaderColor.B.ToString();
                dbCommand.Parameters.Add("@WebsiteGridHeaderFontColorR", SqlDbType.SmallInt).Value = mWebsiteGridHeaderFontColor.R.ToString();
                dbCommand.Parameters.Add("@WebsiteGridHeaderFontColorG", SqlDbType.SmallInt).Value = mWebsiteGridHeaderFontColor.G.ToString();
                dbCommand.Parameters.Add("@WebsiteGridHeaderFontColorB", SqlDbType.SmallInt).Value = mWebsiteGridHeaderFontColor.B.ToString();
                dbCommand.Parameters.Add("@ShowMultipleVenues", SqlDbType.Bit).Value = mShowMultipleVenues;
                dbCommand.Parameters.Add("@UserName", SqlDbType.VarChar).Value = SdlDB.setStringPar(mUserName, true);
                dbCommand.Parameters.Add("@Password", SqlDbType.VarChar).Value = SdlDB.setStringPar(mPassword, true);
                dbCommand.Parameters.Add("@Font", SqlDbType.VarChar).Value = SdlDB.setStringPar(mFont, true);
                dbCommand.Parameters.Add("@OwnWebsiteChannel", SqlDbType.Bit).Value = mOwnWebsiteChannel;
                dbCommand.Parameters.Add("@CompanySourceChannelID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mCompanySourceChannelID);
                dbCommand.Parameters.Add("@VCSTerminal", SqlDbType.VarChar).Value = SdlDB.setStringPar(mVCSTerminal, true);
                dbCommand.Parameters.Add("@IsLiteChannel", SqlDbType.Bit).Value = mIsLiteChannel;
                dbCommand.Parameters.Add("@UseChannelColors", SqlDbType.Bit).Value = mUseChannelColors;
                dbCommand.Parameters.Add("@ShowExtraAvailability", SqlDbType.Bit).Value = mShowExtraAvailability;
                dbCommand.Parameters.Add("@WebsiteButtonBackgroundColorR", SqlDbType.SmallInt).Value = mWebsiteButtonBackgroundColor.R.ToString();
                dbCommand.Parameters.Add("@WebsiteButtonBackgroundColorG", SqlDbType.SmallInt).Value = mWebsiteButtonBackgroundColor.G.ToString();
                dbCommand.Parameters.Add("@WebsiteButtonBackgroundColorB", SqlDbType.SmallInt).Value = mWebsiteButtonBackgroundColor.B.ToString();
                dbCommand.Parameters.Add("@WebsiteButtonFontColorR", SqlDbType.SmallInt).Value = mWebsiteButtonFontColor.R.ToString();
                dbCommand.Parameters.Add("@WebsiteButtonFontColorG", SqlDbType.SmallInt).Value = mWebsiteButtonFontColor.G.ToString();
                dbCommand.Parameters.Add("@WebsiteButtonFontColorB", SqlDbType.SmallInt).Value = mWebsiteButtonFontColor.B.ToString();
                dbCommand.Parameters.Add("@WebsiteButtonHoverBackgroundColorR", SqlDbType.SmallInt).Value = mWebsiteButtonHoverBackgroundColor.R.ToString();
                dbCommand.Parameters.Add("@WebsiteButtonHoverBackgroundColorG", SqlDbType.SmallInt).Value = mWebsiteButtonHoverBackgroundColor.G.ToString();
                dbCommand.Parameters.Add("@WebsiteButtonHoverBackgroundColorB", SqlDbType.SmallInt).Value = mWebsiteButtonHoverBackgroundColor.B.ToString();
                dbCommand.Parameters.Add("@WebsiteButtonHoverFontColorR", SqlDbType.SmallInt).Value = mWebsiteButtonHoverFontColor.R.ToString();
                dbCommand.Parameters.Add("@WebsiteButtonHoverFontColorG", SqlDbType.SmallInt).Value = mWebsiteButtonHoverFontColor.G.ToString();
                dbCommand.Parameters.Add("@WebsiteButtonHoverFontColorB", SqlDbType.SmallInt).Value = mWebsiteButtonHoverFontColor.B.ToString();
                dbCommand.Parameters.Add("@DefaultCountry", SqlDbType.VarChar).Value = SdlDB.setStringPar(mDefaultCountry, true);
                dbCommand.Parameters.Add("@ConfirmationDepositPercentage", SqlDbType.Real).Value = mConfirmationDepositPercentage;
                dbCommand.Parameters.Add("@Levy1Name", SqlDbType.VarChar).Value = SdlDB.setStringPar(mLevy1Name, true);
                dbCommand.Parameters.Add("@Levy2Name", SqlDbType.VarChar).Value = SdlDB.setStringPar(mLevy2Name, true);
                dbCommand.Parameters.Add("@Levy1Percentage", SqlDbType.Real).Value = mLevy1Percentage;
                dbCommand.Parameters.Add("@Levy2Percentage", SqlDbType.Real).Value = mLevy2Percentage;
                dbCommand.Parameters.Add("@Levy1AccomOnly", SqlDbType.Bit).Value = mLevy1AccomOnly;
                dbCommand.Parameters.Add("@Levy2AccomOnly", SqlDbType.Bit).Value = mLevy2AccomOnly;
                // Rate types go out as TinyInt. load reads them back with Convert.ToInt32,
                // whatever integer type the column returns.
                dbCommand.Parameters.Add("@Levy1RateType", SqlDbType.TinyInt).Value = mLevy1RateType;
                dbCommand.Parameters.Add("@Levy2RateType", SqlDbType.TinyInt).Value = mLevy2RateType;
                dbCommand.Parameters.Add("@TaxName", SqlDbType.VarChar).Value = SdlDB.setStringPar(mTaxName, true);
                dbCommand.Parameters.Add("@AllowInvoiceCancel", SqlDbType.Bit).Value = mAllowInvoiceCancel;
                dbCommand.Parameters.Add("@InvoiceSummaryDisplayed", SqlDbType.Bit).Value = mInvoiceSummaryDisplayed;
                dbCommand.Parameters.Add("@ApplyLevy1OnPackageExtras", SqlDbType.Bit).Value = mApplyLevy1OnPackageExtras;
                dbCommand.Parameters.Add("@ApplyLevy2OnPackageExtras", SqlDbType.Bit).Value = mApplyLevy2OnPackageExtras;
                dbCommand.Parameters.Add("@CancellationPolicy", SqlDbType.VarChar).Value = SdlDB.setStringPar(mCancellationPolicy, true);
                dbCommand.Parameters.Add("@InvoiceHeader", SqlDbType.VarChar).Value = SdlDB.setStringPar(mInvoiceHeader, true);
                dbCommand.Parameters.Add("@ProFormaHeader", SqlDbType.VarChar).Value = SdlDB.setStringPar(mProFormaHeader, true);
                // LevyHeading is the second string, after Name, that is passed to setStringPar
                // with false.
                dbCommand.Parameters.Add("@LevyHeading", SqlDbType.VarChar).Value = SdlDB.setStringPar(mLevyHeading, false);
                dbCommand.Parameters.Add("@InvoiceMessage", SqlDbType.VarChar).Value = SdlDB.setStringPar(mInvoiceMessage, true);
                dbCommand.Parameters.Add("@ProFormaMessage", SqlDbType.VarChar).Value = SdlDB.setStringPar(mProFormaMessage, true);

                dbCommand.Parameters.Add("@BankName", SqlDbType.VarChar).Value = SdlDB.setStringPar(mBankName, true);
                dbCommand.Parameters.Add("@BankBranchName", SqlDbType.VarChar).Value = SdlDB.setStringPar(mBankBranchName, true);
                dbCommand.Parameters.Add("@BankBranchCode", SqlDbType.VarChar).Value = SdlDB.setStringPar(mBankBranchCode, true);
                dbCommand.Parameters.Add("@BankAccountHolder", SqlDbType.VarChar).Value = SdlDB.setStringPar(mBankAccountHolder, true);
                dbCommand.Parameters.Add("@BankAccountNumber", SqlDbType.VarChar).Value = SdlDB.setStringPar(mBankAccountNumber, true);
                dbCommand.Parameters.Add("@BankSwiftCode", SqlDbType.VarChar).Value = SdlDB.setStringPar(mBankSwiftCode, true);

                dbCommand.Parameters.Add("@InvoiceBanking", SqlDbType.Bit).Value = mInvoiceBanking;
                dbCommand.Parameters.Add("@ProFormaBanking", SqlDbType.Bit).Value = mProFormaBanking;
                dbCommand.Parameters.Add("@InvoiceCancel", SqlDbType.Bit).Value = mInvoiceCancel;
                dbCommand.Parameters.Add("@ProFormaCancel", SqlDbType.Bit).Value = mProFormaCancel;
                dbCommand.Parameters.Add("@CompanyRegNo", SqlDbType.VarChar).Value = SdlDB.setStringPar(mCompanyRegNo, true);
                dbCommand.Parameters.Add("@VATRegNo", SqlDbType.VarChar).Value = SdlDB.setStringPar(mVATRegNo, true);
                dbCommand.Parameters.Add("@Website", SqlDbType.VarChar).Value = SdlDB.setStringPar(mWebsite, true);
                dbCommand.Parameters.Add("@CompanyInvoiceName", SqlDbType.VarChar).Value = SdlDB.setStringPar(mCompanyInvoiceName, true);
                dbCommand.Parameters.Add("@SourceChannelID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mSourceChannelID);
                dbCommand.Parameters.Add("@FacebookPageID", SqlDbType.VarChar).Value = SdlDB.setStringPar(mFacebookPageID, true);
                // DepositDueDays goes through SQLSetIdParm like the ID fields, matching load,
                // which reads it back through SQLGetId.
                dbCommand.Parameters.Add("@DepositDueDays", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mDepositDueDays);
                dbCommand.Parameters.Add("@DepositDueFromDateCreated", SqlDbType.Bit).Value = mDepositDueFromDateCreated;
                dbCommand.Parameters.Add("@ReservationText1", SqlDbType.VarChar).Value = SdlDB.setStringPar(mReservationText1, true);
                dbCommand.Parameters.Add("@ReservationText2", SqlDbType.VarChar).Value = SdlDB.setStringPar(mReservationText2, true);
                dbCommand.Parameters.Add("@ReservationText3", SqlDbType.VarChar).Value = SdlDB.setStringPar(mReservationText3, true);
                dbCommand.Parameters.Add("@ReservationText4", SqlDbType.VarChar).Value = SdlDB.setStringPar(mReservationText4, true);
                dbCommand.Parameters.Add("@IsWhitelabel", SqlDbType.Bit).Value = mIsWhitelabel;

                // For the INSERT this is the newly allocated key. For the UPDATE it is the WHERE
                // filter that picks the row.
                dbCommand.Parameters.Add("@ChannelID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mChannelID);
                // The affected-row count returned here is discarded. Success means only that no
                // exception was thrown.
                dbCommand.ExecuteNonQuery();
                conn.Close();
            }
            catch (Exception err)
            {
                // The wrapped message uses mChannelID. For a new channel that is already the
                // allocated ID, or the negative value that caused the throw.
                conn.Close();
                throw new Exception("Error saving SdlChannel ID " + mChannelID.ToString(), err);
            }
            return true;
        }

        /// <summary>
        /// Returns the channel's logo from logo.jpg in a folder named after the channel ID, under
        /// Images next to the assembly that contains SdlDB. It returns null when the folder or file
        /// does not exist or when anything throws. A returned Bitmap belongs to the caller, who
        /// should dispose it.
        /// </summary>
        public static Bitmap LogoImage(int pChannelID)
        {
            try
            {
                string path = System.IO.Path.GetDirectoryName(Assembly.GetAssembly(typeof(SdlDB)).CodeBase);
                path += @"\Images\";
                path = path.Replace(@"file:\", "");
                // The folder name is the channel ID itself. For channel 42 the logo path is
                // C:\app\Images\42\logo.jpg.
                if (Directory.Exists(path + pChannelID))
                {
                    // A Bitmap built from a file path keeps that file locked until the Bitmap is
                    // disposed.
                    if (File.Exists(path + pChannelID + @"\" + @"logo.jpg")) return new Bitmap(path + pChannelID + @"\" + @"logo.jpg");
                }
            }
            catch { }
            // The empty catch swallows any exception, such as a malformed path or an unreadable
            // image, so null covers a missing folder, a missing file and load errors alike.
            return null;
        }

        /// <summary>
        /// Works the same way as LogoImage, with the same folder layout and null on every failure,
        /// but loads banner.jpg instead of logo.jpg.
        /// </summary>
        public static Bitmap BannerImage(int pChannelID)
        {
            try
            {
                string path = System.IO.Path.GetDirectoryName(Assembly.GetAssembly(typeof(SdlDB)).CodeBase);
                path += @"\Images\";
                path = path.Replace(@"file:\", "");
                if (Directory.Exists(path + pChannelID))
                {
                    if (File.Exists(path + pChannelID + @"\" + @"banner.jpg"))
                    {
                        return new Bitmap(path + pChannelID + @"\" + @"banner.jpg");
                    }
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Looks up a channel's SourceChannelID with its own query and its own connection, so it
        /// needs neither an instance nor a caller-supplied connection. When the ID is zero or less,
        /// or no row matches, it returns the SdlDB.ChannelID enum default.
        /// </summary>
        public static int GetSource_ChannelID(int pChannelID)
        {
            int defaultChannelID = (int)SdlDB.ChannelID.BookVenues;
            // No database access happens for these IDs, so the enum default comes back straight
            // away.
            if (pChannelID <= 0) return defaultChannelID;
            // This connection is created here by SdlDB.newConnection and closed on both paths,
            // unlike load and save, which use the caller's connection.
            System.Data.SqlClient.SqlConnection conn = SdlDB.newConnection();
            // pChannelID is an int and is appended to the query text. The alias C refers to
            // SdChannels.
            string strSQL = "SELECT C.SourceChannelID FROM SdChannels AS C WHERE C.ChannelID = " + pChannelID;
            try
            {
                conn.Open();
                SqlCommand dbCommand = new SqlCommand(strSQL, conn);
                System.Data.SqlClient.SqlDataReader dbReader = dbCommand.ExecuteReader();
                // When a row exists, its column value goes through SQLGetId and replaces the
                // default, even if the column is NULL. When no row exists, the enum default is
                // kept.
                if (dbReader.Read()) defaultChannelID = SdlDB.SQLGetId(dbReader, 0);
                dbReader.Close();
                conn.Close();
            }
            catch (Exception err)
            {
                // Any failure closes the connection and is rethrown with a generic message. The
                // original exception is kept as the inner exception.
                conn.Close();
                throw new Exception("Could not get details", err);
            }
            // The result is the source channel ID read from the row, or the enum default when no
            // row was found.
            return defaultChannelID;
        }
    }
}
