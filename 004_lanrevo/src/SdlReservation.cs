/*
 * Holds one reservation in memory and moves it to and from the SdReservations table, plus its side
 * tables for contacts, nightly rates and extra products. Static helpers query, group, report on
 * and change reservations directly in SQL Server. load fills the fields from one row and then
 * pulls contacts, rates and extras. save picks a room if none is set, recomputes commission,
 * queues availability rows, then inserts or updates the row and rewrites the side tables.
 * Availability changes are queued as SdAvailability rows with one Updated_ flag per sync target;
 * getReservations reads them and setWebUpdated marks them sent. Group work relies on a master
 * reservation whose CRS_GroupReservationID equals its own Row_ReservationID.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using LANREVO;
using System.Collections.Generic;

namespace LANREVO
{
    /// <summary>
    /// Fields start with -1 for unset ids, empty strings, zero amounts and the current time for
    /// dates. save treats a Row_ReservationID of -1, or a key missing from the table, as a new row
    /// to insert. Most database calls open their own connection from SdlDB.newConnection and close
    /// it before returning.
    /// </summary>
    [Serializable]
    public class SdlReservation
    {

        /// <summary>
        /// One group master row as returned by GetGroups. CRS_GroupReservationID equals the
        /// master's own Row_ReservationID, and the other fields are copied from that master row.
        /// </summary>
        [Serializable]
        public struct groupInfo
        {
            public int CRS_GlobalGroupID;
            public int CRS_GroupReservationID;
            public int GroupFolio;
            public string GroupName;
            public DateTime ArrivalDate;
            public DateTime DepartureDate;
            public string InternationalGroundHandler;
            public string LocalGroundHandler;
            public int ReservationStatusID;
            public string BookedByName;
            public string BookedByContactPerson;
            public string BookedByTell;
            public string PayByName;
        }

        /// <summary>
        /// One row from SearchReservation. The search joins contacts and selects their names, so a
        /// reservation with several contacts can give one SearchResult per contact. TotalExtras
        /// sums Price times Quantity of its extra products, and TotalPayments adds Payment1Amount
        /// and Payment2Amount.
        /// </summary>
        [Serializable]
        public struct SearchResult
        {
            public int VenueID;
            public string FirstName;
            public string LastName;
            public DateTime DateArrival;
            public DateTime DateDeparture;
            public string ProductTypeName;
            public string GroupName;
            public int Row_ReservationID;
            public int ReservationID;
            public int CRS_GroupID;
            public string BookedBy;
            public decimal TotalPayments;
            public decimal TotalAccommodation;
            public decimal TotalExtras;
            public bool IsActive;
            public DateTime CancelDate;
            public string CancelReason;
            public string CancelledUser;
            public int StatusID;
        }

        /// <summary>
        /// Summary row from LoadTempReservations for an active reservation in temporary storage,
        /// that is one that save could not place in a free room. Folio is the Row_ReservationID,
        /// and Guest, Product and Venue are display strings built in SQL.
        /// </summary>
        [Serializable]
        public struct TempStorage
        {
            public int Folio;
            public string Guest;
            public string Product;
            public DateTime Arrival;
            public DateTime Departure;
            public string Venue;
        }
        /// <summary>
        /// Summary row filled by LoadSyncReservations and LoadHeldReservations. HeldBy is the
        /// holding user's first and last name, and HeldFrom is the HeldDate column, which save sets
        /// to today on every write.
        /// </summary>
        [Serializable]
        public struct HeldRes
        {
            public int Folio;
            public string Venue;
            public string Guest;
            public string Product;
            public string Group;
            public string HeldBy;
            public DateTime HeldFrom;
            public DateTime Arrival;
            public DateTime Departure;
        }
        /// <summary>
        /// Summary row from LoadCancelledReservations for an inactive reservation. CancelDate comes
        /// from CancelAmendedDate and CancelledUser from the CancelUser text column.
        /// </summary>
        [Serializable]
        public struct CancelledRes
        {
            public int Folio;
            public string Guest;
            public string Product;
            public DateTime Arrival;
            public DateTime Departure;
            public DateTime CancelDate;
            public string CancelReason;
            public string CancelledUser;
            public string Venue;
        }
        /// <summary>
        /// Working record inside allowCheckOut: one per guest contact and one per booked-by account
        /// of each reservation. Because it is a struct, ArrayList.Contains compares it field by
        /// field, so an identical booked-by entry is listed only once.
        /// </summary>
        private struct BillingAccountDetails
        {
            public Decimal Balance;
            public string Name;
            public bool IsAllInvoiced;
            public int Row_ReservationID;
        }
        /// <summary>
        /// One line of GetReservationReport. AccomInclVAT is getReportAccomAmount's price for the
        /// nights inside the report range. VatAmount is the tax part of that, taken out by
        /// getReportVATAmount, and AccomExclVAT is their difference.
        /// </summary>
        [Serializable]
        public struct reportInfo
        {
            public int VenueID;
            public int PMSFolio;
            public int CRSFolio;
            public string Room;
            public string RoomType;
            public string GuestName;
            public string BookedBy;
            public string PaymentResponsibility;
            public DateTime ArrivalDate;
            public DateTime DepartureDate;
            public string Status;
            public Decimal SingleRate;
            public Decimal SharingRate;
            public Decimal ExtraRate;
            public Decimal UnitRate;
            public Decimal Child1Rate;
            public Decimal Child2Rate;
            public Decimal Child3Rate;
            public decimal VatAmount;
            public decimal AccomInclVAT;
            public decimal AccomExclVAT;
            public Decimal Extras;
            public Decimal Payment1;
            public Decimal Payment2;
            public Decimal Balance;
            public short Adults;
            public short Child1;
            public short Child2;
            public short Child3;
        }
        /// <summary>
        /// Names an external sync target. Each member maps to one Updated_ bit column in
        /// SdAvailability, chosen in UpdateAvail, setWebUpdated and getReservations.
        /// </summary>
        public enum SyncType
        {
            In1,
            eRes,
            Staah,
            SiteMinder,
            BookingCom
        };

        /// <summary>
        /// One pending SdAvailability row from getReservations. DateArrival and DateDeparture hold
        /// the StartDate and EndDate columns of the range whose availability must be resent.
        /// </summary>
        public struct availStruct
        {
            public int AvailabilityID;
            public int ProductID;
            public int VenueID;
            public DateTime DateArrival;
            public DateTime DateDeparture;
        }
        /// <summary>
        /// Commission columns of one reservation as read by GetCommDetails. All three default to
        /// false or zero when the row is missing.
        /// </summary>
        public struct CommDetails
        {
            public bool CommissionDeducted;
            public float CommissionPerc;
            public decimal CommissionAmount;
        }
        /// <summary>
        /// Result record for each group member that changeGroupStatus handled. It gives the
        /// member's folio, its new status id and its active flag to the caller.
        /// </summary>
        [Serializable]
        public struct GroupReserStatus
        {
            public int Folio;
            public int ReservationStatusID;
            public bool IsActive;
        }

        /// <summary>
        /// Outcome codes, returned as ints by ChangeReservationStatus and as values by
        /// allowCheckOut. None blocks the change and Allowed lets it go through. ActiveOut comes
        /// with a message asking whether to change to Active Out instead of checking out.
        /// GroupActiveOut means check-out goes on but some group folios must become Active Out.
        /// </summary>
        public enum StatusChangeAllowed
        {
            None = 0,
            Allowed = 1,
            ActiveOut = 2,
            GroupActiveOut = 3,
        }
        #region private attributes

        private string mReservationText1 = "";
        private string mReservationText2 = "";
        private string mReservationText3 = "";
        private string mReservationText4 = "";
        private bool mFromOwnWebsite = false;
        /// <summary>
        /// Id of the user holding the reservation; -1, or any value at or below zero, means not
        /// held. The Held_UserID setter keeps an existing positive holder when it is given a
        /// non-positive value.
        /// </summary>
        private int mHeld_UserID = -1;
        private string mReferral = "";
        private int mCRS_GlobalGroupID = -1;
        private bool mNoChargeUnitPrice = false;
        private bool mNoChargeSingleAdult = false;
        private bool mNoChargeSharingAdult = false;
        private bool mNoChargeExtraAdult = false;
        private bool mNoChargeChild1 = false;
        private bool mNoChargeChild2 = false;
        private bool mNoChargeChild3 = false;
        /// <summary>
        /// Primary key in SdReservations. -1 marks an unsaved reservation, which save turns into an
        /// insert using the next value from SdlDB.getNextValue.
        /// </summary>
        private int mRow_ReservationID = -1;
        /// <summary>
        /// Second reservation number kept beside the row key. When mRow_ReservationID is unset,
        /// save looks the key up by this number and mVenueID. setWebUpdated writes this column.
        /// </summary>
        private int mReservationID = -1;
        private int mVenueID = -1;
        private int mReservationStatusID = 0;
        private int mProductID = -1;
        /// <summary>
        /// Channel the reservation belongs to. A value at or below zero makes FromPMS return true
        /// and makes SetRateValues return early.
        /// </summary>
        private int mChannelID = -1;
        /// <summary>
        /// Group folio number. When it is set while mCRS_GroupID is not, updateGroupID links the
        /// saved row to the first reservation in the same venue with this folio.
        /// </summary>
        private int mGroupFolio = -1;
        private string mPayByName = "";
        private string mBookedByName = "";
        private string mBookedByTell = "";
        private string mBookedByEmail = "";
        private string mBookedByContactPerson = "";
        /// <summary>
        /// Loaded and saved with the row but not exposed by any property.
        /// </summary>
        private int mPayByID = -1;
        private short mAdults = 0;
        private short mChild1 = 0;
        private short mChild2 = 0;
        private short mChild3 = 0;
        private bool mPayByChannel = false;
        private bool mCommissionDeducted = false;
        private bool mLevyIncluded = false;
        /// <summary>
        /// Commission percentage as a float. setCommDetails overwrites it from account, channel or
        /// venue settings on every save.
        /// </summary>
        private float mCommissionPerc = 0.0f;
        private float mTaxPerc = 0.0f;
        private float mLevyPerc = 0.0f;
        private string mRemarks = "";
        private string mWebResNumber = "";
        private string mRateName = "";
        private int mRateNameID = -1;
        private string mVoucher = "";
        private string mSourceCode = "";
        private string mMarketCode = "";
        private decimal mCommissionAmount = new decimal(0);
        private decimal mAccommodationTotal = new decimal(0);
        private decimal mTaxAmount = new decimal(0);
        private decimal mLevyAmount = new decimal(0);
        private decimal mPricePerDaySingle = new decimal(0);
        private decimal mPricePerDayExtraAdult = new decimal(0);
        private decimal mPricePerDayChild1 = new decimal(0);
        private decimal mPricePerDayChild2 = new decimal(0);
        private decimal mPricePerDayChild3 = new decimal(0);
        private decimal mPricePerDayUnit = new decimal(0);
        /// <summary>
        /// Arrival and departure start at the moment of construction. save writes only the date
        /// part of each.
        /// </summary>
        private DateTime mDateArrival = DateTime.Now;
        private DateTime mDateDeparture = DateTime.Now;
        private int mReservationActionID = 0;
        private string mLocalGroundHandler = "";
        private string mInternationalGroundHandler = "";
        private DateTime mCancelAmendedDate = DateTime.Now;
        private int mCancelAmendedUserID = -1;
        private decimal mDepositTotal = new decimal(0);
        private bool mWebUpdated = false;
        private int mProductTypeID = -1;
        private string mProductTypeName = "";
        private string mCreatedBy = "";
        private DateTime mCreatedOn = DateTime.Now;
        private string mGroupName = "";
        private decimal mPricePerDaySharing = new decimal(0);
        /// <summary>
        /// Arrival and departure times are free text stored as given. load falls back to these same
        /// defaults when the columns are null.
        /// </summary>
        private string mTimeArive = "12:00";
        private string mTimeDepart = "10:30";

        // CRS GroupID
        private int mCRS_GroupID = -1;
        //CRS MustBeCancel
        private bool mCRS_MustBeCanceled = false;
        //Rate Details
        private ArrayList mRateDetails = new ArrayList();
        //Reservation items
        private SdlContact[] mContacts = null;
        /// <summary>
        /// False marks a cancelled reservation. LoadCancelledReservations selects inactive rows,
        /// while most other queries filter on IsActive being true.
        /// </summary>
        private bool mIsActive = true;
        /// <summary>
        /// Set by save when no free room of the product type exists for the dates. Rows in
        /// temporary storage are left out of availability counts built with AvailabilityString, and
        /// out of the report.
        /// </summary>
        private bool mIsTempStorage = false;
        /// <summary>
        /// Row_ContactID of the main contact. saveReservationContacts fills it from the first saved
        /// contact when it is at or below zero, and GetMainContact matches contacts on it.
        /// </summary>
        private int mCRSContactID = -1;
        private int mPMSContactID = -1;
        /// <summary>
        /// When this is positive and no unit price is set, RatePerNight multiplies it by the adult
        /// count.
        /// </summary>
        private decimal mPricePerDayPerPerson = new decimal(0);
        private bool mChargeMasterRoom = true;
        private bool mNoShow = false;
        private bool mIsInvoiced = false;
        /// <summary>
        /// Zero with scale 2, so it formats as 0.00. The payment properties keep these amounts
        /// negative.
        /// </summary>
        private decimal mPayment1Amount = new decimal(0, 0, 0, false, 2);
        private DateTime mPayment1BankDate = DateTime.Today;
        private string mPayment1Type = "";
        private decimal mPayment2Amount = new decimal(0, 0, 0, false, 2);
        private DateTime mPayment2BankDate = DateTime.Today;
        private string mPayment2Type = "";
        private string mCancelReason = "";
        //Extra Items
        private SdlExtraProduct[] mExtraProducts = null;
        private string mCancelUser = "";
        private int mFromVenueID = -1;
        private int mFromChannelID = -1;
        private int mAccountID = -1;
        /// <summary>
        /// Read-only through its property. save writes it only on insert, copying
        /// mAccommodationTotal at that moment.
        /// </summary>
        private decimal mOnlineAccommodationTotal = new decimal(0);
        /// <summary>
        /// Guest and company balances. When either stored column is null, load recalculates both
        /// through SdlTransaction.UpdateBalances.
        /// </summary>
        private decimal mBalanceGuest = new decimal(0);
        private decimal mBalanceCompany = new decimal(0);
        /// <summary>
        /// Loaded and saved with the row but not exposed by any property.
        /// </summary>
        private bool mLockCommission = false;
        /// <summary>
        /// Write-only through VCSReference. When it is non-empty, save rewrites mWebResNumber as S,
        /// the row key, a dash and this value.
        /// </summary>
        private string mVCSReference = "";
        private bool mNoMove = false;


        #endregion
        #region public properties

        public string ReservationText1
        {
            get
            {
                return mReservationText1;
            }
            set
            {
                mReservationText1 = value;
            }
        }
        public string ReservationText2
        {
            get
            {
                return mReservationText2;
            }
            set
            {
                mReservationText2 = value;
            }
        }
        public string ReservationText3
        {
            get
            {
                return mReservationText3;
            }
            set
            {
                mReservationText3 = value;
            }
        }
        public string ReservationText4
        {
            get
            {
                return mReservationText4;
            }
            set
            {
                mReservationText4 = value;
            }
        }
        /// <summary>
        /// Stored with the row. ResNoMove reads the same flag directly from the table without
        /// loading the reservation.
        /// </summary>
        public bool NoMove
        {
            get
            {
                return mNoMove;
            }
            set
            {
                mNoMove = value;
            }
        }
        public string VCSReference
        {
            set { mVCSReference = value; }
        }
        /// <summary>
        /// setCommDetails uses this to pick the account rate-name link; -1 selects only links
        /// stored with Row_RateNameID -1.
        /// </summary>
        public int RateNameID
        {
            get { return mRateNameID; }
            set { mRateNameID = value; }
        }
        public Decimal BalanceGuest
        {
            get { return mBalanceGuest; }
            set { mBalanceGuest = value; }
        }
        public Decimal BalanceCompany
        {
            get { return mBalanceCompany; }
            set { mBalanceCompany = value; }
        }
        /// <summary>
        /// Net balance used by ChangeReservationStatus: any non-zero total blocks a plain
        /// check-out. Example: a guest balance of 150 and a company balance of -150 give 0, which
        /// lets the billing checks go ahead.
        /// </summary>
        public Decimal BalanceTotal
        {
            get { return BalanceCompany + BalanceGuest; }
        }
        public Decimal OnlineAccommodationTotal
        {
            get
            {
                return mOnlineAccommodationTotal;
            }
        }
        /// <summary>
        /// Chooses the commission source in setCommDetails: own-website bookings use account,
        /// channel or venue-channel settings, and other bookings use the account rate-name link.
        /// </summary>
        public bool FromOwnWebsite
        {
            get
            {
                return mFromOwnWebsite;
            }
            set
            {
                mFromOwnWebsite = value;
            }
        }
        /// <summary>
        /// Written only when the row is inserted. SetRateValues passes whether it is positive to
        /// SdhRatePrices.getPrice. For own-website bookings, setCommDetails takes the account's
        /// default commission when it is positive.
        /// </summary>
        public int AccountID
        {
            get
            {
                return mAccountID;
            }
            set
            {
                mAccountID = value;
            }
        }
        public string BookedByEmail
        {
            get
            {
                return mBookedByEmail;
            }
            set
            {
                mBookedByEmail = value;
            }
        }
        public int FromVenueID
        {
            get
            {
                return mFromVenueID;
            }
            set
            {
                mFromVenueID = value;
            }
        }
        public int FromChannelID
        {
            get
            {
                return mFromChannelID;
            }
            set
            {
                mFromChannelID = value;
            }
        }
        public int Held_UserID
        {
            set
            {
                // A non-positive value is ignored while a positive holder is set, so this property
                // cannot clear a hold in memory; UnHoldReservation clears it in the table.
                // Example: held by 5, setting -1 leaves 5, while setting 7 gives 7.
                if (value <= 0 && mHeld_UserID > 0) return;
                mHeld_UserID = value;
            }
            get
            {
                return mHeld_UserID;
            }
        }
        public string Referral
        {
            set { mReferral = value; }
            get { return mReferral; }
        }
        public string CancelUser
        {
            get { return mCancelUser; }
            set { mCancelUser = value; }
        }
        /// <summary>
        /// Extras of the reservation. AddExtraProduct gives each new item an unused CRSChargeNo.
        /// save passes the array to SdlExtraProduct.SaveAll when saveExtras is true.
        /// </summary>
        public SdlExtraProduct[] ExtraProducts
        {
            get
            {
                return mExtraProducts;
            }
            set
            {
                mExtraProducts = value;
            }
        }

        /// <summary>
        /// Nightly price built from the stored per-day prices. A positive unit price wins outright.
        /// Otherwise a per-person price times the adult count is used, or else the single, sharing
        /// or extra-adult slot chosen by the adult count. Finally each child band's price times its
        /// count is added.
        /// </summary>
        public decimal RatePerNight
        {
            get
            {
                decimal mRatePerNight = new decimal(0);
                if (mPricePerDayUnit > new decimal(0))
                    mRatePerNight = mPricePerDayUnit;
                else if (mPricePerDayPerPerson > new decimal(0))
                    mRatePerNight = (mPricePerDayPerPerson * mAdults);
                else if (mPricePerDaySingle > new decimal(0) || mPricePerDaySharing > new decimal(0) || mPricePerDayExtraAdult > new decimal(0))
                {
                    // Single is a flat price for one adult, while the sharing and extra-adult
                    // prices are per head. Example: 2 adults with sharing 500 and one Child1 at
                    // 100 give 500 × 2 + 100 = 1100. With 0 adults the adult part stays 0.
                    if (mAdults == 1) mRatePerNight = mPricePerDaySingle;
                    else if (mAdults == 2) mRatePerNight = mPricePerDaySharing * mAdults;
                    else if (mAdults >= 3) mRatePerNight = mPricePerDayExtraAdult * mAdults;
                }
                // Child prices are added even on top of a unit price or a per-person price.
                if (mChild1 > 0 && mPricePerDayChild1 > new decimal(0))
                {
                    mRatePerNight += mPricePerDayChild1 * mChild1;
                }
                if (mChild2 > 0 && mPricePerDayChild2 > new decimal(0))
                {
                    mRatePerNight += mPricePerDayChild2 * mChild2;
                }
                if (mChild3 > 0 && mPricePerDayChild3 > new decimal(0))
                {
                    mRatePerNight += mPricePerDayChild3 * mChild3;
                }
                return mRatePerNight;
            }
        }

        public decimal Payment1Amount
        {
            set
            {
                mPayment1Amount = value;
                // Payments are kept as negative amounts: 250 becomes -250, while -250 and 0 stay
                // as they are.
                if (mPayment1Amount > new decimal(0)) mPayment1Amount *= new decimal(-1);
            }
            get
            {
                // The getter repeats the sign flip, so a positive value read by load is returned
                // as negative and stored that way from then on.
                if (mPayment1Amount > new decimal(0)) mPayment1Amount *= new decimal(-1);
                return mPayment1Amount;
            }
        }
        public DateTime Payment1BankDate
        {
            set
            {
                mPayment1BankDate = value;
            }
            get
            {
                return mPayment1BankDate;
            }
        }
        public string Payment1Type
        {
            set
            {
                mPayment1Type = value;
            }
            get
            {
                return mPayment1Type;
            }
        }
        public decimal Payment2Amount
        {
            set
            {
                mPayment2Amount = value;
                // Same sign rule as Payment1Amount: any positive value is stored negated.
                if (mPayment2Amount > new decimal(0)) mPayment2Amount *= new decimal(-1);
            }
            get
            {
                if (mPayment2Amount > new decimal(0)) mPayment2Amount *= new decimal(-1);
                return mPayment2Amount;
            }
        }
        public DateTime Payment2BankDate
        {
            set
            {
                mPayment2BankDate = value;
            }
            get
            {
                return mPayment2BankDate;
            }
        }
        public string Payment2Type
        {
            set
            {
                mPayment2Type = value;
            }
            get
            {
                return mPayment2Type;
            }
        }
        public string CancelReason
        {
            set
            {
                mCancelReason = value;
            }
            get
            {
                return mCancelReason;
            }
        }
        public bool IsInvoiced
        {
            set
            {
                mIsInvoiced = value;
            }
            get
            {
                return mIsInvoiced;
            }
        }
        /// <summary>
        /// No-show rows drop out of availability counts, the report and loadAll when it is asked to
        /// exclude them.
        /// </summary>
        public bool NoShow
        {
            set
            {
                mNoShow = value;
            }
            get
            {
                return mNoShow;
            }
        }
        /// <summary>
        /// MasterPays reads this flag in SQL to decide whether the group master is charged.
        /// </summary>
        public bool ChargeMasterRoom
        {
            set
            {
                mChargeMasterRoom = value;
            }
            get
            {
                return mChargeMasterRoom;
            }
        }
        public int CRSContactID
        {
            set { mCRSContactID = value; }
            get { return mCRSContactID; }
        }
        public int PMSContactID
        {
            set { mPMSContactID = value; }
            get { return mPMSContactID; }
        }
        /// <summary>
        /// True for a reservation that save could not put in a free room. AvailabilityString, the
        /// report and LoadTempReservations filter on it.
        /// </summary>
        public bool IsTempStorage
        {
            get { return mIsTempStorage; }
            set { mIsTempStorage = value; }
        }
        // Added properties for 1109 - PMS 2 CRS and CRS Project 
        public bool CRS_MustBeCanceled
        {
            set { mCRS_MustBeCanceled = value; }
            get { return mCRS_MustBeCanceled; }
        }

        /// <summary>
        /// Key of the global group. LoadGlobalGroup and UnHoldReservation select reservations by
        /// it.
        /// </summary>
        public int CRS_GlobalGroupID
        {
            set { mCRS_GlobalGroupID = value; }
            get { return mCRS_GlobalGroupID; }
        }
        /// <summary>
        /// Key of the group master, equal to Row_ReservationID on the master itself. LoadGroup,
        /// getGroupInfo and allowCheckOut find members through it, and save writes it to
        /// CRS_GroupReservationID.
        /// </summary>
        public int CRS_GroupID
        {
            set { mCRS_GroupID = value; }
            get { return mCRS_GroupID; }
        }

        //Property for No Charging on Extra
        public bool NoChargeChild3
        {
            get
            {
                return mNoChargeChild3;
            }
            set
            {
                mNoChargeChild3 = value;
            }
        }
        public bool NoChargeChild2
        {
            get
            {
                return mNoChargeChild2;
            }
            set
            {
                mNoChargeChild2 = value;
            }
        }
        public bool NoChargeChild1
        {
            get
            {
                return mNoChargeChild1;
            }
            set
            {
                mNoChargeChild1 = value;
            }
        }
        public bool NoChargeExtraAdult
        {
            get
            {
                return mNoChargeExtraAdult;
            }
            set
            {
                mNoChargeExtraAdult = value;
            }
        }
        public bool NoChargeSharingAdult
        {
            get
            {
                return mNoChargeSharingAdult;
            }
            set
            {
                mNoChargeSharingAdult = value;
            }
        }
        public bool NoChargeSingleAdult
        {
            get
            {
                return mNoChargeSingleAdult;
            }
            set
            {
                mNoChargeSingleAdult = value;
            }
        }
        public bool NoChargeUnitPrice
        {
            get
            {
                return mNoChargeUnitPrice;
            }
            set
            {
                mNoChargeUnitPrice = value;
            }
        }
        public string TimeArive
        {
            get
            {
                return mTimeArive;
            }
            set
            {
                mTimeArive = value;
            }
        }
        public string TimeDepart
        {
            get
            {
                return mTimeDepart;
            }
            set
            {
                mTimeDepart = value;
            }
        }
        public string GroupName
        {
            get
            {
                return mGroupName;
            }
            set
            {
                mGroupName = value;
            }
        }
        public int ProductTypeID
        {
            get
            {
                return mProductTypeID;
            }
            set
            {
                mProductTypeID = value;
            }
        }
        /// <summary>
        /// False marks a reservation not yet picked up. getCRSReservation and LoadSyncReservations
        /// select such rows and setWebUpdated sets the flag; CancelGroup and RemoveFromGroup clear
        /// it again.
        /// </summary>
        public bool WebUpdated
        {
            set { mWebUpdated = value; }
            get { return mWebUpdated; }
        }
        /// <summary>
        /// Setting a key that is not in the table does not create it there: save resets such a key
        /// to -1 and inserts a new row.
        /// </summary>
        public int Row_ReservationID
        {
            set
            {
                mRow_ReservationID = value;
            }
            get
            {
                return mRow_ReservationID;
            }
        }
        public int ReservationID
        {
            set
            {
                mReservationID = value;
            }
            get
            {
                return mReservationID;
            }
        }
        public int VenueID
        {
            set
            {
                mVenueID = value;
            }
            get
            {
                return mVenueID;
            }
        }
        /// <summary>
        /// Holds one of the SdlDB.RSvStatus constants. ChangeReservationStatus and MakeActiveOut
        /// set it and save, and restore the old value when save fails.
        /// </summary>
        public int ReservationStatusID
        {
            set
            {
                mReservationStatusID = value;
            }
            get
            {
                return mReservationStatusID;
            }
        }
        public int ProductID
        {
            get
            {
                return mProductID;
            }
            set
            {
                mProductID = value;
            }
        }
        public int ChannelID
        {
            set
            {
                mChannelID = value;
            }
            get
            {
                return mChannelID;
            }
        }
        public int GroupFolio
        {
            set
            {
                mGroupFolio = value;
            }
            get
            {
                return mGroupFolio;
            }
        }
        /// <summary>
        /// AccountPays treats a blank value, or the &lt;Guest&gt; marker, as the guest paying.
        /// </summary>
        public string PayByName
        {
            set
            {
                mPayByName = value;
            }
            get
            {
                return mPayByName;
            }
        }
        /// <summary>
        /// For bookings not from the own website, setCommDetails matches this against account
        /// company names to find commission.
        /// </summary>
        public string BookedByName
        {
            set
            {
                mBookedByName = value;
            }
            get
            {
                return mBookedByName;
            }
        }
        public string BookedByTell
        {
            set
            {
                mBookedByTell = value;
            }
            get
            {
                return mBookedByTell;
            }
        }
        public string BookedByContactPerson
        {
            set
            {
                mBookedByContactPerson = value;
            }
            get
            {
                return mBookedByContactPerson;
            }
        }

        /// <summary>
        /// Chooses which adult price slot RatePerNight and SetRateValues use: 1 adult single, 2
        /// sharing, 3 or more extra adult.
        /// </summary>
        public short Adults
        {
            get
            {
                return mAdults;
            }
            set
            {
                mAdults = value;
            }
        }
        public short Child1
        {
            get
            {
                return mChild1;
            }
            set
            {
                mChild1 = value;
            }
        }
        public short Child2
        {
            get
            {
                return mChild2;
            }
            set
            {
                mChild2 = value;
            }
        }
        public short Child3
        {
            get
            {
                return mChild3;
            }
            set
            {
                mChild3 = value;
            }
        }

        public bool PayByChannel
        {
            get
            {
                return mPayByChannel;
            }
            set
            {
                mPayByChannel = value;
            }
        }
        /// <summary>
        /// Like CommissionPerc and CommissionAmount, this is recomputed by setCommDetails at the
        /// start of every save, which replaces any value set here.
        /// </summary>
        public bool CommissionDeducted
        {
            get
            {
                return mCommissionDeducted;
            }
            set
            {
                mCommissionDeducted = value;
            }
        }
        public bool LevyIncluded
        {
            get
            {
                return mLevyIncluded;
            }
            set
            {
                mLevyIncluded = value;
            }
        }
        public float CommissionPerc
        {
            get
            {
                return mCommissionPerc;
            }
            set
            {
                mCommissionPerc = value;
            }
        }
        public float TaxPerc
        {
            get
            {
                return mTaxPerc;
            }
            set
            {
                mTaxPerc = value;
            }
        }
        public float LevyPerc
        {
            get
            {
                return mLevyPerc;
            }
            set
            {
                mLevyPerc = value;
            }
        }
        public string Remarks
        {
            set { mRemarks = value; }
            get { return mRemarks; }
        }
        /// <summary>
        /// Matched by GetRow_ReservationIDFromWebResNum, IsWebResGroup and setAccommodationTotal.
        /// save replaces it when a VCS reference has been set.
        /// </summary>
        public string WebResNumber
        {
            set { mWebResNumber = value; }
            get { return mWebResNumber; }
        }
        public string RateName
        {
            set
            {
                mRateName = value;
            }
            get
            {
                return mRateName;
            }
        }
        public string Voucher
        {
            set
            {
                mVoucher = value;
            }
            get
            {
                return mVoucher;
            }
        }
        public string SourceCode
        {
            set
            {
                mSourceCode = value;
            }
            get
            {
                return mSourceCode;
            }
        }
        public string MarketCode
        {
            set
            {
                mMarketCode = value;
            }
            get
            {
                return mMarketCode;
            }
        }
        public Decimal CommissionAmount
        {
            get
            {
                return mCommissionAmount;
            }
            set
            {
                mCommissionAmount = value;
            }
        }
        public Decimal AccommodationTotal
        {
            set
            {
                mAccommodationTotal = value;
            }
            get
            {
                return mAccommodationTotal;
            }
        }
        public Decimal TaxAmount
        {
            set
            {
                mTaxAmount = value;
            }
            get
            {
                return mTaxAmount;
            }
        }
        public Decimal LevyAmount
        {
            set
            {
                mLevyAmount = value;
            }
            get
            {
                return mLevyAmount;
            }
        }
        public Decimal PricePerDaySingle
        {
            get
            {
                return mPricePerDaySingle;
            }
            set
            {
                mPricePerDaySingle = value;
            }
        }
        public Decimal PricePerDaySharing
        {
            get
            {
                return mPricePerDaySharing;
            }
            set
            {
                mPricePerDaySharing = value;
            }
        }
        public Decimal PricePerDayExtraAdult
        {
            get
            {
                return mPricePerDayExtraAdult;
            }
            set
            {
                mPricePerDayExtraAdult = value;
            }
        }
        public Decimal PricePerDayChild1
        {
            get
            {
                return mPricePerDayChild1;
            }
            set
            {
                mPricePerDayChild1 = value;
            }
        }
        public Decimal PricePerDayChild2
        {
            get
            {
                return mPricePerDayChild2;
            }
            set
            {
                mPricePerDayChild2 = value;
            }
        }
        public Decimal PricePerDayChild3
        {
            get
            {
                return mPricePerDayChild3;
            }
            set
            {
                mPricePerDayChild3 = value;
            }
        }
        /// <summary>
        /// A positive unit price overrides all other adult and child prices, both in RatePerNight
        /// and in the report pricing.
        /// </summary>
        public Decimal PricePerDayUnit
        {
            get
            {
                return mPricePerDayUnit;
            }
            set
            {
                mPricePerDayUnit = value;
            }
        }
        /// <summary>
        /// save writes only the date part, so any time part set here is dropped.
        /// </summary>
        public DateTime DateArrival
        {
            set
            {
                mDateArrival = value;
            }
            get
            {
                return mDateArrival;
            }
        }
        public DateTime DateDeparture
        {
            set
            {
                mDateDeparture = value;
            }
            get
            {
                return mDateDeparture;
            }
        }
        public int ReservationActionID
        {
            set
            {
                mReservationActionID = value;
            }
            get
            {
                return mReservationActionID;
            }
        }
        public string InternationalGroundHandler
        {
            set
            {
                mInternationalGroundHandler = value;
            }
            get
            {
                return mInternationalGroundHandler;
            }
        }
        public DateTime CancelAmendedDate
        {
            set
            {
                mCancelAmendedDate = value;
            }
            get
            {
                return mCancelAmendedDate;
            }
        }
        /// <summary>
        /// Written only when the row is inserted. setCommDetails reads it to decide whether
        /// commission counts as deducted for venue-channel bookings.
        /// </summary>
        public Decimal DepositTotal
        {
            get
            {
                return mDepositTotal;
            }
            set
            {
                mDepositTotal = value;
            }
        }
        //Rate Details
        public System.Collections.ArrayList RateDetails
        {
            // Holds rateInfo values. save rewrites the stored rates from this list only when the
            // list is not empty.
            get { return mRateDetails; }
            set { mRateDetails = value; }
        }
        /// <summary>
        /// save refuses to run while this is null or empty, and the first element becomes the main
        /// contact when none is set.
        /// </summary>
        public SdlContact[] Contacts
        {
            get
            {
                return mContacts;
            }
            set
            {
                mContacts = value;
            }
        }
        public string ProductTypeName
        {
            get
            {
                return mProductTypeName;
            }
            set
            {
                mProductTypeName = value;
            }
        }
        public string CreatedBy
        {
            get
            {
                return mCreatedBy;
            }
            set
            {
                mCreatedBy = value;
            }
        }
        /// <summary>
        /// Written to DateCreated on every save, so the value read by load is what keeps the
        /// original creation date.
        /// </summary>
        public DateTime CreatedOn
        {
            get
            {
                return mCreatedOn;
            }
            set
            {
                mCreatedOn = value;
            }
        }
        public bool IsActive
        {
            get
            {
                return mIsActive;
            }
            set
            {
                mIsActive = value;
            }
        }
        #endregion


        /// <summary>
        /// Leaves every field at its default. Call load to fill it from the table, or set
        /// properties before calling save.
        /// </summary>
        public SdlReservation()
        {
        }

        #region Public functions

        /// <summary>
        /// Returns the only contact when there is exactly one, otherwise the contact whose
        /// Row_ContactID equals CRSContactID. With no contacts or no match it returns a new empty
        /// SdlContact, never null.
        /// </summary>
        public SdlContact GetMainContact()
        {
            SdlContact mContact = new SdlContact();
            if (mContacts != null)
            {
                if (mContacts.Length == 1)
                    mContact = mContacts[0];
                else
                {
                    for (int i = 0; i < mContacts.Length; i++)
                        if (mCRSContactID == mContacts[i].Row_ContactID)
                        {
                            mContact = mContacts[i];
                            break;
                        }
                }
            }
            return mContact;
        }

        /// <summary>
        /// True when no channel is set, that is when ChannelID is at or below zero.
        /// </summary>
        public bool FromPMS()
        {
            return (mChannelID <= 0);
        }

        /// <summary>
        /// Checks whether any row names pCRS_GroupID as its group master; finding a first row
        /// answers true.
        /// </summary>
        public static Boolean CheckIfGroupIDExists(int pCRS_GroupID)
        {
            SqlConnection lConn = SdlDB.newConnection();
            try
            {
                String sqlCmd = "Select Row_ReservationID From SdReservations Where CRS_GroupReservationID = @CRS_GroupReservationID";
                SqlCommand cmd = new SqlCommand(sqlCmd, lConn);
                cmd.CommandType = CommandType.Text;
                lConn.Open();
                cmd.Parameters.Add("@CRS_GroupReservationID", SqlDbType.Int).Value = pCRS_GroupID;
                SqlDataReader lRdr = cmd.ExecuteReader();
                if (lRdr.Read())
                {
                    lRdr.Close();
                    lConn.Close();
                    return true;
                }
                else
                {
                    lRdr.Close();
                    lConn.Close();
                    return false;
                }
            }
            catch
            {
                lConn.Close();
                return true;
            }
        }

        /// <summary>
        /// Reads one reservation by row key into this instance, then replaces contacts, rate
        /// details and extras from their own tables. Returns false without a database call for a
        /// key at or below zero, and false when no row matches. Any database error is rethrown,
        /// wrapped with the key.
        /// </summary>
        public Boolean load(int pRow_ReservationID)
        {
            if (pRow_ReservationID <= 0) return false;
            bool mSuccess = false;
            String sqlStr;
            SqlCommand sqlCmd;
            SqlDataReader sqlRdr;
            SqlConnection lConn = SdlDB.newConnection();
            try
            {
                // Columns are read by ordinal below, so this select list and the indexes must
                // change together. The expression after PricePerDayPerPerson joins the room name
                // and its room-type name with a dash into ordinal 71, which is stored as
                // mProductTypeName.
                sqlStr = "SELECT Row_ReservationID,ReservationID,VenueID,ReservationStatusID,ProductID,ChannelID,Voucher,GroupFolio,DepositTotal,PayByID,Adults,Child1,Child2,Child3,PayByChannel,MasterPay,CommissionDeducted,LevyIncluded,CommissionPerc,TaxPerc,LevyPerc,Remarks,WebResNumber,RateName,CommissionAmount,AccommodationTotal,TaxAmount,LevyAmount,PricePerDaySingle,PricePerDayExtraAdult,PricePerDayChild1,PricePerDayChild2,PricePerDayChild3,PricePerDayUnit,DateArrival,DateDeparture,ReservationActionID,LocalGroundHandler,InternationalGroundHandler,CancelAmendedDate,CancelAmendedUserID,PayByName,BookedByName,BookedByTell,BookedByContactPerson,SourceCode,MarketCode,WebUpdated,ProductTypeID,FromPMS,CreatedBy,DateCreated,IsActive,PricePerDaySharing,TimeArrive,TimeDepart,GroupName,NoChargeUnitPrice,NoChargeSingleAdult,NoChargeSharingAdult,NoChargeExtraAdult,NoChargeChild1,NoChargeChild2,NoChargeChild3,CRS_GroupReservationID,CRS_GlobalGroupID,CRS_MustBeCanceled,IsTempStorage,CRSContactID,PMSContactID,PricePerDayPerPerson,(SELECT SdRooms.ProductName + ' - ' + (SELECT SdRoomTypes.ProductTypeName FROM SdRoomTypes WHERE SdRoomTypes.VenueID = SdReservations.VenueID AND SdRoomTypes.ProductTypeID=SdRooms.ProductTypeID) FROM SdRooms WHERE SdRooms.VenueID = SdReservations.VenueID AND SdRooms.ProductID=SdReservations.ProductID),ChargeMasterRoom,NoShow,IsInvoiced,Payment1Amount,Payment1BankDate,Payment1Type,Payment2Amount,Payment2BankDate,Payment2Type,CancelReason,ForceNewTrans,CancelUser,Referral,Held_UserID,FromVenueID,BookedByEmail,LockCommission,AccountID,FromOwnWebsite,OnlineAccommodationTotal,BalanceGuest,BalanceCompany,RateNameID,FromChannelID,NoMove,ReservationText1,ReservationText2,ReservationText3,ReservationText4 FROM SdReservations WHERE Row_ReservationID=" + pRow_ReservationID;
                lConn.Open();
                sqlCmd = new SqlCommand(sqlStr, lConn);
                sqlRdr = sqlCmd.ExecuteReader();
                if (sqlRdr.Read())
                {
                    mSuccess = true;
                    mRow_ReservationID = SdlDB.SQLGetId(sqlRdr, 0);
                    mReservationID = SdlDB.SQLGetId(sqlRdr, 1);
                    mVenueID = SdlDB.SQLGetId(sqlRdr, 2);
                    mReservationStatusID = SdlDB.SQLGetId(sqlRdr, 3);
                    mProductID = SdlDB.SQLGetId(sqlRdr, 4);
                    mChannelID = SdlDB.SQLGetId(sqlRdr, 5);
                    mVoucher = (sqlRdr.IsDBNull(6) ? "" : sqlRdr.GetString(6));
                    mGroupFolio = SdlDB.SQLGetId(sqlRdr, 7);
                    mDepositTotal = (sqlRdr.IsDBNull(8) ? new decimal(0) : sqlRdr.GetDecimal(8));
                    mPayByID = SdlDB.SQLGetId(sqlRdr, 9);
                    mAdults = (sqlRdr.IsDBNull(10) ? (short)0 : sqlRdr.GetInt16(10));
                    mChild1 = (sqlRdr.IsDBNull(11) ? (short)0 : sqlRdr.GetInt16(11));
                    mChild2 = (sqlRdr.IsDBNull(12) ? (short)0 : sqlRdr.GetInt16(12));
                    mChild3 = (sqlRdr.IsDBNull(13) ? (short)0 : sqlRdr.GetInt16(13));
                    mPayByChannel = ((sqlRdr.IsDBNull(14) ? false : sqlRdr.GetBoolean(14)));
                    mCommissionDeducted = ((sqlRdr.IsDBNull(16) ? false : sqlRdr.GetBoolean(16)));
                    mLevyIncluded = ((sqlRdr.IsDBNull(17) ? false : sqlRdr.GetBoolean(17)));
                    mCommissionPerc = (sqlRdr.IsDBNull(18) ? 0.0f : sqlRdr.GetFloat(18));
                    mTaxPerc = (sqlRdr.IsDBNull(19) ? 0.0f : sqlRdr.GetFloat(19));
                    mLevyPerc = (sqlRdr.IsDBNull(20) ? 0.0f : sqlRdr.GetFloat(20));
                    mRemarks = (sqlRdr.IsDBNull(21) ? "" : sqlRdr.GetString(21));
                    mWebResNumber = (sqlRdr.IsDBNull(22) ? "" : sqlRdr.GetString(22));
                    mRateName = (sqlRdr.IsDBNull(23) ? "" : sqlRdr.GetString(23));
                    mCommissionAmount = (sqlRdr.IsDBNull(24) ? new decimal(0) : sqlRdr.GetDecimal(24));
                    mAccommodationTotal = (sqlRdr.IsDBNull(25) ? new decimal(0) : sqlRdr.GetDecimal(25));
                    mTaxAmount = (sqlRdr.IsDBNull(26) ? new decimal(0) : sqlRdr.GetDecimal(26));
                    mLevyAmount = (sqlRdr.IsDBNull(27) ? new decimal(0) : sqlRdr.GetDecimal(27));
                    mPricePerDaySingle = (sqlRdr.IsDBNull(28) ? new decimal(0) : sqlRdr.GetDecimal(28));
                    mPricePerDayExtraAdult = (sqlRdr.IsDBNull(29) ? new decimal(0) : sqlRdr.GetDecimal(29));
                    mPricePerDayChild1 = (sqlRdr.IsDBNull(30) ? new decimal(0) : sqlRdr.GetDecimal(30));
                    mPricePerDayChild2 = (sqlRdr.IsDBNull(31) ? new decimal(0) : sqlRdr.GetDecimal(31));
                    mPricePerDayChild3 = (sqlRdr.IsDBNull(32) ? new decimal(0) : sqlRdr.GetDecimal(32));
                    mPricePerDayUnit = (sqlRdr.IsDBNull(33) ? new decimal(0) : sqlRdr.GetDecimal(33));
                    // Null dates fall back to the current time, not to a fixed date.
                    mDateArrival = (sqlRdr.IsDBNull(34) ? DateTime.Now : sqlRdr.GetDateTime(34));
                    mDateDeparture = (sqlRdr.IsDBNull(35) ? DateTime.Now : sqlRdr.GetDateTime(35));
                    mReservationActionID = SdlDB.SQLGetId(sqlRdr, 36);
                    mLocalGroundHandler = (sqlRdr.IsDBNull(37) ? "" : sqlRdr.GetString(37));
                    mInternationalGroundHandler = (sqlRdr.IsDBNull(38) ? "" : sqlRdr.GetString(38));
                    mCancelAmendedDate = (sqlRdr.IsDBNull(39) ? DateTime.Now : sqlRdr.GetDateTime(39));
                    mCancelAmendedUserID = SdlDB.SQLGetId(sqlRdr, 40);
                    mPayByName = (sqlRdr.IsDBNull(41) ? "" : sqlRdr.GetString(41));
                    mBookedByName = (sqlRdr.IsDBNull(42) ? "" : sqlRdr.GetString(42));
                    mBookedByTell = (sqlRdr.IsDBNull(43) ? "" : sqlRdr.GetString(43));
                    mBookedByContactPerson = (sqlRdr.IsDBNull(44) ? "" : sqlRdr.GetString(44));
                    mSourceCode = (sqlRdr.IsDBNull(45) ? "" : sqlRdr.GetString(45));
                    mMarketCode = (sqlRdr.IsDBNull(46) ? "" : sqlRdr.GetString(46));
                    mWebUpdated = ((sqlRdr.IsDBNull(47) ? false : sqlRdr.GetBoolean(47)));
                    mProductTypeID = SdlDB.SQLGetId(sqlRdr,48);
                    
                    mCreatedBy = (sqlRdr.IsDBNull(50) ? "" : sqlRdr.GetString(50));
                    mCreatedOn = (sqlRdr.IsDBNull(51) ? DateTime.Now : sqlRdr.GetDateTime(51));
                    // A null IsActive or ChargeMasterRoom loads as true; every other null flag
                    // loads as false.
                    mIsActive = (sqlRdr.IsDBNull(52) ? true : sqlRdr.GetBoolean(52));
                    mPricePerDaySharing = (sqlRdr.IsDBNull(53) ? new decimal(0) : sqlRdr.GetDecimal(53));
                    mTimeArive = (sqlRdr.IsDBNull(54) ? "12:00" : sqlRdr.GetString(54));
                    mTimeDepart = (sqlRdr.IsDBNull(55) ? "10:30" : sqlRdr.GetString(55));
                    mGroupName = (sqlRdr.IsDBNull(56) ? "" : sqlRdr.GetString(56));

                    // Added for No Charging on Extra type CRS CRS Project
                    mNoChargeUnitPrice = ((sqlRdr.IsDBNull(57) ? false : sqlRdr.GetBoolean(57)));
                    mNoChargeSingleAdult = ((sqlRdr.IsDBNull(58) ? false : sqlRdr.GetBoolean(58)));
                    mNoChargeSharingAdult = ((sqlRdr.IsDBNull(59) ? false : sqlRdr.GetBoolean(59)));
                    mNoChargeExtraAdult = ((sqlRdr.IsDBNull(60) ? false : sqlRdr.GetBoolean(60)));
                    mNoChargeChild1 = ((sqlRdr.IsDBNull(61) ? false : sqlRdr.GetBoolean(61)));
                    mNoChargeChild2 = ((sqlRdr.IsDBNull(62) ? false : sqlRdr.GetBoolean(62)));
                    mNoChargeChild3 = ((sqlRdr.IsDBNull(63) ? false : sqlRdr.GetBoolean(63)));

                    // Null group ids load as -1, the same unset marker the fields start with,
                    // while null contact ids below load as 0.
                    mCRS_GroupID = (sqlRdr.IsDBNull(64) ? -1 : sqlRdr.GetInt32(64));
                    mCRS_GlobalGroupID = (sqlRdr.IsDBNull(65) ? -1 : sqlRdr.GetInt32(65));
                    mCRS_MustBeCanceled = ((sqlRdr.IsDBNull(66) ? false : sqlRdr.GetBoolean(66)));
                    mIsTempStorage = ((sqlRdr.IsDBNull(67) ? false : sqlRdr.GetBoolean(67)));
                    mCRSContactID = (sqlRdr.IsDBNull(68) ? 0 : sqlRdr.GetInt32(68));
                    mPMSContactID = (sqlRdr.IsDBNull(69) ? 0 : sqlRdr.GetInt32(69));
                    mPricePerDayPerPerson = (sqlRdr.IsDBNull(70) ? new decimal(0) : sqlRdr.GetDecimal(70));
                    mProductTypeName = (sqlRdr.IsDBNull(71) ? "" : sqlRdr.GetString(71));
                    mChargeMasterRoom = (sqlRdr.IsDBNull(72) ? true : sqlRdr.GetBoolean(72));
                    mNoShow = ((sqlRdr.IsDBNull(73) ? false : sqlRdr.GetBoolean(73)));
                    mIsInvoiced = ((sqlRdr.IsDBNull(74) ? false : sqlRdr.GetBoolean(74)));

                    mPayment1Amount = (sqlRdr.IsDBNull(75) ? new decimal(0, 0, 0, false, 2) : sqlRdr.GetDecimal(75));
                    mPayment1BankDate = (sqlRdr.IsDBNull(76) ? DateTime.Now : sqlRdr.GetDateTime(76));
                    mPayment1Type = (sqlRdr.IsDBNull(77) ? "" : sqlRdr.GetString(77));
                    mPayment2Amount = (sqlRdr.IsDBNull(78) ? new decimal(0, 0, 0, false, 2) : sqlRdr.GetDecimal(78));
                    mPayment2BankDate = (sqlRdr.IsDBNull(79) ? DateTime.Now : sqlRdr.GetDateTime(79));
                    mPayment2Type = (sqlRdr.IsDBNull(80) ? "" : sqlRdr.GetString(80));
                    mCancelReason = (sqlRdr.IsDBNull(81) ? "" : sqlRdr.GetString(81));
                    mCancelUser = (sqlRdr.IsDBNull(83) ? "" : sqlRdr.GetString(83));
                    mReferral = (sqlRdr.IsDBNull(84) ? "" : sqlRdr.GetString(84));
                    mHeld_UserID = SdlDB.SQLGetId(sqlRdr, 85);
                    mFromVenueID = SdlDB.SQLGetId(sqlRdr, 86);
                    mBookedByEmail = (sqlRdr.IsDBNull(87) ? "" : sqlRdr.GetString(87));
                    mLockCommission = (sqlRdr.IsDBNull(88) ? false : sqlRdr.GetBoolean(88));
                    mAccountID = SdlDB.SQLGetId(sqlRdr, 89);
                    mFromOwnWebsite = (sqlRdr.IsDBNull(90) ? false : sqlRdr.GetBoolean(90));
                    mOnlineAccommodationTotal = (sqlRdr.IsDBNull(91) ? new decimal(0) : sqlRdr.GetDecimal(91));
                    // When either balance column is null, both balances are recomputed from
                    // transactions by SdlTransaction.UpdateBalances instead of being read.
                    if (sqlRdr.IsDBNull(92) || sqlRdr.IsDBNull(93))
                    {
                        Decimal GBalGuest = new decimal(0);
                        Decimal GBalCom = new decimal(0);
                        SdlTransaction.UpdateBalances(mRow_ReservationID, out GBalGuest, out GBalCom);
                        mBalanceGuest = GBalGuest;
                        mBalanceCompany = GBalCom;
                    }
                    else
                    {
                        mBalanceGuest = sqlRdr.GetDecimal(92);
                        mBalanceCompany = sqlRdr.GetDecimal(93);
                    }
                    mRateNameID = SdlDB.SQLGetId(sqlRdr, 94);
                    mFromChannelID = SdlDB.SQLGetId(sqlRdr, 95);
                    mNoMove = (sqlRdr.IsDBNull(96) ? false : sqlRdr.GetBoolean(96));
                    mReservationText1 = (sqlRdr.IsDBNull(97) ? "" : sqlRdr.GetString(97));
                    mReservationText2 = (sqlRdr.IsDBNull(98) ? "" : sqlRdr.GetString(98));
                    mReservationText3 = (sqlRdr.IsDBNull(99) ? "" : sqlRdr.GetString(99));
                    mReservationText4 = (sqlRdr.IsDBNull(100) ? "" : sqlRdr.GetString(100));
                }
                sqlRdr.Close();
                lConn.Close();
                // The side tables are loaded after this reader and connection are closed, each
                // through its own connection. They replace whatever this instance held before.
                mContacts = loadReservationContacts();
                mRateDetails = loadReservationRates();
                mExtraProducts = SdlExtraProduct.LoadAll(mRow_ReservationID);
            }
            catch (Exception e)
            {
                lConn.Close();
                throw new Exception("SdlReservation : Error in Reservations table, could not load Reservation (" + pRow_ReservationID.ToString() + ")'s details...", e);
            }
            return mSuccess;
        }

        /// <summary>
        /// Makes the reservation the master of its own group by setting CRS_GroupReservationID to
        /// its Row_ReservationID. Returns true when a row was changed and rethrows on failure.
        /// </summary>
        public static bool MakeMasterRoom(int pRow_resID)
        {
            bool mSuccess = false;
            string sqlCmd = "";
            SqlCommand cmd;
            SqlConnection lConn = SdlDB.newConnection();
            try
            {
                sqlCmd = "UPDATE SdReservations SET CRS_GroupReservationID=" + SdlDB.SQLSetIdStr(pRow_resID) + " WHERE Row_ReservationID=" + pRow_resID;
                lConn.Open();
                cmd = new SqlCommand(sqlCmd, lConn);
                if (cmd.ExecuteNonQuery() > 0)
                {
                    mSuccess = true;
                }
                lConn.Close();
            }
            catch (Exception e)
            {
                lConn.Close();
                throw new Exception("Could not change the value for the reservation", e);
            }
            return mSuccess;
        }

        /// <summary>
        /// Same as MakeMasterRoom, but for the global group column CRS_GlobalGroupID.
        /// </summary>
        public static bool MakeGlobalMasterRoom(int pRow_resID)
        {
            bool mSuccess = false;
            String sqlCmd = "";
            SqlCommand cmd;
            SqlConnection lConn = SdlDB.newConnection();
            try
            {
                sqlCmd = "UPDATE SdReservations SET CRS_GlobalGroupID=" + SdlDB.SQLSetIdStr(pRow_resID) + " WHERE Row_ReservationID=" + pRow_resID;
                lConn.Open();
                cmd = new SqlCommand(sqlCmd, lConn);
                if (cmd.ExecuteNonQuery() > 0)
                {
                    mSuccess = true;
                }
                lConn.Close();
            }
            catch (Exception e)
            {
                lConn.Close();
                throw new Exception("Could not change the value for the reservation", e);
            }
            return mSuccess;
        }

        /// <summary>
        /// Lists the group masters of a venue: active rows whose Row_ReservationID equals
        /// CRS_GroupReservationID, that are not checked out and that arrive on or after the date
        /// part of pDateArrive. Returns null for a venue id at or below zero or on any error, and
        /// an empty list when nothing matches.
        /// </summary>
        public static ArrayList GetGroups(int pVenueID, DateTime pDateArrive)
        {
            if (pVenueID <= 0) return null;
            String sqlCmd;
            SqlCommand cmd;
            SqlDataReader lRdr;
            groupInfo gInfo;
            ArrayList lAL = new ArrayList();
            SqlConnection lConn = SdlDB.newConnection();
            try
            {
                sqlCmd = "SELECT CRS_GroupReservationID,GroupFolio,GroupName,DateArrival,DateDeparture,InternationalGroundHandler,LocalGroundHandler,ReservationStatusID,BookedByName,BookedByContactPerson,BookedByTell,PayByName,CRS_GlobalGroupID FROM SdReservations WHERE Row_ReservationID=CRS_GroupReservationID AND IsActive=" + SdlDB.SQLBoolean(true) + " AND ReservationStatusID<>" + SdlDB.RSvStatusCheckedOut + " AND DateArrival >= @DateArrive AND VenueID=" + pVenueID;
                lConn.Open();
                cmd = new SqlCommand(sqlCmd, lConn);
                cmd.Parameters.Add("@DateArrive", SqlDbType.DateTime).Value = pDateArrive.Date;
                lRdr = cmd.ExecuteReader();
                while (lRdr.Read())
                {
                    gInfo = new groupInfo();
                    gInfo.CRS_GroupReservationID = SdlDB.SQLGetId(lRdr, 0);
                    gInfo.GroupFolio = SdlDB.SQLGetId(lRdr, 1);
                    gInfo.GroupName = SdlDB.SQLGetString(lRdr, 2);
                    // Arrival and departure are read without a null check; a null there throws,
                    // and the catch turns the whole result into null.
                    gInfo.ArrivalDate = lRdr.GetDateTime(3);
                    gInfo.DepartureDate = lRdr.GetDateTime(4);
                    gInfo.InternationalGroundHandler = SdlDB.SQLGetString(lRdr, 5);
                    gInfo.LocalGroundHandler = SdlDB.SQLGetString(lRdr, 6);
                    gInfo.ReservationStatusID = SdlDB.SQLGetId(lRdr, 7);
                    gInfo.BookedByName = SdlDB.SQLGetString(lRdr, 8);
                    gInfo.BookedByContactPerson = SdlDB.SQLGetString(lRdr, 9);
                    gInfo.BookedByTell = SdlDB.SQLGetString(lRdr, 10);
                    gInfo.PayByName = SdlDB.SQLGetString(lRdr, 11);
                    gInfo.CRS_GlobalGroupID = SdlDB.SQLGetId(lRdr, 12);
                    lAL.Add(gInfo);
                }
                lRdr.Close();
                lConn.Close();
            }
            catch (Exception)
            {
                lConn.Close();
                return null;
            }
            return lAL;
        }

        /// <summary>
        /// Builds report lines for active reservations that are not no-shows, not in temporary
        /// storage and already carry a ReservationID. Their stay must overlap pStartDate to
        /// pEndDate: departure after the start, arrival on or before the end. Filters to one venue
        /// when pVenueID is positive, otherwise to every venue of pChannelID. Returns null when the
        /// start is after the end, or on any error.
        /// </summary>
        public static ArrayList GetReservationReport(DateTime pStartDate, DateTime pEndDate, int pVenueID, int pChannelID, string pSQLWhere)
        {
            int lIndex;
            int lStatus;
            decimal lAccomAmt;
            decimal lVAT;
            string lStatusStr;
            reportInfo rInfo;
            String sqlCmd = "";
            SqlCommand cmd;
            SqlDataReader sqlRdr;
            SqlConnection lConn = SdlDB.newConnection();
            ArrayList lRInfoList = new ArrayList();
            // Checked before the connection is opened, so an inverted range costs no database
            // call.
            if (pStartDate > pEndDate) return null;
            try
            {
                sqlCmd = "SELECT ReservationID,Row_ReservationID,(SELECT TOP 1 ProductName FROM SdRooms WHERE ProductID=SdReservations.ProductID AND VenueID=SdReservations.VenueID),(SELECT TOP 1 ProductTypeName FROM SdRooms WHERE ProductID=SdReservations.ProductID AND VenueID=SdReservations.VenueID),(SELECT ISNULL(SdContacts.FirstName, ' ') + ' ' + ISNULL(SdContacts.LastName, ' ') FROM SdContacts WHERE SdContacts.Row_ContactID = SdReservations.CRSContactID),BookedByName,PayByName,DateArrival,DateDeparture,ReservationStatusID,Adults,Child1,Child2,Child3,PricePerDaySingle,PricePerDaySharing,PricePerDayExtraAdult,PricePerDayUnit,PricePerDayChild1,PricePerDayChild2,PricePerDayChild3,(SELECT SUM((Price * Quantity)) FROM SdExtraProducts WHERE Row_ReservationID=SdReservations.Row_ReservationID),Payment1Amount,Payment2Amount,AccommodationTotal,VenueID FROM SdReservations WHERE DateDeparture>@StartDate AND DateArrival<=@EndDate AND IsActive=" + SdlDB.SQLBoolean(true) + " AND NoShow=" + SdlDB.SQLBoolean(false) + " AND IsTempStorage=" + SdlDB.SQLBoolean(false) + " AND ReservationID IS NOT NULL";
                if (pVenueID > 0)
                    sqlCmd += " AND VenueID=" + pVenueID;
                else
                    sqlCmd += " AND VenueID IN (SELECT VenueID FROM SdVenueChannels WHERE ChannelID=" + pChannelID + ")";
                // pSQLWhere is appended verbatim after the built conditions, so it must begin with
                // its own AND; it must not be null, because Trim is called on it.
                if (pSQLWhere.Trim().Length > 0) sqlCmd += pSQLWhere;
                // Sorted by venue, then ReservationID, so each venue's lines come out together.
                sqlCmd += " ORDER BY VenueID,ReservationID";
                lConn.Open();
                cmd = new SqlCommand(sqlCmd, lConn);
                cmd.Parameters.Add("@StartDate", SqlDbType.DateTime).Value = pStartDate.Date;
                cmd.Parameters.Add("@EndDate", SqlDbType.DateTime).Value = pEndDate.Date;
                sqlRdr = cmd.ExecuteReader();
                while (sqlRdr.Read())
                {
                    // lIndex walks the select list in order, so each read below must match the
                    // column order of the query.
                    lIndex = 0;
                    rInfo = new reportInfo();
                    rInfo.PMSFolio = SdlDB.SQLGetId(sqlRdr, lIndex++);
                    rInfo.CRSFolio = SdlDB.SQLGetId(sqlRdr, lIndex++);
                    rInfo.Room = SdlDB.SQLGetString(sqlRdr, lIndex++);
                    rInfo.RoomType = SdlDB.SQLGetString(sqlRdr, lIndex++);
                    rInfo.GuestName = SdlDB.SQLGetString(sqlRdr, lIndex++);
                    rInfo.BookedBy = SdlDB.SQLGetString(sqlRdr, lIndex++);
                    rInfo.PaymentResponsibility = SdlDB.SQLGetString(sqlRdr, lIndex++);
                    rInfo.ArrivalDate = sqlRdr.GetDateTime(lIndex++);
                    rInfo.DepartureDate = sqlRdr.GetDateTime(lIndex++);
                    lStatus = SdlDB.SQLGetId(sqlRdr, lIndex++);
                    lStatusStr = "";
                    // Status ids outside the five listed leave the Status text empty.
                    switch (lStatus)
                    {
                        case SdlDB.RSvStatusProvisional:
                            lStatusStr = "Provisional";
                            break;
                        case SdlDB.RSvStatusConfirmed:
                            lStatusStr = "Confirmed";
                            break;
                        case SdlDB.RSvStatusInHouse:
                            lStatusStr = "In House";
                            break;
                        case SdlDB.RSvStatusCheckedOut:
                            lStatusStr = "Checked Out";
                            break;
                        case SdlDB.RSvStatusActiveOut:
                            lStatusStr = "Active Out";
                            break;
                    }
                    rInfo.Status = lStatusStr;
                    rInfo.Adults = (sqlRdr.IsDBNull(lIndex) ? (short)0 : sqlRdr.GetInt16(lIndex));
                    lIndex++;
                    rInfo.Child1 = (sqlRdr.IsDBNull(lIndex) ? (short)0 : sqlRdr.GetInt16(lIndex));
                    lIndex++;
                    rInfo.Child2 = (sqlRdr.IsDBNull(lIndex) ? (short)0 : sqlRdr.GetInt16(lIndex));
                    lIndex++;
                    rInfo.Child3 = (sqlRdr.IsDBNull(lIndex) ? (short)0 : sqlRdr.GetInt16(lIndex));
                    lIndex++;
                    rInfo.SingleRate = (sqlRdr.IsDBNull(lIndex) ? new decimal(0) : sqlRdr.GetDecimal(lIndex));
                    lIndex++;
                    rInfo.SharingRate = (sqlRdr.IsDBNull(lIndex) ? new decimal(0) : sqlRdr.GetDecimal(lIndex));
                    lIndex++;
                    rInfo.ExtraRate = (sqlRdr.IsDBNull(lIndex) ? new decimal(0) : sqlRdr.GetDecimal(lIndex));
                    lIndex++;
                    rInfo.UnitRate = (sqlRdr.IsDBNull(lIndex) ? new decimal(0) : sqlRdr.GetDecimal(lIndex));
                    lIndex++;
                    rInfo.Child1Rate = (sqlRdr.IsDBNull(lIndex) ? new decimal(0) : sqlRdr.GetDecimal(lIndex));
                    lIndex++;
                    rInfo.Child2Rate = (sqlRdr.IsDBNull(lIndex) ? new decimal(0) : sqlRdr.GetDecimal(lIndex));
                    lIndex++;
                    rInfo.Child3Rate = (sqlRdr.IsDBNull(lIndex) ? new decimal(0) : sqlRdr.GetDecimal(lIndex));
                    lIndex++;
                    // Accommodation is priced from the rates and guest counts already read, not
                    // from the stored AccommodationTotal, so only nights inside the report range
                    // count.
                    lAccomAmt = getReportAccomAmount(rInfo, pStartDate, pEndDate);
                    lVAT = getReportVATAmount(lAccomAmt);
                    rInfo.VatAmount = lVAT;
                    rInfo.AccomInclVAT = lAccomAmt;
                    rInfo.AccomExclVAT = lAccomAmt - lVAT;
                    rInfo.Extras = (sqlRdr.IsDBNull(lIndex) ? new decimal(0) : sqlRdr.GetDecimal(lIndex));
                    lIndex++;
                    rInfo.Payment1 = (sqlRdr.IsDBNull(lIndex) ? new decimal(0) : sqlRdr.GetDecimal(lIndex));
                    lIndex++;
                    rInfo.Payment2 = (sqlRdr.IsDBNull(lIndex) ? new decimal(0) : sqlRdr.GetDecimal(lIndex));
                    lIndex++;
                    rInfo.Balance = (sqlRdr.IsDBNull(lIndex) ? new decimal(0) : sqlRdr.GetDecimal(lIndex));
                    lIndex++;
                    rInfo.VenueID = (sqlRdr.IsDBNull(lIndex) ? 0 : sqlRdr.GetInt32(lIndex));
                    lRInfoList.Add(rInfo);
                }
                sqlRdr.Close();
                lConn.Close();
            }
            catch
            {
                lConn.Close();
                return null;
            }
            return lRInfoList;
        }

        /// <summary>
        /// Counts the nights of a stay inside the report range and prices them. There are four
        /// cases: starting on or before the range and leaving inside it, wholly inside, starting
        /// inside and leaving after, and spanning the whole range. A stay that matches none of them
        /// counts 0 nights. The tests compare full DateTime values, while night counts use date
        /// parts only.
        /// </summary>
        private static decimal getReportAccomAmount(reportInfo pInfo, DateTime pStartDate, DateTime pEndDate)
        {
            decimal mAccomAmt = new decimal(0);
            int mDays = 0;
            if (pInfo.ArrivalDate <= pStartDate && pInfo.DepartureDate > pStartDate && pInfo.DepartureDate <= pEndDate)
            {
                // Example: range 10th to 20th and stay 8th to 12th give 12 - 10 = 2 nights.
                mDays = (pInfo.DepartureDate.Date - pStartDate.Date).Days;
            }
            else if (pInfo.ArrivalDate >= pStartDate && pInfo.DepartureDate <= pEndDate)
            {
                // Example: a stay from the 12th to the 15th inside a range from the 10th to the
                // 20th gives 3 nights.
                mDays = (pInfo.DepartureDate.Date - pInfo.ArrivalDate.Date).Days;
            }
            else if (pInfo.ArrivalDate >= pStartDate && pInfo.ArrivalDate <= pEndDate && pInfo.DepartureDate > pEndDate)
            {
                // The range's end day counts as a night here. Example: range 10th to 20th and stay
                // 18th to 25th give 20 - 18 + 1 = 3 nights.
                mDays = (pEndDate.Date - pInfo.ArrivalDate.Date).Days + 1;
            }
            else if (pInfo.ArrivalDate < pStartDate && pInfo.DepartureDate > pEndDate)
            {
                // Example: range 10th to 20th and stay 5th to 25th give 20 - 10 + 1 = 11 nights.
                mDays = (pEndDate.Date - pStartDate.Date).Days + 1;
            }
            // A positive unit rate is charged per night, regardless of guests and children.
            // Otherwise the first positive of the single, sharing and extra rates is multiplied by
            // the adult count, and each child band is added. Example: sharing 400 with 2 adults,
            // one Child1 at 100, over 3 nights gives 400 × 2 × 3 + 100 × 3 = 2700.
            if (pInfo.UnitRate > new decimal(0))
            {
                mAccomAmt = pInfo.UnitRate * mDays;
            }
            else
            {
                if (pInfo.SingleRate > new decimal(0))
                {
                    mAccomAmt = (pInfo.SingleRate * pInfo.Adults) * mDays;
                }
                else if (pInfo.SharingRate > new decimal(0))
                {
                    mAccomAmt = (pInfo.SharingRate * pInfo.Adults) * mDays;
                }
                else if (pInfo.ExtraRate > new decimal(0))
                {
                    mAccomAmt = (pInfo.ExtraRate * pInfo.Adults) * mDays;
                }
                mAccomAmt += (pInfo.Child1Rate * pInfo.Child1) * mDays;
                mAccomAmt += (pInfo.Child2Rate * pInfo.Child2) * mDays;
                mAccomAmt += (pInfo.Child3Rate * pInfo.Child3) * mDays;
            }
            return mAccomAmt;
        }

        /// <summary>
        /// Takes the tax share out of a tax-inclusive amount at a 14 percent rate, computing amount
        /// × 14 / 114. Example: 1140 gives 140, leaving 1000 excluding tax.
        /// </summary>
        private static decimal getReportVATAmount(decimal pAccomTotal)
        {
            return (((pAccomTotal * 14) / (114 * 1)));
        }

        /// <summary>
        /// Loads every active member of the group whose master is pGroupID; the master itself is
        /// included, since its CRS_GroupReservationID equals its own key. Returns null for pGroupID
        /// at or below zero, or when no member loads.
        /// </summary>
        public static SdlReservation[] LoadGroup(int pGroupID)
        {
            SdlReservation lRes;
            SdlReservation[] lReservations = null;
            string sqlStr = "";
            SqlCommand sqlCmd;
            SqlDataReader sqlRdr;
            SqlConnection lConn = SdlDB.newConnection();
            try
            {
                if (pGroupID <= 0) return lReservations;
                sqlStr = "SELECT Row_ReservationID FROM SdReservations WHERE CRS_GroupReservationID=" + pGroupID + " AND IsActive=" + SdlDB.SQLBoolean(true);
                lConn.Open();
                sqlCmd = new SqlCommand(sqlStr, lConn);
                sqlRdr = sqlCmd.ExecuteReader();
                while (sqlRdr.Read())
                {
                    lRes = new SdlReservation();
                    // load is called while this reader is still open; load uses its own connection
                    // for that.
                    if (lRes.load(SdlDB.SQLGetId(sqlRdr, 0)))
                    {
                        addResToResArray(lRes, ref lReservations);
                    }
                }
                sqlRdr.Close();
                lConn.Close();
            }
            catch (Exception e)
            {
                lConn.Close();
                throw new Exception("SdlReservation : Error in Reservations table, could not load Reservations...", e);
            }
            return lReservations;
        }

        /// <summary>
        /// Marks every not-yet-transmitted reservation of the venue as transmitted and clears its
        /// WebUpdated flag, in one update.
        /// </summary>
        public static void TransmitReservations(int pVenueID)
        {
            SqlConnection lConn = null;
            try
            {
                lConn = SdlDB.newConnection();
                String sqlCmd = "Update SdReservations Set IsTransmited=@IsTransmited,WebUpdated=@WebUpdated Where VenueID=@VenueID AND IsTransmited=@IsTransmitedWhere";
                SqlCommand cmd = new SqlCommand(sqlCmd, lConn);
                lConn.Open();
                cmd.Parameters.Add("@IsTransmited", SqlDbType.Bit).Value = true;
                cmd.Parameters.Add("@WebUpdated", SqlDbType.Bit).Value = false;
                cmd.Parameters.Add("@VenueID", SqlDbType.Int).Value = pVenueID;
                cmd.Parameters.Add("@IsTransmitedWhere", SqlDbType.Bit).Value = false;
                cmd.ExecuteNonQuery();
                lConn.Close();
            }
            catch (Exception e)
            {
                lConn.Close();
                throw new Exception("SdlReservation : Error in Reservations table, could not Update Transmit Reservations...", e);
            }
        }

        /// <summary>
        /// Loads every reservation that shares pCRS_GlobalGroupID, cancelled ones included, since
        /// no IsActive filter is applied. Returns null when none load.
        /// </summary>
        public static SdlReservation[] LoadGlobalGroup(int pCRS_GlobalGroupID)
        {
            SdlReservation lRes;
            SdlReservation[] lReservations = null;
            string sqlStr;
            SqlCommand sqlCmd;
            SqlDataReader sqlRdr;
            SqlConnection lConn = SdlDB.newConnection();
            try
            {
                sqlStr = "SELECT Row_ReservationID FROM SdReservations WHERE CRS_GlobalGroupID=" + pCRS_GlobalGroupID;
                lConn.Open();
                sqlCmd = new SqlCommand(sqlStr, lConn);
                sqlRdr = sqlCmd.ExecuteReader();
                while (sqlRdr.Read())
                {
                    lRes = new SdlReservation();
                    if (lRes.load(SdlDB.SQLGetId(sqlRdr, 0)))
                    {
                        addResToResArray(lRes, ref lReservations);
                    }
                }
                sqlRdr.Close();
                lConn.Close();
            }
            catch (Exception e)
            {
                lConn.Close();
                throw new Exception("SdlReservation : Error in Reservations table, could not load Reservations...", e);
            }
            return lReservations;
        }

        /// <summary>
        /// Queues an availability resend for the range and room currently stored on a reservation,
        /// pending for every sync target. Does nothing for a key at or below zero or a missing row.
        /// ChangeDate calls it before and after moving the dates, so both the old and the new range
        /// are queued.
        /// </summary>
        private static void updateAvail(int pRow_ReservationID)
        {
            if (pRow_ReservationID > 0)
            {
                bool mFound = false;
                int mVenueID = -1;
                int lProdID = -1;
                DateTime lDA = System.DateTime.Now.Date;
                DateTime lDD = System.DateTime.Now.Date;
                String sqlCmd;
                SqlCommand cmd;
                SqlDataReader lRdr;
                SqlConnection lConn = SdlDB.newConnection();
                try
                {
                    sqlCmd = "SELECT VenueID,ProductID,DateArrival,DateDeparture FROM SdReservations WHERE Row_ReservationID=" + pRow_ReservationID;
                    lConn.Open();
                    cmd = new SqlCommand(sqlCmd, lConn);
                    lRdr = cmd.ExecuteReader();
                    if (lRdr.Read())
                    {
                        mFound = true;
                        mVenueID = SdlDB.SQLGetId(lRdr, 0);
                        lProdID = SdlDB.SQLGetId(lRdr, 1);
                        // Null dates fall back to now. A range whose two dates are then equal is
                        // skipped later by getReservations.
                        lDA = (lRdr.IsDBNull(2) ? System.DateTime.Now : lRdr.GetDateTime(2));
                        lDD = (lRdr.IsDBNull(3) ? System.DateTime.Now : lRdr.GetDateTime(3));
                    }
                    lRdr.Close();
                    lConn.Close();
                }
                catch (Exception e)
                {
                    lConn.Close();
                    throw new Exception("SdlReservation : Error in Reservations table, could not load Reservation (" + pRow_ReservationID.ToString() + ")'s details...", e);
                }
                if (mFound)
                    updateAvail(lDA, lDD, lProdID, pRow_ReservationID, mVenueID);
            }
        }


        /// <summary>
        /// Called by save before the write, while the table still holds the old values. When the
        /// stored dates or room differ from the new ones, the old range is queued as well, so the
        /// freed nights get resent. The new range is always queued, even for a key at or below
        /// zero. Example: moving from the 1st–5th to the 3rd–8th queues both ranges.
        /// </summary>
        private void updateAvail(int pRow_ReservationID, DateTime pStartDate, DateTime pEndDate, int pProductID, int pVenueID)
        {
            if (pRow_ReservationID > 0)
            {
                bool mFound = false;
                int lProdID = -1;
                DateTime lDA = System.DateTime.Now.Date;
                DateTime lDD = System.DateTime.Now.Date;
                String sqlCmd;
                SqlCommand cmd;
                SqlDataReader lRdr;
                SqlConnection lConn = SdlDB.newConnection();
                try
                {
                    sqlCmd = "SELECT ProductID,DateArrival,DateDeparture FROM SdReservations WHERE Row_ReservationID=" + pRow_ReservationID;
                    lConn.Open();
                    cmd = new SqlCommand(sqlCmd, lConn);
                    lRdr = cmd.ExecuteReader();
                    if (lRdr.Read())
                    {
                        mFound = true;
                        lProdID = SdlDB.SQLGetId(lRdr, 0);
                        lDA = (lRdr.IsDBNull(1) ? System.DateTime.Now : lRdr.GetDateTime(1));
                        lDD = (lRdr.IsDBNull(2) ? System.DateTime.Now : lRdr.GetDateTime(2));
                    }
                    lRdr.Close();
                    lConn.Close();
                }
                catch (Exception e)
                {
                    lConn.Close();
                    throw new Exception("SdlReservation : Error in Reservations table, could not load Reservation (" + pRow_ReservationID.ToString() + ")'s details...", e);
                }
                // Dates are compared by day only, so a change in the time of day alone does not
                // queue the old range.
                if (mFound && (lDA.Date != pStartDate.Date || lDD.Date != pEndDate.Date || lProdID != pProductID))
                    updateAvail(lDA, lDD, lProdID, pRow_ReservationID, pVenueID);
            }
            updateAvail(pStartDate, pEndDate, pProductID, pRow_ReservationID, pVenueID);
        }

        /// <summary>
        /// Queues a range with every Updated_ flag false, so every sync target picks it up.
        /// </summary>
        private static void updateAvail(DateTime pStartDate, DateTime pEndDate, int pProductID, int pRow_ReservationID, int pVenueID)
        {
            updateAvail(pStartDate, pEndDate, pProductID, pRow_ReservationID, pVenueID, false, false, false, false, false);
        }

        /// <summary>
        /// Queues a range that only the named sync target still needs: its flag is written false
        /// and every other flag true, so getReservations for the other targets skips the row. The
        /// reservation key is passed on as -1.
        /// </summary>
        public static void UpdateAvail(DateTime pStartDate, DateTime pEndDate, int pProductID, int pVenueID, SyncType pSyncType)
        {
            bool pUpdateeRes = true;
            bool pUpdateIn1 = true;
            bool pUpdateStaah = true;
            bool pUpdateSiteMinder = true;
            bool pUpdateBookingCom = true;
            switch (pSyncType)
            {
                case SyncType.In1:
                    pUpdateIn1 = false;
                    break;
                case SyncType.eRes:
                    pUpdateeRes = false;
                    break;
                case SyncType.Staah:
                    pUpdateStaah = false;
                    break;
                case SyncType.SiteMinder:
                    pUpdateSiteMinder = false;
                    break;
                case SyncType.BookingCom:
                    pUpdateBookingCom = false;
                    break;
            }
            updateAvail(pStartDate, pEndDate, pProductID, -1, pVenueID, pUpdateeRes, pUpdateIn1, pUpdateStaah, pUpdateSiteMinder, pUpdateBookingCom);
        }

        /// <summary>
        /// Inserts one SdAvailability row for the date parts of the range. The key comes from
        /// SdlDB.getNextValue on the open connection. A negative key aborts with an exception, and
        /// any failure is rethrown as Could not update availability.
        /// </summary>
        private static void updateAvail(DateTime pStartDate, DateTime pEndDate, int pProductID, int pRow_ReservationID, int pVenueID, bool pUpdated_eRes, bool pUpdated_In1, bool pUpdated_Staah, bool pUpdated_SiteMinder, bool pUpdated_BookingCom)
        {
            String sqlCmd = "";
            SqlCommand cmd;
            SqlConnection lConn = SdlDB.newConnection();
            try
            {
                sqlCmd = "INSERT INTO SdAvailability (AvailabilityID,ProductID,Row_ReservationID,VenueID,StartDate,EndDate,Updated_eRes,Updated_In1,Updated_Staah,Updated_SiteMinder,Updated_BookingCom ) VALUES (@AvailabilityID,@ProductID,@Row_ReservationID,@VenueID,@StartDate,@EndDate,@Updated_eRes,@Updated_In1,@Updated_Staah,@Updated_SiteMinder,@Updated_BookingCom)";
                lConn.Open();
                int lNextID = SdlDB.getNextValue(lConn, "AvailabilityID", "SdAvailability");
                if (lNextID < 0)
                {
                    throw new Exception("SdAvailability Error: Availability Sequence returned -1");
                }
                cmd = new SqlCommand(sqlCmd, lConn);
                cmd.Parameters.Add("@AvailabilityID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(lNextID);
                cmd.Parameters.Add("@ProductID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(pProductID);
                cmd.Parameters.Add("@Row_ReservationID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(pRow_ReservationID);
                cmd.Parameters.Add("@VenueID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(pVenueID);
                cmd.Parameters.Add("@StartDate", SqlDbType.DateTime).Value = pStartDate.Date;
                cmd.Parameters.Add("@EndDate", SqlDbType.DateTime).Value = pEndDate.Date;
                cmd.Parameters.Add("@Updated_eRes", SqlDbType.Bit).Value = pUpdated_eRes;
                cmd.Parameters.Add("@Updated_In1", SqlDbType.Bit).Value = pUpdated_In1;
                cmd.Parameters.Add("@Updated_Staah", SqlDbType.Bit).Value = pUpdated_Staah;
                cmd.Parameters.Add("@Updated_SiteMinder", SqlDbType.Bit).Value = pUpdated_SiteMinder;
                cmd.Parameters.Add("@Updated_BookingCom", SqlDbType.Bit).Value = pUpdated_BookingCom;
                cmd.ExecuteNonQuery();
                lConn.Close();
            }
            catch (Exception e)
            {
                lConn.Close();
                throw new Exception("Could not update availability", e);
            }
        }

        /// <summary>
        /// Saves with rates and extras.
        /// </summary>
        public bool save()
        {
            return save(true);
        }
        /// <summary>
        /// Saves with extras; saveRates controls whether the price columns are written on update.
        /// </summary>
        public bool save(bool saveRates)
        {
            return save(saveRates, true);
        }

        /// <summary>
        /// Inserts or updates the reservation, then rewrites its contacts, rates and extras.
        /// Returns false without writing when no venue or no contact is set, or when no room of the
        /// product type exists. Otherwise returns whether the main insert or update changed a row.
        /// Errors from the main write and from the side tables are rethrown, wrapped with the row
        /// key.
        /// </summary>
        public bool save(bool saveRates, bool saveExtras)
        {
            if (mVenueID <= 0) return false;
            if (mContacts == null) return false;
            if (mContacts.Length <= 0) return false;
            bool mSuccess = false;
            bool mSaveAccount = false;
            String sqlCmd;
            SqlCommand cmd;
            SqlConnection lConn = SdlDB.newConnection();
            try
            {
                // Without a room, the first free room of the product type for the stay is taken.
                // With none free, the reservation goes to temporary storage on any room of that
                // type, so the write never runs without a product id.
                if (mProductID <= 0)
                {
                    mProductID = SdlRoom.getFirstAvailRoom(mProductTypeID, mDateArrival.Date, mDateDeparture.Date, mVenueID);
                    if (mProductID <= 0)
                    {
                        mIsTempStorage = true;
                        mProductID = SdlRoom.getProductID(mProductTypeID, mVenueID);
                        if (mProductID <= 0)
                        {
                            return false;
                        }
                    }
                }
                // Commission fields are recomputed from account, channel or venue settings on
                // every save, overwriting whatever the caller set.
                setCommDetails();
                // Resolves the row key. An unset key is looked up from ReservationID and VenueID,
                // and a key that no longer exists in the table is reset to -1, which turns this
                // save into an insert.
                if (mRow_ReservationID <= 0)
                {
                    if (mReservationID > 0)
                        mRow_ReservationID = getRow_ReservationID();
                }
                else if (SdlDB.countRows("SdReservations", " WHERE Row_ReservationID=" + mRow_ReservationID, SdlDB.newConnection()) <= 0)
                    mRow_ReservationID = -1;
                // Insert path: a new key is drawn, and saveRates and mSaveAccount are forced on,
                // because the INSERT text names the price, AccountID and OnlineAccommodationTotal
                // columns and needs their parameters.
                if (mRow_ReservationID <= 0)
                {
                    mSaveAccount = true;
                    saveRates = true;
                    mRow_ReservationID = SdlDB.getNextValue(lConn, "Row_ReservationID", "SdReservations");
                    if (mRow_ReservationID < 0)
                    {
                        throw new Exception("SdlReservation : Error: Reservation Sequence returned -1");
                    }
                    sqlCmd = "INSERT INTO SdReservations (ReservationID,VenueID,ReservationStatusID,ProductID,ChannelID,GroupFolio,DepositTotal,PayByID,Adults,Child1,Child2,Child3,PayByChannel,CommissionDeducted,LevyIncluded,CommissionPerc,TaxPerc,LevyPerc,Remarks,WebResNumber,RateName,CommissionAmount,AccommodationTotal,TaxAmount,LevyAmount,PricePerDaySingle,PricePerDaySharing,PricePerDayExtraAdult,PricePerDayUnit,PricePerDayChild1,PricePerDayChild2,PricePerDayChild3,NoChargeSingleAdult,NoChargeSharingAdult,NoChargeExtraAdult,NoChargeUnitPrice,NoChargeChild1,NoChargeChild2,NoChargeChild3,PricePerDayPerPerson,DateArrival,DateDeparture,ReservationActionID,LocalGroundHandler,InternationalGroundHandler,CancelAmendedDate,CancelAmendedUserID,Voucher,PayByName,BookedByName,BookedByTell,BookedByContactPerson,SourceCode,MarketCode,WebUpdated,ProductTypeID,CreatedBy,DateCreated,IsActive,TimeArrive,TimeDepart,GroupName,CRS_GroupReservationID,CRS_GlobalGroupID,CRS_MustBeCanceled,IsTempStorage,CRSContactID,PMSContactID,ChargeMasterRoom,NoShow,IsInvoiced,Payment1Amount,Payment1BankDate,Payment1Type,Payment2Amount,Payment2BankDate,Payment2Type,CancelReason,CancelUser,HeldDate,Held_UserID,Referral,FromVenueID,BookedByEmail,LockCommission,AccountID,FromOwnWebsite,OnlineAccommodationTotal,RateNameID,FromChannelID,NoMove,ReservationText1,ReservationText2,ReservationText3,ReservationText4,Row_ReservationID )VALUES (@ReservationID,@VenueID,@ReservationStatusID,@ProductID,@ChannelID,@GroupFolio,@DepositTotal,@PayByID,@Adults,@Child1,@Child2,@Child3,@PayByChannel,@CommissionDeducted,@LevyIncluded,@CommissionPerc,@TaxPerc,@LevyPerc,@Remarks,@WebResNumber,@RateName,@CommissionAmount,@AccommodationTotal,@TaxAmount,@LevyAmount,@PricePerDaySingle,@PricePerDaySharing,@PricePerDayExtraAdult,@PricePerDayUnit,@PricePerDayChild1,@PricePerDayChild2,@PricePerDayChild3,@NoChargeSingleAdult,@NoChargeSharingAdult,@NoChargeExtraAdult,@NoChargeUnitPrice,@NoChargeChild1,@NoChargeChild2,@NoChargeChild3,@PricePerDayPerPerson,@DateArrival,@DateDeparture,@ReservationActionID,@LocalGroundHandler,@InternationalGroundHandler,@CancelAmendedDate,@CancelAmendedUserID,@Voucher,@PayByName,@BookedByName,@BookedByTell,@BookedByContactPerson,@SourceCode,@MarketCode,@WebUpdated,@ProductTypeID,@CreatedBy,@DateCreated,@IsActive,@TimeArrive,@TimeDepart,@GroupName,@CRS_GroupReservationID,@CRS_GlobalGroupID,@CRS_MustBeCanceled,@IsTempStorage,@CRSContactID,@PMSContactID,@ChargeMasterRoom,@NoShow,@IsInvoiced,@Payment1Amount,@Payment1BankDate,@Payment1Type,@Payment2Amount,@Payment2BankDate,@Payment2Type,@CancelReason,@CancelUser,@HeldDate,@Held_UserID,@Referral,@FromVenueID,@BookedByEmail,@LockCommission,@AccountID,@FromOwnWebsite,@OnlineAccommodationTotal,@RateNameID,@FromChannelID,@NoMove,@ReservationText1,@ReservationText2,@ReservationText3,@ReservationText4,@Row_ReservationID)";
                }
                else
                {
                    sqlCmd = "UPDATE SdReservations SET ReservationID=@ReservationID,VenueID=@VenueID,ReservationStatusID=@ReservationStatusID,ProductID=@ProductID,ChannelID=@ChannelID,GroupFolio=@GroupFolio,PayByID=@PayByID,Adults=@Adults,Child1=@Child1,Child2=@Child2,Child3=@Child3,PayByChannel=@PayByChannel,CommissionDeducted=@CommissionDeducted,LevyIncluded=@LevyIncluded,CommissionPerc=@CommissionPerc,TaxPerc=@TaxPerc,LevyPerc=@LevyPerc,Remarks=@Remarks,WebResNumber=@WebResNumber,RateName=@RateName,CommissionAmount=@CommissionAmount,AccommodationTotal=@AccommodationTotal,TaxAmount=@TaxAmount,LevyAmount=@LevyAmount";
                    // With saveRates false, the price and no-charge columns keep their stored
                    // values.
                    if (saveRates)
                    {
                        sqlCmd += ",PricePerDaySingle=@PricePerDaySingle,PricePerDaySharing=@PricePerDaySharing,PricePerDayExtraAdult=@PricePerDayExtraAdult,PricePerDayUnit=@PricePerDayUnit,PricePerDayChild1=@PricePerDayChild1,PricePerDayChild2=@PricePerDayChild2,PricePerDayChild3=@PricePerDayChild3,NoChargeSingleAdult=@NoChargeSingleAdult,NoChargeSharingAdult=@NoChargeSharingAdult,NoChargeExtraAdult=@NoChargeExtraAdult,NoChargeUnitPrice=@NoChargeUnitPrice,NoChargeChild1=@NoChargeChild1,NoChargeChild2=@NoChargeChild2,NoChargeChild3=@NoChargeChild3,PricePerDayPerPerson=@PricePerDayPerPerson";
                    }
                    // The UPDATE leaves out AccountID, OnlineAccommodationTotal and DepositTotal,
                    // so those keep the values written at insert.
                    sqlCmd += ",DateArrival=@DateArrival,DateDeparture=@DateDeparture,ReservationActionID=@ReservationActionID,LocalGroundHandler=@LocalGroundHandler,InternationalGroundHandler=@InternationalGroundHandler,CancelAmendedDate=@CancelAmendedDate,CancelAmendedUserID=@CancelAmendedUserID,Voucher=@Voucher,PayByName=@PayByName,BookedByName=@BookedByName,BookedByTell=@BookedByTell,BookedByContactPerson=@BookedByContactPerson,SourceCode=@SourceCode,MarketCode=@MarketCode,WebUpdated=@WebUpdated,ProductTypeID=@ProductTypeID,CreatedBy=@CreatedBy,DateCreated=@DateCreated,IsActive=@IsActive,TimeArrive=@TimeArrive,TimeDepart=@TimeDepart,GroupName=@GroupName,CRS_GroupReservationID=@CRS_GroupReservationID,CRS_GlobalGroupID=@CRS_GlobalGroupID,CRS_MustBeCanceled=@CRS_MustBeCanceled,IsTempStorage=@IsTempStorage,CRSContactID=@CRSContactID,PMSContactID=@PMSContactID,ChargeMasterRoom=@ChargeMasterRoom,NoShow=@NoShow,IsInvoiced=@IsInvoiced,Payment1Amount=@Payment1Amount,Payment1BankDate=@Payment1BankDate,Payment1Type=@Payment1Type,Payment2Amount=@Payment2Amount,Payment2BankDate=@Payment2BankDate,Payment2Type=@Payment2Type,CancelReason=@CancelReason,CancelUser=@CancelUser,HeldDate=@HeldDate,Held_UserID=@Held_UserID,Referral=@Referral,FromVenueID=@FromVenueID,BookedByEmail=@BookedByEmail,LockCommission=@LockCommission,FromOwnWebsite=@FromOwnWebsite,RateNameID=@RateNameID,FromChannelID=@FromChannelID,NoMove=@NoMove,ReservationText1=@ReservationText1,ReservationText2=@ReservationText2,ReservationText3=@ReservationText3,ReservationText4=@ReservationText4 WHERE Row_ReservationID=@Row_ReservationID";
                }
                lConn.Open();
                cmd = new SqlCommand(sqlCmd, lConn);
                cmd.Parameters.Add("@ReservationID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mReservationID);
                cmd.Parameters.Add("@VenueID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mVenueID);
                cmd.Parameters.Add("@ReservationStatusID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mReservationStatusID);
                cmd.Parameters.Add("@ProductID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mProductID);
                cmd.Parameters.Add("@ChannelID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mChannelID);
                cmd.Parameters.Add("@GroupFolio", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mGroupFolio);
                cmd.Parameters.Add("@DepositTotal", SqlDbType.Decimal).Value = mDepositTotal;
                cmd.Parameters.Add("@PayByID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mPayByID);
                cmd.Parameters.Add("@Adults", SqlDbType.SmallInt).Value = mAdults;
                cmd.Parameters.Add("@Child1", SqlDbType.SmallInt).Value = mChild1;
                cmd.Parameters.Add("@Child2", SqlDbType.SmallInt).Value = mChild2;
                cmd.Parameters.Add("@Child3", SqlDbType.SmallInt).Value = mChild3;
                cmd.Parameters.Add("@PayByChannel", SqlDbType.Bit).Value = mPayByChannel;
                cmd.Parameters.Add("@CommissionDeducted", SqlDbType.Bit).Value = mCommissionDeducted;
                cmd.Parameters.Add("@LevyIncluded", SqlDbType.Bit).Value = mLevyIncluded;
                cmd.Parameters.Add("@CommissionPerc", SqlDbType.Real).Value = mCommissionPerc;
                cmd.Parameters.Add("@TaxPerc", SqlDbType.Real).Value = mTaxPerc;
                cmd.Parameters.Add("@LevyPerc", SqlDbType.Real).Value = mLevyPerc;
                cmd.Parameters.Add("@Remarks", SqlDbType.VarChar).Value = SdlDB.setStringPar(mRemarks, true);
                // A VCS reference replaces the web reservation number with S, the row key, a dash
                // and the reference. Example: key 1234 and reference AB7 give S1234-AB7. This runs
                // after the key is resolved, so a new row gets its new key.
                if (!string.IsNullOrEmpty(mVCSReference))
                    mWebResNumber = "S" + mRow_ReservationID.ToString() + "-" + mVCSReference;
                cmd.Parameters.Add("@WebResNumber", SqlDbType.VarChar).Value = SdlDB.setStringPar(mWebResNumber, true);
                cmd.Parameters.Add("@RateName", SqlDbType.VarChar).Value = SdlDB.setStringPar(mRateName, true);
                cmd.Parameters.Add("@CommissionAmount", SqlDbType.Decimal).Value = mCommissionAmount;
                cmd.Parameters.Add("@AccommodationTotal", SqlDbType.Decimal).Value = mAccommodationTotal;
                cmd.Parameters.Add("@TaxAmount", SqlDbType.Decimal).Value = mTaxAmount;
                cmd.Parameters.Add("@LevyAmount", SqlDbType.Decimal).Value = mLevyAmount;
                if (saveRates)
                {
                    cmd.Parameters.Add("@PricePerDaySingle", SqlDbType.Decimal).Value = mPricePerDaySingle;
                    cmd.Parameters.Add("@PricePerDaySharing", SqlDbType.Decimal).Value = mPricePerDaySharing;
                    cmd.Parameters.Add("@PricePerDayExtraAdult", SqlDbType.Decimal).Value = mPricePerDayExtraAdult;
                    cmd.Parameters.Add("@PricePerDayUnit", SqlDbType.Decimal).Value = mPricePerDayUnit;
                    cmd.Parameters.Add("@PricePerDayChild1", SqlDbType.Decimal).Value = mPricePerDayChild1;
                    cmd.Parameters.Add("@PricePerDayChild2", SqlDbType.Decimal).Value = mPricePerDayChild2;
                    cmd.Parameters.Add("@PricePerDayChild3", SqlDbType.Decimal).Value = mPricePerDayChild3;
                    cmd.Parameters.Add("@NoChargeSingleAdult", SqlDbType.Bit).Value = mNoChargeSingleAdult;
                    cmd.Parameters.Add("@NoChargeSharingAdult", SqlDbType.Bit).Value = mNoChargeSharingAdult;
                    cmd.Parameters.Add("@NoChargeExtraAdult", SqlDbType.Bit).Value = mNoChargeExtraAdult;
                    cmd.Parameters.Add("@NoChargeUnitPrice", SqlDbType.Bit).Value = mNoChargeUnitPrice;
                    cmd.Parameters.Add("@NoChargeChild1", SqlDbType.Bit).Value = mNoChargeChild1;
                    cmd.Parameters.Add("@NoChargeChild2", SqlDbType.Bit).Value = mNoChargeChild2;
                    cmd.Parameters.Add("@NoChargeChild3", SqlDbType.Bit).Value = mNoChargeChild3;
                    cmd.Parameters.Add("@PricePerDayPerPerson", SqlDbType.Decimal).Value = mPricePerDayPerPerson;
                }
                cmd.Parameters.Add("@DateArrival", SqlDbType.DateTime).Value = mDateArrival.Date;
                cmd.Parameters.Add("@DateDeparture", SqlDbType.DateTime).Value = mDateDeparture.Date;
                cmd.Parameters.Add("@ReservationActionID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mReservationActionID);
                cmd.Parameters.Add("@LocalGroundHandler", SqlDbType.VarChar).Value = SdlDB.setStringPar(mLocalGroundHandler, true);
                cmd.Parameters.Add("@InternationalGroundHandler", SqlDbType.VarChar).Value = SdlDB.setStringPar(mInternationalGroundHandler, true);
                cmd.Parameters.Add("@CancelAmendedDate", SqlDbType.DateTime).Value = mCancelAmendedDate;
                cmd.Parameters.Add("@CancelAmendedUserID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mCancelAmendedUserID);
                cmd.Parameters.Add("@Voucher", SqlDbType.VarChar).Value = SdlDB.setStringPar(mVoucher, true);
                cmd.Parameters.Add("@PayByName", SqlDbType.VarChar).Value = SdlDB.setStringPar(mPayByName, true);
                cmd.Parameters.Add("@BookedByName", SqlDbType.VarChar).Value = SdlDB.setStringPar(mBookedByName, true);
                cmd.Parameters.Add("@BookedByTell", SqlDbType.VarChar).Value = SdlDB.setStringPar(mBookedByTell, true);
                cmd.Parameters.Add("@BookedByContactPerson", SqlDbType.VarChar).Value = SdlDB.setStringPar(mBookedByContactPerson, true);
                cmd.Parameters.Add("@SourceCode", SqlDbType.VarChar).Value = SdlDB.setStringPar(mSourceCode, true);
                cmd.Parameters.Add("@MarketCode", SqlDbType.VarChar).Value = SdlDB.setStringPar(mMarketCode, true);
                cmd.Parameters.Add("@WebUpdated", SqlDbType.Bit).Value = mWebUpdated;
                cmd.Parameters.Add("@ProductTypeID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mProductTypeID);
                cmd.Parameters.Add("@CreatedBy", SqlDbType.VarChar).Value = SdlDB.setStringPar(mCreatedBy, true);
                cmd.Parameters.Add("@DateCreated", SqlDbType.DateTime).Value = mCreatedOn;
                cmd.Parameters.Add("@IsActive", SqlDbType.Bit).Value = mIsActive;
                cmd.Parameters.Add("@TimeArrive", SqlDbType.VarChar).Value = mTimeArive;
                cmd.Parameters.Add("@TimeDepart", SqlDbType.VarChar).Value = mTimeDepart;
                cmd.Parameters.Add("@GroupName", SqlDbType.VarChar).Value = mGroupName;
                cmd.Parameters.Add("@CRS_GroupReservationID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mCRS_GroupID);
                cmd.Parameters.Add("@CRS_GlobalGroupID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mCRS_GlobalGroupID);
                cmd.Parameters.Add("@CRS_MustBeCanceled", SqlDbType.Bit).Value = mCRS_MustBeCanceled;
                cmd.Parameters.Add("@IsTempStorage", SqlDbType.Bit).Value = mIsTempStorage;
                cmd.Parameters.Add("@CRSContactID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mCRSContactID);
                cmd.Parameters.Add("@PMSContactID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mPMSContactID);
                cmd.Parameters.Add("@ChargeMasterRoom", SqlDbType.Bit).Value = mChargeMasterRoom;
                cmd.Parameters.Add("@NoShow", SqlDbType.Bit).Value = mNoShow;
                cmd.Parameters.Add("@IsInvoiced", SqlDbType.Bit).Value = mIsInvoiced;

                cmd.Parameters.Add("@Payment1Amount", SqlDbType.Decimal).Value = mPayment1Amount;
                cmd.Parameters.Add("@Payment1BankDate", SqlDbType.DateTime).Value = mPayment1BankDate;
                cmd.Parameters.Add("@Payment1Type", SqlDbType.VarChar).Value = mPayment1Type;
                cmd.Parameters.Add("@Payment2Amount", SqlDbType.Decimal).Value = mPayment2Amount;
                cmd.Parameters.Add("@Payment2BankDate", SqlDbType.DateTime).Value = mPayment2BankDate;
                cmd.Parameters.Add("@Payment2Type", SqlDbType.VarChar).Value = mPayment2Type;
                cmd.Parameters.Add("@CancelReason", SqlDbType.VarChar).Value = mCancelReason;
                cmd.Parameters.Add("@CancelUser", SqlDbType.VarChar).Value = mCancelUser;
                // HeldDate is set to today on every save, not only when a hold starts.
                cmd.Parameters.Add("@HeldDate", SqlDbType.DateTime).Value = DateTime.Now.Date;
                cmd.Parameters.Add("@Held_UserID", SqlDbType.VarChar).Value = SdlDB.SQLSetIdParm(mHeld_UserID);
                cmd.Parameters.Add("@Referral", SqlDbType.VarChar).Value = SdlDB.setStringPar(mReferral, true);
                cmd.Parameters.Add("@FromVenueID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mFromVenueID);
                cmd.Parameters.Add("@BookedByEmail", SqlDbType.VarChar).Value = SdlDB.setStringPar(mBookedByEmail, true);
                cmd.Parameters.Add("@LockCommission", SqlDbType.Bit).Value = mLockCommission;
                cmd.Parameters.Add("@FromOwnWebsite", SqlDbType.Bit).Value = mFromOwnWebsite;
                // Only the insert text uses these two parameters. On insert,
                // OnlineAccommodationTotal takes the current AccommodationTotal.
                if (mSaveAccount)
                {
                    cmd.Parameters.Add("@AccountID", SqlDbType.VarChar).Value = SdlDB.SQLSetIdParm(mAccountID);
                    cmd.Parameters.Add("@OnlineAccommodationTotal", SqlDbType.Decimal).Value = mAccommodationTotal;
                }
                cmd.Parameters.Add("@RateNameID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mRateNameID);
                cmd.Parameters.Add("@FromChannelID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mFromChannelID);
                cmd.Parameters.Add("@NoMove", SqlDbType.Bit).Value = mNoMove;
                cmd.Parameters.Add("@ReservationText1", SqlDbType.VarChar).Value = SdlDB.setStringPar(mReservationText1, true);
                cmd.Parameters.Add("@ReservationText2", SqlDbType.VarChar).Value = SdlDB.setStringPar(mReservationText2, true);
                cmd.Parameters.Add("@ReservationText3", SqlDbType.VarChar).Value = SdlDB.setStringPar(mReservationText3, true);
                cmd.Parameters.Add("@ReservationText4", SqlDbType.VarChar).Value = SdlDB.setStringPar(mReservationText4, true);
                cmd.Parameters.Add("@Row_ReservationID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mRow_ReservationID);
                // Availability is queued before the write, so updateAvail can still read the old
                // dates and room. Any failure there is swallowed and the save continues.
                try { updateAvail(mRow_ReservationID, mDateArrival, mDateDeparture, mProductID, mVenueID); }
                catch { }
                mSuccess = (cmd.ExecuteNonQuery() > 0);
                lConn.Close();
                // Side tables are written only after the main row exists, since they key on
                // mRow_ReservationID.
                saveReservationContacts();
                saveReservationRates();
                if (saveExtras)
                    SdlExtraProduct.SaveAll(mRow_ReservationID, mExtraProducts);
                // Runs last, so the group lookup sees this row with its GroupFolio already stored.
                updateGroupID();
            }
            catch (Exception e)
            {
                lConn.Close();
                throw new Exception("Error saving SdlReservation ID " + mRow_ReservationID.ToString(), e);
            }
            return mSuccess;
        }

        /// <summary>
        /// True for a null or empty number; otherwise true when SdUndownloadables already lists it.
        /// Single quotes are doubled because the value is placed inside a SQL string literal.
        /// </summary>
        public static bool IsUndownloadable(string pWebResNumber)
        {
            if (string.IsNullOrEmpty(pWebResNumber)) return true;
            return (SdlDB.countRows("SdUndownloadables", "WHERE WebResNumber='" + pWebResNumber.Replace("'", "''") + "'", SdlDB.newConnection()) > 0);
        }

        /// <summary>
        /// Records this reservation in SdUndownloadables with the given hotel and room codes, the
        /// stay dates, the product type and the first contact's display name, or None when there
        /// are no contacts. Any failure, including the key sequence returning a negative value, is
        /// swallowed.
        /// </summary>
        public void AddToUndownloadables(string pHotelCode, string pIn1RoomCode)
        {
            int lNextID = -1;
            String sqlCmd;
            SqlCommand cmd;
            SqlConnection lConn = SdlDB.newConnection();
            try
            {
                lNextID = SdlDB.getNextValue(lConn, "UndownloadableID", "SdUndownloadables");
                if (lNextID < 0)
                {
                    throw new Exception("Undownloadables : Error: Undownloadable Sequence returned -1");
                }
                sqlCmd = "INSERT INTO SdUndownloadables (UndownloadableID,VenueID,HotelCode,ActionDate,DateArrival,DateDeparture,WebResNumber,RoomCode,ProductTypeID,GuestName )VALUES (@UndownloadableID,@VenueID,@HotelCode,@ActionDate,@DateArrival,@DateDeparture,@WebResNumber,@RoomCode,@ProductTypeID,@GuestName)";
                lConn.Open();
                cmd = new SqlCommand(sqlCmd, lConn);
                cmd.Parameters.Add("@UndownloadableID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(lNextID);
                cmd.Parameters.Add("@VenueID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mVenueID);
                cmd.Parameters.Add("@HotelCode", SqlDbType.VarChar).Value = SdlDB.setStringPar(pHotelCode, true);
                cmd.Parameters.Add("@ActionDate", SqlDbType.DateTime).Value = DateTime.Now;
                cmd.Parameters.Add("@DateArrival", SqlDbType.DateTime).Value = mDateArrival.Date;
                cmd.Parameters.Add("@DateDeparture", SqlDbType.DateTime).Value = mDateDeparture.Date;
                cmd.Parameters.Add("@WebResNumber", SqlDbType.VarChar).Value = SdlDB.setStringPar(mWebResNumber, true);
                cmd.Parameters.Add("@RoomCode", SqlDbType.VarChar).Value = SdlDB.setStringPar(pIn1RoomCode, true);
                cmd.Parameters.Add("@ProductTypeID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mProductTypeID);
                cmd.Parameters.Add("@GuestName", SqlDbType.VarChar).Value = SdlDB.setStringPar((mContacts == null || mContacts.Length <= 0 ? "None" : mContacts[0].getDisplayName()), true);
                cmd.ExecuteNonQuery();
                lConn.Close();
            }
            catch
            {
                lConn.Close();
            }
        }

        /// <summary>
        /// Links a reservation that has a GroupFolio but no CRS group to the first reservation in
        /// the same venue with that folio. Only the table changes: mCRS_GroupID in memory stays as
        /// it was until the next load. Errors are swallowed.
        /// </summary>
        private void updateGroupID()
        {
            if (mGroupFolio > 0 && mCRS_GroupID <= 0)
            {
                try
                {
                    SqlConnection lConn = SdlDB.newConnection();
                    SqlCommand cmd;
                    String sqlCmd = "UPDATE SdReservations SET CRS_GroupReservationID = (SELECT TOP (1) Row_ReservationID FROM SdReservations AS SdReservations_2 WHERE (VenueID = SdReservations.VenueID) AND (GroupFolio = SdReservations.GroupFolio) AND (GroupFolio IS NOT NULL)) WHERE (Row_ReservationID=@Row_ReservationID)";
                    lConn.Open();
                    cmd = new SqlCommand(sqlCmd, lConn);
                    cmd.Parameters.Add("@Row_ReservationID", SqlDbType.Int).Value = mRow_ReservationID;
                    cmd.ExecuteNonQuery();
                    lConn.Close();
                }
                catch { }
            }
        }

        /// <summary>
        /// Moves every reservation of the group in the venue to pChannelID. Returns false when any
        /// id is at or below zero, when nothing changed, or when the update failed.
        /// </summary>
        public static bool UpdateGroupChannelID(int pChannelID, int pCRSGroupID, int pVenueID)
        {
            bool mSuccess = false;
            if (pChannelID > 0 && pCRSGroupID > 0 && pVenueID > 0)
            {
                try
                {
                    SqlConnection lConn = SdlDB.newConnection();
                    SqlCommand cmd;
                    String sqlCmd = "UPDATE SdReservations SET ChannelID =" + SdlDB.SQLSetIdStr(pChannelID) + " WHERE CRS_GroupReservationID=" + pCRSGroupID + " AND VenueID=" + pVenueID;
                    lConn.Open();
                    cmd = new SqlCommand(sqlCmd, lConn);
                    mSuccess = cmd.ExecuteNonQuery() > 0;
                    lConn.Close();
                }
                catch { }
            }
            return mSuccess;
        }
        /// <summary>
        /// Returns the key of the first row with this web reservation number, or -1 when there is
        /// none. A null number is searched as an empty string.
        /// </summary>
        public static int GetRow_ReservationIDFromWebResNum(string pWebResNum)
        {
            int lID = -1;
            string sqlCmd;
            SqlCommand cmd;
            SqlDataReader lRdr;
            SqlConnection lConn = SdlDB.newConnection();
            try
            {
                lConn.Open();
                sqlCmd = "SELECT Row_ReservationID FROM SdReservations WHERE WebResNumber=@WebResNumber";
                cmd = new SqlCommand(sqlCmd, lConn);
                cmd.Parameters.Add("@WebResNumber", SqlDbType.VarChar).Value = pWebResNum ?? "";
                lRdr = cmd.ExecuteReader();
                if (lRdr.Read())
                {
                    lID = SdlDB.SQLGetId(lRdr, 0);
                }
                lRdr.Close();
                lConn.Close();
            }
            catch (Exception e)
            {
                lConn.Close();
                throw new Exception("SdlReservation : Error in Reservations table, could not load Reservation with WebResNumber(" + pWebResNum.ToString() + ")'s details...", e);
            }
            return lID;
        }
        /// <summary>
        /// Decides whether a web booking belongs to a set of bookings sharing the part of pResRef
        /// before the first '|'. Returns true with pGroupFolio set to the matching reservation's
        /// key and pGroupname set to its main contact's last name. It also makes that reservation a
        /// group master when it is not one yet.
        /// </summary>
        public static bool IsWebResGroup(string pResRef, out int pGroupFolio, out string pGroupname)
        {
            string[] lResRef = new string[2];
            // Without a '|', the whole reference is the prefix. Example: ABC|2 gives the prefix
            // ABC, and the pattern ABC|% then matches ABC|1.
            lResRef = pResRef.Split('|');
            pGroupFolio = -1;
            pGroupname = "";
            bool lIsGroup = false;
            int mCRS_GroupReservationID = -1;
            string sqlCmd;
            SqlCommand cmd;
            SqlDataReader lRdr;
            SqlConnection lConn = SdlDB.newConnection();
            try
            {
                lConn.Open();

                // The CASE is evaluated for each row of this. For a row already in a group, it
                // targets the first booking with the prefix that is its own group master.
                // Otherwise it targets the first booking with the prefix other than pResRef
                // itself. The row returned is the one whose key equals that target.
                sqlCmd = " SELECT this.Row_ReservationID,this.CRS_GroupReservationID,(SELECT ISNULL(SdContacts.LastName, ' ') FROM SdContacts WHERE SdContacts.Row_ContactID = this.CRSContactID) AS Groupname FROM SdReservations AS this WHERE this.Row_ReservationID = CASE WHEN ((this.CRS_GroupReservationID IS NOT NULL) AND (this.CRS_GroupReservationID > 0)) THEN (SELECT TOP 1 x.Row_ReservationID FROM SdReservations AS x WHERE (x.WebResNumber LIKE (@ResRefPrefix + '|%')) AND (x.Row_ReservationID = x.CRS_GroupReservationID)) ELSE (SELECT TOP 1 x.Row_ReservationID FROM SdReservations AS x WHERE (x.WebResNumber LIKE (@ResRefPrefix + '|%')) AND (x.WebResNumber != @ResRef))  end";
                cmd = new SqlCommand(sqlCmd, lConn);
                cmd.Parameters.Add("@ResRefPrefix", SqlDbType.VarChar).Value = lResRef[0];
                cmd.Parameters.Add("@ResRef", SqlDbType.VarChar).Value = pResRef;
                lRdr = cmd.ExecuteReader();
                if (lRdr.Read())
                {
                    pGroupFolio = SdlDB.SQLGetId(lRdr, 0);
                    mCRS_GroupReservationID = lRdr.IsDBNull(1) ? -1 : SdlDB.SQLGetId(lRdr, 1);
                    pGroupname = SdlDB.SQLGetString(lRdr, 2);
                    lIsGroup = true;
                }
                lRdr.Close();
                // A matched booking that is not yet a master is turned into one on the same
                // connection, taking the contact's last name as its group name.
                if (lIsGroup && mCRS_GroupReservationID <= 0 && pGroupFolio > 0)
                {
                    sqlCmd = "UPDATE SdReservations SET CRS_GroupReservationID = Row_ReservationID, GroupName = @GroupName WHERE Row_ReservationID=" + pGroupFolio;
                    cmd = new SqlCommand(sqlCmd, lConn);
                    cmd.Parameters.Add("@GroupName", SqlDbType.VarChar).Value = pGroupname ?? "";
                    cmd.ExecuteNonQuery();
                }
                lConn.Close();
            }
            catch (Exception e)
            {
                lConn.Close();
                throw new Exception("SdlReservation : Error in Reservations table, could not load Reservation details...", e);
            }
            return lIsGroup;
        }

        /// <summary>
        /// Reads the linked contact ids and closes the reader, then loads each contact by id.
        /// Returns null rather than an empty array when no contact is linked.
        /// </summary>
        private SdlContact[] loadReservationContacts()
        {
            String sqlCmd;
            SqlCommand cmd;
            SqlDataReader lRdr;
            SqlConnection lConn = SdlDB.newConnection();
            ArrayList lIDs = new ArrayList();
            SdlContact[] lContacts = null;
            try
            {
                sqlCmd = "SELECT Row_ContactID FROM SxReservationContacts WHERE Row_ReservationID=" + mRow_ReservationID;
                lConn.Open();
                cmd = new SqlCommand(sqlCmd, lConn);
                lRdr = cmd.ExecuteReader();
                while (lRdr.Read())
                {
                    lIDs.Add(SdlDB.SQLGetId(lRdr, 0));
                }
                lRdr.Close();
                lConn.Close();
            }
            catch (Exception e)
            {
                lConn.Close();
                throw new Exception("Could not load contacts", e);
            }
            if (lIDs.Count > 0)
            {
                lContacts = new SdlContact[lIDs.Count];
                for (int i = 0; i < lIDs.Count; i++)
                {
                    lContacts[i] = new SdlContact();
                    lContacts[i].load((int)lIDs[i]);
                }
            }
            return lContacts;
        }

        /// <summary>
        /// Replaces the link rows of this reservation: it deletes them all, then saves each contact
        /// and links those whose save succeeded. With Contacts null, nothing is deleted.
        /// </summary>
        private void saveReservationContacts()
        {
            int lCRSContactID = -1;
            String sqlCmd;
            SqlCommand cmd;
            SqlConnection lConn = SdlDB.newConnection();
            if (Contacts == null)
            {
                return;
            }
            try
            {
                lConn.Open();
                sqlCmd = "DELETE FROM SxReservationContacts WHERE Row_ReservationID=" + mRow_ReservationID;
                cmd = new SqlCommand(sqlCmd, lConn);
                cmd.ExecuteNonQuery();
                if (Contacts != null)
                {
                    for (int i = 0; i < Contacts.Length; i++)
                    {
                        if (Contacts[i].save())
                        {
                            // The first contact becomes the main contact only if its own save
                            // succeeded; otherwise lCRSContactID stays -1 and UpdateCRSContactID
                            // ignores it.
                            if (i == 0)
                            {
                                lCRSContactID = Contacts[i].Row_ContactID;
                            }
                            sqlCmd = "INSERT INTO SxReservationContacts (LinkID,Row_ReservationID,Row_ContactID) VALUES (@LinkID,@Row_ReservationID,@Row_ContactID)";
                            cmd = new SqlCommand(sqlCmd, lConn);
                            // Link keys come from getNextValue on the same open connection, one
                            // per inserted link.
                            cmd.Parameters.Add("@LinkID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(SdlDB.getNextValue(lConn, "LinkID", "SxReservationContacts"));
                            cmd.Parameters.Add("@Row_ReservationID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mRow_ReservationID);
                            cmd.Parameters.Add("@Row_ContactID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(Contacts[i].Row_ContactID);
                            cmd.ExecuteNonQuery();
                        }
                    }
                    // An existing main contact is kept; only an unset one is filled in.
                    if (mCRSContactID <= 0)
                        UpdateCRSContactID(lCRSContactID);
                }
                lConn.Close();
            }
            catch (Exception e)
            {
                lConn.Close();
                throw new Exception("Could not save contacts", e);
            }
        }

        /// <summary>
        /// Sets the main contact in memory and in the table, ignoring ids at or below zero. The
        /// field is set before the update, so it stays changed even if the update fails and
        /// rethrows.
        /// </summary>
        public void UpdateCRSContactID(int pRowContactID)
        {
            if (pRowContactID <= 0) return;
            String sqlCmd;
            SqlCommand cmd;
            SqlConnection lConn = SdlDB.newConnection();
            try
            {
                mCRSContactID = pRowContactID;
                sqlCmd = "UPDATE SdReservations SET CRSContactID = @CRSContactID WHERE Row_ReservationID = @Row_ReservationID";
                lConn.Open();
                cmd = new SqlCommand(sqlCmd, lConn);
                cmd.Parameters.Add("@CRSContactID", SqlDbType.Int).Value = mCRSContactID;
                cmd.Parameters.Add("@Row_ReservationID", SqlDbType.Int).Value = Row_ReservationID;
                cmd.ExecuteNonQuery();
                lConn.Close();
            }
            catch (Exception e)
            {
                lConn.Close();
                throw new Exception("Could not update ContactID", e);
            }
        }

        /// <summary>
        /// Reads each stored nightly rate into a rateInfo value, with null dates falling back to
        /// now and null amounts to zero. Returns an empty list, not null, when none exist.
        /// </summary>
        private ArrayList loadReservationRates()
        {
            String sqlCmd;
            SqlCommand cmd;
            SqlDataReader lRdr;
            SqlConnection lConn = SdlDB.newConnection();
            rateInfo rInfo;
            ArrayList lRInfoList = new ArrayList();
            try
            {
                sqlCmd = "SELECT EffectiveDate,Amount FROM SdReservationRates WHERE Row_ReservationID=" + mRow_ReservationID;
                lConn.Open();
                cmd = new SqlCommand(sqlCmd, lConn);
                lRdr = cmd.ExecuteReader();
                while (lRdr.Read())
                {
                    // rInfo is a struct, so each Add stores its own copy and reusing the variable
                    // is harmless.
                    rInfo.EffectiveDate = (lRdr.IsDBNull(0) ? DateTime.Now : lRdr.GetDateTime(0));
                    rInfo.AmountAfterTax = (lRdr.IsDBNull(1) ? new decimal(0) : lRdr.GetDecimal(1));
                    lRInfoList.Add(rInfo);
                }
                lRdr.Close();
                lConn.Close();
            }
            catch (Exception e)
            {
                lConn.Close();
                throw new Exception("Could not load rate details", e);
            }
            return lRInfoList;
        }

        /// <summary>
        /// Replaces the stored rates of this reservation and venue with mRateDetails, one insert
        /// per entry through saveRate. A null or empty list returns before the delete, so clearing
        /// the list leaves the old stored rates in place.
        /// </summary>
        private void saveReservationRates()
        {
            rateInfo rInfo;
            String sqlCmd;
            SqlCommand cmd;
            SqlConnection lConn = SdlDB.newConnection();
            if (mRateDetails == null || mRateDetails.Count == 0)
            {
                return;
            }
            try
            {
                lConn.Open();
                // The delete runs and its connection is closed before saveRate opens a fresh
                // connection for each insert.
                sqlCmd = "DELETE FROM SdReservationRates WHERE Row_ReservationID=" + mRow_ReservationID + " AND VenueID=" + mVenueID;
                cmd = new SqlCommand(sqlCmd, lConn);
                cmd.ExecuteNonQuery();
                lConn.Close();
                if (mRateDetails != null)
                {
                    for (int i = 0; i < mRateDetails.Count; i++)
                    {
                        rInfo = (rateInfo)mRateDetails[i];
                        saveRate(mRow_ReservationID, mVenueID, rInfo.EffectiveDate, rInfo.AmountAfterTax);
                    }
                }
            }
            catch (Exception e)
            {
                lConn.Close();
                throw new Exception("Could not save rate details", e);
            }
        }

        /// <summary>
        /// Inserts one nightly rate with the date part of pEffDate and the amount as Money. Does
        /// nothing when either id is at or below zero.
        /// </summary>
        private void saveRate(int pRowResID, int pVenueID, DateTime pEffDate, decimal pAmount)
        {
            if (pRowResID <= 0 || pVenueID <= 0) return;
            String sqlCmd;
            SqlCommand cmd;
            SqlConnection lConn = SdlDB.newConnection();
            try
            {
                sqlCmd = "INSERT INTO SdReservationRates (Row_ReservationID,VenueID,EffectiveDate,Amount )VALUES (@Row_ReservationID,@VenueID,@EffectiveDate,@Amount)";
                lConn.Open();
                cmd = new SqlCommand(sqlCmd, lConn);
                cmd.Parameters.Add("@Row_ReservationID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(pRowResID);
                cmd.Parameters.Add("@VenueID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(pVenueID);
                cmd.Parameters.Add("@EffectiveDate", SqlDbType.DateTime).Value = pEffDate.Date;
                cmd.Parameters.Add("@Amount", SqlDbType.Money).Value = pAmount;
                cmd.ExecuteNonQuery();
                lConn.Close();
            }
            catch (Exception e)
            {
                lConn.Close();
                throw new Exception("Error saving rates for SdlReservation ID " + pRowResID.ToString(), e);
            }
        }

        /// <summary>
        /// Appends one rate to mRateDetails. It reaches the table on the next save, which rewrites
        /// all rates of the reservation.
        /// </summary>
        public void addRateDetails(DateTime pEffectiveDate, decimal pAmountAfterTax)
        {
            rateInfo rInfo;
            rInfo.EffectiveDate = pEffectiveDate;
            rInfo.AmountAfterTax = pAmountAfterTax;
            mRateDetails.Add(rInfo);
        }

        /// <summary>
        /// Loads the contact by id and appends it; ids at or below zero are ignored.
        /// </summary>
        public void addContact(int row_contactID)
        {
            if (row_contactID <= 0) return;
            SdlContact lContact = new SdlContact();
            lContact.load(row_contactID);
            addContact(lContact);
        }

        /// <summary>
        /// Appends by copying into a new array one element longer. A null contact is ignored, and a
        /// contact already present is added again.
        /// </summary>
        public void addContact(SdlContact contact)
        {
            if (contact == null) return;
            SdlContact[] lContacts;
            if (mContacts == null)
            {
                lContacts = new SdlContact[1];
                lContacts[0] = contact;
            }
            else
            {
                lContacts = new SdlContact[mContacts.Length + 1];
                for (int i = 0; i < mContacts.Length; i++)
                {
                    lContacts[i] = mContacts[i];
                }
                lContacts[mContacts.Length] = contact;
            }
            mContacts = lContacts;
        }

        /// <summary>
        /// Drops the contact with the given id by rebuilding the array. An unknown id or a null
        /// array leaves it unchanged, and removing the last contact sets the array to null.
        /// </summary>
        public void removeContact(int row_contactID)
        {
            int lIndex = 0;
            SdlContact[] lContacts;
            if (row_contactID <= 0) lContacts = null;
            if (mContacts == null) return;
            // Returning here when the id is absent stops a shorter array from being built with an
            // empty slot.
            if (!Array.Exists(mContacts, c => c.Row_ContactID == row_contactID)) return;
            if (mContacts.Length == 1)
            {
                lContacts = null;
            }
            else
            {
                lContacts = new SdlContact[mContacts.Length - 1];
                for (int i = 0; i < mContacts.Length; i++)
                {
                    if (mContacts[i].Row_ContactID != row_contactID)
                    {
                        lContacts[lIndex] = mContacts[i];
                        lIndex++;
                    }
                }
            }
            mContacts = lContacts;
        }

        /// <summary>
        /// Sets contacts to null, so save returns false until a contact is added again.
        /// </summary>
        public void clearContacts()
        {
            mContacts = null;
        }

        /// <summary>
        /// Appends an extra product after giving it the lowest unused CRSChargeNo from 1 upward,
        /// replacing any number it carried. Example: existing numbers 1, 2 and 4 give the new
        /// product 3, and existing numbers 1 and 2 give 3 through the fallback.
        /// </summary>
        public void AddExtraProduct(SdlExtraProduct pExtraProduct)
        {
            if (pExtraProduct == null) return;
            pExtraProduct.CRSChargeNo = 1;
            if (mExtraProducts != null)
            {
                bool isFound = false;
                // With n products there are n candidate numbers, 1 to n; when all are taken, the
                // number is n + 1.
                for (int i = 1; i <= mExtraProducts.Length; i++)
                {
                    bool mChargeNoUsed = false;
                    for (int j = 0; j < mExtraProducts.Length; j++)
                    {
                        if (mExtraProducts[j].CRSChargeNo == i)
                        {
                            mChargeNoUsed = true;
                            break;
                        }
                    }
                    if (!mChargeNoUsed)
                    { 
                        isFound = true;
                        pExtraProduct.CRSChargeNo = i;
                        break;
                    }
                }
                if (!isFound)
                {
                    pExtraProduct.CRSChargeNo = mExtraProducts.Length + 1;
                }
            }
            SdlExtraProduct[] lExtraProducts;
            if (mExtraProducts == null)
            {
                lExtraProducts = new SdlExtraProduct[1];
                lExtraProducts[0] = pExtraProduct;
            }
            else
            {
                lExtraProducts = new SdlExtraProduct[mExtraProducts.Length + 1];
                for (int i = 0; i < mExtraProducts.Length; i++)
                {
                    lExtraProducts[i] = mExtraProducts[i];
                }
                lExtraProducts[mExtraProducts.Length] = pExtraProduct;
            }
            mExtraProducts = lExtraProducts;
        }
        /// <summary>
        /// Removes the product with this CRSChargeNo by rebuilding the array. An absent number
        /// leaves it unchanged, and removing the only product sets the array to null. The remaining
        /// products keep their numbers, so AddExtraProduct can reuse the freed one.
        /// </summary>
        public void RemoveExtraProduct(int pCRSChargeNo)
        {
            int lIndex = 0;
            SdlExtraProduct[] lExtraProducts;
            if (mExtraProducts == null) return;
            if (!Array.Exists(mExtraProducts, p => p.CRSChargeNo == pCRSChargeNo)) return;
            if (mExtraProducts.Length == 1)
            {
                lExtraProducts = null;
            }
            else
            {
                lExtraProducts = new SdlExtraProduct[mExtraProducts.Length - 1];
                for (int i = 0; i < mExtraProducts.Length; i++)
                {
                    if (mExtraProducts[i].CRSChargeNo != pCRSChargeNo)
                    {
                        lExtraProducts[lIndex] = mExtraProducts[i];
                        lIndex++;
                    }
                }
            }
            mExtraProducts = lExtraProducts;
        }

        /// <summary>
        /// For one venue, deletes the contact links, stored rates and reservations of rows already
        /// marked WebUpdated, then every contact of that venue left without any link. Returns true
        /// only when the rate delete removed rows; errors and a negative venue id give false. The
        /// link and rate deletes select through SdReservations, so they must run before those rows
        /// are removed.
        /// </summary>
        public static bool deleteAllReservations(int venueID)
        {
            bool lSuccess = false;
            String sqlCmd;
            SqlCommand cmd;
            SqlConnection lConn = SdlDB.newConnection();
            try
            {
                if (venueID >= 0)
                {
                    lConn.Open();
                    sqlCmd = "DELETE FROM SxReservationContacts WHERE Row_ReservationID IN (SELECT Row_ReservationID FROM SdReservations WHERE VenueID = " + venueID.ToString() + " AND WebUpdated = " + SdlDB.SQLBoolean(true) + ")";
                    cmd = new SqlCommand(sqlCmd, lConn);
                    cmd.ExecuteNonQuery();
                    sqlCmd = "DELETE FROM SdReservationRates WHERE Row_ReservationID IN (SELECT Row_ReservationID FROM SdReservations WHERE VenueID = " + venueID.ToString() + " AND WebUpdated = " + SdlDB.SQLBoolean(true) + ")";
                    cmd = new SqlCommand(sqlCmd, lConn);
                    lSuccess = (cmd.ExecuteNonQuery() > 0);
                    sqlCmd = "DELETE FROM SdReservations WHERE VenueID = " + venueID.ToString() + " AND WebUpdated = " + SdlDB.SQLBoolean(true);
                    cmd = new SqlCommand(sqlCmd, lConn);
                    cmd.ExecuteNonQuery();
                    // Contacts go last because the orphan test reads the links that the first
                    // delete has already pruned.
                    sqlCmd = "DELETE FROM SdContacts WHERE VenueID = " + venueID.ToString() + " AND Row_ContactID NOT IN (SELECT Row_ContactID FROM SxReservationContacts)";
                    cmd = new SqlCommand(sqlCmd, lConn);
                    cmd.ExecuteNonQuery();
                    lConn.Close();
                }
            }
            catch
            {
                lConn.Close();
                lSuccess = false;
            }
            return lSuccess;
        }

        /// <summary>
        /// MemberwiseClone copies fields only, so the clone shares the contacts array, the extras
        /// array and the rate list with this instance. Changing an element through one shows in the
        /// other, while addContact on one replaces only its own array.
        /// </summary>
        public SdlReservation Clone()
        {
            return (SdlReservation)this.MemberwiseClone();
        }

        /// <summary>
        /// Finds the row key for mReservationID in mVenueID, or -1 when there is none. save uses it
        /// when only the other reservation number is known.
        /// </summary>
        private int getRow_ReservationID()
        {
            int rtnVal = -1;
            String sqlCmd;
            SqlCommand sqlCmd1;
            SqlDataReader sqlRdr;
            SqlConnection lConn = SdlDB.newConnection();
            try
            {
                lConn.Open();
                sqlCmd = "SELECT Row_ReservationID FROM SdReservations WHERE ReservationID=" + mReservationID + " AND VenueID=" + mVenueID;
                sqlCmd1 = new SqlCommand(sqlCmd, lConn);
                sqlRdr = sqlCmd1.ExecuteReader();
                if (sqlRdr.Read())
                {
                    rtnVal = SdlDB.SQLGetId(sqlRdr, 0);
                }
                sqlRdr.Close();
                lConn.Close();
            }
            catch (Exception e)
            {
                lConn.Close();
                throw new Exception("SdlReservation : Error in Reservations table, could not load Reservation (" + mReservationID.ToString() + ")'s details...", e);
            }
            return rtnVal;
        }

        /// <summary>
        /// Counts reservations on one room that overlap the stay, leaving out pIgnoreResID so a
        /// reservation does not clash with itself. Returns 0 for a product id at or below zero.
        /// </summary>
        public static int countReservationsOnProduct(
            DateTime pArrive,
            DateTime pDepart,
            int pVenueID,
            int pProdID,
            int pIgnoreResID)
        {
            int rtnVal = 0;
            string sqlCmd;
            SqlCommand cmd;
            SqlDataReader sqlRdr;
            SqlConnection lConn = SdlDB.newConnection();
            if (pProdID <= 0) return 0;
            try
            {
                // AvailabilityString refers to @StartDate and @EndDate, so both parameters are
                // added right after it.
                sqlCmd = "SELECT COUNT(Row_ReservationID) FROM SdReservations WHERE ProductID=" + pProdID + " AND Row_ReservationID<>" + pIgnoreResID + " AND " + AvailabilityString(pVenueID);
                cmd = new SqlCommand(sqlCmd, lConn);
                cmd.Parameters.Add("@StartDate", SqlDbType.DateTime).Value = pArrive.Date;
                cmd.Parameters.Add("@EndDate", SqlDbType.DateTime).Value = pDepart.Date;
                lConn.Open();
                sqlRdr = cmd.ExecuteReader();
                if (sqlRdr.Read())
                    rtnVal = sqlRdr.GetInt32(0);
                sqlRdr.Close();
                lConn.Close();
            }
            catch (Exception e)
            {
                lConn.Close();
                throw new Exception("Could not get reservations for ProductID=" + pProdID, e);
            }
            return rtnVal;
        }
        /// <summary>
        /// Counts overlapping reservations per room of the venue, one count per entry of
        /// SdlRoom.loadAll and in the same order. Returns null when the venue has no rooms.
        /// </summary>
        public static int[] countReservationsOnAllProducts(
            DateTime arrive,
            DateTime depart,
            int pVenueID)
        {
            int cnt, i, prodID, lastPID;
            int[] lVal = null;
            string sqlCmd;
            SqlCommand cmd;
            SqlDataReader sqlRdr;
            SqlConnection lConn = SdlDB.newConnection();
            SdlRoom[] lRooms = SdlRoom.loadAll(pVenueID);
            if (lRooms == null) return lVal;
            lVal = new int[lRooms.Length];
            for (i = 0; i < lRooms.Length; i++) lVal[i] = 0;
            try
            {
                // Ordering by ProductID lets the loop search the room list only when the product
                // changes.
                sqlCmd = "SELECT ProductID FROM SdReservations WHERE " + AvailabilityString(pVenueID) + " ORDER BY ProductID";
                cmd = new SqlCommand(sqlCmd, lConn);
                cmd.Parameters.Add("@StartDate", SqlDbType.DateTime).Value = arrive.Date;
                cmd.Parameters.Add("@EndDate", SqlDbType.DateTime).Value = depart.Date;
                lConn.Open();
                sqlRdr = cmd.ExecuteReader();
                lastPID = prodID = -1;
                while (sqlRdr.Read())
                {
                    // cnt holds the ProductID of the current row. A product not found among the
                    // rooms leaves lastPID at -1, so its rows are not counted and the next row
                    // searches again.
                    cnt = SdlDB.SQLGetId(sqlRdr, 0);
                    if (lastPID != cnt)
                    {
                        lastPID = -1;
                        prodID = 0;
                        for (i = 0; i < lRooms.Length; i++)
                        {
                            if (lRooms[i].ProductID == cnt)
                            {
                                lastPID = cnt;
                                prodID = i;
                                break;
                            }
                        }
                    }
                    // Example: rows for products 7, 7 and 9 with rooms [9, 7] give the counts [1,
                    // 2].
                    if (lastPID >= 0)
                    {
                        lVal[prodID]++;
                    }
                }
                sqlRdr.Close();
                lConn.Close();
            }
            catch (Exception e)
            {
                lConn.Close();
                throw new Exception("Could not get reservations for all the Products from " + arrive.ToShortDateString() + " to " + depart.ToShortDateString(), e);
            }
            return lVal;
        }
        /// <summary>
        /// Loads reservations of any room of the venue.
        /// </summary>
        public static SdlReservation[] loadAll(DateTime pArrive, DateTime pDepart, int pVenueID, bool pExcludeTempStorageAndNoShow)
        {
            return loadAll(pArrive, pDepart, pVenueID, pExcludeTempStorageAndNoShow, -1);
        }

        /// <summary>
        /// Lists active reservations in temporary storage for all venues of a channel. Returns an
        /// empty list for a channel id at or below zero.
        /// </summary>
        public static ArrayList LoadTempReservations(int pChannelID)
        {
            ArrayList lAL = new ArrayList();
            if (pChannelID <= 0) return lAL;
            TempStorage lTS;
            String sqlCmd;
            SqlCommand cmd;
            SqlDataReader lRdr;
            SqlConnection lConn = SdlDB.newConnection();
            try
            {
                sqlCmd = "SELECT Row_ReservationID,(SELECT ISNULL(SdContacts.FirstName, ' ') + ' ' + ISNULL(SdContacts.LastName, ' ') FROM SdContacts WHERE SdContacts.Row_ContactID = SdReservations.CRSContactID),(SELECT ProductName + ' - ' + ProductTypeName AS Expr1 FROM SdRooms WHERE(VenueID = SdReservations.VenueID) AND (ProductID = SdReservations.ProductID)) AS ProductTypeName,DateArrival,DateDeparture,(SELECT Name FROM SdVenues WHERE SdVenues.VenueID=SdReservations.VenueID) FROM SdReservations WHERE VenueID IN (SELECT VenueID FROM SdVenueChannels WHERE ChannelID = " + pChannelID + " ) AND IsTempStorage=" + SdlDB.SQLBoolean(true) + " AND IsActive=" + SdlDB.SQLBoolean(true);
                lConn.Open();
                cmd = new SqlCommand(sqlCmd, lConn);
                lRdr = cmd.ExecuteReader();
                while (lRdr.Read())
                {
                    lTS = new TempStorage();
                    lTS.Folio = SdlDB.SQLGetId(lRdr, 0);
                    lTS.Guest = (lRdr.IsDBNull(1) ? "" : lRdr.GetString(1));
                    lTS.Product = (lRdr.IsDBNull(2) ? "" : lRdr.GetString(2));
                    lTS.Arrival = (lRdr.IsDBNull(3) ? System.DateTime.Now : lRdr.GetDateTime(3));
                    lTS.Departure = (lRdr.IsDBNull(4) ? System.DateTime.Now : lRdr.GetDateTime(4));
                    lTS.Venue = (lRdr.IsDBNull(5) ? "" : lRdr.GetString(5));
                    lAL.Add(lTS);
                }
                lRdr.Close();
                lConn.Close();
            }
            catch (Exception e)
            {
                lConn.Close();
                throw new Exception("SdlReservation : Error in Reservations table, could not load temporary Reservations. Details...", e);
            }
            return lAL;
        }

        /// <summary>
        /// Lists reservations, active or not, in the channel's venues that are not yet marked
        /// WebUpdated, with the holder's name and the held date. Returns an empty list for a
        /// channel id at or below zero.
        /// </summary>
        public static ArrayList LoadSyncReservations(int pChannelID)
        {
            ArrayList lAL = new ArrayList();
            if (pChannelID <= 0) return lAL;
            HeldRes lHR;
            String sqlCmd;
            SqlCommand cmd;
            SqlDataReader lRdr;
            SqlConnection lConn = SdlDB.newConnection();
            try
            {
                sqlCmd = "SELECT Row_ReservationID,(SELECT SdVenues.Name FROM SdVenues WHERE SdVenues.VenueID=SdReservations.VenueID),(SELECT ISNULL(SdContacts.FirstName, ' ') + ' ' + ISNULL(SdContacts.LastName, ' ') FROM SdContacts WHERE SdContacts.Row_ContactID = SdReservations.CRSContactID),(SELECT SdRooms.ProductName + ' - ' + SdRooms.ProductTypeName FROM SdRooms WHERE SdRooms.VenueID = SdReservations.VenueID AND SdRooms.ProductID = SdReservations.ProductID),GroupName,DateArrival,DateDeparture,(SELECT SdUsers.Firstname + ' ' + SdUsers.Lastname FROM SdUsers WHERE SdUsers.UserID=SdReservations.Held_UserID),HeldDate FROM SdReservations WHERE VenueID IN (SELECT VenueID FROM SdVenueChannels WHERE ChannelID = " + pChannelID + " ) AND WebUpdated=" + SdlDB.SQLBoolean(false);
                lConn.Open();
                cmd = new SqlCommand(sqlCmd, lConn);
                lRdr = cmd.ExecuteReader();
                while (lRdr.Read())
                {
                    lHR = new HeldRes();
                    lHR.Folio = SdlDB.SQLGetId(lRdr, 0);
                    lHR.Venue = (lRdr.IsDBNull(1) ? "" : lRdr.GetString(1));
                    lHR.Guest = (lRdr.IsDBNull(2) ? "" : lRdr.GetString(2));
                    lHR.Product = (lRdr.IsDBNull(3) ? "" : lRdr.GetString(3));
                    lHR.Group = (lRdr.IsDBNull(4) ? "" : lRdr.GetString(4));
                    lHR.Arrival = (lRdr.IsDBNull(5) ? DateTime.Now : lRdr.GetDateTime(5));
                    lHR.Departure = (lRdr.IsDBNull(6) ? DateTime.Now : lRdr.GetDateTime(6));
                    lHR.HeldBy = (lRdr.IsDBNull(7) ? "" : lRdr.GetString(7));
                    lHR.HeldFrom = (lRdr.IsDBNull(8) ? DateTime.Now : lRdr.GetDateTime(8));
                    lAL.Add(lHR);
                }
                lRdr.Close();
                lConn.Close();
            }
            catch (Exception e)
            {
                lConn.Close();
                throw new Exception("SdlReservation : Error in Reservations table, could not load Reservation Details...", e);
            }
            return lAL;
        }

        /// <summary>
        /// Lists active held reservations in the channel's venues. Returns an empty list for a
        /// channel id at or below zero.
        /// </summary>
        public static ArrayList LoadHeldReservations(int pChannelID, int pUserID)
        {
            ArrayList lAL = new ArrayList();
            if (pChannelID <= 0) return lAL;
            HeldRes lHR;
            String sqlCmd;
            SqlCommand cmd;
            SqlDataReader lRdr;
            SqlConnection lConn = SdlDB.newConnection();
            try
            {
                sqlCmd = "SELECT Row_ReservationID,(SELECT SdVenues.Name FROM SdVenues WHERE SdVenues.VenueID=SdReservations.VenueID),(SELECT ISNULL(SdContacts.FirstName, ' ') + ' ' + ISNULL(SdContacts.LastName, ' ') FROM SdContacts WHERE SdContacts.Row_ContactID = SdReservations.CRSContactID),(SELECT SdRooms.ProductName + ' - ' + SdRooms.ProductTypeName FROM SdRooms WHERE SdRooms.VenueID = SdReservations.VenueID AND SdRooms.ProductID = SdReservations.ProductID),GroupName,DateArrival,DateDeparture,(SELECT SdUsers.Firstname + ' ' + SdUsers.Lastname FROM SdUsers WHERE SdUsers.UserID=SdReservations.Held_UserID),HeldDate FROM SdReservations WHERE VenueID IN (SELECT VenueID FROM SdVenueChannels WHERE ChannelID = " + pChannelID + ") AND IsActive=" + SdlDB.SQLBoolean(true);
                // A positive user id lists that user's holds; any other value lists holds by
                // anyone.
                if (pUserID > 0)
                    sqlCmd += " AND Held_UserID=" + pUserID;
                else
                    sqlCmd += " AND Held_UserID IS NOT NULL";
                lConn.Open();
                cmd = new SqlCommand(sqlCmd, lConn);
                lRdr = cmd.ExecuteReader();
                while (lRdr.Read())
                {
                    lHR = new HeldRes();
                    lHR.Folio = SdlDB.SQLGetId(lRdr, 0);
                    lHR.Venue = (lRdr.IsDBNull(1) ? "" : lRdr.GetString(1));
                    lHR.Guest = (lRdr.IsDBNull(2) ? "" : lRdr.GetString(2));
                    lHR.Product = (lRdr.IsDBNull(3) ? "" : lRdr.GetString(3));
                    lHR.Group = (lRdr.IsDBNull(4) ? "" : lRdr.GetString(4));
                    lHR.Arrival = (lRdr.IsDBNull(5) ? DateTime.Now : lRdr.GetDateTime(5));
                    lHR.Departure = (lRdr.IsDBNull(6) ? DateTime.Now : lRdr.GetDateTime(6));
                    lHR.HeldBy = (lRdr.IsDBNull(7) ? "" : lRdr.GetString(7));
                    lHR.HeldFrom = (lRdr.IsDBNull(8) ? DateTime.Now : lRdr.GetDateTime(8));
                    lAL.Add(lHR);
                }
                lRdr.Close();
                lConn.Close();
            }
            catch (Exception e)
            {
                lConn.Close();
                throw new Exception("SdlReservation : Error in Reservations table, could not load held Reservations Details...", e);
            }
            return lAL;
        }
        /// <summary>
        /// Lists inactive reservations in the channel's venues whose CancelAmendedDate is on or
        /// after the date part of pStartDate.
        /// </summary>
        public static ArrayList LoadCancelledReservations(int pChannelID, DateTime pStartDate)
        {
            ArrayList lAL = new ArrayList();
            if (pChannelID <= 0) return lAL;
            CancelledRes lHR;
            String sqlCmd;
            SqlCommand cmd;
            SqlDataReader lRdr;
            SqlConnection lConn = SdlDB.newConnection();
            try
            {
                sqlCmd = "SELECT Row_ReservationID,(SELECT ISNULL(SdContacts.FirstName, ' ') + ' ' + ISNULL(SdContacts.LastName, ' ') FROM SdContacts WHERE SdContacts.Row_ContactID = SdReservations.CRSContactID),(SELECT ProductName + ' - ' + ProductTypeName AS Expr1 FROM SdRooms WHERE(VenueID = SdReservations.VenueID) AND (ProductID = SdReservations.ProductID)) AS ProductTypeName,DateArrival,DateDeparture,CancelAmendedDate,CancelUser,CancelReason,(SELECT Name FROM SdVenues WHERE SdVenues.VenueID=SdReservations.VenueID) FROM SdReservations WHERE VenueID IN (SELECT VenueID FROM SdVenueChannels WHERE ChannelID = " + pChannelID + ") AND IsActive=" + SdlDB.SQLBoolean(false) + " AND CancelAmendedDate>=@CancelAmendedDate";
                lConn.Open();
                cmd = new SqlCommand(sqlCmd, lConn);
                cmd.Parameters.Add("@CancelAmendedDate", SqlDbType.DateTime).Value = pStartDate.Date;
                lRdr = cmd.ExecuteReader();
                while (lRdr.Read())
                {
                    lHR = new CancelledRes();
                    lHR.Folio = SdlDB.SQLGetId(lRdr, 0);
                    lHR.Guest = (lRdr.IsDBNull(1) ? "" : lRdr.GetString(1));
                    lHR.Product = (lRdr.IsDBNull(2) ? "" : lRdr.GetString(2));
                    lHR.Arrival = (lRdr.IsDBNull(3) ? DateTime.Now : lRdr.GetDateTime(3));
                    lHR.Departure = (lRdr.IsDBNull(4) ? DateTime.Now : lRdr.GetDateTime(4));
                    lHR.CancelDate = (lRdr.IsDBNull(5) ? DateTime.Now : lRdr.GetDateTime(5));
                    lHR.CancelledUser = (lRdr.IsDBNull(6) ? "" : lRdr.GetString(6));
                    lHR.CancelReason = (lRdr.IsDBNull(7) ? "" : lRdr.GetString(7));
                    lHR.Venue = (lRdr.IsDBNull(8) ? "" : lRdr.GetString(8));
                    lAL.Add(lHR);
                }
                lRdr.Close();
                lConn.Close();
            }
            catch (Exception e)
            {
                lConn.Close();
                throw new Exception("SdlReservation : Error in Reservations table, could not load temporary Reservations. Details...", e);
            }
            return lAL;
        }

        /// <summary>
        /// Loads active reservations of a venue whose stay overlaps pArrive to pDepart, ordered by
        /// departure, for one room or for every room listed in SdRooms for the venue.
        /// pExcludeTempStorageAndNoShow drops temporary-storage and no-show rows. Returns null when
        /// nothing loads.
        /// </summary>
        public static SdlReservation[] loadAll(DateTime pArrive, DateTime pDepart, int pVenueID, bool pExcludeTempStorageAndNoShow, int pProductID)
        {
            SdlReservation lRes;
            SdlReservation[] lReservations = null;
            string sqlStr;
            SqlCommand sqlCmd;
            SqlDataReader sqlRdr;
            SqlConnection lConn = SdlDB.newConnection();
            try
            {
                sqlStr = "SELECT Row_ReservationID FROM SdReservations WHERE VenueID=" + pVenueID + " AND DateDeparture>@DateDeparture AND DateArrival<=@DateArrival AND IsActive=" + SdlDB.SQLBoolean(true);
                if (pProductID > 0)
                    sqlStr += " AND ProductID=" + pProductID;
                else
                    sqlStr += " AND ProductID IN (SELECT ProductID FROM SdRooms WHERE VenueID=" + pVenueID + ")";
                if (pExcludeTempStorageAndNoShow)
                {
                    sqlStr += " AND IsTempStorage=" + SdlDB.SQLBoolean(false);
                    sqlStr += " AND NoShow=" + SdlDB.SQLBoolean(false);
                }
                sqlStr += " ORDER BY DateDeparture";
                lConn.Open();
                sqlCmd = new SqlCommand(sqlStr, lConn);
                // Each parameter is named after the column it is compared with, not after its
                // value: DateDeparture > pArrive and DateArrival <= pDepart. Example: a query for
                // the 10th to the 12th finds a stay from the 8th to the 11th, but not one leaving
                // on the 10th.
                sqlCmd.Parameters.Add("@DateDeparture", SqlDbType.DateTime).Value = pArrive.Date;
                sqlCmd.Parameters.Add("@DateArrival", SqlDbType.DateTime).Value = pDepart.Date;
                // A CommandTimeout of 0 removes the time limit on this query.
                sqlCmd.CommandTimeout = 0;
                sqlRdr = sqlCmd.ExecuteReader();
                while (sqlRdr.Read())
                {
                    lRes = new SdlReservation();
                    if (lRes.load(SdlDB.SQLGetId(sqlRdr, 0)))
                    {
                        addResToResArray(lRes, ref lReservations);
                    }
                }
                sqlRdr.Close();
                lConn.Close();
            }
            catch (Exception e)
            {
                lConn.Close();
                throw new Exception("SdlReservation : Error in Reservations table, could not load Reservations...", e);
            }
            return lReservations;
        }

        /// <summary>
        /// Marks one SdAvailability row as sent to the named sync target by setting that target's
        /// Updated_ flag. Returns whether a row changed.
        /// </summary>
        public static bool setWebUpdated(int pAvailabilityID, SyncType pSyncType)
        {
            bool mSuccess = false;
            String sqlCmd = "";
            SqlCommand cmd;
            SqlConnection lConn = SdlDB.newConnection();
            try
            {
                sqlCmd = "UPDATE SdAvailability SET ";
                switch (pSyncType)
                {
                    case SyncType.In1:
                        sqlCmd += "Updated_In1=@Updated";
                        break;
                    case SyncType.eRes:
                        sqlCmd += "Updated_eRes=@Updated";
                        break;
                    case SyncType.Staah:
                        sqlCmd += "Updated_Staah=@Updated";
                        break;
                    case SyncType.SiteMinder:
                        sqlCmd += "Updated_SiteMinder=@Updated";
                        break;
                    case SyncType.BookingCom:
                        sqlCmd += "Updated_BookingCom=@Updated";
                        break;
                }
                sqlCmd += " WHERE AvailabilityID=" + pAvailabilityID;
                lConn.Open();
                cmd = new SqlCommand(sqlCmd, lConn);
                cmd.Parameters.Add("@Updated", SqlDbType.Bit).Value = true;
                mSuccess = (cmd.ExecuteNonQuery() > 0);
                lConn.Close();
            }
            catch (Exception e)
            {
                lConn.Close();
                throw new Exception("Could not update availability", e);
            }
            return mSuccess;
        }

        /// <summary>
        /// Marks a reservation as downloaded without touching its group folio.
        /// </summary>
        public static bool setWebUpdated(int row_ResID, int resID, int venueID)
        {
            return setWebUpdated(row_ResID, resID, -1, venueID);
        }
        /// <summary>
        /// For the row matching both key and venue, sets WebUpdated, stores resID as ReservationID
        /// and, when groupID is positive, stores GroupFolio. Returns whether a row changed.
        /// </summary>
        public static bool setWebUpdated(int row_ResID, int resID, int groupID, int venueID)
        {
            bool mSuccess = false;
            String sqlCmd = "";
            SqlCommand cmd;
            SqlConnection lConn = SdlDB.newConnection();
            try
            {
                sqlCmd = "UPDATE SdReservations SET WebUpdated=" + SdlDB.SQLBoolean(true) + ",ReservationID=" + SdlDB.SQLSetIdStr(resID);
                if (groupID > 0)
                    sqlCmd += ",GroupFolio=" + SdlDB.SQLSetIdStr(groupID);
                sqlCmd += " WHERE Row_ReservationID=" + row_ResID + " AND VenueID = " + venueID;
                lConn.Open();
                cmd = new SqlCommand(sqlCmd, lConn);
                mSuccess = (cmd.ExecuteNonQuery() > 0);
                lConn.Close();
            }
            catch (Exception e)
            {
                lConn.Close();
                throw new Exception("Could not change the value for the reservation", e);
            }
            return mSuccess;
        }

        /// <summary>
        /// Replaces the per-day prices with those of a rate name for this venue, channel, room type
        /// and arrival date. Returns early and changes nothing when the rate name, venue, channel
        /// or product id is at or below zero.
        /// </summary>
        public void SetRateValues(int pRateNameID)
        {
            if (pRateNameID <= 0) return;
            if (mVenueID <= 0) return;
            if (mChannelID <= 0) return;
            if (mProductID <= 0) return;
            // Starts as the authorised-persons type; getPrice overwrites it through its out
            // parameter.
            int rType = SdhRate.RATE_TYPE_AUTH;
            decimal mNormalRate = new decimal(0);
            decimal mSharingRate = new decimal(0);
            decimal mExtraAdultRate = new decimal(0);
            decimal mPerPersonRate = new decimal(0);
            decimal mUnitRate = new decimal(0);
            decimal mChild1Rate = new decimal(0);
            decimal mChild2Rate = new decimal(0);
            decimal mChild3Rate = new decimal(0);
            SdhRatePrices.getPrice(pRateNameID, mVenueID, mChannelID, SdlRoom.GetProductTypeID(mProductID, mVenueID), mDateArrival, out mNormalRate, out mSharingRate, out mExtraAdultRate, out mPerPersonRate, out mChild1Rate, out mChild2Rate, out mChild3Rate, out mUnitRate, out rType, true, (mAccountID > 0));
            // All prices are cleared first, so leftovers from a previous rate type cannot mix with
            // the new one.
            mPricePerDayUnit = new decimal(0);
            mPricePerDayChild1 = new decimal(0);
            mPricePerDayChild2 = new decimal(0);
            mPricePerDayChild3 = new decimal(0);
            mPricePerDaySingle = new decimal(0);
            mPricePerDaySharing = new decimal(0);
            mPricePerDayExtraAdult = new decimal(0);
            if (rType == SdhRate.RATE_TYPE_UNIT) //Unit
            {
                mPricePerDayUnit = mUnitRate;
            }
            else
            {
                // A child band gets a price only when it has children, so RatePerNight adds
                // nothing for empty bands.
                if (mChild1 > 0) mPricePerDayChild1 = mChild1Rate;
                if (mChild2 > 0) mPricePerDayChild2 = mChild2Rate;
                if (mChild3 > 0) mPricePerDayChild3 = mChild3Rate;
                // Per-person pricing puts the per-person price into the one adult slot that
                // matches the count; with 0 adults every adult price stays 0. Example: 3 adults at
                // 200 per person set PricePerDayExtraAdult to 200, which RatePerNight turns into
                // 600.
                if (rType == SdhRate.RATE_TYPE_PP) //Price Per Person
                {
                    if (mAdults == 1)
                    {
                        mPricePerDaySingle = mPerPersonRate;
                    }
                    else if (mAdults == 2)
                    {
                        mPricePerDaySharing = mPerPersonRate;
                    }
                    else if (mAdults >= 3)
                    {
                        mPricePerDayExtraAdult = mPerPersonRate;
                    }
                }
                else if (rType == SdhRate.RATE_TYPE_AUTH) //Authorised Persons
                {
                    // Authorised-persons pricing takes the normal, sharing or extra-adult price by
                    // adult count, again leaving all of them 0 for no adults.
                    if (mAdults == 1)
                    {
                        mPricePerDaySingle = mNormalRate;
                    }
                    else if (mAdults == 2)
                    {
                        mPricePerDaySharing = mSharingRate;
                    }
                    else if (mAdults >= 3)
                    {
                        mPricePerDayExtraAdult = mExtraAdultRate;
                    }
                }
            }
        }

        /// <summary>
        /// Sets AccommodationTotal on every row of the venue with this web reservation number. A
        /// null number is matched as an empty string.
        /// </summary>
        public static bool setAccommodationTotal(int venueID, string bookingRef, decimal accVal)
        {
            bool mSuccess = false;
            String sqlCmd = "";
            SqlCommand cmd;
            SqlConnection lConn = SdlDB.newConnection();
            try
            {
                sqlCmd = "UPDATE SdReservations SET AccommodationTotal=@AccommodationTotal WHERE WebResNumber = @WebResNumber AND VenueID = " + venueID;
                lConn.Open();
                cmd = new SqlCommand(sqlCmd, lConn);
                cmd.Parameters.Add("@AccommodationTotal", SqlDbType.Decimal).Value = accVal;
                cmd.Parameters.Add("@WebResNumber", SqlDbType.VarChar).Value = bookingRef ?? "";
                mSuccess = (cmd.ExecuteNonQuery() > 0);
                lConn.Close();
            }
            catch (Exception e)
            {
                lConn.Close();
                throw new Exception("Could not change the value for the reservation", e);
            }
            return mSuccess;
        }

        /// <summary>
        /// Loads one reservation of the venue that is not yet marked WebUpdated. Returns null when
        /// there is none or it fails to load.
        /// </summary>
        public static SdlReservation getCRSReservation(int venueID)
        {
            int lID = -1;
            string sqlStr;
            SqlCommand sqlCmd;
            SqlDataReader sqlRdr;
            SqlConnection lConn;
            SdlReservation res = null;
            lConn = SdlDB.newConnection();
            try
            {
                // TOP 1 has no ORDER BY, so the server decides which pending row comes back.
                sqlStr = "SELECT TOP 1 Row_ReservationID FROM SdReservations WHERE VenueID=" + venueID + " AND WebUpdated=" + SdlDB.SQLBoolean(false);
                lConn.Open();
                sqlCmd = new SqlCommand(sqlStr, lConn);
                sqlRdr = sqlCmd.ExecuteReader();
                if (sqlRdr.Read())
                {
                    lID = SdlDB.SQLGetId(sqlRdr, 0);
                    if (lID > 0)
                    {
                        res = new SdlReservation();
                        if (!res.load(lID)) res = null;
                    }
                }
                sqlRdr.Close();
                lConn.Close();
            }
            catch (Exception e)
            {
                lConn.Close();
                throw new Exception("Could not get web reservations", e);
            }
            return res;
        }

        /// <summary>
        /// Reads the stored commission fields of one reservation; a missing row yields false, 0 and
        /// 0.
        /// </summary>
        public static CommDetails GetCommDetails(int pRow_ReservationID)
        {
            String sqlCmd;
            SqlCommand cmd;
            SqlDataReader lRdr;
            SqlConnection lConn = SdlDB.newConnection();
            CommDetails lComm = new CommDetails();
            try
            {
                lComm.CommissionDeducted = false;
                lComm.CommissionPerc = 0f;
                lComm.CommissionAmount = new decimal(0);
                lConn.Open();
                sqlCmd = "SELECT CommissionDeducted,CommissionPerc,CommissionAmount FROM SdReservations WHERE Row_ReservationID=" + pRow_ReservationID;
                cmd = new SqlCommand(sqlCmd, lConn);
                lRdr = cmd.ExecuteReader();
                if (lRdr.Read())
                {
                    lComm.CommissionDeducted = (lRdr.IsDBNull(0) ? false : lRdr.GetBoolean(0));
                    lComm.CommissionPerc = (lRdr.IsDBNull(1) ? 0f : lRdr.GetFloat(1));
                    lComm.CommissionAmount = (lRdr.IsDBNull(2) ? new decimal(0) : lRdr.GetDecimal(2));
                }
                lRdr.Close();
                lConn.Close();
            }
            catch (Exception e)
            {
                lConn.Close();
                throw new Exception("Could not load commission details...", e);
            }
            return lComm;
        }

        /// <summary>
        /// Resets the three commission fields and refills them from the database. Own-website
        /// bookings use the account's default percentage when an account is set, and otherwise
        /// channel-wide or venue-channel commission. Other bookings use the account rate-name link
        /// of the company named in BookedByName. When no matching row exists, the fields stay
        /// reset.
        /// </summary>
        private void setCommDetails()
        {
            String sqlCmd;
            SqlCommand cmd;
            SqlDataReader lRdr;
            SqlConnection lConn = SdlDB.newConnection();
            try
            {
                mCommissionAmount = new decimal(0);
                mCommissionPerc = 0f;
                mCommissionDeducted = false;
                lConn.Open();
                if (mFromOwnWebsite)
                {
                    if (mAccountID > 0)
                    {
                        // Own-website bookings with an account get a percentage only, with no
                        // fixed amount, and are never marked deducted.
                        sqlCmd = "SELECT DefaultCommissionPercentage FROM SdAccounts a WHERE a.Row_AccountID = " + mAccountID;
                        cmd = new SqlCommand(sqlCmd, lConn);
                        lRdr = cmd.ExecuteReader();
                        if (lRdr.Read())
                        {
                            mCommissionAmount = new decimal(0);
                            mCommissionPerc = (lRdr.IsDBNull(0) ? 0f : lRdr.GetFloat(0));
                            mCommissionDeducted = false;
                        }
                        lRdr.Close();
                    }
                    else
                    {
                        // Channels that show several venues take commission from the channel row;
                        // a percentage of zero falls back to the fixed amount column.
                        if (SdlChannels.ShowMultipleVenues(mChannelID))
                        {
                            sqlCmd = "SELECT LordaliaCommPerc,LordaliaCommAmount,CommissionDeducted FROM SdChannels WHERE ChannelID=" + mChannelID;
                            cmd = new SqlCommand(sqlCmd, lConn);
                            lRdr = cmd.ExecuteReader();
                            if (lRdr.Read())
                            {
                                mCommissionPerc = (lRdr.IsDBNull(0) ? 0f : lRdr.GetFloat(0));
                                mCommissionAmount = new decimal(0);
                                if (mCommissionPerc == 0) mCommissionAmount = (lRdr.IsDBNull(1) ? new decimal(0) : lRdr.GetDecimal(1));
                                mCommissionDeducted = (lRdr.IsDBNull(2) ? false : lRdr.GetBoolean(2));
                            }
                            lRdr.Close();
                        }
                        else
                        {
                            sqlCmd = "SELECT CommissionPerc,CommAmount FROM SdVenueChannels WHERE VenueID = " + mVenueID + " AND ChannelID = " + mChannelID;
                            cmd = new SqlCommand(sqlCmd, lConn);
                            lRdr = cmd.ExecuteReader();
                            if (lRdr.Read())
                            {
                                mCommissionPerc = (lRdr.IsDBNull(0) ? 0f : lRdr.GetFloat(0));
                                mCommissionAmount = new decimal(0);
                                if (mCommissionPerc == 0)
                                    mCommissionAmount = (lRdr.IsDBNull(1) ? new decimal(0) : lRdr.GetDecimal(1));
                                string lVCSTerminal = SdlVenues.GetVCSTerminal(mVenueID, mChannelID);
                                // Commission counts as deducted only for two terminal values
                                // defined in SdlDB and a deposit that is non-zero when formatted
                                // to two decimals. Example: a deposit of 0.004 formats as 0.00 and
                                // counts as none.
                                if ((lVCSTerminal == SdlDB.VCSLordaliaTerminal || lVCSTerminal == SdlDB.VCSLordaliaActivityTerminal) && mDepositTotal.ToString("0.00") != "0.00")
                                    mCommissionDeducted = true;
                                else
                                    mCommissionDeducted = false;
                            }
                            lRdr.Close();
                        }
                    }
                }
                else
                {
                    // The account is found by company name; lite channels match it on the venue,
                    // other channels on the channel.
                    bool lIsLiteLordalia = SdlChannels.IsLiteChannel(mChannelID);
                    sqlCmd = "SELECT sx.CommPerc,(SELECT a.DeductFromDeposit FROM SdAccounts a WHERE a.Row_AccountID = sx.Row_AccountID) FROM SxAccountRateNames AS sx WHERE sx.VenueID = " + mVenueID + " AND sx.ChannelID = " + mChannelID + " AND sx.Row_AccountID = (SELECT TOP 1 a.Row_AccountID FROM SdAccounts AS a WHERE a.CompanyName=@BookedByName AND " + (lIsLiteLordalia ? "a.VenueID=" + mVenueID : "a.ChannelID=" + mChannelID) + ")";
                    // With a rate name set, the link must be for that rate name in this venue and
                    // channel. Without one, only links stored with Row_RateNameID -1 match.
                    if (mRateNameID > 0)
                        sqlCmd += " AND sx.Row_RateNameID = (SELECT r.Row_RateNameID FROM SdRateNames AS r WHERE r.RateNameID=" + mRateNameID + " AND r.VenueID=" + mVenueID + " AND r.ChannelID=" + mChannelID + " )";
                    else
                        sqlCmd += " AND sx.Row_RateNameID=-1";
                    cmd = new SqlCommand(sqlCmd, lConn);
                    cmd.Parameters.Add("@BookedByName", SqlDbType.VarChar).Value = mBookedByName ?? "";
                    lRdr = cmd.ExecuteReader();
                    if (lRdr.Read())
                    {
                        mCommissionAmount = new decimal(0);
                        // CommPerc is read as a double and narrowed to float here, while the other
                        // paths read a float directly.
                        mCommissionPerc = (lRdr.IsDBNull(0) ? 0f : (float)lRdr.GetDouble(0));
                        mCommissionDeducted = (lRdr.IsDBNull(1) ? false : lRdr.GetBoolean(1));
                    }
                    lRdr.Close();
                }
                lConn.Close();
            }
            catch (Exception e)
            {
                lConn.Close();
                throw new Exception("Could not load commission details...", e);
            }
        }

        /// <summary>
        /// Returns only rows still pending for the target.
        /// </summary>
        public static ArrayList getReservations(int pVenueID, SyncType pSyncType)
        {
            return getReservations(pVenueID, true, pSyncType);
        }
        /// <summary>
        /// Lists the availability ranges queued for a venue and sync target, limited to products
        /// still listed in SdRooms for that venue. With pCheckWebUpdated, rows whose Updated_ flag
        /// for the target is already set are left out.
        /// </summary>
        public static ArrayList getReservations(int pVenueID, bool pCheckWebUpdated, SyncType pSyncType)
        {
            String sqlCmd;
            SqlCommand cmd;
            SqlDataReader lRdr;
            SqlConnection lConn;
            availStruct lA;
            ArrayList lAL = new ArrayList();
            lConn = SdlDB.newConnection();
            try
            {
                sqlCmd = "SELECT AvailabilityID,ProductID,VenueID,StartDate,EndDate FROM SdAvailability WHERE VenueID=" + pVenueID;
                switch (pSyncType)
                {
                    case SyncType.In1:
                        if (pCheckWebUpdated) sqlCmd += " AND Updated_In1=@Updated";
                        // This target only gets ranges that end after today and no more than a
                        // year ahead; targets without @EndDate have no upper bound.
                        sqlCmd += " AND EndDate>@StartDate AND EndDate<=@EndDate";
                        break;
                    case SyncType.eRes:
                        if (pCheckWebUpdated) sqlCmd += " AND Updated_eRes=@Updated";
                        sqlCmd += " AND EndDate>@StartDate";
                        break;
                    case SyncType.Staah:
                        if (pCheckWebUpdated) sqlCmd += " AND Updated_Staah=@Updated";
                        sqlCmd += " AND EndDate>@StartDate AND EndDate<=@EndDate";
                        break;
                    case SyncType.SiteMinder:
                        if (pCheckWebUpdated) sqlCmd += " AND Updated_SiteMinder=@Updated";
                        sqlCmd += " AND EndDate>@StartDate";
                        break;
                    case SyncType.BookingCom:
                        if (pCheckWebUpdated) sqlCmd += " AND Updated_BookingCom=@Updated";
                        sqlCmd += " AND EndDate>@StartDate AND EndDate<=@EndDate";
                        break;
                }
                sqlCmd += " AND ProductID IN (SELECT SdRooms.ProductID from SdRooms WHERE SdRooms.VenueID=SdAvailability.VenueID)";
                lConn.Open();
                cmd = new SqlCommand(sqlCmd, lConn);
                // @Updated is always false, because the query asks for rows not yet sent. @EndDate
                // is added only for the targets whose text uses it.
                cmd.Parameters.Add("@Updated", SqlDbType.Bit).Value = false;
                cmd.Parameters.Add("@StartDate", SqlDbType.DateTime).Value = System.DateTime.Today.Date;
                if (pSyncType == SyncType.In1)
                    cmd.Parameters.Add("@EndDate", SqlDbType.DateTime).Value = System.DateTime.Today.AddYears(1);
                else if (pSyncType == SyncType.Staah)
                    cmd.Parameters.Add("@EndDate", SqlDbType.DateTime).Value = System.DateTime.Today.AddYears(1);
                else if (pSyncType == SyncType.BookingCom)
                    cmd.Parameters.Add("@EndDate", SqlDbType.DateTime).Value = System.DateTime.Today.AddYears(1);
                lRdr = cmd.ExecuteReader();
                while (lRdr.Read())
                {
                    // lA is a struct, so each Add stores its own copy.
                    lA.AvailabilityID = SdlDB.SQLGetId(lRdr, 0);
                    lA.ProductID = SdlDB.SQLGetId(lRdr, 1);
                    lA.VenueID = SdlDB.SQLGetId(lRdr, 2);
                    lA.DateArrival = (lRdr.IsDBNull(3) ? System.DateTime.Today : lRdr.GetDateTime(3));
                    lA.DateDeparture = (lRdr.IsDBNull(4) ? System.DateTime.Today : lRdr.GetDateTime(4));
                    // Ranges whose start equals their end hold no nights and are dropped.
                    if (lA.DateArrival != lA.DateDeparture)
                        lAL.Add(lA);
                }
                lRdr.Close();
                lConn.Close();
            }
            catch (Exception e)
            {
                lConn.Close();
                throw new Exception("Could not get web reservations", e);
            }
            return lAL;
        }

        /// <summary>
        /// True when the reservation exists with the blocked-room status; false for keys at or
        /// below zero.
        /// </summary>
        public static bool IsReservationBlockedRoom(int pRow_ResID)
        {
            if (pRow_ResID > 0)
                return (SdlDB.countRows("SdReservations", "WHERE Row_ReservationID=" + pRow_ResID + " AND ReservationStatusID=" + SdlDB.RSvStatusBlockedRoom, SdlDB.newConnection()) > 0);
            return false;
        }

        /// <summary>
        /// Appends by copying into an array one element longer, creating a one-element array on the
        /// first call. Each append copies every earlier entry.
        /// </summary>
        private static void addResToResArray(SdlReservation res, ref SdlReservation[] resers)
        {
            SdlReservation[] newresers = null;
            if (resers == null)
            {
                resers = new SdlReservation[1];
                resers[0] = res;
            }
            else
            {
                newresers = new SdlReservation[resers.Length + 1];
                for (int i = 0; i < resers.Length; i++)
                {
                    newresers[i] = resers[i];
                }
                newresers[resers.Length] = res;
            }
            if (newresers != null)
                resers = newresers;
        }

        /// <summary>
        /// Text color for a status: white on the checked-out background, black for the other known
        /// statuses.
        /// </summary>
        public static Color getStatusForeColor(int statusID)
        {
            return getStatusBackColor(statusID, false);
        }

        /// <summary>
        /// Background color per status: aqua provisional, yellow confirmed, lime in house, dark
        /// green checked out, red active out, light gray blocked room.
        /// </summary>
        public static Color getStatusBackColor(int statusID)
        {
            return getStatusBackColor(statusID, true);
        }

        /// <summary>
        /// Unknown statuses get Salmon as both the fore and the back color.
        /// </summary>
        private static Color getStatusBackColor(int statusID, bool isBackColor)
        {
            Color statusColor = Color.Salmon;
            switch (statusID)
            {
                case SdlDB.RSvStatusProvisional:
                    if (isBackColor)
                        statusColor = Color.Aqua;
                    else
                        statusColor = Color.Black;
                    break;
                case SdlDB.RSvStatusConfirmed:
                    if (isBackColor)
                        statusColor = Color.Yellow;
                    else
                        statusColor = Color.Black;
                    break;
                case SdlDB.RSvStatusInHouse:
                    if (isBackColor)
                        statusColor = Color.Lime;
                    else
                        statusColor = Color.Black;
                    break;
                case SdlDB.RSvStatusCheckedOut:
                    if (isBackColor)
                        statusColor = Color.DarkGreen;
                    else
                        statusColor = Color.White;
                    break;
                case SdlDB.RSvStatusActiveOut:
                    if (isBackColor)
                        statusColor = Color.Red;
                    else
                        statusColor = Color.Black;
                    break;
                case SdlDB.RSvStatusBlockedRoom:
                    if (isBackColor)
                        statusColor = Color.LightGray;
                    else
                        statusColor = Color.Black;
                    break;
            }
            return statusColor;
        }

        /// <summary>
        /// Short status code for grid cells; N/A for unknown ids.
        /// </summary>
        public static string getStatusText(int statusID)
        {
            string rtnVal = "N/A";
            switch (statusID)
            {
                case SdlDB.RSvStatusProvisional:
                    rtnVal = "P";
                    break;
                case SdlDB.RSvStatusConfirmed:
                    rtnVal = "C";
                    break;
                case SdlDB.RSvStatusInHouse:
                    rtnVal = "In";
                    break;
                case SdlDB.RSvStatusCheckedOut:
                    rtnVal = "O";
                    break;
                case SdlDB.RSvStatusActiveOut:
                    rtnVal = "A";
                    break;
                case SdlDB.RSvStatusBlockedRoom:
                    rtnVal = "OS";
                    break;
            }
            return rtnVal;
        }

        public static string getStatusTextLong(int statusID)
        {
            string rtnVal = "N/A";
            switch (statusID)
            {
                case SdlDB.RSvStatusProvisional:
                    rtnVal = "Provisional";
                    break;
                case SdlDB.RSvStatusConfirmed:
                    rtnVal = "Confirmed";
                    break;
                case SdlDB.RSvStatusInHouse:
                    rtnVal = "In House";
                    break;
                case SdlDB.RSvStatusCheckedOut:
                    rtnVal = "Checked Out";
                    break;
                case SdlDB.RSvStatusActiveOut:
                    rtnVal = "Active Out";
                    break;
                case SdlDB.RSvStatusBlockedRoom:
                    rtnVal = "Out of Service";
                    break;
            }
            return rtnVal;
        }

        public static string AvailabilityString(int pVenueID)
        {
            return AvailabilityString(pVenueID.ToString());
        }
        /// <summary>
        /// The venue value is inserted as raw SQL text after VenueID=.
        /// </summary>
        public static string AvailabilityString(string pVenueVal)
        {
            String sqlStr;
            sqlStr = " VenueID=" + pVenueVal + " AND DateDeparture>@StartDate AND DateArrival<@EndDate AND IsActive=" + SdlDB.SQLBoolean(true) + " AND IsTempStorage=" + SdlDB.SQLBoolean(false) + " AND NoShow=" + SdlDB.SQLBoolean(false);
            return sqlStr;
        }

        /// <summary>
        /// Makes a reservation the master of its own group and sets its group name. Returns whether
        /// a row changed.
        /// </summary>
        public static bool ConvertToGroup(int pRow_ReservationID, string pGroupName)
        {
            bool mSuccess = false;
            String sqlCmd;
            SqlCommand cmd;
            SqlConnection lConn = SdlDB.newConnection();
            try
            {
                sqlCmd = "UPDATE SdReservations  SET SdReservations.CRS_GroupReservationID=SdReservations.Row_ReservationID, GroupName=@GroupName WHERE Row_ReservationID=" + pRow_ReservationID;
                lConn.Open();
                cmd = new SqlCommand(sqlCmd, lConn);
                cmd.Parameters.Add("@GroupName", SqlDbType.VarChar).Value = pGroupName ?? "";
                mSuccess = (cmd.ExecuteNonQuery() > 0);
                lConn.Close();
            }
            catch (Exception e)
            {
                lConn.Close();
                throw new Exception("Could not get web reservations", e);
            }
            return mSuccess;
        }

        /// <summary>
        /// Reads the NoMove flag straight from the table; false when the row is missing or the
        /// column is null.
        /// </summary>
        public static bool ResNoMove(int pRow_ReservationID)
        {
            bool mSuccess = false;
            String sqlCmd;
            SqlCommand cmd;
            SqlDataReader lRdr;
            SqlConnection lConn = SdlDB.newConnection();
            try
            {
                sqlCmd = "SELECT NoMove FROM SdReservations WHERE SdReservations.Row_ReservationID = " + pRow_ReservationID;
                lConn.Open();
                cmd = new SqlCommand(sqlCmd, lConn);
                lRdr = cmd.ExecuteReader();
                if (lRdr.Read())
                {
                    mSuccess = (lRdr.IsDBNull(0) ? false : lRdr.GetBoolean(0));
                }
                lRdr.Close();
                lConn.Close();
            }
            catch (Exception e)
            {
                lConn.Close();
                throw new Exception("Could not get web reservations", e);
            }
            return mSuccess;
        }

        /// <summary>
        /// Searches reservations joined with their contacts, rooms and room types, and returns one
        /// SearchResult per distinct row. Contact names are in the select list, so a reservation
        /// with two contacts can appear twice. The inner joins mean that reservations without a
        /// contact link or without a room row are not found.
        /// </summary>
        public static ArrayList SearchReservation(int pFolio, string FirstName, string LastName, string Room, string pTellNo, DateTime DateArrival, DateTime DateDeparture, bool ISArrivedateTimePickerChecked, bool ISDepartdateTimePickerChecked, int ActiveChannelID, bool pOnlyActive, bool pOnlyCancelled, int pVenueID, string pBookedBy, string pCreatedBy, int pStatusID, string pBookedByContact, DateTime pCancelAmendedDate)
        {
            string sqlStr = "";
            SearchResult lSR;
            ArrayList lAL = new ArrayList();
            SqlConnection lConn = SdlDB.newConnection();
            try
            {
                sqlStr = "SELECT DISTINCT(A.Row_ReservationID),A.ReservationID,A.CRS_GroupReservationID,A.VenueID,A.DateArrival,A.DateDeparture,C.Firstname,C.LastName,A.GroupName,R.ProductName + ' - ' + R.ProductTypeName,A.BookedByName,A.CancelAmendedDate,A.CancelUser,A.CancelReason,A.IsActive,A.ReservationStatusID,A.AccommodationTotal,(SELECT SUM(P.Quantity * P.Price) FROM SdExtraProducts P WHERE P.Row_ReservationID=A.Row_ReservationID),(A.Payment1Amount + A.Payment2Amount) FROM SdReservations A INNER JOIN SxReservationContacts X ON A.Row_ReservationID = X.Row_ReservationID INNER JOIN SdContacts C ON X.Row_ContactID = C.Row_ContactID INNER JOIN SdRooms R ON A.ProductID= R.ProductID AND R.VenueID=A.VenueID INNER JOIN SdRoomTypes RT ON RT.ProductTypeID=R.ProductTypeID AND RT.VenueID = A.VenueID WHERE A.Row_ReservationID>0";
                String sqlWhere = "";
                // pOnlyActive takes precedence. pOnlyCancelled alone limits the search to inactive
                // rows changed on or after pCancelAmendedDate, and with neither flag both kinds
                // are searched.
                if (pOnlyActive)
                    sqlWhere += " AND A.IsActive=" + SdlDB.SQLBoolean(true);
                else if (pOnlyCancelled)
                {
                    sqlWhere += " AND A.IsActive=" + SdlDB.SQLBoolean(false);
                    sqlWhere += " AND A.CancelAmendedDate>=@CancelAmendedDate";
                }
                if (pVenueID > 0)
                    sqlWhere += " AND A.VenueID=" + pVenueID;
                else
                    sqlWhere += " AND A.VenueID IN (SELECT VenueID FROM SdVenueChannels WHERE ChannelID = " + ActiveChannelID + ") ";
                // A non-zero folio matches the row key, the other reservation number or the group
                // master key, and every other text, status, date and room filter is then ignored.
                if (pFolio != 0)
                    sqlWhere += " AND (A.Row_ReservationID=" + pFolio + " OR A.ReservationID=" + pFolio + " OR A.CRS_GroupReservationID=" + pFolio + ")";
                else
                {
                    if (pBookedBy.Trim().Length > 0)
                    {
                        sqlWhere += " AND A.BookedByName LIKE @BookedBy";
                    }
                    if (pCreatedBy.Trim().Length > 0)
                    {
                        sqlWhere += " AND A.CreatedBy LIKE @CreatedBy";
                    }
                    if (pBookedByContact.Trim().Length > 0)
                    {
                        sqlWhere += " AND A.BookedByContactPerson LIKE @BookedByContact";
                    }
                    if (pStatusID > 0)
                        sqlWhere += " AND A.ReservationStatusID=" + pStatusID;
                    if (FirstName.Trim().Length > 0)
                    {
                        sqlWhere += " AND C.FirstName LIKE @FirstName";
                    }
                    if (LastName.Trim().Length > 0)
                    {
                        // The last-name filter also matches the group name, so searching a group's
                        // name finds its members.
                        sqlWhere += " AND (C.LastName LIKE @LastName OR A.GroupName LIKE @LastName)";
                    }
                    if (pTellNo.Trim().Length > 0)
                    {
                        sqlWhere += " AND (C.TellWork LIKE @TellNo OR C.TellHome LIKE @TellNo OR C.Cell LIKE @TellNo)";
                    }
                    // With both dates the stay must overlap the range. With only one date, arrival
                    // must be on or after it, or departure on or before it.
                    if (ISArrivedateTimePickerChecked && ISDepartdateTimePickerChecked)
                    {
                        sqlWhere += " AND A.DateDeparture>=@DateArrival AND A.DateArrival<=@DateDeparture";
                    }
                    else
                    {
                        if (ISArrivedateTimePickerChecked)
                        {
                            sqlWhere += " AND A.DateArrival>=@DateArrival";
                        }
                        if (ISDepartdateTimePickerChecked)
                        {
                            sqlWhere += " AND A.DateDeparture<=@DateDeparture";
                        }
                    }
                    // Room must match a room name or a room-type name exactly, not as a prefix.
                    if (Room != "")
                    {
                        sqlWhere += " AND (R.ProductName=@Room OR RT.ProductTypeName=@Room)";
                    }
                }
                if (sqlWhere.Trim().Length > 0)
                {
                    sqlStr = sqlStr + " " + sqlWhere;
                }
                lConn.Open();
                SqlCommand sqlCmd1 = new SqlCommand(sqlStr, lConn);
                sqlCmd1.CommandType = CommandType.Text;
                // Every parameter is added whether or not the text uses it; the server ignores
                // parameters the text does not reference.
                sqlCmd1.Parameters.Add("@DateArrival", SqlDbType.DateTime).Value = DateArrival;
                sqlCmd1.Parameters.Add("@DateDeparture", SqlDbType.DateTime).Value = DateDeparture;
                sqlCmd1.Parameters.Add("@CancelAmendedDate", SqlDbType.DateTime).Value = pCancelAmendedDate;
                sqlCmd1.Parameters.Add("@TellNo", SqlDbType.VarChar).Value = pTellNo.Trim() + "%";
                sqlCmd1.Parameters.Add("@Room", SqlDbType.VarChar).Value = Room ?? "";
                // Text filters become prefix patterns by appending %. Straight apostrophes are
                // turned into the typographic apostrophe before matching, so a name stored with a
                // straight apostrophe will not match.
                sqlCmd1.Parameters.Add("@BookedBy", SqlDbType.VarChar).Value = pBookedBy.Trim().Replace("'", "’") + "%";
                sqlCmd1.Parameters.Add("@CreatedBy", SqlDbType.VarChar).Value = pCreatedBy.Trim().Replace("'", "’") + "%";
                sqlCmd1.Parameters.Add("@BookedByContact", SqlDbType.VarChar).Value = pBookedByContact.Trim().Replace("'", "’") + "%";
                sqlCmd1.Parameters.Add("@FirstName", SqlDbType.VarChar).Value = FirstName.Trim().Replace("'", "’") + "%";
                sqlCmd1.Parameters.Add("@LastName", SqlDbType.VarChar).Value = LastName.Trim().Replace("'", "’") + "%";
                SqlDataReader sqlRdr = sqlCmd1.ExecuteReader();
                while (sqlRdr.Read())
                {
                    lSR.Row_ReservationID = SdlDB.SQLGetId(sqlRdr, 0);

                    lSR.ReservationID = SdlDB.SQLGetId(sqlRdr, 1);
                    lSR.CRS_GroupID = SdlDB.SQLGetId(sqlRdr, 2);
                    lSR.VenueID = SdlDB.SQLGetId(sqlRdr, 3);
                    lSR.DateArrival = sqlRdr.GetDateTime(4);
                    lSR.DateDeparture = sqlRdr.GetDateTime(5);
                    lSR.FirstName = (sqlRdr.IsDBNull(6) ? "" : sqlRdr.GetString(6));
                    lSR.LastName = (sqlRdr.IsDBNull(7) ? "" : sqlRdr.GetString(7));
                    lSR.GroupName = (sqlRdr.IsDBNull(8) ? "" : sqlRdr.GetString(8));
                    lSR.ProductTypeName = (sqlRdr.IsDBNull(9) ? "" : sqlRdr.GetString(9));
                    lSR.BookedBy = (sqlRdr.IsDBNull(10) ? "" : sqlRdr.GetString(10));
                    lSR.CancelDate = (sqlRdr.IsDBNull(11) ? System.DateTime.Now : sqlRdr.GetDateTime(11));
                    lSR.CancelledUser = (sqlRdr.IsDBNull(12) ? "" : sqlRdr.GetString(12));
                    lSR.CancelReason = (sqlRdr.IsDBNull(13) ? "" : sqlRdr.GetString(13));
                    lSR.IsActive = (sqlRdr.IsDBNull(14) ? true : sqlRdr.GetBoolean(14));
                    lSR.StatusID = SdlDB.SQLGetId(sqlRdr, 15);
                    lSR.TotalAccommodation = SdlDB.SQLGetDecimal(sqlRdr, 16);
                    lSR.TotalExtras = SdlDB.SQLGetDecimal(sqlRdr, 17);
                    lSR.TotalPayments = SdlDB.SQLGetDecimal(sqlRdr, 18);
                    lAL.Add(lSR);
                }
                sqlRdr.Close();
                lConn.Close();
            }
            catch (Exception e)
            {
                throw new Exception(e.Message ?? "");
            }
            return lAL;
        }

        /// <summary>
        /// Takes a reservation out of its group. It refuses with a message when accommodation on it
        /// is invoiced. Otherwise it sets its group, global group and folio to -1, empties the
        /// group name and clears WebUpdated. When the reservation is not the master, it moves back
        /// its un-invoiced accommodation transactions that were charged to the master. Returns
        /// false when nothing was updated, or on any error.
        /// </summary>
        public static bool RemoveFromGroup(int pRow_ResID, int pCRS_GroupID, int pActiveUserID, out string msg)
        {
            msg = "";
            // The reservation key is passed as the group key with pMasterRoomOnly true, so only
            // transactions on this reservation, or moved from it, are checked.
            if (SdlReservation.AccommInvoiced(pRow_ResID, true))
            {
                msg = "There are transactions that are invoiced for this reservation.\n\nPlease cancel invoice/s first...";
                return false;
            }
            SqlConnection lConn = SdlDB.newConnection();
            String mUpdateStr = "UPDATE SdReservations SET CRS_GlobalGroupID=@CRS_GlobalGroupID,CRS_GroupReservationID=@CRS_GroupReservationID,GroupFolio=@GroupFolio,GroupName=@GroupName,WebUpdated=@WebUpdated WHERE Row_ReservationID=@Row_ReservationID";
            SqlCommand sqlCmd = new SqlCommand(mUpdateStr, lConn);
            try
            {
                lConn.Open();
                sqlCmd.Parameters.Add("@CRS_GlobalGroupID", SqlDbType.Int).Value = -1;
                sqlCmd.Parameters.Add("@CRS_GroupReservationID", SqlDbType.Int).Value = -1;
                sqlCmd.Parameters.Add("@GroupFolio", SqlDbType.Int).Value = -1;
                sqlCmd.Parameters.Add("@GroupName", SqlDbType.VarChar).Value = "";
                sqlCmd.Parameters.Add("@WebUpdated", SqlDbType.Bit).Value = false;
                sqlCmd.Parameters.Add("@Row_ReservationID", SqlDbType.Int).Value = pRow_ResID;
                if (sqlCmd.ExecuteNonQuery() > 0)
                {
                    if (pRow_ResID != pCRS_GroupID)
                    {
                        // Selects live transactions on the master that came from this reservation
                        // and are accommodation, expense type 2, or carry a rate name.
                        mUpdateStr = "SELECT TransactionID FROM SdTransactions WHERE Cancel_TransactionID IS NULL AND (IsAccommodation=" + SdlDB.SQLBoolean(true) + " OR ExpenseTypeID=" + 2 + " OR (IsAccommodation=" + SdlDB.SQLBoolean(false) + " AND (ISNULL(RateNameID, -1) > 0) )) AND Row_ReservationID = " + pCRS_GroupID + " AND Original_Row_ReservationID = " + pRow_ResID;
                        SdlTransaction tran = new SdlTransaction();
                        sqlCmd = new SqlCommand(mUpdateStr, lConn);
                        SqlDataReader lRdr = sqlCmd.ExecuteReader();
                        while (lRdr.Read())
                        {
                            if (tran.Load(SdlDB.SQLGetId(lRdr, 0)))
                            {
                                // Transactions already on an invoice stay with the master.
                                if (!tran.OnInvoice)
                                {
                                    tran.Row_ReservationID = pRow_ResID;
                                    tran.EditTransaction("Group Allocation Changed", pActiveUserID, false);
                                }
                            }
                        }
                        lRdr.Close();
                        lConn.Close();
                    }
                    return true;
                }
                lConn.Close();
                return false;
            }
            catch
            {
                lConn.Close();
                return false;
            }
        }

        /// <summary>
        /// Clears WebUpdated, sets the holder and saves each reservation of the array in turn; it
        /// does not change IsActive or the status. A non-positive pHeld_UserID keeps any existing
        /// holder, through the Held_UserID setter.
        /// </summary>
        public static void CancelGroup(SdlReservation[] resers, int pHeld_UserID)
        {
            foreach (SdlReservation res in resers)
            {
                res.WebUpdated = false;
                res.Held_UserID = pHeld_UserID;
                res.save();
            }
        }
        /// <summary>
        /// In one update, clears the holder on the reservation, on every reservation sharing its
        /// group master and on every reservation sharing its global group. Returns false on error.
        /// </summary>
        public static bool UnHoldReservation(int pRow_ReservationID)
        {
            SqlConnection lConn = SdlDB.newConnection();
            try
            {
                string mUpdateStr = "UPDATE SdReservations SET Held_UserID=NULL WHERE (Row_ReservationID=@Row_ReservationID) OR (CRS_GroupReservationID IS NOT NULL AND CRS_GroupReservationID=(SELECT groupRes.CRS_GroupReservationID FROM SdReservations groupRes WHERE groupRes.Row_ReservationID=@Row_ReservationID)) OR (CRS_GlobalGroupID IS NOT NULL AND CRS_GlobalGroupID=(SELECT globalRes.CRS_GlobalGroupID FROM SdReservations globalRes WHERE globalRes.Row_ReservationID=@Row_ReservationID))";
                lConn.Open();
                SqlCommand sqlCmd = new SqlCommand(mUpdateStr, lConn);
                sqlCmd.Parameters.Add("@Row_ReservationID", SqlDbType.Int).Value = pRow_ReservationID;
                sqlCmd.ExecuteNonQuery();
                lConn.Close();
                return true;
            }
            catch
            {
                lConn.Close();
                return false;
            }
        }
        /// <summary>
        /// For each CRSGroupInfo, sets the CRS group key on all reservations of that venue with the
        /// matching GroupFolio. The connection is opened and closed per item; any failure returns
        /// false and keeps the updates already made.
        /// </summary>
        public static bool CreateGroupFromPMS(ArrayList pGroupDetail)
        {
            try
            {
                SqlConnection lConn = SdlDB.newConnection();
                SqlCommand sqlcmd;
                string pmssql = "Update SdReservations set CRS_GroupReservationID=@CRS_GroupReservationID Where GroupFolio=@GroupFolio AND VenueID=@VenueID";
                foreach (CRSGroupInfo crsGroup in pGroupDetail)
                {
                    sqlcmd = new SqlCommand(pmssql, lConn);
                    lConn.Open();
                    sqlcmd.Parameters.Add("@CRS_GroupReservationID", SqlDbType.Int).Value = crsGroup.CRSGroupID;
                    sqlcmd.Parameters.Add("@GroupFolio", SqlDbType.Int).Value = crsGroup.PMSGroupID;
                    sqlcmd.Parameters.Add("@VenueID", SqlDbType.Int).Value = crsGroup.VenueID;
                    sqlcmd.ExecuteNonQuery();
                    lConn.Close();
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// True when a payer other than the guest is named: PayByName is non-blank and is not the
        /// &lt;Guest&gt; marker written by ChangeGroupBookedByAndPayBy.
        /// </summary>
        public bool AccountPays()
        {
            if (mPayByName != null && mPayByName.Trim() != "" && mPayByName != "<Guest>")
                return true;
            return false;
        }

        /// <summary>
        /// Returns the group master key stored on a reservation, or -1 when it is null or the row
        /// is missing.
        /// </summary>
        public static int GetGroupFolio(int pRow_ResID)
        {
            int mCRS_GroupReservationID = -1;
            SqlConnection lConn = SdlDB.newConnection();
            string pmssql = "Select CRS_GroupReservationID From SdReservations Where Row_ReservationID=@Row_ReservationID";
            SqlCommand sqlcmd = new SqlCommand(pmssql, lConn);
            try
            {
                lConn.Open();
                sqlcmd.Parameters.Add("@Row_ReservationID", SqlDbType.Int).Value = pRow_ResID;
                SqlDataReader lRdr = sqlcmd.ExecuteReader();
                if (lRdr.Read())
                {
                    mCRS_GroupReservationID = (lRdr.IsDBNull(0) ? -1 : lRdr.GetInt32(0));
                }
                lRdr.Close();
                lConn.Close();
                return mCRS_GroupReservationID;
            }
            catch (Exception MyEx)
            {
                lConn.Close();
                throw new Exception("Could not get GroupFolio reservations", MyEx);
            }
        }

        /// <summary>
        /// Returns the global group key stored on a reservation, or -1 when it is null or the row
        /// is missing.
        /// </summary>
        public static int GetGlobalGroupFolio(int pRow_ResID)
        {
            int lCRS_GlobalGroupID = -1;
            SqlConnection lConn = SdlDB.newConnection();
            string pmssql = "Select CRS_GlobalGroupID From SdReservations Where Row_ReservationID=@Row_ReservationID";
            SqlCommand sqlcmd = new SqlCommand(pmssql, lConn);
            try
            {
                lConn.Open();
                sqlcmd.Parameters.Add("@Row_ReservationID", SqlDbType.Int).Value = pRow_ResID;
                SqlDataReader lRdr = sqlcmd.ExecuteReader();
                if (lRdr.Read())
                {
                    lCRS_GlobalGroupID = (lRdr.IsDBNull(0) ? -1 : lRdr.GetInt32(0));
                }
                lRdr.Close();
                lConn.Close();
                return lCRS_GlobalGroupID;
            }
            catch (Exception MyEx)
            {
                lConn.Close();
                throw new Exception("Could not get GlobalGroupFolio reservations", MyEx);
            }
        }

        /// <summary>
        /// Moves a reservation's dates in the table. Availability is queued for the old range
        /// before the update and for the new range after it. Returns false when departure is before
        /// arrival, or when anything fails. Unlike save, it stores the given values with their time
        /// of day.
        /// </summary>
        public static bool ChangeDate(int pRow_ResID, DateTime pArrive, DateTime pDepart)
        {
            if (pDepart < pArrive) return false;
            try
            {
                updateAvail(pRow_ResID);
                SqlConnection lConn = SdlDB.newConnection();
                SqlCommand sqlcmd;
                string pmssql = "UPDATE SdReservations SET DateArrival=@DateArrival, DateDeparture=@DateDeparture WHERE Row_ReservationID=@Row_ReservationID";
                sqlcmd = new SqlCommand(pmssql, lConn);
                lConn.Open();
                sqlcmd.Parameters.Add("@DateArrival", SqlDbType.DateTime).Value = pArrive;
                sqlcmd.Parameters.Add("@DateDeparture", SqlDbType.DateTime).Value = pDepart;
                sqlcmd.Parameters.Add("@Row_ReservationID", SqlDbType.Int).Value = pRow_ResID;
                sqlcmd.ExecuteNonQuery();
                lConn.Close();
                updateAvail(pRow_ResID);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Overwrites the remarks of one reservation; false on any error.
        /// </summary>
        public static bool ChangeRemarks(int pRow_ResID, string pRemarks)
        {
            try
            {
                SqlConnection lConn = SdlDB.newConnection();
                SqlCommand sqlcmd;
                string pmssql = "UPDATE SdReservations SET Remarks=@Remarks WHERE Row_ReservationID=@Row_ReservationID";
                sqlcmd = new SqlCommand(pmssql, lConn);
                lConn.Open();
                sqlcmd.Parameters.Add("@Remarks", SqlDbType.VarChar).Value = SdlDB.setStringPar(pRemarks, true);
                sqlcmd.Parameters.Add("@Row_ReservationID", SqlDbType.Int).Value = pRow_ResID;
                sqlcmd.ExecuteNonQuery();
                lConn.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Sets a new booked-by name and payer on every non-master member of a group. It then
        /// optionally reprices each member from a rate name and recharges its accommodation, and
        /// moves its transactions. Returns false for invalid ids, an empty name or any error.
        /// Returns true once the update ran, even when it changed no row, in which case the members
        /// are left alone.
        /// </summary>
        public static bool ChangeGroupBookedByAndPayBy(int pCRS_GroupID, int pUserID, String pBookedBy, bool pBookedByIsGuest, bool pPayByIsGuest, int pRateNameID, bool pIsLiteChannel, int pVenueID, int pChannelID, float pCommTax, float pAccomTax, String pLevy1Name, string pLevy2Name, float pLevy1Percentage, float pLevy2Percentage, int pLevy1RateType, int pLevy2RateType, String pCurrSymbol, bool pChangeRate, bool pReverseComms, bool pAccomOnly)
        {
            if (pCRS_GroupID <= 0) return false;
            if (pUserID <= 0) return false;
            if (string.IsNullOrEmpty(pBookedBy)) return false;
            try
            {
                SqlConnection lConn = SdlDB.newConnection();
                SqlCommand sqlcmd;
                string pmssql = "UPDATE SdReservations SET BookedByName=@BookedByName, PayByName=@PayByName WHERE CRS_GroupReservationID=" + pCRS_GroupID + " AND Row_ReservationID <> CRS_GroupReservationID";
                sqlcmd = new SqlCommand(pmssql, lConn);
                lConn.Open();
                sqlcmd.Parameters.Add("@BookedByName", SqlDbType.VarChar).Value = SdlDB.setStringPar(pBookedBy, true);
                // A guest payer is stored as the <Guest> marker that AccountPays checks for.
                sqlcmd.Parameters.Add("@PayByName", SqlDbType.VarChar).Value = SdlDB.setStringPar((pPayByIsGuest ? "<Guest>" : pBookedBy), true);
                bool mSuccess = sqlcmd.ExecuteNonQuery() > 0;
                lConn.Close();
                if (mSuccess)
                {
                    SdlReservation[] lReservations = LoadGroup(pCRS_GroupID);
                    SdhRate rate;
                    string msg;
                    foreach (SdlReservation res in lReservations)
                    {
                        // The master row is skipped, so only members are repriced and transferred.
                        if (res.Row_ReservationID == pCRS_GroupID) continue;
                        if (pChangeRate)
                        {
                            // The rate is loaded for the arrival month, and each per-day array is
                            // indexed by the arrival day minus one. Example: arrival on the 15th
                            // reads element 14. Only the first rate value for the member's room
                            // type is used, because of the break after it.
                            rate = new SdhRate(pVenueID, pChannelID, res.DateArrival.Month, res.DateArrival.Year, pRateNameID);
                            if (rate.mRateVals != null && rate.mRateVals.Length > 0)
                            {
                                foreach (SdhRate.RateValues lRV in rate.mRateVals)
                                {
                                    if (lRV.mProductTypeID == res.ProductTypeID)
                                    {
                                        decimal lVal;
                                        switch (lRV.mRateType)
                                        {
                                            case SdhRate.RATE_TYPE_AUTH: //Authorised Persons
                                                res.PricePerDaySingle = lRV.mSingle[res.DateArrival.Day - 1];
                                                res.PricePerDaySharing = lRV.mSharing[res.DateArrival.Day - 1];
                                                res.PricePerDayExtraAdult = lRV.mExtraAdult[res.DateArrival.Day - 1];
                                                res.PricePerDayChild1 = lRV.mChild1[res.DateArrival.Day - 1];
                                                res.PricePerDayChild2 = lRV.mChild2[res.DateArrival.Day - 1];
                                                res.PricePerDayChild3 = lRV.mChild3[res.DateArrival.Day - 1];
                                                res.PricePerDayUnit = new decimal(0);
                                                break;
                                            case SdhRate.RATE_TYPE_PP: //Price Per Person
                                                // For per-person rates the same adult price goes
                                                // into the single, sharing and extra-adult slots, so
                                                // RatePerNight multiplies whichever slot matches the
                                                // adult count.
                                                res.PricePerDayExtraAdult = lVal = lRV.mAdultpp[res.DateArrival.Day - 1];
                                                res.PricePerDaySharing = lVal = lVal;
                                                res.PricePerDaySingle = lVal;
                                                res.PricePerDayChild1 = lRV.mChild1pp[res.DateArrival.Day - 1];
                                                res.PricePerDayChild2 = lRV.mChild2pp[res.DateArrival.Day - 1];
                                                res.PricePerDayChild3 = lRV.mChild3pp[res.DateArrival.Day - 1];
                                                res.PricePerDayUnit = new decimal(0);
                                                break;
                                            case SdhRate.RATE_TYPE_UNIT: //Unit
                                                // For unit rates every per-person slot is zeroed and
                                                // only the unit price is kept.
                                                res.PricePerDayExtraAdult = lVal = new decimal(0);
                                                res.PricePerDaySharing = lVal = lVal;
                                                res.PricePerDaySingle = lVal;
                                                res.PricePerDayChild1 = new decimal(0);
                                                res.PricePerDayChild2 = new decimal(0);
                                                res.PricePerDayChild3 = new decimal(0);
                                                res.PricePerDayUnit = lRV.mUnit[res.DateArrival.Day - 1];
                                                break;
                                        }
                                        res.RateNameID = pRateNameID;
                                        // Accommodation is charged again only when the repriced
                                        // reservation saved.
                                        if (res.save())
                                            SdlTransaction.ChargeAccommodation(res, pBookedByIsGuest, !pPayByIsGuest, pIsLiteChannel, pVenueID, pChannelID, pUserID, pCommTax, pAccomTax, pLevy1Name, pLevy2Name, pLevy1Percentage, pLevy2Percentage, pLevy1RateType, pLevy2RateType, pCurrSymbol, out msg);
                                        break;
                                    }
                                }
                            }
                        }
                        // Transactions are transferred unless both pChangeRate and pAccomOnly are
                        // set.
                        if (!pChangeRate || !pAccomOnly)
                        {
                            SdlTransaction.TransferAllTransactions(res.Row_ReservationID, pUserID, !pBookedByIsGuest, pAccomOnly, pIsLiteChannel, pCommTax, pReverseComms);
                        }
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Loads the active members of group groupResID in res's venue, the master included, and
        /// returns their keys in groupFolios. When there are none, groupFolios stays null and an
        /// empty array is returned. It uses only its parameters, not this instance.
        /// </summary>
        public SdlReservation[] getGroupInfo(int groupResID, ref SdlReservation res, out int[] groupFolios)
        {
            groupFolios = null;
            String sqlCmd;
            SqlCommand cmd;
            SqlDataReader lRdr;
            List<SdlReservation> resList = new List<SdlReservation>();
            List<int> folioList = new List<int>();
            SdlReservation msdRes;
            SqlConnection lConn = SdlDB.newConnection();
            try
            {
                sqlCmd = "SELECT Row_ReservationID FROM SdReservations WHERE CRS_GroupReservationID=" + groupResID.ToString() + " AND VenueID=" + res.VenueID + " AND IsActive=" + SdlDB.SQLBoolean(true);
                cmd = new SqlCommand(sqlCmd, lConn);
                lConn.Open();
                lRdr = cmd.ExecuteReader();
                while (lRdr.Read())
                {
                    int value = SdlDB.SQLGetId(lRdr, 0);
                    if (value > 0) folioList.Add(value);
                }
                lRdr.Close();
                cmd.Connection.Close();
                if (folioList.Count > 0)
                {
                    foreach (int id in folioList)
                    {
                        msdRes = new SdlReservation();
                        if (msdRes.load(id))
                            resList.Add(msdRes);
                    }
                    // Keys are returned even for members whose load failed, so groupFolios can
                    // list more entries than the returned array.
                    groupFolios = folioList.ToArray();
                }
            }
            catch (Exception e)
            {
                lConn.Close();
                throw new Exception("Could not load group details", e);
            }
            return resList.ToArray();
        }

        /// <summary>
        /// Changes a reservation's status, and with pEntireGroup the status of its group, after
        /// these checks. In house is refused when another reservation is in house in the same room.
        /// Check-out is refused in favour of Active Out when the net balance is non-zero; otherwise
        /// allowCheckOut decides per account. The reservation is saved first, and on failure its
        /// old status is restored and None is returned.
        /// </summary>
        public static int ChangeReservationStatus(ref SdlReservation pRes, int pChangeToStatus, bool pEntireGroup, out string pMessage, out List<GroupReserStatus> groupReserStatusses)
        {
            groupReserStatusses = null;
            List<int> pActiveOutFolios = null;
            pMessage = "";
            int allowStatus = (int)StatusChangeAllowed.Allowed;
            if (pChangeToStatus < 0) return (int)StatusChangeAllowed.None;
            if (pRes.Row_ReservationID <= 0) return (int)StatusChangeAllowed.None;
            int lCurrResCount;
            int lCurrStatusID = pRes.ReservationStatusID;
            SdlReservation[] mGroupRes = null;
            // The wait cursor stays on while the checks and saves run, and is put back before the
            // final return.
            Cursor currCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            if (pEntireGroup)
            {
                int[] lFolioArr;
                // Group members are loaded before the reservation itself is saved, so they reflect
                // the table before this change.
                mGroupRes = pRes.getGroupInfo(pRes.CRS_GroupID, ref pRes, out lFolioArr);
            }
            if (pChangeToStatus == SdlDB.RSvStatusInHouse)
            {
                lCurrResCount = SdlVenue.CountReservationStatusOnProduct(pRes.ProductID, SdlDB.RSvStatusInHouse, pRes.Row_ReservationID, pRes.VenueID);
                if (lCurrResCount > 0)
                {
                    pMessage = "System does not allow you to have two InHouse reservations in the same room !";
                    return (int)StatusChangeAllowed.None;
                }
            }
            if (pChangeToStatus == SdlDB.RSvStatusCheckedOut)
            {
                // Any non-zero net balance stops a plain check-out before billing accounts are
                // examined. Example: a BalanceTotal of 0.01 returns ActiveOut with the
                // outstanding-balance message.
                if (pRes.BalanceTotal > new decimal(0))
                {
                    pMessage = "You are not permitted to check-out a guest where a balance is outstanding !\nChange Status to Active Out ?";
                    return (int)StatusChangeAllowed.ActiveOut;
                }
                if (pRes.BalanceTotal < new decimal(0))
                {
                    pMessage = "You are not permitted to check out a guest where a credit balance exists !\nChange Status to Active Out ?";
                    return (int)StatusChangeAllowed.ActiveOut;
                }
                // For a group, the check covers the master and all active members. ActiveOut turns
                // this change into Active Out. GroupActiveOut lets the check-out go on, and later
                // sets only the listed folios to Active Out.
                allowStatus = (int)allowCheckOut(pEntireGroup ? pRes.CRS_GroupID : pRes.Row_ReservationID, pEntireGroup, ref pMessage, out pActiveOutFolios);
                if (allowStatus == (int)StatusChangeAllowed.ActiveOut)
                    pChangeToStatus = SdlDB.RSvStatusActiveOut;
                else if (allowStatus == (int)StatusChangeAllowed.None) 
                    return (int)StatusChangeAllowed.None;
            }
            pRes.ReservationStatusID = pChangeToStatus;
            if (pRes.save())
            {
                // Failures on members are reported in pMessage as a list of folios, while the
                // returned value still reflects the main reservation.
                if (pEntireGroup && mGroupRes != null)
                {
                    bool mSuccess = true;
                    String lFailFolios = changeGroupStatus(pChangeToStatus, ref mGroupRes, out mSuccess, pActiveOutFolios, out groupReserStatusses);
                    if (!mSuccess) pMessage = lFailFolios;
                }
            }
            else
            {
                // The status in memory is rolled back so the object matches the table again.
                pRes.ReservationStatusID = lCurrStatusID;
                return (int)StatusChangeAllowed.None;
            }
            Cursor.Current = currCursor;
            return allowStatus;
        }

        /// <summary>
        /// Sets the reservation, and with pEntireGroup all active group members, to Active Out.
        /// Returns false and restores the old status when the reservation does not save. For a
        /// group, the result is whether every member changed.
        /// </summary>
        public static bool MakeActiveOut(ref SdlReservation pRes, bool pEntireGroup, out string pMessage)
        {
            pMessage = "";
            SdlReservation[] mGroupRes = null;
            int mOldStatusID = pRes.ReservationStatusID;
            pRes.ReservationStatusID = SdlDB.RSvStatusActiveOut;
            if (pRes.save())
            {
                if (pEntireGroup)
                {
                    int[] lFolioArr;
                    mGroupRes = pRes.getGroupInfo(pRes.CRS_GroupID, ref pRes, out lFolioArr);
                    if (mGroupRes != null)
                    {
                        bool mSuccess = true;
                        List<GroupReserStatus> lGroupReserStatusses;
                        pMessage = changeGroupStatus(SdlDB.RSvStatusActiveOut, ref mGroupRes, out mSuccess, null, out lGroupReserStatusses);
                        return mSuccess;
                    }
                }
                else
                    return true;
            }
            pRes.ReservationStatusID = mOldStatusID;
            return false;
        }

        /// <summary>
        /// Applies a status to each loaded member and returns a message naming the folios that
        /// could not change, or an empty string when all did. Members are saved one by one, so a
        /// failure leaves earlier ones changed. Statuses other than the five handled change
        /// nothing.
        /// </summary>
        private static string changeGroupStatus(int statusID, ref SdlReservation[] groupList, out bool success, List<int> pActiveOutFolios, out List<GroupReserStatus> pGroupReservationStatusses)
        {
            if (groupList != null && groupList.Length > 0)
                pGroupReservationStatusses = new List<GroupReserStatus>();
            else
                pGroupReservationStatusses = null;
            string msg = "Could not change the status of the following reservations: \n\n";
            success = true;
            int lCount = 0;
            if (groupList != null)
            {
                SdlReservation lRes;
                GroupReserStatus lGroupReserStatus;
                switch (statusID)
                {
                    case SdlDB.RSvStatusProvisional:
                    case SdlDB.RSvStatusConfirmed:
                    // These statuses are applied to every member without checks, and each save's
                    // result is not examined.
                    case SdlDB.RSvStatusActiveOut:
                        foreach (SdlReservation res in groupList)
                        {
                            lRes = res;
                            lRes.ReservationStatusID = statusID;
                            lRes.save();
                            lGroupReserStatus = new GroupReserStatus();
                            lGroupReserStatus.Folio = lRes.Row_ReservationID;
                            lGroupReserStatus.IsActive = lRes.IsActive;
                            lGroupReserStatus.ReservationStatusID = lRes.ReservationStatusID;
                            pGroupReservationStatusses.Add(lGroupReserStatus);
                        }
                        break;
                    case SdlDB.RSvStatusInHouse:
                        foreach (SdlReservation res in groupList)
                        {
                            lRes = res;
                            // A member is refused in house when another reservation is in house in
                            // its room.
                            lCount = SdlVenue.CountReservationStatusOnProduct(lRes.ProductID, SdlDB.RSvStatusInHouse, lRes.Row_ReservationID, lRes.VenueID);
                            if (lCount <= 0)
                            {
                                lRes.ReservationStatusID = statusID;
                                lRes.save();
                            }
                            else
                            {
                                if (success) success = false;
                                msg += "Folio :" + lRes.Row_ReservationID + "\n";
                                continue;
                            }
                            lGroupReserStatus = new GroupReserStatus();
                            lGroupReserStatus.Folio = lRes.Row_ReservationID;
                            lGroupReserStatus.IsActive = lRes.IsActive;
                            lGroupReserStatus.ReservationStatusID = lRes.ReservationStatusID;
                            pGroupReservationStatusses.Add(lGroupReserStatus);
                        }
                        break;
                    case SdlDB.RSvStatusCheckedOut:
                        foreach (SdlReservation res in groupList)
                        {
                            lRes = res;
                            // Members already checked out are skipped and members departing after
                            // today are refused. The rest check out, or go Active Out when their
                            // folio is in pActiveOutFolios.
                            if (lRes.ReservationStatusID != statusID)
                            {
                                if (lRes.DateDeparture.Date > DateTime.Now.Date)
                                {
                                    if (success) success = false;
                                    msg += "Folio :" + lRes.Row_ReservationID + "\n";
                                    continue;
                                }
                                else
                                {
                                    // Without any Active Out folios, every remaining member is set
                                    // to checked out.
                                    if (pActiveOutFolios != null && pActiveOutFolios.Count>0)
                                    {
                                        lRes.ReservationStatusID = statusID;
                                        foreach (int folio in pActiveOutFolios)
                                        {
                                            if (folio == lRes.Row_ReservationID)
                                            {
                                                lRes.ReservationStatusID = SdlDB.RSvStatusActiveOut;
                                                break;
                                            }
                                        }
                                    }
                                    else
                                        lRes.ReservationStatusID = statusID;
                                    lGroupReserStatus = new GroupReserStatus();
                                    lGroupReserStatus.Folio = lRes.Row_ReservationID;
                                    lGroupReserStatus.IsActive = lRes.IsActive;
                                    lGroupReserStatus.ReservationStatusID = lRes.ReservationStatusID;
                                    pGroupReservationStatusses.Add(lGroupReserStatus);
                                }
                            }
                            else continue;
                            lRes.save();
                        }
                        break;
                }
            }
            if (success)
                msg = "";
            return msg;
        }

        /// <summary>
        /// Builds an open correlated sub-select over the live transactions of reservation R.
        /// Callers append more conditions before closing its parentheses.
        /// </summary>
        private static string getStr(string pFieldName)
        {
            return "SELECT " + pFieldName + " FROM SdTransactions T WHERE T.Row_ReservationID = R.Row_ReservationID AND T.Cancel_TransactionID IS NULL";
        }

        /// <summary>
        /// Decides from billing whether a reservation, or a whole group, may check out. Each
        /// reservation row gives a guest entry for non-account transactions and a booked-by entry
        /// for account transactions. An entry fails on a non-zero balance, or when its transactions
        /// are not all on a live invoice. Returns None with a message when no rows are found.
        /// </summary>
        private static StatusChangeAllowed allowCheckOut(int pResID, bool pEntireGroup, ref string pMsg, out List<int> pActiveOutFolios)
        {
            StatusChangeAllowed lStatus = StatusChangeAllowed.None;
            String sqlCmd;
            SqlConnection lConn;
            SqlCommand cmd;
            SqlDataReader lRdr;
            BillingAccountDetails lBillsAcc;
            ArrayList lAccNamesNBalances = new ArrayList();
            string lBalAccNames = "";
            string lNotInvoicedAccNames = "";
            string lBalAccNamesCredit = "";
            int lPrevResID = -1;
            int lResID = -1;
            pActiveOutFolios = new List<int>();
            lConn = SdlDB.newConnection();
            try
            {
                // Each row holds the main contact's name and the booked-by name. It also holds the
                // sums of guest and account transactions, the counts of guest and account charge
                // lines not on an uncancelled invoice, and the reservation key. Transactions with
                // a product, an expense type or no payment type count as charge lines.
                sqlCmd = "SELECT (SELECT ISNULL(tmp.FirstName, '') + ' ' + ISNULL(tmp.LastName, '') FROM SdContacts AS tmp WHERE tmp.Row_ContactID=R.CRSContactID) AS ContactName,"
                 + "BookedByName,"
                 + "((ISNULL((" + getStr("SUM(T.Amount)") + " AND T.OnAccount=" + SdlDB.SQLBoolean(false) + "),0))),"
                 + "((ISNULL((" + getStr("SUM(T.Amount)") + " AND T.OnAccount=" + SdlDB.SQLBoolean(true) + "),0))) AS BookedByAmount"
                 + ",(" + getStr("COUNT(*)") + " AND ((T.ProductID IS NOT NULL AND T.ProductID > 0) OR ExpenseTypeID IS NOT NULL OR PaymentTypeID IS NULL) AND T.OnAccount=" + SdlDB.SQLBoolean(false) + " AND T.TransactionID NOT IN (SELECT X.TransactionID FROM SxInvoiceTransaction AS X WHERE X.VenueID=T.VenueID AND X.InvoiceID IN (SELECT I.InvoiceID FROM SdInvoices AS I WHERE I.VenueID=T.VenueID AND I.Cancel_UserID IS NULL))) AS ContactIsInvoiced"
                 + ",(" + getStr("COUNT(*)") + " AND ((T.ProductID IS NOT NULL AND T.ProductID > 0) OR ExpenseTypeID IS NOT NULL OR PaymentTypeID IS NULL) AND T.OnAccount=" + SdlDB.SQLBoolean(true) + " AND T.TransactionID NOT IN (SELECT X.TransactionID FROM SxInvoiceTransaction AS X WHERE X.VenueID=T.VenueID AND X.InvoiceID IN (SELECT I.InvoiceID FROM SdInvoices AS I WHERE I.VenueID=T.VenueID AND I.Cancel_UserID IS NULL))) AS BookedByIsInvoiced"
                 + ",R.Row_ReservationID "
                 + "FROM SdReservations R ";
                // For a group, pResID is the master key, and the master plus every active member
                // is read.
                if (pEntireGroup)
                    sqlCmd += " WHERE R.Row_ReservationID IN (SELECT Row_ReservationID FROM SdReservations WHERE ((CRS_GroupReservationID IS NOT NULL AND CRS_GroupReservationID=@ResID) OR Row_ReservationID=@ResID) AND IsActive=" + SdlDB.SQLBoolean(true) + ")";
                else
                    sqlCmd += " WHERE R.Row_ReservationID=@ResID";
                lConn.Open();
                cmd = new SqlCommand(sqlCmd, lConn);
                cmd.Parameters.Add("@ResID", SqlDbType.Int).Value = pResID;
                cmd.CommandTimeout = 0;
                lRdr = cmd.ExecuteReader();
                while (lRdr.Read())
                {
                    // The guest entry is always added. The booked-by entry is added once per
                    // reservation, only when a name is present and an identical entry is not
                    // already listed.
                    lResID = SdlDB.SQLGetId(lRdr, 6);
                    lBillsAcc = new BillingAccountDetails();
                    lBillsAcc.Name = SdlDB.SQLGetString(lRdr, 0);
                    lBillsAcc.Balance = SdlDB.SQLGetDecimal(lRdr, 2);
                    // IsAllInvoiced is true when no uninvoiced charge line remains.
                    lBillsAcc.IsAllInvoiced = (SdlDB.SQLGetId(lRdr, 4) <= 0);
                    lBillsAcc.Row_ReservationID = lResID;
                    lAccNamesNBalances.Add(lBillsAcc);
                    if (lPrevResID != lResID)
                    {
                        lPrevResID = lResID;
                        lBillsAcc = new BillingAccountDetails();
                        lBillsAcc.Row_ReservationID = lPrevResID;
                        lBillsAcc.Name = SdlDB.SQLGetString(lRdr, 1).Trim();
                        lBillsAcc.Balance = SdlDB.SQLGetDecimal(lRdr, 3);
                        lBillsAcc.IsAllInvoiced = (SdlDB.SQLGetId(lRdr, 5) <= 0);
                        if (!string.IsNullOrEmpty(lBillsAcc.Name) && !lAccNamesNBalances.Contains(lBillsAcc))
                            lAccNamesNBalances.Add(lBillsAcc);
                    }
                }
                lRdr.Close();
                lConn.Close();
                if (lAccNamesNBalances.Count > 0)
                {
                    // For one reservation, the first failing test sets the message and returns
                    // ActiveOut: a negative balance is reported as outstanding, then a positive
                    // one as credit, then uninvoiced lines. Example: a guest balance of -50 and an
                    // account balance of 0 give the outstanding message.
                    if (!pEntireGroup)
                    {
                        foreach (object acc in lAccNamesNBalances)
                        {
                            lBillsAcc = (BillingAccountDetails)acc;
                            if (lBillsAcc.Balance < new decimal(0)) lBalAccNames += lBillsAcc.Name + "\n";
                            if (!lBillsAcc.IsAllInvoiced) lNotInvoicedAccNames += lBillsAcc.Name + "\n";
                            if (lBillsAcc.Balance > new decimal(0)) lBalAccNamesCredit += lBillsAcc.Name + "\n";
                        }
                        if (!string.IsNullOrEmpty(lBalAccNames))
                        {
                            pMsg += "The following accounts has an amount outstanding:\n\n";
                            pMsg += lBalAccNames;
                            pMsg += "\nChange Status to Active Out ?";
                            lStatus = StatusChangeAllowed.ActiveOut;
                        }
                        else if (!string.IsNullOrEmpty(lBalAccNamesCredit))
                        {
                            pMsg += "The following accounts has a credit amount outstanding:\n\n";
                            pMsg += lBalAccNamesCredit;
                            pMsg += "\nChange Status to Active Out ?";
                            lStatus = StatusChangeAllowed.ActiveOut;
                        }
                        else if (!string.IsNullOrEmpty(lNotInvoicedAccNames))
                        {
                            pMsg += "The following accounts have transactions that are not on an invoice:\n\n";
                            pMsg += lNotInvoicedAccNames;
                            pMsg += "\nChange Status to Active Out ?";
                            lStatus = StatusChangeAllowed.ActiveOut;
                        }
                        else
                            lStatus = StatusChangeAllowed.Allowed;
                    }
                    else
                    {
                        // For a group no message is built. Each reservation with any failing entry
                        // is listed once in pActiveOutFolios, and one or more listed folios give
                        // GroupActiveOut.
                        foreach (object acc in lAccNamesNBalances)
                        {
                            lBillsAcc = (BillingAccountDetails)acc;
                            if ((lBillsAcc.Balance != new decimal(0) || !lBillsAcc.IsAllInvoiced) && !pActiveOutFolios.Contains(lBillsAcc.Row_ReservationID))
                                pActiveOutFolios.Add(lBillsAcc.Row_ReservationID);
                        }
                        if (pActiveOutFolios.Count > 0)
                            lStatus = StatusChangeAllowed.GroupActiveOut;
                        else
                            lStatus = StatusChangeAllowed.Allowed;
                    }
                }
                else
                {
                    pMsg = "No billing accounts were found for this reservation";
                    lStatus = StatusChangeAllowed.None;
                }
            }
            catch (Exception e)
            {
                lConn.Close();
                throw new Exception("Could not retrieve billing account details", e);
            }
            return lStatus;
        }

        /// <summary>
        /// Checks the reservation alone, not its group.
        /// </summary>
        public static bool AllowCancel(int pRow_ResID)
        {
            return AllowCancel(pRow_ResID, false);
        }
        /// <summary>
        /// Returns false when an uncancelled invoice is tied to the reservation, or when a live
        /// transaction on it or moved from it sits on an uncancelled invoice. With pEntireGroup it
        /// also returns false when such a transaction belongs to an active member of the group.
        /// Otherwise it returns true.
        /// </summary>
        public static bool AllowCancel(int pRow_ResID, bool pEntireGroup)
        {
            bool mSuccess = false;
            SqlConnection lConn = SdlDB.newConnection();
            try
            {
                // The CASE chain stops at the first test that finds a row. The group test is
                // spliced into its final ELSE, so the number of ENDs differs between the two
                // branches.
                String sqlCmd = "DECLARE @invoiced AS bit; SET @invoiced = ( SELECT CASE WHEN ((ISNULL((SELECT TOP 1 I.InvoiceID FROM SdInvoices AS I WHERE I.Row_ReservationID = @ResID AND I.Cancel_UserID IS NULL), -1)) > 0 ) THEN 1 ELSE CASE WHEN ((ISNULL((SELECT TOP 1 T.TransactionID FROM SdTransactions AS T WHERE T.Cancel_TransactionID IS NULL AND (T.Row_ReservationID = @ResID OR T.Original_Row_ReservationID = @ResID) AND T.TransactionID IN (SELECT X.TransactionID FROM SxInvoiceTransaction AS X WHERE X.VenueID=T.VenueID AND X.InvoiceID IN (SELECT I.InvoiceID FROM SdInvoices AS I WHERE I.VenueID=T.VenueID AND I.Cancel_UserID IS NULL))), -1)) > 0 ) THEN 1 ELSE";
                if (pEntireGroup)
                    sqlCmd += " CASE WHEN ((ISNULL((SELECT TOP 1 T.TransactionID FROM SdTransactions AS T WHERE T.Cancel_TransactionID IS NULL AND (T.Row_ReservationID IN (SELECT res.Row_ReservationID FROM SdReservations AS res WHERE res.IsActive = " + SdlDB.SQLBoolean(true) + " AND res.CRS_GroupReservationID = @ResID)) AND T.TransactionID IN (SELECT X.TransactionID FROM SxInvoiceTransaction AS X WHERE X.VenueID=T.VenueID AND X.InvoiceID IN (SELECT I.InvoiceID FROM SdInvoices AS I WHERE I.VenueID=T.VenueID AND I.Cancel_UserID IS NULL))), -1)) > 0 ) THEN 1 ELSE 0 END END";
                else
                    sqlCmd += " 0 END";
                sqlCmd += " END ) SELECT @invoiced";
                lConn.Open();
                SqlCommand cmd = new SqlCommand(sqlCmd, lConn);
                cmd.Parameters.Add("@ResID", SqlDbType.Int).Value = pRow_ResID;
                SqlDataReader lRdr = cmd.ExecuteReader();
                if (lRdr.Read())
                {
                    // The selected bit is true when any invoice test matched, and the method
                    // returns its negation.
                    mSuccess = lRdr.GetBoolean(0);
                }
                lRdr.Close();
                lConn.Close();
            }
            catch (Exception e)
            {
                lConn.Close();
                throw new Exception("Could not get invoice details", e);
            }
            return !mSuccess;
        }
        /// <summary>
        /// True when a live accommodation-type transaction sits on an uncancelled invoice:
        /// accommodation, expense type 2, or a non-accommodation line with a rate name.
        /// pMasterRoomOnly limits the check to transactions on that one reservation or moved from
        /// it. Otherwise it covers every reservation whose group master is pCRS_GroupID.
        /// </summary>
        public static bool AccommInvoiced(int pCRS_GroupID, bool pMasterRoomOnly)
        {
            string pSQLCmd = " WHERE Cancel_TransactionID IS NULL AND (IsAccommodation=" + SdlDB.SQLBoolean(true) + " OR ExpenseTypeID=" + 2 + " OR (IsAccommodation=" + SdlDB.SQLBoolean(false) + " AND (ISNULL(RateNameID, -1) > 0)))";
            if (pMasterRoomOnly)
                pSQLCmd += " AND (T.Row_ReservationID = " + pCRS_GroupID + " OR T.Original_Row_ReservationID = " + pCRS_GroupID + ")";
            else
                pSQLCmd += " AND (T.Row_ReservationID IN (SELECT SdReservations.Row_ReservationID FROM SdReservations WHERE SdReservations.CRS_GroupReservationID=" + pCRS_GroupID + ") OR T.Original_Row_ReservationID IN (SELECT SdReservations.Row_ReservationID FROM SdReservations WHERE SdReservations.CRS_GroupReservationID=" + pCRS_GroupID + "))";
            pSQLCmd += " AND T.TransactionID IN (SELECT X.TransactionID FROM SxInvoiceTransaction AS X WHERE X.VenueID = T.VenueID AND X.InvoiceID IN (SELECT I.InvoiceID FROM SdInvoices AS I WHERE I.Cancel_UserID IS NULL and I.VenueID = T.VenueID))";
            return (SdlDB.countRows("SdTransactions AS T", pSQLCmd, SdlDB.newConnection()) > 0);
        }
        /// <summary>
        /// True when an uncancelled invoice exists on the account side (AccountID set) or the guest
        /// side (ContactID set). When MasterPays holds, it looks at invoices on the reservation
        /// itself; otherwise at invoices on active reservations whose group master is pRow_ResID.
        /// </summary>
        public static bool AccountInvoiced(int pRow_ResID, bool pOnAccount)
        {
            bool mSuccess = false;
            SqlConnection lConn = SdlDB.newConnection();
            try
            {
                string mWhereStr = "";
                if (MasterPays(pRow_ResID))
                {
                    mWhereStr = " I.Row_ReservationID = @ResID";
                }
                else
                {
                    mWhereStr = " I.Row_ReservationID IN (SELECT R.Row_ReservationID FROM SdReservations R WHERE R.CRS_GroupReservationID=@ResID AND R.IsActive=" + SdlDB.SQLBoolean(true) + ")";
                }
                String sqlCmd = "DECLARE @invoiced AS bit; SET @invoiced = ( SELECT CASE WHEN ((ISNULL((SELECT TOP 1 I.InvoiceID FROM SdInvoices AS I WHERE " + mWhereStr + " AND I.Cancel_UserID IS NULL";
                if (pOnAccount)
                    sqlCmd += " AND I.AccountID IS NOT NULL";
                else
                    sqlCmd += " AND I.ContactID IS NOT NULL";
                sqlCmd += "), -1)) > 0 ) THEN 1 ELSE 0 END ) SELECT @invoiced";
                lConn.Open();
                SqlCommand cmd = new SqlCommand(sqlCmd, lConn);
                cmd.Parameters.Add("@ResID", SqlDbType.Int).Value = pRow_ResID;
                SqlDataReader lRdr = cmd.ExecuteReader();
                if (lRdr.Read())
                {
                    mSuccess = lRdr.GetBoolean(0);
                }
                lRdr.Close();
                lConn.Close();
            }
            catch (Exception e)
            {
                lConn.Close();
                throw new Exception("Could not get invoice details", e);
            }
            return mSuccess;
        }
        /// <summary>
        /// True when the reservation's CRS group key is negative. Any other key, including a null
        /// one, falls through to the stored ChargeMasterRoom flag.
        /// </summary>
        public static bool MasterPays(int pRow_ResID)
        {
            bool mSuccess = true;
            SqlConnection lConn = SdlDB.newConnection();
            try
            {
                // ISNULL maps a null group key to 0, which is not below zero, so such rows take
                // ChargeMasterRoom.
                String sqlCmd = "DECLARE @mastarPays AS bit; SET @mastarPays = ( SELECT CASE WHEN ((ISNULL((SELECT R.CRS_GroupReservationID FROM SdReservations AS R WHERE R.Row_ReservationID = @ResID), 0)) < 0 ) THEN 1 ELSE (SELECT R.ChargeMasterRoom FROM SdReservations AS R WHERE R.Row_ReservationID = @ResID) END ) SELECT @mastarPays";
                lConn.Open();
                SqlCommand cmd = new SqlCommand(sqlCmd, lConn);
                cmd.Parameters.Add("@ResID", SqlDbType.Int).Value = pRow_ResID;
                SqlDataReader lRdr = cmd.ExecuteReader();
                if (lRdr.Read())
                {
                    mSuccess = lRdr.GetBoolean(0);
                }
                lRdr.Close();
                lConn.Close();
            }
            catch (Exception e)
            {
                lConn.Close();
                throw new Exception("Could not get group details", e);
            }
            return mSuccess;
        }
        #endregion
    }
}
