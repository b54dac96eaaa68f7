/*
 * Holds one row of the SdProductTypes table and moves it to and from SQL Server through the SdlDB
 * helpers. Load fills an instance from one row, plus a count of the SdProducts rows that point at
 * it. Save writes the fields back, inserting when the ID is not yet positive and updating
 * otherwise. The static methods delete rows, or load every row for a venue or channel into an
 * array. Each database method makes its own connection, closes it on both success and failure, and
 * rethrows errors as a new Exception with the original as the inner exception.
 */
using System;
using System.Data;
using System.Data.SqlClient;



namespace LANREVO{


	/// <summary>
	/// SdlProductType - Represents one SdlProductType and how it can be manipulated/Accessed in SmartPOS
	/// </summary>
	[Serializable()]
	public class SdlProductType
	{
		#region Members .................................................

		// Public Members
		// Java style bean functions

			// (ProductTypeID)
				private int mProductTypeID = -1;
				/// <summary>
				/// Save treats a value of zero or less as an unsaved row and assigns a new ID on
				/// insert, so the default -1 marks a new object.
				/// </summary>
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

			// (MaxQuantity)
				private int mMaxQuantity = 1;
				public int MaxQuantity 
				{
					get 
						{
							return mMaxQuantity;
						}
					set 
						{
							mMaxQuantity = value;
						}
				}

			// (Type)
				private string mType = "";
				public string Type 
				{
					get 
						{
							return mType;
						}
					set 
						{
							mType = value;
						}
				}

			// (Description)
				private string mDescription = "";
				public string Description 
				{
					get 
						{
							return mDescription;
						}
					set 
						{
							mDescription = value;
						}
				}
				
			// (Price)
				private decimal mPrice = 0;
				public decimal Price 
				{
					get 
						{
							return mPrice;
						}
					set 
						{
							mPrice = value;
						}
				}

			// (Taxed)
				private bool mTaxed = true;
				public bool Taxed 
				{
					get 
						{
							return mTaxed;
						}
					set 
						{
							mTaxed = value;
						}
				}

			// (ChannelID)
				private int mChannelID = -1;
				public int ChannelID 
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

			// (VenueID)
				private int mVenueID = -1;
				public int VenueID 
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

			// (Levy1Applied)
				private bool mLevy1Applied = false;
				public bool Levy1Applied 
				{
					get 
					{
						return mLevy1Applied;
					}
					set 
					{
						mLevy1Applied = value;
					}
				}

			// (Levy2Applied)
				private bool mLevy2Applied = false;
				public bool Levy2Applied 
				{
					get 
					{
						return mLevy2Applied;
					}
					set 
					{
						mLevy2Applied = value;
					}
				}
			// (ProductsAllocated)
				private int mProductsAllocated = 0;
				/// <summary>
				/// Filled only by Load and LoadAll from a count of SdProducts rows with this
				/// ProductTypeID; Save never writes it, so setting it changes nothing in the
				/// database.
				/// </summary>
				public int ProductsAllocated 
				{
					get 
					{
						return mProductsAllocated;
					}
					set 
					{
						mProductsAllocated = value;
					}
				}
		#endregion
		#region Construction .............................................
		//
		// Constructor
		//

			public SdlProductType()
			{
				// Routes construction through initNew so that the defaults for a new object are
				// kept in one place, which Load also reuses.
				initNew();
			}


			//
			// Initialise for New Objects
			//
			private void initNew()
			{
				// Init member vars
				mProductTypeID = -1;
				// These values match the field initialisers, so calling initNew again on a used
				// object puts it back into the same state as a new one.
				mMaxQuantity = 1;
				mType = "";
				mDescription = "";
				mPrice = 0;
				mTaxed = true;
				mChannelID = -1;
				mVenueID = -1;
				mLevy1Applied = false;
				mLevy2Applied = false;
				mProductsAllocated = 0;
			}

		#endregion
		#region Method Functions .........................................



			//
			// toString - return a useful string
			//
			override public string ToString()
			{
				// Joins the two text fields with a dash; for example, Type "Adult" and Description
				// "Weekend" give "Adult - Weekend".
				return mType+" - "+mDescription;
			}

			//
			// Load - Load the details from DB into the structure
			//
			public bool Load(int pProductTypeID)
			{
				// Resets the object first, so a failed or empty lookup leaves defaults rather than
				// values from an earlier load.
				initNew();
				
				//
				// Valid ID ?
				//
				if (pProductTypeID <= 0) return(false);
				
				// Stays false when no row matches the ID, so callers can tell "not found" apart
				// from a database error, which throws instead.
				bool lSuccess = false;
				
				//
				// Load ProductType (order products in the way they will appear in screen)
				//
				string lSQLQuery = 
                    "SELECT PT.ProductTypeID,PT.Type,PT.Description,PT.Price,PT.Taxed,PT.ChannelID,PT.VenueID," +
                           "PT.MaxQuantity,PT.Levy1Applied,PT.Levy2Applied,"+ 
                         "(SELECT COUNT(*) FROM SdProducts AS P WHERE P.ProductTypeID = PT.ProductTypeID) " +
                    "FROM SdProductTypes AS PT " +
                    "WHERE PT.ProductTypeID="+pProductTypeID; 
				
				// The connection is created outside the try so that the catch block can close it.
				SqlConnection lConnection = SdlDB.newConnection();

				try
				{
					SqlCommand lCommand = new SqlCommand(lSQLQuery, lConnection);
					lConnection.Open();

					SqlDataReader dr = lCommand.ExecuteReader();
					// ProductTypeID is the key, so at most one row is expected and only the first
					// row is read.
					if (dr.Read())
					{
                        // no need to parse empty string "" for the reader.Get values. They have already been set in the
                        // initNew() function call above. Only Check null.
						lSuccess = true;
						mProductTypeID = SdlDB.SQLGetId(dr, 0);
						mType = SdlDB.SQLGetString(dr, 1);
						mDescription = SdlDB.SQLGetString(dr, 2);
						mPrice = SdlDB.SQLGetDecimal(dr, 3);
					    // A NULL in Taxed means taxed, which matches the default; a NULL in either
					    // levy column below means not applied.
					    mTaxed = dr.IsDBNull(4) ? true : dr.GetBoolean(4);
						mChannelID = SdlDB.SQLGetId(dr, 5);
						mVenueID = SdlDB.SQLGetId(dr, 6);
						mMaxQuantity = dr.GetInt32(7);
						mLevy1Applied = dr.IsDBNull(8) ? false : dr.GetBoolean(8);
						mLevy2Applied = dr.IsDBNull(9) ? false : dr.GetBoolean(9);
						// Column 10 is the subquery count of products using this type, so a type
						// with three products gives 3 here.
						mProductsAllocated = SdlDB.SQLGetId(dr, 10);
					}

					dr.Close();

					lConnection.Close();
					
				}
				catch (Exception lE)
				{
					// Closes the connection before wrapping the error, so a failed read does not
					// leave the connection open.
					lConnection.Close();
                    throw new Exception("SdProductTypes : Error in ProductTypes table, could not load ProductType (" + 
                        pProductTypeID.ToString() + ")'s details...", lE);
				}
				
				return(lSuccess);
			}


			//
			// Save - update DB with values in our structure
			//
			public bool Save()
			{
				string lSQLCommand;
                SqlConnection lConnection = SdlDB.newConnection();
				
				try
				{
					// Chooses between insert and update by the in-memory ID alone: zero or less
					// inserts, and any positive value updates the row with that ID.
					if (mProductTypeID <= 0)
					{
						//
						// Insert new entry
						//


						// Get ID
						mProductTypeID = SdlDB.getNextValue(lConnection, "ProductTypeID", "SdProductTypes");

						// A negative value from the sequence helper is treated as a failure, which
						// aborts the save before any SQL runs.
						if (mProductTypeID < 0)
						{
							throw new Exception("SdProductTypes : Error: ProductType Sequence returned -1");
						}

						// The ProductTypeID is supplied explicitly, using the value just obtained
						// from getNextValue.
						lSQLCommand = "INSERT INTO SdProductTypes (Type,Description,Price,Taxed," +
							"ChannelID,VenueID,MaxQuantity,Levy1Applied,Levy2Applied,ProductTypeID)" +
							"VALUES (@Type,@Description,@Price,@Taxed,@ChannelID,@VenueID,@MaxQuantity,@Levy1Applied,@Levy2Applied,@ProductTypeID)";
					}
					else
					{
						//
						// Update existing entry
						//
						lSQLCommand = "UPDATE SdProductTypes " +
							"SET Type=@Type,Description=@Description,Price=@Price,Taxed=@Taxed," +
							"ChannelID=@ChannelID,VenueID=@VenueID,MaxQuantity=@MaxQuantity,Levy1Applied=@Levy1Applied,Levy2Applied=@Levy2Applied " +
							"WHERE ProductTypeID=@ProductTypeID";
					}

					lConnection.Open();
					SqlCommand lCommand = new SqlCommand(lSQLCommand, lConnection);
                    // Both statements use the same named parameters, so this single block serves
                    // the insert and the update alike; @ProductTypeID fills VALUES on insert and
                    // the WHERE clause on update.
                    lCommand.Parameters.Add("@Type", SqlDbType.VarChar).Value = SdlDB.setStringPar(mType, false);
                    lCommand.Parameters.Add("@Description", SqlDbType.VarChar).Value = SdlDB.setStringPar(mDescription, false);
                    lCommand.Parameters.Add("@Price", SqlDbType.Decimal).Value = mPrice;
                    lCommand.Parameters.Add("@Taxed", SqlDbType.Bit).Value = mTaxed;
                    lCommand.Parameters.Add("@ChannelID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mChannelID);
                    lCommand.Parameters.Add("@VenueID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mVenueID);
                    lCommand.Parameters.Add("@MaxQuantity", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mMaxQuantity);
                    lCommand.Parameters.Add("@Levy1Applied", SqlDbType.Bit).Value = mLevy1Applied;
                    lCommand.Parameters.Add("@Levy2Applied", SqlDbType.Bit).Value = mLevy2Applied;
                    lCommand.Parameters.Add("@ProductTypeID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(mProductTypeID);
                    lCommand.ExecuteNonQuery();
					lConnection.Close();

				}
				catch (Exception lE)
				{
					lConnection.Close();
                    throw new Exception("Error saving SdProductTypes ID " + mProductTypeID.ToString(), lE);
				}
				
				// The method either returns true or throws; it has no false path.
				return(true);
			}
			
			//
			// Delete - Delete from DB
			//
			public static bool Delete(int pProductTypeID, int pChannelID, int pVenueID)
			{
				string lSQLCommand;
                SqlConnection lConnection = SdlDB.newConnection();
				
				try
				{
					// These checks return before the connection is opened, so invalid input causes
					// no database access.
					if (pProductTypeID <= 0) return(false);
					if (pChannelID <= 0 && pVenueID <= 0) return (false);
					
					// The channel takes precedence: Delete(5, 3, 7) removes the row with
					// ProductTypeID 5 and ChannelID 3, and the venue 7 is ignored.
					if (pChannelID > 0) {
						lSQLCommand = "DELETE FROM SdProductTypes WHERE ProductTypeID = " + pProductTypeID
							+ " AND ChannelID = " + pChannelID;
					} else {
						lSQLCommand = "DELETE FROM SdProductTypes WHERE ProductTypeID = " + pProductTypeID
							+ " AND VenueID = " + pVenueID;
					}

					lConnection.Open();
					SqlCommand lCommand = new SqlCommand(lSQLCommand, lConnection);
					lCommand.ExecuteNonQuery();
					lConnection.Close();
				}
				catch (Exception lE)
				{
					lConnection.Close();
                    // The original error is kept as the inner exception; the message itself
                    // carries no ID.
                    throw new Exception("Error deleting ProductType \n", lE);
				}
				
				return(true);
			}

			
			//
			// DeleteAll - Delete from DB
			//
			public static bool DeleteAll(int pChannelID, int pVenueID)
			{
				string lSQLCommand;
                SqlConnection lConnection = SdlDB.newConnection();
				
				try
				{
					// At least one positive scope is required, so a call with both values at zero
					// or less deletes nothing and returns false.
					if (pChannelID <= 0 && pVenueID <= 0) return (false);

					// As in Delete, a positive channel wins over the venue; only a non-positive
					// channel falls through to the venue filter.
					if (pChannelID > 0) {
						lSQLCommand = "DELETE FROM SdProductTypes WHERE ChannelID = " + pChannelID;
					} else {
						lSQLCommand = "DELETE FROM SdProductTypes WHERE VenueID = " + pVenueID;
					}

					lConnection.Open();
					SqlCommand lCommand = new SqlCommand(lSQLCommand, lConnection);
					lCommand.ExecuteNonQuery();
					lConnection.Close();
				}
				catch (Exception lE)
				{
					lConnection.Close();
                    throw new Exception("Error deleting ProductTypes \n", lE);
				}
				
				return(true);
			}


			//
			// DeleteVenueAll - Delete from DB
			// These IDs were imported from source databases, so don't care about Channel ID

			public static bool DeleteVenueAll(int pVenueID)
			{
				string lSQLCommand;
                SqlConnection lConnection = SdlDB.newConnection();
				
				try
				{
					// Filters by venue only, so rows for that venue are removed whatever their
					// ChannelID is.
					if (pVenueID <= 0) return (false);

					lSQLCommand = "DELETE FROM SdProductTypes WHERE VenueID = " + pVenueID;

					lConnection.Open();
					SqlCommand lCommand = new SqlCommand(lSQLCommand, lConnection);
					lCommand.ExecuteNonQuery();
					lConnection.Close();
				}
				catch (Exception lE)
				{
					lConnection.Close();
                    throw new Exception("Error deleting ProductTypes \n", lE);
				}
				
				return(true);
			}


			//
			// Load ALL ProductTypes from DB and return as array
			//
			public static SdlProductType[] LoadAll(int pChannelID)
			{
				// Passes -1 as the venue so that the two-argument overload filters by channel
				// alone.
				return(LoadAll(pChannelID, -1));
			}


			/// <summary>
			/// Note that the venue takes precedence here, the opposite of Delete and DeleteAll:
			/// LoadAll(3, 7) returns the rows with VenueID 7.
			/// </summary>
			public static SdlProductType[] LoadAll(int pChannelID, int pVenueID)
			{
				int i = 0;

				// Get number of entries in table (so we know how big to make the array)
				int lCount = 0;

				// The serializer cannot process a 0 sized array, so return null.... doh !
				SdlProductType[] lSdlProductTypes = null;

				SqlConnection lConnection = SdlDB.newConnection();

				// Returns null when neither scope is positive; a zero count below also leaves the
				// result null, so callers must expect null rather than an empty array.
				if (pChannelID <= 0 && pVenueID <= 0) return (null);

				try
				{
					//
					// Count rows in this table
					//
					
					if (pVenueID > 0) lCount = SdlDB.countRows("SdProductTypes", "WHERE VenueID=" + pVenueID, lConnection);
					else if (pChannelID > 0) lCount = SdlDB.countRows("SdProductTypes", "WHERE ChannelID=" + pChannelID, lConnection);
					
					// The rows are counted first so that the array can be sized before reading;
					// the count and the select use the same WHERE filter.
					if (lCount > 0)
					{
						lSdlProductTypes = new SdlProductType[lCount];
						
						//
						// Load ProductTypes - IN ID asc order
						//
						string lSQLQuery = "SELECT PT.ProductTypeID,PT.Type,PT.Description,PT.Price,PT.Taxed,PT.ChannelID,PT.VenueID," +
	                        "PT.MaxQuantity,PT.Levy1Applied,PT.Levy2Applied,"+ 
	                        "(SELECT COUNT(*) FROM SdProducts AS P WHERE P.ProductTypeID = PT.ProductTypeID) " +
	                        "FROM SdProductTypes AS PT WHERE";
						
						if (pVenueID > 0) lSQLQuery += " PT.VenueID="+pVenueID;
						else if (pChannelID > 0) lSQLQuery += " PT.ChannelID="+pChannelID;

						// Sorting by ID gives a stable order, and that order becomes the array
						// index order.
						lSQLQuery += " ORDER BY PT.ProductTypeID";
						
						lConnection.Open();

						SqlCommand lCommand = new SqlCommand(lSQLQuery, lConnection);
						SqlDataReader dr = lCommand.ExecuteReader();
						i = 0;
						while (dr.Read())
						{
							// Boundary check
							if (i >= lCount)
								break;
							
							// Gets getting inserted, so initialise the object...
							lSdlProductTypes[i] = new SdlProductType();

							lSdlProductTypes[i].ProductTypeID = SdlDB.SQLGetId(dr, 0);
							lSdlProductTypes[i].Type = SdlDB.SQLGetString(dr, 1);
							lSdlProductTypes[i].Description = SdlDB.SQLGetString(dr, 2);
							// Price is null-checked inline here rather than through SQLGetDecimal
							// as in Load, and a NULL price becomes 0.
							lSdlProductTypes[i].Price = dr.IsDBNull(3) ? 0 : dr.GetDecimal(3);
						    lSdlProductTypes[i].Taxed = dr.IsDBNull(4) ? true : dr.GetBoolean(4);
							lSdlProductTypes[i].ChannelID = SdlDB.SQLGetId(dr, 5);
							lSdlProductTypes[i].VenueID = SdlDB.SQLGetId(dr, 6);
							lSdlProductTypes[i].MaxQuantity = dr.GetInt32(7);
							lSdlProductTypes[i].Levy1Applied = dr.IsDBNull(8) ? false : dr.GetBoolean(8);
							lSdlProductTypes[i].Levy2Applied = dr.IsDBNull(9) ? false : dr.GetBoolean(9);
							// Receives the same product count subquery as in Load, in column 10.
							lSdlProductTypes[i].ProductsAllocated = SdlDB.SQLGetId(dr, 10);
							i++;
						}

						dr.Close();

						lConnection.Close();
					}
				}
				catch (Exception lE)
				{
					// Closes the connection before rethrowing, so no connection stays open after a
					// failed count or read.
					lConnection.Close();
                    throw new Exception("SdProducts : Error in Products table, could not load Products...", lE);
				}
				
				return(lSdlProductTypes);
			}



		#endregion
	}
}
