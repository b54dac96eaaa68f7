/*
 * Represents one row of the SdTransactions ledger (a charge, payment, expense or levy-bearing room
 * row) and holds the routines that load, write, reverse, edit and move such rows for reservations
 * and groups. Loading counts the matching rows first, then reads each row into the current
 * instance and clones it into the result array. Once its checks pass, Save always inserts a new
 * row with the next TransactionID. CancelTransaction inserts a negated copy and stamps the
 * original, and EditTransaction is a cancel followed by a Save, so that stamp is the only UPDATE
 * made to SdTransactions rows. Accommodation charging cancels earlier room and package rows,
 * writes fresh ones with levies, then writes commission and deposit rows, using the static
 * mTotalComms that ChargeAccommodation resets and ChargeCommission adds to. Each Save that writes,
 * and each cancellation, refreshes the reservation's stored guest and account balances.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace LANREVO
{
	/// <summary>
	/// Every field is a value type or a string, so the shallow MemberwiseClone used when loading
	/// gives each copy its own values.
	/// </summary>
	[Serializable]
	public class SdlTransaction
	{
		/// <summary>
		/// -1 marks an unset ID in this and the other int ID fields. The code tests IDs with &gt; 0
		/// or &lt;= 0 rather than against -1, so 0 also counts as unset.
		/// </summary>
		private int mTransactionID = -1;
		private int mChannelID = -1;
		/// <summary>
		/// The reservation the row is billed to. When a group charges the master room this holds
		/// the group ID, while the next field keeps the reservation the charge arose from.
		/// </summary>
		private int mRow_ReservationID = -1;
		/// <summary>
		/// Filled from the billing reservation whenever it is &lt;= 0, both on load and on Save, so
		/// for ungrouped rows the two IDs are equal. TransferGroupTransactions uses it to move rows
		/// back from the master.
		/// </summary>
		private int mOriginal_Row_ReservationID = -1;
		private int mVenueID = -1;
		private int mProductID = -1;
		private int mPaymentTypeID = -1;
		private int mUserID = -1;
		/// <summary>
		/// Splits the balance: CalcReservationBalance sums rows with false into BalanceGuest and
		/// rows with true into BalanceCompany. TransferAllTransactions moves rows between the two
		/// by flipping this flag.
		/// </summary>
		private bool mOnAccount = false;
		/// <summary>
		/// Save writes only the date part, and only for payment rows; every other row is written
		/// with today's date as its bank date.
		/// </summary>
		private DateTime mBankDate = DateTime.Now;
		private DateTime mDateCreated = DateTime.Now;
		/// <summary>
		/// Date only, and Save also writes only its date part.
		/// </summary>
		private DateTime mDateEffective = DateTime.Now.Date;
		private DateTime mDateChanged = DateTime.Now;
		private string mChangeReason = "";
		private int mChangeByUserID = -1;
		private string mExtraProductName = "";
		private string mExtraProductDescription = "";
		private string mExtraProductTypeName = "";
		private string mComments = "";
		/// <summary>
		/// Divisor for the derived unit price. Save replaces any value &lt;= 0 with 1 before
		/// dividing.
		/// </summary>
		private short mQuantity = 1;
		/// <summary>
		/// Signed: charges are positive and payments negative, because Save flips a positive amount
		/// on a payment row. Reversing rows carry the opposite sign of the row they cancel.
		/// </summary>
		private decimal mAmount = 0;
		private decimal mUnitPrice = 0;
		/// <summary>
		/// Tax already contained in Amount (tax-inclusive). It is recomputed by calcTax on Save,
		/// and lazily whenever it reads as zero.
		/// </summary>
		private decimal mTax = 0;
		private int mExpenseTypeID = -1;
		/// <summary>
		/// Links a row and its reversal both ways: the cancelled row stores the reversing row's ID,
		/// and the reversing row stores the ID of the row it reverses. Either way IsCancelled
		/// reports true, which also stops Save from flipping a reversal's sign.
		/// </summary>
		private int mCancelTransactionID = -1;
		/// <summary>
		/// Nights defaults to 1. Save writes 1 for any value &lt;= 0, and a null Nights column also
		/// loads as 1.
		/// </summary>
		private short mAdults = 0, mChild1 = 0, mChild2 = 0, mChild3 = 0, mNights = 1;
		private bool mIsAccommodation = false;
		/// <summary>
		/// A whole-number percentage, e.g. 15 for 15%, used in tax-inclusive formulas of the form x
		/// * p / (100 + p).
		/// </summary>
		private double mTaxPerc = 0;

		/// <summary>
		/// Only LoadTransactions fills this, from the first link to a non-cancelled invoice. There
		/// is no setter, so instances built in code stay off invoice.
		/// </summary>
		private int mInvoiceID = -1;

		//levies
		private decimal mLevy1Total = 0;
		private decimal mLevy2Total = 0;

		//Rate Names
		private int mRateNameID = -1;

		/// <summary>
		/// Static and so shared by every caller. Each ChargeAccommodation overload resets it to 0
		/// before charging, ChargeCommission adds to it when the deposit exceeds the commission,
		/// and ChargeAccommodation then reads it to size the Deposit Balance Due row. A run
		/// therefore relies on nothing else changing it between the reset and that read.
		/// </summary>
		private static decimal mTotalComms = 0;

		public SdlTransaction()
		{
			initNew();
		}

		/// <summary>
		/// Resets every field to the same defaults as the initializers and sets the rate type to
		/// PerUnit, which has no initializer of its own; mTaxPerc is left as it is.
		/// </summary>
		private void initNew()
		{
			mTransactionID = -1;
			this.mRatePriceType = SdlTransaction.RateType.PerUnit;
			mChannelID = -1;
			mRow_ReservationID = -1;
			mOriginal_Row_ReservationID = -1;
			mVenueID = -1;
			mProductID = -1;
			mPaymentTypeID = -1;
			mUserID = -1;
			mOnAccount = false;
			mBankDate = DateTime.Now;
			mDateCreated = DateTime.Now;
			mDateEffective = DateTime.Now.Date;
			mDateChanged = DateTime.Now;
			mChangeReason = "";
			mChangeByUserID = -1;
			mComments = "";
			mExtraProductName = "";
			mExtraProductDescription = "";
			mExtraProductTypeName = "";
			mQuantity = 1;
			mAmount = 0;
			mUnitPrice = 0;
			mTax = 0;
			mExpenseTypeID = -1;
			mCancelTransactionID = -1;
			mAdults = 0; mChild1=0; mChild2 = 0; mChild3 = 0;

			mNights = 1;// for a room transaction
			mIsAccommodation = false;

			mInvoiceID = -1;

			//levies
			this.mLevy1Total = 0;
			this.mLevy2Total = 0;

			//RateName
			this.mRateNameID = -1;
		}

		/// <summary>
		/// Values match the stored PaymentTypeID, so members must keep their numbers. Any
		/// PaymentTypeID &gt; 0 marks a row as a payment in Save.
		/// </summary>
		public enum PaymentTypes
		{
			Cash = 1,	
			CreditCard = 2,	
			Cheque = 3,
			BankTransfer = 4,
			DebitCard = 7,
			eCommerce = 11,
			InternetCC = 12,
		}

		/// <summary>
		/// Maps a payment type ID to display text. An ID not in the switch, including -1, yields
		/// the default "Cash".
		/// </summary>
		public static string GetPaymentTypeText(int pPaymentTypeID)
		{
			string returnText = "Cash";

			switch (pPaymentTypeID)
			{
				case (int)PaymentTypes.Cash:
					returnText = "Cash";
					break;
				case (int)PaymentTypes.CreditCard:
					returnText = "Credit Card";
					break;
				case (int)PaymentTypes.Cheque:
					returnText = "Cheque";
					break;
				case (int)PaymentTypes.BankTransfer:
					returnText = "Bank Transfer";
					break;
				case (int)PaymentTypes.DebitCard:
					returnText = "Debit Card";
					break;
				case (int)PaymentTypes.eCommerce:
					returnText = "eCommerce";
					break;
				case (int)PaymentTypes.InternetCC:
					returnText = "Internet Credit Card";
					break;
			}
			
			return returnText;
		}

		/// <summary>
		/// The cancellation fee uses a negative product ID, so IsProduct and the exclusion filter
		/// in CancelAllTransactions test for it explicitly besides ProductID &gt; 0.
		/// </summary>
		public enum Products
		{
			CancellationFee = -2,
		}

		/// <summary>
		/// Values match the stored ExpenseTypeID. ChargeCommission writes Commissions rows as
		/// negative amounts, and also writes CommissionsPaid and DepositBalanceDue rows;
		/// ChargeAccommodation writes DepositBalanceDue rows too.
		/// </summary>
		public enum ExpenseTypes
		{
			Refund = 1,
			Commissions = 2,
			CommissionsPaid = 6,
			WriteOffCredit = 14,
			WriteOffDebit=15,
			DepositBalanceDue = 21,
		}

		/// <summary>
		/// Stored in the RatePriceTypeID column. New instances start at PerUnit, and loading casts
		/// the stored int to this type without checking that it names a member.
		/// </summary>
		public enum RateType
		{
			PerUnit = 1,
			PerPerson = 2,
			SingleAdult = 3,
			PerAdultSharing = 4,
			ExtraAdult = 5,
		}

		//Rate Names
		public int RateNameID
		{
			get 
			{ 
				return mRateNameID;
			}
			set
			{
				mRateNameID = value;
			}
		}

		//levies
		public decimal Levy1Total
		{
			get
			{
				return mLevy1Total;
			}
			set
			{
				mLevy1Total = value;
			}
		}
		public decimal Levy2Total
		{
			get
			{
				return mLevy2Total;
			}
			set
			{
				mLevy2Total = value;
			}
		}
		/// <summary>
		/// Sum of both levies. calcTax subtracts it before extracting tax, and the Extra levy type
		/// adds it onto Amount.
		/// </summary>
		public decimal LevyTotal
		{
			get
			{
				return mLevy1Total + mLevy2Total;
			}
		}
		/// <summary>
		/// Tax inside levy 1, treating the levy as tax-inclusive at TaxPerc and rounding half away
		/// from zero to cents. Example: a levy of 115.00 at 15% gives 115 * 15 / 115 = 15.00.
		/// </summary>
		public decimal Levy1Taxes
		{
			get
			{
				decimal taxTotal = mLevy1Total * (decimal)mTaxPerc / (100 + (decimal)mTaxPerc);
				return decimal.Round(taxTotal,2, MidpointRounding.AwayFromZero);
			}
		}
		public decimal Levy2Taxes
		{
			get
			{
				decimal taxTotal = mLevy2Total * (decimal)mTaxPerc / (100 + (decimal)mTaxPerc);
				return decimal.Round(taxTotal,2, MidpointRounding.AwayFromZero);
			}
		}
		/// <summary>
		/// Rounds once over the combined levies, so the result can differ by a cent from Levy1Taxes
		/// + Levy2Taxes. Levies of 0.05 and 0.05 at 15% give 0.01 + 0.01 = 0.02 separately, but
		/// here 0.10 * 15 / 115 = 0.013, which rounds to 0.01.
		/// </summary>
		public decimal LevyTaxes
		{
			get
			{
				decimal taxTotal = (mLevy1Total + mLevy2Total) * (decimal)mTaxPerc / (100 + (decimal)mTaxPerc);
				return decimal.Round(taxTotal,2, MidpointRounding.AwayFromZero);
			}
		}

		public bool OnInvoice
		{
			// True only when LoadTransactions found a live invoice link. CancelTransaction and the
			// transfer methods use it to leave invoiced rows alone.
			get{return mInvoiceID > 0;}
		}
		public int InvoiceID
		{
			get{return mInvoiceID;}
		}

		public double TaxPerc
		{
			get{return mTaxPerc;}
			set{mTaxPerc = value;}
		}
		public bool IsAccommodation
		{
			get{return mIsAccommodation;}
			set{mIsAccommodation = value;}
		}
		private RateType mRatePriceType;
		public RateType RatePriceType
		{
			get{return mRatePriceType;}
			set{mRatePriceType = value;}
		}

		public int ChannelID
		{
			get{return mChannelID;}
			set{mChannelID = value;}
		}

		public short Adults
		{
			get{return mAdults;}
			set{mAdults = value;}
		}
		public short Child1
		{
			get{return mChild1;}
			set{mChild1 = value;}
		}
		public short Child2
		{
			get{return mChild2;}
			set{mChild2 = value;}
		}
		public short Child3
		{
			get{return mChild3;}
			set{mChild3 = value;}
		}
		public short Nights
		{
			get{return mNights;}
			set{mNights = value;}
		}

		public int TransactionID
		{
			get{return mTransactionID;}
			set{mTransactionID = value;}
		}
		public int ChangeByUserID
		{
			get{return mChangeByUserID;}
			set{mChangeByUserID = value;}
		}
		public int Row_ReservationID
		{
			get{return mRow_ReservationID;}
			set{mRow_ReservationID = value;}
		}
		public int Original_Row_ReservationID
		{
			get{return mOriginal_Row_ReservationID;}
			set{mOriginal_Row_ReservationID = value;}
		}
		public int VenueID
		{
			get{return mVenueID;}
			set{mVenueID = value;}
		}
		/// <summary>
		/// A row counts as a product when ProductID is positive or equals the cancellation fee's
		/// -2. Save accepts such a row even without a payment or expense type.
		/// </summary>
		public bool IsProduct
		{
			get
			{
				if (mProductID > 0 || mProductID == (int)Products.CancellationFee)
					return true;
				else
					return false;
			}
		}
		public int ProductID
		{
			get{return mProductID;}
			set{mProductID = value;}
		}
		public int PaymentTypeID
		{
			get{return mPaymentTypeID;}
			set{mPaymentTypeID = value;}
		}
		public int UserID
		{
			get{return mUserID;}
			set{mUserID = value;}
		}
		public bool OnAccount
		{
			get{return mOnAccount;}
			set{mOnAccount = value;}
		}
		
		public short Quantity
		{
			get{return mQuantity;}
			set{mQuantity = value;}
		}
		public DateTime BankDate
		{
			get{return mBankDate;}
			set{mBankDate = value;}
		}
		public DateTime DateCreated
		{
			get{return mDateCreated;}
			set{mDateCreated = value;}
		}
		public DateTime DateEffective
		{
			get{return mDateEffective;}
			set{mDateEffective = value;}
		}
		public DateTime DateChanged
		{
			get{return mDateChanged;}
			set{mDateChanged = value;}
		}
		public string ChangeReason
		{
			get{return mChangeReason;}
			set{mChangeReason = value;}
		}
		public string Comments
		{
			get{return mComments;}
			set{mComments = value;}
		}
		public string ExtraProductName
		{
			get{return mExtraProductName;}
			set{mExtraProductName = value;}
		}
		public string ExtraProductDescription
		{
			get{return mExtraProductDescription;}
			set{mExtraProductDescription = value;}
		}
		public string ExtraProductTypeName
		{
			get{return mExtraProductTypeName;}
			set{mExtraProductTypeName = value;}
		}
		public decimal Amount
		{
			get{return mAmount;}
			set{mAmount = value;}
		}
		public decimal UnitPrice
		{
			// When no price is held, derives and caches Amount / Quantity, e.g. 300 over 3 gives
			// 100. A Quantity of 0 makes the decimal division throw DivideByZeroException, and a
			// real price of 0 is derived again on every read.
			get
			{
				if (mUnitPrice == 0)
					mUnitPrice = mAmount / mQuantity;

				return mUnitPrice;
			}
			set{mUnitPrice = value;}
		}
		public decimal Tax
		{
			// A zero tax is taken as not yet computed and is filled by calcTax from the current
			// Amount, levies and TaxPerc. A tax set to 0 therefore does not stick while TaxPerc is
			// nonzero.
			get
			{
				if (mTax == 0)
					calcTax();

				return mTax;
			}
			set{mTax = value;}
		}
		public int ExpenseTypeID
		{
			get{return mExpenseTypeID;}
			set{mExpenseTypeID = value;}
		}
		public int CancelTransactionID
		{
			get{return mCancelTransactionID;}
			set{mCancelTransactionID = value;}
		}
		public bool IsCancelled
		{
			get{return (mCancelTransactionID>0);}
		}

		/// <summary>
		/// Fills this instance from the row with the given ID and reports whether one was found.
		/// The returned array is discarded: LoadTransactions reads each row into this instance's
		/// fields before cloning, so this instance ends up holding the last row read.
		/// </summary>
		public bool Load(int pTranID)
		{
			SdlTransaction[] trans = LoadTransactions("WHERE SdTransactions.TransactionID="+pTranID);
			if (trans == null)
				return false;
			else
				return true;
		}
		public SdlTransaction[] LoadTransactions(string whereClause)
		{
			return LoadTransactions(whereClause, "");
		}
		/// <summary>
		/// Returns null for an empty WHERE text or when the count finds no rows; otherwise returns
		/// an array sized by a separate COUNT query with the same WHERE. whereClause must include
		/// the WHERE keyword and orderBy the ORDER BY keyword, because both are spliced into the
		/// SQL text as given.
		/// </summary>
		public SdlTransaction[] LoadTransactions(string whereClause,string orderBy)
		{
			int ndx;
			string sqlString;
			SqlCommand dbCommand;
			SqlDataReader dbReader;
			SqlConnection conn = SdlDB.newConnection();

			if (whereClause.Length<=0)
				return null;

			int numRows = SdlDB.countRows("SdTransactions",whereClause,conn);
			if (numRows <= 0)
				return null;

			// Slots are pre-filled with fresh instances, so if fewer rows are read than were
			// counted, the trailing entries hold default values rather than null.
			SdlTransaction[] transactions = new SdlTransaction[numRows];
			for (ndx = 0;ndx < numRows;ndx++)
				transactions[ndx] = new SdlTransaction();

			try
			{
				// The reads below use fixed ordinals, so the order of this column list is part of
				// the contract: inserting a column shifts every later index. The invoice subquery
				// yields the first link to a non-cancelled invoice of the same venue and
				// reservation, and the three SdProducts subqueries give the product's code,
				// description and type.
				sqlString = "SELECT SdTransactions.TransactionID" +
					",SdTransactions.RatePriceTypeID" +
					",SdTransactions.ChannelID" +
					",SdTransactions.Row_ReservationID" +
					",SdTransactions.VenueID" +
					",SdTransactions.ProductID" +
					",SdTransactions.PaymentTypeID" +
					",SdTransactions.UserID" +
					",SdTransactions.OnAccount" +
					",SdTransactions.BankDate" +
					",SdTransactions.DateCreated" +
					",SdTransactions.DateEffective" +
					",SdTransactions.DateChanged" +
					",SdTransactions.ChangeReason" +
					",SdTransactions.Change_UserID" +
					",SdTransactions.Comments" +
					",SdTransactions.Quantity" +
					",SdTransactions.Amount" +
					",SdTransactions.UnitPrice" +
					",SdTransactions.Tax" +
					",SdTransactions.LevyID" +
					",SdTransactions.ExpenseTypeID" +
					",SdTransactions.Cancel_TransactionID" +
					",SdTransactions.Adults" +
					",SdTransactions.Child1" +
					",SdTransactions.Child2" +
					",SdTransactions.Child3" +
					",SdTransactions.TaxPerc" +
					",SdTransactions.IsAccommodation" +
					",(SELECT TOP 1 InvoiceID FROM SxInvoiceTransaction AS sx WHERE sx.TransactionID = SdTransactions.TransactionID and sx.VenueID = SdTransactions.VenueID AND sx.InvoiceID IN (SELECT i.InvoiceID FROM SdInvoices AS i WHERE i.Cancel_UserID IS NULL and i.VenueID = SdTransactions.VenueID AND i.Row_ReservationID = SdTransactions.Row_ReservationID))" +
					",SdTransactions.Levy_SourceID" +
					",SdTransactions.Levy1Total" +
					",SdTransactions.Levy2Total" +

					",SdTransactions.Original_Row_ReservationID" +

					//Rate Names
					",SdTransactions.RateNameID"+
					",SdTransactions.Nights" +

					",(SELECT TOP 1 SdProducts.Code FROM SdProducts WHERE SdProducts.ProductID=SdTransactions.ProductID)" +
					",(SELECT TOP 1 SdProducts.Description FROM SdProducts WHERE SdProducts.ProductID=SdTransactions.ProductID)" +
					",(SELECT TOP 1 SdProducts.Type FROM SdProducts WHERE SdProducts.ProductID=SdTransactions.ProductID)" +

					" FROM SdTransactions " +
					whereClause + " " +
					orderBy;

				conn.Open();
				dbCommand = new SqlCommand(sqlString,conn);
				dbReader = dbCommand.ExecuteReader();

				ndx = 0;

				// Each row is read into this instance's own fields and then copied into the array,
				// so the field assignments must all come before the clone.
				while (dbReader.Read()) 
				{
					// The plain GetInt32 reads for TransactionID, RatePriceTypeID and ChannelID
					// throw on a null, which fails the whole load through the catch below; the
					// SdlDB helpers are used for the nullable columns.
					mTransactionID = dbReader.GetInt32(0);
					mRatePriceType = (RateType)dbReader.GetInt32(1);
					mChannelID = dbReader.GetInt32(2);
					mRow_ReservationID = SdlDB.SQLGetId(dbReader, 3);
					mVenueID = SdlDB.SQLGetId(dbReader, 4);
					mProductID = SdlDB.SQLGetId(dbReader, 5);
					mPaymentTypeID = SdlDB.SQLGetId(dbReader, 6);
					mUserID = SdlDB.SQLGetId(dbReader, 7);
					mOnAccount = (!dbReader.IsDBNull(8)) ? dbReader.GetBoolean(8) : false;
					mBankDate = dbReader.GetDateTime(9);
					mDateCreated = dbReader.GetDateTime(10);
					mDateEffective = dbReader.GetDateTime(11);
					mDateChanged = dbReader.GetDateTime(12);
					mChangeReason = (!dbReader.IsDBNull(13)) ? dbReader.GetString(13).Trim() : "";
					mChangeByUserID = SdlDB.SQLGetId(dbReader, 14);
					mComments = (!dbReader.IsDBNull(15)) ? dbReader.GetString(15).Trim() : "";
					// Quantity and Amount are also read without null checks.
					mQuantity = dbReader.GetInt16(16);
					mAmount = dbReader.GetDecimal(17);
					mUnitPrice = SdlDB.SQLGetDecimal(dbReader, 18);
					mTax = (!dbReader.IsDBNull(19)) ? dbReader.GetDecimal(19) : 0;
					mExpenseTypeID = SdlDB.SQLGetId(dbReader, 21);
					mCancelTransactionID = SdlDB.SQLGetId(dbReader, 22);
					mAdults = Convert.ToInt16(!dbReader.IsDBNull(23) ? dbReader.GetInt16(23) : 0);
					mChild1 = Convert.ToInt16(!dbReader.IsDBNull(24) ? dbReader.GetInt16(24) : 0);
					mChild2 = Convert.ToInt16(!dbReader.IsDBNull(25) ? dbReader.GetInt16(25) : 0);
					mChild3 = Convert.ToInt16(!dbReader.IsDBNull(26) ? dbReader.GetInt16(26) : 0);
					mTaxPerc = Convert.ToDouble(!dbReader.IsDBNull(27) ? dbReader.GetDouble(27) : 0);
					mIsAccommodation = (!dbReader.IsDBNull(28)) ? dbReader.GetBoolean(28) : false;
					mInvoiceID = SdlDB.SQLGetId(dbReader, 29);
					mLevy1Total = SdlDB.SQLGetDecimal(dbReader,31);
					mLevy2Total = SdlDB.SQLGetDecimal(dbReader,32);
					mOriginal_Row_ReservationID = SdlDB.SQLGetId(dbReader,33);
					mRateNameID = SdlDB.SQLGetId(dbReader,34);
					mNights = Convert.ToInt16(!dbReader.IsDBNull(35) ? dbReader.GetInt16(35) : 1);
					// When there is no product or no match, all three product texts become
					// "Unknown".
					mExtraProductName = dbReader.IsDBNull(36) ? "Unknown" : dbReader.GetString(36).Trim();
					mExtraProductDescription = (dbReader.IsDBNull(37)) ? "Unknown" : dbReader.GetString(37).Trim();
					mExtraProductTypeName = (dbReader.IsDBNull(38)) ? "Unknown" : dbReader.GetString(38).Trim();

					// An unset original reservation falls back to the billing reservation,
					// matching what Save writes.
					if (mOriginal_Row_ReservationID <= 0)
						mOriginal_Row_ReservationID = mRow_ReservationID;

					// Derives the price and tax for rows stored without them. calcTax uses the
					// TaxPerc and levy totals already read above, so these steps must stay after
					// those reads.
					if (mUnitPrice == 0)
						mUnitPrice = mAmount / mQuantity;

					if (mTax == 0)
						calcTax();

					// Stops at the counted size if more rows come back than COUNT reported.
					if (ndx < transactions.Length)
						transactions[ndx] = (SdlTransaction) this.MemberwiseClone();
					else
						break;
					ndx++;
				}

				dbReader.Close();
				conn.Close();
			}
			catch(Exception ex)
			{
				conn.Close();
				throw new Exception("Could not load the transactions",ex);
			}

			return transactions;
		}

		/// <summary>
		/// Load all transaction for a venue
		/// </summary>
		public static bool loadAllTransactions(int pVenueID, ref SdlTransaction[] pTransLoad)
		{
			int ndx;
			string sqlString;
			SqlCommand dbCommand;
			SqlDataReader dbReader;
			SqlConnection conn = SdlDB.newConnection();

			// Unlike LoadTransactions, this fills pre-created objects through the public setters
			// and takes no ORDER BY.
			pTransLoad = null;
			string whereClause = "WHERE VenueID="+pVenueID;
			int numRows = SdlDB.countRows("SdTransactions",whereClause,conn);
			// Sized by COUNT as in LoadTransactions; a venue with no rows yields an empty array
			// rather than null.
			pTransLoad = new SdlTransaction[numRows];
			for (ndx = 0;ndx < numRows;ndx++)
				pTransLoad[ndx] = new SdlTransaction();

			try
			{
				// This column list has no invoice subquery and no Levy_SourceID, so the ordinals
				// after IsAccommodation differ from LoadTransactions: the levies are read at 29
				// and 30 here. InvoiceID therefore stays -1 and OnInvoice false on these objects.
				sqlString = "SELECT SdTransactions.TransactionID" +
					",SdTransactions.RatePriceTypeID" +
					",SdTransactions.ChannelID" +
					",SdTransactions.Row_ReservationID" +
					",SdTransactions.VenueID" +
					",SdTransactions.ProductID" +
					",SdTransactions.PaymentTypeID" +
					",SdTransactions.UserID" +
					",SdTransactions.OnAccount" +
					",SdTransactions.BankDate" +
					",SdTransactions.DateCreated" +
					",SdTransactions.DateEffective" +
					",SdTransactions.DateChanged" +
					",SdTransactions.ChangeReason" +
					",SdTransactions.Change_UserID" +
					",SdTransactions.Comments" +
					",SdTransactions.Quantity" +
					",SdTransactions.Amount" +
					",SdTransactions.UnitPrice" +
					",SdTransactions.Tax" +
					",SdTransactions.LevyID" +
					",SdTransactions.ExpenseTypeID" +
					",SdTransactions.Cancel_TransactionID" +
					",SdTransactions.Adults" +
					",SdTransactions.Child1" +
					",SdTransactions.Child2" +
					",SdTransactions.Child3" +
					",SdTransactions.TaxPerc" +
					",SdTransactions.IsAccommodation" +

                    ",SdTransactions.Levy1Total" +
					",SdTransactions.Levy2Total" +

					",SdTransactions.Original_Row_ReservationID" +

					//Rate Names
					",SdTransactions.RateNameID"+
					",SdTransactions.Nights" +

					",(SELECT TOP 1 SdProducts.Code FROM SdProducts WHERE SdProducts.ProductID=SdTransactions.ProductID)" +
					",(SELECT TOP 1 SdProducts.Description FROM SdProducts WHERE SdProducts.ProductID=SdTransactions.ProductID)" +
					",(SELECT TOP 1 SdProducts.Type FROM SdProducts WHERE SdProducts.ProductID=SdTransactions.ProductID)" +

					" FROM SdTransactions " +
					whereClause;

				conn.Open();
				dbCommand = new SqlCommand(sqlString,conn);
				dbReader = dbCommand.ExecuteReader();

				ndx = 0;

				while (dbReader.Read()) 
				{
					pTransLoad[ndx].TransactionID = dbReader.GetInt32(0);
					pTransLoad[ndx].RatePriceType = (RateType)dbReader.GetInt32(1);
					pTransLoad[ndx].ChannelID = dbReader.GetInt32(2);
					pTransLoad[ndx].Row_ReservationID = SdlDB.SQLGetId(dbReader, 3);
					pTransLoad[ndx].VenueID = SdlDB.SQLGetId(dbReader, 4);
					pTransLoad[ndx].ProductID = SdlDB.SQLGetId(dbReader, 5);
					pTransLoad[ndx].PaymentTypeID = SdlDB.SQLGetId(dbReader, 6);
					pTransLoad[ndx].UserID = SdlDB.SQLGetId(dbReader, 7);
					pTransLoad[ndx].OnAccount = (!dbReader.IsDBNull(8)) ? dbReader.GetBoolean(8) : false;
					pTransLoad[ndx].BankDate = dbReader.GetDateTime(9);
					pTransLoad[ndx].DateCreated = dbReader.GetDateTime(10);
					pTransLoad[ndx].DateEffective = dbReader.GetDateTime(11);
					pTransLoad[ndx].DateChanged = dbReader.GetDateTime(12);
					pTransLoad[ndx].ChangeReason = (!dbReader.IsDBNull(13)) ? dbReader.GetString(13).Trim() : "";
					pTransLoad[ndx].ChangeByUserID = SdlDB.SQLGetId(dbReader, 14);
					pTransLoad[ndx].Comments = (!dbReader.IsDBNull(15)) ? dbReader.GetString(15).Trim() : "";
					pTransLoad[ndx].Quantity = dbReader.GetInt16(16);
					pTransLoad[ndx].Amount = dbReader.GetDecimal(17);
					pTransLoad[ndx].UnitPrice = SdlDB.SQLGetDecimal(dbReader, 18);
					// Tax is stored as read, and the Tax getter computes it later only if it is
					// zero; LoadTransactions computes it during the load instead.
					pTransLoad[ndx].Tax = (!dbReader.IsDBNull(19)) ? dbReader.GetDecimal(19) : 0;
					pTransLoad[ndx].ExpenseTypeID = SdlDB.SQLGetId(dbReader, 21);
					pTransLoad[ndx].CancelTransactionID = SdlDB.SQLGetId(dbReader, 22);
					pTransLoad[ndx].Adults = Convert.ToInt16(!dbReader.IsDBNull(23) ? dbReader.GetInt16(23) : 0);
					pTransLoad[ndx].Child1 = Convert.ToInt16(!dbReader.IsDBNull(24) ? dbReader.GetInt16(24) : 0);
					pTransLoad[ndx].Child2 = Convert.ToInt16(!dbReader.IsDBNull(25) ? dbReader.GetInt16(25) : 0);
					pTransLoad[ndx].Child3 = Convert.ToInt16(!dbReader.IsDBNull(26) ? dbReader.GetInt16(26) : 0);
					pTransLoad[ndx].TaxPerc = Convert.ToDouble(!dbReader.IsDBNull(27) ? dbReader.GetDouble(27) : 0);
					pTransLoad[ndx].IsAccommodation = (!dbReader.IsDBNull(28)) ? dbReader.GetBoolean(28) : false;
					pTransLoad[ndx].Levy1Total = SdlDB.SQLGetDecimal(dbReader,29);
					pTransLoad[ndx].Levy2Total = SdlDB.SQLGetDecimal(dbReader,30);

					pTransLoad[ndx].Original_Row_ReservationID = SdlDB.SQLGetId(dbReader,31);
					pTransLoad[ndx].RateNameID = SdlDB.SQLGetId(dbReader,32);
					pTransLoad[ndx].Nights = Convert.ToInt16(!dbReader.IsDBNull(33) ? dbReader.GetInt16(33) : 1);
					pTransLoad[ndx].ExtraProductName = dbReader.IsDBNull(34) ? "Unknown" : dbReader.GetString(34).Trim();
					pTransLoad[ndx].ExtraProductDescription = (dbReader.IsDBNull(35)) ? "Unknown" : dbReader.GetString(35).Trim();
					pTransLoad[ndx].ExtraProductTypeName = (dbReader.IsDBNull(36)) ? "Unknown" : dbReader.GetString(36).Trim();

					// Same fallbacks as LoadTransactions for the original reservation and the
					// derived unit price.
					if (pTransLoad[ndx].Original_Row_ReservationID <= 0)
						pTransLoad[ndx].Original_Row_ReservationID = pTransLoad[ndx].Row_ReservationID;

					if (pTransLoad[ndx].UnitPrice == 0)
						pTransLoad[ndx].UnitPrice = pTransLoad[ndx].Amount / pTransLoad[ndx].Quantity;

					if (ndx < pTransLoad.Length)
						pTransLoad[ndx] = pTransLoad[ndx];
					else
						break;
					ndx++;
				}

				dbReader.Close();
				conn.Close();
			}
			catch(Exception ex)
			{
				conn.Close();
				throw new Exception("Could not load the transactions",ex);
			}

			if (pTransLoad == null)
				return false;
			else
				return true;
		}

		/// <summary>
		/// Returns every uncancelled Commissions row charged for the original reservation, in the
		/// shared ledger order, or null if there are none. The transaction ID only gates the call:
		/// a value &lt;= 0 returns null without querying.
		/// </summary>
		public static SdlTransaction[] GetTranCommissionAndLevies(int pTranID, int pOriginal_Row_ReservationID)
		{
			SdlTransaction[] tran = null;
			SdlTransaction sTran = null;
			string whereClause = "";

			if (pTranID <= 0)
				return tran;

			whereClause = "WHERE SdTransactions.Cancel_TransactionID IS NULL AND (SdTransactions.Original_Row_ReservationID="+pOriginal_Row_ReservationID+" AND SdTransactions.ExpenseTypeID = "+(int)SdlTransaction.ExpenseTypes.Commissions+")";
			sTran = new SdlTransaction();
			string orderBy = "ORDER BY SdTransactions.Row_ReservationID,SdTransactions.OnAccount,SdTransactions.ProductID DESC,SdTransactions.PaymentTypeID DESC,SdTransactions.ExpenseTypeID DESC,SdTransactions.DateEffective";
			tran = sTran.LoadTransactions(whereClause,orderBy);

			return tran;
		}

		public static SdlTransaction[] GetResTrans(int pRow_ReservationID)
		{
			return GetResTrans("Row_ReservationID",pRow_ReservationID);
		}
  
		public static SdlTransaction[] GetOriginalResTrans(int pRow_ReservationID)
		{
			return GetResTrans("Original_Row_ReservationID",pRow_ReservationID);
		}

		/// <summary>
		/// Shared body of the two public lookups, returning uncancelled rows or null. pField is
		/// spliced in as a column name; its only callers are those wrappers, which pass
		/// Row_ReservationID or Original_Row_ReservationID.
		/// </summary>
		private static SdlTransaction[] GetResTrans(string pField, int pRow_ReservationID)
		{
			SdlTransaction[] tran = null;
			SdlTransaction sTran = null;
			string whereClause = "";

			whereClause = "WHERE SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions."+pField+"="+pRow_ReservationID;
			sTran = new SdlTransaction();
			// Ledger order: by reservation, then OnAccount, then products, payments and expenses
			// by descending ID, then by effective date.
			string orderBy = "ORDER BY SdTransactions."+pField+",SdTransactions.OnAccount,SdTransactions.ProductID DESC,SdTransactions.PaymentTypeID DESC,SdTransactions.ExpenseTypeID DESC,SdTransactions.DateEffective";
			tran = sTran.LoadTransactions(whereClause,orderBy);

			return tran;
		}

		/// <summary>
		/// Collects uncancelled rows booked on the group master ID itself or on any reservation
		/// whose CRS_GroupReservationID equals it, in the shared ledger order.
		/// </summary>
		public SdlTransaction[] GetResTransAll(int pCRS_GroupReservationID)
		{
			SdlTransaction[] tran = null;
			SdlTransaction sTran = null;
			string whereClause = "";

			whereClause = "WHERE SdTransactions.Cancel_TransactionID IS NULL AND (SdTransactions.Row_ReservationID="+pCRS_GroupReservationID+" OR SdTransactions.Row_ReservationID IN (SELECT tmpR.Row_ReservationID FROM SdReservations AS tmpR WHERE tmpR.CRS_GroupReservationID="+pCRS_GroupReservationID+")) ";
			string orderBy = "ORDER BY SdTransactions.Row_ReservationID,SdTransactions.OnAccount,SdTransactions.ProductID DESC,SdTransactions.PaymentTypeID DESC,SdTransactions.ExpenseTypeID DESC,SdTransactions.DateEffective";
			sTran = new SdlTransaction();
			tran = sTran.LoadTransactions(whereClause,orderBy);

			return tran;
		}

		/// <summary>
		/// Inserts a new row every time it writes: it clears the ID, takes the next one and writes
		/// every field, so it is also how edits and reversals are stored. Returns false without
		/// writing unless the row has a payment type, a product (cancellation fee included) or an
		/// expense type, and also a billing reservation.
		/// </summary>
		public bool Save(float pTaxPerc)
		{
			bool returnVal = false;
			string sqlString = "";
			SqlCommand dbCommand;
			SqlConnection conn = SdlDB.newConnection();

			if (mPaymentTypeID <= 0 && !IsProduct && mExpenseTypeID <= 0)
				return false;

			if (mRow_ReservationID <= 0)
				return false;

			if (mUserID <= 0)
				mUserID = SdlDB.LordaliaUserID; //loggedin user

			if (mOriginal_Row_ReservationID <= 0)
				mOriginal_Row_ReservationID = mRow_ReservationID;


			try
			{
				// The caller's rate replaces the stored one, and every derived value below depends
				// on it.
				mTaxPerc = pTaxPerc;

				// Payments are stored negative: a cash payment entered as 100 is written as -100.
				// A reversal has CancelTransactionID set, so its already-flipped sign is kept, and
				// a payment reversal goes in as +100.
				if (mPaymentTypeID > 0 && mAmount > 0 && !IsCancelled)
					mAmount = mAmount * -1;

				if (mQuantity <= 0)
					mQuantity = 1;
				
				// The unit price is always rederived from the final signed amount, overriding any
				// value the caller set. For example, a room row of 480 with Quantity 6 stores 80.
				mUnitPrice = mAmount / mQuantity;

				// Tax is likewise recomputed, so a tax set by the caller only survives if it
				// equals the formula.
				calcTax();

				mTransactionID = -1;
				mDateCreated = DateTime.Now;


				conn.Open();

				// The ID comes from SdlDB.getNextValue on the open connection. It is kept in the
				// field, so callers read the new ID after Save returns.
				mTransactionID = SdlDB.getNextValue(conn,"TransactionID","SdTransactions");
				
				// Text and IDs are concatenated into the SQL, while dates and money go through
				// parameters. Decimals and the tax rate use the invariant culture, so the SQL
				// always has a dot separator. Adults accepts -2 as well as non-negative counts;
				// other negative head counts become 0, and Nights <= 0 becomes 1.
				sqlString = "INSERT INTO SdTransactions (SdTransactions.TransactionID,SdTransactions.RatePriceTypeID,SdTransactions.ChannelID,SdTransactions.Row_ReservationID,SdTransactions.VenueID,SdTransactions.ProductID,SdTransactions.PaymentTypeID,SdTransactions.UserID,SdTransactions.OnAccount,SdTransactions.BankDate,SdTransactions.DateCreated,SdTransactions.DateEffective,SdTransactions.DateChanged,SdTransactions.ChangeReason,SdTransactions.Change_UserID,SdTransactions.Comments,SdTransactions.Quantity,SdTransactions.Amount,SdTransactions.UnitPrice,SdTransactions.Tax,SdTransactions.ExpenseTypeID,SdTransactions.Cancel_TransactionID,SdTransactions.Adults,SdTransactions.Child1,SdTransactions.Child2,SdTransactions.Child3,SdTransactions.TaxPerc,SdTransactions.IsAccommodation" + ",SdTransactions.Original_Row_ReservationID" + ",SdTransactions.Levy1Total" + ",SdTransactions.Levy2Total" + ",SdTransactions.RateNameID" + ",SdTransactions.Nights" + ") VALUES (" +
					SdlDB.SQLSetIdStr(mTransactionID) +
					"," +
					SdlDB.SQLSetIdStr((int)mRatePriceType) +
					"," +
					SdlDB.SQLSetIdStr(mChannelID) +
					"," +
					SdlDB.SQLSetIdStr(mRow_ReservationID) +
					"," +
					SdlDB.SQLSetIdStr(mVenueID) +
					"," +
					SdlDB.SQLSetIdStr(mProductID) +
					"," +
					SdlDB.SQLSetIdStr(mPaymentTypeID) +
					"," +
					SdlDB.SQLSetIdStr(mUserID) +
					"," +
					SdlDB.SQLBoolean(mOnAccount) +
					",@BankDate,@DateCreated,@DateEffective,@DateChanged," +
					SdlDB.setString(mChangeReason,true) +
					"," +
					SdlDB.SQLSetIdStr(mChangeByUserID) +
					"," +
					SdlDB.setString(mComments,true) +
					"," +
					mQuantity +
					",@Amount,@UnitPrice,@Tax," +
					SdlDB.SQLSetIdStr(mExpenseTypeID) +
					"," +
					SdlDB.SQLSetIdStr(mCancelTransactionID) +
					"," +
					((mAdults>=0||mAdults==-2) ? mAdults : 0)+
					"," +
					((mChild1>=0) ? mChild1 : 0)+
					"," +
					((mChild2>=0) ? mChild2 : 0)+
					"," +
					((mChild3>=0) ? mChild3 : 0)+
					","+
					mTaxPerc.ToString(System.Globalization.CultureInfo.InvariantCulture) +
					"," +
					SdlDB.SQLBoolean(mIsAccommodation) +
					"," +
					SdlDB.SQLSetIdStr(mOriginal_Row_ReservationID) +
					"," +
					mLevy1Total.ToString(System.Globalization.CultureInfo.InvariantCulture) +
					"," +
					mLevy2Total.ToString(System.Globalization.CultureInfo.InvariantCulture) +
					"," +
					SdlDB.SQLSetIdStr(mRateNameID) +
					","+
					(mNights>0 ? mNights : 1) +")";

				lock(conn) 
				{
					dbCommand = new SqlCommand(sqlString,conn);
					// Only payment rows keep their own bank date; any other row is banked on
					// today's date.
					if (mPaymentTypeID > 0)
						dbCommand.Parameters.Add("@BankDate", SqlDbType.DateTime).Value = mBankDate.Date;
					else
						dbCommand.Parameters.Add("@BankDate", SqlDbType.DateTime).Value = DateTime.Now.Date;

					// DateCreated is written as the current time, while DateEffective and BankDate
					// are written as dates only.
					dbCommand.Parameters.Add("@DateCreated", SqlDbType.DateTime).Value = DateTime.Now;
					dbCommand.Parameters.Add("@DateEffective", SqlDbType.DateTime).Value = mDateEffective.Date;
					dbCommand.Parameters.Add("@DateChanged", SqlDbType.DateTime).Value = mDateChanged;
					dbCommand.Parameters.Add("@Amount", SqlDbType.Money).Value = mAmount;
					dbCommand.Parameters.Add("@Tax", SqlDbType.Money).Value = mTax;
					dbCommand.Parameters.Add("@UnitPrice", SqlDbType.Money).Value = mUnitPrice;
					// Success means the insert affected at least one row.
					returnVal = (dbCommand.ExecuteNonQuery() > 0);

					conn.Close();
				}
			}
			catch(Exception ex)
			{
				conn.Close();
				throw new Exception("Error saving transations",ex);
			}

			// Recomputes the stored balances of the billing reservation after the insert. This
			// runs outside the try, so a failure here throws unwrapped.
			UpdateBalances(mRow_ReservationID);

			return returnVal;
		}

		//This will charge the commission to the reservation record or Master
		public static void ChargeCommission(SdlReservation pRes, int pChargeTo_Row_ReservationID, decimal pAmount, float pCommTax, bool pIsLiteChannel)
		{
			// Returns without writing for a non-positive amount, a null reservation, or a booking
			// without an agent.
			if (pAmount <= 0)
				return;

			if (pRes == null)
				return;

			if (pRes.BookedByName.Trim() == "" || pRes.BookedByName == "<Guest>") //no agent selected
				return;

			// The commission rate and the CommissionDeducted flag come from the reservation's own
			// ID, even when the rows are billed to the group master.
			SdlReservation.CommDetails resComm = SdlReservation.GetCommDetails(pRes.Row_ReservationID);

			SdlTransaction comTran = new SdlTransaction();
			SdlTransaction depTran = new SdlTransaction();

			comTran.ChannelID = pRes.ChannelID;
			comTran.VenueID = pRes.VenueID;
			comTran.Row_ReservationID = pChargeTo_Row_ReservationID;
			comTran.Original_Row_ReservationID = pRes.Row_ReservationID;
			comTran.Comments = "Trade Discount";
			comTran.Quantity = 1;
			comTran.ExpenseTypeID = (int)ExpenseTypes.Commissions;
			comTran.UserID = -1;
			comTran.OnAccount = true;
			comTran.IsAccommodation = false;
			// Commission is pAmount times CommissionPerc percent, computed in float and stored
			// negative. For example, 1000 at 10% gives Amount and UnitPrice of -100, and
			// totalAmount below is +100.
			comTran.Amount = comTran.UnitPrice = (decimal)((float)pAmount*resComm.CommissionPerc/100f)*-1;

			decimal totalAmount = comTran.Amount*-1;

			if (totalAmount != 0)
			{
				// Deposit handling happens only when a deposit exists; without one, only the
				// commission row is written at the end.
				if (pRes.DepositTotal != 0)
				{
					if (totalAmount != 0 && resComm.CommissionDeducted)
					{
						comTran.DateEffective = DateTime.Now.Date;

						// Deposit smaller than commission, e.g. a deposit of 60 against 100.
						// Unless the two-decimal commission equals the negated deposit, a -60
						// commission row is saved here. A +60 Commissions Paid row follows, then
						// comTran is set to -40 and saved again at the end. Each Save inserts a
						// new row, so this path writes two commission rows.
						if (pRes.DepositTotal < totalAmount)
						{
							if (decimal.Parse(totalAmount.ToString("0.00")) != decimal.Parse((pRes.DepositTotal * -1).ToString("0.00")))
							{
								comTran.Amount = comTran.UnitPrice = pRes.DepositTotal * -1;
								comTran.Save(pCommTax);
							}
							depTran = new SdlTransaction();
							depTran.DateEffective = DateTime.Now;
							depTran.ChannelID = pRes.ChannelID;
							depTran.VenueID = pRes.VenueID;
							depTran.Row_ReservationID = pChargeTo_Row_ReservationID;
							depTran.Original_Row_ReservationID = pRes.Row_ReservationID;
							depTran.Comments = "Commissions Paid";
							depTran.Quantity = 1;
							depTran.ExpenseTypeID = (int)ExpenseTypes.CommissionsPaid;
							depTran.UserID = -1;
							depTran.OnAccount = true;
							depTran.IsAccommodation = false;
							depTran.Amount = depTran.UnitPrice = pRes.DepositTotal;
							depTran.Save(pCommTax);
							comTran.Amount = comTran.UnitPrice = (totalAmount - pRes.DepositTotal) * -1;
						}
						else if (pRes.DepositTotal == totalAmount)
						{
							depTran = new SdlTransaction();
							depTran.DateEffective = DateTime.Now;
							depTran.ChannelID = pRes.ChannelID;
							depTran.VenueID = pRes.VenueID;
							depTran.Row_ReservationID = pChargeTo_Row_ReservationID;
							depTran.Original_Row_ReservationID = pRes.Row_ReservationID;
							depTran.Comments = "Commissions Paid";
							depTran.Quantity = 1;
							depTran.ExpenseTypeID = (int)ExpenseTypes.CommissionsPaid;
							depTran.UserID = -1;
							depTran.OnAccount = true;
							depTran.IsAccommodation = false;
							depTran.Amount = depTran.UnitPrice = totalAmount;

							depTran.Save(pCommTax);
						}
						else if (pRes.DepositTotal > totalAmount)
						{
							depTran = new SdlTransaction();
							depTran.DateEffective = DateTime.Now;
							depTran.ChannelID = pRes.ChannelID;
							depTran.VenueID = pRes.VenueID;
							depTran.Row_ReservationID = pChargeTo_Row_ReservationID;
							depTran.Original_Row_ReservationID = pRes.Row_ReservationID;
							depTran.Comments = "Commissions Paid";
							depTran.Quantity = 1;
							depTran.ExpenseTypeID = (int)ExpenseTypes.CommissionsPaid;
							depTran.UserID = -1;
							depTran.OnAccount = true;
							depTran.IsAccommodation = false;
							depTran.Amount = depTran.UnitPrice = totalAmount; //don't include deposit balance

							depTran.Save(pCommTax);
							mTotalComms = mTotalComms + totalAmount;
						}
					}
					else if (!resComm.CommissionDeducted) //Let's do a Deposit Due Transaction for the total Deposit amount
					{
						// Reservations flagged FromOwnWebsite get no Deposit Balance Due row here.
						if (!pRes.FromOwnWebsite)
						{
							SdlTransaction depositBalanceDueTran = new SdlTransaction();
							depositBalanceDueTran.ChannelID = pRes.ChannelID;
							depositBalanceDueTran.VenueID = pRes.VenueID;
							depositBalanceDueTran.Row_ReservationID = pChargeTo_Row_ReservationID;
							depositBalanceDueTran.Original_Row_ReservationID = pRes.Row_ReservationID;
							depositBalanceDueTran.Comments = "Deposit Balance Due";
							depositBalanceDueTran.Quantity = 1;
							depositBalanceDueTran.ExpenseTypeID = (int)ExpenseTypes.DepositBalanceDue;
							depositBalanceDueTran.UserID = -1;
							depositBalanceDueTran.OnAccount = true;
							depositBalanceDueTran.IsAccommodation = false;
							depositBalanceDueTran.Amount = depositBalanceDueTran.UnitPrice = pRes.DepositTotal;
							depositBalanceDueTran.Save(pCommTax);
						}
					}
				}

				// The commission row is written on every path that reaches here with a non-zero
				// commission, after any Paid or Balance Due rows.
				comTran.Save(pCommTax);
			}
		}

		/// <summary>
		/// Charges a whole group by its group ID: every reservation goes through
		/// generateRoomCharges with grouping on. The deposit, channel and venue of the master (or
		/// of a reservation outside any group) supply the Deposit Balance Due row. Returns true
		/// whenever the ID is positive, even if nothing could be charged.
		/// </summary>
		public static bool ChargeAccommodation(int pCRS_GroupID, bool pBookedByGuest, bool pOnAccount, bool pIsLiteChannel, int pVenueID,
			int pChannelID, int pUserID, float pCommTax, float pAccomTax,string pLevy1Name, string pLevy2Name, float pLevy1Percentage, float pLevy2Percentage, int pLevy1RateType, int pLevy2RateType, string pCurrSymbol)
		{
			if (pCRS_GroupID <= 0)
				return false;

			string msg = "";

			// Reset before any charging, so only this run's commissions are counted.
			mTotalComms = 0;
			decimal guestOwes = 0;
			int tmpChannelID = 0;
			int tmpVenueID = 0;

			SdlReservation[] reservations = SdlReservation.LoadGroup(pCRS_GroupID);

			if (reservations != null)
			{
				foreach(SdlReservation res in reservations)
				{
					if (res.CRS_GroupID <= 0 || res.Row_ReservationID == res.CRS_GroupID)
					{
						guestOwes = res.DepositTotal;
						tmpChannelID = res.ChannelID;
						tmpVenueID = res.VenueID;
					}

					
					// The msg from an invoiced reservation is not checked here, so the loop
					// carries on with the remaining reservations.
					generateRoomCharges(res, pBookedByGuest, pOnAccount, pIsLiteChannel, pVenueID,
						pChannelID, pUserID, pCommTax, pAccomTax, pLevy1Name, pLevy2Name, pLevy1Percentage, pLevy2Percentage, pLevy1RateType, pLevy2RateType, pCurrSymbol,true, out msg);
				}

				// A Deposit Balance Due row is written only when commissions were netted against a
				// deposit. It is billed to the group ID for guestOwes minus mTotalComms, e.g. 150
				// - 100 = 50.
				if (mTotalComms != 0)
				{
					if (guestOwes != 0)
					{
						SdlTransaction depositBalanceDueTran = new SdlTransaction();
						depositBalanceDueTran.ChannelID = tmpChannelID;
						depositBalanceDueTran.VenueID = tmpVenueID;
						depositBalanceDueTran.Row_ReservationID = pCRS_GroupID;
						depositBalanceDueTran.Original_Row_ReservationID = pCRS_GroupID;
						depositBalanceDueTran.Comments = "Deposit Balance Due";
						depositBalanceDueTran.Quantity = 1;
						depositBalanceDueTran.ExpenseTypeID = (int)ExpenseTypes.DepositBalanceDue;
						depositBalanceDueTran.UserID = -1;
						depositBalanceDueTran.OnAccount = true;
						depositBalanceDueTran.IsAccommodation = false; //so it doesn't reverse commission on its self
						depositBalanceDueTran.UnitPrice = depositBalanceDueTran.Amount = guestOwes - mTotalComms;
						depositBalanceDueTran.Save(pCommTax);
					}
				}
			}

			return true;
		}

		public static bool ChargeAccommodation(SdlReservation pRes, bool pBookedByGuest, bool pOnAccount, bool pIsLiteChannel, int pVenueID,
			int pChannelID, int pUserID, float pCommTax, float pAccomTax,string pLevy1Name, string pLevy2Name, float pLevy1Percentage, float pLevy2Percentage, int pLevy1RateType, int pLevy2RateType, string pCurrSymbol,out string msg)
		{
			// Same as the next overload, with grouping on.
			return ChargeAccommodation(pRes, pBookedByGuest, pOnAccount, pIsLiteChannel, pVenueID, pChannelID, pUserID, pCommTax, pAccomTax, pLevy1Name, pLevy2Name, pLevy1Percentage, pLevy2Percentage, pLevy1RateType, pLevy2RateType, pCurrSymbol,true,out msg);
		}

		/// <summary>
		/// Charges one reservation, or with pDoGroup and a group ID, every reservation of its
		/// group. It stops at the first reservation whose charges are refused because of an
		/// invoice, which is when msg is set. Returns false only for an unsaved reservation; a
		/// refusal is reported through msg while true is returned.
		/// </summary>
		public static bool ChargeAccommodation(SdlReservation pRes, bool pBookedByGuest, bool pOnAccount, bool pIsLiteChannel, int pVenueID,
			int pChannelID, int pUserID, float pCommTax, float pAccomTax,string pLevy1Name, string pLevy2Name, float pLevy1Percentage, float pLevy2Percentage, int pLevy1RateType, int pLevy2RateType, string pCurrSymbol,bool pDoGroup, out string msg)
		{
			msg = "";

			mTotalComms = 0;

			if (pRes.Row_ReservationID <= 0)
				return false;

			if (pDoGroup && pRes.CRS_GroupID > 0)
			{
				SdlReservation[] reservations = SdlReservation.LoadGroup(pRes.CRS_GroupID);
				if (reservations != null)
				{
					foreach(SdlReservation res in reservations)
					{
						generateRoomCharges(res, pBookedByGuest, pOnAccount, pIsLiteChannel, pVenueID,
							pChannelID, pUserID, pCommTax, pAccomTax, pLevy1Name, pLevy2Name, pLevy1Percentage, pLevy2Percentage, pLevy1RateType, pLevy2RateType, pCurrSymbol, pDoGroup, out msg);
			
						if (!String.IsNullOrEmpty(msg))
						{
							break;
						}
					}
				}
			}
			else
			{
				generateRoomCharges(pRes, pBookedByGuest, pOnAccount, pIsLiteChannel, pVenueID,
					pChannelID, pUserID, pCommTax, pAccomTax, pLevy1Name, pLevy2Name, pLevy1Percentage, pLevy2Percentage, pLevy1RateType, pLevy2RateType, pCurrSymbol, pDoGroup, out msg);
			}

			int group_ID = pRes.Row_ReservationID;

			//if not master - take the individual group id
			if (pRes.CRS_GroupID > 0 && pRes.ChargeMasterRoom)
				group_ID = pRes.CRS_GroupID;

			// As in the group overload, the balance-due row is written only when commissions were
			// absorbed by the deposit. It is billed to the same place as this reservation's
			// charges.
			if (mTotalComms != 0)
			{
				if (pRes.DepositTotal != 0)
				{
					SdlTransaction depositBalanceDueTran = new SdlTransaction();
					depositBalanceDueTran.ChannelID = pRes.ChannelID;
					depositBalanceDueTran.VenueID = pRes.VenueID;
					depositBalanceDueTran.Row_ReservationID = group_ID;
					depositBalanceDueTran.Original_Row_ReservationID = pRes.Row_ReservationID;
					depositBalanceDueTran.Comments = "Deposit Balance Due";
					depositBalanceDueTran.Quantity = 1;
					depositBalanceDueTran.ExpenseTypeID = (int)ExpenseTypes.DepositBalanceDue;
					depositBalanceDueTran.UserID = -1;
					depositBalanceDueTran.OnAccount = true;
					depositBalanceDueTran.IsAccommodation = false; //so it doesn't reverse commission on its self
					depositBalanceDueTran.UnitPrice = depositBalanceDueTran.Amount = pRes.DepositTotal - mTotalComms;
					depositBalanceDueTran.Save(pCommTax);
				}
			}

			return true;
		}

		/// <summary>
		/// Posts the rows for a reservation priced elsewhere: the deposit as an Internet credit
		/// card payment, then one accommodation row per rate detail.
		/// </summary>
		public static void ChargeIntegrators(SdlReservation pRes)
		{
				// Stays 1, so each rate detail becomes a one-night row whose Amount equals its
				// AmountAfterTax.
				int rateDetailsInt = 1;
				if (pRes.CRS_GroupID <= 0 || pRes.Row_ReservationID == pRes.CRS_GroupID) //if not group more than one room or group master reservation
				{
					if (pRes.AccommodationTotal > 0)
					{
						if (pRes.DepositTotal != 0)
						{
							// Save(0) stores the deposit with no tax and, because it is a payment,
							// as a negative amount.
							SdlTransaction depositTran = new SdlTransaction();
							depositTran.BankDate = DateTime.Today;
							depositTran.DateEffective = pRes.DateArrival;
							depositTran.ChannelID = pRes.ChannelID;
							depositTran.VenueID = pRes.VenueID;
							depositTran.Row_ReservationID = pRes.Row_ReservationID;
							depositTran.PaymentTypeID = (int)SdlTransaction.PaymentTypes.InternetCC;
							depositTran.OnAccount = false;
							depositTran.Comments = "Deposit - "+GetPaymentTypeText((int)SdlTransaction.PaymentTypes.InternetCC);

							depositTran.Amount = pRes.DepositTotal;
							depositTran.Save(0);
						}
					}
				}

				if (pRes.RateDetails != null)
				{
					if (pRes.RateDetails.Count > 0)
					{
						SdlVenue venue = new SdlVenue();
						// The venue's settings supply the currency symbol, tax and levy rules for
						// every row below.
						venue.load(pRes.VenueID,SdlDB.newConnection());

						foreach(rateInfo rDetail in pRes.RateDetails)
						{
							SdlTransaction commTran = new SdlTransaction();
							commTran.DateEffective = rDetail.EffectiveDate;
							commTran.ChannelID = pRes.ChannelID;
							commTran.VenueID = pRes.VenueID;
							commTran.Row_ReservationID = pRes.Row_ReservationID;
							commTran.Original_Row_ReservationID = pRes.Row_ReservationID;
							commTran.Comments = SdlRoomType.getProductTypeName(pRes.ProductID,pRes.VenueID)+" for "+rateDetailsInt.ToString()+" "+((rateDetailsInt>1) ? "nights" : "night")+" @ "+venue.CRSLITECurrencySymbol+rDetail.AmountAfterTax.ToString("0.00")+" pupn";
							commTran.Quantity = (short)rateDetailsInt;
							commTran.ProductID = pRes.ProductID;
							commTran.UnitPrice = rDetail.AmountAfterTax;
							commTran.Amount = rDetail.AmountAfterTax*rateDetailsInt;
							commTran.IsAccommodation = true;
							commTran.OnAccount = false;
							// TaxPerc is set before the levies because the Tax levy type strips
							// this rate from the amount; Save then receives the same rate.
							commTran.TaxPerc = venue.UseTax ? venue.TaxPercentage : 0;
							commTran.RateNameID = pRes.RateNameID;
							commTran.Nights = (short)rateDetailsInt;

							generateRoomTranLevies(ref commTran, venue.Levy1Name, venue.Levy2Name, venue.Levy1Percentage, venue.Levy2Percentage, venue.Levy1RateType, venue.Levy2RateType);

							commTran.Save(venue.UseTax ? venue.TaxPercentage : 0);
						}
					}
				}
		}

		/// <summary>
		/// Clears the way for recharging by cancelling every uncancelled accommodation row and
		/// every rate-name (package) row. With grouping on it finds them by billing reservation,
		/// otherwise by original reservation. Each cancellation runs the full CancelTransaction,
		/// including the invoice check and commission reversal.
		/// </summary>
		private static void accomReCharge(int pRow_ResID, int pActiveUserID, bool pDoGroup)
		{
			SdlTransaction[] trans = null;
			if (pDoGroup)
				trans = SdlTransaction.GetResTrans(pRow_ResID);	//this is group main Row_ReservationID
			else
				trans = SdlTransaction.GetOriginalResTrans(pRow_ResID);	//this is reservation Row_ReservationID
			if (trans != null)
			{
				foreach (SdlTransaction tran in trans)
				{
					if (tran.IsAccommodation || (!tran.IsAccommodation && tran.RateNameID > 0))
					{
						tran.CancelTransaction("Accommodation Recharged",pActiveUserID);
					}
				}
			}
		}

		/// <summary>
		/// Cancels the commission rows of the original reservation. Those rows are saved with
		/// IsAccommodation false, so cancelling them does not reverse commissions again and the
		/// recursion ends.
		/// </summary>
		private void reverseCommission(int pTranID, int pOriginal_Row_ReservationID, string pReason, int pActiveUserID)
		{
			SdlTransaction[] trans = SdlTransaction.GetTranCommissionAndLevies(pTranID, pOriginal_Row_ReservationID);
			if (trans != null)
			{
				foreach (SdlTransaction tran in trans)
				{
					tran.CancelTransaction(pReason,pActiveUserID);
				}
			}
		}

		/// <summary>
		/// Recharges one reservation. If its accommodation is invoiced, it refuses with a message.
		/// Otherwise it cancels the previous accommodation and package rows, writes fresh ones
		/// (billed to the master when the group charges the master room), and charges commission on
		/// their total.
		/// </summary>
		private static void generateRoomCharges(SdlReservation pRes, bool pBookedByGuest, bool pOnAccount, bool pIsLiteChannel, int pVenueID,
			int pChannelID, int pUserID, float pCommTax, float pAccomTax,string pLevy1Name, string pLevy2Name, float pLevy1Percentage, float pLevy2Percentage, int pLevy1RateType, int pLevy2RateType, string pCurrSymbol,
			bool pDoGroup, out string msg)
		{
			msg = "";
			bool doComms = true;
			SdlReservation res = pRes;

			if (SdlReservation.AccommInvoiced(pRes.Row_ReservationID, true)) //also covers group
			{
				if (pRes.CRS_GroupID > 0)
				{
					msg = "There are transactions that are invoiced for this group.\nPlease cancel invoice/s first...";
				}
				else
				{
					msg = "There are transactions that are invoiced for this reservation.\nPlease cancel invoice/s first...";
				}
			}
			else
			{
				accomReCharge(res.Row_ReservationID, pUserID, pDoGroup);

				int group_ID = res.Row_ReservationID;

				//if not master - take the individual group id
				if (res.CRS_GroupID > 0 && res.ChargeMasterRoom)
					group_ID = res.CRS_GroupID;

				decimal totalAccammodation = new decimal(0);
				// Nights are counted from calendar dates, ignoring times: arrival on the 1st and
				// departure on the 4th give 3.
				int tempNights = (res.DateDeparture.Date-res.DateArrival.Date).Days;


				// A per-unit price wins. Otherwise there is one row for the adults at the single,
				// sharing or extra-adult rate by head count, plus one row per child tier present;
				// with no adults, no adult row is written.
				if (res.PricePerDayUnit > 0)
					totalAccammodation = totalAccammodation + saveRoomCharge(res.PricePerDayUnit, 0, 0, 0, 0, tempNights, true, res.DateArrival, group_ID, res.Row_ReservationID, res.ProductID, pOnAccount, pVenueID, pChannelID, pUserID, pAccomTax, pLevy1Name, pLevy2Name, pLevy1Percentage, pLevy2Percentage, pLevy1RateType, pLevy2RateType, res.RateNameID, pCurrSymbol);
				else
				{
					if (res.Adults == 1)
					{
						totalAccammodation = totalAccammodation + saveRoomCharge(res.PricePerDaySingle, res.Adults, 0, 0, 0, tempNights, false, res.DateArrival, group_ID, res.Row_ReservationID, res.ProductID, pOnAccount, pVenueID, pChannelID, pUserID, pAccomTax, pLevy1Name, pLevy2Name, pLevy1Percentage, pLevy2Percentage, pLevy1RateType, pLevy2RateType, res.RateNameID, pCurrSymbol);
					}
					else if (res.Adults == 2)
					{
						totalAccammodation = totalAccammodation + saveRoomCharge(res.PricePerDaySharing, res.Adults, 0, 0, 0, tempNights, false, res.DateArrival, group_ID, res.Row_ReservationID, res.ProductID, pOnAccount, pVenueID, pChannelID, pUserID, pAccomTax, pLevy1Name, pLevy2Name, pLevy1Percentage, pLevy2Percentage, pLevy1RateType, pLevy2RateType, res.RateNameID, pCurrSymbol);
					}
					else if (res.Adults >= 3) //res.Adults > 2
					{
						totalAccammodation = totalAccammodation + saveRoomCharge(res.PricePerDayExtraAdult, res.Adults, 0, 0, 0, tempNights, false, res.DateArrival, group_ID, res.Row_ReservationID, res.ProductID, pOnAccount, pVenueID, pChannelID, pUserID, pAccomTax, pLevy1Name, pLevy2Name, pLevy1Percentage, pLevy2Percentage, pLevy1RateType, pLevy2RateType, res.RateNameID, pCurrSymbol);
					}

					if (res.Child1 > 0)
					{
						totalAccammodation = totalAccammodation + saveRoomCharge(res.PricePerDayChild1, 0, res.Child1, 0, 0, tempNights, false, res.DateArrival, group_ID, res.Row_ReservationID, res.ProductID, pOnAccount, pVenueID, pChannelID, pUserID, pAccomTax, pLevy1Name, pLevy2Name, pLevy1Percentage, pLevy2Percentage, pLevy1RateType, pLevy2RateType, res.RateNameID, pCurrSymbol);
					}

					if (res.Child2 > 0)
					{
						totalAccammodation = totalAccammodation + saveRoomCharge(res.PricePerDayChild2, 0, 0, res.Child2, 0, tempNights, false, res.DateArrival, group_ID, res.Row_ReservationID, res.ProductID, pOnAccount, pVenueID, pChannelID, pUserID, pAccomTax, pLevy1Name, pLevy2Name, pLevy1Percentage, pLevy2Percentage, pLevy1RateType, pLevy2RateType, res.RateNameID, pCurrSymbol);
					}

					if (res.Child3 > 0)
					{
						totalAccammodation = totalAccammodation + saveRoomCharge(res.PricePerDayChild3, 0, 0, 0, res.Child3, tempNights, false, res.DateArrival, group_ID, res.Row_ReservationID, res.ProductID, pOnAccount, pVenueID, pChannelID, pUserID, pAccomTax, pLevy1Name, pLevy2Name, pLevy1Percentage, pLevy2Percentage, pLevy1RateType, pLevy2RateType, res.RateNameID, pCurrSymbol);
					}
				}

				//Rate Name - Packages
				if (res.RateNameID > 0)
				{
					// Package prices are read for the arrival month. The per-day arrays are
					// indexed by arrival day minus 1, so every package uses the prices of the
					// arrival day.
					SdhRate rPackages = new SdhRate(pVenueID, pChannelID, res.DateArrival.Month, res.DateArrival.Year, res.RateNameID);

					// Packages are charged only when the first rate value is a package. The loop
					// then still checks each value for a product, the active flag and the package
					// flag.
					if (rPackages.mRateVals != null && rPackages.mRateVals[0].mIsPackage)
					{
						decimal tempTotal = new decimal(0);

						foreach(SdhRate.RateValues rv in rPackages.mRateVals)
						{
							if (rv.mProductID > 0 && rv.mIsActive && rv.mIsPackage)
							{
								// A zero quantity in the table means one per night: 3 nights with
								// quantity 0 gives 3.
								int qty = rv.mQuantity[res.DateArrival.Day - 1]==0 ? (res.DateDeparture - res.DateArrival).Days : rv.mQuantity[res.DateArrival.Day - 1];

								if (rv.mRateType == (int)SdhRate.PackagesRateType.PerUnit)
								{
									decimal price = rv.mUnit[res.DateArrival.Day - 1];
									string str = "";
									tempTotal = tempTotal + chargePackageProduct(res, pUserID, pOnAccount, pAccomTax, pLevy1Percentage, pLevy2Percentage, pLevy1RateType, pLevy2RateType, str, qty, price, rv.mProductID);
								}
								else
								{
									// Per-person packages scale the base quantity by each head
									// count. For 3 nights, 2 adults are charged 6 at the adult
									// price, and 1 tier-1 child is charged 3 at that tier's price.
									int baseQty = qty;
									if (res.Adults > 0)
									{
										decimal price = rv.mAdultpp[res.DateArrival.Day - 1];
										qty = qty * res.Adults;
										string desc = " - per Adult";
										tempTotal = tempTotal + chargePackageProduct(res, pUserID, pOnAccount, pAccomTax, pLevy1Percentage, pLevy2Percentage, pLevy1RateType, pLevy2RateType, desc, qty, price, rv.mProductID);
									}

									if (res.Child1 > 0)
									{
										decimal price = rv.mChild1pp[res.DateArrival.Day - 1];
										qty = baseQty * res.Child1;
										string desc = " - per child";
										tempTotal = tempTotal + chargePackageProduct(res, pUserID, pOnAccount, pAccomTax, pLevy1Percentage, pLevy2Percentage, pLevy1RateType, pLevy2RateType, desc, qty, price, rv.mProductID);
									}

									if (res.Child2 > 0)
									{
										decimal price = rv.mChild2pp[res.DateArrival.Day - 1];
										qty = baseQty * res.Child2;
										string desc = " - per child";
										tempTotal = tempTotal + chargePackageProduct(res, pUserID, pOnAccount, pAccomTax, pLevy1Percentage, pLevy2Percentage, pLevy1RateType, pLevy2RateType, desc, qty, price, rv.mProductID);
									}

									if (res.Child3 > 0)
									{
										decimal price = rv.mChild3pp[res.DateArrival.Day - 1];
										qty = baseQty * res.Child3;
										string desc = " - per child";
										tempTotal = tempTotal + chargePackageProduct(res, pUserID, pOnAccount, pAccomTax, pLevy1Percentage, pLevy2Percentage, pLevy1RateType, pLevy2RateType, desc, qty, price, rv.mProductID);
									}
								}
							}
						}
						// Package totals join the accommodation total on which commission is
						// charged.
						if (doComms)
							totalAccammodation = totalAccammodation + tempTotal;
					}
				}

				ChargeCommission(res, group_ID, totalAccammodation, pCommTax, pIsLiteChannel);
			}
		}

		/// <summary>
		/// Saves one package-product row and returns its stored Amount, which includes levies for
		/// the Extra type, or 0 if Save refuses the row. Levies apply only to a non-zero, positive
		/// product row, when the venue sets a percentage and the product's own flags allow that
		/// levy.
		/// </summary>
		private static decimal chargePackageProduct(SdlReservation pRes, int pUserID, bool pOnAccount, float pTaxPerc, float pLevy1Percentage, float pLevy2Percentage, int pLevy1RateType, int pLevy2RateType, string pDescription, int pQuantity, decimal pPrice, int pProductID)
		{
			SdlProduct.PackageProduct pp = SdlProduct.GetPackageProduct(pProductID);
			
			// Billed to the group ID when the group charges the master room, as room rows are.
			int group_ID = pRes.Row_ReservationID;
			if (pRes.CRS_GroupID > 0 && pRes.ChargeMasterRoom)
				group_ID = pRes.CRS_GroupID;
			
			SdlTransaction tPackageProduct = new SdlTransaction();
			tPackageProduct.DateEffective = pRes.DateArrival;
			tPackageProduct.ChannelID = pRes.ChannelID;
			tPackageProduct.VenueID = pRes.VenueID;
			tPackageProduct.Comments = pp.Description+pDescription;
			tPackageProduct.Quantity = (short) pQuantity;
			tPackageProduct.ProductID = pProductID;
			tPackageProduct.UserID = pUserID;
			// Amount is price times quantity, e.g. 6 at 25 gives 150.
			tPackageProduct.Amount = pPrice * tPackageProduct.Quantity;
			tPackageProduct.OnAccount = pOnAccount;
			tPackageProduct.RateNameID = pRes.RateNameID;
			tPackageProduct.Row_ReservationID = group_ID;
			tPackageProduct.Original_Row_ReservationID = pRes.Row_ReservationID;

			if (tPackageProduct.Amount != 0)
			{
				if (tPackageProduct.ProductID > 0)
				{
					if (pLevy1Percentage > 0 || pLevy2Percentage > 0)
					{
						if (pp.Levy1Applied || pp.Levy2Applied)
						{
							float alternativeTaxPerc = pp.Taxed ? pTaxPerc : 0;
							double alternativeLevy = 0;

							if (pLevy1Percentage > 0)
							{
								if (pp.Levy1Applied)
								{
									// Levy types: type 1 takes the percentage of the amount; type
									// 3 does the same and later adds the levy onto the amount;
									// type 2 only collects its rate for the inclusive calculation
									// made after both levies.
									if (tPackageProduct.Amount >= 0)
									{
										if (pLevy1Percentage > 0 && pp.Levy1Applied)
										{
											tPackageProduct.Levy1Total = (decimal)pLevy1Percentage;
											switch (pLevy1RateType)
											{
												case 1: //Percentage
													tPackageProduct.Levy1Total = tPackageProduct.Amount * tPackageProduct.Levy1Total / 100;
													break;
												case 2: //Tax
													alternativeLevy += pLevy1Percentage;
													break;
												case 3: //Extra
													tPackageProduct.Levy1Total = tPackageProduct.Amount * tPackageProduct.Levy1Total / 100;
													break;
											}
										}
									}
								}
							}
							if (pLevy2Percentage > 0)
							{
								if (pp.Levy2Applied)
								{
									if (tPackageProduct.Amount >= 0)
									{
										if (pLevy2Percentage > 0 && pp.Levy2Applied)
										{
											tPackageProduct.Levy2Total = (decimal)pLevy2Percentage;
											switch (pLevy2RateType)
											{
												case 1: //Percentage
													tPackageProduct.Levy2Total = tPackageProduct.Amount * tPackageProduct.Levy2Total / 100;
													break;
												case 2: //Tax
													alternativeLevy += pLevy2Percentage;
													break;
												case 3: //Extra
													tPackageProduct.Levy2Total = tPackageProduct.Amount * tPackageProduct.Levy2Total / 100;
													break;
											}
										}
									}
								}
							}
							// The final step follows levy 1's type only. With type 2 the amount is
							// treated as inclusive of both Tax-type levy rates and the product's
							// tax: 115 with a 5% levy and 10% tax gives 115 - 115 * 15 / 115 =
							// 100, and a levy of 5.00. With type 3 the levies are added: 200 with
							// a 2% levy becomes 204.
							if (pLevy1RateType == 2)	//Tax
							{
								decimal amount = tPackageProduct.Amount;
								alternativeLevy += alternativeTaxPerc;
								amount = tPackageProduct.Amount - ((tPackageProduct.Amount*Convert.ToDecimal(alternativeLevy))/(Convert.ToDecimal(alternativeLevy+100)));
								if (pLevy1Percentage > 0 && pp.Levy1Applied)
									tPackageProduct.Levy1Total = amount*(decimal)pLevy1Percentage/100;
								if (pLevy2Percentage > 0 && pp.Levy2Applied)
									tPackageProduct.Levy2Total = amount*(decimal)pLevy2Percentage/100;
							}
							else if (pLevy1RateType == 3)	//Extra
								tPackageProduct.Amount += tPackageProduct.LevyTotal;
						}
					}
				}
			}

			// Taxed products are saved at the given rate, others at 0.
			if (tPackageProduct.Save(pp.Taxed ? pTaxPerc : 0))
				return tPackageProduct.Amount;
			else
				return new decimal(0);
		}

		/// <summary>
		/// Builds the same package row as chargePackageProduct without saving it. TaxPerc stays 0
		/// on the returned row, because chargePackageProduct passes the rate only to Save.
		/// </summary>
		private static SdlTransaction getPackageProductTrans(SdlReservation pRes, int pUserID, bool pOnAccount, float pTaxPerc, float pLevy1Percentage, float pLevy2Percentage, int pLevy1RateType, int pLevy2RateType, string pDescription, int pQuantity, decimal pPrice, int pProductID)
		{
			SdlProduct.PackageProduct pp = SdlProduct.GetPackageProduct(pProductID);
			
			int group_ID = pRes.Row_ReservationID;
			if (pRes.CRS_GroupID > 0 && pRes.ChargeMasterRoom)
				group_ID = pRes.CRS_GroupID;
			
			SdlTransaction tPackageProduct = new SdlTransaction();
			tPackageProduct.DateEffective = pRes.DateArrival;
			tPackageProduct.ChannelID = pRes.ChannelID;
			tPackageProduct.VenueID = pRes.VenueID;
			tPackageProduct.Comments = pp.Description+pDescription;
			tPackageProduct.Quantity = (short) pQuantity;
			tPackageProduct.ProductID = pProductID;
			tPackageProduct.UserID = pUserID;
			tPackageProduct.Amount = pPrice * tPackageProduct.Quantity;
			tPackageProduct.OnAccount = pOnAccount;
			tPackageProduct.RateNameID = pRes.RateNameID;
			tPackageProduct.Row_ReservationID = group_ID;
			tPackageProduct.Original_Row_ReservationID = pRes.Row_ReservationID;

			if (tPackageProduct.Amount != 0)
			{
				if (tPackageProduct.ProductID > 0)
				{
					if (pLevy1Percentage > 0 || pLevy2Percentage > 0)
					{
						if (pp.Levy1Applied || pp.Levy2Applied)
						{
							float alternativeTaxPerc = pp.Taxed ? pTaxPerc : 0;
							double alternativeLevy = 0;

							if (pLevy1Percentage > 0)
							{
								if (pp.Levy1Applied)
								{
									if (tPackageProduct.Amount >= 0)
									{
										if (pLevy1Percentage > 0 && pp.Levy1Applied)
										{
											tPackageProduct.Levy1Total = (decimal)pLevy1Percentage;
											switch (pLevy1RateType)
											{
												case 1: //Percentage
													tPackageProduct.Levy1Total = tPackageProduct.Amount * tPackageProduct.Levy1Total / 100;
													break;
												case 2: //Tax
													alternativeLevy += pLevy1Percentage;
													break;
												case 3: //Extra
													tPackageProduct.Levy1Total = tPackageProduct.Amount * tPackageProduct.Levy1Total / 100;
													break;
											}
										}
									}
								}
							}
							if (pLevy2Percentage > 0)
							{
								if (pp.Levy2Applied)
								{
									if (tPackageProduct.Amount >= 0)
									{
										if (pLevy2Percentage > 0 && pp.Levy2Applied)
										{
											tPackageProduct.Levy2Total = (decimal)pLevy2Percentage;
											switch (pLevy2RateType)
											{
												case 1: //Percentage
													tPackageProduct.Levy2Total = tPackageProduct.Amount * tPackageProduct.Levy2Total / 100;
													break;
												case 2: //Tax
													alternativeLevy += pLevy2Percentage;
													break;
												case 3: //Extra
													tPackageProduct.Levy2Total = tPackageProduct.Amount * tPackageProduct.Levy2Total / 100;
													break;
											}
										}
									}
								}
							}
							if (pLevy1RateType == 2)	//Tax
							{
								decimal amount = tPackageProduct.Amount;
								alternativeLevy += alternativeTaxPerc;
								amount = tPackageProduct.Amount - ((tPackageProduct.Amount*Convert.ToDecimal(alternativeLevy))/(Convert.ToDecimal(alternativeLevy+100)));
								if (pLevy1Percentage > 0 && pp.Levy1Applied)
									tPackageProduct.Levy1Total = amount*(decimal)pLevy1Percentage/100;
								if (pLevy2Percentage > 0 && pp.Levy2Applied)
									tPackageProduct.Levy2Total = amount*(decimal)pLevy2Percentage/100;
							}
							else if (pLevy1RateType == 3)	//Extra
								tPackageProduct.Amount += tPackageProduct.LevyTotal;
						}
					}
				}
			}

			return tPackageProduct;
		}

		/// <summary>
		/// Builds a room row with getRoomCharge, saves it at the accommodation tax rate, and
		/// returns its Amount whether or not Save wrote it.
		/// </summary>
		private static decimal saveRoomCharge(decimal pUnitPrice, short pAdults, short pChild1, short pChild2, short pChild3, int pNights, bool pPerUnit, DateTime pDateArrival, int pChargeTo_Row_ReservationID, int pOriginal_Row_ReservationID, int pProductID, 
			bool pOnAccount, int pVenueID, int pChannelID, int pUserID, float pAccomTax, string pLevy1Name, string pLevy2Name, float pLevy1Percentage, float pLevy2Percentage, int pLevy1RateType, int pLevy2RateType, int pRateNameID, string pCurrSymbol)
		{

			SdlTransaction tran = getRoomCharge(pUnitPrice, pAdults, pChild1, pChild2, pChild3, pNights, pPerUnit, pDateArrival, pChargeTo_Row_ReservationID, pOriginal_Row_ReservationID, pProductID, 
				pOnAccount, pVenueID, pChannelID, pUserID, pAccomTax, pLevy1Name, pLevy2Name, pLevy1Percentage, pLevy2Percentage, pLevy1RateType, pLevy2RateType, pRateNameID, pCurrSymbol);

			tran.Save(pAccomTax);

			return tran.Amount;
		}

		/// <summary>
		/// Builds an unsaved room row. Callers pass one guest category per call, and the first
		/// non-zero count among adults and child tiers sets the price multiplier and the wording.
		/// Example: 2 adults at 80 for 3 nights give Amount 480, Quantity 6, and text ending "for 2
		/// adults for 3 nights @ " plus the symbol and "80.00 pppn sharing".
		/// </summary>
		private static SdlTransaction getRoomCharge(decimal pUnitPrice, short pAdults, short pChild1, short pChild2, short pChild3, int pNights, bool pPerUnit, DateTime pDateArrival, int pChargeTo_Row_ReservationID, int pOriginal_Row_ReservationID, int pProductID, 
			bool pOnAccount, int pVenueID, int pChannelID, int pUserID, float pAccomTax, string pLevy1Name, string pLevy2Name, float pLevy1Percentage, float pLevy2Percentage, int pLevy1RateType, int pLevy2RateType, int pRateNameID, string pCurrSymbol)
		{
			string desc = "";

			string perPersonPerNight = "";
			decimal unitprice = pUnitPrice;

			// A per-unit row has all counts at 0, so its Amount is price times nights. Its
			// Quantity below is 0, which Save stores as 1.
			if (pPerUnit)
				perPersonPerNight = "pupn";
			else
			{
				if (pAdults > 0)
				{
					unitprice = pAdults * pUnitPrice;
					desc = " for "+pAdults.ToString()+" "+((pAdults>1) ? "adults" : "adult");
					if (pAdults == 1)
						perPersonPerNight = "pppn single";
					else if (pAdults == 2)
						perPersonPerNight = "pppn sharing";
					else if (pAdults >= 3)
						perPersonPerNight = "pppn";
				}
				else if (pChild1 > 0)
				{
					unitprice = pChild1 * pUnitPrice;
					desc = " for "+pChild1.ToString()+" "+((pChild1>1) ? "children" : "child");
					perPersonPerNight = "pppn";
				}
				else if (pChild2 > 0)
				{
					unitprice = pChild2 * pUnitPrice;
					desc = " for "+pChild2.ToString()+" "+((pChild2>1) ? "children" : "child");
					perPersonPerNight = "pppn";
				}
				else if (pChild3 > 0)
				{
					unitprice = pChild3 * pUnitPrice;
					desc = " for "+pChild3.ToString()+" "+((pChild3>1) ? "children" : "child");
					perPersonPerNight = "pppn";
				}
			}

			// The text quotes the per-person price, while Amount holds the total.
			desc += " for "+pNights.ToString()+" "+((pNights>1) ? "nights" : "night")+" @ "+pCurrSymbol+pUnitPrice.ToString("0.00")+" "+perPersonPerNight;

			unitprice = unitprice*pNights;

			SdlTransaction tran = new SdlTransaction();
			tran.DateEffective = pDateArrival;
			tran.ChannelID = pChannelID;
			tran.VenueID = pVenueID;
			tran.Row_ReservationID = pChargeTo_Row_ReservationID;
			tran.Comments = SdlRoomType.getProductTypeName(pProductID, pVenueID)+desc;
			tran.Quantity = (short)(pNights*(pAdults+pChild1+pChild2+pChild3));
			tran.ProductID = pProductID;
			tran.UserID = pUserID;
			// Save replaces this with Amount / Quantity. For per-person rows that gives back the
			// same price, unless an Extra levy has raised Amount.
			tran.UnitPrice = pUnitPrice;
			tran.Amount = unitprice;
			tran.IsAccommodation = true;
			tran.OnAccount = pOnAccount;
			// Set before the levies, because the Tax levy type strips this rate.
			tran.TaxPerc = pAccomTax;
			tran.RateNameID = pRateNameID;
			tran.Nights = (short)pNights;
			tran.Adults = pAdults;
			tran.Child1 = pChild1;
			tran.Child2 = pChild2;
			tran.Child3 = pChild3;

			generateRoomTranLevies(ref tran, pLevy1Name, pLevy2Name, pLevy1Percentage, pLevy2Percentage, pLevy1RateType, pLevy2RateType);

			tran.Original_Row_ReservationID = pOriginal_Row_ReservationID;

			return tran;
		}

		/// <summary>
		/// Recomputes both levy totals on a room row, using the same three types as
		/// chargePackageProduct but gated by IsAccommodation instead of product flags. Totals are
		/// zeroed first, so a zero amount, a non-product row or zero percentages leave the row
		/// without levies.
		/// </summary>
		private static void generateRoomTranLevies(ref SdlTransaction pSourceTran, string pLevy1Name, string pLevy2Name, float pLevy1Percentage, float pLevy2Percentage, int pLevy1RateType, int pLevy2RateType)
		{
			pSourceTran.Levy1Total = 0;
			pSourceTran.Levy2Total = 0;

			if (pSourceTran.Amount == 0)
				return;

			if (!(pSourceTran.ProductID > 0))
				return;

			if (pLevy1Percentage <= 0 && pLevy2Percentage <= 0)
				return;

			// The row's own tax rate feeds the inclusive calculation for type 2, so callers must
			// set TaxPerc before calling.
			double alternativeTaxPerc = pSourceTran.TaxPerc;
			double alternativeLevy = 0;

			if (pLevy1Percentage > 0 && pSourceTran.IsAccommodation)
			{
				if (pSourceTran.Amount >= 0)
				{
					if (pLevy1Percentage > 0 && pSourceTran.IsAccommodation)
					{
						pSourceTran.Levy1Total = (decimal)pLevy1Percentage;
						switch (pLevy1RateType)
						{
							case 1: //Percentage
								pSourceTran.Levy1Total = pSourceTran.Amount * pSourceTran.Levy1Total / 100;
								break;
							case 2: //Tax
								alternativeLevy += pLevy1Percentage;
								break;
							case 3: //Extra
								pSourceTran.Levy1Total = pSourceTran.Amount * pSourceTran.Levy1Total / 100;
								break;
						}
					}
				}
			}
			if (pLevy2Percentage > 0 && pSourceTran.IsAccommodation)
			{
				if (pSourceTran.Amount >= 0)
				{
					if (pLevy2Percentage > 0 && pSourceTran.IsAccommodation)
					{
						pSourceTran.Levy2Total = (decimal)pLevy2Percentage;
						switch (pLevy2RateType)
						{
							case 1: //Percentage
								pSourceTran.Levy2Total = pSourceTran.Amount * pSourceTran.Levy2Total / 100;
								break;
							case 2: //Tax
								alternativeLevy += pLevy2Percentage;
								break;
							case 3: //Extra
								pSourceTran.Levy2Total = pSourceTran.Amount * pSourceTran.Levy2Total / 100;
								break;
						}
					}
				}
			}
			// Worked example for type 2: Amount 1150, levy 1 at 5% and tax at 10% give 1150 - 1150
			// * 15 / 115 = 1000, and Levy1Total is 50. Type 3 with 2% on 1000 sets Levy1Total to
			// 20 and Amount to 1020.
			if (pLevy1RateType == 2)	//Tax
			{
				decimal amount = pSourceTran.Amount;
				alternativeLevy += alternativeTaxPerc;
				amount = pSourceTran.Amount - ((pSourceTran.Amount*Convert.ToDecimal(alternativeLevy))/(Convert.ToDecimal(alternativeLevy+100)));
				if (pLevy1Percentage > 0 && pSourceTran.IsAccommodation)
					pSourceTran.Levy1Total = amount*(decimal)pLevy1Percentage/100;
				if (pLevy2Percentage > 0 && pSourceTran.IsAccommodation)
					pSourceTran.Levy2Total = amount*(decimal)pLevy2Percentage/100;
			}
			else if (pLevy1RateType == 3)	//Extra
				pSourceTran.Amount += pSourceTran.LevyTotal;
		}

		/// <summary>
		/// Builds the room and package rows a set of reservations would be charged, without saving,
		/// cancelling or charging commission. Rows are marked for the guest (OnAccount false).
		/// Per-person rows bill each reservation itself and per-unit rows get billing ID -1, while
		/// package rows follow the master-room rule of getPackageProductTrans.
		/// </summary>
		public static SdlTransaction[] GetRateTransactions(SdlReservation[] pResers, int pUserID, float pCommTax, float pAccomTax,string pLevy1Name, string pLevy2Name, float pLevy1Percentage, float pLevy2Percentage, int pLevy1RateType, int pLevy2RateType, string pCurrSymbol)
		{
			List<SdlTransaction> rateTrans = new List<SdlTransaction>();
			SdlTransaction tran = new SdlTransaction();

			foreach(SdlReservation res in pResers)
			{
				// Same night count and category split as generateRoomCharges.
				int tempNights = (res.DateDeparture.Date-res.DateArrival.Date).Days;

				if (res.PricePerDayUnit > 0)
					rateTrans.Add(getRoomCharge(res.PricePerDayUnit, 0, 0, 0, 0, tempNights, true, res.DateArrival, -1, res.Row_ReservationID, res.ProductID, false, res.VenueID, res.ChannelID, pUserID, pAccomTax, pLevy1Name, pLevy2Name, pLevy1Percentage, pLevy2Percentage, pLevy1RateType, pLevy2RateType, res.RateNameID, pCurrSymbol));
				else
				{
					if (res.Adults == 1)
					{
						tran = getRoomCharge(res.PricePerDaySingle, res.Adults, 0, 0, 0, tempNights, false, res.DateArrival, res.Row_ReservationID, res.Row_ReservationID, res.ProductID, false, res.VenueID, res.ChannelID, pUserID, pAccomTax, pLevy1Name, pLevy2Name, pLevy1Percentage, pLevy2Percentage, pLevy1RateType, pLevy2RateType, res.RateNameID, pCurrSymbol);
						rateTrans.Add(tran);
					}
					else if (res.Adults == 2)
					{
						tran =  getRoomCharge(res.PricePerDaySharing, res.Adults, 0, 0, 0, tempNights, false, res.DateArrival, res.Row_ReservationID, res.Row_ReservationID, res.ProductID, false, res.VenueID, res.ChannelID, pUserID, pAccomTax, pLevy1Name, pLevy2Name, pLevy1Percentage, pLevy2Percentage, pLevy1RateType, pLevy2RateType, res.RateNameID, pCurrSymbol);
						rateTrans.Add(tran);
					}
					else if (res.Adults >= 3) //res.Adults > 2
					{
						tran =  getRoomCharge(res.PricePerDayExtraAdult, res.Adults, 0, 0, 0, tempNights, false, res.DateArrival, res.Row_ReservationID, res.Row_ReservationID, res.ProductID, false, res.VenueID, res.ChannelID, pUserID, pAccomTax, pLevy1Name, pLevy2Name, pLevy1Percentage, pLevy2Percentage, pLevy1RateType, pLevy2RateType, res.RateNameID, pCurrSymbol);
						rateTrans.Add(tran);
					}

					if (res.Child1 > 0)
					{
						tran =  getRoomCharge(res.PricePerDayChild1, 0, res.Child1, 0, 0, tempNights, false, res.DateArrival, res.Row_ReservationID, res.Row_ReservationID, res.ProductID, false, res.VenueID, res.ChannelID, pUserID, pAccomTax, pLevy1Name, pLevy2Name, pLevy1Percentage, pLevy2Percentage, pLevy1RateType, pLevy2RateType, res.RateNameID, pCurrSymbol);
						rateTrans.Add(tran);
					}

					if (res.Child2 > 0)
					{
						tran =  getRoomCharge(res.PricePerDayChild2, 0, 0, res.Child2, 0, tempNights, false, res.DateArrival, res.Row_ReservationID, res.Row_ReservationID, res.ProductID, false, res.VenueID, res.ChannelID, pUserID, pAccomTax, pLevy1Name, pLevy2Name, pLevy1Percentage, pLevy2Percentage, pLevy1RateType, pLevy2RateType, res.RateNameID, pCurrSymbol);
						rateTrans.Add(tran);
					}

					if (res.Child3 > 0)
					{
						tran =  getRoomCharge(res.PricePerDayChild3, 0, 0, 0, res.Child3, tempNights, false, res.DateArrival, res.Row_ReservationID, res.Row_ReservationID, res.ProductID, false, res.VenueID, res.ChannelID, pUserID, pAccomTax, pLevy1Name, pLevy2Name, pLevy1Percentage, pLevy2Percentage, pLevy1RateType, pLevy2RateType, res.RateNameID, pCurrSymbol);
						rateTrans.Add(tran);
					}
				}

				//Rate Name - Packages
				if (res.RateNameID > 0)
				{
					// Same package lookup and quantities as generateRoomCharges. The accommodation
					// rate passed on here only feeds the Tax-type levy calculation for taxed
					// products.
					SdhRate rPackages = new SdhRate(res.VenueID, res.ChannelID, res.DateArrival.Month, res.DateArrival.Year, res.RateNameID);

					if (rPackages.mRateVals != null && rPackages.mRateVals[0].mIsPackage)
					{
						foreach(SdhRate.RateValues rv in rPackages.mRateVals)
						{
							if (rv.mProductID > 0 && rv.mIsActive && rv.mIsPackage)
							{
								int qty = rv.mQuantity[res.DateArrival.Day - 1]==0 ? (res.DateDeparture - res.DateArrival).Days : rv.mQuantity[res.DateArrival.Day - 1];

								if (rv.mRateType == (int)SdhRate.PackagesRateType.PerUnit)
								{
									decimal price = rv.mUnit[res.DateArrival.Day - 1];
									string str = "";
									tran = getPackageProductTrans(res, pUserID, false, pAccomTax, pLevy1Percentage, pLevy2Percentage, pLevy1RateType, pLevy2RateType, str, qty, price, rv.mProductID);
									rateTrans.Add(tran);
								}
								else
								{
									int baseQty = qty;
									if (res.Adults > 0)
									{
										decimal price = rv.mAdultpp[res.DateArrival.Day - 1];
										qty = qty * res.Adults;
										string desc = " - per Adult";
										tran = getPackageProductTrans(res, pUserID, false, pAccomTax, pLevy1Percentage, pLevy2Percentage, pLevy1RateType, pLevy2RateType, desc, qty, price, rv.mProductID);
										rateTrans.Add(tran);
									}

									if (res.Child1 > 0)
									{
										decimal price = rv.mChild1pp[res.DateArrival.Day - 1];
										qty = baseQty * res.Child1;
										string desc = " - per child";
										tran = getPackageProductTrans(res, pUserID, false, pAccomTax, pLevy1Percentage, pLevy2Percentage, pLevy1RateType, pLevy2RateType, desc, qty, price, rv.mProductID);
										rateTrans.Add(tran);
									}

									if (res.Child2 > 0)
									{
										decimal price = rv.mChild2pp[res.DateArrival.Day - 1];
										qty = baseQty * res.Child2;
										string desc = " - per child";
										tran = getPackageProductTrans(res, pUserID, false, pAccomTax, pLevy1Percentage, pLevy2Percentage, pLevy1RateType, pLevy2RateType, desc, qty, price, rv.mProductID);
										rateTrans.Add(tran);
									}

									if (res.Child3 > 0)
									{
										decimal price = rv.mChild3pp[res.DateArrival.Day - 1];
										qty = baseQty * res.Child3;
										string desc = " - per child";
										tran = getPackageProductTrans(res, pUserID, false, pAccomTax, pLevy1Percentage, pLevy2Percentage, pLevy1RateType, pLevy2RateType, desc, qty, price, rv.mProductID);
										rateTrans.Add(tran);
									}
								}
							}
						}
					}
				}
			}
			return rateTrans.ToArray();
		}

		public static void UpdateBalances(int pRow_ReservationID)
		{
            decimal _guestBalance = new decimal(0);
			decimal _accountBalance = new decimal(0);
			// Recomputes and stores the balances, discarding the computed values.
			UpdateBalances(pRow_ReservationID, out _guestBalance, out _accountBalance);
		}

		/// <summary>
		/// Writes the two sums from CalcReservationBalance to BalanceGuest and BalanceCompany.
		/// Unlike the loaders it has no catch, so database errors surface unwrapped.
		/// </summary>
		public static void UpdateBalances(int pRow_ReservationID, out decimal guestBalance, out decimal accountBalance)
		{
			string sqlString;
			SqlCommand dbCommand;
			SqlConnection conn = SdlDB.newConnection();

			CalcReservationBalance(pRow_ReservationID, out guestBalance, out accountBalance);

			sqlString = "UPDATE SdReservations SET BalanceGuest="+guestBalance.ToString(System.Globalization.CultureInfo.InvariantCulture)+",BalanceCompany="+accountBalance.ToString(System.Globalization.CultureInfo.InvariantCulture)+" WHERE Row_ReservationID="+pRow_ReservationID; 
				
			conn.Open();
			dbCommand = new SqlCommand(sqlString,conn);
				
			dbCommand.ExecuteNonQuery();

			conn.Close();
		}

		/// <summary>
		/// Sums the Amount of uncancelled rows billed to the reservation in one round trip: guest
		/// rows into guestBalance and account rows into accountBalance. Returns 0 and 0 for an ID
		/// &lt;= 0. Because payments are negative, charges of 500 and a payment of -200 give 300.
		/// </summary>
		public static void CalcReservationBalance(int pRow_ReservationID, out decimal guestBalance, out decimal accountBalance)
		{
			guestBalance = 0;
			accountBalance = 0;

			SqlDataReader dbReader;
			string sqlString1;
			string sqlString2;
			string sqlString;
			SqlConnection conn = SdlDB.newConnection();

			if (pRow_ReservationID <= 0)
				return;

			try
			{
				conn.Open();

				sqlString1 = "SELECT SUM(SdTransactions.Amount) FROM SdTransactions WHERE SdTransactions.Row_ReservationID="+pRow_ReservationID.ToString()+" AND SdTransactions.OnAccount="+SdlDB.SQLBoolean(false)+" AND SdTransactions.Cancel_TransactionID IS NULL";
				sqlString2 = "SELECT SUM(SdTransactions.Amount) FROM SdTransactions WHERE SdTransactions.Row_ReservationID="+pRow_ReservationID.ToString()+" AND SdTransactions.OnAccount="+SdlDB.SQLBoolean(true)+" AND SdTransactions.Cancel_TransactionID IS NULL";
				sqlString = "SELECT ("+sqlString1+") AS resBalance,("+sqlString2+") AS accBalance";

				SqlCommand cmd = new SqlCommand(sqlString,conn);
				// A timeout of 0 lets the query run without limit.
				cmd.CommandTimeout = 0;
				dbReader = cmd.ExecuteReader();
				if (dbReader.Read()) 
				{
					guestBalance = SdlDB.SQLGetDecimal(dbReader,0);
					accountBalance = SdlDB.SQLGetDecimal(dbReader,1);
				}
				dbReader.Close();
				conn.Close();
			}
			catch (Exception ex)
			{
				conn.Close();
				throw new Exception("Could not calculate balance",ex);
			}
		}

		/// <summary>
		/// Tax-inclusive extraction on the amount less levies, left unrounded. Amount 230 with no
		/// levy at 15% gives 230 * 15 / 115 = 30; with levies of 10 it gives 220 * 15 / 115, about
		/// 28.70.
		/// </summary>
		private void calcTax()
		{
			mTax = ((mAmount-LevyTotal) * (decimal)mTaxPerc/(100+(decimal)mTaxPerc));
		}

		/// <summary>
		/// Tries every row even after a failure and returns false if any cancellation failed; a
		/// null list returns true.
		/// </summary>
		public static bool CancelTransactions(List<SdlTransaction> pTrans, string pReason, int pActiveUserID)
		{
			bool returnVal = true;
			if (pTrans != null)
			{
				foreach(SdlTransaction tran in pTrans)
				{
					if (!tran.CancelTransaction(pReason,pActiveUserID))
						returnVal = false;
				}
			}
			return returnVal;
		}

		public bool CancelTransaction(string pReason, int pActiveUserID)
		{
			return CancelTransaction(pReason,pActiveUserID,true);
		}

		public bool CancelTransaction(string pReason, int pActiveUserID, bool pReverseCommissions)
		{
			return CancelTransaction(pReason,pActiveUserID,pReverseCommissions,true);
		}

		/// <summary>
		/// Reverses a row by inserting a copy with amount, tax and levies negated and
		/// CancelTransactionID pointing back, then stamping the original with the reversal's ID.
		/// Returns false for an invoiced row (when checked), a row already cancelled, or a row not
		/// found.
		/// </summary>
		public bool CancelTransaction(string pReason, int pActiveUserID, bool pReverseCommissions,bool pCheckIfInvoiced)
		{
			if (pCheckIfInvoiced && OnInvoice)	//stop if the transaction is invoiced
				return false;

			bool returnVal = false;
			string sqlString = "";
			SqlConnection conn;
			SqlCommand dbCommand;

			SdlTransaction cancelTran = new SdlTransaction();

			if (mCancelTransactionID <= 0)
			{
				// The reversal is built from the stored row rather than this instance, so edits
				// made to this instance do not leak into it; EditTransaction relies on that.
				if (cancelTran.Load(this.TransactionID))
				{
					if (cancelTran.CancelTransactionID <= 0)
					{
						cancelTran.Amount = cancelTran.Amount*-1;
						cancelTran.Tax = cancelTran.Tax*-1;
						cancelTran.Levy1Total = cancelTran.Levy1Total*-1;
						cancelTran.Levy2Total = cancelTran.Levy2Total*-1;
		
				
						cancelTran.DateChanged = System.DateTime.Now;
						cancelTran.ChangeByUserID = pActiveUserID;
						cancelTran.ChangeReason = pReason;
		
						cancelTran.CancelTransactionID = TransactionID;


						// Save keeps the flipped sign because CancelTransactionID is set, and
						// recomputes tax from the negated amount and levies: 115 at 15% reverses
						// as -115 with tax -15.
						if (cancelTran.Save((float)cancelTran.TaxPerc))
						{
							conn = SdlDB.newConnection();
							try 
							{
								// The IS NULL condition makes the stamp apply only to a still-live
								// row, and returnVal is true only when it did.
								sqlString = "UPDATE SdTransactions SET Cancel_TransactionID="+cancelTran.TransactionID+",DateChanged=@DateChanged,Change_UserID="+pActiveUserID+",ChangeReason="+SdlDB.setString(pReason,true)+" WHERE TransactionID="+TransactionID+" AND Cancel_TransactionID IS NULL";
								conn.Open();
								dbCommand = new SqlCommand(sqlString,conn);
								dbCommand.Parameters.Add("@DateChanged", SqlDbType.DateTime).Value = DateTime.Now;
				
								returnVal = (dbCommand.ExecuteNonQuery() > 0);							
								
								conn.Close();

								// Balances are refreshed again after the stamp; the reversal's
								// Save has already refreshed them once.
								UpdateBalances(mRow_ReservationID);

								//we need to decrease the commission likewise (only when we are dealing with parent, deposit and cancel transactions )
								if (returnVal) //so that the commission is not reversed on the reservation itself
								{
									// Only accommodation rows pull their commission with them.
									// Commission rows themselves are not accommodation, so this
									// does not recurse.
									if (mIsAccommodation && pReverseCommissions)
										reverseCommission(mTransactionID,mOriginal_Row_ReservationID, pReason, pActiveUserID);
								}
							}
							catch(Exception ex)
							{
								conn.Close();
								throw new Exception("Could not update the transaction",ex);
							}
						}
					}
				}
			}

			return returnVal;
		}

		/// <summary>
		/// Cancels by original reservation, so it also catches rows billed to a group master;
		/// cancellation fees are included.
		/// </summary>
		public static bool CancelAllOriginalTransactions(int pRow_ResID, string pReason, int pActiveUserID)
		{
			return CancelAllTransactions(pRow_ResID,pReason,pActiveUserID,false," Original_Row_ReservationID="+pRow_ResID);
		}

		/// <summary>
		/// With pEntireGroup set and a group whose master does not pay, this covers every active
		/// reservation of the group; otherwise it covers only rows billed to this ID.
		/// </summary>
		public static bool CancelAllTransactions(int pRow_ResID, string pReason, int pActiveUserID, bool pExludingCancellationFees, bool pEntireGroup)
		{
			string where = " Row_ReservationID="+pRow_ResID;
			if (pEntireGroup)			//do group
				if (!SdlReservation.MasterPays(pRow_ResID))
					where = " Row_ReservationID IN (SELECT R.Row_ReservationID FROM SdReservations R WHERE R.CRS_GroupReservationID="+pRow_ResID.ToString()+" AND R.IsActive="+SdlDB.SQLBoolean(true)+")";
			
			return CancelAllTransactions(pRow_ResID, pReason, pActiveUserID, pExludingCancellationFees, where);
		}

		/// <summary>
		/// Cancels each uncancelled row matching the WHERE text, one by one, through
		/// CancelTransaction, ignoring the individual results. Returns true unless the ID is
		/// invalid or an error is thrown.
		/// </summary>
		public static bool CancelAllTransactions(int pRow_ResID, string pReason, int pActiveUserID, bool pExludingCancellationFees, string pWhere)
		{

			if (pRow_ResID <= 0)
				return false;

			string sqlString;
			SqlCommand dbCommand;
			SqlDataReader dbReader;
			SqlConnection conn;

			SdlTransaction nTran = new SdlTransaction();
			conn = SdlDB.newConnection();
			try 
			{
				// The exclusion keeps rows with a product other than the cancellation fee, or an
				// expense other than refund. Rows with neither, such as payments, no longer match
				// and are left live.
				if (pExludingCancellationFees)
					pWhere = pWhere+" AND ((ProductID IS NOT NULL AND ProductID<>"+(int)SdlTransaction.Products.CancellationFee+") OR (ExpenseTypeID IS NOT NULL AND ExpenseTypeID<>"+(int)SdlTransaction.ExpenseTypes.Refund+"))";

				conn.Open();

				sqlString = "SELECT TransactionID FROM SdTransactions WHERE "+pWhere+" AND Cancel_TransactionID IS NULL";
				dbCommand = new SqlCommand(sqlString,conn);
				dbReader = dbCommand.ExecuteReader();

				while (dbReader.Read())
				{
					// nTran is reused, and Load overwrites all its fields for each ID. Each
					// cancellation opens its own connections while this reader stays open.
					if (nTran.Load(SdlDB.SQLGetId(dbReader,0)))
					{
						nTran.CancelTransaction(pReason,pActiveUserID);
					}
				}

				dbReader.Close();
				conn.Close();
			}
			catch(Exception ex)
			{
				conn.Close();
				throw new Exception("Could not cancel transactions",ex);
			}
			return true;
		}



		/// <summary>
		/// Moves uncancelled rows between guest and account by editing OnAccount, which reissues
		/// each row; invoiced rows stay where they are. Moving to the guest leaves commission rows
		/// on account, and moving to account charges commission on the total moved.
		/// </summary>
		public static bool TransferAllTransactions(int pRow_ResID, int pActiveUserID, bool pToAccount, bool pAccomOnly,bool pIsLiteChannel, float pCommTax, bool pReverseCommissions)
		{
			if (pRow_ResID <= 0)
				return false;

			string sqlString;
			string where = "";
			// A master that pays is handled alone; otherwise every active reservation of the group
			// is included.
			if (SdlReservation.MasterPays(pRow_ResID))
			{
				where = " Row_ReservationID="+pRow_ResID;
			}
			else
			{
				where = " Row_ReservationID IN (SELECT R.Row_ReservationID FROM SdReservations R WHERE R.CRS_GroupReservationID="+pRow_ResID.ToString()+" AND R.IsActive="+SdlDB.SQLBoolean(true)+")";
			}
			// pAccomOnly limits the move to accommodation rows and rate-name package rows.
			if (pAccomOnly)
			{
				where = where+" AND (IsAccommodation="+SdlDB.SQLBoolean(true)+" OR (IsAccommodation="+SdlDB.SQLBoolean(false)+" AND (ISNULL(RateNameID, -1) > 0) ))";
			}
			// Selects the rows currently on the side opposite the target.
			sqlString = "SELECT TransactionID FROM SdTransactions WHERE "+where+" AND OnAccount="+SdlDB.SQLBoolean(!pToAccount)+" AND Cancel_TransactionID IS NULL";
			SqlCommand dbCommand;
			SqlDataReader dbReader;

			SdlTransaction tran = new SdlTransaction();
			SqlConnection conn = SdlDB.newConnection();
			try 
			{
				conn.Open();
				dbCommand = new SqlCommand(sqlString,conn);
				dbReader = dbCommand.ExecuteReader();

				decimal totalAmount = 0;

				while (dbReader.Read())
				{
					if (tran.Load(SdlDB.SQLGetId(dbReader,0)))
					{
						if (!tran.OnInvoice)
						{
							if (!pToAccount)
							{
									if (tran.ExpenseTypeID == (int)SdlTransaction.ExpenseTypes.Commissions)
									{
										continue;
									}
									else
									{
										tran.OnAccount = false;
										if (tran.EditTransaction("Pay By Changed",pActiveUserID,pReverseCommissions))
											totalAmount += tran.Amount;
									}
							}
							else
							{
									tran.OnAccount = true;
									if (tran.EditTransaction("Pay By Changed",pActiveUserID,pReverseCommissions))
										totalAmount += tran.Amount;
							}
						}
					}
				}
				dbReader.Close();
				conn.Close();

				// Example: two room rows of 500 and 300 moved to account charge commission on 800,
				// billed where the group charges.
				if (pToAccount && totalAmount > 0)
				{
					SdlReservation res = new SdlReservation();
					if (res.load(pRow_ResID))
					{
						//if not master - take the individual group id
						int group_ID = res.Row_ReservationID;
						if (res.CRS_GroupID > 0 && res.ChargeMasterRoom)
							group_ID = res.CRS_GroupID;

						ChargeCommission(res, group_ID, totalAmount, pCommTax, pIsLiteChannel);
					}
				}
			}
			catch(Exception ex)
			{
				conn.Close();
				throw new Exception("Could not transfer transactions",ex);
			}

			return true;
		}

		/// <summary>
		/// Sets ChargeMasterRoom for every reservation of the group, then moves accommodation,
		/// commission and package rows to match: either to the master ID, or back from the master
		/// to each row's original reservation. Nothing is moved if no reservation was updated.
		/// </summary>
		public static bool TransferGroupTransactions(int pCRS_GroupID, int pActiveUserID, bool pToMaster)
		{
			if (pCRS_GroupID <= 0)
				return false;

			string sqlString;
			SqlCommand dbCommand;
			SqlDataReader dbReader;
			SqlConnection conn = SdlDB.newConnection();
			try 
			{
				sqlString = "UPDATE SdReservations SET ChargeMasterRoom = "+ SdlDB.SQLBoolean(pToMaster) +" WHERE CRS_GroupReservationID = "+pCRS_GroupID;
				conn.Open();
				dbCommand = new SqlCommand(sqlString,conn);
				if (dbCommand.ExecuteNonQuery() > 0)
				{
					sqlString = "SELECT TransactionID FROM SdTransactions WHERE Cancel_TransactionID IS NULL AND (IsAccommodation="+SdlDB.SQLBoolean(true)+" OR ExpenseTypeID="+(int)SdlTransaction.ExpenseTypes.Commissions+" OR (IsAccommodation="+SdlDB.SQLBoolean(false)+" AND (ISNULL(RateNameID, -1) > 0) ))";
					if (pToMaster)
					{
						sqlString = sqlString + " AND Row_ReservationID IN (SELECT SdReservations.Row_ReservationID FROM SdReservations WHERE SdReservations.CRS_GroupReservationID="+pCRS_GroupID+")";
					}
					else
						sqlString = sqlString+" AND Row_ReservationID = "+pCRS_GroupID;

					SdlTransaction tran = new SdlTransaction();
					dbCommand = new SqlCommand(sqlString,conn);
					dbReader = dbCommand.ExecuteReader();
					// The reader stays open on this connection while each edit uses its own. Edits
					// pass false for commission reversal, so moving an accommodation row leaves
					// its commission rows live; this same loop moves those commission rows.
					while (dbReader.Read())
					{
						if (tran.Load(SdlDB.SQLGetId(dbReader,0)))
						{
							if (!tran.OnInvoice)
							{
								if (pToMaster)
								{
									if (tran.Row_ReservationID != pCRS_GroupID)
									{
										tran.Row_ReservationID = pCRS_GroupID;

										tran.EditTransaction("Group Allocation Changed",pActiveUserID,false);
									}
								}
								else
								{
									if (tran.Row_ReservationID != tran.Original_Row_ReservationID)
									{
										tran.Row_ReservationID = tran.Original_Row_ReservationID;

										tran.EditTransaction("Group Allocation Changed",pActiveUserID,false);
									}
								}
							}
						}
					}
					dbReader.Close();
				}

				conn.Close();
			}
			catch(Exception ex)
			{
				conn.Close();
				throw new Exception("Could not transfer transactions",ex);
			}

			return true;
		}

		/// <summary>
		/// Switches every uncancelled accommodation row on the reservation to a new product and
		/// replaces the old type name in its comment text. Edits skip both commission reversal and
		/// the invoice check, so invoiced rows are reissued too and their invoice link moves to the
		/// new row.
		/// </summary>
		public static bool ChangeTransactionProduct(int pRow_ReservationID, int pProductID, string pNewProductName, string pOldProductName, string pNewProductTypeName, string pOldProductTypeName, int pActiveUserID)
		{
			if (pRow_ReservationID <= 0)
				return false;
			if (pProductID <= 0)
				return false;
			if (String.IsNullOrEmpty(pNewProductTypeName))
				return false;
			if (String.IsNullOrEmpty(pOldProductTypeName))
				return false;

			string sqlString;
			SqlCommand dbCommand;
			SqlDataReader dbReader;
			SqlConnection conn = SdlDB.newConnection();
			try 
			{
				sqlString = "SELECT TransactionID FROM SdTransactions WHERE Cancel_TransactionID IS NULL AND IsAccommodation="+SdlDB.SQLBoolean(true)+" AND Row_ReservationID = "+pRow_ReservationID;
				conn.Open();
				dbCommand = new SqlCommand(sqlString,conn);
				dbReader = dbCommand.ExecuteReader();
				while (dbReader.Read())
				{
					SdlTransaction tran = new SdlTransaction();
					if (tran.Load(SdlDB.SQLGetId(dbReader,0)))
					{
							if (tran.ProductID != pProductID)
							{
								tran.Comments = tran.Comments.Replace(pOldProductTypeName,pNewProductTypeName);
								tran.ProductID = pProductID;
								
								tran.EditTransaction("Accomodation product changed",pActiveUserID,false,false);
							}
					}
				}
				dbReader.Close();
				conn.Close();
			}
			catch(Exception ex)
			{
				conn.Close();
				throw new Exception("Could not transfer transactions",ex);
			}

			return true;
		}

		public bool EditTransaction(string pReason, int pActiveUserID)
		{
			return EditTransaction(pReason,pActiveUserID,true);
		}

		public bool EditTransaction(string pReason, int pActiveUserID, bool pReverseCommissions)
		{
			return EditTransaction(pReason,pActiveUserID,pReverseCommissions,true);
		}

		/// <summary>
		/// Stores this instance's changes as a new row: it reloads the stored original by ID,
		/// cancels it, then Saves this instance, which gets a new TransactionID. Returns false if
		/// the original is missing or cannot be cancelled, for example when it is already
		/// cancelled, or invoiced while the check is on.
		/// </summary>
		public bool EditTransaction(string pReason, int pActiveUserID, bool pReverseCommissions,bool pCheckIfInvoiced)
		{
			SdlTransaction originalTran = new SdlTransaction();
			if (originalTran.Load(TransactionID))
			{
				if (originalTran.CancelTransaction(pReason,pActiveUserID,pReverseCommissions,pCheckIfInvoiced))
				{
					bool upOk = Save((float)mTaxPerc);
					// When invoiced rows were allowed, the invoice link moves from the cancelled
					// row to the new one. A failure of that update is swallowed, so the return
					// value reflects Save alone.
					if (upOk && !pCheckIfInvoiced && InvoiceID > 0)
					{
						string sqlString;
						SqlCommand dbCommand;
						SqlConnection conn = SdlDB.newConnection();
						try
						{
							sqlString = "UPDATE SxInvoiceTransaction SET TransactionID = "+this.TransactionID+" WHERE TransactionID = "+originalTran.TransactionID+" AND InvoiceID = "+this.InvoiceID+" AND VenueID = "+this.VenueID;
							conn.Open();
							dbCommand = new SqlCommand(sqlString,conn);
							dbCommand.ExecuteNonQuery();
							conn.Close();
						}
						catch
						{
							conn.Close();						
						}
					}

					return upOk;
				}
			}
			return false;
		}

		/// <summary>
		/// Report rows for a date range: payments are selected by bank date and other rows by
		/// effective date, both inclusive of the dates given, for one venue or for every venue of a
		/// channel. pSQLWhere is appended as given, so it must begin with its own AND. Returns null
		/// when the start is after the end, or on any error.
		/// </summary>
		public static ArrayList GetCRSTransReport(DateTime pStartDate, DateTime pEndDate, int pVenueID, int pChannelID, string pSQLWhere)
		{
			if (pStartDate>pEndDate)
				return null;
			int colNdx;

			CRSreportInfo ri;
			string sqlString="";

			SqlCommand dbCommand;
			SqlDataReader dbReader;
			SqlConnection conn = SdlDB.newConnection();

			ArrayList rptInfo = new ArrayList();

			try 
			{
								sqlString = "SELECT SdTransactions.VenueID " + //0
								",SdTransactions.Row_ReservationID " + //1
								",SdTransactions.Comments " + //2
								",SdTransactions.Tax " + //3
								",SdTransactions.Amount " + //4
								",SdTransactions.DateEffective " + //5
								",SdTransactions.BankDate " + //6
								",SdTransactions.DateCreated" + //7
								" FROM SdTransactions WHERE SdTransactions.Cancel_TransactionID IS NULL AND ((SdTransactions.PaymentTypeID is not null and SdTransactions.BankDate>=@StartDate and SdTransactions.BankDate<=@EndDate) or (SdTransactions.PaymentTypeID is null and SdTransactions.DateEffective>=@StartDate and SdTransactions.DateEffective<=@EndDate))";

						if (pVenueID > 0)
							sqlString = sqlString+" AND VenueID="+pVenueID;
						else
							sqlString = sqlString+" AND VenueID IN (SELECT VenueID FROM SdVenueChannels WHERE ChannelID="+pChannelID+")";

						if (pSQLWhere.Trim().Length > 0)
							sqlString = sqlString+pSQLWhere;
				conn.Open();
				dbCommand = new SqlCommand(sqlString,conn);
				
				dbCommand.Parameters.Add("@StartDate", SqlDbType.DateTime).Value = pStartDate.Date;
				dbCommand.Parameters.Add("@EndDate", SqlDbType.DateTime).Value = pEndDate.Date;

				dbReader = dbCommand.ExecuteReader();
				while (dbReader.Read()) 
				{
					colNdx = 0;
						ri = new CRSreportInfo();
						ri.VenueID = dbReader.GetInt32(colNdx++);
						ri.mRow_ReservationID = SdlDB.SQLGetId(dbReader,colNdx++);
						ri.mComments = SdlDB.SQLGetString(dbReader,colNdx++);
						ri.mTax = SdlDB.SQLGetDecimal(dbReader,colNdx++);
						ri.mAmount = SdlDB.SQLGetDecimal(dbReader,colNdx++);
						ri.mDateEffective = dbReader.GetDateTime(colNdx++);
						ri.mBankDate = dbReader.GetDateTime(colNdx++);
						ri.mDateCreated = dbReader.GetDateTime(colNdx++);
						rptInfo.Add(ri);
				}
				dbReader.Close();
				conn.Close();
			} 
			catch 
			{
				conn.Close();
				return null;
			}

			return rptInfo;
		}

		/// <summary>
		/// One report row; the fields follow the order of the SELECT columns.
		/// </summary>
		[Serializable]
		public struct CRSreportInfo
		{
			public int VenueID;
			public int mRow_ReservationID;
			public string mComments;
			public decimal mTax;
			public decimal mAmount;
			public DateTime mDateEffective;
			public DateTime mBankDate;
			public DateTime mDateCreated;
		}
	}
}
