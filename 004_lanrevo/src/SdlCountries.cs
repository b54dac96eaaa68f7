/*
 * Country, division and city lists read from SlCountries, SdlProvinces and SdlCities.
 * LoadCountries reads every country. Each SdlCountry built with HasDivs true immediately runs two
 * more queries to fill its divisions and cities, so N such countries cost 1 + 2N queries.
 * CountryGet searches the static mCountries array, which starts null and is not assigned by
 * LoadCountries here. Each query opens and closes its own connection and wraps any failure in a
 * new exception.
 */
using System;
using System.Windows.Forms;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Collections.Generic;

namespace LANREVO
{
	[Serializable()]
	public class SdlCountry
	{
		private int			mID;
		private string		mName;
		private int			mCode;
		private string		mProv;
		private bool		mHasDivs;
		private SdlDivisions	mDivisions;
		private	SdlCities		mCities;
		
		public override string ToString() { return (mName); }
		public int ID { get { return(mID); } set { mID = value; }}
		public string Name { get { return (mName); } set{ mName = value; } }
		public bool HasDivisions { get { return (mHasDivs); } set { mHasDivs = value; } }
		public SdlDivisions divisions { get { return (mDivisions); } }
		public SdlCities cities { get { return (mCities); } }
		public string ProvStateStr { get { return(mProv); } set { mProv = value; }}
		public int Code { get { return(mCode); } set { mCode = value; }}
		public SdlCountry(int ID, string Name, int Code, string Prov, Boolean HasDivs){
			mID = ID;
			mName = Name;
			mCode = Code;
			mProv = Prov;
			mHasDivs = HasDivs;
			// Countries without divisions leave both divisions and cities null, so callers must
			// test HasDivisions first. Building a country with divisions queries the database and
			// can throw.
			if (mHasDivs) {
				mDivisions = new SdlDivisions(this);
				mCities = new SdlCities(this);
			}
		}
		
	}
	
	[Serializable()]
	public class SdlCountries
	{
		/// <summary>
		/// Static, so the array is shared by every instance. The Countries property returns that
		/// same array from any instance.
		/// </summary>
		public static SdlCountry[] mCountries = null;
		public SdlCountry[] Countries { get { return(mCountries); } }
		
		/// <summary>
		/// Linear search by ID. When nothing matches, the first country is returned instead of
		/// null, so CountryGet(-1) gives mCountries[0]. A null or empty array throws.
		/// </summary>
		public static SdlCountry CountryGet(int cID)
		{
			SdlCountry ret = mCountries[0];
			foreach (SdlCountry Ctry in mCountries)
			{
				if (Ctry.ID == cID) { ret = Ctry; break; }
			}
			return (ret);
		}
		/// <summary>
		/// Same fallback to the first entry, and the name must match exactly, including case.
		/// </summary>
		public static SdlCountry CountryGet(string cName)
		{
			SdlCountry ret = mCountries[0];
			foreach (SdlCountry Ctry in mCountries)
			{
				if (Ctry.Name == cName) { ret = Ctry; break; }
			}
			return (ret);
		}
		
		public static SdlCountry[] LoadCountries()
		{
			int cID;
			string cName;
			int cCode;
			string cProv;
			string SQLstr;
			bool cHasDivs;
			SqlCommand cmd;
			SqlDataReader dtr;
			SqlConnection Dcon = SdlDB.newConnection();
			List<SdlCountry> Ctrys = new List<SdlCountry>();
			try {
				SQLstr = "SELECT CountryID,Name,CountryCode,HasDivisions,ProvinceDisplayName FROM SlCountries ORDER BY Name";
				cmd = new SqlCommand(SQLstr, Dcon);
				Dcon.Open();
				dtr = cmd.ExecuteReader();
				while (dtr.Read()) {
					cID = SdlDB.SQLGetId(dtr, 0);
					// The name and HasDivisions are read without a NULL check, so a NULL in either
					// throws and surfaces as the wrapped read error.
					cName = dtr.GetString(1);
					// CountryCode is read as a 16-bit value and widened to int. NULL becomes 0.
					int cc = (!dtr.IsDBNull(2)) ? (dtr.GetInt16(2)) : 0;
					cCode = cc;
					cHasDivs = dtr.GetBoolean(3);
					// ProvinceDisplayName is kept only for countries with divisions. Otherwise
					// ProvStateStr is null even if the column has text.
					if(dtr.IsDBNull(4) || cHasDivs == false)
						cProv = null;
					else
						cProv = dtr.GetString(4);
					Ctrys.Add(new SdlCountry(cID,cName,cCode,cProv,cHasDivs));
				}
				dtr.Close();
				Dcon.Close();
			} catch (Exception ex) {
				Dcon.Close();
				throw new Exception("Error in Countries read",ex);
			}
			return(Ctrys.ToArray());
		}
	}
	[Serializable()]
	public class SdlDivision
	{
		private int mID;
		private int mCountryID;
		private string mName;
		
		public override string ToString() { return (mName); }
		public int ID { get { return (mID); } set { mID = value; } }
		public string Name { get { return (mName); } set { mName = value; } }
		public int CountryID { get { return (mCountryID); } set { mCountryID = value; } }
		public SdlDivision() { }
	}
	
	[Serializable()]
	public class SdlDivisions : System.Collections.CollectionBase
	{
		private SdlCountry mCountry;
		
		public int Add(SdlDivision value){ return( List.Add(value) ); }
		public SdlCountry country { get { return (mCountry); } }
		public SdlDivision this[int index] {
			get { return (SdlDivision)this.List[index]; }
			set { this.List[index] = value; }
		}
		
		/// <summary>
		/// Returns with an empty list when the country has no divisions. SdlCountry only creates
		/// this list when HasDivs is true anyway.
		/// </summary>
		public SdlDivisions(SdlCountry cntry) {
			string SQLstr;
			SqlCommand cmd;
			SqlDataReader dtr;
			SqlConnection Dcon = SdlDB.newConnection();
			mCountry = cntry;
			if (!mCountry.HasDivisions) return;
			try {
				SQLstr = "SELECT ProvinceID,Name,CountryID FROM SdlProvinces WHERE CountryID=" + mCountry.ID + " ORDER BY Name";
				cmd = new SqlCommand(SQLstr,Dcon);
				Dcon.Open();
				dtr = cmd.ExecuteReader();
				while(dtr.Read()) {
					SdlDivision it = new SdlDivision();
					it.ID = SdlDB.SQLGetId(dtr,0);
					// NULL division names become an empty string, so ToString never returns null
					// for loaded rows.
					if (dtr.IsDBNull(1)) it.Name = ""; else it.Name = dtr.GetString(1);
					it.CountryID = SdlDB.SQLGetId(dtr,2);
					Add(it);
				}
				dtr.Close();
				// cmd.Connection is the same Dcon opened above.
				cmd.Connection.Close();
			} catch (Exception ex) {
				Dcon.Close();
				throw new Exception("Error loading divisions for Country " + mCountry.Name, ex);
			}
		}
	}
	
	[Serializable()]
	public class SdlCity
	{
		/// <summary>
		/// These public fields are the same storage the properties below read and write.
		/// </summary>
		public int mID;
		public int mProvinceID;
		public int mCountryID;
		public string mName;
		
		public override string ToString() { return (mName); }
		public int ID { get { return (mID); } set { mID = value; } }
		public string Name { get { return (mName); } set { mName = value; } }
		public int ProvinceID { get { return (mProvinceID); } set { mProvinceID = value; } }
		public int CountryID { get { return (mCountryID); } set { mCountryID = value; } }
		public SdlCity() { }
	}
	
	[Serializable()]
	public class SdlCities : System.Collections.CollectionBase
	{
		public int Add(SdlCity value){ return( List.Add(value) ); }
		/// <summary>
		/// Always returns true when it returns at all; any read failure throws instead.
		/// </summary>
		private bool load(string SQLstr) {
			SqlCommand cmd;
			SqlDataReader dtr;
			SqlConnection Dcon = SdlDB.newConnection();
			try {
				cmd = new SqlCommand(SQLstr,Dcon);
				Dcon.Open();
				dtr = cmd.ExecuteReader();
				while(dtr.Read()){
					SdlCity it = new SdlCity();
					// CityID has no NULL check and throws on NULL. NULL country or province IDs
					// become 0.
					it.ID = dtr.GetInt32(0);
					if (dtr.IsDBNull(1)) it.Name = ""; else it.Name = dtr.GetString(1);
					if (dtr.IsDBNull(2)) it.CountryID = 0; else it.CountryID = dtr.GetInt32(2);
					if (dtr.IsDBNull(3)) it.ProvinceID = 0; else it.ProvinceID = dtr.GetInt32(3);
					Add(it);
				}
				dtr.Close();
				cmd.Connection.Close();
			} catch (Exception ex) {
				Dcon.Close();
				throw new Exception("Error reading cities", ex);
			}
			return(true);
		}

		public SdlCities(SdlCountry cntry) {
			string SQLstr = "SELECT CityID,Name,CountryID,ProvinceID FROM SdlCities WHERE CountryID=" + cntry.ID + " ORDER BY Name";
			load(SQLstr);
		}
		/// <summary>
		/// Lists the cities of one division by filtering on both its CountryID and its ID as
		/// ProvinceID.
		/// </summary>
		public SdlCities(SdlDivision prov) {
			string SQLstr = "SELECT CityID,Name,CountryID,ProvinceID FROM SdlCities WHERE CountryID=" + prov.CountryID + " AND ProvinceID=" + prov.ID + " ORDER BY Name";
			load(SQLstr);
		}
	}
}
