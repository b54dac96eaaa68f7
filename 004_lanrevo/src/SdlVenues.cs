/*
 * Loads, filters and summarises venue records from SQL Server tables. It turns rows into SdlVenue
 * objects, lighter per-channel projections, and availability figures built from rooms and
 * reservations. Every member except the constructor is static, and the only shared state is the
 * group name the constructor stores, which narrows every later full venue load in the process.
 * Most querying methods create a connection through SdlDB.newConnection (or take the caller's),
 * open it, read, and close it on both the success and failure paths; failures are rethrown wrapped
 * in a new Exception, while delete returns false instead. The date-window queries splice in a
 * condition from SdlReservation.AvailabilityString and then add @StartDate and @EndDate, so that
 * fragment and these parameters must stay in step. Settings lookups often try a channel-level row
 * before the venue row, or pick between the two by a channel flag.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.IO.Compression;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace LANREVO
{
    /// <summary>
    /// Holds no per-instance data; creating an instance only stores the group filter in the static
    /// field, so all lookups can be called without an instance.
    /// </summary>
    [Serializable]
    public class SdlVenues
    {
        /// <summary>
        /// Static group filter read by loadAll, shared by every instance and thread. The empty
        /// string means no group filter; any other value, including null, adds a GroupName1
        /// condition. It keeps its value until another instance is constructed.
        /// </summary>
        private static string mGroupName = "";

        /// <summary>
        /// Compact result row produced only by GetLiveAvailVenues; there, NULL text columns become
        /// "" and NULL prices become 0.
        /// </summary>
        [Serializable]
        public struct AvailVenue
        {
            public int VenueID;
            public string Name;
            public string Website;
            public string VenueType;
            public string Province;
            public string City;
            /// <summary>
            /// Filled with SqlDataReader.GetDecimal, which does no conversion, so the source
            /// columns must come back as decimal or money.
            /// </summary>
            public decimal SinglesFrom;
            public decimal SharingFrom;
        }

        /// <summary>
        /// Not a cache: every get runs loadAll() again, issuing the full query and decoding every
        /// image, under whatever group filter is current at that moment. Two reads return two
        /// separate arrays.
        /// </summary>
        public static SdlVenue[] mVenues
        {
            get { return loadAll(); }
        }

        #region Constructor

        /// <summary>
        /// Stores the group filter for all later loads across the process, not just for this
        /// object, then reads mVenues, which already runs a full load. A load failure therefore
        /// surfaces from the constructor as the wrapped loading exception.
        /// </summary>
        public SdlVenues(SqlConnection conn, string pGroupName)
        {
            // A null pGroupName is not treated as "no filter": it passes loadAll's != "" test and
            // the parameter becomes "" through ??, so only venues whose GroupName1 equals the
            // empty string are returned.
            mGroupName = pGroupName;
            if(mVenues == null) loadAll();
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Linear search by VenueID over a freshly loaded array, so only venues passing the current
        /// group filter can be found. The null check and the foreach each read mVenues, so one call
        /// runs two full loads. An ID of zero or less, or no match, gives null.
        /// </summary>
        public static SdlVenue getVenue(int venueID)
        {
            if (mVenues != null && venueID > 0)
            {
                foreach (SdlVenue ven in mVenues)
                {
                    if (venueID == ven.VenueID) return ven;
                }
            }
            return null;
        }
        /// <summary>
        /// Runs the DeleteVenue stored procedure for one ID. It reports true whenever the procedure
        /// runs without an exception, whether or not any row was affected. Every exception is
        /// swallowed, the connection is closed and false is returned. A negative ID returns false
        /// before connecting, while zero is still sent.
        /// </summary>
        public static bool delete(int venueID)
        {
            bool retVal = false;
            SqlCommand sqlCmd;
            SqlConnection mycon = SdlDB.newConnection();
            if (venueID < 0) return retVal;
            try
            {
                mycon.Open();
                sqlCmd = new SqlCommand("DeleteVenue", mycon);
                sqlCmd.Parameters.Add("@VenueID", SqlDbType.Int).Value = venueID;
                sqlCmd.CommandType = CommandType.StoredProcedure;
                sqlCmd.ExecuteNonQuery();
                mycon.Close();
                retVal = true;
            }
            catch
            {
                mycon.Close();
                return false;
            }
            return retVal;
        }
        /// <summary>
        /// Backpacker-only full load; the channel argument -1 switches the channel filter off.
        /// </summary>
        public static SdlVenue[] loadAllBackpackers()
        {
            return loadAll(true, -1);
        }
        /// <summary>
        /// A channelID of zero or less adds no channel condition, so loadChannelVenues(0) returns
        /// the same set as loadAll().
        /// </summary>
        public static SdlVenue[] loadChannelVenues(int channelID)
        {
            return loadAll(false, channelID);
        }
        public static SdlVenue[] loadAll()
        {
            return loadAll(false, -1);
        }
        /// <summary>
        /// Builds an optional WHERE clause from up to three filters (group, backpacker type,
        /// channel), fills a DataSet, then maps each row by column position into a new SdlVenue, in
        /// Name order. It returns an empty array when nothing matches; it never returns null,
        /// because every failure is rethrown.
        /// </summary>
        private static SdlVenue[] loadAll(bool pOnlyBackpackers, int channelID)
        {
            string location = "";
            string sqlString;
            string whereStr = "";
            SqlCommand sqlCmd;
            SqlConnection mycon = SdlDB.newConnection();
            byte[] imgBytes;
            List<SdlVenue> retVal = new List<SdlVenue>();
            SdlVenue ven;

            DataSet ds = new DataSet();

            try
            {
                // Example: a group "North", pOnlyBackpackers true and channelID 5 give " WHERE
                // GroupName1 = @GroupName AND  VenueType = 'Backpacker' AND  VenueID IN (SELECT
                // VenueID FROM SdVenueChannels WHERE ChannelID = 5)". The doubled spaces are
                // harmless to SQL.
                if (mGroupName != "") { whereStr = " WHERE GroupName1 = @GroupName"; }
                if (pOnlyBackpackers)
                {
                    // The Contains("WHERE") test chooses between starting the clause and extending
                    // it with AND, so the filters can be appended in any combination without
                    // producing a second WHERE.
                    if (whereStr.Contains("WHERE")) whereStr += " AND "; else whereStr += " WHERE ";
                    whereStr += " VenueType = 'Backpacker'";
                }

                if (channelID > 0)
                {
                    if (whereStr.Contains("WHERE")) whereStr += " AND "; else whereStr += " WHERE ";
                    // The channel is appended as an integer literal through the subquery on
                    // SdVenueChannels. Only positive IDs reach here, so zero or negative values
                    // mean all channels.
                    whereStr += " VenueID IN (SELECT VenueID FROM SdVenueChannels WHERE ChannelID = " + channelID + ")";
                }

                // The mapping below reads dr[n] purely by position in this column list. Adding,
                // removing or reordering a column shifts every later index, so the list and the
                // indexes must be edited together.
                sqlString = "SELECT VenueID,Rooms,Name,Groupname1,Groupname2,Groupname3,Website,PostalAddress,PostalProv,PostalCode,PostalCity,PostalCountryID,PhysicalAddress,PhysicalProv,PhysicalCode,PhysicalCity,PhysicalCountryID,AdminLastname,AdminFirstname,AdminCell,AdminTell,AdminFax,AdminEmail,TechicalLastname,TechicalFirstname,TechicalCell,TechicalTell,TechicalFax,TechicalEmail,CommPerc,CommAmount,CommMontlyAmount,CommCurrency,CommAuthorised,eResHotelCode,In1HotelCode,eResUserName,eResPassword,eResIPAddress,eResPort,In1UserName,In1Password,MaxGuests,Location,VenueType,SinglesFrom,DormsFrom,SharingFrom,ChildPolicy,StarGrading,WebDescriptionShort,WebDescription,Attractions,EventsActivities,FacilitiesProvided,LanguagesSpoken,TimeArrive,TimeDepart,RoomTypes,Latitude,Longitude,Directions,WebCancellationPolicy,DistFromAirport,AirportName,ExtWebsites,LogoImage,MainImage,SmallImage,RoomsImage,FacilitiesImage,DepositPercentage,WebsiteBackgroundColorR,WebsiteBackgroundColorG,WebsiteBackgroundColorB,WebsiteVenueNameColorR,WebsiteVenueNameColorG,WebsiteVenueNameColorB,WebsitePanelColorR,WebsitePanelColorG,WebsitePanelColorB,WebsitePanelFontColorR,WebsitePanelFontColorG,WebsitePanelFontColorB,WebsiteGridHeaderColorR,WebsiteGridHeaderColorG,WebsiteGridHeaderColorB,WebsiteGridHeaderFontColorR,WebsiteGridHeaderFontColorG,WebsiteGridHeaderFontColorB,StaahHotelCode,StaahUserName,StaahPassword,Child1Label,Child2Label,Child3Label,SiteMinderHotelCode,SiteMinderUserName,SiteMinderPassword,SiteMinderServiceURL,UseTax,TaxPercentage,LabelContactText1,LabelContactText2,ShowExtraAvailability,WebsiteButtonBackgroundColorR,WebsiteButtonBackgroundColorG,WebsiteButtonBackgroundColorB,WebsiteButtonFontColorR,WebsiteButtonFontColorG,WebsiteButtonFontColorB,WebsiteButtonHoverBackgroundColorR,WebsiteButtonHoverBackgroundColorG,WebsiteButtonHoverBackgroundColorB,WebsiteButtonHoverFontColorR,WebsiteButtonHoverFontColorG,WebsiteButtonHoverFontColorB,IntegratorID,CurrencySymbol,DefaultCountry,ConfirmationDepositPercentage,Levy1Name,Levy2Name,Levy1Percentage,Levy2Percentage,Levy1AccomOnly,Levy2AccomOnly,Levy1RateType,Levy2RateType,TaxName,AllowInvoiceCancel,InvoiceSummaryDisplayed,CompanyRegNo,VATRegNo,ApplyLevy1OnPackageExtras,ApplyLevy2OnPackageExtras,InvoiceHeader,ProFormaHeader,LevyHeading,InvoiceMessage,ProFormaMessage,BankName,BankBranchName,BankBranchCode,BankAccountHolder,BankAccountNumber,BankSwiftCode,InvoiceBanking,ProFormaBanking,InvoiceCancel,ProFormaCancel,DefaultRateNameID,BookingComHotelCode,BookingComPassword,BookingComUserName,DepositDueDays,DepositDueFromDateCreated,EnforceCC,ReservationText1,ReservationText2,ReservationText3,ReservationText4 FROM SdVenues" + whereStr + " ORDER BY Name";

                mycon.Open();
                sqlCmd = new SqlCommand(sqlString, mycon);
                // With ADO.NET a CommandTimeout of 0 means the command waits without a time limit.
                // That matters here because every image blob of every matching venue is fetched.
                sqlCmd.CommandTimeout = 0;
                // The parameter is added only under the same condition that added @GroupName to
                // the WHERE clause, keeping the SQL text and parameter list consistent.
                if (mGroupName != "") sqlCmd.Parameters.Add("@GroupName", SqlDbType.NVarChar).Value = mGroupName ?? "";
                SqlDataAdapter adapter = new SqlDataAdapter(sqlCmd);

                // Fill pulls all rows, blobs included, into memory. The connection is then closed,
                // so the whole row-to-object mapping runs disconnected; a mapping error still
                // reaches the catch, whose state check skips the redundant close.
                adapter.Fill(ds);

                mycon.Close();

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    ven = new SdlVenue();

                    ven.VenueID = SdlDB.DataSetGetId(dr[0]);
                    ven.Rooms = SdlDB.DataSetGetId(dr[1]);
                    ven.Name = SdlDB.DataSetGetString(dr[2]);
                    ven.Groupname1 = SdlDB.DataSetGetString(dr[3]);
                    ven.Groupname2 = SdlDB.DataSetGetString(dr[4]);
                    ven.Groupname3 = SdlDB.DataSetGetString(dr[5]);
                    ven.Website = SdlDB.DataSetGetString(dr[6]);
                    ven.PostalAddress = SdlDB.DataSetGetString(dr[7]);
                    ven.PostalProv = SdlDB.DataSetGetString(dr[8]);
                    ven.PostalCode = SdlDB.DataSetGetString(dr[9]);
                    ven.PostalCity = SdlDB.DataSetGetString(dr[10]);
                    ven.PostalCountryID = SdlDB.DataSetGetId(dr[11]);
                    ven.PhysicalAddress = SdlDB.DataSetGetString(dr[12]);
                    ven.PhysicalProv = SdlDB.DataSetGetString(dr[13]);
                    ven.PhysicalCode = SdlDB.DataSetGetString(dr[14]);
                    ven.PhysicalCity = SdlDB.DataSetGetString(dr[15]);
                    ven.PhysicalCountryID = SdlDB.DataSetGetId(dr[16]);
                    ven.AdminLastname = SdlDB.DataSetGetString(dr[17]);
                    ven.AdminFirstname = SdlDB.DataSetGetString(dr[18]);
                    ven.AdminCell = SdlDB.DataSetGetString(dr[19]);
                    ven.AdminTell = SdlDB.DataSetGetString(dr[20]);
                    ven.AdminFax = SdlDB.DataSetGetString(dr[21]);
                    ven.AdminEmail = SdlDB.DataSetGetString(dr[22]);
                    ven.TechicalLastname = SdlDB.DataSetGetString(dr[23]);
                    ven.TechicalFirstname = SdlDB.DataSetGetString(dr[24]);
                    ven.TechicalCell = SdlDB.DataSetGetString(dr[25]);
                    ven.TechicalTell = SdlDB.DataSetGetString(dr[26]);
                    ven.TechicalFax = SdlDB.DataSetGetString(dr[27]);
                    ven.TechicalEmail = SdlDB.DataSetGetString(dr[28]);

                    ven.CommPerc = SdlDB.DataSetGetFloat(dr[29]);
                    ven.CommAmount = SdlDB.DataSetGetDecimal(dr[30]);
                    ven.CommMontlyAmount = SdlDB.DataSetGetDecimal(dr[31]);
                    ven.CommCurrency = SdlDB.DataSetGetId(dr[32]);
                    ven.CommAuthorised = SdlDB.DataSetGetId(dr[33]);
                    ven.eResHotelCode = SdlDB.DataSetGetString(dr[34]);
                    ven.In1HotelCode = SdlDB.DataSetGetString(dr[35]);
                    ven.eResUserName = SdlDB.DataSetGetString(dr[36]);
                    ven.eResPassword = SdlDB.DataSetGetString(dr[37]);
                    ven.eResIPAddress = SdlDB.DataSetGetString(dr[38]);
                    ven.eResPort = SdlDB.DataSetGetId(dr[39]);
                    ven.In1UserName = SdlDB.DataSetGetString(dr[40]);
                    ven.In1Password = SdlDB.DataSetGetString(dr[41]);
                    // NULL becomes 0; any other numeric type goes through Convert.ToInt32. The
                    // same null-or-DBNull pattern repeats for every column below that has its own
                    // default.
                    ven.MaxGuests = dr[42] == null || dr[42] == System.DBNull.Value ? 0 : System.Convert.ToInt32(dr[42]); ;

                    location = "";
                    location = SdlDB.DataSetGetString(dr[43]);
                    // The comma split does no trimming or empty-entry removal. "Beach,Mountain"
                    // yields "Beach" and "Mountain", "Beach, Mountain" yields " Mountain" with a
                    // leading space, and an empty value adds a single "" entry.
                    ven.Location.AddRange(location.Split(','));

                    ven.VenueType = SdlDB.DataSetGetString(dr[44]);
                    ven.SinglesFrom = SdlDB.DataSetGetDecimal(dr[45]);
                    ven.DormsFrom = SdlDB.DataSetGetDecimal(dr[46]);
                    ven.SharingFrom = SdlDB.DataSetGetDecimal(dr[47]);
                    ven.ChildPolicy = SdlDB.DataSetGetString(dr[48]);
                    ven.StarGrading = dr[49] == null || dr[49] == System.DBNull.Value ? 0 : System.Convert.ToInt32(dr[49]);
                    ven.WebDescriptionShort = SdlDB.DataSetGetString(dr[50]);
                    // Position 51 in the SELECT is the WebDescription column; its text is stored
                    // in the TermsAndConditions member.
                    ven.TermsAndConditions = SdlDB.DataSetGetString(dr[51]);
                    ven.Attractions = SdlDB.DataSetGetString(dr[52]);
                    ven.EventsAcivities = SdlDB.DataSetGetString(dr[53]);

                    location = "";
                    location = SdlDB.DataSetGetString(dr[54]);
                    // FacilitiesProvided follows the same comma-split rule as Location; the
                    // location variable is just a reused string buffer.
                    ven.FacilitiesProvided.AddRange(location.Split(','));

                    ven.LanguagesSpoken = SdlDB.DataSetGetString(dr[55]);
                    // Check-in and check-out fall back to "14:00" and "10:00" when NULL. Otherwise
                    // the stored value is kept as text, with no time parsing.
                    ven.TimeArrive = dr[56] == null || dr[56] == System.DBNull.Value ? "14:00" : System.Convert.ToString(dr[56]);
                    ven.TimeDepart = dr[57] == null || dr[57] == System.DBNull.Value ? "10:00" : System.Convert.ToString(dr[57]);
                    // Missing coordinates become 0.0 rather than being marked absent, so callers
                    // cannot tell a NULL from a real zero.
                    ven.Latitude = dr[59] == null || dr[59] == System.DBNull.Value ? 0D : System.Convert.ToDouble(dr[59]);
                    ven.Longitude = dr[60] == null || dr[60] == System.DBNull.Value ? 0D : System.Convert.ToDouble(dr[60]);
                    ven.Directions = SdlDB.DataSetGetString(dr[61]);
                    ven.WebCancellationPolicy = SdlDB.DataSetGetString(dr[62]);
                    ven.DistFromAirport = SdlDB.DataSetGetString(dr[63]);
                    ven.AirportName = SdlDB.DataSetGetString(dr[64]);

                    location = "";
                    location = SdlDB.DataSetGetString(dr[65]);
                    // ExtWebsites is split on commas too, so a website address containing a comma
                    // would be broken into pieces.
                    ven.ExtWebsites.AddRange(location.Split(','));

                    // Image columns are decoded into Bitmap objects. GDI+ needs the source stream
                    // to stay readable for the bitmap's lifetime, so the MemoryStream is left
                    // open. A blob that is not a valid image makes the Bitmap constructor throw,
                    // which aborts the whole load through the catch.
                    if (dr[66] != null && dr[66] != System.DBNull.Value)
                    {
                        imgBytes = (byte[])dr[66];
                        MemoryStream imgStream = new MemoryStream(imgBytes);
                        ven.LogoImage = new Bitmap(imgStream);
                    }
                    else
                    {
                        ven.LogoImage = null;
                    }
                    if (dr[67] != null && dr[67] != System.DBNull.Value)
                    {
                        imgBytes = (byte[])dr[67];
                        MemoryStream imgStream = new MemoryStream(imgBytes);
                        ven.MainImage = new Bitmap(imgStream);
                    }
                    else
                    {
                        ven.MainImage = null;
                    }
                    if (dr[68] != null && dr[68] != System.DBNull.Value)
                    {
                        imgBytes = (byte[])dr[68];
                        MemoryStream imgStream = new MemoryStream(imgBytes);
                        ven.SmallImage = new Bitmap(imgStream);
                    }
                    else
                    {
                        ven.SmallImage = null;
                    }
                    if (dr[69] != null && dr[69] != System.DBNull.Value)
                    {
                        imgBytes = (byte[])dr[69];
                        MemoryStream imgStream = new MemoryStream(imgBytes);
                        ven.RoomsImage = new Bitmap(imgStream);
                    }
                    else
                    {
                        ven.RoomsImage = null;
                    }
                    if (dr[70] != null && dr[70] != System.DBNull.Value)
                    {
                        imgBytes = (byte[])dr[70];
                        MemoryStream imgStream = new MemoryStream(imgBytes);
                        ven.FacilitiesImage = new Bitmap(imgStream);
                    }
                    else
                    {
                        ven.FacilitiesImage = null;
                    }

                    // These three locals are reused by every colour block that follows, so each
                    // block must assign all three before building a Color.
                    byte red = 0;
                    byte green = 0;
                    byte blue = 0;

                    // Each colour needs three byte columns. Any NULL component clears that
                    // colour's Loaded flag, and the Color is built only while the flag is still
                    // set. The flag is only ever cleared here, so with all three present it keeps
                    // whatever a new SdlVenue starts with. Convert.ToByte throws OverflowException
                    // outside 0 to 255, which aborts the load.
                    if (dr[72] == null || dr[72] == System.DBNull.Value)
                        ven.WebsiteBackgroundColorLoaded = false;
                    else
                        red = System.Convert.ToByte(dr[72]);

                    if (dr[73] == null || dr[73] == System.DBNull.Value)
                        ven.WebsiteBackgroundColorLoaded = false;
                    else
                        green = System.Convert.ToByte(dr[73]);

                    if (dr[74] == null || dr[74] == System.DBNull.Value)
                        ven.WebsiteBackgroundColorLoaded = false;
                    else
                        blue = System.Convert.ToByte(dr[74]);

                    if (ven.WebsiteBackgroundColorLoaded)
                        ven.WebsiteBackgroundColor = System.Drawing.Color.FromArgb(red, green, blue);

                    if (dr[75] == null || dr[75] == System.DBNull.Value)
                        ven.WebsiteVenueNameColorLoaded = false;
                    else
                        red = System.Convert.ToByte(dr[75]);

                    if (dr[76] == null || dr[76] == System.DBNull.Value)
                        ven.WebsiteVenueNameColorLoaded = false;
                    else
                        green = System.Convert.ToByte(dr[76]);

                    if (dr[77] == null || dr[77] == System.DBNull.Value)
                        ven.WebsiteVenueNameColorLoaded = false;
                    else
                        blue = System.Convert.ToByte(dr[77]);

                    // The panel, panel-font, grid-header and grid-header-font colours follow the
                    // same three-column, flag-gated pattern as the background colour.
                    if (dr[78] == null || dr[78] == System.DBNull.Value)
                        ven.WebsitePanelColorLoaded = false;
                    else
                        red = System.Convert.ToByte(dr[78]);

                    if (dr[79] == null || dr[79] == System.DBNull.Value)
                        ven.WebsitePanelColorLoaded = false;
                    else
                        green = System.Convert.ToByte(dr[79]);

                    if (dr[80] == null || dr[80] == System.DBNull.Value)
                        ven.WebsitePanelColorLoaded = false;
                    else
                        blue = System.Convert.ToByte(dr[80]);

                    if (ven.WebsitePanelColorLoaded)
                        ven.WebsitePanelColor = System.Drawing.Color.FromArgb(red, green, blue);

                    if (dr[81] == null || dr[81] == System.DBNull.Value)
                        ven.WebsitePanelFontColorLoaded = false;
                    else
                        red = System.Convert.ToByte(dr[81]);

                    if (dr[82] == null || dr[82] == System.DBNull.Value)
                        ven.WebsitePanelFontColorLoaded = false;
                    else
                        green = System.Convert.ToByte(dr[82]);

                    if (dr[83] == null || dr[83] == System.DBNull.Value)
                        ven.WebsitePanelFontColorLoaded = false;
                    else
                        blue = System.Convert.ToByte(dr[83]);

                    if (ven.WebsitePanelFontColorLoaded)
                        ven.WebsitePanelFontColor = System.Drawing.Color.FromArgb(red, green, blue);

                    if (dr[84] == null || dr[84] == System.DBNull.Value)
                        ven.WebsiteGridHeaderColorLoaded = false;
                    else
                        red = System.Convert.ToByte(dr[84]);

                    if (dr[85] == null || dr[85] == System.DBNull.Value)
                        ven.WebsiteGridHeaderColorLoaded = false;
                    else
                        green = System.Convert.ToByte(dr[85]);

                    if (dr[86] == null || dr[86] == System.DBNull.Value)
                        ven.WebsiteGridHeaderColorLoaded = false;
                    else
                        blue = System.Convert.ToByte(dr[86]);

                    if (ven.WebsiteGridHeaderColorLoaded)
                        ven.WebsiteGridHeaderColor = System.Drawing.Color.FromArgb(red, green, blue);

                    if (dr[87] == null || dr[87] == System.DBNull.Value)
                        ven.WebsiteGridHeaderFontColorLoaded = false;
                    else
                        red = System.Convert.ToByte(dr[87]);

                    if (dr[88] == null || dr[88] == System.DBNull.Value)
                        ven.WebsiteGridHeaderFontColorLoaded = false;
                    else
                        green = System.Convert.ToByte(dr[88]);

                    if (dr[89] == null || dr[89] == System.DBNull.Value)
                        ven.WebsiteGridHeaderFontColorLoaded = false;
                    else
                        blue = System.Convert.ToByte(dr[89]);

                    if (ven.WebsiteGridHeaderFontColorLoaded)
                        ven.WebsiteGridHeaderFontColor = System.Drawing.Color.FromArgb(red, green, blue);

                    // Clamps negative currency and authorisation values to zero, so -1 is stored
                    // as 0.
                    if (ven.CommCurrency < 0) ven.CommCurrency = 0;
                    if (ven.CommAuthorised < 0) ven.CommAuthorised = 0;

                    ven.StaahHotelCode = SdlDB.DataSetGetString(dr[90]);
                    ven.StaahUserName = SdlDB.DataSetGetString(dr[91]);
                    ven.StaahPassword = SdlDB.DataSetGetString(dr[92]);
                    ven.Child1Text = SdlDB.DataSetGetString(dr[93]);
                    ven.Child2Text = SdlDB.DataSetGetString(dr[94]);
                    ven.Child3Text = SdlDB.DataSetGetString(dr[95]);
                    ven.SiteMinderHotelCode = SdlDB.DataSetGetString(dr[96]);
                    ven.SiteMinderUserName = SdlDB.DataSetGetString(dr[97]);
                    ven.SiteMinderPassword = SdlDB.DataSetGetString(dr[98]);
                    ven.SiteMinderServiceURL = SdlDB.DataSetGetString(dr[99]);

                    // The defaults for NULL differ by setting: UseTax becomes true and
                    // TaxPercentage becomes 14. A non-NULL percentage is unboxed with (float), so
                    // the column must come back as System.Single; a double value would throw
                    // InvalidCastException.
                    ven.UseTax = dr[100] == null || dr[100] == System.DBNull.Value || System.Convert.ToBoolean(dr[100]);
                    ven.TaxPercentage = dr[101] == null || dr[101] == System.DBNull.Value ? 14 : (float)dr[101];
                    ven.ContactText1Label = SdlDB.DataSetGetString(dr[102]);
                    ven.ContactText2Label = SdlDB.DataSetGetString(dr[103]);

                    // A NULL ShowExtraAvailability means false; this is the per-venue value, which
                    // the static ShowExtraAvailability method combines with the channel's value.
                    ven.ShowExtraAvailability = dr[104] != null && dr[104] != System.DBNull.Value && System.Convert.ToBoolean(dr[104]);

                    // Button colours are not gated by a Loaded flag. Only the red column decides
                    // between the fallback and the stored triple: NULL red gives RGB 234,244,255,
                    // otherwise red, green and blue are converted from the next three columns.
                    if (dr[105] == null || dr[105] == System.DBNull.Value)
                    {
                        red = 234;
                        green = 244;
                        blue = 255;
                    }
                    else
                    {
                        red = System.Convert.ToByte(dr[105]);
                        green = System.Convert.ToByte(dr[106]);
                        blue = System.Convert.ToByte(dr[107]);
                    }
                    ven.WebsiteButtonBackgroundColor = System.Drawing.Color.FromArgb(red, green, blue);

                    // Button font and hover font colours fall back to black (0,0,0). The hover
                    // background uses the same 234,244,255 fallback as the button background.
                    if (dr[108] == null || dr[108] == System.DBNull.Value)
                    {
                        red = 0;
                        green = 0;
                        blue = 0;
                    }
                    else
                    {
                        red = System.Convert.ToByte(dr[108]);
                        green = System.Convert.ToByte(dr[109]);
                        blue = System.Convert.ToByte(dr[110]);
                    }
                    ven.WebsiteButtonFontColor = System.Drawing.Color.FromArgb(red, green, blue);

                    if (dr[111] == null || dr[111] == System.DBNull.Value)
                    {
                        red = 234;
                        green = 244;
                        blue = 255;
                    }
                    else
                    {
                        red = System.Convert.ToByte(dr[111]);
                        green = System.Convert.ToByte(dr[112]);
                        blue = System.Convert.ToByte(dr[113]);
                    }
                    ven.WebsiteButtonHoverBackgroundColor = System.Drawing.Color.FromArgb(red, green, blue);

                    if (dr[114] == null || dr[114] == System.DBNull.Value)
                    {
                        red = 0;
                        green = 0;
                        blue = 0;
                    }
                    else
                    {
                        red = System.Convert.ToByte(dr[114]);
                        green = System.Convert.ToByte(dr[115]);
                        blue = System.Convert.ToByte(dr[116]);
                    }
                    ven.WebsiteButtonHoverFontColor = System.Drawing.Color.FromArgb(red, green, blue);

                    // A NULL integrator ID is stored as 2; non-NULL values pass through
                    // Convert.ToInt32.
                    ven.IntegratorID = dr[117] == null || dr[117] == System.DBNull.Value ? 2 : System.Convert.ToInt32(dr[117]); ;
                    ven.CRSLITECurrencySymbol = SdlDB.DataSetGetString(dr[118]);
                    ven.DefaultCountry = SdlDB.DataSetGetString(dr[119]);
                    // The deposit percentage is read from the ConfirmationDepositPercentage column
                    // at position 120, through the same float helper used for the levy
                    // percentages.
                    ven.ConfirmationDepositPercentage = SdlDB.DataSetGetFloat(dr[120]);

                    ven.Levy1Name = SdlDB.DataSetGetString(dr[121]);
                    ven.Levy2Name = SdlDB.DataSetGetString(dr[122]);
                    ven.Levy1Percentage = SdlDB.DataSetGetFloat(dr[123]);
                    ven.Levy2Percentage = SdlDB.DataSetGetFloat(dr[124]);
                    // A NULL levy flag means false, and a NULL levy rate type means 1 for both
                    // levies.
                    ven.Levy1AccomOnly = dr[125] != null && dr[125] != System.DBNull.Value && System.Convert.ToBoolean(dr[125]);
                    ven.Levy2AccomOnly = dr[126] != null && dr[126] != System.DBNull.Value && System.Convert.ToBoolean(dr[126]);
                    ven.Levy1RateType = dr[127] == null || dr[127] == System.DBNull.Value ? 1 : System.Convert.ToInt32(dr[127]);
                    ven.Levy2RateType = dr[128] == null || dr[128] == System.DBNull.Value ? 1 : System.Convert.ToInt32(dr[128]);

                    ven.TaxName = SdlDB.DataSetGetString(dr[129]);
                    ven.AllowInvoiceCancel = dr[130] != null && dr[130] != System.DBNull.Value && System.Convert.ToBoolean(dr[130]);
                    ven.InvoiceSummaryDisplayed = dr[131] != null && dr[131] != System.DBNull.Value && System.Convert.ToBoolean(dr[131]);
                    ven.CompanyRegNo = SdlDB.DataSetGetString(dr[132]);
                    ven.VATRegNo = SdlDB.DataSetGetString(dr[133]);
                    ven.ApplyLevy1OnPackageExtras = dr[134] != null && dr[134] != System.DBNull.Value && System.Convert.ToBoolean(dr[134]);
                    ven.ApplyLevy2OnPackageExtras = dr[135] != null && dr[135] != System.DBNull.Value && System.Convert.ToBoolean(dr[135]);

                    // NULL invoice headings fall back to the literal texts "Tax Invoice",
                    // "Invoice" and "Levy", so templates always get a non-NULL heading from here.
                    ven.InvoiceHeader = dr[136] == null || dr[136] == System.DBNull.Value ? "Tax Invoice" : System.Convert.ToString(dr[136]);
                    ven.ProFormaHeader = dr[137] == null || dr[137] == System.DBNull.Value ? "Invoice" : System.Convert.ToString(dr[137]);
                    ven.LevyHeading = dr[138] == null || dr[138] == System.DBNull.Value ? "Levy" : System.Convert.ToString(dr[138]);
                    ven.InvoiceMessage = SdlDB.DataSetGetString(dr[139]);
                    ven.ProFormaMessage = SdlDB.DataSetGetString(dr[140]);

                    ven.BankName = SdlDB.DataSetGetString(dr[141]);
                    ven.BankBranchName = SdlDB.DataSetGetString(dr[142]);
                    ven.BankBranchCode = SdlDB.DataSetGetString(dr[143]);
                    ven.BankAccountHolder = SdlDB.DataSetGetString(dr[144]);
                    ven.BankAccountNumber = SdlDB.DataSetGetString(dr[145]);
                    ven.BankSwiftCode = SdlDB.DataSetGetString(dr[146]);

                    // The banking and cancel display switches default to false when NULL, each
                    // read through Convert.ToBoolean.
                    ven.InvoiceBanking = dr[147] != null && dr[147] != System.DBNull.Value && System.Convert.ToBoolean(dr[147]);
                    ven.ProFormaBanking = dr[148] != null && dr[148] != System.DBNull.Value && System.Convert.ToBoolean(dr[148]);
                    ven.InvoiceCancel = dr[149] != null && dr[149] != System.DBNull.Value && System.Convert.ToBoolean(dr[149]);
                    ven.ProFormaCancel = dr[150] != null && dr[150] != System.DBNull.Value && System.Convert.ToBoolean(dr[150]);
                    ven.DefaultRateNameID = SdlDB.DataSetGetId(dr[151]);

                    ven.BookingComHotelCode = SdlDB.DataSetGetString(dr[152]);
                    ven.BookingComPassword = SdlDB.DataSetGetString(dr[153]);
                    ven.BookingComUserName = SdlDB.DataSetGetString(dr[154]);
                    ven.DepositDueDays = SdlDB.DataSetGetId(dr[155]);
                    // A NULL DepositDueFromDateCreated means true, while a NULL EnforceCC means
                    // false.
                    ven.DepositDueFromDateCreated = dr[156] == null || dr[156] == System.DBNull.Value || System.Convert.ToBoolean(dr[156]);
                    ven.EnforceCC = dr[157] != null && dr[157] != System.DBNull.Value && System.Convert.ToBoolean(dr[157]);

                    ven.ReservationText1 = SdlDB.DataSetGetString(dr[158]);
                    ven.ReservationText2 = SdlDB.DataSetGetString(dr[159]);
                    ven.ReservationText3 = SdlDB.DataSetGetString(dr[160]);
                    ven.ReservationText4 = SdlDB.DataSetGetString(dr[161]);

                    retVal.Add(ven);
                }
            }
            catch (Exception ex)
            {
                // Failures can come from Open, Fill or the mapping, so the connection may or may
                // not be open here. The original error is kept as InnerException under a fixed
                // message.
                if (mycon.State == ConnectionState.Open) mycon.Close();
                throw new Exception("SdlVenue : Error in Venues table, could not load Venues...", ex);
            }
            return retVal.ToArray();
        }

        /// <summary>
        /// Projects the channel's venues (or all venues, for a channel of zero or less) into
        /// VenueInfo records. List members are converted through SdlDB.ToList and bitmaps through
        /// SdlVenue.ConvertBitmap. Nothing found gives an empty array.
        /// </summary>
        public static SdlVenue.VenueInfo[] LoadAllVenueInfo(int pChannelID)
        {
            SdlVenue[] venues = loadChannelVenues(pChannelID);
            List<SdlVenue.VenueInfo> vInfo = new List<SdlVenue.VenueInfo>();
            SdlVenue.VenueInfo ven;
            ven = new SdlVenue.VenueInfo();
            if (venues != null && venues.Length > 0)
            {
                for (int i = 0; i < venues.Length; i++)
                {
                    ven.VenueID = venues[i].VenueID;
                    ven.Rooms = venues[i].Rooms;
                    ven.Name = venues[i].Name;
                    ven.Website = venues[i].Website;
                    ven.PostalAddress = venues[i].PostalAddress;
                    ven.PostalProv = venues[i].PostalProv;
                    ven.PostalCode = venues[i].PostalCode;
                    ven.PostalCity = venues[i].PostalCity;
                    ven.PostalCountryID = venues[i].PostalCountryID;
                    ven.PhysicalAddress = venues[i].PhysicalAddress;
                    ven.PhysicalProv = venues[i].PhysicalProv;
                    ven.PhysicalCode = venues[i].PhysicalCode;
                    ven.PhysicalCity = venues[i].PhysicalCity;
                    ven.PhysicalCountryID = venues[i].PhysicalCountryID;
                    ven.AdminLastname = venues[i].AdminLastname;
                    ven.AdminFirstname = venues[i].AdminFirstname;
                    ven.AdminCell = venues[i].AdminCell;
                    ven.AdminTell = venues[i].AdminTell;
                    ven.AdminFax = venues[i].AdminFax;
                    ven.AdminEmail = venues[i].AdminEmail;
                    ven.TechicalLastname = venues[i].TechicalLastname;
                    ven.TechicalFirstname = venues[i].TechicalFirstname;
                    ven.TechicalCell = venues[i].TechicalCell;
                    ven.TechicalTell = venues[i].TechicalTell;
                    ven.TechicalFax = venues[i].TechicalFax;
                    ven.TechicalEmail = venues[i].TechicalEmail;
                    ven.MaxGuests = venues[i].MaxGuests;
                    // Location, FacilitiesProvided and ExtWebsites are passed through SdlDB.ToList
                    // instead of being assigned directly.
                    ven.Location = SdlDB.ToList<string>(venues[i].Location);
                    ven.VenueType = venues[i].VenueType;
                    ven.SinglesFrom = venues[i].SinglesFrom;
                    ven.SharingFrom = venues[i].SharingFrom;
                    ven.DormsFrom = venues[i].DormsFrom;
                    ven.ChildPolicy = venues[i].ChildPolicy;
                    ven.StarGrading = venues[i].StarGrading;
                    ven.WebDescriptionShort = venues[i].WebDescriptionShort;
                    ven.TermsAndConditions = venues[i].TermsAndConditions;
                    ven.Attractions = venues[i].Attractions;
                    ven.EventsActivities = venues[i].EventsAcivities;
                    ven.FacilitiesProvided = SdlDB.ToList<string>(venues[i].FacilitiesProvided);
                    ven.LanguagesSpoken = venues[i].LanguagesSpoken;
                    ven.TimeArrive = venues[i].TimeArrive;
                    ven.TimeDepart = venues[i].TimeDepart;
                    ven.Latitude = venues[i].Latitude;
                    ven.Longitude = venues[i].Longitude;
                    ven.Directions = venues[i].Directions;
                    ven.WebCancellationPolicy = venues[i].WebCancellationPolicy;
                    ven.DistFromAirport = venues[i].DistFromAirport;
                    ven.AirportName = venues[i].AirportName;
                    ven.ExtWebsites = SdlDB.ToList<string>(venues[i].ExtWebsites);
                    // Each of the five bitmaps goes through SdlVenue.ConvertBitmap before being
                    // stored, including the null ones left by loadAll for empty image columns.
                    ven.LogoImage = SdlVenue.ConvertBitmap(venues[i].LogoImage);
                    ven.MainImage = SdlVenue.ConvertBitmap(venues[i].MainImage);
                    ven.SmallImage = SdlVenue.ConvertBitmap(venues[i].SmallImage);
                    ven.RoomsImage = SdlVenue.ConvertBitmap(venues[i].RoomsImage);
                    ven.FacilitiesImage = SdlVenue.ConvertBitmap(venues[i].FacilitiesImage);
                    // The deposit is not taken from the loaded venue. GetDepositPercentage is
                    // called with account -1, so it reads the channel row when the channel shows
                    // multiple venues and the venue-channel row otherwise, opening further
                    // connections for every venue.
                    ven.DepositPercentage = GetDepositPercentage(venues[i].VenueID, pChannelID, -1);
                    ven.WebsiteBackgroundColor = venues[i].WebsiteBackgroundColor;
                    ven.WebsitePanelColor = venues[i].WebsitePanelColor;
                    ven.WebsitePanelFontColor = venues[i].WebsitePanelFontColor;
                    ven.WebsiteGridHeaderColor = venues[i].WebsiteGridHeaderColor;
                    ven.WebsiteGridHeaderFontColor = venues[i].WebsiteGridHeaderFontColor;
                    ven.WebsiteBackgroundColorLoaded = venues[i].WebsiteBackgroundColorLoaded;
                    ven.WebsiteVenueNameColorLoaded = venues[i].WebsiteVenueNameColorLoaded;
                    ven.WebsitePanelColorLoaded = venues[i].WebsitePanelColorLoaded;
                    ven.WebsitePanelFontColorLoaded = venues[i].WebsitePanelFontColorLoaded;
                    ven.WebsiteGridHeaderColorLoaded = venues[i].WebsiteGridHeaderColorLoaded;
                    ven.WebsiteGridHeaderFontColorLoaded = venues[i].WebsiteGridHeaderFontColorLoaded;

                    vInfo.Add(ven);
                }
            }
            return vInfo.ToArray();
        }

        /// <summary>
        /// Overwrites the caller's array slots 0 to min(pVenue.Length, venues.Length) - 1 with new
        /// SdlVenue copies of the channel's venues, in Name order. For example, 3 slots and 5
        /// venues copy the first 3; 5 slots and 2 venues leave slots 2 to 4 untouched. It returns
        /// true whenever pVenue is not null, even if nothing was copied.
        /// </summary>
        public static bool loadVenueInfo(int pChannelID, ref SdlVenue[] pVenue)
        {
            SdlVenue[] venues = loadChannelVenues(pChannelID);
            if (pVenue != null && pVenue.Length > 0)
            {
                for (int i = 0; venues != null && i < pVenue.Length && i < venues.Length; i++)
                {
                    // Only the members assigned below are copied. The list and bitmap members are
                    // reference assignments, so the copy shares those objects with the freshly
                    // loaded venue.
                    SdlVenue ven = new SdlVenue();
                    ven.VenueID = venues[i].VenueID;
                    ven.Rooms = venues[i].Rooms;
                    ven.Name = venues[i].Name;
                    ven.Website = venues[i].Website;
                    ven.PostalAddress = venues[i].PostalAddress;
                    ven.PostalProv = venues[i].PostalProv;
                    ven.PostalCode = venues[i].PostalCode;
                    ven.PostalCity = venues[i].PostalCity;
                    ven.PostalCountryID = venues[i].PostalCountryID;
                    ven.PhysicalAddress = venues[i].PhysicalAddress;
                    ven.PhysicalProv = venues[i].PhysicalProv;
                    ven.PhysicalCode = venues[i].PhysicalCode;
                    ven.PhysicalCity = venues[i].PhysicalCity;
                    ven.PhysicalCountryID = venues[i].PhysicalCountryID;
                    ven.AdminLastname = venues[i].AdminLastname;
                    ven.AdminFirstname = venues[i].AdminFirstname;
                    ven.AdminCell = venues[i].AdminCell;
                    ven.AdminTell = venues[i].AdminTell;
                    ven.AdminFax = venues[i].AdminFax;
                    ven.AdminEmail = venues[i].AdminEmail;
                    ven.TechicalLastname = venues[i].TechicalLastname;
                    ven.TechicalFirstname = venues[i].TechicalFirstname;
                    ven.TechicalCell = venues[i].TechicalCell;
                    ven.TechicalTell = venues[i].TechicalTell;
                    ven.TechicalFax = venues[i].TechicalFax;
                    ven.TechicalEmail = venues[i].TechicalEmail;
                    ven.MaxGuests = venues[i].MaxGuests;
                    ven.Location = venues[i].Location;
                    ven.VenueType = venues[i].VenueType;
                    ven.SinglesFrom = venues[i].SinglesFrom;
                    ven.SharingFrom = venues[i].SharingFrom;
                    ven.DormsFrom = venues[i].DormsFrom;
                    ven.ChildPolicy = venues[i].ChildPolicy;
                    ven.StarGrading = venues[i].StarGrading;
                    ven.WebDescriptionShort = venues[i].WebDescriptionShort;
                    ven.TermsAndConditions = venues[i].TermsAndConditions;
                    ven.Attractions = venues[i].Attractions;
                    ven.FacilitiesProvided = venues[i].FacilitiesProvided;
                    ven.LanguagesSpoken = venues[i].LanguagesSpoken;
                    ven.TimeArrive = venues[i].TimeArrive;
                    ven.TimeDepart = venues[i].TimeDepart;
                    ven.Latitude = venues[i].Latitude;
                    ven.Longitude = venues[i].Longitude;
                    ven.Directions = venues[i].Directions;
                    ven.WebCancellationPolicy = venues[i].WebCancellationPolicy;
                    ven.DistFromAirport = venues[i].DistFromAirport;
                    ven.AirportName = venues[i].AirportName;
                    ven.ExtWebsites = venues[i].ExtWebsites;
                    ven.LogoImage = venues[i].LogoImage;
                    ven.MainImage = venues[i].MainImage;
                    ven.SmallImage = venues[i].SmallImage;
                    ven.RoomsImage = venues[i].RoomsImage;
                    ven.FacilitiesImage = venues[i].FacilitiesImage;
                    ven.WebsiteBackgroundColor = venues[i].WebsiteBackgroundColor;
                    ven.WebsitePanelColor = venues[i].WebsitePanelColor;
                    ven.WebsitePanelFontColor = venues[i].WebsitePanelFontColor;
                    ven.WebsiteGridHeaderColor = venues[i].WebsiteGridHeaderColor;
                    ven.WebsiteGridHeaderFontColor = venues[i].WebsiteGridHeaderFontColor;
                    ven.WebsiteBackgroundColorLoaded = venues[i].WebsiteBackgroundColorLoaded;
                    ven.WebsiteVenueNameColorLoaded = venues[i].WebsiteVenueNameColorLoaded;
                    ven.WebsitePanelColorLoaded = venues[i].WebsitePanelColorLoaded;
                    ven.WebsitePanelFontColorLoaded = venues[i].WebsitePanelFontColorLoaded;
                    ven.WebsiteGridHeaderColorLoaded = venues[i].WebsiteGridHeaderColorLoaded;
                    ven.WebsiteGridHeaderFontColorLoaded = venues[i].WebsiteGridHeaderFontColorLoaded;

                    pVenue[i] = ven;
                }
            }
            return pVenue != null;
        }

        /// <summary>
        /// A narrower channel query with an optional free-text filter. Images are kept as raw byte
        /// arrays instead of Bitmaps, and the result is ordered by Name. A channel ID of zero or
        /// less returns an empty array without opening a connection.
        /// </summary>
        public static SdlVenue.VenueInfoFiltered[] LoadChannelVenuesFiltered(int pChannelID, string pFilter)
        {
            string location = "";
            string sqlString;
            SqlCommand sqlCmd;
            SqlConnection mycon = SdlDB.newConnection();
            List<SdlVenue.VenueInfoFiltered> retVal = new List<SdlVenue.VenueInfoFiltered>();
            SdlVenue.VenueInfoFiltered ven;
            DataSet ds = new DataSet();

            try
            {
                if (pChannelID <= 0) return retVal.ToArray();
                // Requires a positive channel and restricts venues through SdVenueChannels. The
                // selected columns are positions 0 to 22 in the mapping below.
                sqlString = "SELECT VenueID,Rooms,Name,Website,PhysicalAddress,PhysicalProv,PhysicalCode,PhysicalCity,PhysicalCountryID,MaxGuests,Location,VenueType,SinglesFrom,DormsFrom,SharingFrom,StarGrading,WebDescriptionShort,Directions,LogoImage,MainImage,SmallImage,RoomsImage,FacilitiesImage FROM SdVenues WHERE VenueID IN (SELECT VenueID FROM SdVenueChannels WHERE ChannelID = " + pChannelID + ")";
                if (!string.IsNullOrEmpty(pFilter))
                {
                    // The single @Filter parameter is matched against name, address, province,
                    // postal code and city, so a hit in any one of the five keeps the venue.
                    sqlString += " AND (Name LIKE @Filter OR PhysicalAddress LIKE @Filter OR PhysicalProv LIKE @Filter OR PhysicalCode LIKE @Filter OR PhysicalCity LIKE @Filter)";
                }
                sqlString += " ORDER BY Name";

                mycon.Open();
                sqlCmd = new SqlCommand(sqlString, mycon);
                sqlCmd.CommandTimeout = 0;
                // The filter is wrapped as "%text%", so "cape" matches "Cape Town" or "Escape
                // Lodge" under the column's collation. A % or _ typed by the user keeps its LIKE
                // wildcard meaning.
                if (!string.IsNullOrEmpty(pFilter)) sqlCmd.Parameters.Add("@Filter", SqlDbType.NVarChar).Value = "%" + pFilter + "%";
                SqlDataAdapter adapter = new SqlDataAdapter(sqlCmd);

                adapter.Fill(ds);

                mycon.Close();

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    ven = new SdlVenue.VenueInfoFiltered();

                    ven.VenueID = SdlDB.DataSetGetId(dr[0]);
                    ven.Rooms = SdlDB.DataSetGetId(dr[1]);
                    ven.Name = SdlDB.DataSetGetString(dr[2]);
                    ven.Website = SdlDB.DataSetGetString(dr[3]);
                    ven.PhysicalAddress = SdlDB.DataSetGetString(dr[4]);
                    ven.PhysicalProv = SdlDB.DataSetGetString(dr[5]);
                    ven.PhysicalCode = SdlDB.DataSetGetString(dr[6]);
                    ven.PhysicalCity = SdlDB.DataSetGetString(dr[7]);
                    ven.PhysicalCountryID = SdlDB.DataSetGetId(dr[8]);
                    ven.MaxGuests = dr[9] == null || dr[9] == System.DBNull.Value ? 0 : System.Convert.ToInt32(dr[9]); ;

                    location = "";
                    location = SdlDB.DataSetGetString(dr[10]);
                    // Location is created when the new record has no list yet, then filled with
                    // the same untrimmed comma split used in loadAll.
                    if (ven.Location == null) ven.Location = new List<string>();
                    ven.Location.AddRange(location.Split(','));

                    ven.VenueType = SdlDB.DataSetGetString(dr[11]);
                    ven.SinglesFrom = SdlDB.DataSetGetDecimal(dr[12]);
                    ven.DormsFrom = SdlDB.DataSetGetDecimal(dr[13]);
                    ven.SharingFrom = SdlDB.DataSetGetDecimal(dr[14]);
                    ven.StarGrading = dr[15] == null || dr[15] == System.DBNull.Value ? 0 : System.Convert.ToInt32(dr[15]);
                    ven.WebDescriptionShort = SdlDB.DataSetGetString(dr[16]);
                    ven.Directions = SdlDB.DataSetGetString(dr[17]);

                    // Blobs are stored as-is without decoding, so an invalid image does not abort
                    // this load the way it does in loadAll.
                    if (dr[18] != null && dr[18] != System.DBNull.Value)
                    {
                        ven.LogoImage = (byte[])dr[18];
                    }
                    else
                    {
                        ven.LogoImage = null;
                    }
                    if (dr[19] != null && dr[19] != System.DBNull.Value)
                    {
                        ven.MainImage = (byte[])dr[19];
                    }
                    else
                    {
                        ven.MainImage = null;
                    }
                    if (dr[20] != null && dr[20] != System.DBNull.Value)
                    {
                        ven.SmallImage = (byte[])dr[20];
                    }
                    else
                    {
                        ven.SmallImage = null;
                    }
                    if (dr[21] != null && dr[21] != System.DBNull.Value)
                    {
                        ven.RoomsImage = (byte[])dr[21];
                    }
                    else
                    {
                        ven.RoomsImage = null;
                    }
                    if (dr[22] != null && dr[22] != System.DBNull.Value)
                    {
                        ven.FacilitiesImage = (byte[])dr[22];
                    }
                    else
                    {
                        ven.FacilitiesImage = null;
                    }
                     
                    retVal.Add(ven);
                }
            }
            catch (Exception ex)
            {
                if (mycon.State == ConnectionState.Open) mycon.Close();
                throw new Exception("SdlVenue : Error in Venues table, could not load Venues...", ex);
            }
            return retVal.ToArray();
        }

        /// <summary>
        /// A channel of zero or less is never authorised. With a positive venue ID, that exact
        /// venue-channel link must exist; with a venue ID of zero or less, any venue linked to the
        /// channel counts. For example, channel 5 with venue 0 is true if channel 5 has any venue.
        /// </summary>
        public static bool IsAuthorised(int pVenueID, int pChannelID)
        {
            if (pChannelID <= 0) return false;

            string filter = " WHERE ChannelID = " + pChannelID;
            if (pVenueID > 0)
                filter += " AND  VenueID = " + pVenueID;

            return SdlDB.countRows("SdVenueChannels", filter, SdlDB.newConnection()) > 0;
        }

        /// <summary>
        /// Counts the rooms at a venue that share the product type of prodID and are free on
        /// pDate's calendar day. A prodID of zero or less returns 0 without querying.
        /// </summary>
        public static int countAvailProducts(DateTime pDate, int venueID, int prodID)
        {
            int retVal = 0;
            string sqlString;
            SqlCommand sqlCmd;
            SqlDataReader sqlRead;
            SqlConnection connection = SdlDB.newConnection();
            if (prodID <= 0) return 0;
            try
            {
                // The inner TOP 1 looks up prodID's product type. If prodID has no row at this
                // venue, that lookup yields NULL and the count is 0. The spliced
                // AvailabilityString condition picks the blocking reservations and uses the
                // @StartDate and @EndDate parameters added next.
                sqlString = "SELECT (SELECT COUNT(*) FROM SdRooms WHERE VenueID=" + venueID + " AND ProductTypeID=(SELECT TOP 1 ProductTypeID FROM SdRooms WHERE VenueID=" + venueID + " AND ProductID=" + prodID + ") and ProductID not in (SELECT ProductID FROM SdReservations WHERE " + SdlReservation.AvailabilityString(venueID) + "))";
                sqlCmd = new SqlCommand(sqlString, connection);
                sqlCmd.Parameters.Add("@StartDate", SqlDbType.DateTime).Value = pDate.Date;
                // The window runs from midnight of pDate to midnight of the following day, so one
                // calendar day is checked whatever time pDate carries.
                sqlCmd.Parameters.Add("@EndDate", SqlDbType.DateTime).Value = pDate.AddDays(1).Date;
                sqlCmd.CommandTimeout = 0;
                connection.Open();
                sqlRead = sqlCmd.ExecuteReader();
                if (sqlRead.Read())
                {
                    retVal = sqlRead.GetInt32(0);
                }
                sqlRead.Close();
                connection.Close();
            }
            catch (Exception ex)
            {
                connection.Close();
                throw new Exception("Could not count products", ex);
            }
            if (retVal < 0) retVal = 0;
            return retVal;
        }

        /// <summary>
        /// Returns the room count per product type when every type at the venue has the same count,
        /// and 0 otherwise. For example, types with 4, 4 and 4 rooms give 4, while 4, 4 and 6 give
        /// 0. A venue with no rooms, or a negative ID, also gives 0.
        /// </summary>
        public static int GetActivityMaxPax(int pVenueID)
        {
            if (pVenueID < 0) return 0;
            int retVal = 0;
            bool first = true;
            string sqlString;
            SqlCommand sqlCmd;
            SqlDataReader sqlRead;
            SqlConnection connection = SdlDB.newConnection();
            try
            {
                // One row per product type holding that type's room count. The group order does
                // not matter because only equality with the first count is tested.
                sqlString = "SELECT COUNT(ProductTypeID) FROM SdRooms WHERE VenueID = @VenueID GROUP BY ProductTypeID";
                sqlCmd = new SqlCommand(sqlString, connection);
                sqlCmd.Parameters.Add("@VenueID", SqlDbType.Int).Value = pVenueID;
                connection.Open();
                sqlRead = sqlCmd.ExecuteReader();
                while (sqlRead.Read())
                {
                    if (first)
                    {
                        first = false;
                        retVal = sqlRead.GetInt32(0);
                    }
                    else
                    {
                        // The first count that differs resets the result to 0 and stops reading,
                        // so a mix of type sizes never yields a partial maximum.
                        if (retVal != sqlRead.GetInt32(0))
                        {
                            retVal = 0;
                            break;
                        }
                    }
                }
                sqlRead.Close();
                connection.Close();
            }
            catch (Exception ex)
            {
                connection.Close();
                throw new Exception("Could not get max pax", ex);
            }
            return retVal;
        }

        /// <summary>
        /// One bookable time slot per product type: the display time, the always-visible flag and a
        /// guest figure capped by the caller's maximum.
        /// </summary>
        [Serializable]
        public struct activityProduct
        {
            public int Guests;
            public int ProductTypeID;
            public DateTime StartTime;
            public bool FixedDisplay;
        }

        /// <summary>
        /// Lists a venue's activity slots for one day with how many bookings each slot's product
        /// type already has. A negative venue ID returns null rather than an empty list.
        /// </summary>
        public static List<activityProduct> GetAvailActivityProducts(DateTime pDate, int pVenueID, int pMaxPax)
        {
            if (pVenueID < 0) return null;
            List<activityProduct> retVal = new List<activityProduct>();
            SdlVenues.activityProduct prod;
            string[] sTime;
            string sqlString;
            SqlCommand sqlCmd;
            SqlDataReader sqlRead;
            SqlConnection connection = SdlDB.newConnection();
            int maxSlots = 0;
            try
            {
                // The batch first copies the reservations that are active, not temporary and not
                // no-shows and that span @Date (arrival on or before it, departure after it) into
                // #TempResers, then drops that table at the end. Only the middle SELECT returns
                // rows.
                sqlString = "SELECT ProductID,DateArrival,DateDeparture INTO #TempResers FROM SdReservations WHERE VenueID = @VenueID AND DateArrival<=@Date AND DateDeparture>@Date AND IsActive=" + SdlDB.SQLBoolean(true) + " AND IsTempStorage=" + SdlDB.SQLBoolean(false) + " AND NoShow=" + SdlDB.SQLBoolean(false);
                // NumBooked counts the temp reservations whose room has this product type. Rows
                // are grouped by type, DisplayTime and AlwaysVisible, so one type with two display
                // times yields two rows carrying the same count.
                sqlString += " SELECT mR.ProductTypeID, mR.DisplayTime, mR.AlwaysVisible, (SELECT COUNT(*) " +
                                        " FROM #TempResers " +
                                        " WHERE DateDeparture>@Date " +
                                        " AND DateArrival<=@Date " +
                                        " AND (SELECT ProductTypeID FROM SdRooms WHERE ProductID= #TempResers.ProductID AND VenueID = @VenueID) = mR.ProductTypeID) AS NumBooked" +
                        " FROM SdRooms AS mR WHERE mR.VenueID = @VenueID GROUP BY mR.ProductTypeID, mR.DisplayTime, mR.AlwaysVisible ORDER BY mR.DisplayTime; DROP TABLE #TempResers;";
                sqlCmd = new SqlCommand(sqlString, connection);
                sqlCmd.Parameters.Add("@Date", SqlDbType.DateTime).Value = pDate.Date;
                sqlCmd.Parameters.Add("@VenueID", SqlDbType.Int).Value = pVenueID;
                sqlCmd.CommandTimeout = 0;
                connection.Open();
                sqlRead = sqlCmd.ExecuteReader();
                while (sqlRead.Read())
                {
                    prod = new SdlVenues.activityProduct();
                    prod.ProductTypeID = SdlDB.SQLGetId(sqlRead, 0);
                    
                    // DisplayTime must be text of the form hours:minutes. "09:30" gives hour 9 and
                    // minute 30; a value without a colon throws and is rethrown as "Could not get
                    // activities".
                    sTime = sqlRead.GetString(1).Split(':');
                    // The date part of StartTime comes from the machine clock's current day, not
                    // from pDate; only the hour and minute come from the row.
                    prod.StartTime = new DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, System.DateTime.Now.Day, System.Convert.ToInt32(sTime[0]), System.Convert.ToInt32(sTime[1]), 0);
                    prod.FixedDisplay = !sqlRead.IsDBNull(2) && sqlRead.GetBoolean(2);
                    maxSlots = sqlRead.GetInt32(3);
                    // The booked count is capped at pMaxPax, so 7 bookings with pMaxPax 5 give
                    // Guests 5, and 3 bookings give 3.
                    prod.Guests = maxSlots > pMaxPax ? pMaxPax : maxSlots;
                    retVal.Add(prod);
                }
                sqlRead.Close();
                connection.Close();
            }
            catch (Exception ex)
            {
                connection.Close();
                throw new Exception("Could not get activities", ex);
            }
            return retVal;
        }

        /// <summary>
        /// Delegates to the GetActivityFirstAvailDate stored procedure. Only when the first column
        /// of the first row is non-NULL is pDate replaced with that value and true returned;
        /// otherwise pDate is left as passed and false is returned. pNext is sent as a bit.
        /// </summary>
        public static bool GetFirstAvailableDate(ref DateTime pDate, int pVenueID, int pGuests, int pMaxPax, bool pNext)
        {
            bool retVal = false;
            SqlCommand sqlCmd;
            SqlDataReader sqlRead;
            SqlConnection connection = SdlDB.newConnection();
            try
            {
                sqlCmd = new SqlCommand("GetActivityFirstAvailDate", connection);              
                sqlCmd.Parameters.Add("@Date", SqlDbType.DateTime).Value = pDate.Date;
                sqlCmd.Parameters.Add("@VenueID", SqlDbType.Int).Value = pVenueID;
                sqlCmd.Parameters.Add("@Guests", SqlDbType.Int).Value = pGuests;
                sqlCmd.Parameters.Add("@MaxPax", SqlDbType.Int).Value = pMaxPax;
                sqlCmd.Parameters.Add("@Next", SqlDbType.Bit).Value = pNext;
                sqlCmd.CommandType = CommandType.StoredProcedure;
                connection.Open();
                sqlRead = sqlCmd.ExecuteReader();
                if (sqlRead.Read())
                {
                    if (!sqlRead.IsDBNull(0))
                    {
                        retVal = true;
                        pDate = sqlRead.GetDateTime(0);
                    }
                }
                sqlRead.Close();
                connection.Close();
            }
            catch (Exception ex)
            {
                connection.Close();
                throw new Exception("Could not get first available activity date", ex);
            }
            return retVal;
        }

        /// <summary>
        /// Per-day free count produced by GetAvailRoomCountByDay; the count can be negative,
        /// because bookings are subtracted without a floor.
        /// </summary>
        [Serializable]
        public struct availRoomCountByDay
        {
            public DateTime Date;
            public int CountAvail;
        }

        /// <summary>
        /// Internal holder for one reservation group: how many reservations share an exact arrival
        /// and departure pair.
        /// </summary>
        private struct dailyDetails
        {
            public int Count;
            public DateTime ArrivalDate;
            public DateTime DepartureDate;
        }

        /// <summary>
        /// Returns one entry per calendar day from pStartDate to pEndDate. Each starts at
        /// pRoomTypeCount, and every reservation group covering that day is subtracted. A negative
        /// venue ID returns null.
        /// </summary>
        public static List<availRoomCountByDay> GetAvailRoomCountByDay(DateTime pStartDate, DateTime pEndDate, int pVenueID, int pRoomTypeCount)
        {
            if (pVenueID < 0) return null;
            List<availRoomCountByDay> retVal = new List<availRoomCountByDay>();
            availRoomCountByDay pod = new availRoomCountByDay();
            string sqlString;
            SqlCommand sqlCmd;
            SqlDataReader sqlRead;
            SqlConnection connection = SdlDB.newConnection();
            List<dailyDetails> dDetails = new List<dailyDetails>();
            dailyDetails det = new dailyDetails();
            try
            {
                // Reads reservations that overlap the range (departure after the start, arrival on
                // or before the end) and are active, not temporary and not no-shows, grouped by
                // identical arrival and departure so each row carries a count.
                sqlString = "SELECT COUNT(ReservationID) AS [Count], DateArrival, DateDeparture FROM SdReservations WHERE VenueID = @VenueID AND DateDeparture>@StartDate AND DateArrival<=@EndDate AND IsActive=1 AND IsTempStorage=0 AND NoShow=0 GROUP BY DateArrival, DateDeparture";
                sqlCmd = new SqlCommand(sqlString, connection);
                sqlCmd.Parameters.Add("@StartDate", SqlDbType.DateTime).Value = pStartDate.Date;
                sqlCmd.Parameters.Add("@EndDate", SqlDbType.DateTime).Value = pEndDate.Date;
                sqlCmd.Parameters.Add("@VenueID", SqlDbType.Int).Value = pVenueID;
                connection.Open();
                sqlRead = sqlCmd.ExecuteReader();
                while (sqlRead.Read())
                {
                    det = new dailyDetails();
                    det.Count = sqlRead.GetInt32(0);
                    det.ArrivalDate = sqlRead.GetDateTime(1);
                    det.DepartureDate = sqlRead.GetDateTime(2);
                    dDetails.Add(det);
                }
                // The loop compares full DateTime values. A pStartDate at 10:00 with a pEndDate at
                // 00:00 on the last day stops before that day, while times of day never affect the
                // Date stored in each entry.
                for (DateTime cDate = pStartDate; cDate <= pEndDate; cDate = cDate.AddDays(1))
                {
                    pod = new availRoomCountByDay();
                    pod.Date = cDate.Date;
                    pod.CountAvail = pRoomTypeCount;
                    foreach (dailyDetails det2 in dDetails)
                    {
                        // A stay occupies its arrival day up to the day before departure. With 10
                        // rooms and a group of 3 arriving on the 1st and leaving on the 3rd, the
                        // 1st and 2nd show 7 and the 3rd shows 10.
                        if (det2.ArrivalDate.Date <= cDate.Date && det2.DepartureDate.Date > cDate.Date)
                            pod.CountAvail -= det2.Count;
                    }
                    retVal.Add(pod);
                }
                sqlRead.Close();
                connection.Close();
            }
            catch (Exception ex)
            {
                connection.Close();
                throw new Exception("Could not count product types", ex);
            }
            return retVal;
        }

        /// <summary>
        /// One day's availability list, holding a free count for each room type defined at the
        /// venue.
        /// </summary>
        [Serializable]
        public struct availProdTypeByDay
        {
            public DateTime Date;
            public List<availProdType> Products;
        }

        [Serializable]
        public struct availProdType
        {
            public int Count;
            public int ProductTypeID;
            public string ProductTypeName;
        }

        /// <summary>
        /// Returns one availProdTypeByDay per day from startDate to endDate inclusive, each holding
        /// free counts per room type taken from SdRoomTypes.RoomCount minus that day's bookings. A
        /// negative venue ID returns null.
        /// </summary>
        public static List<availProdTypeByDay> GetAvailProductTypesByDay(DateTime startDate, DateTime endDate, int venueID)
        {
            if (venueID < 0) return null;
            List<availProdTypeByDay> retVal = new List<availProdTypeByDay>();
            SdlVenues.availProdType pod;
            SdlVenues.availProdTypeByDay pod2 = new availProdTypeByDay();
            pod2.Products = new List<availProdType>();
            string sqlString;
            SqlCommand sqlCmd;
            SqlDataReader sqlRead;
            SqlConnection connection = SdlDB.newConnection();
            try
            {
                // The SQL loop adds one day before each SELECT, so each pass emits a separate
                // result set. With @StartDate on the 9th and @EndDate on the 12th, it emits sets
                // for the 10th, 11th and 12th. If startDate is after endDate, the loop emits
                // nothing.
                sqlString = "DECLARE @CurrentDate AS DateTime, @Count AS int SET @CurrentDate = @StartDate; " +
                            "SELECT ProductID,DateArrival,DateDeparture INTO #TempResers FROM SdReservations WHERE VenueID = @VenueID AND DateDeparture>@StartDate AND DateArrival<=@EndDate AND IsActive=" + SdlDB.SQLBoolean(true) + " AND IsTempStorage=" + SdlDB.SQLBoolean(false) + " AND NoShow=" + SdlDB.SQLBoolean(false) + " " +
                            "SET @Count = 0; " +
                            "WHILE (@CurrentDate < @EndDate) " +
                            "BEGIN " +
                            "SET @CurrentDate = DATEADD(DAY, 1, @CurrentDate); " +
                            "SELECT @CurrentDate AS Date, mR.ProductTypeID, mR.ProductTypeName, (RoomCount - (SELECT COUNT(*) FROM #TempResers WHERE DateDeparture>@CurrentDate AND DateArrival<=@CurrentDate AND (SELECT ProductTypeID FROM SdRooms WHERE ProductID= #TempResers.ProductID AND VenueID = @VenueID) = mR.ProductTypeID)) AS NumAvail FROM SdRoomTypes AS mR WHERE mR.VenueID = @VenueID  GROUP BY mR.ProductTypeID, mR.ProductTypeName, mR.RoomCount; " +
                            "end DROP TABLE #TempResers;";

                sqlCmd = new SqlCommand(sqlString, connection);
                // The start is moved back one day because the SQL loop increments @CurrentDate
                // before its first SELECT; this makes the first result set fall on startDate
                // itself.
                sqlCmd.Parameters.Add("@StartDate", SqlDbType.DateTime).Value = startDate.Date.AddDays(-1);
                sqlCmd.Parameters.Add("@EndDate", SqlDbType.DateTime).Value = endDate.Date;
                sqlCmd.Parameters.Add("@VenueID", SqlDbType.Int).Value = venueID;
                sqlCmd.CommandTimeout = 0;
                connection.Open();
                sqlRead = sqlCmd.ExecuteReader();
                while (sqlRead.Read())
                {
                    // The day's date comes from its first row. A day whose result set has no rows
                    // keeps DateTime.MinValue and an empty product list.
                    if (pod2.Date.Ticks == System.DateTime.MinValue.Ticks)
                        pod2.Date = sqlRead.GetDateTime(0);
                    pod = new availProdType();
                    pod.ProductTypeID = SdlDB.SQLGetId(sqlRead, 1);
                    pod.ProductTypeName = sqlRead.IsDBNull(2) ? "" : sqlRead.GetString(2);
                    pod.Count = sqlRead.GetInt32(3);
                    pod2.Products.Add(pod);
                }
                // The first entry is added even when the first result set was empty, or when the
                // batch produced none at all, so the list holds at least one entry.
                retVal.Add(pod2);
                while (sqlRead.NextResult())
                {
                    pod2 = new availProdTypeByDay();
                    pod2.Products = new List<availProdType>();
                    while (sqlRead.Read())
                    {
                        if (pod2.Date.Ticks == System.DateTime.MinValue.Ticks)
                            pod2.Date = sqlRead.GetDateTime(0);
                        // availProdType is a struct, so List.Add stores a copy and reusing the
                        // same local for each row does not alias earlier entries.
                        pod.ProductTypeID = SdlDB.SQLGetId(sqlRead, 1);
                        pod.ProductTypeName = sqlRead.IsDBNull(2) ? "" : sqlRead.GetString(2);
                        pod.Count = sqlRead.GetInt32(3);
                        pod2.Products.Add(pod);
                    }
                    retVal.Add(pod2);
                }
                sqlRead.Close();
                connection.Close();
            }
            catch (Exception ex)
            {
                connection.Close();
                throw new Exception("Could not count product types", ex);
            }
            return retVal;
        }

        /// <summary>
        /// Convenience overload that fixes the channel to 73 and uses SdlDB.newForceLiveConnection
        /// instead of the ordinary connection factory.
        /// </summary>
        public static AvailVenue[] GetLiveAvailVenues(DateTime pArrival, DateTime pDeparture, int pCountryID, string pProvince, string pCity, string pVenueType)
        {
            return GetLiveAvailVenues(pArrival, pDeparture, pCountryID, pProvince, pCity, pVenueType, 73, SdlDB.newForceLiveConnection());
        }
        /// <summary>
        /// Lists venues on the given channel that have at least one room free for the stay, with
        /// optional country, province, city and type filters, ordered by Name. The caller's
        /// connection is opened here and closed before returning, including on failure, so it must
        /// be closed on entry.
        /// </summary>
        public static AvailVenue[] GetLiveAvailVenues(DateTime pArrival, DateTime pDeparture, int pCountryID, string pProvince, string pCity, string pVenueType, int pChannelID, SqlConnection pConn)
        {
            string sqlString;
            SqlCommand sqlCmd;
            SqlDataReader sqlRead;
            SqlConnection connection = pConn;
            AvailVenue ven;
            List<AvailVenue> retVal = new List<AvailVenue>();
            try
            {
                // A channel of zero or less is replaced by 73. A venue qualifies when its count of
                // rooms not blocked by reservations matching the AvailabilityString condition for
                // SdVenues.VenueID is above zero; that condition reads @StartDate and @EndDate.
                sqlString = "SELECT VenueID,Name,Website,VenueType,PhysicalProv,PhysicalCity,SinglesFrom,SharingFrom FROM SdVenues WHERE VenueID IN (SELECT VenueID FROM SdVenueChannels WHERE ChannelID = " + (pChannelID <= 0 ? 73 : pChannelID) + ") AND ((SELECT COUNT(ProductID) FROM SdRooms WHERE VenueID=SdVenues.VenueID AND ProductID NOT IN (SELECT ProductID FROM SdReservations WHERE " + SdlReservation.AvailabilityString("SdVenues.VenueID") + " )) > 0)";
                // The country filter is applied only for a positive ID and is appended as an
                // integer literal.
                if (pCountryID > 0) sqlString += " AND PhysicalCountryID=" + pCountryID;
                if (!string.IsNullOrEmpty(pProvince)) sqlString += " AND PhysicalProv LIKE @Province";
                if (!string.IsNullOrEmpty(pCity)) sqlString += " AND PhysicalCity LIKE @City";
                if (!string.IsNullOrEmpty(pVenueType)) sqlString += " AND VenueType=@VenueType";
                sqlString += " ORDER BY Name";
                connection.Open();
                sqlCmd = new SqlCommand(sqlString, connection);
                sqlCmd.Parameters.Add("@StartDate", SqlDbType.DateTime).Value = pArrival.Date;
                sqlCmd.Parameters.Add("@EndDate", SqlDbType.DateTime).Value = pDeparture.Date;
                // Province and city are prefix matches, so "West" matches "Western Cape" and "West
                // Coast". The venue type must match exactly, subject to the column's collation.
                if (!string.IsNullOrEmpty(pProvince)) sqlCmd.Parameters.Add("@Province", SqlDbType.NVarChar).Value = pProvince + "%";
                if (!string.IsNullOrEmpty(pCity)) sqlCmd.Parameters.Add("@City", SqlDbType.NVarChar).Value = pCity + "%";
                if (!string.IsNullOrEmpty(pVenueType)) sqlCmd.Parameters.Add("@VenueType", SqlDbType.NVarChar).Value = pVenueType;
                sqlRead = sqlCmd.ExecuteReader();
                while (sqlRead.Read())
                {
                    ven = new AvailVenue();
                    ven.VenueID = SdlDB.SQLGetId(sqlRead, 0);
                    ven.Name = sqlRead.IsDBNull(1) ? "" : sqlRead.GetString(1);
                    ven.Website = sqlRead.IsDBNull(2) ? "" : sqlRead.GetString(2);
                    ven.VenueType = sqlRead.IsDBNull(3) ? "" : sqlRead.GetString(3);
                    ven.Province = sqlRead.IsDBNull(4) ? "" : sqlRead.GetString(4);
                    ven.City = sqlRead.IsDBNull(5) ? "" : sqlRead.GetString(5);
                    ven.SinglesFrom = sqlRead.IsDBNull(6) ? 0 : sqlRead.GetDecimal(6);
                    ven.SharingFrom = sqlRead.IsDBNull(7) ? 0 : sqlRead.GetDecimal(7);
                    retVal.Add(ven);
                }
                sqlRead.Close();
                connection.Close();
            }
            catch (Exception ex)
            {
                connection.Close();
                throw new Exception("SdlVenue : Error in Venues table, could not load Venues...", ex);
            }
            return retVal.ToArray();
        }

        /// <summary>
        /// Counts free rooms per product type for a date window, returning boxed availProdType
        /// values in ProductTypeID order. Each count is the number of consecutive rows sharing a
        /// type ID, and the type name comes from the last row of that run.
        /// </summary>
        public static ArrayList getAvailProductTypes(DateTime startDate, DateTime endDate, int venueID)
        {
            int tmp = 0;
            ArrayList retVal = new ArrayList();
            SdlVenues.availProdType pod;
            string sqlString;
            SqlCommand sqlCmd;
            SqlDataReader sqlRead;
            SqlConnection connection = SdlDB.newConnection();
            try
            {
                // The struct fields are set before the loop so the first row is never flushed as a
                // pseudo-type. Its ID of -1 fails the positive test below.
                pod.Count = 0;
                pod.ProductTypeID = -1;
                pod.ProductTypeName = "";
                sqlString = "SELECT ProductTypeID, ProductTypeName FROM SdRooms WHERE VenueID = " + venueID + " AND (ProductID NOT IN (SELECT ProductID FROM SdReservations WHERE " + SdlReservation.AvailabilityString(venueID) + ")) ORDER BY ProductTypeID";
                sqlCmd = new SqlCommand(sqlString, connection);
                sqlCmd.Parameters.Add("@StartDate", SqlDbType.DateTime).Value = startDate.Date;
                sqlCmd.Parameters.Add("@EndDate", SqlDbType.DateTime).Value = endDate.Date;
                sqlCmd.CommandTimeout = 0;
                connection.Open();
                sqlRead = sqlCmd.ExecuteReader();
                while (sqlRead.Read())
                {
                    tmp = SdlDB.SQLGetId(sqlRead, 0);
                    // A run is emitted when the type changes. Rows with types 3, 3 and 5 give (3,
                    // count 2) and then (5, count 1). Only positive IDs are flushed, so a run with
                    // an ID of zero or less is added to the next type's count.
                    if (pod.ProductTypeID > 0 && pod.ProductTypeID != tmp)
                    {
                        retVal.Add(pod);
                        pod.Count = 0;
                        pod.ProductTypeID = -1;
                        pod.ProductTypeName = "";
                    }
                    pod.Count += 1;
                    pod.ProductTypeID = tmp;
                    pod.ProductTypeName = sqlRead.IsDBNull(1) ? "" : sqlRead.GetString(1);
                }
                // Flushes the last run, which the in-loop test cannot emit. No rows leaves the
                // ArrayList empty.
                if (pod.ProductTypeID > 0)
                {
                    retVal.Add(pod);
                }
                sqlRead.Close();
                connection.Close();
            }
            catch (Exception ex)
            {
                connection.Close();
                throw new Exception("Could not count product types", ex);
            }
            return retVal;
        }

        /// <summary>
        /// One free room with its product and type identifiers and names, as returned by
        /// getAvailProducts.
        /// </summary>
        [Serializable]
        public struct availProd
        {
            public int ProductID;
            public int ProductTypeID;
            public string ProductName;
            public string ProductTypeName;
        }

        /// <summary>
        /// Lists the individual rooms at a venue that are free for the window, boxed as availProd
        /// values in an ArrayList with no ORDER BY.
        /// </summary>
        public static ArrayList getAvailProducts(DateTime startDate, DateTime endDate, int venueID)
        {
            ArrayList retVal = new ArrayList();
            SdlVenues.availProd prod;
            string sqlString;
            SqlCommand sqlCmd;
            SqlDataReader sqlRead;
            SqlConnection connection = SdlDB.newConnection();
            try
            {
                // The type name is looked up from SdRoomTypes by venue and type ID. A room whose
                // type has no SdRoomTypes row gets NULL there, which becomes "".
                sqlString = "SELECT ProductID, ProductTypeID, ProductName, (SELECT SdRoomTypes.ProductTypeName FROM SdRoomTypes WHERE SdRoomTypes.VenueID = " + venueID + " AND SdRoomTypes.ProductTypeID=SdRooms.ProductTypeID) FROM SdRooms WHERE VenueID = " + venueID + " AND (ProductID NOT IN (SELECT ProductID FROM SdReservations WHERE " + SdlReservation.AvailabilityString(venueID) + "))";
                sqlCmd = new SqlCommand(sqlString, connection);
                sqlCmd.Parameters.Add("@StartDate", SqlDbType.DateTime).Value = startDate.Date;
                sqlCmd.Parameters.Add("@EndDate", SqlDbType.DateTime).Value = endDate.Date;
                connection.Open();
                sqlRead = sqlCmd.ExecuteReader();
                while (sqlRead.Read())
                {
                    prod.ProductID = SdlDB.SQLGetId(sqlRead, 0);
                    prod.ProductTypeID = SdlDB.SQLGetId(sqlRead, 1);
                    prod.ProductName = sqlRead.IsDBNull(2) ? "" : sqlRead.GetString(2);
                    prod.ProductTypeName = sqlRead.IsDBNull(3) ? "" : sqlRead.GetString(3);
                    retVal.Add(prod);
                }
                sqlRead.Close();
                connection.Close();
            }
            catch (Exception ex)
            {
                connection.Close();
                throw new Exception("Could not count products", ex);
            }
            return retVal;
        }

        /// <summary>
        /// Single-value lookup by VenueID on its own connection; the string getters after it repeat
        /// this shape. No matching row or a NULL column gives 0. GetInt32 does no conversion, so
        /// the column must be int. Failures are rethrown under a fixed message starting "SdlRoom".
        /// </summary>
        public static int geteResPort(int venueID)
        {
            int retVal = 0;
            string sqlString;
            SqlCommand sqlCmd;
            SqlDataReader sqlRead;
            SqlConnection mycon = SdlDB.newConnection();
            try
            {
                mycon.Open();
                sqlString = "SELECT eResPort FROM SdVenues WHERE VenueID=" + venueID.ToString();
                sqlCmd = new SqlCommand(sqlString, mycon);
                sqlRead = sqlCmd.ExecuteReader();
                if (sqlRead.Read())
                {
                    retVal = sqlRead.IsDBNull(0) ? 0 : sqlRead.GetInt32(0);
                }
                sqlRead.Close();
                mycon.Close();
            }
            catch (Exception ex)
            {
                mycon.Close();
                throw new Exception("SdlRoom : Error in Venue table, could not load Venue details...", ex);
            }
            return retVal;
        }//Retrieves eResPort for the specified venue from the database

        /// <summary>
        /// Same one-column lookup returning text. An unknown venue and a NULL column both give "",
        /// and GetString requires a character column.
        /// </summary>
        public static string getIn1HotelCode(int venueID)
        {
            string retVal = "";
            string sqlString;
            SqlCommand sqlCmd;
            SqlDataReader sqlRead;
            SqlConnection mycon = SdlDB.newConnection();
            try
            {
                mycon.Open();
                sqlString = "SELECT In1HotelCode FROM SdVenues WHERE VenueID=" + venueID.ToString();
                sqlCmd = new SqlCommand(sqlString, mycon);
                sqlRead = sqlCmd.ExecuteReader();
                if (sqlRead.Read())
                {
                    retVal = sqlRead.IsDBNull(0) ? "" : sqlRead.GetString(0);
                }
                sqlRead.Close();
                mycon.Close();
            }
            catch (Exception ex)
            {
                mycon.Close();
                throw new Exception("SdlRoom : Error in Venue table, could not load Venue details...", ex);
            }
            return retVal;
        }//Retrieves In1HotelCode for the specified venue from the database

        public static string geteResHotelCode(int venueID)
        {
            string retVal = "";
            string sqlString;
            SqlCommand sqlCmd;
            SqlDataReader sqlRead;
            SqlConnection mycon = SdlDB.newConnection();
            try
            {
                mycon.Open();
                sqlString = "SELECT eResHotelCode FROM SdVenues WHERE VenueID=" + venueID.ToString();
                sqlCmd = new SqlCommand(sqlString, mycon);
                sqlRead = sqlCmd.ExecuteReader();
                if (sqlRead.Read())
                {
                    retVal = sqlRead.IsDBNull(0) ? "" : sqlRead.GetString(0);
                }
                sqlRead.Close();
                mycon.Close();
            }
            catch (Exception ex)
            {
                mycon.Close();
                throw new Exception("SdlRoom : Error in Venue table, could not load Venue details...", ex);
            }
            return retVal;
        }//Retrieves eResHotelCode for the specified venue from the database

        public static string getSiteMinderHotelCode(int venueID)
        {
            string retVal = "";
            string sqlString;
            SqlCommand sqlCmd;
            SqlDataReader sqlRead;
            SqlConnection mycon = SdlDB.newConnection();
            try
            {
                mycon.Open();
                sqlString = "SELECT SiteMinderHotelCode FROM SdVenues WHERE VenueID=" + venueID.ToString();
                sqlCmd = new SqlCommand(sqlString, mycon);
                sqlRead = sqlCmd.ExecuteReader();
                if (sqlRead.Read())
                {
                    retVal = sqlRead.IsDBNull(0) ? "" : sqlRead.GetString(0);
                }
                sqlRead.Close();
                mycon.Close();
            }
            catch (Exception ex)
            {
                mycon.Close();
                throw new Exception("SdlRoom : Error in Venue table, could not load Venue details...", ex);
            }
            return retVal;
        }//Retrieves SiteMinderHotelCode for the specified venue from the database

        public static string GetBookingComHotelCode(int venueID)
        {
            string retVal = "";
            string sqlString;
            SqlCommand sqlCmd;
            SqlDataReader sqlRead;
            SqlConnection mycon = SdlDB.newConnection();
            try
            {
                mycon.Open();
                sqlString = "SELECT BookingComHotelCode FROM SdVenues WHERE VenueID=" + venueID.ToString();
                sqlCmd = new SqlCommand(sqlString, mycon);
                sqlRead = sqlCmd.ExecuteReader();
                if (sqlRead.Read())
                {
                    retVal = sqlRead.IsDBNull(0) ? "" : sqlRead.GetString(0);
                }
                sqlRead.Close();
                mycon.Close();
            }
            catch (Exception ex)
            {
                mycon.Close();
                throw new Exception("SdlRoom : Error in Venue table, could not load Venue details...", ex);
            }
            return retVal;
        }//Retrieves BookingComHotelCode for the specified venue from the database

        public static string geteResIPAddress(int venueID)
        {
            string retVal = "";
            string sqlString;
            SqlCommand sqlCmd;
            SqlDataReader sqlRead;
            SqlConnection mycon = SdlDB.newConnection();
            try
            {
                mycon.Open();
                sqlString = "SELECT eResIPAddress FROM SdVenues WHERE VenueID=" + venueID.ToString();
                sqlCmd = new SqlCommand(sqlString, mycon);
                sqlRead = sqlCmd.ExecuteReader();
                if (sqlRead.Read())
                {
                    retVal = sqlRead.IsDBNull(0) ? "" : sqlRead.GetString(0);
                }
                sqlRead.Close();
                mycon.Close();
            }
            catch (Exception ex)
            {
                mycon.Close();
                throw new Exception("SdlRoom : Error in Venue table, could not load Venue details...", ex);
            }
            return retVal;
        }//Retrieves eResIPAddress for the specified venue from the database

        public static string getSiteMinderServiceURL(int venueID)
        {
            string retVal = "";
            string sqlString;
            SqlCommand sqlCmd;
            SqlDataReader sqlRead;
            SqlConnection mycon = SdlDB.newConnection();
            try
            {
                mycon.Open();
                sqlString = "SELECT SiteMinderServiceURL FROM SdVenues WHERE VenueID=" + venueID.ToString();
                sqlCmd = new SqlCommand(sqlString, mycon);
                sqlRead = sqlCmd.ExecuteReader();
                if (sqlRead.Read())
                {
                    retVal = sqlRead.IsDBNull(0) ? "" : sqlRead.GetString(0);
                }
                sqlRead.Close();
                mycon.Close();
            }
            catch (Exception ex)
            {
                mycon.Close();
                throw new Exception("SdlRoom : Error in Venue table, could not load Venue details...", ex);
            }
            return retVal;
        }//Retrieves SiteMinderServiceURL for the specified venue from the database

        public static string geteResUsername(int venueID)
        {
            string retVal = "";
            string sqlString;
            SqlCommand sqlCmd;
            SqlDataReader sqlRead;
            SqlConnection mycon = SdlDB.newConnection();
            try
            {
                mycon.Open();
                sqlString = "SELECT eResUserName FROM SdVenues WHERE VenueID=" + venueID.ToString();
                sqlCmd = new SqlCommand(sqlString, mycon);
                sqlRead = sqlCmd.ExecuteReader();
                if (sqlRead.Read())
                {
                    retVal = sqlRead.IsDBNull(0) ? "" : sqlRead.GetString(0);
                }
                sqlRead.Close();
                mycon.Close();
            }
            catch (Exception ex)
            {
                mycon.Close();
                throw new Exception("SdlRoom : Error in Venue table, could not load Venue details...", ex);
            }
            return retVal;
        }//Retrieves eResUserName for the specified venue from the database

        public static string geteResPassword(int venueID)
        {
            string retVal = "";
            string sqlString;
            SqlCommand sqlCmd;
            SqlDataReader sqlRead;
            SqlConnection mycon = SdlDB.newConnection();
            try
            {
                mycon.Open();
                sqlString = "SELECT eResPassword FROM SdVenues WHERE VenueID=" + venueID.ToString();
                sqlCmd = new SqlCommand(sqlString, mycon);
                sqlRead = sqlCmd.ExecuteReader();
                if (sqlRead.Read())
                {
                    retVal = sqlRead.IsDBNull(0) ? "" : sqlRead.GetString(0);
                }
                sqlRead.Close();
                mycon.Close();
            }
            catch (Exception ex)
            {
                mycon.Close();
                throw new Exception("SdlRoom : Error in Venue table, could not load Venue details...", ex);
            }
            return retVal;
        }//Retrieves eResPassword for the specified venue from the database

        public static string getSiteMinderUsername(int venueID)
        {
            string retVal = "";
            string sqlString;
            SqlCommand sqlCmd;
            SqlDataReader sqlRead;
            SqlConnection mycon = SdlDB.newConnection();
            try
            {
                mycon.Open();
                sqlString = "SELECT SiteMinderUserName FROM SdVenues WHERE VenueID=" + venueID.ToString();
                sqlCmd = new SqlCommand(sqlString, mycon);
                sqlRead = sqlCmd.ExecuteReader();
                if (sqlRead.Read())
                {
                    retVal = sqlRead.IsDBNull(0) ? "" : sqlRead.GetString(0);
                }
                sqlRead.Close();
                mycon.Close();
            }
            catch (Exception ex)
            {
                mycon.Close();
                throw new Exception("SdlRoom : Error in Venue table, could not load Venue details...", ex);
            }
            return retVal;
        }//Retrieves SiteMinderUserName for the specified venue from the database

        public static string GetBookingComUserName(int venueID)
        {
            string retVal = "";
            string sqlString;
            SqlCommand sqlCmd;
            SqlDataReader sqlRead;
            SqlConnection mycon = SdlDB.newConnection();
            try
            {
                mycon.Open();
                sqlString = "SELECT BookingComUserName FROM SdVenues WHERE VenueID=" + venueID.ToString();
                sqlCmd = new SqlCommand(sqlString, mycon);
                sqlRead = sqlCmd.ExecuteReader();
                if (sqlRead.Read())
                {
                    retVal = sqlRead.IsDBNull(0) ? "" : sqlRead.GetString(0);
                }
                sqlRead.Close();
                mycon.Close();
            }
            catch (Exception ex)
            {
                mycon.Close();
                throw new Exception("SdlRoom : Error in Venue table, could not load Venue details...", ex);
            }
            return retVal;
        }//Retrieves BookingComUserName for the specified venue from the database

        public static string getSiteMinderPassword(int venueID)
        {
            string retVal = "";
            string sqlString;
            SqlCommand sqlCmd;
            SqlDataReader sqlRead;
            SqlConnection mycon = SdlDB.newConnection();
            try
            {
                mycon.Open();
                sqlString = "SELECT SiteMinderPassword FROM SdVenues WHERE VenueID=" + venueID.ToString();
                sqlCmd = new SqlCommand(sqlString, mycon);
                sqlRead = sqlCmd.ExecuteReader();
                if (sqlRead.Read())
                {
                    retVal = sqlRead.IsDBNull(0) ? "" : sqlRead.GetString(0);
                }
                sqlRead.Close();
                mycon.Close();
            }
            catch (Exception ex)
            {
                mycon.Close();
                throw new Exception("SdlRoom : Error in Venue table, could not load Venue details...", ex);
            }
            return retVal;
        }//Retrieves SiteMinderPassword for the specified venue from the database

        public static string GetBookingComPassword(int venueID)
        {
            string retVal = "";
            string sqlString;
            SqlCommand sqlCmd;
            SqlDataReader sqlRead;
            SqlConnection mycon = SdlDB.newConnection();
            try
            {
                mycon.Open();
                sqlString = "SELECT BookingComPassword FROM SdVenues WHERE VenueID=" + venueID.ToString();
                sqlCmd = new SqlCommand(sqlString, mycon);
                sqlRead = sqlCmd.ExecuteReader();
                if (sqlRead.Read())
                {
                    retVal = sqlRead.IsDBNull(0) ? "" : sqlRead.GetString(0);
                }
                sqlRead.Close();
                mycon.Close();
            }
            catch (Exception ex)
            {
                mycon.Close();
                throw new Exception("SdlRoom : Error in Venue table, could not load Venue details...", ex);
            }
            return retVal;
        }//Retrieves BookingComPassword for the specified venue from the database

        public static string GetStaahHotelCode(int venueID)
        {
            string retVal = "";
            string sqlString;
            SqlCommand sqlCmd;
            SqlDataReader sqlRead;
            SqlConnection mycon = SdlDB.newConnection();
            try
            {
                mycon.Open();
                sqlString = "SELECT StaahHotelCode FROM SdVenues WHERE VenueID=" + venueID.ToString();
                sqlCmd = new SqlCommand(sqlString, mycon);
                sqlRead = sqlCmd.ExecuteReader();
                if (sqlRead.Read())
                {
                    retVal = sqlRead.IsDBNull(0) ? "" : sqlRead.GetString(0);
                }
                sqlRead.Close();
                mycon.Close();
            }
            catch (Exception ex)
            {
                mycon.Close();
                throw new Exception("SdlRoom : Error in Venue table, could not load Venue details...", ex);
            }
            return retVal;
        }//Retrieves StaahHotelCode for the specified venue from the database

        public static string GetStaahPassword(int venueID)
        {
            string retVal = "";
            string sqlString;
            SqlCommand sqlCmd;
            SqlDataReader sqlRead;
            SqlConnection mycon = SdlDB.newConnection();
            try
            {
                mycon.Open();
                sqlString = "SELECT StaahPassword FROM SdVenues WHERE VenueID=" + venueID.ToString();
                sqlCmd = new SqlCommand(sqlString, mycon);
                sqlRead = sqlCmd.ExecuteReader();
                if (sqlRead.Read())
                {
                    retVal = sqlRead.IsDBNull(0) ? "" : sqlRead.GetString(0);
                }
                sqlRead.Close();
                mycon.Close();
            }
            catch (Exception ex)
            {
                mycon.Close();
                throw new Exception("SdlRoom : Error in Venue table, could not load Venue details...", ex);
            }
            return retVal;
        }//Retrieves StaahPassword for the specified venue from the database

        public static string GetStaahUserName(int venueID)
        {
            string retVal = "";
            string sqlString;
            SqlCommand sqlCmd;
            SqlDataReader sqlRead;
            SqlConnection mycon = SdlDB.newConnection();
            try
            {
                mycon.Open();
                sqlString = "SELECT StaahUserName FROM SdVenues WHERE VenueID=" + venueID.ToString();
                sqlCmd = new SqlCommand(sqlString, mycon);
                sqlRead = sqlCmd.ExecuteReader();
                if (sqlRead.Read())
                {
                    retVal = sqlRead.IsDBNull(0) ? "" : sqlRead.GetString(0);
                }
                sqlRead.Close();
                mycon.Close();
            }
            catch (Exception ex)
            {
                mycon.Close();
                throw new Exception("SdlRoom : Error in Venue table, could not load Venue details...", ex);
            }
            return retVal;
        }//Retrieves StaahUserName for the specified venue from the database

        public static string getIn1UserName(int venueID)
        {
            string retVal = "";
            string sqlString;
            SqlCommand sqlCmd;
            SqlDataReader sqlRead;
            SqlConnection mycon = SdlDB.newConnection();
            try
            {
                mycon.Open();
                sqlString = "SELECT In1UserName FROM SdVenues WHERE VenueID=" + venueID.ToString();
                sqlCmd = new SqlCommand(sqlString, mycon);
                sqlRead = sqlCmd.ExecuteReader();
                if (sqlRead.Read())
                {
                    retVal = sqlRead.IsDBNull(0) ? "" : sqlRead.GetString(0);
                }
                sqlRead.Close();
                mycon.Close();
            }
            catch (Exception ex)
            {
                mycon.Close();
                throw new Exception("SdlRoom : Error in Venue table, could not load Venue details...", ex);
            }
            return retVal;
        }//Retrieves In1UserName for the specified venue from the database

        public static string getIn1Password(int venueID)
        {
            string retVal = "";
            string sqlString;
            SqlCommand sqlCmd;
            SqlDataReader sqlRead;
            SqlConnection mycon = SdlDB.newConnection();
            try
            {
                mycon.Open();
                sqlString = "SELECT In1Password FROM SdVenues WHERE VenueID=" + venueID.ToString();
                sqlCmd = new SqlCommand(sqlString, mycon);
                sqlRead = sqlCmd.ExecuteReader();
                if (sqlRead.Read())
                {
                    retVal = sqlRead.IsDBNull(0) ? "" : sqlRead.GetString(0);
                }
                sqlRead.Close();
                mycon.Close();
            }
            catch (Exception ex)
            {
                mycon.Close();
                throw new Exception("SdlRoom : Error in Venue table, could not load Venue details...", ex);
            }
            return retVal;
        }//Retrieves In1Password for the specified venue from the database

        /// <summary>
        /// Callers cannot tell an unknown venue from one with a NULL name, since both return "".
        /// </summary>
        public static string getName(int venueID)
        {
            string retVal = "";
            string sqlString;
            SqlCommand sqlCmd;
            SqlDataReader sqlRead;
            SqlConnection mycon = SdlDB.newConnection();
            try
            {
                mycon.Open();
                sqlString = "SELECT Name FROM SdVenues WHERE VenueID=" + venueID.ToString();
                sqlCmd = new SqlCommand(sqlString, mycon);
                sqlRead = sqlCmd.ExecuteReader();
                if (sqlRead.Read())
                {
                    retVal = sqlRead.IsDBNull(0) ? "" : sqlRead.GetString(0);
                }
                sqlRead.Close();
                mycon.Close();
            }
            catch (Exception ex)
            {
                mycon.Close();
                throw new Exception("SdlRoom : Error in Venue table, could not load Venue details...", ex);
            }
            return retVal;
        }//Retrieves Name for the specified venue from the database

        public static string getEmail(int venueID)
        {
            string retVal = "";
            string sqlString;
            SqlCommand sqlCmd;
            SqlDataReader sqlRead;
            SqlConnection mycon = SdlDB.newConnection();
            try
            {
                mycon.Open();
                sqlString = "SELECT AdminEmail FROM SdVenues WHERE VenueID=" + venueID.ToString();
                sqlCmd = new SqlCommand(sqlString, mycon);
                sqlRead = sqlCmd.ExecuteReader();
                if (sqlRead.Read())
                {
                    retVal = sqlRead.IsDBNull(0) ? "" : sqlRead.GetString(0);
                }
                sqlRead.Close();
                mycon.Close();
            }
            catch (Exception ex)
            {
                mycon.Close();
                throw new Exception("SdlRoom : Error in Venue table, could not load Venue details...", ex);
            }
            return retVal.Replace(" ", "");
        }

        /// <summary>
        /// Resolves a terminal value in three steps. It uses the channel's value when the channel
        /// ID is positive and the value is non-empty, then the venue's own value, then SdlDB's
        /// fallback terminal constant, so the result is never empty unless that constant is.
        /// </summary>
        public static string GetVCSTerminal(int pVenueID, int pChannelID)
        {
            string retVal = "";
            string sqlString;
            SqlCommand sqlCmd;
            SqlDataReader sqlRead;
            SqlConnection mycon = SdlDB.newConnection();
            try
            {
                mycon.Open();
                if (pChannelID > 0)
                {
                    sqlString = "SELECT VCSTerminal FROM SdChannels WHERE ChannelID=" + pChannelID;
                    sqlCmd = new SqlCommand(sqlString, mycon);
                    sqlRead = sqlCmd.ExecuteReader();
                    if (sqlRead.Read())
                    {
                        retVal = sqlRead.IsDBNull(0) ? "" : sqlRead.GetString(0);
                    }
                    sqlRead.Close();
                }
                // The venue row is read only when the channel step gave nothing. The same open
                // connection serves both reads because the first reader is closed before the
                // second command runs.
                if(string.IsNullOrEmpty(retVal))
                {
                    sqlString = "SELECT VCSTerminal FROM SdVenues WHERE VenueID=" + pVenueID.ToString();
                    sqlCmd = new SqlCommand(sqlString, mycon);
                    sqlRead = sqlCmd.ExecuteReader();
                    if (sqlRead.Read())
                    {
                        retVal = sqlRead.IsDBNull(0) ? "" : sqlRead.GetString(0);
                    }
                    sqlRead.Close();
                }
                mycon.Close();
            }
            catch (Exception ex)
            {
                mycon.Close();
                throw new Exception("SdlVenues : Error in Venue table, could not load Venue details...", ex);
            }
            if (string.IsNullOrEmpty(retVal))
                retVal = SdlDB.VCSLordaliaTerminal;
            return retVal;
        }

        /// <summary>
        /// With a positive account ID, the account's deposit is used unless the resolved terminal
        /// equals either of two SdlDB terminal constants, in which case 0 is returned. Without an
        /// account, a channel showing multiple venues supplies its own DepositPerc; otherwise the
        /// venue-channel row does. Missing rows and NULLs give 0.
        /// </summary>
        public static float GetDepositPercentage(int pVenueID, int pChannelID, int pAccountID)
        {
            float retVal = 0;
            string sqlString;
            SqlCommand sqlCmd;
            SqlDataReader sqlRead;
            SqlConnection mycon = SdlDB.newConnection();
            try
            {
                mycon.Open();
                if (pAccountID > 0)
                {
                    // The terminal lookup opens its own connection while this one is already open,
                    // so two connections are held briefly.
                    string VCSTerm = GetVCSTerminal(pVenueID, pChannelID);
                    // The early return closes the connection itself because it leaves before the
                    // shared Close at the end of the try block.
                    if (VCSTerm == SdlDB.VCSLordaliaTerminal || VCSTerm == SdlDB.VCSLordaliaActivityTerminal) { mycon.Close(); return retVal; }
                    sqlString = "SELECT DepositPercentage FROM SdAccounts WHERE Row_AccountID = " + pAccountID;
                    sqlCmd = new SqlCommand(sqlString, mycon);
                    sqlRead = sqlCmd.ExecuteReader();
                    if (sqlRead.Read())
                    {
                        // GetFloat does no conversion, so DepositPercentage and both DepositPerc
                        // columns must be single-precision (real) columns.
                        retVal = sqlRead.IsDBNull(0) ? 0 : sqlRead.GetFloat(0);
                    }
                    sqlRead.Close();
                }
                else
                {
                    // The channel setting is read through SdlChannels.ShowMultipleVenues. It
                    // decides whether the deposit comes from the channel as a whole or from this
                    // venue's link to the channel.
                    if (SdlChannels.ShowMultipleVenues(pChannelID))
                    {
                        sqlString = "SELECT DepositPerc FROM SdChannels WHERE ChannelID=" + pChannelID;
                        sqlCmd = new SqlCommand(sqlString, mycon);
                        sqlRead = sqlCmd.ExecuteReader();
                        if (sqlRead.Read())
                        {
                            retVal = sqlRead.IsDBNull(0) ? 0 : sqlRead.GetFloat(0);
                        }
                        sqlRead.Close();
                    }
                    else
                    {
                        sqlString = "SELECT DepositPerc FROM SdVenueChannels WHERE VenueID = " + pVenueID + " AND ChannelID = " + pChannelID;

                        sqlCmd = new SqlCommand(sqlString, mycon);
                        sqlRead = sqlCmd.ExecuteReader();
                        if (sqlRead.Read())
                        {
                            retVal = sqlRead.IsDBNull(0) ? 0 : sqlRead.GetFloat(0);
                        }
                        sqlRead.Close();
                    }
                }
                mycon.Close();
            }
            catch (Exception ex)
            {
                mycon.Close();
                throw new Exception("Could not load deposit details...", ex);
            }
            return retVal;
        }

        /// <summary>
        /// Prefers the symbol stored on the venue's link to the channel and falls back to the
        /// channel's own symbol. No link row leaves "" before the fallback is tried.
        /// </summary>
        public static string GetCurrencySymbol(int pVenueID, int pChannelID)
        {
            string retVal = "";
            string sqlString;
            SqlCommand sqlCmd;
            SqlDataReader sqlRead;
            SqlConnection mycon = SdlDB.newConnection();
            try
            {
                mycon.Open();
                sqlString = "SELECT CurrencySymbol FROM SdVenueChannels WHERE VenueID = " + pVenueID + " AND ChannelID = " + pChannelID;
                sqlCmd = new SqlCommand(sqlString, mycon);
                sqlRead = sqlCmd.ExecuteReader();
                if (sqlRead.Read())
                {
                    retVal = SdlDB.SQLGetString(sqlRead, 0);
                }
                sqlRead.Close();
                // A blank or whitespace-only symbol counts as missing, so "  " also triggers the
                // channel lookup. The channel value is then used even if it is blank as well.
                if (retVal.Trim() == "")
                {
                    sqlString = "SELECT CurrencySymbol FROM SdChannels WHERE ChannelID=" + pChannelID;
                    sqlCmd = new SqlCommand(sqlString, mycon);
                    sqlRead = sqlCmd.ExecuteReader();
                    if (sqlRead.Read())
                    {
                        retVal = SdlDB.SQLGetString(sqlRead, 0);
                    }
                    sqlRead.Close();
                }
                mycon.Close();
            }
            catch (Exception ex)
            {
                mycon.Close();
                throw new Exception("Could not load currency symbol...", ex);
            }
            return retVal;
        }

        /// <summary>
        /// Picks the public or company price text column of the venue-channel link. Only the first
        /// matching row is read, and no link gives "".
        /// </summary>
        public static string GetIncludedPriceText(int pVenueID, int pChannelID, bool pIsPublicRate)
        {
            string retVal = "";
            string sqlString;
            SqlCommand sqlCmd;
            SqlDataReader sqlRead;
            SqlConnection mycon = SdlDB.newConnection();
            try
            {
                if (pIsPublicRate)
                {
                    sqlString = "(SELECT TOP 1 IncludedPriceText FROM SdVenueChannels WHERE ChannelID=" + pChannelID + " AND VenueID=" + pVenueID + ")";
                }
                else
                {
                    sqlString = "(SELECT TOP 1 CompanyIncludedPriceText FROM SdVenueChannels WHERE ChannelID=" + pChannelID + " AND VenueID=" + pVenueID + ")";
                }
                mycon.Open();
                sqlCmd = new SqlCommand(sqlString, mycon);
                sqlRead = sqlCmd.ExecuteReader();
                if (sqlRead.Read())
                {
                    retVal = SdlDB.SQLGetString(sqlRead, 0);
                }
                sqlRead.Close();
                mycon.Close();
            }
            catch (Exception ex)
            {
                mycon.Close();
                throw new Exception("Could not load included price text...", ex);
            }
            return retVal;
        }

        /// <summary>
        /// Reads the font from the channel or the venue, depending on the channel's
        /// UseChannelColors flag. If the chosen row is absent, the result is "".
        /// </summary>
        public static string GetWebsiteFont(int pVenueID, int pChannelID)
        {
            bool useChannelColors = true;
            string sqlString;
            SqlCommand sqlCmd;
            SqlDataReader sqlRead;
            SqlConnection mycon = SdlDB.newConnection();
            string retVal = "";
            try
            {
                mycon.Open();

                sqlString = "SELECT UseChannelColors FROM SdChannels WHERE ChannelID = " + pChannelID;
                sqlCmd = new SqlCommand(sqlString, mycon);
                sqlRead = sqlCmd.ExecuteReader();
                if (sqlRead.Read())
                {
                    // A NULL flag means use the channel, and so does a missing channel row, since
                    // the default stays true. In that case the font query against SdChannels finds
                    // no row and returns "".
                    useChannelColors = sqlRead.IsDBNull(0) || sqlRead.GetBoolean(0);
                }
                sqlRead.Close();

                sqlString = "SELECT Font";
                if (useChannelColors) sqlString += " FROM SdChannels WHERE ChannelID=" + pChannelID;
                else sqlString += " FROM SdVenues WHERE VenueID=" + pVenueID;

                sqlCmd = new SqlCommand(sqlString, mycon);
                sqlRead = sqlCmd.ExecuteReader();
                if (sqlRead.Read())
                    retVal = SdlDB.SQLGetString(sqlRead, 0);
                sqlRead.Close();
                mycon.Close();
            }
            catch (Exception ex)
            {
                mycon.Close();
                throw new Exception("Could not load font...", ex);
            }
            return retVal;
        }

        /// <summary>
        /// Combines the channel and venue ShowExtraAvailability switches according to which IDs are
        /// positive. NULL values count as false.
        /// </summary>
        public static bool ShowExtraAvailability(int pVenueID, int pChannelID)
        {
            string sqlString;
            SqlCommand sqlCmd;
            SqlDataReader sqlReader;
            SqlConnection connection = SdlDB.newConnection();
            bool retVal = false;
            try
            {
                connection.Open();
                // Two scalar subqueries in one SELECT always return exactly one row. A missing
                // channel or venue shows up as NULL in its column rather than as no row.
                sqlString = "SELECT (SELECT ShowExtraAvailability FROM SdChannels WHERE ChannelID = " + pChannelID + "), (SELECT ShowExtraAvailability FROM SdVenues WHERE VenueID = " + pVenueID + ")";
                sqlCmd = new SqlCommand(sqlString, connection);
                sqlReader = sqlCmd.ExecuteReader();
                if (sqlReader.Read())
                {
                    // Both IDs positive: true if either switch is on, channel first. Only the
                    // channel positive: the channel's switch alone. Otherwise the venue's switch
                    // is used, which for a venue ID of zero or less is normally NULL and so false.
                    if (pChannelID > 0 && pVenueID > 0)
                    {
                        retVal = !sqlReader.IsDBNull(0) && sqlReader.GetBoolean(0);
                        if (!retVal) retVal = !sqlReader.IsDBNull(1) && sqlReader.GetBoolean(1);
                    }
                    else if (pChannelID > 0)
                    {
                        retVal = !sqlReader.IsDBNull(0) && sqlReader.GetBoolean(0);
                    }
                    else
                    {
                        retVal = !sqlReader.IsDBNull(1) && sqlReader.GetBoolean(1);
                    }
                }
                sqlReader.Close();
                connection.Close();
            }
            catch (Exception ex)
            {
                connection.Close();
                throw new Exception("Could not load Show Extra Availability...", ex);
            }
            return retVal;
        }

        /// <summary>
        /// Nine resolved colours for the booking website, filled by GetWebsiteColours with a
        /// fallback for each colour whose stored value is NULL.
        /// </summary>
        public struct WebsiteColours
        {
            public System.Drawing.Color PanelColor;
            public System.Drawing.Color PanelFontColor;
            public System.Drawing.Color BackgroundColor;
            public System.Drawing.Color GridHeaderColor;
            public System.Drawing.Color GridHeaderFontColor;
            public System.Drawing.Color ButtonBackgroundColor;
            public System.Drawing.Color ButtonFontColor;
            public System.Drawing.Color ButtonHoverBackgroundColor;
            public System.Drawing.Color ButtonHoverFontColor;
        }

        /// <summary>
        /// Picks the channel's or the venue's colour columns by the channel's UseChannelColors flag
        /// (NULL or missing means the channel), then builds nine colours from RGB triples. If the
        /// chosen row is absent, every field keeps its default Color value.
        /// </summary>
        public static WebsiteColours GetWebsiteColours(int pVenueID, int pChannelID)
        {
            byte red = 0;
            byte green = 0;
            byte blue = 0;
            bool useChannelColors = true;
            string sqlString;
            SqlCommand sqlCmd;
            SqlDataReader sqlRead;
            SqlConnection mycon = SdlDB.newConnection();
            WebsiteColours retVal = new WebsiteColours();
            try
            {
                mycon.Open();

                sqlString = "SELECT UseChannelColors FROM SdChannels WHERE ChannelID = " + pChannelID;
                sqlCmd = new SqlCommand(sqlString, mycon);
                sqlRead = sqlCmd.ExecuteReader();
                if (sqlRead.Read())
                {
                    useChannelColors = sqlRead.IsDBNull(0) || sqlRead.GetBoolean(0);
                }
                sqlRead.Close();

                // The 27 columns form nine red, green and blue triples in a fixed order, and the
                // reads below address them by ordinal, so the order must not change.
                sqlString = "SELECT WebsiteBackgroundColorR,WebsiteBackgroundColorG,WebsiteBackgroundColorB,"
                            + "WebsitePanelColorR,WebsitePanelColorG,WebsitePanelColorB,"
                            + "WebsitePanelFontColorR,WebsitePanelFontColorG,WebsitePanelFontColorB,"
                            + "WebsiteGridHeaderColorR,WebsiteGridHeaderColorG,WebsiteGridHeaderColorB,"
                            + "WebsiteGridHeaderFontColorR,WebsiteGridHeaderFontColorG,WebsiteGridHeaderFontColorB,"
                            + "WebsiteButtonBackgroundColorR,WebsiteButtonBackgroundColorG,WebsiteButtonBackgroundColorB,"
                            + "WebsiteButtonFontColorR,WebsiteButtonFontColorG,WebsiteButtonFontColorB,"
                            + "WebsiteButtonHoverBackgroundColorR,WebsiteButtonHoverBackgroundColorG,WebsiteButtonHoverBackgroundColorB,"
                            + "WebsiteButtonHoverFontColorR,WebsiteButtonHoverFontColorG,WebsiteButtonHoverFontColorB";
                if (useChannelColors) sqlString += " FROM SdChannels WHERE ChannelID=" + pChannelID;
                else sqlString += " FROM SdVenues WHERE VenueID=" + pVenueID;

                sqlCmd = new SqlCommand(sqlString, mycon);
                sqlRead = sqlCmd.ExecuteReader();
                if (sqlRead.Read())
                {
                    // Only the first column of each triple is tested for NULL. GetByte does no
                    // conversion, so the colour columns must be tinyint; a NULL green or blue
                    // under a non-NULL red throws.
                    if (sqlRead.IsDBNull(0))
                    {
                        red = 234;
                        green = 244;
                        blue = 255;
                    }
                    else
                    {
                        red = sqlRead.GetByte(0);
                        green = sqlRead.GetByte(1);
                        blue = sqlRead.GetByte(2);
                    }
                    retVal.BackgroundColor = System.Drawing.Color.FromArgb(red, green, blue); //SET COLOR

                    // Fallbacks when the red column is NULL: background and both button
                    // backgrounds 234,244,255; panel 153,204,255; grid header 206,237,250; all
                    // font colours black.
                    if (sqlRead.IsDBNull(3))
                    {
                        red = 153;
                        green = 204;
                        blue = 255;
                    }
                    else
                    {
                        red = sqlRead.GetByte(3);
                        green = sqlRead.GetByte(4);
                        blue = sqlRead.GetByte(5);
                    }
                    retVal.PanelColor = System.Drawing.Color.FromArgb(red, green, blue); //SET COLOR

                    if (sqlRead.IsDBNull(6))
                    {
                        red = 0;
                        green = 0;
                        blue = 0;
                    }
                    else
                    {
                        red = sqlRead.GetByte(6);
                        green = sqlRead.GetByte(7);
                        blue = sqlRead.GetByte(8);
                    }
                    retVal.PanelFontColor = System.Drawing.Color.FromArgb(red, green, blue); //SET COLOR

                    if (sqlRead.IsDBNull(9))
                    {
                        red = 206;
                        green = 237;
                        blue = 250;
                    }
                    else
                    {
                        red = sqlRead.GetByte(9);
                        green = sqlRead.GetByte(10);
                        blue = sqlRead.GetByte(11);
                    }
                    retVal.GridHeaderColor = System.Drawing.Color.FromArgb(red, green, blue); //SET COLOR

                    if (sqlRead.IsDBNull(12))
                    {
                        red = 0;
                        green = 0;
                        blue = 0;
                    }
                    else
                    {
                        red = sqlRead.GetByte(12);
                        green = sqlRead.GetByte(13);
                        blue = sqlRead.GetByte(14);
                    }
                    retVal.GridHeaderFontColor = System.Drawing.Color.FromArgb(red, green, blue); //SET COLOR


                    if (sqlRead.IsDBNull(15))
                    {
                        red = 234;
                        green = 244;
                        blue = 255;
                    }
                    else
                    {
                        red = sqlRead.GetByte(15);
                        green = sqlRead.GetByte(16);
                        blue = sqlRead.GetByte(17);
                    }
                    retVal.ButtonBackgroundColor = System.Drawing.Color.FromArgb(red, green, blue); //SET COLOR

                    if (sqlRead.IsDBNull(18))
                    {
                        red = 0;
                        green = 0;
                        blue = 0;
                    }
                    else
                    {
                        red = sqlRead.GetByte(18);
                        green = sqlRead.GetByte(19);
                        blue = sqlRead.GetByte(20);
                    }
                    retVal.ButtonFontColor = System.Drawing.Color.FromArgb(red, green, blue); //SET COLOR

                    if (sqlRead.IsDBNull(21))
                    {
                        red = 234;
                        green = 244;
                        blue = 255;
                    }
                    else
                    {
                        red = sqlRead.GetByte(21);
                        green = sqlRead.GetByte(22);
                        blue = sqlRead.GetByte(23);
                    }
                    retVal.ButtonHoverBackgroundColor = System.Drawing.Color.FromArgb(red, green, blue); //SET COLOR

                    if (sqlRead.IsDBNull(24))
                    {
                        red = 0;
                        green = 0;
                        blue = 0;
                    }
                    else
                    {
                        red = sqlRead.GetByte(24);
                        green = sqlRead.GetByte(25);
                        blue = sqlRead.GetByte(26);
                    }
                    retVal.ButtonHoverFontColor = System.Drawing.Color.FromArgb(red, green, blue); //SET COLOR
                }
                sqlRead.Close();
                mycon.Close();
            }
            catch (Exception ex)
            {
                mycon.Close();
                throw new Exception("Could not load colours...", ex);
            }
            return retVal;
        }

        /// <summary>
        /// Minimal ID and name pair returned by LoadAllNamesAndIDs.
        /// </summary>
        public struct VenueDetails
        {
            public int VenueID;
            public string Name;
        }

        /// <summary>
        /// Lists the IDs and names of every venue linked to the channel, in whatever order the
        /// server returns (there is no ORDER BY).
        /// </summary>
        public static List<VenueDetails> LoadAllNamesAndIDs(int pChannelID)
        {
            SqlCommand cmd;
            SqlDataReader reader;
            SqlConnection dbConn = SdlDB.newConnection();
            List<VenueDetails> retVal = new List<VenueDetails>();
            VenueDetails ven;
            // VenueDetails is a struct, so adding the same local on every row stores an
            // independent copy each time.
            ven = new VenueDetails();
            try
            {
                string sql = "SELECT VenueID, Name FROM SdVenues WHERE VenueID IN (SELECT VenueID FROM SdVenueChannels WHERE ChannelID = " + pChannelID + ")";
                dbConn.Open();
                cmd = new SqlCommand(sql, dbConn);
                reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    ven.VenueID = SdlDB.SQLGetId(reader, 0);
                    ven.Name = SdlDB.SQLGetString(reader, 1);
                    retVal.Add(ven);
                }
                reader.Close();
                dbConn.Close();
            }
            catch (Exception ex)
            {
                dbConn.Close();
                throw new Exception("SdlVenue : Error in Venues table, could not load Venues...", ex);
            }
            return retVal;
        }
        #endregion
    }
}
