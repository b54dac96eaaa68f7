/*
 * Maps rows of the SdVenueChannels and SdIntegrators tables onto two serializable objects whose
 * private fields are exposed through plain get/set properties. Each instance load first resets the
 * fields with initNew, then reads one row by key into them and returns whether a row was found.
 * SdlVenueChannel.save deletes the venue/channel row and inserts a new one under a fresh LinkID;
 * SdlIntegrator.save inserts under a new IntegratorID or updates the row it already has. Static
 * helpers on SdlVenueChannel delete a link, rewrite only its rate and price text columns, or find
 * the channel and venue for a Facebook page ID. SdlVenueChannel gets its own connection from SdlDB
 * on each call, SdlIntegrator opens and closes one the caller passes in, and every caught database
 * error is rethrown wrapped in a new Exception.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace LANREVO
{
	/// <summary>
	/// Summary description for SdlVenueChannel.
	/// </summary>
	[Serializable]
	public class SdlVenueChannel
	{					
		// Internal Data
		private int			mVenueID				= -1;
		/// <summary>
		/// Every ID field starts at -1 as the unset value; load and Delete reject a channel or
		/// venue ID of zero or below, and save also rejects an integrator ID of zero or below.
		/// </summary>
		private int			mChannelID				= -1;
		private int			mRateNameID				= -1;
		private int			mCompanyRateNameID		= -1;
		private int			mIntegratorID			= -1;
		/// <summary>
		/// The two percentages are floats, written as SQL real and read back with GetFloat, while
		/// the two commission amounts are decimals.
		/// </summary>
		private float		mCommissionPerc			=  0;
		private decimal		mCommAmount				=  0;
		private decimal		mCommMonthly			=  0;
		private float		mDepositPerc			= 0;
		/// <summary>
		/// Defaults to "R"; initNew restores the same value, and load overwrites it with whatever
		/// SdlDB.SQLGetString returns for the column.
		/// </summary>
		private string		mCurrencySymbol			= "R";
		private string		mRateName				= "";
		private string		mCompanyRateName		= "";
		private string		mIncludedPriceText		= "";
		private string		mCompanyIncludedPriceText = "";
		/// <summary>
		/// This is the column GetFaceBookChannelIDVenueID searches on, so it links a page ID back
		/// to one venue/channel row.
		/// </summary>
		private string		mFacebookPageID			= "";
		////////////////////////////////////////
		#region Member Properties
		/// <summary>
		/// FacebookPageID property.
		/// </summary>
		public string FacebookPageID
		{
			get
			{
				return mFacebookPageID;
			}

			set
			{
				mFacebookPageID = value;
			}
		}

		/// <summary>
		/// CompanyRateNameID property.
		/// </summary>
		public int	CompanyRateNameID
		{
			get
			{
				return mCompanyRateNameID;
			}

			set
			{
				mCompanyRateNameID = value;
			}
		}

		/// <summary>
		/// RateNameID property.
		/// </summary>
		public int	RateNameID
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


		/// <summary>
		/// VenueID property.
		/// </summary>
		public int	VenueID
		{
			get
			{
				return mVenueID;
			}

			set
			{
				mVenueID = value;
			}
		}


		/// <summary>
		/// ChannelID property.
		/// </summary>
		public int	ChannelID
		{
			get
			{
				return mChannelID;
			}

			set
			{
				mChannelID = value;
			}
		}

		/// <summary>
		/// IntegratorID property.
		/// </summary>
		public int IntegratorID
		{
			get
			{
				return mIntegratorID;
			}

			set
			{
				mIntegratorID = value;
			}
		}
		/// <summary>
		/// CommissionPerc property.
		/// </summary>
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
		/// <summary>
		/// CommAmount property.
		/// </summary>
		public decimal CommAmount
		{
			get
			{	
					return mCommAmount;
				
			}

			set
			{
				mCommAmount		= value;
			}

		}
		/// <summary>
		/// CommMonthly property.
		/// </summary>
		public decimal CommMonthly
		{
			get
			{	return mCommMonthly;
				
			}

			set
			{
				mCommMonthly = value;
			}

		}

		/// <summary>
		/// DepositPerc property.
		/// </summary>
		public float DepositPerc
		{
			get
			{
				return mDepositPerc;
			}

			set
			{
				mDepositPerc	= value;
			}
		}
		
		/// <summary>
		/// CurrencySymbol property.
		/// </summary>
		public string CurrencySymbol
		{
			get
			{
				return mCurrencySymbol;
			}

			set
			{
				mCurrencySymbol	= value;
			}
		}
		
		/// <summary>
		/// RateName property.
		/// </summary>
		public string RateName
		{
			get
			{
				return mRateName;
			}

			set
			{
				mRateName	= value;
			}
		}
		/// <summary>
		/// CompanyRateName property.
		/// </summary>
		public string CompanyRateName
		{
			get{return mCompanyRateName;}
			set{mCompanyRateName = value;}
		}


		/// <summary>
		/// IncludedPriceText property.
		/// </summary>
		public string IncludedPriceText
		{
			get{return mIncludedPriceText;}
			set{mIncludedPriceText = value;}
		}
		/// <summary>
		/// CompanyIncludedPriceText property.
		/// </summary>
		public string CompanyIncludedPriceText
		{
			get{return mCompanyIncludedPriceText;}
			set{mCompanyIncludedPriceText = value;}
		}

		#endregion
		////////////////////////////////////////////////
		#region Member Functions
		/// <summary>
		/// initNew function.
		/// 
		///   -	ResetsMembers to initial vales
		///
		/// </summary>
		private void initNew()
		{
			// These values repeat the field initializers; load calls this first so that an object
			// reused for a second load never keeps data from the previous row.
			mVenueID				= -1;
			mChannelID				= -1;
			mRateNameID				= -1;
			mCompanyRateNameID		= -1;
			mIntegratorID			= -1;		
			mCommissionPerc			= 0.0f;
			mCommAmount				= 0;
			mCommMonthly			= 0;
			mDepositPerc			= 0.0f;
			mCurrencySymbol			= "R";
			mRateName				= "";
			mCompanyRateName		= "";
			mIncludedPriceText		= "";
			mCompanyIncludedPriceText = "";
			mFacebookPageID			= "";
		}
		/// <summary>
		/// Load function.
		/// </summary>
		public bool load(int pChannelID, int pVenueID )
		{
			initNew();	// Reset Member Properties
			
			// Example: load(0, 12) returns false straight after the reset, with every field at its
			// default and no connection opened.
			if(pChannelID <= 0 || pVenueID <= 0)
				return false;

			// Stays false unless the query returns a row, so false means both a bad key and a
			// missing row.
			bool bRetVal = false;
		
			// Get from SQL
			string SQLString =  "SELECT VenueID,ChannelID,IntegratorID,CommissionPerc,CommAmount,CommMonthly,DepositPerc,CurrencySymbol,IncludedPriceText,RateName,RateNameID,CompanyRateName,CompanyRateNameID,CompanyIncludedPriceText,FacebookPageID " +
								" FROM SdVenueChannels WHERE VenueID = " + pVenueID.ToString() + " AND ChannelID = " + pChannelID.ToString();
			// A new connection per call; it is closed on the normal path and again in the catch
			// before rethrowing.
			SqlConnection sqlConn = SdlDB.newConnection();
			try
			{
				sqlConn.Open();			
				SqlCommand sqlComm = new SqlCommand(SQLString,sqlConn);

				SqlDataReader reader = sqlComm.ExecuteReader();
				// Only the first matching row is read; if the pair has no row the method returns
				// false with the defaults that initNew set.
				if(reader.Read())
				{		
					bRetVal = true;

					// The ordinals 0 to 14 follow the order of the SELECT column list, so adding
					// or reordering a column there means renumbering these reads.
					mVenueID				= SdlDB.SQLGetId(reader,0);
					mChannelID				= SdlDB.SQLGetId(reader,1);
					mIntegratorID			= SdlDB.SQLGetId(reader,2);
					// GetFloat only works on a SQL real column; a NULL percentage becomes 0
					// instead of throwing.
					mCommissionPerc			= (reader.IsDBNull(3) ? (float)0.0 : reader.GetFloat(3));
					mCommAmount				= SdlDB.SQLGetDecimal(reader, 4);
					mCommMonthly			= SdlDB.SQLGetDecimal(reader, 5);
					mDepositPerc			= (reader.IsDBNull(6) ? (float)0.0 : reader.GetFloat(6));
					mCurrencySymbol			= SdlDB.SQLGetString(reader,7);
					mIncludedPriceText		= SdlDB.SQLGetString(reader,8);
					mRateName				= SdlDB.SQLGetString(reader,9);
					mRateNameID				= SdlDB.SQLGetId(reader, 10);
					mCompanyRateName		= SdlDB.SQLGetString(reader,11);
					mCompanyRateNameID		= SdlDB.SQLGetId(reader, 12);
					mCompanyIncludedPriceText = SdlDB.SQLGetString(reader,13);
					mFacebookPageID			= SdlDB.SQLGetString(reader,14);
				}
				// The reader is closed before the connection so nothing is left open on the normal
				// path.
				reader.Close();
				sqlConn.Close();		
			}
			catch(Exception ex)
			{
				sqlConn.Close();
				// The original exception is kept as the inner exception; callers see only this
				// wrapper.
				throw new Exception("Error loading SdVenueChannels: \n" , ex);
			}
			return bRetVal;
		}
		/// <summary>
		/// Save function.
		/// </summary>
		public bool save()
		{
			string SQLString = "";
			SqlConnection sqlConn = SdlDB.newConnection();
			try
			{
				// Checked before the connection is opened, so an object with IntegratorID -1
				// returns false without touching the table; RateNameID and CompanyRateNameID are
				// not checked.
				if(mVenueID <= 0 || mChannelID <= 0 || mIntegratorID <= 0)
					return false;

				sqlConn.Open();		
				SQLString = "DELETE FROM SdVenueChannels WHERE VenueID = " + mVenueID.ToString()  + 
												" AND ChannelID = " + mChannelID.ToString();
				// Removing any existing row for this venue/channel pair first makes the insert
				// below act as an insert-or-replace, so a pair has no duplicate rows after save.
				SqlCommand sqlCommand = new SqlCommand(SQLString,sqlConn);
				sqlCommand.ExecuteNonQuery();

				
				// Get the next Channel id counter
				int LinkID = SdlDB.getNextValue(sqlConn,"LinkID","SdVenueChannels");
				// A negative value is thrown inside the try, so the catch wraps it again as a save
				// error for this channel.
				if(LinkID < 0)	{
					throw new Exception("SdVenueChannels : Error: Channels Sequence returned -1"); 
				}

				// LinkID comes fresh from getNextValue on every save, so the row for the same pair
				// gets a new LinkID each time it is saved.
				SQLString = "INSERT INTO SdVenueChannels "+
					"( LinkID,VenueID,ChannelID,IntegratorID,CommissionPerc,CommAmount,CommMonthly,DepositPerc,CurrencySymbol,IncludedPriceText,RateName,RateNameID,"+
					"CompanyRateName,CompanyRateNameID,CompanyIncludedPriceText,FacebookPageID ) "+
					"VALUES (@LinkID,@VenueID,@ChannelID,@IntegratorID,@CommissionPerc,@CommAmount,@CommMonthly,@DepositPerc,@CurrencySymbol,@IncludedPriceText,"+
					"@RateName,@RateNameID,@CompanyRateName,@CompanyRateNameID,@CompanyIncludedPriceText,@FacebookPageID)";
				sqlCommand = new SqlCommand(SQLString,sqlConn);
				
				// SqlClient binds these by name, so their order does not have to match the
				// placeholder order in the INSERT text.
				sqlCommand.Parameters.Add("@LinkID",			SqlDbType.Int).Value	= SdlDB.SQLSetIdParm(LinkID);
				sqlCommand.Parameters.Add("@VenueID",			SqlDbType.Int).Value	= SdlDB.SQLSetIdParm(mVenueID);
				sqlCommand.Parameters.Add("@ChannelID",			SqlDbType.Int).Value	= SdlDB.SQLSetIdParm(mChannelID);
				sqlCommand.Parameters.Add("@IntegratorID",		SqlDbType.Int).Value	= SdlDB.SQLSetIdParm(mIntegratorID);
				// The float fields go in as SqlDbType.Real, matching the GetFloat reads in load.
				sqlCommand.Parameters.Add("@CommissionPerc",	SqlDbType.Real).Value	= mCommissionPerc;
				sqlCommand.Parameters.Add("@CommAmount",		SqlDbType.Decimal).Value	= mCommAmount;
				sqlCommand.Parameters.Add("@CommMonthly",		SqlDbType.Decimal).Value	= mCommMonthly;
				sqlCommand.Parameters.Add("@DepositPerc",		SqlDbType.Real).Value	= mDepositPerc;		
				// Every text field passes through SdlDB.setStringPar with true, as in
				// UpdateRateInfo.
				sqlCommand.Parameters.Add("@CurrencySymbol",	SqlDbType.VarChar).Value= SdlDB.setStringPar(mCurrencySymbol,true);
				sqlCommand.Parameters.Add("@IncludedPriceText",	SqlDbType.VarChar).Value= SdlDB.setStringPar(mIncludedPriceText,true);
				sqlCommand.Parameters.Add("@RateName",			SqlDbType.VarChar).Value= SdlDB.setStringPar(mRateName,true);
				sqlCommand.Parameters.Add("@RateNameID",		SqlDbType.Int).Value	= SdlDB.SQLSetIdParm(mRateNameID);
				sqlCommand.Parameters.Add("@CompanyRateName",	SqlDbType.VarChar).Value= SdlDB.setStringPar(mCompanyRateName,true);
				sqlCommand.Parameters.Add("@CompanyRateNameID",	SqlDbType.Int).Value	= SdlDB.SQLSetIdParm(mCompanyRateNameID);
				sqlCommand.Parameters.Add("@CompanyIncludedPriceText",	SqlDbType.VarChar).Value= SdlDB.setStringPar(mCompanyIncludedPriceText,true);
				sqlCommand.Parameters.Add("@FacebookPageID",	SqlDbType.VarChar).Value = SdlDB.setStringPar(mFacebookPageID,true);

				sqlCommand.ExecuteNonQuery();
				sqlConn.Close();		
			}
			catch(Exception ex)
			{
				sqlConn.Close();
				throw new Exception("Error saving SdlChannel ID " + mChannelID.ToString() , ex);
			}
			// True is returned only after the insert ran; a database failure throws rather than
			// returning false.
			return true;
		}
		/// <summary>
		/// Delete function.
		/// </summary>
		public static bool Delete(int pChannelID, int pVenueID  )
		{

			// Example: Delete(3, 0) returns false with no database call; valid IDs always return
			// true.
			if(pChannelID <= 0 || pVenueID <= 0)
				return false;

			// Get from SQL
			string SQLString = "DELETE FROM SdVenueChannels WHERE VenueID = " + pVenueID.ToString() + 
								" AND ChannelID = " + pChannelID.ToString() ;
			SqlConnection sqlConn = SdlDB.newConnection();
			try
			{
				sqlConn.Open();		
				SqlCommand sqlCommand = new SqlCommand(SQLString,sqlConn);
				// The affected row count is ignored, so deleting a pair that has no row still
				// returns true.
				sqlCommand.ExecuteNonQuery();
				sqlConn.Close();		
			}
			catch(Exception ex)
			{
				sqlConn.Close();
				throw new Exception("Error deleting Channel \n" , ex);
			}
			return true;
		}
		/// <summary>
		/// UpdateRateInfo function.
		/// </summary>
		public static bool UpdateRateInfo(int pChannelID, int pVenueID,string pPriceText,
							string pRateName, int pRateNameID, string pCompanyPriceText,
							string pCompanyRateName, int pCompanyRateNameID)
		{
			// Unlike Delete, there is no check that the IDs are positive; they go straight into
			// the WHERE clause as parameters.
			string SQLString = "";

			SqlConnection sqlConn = SdlDB.newConnection();
			try
			{
				// Only the six rate-name and price-text columns change; commission, deposit,
				// currency, integrator and Facebook page values on the row stay as they are.
				SQLString =	"UPDATE SdVenueChannels SET IncludedPriceText=@IncludedPriceText,RateName=@RateName,RateNameID=@RateNameID,"+
							"CompanyIncludedPriceText=@CompanyIncludedPriceText,CompanyRateName=@CompanyRateName,CompanyRateNameID=@CompanyRateNameID"+
							" WHERE VenueID=@VenueID AND ChannelID=@ChannelID";
				sqlConn.Open();		
				SqlCommand sqlCommand = new SqlCommand(SQLString,sqlConn);

				sqlCommand.Parameters.Add("@RateName",			SqlDbType.VarChar).Value= SdlDB.setStringPar(pRateName,true);
				sqlCommand.Parameters.Add("@RateNameID",		SqlDbType.Int).Value	= SdlDB.SQLSetIdParm(pRateNameID);
				sqlCommand.Parameters.Add("@CompanyRateName",	SqlDbType.VarChar).Value= SdlDB.setStringPar(pCompanyRateName,true);
				sqlCommand.Parameters.Add("@CompanyRateNameID",	SqlDbType.Int).Value	= SdlDB.SQLSetIdParm(pCompanyRateNameID);
				sqlCommand.Parameters.Add("@IncludedPriceText",	SqlDbType.VarChar).Value= SdlDB.setStringPar(pPriceText,true);
				sqlCommand.Parameters.Add("@CompanyIncludedPriceText",	SqlDbType.VarChar).Value= SdlDB.setStringPar(pCompanyPriceText,true);
				sqlCommand.Parameters.Add("@VenueID",			SqlDbType.Int).Value	= SdlDB.SQLSetIdParm(pVenueID);
				sqlCommand.Parameters.Add("@ChannelID",			SqlDbType.Int).Value	= SdlDB.SQLSetIdParm(pChannelID);
				// If no row matches the venue/channel pair nothing is updated, no error is raised
				// and the method still returns true.
				sqlCommand.ExecuteNonQuery();
				sqlConn.Close();		
			}
			catch(Exception ex)
			{
				sqlConn.Close();
				throw new Exception("Error saving venue channel", ex);
			}
			// Like the other writers, failure is reported by the wrapped exception, never by
			// returning false.
			return true;
		}
		#endregion

		/// <summary>
		/// Finds which channel, and if possible which venue, a Facebook page ID belongs to, first
		/// in SdVenueChannels and then in SdChannels; both out values stay -1 when neither table
		/// matches.
		/// </summary>
		public static void GetFaceBookChannelIDVenueID(string pFaceBookPageID, out int pChannelID, out int pVenueID)
		{
			// Set before the try so the out parameters are assigned even if an exception is
			// thrown, and -1 means "not found".
			pChannelID = -1;
			pVenueID = -1;
			string SQLString;
			SqlConnection sqlConn = SdlDB.newConnection();
			try
			{
				sqlConn.Open();			
				SQLString = "SELECT ChannelID, VenueID FROM SdVenueChannels WHERE FacebookPageID=@FacebookPageID";
				SqlCommand sqlComm = new SqlCommand(SQLString,sqlConn);
				// A null page ID is sent as an empty string, so the query always gets a value.
				sqlComm.Parameters.Add("@FacebookPageID", SqlDbType.VarChar).Value = (pFaceBookPageID ?? "");

				SqlDataReader reader = sqlComm.ExecuteReader();
				// When several venue/channel rows share the page ID, the first row the reader
				// returns wins.
				if(reader.Read())
				{		
					pChannelID = SdlDB.SQLGetId(reader,0);
					pVenueID = SdlDB.SQLGetId(reader,1);
				}
				else
				{
					// The first reader has to be closed before a second command runs on the same
					// connection, since SqlConnection allows only one open reader unless multiple
					// active result sets are enabled.
					reader.Close();
					// The fallback yields a channel only: for example a page ID found in
					// SdChannels but not in SdVenueChannels leaves pChannelID set and pVenueID at
					// -1.
					SQLString = "SELECT ChannelID FROM SdChannels WHERE FacebookPageID=@FacebookPageID";
					sqlComm = new SqlCommand(SQLString,sqlConn);
					sqlComm.Parameters.Add("@FacebookPageID", SqlDbType.VarChar).Value = (pFaceBookPageID ?? "");
					reader = sqlComm.ExecuteReader();
					if(reader.Read())
					{
						pChannelID = SdlDB.SQLGetId(reader,0);
					}
				}
				// Closes whichever reader is current, the first one when it matched or the second
				// one otherwise.
				reader.Close();
				sqlConn.Close();
			}
			catch(Exception ex)
			{
				sqlConn.Close();
				// Any database failure in either lookup is rethrown wrapped, with the original as
				// inner exception.
				throw new Exception("SdlRoom : Error in Channel table, could not load Channel name...",ex);
			}
		
		}
	}

	/// <summary>
	/// Summary description for SdlIntegrator.
	/// </summary>
	[Serializable]

	public class SdlIntegrator
	{
		////////////////////////////////////////
		#region Member Properties
		private int				mIntegratorID				=-1;
		private string			mName						= "";
		private string			mAPIName					= "";
		private float			mCommPerc					= 0;
		private decimal			mCommAmount					= 0;
		private int				mCommCurrency				= 0;
		/// <summary>
		/// DateTime.Today is taken when the object is created; initNew and load take it again, so
		/// the default is the date of the last reset.
		/// </summary>
		private DateTime		mCommencementDate			= DateTime.Today;
		private string			mPostalAddress				= "";
		private string			mPostalProv					= ""; 
		private string			mPostalCode					= "";
		private string			mPostalCity					= "";
		/// <summary>
		/// Both country IDs default to 223, and initNew restores that same value.
		/// </summary>
		private int				mPostalCountryID			= 223;
		private string			mPhysicalAddress			= "";
		private string			mPhysicalProv				= ""; 
		private string			mPhysicalCode				= "";
		private string			mPhysicalCity				= "";
		private int				mPhysicalCountryID			= 223;
		private string			mAdminLastname				= "";
		private string			mAdminFirstname				= "";
		private string			mAdminCell					= "";
		private string			mAdminTell					= "";
		private string			mAdminFax					= "";
		private string			mAdminEmail					= "";
		private string			mTechicalLastname			= "";
		private string			mTechicalFirstname			= "";
		private string			mTechicalCell				= "";
		private string			mTechicalTell				= "";
		private string			mTechicalFax				= "";
		private string			mTechicalEmail				= "";
		/// <summary>
		/// IntegratorID property.
		/// </summary>
		public int IntegratorID
		{
			get
			{
				return mIntegratorID;
			}

			set
			{
				mIntegratorID = value;
			}
		}

		/// <summary>
		/// Name property.
		/// </summary>
		public string Name
		{
			get
			{
				return mName;
			}

			set
			{
				mName = value;
			}
		}
		/// <summary>
		/// APIName property.
		/// </summary>
		public string APIName
		{
			get
			{
				return mAPIName;
			}

			set
			{
				mAPIName = value;
			}
		}
		/// <summary>
		/// CommPerc property.
		/// </summary>
		public float CommPerc
		{
			get
			{
				return mCommPerc;
			}

			set
			{
				mCommPerc = value;
			}
		}
		/// <summary>
		/// CommAmount property.
		/// </summary>
		public decimal CommAmount
		{
			get
			{
				return mCommAmount;
			}

			set
			{
				mCommAmount = value;
			}
		}
		/// <summary>
		/// CommCurrency property.
		/// </summary>
		public int CommCurrency
		{
			get
			{
				return mCommCurrency;
			}

			set
			{
				mCommCurrency = value;
			}
		}
		/// <summary>
		/// CommencementDate property.
		/// </summary>
		public DateTime CommencementDate
		{
			get
			{
				return mCommencementDate;
			}

			set
			{
				mCommencementDate = value;
			}
		}
		/// <summary>
		/// PostalAddress property.
		/// </summary>
		public string PostalAddress
		{
			get
			{
				return mPostalAddress;
			}

			set
			{
				mPostalAddress = value;
			}
		}
		/// <summary>
		/// PostalProv property.
		/// </summary>
		public string PostalProv
		{
			get
			{
				return mPostalProv;
			}

			set
			{
				mPostalProv = value;
			}
		}
		/// <summary>
		/// PostalCode property.
		/// </summary>
		public string PostalCode
		{
			get
			{
				return mPostalCode;
			}

			set
			{
				mPostalCode = value;
			}
		}
		/// <summary>
		/// PostalCity property.
		/// </summary>
		public string PostalCity
		{
			get
			{
				return mPostalCity;
			}

			set
			{
				mPostalCity = value;
			}
		}
		/// <summary>
		/// PostalCountryID property.
		/// </summary>
		public int PostalCountryID
		{
			get
			{
				return mPostalCountryID;
			}

			set
			{
				mPostalCountryID = value;
			}
		}
		/// <summary>
		/// PhysicalAddress property.
		/// </summary>
		public string PhysicalAddress
		{
			get
			{
				return mPhysicalAddress;
			}

			set
			{
				mPhysicalAddress = value;
			}
		}
		/// <summary>
		/// PhysicalProv property.
		/// </summary>
		public string PhysicalProv
		{
			get
			{
				return mPhysicalProv;
			}

			set
			{
				mPhysicalProv = value;
			}
		}
		/// <summary>
		/// PhysicalCode property.
		/// </summary>
		public string PhysicalCode
		{
			get
			{
				return mPhysicalCode;
			}

			set
			{
				mPhysicalCode = value;
			}
		}
		/// <summary>
		/// PhysicalCity property.
		/// </summary>
		public string PhysicalCity
		{
			get
			{
				return mPhysicalCity;
			}

			set
			{
				mPhysicalCity = value;
			}
		}
		/// <summary>
		/// PhysicalCountryID property.
		/// </summary>
		public int PhysicalCountryID
		{
			get
			{
				return mPhysicalCountryID;
			}

			set
			{
				mPhysicalCountryID = value;
			}
		}
		/// <summary>
		/// AdminLastname property.
		/// </summary>
		public string AdminLastname
		{
			get
			{
				return mAdminLastname;
			}

			set
			{
				mAdminLastname = value;
			}
		}
		/// <summary>
		/// AdminFirstname property.
		/// </summary>
		public string AdminFirstname
		{
			get
			{
				return mAdminFirstname;
			}

			set
			{
				mAdminFirstname = value;
			}
		}
		/// <summary>
		/// AdminCell property.
		/// </summary>
		public string AdminCell
		{
			get
			{
				return mAdminCell;
			}

			set
			{
				mAdminCell = value;
			}
		}
		/// <summary>
		/// AdminTell property.
		/// </summary>
		public string AdminTell
		{
			get
			{
				return mAdminTell;
			}

			set
			{
				mAdminTell = value;
			}
		}
		/// <summary>
		/// AdminFax property.
		/// </summary>
		public string AdminFax
		{
			get
			{
				return mAdminFax;
			}

			set
			{
				mAdminFax = value;
			}
		}
		/// <summary>
		/// AdminEmail property.
		/// </summary>
		public string AdminEmail
		{
			get
			{
				return mAdminEmail;
			}

			set
			{
				mAdminEmail = value;
			}
		}
		/// <summary>
		/// TechicalLastname property.
		/// </summary>
		public string TechicalLastname
		{
			get
			{
				return mTechicalLastname;
			}

			set
			{
				mTechicalLastname = value;
			}
		}
		/// <summary>
		/// TechicalFirstname property.
		/// </summary>
		public string TechicalFirstname
		{
			get
			{
				return mTechicalFirstname;
			}

			set
			{
				mTechicalFirstname = value;
			}
		}
		/// <summary>
		/// TechicalCell property.
		/// </summary>
		public string TechicalCell
		{
			get
			{
				return mTechicalCell;
			}

			set
			{
				mTechicalCell = value;
			}
		}
		/// <summary>
		/// TechicalTell property.
		/// </summary>
		public string TechicalTell
		{
			get
			{
				return mTechicalTell;
			}

			set
			{
				mTechicalTell = value;
			}
		}
		/// <summary>
		/// TechicalFax property.
		/// </summary>
		public string TechicalFax
		{
			get
			{
				return mTechicalFax;
			}

			set
			{
				mTechicalFax = value;
			}
		}
		/// <summary>
		/// TechicalEmail property.
		/// </summary>
		public string TechicalEmail
		{
			get
			{
				return mTechicalEmail;
			}

			set
			{
				mTechicalEmail = value;
			}
		}
		#endregion
		////////////////////////////////////////////////
		#region Member Functions
		/// <summary>
		/// Constructor
		/// </summary>
		public SdlIntegrator()
		{
			//  Init member Properties
			initNew();
		}
		/// <summary>
		/// initNew function.
		/// 
		///   -	ResetsMembers to initial vales
		///
		/// </summary>
		private void initNew()
		{
			// Matches the field initializers; the constructor and load both call it so an object
			// always starts from these defaults.
			mIntegratorID				=-1;
			mName						= "";
			mAPIName					= "";
			mCommPerc					= 0.0f;
			mCommAmount					= 0;
			mCommCurrency				= 0;
			mCommencementDate			= DateTime.Today;
			mPostalAddress				= "";
			mPostalProv					= ""; 
			mPostalCode					= "";
			mPostalCity					= "";
			mPostalCountryID			= 223;
			mPhysicalAddress			= "";
			mPhysicalProv				= ""; 
			mPhysicalCode				= "";
			mPhysicalCity				= "";
			mPhysicalCountryID			= 223;
			mAdminLastname				= "";
			mAdminFirstname				= "";
			mAdminCell					= "";
			mAdminTell					= "";
			mAdminFax					= "";
			mAdminEmail					= "";
			mTechicalLastname			= "";
			mTechicalFirstname			= "";
			mTechicalCell				= "";
			mTechicalTell				= "";
			mTechicalFax				= "";
			mTechicalEmail				= "";
		}
		/// <summary>
		/// Load function.
		/// </summary>
		public bool load(int integratorID,SqlConnection conn)
		{
			// Reset before the ID check, so a rejected or missing ID leaves the defaults rather
			// than the previous record.
			initNew();	// Reset Member Properties
			
			// Example: load(0, conn) returns false without opening conn.
			if(integratorID <= 0)
				return false;

			bool bRetVal = false;
		
			// Get from SQL
			string SQLString = "SELECT IntegratorID,Name,APIName,CommPerc,CommAmount,CommCurrency,CommencementDate,"+
				"PostalAddress,PostalProv,PostalCode,PostalCity,PostalCountryID,PhysicalAddress,PhysicalProv,PhysicalCode,PhysicalCity,PhysicalCountryID,"+
				"AdminLastname,AdminFirstname,AdminCell,AdminTell,AdminFax,AdminEmail,TechicalLastname,TechicalFirstname,TechicalCell,TechicalTell,TechicalFax,"+
				"TechicalEmail "+
				"FROM SdIntegrators WHERE IntegratorID=" + integratorID.ToString();
			try
			{
				SqlCommand sqlComm = new SqlCommand(SQLString,conn);

				// The caller's connection is opened here and closed on both paths, so it must be
				// closed when passed in (Open throws on an already open connection) and is closed
				// again afterwards.
				conn.Open();			
				SqlDataReader reader = sqlComm.ExecuteReader();

				if(reader.Read())
				{			
					
					bRetVal = true;
					// Ordinals follow the SELECT list order, 0 for IntegratorID through 28 for
					// TechicalEmail.
					mIntegratorID		= SdlDB.SQLGetId(reader, 0);
					mName				= (reader.IsDBNull(	1) ? "":reader.GetString(1));
					mAPIName			= (reader.IsDBNull(	2) ? "":reader.GetString(2));
					// GetFloat needs a SQL real column; NULL becomes 0.0.
					mCommPerc			= (reader.IsDBNull(	3) ? 0.0f:(float)reader.GetFloat(3));
					// Text, decimal and date columns are read directly here, with an explicit NULL
					// check on each, rather than through the SdlDB helpers the IDs use.
					mCommAmount			= (reader.IsDBNull(	4) ? 0:reader.GetDecimal(4));
					mCommCurrency		= SdlDB.SQLGetId(reader,5);
					// A NULL commencement date becomes the current date, the same as a fresh
					// object.
					mCommencementDate	= (reader.IsDBNull(	6) ? DateTime.Today : reader.GetDateTime(6));
					mPostalAddress		= (reader.IsDBNull(	7) ? "":reader.GetString(7));
					mPostalProv			= (reader.IsDBNull(	8) ? "":reader.GetString(8));
					mPostalCode			= (reader.IsDBNull(	9) ? "":reader.GetString(9));
					mPostalCity			= (reader.IsDBNull(	10) ? "":reader.GetString(10));
					mPostalCountryID	= SdlDB.SQLGetId(reader,11);
					mPhysicalAddress	= (reader.IsDBNull(	12) ? "":reader.GetString(12));
					mPhysicalProv		= (reader.IsDBNull(	13) ? "":reader.GetString(13));
					mPhysicalCode		= (reader.IsDBNull(	14) ? "":reader.GetString(14));
					mPhysicalCity		= (reader.IsDBNull(	15) ? "":reader.GetString(15));
					mPhysicalCountryID	= SdlDB.SQLGetId(reader, 16);
					mAdminLastname		= (reader.IsDBNull(	17) ? "":reader.GetString(17));
					mAdminFirstname		= (reader.IsDBNull(	18) ? "":reader.GetString(18));
					mAdminCell			= (reader.IsDBNull(	19) ? "":reader.GetString(19));
					mAdminTell			= (reader.IsDBNull(	20) ? "":reader.GetString(20));
					mAdminFax			= (reader.IsDBNull(	21) ? "":reader.GetString(21));
					mAdminEmail			= (reader.IsDBNull(	22) ? "":reader.GetString(22));
					mTechicalLastname	= (reader.IsDBNull(	23) ? "":reader.GetString(23));
					mTechicalFirstname	= (reader.IsDBNull(	24) ? "":reader.GetString(24));
					mTechicalCell		= (reader.IsDBNull(	25) ? "":reader.GetString(25));
					mTechicalTell		= (reader.IsDBNull(	26) ? "":reader.GetString(26));
					mTechicalFax		= (reader.IsDBNull(	27) ? "":reader.GetString(27));
					mTechicalEmail		= (reader.IsDBNull(	28) ? "":reader.GetString(28));
					// Any negative CommCurrency from SQLGetId is raised to 0, so the field is
					// never below 0 after a successful load.
					if(mCommCurrency < 0)
						mCommCurrency = 0;
				}
				reader.Close();
				conn.Close();		
			}
			catch(Exception ex)
			{
				conn.Close();
				// The message includes the requested ID and keeps the original exception as inner
				// exception.
				throw new Exception("SdlIntegrator : Error in Integrators table, could not load Integrator (" + integratorID.ToString()+")'s details...",ex);
			}
			return bRetVal;
		}
		/// <summary>
		/// Save function.
		/// </summary>
		/// <param name="conn"></param>
		public bool save(SqlConnection conn)
		{

			string SQLString;
			try
			{
				// Get the next Integrator id counter from table...
				if(mIntegratorID <= 0)
				{
					// The new ID is stored in the field before the insert runs, so if the insert
					// then fails the object keeps that ID and the next save takes the UPDATE path;
					// conn is passed to getNextValue before this method opens it.
					mIntegratorID = SdlDB.getNextValue(conn,"IntegratorID","SdIntegrators");
					if(mIntegratorID < 0)
					{
						throw new Exception("SdlIntegrator : Error: Integrators Sequence returned -1"); 
					}
					// IntegratorID is listed last here and set explicitly from the sequence value
					// rather than generated by the table.
					SQLString = "INSERT INTO SdIntegrators "+
						"(Name,APIName,CommPerc,CommAmount,CommCurrency,CommencementDate,"+
						"PostalAddress,PostalProv,PostalCode,PostalCity,PostalCountryID,PhysicalAddress,PhysicalProv,PhysicalCode,PhysicalCity,PhysicalCountryID,"+
						"AdminLastname,AdminFirstname,AdminCell,AdminTell,AdminFax,AdminEmail,TechicalLastname,TechicalFirstname,TechicalCell,TechicalTell,TechicalFax,"+
						"TechicalEmail,IntegratorID "+
						")" + 
						"VALUES (@Name,@APIName,@CommPerc,@CommAmount,@CommCurrency,@CommencementDate,"+
						"@PostalAddress,@PostalProv,@PostalCode,@PostalCity,@PostalCountryID,@PhysicalAddress,@PhysicalProv,@PhysicalCode,@PhysicalCity,@PhysicalCountryID,"+
						"@AdminLastname,@AdminFirstname,@AdminCell,@AdminTell,@AdminFax,@AdminEmail,@TechicalLastname,@TechicalFirstname,@TechicalCell,@TechicalTell,@TechicalFax,"+
						"@TechicalEmail,@IntegratorID)";
				}
				else
				{
					// Updates by the existing ID; if no row has that ID nothing changes and no
					// error is raised.
					SQLString  = "UPDATE SdIntegrators SET "+
						"Name=@Name,APIName=@APIName,CommPerc=@CommPerc,CommAmount=@CommAmount,CommCurrency=@CommCurrency,"+
						"CommencementDate=@CommencementDate,PostalAddress=@PostalAddress,"+
						"PostalProv=@PostalProv,PostalCode=@PostalCode,PostalCity=@PostalCity,PostalCountryID=@PostalCountryID,"+
						"PhysicalAddress=@PhysicalAddress,PhysicalProv=@PhysicalProv,PhysicalCode=@PhysicalCode,PhysicalCity=@PhysicalCity,"+
						"PhysicalCountryID=@PhysicalCountryID,AdminLastname=@AdminLastname,AdminFirstname=@AdminFirstname,AdminCell=@AdminCell,"+
						"AdminTell=@AdminTell,AdminFax=@AdminFax,AdminEmail=@AdminEmail,TechicalLastname=@TechicalLastname,"+
						"TechicalFirstname=@TechicalFirstname,TechicalCell=@TechicalCell,TechicalTell=@TechicalTell,"+
						"TechicalFax=@TechicalFax,TechicalEmail=@TechicalEmail WHERE IntegratorID=@IntegratorID ";
				}
				// Opened only after the SQL text is chosen, so conn must be closed on entry as in
				// load.
				conn.Open();			
				SqlCommand sqlCommand = new SqlCommand(SQLString,conn);
		
				// Name alone passes false to setStringPar; every other text field passes true.
				sqlCommand.Parameters.Add("@Name",				SqlDbType.VarChar).Value= SdlDB.setStringPar(mName,false);
				sqlCommand.Parameters.Add("@APIName",			SqlDbType.VarChar).Value= SdlDB.setStringPar(mAPIName,true);
				sqlCommand.Parameters.Add("@CommPerc",			SqlDbType.Real).Value	= mCommPerc;
				sqlCommand.Parameters.Add("@CommAmount",		SqlDbType.Decimal).Value	= mCommAmount;
				sqlCommand.Parameters.Add("@CommCurrency",		SqlDbType.Int).Value	= SdlDB.SQLSetIdParm(mCommCurrency);
				// Only the date part is written, so any time of day in the property is dropped.
				sqlCommand.Parameters.Add("@CommencementDate",	SqlDbType.DateTime).Value	= mCommencementDate.Date;
				sqlCommand.Parameters.Add("@PostalAddress",		SqlDbType.VarChar).Value= SdlDB.setStringPar(mPostalAddress,true);
				sqlCommand.Parameters.Add("@PostalProv",		SqlDbType.VarChar).Value= SdlDB.setStringPar(mPostalProv,true);
				sqlCommand.Parameters.Add("@PostalCode",		SqlDbType.VarChar).Value= SdlDB.setStringPar(mPostalCode,true);
				sqlCommand.Parameters.Add("@PostalCity",		SqlDbType.VarChar).Value= SdlDB.setStringPar(mPostalCity,true);
				sqlCommand.Parameters.Add("@PostalCountryID",	SqlDbType.Int).Value= SdlDB.SQLSetIdParm(mPostalCountryID);
				sqlCommand.Parameters.Add("@PhysicalAddress",	SqlDbType.VarChar).Value= SdlDB.setStringPar(mPhysicalAddress,true);
				sqlCommand.Parameters.Add("@PhysicalProv",		SqlDbType.VarChar).Value= SdlDB.setStringPar(mPhysicalProv,true);
				sqlCommand.Parameters.Add("@PhysicalCode",		SqlDbType.VarChar).Value= SdlDB.setStringPar(mPhysicalCode,true);
				sqlCommand.Parameters.Add("@PhysicalCity",		SqlDbType.VarChar).Value= SdlDB.setStringPar(mPhysicalCity,true);
				sqlCommand.Parameters.Add("@PhysicalCountryID",	SqlDbType.Int).Value	= SdlDB.SQLSetIdParm(mPhysicalCountryID);
				sqlCommand.Parameters.Add("@AdminLastname",		SqlDbType.VarChar).Value= SdlDB.setStringPar(mAdminLastname,true);
				sqlCommand.Parameters.Add("@AdminFirstname",	SqlDbType.VarChar).Value= SdlDB.setStringPar(mAdminFirstname,true);
				sqlCommand.Parameters.Add("@AdminCell",			SqlDbType.VarChar).Value= SdlDB.setStringPar(mAdminCell,true);
				sqlCommand.Parameters.Add("@AdminTell",			SqlDbType.VarChar).Value= SdlDB.setStringPar(mAdminTell,true);
				sqlCommand.Parameters.Add("@AdminFax",			SqlDbType.VarChar).Value= SdlDB.setStringPar(mAdminFax,true);
				sqlCommand.Parameters.Add("@AdminEmail",		SqlDbType.VarChar).Value= SdlDB.setStringPar(mAdminEmail,true);
				sqlCommand.Parameters.Add("@TechicalLastname",	SqlDbType.VarChar).Value= SdlDB.setStringPar(mTechicalLastname,true);
				sqlCommand.Parameters.Add("@TechicalFirstname",	SqlDbType.VarChar).Value= SdlDB.setStringPar(mTechicalFirstname,true);
				sqlCommand.Parameters.Add("@TechicalCell",		SqlDbType.VarChar).Value= SdlDB.setStringPar(mTechicalCell,true);
				sqlCommand.Parameters.Add("@TechicalTell",		SqlDbType.VarChar).Value= SdlDB.setStringPar(mTechicalTell,true);
				sqlCommand.Parameters.Add("@TechicalFax",		SqlDbType.VarChar).Value= SdlDB.setStringPar(mTechicalFax,true);
				sqlCommand.Parameters.Add("@TechicalEmail",		SqlDbType.VarChar).Value= SdlDB.setStringPar(mTechicalEmail,true);
				// Shared by both statements: the value of the new row in the INSERT, the key of
				// the WHERE in the UPDATE.
				sqlCommand.Parameters.Add("@IntegratorID",		SqlDbType.Int).Value	= SdlDB.SQLSetIdParm(mIntegratorID);
				sqlCommand.ExecuteNonQuery();
		
				// The connection is closed on success and again in the catch, leaving the caller's
				// connection closed either way.
				conn.Close();		
			}
			catch(Exception ex)
			{
				conn.Close();
				// The message uses mIntegratorID, which is already the newly assigned ID when an
				// insert fails.
				throw new Exception("Error saving SdlIntegrator ID " + mIntegratorID.ToString() , ex);
			}
			// True only after the statement ran; every failure comes out as the wrapped exception.
			return true;
		}
		#endregion

	}

}
