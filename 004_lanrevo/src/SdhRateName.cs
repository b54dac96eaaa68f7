/*
 * Holds one row of the SdRateNames table and writes it back with save. save checks whether a row
 * with the same VenueID, RateNameID and ChannelID exists. If it does, that row's flags and texts
 * are updated. Otherwise the object is marked active, given a Row_RateNameID (and a RateNameID
 * when it has none) from SdlDB.getNextValue, and inserted. The SQL text is built by concatenation
 * using SdlDB's formatting helpers and runs on a connection opened just for this call. Any failure
 * closes that connection and is rethrown wrapped with the rate name ID.
 */
using System;
using System.Windows.Forms;
using System.Data.SqlClient;
namespace LANREVO {
	[Serializable()]
	public class SdhRateName {
		private int mRow_RateNameID;
		private int mRateNameID;
		private int mVenueID;
		private bool mIsActive;
		private bool mIsPackage;
		private bool mIsInternet;
		private bool mHasChanged;
		private bool mIsMonthRate;
		private DateTime mLastDate;
		private string mName;
		private string mDescription;
		private Guid mWebGUID;
		private bool mConfOnlyRate;
		private int mChannelID;

		public int Row_RateNameID { get { return mRow_RateNameID; } set { mRow_RateNameID = value; } }
		public int ChannelID { get { return mChannelID; } set { mChannelID = value; } }
		public bool ConfOnlyRate { get { return mConfOnlyRate; } set { mConfOnlyRate = value; } }
		public int RateNameID { get { return mRateNameID; } set { mRateNameID = value; } }
		public int VenueID { get { return mVenueID; } set { mVenueID = value; } }
		public bool IsActive { get { return mIsActive; } set { mIsActive = value; } }
		public bool IsPackage { get { return mIsPackage; } set { mIsPackage = value; } }
		public bool IsInternet { get { return mIsInternet; } set { mIsInternet = value; } }
		public bool HasChanged { get { return mHasChanged; } set { mHasChanged = value; } }
		public bool IsMonthRate { get { return mIsMonthRate; } set { mIsMonthRate = value; } }
		public DateTime LastDate { get { return mLastDate; } set { mLastDate = value; } }
		public string Name { get { return mName; } set { mName = value; } }
		public string Description { get { return mDescription; } set { mDescription = value; } }
		public Guid WebGUID { get { return mWebGUID; } set { mWebGUID = value; } }
		public override string ToString() {
			return mName;
		}
		public bool save() {
			bool retBool = false;
			string SQLstr;
			SqlCommand cmd;
			SqlConnection Dcon = SdlDB.newConnection();
			// Returns false before any query only when neither venue nor channel is positive. A
			// record with VenueID 0 and ChannelID 3 still goes on to be saved.
			if (mVenueID <= 0 && mChannelID <= 0) return false;
			// A RateNameID of 0 or less skips the lookup and always inserts. A positive ID with no
			// matching venue, rate name and channel row also inserts, and keeps the ID the caller
			// gave.
			if (mRateNameID > 0 && SdlDB.countRows("SdRateNames", "WHERE VenueID=" + mVenueID + " AND RateNameID=" + mRateNameID + " AND ChannelID=" + mChannelID, Dcon) != 0) {
				// The three key columns are only used in WHERE. The update overwrites just the
				// name, description, flags and WebGUIDno.
				SQLstr = "UPDATE SdRateNames SET " +
				" IsActive=" + SdlDB.SQLBoolean(mIsActive) +
				",Name=" + SdlDB.setString(mName, false) +
				",Description=" + SdlDB.setString(mDescription, true) +
				",IsPackage=" + SdlDB.SQLBoolean(mIsPackage) +
				",IsInternet=" + SdlDB.SQLBoolean(mIsInternet) +
				",HasChanged=" + SdlDB.SQLBoolean(mHasChanged) +
				",WebGUIDno='" + mWebGUID + "'" +
				",IsMonthRate=" + SdlDB.SQLBoolean(mIsMonthRate) +
				",ConfOnlyRate=" + SdlDB.SQLBoolean(mConfOnlyRate) +
				" WHERE RateNameID=" + RateNameID + " AND VenueID=" + mVenueID + " AND ChannelID=" + mChannelID;
			} else {
				// Every new row is stored as active whatever IsActive held before, and the object
				// keeps true afterwards.
				mIsActive = true;
				// A new Row_RateNameID is taken on every insert. RateNameID is fetched only when
				// the caller didn't set a positive one, and that call also passes the venue and
				// channel.
				mRow_RateNameID = SdlDB.getNextValue(Dcon, "Row_RateNameID", "SdRateNames");
				if (!(mRateNameID > 0)) mRateNameID = SdlDB.getNextValue(Dcon, "RateNameID", "SdRateNames", mVenueID, mChannelID);
				SQLstr = "INSERT INTO SdRateNames (RateNameID,VenueID,IsActive,Name,Description,IsPackage,IsInternet,HasChanged,WebGUIDno,IsMonthRate,ConfOnlyRate,ChannelID,Row_RateNameID) VALUES (" + mRateNameID + "," + mVenueID + "," + SdlDB.SQLBoolean(mIsActive) + "," + SdlDB.setString(mName, false) + "," + SdlDB.setString(mDescription, true) + "," + SdlDB.SQLBoolean(mIsPackage) + "," + SdlDB.SQLBoolean(mIsInternet) + "," + SdlDB.SQLBoolean(mHasChanged) + ",'" + mWebGUID + "'," + SdlDB.SQLBoolean(mIsMonthRate) + "," + SdlDB.SQLBoolean(mConfOnlyRate) + "," + mChannelID + "," + mRow_RateNameID + ")";
			}
			try {
				Dcon.Open();
				cmd = new SqlCommand(SQLstr, Dcon);
				// True only if the statement affected at least one row, so an update that matched
				// nothing returns false.
				retBool = (cmd.ExecuteNonQuery() > 0);
				Dcon.Close();
			} catch (Exception ex) {
				Dcon.Close();
				throw new Exception("Error saving RateNameID" + mRateNameID, ex);
			}
			return retBool;
		}
	}
}
