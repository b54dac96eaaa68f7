/*
 * Maps rows of the SdBilkers table onto an object that also carries name and identity numbers from
 * the joined SdContacts row, a venue name from SdVenues, and up to two photos. Loading first turns
 * a contact row, or a contact and venue pair, into a BilkerID, then one query fills every field
 * and can decode the stored photo bytes into Bitmaps. search builds a WHERE clause from whichever
 * filters are non-blank, then loads each matching ID one by one without images and appends it to a
 * growing array. save inserts or updates depending on whether the ID is below 1, storing photos as
 * JPEG bytes. Each querying method opens its own connection from SdlDB.newConnection and closes it
 * on both paths; read failures are rethrown wrapped, while save reports failure as false.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
namespace LANREVO
{
	//A database is necessary for the storing of information contained within the Criminal Record
	[Serializable]
	public class SdlBilkers
	{
		//Fields
		private int mBilkerID=0;
		/// <summary>
		/// Holds the SdContacts.Row_ContactID this record joins on, exposed as Row_ContactID; save
		/// refuses to run while it is 0 or less, and load sets it to -1 when the column is NULL.
		/// </summary>
		private int mContactID=0;
		private int mVenueID=0;
		private string mCaseNumber="";
		private string mOffence="";
		private string mFirstName = "";
		private string mLastName="";
		private string mIDNumber="";
		private string mPassPortNumber="";
		private string mVenueName="";
		private string mAlias1="";
		private string mAlias2="";
		private string mAlias3 = "";
		private string mAlias4="";
		private string mAlias5="";
		/// <summary>
		/// Defaults to construction time and is changed only by load; save never writes it.
		/// </summary>
		private DateTime mDateCreated= DateTime.Now;
		private string mCategory="";
		/// <summary>
		/// A null photo is stored as DBNull by save.
		/// </summary>
		private Bitmap mPhoto1=null;
		private Bitmap mPhoto2=null;

		//*********************Properties*******************
		#region Properties

		public Bitmap Photo1
		{
			get{return mPhoto1;}
			set{mPhoto1 = value;}
		}
		public Bitmap Photo2
		{
			get{return mPhoto2;}
			set{mPhoto2 = value;}
		}
		public DateTime DateCreated
		{
			get{return mDateCreated;}
		}
		public string Category
		{
			get{return mCategory;}
			set{mCategory = value;}
		}
		public string Alias1
		{
			get{return mAlias1;}
			set{mAlias1= value;}
		}
		public string Alias2
		{
			get{return mAlias2;}
			set{mAlias2= value;}
		}
		public string Alias3
		{
			get{return mAlias3;}
			set{mAlias3= value;}
		}
		public string Alias4
		{
			get{return mAlias4;}
			set{mAlias4= value;}
		}
		public string Alias5
		{
			get{return mAlias5;}
			set{mAlias5= value;}
		}
		public string VenueName
		{
			get{return mVenueName;}
			set{mVenueName= value;}
		}
		public string FirstName
		{
			get{return mFirstName;}
			set{mFirstName = value;}
		}
		public string LastName
		{
			get{return mLastName;}
			set{mLastName = value;}
		}
		public string IDNumber
		{
			get{return mIDNumber;}
			set{mIDNumber = value;}
		}
		public string PassPortNumber
		{
			get{return mPassPortNumber;}
			set{mPassPortNumber = value;}
		}
		public int BilkerID
		{
			get{return mBilkerID;}
			set{mBilkerID = value;}
		}
		public int Row_ContactID
		{
			get{return mContactID;}
			set{mContactID = value;}
		}
		public int VenueID
		{
			get{return mVenueID;}
			set{mVenueID = value;}
		}
		public string CaseNumber
		{
			get{return mCaseNumber;}
			set{mCaseNumber = value;}
		}
		public string Offence
		{
			get{return mOffence;}
			set{mOffence = value;}
		}
		#endregion Properties

		public SdlBilkers()
		{
		}
		/// <summary>
		/// Static, so callers can fetch the photos without building an object. Returns null for an
		/// ID of 0 or less; otherwise a two-slot array whose slots stay null when the column is
		/// NULL or no row matches.
		/// </summary>
		public static Image[] getBilkImages(int pBilkerID)
		{
			Image[] lImages=null;
			Image lphoto = null;
			if(pBilkerID <=0)
				return lImages;
			lImages=new Image[2];
			string lcmdString;
			SqlCommand cmd;
			SqlDataReader dr;
			SqlConnection lcnn=SdlDB.newConnection();
			try
			{
				lcmdString = "SELECT SdBilkers.Photo1,SdBilkers.Photo2 FROM SdBilkers WHERE BilkerID=" + pBilkerID;
				lcnn.Open();
				cmd = new SqlCommand(lcmdString,lcnn);
				dr = cmd.ExecuteReader();				
				// Only the first row is read, so at most one record supplies the photos.
				if (dr.Read())
				{
					byte[] bits;
					MemoryStream ms1;
					if (!dr.IsDBNull(0))
					{
						bits=(byte[])dr.GetValue(0);
						ms1 = new System.IO.MemoryStream(bits);
						// The stream is left undisposed; a Bitmap built from a stream needs that
						// stream for the bitmap's whole life.
						lphoto = new Bitmap(ms1);
						lImages[0] = lphoto;
					}
					else
					{
						lphoto = null;
					}
					if (!dr.IsDBNull(1))
					{
						bits=(byte[])dr.GetValue(1);
						ms1 = new System.IO.MemoryStream(bits);
						lphoto = new Bitmap(ms1);
						lImages[1] = lphoto;
					}
					else
					{
						lphoto = null;
					}
				}
				dr.Close();
				lcnn.Close();
			}
			catch(Exception lex)
			{
				// Closes the connection before wrapping the error with the ID, so a failed read
				// does not leave it open.
				lcnn.Close();
				throw new Exception("SdlBilkers : Error in Bilkers table, could not load Bilker  (" + pBilkerID.ToString() + ")'s images...",lex);
			}
			return lImages;
		}
		/// <summary>
		/// Returns -1 when no row matches or BilkerID is NULL; with several rows for one contact,
		/// only the first is used.
		/// </summary>
		private int getBilkerID(int pRow_ContactID)
		{
			int lid = -1;
			string lcmdString;
			SqlCommand cmd;
			SqlDataReader dr;
			SqlConnection lcnn=SdlDB.newConnection();
			try
			{
				lcmdString = "SELECT BilkerID FROM SdBilkers WHERE ContactID = " + pRow_ContactID;
				lcnn.Open();
				cmd = new SqlCommand(lcmdString,lcnn);
				dr = cmd.ExecuteReader();				
				if (dr.Read())
				{
					lid = dr.IsDBNull(0) ? -1 : dr.GetInt32(0);
				}
				dr.Close();
				lcnn.Close();
			}
			catch(Exception lex)
			{
				lcnn.Close();
				throw new Exception("SdlBilkers : Error in Bilkers table, could not load BilkerID from table...",lex);
			}
			return lid;
		}
		/// <summary>
		/// A contact with no bilker row gives -1 here, which load(int,bool) rejects before
		/// querying, so the call returns false and leaves the fields unchanged.
		/// </summary>
		public bool load(int pRow_ContactID)
		{
			int lBilkerID = getBilkerID(pRow_ContactID);
			return load(lBilkerID,true);
		}
		public bool load(int pContactID,int pVenueID)
		{
			// SdlContact resolves the contact and venue pair to the row ID the SdBilkers.ContactID
			// column holds, then the same path as the single-argument load follows.
			int lRow_ContactID = SdlContact.getRow_ContactID(pContactID,pVenueID);
			int lBilkerID = getBilkerID(lRow_ContactID);
			return load(lBilkerID,true);
		}
		/// <summary>
		/// Returns false for an ID of 0 or less or when no joined row exists; fields are
		/// overwritten only when a row is found.
		/// </summary>
		public bool load(int pBilkerID,bool pLoadImages)
		{
			if(pBilkerID <=0)
				return false;

			bool lfound = false;
			string lcmdString;
			SqlCommand cmd;
			SqlDataReader dr;
			SqlConnection lcnn=SdlDB.newConnection();
			try
			{
				// Columns 0 to 15 are read by fixed position, so the order here must match the
				// reads below; the two photo columns become positions 16 and 17 only when
				// pLoadImages is set.
				lcmdString = "SELECT SdBilkers.ContactID,SdBilkers.VenueID,(Select Name From SdVenues WHERE (VenueID = SdBilkers.VenueID)),SdContacts.FirstName, SdContacts.LastName, SdContacts.IdentityNumber, SdContacts.PassPortNumber,SdBilkers.CaseNumber,SdBilkers.Offence,SdBilkers.Alias1,SdBilkers.Alias2,SdBilkers.Alias3,SdBilkers.Alias4,SdBilkers.Alias5,SdBilkers.DateCreated,SdBilkers.Category";
				if(pLoadImages)
				{
					lcmdString = lcmdString + ",SdBilkers.Photo1,SdBilkers.Photo2";
				}
				// Because of the INNER JOIN, a bilker whose ContactID has no SdContacts row is
				// reported as not found.
				lcmdString = lcmdString + " FROM SdBilkers INNER JOIN SdContacts ON SdBilkers.ContactID = SdContacts.Row_ContactID WHERE BilkerID=" + pBilkerID;
				lcnn.Open();
				cmd = new SqlCommand(lcmdString,lcnn);
				dr = cmd.ExecuteReader();				
				if (dr.Read())
				{
					lfound = true;
					mBilkerID = pBilkerID;
					// NULL IDs become -1, a missing venue name becomes "Unspecified", and a NULL
					// date becomes the current time, so callers never see DBNull.
					mContactID =  dr.IsDBNull(0) ? -1 : dr.GetInt32(0);
					mVenueID =  dr.IsDBNull(1) ? -1 : dr.GetInt32(1);
					mVenueName =  dr.IsDBNull(2) ? "Unspecified" : dr.GetString(2);
					mFirstName =  dr.IsDBNull(3) ? "" : dr.GetString(3);
					mLastName =  dr.IsDBNull(4) ? "" : dr.GetString(4);
					mIDNumber =  dr.IsDBNull(5) ? "" : dr.GetString(5);
					mPassPortNumber =  dr.IsDBNull(6) ? "" : dr.GetString(6);
					mCaseNumber =  dr.IsDBNull(7) ? "" : dr.GetString(7);
					mOffence =  dr.IsDBNull(8) ? "" : dr.GetString(8);
					mAlias1 =  dr.IsDBNull(9) ? "" : dr.GetString(9);
					mAlias2 =  dr.IsDBNull(10) ? "" : dr.GetString(10);
					mAlias3 =  dr.IsDBNull(11) ? "" : dr.GetString(11);
					mAlias4 =  dr.IsDBNull(12) ? "" : dr.GetString(12);
					mAlias5 =  dr.IsDBNull(13) ? "" : dr.GetString(13);
					mDateCreated =  dr.IsDBNull(14) ? DateTime.Now : dr.GetDateTime(14);
					mCategory =  dr.IsDBNull(15) ? "" : dr.GetString(15);
					if(pLoadImages)
					{
						Bitmap photo = null;
						byte[] bits;
						MemoryStream ms1;
						// When a photo column is NULL, the field keeps whatever Bitmap it already
						// held rather than being cleared.
						if (!dr.IsDBNull(16))
						{
							bits=(byte[])dr.GetValue(16);
							ms1 = new System.IO.MemoryStream(bits);
							photo = new Bitmap(ms1);
							mPhoto1 = photo;
						}
						photo = null;
						if (!dr.IsDBNull(17))
						{
							bits=(byte[])dr.GetValue(17);
							ms1 = new System.IO.MemoryStream(bits);
							photo = new Bitmap(ms1);
							mPhoto2 = photo;
						}
					}
				}
				dr.Close();
				lcnn.Close();
			}
			catch(Exception lex)
			{
				lcnn.Close();
				throw new Exception("SdlBilkers : Error in Bilkers table, could not load Bilker  (" + pBilkerID.ToString() + ")'s details...",lex);
			}
			return lfound;
		}
		/// <summary>
		/// All-blank filters leave only the join condition, so every bilker with a matching contact
		/// row is returned, or null when there are none.
		/// </summary>
		public static SdlBilkers[] loadAll()
		{
			return search("","","","","","","","");
		}
        /// <summary>
        /// Identity number takes precedence, then passport number, then case number; only when all
        /// three are blank are name, nationality, offence and category combined. For example, ID
        /// "123" with first name "Ann" filters on IdentityNumber alone. A null argument fails at
        /// Trim inside the try and is rethrown wrapped.
        /// </summary>
        public static SdlBilkers[] search(string pFirstName,string pLastName,string pIDNumber,string pPassportNumber,string pNationality,string pOffenceDescription,string pCategory,string pCaseNumber)
		{
            SdlBilkers lBilk = null;
			SdlBilkers[] lBilks = null;
			string lcmdString;
			SqlCommand cmd;
			SqlDataReader dr;
			SqlConnection lcnn=SdlDB.newConnection();
			try
			{
				lcmdString = "SELECT BilkerID FROM SdBilkers, SdContacts";
				// Records whether WHERE has already been written, so each later condition is
				// joined with AND instead.
				bool lset = false;
				if(pIDNumber.Trim()!="")
				{
					if(lset)
					{
						lcmdString += " AND";
					}
					else
					{
						lcmdString += " WHERE";
					}
					lset = true;
					lcmdString = lcmdString + " SdContacts.IdentityNumber=@IDNumber";
				}
                else if (pPassportNumber.Trim() != "")
                {
                    if (lset)
                    {
                        lcmdString += " AND";
                    }
                    else
                    {
                        lcmdString += " WHERE";
                    }
                    lset = true;
                    lcmdString = lcmdString + " SdContacts.PassPortNumber=@PassportNumber";
                }
                else if (pCaseNumber.Trim() != "")
                {
                    if (lset)
                    {
                        lcmdString += " AND";
                    }
                    else
                    {
                        lcmdString += " WHERE";
                    }
                    lset = true;
                    lcmdString = lcmdString + " CaseNumber=@CaseNumber";
                }
                else
                {
                    if (pFirstName.Trim() != "")
                    {
                        if (lset)
                        {
                            lcmdString += " AND";
                        }
                        else
                        {
                            lcmdString += " WHERE";
                        }
                        lset = true;
                        // Names match as prefixes: "Jo" finds "John" and "Jones"-style entries
                        // starting with those letters.
                        lcmdString = lcmdString + " SdContacts.FirstName LIKE @FirstName + '%'";
                    }
                    if (pLastName.Trim() != "")
                    {
                        if (lset)
                        {
                            lcmdString += " AND";
                        }
                        else
                        {
                            lcmdString += " WHERE";
                        }
                        lset = true;
                        lcmdString = lcmdString + " SdContacts.LastName LIKE @LastName + '%'";
                    }
                    // "<Unspecified>" and "All" act like blank and add no filter; nationality
                    // matches either the Nationality or the AddressCountry column.
                    if (pNationality.Trim() != "" && pNationality.Trim() != "<Unspecified>")
                    {
                        if (lset)
                        {
                            lcmdString += " AND";
                        }
                        else
                        {
                            lcmdString += " WHERE";
                        }
                        lset = true;
                        lcmdString = lcmdString + " (SdContacts.Nationality=@Nationality OR SdContacts.AddressCountry=@Nationality)";
                    }
                    if (pOffenceDescription.Trim() != "")
                    {
                        if (lset)
                        {
                            lcmdString += " AND";
                        }
                        else
                        {
                            lcmdString += " WHERE";
                        }
                        lset = true;
                        // Offence matches anywhere in the text, not only at the start.
                        lcmdString = lcmdString + " Offence LIKE '%' + @OffenceDescription + '%'";
                    }
                    if (pCategory.Trim() != "" && pCategory.Trim() != "All")
                    {
                        if (lset)
                        {
                            lcmdString += " AND";
                        }
                        else
                        {
                            lcmdString += " WHERE";
                        }
                        lset = true;
                        lcmdString = lcmdString + " Category=@Category";
                    }
                }
				// The join condition is always appended last; without it the comma-separated FROM
				// would pair every bilker with every contact.
				if(lset)
				{
					lcmdString += " AND";
				}
				else
				{
					lcmdString += " WHERE";
				}
				lcmdString += " SdBilkers.ContactID=SdContacts.Row_ContactID";
				lcnn.Open();
				cmd = new SqlCommand(lcmdString,lcnn);
				// All eight values are supplied whatever clauses were built, so every placeholder
				// the string may contain has a value.
				cmd.Parameters.AddWithValue("@IDNumber", pIDNumber);
				cmd.Parameters.AddWithValue("@PassportNumber", pPassportNumber);
				cmd.Parameters.AddWithValue("@CaseNumber", pCaseNumber);
				cmd.Parameters.AddWithValue("@FirstName", pFirstName);
				cmd.Parameters.AddWithValue("@LastName", pLastName);
				cmd.Parameters.AddWithValue("@Nationality", pNationality);
				cmd.Parameters.AddWithValue("@OffenceDescription", pOffenceDescription);
				cmd.Parameters.AddWithValue("@Category", pCategory);
				dr = cmd.ExecuteReader();
				// Each ID triggers its own load with a separate connection while this reader is
				// still open; if nothing matches, lBilks stays null rather than becoming an empty
				// array.
				while (dr.Read())
				{
                    lBilk = new SdlBilkers();
					// Images are skipped for speed, and rows that load reports as not found are
					// left out of the result.
					if(lBilk.load(SdlDB.SQLGetId(dr, 0),false))
					{
                        addBilkerToBilkerArray(lBilk, ref lBilks);
					}
				}
				dr.Close();
				lcnn.Close();
			}
			catch(Exception lex)
			{
				lcnn.Close();
				throw new Exception("SdlBilkers : Error in Bilkers table, could not load Bilker details...",lex);
			}
			return lBilks;
		}
        /// <summary>
        /// Grows the array by copying into a new one a single element longer, so adding to a
        /// 3-element array builds a 4-element array with pBilk at index 3. A null array becomes a
        /// one-element array, and the final assignment is skipped in that case.
        /// </summary>
        private static void addBilkerToBilkerArray(SdlBilkers pBilk, ref SdlBilkers[] pBilks)
        {
            SdlBilkers[] lBilks = null;
            if (pBilks == null)
            {
                pBilks = new SdlBilkers[1];
                pBilks[0] = pBilk;
            }
            else
            {
                lBilks = new SdlBilkers[pBilks.Length + 1];
                for (int i = 0; i < pBilks.Length; i++)
                {
                    lBilks[i] = pBilks[i];
                }
                lBilks[pBilks.Length] = pBilk;
            }
            if (lBilks != null)
                pBilks = lBilks;
        }
		/// <summary>
		/// Returns false without touching the database unless both venue and contact IDs are
		/// positive. An update rewrites every column, including the photos, so a null photo clears
		/// the stored one.
		/// </summary>
		public bool save()					 
	    {
			if(mVenueID <=0)
				return false;
			if(mContactID <=0)
				return false;
			SqlConnection cnn = null;
			bool lInsert = false;
			try
			{
                cnn = SdlDB.newConnection();
				int lresult=0;
				string lcmdString="";
				if(mBilkerID < 1)
				{
					// The new ID is taken before the insert and written explicitly as @BilkerID.
					mBilkerID = SdlDB.getNextValue(cnn,"BilkerID","SdBilkers");
					lInsert = true;
					lcmdString="Insert Into SdBilkers (ContactID,VenueID,CaseNumber,Offence,Alias1,Alias2,Alias3,Alias4,Alias5,Category,Photo1,Photo2,BilkerID) Values (@ContactID,@VenueID,@CaseNumber,@Offence,@Alias1,@Alias2,@Alias3,@Alias4,@Alias5,@Category,@Photo1,@Photo2,@BilkerID)";
				}
				else
				{
					lcmdString="Update SdBilkers Set ContactID=@ContactID,VenueID=@VenueID,CaseNumber=@CaseNumber,Offence=@Offence,Alias1=@Alias1,Alias2=@Alias2,Alias3=@Alias3,Alias4=@Alias4,Alias5=@Alias5,Category=@Category,Photo1=@Photo1,Photo2=@Photo2 Where BilkerID=@BilkerID";
				}
				SqlCommand cmd=new SqlCommand(lcmdString,cnn);
				cnn.Open();
				// ID and string values pass through SdlDB helpers before binding.
				cmd.Parameters.Add("@ContactID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mContactID);
				cmd.Parameters.Add("@VenueID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mVenueID);
				cmd.Parameters.Add("@CaseNumber", SqlDbType.VarChar).Value = SdlDB.setStringPar(mCaseNumber,true);
				cmd.Parameters.Add("@Offence", SqlDbType.VarChar).Value = SdlDB.setStringPar(mOffence,true);
				cmd.Parameters.Add("@Alias1", SqlDbType.VarChar).Value = SdlDB.setStringPar(mAlias1,true);
				cmd.Parameters.Add("@Alias2", SqlDbType.VarChar).Value = SdlDB.setStringPar(mAlias2,true);
				cmd.Parameters.Add("@Alias3", SqlDbType.VarChar).Value = SdlDB.setStringPar(mAlias3,true);
				cmd.Parameters.Add("@Alias4", SqlDbType.VarChar).Value = SdlDB.setStringPar(mAlias4,true);
				cmd.Parameters.Add("@Alias5", SqlDbType.VarChar).Value = SdlDB.setStringPar(mAlias5,true);
				cmd.Parameters.Add("@Category", SqlDbType.VarChar).Value = SdlDB.setStringPar(mCategory,true);
				if(Photo1 != null)
				{
					MemoryStream ms = new MemoryStream();
					// Photos are re-encoded as JPEG whatever format they were loaded in, and the
					// bytes come from ToArray.
					Photo1.Save(ms,ImageFormat.Jpeg);
					Byte[] bits = new byte[(int)ms.Length];
					bits = ms.ToArray();
					cmd.Parameters.Add("@Photo1", SqlDbType.VarBinary).Value = bits;
				}
				else
				{
					cmd.Parameters.Add("@Photo1", SqlDbType.VarBinary).Value = System.DBNull.Value;
				}
				if(Photo2 != null)
				{
					MemoryStream ms = new MemoryStream();
					Photo2.Save(ms,ImageFormat.Jpeg);
					Byte[] bits = new byte[(int)ms.Length];
					bits = ms.ToArray();
					cmd.Parameters.Add("@Photo2", SqlDbType.VarBinary).Value = bits;
				}
				else
				{
					cmd.Parameters.Add("@Photo2", SqlDbType.VarBinary).Value = System.DBNull.Value;
				}
				cmd.Parameters.Add("@BilkerID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mBilkerID);
				// Any run that does not throw counts as success, even if the update matched no
				// row.
				lresult = cmd.ExecuteNonQuery();
                cnn.Close();
				return true;
			}
			catch(Exception)
			{
				// A failed insert resets the ID to 0, so the next save tries an insert again
				// instead of updating a row that was never written.
				if(lInsert)
					mBilkerID = 0;
				cnn.Close();
				// Exception details are discarded, and callers only see false.
				return false;
			}
		}
	}
}
