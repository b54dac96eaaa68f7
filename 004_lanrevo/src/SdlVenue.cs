/*
 * Holds one venue's full configuration and moves it to and from the SdVenues table: contact
 * details, web listing text, invoice, levy and bank settings, channel-integration credentials,
 * website colours and images. An instance is reset by initNew and filled by load, which reads one
 * row by column position. save then inserts or updates that row, depending on whether it exists,
 * and makes sure a venue admin user exists. UpdateIntegrators and UpdateWebsiteColours each
 * rewrite only one slice of the row. GetVenueInfo loads a venue and flattens it into the
 * serializable VenueInfo struct, turning bitmaps into JPEG bytes, while the other static helpers
 * each run one query for a name, a reservation count or the default rate name. Each database
 * method opens and closes its connection itself, so callers that pass a connection hand it over
 * closed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Web;
using System.Web.Services;
using System.Net.Mail;
using System.Text;
using System.Data.SqlTypes;
using System.IO;
using System.IO.Compression;
using System.Drawing.Imaging;

namespace LANREVO
{
	/// <summary>
	/// The Serializable attribute lets the runtime's formatters copy an instance with all of its
	/// private state, including the bitmaps and ArrayLists below. The nested VenueInfo structs
	/// carry the same attribute, so the data GetVenueInfo returns can be serialised on its own.
	/// </summary>
	[Serializable]
	public class SdlVenue
	{
        /// <summary>
        /// Identifier of the venue row; -1 marks an object not yet bound to a row. load, save and
        /// UpdateIntegrators return false without touching the database when the ID is zero or
        /// negative. The INSERT in save writes this value into the VenueID column, so a new venue
        /// needs a positive ID assigned before it is saved.
        /// </summary>
        private int mVenueID = -1;
        private int mRooms = 0;
        private string mName = "";
        private string mGroupname1 = "";
        private string mGroupname2 = "";
        private string mGroupname3 = "";
        private string mWebsite = "";
        private string mPostalAddress = "";
        private string mPostalProv = "";
        private string mPostalCode = "";
        private string mPostalCity = "";
        /// <summary>
        /// Postal country defaults to ID 223 here and again in initNew. load replaces it with what
        /// SdlDB.SQLGetId returns for the PostalCountryID column, and save binds it through
        /// SdlDB.SQLSetIdParm; the physical country below follows the same path.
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
        /// Commission settings: the percentage is a float bound as SQL real, and the two amounts
        /// are decimals. The currency and authorisation values are IDs that load clamps to zero
        /// when SQLGetId yields a negative number, so after a successful load neither is below
        /// zero.
        /// </summary>
        private float mCommPerc = 0;
        private decimal mCommAmount = 0;
        private decimal mCommMontlyAmount = 0;
        private int mCommCurrency = 0;
        private int mCommAuthorised = 0;
        /// <summary>
        /// Integration codes and credentials, the fields prefixed eRes, In1, Staah, SiteMinder and
        /// BookingCom, are read by load but written only by UpdateIntegrators. save's INSERT and
        /// UPDATE do not name these columns, so changing them on an instance and calling save alone
        /// leaves the table as it was.
        /// </summary>
        private string meResHotelCode = "";
        private string mIn1HotelCode = "";
        private string mIn1UserName = "";
        private string mIn1Password = "";
        private string mStaahHotelCode = "";
        private string mStaahUserName = "";
        private string mStaahPassword = "";
        private string mSiteMinderHotelCode = "";
        private string mSiteMinderUserName = "";
        private string mSiteMinderPassword = "";
        private string meResUserName = "";
        private string meResPassword = "";
        private string meResIPAddress = "";
        private string mBookingComHotelCode = "";
        private string mBookingComPassword = "";
        private string mBookingComUserName = "";
        private int meResPort = 0;
        /// <summary>
        /// Read with GetInt32 and 0 for NULL, and saved as a plain Int parameter without going
        /// through the ID helper.
        /// </summary>
        private int mMaxGuests = 0;
        private string mChild1Text = "";
        private string mChild2Text = "";
        private string mChild3Text = "";
        /// <summary>
        /// Location, FacilitiesProvided, RoomTypes and ExtWebsites are ArrayLists of strings, each
        /// stored as one comma-separated column: load splits on ',' and save joins with ','. An
        /// item that itself contains a comma comes back from the next load split into several
        /// items. save enumerates the items as String, so a non-string item makes the save throw.
        /// </summary>
        private ArrayList mLocation = new ArrayList();
        private string mVenueType = "";
        private decimal mSinglesFrom = 0;
        private decimal mSharingFrom = 0;
        private decimal mDormsFrom = 0;
        private string mChildPolicy = "";
        private int mStarGrading = 0;
        private string mWebDescriptionShort = "";
        private string mTermsAndConditions = "";
        private string mAttractions = "";
        private string mEventsActivities = "";
        private ArrayList mFacilitiesProvided = new ArrayList();
        private string mLanguagesSpoken = "";
        private string mTimeArrive = "";
        private string mTimeDepart = "";
        /// <summary>
        /// Filled by load from the RoomTypes column, but neither the INSERT nor the UPDATE in save
        /// names that column, so changes to this list are kept only in memory.
        /// </summary>
        private ArrayList mRoomtypes = new ArrayList();
        private double mLatitude = 0;
        private double mLongitude = 0;
        private string mDirections = "";
        private string mWebCancellationPolicy = "";
        private string mDistFromAirport = "";
        private string mAirportName = "";
        private ArrayList mExtWebsites = new ArrayList();
        /// <summary>
        /// Decoded bitmaps for the venue's five pictures, built by load from the stored bytes. No
        /// method here writes image columns back. GetVenueInfo re-encodes them through
        /// ConvertBitmap, and loadImage returns the raw stored bytes of one column without
        /// decoding.
        /// </summary>
        private System.Drawing.Bitmap mLogoImage = null;
        private System.Drawing.Bitmap mMainImage = null;
        private System.Drawing.Bitmap mSmallImage = null;
        private System.Drawing.Bitmap mRoomsImage = null;
        private System.Drawing.Bitmap mFacilitiesImage = null;
        /// <summary>
        /// Each Loaded flag starts true and is set to false by load when any of the R, G or B
        /// columns of its colour is NULL; the matching colour field then keeps its previous value.
        /// The button colours have no flag because load substitutes fixed defaults for them
        /// instead.
        /// </summary>
        private bool mWebsiteBackgroundColorLoaded = true;
        private bool mWebsiteVenueNameColorLoaded = true;
        private bool mWebsitePanelColorLoaded = true;
        private bool mWebsitePanelFontColorLoaded = true;
        private bool mWebsiteGridHeaderColorLoaded = true;
        private bool mWebsiteGridHeaderFontColorLoaded = true;
        private bool mEnforceBusinessSource = false;
        private bool mEnforceModeOfTravel = false;
        private bool mEnforceCC = false;
        /// <summary>
        /// Font name text. save writes it only in the INSERT branch; for an existing row only
        /// UpdateWebsiteColours writes it, together with the colours.
        /// </summary>
        private string mFont = "";
        private bool mShowNumAvailRooms = false;
        private bool mShowExtraAvailability = false;
        /// <summary>
        /// Read by load and written only by UpdateIntegrators, alongside the SiteMinder code and
        /// credentials.
        /// </summary>
        private string mSiteMinderServiceURL = "";
        /// <summary>
        /// Tax switch and rate start as false and 0 on a new object. load substitutes true and 14
        /// when the UseTax or TaxPercentage column is NULL, so a loaded venue with empty tax
        /// columns reports UseTax true and TaxPercentage 14.
        /// </summary>
        private bool mUseTax = false;
        private float mTaxPercentage = 0;
        private string mContactText1Label = "";
        private string mContactText2Label = "";
        private string mReservationText1 = "";
        private string mReservationText2 = "";
        private string mReservationText3 = "";
        private string mReservationText4 = "";
        /// <summary>
        /// Defaults to the Lordalia member of SdlDB.IntegratorID here and in initNew, while load
        /// uses the literal 2 when the column is NULL. save binds it through SdlDB.SQLSetIdParm.
        /// </summary>
        private int mIntegratorID = (int)SdlDB.IntegratorID.Lordalia;
        private string mCRSLITECurrencySymbol = "";
        private string mDefaultCountry = "";
        private float mConfirmationDepositPercentage = 0;
        /// <summary>
        /// Two independent levies, each with a name, a percentage, an accommodation-only switch, a
        /// rate type and a package-extras switch. All are saved by both INSERT and UPDATE. On load
        /// they fall back to empty text, 0, false or rate type 1 when their column is NULL.
        /// </summary>
        private string mLevy1Name = "";
        private string mLevy2Name = "";
        private float mLevy1Percentage = 0;
        private float mLevy2Percentage = 0;
        private bool mLevy1AccomOnly = false;
        private bool mLevy2AccomOnly = false;
        private int mLevy1RateType = 1;
        private int mLevy2RateType = 1;
        private string mTaxName = "";
        private bool mAllowInvoiceCancel = false;
        private bool mInvoiceSummaryDisplayed = false;
        private string mCompanyRegNo = "";
        private string mVATRegNo = "";
        private bool mApplyLevy1OnPackageExtras = false;
        private bool mApplyLevy2OnPackageExtras = false;
        /// <summary>
        /// Headers and messages for invoices and pro-forma documents. The field initializers leave
        /// the two headers empty, but the constructor runs initNew, so a new object starts with
        /// "Tax Invoice" and "Invoice", the same texts load uses for NULL columns.
        /// </summary>
        private string mInvoiceHeader = "";
        private string mProFormaHeader = "";
        private string mLevyHeading = "Levy";
        private string mInvoiceMessage = "";
        private string mProFormaMessage = "";
        /// <summary>
        /// Bank details printed where InvoiceBanking or ProFormaBanking is set. They are read
        /// through SdlDB.SQLGetString and saved as text parameters on both insert and update.
        /// </summary>
        private string mBankName = "";
        private string mBankBranchName = "";
        private string mBankBranchCode = "";
        private string mBankAccountHolder = "";
        private string mBankAccountNumber = "";
        private string mBankSwiftCode = "";
        private bool mInvoiceBanking = false;
        private bool mProFormaBanking = false;
        private bool mInvoiceCancel = false;
        private bool mProFormaCancel = false;
        /// <summary>
        /// -1 means no default rate name. Besides save, the static UpdateDefaultRatenameID and
        /// GetDefaultRatenameID write and read this column by venue ID without needing an instance.
        /// </summary>
        private int mDefaultRateNameID = -1;
        /// <summary>
        /// A deposit is due 7 days after creation by default, counted from the creation date while
        /// DepositDueFromDateCreated is true. load reads the day count through SQLGetId and the
        /// flag with true for NULL, so a loaded value replaces the 7.
        /// </summary>
        private int mDepositDueDays = 7;
        private bool mDepositDueFromDateCreated = true;

        /// <summary>
        /// Static, so this one array is shared by the whole process rather than held per venue.
        /// </summary>
        public static SdlVenue[] mVenues;

		/// <summary>
		/// Four free texts loaded from and saved to the ReservationText1 to ReservationText4
		/// columns; each is empty when its column is NULL.
		/// </summary>
		public string ReservationText1 { get { return mReservationText1; } set { mReservationText1 = value; } }
		public string ReservationText2 { get { return mReservationText2; } set { mReservationText2 = value; } }
		public string ReservationText3 { get { return mReservationText3; } set { mReservationText3 = value; } }
		public string ReservationText4 { get { return mReservationText4; } set { mReservationText4 = value; } }
		public bool DepositDueFromDateCreated { get { return mDepositDueFromDateCreated; } set { mDepositDueFromDateCreated = value; } }
		public int DepositDueDays { get { return mDepositDueDays; } set { mDepositDueDays = value; } }
		public int DefaultRateNameID { get { return mDefaultRateNameID; } set { mDefaultRateNameID = value; } }
		public string InvoiceHeader { get { return mInvoiceHeader; } set { mInvoiceHeader = value; } }
		public string ProFormaHeader { get { return mProFormaHeader; } set { mProFormaHeader = value; } }
		public string LevyHeading { get { return mLevyHeading; } set { mLevyHeading = value; } }
		public string InvoiceMessage { get { return mInvoiceMessage; } set { mInvoiceMessage = value; } }
		public string ProFormaMessage { get { return mProFormaMessage; } set { mProFormaMessage = value; } }
		public string BankName { get { return mBankName; } set { mBankName = value; } }
		public string BankBranchName { get { return mBankBranchName; } set { mBankBranchName = value; } }
		public string BankBranchCode { get { return mBankBranchCode; } set { mBankBranchCode = value; } }
		public string BankAccountHolder { get { return mBankAccountHolder; } set { mBankAccountHolder = value; } }
		public string BankAccountNumber { get { return mBankAccountNumber; } set { mBankAccountNumber = value; } }
		public string BankSwiftCode { get { return mBankSwiftCode; } set { mBankSwiftCode = value; } }
		public bool InvoiceBanking { get { return mInvoiceBanking; } set { mInvoiceBanking = value; } }
		public bool ProFormaBanking { get { return mProFormaBanking; } set { mProFormaBanking = value; } }
		public bool InvoiceCancel { get { return mInvoiceCancel; } set { mInvoiceCancel = value; } }
		public bool ProFormaCancel { get { return mProFormaCancel; } set { mProFormaCancel = value; } }
		public bool ApplyLevy1OnPackageExtras { get { return mApplyLevy1OnPackageExtras; } set { mApplyLevy1OnPackageExtras = value; } }
		public bool ApplyLevy2OnPackageExtras { get { return mApplyLevy2OnPackageExtras; } set { mApplyLevy2OnPackageExtras = value; } }
		public string CompanyRegNo { get { return mCompanyRegNo; } set { mCompanyRegNo = value; } }
		public string VATRegNo { get { return mVATRegNo; } set { mVATRegNo = value; } }
		public bool InvoiceSummaryDisplayed { get { return mInvoiceSummaryDisplayed; } set { mInvoiceSummaryDisplayed = value; } }
		public bool AllowInvoiceCancel { get { return mAllowInvoiceCancel; } set { mAllowInvoiceCancel = value; } }
		public string TaxName { get { return mTaxName; } set { mTaxName = value; } }
		public string CRSLITECurrencySymbol { get { return mCRSLITECurrencySymbol; } set { mCRSLITECurrencySymbol = value; } }
		public string DefaultCountry { get { return mDefaultCountry; } set { mDefaultCountry = value; } }
		public float ConfirmationDepositPercentage { get { return mConfirmationDepositPercentage; } set { mConfirmationDepositPercentage = value; } }
		public string Levy1Name { get { return mLevy1Name; } set { mLevy1Name = value; } }
		public string Levy2Name { get { return mLevy2Name; } set { mLevy2Name = value; } }
		public float Levy1Percentage { get { return mLevy1Percentage; } set { mLevy1Percentage = value; } }
		public float Levy2Percentage { get { return mLevy2Percentage; } set { mLevy2Percentage = value; } }
		public bool Levy1AccomOnly { get { return mLevy1AccomOnly; } set { mLevy1AccomOnly = value; } }
		public bool Levy2AccomOnly { get { return mLevy2AccomOnly; } set { mLevy2AccomOnly = value; } }
		public int Levy1RateType { get { return mLevy1RateType; } set { mLevy1RateType = value; } }
		public int Levy2RateType { get { return mLevy2RateType; } set { mLevy2RateType = value; } }
		public int IntegratorID { get { return mIntegratorID; } set { mIntegratorID = value; } }
		public bool ShowExtraAvailability { get { return mShowExtraAvailability; } set { mShowExtraAvailability = value; } }
		public bool UseTax { get { return mUseTax; } set { mUseTax = value; } }
		public float TaxPercentage { get { return mTaxPercentage; } set { mTaxPercentage = value; } }
		public string ContactText1Label { get { return mContactText1Label; } set { mContactText1Label = value; } }
		public string ContactText2Label { get { return mContactText2Label; } set { mContactText2Label = value; } }
        public string SiteMinderServiceURL { get { return mSiteMinderServiceURL; } set { mSiteMinderServiceURL = value; } }
        public bool ShowNumAvailRooms  { get { return mShowNumAvailRooms; } set { mShowNumAvailRooms = value; } }
        public bool EnforceBusinessSource { get { return mEnforceBusinessSource; } set { mEnforceBusinessSource = value; } }
        public bool EnforceModeOfTravel { get { return mEnforceModeOfTravel; } set { mEnforceModeOfTravel = value; } }
        public bool EnforceCC { get { return mEnforceCC; } set { mEnforceCC = value; } }
        public string Font { get { return mFont; } set { mFont = value; } }
        /// <summary>
        /// The three child labels are trimmed both when stored and when read. The setter calls Trim
        /// on the incoming value, so it needs a non-null string. load writes the fields directly,
        /// so stored surrounding spaces disappear only when the label is read through these
        /// properties.
        /// </summary>
        public string Child1Text { get { return mChild1Text.Trim(); } set { mChild1Text = value.Trim(); } }
        public string Child2Text { get { return mChild2Text.Trim(); } set { mChild2Text = value.Trim(); } }
        public string Child3Text { get { return mChild3Text.Trim(); } set { mChild3Text = value.Trim(); } }

		/// <summary>
		/// Public so that a caller who sets a colour can also mark it as present. GetVenueInfo
		/// copies the flags, but save and UpdateWebsiteColours do not consult them and write the
		/// colour fields as they are.
		/// </summary>
		public bool WebsiteBackgroundColorLoaded { get { return mWebsiteBackgroundColorLoaded; } set { mWebsiteBackgroundColorLoaded = value; } }
		public bool WebsiteVenueNameColorLoaded { get { return mWebsiteVenueNameColorLoaded; } set { mWebsiteVenueNameColorLoaded = value; } }
		public bool WebsitePanelColorLoaded { get { return mWebsitePanelColorLoaded; } set { mWebsitePanelColorLoaded = value; } }
		public bool WebsitePanelFontColorLoaded { get { return mWebsitePanelFontColorLoaded; } set { mWebsitePanelFontColorLoaded = value; } }
		public bool WebsiteGridHeaderColorLoaded { get { return mWebsiteGridHeaderColorLoaded; } set { mWebsiteGridHeaderColorLoaded = value; } }
		public bool WebsiteGridHeaderFontColorLoaded { get { return mWebsiteGridHeaderFontColorLoaded; } set { mWebsiteGridHeaderFontColorLoaded = value; } }

        /// <summary>
        /// Website colours hold the empty Color value, with R, G and B all 0, until load fills
        /// them. That zero value is what save and UpdateWebsiteColours write for a colour that was
        /// never set or loaded.
        /// </summary>
        private System.Drawing.Color mWebsiteBackgroundColor;
        public System.Drawing.Color WebsiteBackgroundColor
        {
            get { return mWebsiteBackgroundColor; }
            set { mWebsiteBackgroundColor = value; }
        }
        /// <summary>
        /// The venue-name colour has no public property. Only load sets it, only save and
        /// UpdateWebsiteColours write it, and VenueInfo has no field for it.
        /// </summary>
        private System.Drawing.Color mWebsiteVenueNameColor;
        private System.Drawing.Color mWebsitePanelColor;
        public System.Drawing.Color WebsitePanelColor
        {
            get { return mWebsitePanelColor; }
            set { mWebsitePanelColor = value; }
        }
        private System.Drawing.Color mWebsitePanelFontColor;
        public System.Drawing.Color WebsitePanelFontColor
        {
            get { return mWebsitePanelFontColor; }
            set { mWebsitePanelFontColor = value; }
        }
        private System.Drawing.Color mWebsiteGridHeaderColor;
        public System.Drawing.Color WebsiteGridHeaderColor
        {
            get { return mWebsiteGridHeaderColor; }
            set { mWebsiteGridHeaderColor = value; }
        }
        private System.Drawing.Color mWebsiteGridHeaderFontColor;
        public System.Drawing.Color WebsiteGridHeaderFontColor
        {
            get { return mWebsiteGridHeaderFontColor; }
            set { mWebsiteGridHeaderFontColor = value; }
        }
        /// <summary>
        /// Button colours have no Loaded flag. When the red column is NULL, load uses 234/244/255
        /// for the two background colours and 0/0/0 for the two font colours.
        /// </summary>
        private System.Drawing.Color mWebsiteButtonBackgroundColor;
        public System.Drawing.Color WebsiteButtonBackgroundColor
        {
            get { return mWebsiteButtonBackgroundColor; }
            set { mWebsiteButtonBackgroundColor = value; }
        }
        private System.Drawing.Color mWebsiteButtonFontColor;
        public System.Drawing.Color WebsiteButtonFontColor
        {
            get { return mWebsiteButtonFontColor; }
            set { mWebsiteButtonFontColor = value; }
        }
        private System.Drawing.Color mWebsiteButtonHoverBackgroundColor;
        public System.Drawing.Color WebsiteButtonHoverBackgroundColor
        {
            get { return mWebsiteButtonHoverBackgroundColor; }
            set { mWebsiteButtonHoverBackgroundColor = value; }
        }
        private System.Drawing.Color mWebsiteButtonHoverFontColor;
        public System.Drawing.Color WebsiteButtonHoverFontColor
        {
            get { return mWebsiteButtonHoverFontColor; }
            set { mWebsiteButtonHoverFontColor = value; }
        }

        /// <summary>
        /// Setting an image here changes only memory; the picture columns are maintained outside
        /// this class.
        /// </summary>
        public System.Drawing.Bitmap LogoImage { get { return mLogoImage; } set { mLogoImage = value; } }
        public System.Drawing.Bitmap MainImage { get { return mMainImage; } set { mMainImage = value; } }
        public System.Drawing.Bitmap SmallImage { get { return mSmallImage; } set { mSmallImage = value; } }
        public System.Drawing.Bitmap RoomsImage { get { return mRoomsImage; } set { mRoomsImage = value; } }
        public System.Drawing.Bitmap FacilitiesImage { get { return mFacilitiesImage; } set { mFacilitiesImage = value; } }

        ///<summary>Max number of guests in venue</summary>
        public int MaxGuests { get { return mMaxGuests; } set { mMaxGuests = value; } }
        ///<summary>City/Town nearby</summary>
        public ArrayList Location { get { return mLocation; } set { mLocation = value; } }
        ///<summary>Accommodation, Caravan Park, Tent-only Campline, etc</summary>
        public string VenueType { get { return mVenueType; } set { mVenueType = value; } }
        ///<summary>Startng price for single rooms</summary>
        public decimal SinglesFrom { get { return mSinglesFrom; } set { mSinglesFrom = value; } }
        ///<summary>Starting price for dorm rooms</summary>
        public decimal DormsFrom { get { return mDormsFrom; } set { mDormsFrom = value; } }
        ///<summary>Starting price for rooms that share a bathroom</summary>
        public decimal SharingFrom { get { return mSharingFrom; } set { mSharingFrom = value; } }
        ///<summary>Children stay free, etc</summary>
        public string ChildPolicy { get { return mChildPolicy; } set { mChildPolicy = value; } }
        ///<summary>Star-grading as per Grading Authority</summary>
        public int StarGrading { get { return mStarGrading; } set { mStarGrading = value; } }
        ///<summary>A short description of the venue for front office clerks</summary>
        public string WebDescriptionShort { get { return mWebDescriptionShort; } set { mWebDescriptionShort = value; } }
        ///<summary>A long description of the venue for web guests</summary>
        public string TermsAndConditions { get { return mTermsAndConditions; } set { mTermsAndConditions = value; } }
        ///<summary>Attractions in the area</summary>
        public string Attractions { get { return mAttractions; } set { mAttractions = value; } }
        ///<summary>Events / Activities</summary>
        public string EventsAcivities { get { return mEventsActivities; } set { mEventsActivities = value; } }
        ///<summary>Facilities on Venue</summary>
        public ArrayList FacilitiesProvided { get { return mFacilitiesProvided; } set { mFacilitiesProvided = value; } }
        ///<summary>Language spoken</summary>
        public string LanguagesSpoken { get { return mLanguagesSpoken; } set { mLanguagesSpoken = value; } }
        ///<summary>Arrival Time</summary>
        public string TimeArrive { get { return mTimeArrive; } set { mTimeArrive = value; } }
        ///<summary>Departure Time</summary>
        public string TimeDepart { get { return mTimeDepart; } set { mTimeDepart = value; } }
        ///<summary>Room Types</summary>
        public ArrayList RoomTypes { get { return mRoomtypes; } set { mRoomtypes = value; } }
        ///<summary>Latitude</summary>
        public double Latitude { get { return mLatitude; } set { mLatitude = value; } }
        ///<summary>Longitude</summary>
        public double Longitude { get { return mLongitude; } set { mLongitude = value; } }
        ///<summary>Travel Directions</summary>
        public string Directions { get { return mDirections; } set { mDirections = value; } }
        ///<summary>Web Cancellation Policy</summary>
        public string WebCancellationPolicy { get { return mWebCancellationPolicy; } set { mWebCancellationPolicy = value; } }
        ///<summary>Distance from airport</summary>
        public string DistFromAirport { get { return mDistFromAirport; } set { mDistFromAirport = value; } }
        ///<summary>Airport Name</summary>
        public string AirportName { get { return mAirportName; } set { mAirportName = value; } }
        ///<summary>Links to other websites</summary>
        public ArrayList ExtWebsites { get { return mExtWebsites; } set { mExtWebsites = value; } }
        /// <summary>
        /// Integration fields exposed for editing; UpdateIntegrators is the method that persists
        /// them.
        /// </summary>
        public int eResPort { get { return meResPort; } set { meResPort = value; } }
        public string eResIPAddress { get { return meResIPAddress; } set { meResIPAddress = value; } }
        public string eResPassword { get { return meResPassword; } set { meResPassword = value; } }
        public string eResUserName { get { return meResUserName; } set { meResUserName = value; } }
        public string eResHotelCode { get { return meResHotelCode; } set { meResHotelCode = value; } }
        public string BookingComHotelCode { get { return mBookingComHotelCode; } set { mBookingComHotelCode = value; } }
        public string BookingComPassword { get { return mBookingComPassword; } set { mBookingComPassword = value; } }
        public string BookingComUserName { get { return mBookingComUserName; } set { mBookingComUserName = value; } }
        public string In1HotelCode { get { return mIn1HotelCode; } set { mIn1HotelCode = value; } }
        public string In1Password { get { return mIn1Password; } set { mIn1Password = value; } }
        public string In1UserName { get { return mIn1UserName; } set { mIn1UserName = value; } }
        public string StaahHotelCode { get { return mStaahHotelCode; } set { mStaahHotelCode = value; } }
        public string StaahPassword { get { return mStaahPassword; } set { mStaahPassword = value; } }
        public string StaahUserName { get { return mStaahUserName; } set { mStaahUserName = value; } }
        public string SiteMinderHotelCode { get { return mSiteMinderHotelCode; } set { mSiteMinderHotelCode = value; } }
        public string SiteMinderPassword { get { return mSiteMinderPassword; } set { mSiteMinderPassword = value; } }
        public string SiteMinderUserName { get { return mSiteMinderUserName; } set { mSiteMinderUserName = value; } }
        /// <summary>
        /// Assigning an ID loads nothing; load must be called to refresh the remaining fields from
        /// that row, and save uses this value to pick the row.
        /// </summary>
        public int VenueID { get { return mVenueID; } set { mVenueID = value; } }
		public int Rooms { get { return mRooms; } set { mRooms = value; } }
		public string Name { get { return mName; } set { mName = value; } }
        public string Groupname1 { get { return mGroupname1; } set { mGroupname1 = value; } }
		public string Groupname2 { get { return mGroupname2; } set { mGroupname2 = value; } }
		public string Groupname3 { get { return mGroupname3; } set { mGroupname3 = value; } }
		public string Website 
		{ 
			get 
			{
                if (mWebsite != null)
                    if (!mWebsite.Contains("http://") && !mWebsite.Contains("https://"))
                        mWebsite = "http://" + mWebsite;
				return mWebsite; 
			}
			set 
			{ 
				// The setter normalises right after storing. Because the test uses Contains, a
				// scheme anywhere in the text, not only at its start, stops the prefix from being
				// added.
				mWebsite = value;
                if (mWebsite != null)
                    if (!mWebsite.Contains("http://") && !mWebsite.Contains("https://"))
                        mWebsite = "http://" + mWebsite;
			} 
		}
        public string PostalAddress { get { return mPostalAddress; } set { mPostalAddress = value; } }
        public string PostalProv { get { return mPostalProv; } set { mPostalProv = value; } }
        public string PostalCode { get { return mPostalCode; } set { mPostalCode = value; } }
		public string PostalCity { get { return mPostalCity; } set { mPostalCity = value; } }
        public int PostalCountryID { get { return mPostalCountryID; } set { mPostalCountryID = value; } }
        public string PhysicalAddress { get { return mPhysicalAddress; } set { mPhysicalAddress = value; } }
        public string PhysicalProv { get { return mPhysicalProv; } set { mPhysicalProv = value; } }
        public string PhysicalCode { get { return mPhysicalCode; } set { mPhysicalCode = value; } }
        public string PhysicalCity { get { return mPhysicalCity; } set { mPhysicalCity = value; } }
		public int PhysicalCountryID { get { return mPhysicalCountryID; } set { mPhysicalCountryID = value; } }
		public string AdminLastname { get { return mAdminLastname; } set { mAdminLastname = value; } }
		public string AdminFirstname { get { return mAdminFirstname; } set { mAdminFirstname = value; } }
		public string AdminCell { get { return mAdminCell; } set { mAdminCell = value; } }
		public string AdminTell { get { return mAdminTell; } set { mAdminTell = value; } }
		public string AdminFax { get { return mAdminFax; } set { mAdminFax = value; } }
		public string AdminEmail { get { return mAdminEmail; } set { mAdminEmail = value; } }
		public string TechicalLastname { get { return mTechicalLastname; } set { mTechicalLastname = value; } }
		public string TechicalFirstname { get { return mTechicalFirstname; } set { mTechicalFirstname = value; } }
		public string TechicalCell { get { return mTechicalCell; } set { mTechicalCell = value; } }
		public string TechicalTell { get { return mTechicalTell; } set { mTechicalTell = value; } }
		public string TechicalFax { get { return mTechicalFax; } set { mTechicalFax = value; } }
		public string TechicalEmail { get { return mTechicalEmail; } set { mTechicalEmail = value; } }
		public float CommPerc { get { return mCommPerc; } set { mCommPerc = value; } }
        public decimal CommAmount { get { return mCommAmount; } set { mCommAmount = value; } }
		public decimal CommMontlyAmount { get { return mCommMontlyAmount; } set { mCommMontlyAmount = value; } }
		public int CommCurrency { get { return mCommCurrency; } set { mCommCurrency = value; } }
        public int CommAuthorised { get { return mCommAuthorised; } set { mCommAuthorised = value; } }

		/// <summary>
		/// Runs initNew, so a new object starts from the same defaults that load resets to before
		/// reading a row.
		/// </summary>
		public SdlVenue() 
		{
			initNew();
		}

		/// <summary>
		/// Resets most fields to defaults and gives each list a fresh ArrayList, which load then
		/// appends to. It leaves the integration credentials (except SiteMinderServiceURL), the
		/// website colours and their Loaded flags, UseTax, TaxPercentage, the contact labels and
		/// the reservation texts as they are. On a new object those hold their field initializers,
		/// and a load that finds the row overwrites them.
		/// </summary>
		private void initNew()
		{
            mChild1Text = "";
            mChild2Text = "";
            mChild3Text = "";
			mVenueID = -1;
			mRooms = 0;
			mName = "";
            mGroupname1 = "";
            mGroupname2 = "";
            mGroupname3 = "";
			mWebsite = "";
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
			mCommPerc = 0;
            mCommAmount = 0;
			mCommMontlyAmount = 0;
			mCommCurrency = 0;
            mCommAuthorised = 0;
            mMaxGuests = 0;
            // New list instances are created instead of calling Clear, so a list handed out
            // earlier through a property keeps its items after a reset.
            mLocation = new ArrayList();
            mVenueType = "";
            mSinglesFrom = 0;
            mDormsFrom = 0;
            mSharingFrom = 0;
            mChildPolicy = "";
            mStarGrading = 0;
            mWebDescriptionShort = "";
            mTermsAndConditions = "";
            mAttractions = "";
            mEventsActivities = "";
            mFacilitiesProvided = new ArrayList();
            mLanguagesSpoken = "";
            // Arrival and departure default to "14:00" and "10:00", the same strings load uses for
            // NULL columns; the field initializers alone would leave them empty.
            mTimeArrive = "14:00";
            mTimeDepart = "10:00";
            mRoomtypes = new ArrayList();
            mLatitude = 0;
            mLongitude = 0;
            mDirections = "";
            mWebCancellationPolicy = "";
            mDistFromAirport = "";
            mAirportName = "";
            mExtWebsites = new ArrayList();
			mLogoImage = null;
			mMainImage = null;
			mSmallImage = null;
			mRoomsImage = null;
			mFacilitiesImage = null;
			mFont         = "";
			mEnforceBusinessSource = false;
            mEnforceModeOfTravel = false;
            mEnforceCC = false;
			mShowNumAvailRooms = false;
			mSiteMinderServiceURL = "";
            mShowExtraAvailability = false;
			mIntegratorID = (int)SdlDB.IntegratorID.Lordalia;
            mCRSLITECurrencySymbol = "";
            mDefaultCountry = "";
            mConfirmationDepositPercentage = 0;
            mLevy1Name      = "";
            mLevy2Name      = "";
            mLevy1Percentage = 0;
            mLevy2Percentage = 0;
            mLevy1AccomOnly = false;
            mLevy2AccomOnly = false;
            mLevy1RateType  = 1;
            mLevy2RateType  = 1;
            mTaxName = "";
            mAllowInvoiceCancel = false;
            mInvoiceSummaryDisplayed = false;
            mCompanyRegNo = "";
            mVATRegNo = "";
            mApplyLevy1OnPackageExtras = false;
            mApplyLevy2OnPackageExtras = false;
            // Header defaults used when no row has been read; load applies the same texts to NULL
            // columns, and LevyHeading gets "Levy" in both places.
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
			// Deposit and rate defaults match the field initializers: no default rate name, 7
			// days, counted from the creation date.
			mDefaultRateNameID = -1;
			mDepositDueDays = 7;
			mDepositDueFromDateCreated = true;
		}

		/// <summary>
		/// Handy lightweight data class to pass back finished data extracted
		/// from the internal object for XML-awareness
		/// </summary>
		[Serializable]
		public struct VenueInfo
		{
			/// <summary>
			/// Plain public fields copied one to one from a loaded venue. They carry no behaviour,
			/// so the struct can be serialised and handed to callers that never hold an SdlVenue.
			/// </summary>
			public int VenueID;
			public int Rooms;
			public string Name;
			public string Website;
			public string PostalAddress;
			public string PostalProv;
			public string PostalCode;
			public string PostalCity;
			public int PostalCountryID;
			public string PhysicalAddress;
			public string PhysicalProv;
			public string PhysicalCode;
			public string PhysicalCity;
			public int PhysicalCountryID;
			public string AdminLastname;
			public string AdminFirstname;
			public string AdminCell;
			public string AdminTell;
			public string AdminFax;
			public string AdminEmail;
			public string TechicalLastname;
			public string TechicalFirstname;
			public string TechicalCell;
			public string TechicalTell;
			public string TechicalFax;
			public string TechicalEmail;
			public int MaxGuests;
			/// <summary>
			/// Lists are converted from the venue's ArrayLists by SdlDB.ToList. After a successful
			/// load each list has at least one entry, because splitting an empty column text yields
			/// a single empty string.
			/// </summary>
			public List<string> Location;
			public string VenueType;
			public decimal SinglesFrom;
			public decimal SharingFrom;
			public decimal DormsFrom;
			public string ChildPolicy;
			public int StarGrading;
			public string WebDescriptionShort;
			public string TermsAndConditions;
			public string Attractions;
			public string EventsActivities;
			public List<string> FacilitiesProvided;
			public string LanguagesSpoken;
			public string TimeArrive;
			public string TimeDepart;
			public double Latitude;
			public double Longitude;
			public string Directions;
			public string WebCancellationPolicy;
			public string DistFromAirport;
			public string AirportName;
			public List<string> ExtWebsites;
			/// <summary>
			/// JPEG bytes produced by ConvertBitmap, or null when the venue has no picture in that
			/// column.
			/// </summary>
			public byte[] LogoImage;
			public byte[] MainImage;
			public byte[] SmallImage;
			public byte[] RoomsImage;
			public byte[] FacilitiesImage;
			/// <summary>
			/// Filled by SdlVenues.GetDepositPercentage for the venue and the channel passed to
			/// GetVenueInfo, not taken from the venue row.
			/// </summary>
			public float DepositPercentage;
			/// <summary>
			/// Colours are copied together with their Loaded flags. A false flag means the colour
			/// value did not come from the row and is normally the empty Color with R, G and B at
			/// 0.
			/// </summary>
			public System.Drawing.Color WebsiteBackgroundColor;
			public System.Drawing.Color WebsitePanelColor;
			public System.Drawing.Color WebsitePanelFontColor;
			public System.Drawing.Color WebsiteGridHeaderColor;
			public System.Drawing.Color WebsiteGridHeaderFontColor;
			public System.Drawing.Color WebsiteButtonBackgroundColor;
			public System.Drawing.Color WebsiteButtonFontColor;
			public System.Drawing.Color WebsiteButtonHoverBackgroundColor;
			public System.Drawing.Color WebsiteButtonHoverFontColor;
			public bool WebsiteBackgroundColorLoaded;
			public bool WebsiteVenueNameColorLoaded;
			public bool WebsitePanelColorLoaded;
			public bool WebsitePanelFontColorLoaded;
			public bool WebsiteGridHeaderColorLoaded;
			public bool WebsiteGridHeaderFontColorLoaded;
		}

		/// <summary>
		/// Loads one venue on a fresh connection from SdlDB.newConnection and returns its data as
		/// VenueInfo. If the ID is not positive or no row exists, load's false result is ignored
		/// and the struct carries a new object's defaults, for example VenueID -1 and empty lists.
		/// pChannelID is used only for the deposit lookup. Exceptions from load, already wrapped
		/// with the venue ID, propagate to the caller.
		/// </summary>
		public static VenueInfo GetVenueInfo(int pVenueID, int pChannelID)
		{
			SdlVenue tmpVenue = new SdlVenue();
			tmpVenue.load(pVenueID, SdlDB.newConnection());

			// Each image passes through ConvertBitmap, so the returned bytes are re-encoded JPEG
			// rather than the bytes stored in the table; loadImage is the path to the stored
			// bytes.
			return new VenueInfo()
			{
				VenueID = tmpVenue.mVenueID,
				Rooms = tmpVenue.mRooms,
				Name = tmpVenue.mName,
				Website = tmpVenue.mWebsite,
				PostalAddress = tmpVenue.mPostalAddress,
				PostalProv = tmpVenue.mPostalProv,
				PostalCode = tmpVenue.mPostalCode,
				PostalCity = tmpVenue.mPostalCity,
				PostalCountryID = tmpVenue.mPostalCountryID,
				PhysicalAddress = tmpVenue.mPhysicalAddress,
				PhysicalProv = tmpVenue.mPhysicalProv,
				PhysicalCode = tmpVenue.mPhysicalCode,
				PhysicalCity = tmpVenue.mPhysicalCity,
				PhysicalCountryID = tmpVenue.mPhysicalCountryID,
				AdminLastname = tmpVenue.mAdminLastname,
				AdminFirstname = tmpVenue.mAdminFirstname,
				AdminCell = tmpVenue.mAdminCell,
				AdminTell = tmpVenue.mAdminTell,
				AdminFax = tmpVenue.mAdminFax,
				AdminEmail = tmpVenue.mAdminEmail,
				TechicalLastname = tmpVenue.mTechicalLastname,
				TechicalFirstname = tmpVenue.mTechicalFirstname,
				TechicalCell = tmpVenue.mTechicalCell,
				TechicalTell = tmpVenue.mTechicalTell,
				TechicalFax = tmpVenue.mTechicalFax,
				TechicalEmail = tmpVenue.mTechicalEmail,
				MaxGuests = tmpVenue.mMaxGuests,
				Location = SdlDB.ToList<string>(tmpVenue.mLocation),
				VenueType = tmpVenue.mVenueType,
				SinglesFrom = tmpVenue.mSinglesFrom,
				SharingFrom = tmpVenue.mSharingFrom,
				DormsFrom = tmpVenue.mDormsFrom,
				ChildPolicy = tmpVenue.mChildPolicy,
				StarGrading = tmpVenue.mStarGrading,
				WebDescriptionShort = tmpVenue.mWebDescriptionShort,
				TermsAndConditions = tmpVenue.mTermsAndConditions,
				Attractions = tmpVenue.mAttractions,
				EventsActivities = tmpVenue.mEventsActivities,
				FacilitiesProvided = SdlDB.ToList<string>(tmpVenue.mFacilitiesProvided),
				LanguagesSpoken = tmpVenue.mLanguagesSpoken,
				TimeArrive = tmpVenue.mTimeArrive,
				TimeDepart = tmpVenue.mTimeDepart,
				Latitude = tmpVenue.mLatitude,
				Longitude = tmpVenue.mLongitude,
				Directions = tmpVenue.mDirections,
				WebCancellationPolicy = tmpVenue.mWebCancellationPolicy,
				DistFromAirport = tmpVenue.mDistFromAirport,
				AirportName = tmpVenue.mAirportName,
				ExtWebsites = SdlDB.ToList<string>(tmpVenue.mExtWebsites),
				LogoImage = ConvertBitmap(tmpVenue.mLogoImage),
				MainImage = ConvertBitmap(tmpVenue.mMainImage),
				SmallImage = ConvertBitmap(tmpVenue.mSmallImage),
				RoomsImage = ConvertBitmap(tmpVenue.mRoomsImage),
				FacilitiesImage = ConvertBitmap(tmpVenue.mFacilitiesImage),
				DepositPercentage = SdlVenues.GetDepositPercentage(pVenueID, pChannelID, -1),
				WebsiteBackgroundColor = tmpVenue.WebsiteBackgroundColor,
				WebsitePanelColor = tmpVenue.WebsitePanelColor,
				WebsitePanelFontColor = tmpVenue.WebsitePanelFontColor,
				WebsiteGridHeaderColor = tmpVenue.WebsiteGridHeaderColor,
				WebsiteGridHeaderFontColor = tmpVenue.WebsiteGridHeaderFontColor,
				WebsiteBackgroundColorLoaded = tmpVenue.WebsiteBackgroundColorLoaded,
				WebsiteVenueNameColorLoaded = tmpVenue.WebsiteVenueNameColorLoaded,
				WebsitePanelColorLoaded = tmpVenue.WebsitePanelColorLoaded,
				WebsitePanelFontColorLoaded = tmpVenue.WebsitePanelFontColorLoaded,
				WebsiteGridHeaderColorLoaded = tmpVenue.WebsiteGridHeaderColorLoaded,
				WebsiteGridHeaderFontColorLoaded = tmpVenue.WebsiteGridHeaderFontColorLoaded,
				WebsiteButtonBackgroundColor = tmpVenue.WebsiteButtonBackgroundColor,
				WebsiteButtonFontColor = tmpVenue.WebsiteButtonFontColor,
				WebsiteButtonHoverBackgroundColor = tmpVenue.WebsiteButtonHoverBackgroundColor,
				WebsiteButtonHoverFontColor = tmpVenue.WebsiteButtonHoverFontColor,
			};
		}

		/// <summary>
		/// Encodes a bitmap as JPEG in memory and returns the bytes; null in gives null out. The
		/// output is JPEG whatever format the image was decoded from, so transparency and lossless
		/// detail are not kept.
		/// </summary>
		public static byte[] ConvertBitmap(System.Drawing.Bitmap pBitmap)
		{
			if (pBitmap == null)
				return null;
			else
			{
				// Nothing touches the disk; ToArray copies out exactly the bytes Save wrote into
				// the stream.
				MemoryStream ms = new MemoryStream();
				pBitmap.Save(ms, ImageFormat.Jpeg);
				return ms.ToArray();
			}
		}

		///<summary>Handy lightweight data class to pass back finished data extracted
        /// from the internal object for XML-awareness</summary>
		[Serializable]
        public struct VenueInfoFiltered
        {
                /// <summary>
                /// Reduced form of VenueInfo holding only the venue ID, rooms, name, website,
                /// physical address, guest capacity, location, type, starting prices, grading,
                /// short description, directions and images. It has no postal, contact, commission,
                /// policy or colour data.
                /// </summary>
                public int VenueID;
                public int Rooms;
                public string Name;
                public string Website;
                public string PhysicalAddress;
                public string PhysicalProv;
                public string PhysicalCode;
                public string PhysicalCity;
                public int PhysicalCountryID;
                public int MaxGuests;
                public List<string> Location;
                public string VenueType;
                public decimal SinglesFrom;
                public decimal SharingFrom;
                public decimal DormsFrom;
                public int StarGrading;
                public string WebDescriptionShort;
                public string Directions;
                public byte[] LogoImage;
                public byte[] MainImage;
                public byte[] SmallImage;
                public byte[] RoomsImage;
                public byte[] FacilitiesImage;
        }

        ///<summary>Load the image</summary>
        public static byte[] loadImage( int pVenueID, string pField )
        {
            // Returns the raw stored bytes of one image column without decoding, with pField
            // naming the column. The result is null when the venue ID is not positive, when no row
            // matches, or when the column is NULL.
            if (pVenueID <= 0)
                return null;

            byte[] tmpImage = null;
            string tmpSQL   = null;
            SqlCommand cmd2 = null;
            SqlDataReader reader2 = null;

            // Get an active database connection
            SqlConnection myOleDbConnection2 = SdlDB.newConnection();

            try
            {
                // A column name cannot be a parameter, so it is wrapped in square brackets with
                // each ']' doubled to keep it one quoted identifier, and a null pField becomes an
                // empty name. Example: pField "LogoImage" and venue 5 give SELECT [LogoImage] FROM
                // SdVenues WHERE VenueID=5.
                tmpSQL = "SELECT [" + (pField ?? "").Replace("]", "]]") + "] FROM SdVenues WHERE VenueID="+pVenueID.ToString();

                cmd2   = new SqlCommand(tmpSQL, myOleDbConnection2);

                // The connection comes from SdlDB.newConnection and is closed again on both the
                // success and the error path.
                myOleDbConnection2.Open();

                reader2 = cmd2.ExecuteReader();
                if (reader2.Read())
                {
                    if (!reader2.IsDBNull(0))
                    {
                        // The value is cast straight to byte[], so pField must name a binary
                        // column. Any other type raises an InvalidCastException, which the catch
                        // wraps.
                        tmpImage = (byte[])reader2.GetValue(0);
                    }
                }
                reader2.Close();

                myOleDbConnection2.Close();
            }
            catch (Exception ex)
            {
                // Any failure, including an unknown column name, closes the connection and is
                // rethrown with the original exception as its inner exception.
                myOleDbConnection2.Close();
                throw new Exception("SdlVenue : Error in Venues table, could not load Image", ex);
            }

            return tmpImage;
        }

        /// <summary>
        /// Scratch string kept on the instance. load reuses it for each comma-separated column and
        /// save for each joined list, and save leaves it empty. Because it belongs to the object,
        /// two threads running load or save on the same instance would write the same field.
        /// </summary>
        private string tmpStr;

        /// <summary>
        /// Load Venu from DB
        /// </summary>
        [WebMethod]
        public bool load(int venueID, SqlConnection conn)
        {
            // The reset runs before the ID check, so a rejected call still clears the object to
            // defaults; it also gives load fresh empty lists to append to.
            initNew();
            
            if (venueID <= 0)
                return false;

            bool blnRetVal = false;

            try
            {	
                // Each column's position in this SELECT is the index read below, starting with
                // VenueID at 0. Adding or removing a column shifts every later index, so the list
                // and the reads have to change together. The WebDescription column feeds the
                // TermsAndConditions field.
                string query = "SELECT VenueID,Rooms,Name,Groupname1,Groupname2,Groupname3,Website,PostalAddress,PostalProv,PostalCode,PostalCity,PostalCountryID,PhysicalAddress,PhysicalProv,PhysicalCode,PhysicalCity,PhysicalCountryID,AdminLastname,AdminFirstname,AdminCell,AdminTell,AdminFax,AdminEmail,TechicalLastname,TechicalFirstname,TechicalCell,TechicalTell,TechicalFax,TechicalEmail,CommPerc,CommAmount,CommMontlyAmount,CommCurrency,CommAuthorised,eResHotelCode,In1HotelCode,eResUserName,eResPassword,eResIPAddress,eResPort,In1UserName,In1Password,MaxGuests,Location,VenueType,SinglesFrom,DormsFrom,SharingFrom,ChildPolicy,StarGrading,WebDescriptionShort,WebDescription,Attractions,EventsActivities,FacilitiesProvided,LanguagesSpoken,TimeArrive,TimeDepart,RoomTypes,Latitude,Longitude,Directions,WebCancellationPolicy,DistFromAirport,AirportName,ExtWebsites,LogoImage,MainImage,SmallImage,RoomsImage,FacilitiesImage,DepositPercentage,WebsiteBackgroundColorR,WebsiteBackgroundColorG,WebsiteBackgroundColorB,WebsiteVenueNameColorR,WebsiteVenueNameColorG,WebsiteVenueNameColorB,WebsitePanelColorR,WebsitePanelColorG,WebsitePanelColorB,WebsitePanelFontColorR,WebsitePanelFontColorG,WebsitePanelFontColorB,WebsiteGridHeaderColorR,WebsiteGridHeaderColorG,WebsiteGridHeaderColorB,WebsiteGridHeaderFontColorR,WebsiteGridHeaderFontColorG,WebsiteGridHeaderFontColorB,StaahHotelCode,StaahUserName,StaahPassword,Child1Label,Child2Label,Child3Label,SiteMinderHotelCode,SiteMinderUserName,SiteMinderPassword,Font,EnforceBusinessSource,EnforceModeOfTravel,ShowNumAvailRooms,SiteMinderServiceURL,UseTax,TaxPercentage,LabelContactText1,LabelContactText2,ShowExtraAvailability,WebsiteButtonBackgroundColorR,WebsiteButtonBackgroundColorG,WebsiteButtonBackgroundColorB,WebsiteButtonFontColorR,WebsiteButtonFontColorG,WebsiteButtonFontColorB,WebsiteButtonHoverBackgroundColorR,WebsiteButtonHoverBackgroundColorG,WebsiteButtonHoverBackgroundColorB,WebsiteButtonHoverFontColorR,WebsiteButtonHoverFontColorG,WebsiteButtonHoverFontColorB,IntegratorID,CurrencySymbol,DefaultCountry,ConfirmationDepositPercentage,Levy1Name,Levy2Name,Levy1Percentage,Levy2Percentage,Levy1AccomOnly,Levy2AccomOnly,Levy1RateType,Levy2RateType,TaxName,AllowInvoiceCancel,InvoiceSummaryDisplayed,CompanyRegNo,VATRegNo,ApplyLevy1OnPackageExtras,ApplyLevy2OnPackageExtras,InvoiceHeader,ProFormaHeader,LevyHeading,InvoiceMessage,ProFormaMessage,BankName,BankBranchName,BankBranchCode,BankAccountHolder,BankAccountNumber,BankSwiftCode,InvoiceBanking,ProFormaBanking,InvoiceCancel,ProFormaCancel,DefaultRateNameID,BookingComHotelCode,BookingComPassword,BookingComUserName,DepositDueDays,DepositDueFromDateCreated,EnforceCC,ReservationText1,ReservationText2,ReservationText3,ReservationText4 FROM SdVenues WHERE VenueID=" + venueID.ToString();
                SqlCommand cmd = new SqlCommand(query, conn);
               
                // The caller's connection is opened here and closed at the end or in the catch, so
                // it must be passed closed and is closed again on return.
                conn.Open();

                SqlDataReader reader = cmd.ExecuteReader();
                // Only the first row is read. Without a row the method returns false and the
                // object stays at initNew defaults.
                if (reader.Read())
                {	
					blnRetVal = true;
                    // ID-like integers go through SdlDB.SQLGetId, while plain counts such as
                    // MaxGuests and StarGrading use GetInt32 with 0 for NULL.
                    mVenueID = SdlDB.SQLGetId(reader, 0);
                    mRooms = SdlDB.SQLGetId(reader, 1);
                    mName = (reader.IsDBNull(2) ? "" : reader.GetString(2));
                    mGroupname1 = (reader.IsDBNull(3) ? "" : reader.GetString(3));
                    mGroupname2 = (reader.IsDBNull(4) ? "" : reader.GetString(4));
                    mGroupname3 = (reader.IsDBNull(5) ? "" : reader.GetString(5));
                    mWebsite = (reader.IsDBNull(6) ? "" : reader.GetString(6));
                    if (mWebsite != null)
                        if (!mWebsite.Contains("http://") && !mWebsite.Contains("https://"))
                            mWebsite = "http://" + mWebsite;
                    mPostalAddress = (reader.IsDBNull(7) ? "" : reader.GetString(7));
                    mPostalProv = (reader.IsDBNull(8) ? "" : reader.GetString(8));
                    mPostalCode = (reader.IsDBNull(9) ? "" : reader.GetString(9));
                    mPostalCity = (reader.IsDBNull(10) ? "" : reader.GetString(10));
                    mPostalCountryID = SdlDB.SQLGetId(reader, 11);
                    mPhysicalAddress = (reader.IsDBNull(12) ? "" : reader.GetString(12));
                    mPhysicalProv = (reader.IsDBNull(13) ? "" : reader.GetString(13));
                    mPhysicalCode = (reader.IsDBNull(14) ? "" : reader.GetString(14));
                    mPhysicalCity = (reader.IsDBNull(15) ? "" : reader.GetString(15));
                    mPhysicalCountryID = SdlDB.SQLGetId(reader, 16);
                    mAdminLastname = (reader.IsDBNull(17) ? "" : reader.GetString(17));
                    mAdminFirstname = (reader.IsDBNull(18) ? "" : reader.GetString(18));
                    mAdminCell = (reader.IsDBNull(19) ? "" : reader.GetString(19));
                    mAdminTell = (reader.IsDBNull(20) ? "" : reader.GetString(20));
                    mAdminFax = (reader.IsDBNull(21) ? "" : reader.GetString(21));
                    mAdminEmail = (reader.IsDBNull(22) ? "" : reader.GetString(22));
                    mTechicalLastname = (reader.IsDBNull(23) ? "" : reader.GetString(23));
                    mTechicalFirstname = (reader.IsDBNull(24) ? "" : reader.GetString(24));
                    mTechicalCell = (reader.IsDBNull(25) ? "" : reader.GetString(25));
                    mTechicalTell = (reader.IsDBNull(26) ? "" : reader.GetString(26));
                    mTechicalFax = (reader.IsDBNull(27) ? "" : reader.GetString(27));
                    mTechicalEmail = (reader.IsDBNull(28) ? "" : reader.GetString(28));
                    // Typed getters such as GetFloat, GetDecimal and GetDouble need the column's
                    // SQL type to match the getter. A mismatch throws, and the catch ends the load
                    // with the wrapped exception.
                    mCommPerc = (reader.IsDBNull(29) ? 0 : reader.GetFloat(29));
                    mCommAmount = (reader.IsDBNull(30) ? 0 : reader.GetDecimal(30));
                    mCommMontlyAmount = (reader.IsDBNull(31) ? 0 : reader.GetDecimal(31));
                    mCommCurrency = SdlDB.SQLGetId(reader, 32);
                    mCommAuthorised = SdlDB.SQLGetId(reader, 33);
                    meResHotelCode = (reader.IsDBNull(34) ? "" : reader.GetString(34));
                    mIn1HotelCode = (reader.IsDBNull(35) ? "" : reader.GetString(35));
                    meResUserName = (reader.IsDBNull(36) ? "" : reader.GetString(36));
                    meResPassword = (reader.IsDBNull(37) ? "" : reader.GetString(37));
                    meResIPAddress = (reader.IsDBNull(38) ? "" : reader.GetString(38));
                    meResPort = SdlDB.SQLGetId(reader, 39);
                    mIn1UserName = (reader.IsDBNull(40) ? "" : reader.GetString(40));
                    mIn1Password = (reader.IsDBNull(41) ? "" : reader.GetString(41));
                    mMaxGuests = (reader.IsDBNull(42) ? 0 : reader.GetInt32(42));
                    // List column: NULL becomes "", and splitting "" yields one empty item, so a
                    // found venue has at least one entry in each list. Example: "A,B" becomes two
                    // items, "A" and "B", appended to the empty list from initNew.
                    tmpStr = "";
                    tmpStr = (reader.IsDBNull(43) ? "" : reader.GetString(43));
                    mLocation.AddRange(tmpStr.Split(','));
                    mVenueType = (reader.IsDBNull(44) ? "" : reader.GetString(44));
                    mSinglesFrom = (reader.IsDBNull(45) ? 0 : reader.GetDecimal(45));
                    mDormsFrom = (reader.IsDBNull(46) ? 0 : reader.GetDecimal(46));
                    mSharingFrom = (reader.IsDBNull(47) ? 0 : reader.GetDecimal(47));
                    mChildPolicy = (reader.IsDBNull(48) ? "" : reader.GetString(48));
                    mStarGrading = (reader.IsDBNull(49) ? 0 : reader.GetInt32(49));
                    mWebDescriptionShort = (reader.IsDBNull(50) ? "" : reader.GetString(50));
                    // Index 51 is the WebDescription column but is stored in the
                    // TermsAndConditions field; save writes that field back to WebDescription, so
                    // the pairing holds both ways.
                    mTermsAndConditions = (reader.IsDBNull(51) ? "" : reader.GetString(51));
                    mAttractions = (reader.IsDBNull(52) ? "" : reader.GetString(52));
                    mEventsActivities = (reader.IsDBNull(53) ? "" : reader.GetString(53));
                    tmpStr = "";
                    tmpStr = (reader.IsDBNull(54) ? "" : reader.GetString(54));
                    mFacilitiesProvided.AddRange(tmpStr.Split(','));
                    mLanguagesSpoken = (reader.IsDBNull(55) ? "" : reader.GetString(55));
                    // NULL arrival and departure times fall back to "14:00" and "10:00", matching
                    // initNew.
                    mTimeArrive = (reader.IsDBNull(56) ? "14:00" : reader.GetString(56));
                    mTimeDepart = (reader.IsDBNull(57) ? "10:00" : reader.GetString(57));
                    tmpStr = "";
                    tmpStr = (reader.IsDBNull(58) ? "" : reader.GetString(58));
                    // Room types are split like the other lists, but save does not write them
                    // back.
                    mRoomtypes.AddRange(tmpStr.Split(','));
                    mLatitude = (reader.IsDBNull(59) ? 0 : reader.GetDouble(59));
                    mLongitude = (reader.IsDBNull(60) ? 0 : reader.GetDouble(60));
                    mDirections = (reader.IsDBNull(61) ? "" : reader.GetString(61));
                    mWebCancellationPolicy = (reader.IsDBNull(62) ? "" : reader.GetString(62));
                    mDistFromAirport = (reader.IsDBNull(63) ? "" : reader.GetString(63));
                    mAirportName = (reader.IsDBNull(64) ? "" : reader.GetString(64));
                    tmpStr = "";
                    tmpStr = (reader.IsDBNull(65) ? "" : reader.GetString(65));
                    mExtWebsites.AddRange(tmpStr.Split(','));
                    // Each image column that is not NULL is wrapped in a MemoryStream and decoded
                    // into a Bitmap. Bytes that are not a valid image make the Bitmap constructor
                    // throw, which the catch wraps. The stream is not closed here, since a Bitmap
                    // built from a stream needs that stream for as long as the bitmap lives.
                    if (!reader.IsDBNull(66))
                    {
                        byte[] tmpImg;
        
                        tmpImg		  = (byte[])reader.GetValue(66);
                        System.IO.MemoryStream ms = new System.IO.MemoryStream(tmpImg);
                        mLogoImage = new System.Drawing.Bitmap(ms);
                    }
                    else
                    {
                        // A NULL column leaves the image null, which ConvertBitmap later turns
                        // into null bytes.
                        mLogoImage = null;
                    }
                    if (!reader.IsDBNull(67))
                    {
                        byte[] tmpImg;
        
                        tmpImg		  = (byte[])reader.GetValue(67);
                        System.IO.MemoryStream ms = new System.IO.MemoryStream(tmpImg);
                        mMainImage = new System.Drawing.Bitmap(ms);
                    }
                    else
                    {
                        mMainImage = null;
                    }
                    if (!reader.IsDBNull(68))
                    {
                        byte[] tmpImg;
        
                        tmpImg		  = (byte[])reader.GetValue(68);
                        System.IO.MemoryStream ms = new System.IO.MemoryStream(tmpImg);
                        mSmallImage = new System.Drawing.Bitmap(ms);
                    }
                    else
                    {
                        mSmallImage = null;
                    }
                    if (!reader.IsDBNull(69))
                    {
                        byte[] tmpImg;
        
                        tmpImg		  = (byte[])reader.GetValue(69);
                        System.IO.MemoryStream ms = new System.IO.MemoryStream(tmpImg);
                        mRoomsImage = new System.Drawing.Bitmap(ms);
                    }
                    else
                    {
                        mRoomsImage = null;
                    }
                    if (!reader.IsDBNull(70))
                    {
                        byte[] tmpImg;
        
                        tmpImg		  = (byte[])reader.GetValue(70);
                        System.IO.MemoryStream ms = new System.IO.MemoryStream(tmpImg);
                        mFacilitiesImage = new System.Drawing.Bitmap(ms);
                    }
                    else
                    {
                        mFacilitiesImage = null;
                    }


                    // Component bytes shared by the six colour groups that follow. Each group
                    // reads its R, G and B columns. A NULL in any of them clears that group's
                    // Loaded flag and leaves its colour unchanged, while three values build an
                    // opaque colour through FromArgb. Example: 255, 0, 0 gives opaque red; 255,
                    // NULL, 0 sets the flag to false and changes no colour.
                    byte tmpByteR = 0;
                    byte tmpByteG = 0;
                    byte tmpByteB = 0;
					if (reader.IsDBNull(72))
					{
						mWebsiteBackgroundColorLoaded = false;
					}
					else
					{
						tmpByteR = reader.GetByte(72);
					}
					if (reader.IsDBNull(73))
					{
						mWebsiteBackgroundColorLoaded = false;
					}
					else
					{
						tmpByteG = reader.GetByte(73);
					}
					if (reader.IsDBNull(74))
					{
						mWebsiteBackgroundColorLoaded = false;
					}
					else
					{
						tmpByteB = reader.GetByte(74);
					}
					// The colour is built only when all three reads succeeded; otherwise the
					// component bytes left over from earlier groups are never used.
					if (mWebsiteBackgroundColorLoaded)
						mWebsiteBackgroundColor = System.Drawing.Color.FromArgb(tmpByteR, tmpByteG, tmpByteB);

					// Venue-name colour, indexes 75 to 77, read by the same rule; its result can
					// only be read back through save and UpdateWebsiteColours.
					if (reader.IsDBNull(75))
					{
						mWebsiteVenueNameColorLoaded = false;
					}
					else
					{
						tmpByteR = reader.GetByte(75);
					}
					if (reader.IsDBNull(76))
					{
						mWebsiteVenueNameColorLoaded = false;
					}
					else
					{
						tmpByteG = reader.GetByte(76);
					}
					if (reader.IsDBNull(77))
					{
						mWebsiteVenueNameColorLoaded = false;
					}
					else
					{
						tmpByteB = reader.GetByte(77);
					}
					if (mWebsiteVenueNameColorLoaded)
						mWebsiteVenueNameColor = System.Drawing.Color.FromArgb(tmpByteR, tmpByteG, tmpByteB);

					// Panel colour, indexes 78 to 80, same rule.
					if (reader.IsDBNull(78))
					{
						mWebsitePanelColorLoaded = false;
					}
					else
					{
						tmpByteR = reader.GetByte(78);
					}
					if (reader.IsDBNull(79))
					{
						mWebsitePanelColorLoaded = false;
					}
					else
					{
						tmpByteG = reader.GetByte(79);
					}
					if (reader.IsDBNull(80))
					{
						mWebsitePanelColorLoaded = false;
					}
					else
					{
						tmpByteB = reader.GetByte(80);
					}
					if (mWebsitePanelColorLoaded)
						mWebsitePanelColor = System.Drawing.Color.FromArgb(tmpByteR, tmpByteG, tmpByteB);

					// Panel font colour, indexes 81 to 83, same rule.
					if (reader.IsDBNull(81))
					{
						mWebsitePanelFontColorLoaded = false;
					}
					else
					{
						tmpByteR = reader.GetByte(81);
					}
					if (reader.IsDBNull(82))
					{
						mWebsitePanelFontColorLoaded = false;
					}
					else
					{
						tmpByteG = reader.GetByte(82);
					}
					if (reader.IsDBNull(83))
					{
						mWebsitePanelFontColorLoaded = false;
					}
					else
					{
						tmpByteB = reader.GetByte(83);
					}
					if (mWebsitePanelFontColorLoaded)
						mWebsitePanelFontColor = System.Drawing.Color.FromArgb(tmpByteR, tmpByteG, tmpByteB);

					// Grid header colour, indexes 84 to 86, same rule.
					if (reader.IsDBNull(84))
					{
						mWebsiteGridHeaderColorLoaded = false;
					}
					else
					{
						tmpByteR = reader.GetByte(84);
					}
					if (reader.IsDBNull(85))
					{
						mWebsiteGridHeaderColorLoaded = false;
					}
					else
					{
						tmpByteG = reader.GetByte(85);
					}
					if (reader.IsDBNull(86))
					{
						mWebsiteGridHeaderColorLoaded = false;
					}
					else
					{
						tmpByteB = reader.GetByte(86);
					}
					if (mWebsiteGridHeaderColorLoaded)
						mWebsiteGridHeaderColor = System.Drawing.Color.FromArgb(tmpByteR, tmpByteG, tmpByteB);

					// Grid header font colour, indexes 87 to 89, same rule; the next reads resume
					// at index 90 with the Staah fields.
					if (reader.IsDBNull(87))
					{
						mWebsiteGridHeaderFontColorLoaded = false;
					}
					else
					{
						tmpByteR = reader.GetByte(87);
					}
					if (reader.IsDBNull(88))
					{
						mWebsiteGridHeaderFontColorLoaded = false;
					}
					else
					{
                        tmpByteG = reader.GetByte(88);
					}
					if (reader.IsDBNull(89))
					{
						mWebsiteGridHeaderFontColorLoaded = false;
					}
					else
					{
						tmpByteB = reader.GetByte(89);
					}
					if (mWebsiteGridHeaderFontColorLoaded)
						mWebsiteGridHeaderFontColor = System.Drawing.Color.FromArgb(tmpByteR, tmpByteG, tmpByteB);

					// Clamped after reading, so a negative SQLGetId result for these two IDs is
					// held, and later saved, as 0.
					if (mCommCurrency < 0)
						mCommCurrency = 0;
					if (mCommAuthorised < 0)
						mCommAuthorised = 0;
                    mStaahHotelCode      = (reader.IsDBNull(90) ? "" : reader.GetString(90));
                    mStaahUserName       = (reader.IsDBNull(91) ? "" : reader.GetString(91));
                    mStaahPassword       = (reader.IsDBNull(92) ? "" : reader.GetString(92));
                    // Child labels are assigned only when present, keeping the empty value from
                    // initNew otherwise. The fields are set directly, so surrounding spaces are
                    // removed only when the labels are read through the properties.
                    if (!reader.IsDBNull(93)) mChild1Text = reader.GetString(93);
                    if (!reader.IsDBNull(94)) mChild2Text = reader.GetString(94);
                    if (!reader.IsDBNull(95)) mChild3Text = reader.GetString(95);
                    mSiteMinderHotelCode = (reader.IsDBNull(96) ? "" : reader.GetString(96));
                    mSiteMinderUserName  = (reader.IsDBNull(97) ? "" : reader.GetString(97));
                    mSiteMinderPassword  = (reader.IsDBNull(98) ? "" : reader.GetString(98));
                    mFont                = (reader.IsDBNull(99) ? "" : reader.GetString(99));
					// These two flags, and EnforceCC further down, are read with GetBoolean and no
					// IsDBNull test, so the row has to hold a value in each. A NULL ends the load
					// with the wrapped exception.
					mEnforceBusinessSource = reader.GetBoolean(100);
                    mEnforceModeOfTravel = reader.GetBoolean(101);
                    mShowNumAvailRooms   = (reader.IsDBNull(102) ? false : reader.GetBoolean(102));
                    mSiteMinderServiceURL = (reader.IsDBNull(103) ? "" : reader.GetString(103));
                    // NULL tax columns give UseTax true and a rate of 14, unlike the false and 0
                    // of a new object.
                    mUseTax              = (reader.IsDBNull(104) ? true : reader.GetBoolean(104));
                    mTaxPercentage       = (reader.IsDBNull(105) ? 14 : reader.GetFloat(105));
                    mContactText1Label   = (reader.IsDBNull(106) ? "" : reader.GetString(106));
                    mContactText2Label   = (reader.IsDBNull(107) ? "" : reader.GetString(107));
                    mShowExtraAvailability  = (reader.IsDBNull(108) ? false : reader.GetBoolean(108));

					// When the red column is NULL, the button background falls back to
					// 234/244/255. When red is present, green and blue are read as well, so they
					// are expected to be filled whenever red is.
					if (reader.IsDBNull(109))
					{
						tmpByteR = 234;
						tmpByteG = 244;
						tmpByteB = 255;
					}
					else
					{
						tmpByteR = reader.GetByte(109);
						tmpByteG = reader.GetByte(110);
						tmpByteB = reader.GetByte(111);
					}
					mWebsiteButtonBackgroundColor = System.Drawing.Color.FromArgb(tmpByteR, tmpByteG, tmpByteB);

					// The button font colour falls back to black, 0/0/0, under the same red-column
					// test; the hover pair below repeats both patterns.
					if (reader.IsDBNull(112))
					{
						tmpByteR = 0;
						tmpByteG = 0;
						tmpByteB = 0;
					}
					else
					{
						tmpByteR = reader.GetByte(112);
						tmpByteG = reader.GetByte(113);
						tmpByteB = reader.GetByte(114);
					}
					mWebsiteButtonFontColor = System.Drawing.Color.FromArgb(tmpByteR, tmpByteG, tmpByteB);


					if (reader.IsDBNull(115))
					{
						tmpByteR = 234;
						tmpByteG = 244;
						tmpByteB = 255;
					}
					else
					{
						tmpByteR = reader.GetByte(115);
						tmpByteG = reader.GetByte(116);
						tmpByteB = reader.GetByte(117);
					}
					mWebsiteButtonHoverBackgroundColor = System.Drawing.Color.FromArgb(tmpByteR, tmpByteG, tmpByteB);


					if (reader.IsDBNull(118))
					{
						tmpByteR = 0;
						tmpByteG = 0;
						tmpByteB = 0;
					}
					else
					{
						tmpByteR = reader.GetByte(118);
						tmpByteG = reader.GetByte(119);
						tmpByteB = reader.GetByte(120);
					}
					mWebsiteButtonHoverFontColor = System.Drawing.Color.FromArgb(tmpByteR, tmpByteG, tmpByteB);

                    // A NULL integrator column yields 2.
                    mIntegratorID = (reader.IsDBNull(121) ? 2 : reader.GetInt32(121));
                    // These text columns are read through SdlDB.SQLGetString instead of the inline
                    // IsDBNull pattern used above.
                    mCRSLITECurrencySymbol = SdlDB.SQLGetString(reader, 122);
                    mDefaultCountry = SdlDB.SQLGetString(reader, 123);
                    mConfirmationDepositPercentage = (reader.IsDBNull(124) ? 0 : reader.GetFloat(124));
                    mLevy1Name = SdlDB.SQLGetString(reader, 125);
                    mLevy2Name = SdlDB.SQLGetString(reader, 126);
                    mLevy1Percentage = (reader.IsDBNull(127) ? 0 : reader.GetFloat(127));
                    mLevy2Percentage = (reader.IsDBNull(128) ? 0 : reader.GetFloat(128));
                    mLevy1AccomOnly = (reader.IsDBNull(129) ? false : reader.GetBoolean(129));
                    mLevy2AccomOnly = (reader.IsDBNull(130) ? false : reader.GetBoolean(130));
                    // Rate types go through Convert.ToInt32 on the raw value, so the column may be
                    // any numeric SQL type; NULL gives 1, matching initNew.
                    mLevy1RateType  = (reader.IsDBNull(131) ? 1 : Convert.ToInt32(reader.GetValue(131)));
                    mLevy2RateType  = (reader.IsDBNull(132) ? 1 : Convert.ToInt32(reader.GetValue(132)));
                    mTaxName = SdlDB.SQLGetString(reader, 133);
                    mAllowInvoiceCancel = (reader.IsDBNull(134) ? false : reader.GetBoolean(134));
                    mInvoiceSummaryDisplayed = (reader.IsDBNull(135) ? false : reader.GetBoolean(135));
                    mCompanyRegNo = SdlDB.SQLGetString(reader, 136);
                    mVATRegNo = SdlDB.SQLGetString(reader, 137);
                    mApplyLevy1OnPackageExtras = (reader.IsDBNull(138) ? false : reader.GetBoolean(138));
                    mApplyLevy2OnPackageExtras = (reader.IsDBNull(139) ? false : reader.GetBoolean(139));
                    // Header texts fall back to "Tax Invoice", "Invoice" and "Levy", the same
                    // defaults initNew sets.
                    mInvoiceHeader = (reader.IsDBNull(140) ? "Tax Invoice" : reader.GetString(140));
                    mProFormaHeader = (reader.IsDBNull(141) ? "Invoice" : reader.GetString(141));
                    mLevyHeading = (reader.IsDBNull(142) ? "Levy" : reader.GetString(142));
                    mInvoiceMessage = SdlDB.SQLGetString(reader, 143);
                    mProFormaMessage = SdlDB.SQLGetString(reader, 144);
                    mBankName = SdlDB.SQLGetString(reader, 145);
                    mBankBranchName = SdlDB.SQLGetString(reader, 146);
                    mBankBranchCode = SdlDB.SQLGetString(reader, 147);
                    mBankAccountHolder = SdlDB.SQLGetString(reader, 148);
                    mBankAccountNumber = SdlDB.SQLGetString(reader, 149);
                    mBankSwiftCode = SdlDB.SQLGetString(reader, 150);
                    mInvoiceBanking = (reader.IsDBNull(151) ? false : reader.GetBoolean(151));
                    mProFormaBanking = (reader.IsDBNull(152) ? false : reader.GetBoolean(152));
                    mInvoiceCancel = (reader.IsDBNull(153) ? false : reader.GetBoolean(153));
                    mProFormaCancel = (reader.IsDBNull(154) ? false : reader.GetBoolean(154));
                    // Read through SQLGetId like other IDs; UpdateDefaultRatenameID and
                    // GetDefaultRatenameID use the same column.
                    mDefaultRateNameID = SdlDB.SQLGetId(reader, 155);
                    mBookingComHotelCode = (reader.IsDBNull(156) ? "" : reader.GetString(156));
                    mBookingComPassword = (reader.IsDBNull(157) ? "" : reader.GetString(157));
                    mBookingComUserName = (reader.IsDBNull(158) ? "" : reader.GetString(158));
					// The day count is read through SQLGetId, and a NULL creation-date switch
					// counts as true.
					mDepositDueDays = SdlDB.SQLGetId(reader, 159);
					mDepositDueFromDateCreated = (reader.IsDBNull(160) ? true : reader.GetBoolean(160));
					mEnforceCC = reader.GetBoolean(161);
					mReservationText1 = (reader.IsDBNull(162) ? "" : reader.GetString(162));
					mReservationText2 = (reader.IsDBNull(163) ? "" : reader.GetString(163));
					mReservationText3 = (reader.IsDBNull(164) ? "" : reader.GetString(164));
					mReservationText4 = (reader.IsDBNull(165) ? "" : reader.GetString(165));
                }

                // The reader is closed before the connection on the success path.
                reader.Close();
                conn.Close();
            }
            catch (Exception ex)
            {
                // Any failure, including a type mismatch or an image that cannot be decoded,
                // closes the connection and rethrows with the venue ID in the message. Fields
                // assigned before the failure keep their new values.
                conn.Close();
                throw new Exception("SdlVenue : Error in Venues table, could not load Venue (" + venueID.ToString() + ")'s details...", ex);
            }

			// True only when the row was found and every column was read without error.
			return blnRetVal;
        }

        ///<summary>Save Venue's details</summary>
        public bool save( SqlConnection conn )
        {
            // Writes the venue's fields to SdVenues, except images, integration credentials and
            // room types. With a positive ID it checks whether the row exists to choose INSERT or
            // UPDATE, binds one named parameter per field, and returns true when at least one row
            // was affected. After a successful write it creates a venue admin user if none exists.
            // The caller's connection must be closed on entry and is closed again here.
            bool isOk = false;
            // A non-positive ID is rejected before any database work and returns false.
            if (mVenueID <= 0)
                return false;

            try
            {	
                string query;

                // SdlDB.countRows on the same connection picks the statement. The INSERT names
                // VenueID explicitly, so the row takes the ID already set on the object. The
                // UPDATE writes fewer columns: it leaves out the website colours and Font, which
                // UpdateWebsiteColours writes for an existing row.
                if (SdlDB.countRows("SdVenues", "WHERE VenueID="+mVenueID, conn) <= 0)
                {
                    // Insert new record
                    query = "INSERT INTO SdVenues (" +
                        /*  1  */ "Rooms," +
                        /*  2  */ "Name," +
                        /*  3  */ "Groupname1," +
                        /*  4  */ "Groupname2," +
                        /*  5  */ "Groupname3," +
                        /*  6  */ "Website," +
                        /*  7  */ "PostalAddress," +
                        /*  8  */ "PostalProv," +
                        /*  9  */ "PostalCode," +
                        /* 10  */ "PostalCity," +
                        /* 11  */ "PostalCountryID," +
                        /* 12  */ "PhysicalAddress," +
                        /* 13  */ "PhysicalProv," +
                        /* 14  */ "PhysicalCode," +
                        /* 15  */ "PhysicalCity," +
                        /* 16  */ "PhysicalCountryID," +
                        /* 17  */ "AdminLastname," +
                        /* 18  */ "AdminFirstname," +
                        /* 19  */ "AdminCell," +
                        /* 20  */ "AdminTell," +
                        /* 21  */ "AdminFax," +
                        /* 22  */ "AdminEmail," +
                        /* 23  */ "TechicalLastname," +
                        /* 24  */ "TechicalFirstname," +
                        /* 25  */ "TechicalCell," +
                        /* 26  */ "TechicalTell," +
                        /* 27  */ "TechicalFax," +
                        /* 28  */ "TechicalEmail," +
                        /* 29  */ "CommPerc," +
                        /* 30  */ "CommAmount," +
                        /* 31  */ "CommMontlyAmount," +
                        /* 32  */ "CommCurrency," +
                        /* 33  */ "CommAuthorised," +
                        /* 34  */ "MaxGuests," +
                        /* 35  */ "Location," +
                        /* 36  */ "VenueType," +
                        /* 37  */ "SinglesFrom," +
                        /* 38  */ "DormsFrom," +
                        /* 39  */ "SharingFrom," +
                        /* 40  */ "ChildPolicy," +
                        /* 41  */ "StarGrading," +
                        /* 42  */ "WebDescriptionShort," +
                        /* 43  */ "WebDescription," +
                        /* 44  */ "Attractions," +
                        /* 45  */ "EventsActivities," +
                        /* 46  */ "FacilitiesProvided," +
                        /* 47  */ "LanguagesSpoken," +
                        /* 48  */ "TimeArrive," +
                        /* 49  */ "TimeDepart," +
                        /* 50  */ "Latitude," +
                        /* 51  */ "Longitude," +
                        /* 52  */ "Directions," +
                        /* 53  */ "WebCancellationPolicy," +
                        /* 54  */ "DistFromAirport," +
                        /* 55  */ "AirportName," +
                        /* 56  */ "ExtWebsites," +
						/* 57  */ "WebsiteBackgroundColorR," +
						/* 58  */ "WebsiteBackgroundColorG," +
						/* 59  */ "WebsiteBackgroundColorB," +
						/* 60  */ "WebsiteVenueNameColorR," +
						/* 61  */ "WebsiteVenueNameColorG," +
						/* 62  */ "WebsiteVenueNameColorB," +
						/* 63  */ "WebsitePanelColorR," +
						/* 64  */ "WebsitePanelColorG," +
						/* 65  */ "WebsitePanelColorB," +
						/* 66  */ "WebsitePanelFontColorR," +
						/* 67  */ "WebsitePanelFontColorG," +
						/* 68  */ "WebsitePanelFontColorB," +
						/* 69  */ "WebsiteGridHeaderColorR," +
						/* 70  */ "WebsiteGridHeaderColorG," +
						/* 71  */ "WebsiteGridHeaderColorB," +
						/* 72  */ "WebsiteGridHeaderFontColorR," +
						/* 73  */ "WebsiteGridHeaderFontColorG," +
						/* 74  */ "WebsiteGridHeaderFontColorB," +
                        /* 75  */ "Child1Label," +
                        /* 76  */ "Child2Label," +
                        /* 77  */ "Child3Label," +
                        /* 78  */ "Font," +
                        /* 79  */ "EnforceBusinessSource," +
                        /* 80  */ "EnforceModeOfTravel," +
                        /* 81  */ "ShowNumAvailRooms," +
                        /* 82  */ "UseTax," +
                        /* 83  */ "TaxPercentage," +
                        /* 84  */ "LabelContactText1," +
                        /* 85  */ "LabelContactText2," +
                        /* 86  */ "ShowExtraAvailability," +
                        /* 87  */ "WebsiteButtonBackgroundColorR," +
                        /* 88  */ "WebsiteButtonBackgroundColorG," +
                        /* 89  */ "WebsiteButtonBackgroundColorB," +
                        /* 90  */ "WebsiteButtonFontColorR," +
                        /* 91  */ "WebsiteButtonFontColorG," +
                        /* 92  */ "WebsiteButtonFontColorB," +
                        /* 93  */ "WebsiteButtonHoverBackgroundColorR," +
                        /* 94  */ "WebsiteButtonHoverBackgroundColorG," +
                        /* 95  */ "WebsiteButtonHoverBackgroundColorB," +
                        /* 96  */ "WebsiteButtonHoverFontColorR," +
                        /* 97  */ "WebsiteButtonHoverFontColorG," +
                        /* 98  */ "WebsiteButtonHoverFontColorB," +
                        /* 99  */ "IntegratorID," +
                        /* 100 */ "CurrencySymbol," +
                        /* 101 */ "DefaultCountry," +
                        /* 102 */ "ConfirmationDepositPercentage," +
                        /* 103 */ "Levy1Name," +
                        /* 104 */ "Levy2Name," +
                        /* 105 */ "Levy1Percentage," +
                        /* 106 */ "Levy2Percentage," +
                        /* 107 */ "Levy1AccomOnly," +
                        /* 108 */ "Levy2AccomOnly," +
                        /* 109 */ "Levy1RateType," +
                        /* 110 */ "Levy2RateType," +
                        /* 111 */ "TaxName," +
                        /* 112 */ "AllowInvoiceCancel," +
                        /* 113 */ "InvoiceSummaryDisplayed," +
                        /* 114 */ "CompanyRegNo," +
                        /* 115 */ "VATRegNo," +
                        /* 116 */ "ApplyLevy1OnPackageExtras," +
                        /* 117 */ "ApplyLevy2OnPackageExtras," +
                        /* 118 */ "InvoiceHeader," +
                        /* 119 */ "ProFormaHeader," +
                        /* 120 */ "LevyHeading," +
                        /* 121 */ "InvoiceMessage," +
                        /* 122 */ "ProFormaMessage," +
                        /* 123 */ "BankName," +
                        /* 124 */ "BankBranchName," +
                        /* 125 */ "BankBranchCode," +
                        /* 126 */ "BankAccountHolder," +
                        /* 127 */ "BankAccountNumber," +
                        /* 128 */ "BankSwiftCode," +
                        /* 129 */ "InvoiceBanking," +
                        /* 130 */ "ProFormaBanking," +
                        /* 131 */ "InvoiceCancel," +
                        /* 132 */ "ProFormaCancel," +
						/* 133 */ "DefaultRateNameID," +
						/* 134 */ "DepositDueDays," +
						/* 135 */ "DepositDueFromDateCreated," +
						/* 136 */ "VenueID," +
						/* 137 */ "EnforceCC," +
						/* 138 */ "ReservationText1," +
						/* 139 */ "ReservationText2," +
						/* 140 */ "ReservationText3," +
						/* 141 */ "ReservationText4" +
                        ") VALUES (" +
                        /*  1  */ "@Rooms," +
                        /*  2  */ "@Name," +
                        /*  3  */ "@Groupname1," +
                        /*  4  */ "@Groupname2," +
                        /*  5  */ "@Groupname3," +
                        /*  6  */ "@Website," +
                        /*  7  */ "@PostalAddress," +
                        /*  8  */ "@PostalProv," +
                        /*  9  */ "@PostalCode," +
                        /* 10  */ "@PostalCity," +
                        /* 11  */ "@PostalCountryID," +
                        /* 12  */ "@PhysicalAddress," +
                        /* 13  */ "@PhysicalProv," +
                        /* 14  */ "@PhysicalCode," +
                        /* 15  */ "@PhysicalCity," +
                        /* 16  */ "@PhysicalCountryID," +
                        /* 17  */ "@AdminLastname," +
                        /* 18  */ "@AdminFirstname," +
                        /* 19  */ "@AdminCell," +
                        /* 20  */ "@AdminTell," +
                        /* 21  */ "@AdminFax," +
                        /* 22  */ "@AdminEmail," +
                        /* 23  */ "@TechicalLastname," +
                        /* 24  */ "@TechicalFirstname," +
                        /* 25  */ "@TechicalCell," +
                        /* 26  */ "@TechicalTell," +
                        /* 27  */ "@TechicalFax," +
                        /* 28  */ "@TechicalEmail," +
                        /* 29  */ "@CommPerc," +
                        /* 30  */ "@CommAmount," +
                        /* 31  */ "@CommMontlyAmount," +
                        /* 32  */ "@CommCurrency," +
                        /* 33  */ "@CommAuthorised," +
                        /* 34  */ "@MaxGuests," +
                        /* 35  */ "@Location," +
                        /* 36  */ "@VenueType," +
                        /* 37  */ "@SinglesFrom," +
                        /* 38  */ "@DormsFrom," +
                        /* 39  */ "@SharingFrom," +
                        /* 40  */ "@ChildPolicy," +
                        /* 41  */ "@StarGrading," +
                        /* 42  */ "@WebDescriptionShort," +
                        /* 43  */ "@WebDescription," +
                        /* 44  */ "@Attractions," +
                        /* 45  */ "@EventsActivities," +
                        /* 46  */ "@FacilitiesProvided," +
                        /* 47  */ "@LanguagesSpoken," +
                        /* 48  */ "@TimeArrive," +
                        /* 49  */ "@TimeDepart," +
                        /* 50  */ "@Latitude," +
                        /* 51  */ "@Longitude," +
                        /* 52  */ "@Directions," +
                        /* 53  */ "@WebCancellationPolicy," +
                        /* 54  */ "@DistFromAirport," +
                        /* 55  */ "@AirportName," +
                        /* 56  */ "@ExtWebsites," +
						/* 57  */ "@WebsiteBackgroundColorR," +
						/* 58  */ "@WebsiteBackgroundColorG," +
						/* 59  */ "@WebsiteBackgroundColorB," +
						/* 60  */ "@WebsiteVenueNameColorR," +
						/* 61  */ "@WebsiteVenueNameColorG," +
						/* 62  */ "@WebsiteVenueNameColorB," +
						/* 63  */ "@WebsitePanelColorR," +
						/* 64  */ "@WebsitePanelColorG," +
						/* 65  */ "@WebsitePanelColorB," +
						/* 66  */ "@WebsitePanelFontColorR," +
						/* 67  */ "@WebsitePanelFontColorG," +
						/* 68  */ "@WebsitePanelFontColorB," +
						/* 69  */ "@WebsiteGridHeaderColorR," +
						/* 70  */ "@WebsiteGridHeaderColorG," +
						/* 71  */ "@WebsiteGridHeaderColorB," +
						/* 72  */ "@WebsiteGridHeaderFontColorR," +
						/* 73  */ "@WebsiteGridHeaderFontColorG," +
						/* 74  */ "@WebsiteGridHeaderFontColorB," +
                        /* 75  */ "@Child1Label," +
                        /* 76  */ "@Child2Label," +
                        /* 77  */ "@Child3Label," +
                        /* 78  */ "@Font," +
                        /* 79  */ "@EnforceBusinessSource," +
                        /* 80  */ "@EnforceModeOfTravel," +
                        /* 81  */ "@ShowNumAvailRooms," +
                        /* 82  */ "@UseTax," +
                        /* 83  */ "@TaxPercentage," +
                        /* 84  */ "@LabelContactText1," +
                        /* 85  */ "@LabelContactText2," +
                        /* 86  */ "@ShowExtraAvailability," +
                        /* 87  */ "@WebsiteButtonBackgroundColorR," +
                        /* 88  */ "@WebsiteButtonBackgroundColorG," +
                        /* 89  */ "@WebsiteButtonBackgroundColorB," +
                        /* 90  */ "@WebsiteButtonFontColorR," +
                        /* 91  */ "@WebsiteButtonFontColorG," +
                        /* 92  */ "@WebsiteButtonFontColorB," +
                        /* 93  */ "@WebsiteButtonHoverBackgroundColorR," +
                        /* 94  */ "@WebsiteButtonHoverBackgroundColorG," +
                        /* 95  */ "@WebsiteButtonHoverBackgroundColorB," +
                        /* 96  */ "@WebsiteButtonHoverFontColorR," +
                        /* 97  */ "@WebsiteButtonHoverFontColorG," +
                        /* 98  */ "@WebsiteButtonHoverFontColorB," +
                        /* 99  */ "@IntegratorID," +
                        /* 100 */ "@CurrencySymbol," +
                        /* 101 */ "@DefaultCountry," +
                        /* 102 */ "@ConfirmationDepositPercentage," +
                        /* 103 */ "@Levy1Name," +
                        /* 104 */ "@Levy2Name," +
                        /* 105 */ "@Levy1Percentage," +
                        /* 106 */ "@Levy2Percentage," +
                        /* 107 */ "@Levy1AccomOnly," +
                        /* 108 */ "@Levy2AccomOnly," +
                        /* 109 */ "@Levy1RateType," +
                        /* 110 */ "@Levy2RateType," +
                        /* 111 */ "@TaxName," +
                        /* 112 */ "@AllowInvoiceCancel," +
                        /* 113 */ "@InvoiceSummaryDisplayed," +
                        /* 114 */ "@CompanyRegNo," +
                        /* 115 */ "@VATRegNo," +
                        /* 116 */ "@ApplyLevy1OnPackageExtras," +
                        /* 117 */ "@ApplyLevy2OnPackageExtras," +
                        /* 118 */ "@InvoiceHeader," +
                        /* 119 */ "@ProFormaHeader," +
                        /* 120 */ "@LevyHeading," +
                        /* 121 */ "@InvoiceMessage," +
                        /* 122 */ "@ProFormaMessage," +
                        /* 123 */ "@BankName," +
                        /* 124 */ "@BankBranchName," +
                        /* 125 */ "@BankBranchCode," +
                        /* 126 */ "@BankAccountHolder," +
                        /* 127 */ "@BankAccountNumber," +
                        /* 128 */ "@BankSwiftCode," +
                        /* 129 */ "@InvoiceBanking," +
                        /* 130 */ "@ProFormaBanking," +
                        /* 131 */ "@InvoiceCancel," +
						/* 132 */ "@ProFormaCancel," +
						/* 133 */ "@DefaultRateNameID," +
						/* 134 */ "@DepositDueDays," +
						/* 135 */ "@DepositDueFromDateCreated," +
						/* 136 */ "@VenueID," +
						/* 137 */ "@EnforceCC," +
						/* 138 */ "@ReservationText1," +
						/* 139 */ "@ReservationText2," +
						/* 140 */ "@ReservationText3," +
						/* 141 */ "@ReservationText4" +
                        ")";
                }
                else
                {
                    // Modify existing record
                    query = "UPDATE SdVenues SET " +
                        /*  1  */ "Rooms=@Rooms," +
                        /*  2  */ "Name=@Name," +
                        /*  3  */ "Groupname1=@Groupname1," +
                        /*  4  */ "Groupname2=@Groupname2," +
                        /*  5  */ "Groupname3=@Groupname3," +
                        /*  6  */ "Website=@Website," +
                        /*  7  */ "PostalAddress=@PostalAddress," +
                        /*  8  */ "PostalProv=@PostalProv," +
                        /*  9  */ "PostalCode=@PostalCode," +
                        /* 10  */ "PostalCity=@PostalCity," +
                        /* 11  */ "PostalCountryID=@PostalCountryID," +
                        /* 12  */ "PhysicalAddress=@PhysicalAddress," +
                        /* 13  */ "PhysicalProv=@PhysicalProv," +
                        /* 14  */ "PhysicalCode=@PhysicalCode," +
                        /* 15  */ "PhysicalCity=@PhysicalCity," +
                        /* 16  */ "PhysicalCountryID=@PhysicalCountryID," +
                        /* 17  */ "AdminLastname=@AdminLastname," +
                        /* 18  */ "AdminFirstname=@AdminFirstname," +
                        /* 19  */ "AdminCell=@AdminCell," +
                        /* 20  */ "AdminTell=@AdminTell," +
                        /* 21  */ "AdminFax=@AdminFax," +
                        /* 22  */ "AdminEmail=@AdminEmail," +
                        /* 23  */ "TechicalLastname=@TechicalLastname," +
                        /* 24  */ "TechicalFirstname=@TechicalFirstname," +
                        /* 25  */ "TechicalCell=@TechicalCell," +
                        /* 26  */ "TechicalTell=@TechicalTell," +
                        /* 27  */ "TechicalFax=@TechicalFax," +
                        /* 28  */ "TechicalEmail=@TechicalEmail," +
                        /* 29  */ "CommPerc=@CommPerc," +
                        /* 30  */ "CommAmount=@CommAmount," +
                        /* 31  */ "CommMontlyAmount=@CommMontlyAmount," +
                        /* 32  */ "CommCurrency=@CommCurrency," +
                        /* 33  */ "CommAuthorised=@CommAuthorised," +
                        /* 34  */ "MaxGuests=@MaxGuests," +
                        /* 35  */ "Location=@Location," +
                        /* 36  */ "VenueType=@VenueType," +
                        /* 37  */ "SinglesFrom=@SinglesFrom," +
                        /* 38  */ "DormsFrom=@DormsFrom," +
                        /* 39  */ "SharingFrom=@SharingFrom," +
                        /* 40  */ "ChildPolicy=@ChildPolicy," +
                        /* 41  */ "StarGrading=@StarGrading," +
                        /* 42  */ "WebDescriptionShort=@WebDescriptionShort," +
                        /* 43  */ "WebDescription=@WebDescription," +
                        /* 44  */ "Attractions=@Attractions," +
                        /* 45  */ "EventsActivities=@EventsActivities," +
                        /* 46  */ "FacilitiesProvided=@FacilitiesProvided," +
                        /* 47  */ "LanguagesSpoken=@LanguagesSpoken," +
                        /* 48  */ "TimeArrive=@TimeArrive," +
                        /* 49  */ "TimeDepart=@TimeDepart," +
                        /* 50  */ "Latitude=@Latitude," +
                        /* 51  */ "Longitude=@Longitude," +
                        /* 52  */ "Directions=@Directions," +
                        /* 53  */ "WebCancellationPolicy=@WebCancellationPolicy," +
                        /* 54  */ "DistFromAirport=@DistFromAirport," +
                        /* 55  */ "AirportName=@AirportName," +
                        /* 56  */ "ExtWebsites=@ExtWebsites," +
                        /* 57  */ "Child1Label=@Child1Label," +
                        /* 58  */ "Child2Label=@Child2Label," +
                        /* 59  */ "Child3Label=@Child3Label," +
						/* 60  */ "EnforceBusinessSource=@EnforceBusinessSource," +
                        /* 61  */ "EnforceModeOfTravel=@EnforceModeOfTravel," +
                        /* 62  */ "ShowNumAvailRooms=@ShowNumAvailRooms," +
                        /* 63  */ "UseTax=@UseTax," +
                        /* 64  */ "TaxPercentage=@TaxPercentage," +
                        /* 65  */ "LabelContactText1=@LabelContactText1," +
                        /* 66  */ "LabelContactText2=@LabelContactText2," +
                        /* 67  */ "ShowExtraAvailability=@ShowExtraAvailability," +
                        /* 68  */ "IntegratorID=@IntegratorID," +
                        /* 69  */ "CurrencySymbol=@CurrencySymbol," +
                        /* 70  */ "DefaultCountry=@DefaultCountry," +
                        /* 71  */ "ConfirmationDepositPercentage=@ConfirmationDepositPercentage," +
                        /* 72  */ "Levy1Name=@Levy1Name," +
                        /* 73  */ "Levy2Name=@Levy2Name," +
                        /* 74  */ "Levy1Percentage=@Levy1Percentage," +
                        /* 75  */ "Levy2Percentage=@Levy2Percentage," +
                        /* 76  */ "Levy1AccomOnly=@Levy1AccomOnly," +
                        /* 77  */ "Levy2AccomOnly=@Levy2AccomOnly," +
                        /* 78  */ "Levy1RateType=@Levy1RateType," +
                        /* 79  */ "Levy2RateType=@Levy2RateType," +
                        /* 80  */ "TaxName=@TaxName," +
                        /* 81  */ "AllowInvoiceCancel=@AllowInvoiceCancel," +
                        /* 82  */ "InvoiceSummaryDisplayed=@InvoiceSummaryDisplayed," +
                        /* 83  */ "CompanyRegNo=@CompanyRegNo," +
                        /* 84  */ "VATRegNo=@VATRegNo," +
                        /* 85  */ "ApplyLevy1OnPackageExtras=@ApplyLevy1OnPackageExtras," +
                        /* 86  */ "ApplyLevy2OnPackageExtras=@ApplyLevy2OnPackageExtras," +
                        /* 87  */ "InvoiceHeader=@InvoiceHeader," +
                        /* 88  */ "ProFormaHeader=@ProFormaHeader," +
                        /* 89  */ "LevyHeading=@LevyHeading," +
                        /* 90  */ "InvoiceMessage=@InvoiceMessage," +
                        /* 91  */ "ProFormaMessage=@ProFormaMessage," +
                        /* 92  */ "BankName=@BankName," +
                        /* 93  */ "BankBranchName=@BankBranchName," +
                        /* 94  */ "BankBranchCode=@BankBranchCode," +
                        /* 95  */ "BankAccountHolder=@BankAccountHolder," +
                        /* 96  */ "BankAccountNumber=@BankAccountNumber," +
                        /* 97  */ "BankSwiftCode=@BankSwiftCode," +
                        /* 98  */ "InvoiceBanking=@InvoiceBanking," +
                        /* 99  */ "ProFormaBanking=@ProFormaBanking," +
                        /* 100  */ "InvoiceCancel=@InvoiceCancel," +
						/* 101  */ "ProFormaCancel=@ProFormaCancel," +
						/* 102  */ "DefaultRateNameID=@DefaultRateNameID," +
						/* 103  */ "DepositDueDays=@DepositDueDays," +
						/* 104  */ "DepositDueFromDateCreated=@DepositDueFromDateCreated," +
						/* 105  */ "EnforceCC=@EnforceCC," +
						/* 106  */ "ReservationText1=@ReservationText1," +
						/* 107  */ "ReservationText2=@ReservationText2," +
						/* 108  */ "ReservationText3=@ReservationText3," +
						/* 109  */ "ReservationText4=@ReservationText4 " +
                        "WHERE VenueID=@VenueID";
                }

                // The field is normalised again before binding, by the same rule as the property,
                // and keeps the prefixed value afterwards.
                if (mWebsite != null)
                    if (!mWebsite.Contains("http://") && !mWebsite.Contains("https://"))
                        mWebsite = "http://" + mWebsite;

                // Opened only after the statement text is chosen, on the connection the caller
                // passed in.
                conn.Open();

                SqlCommand cmd = new SqlCommand(query, conn);
                // Common fields
                cmd.Parameters.Add( "@Rooms"              , System.Data.SqlDbType.Int).Value     = SdlDB.SQLSetIdParm(mRooms) ;
                // Name is bound with the flag false while most text fields pass true; LevyHeading
                // is the other one using false. SdlDB.setStringPar decides what the flag changes.
                cmd.Parameters.Add( "@Name"               , System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar( mName, false );
                cmd.Parameters.Add( "@Groupname1"         , System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar( mGroupname1, true );
                cmd.Parameters.Add( "@Groupname2"         , System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar( mGroupname2, true );
                cmd.Parameters.Add( "@Groupname3"         , System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar( mGroupname3, true );
                cmd.Parameters.Add( "@Website"            , System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar( mWebsite, true );
                cmd.Parameters.Add( "@PostalAddress"      , System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar( mPostalAddress, true );
                cmd.Parameters.Add( "@PostalProv"        , System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar( mPostalProv, true );
                cmd.Parameters.Add( "@PostalCode"        , System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar( mPostalCode, true );
                cmd.Parameters.Add( "@PostalCity"         , System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar( mPostalCity, true );
                cmd.Parameters.Add( "@PostalCountryID"    , System.Data.SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mPostalCountryID) ;
                cmd.Parameters.Add( "@PhysicalAddress"    , System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar( mPhysicalAddress, true );
                cmd.Parameters.Add( "@PhysicalProv"      , System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar( mPhysicalProv, true );
                cmd.Parameters.Add( "@PhysicalCode"      , System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar( mPhysicalCode, true );
                cmd.Parameters.Add( "@PhysicalCity"       , System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar( mPhysicalCity, true );
                cmd.Parameters.Add( "@PhysicalCountryID"  , System.Data.SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mPhysicalCountryID) ;
                cmd.Parameters.Add( "@AdminLastname"      , System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar( mAdminLastname, true );
                cmd.Parameters.Add( "@AdminFirstname"     , System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar( mAdminFirstname, true );
                cmd.Parameters.Add( "@AdminCell"          , System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar( mAdminCell, true );
                cmd.Parameters.Add( "@AdminTell"          , System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar( mAdminTell, true );
                cmd.Parameters.Add( "@AdminFax"           , System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar( mAdminFax, true );
                cmd.Parameters.Add( "@AdminEmail"         , System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar( mAdminEmail, true );
                cmd.Parameters.Add( "@TechicalLastname"   , System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar( mTechicalLastname, true );
                cmd.Parameters.Add( "@TechicalFirstname"  , System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar( mTechicalFirstname, true );
                cmd.Parameters.Add( "@TechicalCell"       , System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar( mTechicalCell, true );
                cmd.Parameters.Add( "@TechicalTell"       , System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar( mTechicalTell, true );
                cmd.Parameters.Add( "@TechicalFax"        , System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar( mTechicalFax, true );
                cmd.Parameters.Add( "@TechicalEmail"      , System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar( mTechicalEmail, true );
                // Money and percentage values are bound directly, while ID-like values go through
                // SdlDB.SQLSetIdParm.
                cmd.Parameters.Add( "@CommPerc"           , System.Data.SqlDbType.Real).Value = mCommPerc;
                cmd.Parameters.Add( "@CommAmount"         , System.Data.SqlDbType.Decimal).Value = mCommAmount;
                cmd.Parameters.Add( "@CommMontlyAmount"   , System.Data.SqlDbType.Decimal).Value = mCommMontlyAmount;
                cmd.Parameters.Add( "@CommCurrency"       , System.Data.SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mCommCurrency) ;
                cmd.Parameters.Add( "@CommAuthorised"     , System.Data.SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mCommAuthorised) ;
                cmd.Parameters.Add( "@MaxGuests"          , System.Data.SqlDbType.Int).Value     = mMaxGuests ;
                // Convert ArrayList to a comma separated string
                tmpStr = "";
                // Joining the list: each item is appended with a comma, then the final comma is
                // dropped. Example: items "A" and "B" give "A,B," and then "A,B". An empty list
                // stays "", and so does a list holding the single empty item that load leaves for
                // an empty column.
                foreach (String tmpItem in mLocation)
                {
                    tmpStr += tmpItem + ",";
                } // foreach
                if (tmpStr.Length >= 1) tmpStr = tmpStr.Substring(0, (tmpStr.Length-1));
                cmd.Parameters.Add( "@Location"           , System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar( tmpStr, true );
                cmd.Parameters.Add( "@VenueType"          , System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar( mVenueType, true );
                cmd.Parameters.Add( "@SinglesFrom"        , System.Data.SqlDbType.Decimal).Value = mSinglesFrom;
                cmd.Parameters.Add( "@DormsFrom"          , System.Data.SqlDbType.Decimal).Value = mDormsFrom;
                cmd.Parameters.Add( "@SharingFrom"        , System.Data.SqlDbType.Decimal).Value = mSharingFrom;
                cmd.Parameters.Add( "@ChildPolicy"        , System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar( mChildPolicy, true );
                cmd.Parameters.Add( "@StarGrading"        , System.Data.SqlDbType.Int).Value     = mStarGrading ;
                cmd.Parameters.Add( "@WebDescriptionShort", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar( mWebDescriptionShort, true );
                // TermsAndConditions is stored in the WebDescription column, the same pairing load
                // reads.
                cmd.Parameters.Add( "@WebDescription"     , System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar( mTermsAndConditions, true );
                cmd.Parameters.Add( "@Attractions"        , System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar( mAttractions, true );
                cmd.Parameters.Add( "@EventsActivities"   , System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar( mEventsActivities, true );
                // Convert ArrayList to a comma separated string
                tmpStr = "";
                foreach (String tmpItem in mFacilitiesProvided)
                {
                    tmpStr += tmpItem + ",";
                } // foreach
                if (tmpStr.Length >= 1) tmpStr = tmpStr.Substring(0, (tmpStr.Length-1));
                cmd.Parameters.Add( "@FacilitiesProvided" , System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar( tmpStr, true );
                cmd.Parameters.Add( "@LanguagesSpoken"    , System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar( mLanguagesSpoken, true );
                cmd.Parameters.Add( "@TimeArrive"         , System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar( mTimeArrive, true );
                cmd.Parameters.Add( "@TimeDepart"         , System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar( mTimeDepart, true );
                cmd.Parameters.Add( "@Latitude"           , System.Data.SqlDbType.Float).Value   = mLatitude ;
                cmd.Parameters.Add( "@Longitude"          , System.Data.SqlDbType.Float).Value   = mLongitude ;
                cmd.Parameters.Add( "@Directions"         , System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar( mDirections, true );
                cmd.Parameters.Add( "@WebCancellationPolicy", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar( mWebCancellationPolicy, true );
                cmd.Parameters.Add( "@DistFromAirport"    , System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar( mDistFromAirport, true );
                cmd.Parameters.Add( "@AirportName"        , System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar( mAirportName, true );
                // Convert ArrayList to a comma separated string
                tmpStr = "";
                foreach (String tmpItem in mExtWebsites)
                {
                    tmpStr += tmpItem + ",";
                } // foreach
                if (tmpStr.Length >= 1) tmpStr = tmpStr.Substring(0, (tmpStr.Length-1));
                cmd.Parameters.Add( "@ExtWebsites"        , System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar( tmpStr, true );
				// Leaves the scratch field empty once the last list has been joined.
				tmpStr = "";

                // Each colour byte is passed as its decimal text into a SmallInt parameter, which
                // SqlClient converts to a number when sending. Example: a component of 200 is sent
                // as "200" and stored as 200. For an update these values are bound but the UPDATE
                // text does not use them.
                cmd.Parameters.Add( "@WebsiteBackgroundColorR", System.Data.SqlDbType.SmallInt).Value    = mWebsiteBackgroundColor.R.ToString();
                cmd.Parameters.Add( "@WebsiteBackgroundColorG", System.Data.SqlDbType.SmallInt).Value    = mWebsiteBackgroundColor.G.ToString();
                cmd.Parameters.Add( "@WebsiteBackgroundColorB", System.Data.SqlDbType.SmallInt).Value    = mWebsiteBackgroundColor.B.ToString();
                cmd.Parameters.Add( "@WebsiteVenueNameColorR", System.Data.SqlDbType.SmallInt).Value    = mWebsiteVenueNameColor.R.ToString();
                cmd.Parameters.Add( "@WebsiteVenueNameColorG", System.Data.SqlDbType.SmallInt).Value    = mWebsiteVenueNameColor.G.ToString();
                cmd.Parameters.Add( "@WebsiteVenueNameColorB", System.Data.SqlDbType.SmallInt).Value    = mWebsiteVenueNameColor.B.ToString();
                cmd.Parameters.Add( "@WebsitePanelColorR", System.Data.SqlDbType.SmallInt).Value    = mWebsitePanelColor.R.ToString();
                cmd.Parameters.Add( "@WebsitePanelColorG", System.Data.SqlDbType.SmallInt).Value    = mWebsitePanelColor.G.ToString();
                cmd.Parameters.Add( "@WebsitePanelColorB", System.Data.SqlDbType.SmallInt).Value    = mWebsitePanelColor.B.ToString();
                cmd.Parameters.Add( "@WebsitePanelFontColorR", System.Data.SqlDbType.SmallInt).Value    = mWebsitePanelFontColor.R.ToString();
                cmd.Parameters.Add( "@WebsitePanelFontColorG", System.Data.SqlDbType.SmallInt).Value    = mWebsitePanelFontColor.G.ToString();
                cmd.Parameters.Add( "@WebsitePanelFontColorB", System.Data.SqlDbType.SmallInt).Value    = mWebsitePanelFontColor.B.ToString();
                cmd.Parameters.Add( "@WebsiteGridHeaderColorR", System.Data.SqlDbType.SmallInt).Value    = mWebsiteGridHeaderColor.R.ToString();
                cmd.Parameters.Add( "@WebsiteGridHeaderColorG", System.Data.SqlDbType.SmallInt).Value    = mWebsiteGridHeaderColor.G.ToString();
                cmd.Parameters.Add( "@WebsiteGridHeaderColorB", System.Data.SqlDbType.SmallInt).Value    = mWebsiteGridHeaderColor.B.ToString();
                cmd.Parameters.Add( "@WebsiteGridHeaderFontColorR", System.Data.SqlDbType.SmallInt).Value    = mWebsiteGridHeaderFontColor.R.ToString();
                cmd.Parameters.Add( "@WebsiteGridHeaderFontColorG", System.Data.SqlDbType.SmallInt).Value    = mWebsiteGridHeaderFontColor.G.ToString();
                cmd.Parameters.Add( "@WebsiteGridHeaderFontColorB", System.Data.SqlDbType.SmallInt).Value    = mWebsiteGridHeaderFontColor.B.ToString();
                // A child label equal to its placeholder name, ignoring case and outer spaces, is
                // cleared before saving, and the field itself changes. Example: " child1 " becomes
                // "", while "Child 1" is kept because of the inner space.
                if(!string.IsNullOrEmpty(mChild1Text) && mChild1Text.ToUpper().Trim() == "CHILD1") mChild1Text = "";
                if(!string.IsNullOrEmpty(mChild2Text) && mChild2Text.ToUpper().Trim() == "CHILD2") mChild2Text = "";
                if(!string.IsNullOrEmpty(mChild3Text) && mChild3Text.ToUpper().Trim() == "CHILD3") mChild3Text = "";
                cmd.Parameters.Add("@Child1Label", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar(mChild1Text, true);
                cmd.Parameters.Add("@Child2Label", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar(mChild2Text, true);
                cmd.Parameters.Add("@Child3Label", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar(mChild3Text, true);
                cmd.Parameters.Add("@Font", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar(mFont, true);
				// Boolean switches are bound as bits from the fields, so they are written as true
				// or false and never as NULL.
				cmd.Parameters.Add("@EnforceBusinessSource", System.Data.SqlDbType.Bit).Value = mEnforceBusinessSource;
				cmd.Parameters.Add("@EnforceModeOfTravel", System.Data.SqlDbType.Bit).Value = mEnforceModeOfTravel;
				cmd.Parameters.Add("@EnforceCC", System.Data.SqlDbType.Bit).Value = mEnforceCC;
				cmd.Parameters.Add("@ShowNumAvailRooms", System.Data.SqlDbType.Bit).Value = mShowNumAvailRooms;
                cmd.Parameters.Add("@UseTax", System.Data.SqlDbType.Bit).Value = mUseTax;
                cmd.Parameters.Add("@TaxPercentage", SqlDbType.Real).Value = mTaxPercentage;
                cmd.Parameters.Add("@LabelContactText1", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar(mContactText1Label, true);
                cmd.Parameters.Add("@LabelContactText2", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar(mContactText2Label, true);
                cmd.Parameters.Add("@ShowExtraAvailability", System.Data.SqlDbType.Bit).Value = mShowExtraAvailability;
                cmd.Parameters.Add("@WebsiteButtonBackgroundColorR", SqlDbType.SmallInt).Value = mWebsiteButtonBackgroundColor.R.ToString();
                cmd.Parameters.Add("@WebsiteButtonBackgroundColorG", SqlDbType.SmallInt).Value = mWebsiteButtonBackgroundColor.G.ToString();
                cmd.Parameters.Add("@WebsiteButtonBackgroundColorB", SqlDbType.SmallInt).Value = mWebsiteButtonBackgroundColor.B.ToString();
                cmd.Parameters.Add("@WebsiteButtonFontColorR", SqlDbType.SmallInt).Value = mWebsiteButtonFontColor.R.ToString();
                cmd.Parameters.Add("@WebsiteButtonFontColorG", SqlDbType.SmallInt).Value = mWebsiteButtonFontColor.G.ToString();
                cmd.Parameters.Add("@WebsiteButtonFontColorB", SqlDbType.SmallInt).Value = mWebsiteButtonFontColor.B.ToString();
                cmd.Parameters.Add("@WebsiteButtonHoverBackgroundColorR", SqlDbType.SmallInt).Value = mWebsiteButtonHoverBackgroundColor.R.ToString();
                cmd.Parameters.Add("@WebsiteButtonHoverBackgroundColorG", SqlDbType.SmallInt).Value = mWebsiteButtonHoverBackgroundColor.G.ToString();
                cmd.Parameters.Add("@WebsiteButtonHoverBackgroundColorB", SqlDbType.SmallInt).Value = mWebsiteButtonHoverBackgroundColor.B.ToString();
                cmd.Parameters.Add("@WebsiteButtonHoverFontColorR", SqlDbType.SmallInt).Value = mWebsiteButtonHoverFontColor.R.ToString();
                cmd.Parameters.Add("@WebsiteButtonHoverFontColorG", SqlDbType.SmallInt).Value = mWebsiteButtonHoverFontColor.G.ToString();
                cmd.Parameters.Add("@WebsiteButtonHoverFontColorB", SqlDbType.SmallInt).Value = mWebsiteButtonHoverFontColor.B.ToString();
                // IntegratorID goes through SQLSetIdParm like the other IDs.
                cmd.Parameters.Add("@IntegratorID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mIntegratorID);
                cmd.Parameters.Add("@CurrencySymbol", SqlDbType.VarChar).Value = SdlDB.setStringPar(mCRSLITECurrencySymbol, true);
                cmd.Parameters.Add("@DefaultCountry", SqlDbType.VarChar).Value = SdlDB.setStringPar(mDefaultCountry, true);
                cmd.Parameters.Add("@ConfirmationDepositPercentage", SqlDbType.Real).Value = mConfirmationDepositPercentage;
                cmd.Parameters.Add("@Levy1Name", SqlDbType.VarChar).Value = SdlDB.setStringPar(mLevy1Name, true);
                cmd.Parameters.Add("@Levy2Name", SqlDbType.VarChar).Value = SdlDB.setStringPar(mLevy2Name, true);
                cmd.Parameters.Add("@Levy1Percentage", SqlDbType.Real).Value = mLevy1Percentage;
                cmd.Parameters.Add("@Levy2Percentage", SqlDbType.Real).Value = mLevy2Percentage;
                cmd.Parameters.Add("@Levy1AccomOnly", SqlDbType.Bit).Value = mLevy1AccomOnly;
                cmd.Parameters.Add("@Levy2AccomOnly", SqlDbType.Bit).Value = mLevy2AccomOnly;
                cmd.Parameters.Add("@Levy1RateType", SqlDbType.Int).Value = mLevy1RateType;
                cmd.Parameters.Add("@Levy2RateType", SqlDbType.Int).Value = mLevy2RateType;
                cmd.Parameters.Add("@TaxName", SqlDbType.VarChar).Value = SdlDB.setStringPar(mTaxName, true);
                cmd.Parameters.Add("@AllowInvoiceCancel", SqlDbType.Bit).Value = mAllowInvoiceCancel;
                cmd.Parameters.Add("@InvoiceSummaryDisplayed", SqlDbType.Bit).Value = mInvoiceSummaryDisplayed;
                cmd.Parameters.Add("@CompanyRegNo", SqlDbType.VarChar).Value = SdlDB.setStringPar(mCompanyRegNo, true);
                cmd.Parameters.Add("@VATRegNo", SqlDbType.VarChar).Value = SdlDB.setStringPar(mVATRegNo, true);
                cmd.Parameters.Add("@ApplyLevy1OnPackageExtras", SqlDbType.Bit).Value = mApplyLevy1OnPackageExtras;
                cmd.Parameters.Add("@ApplyLevy2OnPackageExtras", SqlDbType.Bit).Value = mApplyLevy2OnPackageExtras;
                cmd.Parameters.Add("@InvoiceHeader", SqlDbType.VarChar).Value = SdlDB.setStringPar(mInvoiceHeader, true);
                cmd.Parameters.Add("@ProFormaHeader", SqlDbType.VarChar).Value = SdlDB.setStringPar(mProFormaHeader, true);
                cmd.Parameters.Add("@LevyHeading", SqlDbType.VarChar).Value = SdlDB.setStringPar(mLevyHeading, false);
                cmd.Parameters.Add("@InvoiceMessage", SqlDbType.VarChar).Value = SdlDB.setStringPar(mInvoiceMessage, true);
                cmd.Parameters.Add("@ProFormaMessage", SqlDbType.VarChar).Value = SdlDB.setStringPar(mProFormaMessage, true);
                cmd.Parameters.Add("@BankName", SqlDbType.VarChar).Value = SdlDB.setStringPar(mBankName, true);
                cmd.Parameters.Add("@BankBranchName", SqlDbType.VarChar).Value = SdlDB.setStringPar(mBankBranchName, true);
                cmd.Parameters.Add("@BankBranchCode", SqlDbType.VarChar).Value = SdlDB.setStringPar(mBankBranchCode, true);
                cmd.Parameters.Add("@BankAccountHolder", SqlDbType.VarChar).Value = SdlDB.setStringPar(mBankAccountHolder, true);
                cmd.Parameters.Add("@BankAccountNumber", SqlDbType.VarChar).Value = SdlDB.setStringPar(mBankAccountNumber, true);
                cmd.Parameters.Add("@BankSwiftCode", SqlDbType.VarChar).Value = SdlDB.setStringPar(mBankSwiftCode, true);
                cmd.Parameters.Add("@InvoiceBanking", SqlDbType.Bit).Value = mInvoiceBanking;
                cmd.Parameters.Add("@ProFormaBanking", SqlDbType.Bit).Value = mProFormaBanking;
                cmd.Parameters.Add("@InvoiceCancel", SqlDbType.Bit).Value = mInvoiceCancel;
                cmd.Parameters.Add("@ProFormaCancel", SqlDbType.Bit).Value = mProFormaCancel;
				// DepositDueDays is bound through SQLSetIdParm, the helper used for IDs, matching
				// how load reads it back through SQLGetId.
				cmd.Parameters.Add("@DefaultRateNameID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mDefaultRateNameID);
				cmd.Parameters.Add("@DepositDueDays", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mDepositDueDays);
				cmd.Parameters.Add("@DepositDueFromDateCreated", SqlDbType.Bit).Value = mDepositDueFromDateCreated;
				cmd.Parameters.Add("@ReservationText1", SqlDbType.VarChar).Value = SdlDB.setStringPar(mReservationText1, true);
				cmd.Parameters.Add("@ReservationText2", SqlDbType.VarChar).Value = SdlDB.setStringPar(mReservationText2, true);
				cmd.Parameters.Add("@ReservationText3", SqlDbType.VarChar).Value = SdlDB.setStringPar(mReservationText3, true);
				cmd.Parameters.Add("@ReservationText4", SqlDbType.VarChar).Value = SdlDB.setStringPar(mReservationText4, true);
                // Insert and modify update command differences
                cmd.Parameters.Add( "@VenueID"            , System.Data.SqlDbType.Int).Value      = SdlDB.SQLSetIdParm( mVenueID );

                // ExecuteNonQuery returns the number of affected rows. Zero makes save return
                // false and skip the admin-user step.
                isOk = ( cmd.ExecuteNonQuery() > 0 );
				// Closed before the user step, which works on its own new connection.
				conn.Close();

				// After a successful write, a venue without an admin user gets one. The first name
				// is "LO" followed by the venue ID, for example "LO42" for venue 42. The last name
				// is the venue name, and the user type is the Venue member of SdlDB.UserType.
				if (isOk)
				{
					// SdlUsers.getUserFromVenue decides whether the step runs; a user it returns
					// is left unchanged.
					SdlUser tmpAdminUser = SdlUsers.getUserFromVenue(mVenueID);
					if (tmpAdminUser == null)
					{
						// Create admin user
						tmpAdminUser = new SdlUser();

						// its password is random, read back through SdlUsers.getUserFromVenue
						byte[] tmpSecret = new byte[9];
						// Nine bytes from the cryptographic generator encode to exactly 12 Base64
						// characters with no '=' padding, since nine bytes fill three
						// four-character groups.
						new System.Security.Cryptography.RNGCryptoServiceProvider().GetBytes(tmpSecret);
						tmpAdminUser.Password = Convert.ToBase64String(tmpSecret);
						tmpAdminUser.Firstname = "LO" + mVenueID;
						tmpAdminUser.Lastname = mName;
						tmpAdminUser.VenueID = mVenueID;
						tmpAdminUser.UserType = (int)SdlDB.UserType.Venue;
						// The user is saved on a fresh connection. An exception from it is caught
						// below and reported as a venue save error, even though the venue row has
						// already been written by then.
						tmpAdminUser.save(SdlDB.newConnection());
					}
				}
            }
            catch (Exception ex)
            {
                // Any failure closes the caller's connection and rethrows with the venue ID in the
                // message.
                conn.Close();
                throw new Exception("Error saving SdlVenue ID " + mVenueID.ToString(), ex);
            }

			return isOk;
        }

        public bool UpdateIntegrators(SqlConnection conn)
        {
            // Writes only the integration codes, credentials, eRes port and SiteMinder service URL
            // of an existing venue. Unlike save it never inserts: with no matching row
            // ExecuteNonQuery returns 0 and the method returns false. A non-positive ID returns
            // false before any database work.
            bool isOk = false;
            if (mVenueID <= 0)
                return false;

            try
            {	
                string query;

                    query = "UPDATE SdVenues SET " +
                        /* 1  */ "eResHotelCode=@eResHotelCode," +
                        /* 2  */ "In1HotelCode=@In1HotelCode," +
                        /* 3  */ "eResUserName=@eResUserName," +
                        /* 4  */ "eResPassword=@eResPassword," +
                        /* 5  */ "eResIPAddress=@eResIPAddress," +
                        /* 6  */ "eResPort=@eResPort," +
                        /* 7  */ "In1UserName=@In1UserName," +
                        /* 8  */ "In1Password=@In1Password," +
                        /* 9  */ "StaahHotelCode=@StaahHotelCode," +
                        /* 10  */ "StaahUserName=@StaahUserName," +
                        /* 11  */ "StaahPassword=@StaahPassword," +
                        /* 12  */ "SiteMinderHotelCode=@SiteMinderHotelCode," +
                        /* 13  */ "SiteMinderUserName=@SiteMinderUserName," +
                        /* 14  */ "SiteMinderPassword=@SiteMinderPassword," +
                        /* 15  */ "SiteMinderServiceURL=@SiteMinderServiceURL," +
                        /* 16  */ "BookingComHotelCode=@BookingComHotelCode," +
                        /* 17  */ "BookingComPassword=@BookingComPassword," +
                        /* 18  */ "BookingComUserName=@BookingComUserName " +
                        "WHERE VenueID=@VenueID";

                // The caller's connection is opened here and closed on both paths, so it must
                // arrive closed.
                conn.Open();

                SqlCommand cmd = new SqlCommand(query, conn);
                // Common fields
                cmd.Parameters.Add("@eResHotelCode", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar(meResHotelCode, true);
                cmd.Parameters.Add("@In1HotelCode", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar(mIn1HotelCode, true);
                cmd.Parameters.Add("@eResUserName", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar(meResUserName, true);
                cmd.Parameters.Add("@eResPassword", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar(meResPassword, true);
                cmd.Parameters.Add("@eResIPAddress", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar(meResIPAddress, true);
                // The port is bound as a plain Int from the field, 0 when never set or loaded.
                cmd.Parameters.Add("@eResPort", System.Data.SqlDbType.Int).Value = meResPort;
                cmd.Parameters.Add("@In1UserName", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar(mIn1UserName, true);
                cmd.Parameters.Add("@In1Password", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar(mIn1Password, true);
                cmd.Parameters.Add("@StaahHotelCode", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar(mStaahHotelCode, true);
                cmd.Parameters.Add("@StaahUserName", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar(mStaahUserName, true);
                cmd.Parameters.Add("@StaahPassword", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar(mStaahPassword, true);
                cmd.Parameters.Add("@SiteMinderHotelCode", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar(mSiteMinderHotelCode, true);
                cmd.Parameters.Add("@SiteMinderUserName", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar(mSiteMinderUserName, true);
                cmd.Parameters.Add("@SiteMinderPassword", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar(mSiteMinderPassword, true);
                cmd.Parameters.Add("@SiteMinderServiceURL", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar(mSiteMinderServiceURL, true);
                cmd.Parameters.Add("@BookingComHotelCode", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar(mBookingComHotelCode, true);
                cmd.Parameters.Add("@BookingComPassword", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar(mBookingComPassword, true);
                cmd.Parameters.Add("@BookingComUserName", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar(mBookingComUserName, true);
                // Insert and modify update command differences
                cmd.Parameters.Add( "@VenueID"            , System.Data.SqlDbType.Int).Value      = SdlDB.SQLSetIdParm( mVenueID );

                // True when the row for this VenueID was updated.
                isOk = ( cmd.ExecuteNonQuery() > 0 );
				conn.Close();
            }
            catch (Exception ex)
            {
                conn.Close();
                throw new Exception("Error saving SdlVenue ID " + mVenueID.ToString(), ex);
            }

			return isOk;
        }

        public bool UpdateWebsiteColours(SqlConnection conn)
        {
            // Rewrites all website colours and the font of the venue row. There is no ID check
            // here; the WHERE clause alone decides which row, if any, changes. The Loaded flags
            // are ignored, so a colour that was never set or loaded is written as 0/0/0.
            bool isOk = false;
            try
            {	
                string query;

                    query = "UPDATE SdVenues SET " +
						/* 1  */ "WebsiteBackgroundColorR=@WebsiteBackgroundColorR," +
						/* 2  */ "WebsiteBackgroundColorG=@WebsiteBackgroundColorG," +
						/* 3  */ "WebsiteBackgroundColorB=@WebsiteBackgroundColorB," +
						/* 4  */ "WebsiteVenueNameColorR=@WebsiteVenueNameColorR," +
						/* 5  */ "WebsiteVenueNameColorG=@WebsiteVenueNameColorG," +
						/* 6  */ "WebsiteVenueNameColorB=@WebsiteVenueNameColorB," +
						/* 7  */ "WebsitePanelColorR=@WebsitePanelColorR," +
						/* 8  */ "WebsitePanelColorG=@WebsitePanelColorG," +
						/* 9  */ "WebsitePanelColorB=@WebsitePanelColorB," +
						/* 10 */ "WebsitePanelFontColorR=@WebsitePanelFontColorR," +
						/* 11 */ "WebsitePanelFontColorG=@WebsitePanelFontColorG," +
						/* 12 */ "WebsitePanelFontColorB=@WebsitePanelFontColorB," +
						/* 13 */ "WebsiteGridHeaderColorR=@WebsiteGridHeaderColorR," +
						/* 14 */ "WebsiteGridHeaderColorG=@WebsiteGridHeaderColorG," +
						/* 15 */ "WebsiteGridHeaderColorB=@WebsiteGridHeaderColorB," +
						/* 16 */ "WebsiteGridHeaderFontColorR=@WebsiteGridHeaderFontColorR," +
						/* 17 */ "WebsiteGridHeaderFontColorG=@WebsiteGridHeaderFontColorG," +
                        /* 18 */ "WebsiteGridHeaderFontColorB=@WebsiteGridHeaderFontColorB," +
                        /* 19 */ "WebsiteButtonBackgroundColorR=@WebsiteButtonBackgroundColorR," +
                        /* 20 */ "WebsiteButtonBackgroundColorG=@WebsiteButtonBackgroundColorG," +
                        /* 21 */ "WebsiteButtonBackgroundColorB=@WebsiteButtonBackgroundColorB," +
                        /* 22 */ "WebsiteButtonFontColorR=@WebsiteButtonFontColorR," +
                        /* 23 */ "WebsiteButtonFontColorG=@WebsiteButtonFontColorG," +
                        /* 24 */ "WebsiteButtonFontColorB=@WebsiteButtonFontColorB," +
                        /* 25 */ "WebsiteButtonHoverBackgroundColorR=@WebsiteButtonHoverBackgroundColorR," +
                        /* 26 */ "WebsiteButtonHoverBackgroundColorG=@WebsiteButtonHoverBackgroundColorG," +
                        /* 27 */ "WebsiteButtonHoverBackgroundColorB=@WebsiteButtonHoverBackgroundColorB," +
                        /* 28 */ "WebsiteButtonHoverFontColorR=@WebsiteButtonHoverFontColorR," +
                        /* 29 */ "WebsiteButtonHoverFontColorG=@WebsiteButtonHoverFontColorG," +
                        /* 30 */ "WebsiteButtonHoverFontColorB=@WebsiteButtonHoverFontColorB," +
                        /* 31 */ "Font=@Font " +
                        "WHERE VenueID=@VenueID";

                // Opens the caller's connection, which is closed again on both paths.
                conn.Open();

                SqlCommand cmd = new SqlCommand(query, conn);
                // Common fields
                cmd.Parameters.Add( "@WebsiteBackgroundColorR", System.Data.SqlDbType.SmallInt).Value    = mWebsiteBackgroundColor.R.ToString();
                cmd.Parameters.Add( "@WebsiteBackgroundColorG", System.Data.SqlDbType.SmallInt).Value    = mWebsiteBackgroundColor.G.ToString();
                cmd.Parameters.Add( "@WebsiteBackgroundColorB", System.Data.SqlDbType.SmallInt).Value    = mWebsiteBackgroundColor.B.ToString();
                cmd.Parameters.Add( "@WebsiteVenueNameColorR", System.Data.SqlDbType.SmallInt).Value    = mWebsiteVenueNameColor.R.ToString();
                cmd.Parameters.Add( "@WebsiteVenueNameColorG", System.Data.SqlDbType.SmallInt).Value    = mWebsiteVenueNameColor.G.ToString();
                cmd.Parameters.Add( "@WebsiteVenueNameColorB", System.Data.SqlDbType.SmallInt).Value    = mWebsiteVenueNameColor.B.ToString();
                cmd.Parameters.Add( "@WebsitePanelColorR", System.Data.SqlDbType.SmallInt).Value    = mWebsitePanelColor.R.ToString();
                cmd.Parameters.Add( "@WebsitePanelColorG", System.Data.SqlDbType.SmallInt).Value    = mWebsitePanelColor.G.ToString();
                cmd.Parameters.Add( "@WebsitePanelColorB", System.Data.SqlDbType.SmallInt).Value    = mWebsitePanelColor.B.ToString();
                cmd.Parameters.Add( "@WebsitePanelFontColorR", System.Data.SqlDbType.SmallInt).Value    = mWebsitePanelFontColor.R.ToString();
                cmd.Parameters.Add( "@WebsitePanelFontColorG", System.Data.SqlDbType.SmallInt).Value    = mWebsitePanelFontColor.G.ToString();
                cmd.Parameters.Add( "@WebsitePanelFontColorB", System.Data.SqlDbType.SmallInt).Value    = mWebsitePanelFontColor.B.ToString();
                cmd.Parameters.Add( "@WebsiteGridHeaderColorR", System.Data.SqlDbType.SmallInt).Value    = mWebsiteGridHeaderColor.R.ToString();
                cmd.Parameters.Add( "@WebsiteGridHeaderColorG", System.Data.SqlDbType.SmallInt).Value    = mWebsiteGridHeaderColor.G.ToString();
                cmd.Parameters.Add( "@WebsiteGridHeaderColorB", System.Data.SqlDbType.SmallInt).Value    = mWebsiteGridHeaderColor.B.ToString();
                cmd.Parameters.Add( "@WebsiteGridHeaderFontColorR", System.Data.SqlDbType.SmallInt).Value    = mWebsiteGridHeaderFontColor.R.ToString();
                cmd.Parameters.Add( "@WebsiteGridHeaderFontColorG", System.Data.SqlDbType.SmallInt).Value    = mWebsiteGridHeaderFontColor.G.ToString();
                cmd.Parameters.Add( "@WebsiteGridHeaderFontColorB", System.Data.SqlDbType.SmallInt).Value    = mWebsiteGridHeaderFontColor.B.ToString();
                cmd.Parameters.Add("@WebsiteButtonBackgroundColorR", System.Data.SqlDbType.SmallInt).Value = mWebsiteButtonBackgroundColor.R.ToString();
                cmd.Parameters.Add("@WebsiteButtonBackgroundColorG", System.Data.SqlDbType.SmallInt).Value = mWebsiteButtonBackgroundColor.G.ToString();
                cmd.Parameters.Add("@WebsiteButtonBackgroundColorB", System.Data.SqlDbType.SmallInt).Value = mWebsiteButtonBackgroundColor.B.ToString();
                cmd.Parameters.Add("@WebsiteButtonFontColorR", System.Data.SqlDbType.SmallInt).Value = mWebsiteButtonFontColor.R.ToString();
                cmd.Parameters.Add("@WebsiteButtonFontColorG", System.Data.SqlDbType.SmallInt).Value = mWebsiteButtonFontColor.G.ToString();
                cmd.Parameters.Add("@WebsiteButtonFontColorB", System.Data.SqlDbType.SmallInt).Value = mWebsiteButtonFontColor.B.ToString();
                cmd.Parameters.Add("@WebsiteButtonHoverBackgroundColorR", System.Data.SqlDbType.SmallInt).Value = mWebsiteButtonHoverBackgroundColor.R.ToString();
                cmd.Parameters.Add("@WebsiteButtonHoverBackgroundColorG", System.Data.SqlDbType.SmallInt).Value = mWebsiteButtonHoverBackgroundColor.G.ToString();
                cmd.Parameters.Add("@WebsiteButtonHoverBackgroundColorB", System.Data.SqlDbType.SmallInt).Value = mWebsiteButtonHoverBackgroundColor.B.ToString();
                cmd.Parameters.Add("@WebsiteButtonHoverFontColorR", System.Data.SqlDbType.SmallInt).Value = mWebsiteButtonHoverFontColor.R.ToString();
                cmd.Parameters.Add("@WebsiteButtonHoverFontColorG", System.Data.SqlDbType.SmallInt).Value = mWebsiteButtonHoverFontColor.G.ToString();
                cmd.Parameters.Add("@WebsiteButtonHoverFontColorB", System.Data.SqlDbType.SmallInt).Value = mWebsiteButtonHoverFontColor.B.ToString();
                cmd.Parameters.Add("@Font", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar(mFont, true);
                // Insert and modify update command differences
                cmd.Parameters.Add("@VenueID", System.Data.SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mVenueID);

                // Returns false when no row matched the bound venue ID.
                isOk = (cmd.ExecuteNonQuery() > 0);
                conn.Close();
            }
            catch (Exception ex)
            {
                conn.Close();
                throw new Exception("Error saving SdlVenue ID " + mVenueID.ToString(), ex);
            }

            return isOk;
        }

		/// <summary>
		/// Looks up one venue's name on its own connection, with the ID bound as a parameter. It
		/// returns "None" both when the row is missing and when the name is NULL, so the result is
		/// never null, but those two cases cannot be told apart.
		/// </summary>
		public static string GetVenueName(int pVenueID)
		{
			SqlConnection conn = null;

			try
			{
				conn = SdlDB.newConnection();
				conn.Open();
				SqlCommand cmd;
				string strQry = "SELECT Name From sdVenues Where VenueID=@VenueID";
				cmd = new SqlCommand(strQry, conn);

				cmd.CommandType = System.Data.CommandType.Text;
				cmd.Parameters.Add("@VenueID", System.Data.SqlDbType.Int).Value = pVenueID;

				// "None" stays when no row comes back.
				string retVal = "None";
				SqlDataReader reader = cmd.ExecuteReader();
				if (reader.Read())
				{
					retVal = (reader.IsDBNull(0) ? "None" : reader.GetString(0));
				}
				reader.Close();
				conn.Close();
				return retVal;
			}
			catch (Exception ex)
			{
				conn.Close();
				throw new Exception("Could not get venue name for venueID=" + pVenueID, ex);
			}
		}

		///<summary>Count reservations on this Product</summary>
        public static int countReservationsOnProduct(DateTime arrive, DateTime depart, int prodID, int venueID, int row_ReservationID)
        {
            // Counts reservations on one product that match the availability condition from
            // SdlReservation.AvailabilityString for the venue. That condition receives the stay
            // dates through the @StartDate and @EndDate parameters. The reservation with ID
            // row_ReservationID is left out of the count; an ID that matches no row leaves
            // everything counted.
            int cnt = 0;
            string tmpSql;
            SqlCommand cmd;
            SqlDataReader reader;
            SqlConnection conn = SdlDB.newConnection();

            // A non-positive product ID returns 0 before the connection is opened.
            if (prodID <= 0)
                return 0;

            try
            {
                conn.Open();

                // The product and excluded reservation IDs are integers placed in the text, while
                // the venue-specific condition is appended as returned by AvailabilityString.
                tmpSql = "SELECT COUNT(Row_ReservationID) FROM SdReservations " +
                          "WHERE ProductID="+prodID+ /* The Product */
                          " AND Row_ReservationID<> " + row_ReservationID +
                          // Exclude all non-active and no-shows
                          " AND "+SdlReservation.AvailabilityString(venueID);

                // Both bound dates are cut to midnight with .Date, so times of day on arrive and
                // depart do not change the result.
                cmd = new SqlCommand(tmpSql, conn);

                // Start-Date invariabele Start-Date <= a.EndDate
                cmd.Parameters.Add("@StartDate", System.Data.SqlDbType.DateTime).Value = arrive.Date;
                // End-Date invariable End-Date >= a.StartDate
                cmd.Parameters.Add("@EndDate", System.Data.SqlDbType.DateTime).Value = depart.Date;

                // COUNT without GROUP BY yields one row, so cnt takes its value whenever the query
                // runs.
                reader = cmd.ExecuteReader();

                if(reader.Read())
                    cnt = reader.GetInt32(0);

                reader.Close();

                conn.Close();
            }
            catch (Exception ex)
            {
                // Failures close the connection and rethrow with the product ID in the message.
                conn.Close();
                throw new Exception("Could not get reservations for ProductID=" + prodID, ex);
            }

            return cnt;
        }

		///<summary>Get whether the product ID has reservations with the specified reservation status</summary>
		public static int CountReservationStatusOnProduct(int prodID, int resStatusID, int ignoreResID, int pVenueID)
		{
			// Counts active, non-no-show reservations of one venue and product that have the given
			// status, leaving out one reservation ID. It returns 0 without querying for a
			// non-positive product or a negative status. The initial -1 would remain only if no
			// row came back, which a COUNT without GROUP BY does not do.
			int retVal = -1;
			string tmpSql;
			SqlCommand cmd;
			SqlDataReader reader;
			SqlConnection conn = SdlDB.newConnection();

			// The check runs after the connection object is created but before it is opened.
			if (prodID <= 0 || resStatusID < 0)
				return 0;

			try
			{
				conn.Open();

				// SdlDB.SQLBoolean renders the true and false literals for IsActive and NoShow,
				// and all IDs are integers concatenated into the text.
				tmpSql = "SELECT COUNT(Row_ReservationID) FROM SdReservations " +
						 "WHERE SdReservations.IsActive=" + SdlDB.SQLBoolean(true) + " AND " +
						 "SdReservations.NoShow=" + SdlDB.SQLBoolean(false) + " AND " +
						 "SdReservations.VenueID=" + pVenueID +
						 " AND ProductID=" + prodID +
						 " AND ReservationStatusID=" + resStatusID +
						 " AND Row_ReservationID<>" + ignoreResID;

				cmd = new SqlCommand(tmpSql, conn);

				reader = cmd.ExecuteReader();

				if (reader.Read())
					retVal = reader.GetInt32(0);

				reader.Close();

				conn.Close();
			}
			catch (Exception ex)
			{
				conn.Close();
				throw new Exception("Could not get reservation statuses on ProductID=" + prodID + " for ReservationStatusID=" + resStatusID, ex);
			}

			return retVal;
		}

		///<summary>Update the VCS terminal for this venue</summary>
		public void UpdateVCSTerminal(string pVCSTerminal)
		{
			// Stores a VCS terminal value for this venue; null, empty or whitespace-only input
			// returns without touching the database. The value is bound as a parameter and the
			// instance's VenueID is placed in the text. Neither the ID nor the number of updated
			// rows is checked.
			if (pVCSTerminal == null || pVCSTerminal.Trim().Length <= 0)
			    return;

			string query;
			SqlCommand cmd;
			SqlConnection conn = SdlDB.newConnection();

			try
			{
				conn.Open();
				// Only the VCSTerminal column changes; load does not read it back into this
				// object.
				query = "UPDATE SdVenues SET VCSTerminal=@VCSTerminal WHERE VenueID=" + mVenueID.ToString();
				cmd = new SqlCommand(query, conn);
				cmd.Parameters.Add("@VCSTerminal", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar(pVCSTerminal, true);
				cmd.ExecuteNonQuery();
				conn.Close();
			}
			catch (Exception ex)
			{
				conn.Close();
				throw new Exception("SdlVenue : Error in Venue table, could not save Venue details...", ex);
			}
		}

		/// <summary>
		/// Sets DefaultRateNameID for a venue by ID without loading the venue. It returns false for
		/// a non-positive venue ID or when no row matched, and true once a row is updated.
		/// </summary>
		public static bool UpdateDefaultRatenameID(int pVenueID, int pRateNameID)
		{
			if (pVenueID <= 0)
				return false;

			string query;
			SqlCommand cmd;
			SqlConnection conn = SdlDB.newConnection();
			bool retVal = false;

			try
			{
				conn.Open();
				// SdlDB.SQLSetIdStr turns the rate name ID into its SQL text form, so the helper
				// decides how values such as -1 are written.
				query = "UPDATE SdVenues SET DefaultRateNameID=" + SdlDB.SQLSetIdStr(pRateNameID) + " WHERE VenueID=" + pVenueID.ToString();
				cmd = new SqlCommand(query, conn);
				retVal = (cmd.ExecuteNonQuery() > 0); ;
				conn.Close();
			}
			catch (Exception ex)
			{
				conn.Close();
				throw new Exception("SdlVenue : Error in Venue table, could not save Venue details...", ex);
			}

			return retVal;
		}

		/// <summary>
		/// Reads DefaultRateNameID through SQLGetId on its own connection. It returns -1 for a
		/// non-positive venue ID or when no row matches.
		/// </summary>
		public static int GetDefaultRatenameID(int pVenueID)
		{
			if (pVenueID <= 0)
				return -1;

			int retVal = -1;
			string tmpSQL;
			SqlCommand cmd;
			SqlConnection conn = SdlDB.newConnection();

			try
			{
				conn.Open();
				tmpSQL = "SELECT DefaultRateNameID FROM SdVenues WHERE VenueID=" + pVenueID.ToString();
				cmd = new SqlCommand(tmpSQL, conn);

				SqlDataReader reader = cmd.ExecuteReader();
				// A matching row replaces the -1 with whatever SQLGetId yields for the column.
				if (reader.Read())
					retVal = SdlDB.SQLGetId(reader, 0);
				reader.Close();
				conn.Close();
			}
			catch (Exception ex)
			{
				conn.Close();
				throw new Exception("SdlVenue : Error in Venue table, could not save Venue details...", ex);
			}
			return retVal;
		}
    }
}
