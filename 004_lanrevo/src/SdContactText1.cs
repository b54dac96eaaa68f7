/*
 * Keeps one row of the SdContactText1s table (ID, channel, name, venue) in memory and moves it to
 * and from SQL Server through the SdlDB helper. An ID of -1 marks an object that is not yet
 * stored: the constructor sets it, Save picks INSERT over UPDATE on it, and Save puts it back when
 * an insert fails. load fills an existing instance by ID. LoadAll builds an array sized by a count
 * query for one channel, and optionally one venue. Delete removes a row by ID.
 */
using System;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using System.Data;
using System.Data.SqlClient;


namespace LANREVO
{
	[System.Serializable]
	public class SdContactText1
	{
		/// <summary>
		/// Primary key. It stays -1 until a row is loaded or inserted, and Save treats exactly -1
		/// as new.
		/// </summary>
		private int mContactText1ID;
		private int mChannelID;
		private string mName;
	    private int mVenueID;

        public int VenueID
        {
            get { return mVenueID; }
            set { mVenueID = value; }
        }
		public int ContactText1ID
		{
			get	{ return mContactText1ID; }
			set	{ mContactText1ID = value; }
		}
		public int ChannelID
		{
			get	{ return mChannelID; }
			set	{ mChannelID = value; }
		}
		public string Name
		{
			get	{ return mName; }
			set	{ mName = value; }
		}
		
		/// <summary>
		/// Every field starts at -1 or empty, so a fresh object is inserted as a new row by Save
		/// unless an ID is assigned first.
		/// </summary>
		public SdContactText1()
		{
			mContactText1ID = -1;
			mChannelID = -1;
			mName = "";
            mVenueID = -1;
		}

		/// <summary>
		/// Returns false without touching the database for IDs of zero or below, and also when no
		/// row matches; in that case the fields keep their earlier values. True means all four
		/// fields were replaced from the row.
		/// </summary>
		public bool load(int contactText1ID)
		{
			if (contactText1ID <=0)
				return false;
	
			bool blnretval=false;
			string strsql;
			SqlCommand clscmd;
			SqlDataReader clsReader;
			SqlConnection _conn = SdlDB.newConnection();

			
			// A failure in opening, querying or reading closes the connection and is rethrown
			// wrapped, so callers get an exception rather than false.
			try
			{	
				strsql = "SELECT ContactText1ID,ChannelID,Name,VenueID FROM SdContactText1s " +
						  "WHERE ContactText1ID= " + contactText1ID.ToString();
				_conn.Open();
				clscmd = new SqlCommand(strsql, _conn);
				clsReader = clscmd.ExecuteReader();
				if (clsReader.Read())
				{				
					mContactText1ID = SdlDB.SQLGetId(clsReader, 0);
					mChannelID = SdlDB.SQLGetId(clsReader, 1);
					// A NULL name becomes an empty string, so Name is not null after a successful
					// load.
					mName = clsReader.IsDBNull(2)?"":clsReader.GetString(2);
                    mVenueID = SdlDB.SQLGetId(clsReader,3);
                    blnretval = true;
				}
				
				clsReader.Close();
				_conn.Close();
			}
			catch (Exception ex) 
			{
				_conn.Close();
				throw new Exception("Could not load Contact Text1s", ex);
			}	
			return blnretval;
		}

        // Save SdContactText1 to DB
        public bool Save()
		{
            string strsql;
            SqlCommand clscmd;
            // Captured before the ID is assigned so the catch block knows whether to undo the new
            // ID.
            bool lIsNew = (mContactText1ID == -1);

            // Only exactly -1 counts as new; an ID of 0 or another negative value takes the UPDATE
            // path.
            if (mContactText1ID == -1)
            {
                // The key comes from SdlDB before the INSERT text is built. For example, if
                // getNextValue returns 12, the row is inserted with ContactText1ID 12 and the
                // object keeps 12.
                mContactText1ID = SdlDB.getNextValue(SdlDB.Connection,"ContactText1ID", "SdContactText1s");
                strsql = "INSERT INTO SdContactText1s " +
                "   (ContactText1ID,ChannelID,Name,VenueID) " +
                        "VALUES (" + SdlDB.SQLSetIdStr(mContactText1ID) +
                        "," + SdlDB.SQLSetIdStr(mChannelID) +
                        ",@Name," + SdlDB.SQLSetIdStr(mVenueID) + ")";
            }
            else
            {
			    strsql = "UPDATE SdContactText1s SET " +
				" ChannelID =" + SdlDB.SQLSetIdStr(mChannelID) +
				",Name =@Name" +
                ",VenueID =" + SdlDB.SQLSetIdStr(mVenueID) +
				" WHERE ContactText1ID =" + mContactText1ID.ToString();
            }			
			try
			{
                SdlDB.Connection.Open();
                clscmd = new SqlCommand(strsql, SdlDB.Connection);
                // Name is sent as a parameter while the IDs are written into the SQL text; a null
                // name is stored as an empty string.
                clscmd.Parameters.Add("@Name", SqlDbType.VarChar).Value = mName ?? "";
				clscmd.ExecuteNonQuery();
                SdlDB.Connection.Close();
			}
            catch (Exception err)
            {
                SdlDB.Connection.Close();
                Exception lEx = new Exception("Could not save Contact Text1 " + mContactText1ID.ToString(), err);
                // Restoring -1 lets a later Save try an INSERT again instead of updating a row
                // that was never written.
                if (lIsNew) mContactText1ID = -1;
                throw lEx;
            }
			// Returns true whenever no exception was thrown, including an UPDATE that matched no
			// row.
			return true;
		}
		
		/// <summary>
		/// Returns true once the DELETE has run, even if no row had that ID. Any exception is
		/// swallowed and reported as false.
		/// </summary>
		public static bool Delete(int contactText1ID)
		{
			try
			{
				SqlConnection _conn = SdlDB.newConnection();
				SqlCommand 	  _comm;
				string  strsql =  "DELETE FROM SdContactText1s WHERE ContactText1ID = " + contactText1ID;
				
				_comm = new SqlCommand(strsql, _conn);  
				_comm.CommandType = CommandType.Text;
				_conn.Open();
				_comm.ExecuteNonQuery();
				_conn.Close();
				
				return true;
			}
			catch 
			{				
				return false;
			}
		}
		
		/// <summary>
		/// Passing -1 as the venue makes the two-argument overload filter by channel alone.
		/// </summary>
		public static SdContactText1[] LoadAll(int pChannelID)
		{
			return LoadAll(pChannelID, -1);
		}

        /// <summary>
        /// Returns null, not an empty array, when the channel is zero or below or when no rows
        /// match. A venue of zero or below drops the venue filter.
        /// </summary>
        public static SdContactText1[] LoadAll(int pChannelID, int pVenueID)
        {
            int i = 0;
            int lngRows = 0;
            string strsql;

            SqlCommand clscmd;
            SqlDataReader clsReader;

            SdContactText1[] _retArray = null;

            lngRows = 0;

            try
            {
                // Rows are counted first so the array can be sized. A positive venue without a
                // positive channel still returns null.
                if (pVenueID > 0 && pChannelID > 0)
                    lngRows = SdlDB.countRows("SdContactText1s", "WHERE VenueID=" + pVenueID + " AND ChannelID=" + pChannelID, SdlDB.newConnection());
                else if (pChannelID > 0)
                    lngRows = SdlDB.countRows("SdContactText1s", "WHERE ChannelID=" + pChannelID, SdlDB.newConnection());
                else
                    return null;

                if (lngRows > 0)
                {
                    _retArray = new SdContactText1[lngRows];
                    strsql = "SELECT ContactText1ID,ChannelID,Name,VenueID FROM SdContactText1s WHERE";
                    // The channel is already known to be positive here, so this filter matches the
                    // one used for the count.
                    if (pVenueID > 0)
                        strsql = strsql + " VenueID=" + pVenueID.ToString() + " AND ChannelID=" + pChannelID.ToString();
                    else if (pChannelID > 0)
                        strsql = strsql + " ChannelID=" + pChannelID.ToString();

                    strsql = strsql + " ORDER BY Name";

                    clscmd = new SqlCommand(strsql, SdlDB.Connection);
                    SdlDB.Connection.Open();
                    clsReader = clscmd.ExecuteReader();
                    i = 0;
                    while (clsReader.Read())
                    {
                        // Stops if more rows arrive than were counted. If fewer arrive, the tail
                        // stays null: a count of 3 followed by 2 rows yields [row, row, null].
                        if (i >= lngRows)
                        {
                            break;
                        }
                        _retArray[i] = new SdContactText1();
                        _retArray[i].ContactText1ID = SdlDB.SQLGetId(clsReader, 0);
                        _retArray[i].ChannelID = SdlDB.SQLGetId(clsReader, 1);
                        _retArray[i].Name = clsReader.IsDBNull(2) ? "" : clsReader.GetString(2);
                        _retArray[i].VenueID = SdlDB.SQLGetId(clsReader, 3);
                        i = i + 1;
                    }

                    clsReader.Close();
                    SdlDB.Connection.Close();
                }
            }
            catch (Exception ex)
            {
                SdlDB.Connection.Close();
                throw new Exception("Could not load Contact Text1s", ex);
            }
            return _retArray;
        }
		
	}

}
