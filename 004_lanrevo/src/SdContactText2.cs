/*
 * Maps rows of the SdContactText2s table (ID, channel, name, venue) to objects and back, using
 * SdlDB for connections, key generation and ID conversion. An ID of -1 means not yet stored. It is
 * set by the constructor, chosen by Save as the signal to INSERT, and restored by Save after a
 * failed insert. load reads one row into an existing instance. LoadAll counts the matching rows,
 * then reads them ordered by name into an array of that size. Delete removes one row by ID.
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
	public class SdContactText2
	{
		/// <summary>
		/// Row key. It is -1 until load or an INSERT from Save sets it.
		/// </summary>
		private int mContactText2ID;
		private int mChannelID;
		private string mName;
		private int mVenueID;

        public int VenueID
        {
            get { return mVenueID; }
            set { mVenueID = value; }
        }
		public int ContactText2ID
		{
			get	{ return mContactText2ID; }
			set	{ mContactText2ID = value; }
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
		/// All IDs default to -1 and the name to empty, which makes a new instance an INSERT
		/// candidate for Save.
		/// </summary>
		public SdContactText2()
		{
			mContactText2ID = -1;
			mChannelID = -1;
			mName = "";
            mVenueID = -1;
		}

		/// <summary>
		/// IDs of zero or below give false with no query. A missing row also gives false and leaves
		/// the current field values untouched. Only a found row sets all four fields and returns
		/// true.
		/// </summary>
		public bool load(int contactText2ID)
		{
			if (contactText2ID <=0)
				return false;
	
			bool blnretval=false;
			string strsql;
			SqlCommand clscmd;
			SqlDataReader clsReader;
			SqlConnection _conn = SdlDB.newConnection();

			
			// Errors close the connection and surface as a wrapped exception, not as a false
			// result.
			try
			{	
				strsql = "SELECT ContactText2ID,ChannelID,Name,VenueID FROM SdContactText2s " +
						  "WHERE ContactText2ID= " + contactText2ID.ToString();
				_conn.Open();
				clscmd = new SqlCommand(strsql, _conn);
				clsReader = clscmd.ExecuteReader();
				if (clsReader.Read())
				{				
					mContactText2ID = SdlDB.SQLGetId(clsReader, 0);
					mChannelID = SdlDB.SQLGetId(clsReader, 1);
					// A database NULL name is read as an empty string.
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
				throw new Exception("Could not load Contact Text2s", ex);
			}	
			return blnretval;
		}

        // Save SdContactText2 to DB
        public bool Save()
        {
            string strsql;
            SqlCommand clscmd;
            // Recorded before a new key is fetched so the catch block can tell whether to roll the
            // key back.
            bool lIsNew = (mContactText2ID == -1);

            // The INSERT path is taken only for -1. Zero or other negative IDs fall through to
            // UPDATE.
            if (mContactText2ID == -1)
            {
                // The new key is fetched before the statement is built. For example, a returned
                // value of 7 is inserted as ContactText2ID 7 and kept on the object.
                mContactText2ID = SdlDB.getNextValue(SdlDB.Connection, "ContactText2ID", "SdContactText2s");
                strsql = "INSERT INTO SdContactText2s " +
                "   (ContactText2ID,ChannelID,Name,VenueID) " +
                        "VALUES (" + SdlDB.SQLSetIdStr(mContactText2ID) +
                        "," + SdlDB.SQLSetIdStr(mChannelID) +
                        ",@Name," + SdlDB.SQLSetIdStr(mVenueID) + ")";
            }
            else
            {
			    strsql = "UPDATE SdContactText2s SET " +
				" ChannelID =" + SdlDB.SQLSetIdStr(mChannelID) +
				",Name =@Name" +
                ",VenueID =" + SdlDB.SQLSetIdStr(mVenueID) +
				" WHERE ContactText2ID =" + mContactText2ID.ToString();
            }		
			
			try
			{
                SdlDB.Connection.Open();
                clscmd = new SqlCommand(strsql, SdlDB.Connection);
                // Only Name is parameterised; a null Name is written as an empty string.
                clscmd.Parameters.Add("@Name", SqlDbType.VarChar).Value = mName ?? "";
				clscmd.ExecuteNonQuery();
                SdlDB.Connection.Close();
			}
            catch (Exception err)
            {
                SdlDB.Connection.Close();
                Exception lEx = new Exception("Could not save Contact Text2 " + mContactText2ID.ToString(), err);
                // Resetting to -1 after a failed insert makes the next Save attempt an INSERT
                // again.
                if (lIsNew) mContactText2ID = -1;
                throw lEx;
            }
			// True is returned for any run without an exception, even an UPDATE that affected no
			// row.
			return true;
		}
		
		/// <summary>
		/// True means the statement executed, not that a row existed. Every exception is caught and
		/// turned into false.
		/// </summary>
		public static bool Delete(int contactText2ID)
		{
			try
			{
				SqlConnection _conn = SdlDB.newConnection();
				SqlCommand 	  _comm;
				string  strsql =  "DELETE FROM SdContactText2s WHERE ContactText2ID = " + contactText2ID;
				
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
		/// Delegates with venue -1, so only the channel filter applies.
		/// </summary>
		public static SdContactText2[] LoadAll(int pChannelID)
		{
			return LoadAll(pChannelID, -1);
		}

        /// <summary>
        /// A channel of zero or below, or a count of zero, makes this return null rather than an
        /// empty array. Venue filtering applies only when the venue is positive.
        /// </summary>
        public static SdContactText2[] LoadAll(int pChannelID, int pVenueID)
        {
            int i = 0;
            int lngRows = 0;
            string strsql;

            SqlCommand clscmd;
            SqlDataReader clsReader;

            SdContactText2[] _retArray = null;

            lngRows = 0;

            try
            {
                // The count decides the array length before any row is read. A positive venue
                // alone, without a positive channel, returns null.
                if (pVenueID > 0 && pChannelID > 0)
                    lngRows = SdlDB.countRows("SdContactText2s", "WHERE VenueID=" + pVenueID + " AND ChannelID=" + pChannelID, SdlDB.newConnection());
                else if (pChannelID > 0)
                    lngRows = SdlDB.countRows("SdContactText2s", "WHERE ChannelID=" + pChannelID, SdlDB.newConnection());
                else
                    return null;

                if (lngRows > 0)
                {
                    _retArray = new SdContactText2[lngRows];
                    strsql = "SELECT ContactText2ID,ChannelID,Name,VenueID FROM SdContactText2s WHERE";
                    // By this point the channel is positive, so this WHERE clause lines up with
                    // the one used for counting.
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
                        // Rows beyond the earlier count are ignored. If the table shrank in
                        // between, unused slots stay null: a count of 4 followed by 3 rows leaves
                        // the last entry null.
                        if (i >= lngRows)
                        {
                            break;
                        }
                        _retArray[i] = new SdContactText2();
                        _retArray[i].ContactText2ID = SdlDB.SQLGetId(clsReader, 0);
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
                throw new Exception("Could not load Contact Text2s", ex);
            }
            return _retArray;
        }

	}

}
