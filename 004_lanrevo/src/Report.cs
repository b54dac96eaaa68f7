/*
 * Builds commission data for invoice reports by reading reservations and their channels'
 * commission settings from SQL Server, returning each row as a boxed struct in an ArrayList.
 * GetReservationDetailsForInvoiceDetailedReport lists each reservation created in a caller-given
 * date range, with the raw commission settings of its channel, and leaves any arithmetic to the
 * caller. GetReservationDetailsForInvoiceReport lets the database compute commission due and
 * accommodation totals for four windows that all start on the first day of the current month. Both
 * methods open their own connection from SdlDB.newConnection and read columns by position into a
 * struct. Any failure is rethrown as a new Exception that keeps the original as its inner
 * exception.
 */
using System;

namespace LANREVO
{
	/// <summary>
	/// Marked serializable, as are both nested structs, so instances and the structs in the result
	/// lists can pass through .NET serialization.
	/// </summary>
	[Serializable]
	public class Report
	{        
        /// <summary>
        /// One reservation row from the detailed query. It holds the reservation's identifiers and
        /// accommodation total, plus the name and three commission settings of the reservation's
        /// channel copied unchanged from SdChannels.
        /// </summary>
        [Serializable]
        public struct ReserDetails
        {
            /// <summary>
            /// Read from select columns 0 and 1 through SdlDB.SQLGetId.
            /// </summary>
            public int ReservationID, Row_ReservationID;
            public decimal AccomTotal;
            public string ChannelName;
            /// <summary>
            /// Channel commission percentage, read as a float and converted to a short, so
            /// fractional percentages are rounded. Zero when the column is NULL.
            /// </summary>
            public short Perc;
            /// <summary>
            /// Amount is the channel's per-reservation commission amount and MonthlyAmount its flat
            /// monthly amount, both taken from SdChannels as stored.
            /// </summary>
            public decimal Amount, MonthlyAmount;
        }

        /// <summary>
        /// One row of the summary query. The Amount fields hold commission due as computed by the
        /// database, and the AccomTotal fields hold summed accommodation totals, for each of four
        /// windows that share the current-month start date.
        /// </summary>
        [Serializable]
        public struct ReserSummaryDetails
        {
            /// <summary>
            /// A venue with more than one qualifying channel yields one summary row per channel,
            /// because the query's DISTINCT also covers the ChannelID column.
            /// </summary>
            public int VenueID;
            /// <summary>
            /// Commission due for each window. The query picks the percentage, per-reservation or
            /// monthly rule separately for each channel.
            /// </summary>
            public decimal AmountOneMonth, AmountThreeMonths, AmountSixMonths, AmountYear;
            /// <summary>
            /// Plain SUM of AccommodationTotal for each window. A window with no reservations gives
            /// NULL from SUM in the database.
            /// </summary>
            public decimal AccomTotalOneMonth, AccomTotalThreeMonths, AccomTotalSixMonths, AccomTotalYear;
        }

        public void doArrivalsListingReport()
        {
        }

        /// <summary>
        /// Returns one ReserDetails per reservation of venue pVenue created from the start of
        /// pStartDate to the end of pEndDate, oldest first. With pIsOwnWebsite true, only
        /// reservations of one fixed channel constant from SdlDB.ChannelID qualify; otherwise any
        /// channel linked to the venue in SdVenueChannels qualifies. The list is empty when nothing
        /// matches, and callers must cast each element back to ReserDetails.
        /// </summary>
        public static System.Collections.ArrayList GetReservationDetailsForInvoiceDetailedReport(int pVenue, DateTime pStartDate, DateTime pEndDate, bool pIsOwnWebsite)
        {
            // Holds boxed ReserDetails values in query order.
            System.Collections.ArrayList resers = new System.Collections.ArrayList();

            ReserDetails oReserDetails;
            string sql;

            System.Data.SqlClient.SqlCommand cmd;

            // Created before the try so the catch can close it after a failure.
            System.Data.SqlClient.SqlConnection conn = SdlDB.newConnection();
            System.Data.SqlClient.SqlDataReader rdr;

            // Each commission setting and the channel name come from a separate correlated
            // subquery on SdChannels by the reservation's ChannelID. A reservation whose channel
            // has no SdChannels row therefore gets NULL in columns 2, 3, 4 and 6 rather than being
            // dropped.
            sql = "SELECT ReservationID,Row_ReservationID,(SELECT LordaliaCommPerc FROM SdChannels WHERE SdChannels.ChannelID = SdReservations.ChannelID),(SELECT LordaliaCommAmount FROM SdChannels WHERE SdChannels.ChannelID = SdReservations.ChannelID),(SELECT LordaliaCommMontlyAmount FROM SdChannels WHERE SdChannels.ChannelID = SdReservations.ChannelID),AccommodationTotal,(SELECT Name FROM SdChannels WHERE SdChannels.ChannelID = SdReservations.ChannelID) FROM SdReservations WHERE DateCreated>=@startDate AND DateCreated<@endDate";
            // The own-website branch filters on one channel through @ChannelID, which is bound
            // only when pIsOwnWebsite is true. The other branch accepts any channel the venue is
            // linked to in SdVenueChannels.
            if (pIsOwnWebsite) sql += " AND VenueID = @VenueID AND ChannelID = @ChannelID"; else sql += " AND VenueID = @venueID AND ChannelID IN (SELECT DISTINCT ChannelID FROM SdVenueChannels WHERE VenueID = @venueID)";
            // Rows come back in creation order, and the list keeps that order.
            sql += " ORDER BY DateCreated";

            try
            {
                conn.Open();
                cmd = new System.Data.SqlClient.SqlCommand(sql, conn);

                // The bounds cover whole days. For a start on day 1 and an end on day 10, at any
                // times of day, the query keeps DateCreated from day 1 00:00 up to but not
                // including day 11 00:00.
                cmd.Parameters.Add("@startDate", System.Data.SqlDbType.DateTime).Value = pStartDate.Date;
                cmd.Parameters.Add("@endDate", System.Data.SqlDbType.DateTime).Value = pEndDate.Date.AddDays(1);
                // Bound once and referenced by the venue filter, and in the non-own-website branch
                // also by the SdVenueChannels subquery.
                cmd.Parameters.Add("@venueID", System.Data.SqlDbType.Int).Value = pVenue;

                // Bound only for the own-website query, which is the only query text that
                // references @ChannelID.
                if (pIsOwnWebsite) cmd.Parameters.Add("@ChannelID", System.Data.SqlDbType.Int).Value = SdlDB.ChannelID.Lordalia;

                rdr = cmd.ExecuteReader();

                // Every row becomes a new struct, so list elements are independent values.
                while (rdr.Read())
                {
                    oReserDetails = new ReserDetails();
                    oReserDetails.ReservationID = SdlDB.SQLGetId(rdr, 0);
                    oReserDetails.Row_ReservationID = SdlDB.SQLGetId(rdr, 1);
                    // GetFloat only succeeds when the column is a single-precision SQL real.
                    // Convert.ToInt16 rounds to the nearest whole number with ties to even, so 7.6
                    // becomes 8 and 12.5 becomes 12; a value outside the short range throws and
                    // ends up in the catch.
                    oReserDetails.Perc = ((rdr.IsDBNull(2)) ? Convert.ToInt16(0) : Convert.ToInt16(rdr.GetFloat(2)));
                    oReserDetails.Amount = SdlDB.SQLGetDecimal(rdr, 3);
                    oReserDetails.MonthlyAmount = SdlDB.SQLGetDecimal(rdr, 4);
                    oReserDetails.AccomTotal = SdlDB.SQLGetDecimal(rdr, 5);
                    oReserDetails.ChannelName = SdlDB.SQLGetString(rdr, 6);
                    resers.Add(oReserDetails);
                }

                // Closed before returning, once every row has been copied into the list.
                rdr.Close();
                conn.Close();
            }
            catch (Exception ex)
            {
                conn.Close();

                // The original exception is kept as InnerException, so the database error text is
                // still available to the caller.
                throw new Exception("Could not load reservation details", ex);
            }

            return resers;
        }

        /// <summary>
        /// Returns one ReserSummaryDetails per qualifying venue-channel row, ordered by VenueID.
        /// All windows start on the first day of the current month. The database does all the
        /// arithmetic; this method only computes the window dates, binds them and copies columns 0
        /// to 8.
        /// </summary>
        public static System.Collections.ArrayList GetReservationDetailsForInvoiceReport(bool pIsOwnWebsite)
        {
            // Holds boxed ReserSummaryDetails values in VenueID order.
            System.Collections.ArrayList resers = new System.Collections.ArrayList();

            ReserSummaryDetails oReserDetails;

            // Start date is day 1 of the current month at 00:00, taken from the local clock.
            System.DateTime systemDate = new System.DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, 1);
            // Each window end is the last day of a later month. In month M, oneMonth is the last
            // day of month M+1, threeMonths of M+3 and sixMonths of M+6, with AddMonths rolling
            // into the next year. In month 11, for example, the three-month end is the last day of
            // month 2 of the following year, and DaysInMonth gives 28 or 29 for it.
            System.DateTime oneMonth = new System.DateTime(systemDate.AddMonths(1).Year, systemDate.AddMonths(1).Month, System.DateTime.DaysInMonth(systemDate.AddMonths(1).Year, systemDate.AddMonths(1).Month));
            System.DateTime threeMonths = new System.DateTime(systemDate.AddMonths(3).Year, systemDate.AddMonths(3).Month, System.DateTime.DaysInMonth(systemDate.AddMonths(3).Year, systemDate.AddMonths(3).Month));
            System.DateTime sixMonths = new System.DateTime(systemDate.AddMonths(6).Year, systemDate.AddMonths(6).Month, System.DateTime.DaysInMonth(systemDate.AddMonths(6).Year, systemDate.AddMonths(6).Month));
            // The year end keeps the current month and adds one to the year, so in month 4 it is
            // the last day of month 4 next year. DaysInMonth uses that later year, which only
            // matters for month 2.
            System.DateTime year = new System.DateTime(systemDate.AddYears(1).Year, systemDate.Month, System.DateTime.DaysInMonth(systemDate.AddYears(1).Year, systemDate.Month));
            string sql;

            System.Data.SqlClient.SqlCommand cmd;

            System.Data.SqlClient.SqlConnection conn = SdlDB.newConnection();
            System.Data.SqlClient.SqlDataReader rdr;

            // For each window the rule is chosen in order. If the channel percentage is above 0,
            // due is SUM(AccommodationTotal) / 100 * percentage, so a total of 5000 at 10 gives
            // 500. Else, if the per-reservation amount is above 0, due is COUNT(reservations) *
            // amount, so 4 reservations at 25 give 100. Else, if the monthly amount is above 0,
            // that amount is returned unchanged for every window. Otherwise due is 0. Reservation
            // subqueries match both VenueID and ChannelID of the SdVenueChannels row.
            sql = "SELECT DISTINCT VenueID,(CASE WHEN ((SELECT SdChannels.LordaliaCommPerc FROM SdChannels WHERE SdChannels.ChannelID = SdVenueChannels.ChannelID) > 0) THEN ((SELECT SUM(SdReservations.AccommodationTotal) FROM SdReservations WHERE SdReservations.VenueID = SdVenueChannels.VenueID AND SdReservations.ChannelID = SdVenueChannels.ChannelID AND DateCreated>=@startDate AND DateCreated<=@oneMonth) / 100 * (SELECT LordaliaCommPerc FROM SdChannels WHERE SdChannels.ChannelID = SdVenueChannels.ChannelID)) ELSE CASE WHEN ((SELECT SdChannels.LordaliaCommAmount FROM SdChannels WHERE SdChannels.ChannelID = SdVenueChannels.ChannelID) > 0) THEN ((SELECT COUNT(SdReservations.ReservationID) FROM SdReservations WHERE SdReservations.VenueID = SdVenueChannels.VenueID AND SdReservations.ChannelID = SdVenueChannels.ChannelID  AND DateCreated>=@startDate AND DateCreated<=@oneMonth) * (SELECT SdChannels.LordaliaCommAmount FROM SdChannels WHERE SdChannels.ChannelID = SdVenueChannels.ChannelID)) ELSE CASE WHEN ((SELECT SdChannels.LordaliaCommMontlyAmount FROM SdChannels WHERE SdChannels.ChannelID = SdVenueChannels.ChannelID) > 0) THEN (SELECT SdChannels.LordaliaCommMontlyAmount FROM SdChannels WHERE SdChannels.ChannelID = SdVenueChannels.ChannelID) ELSE 0 end end end) AS TotalDueOneMonth,(CASE WHEN ((SELECT SdChannels.LordaliaCommPerc FROM SdChannels WHERE SdChannels.ChannelID = SdVenueChannels.ChannelID) > 0) THEN ((SELECT SUM(SdReservations.AccommodationTotal) FROM SdReservations WHERE SdReservations.VenueID = SdVenueChannels.VenueID AND SdReservations.ChannelID = SdVenueChannels.ChannelID AND DateCreated>=@startDate AND DateCreated<=@threeMonths) / 100 * (SELECT LordaliaCommPerc FROM SdChannels WHERE SdChannels.ChannelID = SdVenueChannels.ChannelID)) ELSE CASE WHEN ((SELECT SdChannels.LordaliaCommAmount FROM SdChannels WHERE SdChannels.ChannelID = SdVenueChannels.ChannelID) > 0) THEN ((SELECT COUNT(SdReservations.ReservationID) FROM SdReservations WHERE SdReservations.VenueID = SdVenueChannels.VenueID AND SdReservations.ChannelID = SdVenueChannels.ChannelID  AND DateCreated>=@startDate AND DateCreated<=@threeMonths) * (SELECT SdChannels.LordaliaCommAmount FROM SdChannels WHERE SdChannels.ChannelID = SdVenueChannels.ChannelID)) ELSE CASE WHEN ((SELECT SdChannels.LordaliaCommMontlyAmount FROM SdChannels WHERE SdChannels.ChannelID = SdVenueChannels.ChannelID) > 0) THEN (SELECT SdChannels.LordaliaCommMontlyAmount FROM SdChannels WHERE SdChannels.ChannelID = SdVenueChannels.ChannelID) ELSE 0 end end end) AS TotalDueThreeMonths,(CASE WHEN ((SELECT SdChannels.LordaliaCommPerc FROM SdChannels WHERE SdChannels.ChannelID = SdVenueChannels.ChannelID) > 0) THEN ((SELECT SUM(SdReservations.AccommodationTotal) FROM SdReservations WHERE SdReservations.VenueID = SdVenueChannels.VenueID AND SdReservations.ChannelID = SdVenueChannels.ChannelID AND DateCreated>=@startDate AND DateCreated<=@sixMonths) / 100 * (SELECT LordaliaCommPerc FROM SdChannels WHERE SdChannels.ChannelID = SdVenueChannels.ChannelID)) ELSE CASE WHEN ((SELECT SdChannels.LordaliaCommAmount FROM SdChannels WHERE SdChannels.ChannelID = SdVenueChannels.ChannelID) > 0) THEN ((SELECT COUNT(SdReservations.ReservationID) FROM SdReservations WHERE SdReservations.VenueID = SdVenueChannels.VenueID AND SdReservations.ChannelID = SdVenueChannels.ChannelID  AND DateCreated>=@startDate AND DateCreated<=@sixMonths) * (SELECT SdChannels.LordaliaCommAmount FROM SdChannels WHERE SdChannels.ChannelID = SdVenueChannels.ChannelID)) ELSE CASE WHEN ((SELECT SdChannels.LordaliaCommMontlyAmount FROM SdChannels WHERE SdChannels.ChannelID = SdVenueChannels.ChannelID) > 0) THEN (SELECT SdChannels.LordaliaCommMontlyAmount FROM SdChannels WHERE SdChannels.ChannelID = SdVenueChannels.ChannelID) ELSE 0 end end end) AS TotalDueSixMonths,(CASE WHEN ((SELECT SdChannels.LordaliaCommPerc FROM SdChannels WHERE SdChannels.ChannelID = SdVenueChannels.ChannelID) > 0) THEN ((SELECT SUM(SdReservations.AccommodationTotal) FROM SdReservations WHERE SdReservations.VenueID = SdVenueChannels.VenueID AND SdReservations.ChannelID = SdVenueChannels.ChannelID AND DateCreated>=@startDate AND DateCreated<=@year) / 100 * (SELECT LordaliaCommPerc FROM SdChannels WHERE SdChannels.ChannelID = SdVenueChannels.ChannelID)) ELSE CASE WHEN ((SELECT SdChannels.LordaliaCommAmount FROM SdChannels WHERE SdChannels.ChannelID = SdVenueChannels.ChannelID) > 0) THEN ((SELECT COUNT(SdReservations.ReservationID) FROM SdReservations WHERE SdReservations.VenueID = SdVenueChannels.VenueID AND SdReservations.ChannelID = SdVenueChannels.ChannelID  AND DateCreated>=@startDate AND DateCreated<=@year) * (SELECT SdChannels.LordaliaCommAmount FROM SdChannels WHERE SdChannels.ChannelID = SdVenueChannels.ChannelID)) ELSE CASE WHEN ((SELECT SdChannels.LordaliaCommMontlyAmount FROM SdChannels WHERE SdChannels.ChannelID = SdVenueChannels.ChannelID) > 0) THEN (SELECT SdChannels.LordaliaCommMontlyAmount FROM SdChannels WHERE SdChannels.ChannelID = SdVenueChannels.ChannelID) ELSE 0 end end end) AS TotalDueYear,(SELECT SUM(SdReservations.AccommodationTotal) FROM SdReservations WHERE SdReservations.VenueID = SdVenueChannels.VenueID AND SdReservations.ChannelID = SdVenueChannels.ChannelID AND DateCreated>=@startDate AND DateCreated<=@oneMonth) AS AccomTotalOneMonth,(SELECT SUM(SdReservations.AccommodationTotal) FROM SdReservations WHERE SdReservations.VenueID = SdVenueChannels.VenueID AND SdReservations.ChannelID = SdVenueChannels.ChannelID AND DateCreated>=@startDate AND DateCreated<=@threeMonths) AS AccomTotalThreeMonths,(SELECT SUM(SdReservations.AccommodationTotal) FROM SdReservations WHERE SdReservations.VenueID = SdVenueChannels.VenueID AND SdReservations.ChannelID = SdVenueChannels.ChannelID AND DateCreated>=@startDate AND DateCreated<=@sixMonths) AS AccomTotalSixMonths,(SELECT SUM(SdReservations.AccommodationTotal) FROM SdReservations WHERE SdReservations.VenueID = SdVenueChannels.VenueID AND SdReservations.ChannelID = SdVenueChannels.ChannelID AND DateCreated>=@startDate AND DateCreated<=@year) AS AccomTotalYear,ChannelID FROM SdVenueChannels WHERE";
            // The non-own-website branch keeps channels that appear in SdVenueChannels with a
            // non-NULL VenueID.
            if (pIsOwnWebsite) sql += " ChannelID = @ChannelID"; else sql += " ChannelID IN (SELECT DISTINCT ChannelID FROM SdVenueChannels WHERE VenueID IS NOT NULL)";
            sql += " ORDER BY VenueID";

            try
            {
                conn.Open();
                cmd = new System.Data.SqlClient.SqlCommand(sql, conn);

                // All bounds are passed as dates at 00:00 and compared with <=, so each window end
                // stands for midnight at the start of its last day.
                cmd.Parameters.Add("@startDate", System.Data.SqlDbType.DateTime).Value = systemDate.Date;
                cmd.Parameters.Add("@oneMonth", System.Data.SqlDbType.DateTime).Value = oneMonth.Date;
                cmd.Parameters.Add("@threeMonths", System.Data.SqlDbType.DateTime).Value = threeMonths.Date;
                cmd.Parameters.Add("@sixMonths", System.Data.SqlDbType.DateTime).Value = sixMonths.Date;
                cmd.Parameters.Add("@year", System.Data.SqlDbType.DateTime).Value = year.Date;

                // As in the detailed report, @ChannelID is bound only when the query text uses it.
                if (pIsOwnWebsite) cmd.Parameters.Add("@ChannelID", System.Data.SqlDbType.Int).Value = SdlDB.ChannelID.Lordalia;

                rdr = cmd.ExecuteReader();

                while (rdr.Read())
                {
                    oReserDetails = new ReserSummaryDetails();
                    // Columns 0 to 8 follow the SELECT order: VenueID, the four TotalDue columns,
                    // then the four AccomTotal columns. Column 9, ChannelID, is not copied.
                    oReserDetails.VenueID = SdlDB.SQLGetId(rdr, 0);
                    oReserDetails.AmountOneMonth = SdlDB.SQLGetDecimal(rdr, 1);
                    oReserDetails.AmountThreeMonths = SdlDB.SQLGetDecimal(rdr, 2);
                    oReserDetails.AmountSixMonths = SdlDB.SQLGetDecimal(rdr, 3);
                    oReserDetails.AmountYear = SdlDB.SQLGetDecimal(rdr, 4);
                    oReserDetails.AccomTotalOneMonth = SdlDB.SQLGetDecimal(rdr, 5);
                    oReserDetails.AccomTotalThreeMonths = SdlDB.SQLGetDecimal(rdr, 6);
                    oReserDetails.AccomTotalSixMonths = SdlDB.SQLGetDecimal(rdr, 7);
                    oReserDetails.AccomTotalYear = SdlDB.SQLGetDecimal(rdr, 8);
                    // Boxed into the ArrayList; callers cast each element back to
                    // ReserSummaryDetails.
                    resers.Add(oReserDetails);
                }

                rdr.Close();
                conn.Close();
            }
            catch (Exception ex)
            {
                conn.Close();

                // The original exception is kept as inner exception, as in the detailed report,
                // but with its own message.
                throw new Exception("Could not load reservation summary details", ex);
            }

            return resers;
        }
	}
}
