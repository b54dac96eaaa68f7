// Reports (LiteReports incl. the DepositReport procedure, and Report), computed from data each test writes.
using System;
using System.Data;
using System.Linq;
using LANREVO;
using Xunit;

namespace Tests.Lanrevo.Accounts
{
    /// <summary>
    /// Each test writes its own reservations and transactions through the Data helpers, then reads
    /// them back through one report call. It compares the report's columns with values traced from
    /// what it wrote.
    /// </summary>
    public class ReportsTests
    {
        /// <summary>
        /// Data.Tran takes a charge type and a payment type, and -1 fills the unused one. Charge
        /// type 7 shows in TransAccom and type 8 in TransExtra. A payment of type Cash comes back
        /// as a negative TransPay.
        /// </summary>
        const int Cash = (int)SdlTransaction.PaymentTypes.Cash;

        /// <summary>
        /// Finds the reservation's row by Row_ReservationID and converts the named columns to
        /// decimal in the order given, so the result can be compared with an array literal. Single
        /// fails the test if the report lists the reservation more than once or not at all.
        /// </summary>
        static decimal[] Money(DataTable t, SdlReservation res, params string[] columns)
        {
            DataRow row = t.Rows.Cast<DataRow>().Single(r => Convert.ToInt32(r["Row_ReservationID"]) == res.Row_ReservationID);
            return columns.Select(c => Convert.ToDecimal(row[c])).ToArray();
        }

        [Fact]
        public void ArrivalsDeparturesReportSumsEachReservationsTransactions()
        {
            DateTime arrive = DateTime.Today.AddDays(40);
            SdlReservation res = Data.Res(Data.Venue(), Data.Channel(), arrive, 2, 800m);
            Data.Tran(res, 7, -1, 800m);
            Data.Tran(res, 8, -1, 60m);
            Data.Tran(res, -1, Cash, 500m);

            // The stay runs from arrive to two days later: it is an arrival on arrive, a stay-over
            // the next day and a departure on the day after that.
            DataSet day = LiteReports.ArrivalsDepartures(res.VenueID, arrive);
            // The three tables are named by Namespace and come back in this order. The index reads
            // below (0 arrivals, 1 stay-overs, 2 departures) depend on it.
            Assert.Equal(new[] { "Arrivals", "StayOvers", "Departures" }, day.Tables.Cast<DataTable>().Select(t => t.Namespace));
            // Traced: 800 accommodation and 60 extra charges, no expense, the 500 cash payment as
            // -500, and 2 adults.
            Assert.Equal(new[] { 800m, 60m, 0m, -500m, 2m }, Money(day.Tables[0], res, "TransAccom", "TransExtra", "TransExpense", "TransPay", "Adults"));
            Assert.StartsWith("Guest G", (string)day.Tables[0].Rows[0]["Guest"]);
            // On the arrival day the reservation is not yet a departure.
            Assert.Empty(day.Tables[2].Rows);
            Assert.Single(LiteReports.ArrivalsDepartures(res.VenueID, arrive.AddDays(1)).Tables[1].Rows);
            Assert.Single(LiteReports.ArrivalsDepartures(res.VenueID, arrive.AddDays(2)).Tables[2].Rows);
        }

        // DepositReport: the deposit is a percentage (the venue's on a lite channel, else the venue channel's) of the charges,
        // or of the accommodation total before any; a reservation is listed while its payments fall short of it.
        [Fact]
        public void DepositReportListsReservationsWhoseDepositIsStillDue()
        {
            int venue = Data.Venue(), channel = Data.Channel();
            DateTime arrive = DateTime.Today.AddDays(20);
            SdlReservation noCharges = Data.Res(venue, channel, arrive, 2, 1000m), part = Data.Res(venue, channel, arrive, 2, 2000m),
                paid = Data.Res(venue, channel, arrive, 2, 600m);
            Data.Tran(part, 7, -1, 800m);
            Data.Tran(part, -1, Cash, 100m);
            Data.Tran(paid, -1, Cash, 300m);
            Assert.True(new SdlVenueChannel { VenueID = venue, ChannelID = channel, IntegratorID = 1, DepositPerc = 20f }.save());

            // Traced at 50%: noCharges has no charges, so its 1000 accommodation total gives 500
            // due and 500 outstanding. For part, the 800 charge replaces its 2000 total, giving
            // 400 due, of which 100 is paid, leaving 300. For paid, 600 gives 300 due and 300 is
            // paid, so it is not listed and two rows remain.
            DataTable lite = Assert.Single(LiteReports.DepositsDue(venue, channel, 50f, true).Tables.Cast<DataTable>());
            Assert.Equal(2, lite.Rows.Count);
            string[] columns = { "Total", "DepositDue", "Paid", "Outstanding" };
            Assert.Equal(new[] { 1000m, 500m, 0m, 500m }, Money(lite, noCharges, columns));
            Assert.Equal(new[] { 800m, 400m, 100m, 300m }, Money(lite, part, columns));
            // The due date is seven days after the reservation's creation date, compared as dates
            // only.
            Assert.Equal(noCharges.CreatedOn.Date.AddDays(7), Convert.ToDateTime(lite.Rows[0]["DueDate"]).Date);
            DataTable byChannel = LiteReports.DepositsDue(venue, channel, 50f, false).Tables[0];
            // Traced at the channel's 20%: noCharges 1000 gives 200 due, with 200 outstanding.
            // Part 800 gives 160 due, less 100 paid, so 60. Paid 600 gives 120, already covered by
            // 300, so it drops out.
            Assert.Equal(new[] { 60m, 200m }, byChannel.Rows.Cast<DataRow>().Select(r => Convert.ToDecimal(r["Outstanding"])).OrderBy(d => d));
        }

        // Money keeps four decimals, as SQL Server's: the reports' sums of charges taxed at 15% (100 = 86.9565 + 13.0435).
        [Fact]
        public void BusinessSourceAndInvoicesSumTaxedCharges()
        {
            DateTime arrive = DateTime.Today.AddDays(12);
            SdlReservation res = Data.Res(Data.Venue(), Data.Channel(), arrive, 2, 200m);
            SdlTransaction night1 = Data.Tran(res, 7, -1, 100m, true), night2 = Data.Tran(res, 7, -1, 100m, true);
            // The invoice holds both charges, and the Invoices query below is for today rather
            // than the arrival date, the day it is saved.
            Assert.True(new SdlInvoice { VenueID = res.VenueID, Row_ReservationID = res.Row_ReservationID, UserID = 1, Transactions = new[] { night1, night2 } }.Save());

            DataRow source = LiteReports.BusinessSource(res.VenueID, arrive, arrive.AddDays(1)).Tables[0].Rows.Cast<DataRow>().Single();
            // Each 100 charge is 86.9565 before tax, so the two nights give 2 × 86.9565 = 173.913.
            Assert.Equal(new object[] { "Unspecified", 173.913m }, new object[] { source[0], Convert.ToDecimal(source[1]) });
            DataRow invoice = LiteReports.Invoices(res.VenueID, DateTime.Today, DateTime.Today).Tables[0].Rows.Cast<DataRow>().Single();
            // Sales are the taxed 200, and tax is 2 × 13.0435 = 26.087.
            Assert.Equal(new[] { 200m, 26.087m }, new[] { Convert.ToDecimal(invoice["Sales"]), Convert.ToDecimal(invoice["Tax"]) });
        }

        // Report: Lordalia's commission on the reservations made on a venue's channels.
        [Fact]
        public void ReportGivesLordaliaCommissionOnTheVenuesReservations()
        {
            // The channel's 5% commission is what the report applies to this venue's accommodation
            // totals.
            SdlChannel channel = new SdlChannel { Name = "Channel " + Data.Tag(), LordaliaCommPerc = 5f };
            Assert.True(channel.save(SdlDB.newConnection()));
            int venue = Data.Venue();
            Assert.True(new SdlVenueChannel { VenueID = venue, ChannelID = channel.ChannelID, IntegratorID = 1 }.save());
            SdlReservation res = Data.Res(venue, channel.ChannelID, DateTime.Today.AddDays(3), 1, 1200m);
            // A second venue on the same channel gets a 700 reservation, which must not appear in
            // the first venue's figures.
            int otherVenue = Data.Venue();
            Assert.True(new SdlVenueChannel { VenueID = otherVenue, ChannelID = channel.ChannelID, IntegratorID = 1 }.save());
            Data.Res(otherVenue, channel.ChannelID, DateTime.Today.AddDays(3), 1, 700m);
            // a second channel of the venue's takes its commission on its own reservations only: none
            SdlChannel second = new SdlChannel { Name = "Channel " + Data.Tag(), LordaliaCommPerc = 10f };
            Assert.True(second.save(SdlDB.newConnection()));
            Assert.True(new SdlVenueChannel { VenueID = venue, ChannelID = second.ChannelID, IntegratorID = 1 }.save());

            // the venue's own reservations, made up to the end of the last day
            Report.ReserDetails d = Report.GetReservationDetailsForInvoiceDetailedReport(venue, DateTime.Today, DateTime.Today, false)
                .Cast<Report.ReserDetails>().Single();
            // Perc is compared as a short, since the boxed values in the object arrays must match
            // in type as well as value.
            Assert.Equal(new object[] { res.Row_ReservationID, 1200m, channel.Name, (short)5 }, new object[] { d.Row_ReservationID, d.AccomTotal, d.ChannelName, d.Perc });
            // The summary covers every venue; filtering to this venue and ordering by the year
            // amount puts the channel with business first.
            Report.ReserSummaryDetails[] s = Report.GetReservationDetailsForInvoiceReport(false).Cast<Report.ReserSummaryDetails>()
                .Where(x => x.VenueID == venue).OrderByDescending(x => x.AmountYear).ToArray();
            // Traced: 5% of 1200 is 60 for both the month and the year. The second channel, at
            // 10%, has no reservations, so its totals are zero.
            Assert.Equal(new[] { 1200m, 60m, 1200m, 60m, 0m, 0m }, new[] { s[0].AccomTotalOneMonth, s[0].AmountOneMonth, s[0].AccomTotalYear, s[0].AmountYear,
                s[1].AccomTotalYear, s[1].AmountYear });
        }
    }
}
