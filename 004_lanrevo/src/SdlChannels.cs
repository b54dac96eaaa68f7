/*
 * Loads channel records from the SdChannels table through ADO.NET, either as a full array of
 * SdlChannel objects or as single values looked up by channel ID. Every read of the mChannels
 * property runs loadAll, so getChannel and GetChannelID search a freshly loaded array rather than
 * a held copy. Each single-value lookup opens its own connection from SdlDB.newConnection, reads
 * at most one row and closes the connection. On any exception it closes the connection again and
 * rethrows the error wrapped in a plain Exception with a fixed message. delete is the exception to
 * this pattern: it takes its connection from the caller and opens and closes it itself.
 */
using System;
using System.Data;
using System.Drawing;
using System.Data.SqlClient;
using System.Xml.Serialization;
using System.Windows.Forms;

namespace LANREVO
{
    /// <summary>
    /// Every member is static, and no method here creates or uses an instance of the class.
    /// </summary>
    [Serializable]
    public class SdlChannels
    {
        


        /// <summary>
        /// Result type of GetChannelBookedByDetails; a default value has all four strings null,
        /// which is what callers get back for a non-positive ID or an ID with no row.
        /// </summary>
        public struct ChannelBookedByDetails
        {
            /// <summary>
            /// Read from the Name column, or an empty string when that column is NULL in a found
            /// row.
            /// </summary>
            public String ChannelName;
            /// <summary>
            /// Built in SQL from the admin first and last names, joined by a single space.
            /// </summary>
            public String ContactPerson;
            public String ContactEmail;
            public String ContactTell;
        }


        private static SdlChannel[] sChannels;

        /// <summary>
        /// Each get runs loadAll, which is a count query plus a full select, and returns a newly
        /// built array, or null when the table has no rows. A method that reads this property twice
        /// therefore loads the whole table twice.
        /// </summary>
        public static SdlChannel[] mChannels
        {
            get
            {
                return loadAll();
            }
            set
            {
                sChannels = value;
            }
        }

        /// <summary>
        /// Reads one channel's name and admin contact details in a single query; IDs of zero or
        /// below return before any connection is opened.
        /// </summary>
        public static ChannelBookedByDetails GetChannelBookedByDetails(int pChannelID)
        {
            // This default value is also the result when no row matches, so its strings stay null
            // rather than empty in both early-out cases.
            ChannelBookedByDetails lChannelBookedByDetails = new ChannelBookedByDetails();
            if(pChannelID <= 0)
                return lChannelBookedByDetails;

            SqlConnection conn = SdlDB.newConnection();
            try
            {
                // ContactPerson is concatenated on the server; under SQL Server's default
                // null-concatenation setting, a NULL first or last name makes the whole value
                // NULL, which then becomes an empty string below.
                String sql =
                    "SELECT C.Name,(C.AdminFirstname + ' ' + C.AdminLastname) AS ContactPerson,C.AdminEmail,C.AdminTell " +
                    "FROM SdChannels C " +
                    "WHERE C.ChannelID=" + pChannelID;

                SqlCommand cmd = new SqlCommand(sql, conn);
                cmd.CommandType = CommandType.Text;
                conn.Open();
                SqlDataReader reader = cmd.ExecuteReader();
                // At most one row is read, since ChannelID is the only filter and only the first
                // row is taken.
                if (reader.Read())
                {
                    // Once a row is found, every field is non-null because each NULL column maps
                    // to an empty string.
                    lChannelBookedByDetails = new ChannelBookedByDetails();
                    lChannelBookedByDetails.ChannelName = reader.IsDBNull(0) ? "" : reader.GetString(0);
                    lChannelBookedByDetails.ContactPerson = reader.IsDBNull(1) ? "" : reader.GetString(1);
                    lChannelBookedByDetails.ContactEmail = reader.IsDBNull(2) ? "" : reader.GetString(2);
                    lChannelBookedByDetails.ContactTell = reader.IsDBNull(3) ? "" : reader.GetString(3);
                }
                // The reader is closed before its connection, as on every other success path in
                // this class.
                reader.Close();
                conn.Close();
            }
            catch (Exception e)
            {
                // Closing here covers failures both before and after Open, since closing a
                // SqlConnection that is already closed does not throw.
                conn.Close();
                throw new Exception("SdAccounts : Error in Account table, could not load details...", e);
            }
            return lChannelBookedByDetails;
        }

        /// <summary>
        /// Linear search over a fresh load that returns the first channel with a matching
        /// ChannelID. It returns null for IDs of zero or below, for an empty table and when nothing
        /// matches.
        /// </summary>
        public static SdlChannel getChannel(int channelID)
        {
            // mChannels is read once for the null check and again for the foreach, so one call
            // loads the table twice.
            if (mChannels != null && channelID > 0)
                foreach (SdlChannel channel in mChannels)
                    if (channelID == channel.ChannelID)
                        return channel;
            return null;
        }

        /// <summary>
        /// Resolves a login to a channel ID, or returns -1 when no channel matches or when the
        /// table is empty.
        /// </summary>
        public static int GetChannelID(string userName, string userPassword)
        {
            // Trimming makes leading and trailing spaces on either input irrelevant; a null
            // argument throws a NullReferenceException here, before any load.
            userName = userName.Trim();
            userPassword = userPassword.Trim();
            // As in getChannel, this check and the loop below each read mChannels, so each read
            // performs a separate full load.
            if (mChannels == null)
                return -1;
            // The user name comparison ignores case and the password comparison does not, so
            // "Admin"/"pw" matches a stored "admin"/"pw" but not "admin"/"PW". Stored values are
            // compared untrimmed, as loaded.
            foreach (SdlChannel channel in mChannels)
                if (string.Compare(channel.UserName, userName, true) == 0)
                    if (string.Compare(channel.Password, userPassword, false) == 0)
                    {
                        // The first channel that passes both checks wins, so duplicate logins
                        // resolve in loadAll's Name order.
                        return channel.ChannelID;
                    }
            return -1;
        }

        /// <summary>
        /// Reads only the Name column for one channel. Any ID is sent to the query, and an ID with
        /// no row gives the same empty string as a NULL Name.
        /// </summary>
        public static string GetName(int channelID)
        {
            string name = "";
            SqlConnection conn = SdlDB.newConnection();
            try
            {
                // The connection is opened before the command is built here; the order makes no
                // difference, because nothing runs until ExecuteReader.
                conn.Open();
                string sql = "SELECT Name FROM SdChannels WHERE ChannelID=" + channelID.ToString();
                SqlCommand cmd = new SqlCommand(sql, conn);
                SqlDataReader reader = cmd.ExecuteReader();
                if (reader.Read())
                    name = reader.IsDBNull(0) ? "" : reader.GetString(0);
                reader.Close();
                conn.Close();
            }
            catch (Exception e)
            {
                conn.Close();
                // Any database or read failure surfaces as this wrapper, with the original
                // exception kept as InnerException.
                throw new Exception("SdlRoom : Error in Channel table, could not load Channel name...", e);
            }

            return name;
        }

        /// <summary>
        /// Single-column lookup of the IsLiteChannel flag. It returns false when no row matches the
        /// ID.
        /// </summary>
        public static bool IsLiteChannel(int channelID)
        {
            bool liteChannel = false;
            SqlConnection conn = SdlDB.newConnection();
            try
            {
                conn.Open();
                string sql = "SELECT IsLiteChannel FROM SdChannels WHERE ChannelID=" + channelID.ToString();
                SqlCommand cmd = new SqlCommand(sql, conn);
                SqlDataReader reader = cmd.ExecuteReader();
                if (reader.Read())
                    liteChannel = reader.GetBoolean(0);
                reader.Close();
                conn.Close();
            }
            catch (Exception e)
            {
                conn.Close();
                throw new Exception("Could not load Channel details...", e);
            }

            return liteChannel;
        }

        /// <summary>
        /// Single-column flag lookup. Both a missing row and a NULL value give false here, whereas
        /// loadAll maps a NULL ShowMultipleVenues to true on the SdlChannel it builds.
        /// </summary>
        public static bool ShowMultipleVenues(int pChannelID)
        {
            bool showMultipleVenues = false;
            SqlConnection conn = SdlDB.newConnection();
            try
            {
                conn.Open();
                string sql = "SELECT ShowMultipleVenues FROM SdChannels WHERE ChannelID = " + pChannelID;
                SqlCommand cmd = new SqlCommand(sql, conn);
                SqlDataReader reader = cmd.ExecuteReader();
                if (reader.Read())
                    showMultipleVenues = (!reader.IsDBNull(0) && reader.GetBoolean(0));
                reader.Close();
                conn.Close();
            }
            catch (Exception e)
            {
                conn.Close();
                throw new Exception("Could not load info...", e);
            }

            return showMultipleVenues;
        }

        /// <summary>
        /// Single-column flag lookup with the same rule for NULL and a missing row (both give
        /// false) that loadAll uses for this column.
        /// </summary>
        public static bool OwnWebsiteChannel(int pChannelID)
        {
            bool ownWebsiteChannel = false;
            SqlConnection conn = SdlDB.newConnection();
            try
            {
                conn.Open();
                string sql = "SELECT OwnWebsiteChannel FROM SdChannels WHERE ChannelID = " + pChannelID;
                SqlCommand cmd = new SqlCommand(sql, conn);
                SqlDataReader reader = cmd.ExecuteReader();
                if (reader.Read())
                    ownWebsiteChannel = (!reader.IsDBNull(0) && reader.GetBoolean(0));
                reader.Close();
                conn.Close();
            }
            catch (Exception e)
            {
                conn.Close();
                throw new Exception("Could not load info...", e);
            }

            return ownWebsiteChannel;
        }

        /// <summary>
        /// The caller owns the connection but must pass it in closed, because this method calls
        /// Open (which throws on an already-open SqlConnection) and then Close before returning.
        /// </summary>
        public static bool delete(int channelID, SqlConnection conn)
        {
            // Stays false for negative IDs and when the delete affects no rows, so true means at
            // least one row was removed.
            bool deleted = false;
            // The connection is opened even when the ID check below then skips the command.
            conn.Open();
            // Zero passes this check, unlike getChannel and GetChannelBookedByDetails, which treat
            // zero as no channel.
            if (channelID >= 0)
            {
                String sql = "DELETE FROM SdChannels WHERE ChannelID = " + channelID;
                SqlCommand cmd = new SqlCommand(sql, conn);
                // There is no try block here, so an exception from ExecuteNonQuery propagates
                // straight to the caller.
                deleted = cmd.ExecuteNonQuery() > 0;
            }
            conn.Close();
            return deleted;
        }

        /// <summary>
        /// Builds the channel array in two steps: count the table's rows, then read every row in
        /// Name order into an array of that size. It returns null when the count is zero, and the
        /// mChannels getter passes that null on to its callers.
        /// </summary>
        private static SdlChannel[] loadAll()
        {
            // Index of the next array slot to fill; it is also how many channels have been read so
            // far.
            int i = 0;

            SqlConnection conn = SdlDB.newConnection();
            // Stays null unless the count is positive, which is how an empty table reaches
            // callers.
            SdlChannel[] channels = null;

            try
            {
                // The array size comes from this count, taken before the select runs; the guard in
                // the read loop keeps extra rows from overrunning the array.
                int channelCount = SdlDB.countRows("SdChannels", "", conn);

                if (channelCount > 0)
                {
                    channels = new SdlChannel[channelCount];
                    // The position of each column in this list is its reader ordinal below,
                    // starting at 0 for ChannelID. A new column should be appended just before
                    // FROM and read at index 130, because inserting one anywhere else shifts every
                    // later index.
                    string sql = "SELECT " +
                                "ChannelID" +
                                ",IntegratorID" +
                                ",VenueCommPerc" +
                                ",VenueCommAmount" +
                                ",VenueCommMontlyAmount" +
                                ",VenueCommCurrency" +
                                ",LordaliaCommPerc" +
                                ",LordaliaCommAmount" +
                                ",LordaliaCommMontlyAmount" +
                                ",LordaliaCurrency" +
                                ",CommencementDate" +
                                ",PostalAddress" +
                                ",PostalProv" +
                                ",PostalCode" +
                                ",PostalCity" +
                                ",PostalCountryID" +
                                ",PhysicalAddress" +
                                ",PhysicalProv" +
                                ",PhysicalCode" +
                                ",PhysicalCity" +
                                ",PhysicalCountryID" +
                                ",AdminLastname" +
                                ",AdminFirstname" +
                                ",AdminCell" +
                                ",AdminTell" +
                                ",AdminFax" +
                                ",AdminEmail" +
                                ",TechicalLastname" +
                                ",TechicalFirstname" +
                                ",TechicalCell" +
                                ",TechicalTell" +
                                ",TechicalFax" +
                                ",TechicalEmail" +
                                ",Name" +
                                ",CommissionDeducted" +
                                ",GuestPays" +
                                ",PrivateChannel" +
                                ",(SELECT Name FROM SdIntegrators WHERE IntegratorID = SdChannels.IntegratorID)" +
                                ",TimeArrive" +
                                ",TimeDepart" +
                                ",ContactText1" +
                                ",ContactText2" +
                                ",LabelChild1" +
                                ",LabelChild2" +
                                ",LabelChild3" +
                                ",ForceNewTrans" +
                                ",UseTax" +
                                ",TaxPercentage" +
                                ",AllowCRSHistory" +
                                ",DepositPerc" +
                                ",CurrencySymbol" +
                                ",WebsiteBackgroundColorR" +
                                ",WebsiteBackgroundColorG" +
                                ",WebsiteBackgroundColorB" +
                                ",WebsitePanelColorR" +
                                ",WebsitePanelColorG" +
                                ",WebsitePanelColorB" +
                                ",WebsitePanelFontColorR" +
                                ",WebsitePanelFontColorG" +
                                ",WebsitePanelFontColorB" +
                                ",WebsiteGridHeaderColorR" +
                                ",WebsiteGridHeaderColorG" +
                                ",WebsiteGridHeaderColorB" +
                                ",WebsiteGridHeaderFontColorR" +
                                ",WebsiteGridHeaderFontColorG" +
                                ",WebsiteGridHeaderFontColorB" +
                                ",ShowMultipleVenues" +
                                ",UserName" +
                                ",Password" +
                                ",Font" +
                                ",OwnWebsiteChannel" +
                                ",CompanySourceChannelID" +
                                ",VCSTerminal" +
                                ",IsLiteChannel" +
                                ",ShowExtraAvailability" +
                                ",WebsiteButtonBackgroundColorR" +
                                ",WebsiteButtonBackgroundColorG" +
                                ",WebsiteButtonBackgroundColorB" +
                                ",WebsiteButtonFontColorR" +
                                ",WebsiteButtonFontColorG" +
                                ",WebsiteButtonFontColorB" +
                                ",WebsiteButtonHoverBackgroundColorR" +
                                ",WebsiteButtonHoverBackgroundColorG" +
                                ",WebsiteButtonHoverBackgroundColorB" +
                                ",WebsiteButtonHoverFontColorR" +
                                ",WebsiteButtonHoverFontColorG" +
                                ",WebsiteButtonHoverFontColorB" +
                                ",DefaultCountry" +
                                ",ConfirmationDepositPercentage" +
                                ",Levy1Name" +
                                ",Levy2Name" +
                                ",Levy1Percentage" +
                                ",Levy2Percentage" +
                                ",Levy1AccomOnly" +
                                ",Levy2AccomOnly" +
                                ",Levy1RateType" +
                                ",Levy2RateType" +
                                ",TaxName" +
                                ",AllowInvoiceCancel" +
                                ",InvoiceSummaryDisplayed"+
                                ",ApplyLevy1OnPackageExtras"+
                                ",ApplyLevy2OnPackageExtras"+
                                ",CancellationPolicy"+
                                ",InvoiceHeader" +
                                ",ProFormaHeader"+
                                ",LevyHeading" +
                                ",InvoiceMessage" +
                                ",ProFormaMessage" +
                                ",BankName" +
                                ",BankBranchName" +
                                ",BankBranchCode" +
                                ",BankAccountHolder" +
                                ",BankAccountNumber" +
                                ",BankSwiftCode" +
                                ",InvoiceBanking" +
                                ",ProFormaBanking" +
                                ",InvoiceCancel" +
                                ",ProFormaCancel" +
                                ",CompanyRegNo" +
                                ",VATRegNo" +
                                ",Website" +
                                ",CompanyInvoiceName" +
                                ",SourceChannelID" +
                                ",DepositDueDays" +
                                ",DepositDueFromDateCreated" +
                                ",ReservationText1" +
                                ",ReservationText2" +
                                ",ReservationText3" +
                                ",ReservationText4" +
                                ",IsWhitelabel" +
                            " FROM SdChannels ORDER BY Name";

                    // The connection is opened only for the select and only when there is at least
                    // one counted row.
                    conn.Open();
                    SqlCommand cmd = new SqlCommand(sql, conn);
                    SqlDataReader reader = cmd.ExecuteReader();

                    // Reset to zero before the loop, which fills slots in the order rows arrive.
                    i = 0;
                    while (reader.Read())
                    {
                        // Rows beyond the counted number are ignored rather than written past the
                        // end of the array.
                        if (!(i < channelCount))
                            break;

                        // SdlDB.SQLGetId reads columns holding IDs and counts; here, for the key
                        // column, and also for the integrator, currency, country and
                        // source-channel columns and DepositDueDays.
                        int n = SdlDB.SQLGetId(reader, 0);
                        channels[i] = new SdlChannel();
                        channels[i].ChannelID = n;
                        channels[i].IntegratorID = SdlDB.SQLGetId(reader, 1);
                        // Numeric columns read here as 0 when NULL, except the tax percentage,
                        // which has its own fixed default further down.
                        channels[i].VenueCommPerc = reader.IsDBNull(2) ? 0 : reader.GetFloat(2);
                        channels[i].VenueCommAmount = reader.IsDBNull(3) ? 0 : reader.GetDecimal(3);
                        channels[i].VenueCommMontlyAmount = reader.IsDBNull(4) ? 0 : reader.GetDecimal(4);
                        channels[i].VenueCommCurrency = SdlDB.SQLGetId(reader, 5);
                        channels[i].LordaliaCommPerc = reader.IsDBNull(6) ? 0 : reader.GetFloat(6);
                        channels[i].LordaliaCommAmount = reader.IsDBNull(7) ? 0 : reader.GetDecimal(7);
                        channels[i].LordaliaCommMontlyAmount = reader.IsDBNull(8) ? 0 : reader.GetDecimal(8);
                        channels[i].LordaliaCommCurrency = SdlDB.SQLGetId(reader, 9);
                        // A NULL start date becomes the date of the load, so the value can differ
                        // between loads of the same row.
                        channels[i].CommencementDate = reader.IsDBNull(10) ? DateTime.Today : reader.GetDateTime(10);
                        channels[i].PostalAddress = reader.IsDBNull(11) ? "" : reader.GetString(11);
                        channels[i].PostalProv = reader.IsDBNull(12) ? "" : reader.GetString(12);
                        channels[i].PostalCode = reader.IsDBNull(13) ? "" : reader.GetString(13);
                        channels[i].PostalCity = reader.IsDBNull(14) ? "" : reader.GetString(14);
                        channels[i].PostalCountryID = SdlDB.SQLGetId(reader, 15);
                        channels[i].PhysicalAddress = reader.IsDBNull(16) ? "" : reader.GetString(16);
                        channels[i].PhysicalProv = reader.IsDBNull(17) ? "" : reader.GetString(17);
                        channels[i].PhysicalCode = reader.IsDBNull(18) ? "" : reader.GetString(18);
                        channels[i].PhysicalCity = reader.IsDBNull(19) ? "" : reader.GetString(19);
                        channels[i].PhysicalCountryID = SdlDB.SQLGetId(reader, 20);
                        channels[i].AdminLastname = reader.IsDBNull(21) ? "" : reader.GetString(21);
                        channels[i].AdminFirstname = reader.IsDBNull(22) ? "" : reader.GetString(22);
                        channels[i].AdminCell = reader.IsDBNull(23) ? "" : reader.GetString(23);
                        channels[i].AdminTell = reader.IsDBNull(24) ? "" : reader.GetString(24);
                        channels[i].AdminFax = reader.IsDBNull(25) ? "" : reader.GetString(25);
                        channels[i].AdminEmail = reader.IsDBNull(26) ? "" : reader.GetString(26);
                        channels[i].TechicalLastname = reader.IsDBNull(27) ? "" : reader.GetString(27);
                        channels[i].TechicalFirstname = reader.IsDBNull(28) ? "" : reader.GetString(28);
                        channels[i].TechicalCell = reader.IsDBNull(29) ? "" : reader.GetString(29);
                        channels[i].TechicalTell = reader.IsDBNull(30) ? "" : reader.GetString(30);
                        channels[i].TechicalFax = reader.IsDBNull(31) ? "" : reader.GetString(31);
                        channels[i].TechicalEmail = reader.IsDBNull(32) ? "" : reader.GetString(32);
                        channels[i].Name = reader.IsDBNull(33) ? "" : reader.GetString(33);
                        // CommissionDeducted, GuestPays, PrivateChannel, UseTax and
                        // ShowMultipleVenues treat NULL as true through this "IsDBNull ||" form;
                        // every other flag in this method uses "!IsDBNull &&" and treats NULL as
                        // false.
                        channels[i].CommissionDeducted = reader.IsDBNull(34) || reader.GetBoolean(34);
                        channels[i].GuestPays = reader.IsDBNull(35) || reader.GetBoolean(35);
                        channels[i].PrivateChannel = reader.IsDBNull(36) || reader.GetBoolean(36);
                        // Ordinal 37 is the integrator name from the subquery in the select list,
                        // matched on this row's IntegratorID. It is NULL, and so empty here, when
                        // no integrator row matches.
                        channels[i].IntegratorName = reader.IsDBNull(37) ? "" : reader.GetString(37);
                        // Arrival and departure times are kept as strings, with fixed time strings
                        // used when the column is NULL.
                        channels[i].TimeArrive = reader.IsDBNull(38) ? "14:00" : reader.GetString(38);
                        channels[i].TimeDepart = reader.IsDBNull(39) ? "10:00" : reader.GetString(39);
                        // When NULL, each label falls back to a fixed text: ContactText1,
                        // ContactText2, Child1, Child2 or Child3.
                        if (!reader.IsDBNull(40)) channels[i].ContactText1Label = reader.GetString(40); else channels[i].ContactText1Label = "ContactText1";
                        if (!reader.IsDBNull(41)) channels[i].ContactText2Label = reader.GetString(41); else channels[i].ContactText2Label = "ContactText2";
                        channels[i].Child1Label = reader.IsDBNull(42) ? "Child1" : reader.GetString(42);
                        channels[i].Child2Label = reader.IsDBNull(43) ? "Child2" : reader.GetString(43);
                        channels[i].Child3Label = reader.IsDBNull(44) ? "Child3" : reader.GetString(44);
                        //45 - ForceNewTrans
                        channels[i].UseTax = reader.IsDBNull(46) || reader.GetBoolean(46);
                        // A NULL tax percentage gives 14 rather than 0, unlike the other float
                        // columns.
                        channels[i].TaxPercentage = reader.IsDBNull(47) ? 14 : reader.GetFloat(47);
                        //48 - AllowCRSHistory
                        channels[i].DepositPerc = reader.IsDBNull(49) ? 0 : reader.GetFloat(49);
                        channels[i].CurrencySymbol = reader.IsDBNull(50) ? "R" : reader.GetString(50);
                        // These three bytes are reused for every colour below; each block sets all
                        // three before Color.FromArgb, so no value carries over from one colour to
                        // the next.
                        Byte r = 0, g = 0, b = 0;
                        // Only the red column is tested for NULL, and that test alone decides
                        // whether this colour uses the fixed default or all three stored bytes.
                        // For example, columns 51, 52 and 53 holding 10, 20 and 30 give
                        // Color.FromArgb(10, 20, 30) with full alpha.
                        if (reader.IsDBNull(51))
                        {
                            r = 234; g = 244; b = 255;
                        }
                        else
                        {
                            r = reader.GetByte(51);
                            g = reader.GetByte(52);
                            b = reader.GetByte(53);
                        }
                        // Color.FromArgb with three arguments sets alpha to 255, so the stored
                        // colours are always opaque.
                        channels[i].WebsiteBackgroundColor = Color.FromArgb(r, g, b);
                        if (reader.IsDBNull(54))
                        {
                            r = 153; g = 204; b = 255;
                        }
                        else
                        {
                            r = reader.GetByte(54);
                            g = reader.GetByte(55);
                            b = reader.GetByte(56);
                        }
                        channels[i].WebsitePanelColor = Color.FromArgb(r, g, b);
                        if (reader.IsDBNull(57))
                        {
                            r = 0; g = 0; b = 0;
                        }
                        else
                        {
                            r = reader.GetByte(57);
                            g = reader.GetByte(58);
                            b = reader.GetByte(59);
                        }
                        channels[i].WebsitePanelFontColor = Color.FromArgb(r, g, b);
                        if (reader.IsDBNull(60))
                        {
                            r = 206; g = 237; b = 250;
                        }
                        else
                        {
                            r = reader.GetByte(60);
                            g = reader.GetByte(61);
                            b = reader.GetByte(62);
                        }
                        channels[i].WebsiteGridHeaderColor = Color.FromArgb(r, g, b);
                        // Font colours in this method fall back to black, and background colours
                        // fall back to the fixed light values given in their NULL branches.
                        if (reader.IsDBNull(63))
                        {
                            r = 0; g = 0; b = 0;
                        }
                        else
                        {
                            r = reader.GetByte(63);
                            g = reader.GetByte(64);
                            b = reader.GetByte(65);
                        }
                        channels[i].WebsiteGridHeaderFontColor = Color.FromArgb(r, g, b);
                        channels[i].ShowMultipleVenues = reader.IsDBNull(66) || reader.GetBoolean(66);
                        channels[i].UserName = reader.IsDBNull(67) ? "" : reader.GetString(67);
                        channels[i].Password = reader.IsDBNull(68) ? "" : reader.GetString(68);
                        channels[i].Font = reader.IsDBNull(69) ? "" : reader.GetString(69);
                        // From this point on, every flag treats NULL as false.
                        channels[i].OwnWebsiteChannel = !reader.IsDBNull(70) && reader.GetBoolean(70);
                        channels[i].CompanySourceChannelID = SdlDB.SQLGetId(reader, 71);
                        channels[i].VCSTerminal = reader.IsDBNull(72) ? "" : reader.GetString(72);
                        channels[i].IsLiteChannel = !reader.IsDBNull(73) && reader.GetBoolean(73);
                        channels[i].ShowExtraAvailability = !reader.IsDBNull(74) && reader.GetBoolean(74);
                        // The button colours follow the same rule: the first ordinal of each
                        // triple decides between the default and the stored bytes.
                        if (reader.IsDBNull(75))
                        {
                            r = 234; g = 244; b = 255;
                        }
                        else
                        {
                            r = reader.GetByte(75);
                            g = reader.GetByte(76);
                            b = reader.GetByte(77);
                        }
                        channels[i].WebsiteButtonBackgroundColor = Color.FromArgb(r, g, b);
                        if (reader.IsDBNull(78))
                        {
                            r = 0; g = 0; b = 0;
                        }
                        else
                        {
                            r = reader.GetByte(78);
                            g = reader.GetByte(79);
                            b = reader.GetByte(80);
                        }
                        channels[i].WebsiteButtonFontColor = Color.FromArgb(r, g, b);
                        if (reader.IsDBNull(81))
                        {
                            r = 234; g = 244; b = 255;
                        }
                        else
                        {
                            r = reader.GetByte(81);
                            g = reader.GetByte(82);
                            b = reader.GetByte(83);
                        }
                        channels[i].WebsiteButtonHoverBackgroundColor = Color.FromArgb(r, g, b);
                        if (reader.IsDBNull(84))
                        {
                            r = 0; g = 0; b = 0;
                        }
                        else
                        {
                            r = reader.GetByte(84);
                            g = reader.GetByte(85);
                            b = reader.GetByte(86);
                        }
                        channels[i].WebsiteButtonHoverFontColor = Color.FromArgb(r, g, b);
                        // SdlDB.SQLGetString handles the NULL case for these text columns itself,
                        // so they have no inline check.
                        channels[i].DefaultCountry = SdlDB.SQLGetString(reader, 87);
                        // The literal 00 is plain zero, so a NULL gives a 0 percent confirmation
                        // deposit.
                        channels[i].ConfirmationDepositPercentage = reader.IsDBNull(88) ? 00 : reader.GetFloat(88);
                        channels[i].Levy1Name = SdlDB.SQLGetString(reader, 89);
                        channels[i].Levy2Name = SdlDB.SQLGetString(reader, 90);
                        channels[i].Levy1Percentage = reader.IsDBNull(91) ? 0 : reader.GetFloat(91);
                        channels[i].Levy2Percentage = reader.IsDBNull(92) ? 0 : reader.GetFloat(92);
                        channels[i].Levy1AccomOnly = !reader.IsDBNull(93) && reader.GetBoolean(93);
                        channels[i].Levy2AccomOnly = !reader.IsDBNull(94) && reader.GetBoolean(94);
                        // Convert.ToInt32 on GetValue accepts whichever integer or numeric type
                        // the column holds; a NULL rate type becomes 1.
                        channels[i].Levy1RateType = reader.IsDBNull(95) ? 1 : Convert.ToInt32(reader.GetValue(95));
                        channels[i].Levy2RateType = reader.IsDBNull(96) ? 1 : Convert.ToInt32(reader.GetValue(96));
                        channels[i].TaxName = SdlDB.SQLGetString(reader, 97);
                        channels[i].AllowInvoiceCancel = !reader.IsDBNull(98) && reader.GetBoolean(98);
                        channels[i].InvoiceSummaryDisplayed= !reader.IsDBNull(99) && reader.GetBoolean(99);
                        channels[i].ApplyLevy1OnPackageExtras= !reader.IsDBNull(100) && reader.GetBoolean(100);
                        channels[i].ApplyLevy2OnPackageExtras = !reader.IsDBNull(101) && reader.GetBoolean(101);
                        channels[i].CancellationPolicy = SdlDB.SQLGetString(reader, 102);
                        // A NULL heading falls back to a fixed English text (Tax Invoice, Invoice
                        // or Levy) rather than to an empty string.
                        channels[i].InvoiceHeader = reader.IsDBNull(103) ? "Tax Invoice" : reader.GetString(103);
                        channels[i].ProFormaHeader = reader.IsDBNull(104) ? "Invoice" : reader.GetString(104);
                        channels[i].LevyHeading = reader.IsDBNull(105) ? "Levy" : reader.GetString(105);
                        channels[i].InvoiceMessage = SdlDB.SQLGetString(reader, 106);
                        channels[i].ProFormaMessage = SdlDB.SQLGetString(reader, 107);
                        channels[i].BankName = SdlDB.SQLGetString(reader, 108);
                        channels[i].BankBranchName = SdlDB.SQLGetString(reader, 109);
                        channels[i].BankBranchCode = SdlDB.SQLGetString(reader, 110);
                        channels[i].BankAccountHolder = SdlDB.SQLGetString(reader, 111);
                        channels[i].BankAccountNumber = SdlDB.SQLGetString(reader, 112);
                        channels[i].BankSwiftCode = SdlDB.SQLGetString(reader, 113);
                        // These four flags default to false on NULL.
                        channels[i].InvoiceBanking= !reader.IsDBNull(114) && reader.GetBoolean(114);
                        channels[i].ProFormaBanking = !reader.IsDBNull(115) && reader.GetBoolean(115);
                        channels[i].InvoiceCancel = !reader.IsDBNull(116) && reader.GetBoolean(116);
                        channels[i].ProFormaCancel = !reader.IsDBNull(117) && reader.GetBoolean(117);
                        channels[i].CompanyRegNo = SdlDB.SQLGetString(reader, 118);
                        channels[i].VATRegNo = SdlDB.SQLGetString(reader, 119);
                        channels[i].Website = SdlDB.SQLGetString(reader, 120);
                        channels[i].CompanyInvoiceName = SdlDB.SQLGetString(reader, 121);
                        channels[i].SourceChannelID = SdlDB.SQLGetId(reader, 122);
                        channels[i].DepositDueDays = SdlDB.SQLGetId(reader, 123);
                        channels[i].DepositDueFromDateCreated = !reader.IsDBNull(124) && reader.GetBoolean(124);
                        // The reservation texts fall back to empty strings when NULL.
                        channels[i].ReservationText1 = reader.IsDBNull(125) ? "" : reader.GetString(125);
                        channels[i].ReservationText2 = reader.IsDBNull(126) ? "" : reader.GetString(126);
                        channels[i].ReservationText3 = reader.IsDBNull(127) ? "" : reader.GetString(127);
                        channels[i].ReservationText4 = reader.IsDBNull(128) ? "" : reader.GetString(128);
                        channels[i].IsWhitelabel = !reader.IsDBNull(129) && reader.GetBoolean(129);
                        // Negative currency IDs from SQLGetId are raised to 0 after the whole row
                        // has been read, so -1 becomes 0 and 5 stays 5.
                        if (channels[i].VenueCommCurrency < 0) channels[i].VenueCommCurrency = 0;
                        if (channels[i].LordaliaCommCurrency < 0) channels[i].LordaliaCommCurrency = 0;
                        // The slot advances only after the row has been fully read, so a failure
                        // mid-row leaves the loop through the catch below.
                        i++;
                    }
                    // The reader is closed on the success path only; the catch below closes the
                    // connection.
                    reader.Close();
                    conn.Close();
                }
            }
            catch (Exception e)
            {
                // This covers failures in countRows, in the select or in any column read, and it
                // rethrows with the original exception as InnerException.
                conn.Close();
                throw new Exception("SdlChannel : Error in Channels table, could not load Channels...", e);
            }
            // Returns either null or an array sized by the count. If the select returned fewer
            // rows than were counted, the trailing entries are still null.
            return channels;
        }
    }
}
