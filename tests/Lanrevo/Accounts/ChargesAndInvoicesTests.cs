// Charges and transactions (SdlTransaction) and invoices (SdlInvoice, SdlInvoices).
using System;
using System.Globalization;
using System.Linq;
using LANREVO;
using Xunit;

namespace Tests.Lanrevo.Accounts
{
    public class ChargesAndInvoicesTests
    {
        /// <summary>
        /// Cash's payment type id, used both to save the payment and to pick it out of the list
        /// again.
        /// </summary>
        const int Cash = (int)SdlTransaction.PaymentTypes.Cash;

        /// <summary>
        /// A reservation on a fresh venue and channel, two nights from thirty days ahead, with no
        /// accommodation total, so the balances come from the test's own transactions.
        /// </summary>
        static SdlReservation Res() => Data.Res(Data.Venue(), Data.Channel(), DateTime.Today.AddDays(30), 2, 0);

        /// <summary>
        /// Reloads the reservation so the balances are the stored ones, guest first and company
        /// second.
        /// </summary>
        static decimal[] Balances(int row)
        {
            SdlReservation r = new SdlReservation();
            Assert.True(r.load(row));
            return new[] { r.BalanceGuest, r.BalanceCompany };
        }

        [Fact]
        public void ChargesAndPaymentsLandAndTheBalancesFollow()
        {
            SdlReservation res = Res();
            Data.Tran(res, 7, -1, 400m);
            Assert.Equal(-150m, Data.Tran(res, -1, Cash, 150m).Amount);  // a payment is kept as a credit
            Data.Tran(res, 8, -1, 92m, true);
            // Trace: the 400 charge less the 150 payment leaves 250 for the guest; the 92 charge
            // on account goes to the company balance alone.
            Assert.Equal(new[] { 250m, 92m }, Balances(res.Row_ReservationID));

            SdlTransaction[] trans = SdlTransaction.GetResTrans(res.Row_ReservationID);
            SdlTransaction onAccount = trans.Single(t => t.OnAccount);
            // Tran saves an on-account charge at 15 percent tax, taken out of the amount: 92 × 15
            // / 115 = 12. The three rows are the charge, the payment and the on-account charge.
            Assert.Equal(new object[] { 3, 8, 92m, 15.0, 12m, res.ChannelID },
                new object[] { trans.Length, onAccount.ProductID, onAccount.Amount, onAccount.TaxPerc, Math.Round(onAccount.Tax, 2), onAccount.ChannelID });

            // cancelling writes the reversing entry; the pair then leaves the balance and the list
            Assert.True(trans.Single(t => t.PaymentTypeID == Cash).CancelTransaction("wrong card", 1));
            // With the payment cancelled the guest owes the full 400 again, and only the two
            // charges are listed.
            Assert.Equal(new[] { 400m, 92m }, Balances(res.Row_ReservationID));
            Assert.Equal(2, SdlTransaction.GetResTrans(res.Row_ReservationID).Length);
        }

        // A package product is charged at the price and quantity its rate gives for the arrival day
        // (SdhRate keeps day d at index d - 1), when quoted and when charged. Only the inclusion's row is flagged as a package:
        // the room type's row sorts after it (a NULL ProductTypeID comes first, as on SQL Server).
        [Fact]
        public void PackageProductIsPricedFromTheArrivalDay()
        {
            int venue = Data.Venue(), channel = Data.Channel(), rateName = 77, package = 55;
            SdhRate rate = new SdhRate();
            rate.addProductType(1, SdhRate.RATE_TYPE_UNIT, venue, rateName);
            rate.addProduct(package, venue, rateName, (int)SdhRate.PackagesRateType.PerUnit);
            // Both rate value sets get the same days, so only mIsPackage tells them apart. The
            // next day's 999 and quantity 5 would show up if the wrong day were read.
            for (int i = 0; i < 2; i++)
            {
                SdhRate.RateValues v = rate.mRateVals[i];
                v.mChannelID = channel; v.mMonth = 3; v.mYear = 2031; v.mIsPackage = i == 1;
                v.mUnit[9] = 100m; v.mQuantity[9] = 2;    // 10 March
                v.mUnit[10] = 999m; v.mQuantity[10] = 5;  // 11 March
                rate.mRateVals[i] = v;
            }
            Assert.True(rate.save());

            SdlReservation res = Data.Res(venue, channel, new DateTime(2031, 3, 10), 3, 0);
            res.RateNameID = rateName;
            // GetRateTransactions quotes without saving. The package line takes the arrival day's
            // quantity 2 at unit price 100, so 2 × 100 = 200.
            SdlTransaction quoted = SdlTransaction.GetRateTransactions(new[] { res }, 1, 0, 0, "", "", 0, 0, 0, 0, "R").Single(t => t.ProductID == package);
            Assert.Equal(new object[] { (short)2, 200m }, new object[] { quoted.Quantity, quoted.Amount });
            string msg;
            // An empty message goes with success, and the charged package row must match the quote
            // and carry the rate name.
            Assert.True(SdlTransaction.ChargeAccommodation(res, true, false, true, venue, channel, 1, 0, 0, "", "", 0, 0, 0, 0, "R", out msg));
            SdlTransaction charged = SdlTransaction.GetResTrans(res.Row_ReservationID).Single(t => t.ProductID == package);
            Assert.Equal(new object[] { "", (short)2, 200m, rateName }, new object[] { msg, charged.Quantity, charged.Amount, charged.RateNameID });
        }

        // Per person, each child is charged the package's quantity once, as each adult is.
        [Fact]
        public void PerPersonPackageChargesEachChildTheRatesQuantity()
        {
            int venue = Data.Venue(), channel = Data.Channel(), rateName = 78, package = 56;
            SdhRate rate = new SdhRate();
            // A per-person package: 100 a adult and 40 for the first child on the arrival day,
            // with quantity 2.
            rate.addProduct(package, venue, rateName, SdhRate.RATE_TYPE_PP);
            SdhRate.RateValues v = rate.mRateVals[0];
            v.mChannelID = channel; v.mMonth = 3; v.mYear = 2031; v.mIsPackage = true;
            v.mAdultpp[9] = 100m; v.mChild1pp[9] = 40m; v.mQuantity[9] = 2;
            rate.mRateVals[0] = v;
            Assert.True(rate.save());

            SdlReservation res = Data.Res(venue, channel, new DateTime(2031, 3, 10), 3, 0);
            res.RateNameID = rateName;
            res.Child1 = 1;
            SdlTransaction[] quoted = SdlTransaction.GetRateTransactions(new[] { res }, 1, 0, 0, "", "", 0, 0, 0, 0, "R").Where(t => t.ProductID == package).ToArray();
            // Each line reads as quantity then whole amount. Two adults: 2 × 2 = 4 at 100 = 400.
            // One child: quantity 2 at 40 = 80.
            Assert.Equal(new[] { "4 400", "2 80" }, quoted.Select(t => t.Quantity + " " + t.Amount.ToString("0")));
        }

        // Under South Africa's culture (a decimal comma) a charge with a fractional tax and levy saves;
        // its cancellation reverses the levy with the amount, and so the tax.
        [Fact]
        public void LeviedChargeSavesUnderADecimalCommaAndItsCancellationReversesTheLevy()
        {
            SdlReservation res = Res();
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                // CurrentCulture is set for this thread only; the finally restores it so later
                // tests running on the thread are not affected.
                CultureInfo.CurrentCulture = new CultureInfo("en-ZA");
                SdlTransaction t = new SdlTransaction { VenueID = res.VenueID, ChannelID = res.ChannelID, Row_ReservationID = res.Row_ReservationID,
                    ProductID = 7, IsAccommodation = true, Amount = 115.5m, Levy1Total = 15.5m, DateEffective = res.DateArrival };
                Assert.True(t.Save(12.5f));
                // The accommodation charge goes wholly to the guest's balance.
                Assert.Equal(new[] { 115.5m, 0m }, Balances(res.Row_ReservationID));

                Assert.True(t.CancelTransaction("wrong room", 1));
                SdlTransaction cancelled = new SdlTransaction(), reversal = new SdlTransaction();
                // Cancelling stores on the original the id of its reversing row, loaded here
                // through CancelTransactionID.
                Assert.True(cancelled.Load(t.TransactionID));
                Assert.True(reversal.Load(cancelled.CancelTransactionID));
                // Tax is taken out of the amount less the levy: (115.5 − 15.5) × 12.5 / 112.5 =
                // 11.11, and the reversal carries it negated.
                Assert.Equal(new[] { -115.5m, -15.5m, -11.11m }, new[] { reversal.Amount, reversal.Levy1Total, Math.Round(reversal.Tax, 2) });
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// Saves an invoice over the given transactions for a contact; the cancellation test passes
        /// -1 for the contact.
        /// </summary>
        static SdlInvoice Invoice(SdlReservation res, int contact, params SdlTransaction[] trans)
        {
            SdlInvoice inv = new SdlInvoice { VenueID = res.VenueID, ChannelID = res.ChannelID, Row_ReservationID = res.Row_ReservationID,
                ContactID = contact, UserID = 1, Transactions = trans };
            Assert.True(inv.Save());
            return inv;
        }

        [Fact]
        public void InvoiceSavedWithItsTransactionsAndLoadedBack()
        {
            SdlReservation res = Res();
            SdlContact to = Data.Contact(res.VenueID, "Lerato", "Khumalo");
            SdlInvoice inv = Invoice(res, to.Row_ContactID, Data.Tran(res, 7, -1, 300m), Data.Tran(res, 8, -1, 50m)), back = new SdlInvoice();
            // Amount is the sum of the linked transactions, 300 + 50 = 350, already set when Save
            // returns.
            Assert.Equal(350m, inv.Amount);
            Assert.True(back.Load(inv.InvoiceID, res.VenueID));
            // InvoiceTo is the contact's first and last name with a space between, and
            // Cancel_UserID stays -1 while the invoice is open.
            Assert.Equal(new object[] { res.Row_ReservationID, to.Row_ContactID, 350m, "Lerato Khumalo", -1 },
                new object[] { back.Row_ReservationID, back.ContactID, back.Amount, back.InvoiceTo, back.Cancel_UserID });
            // The loaded transactions come in no promised order, so the amounts are sorted before
            // comparing.
            Assert.Equal(new[] { 50m, 300m }, back.Transactions.Select(t => t.Amount).OrderBy(a => a));
            Assert.True(back.Save());  // saved again, it keeps one link a transaction
            // Two link rows after the second Save show the links are not written a second time.
            Assert.Equal(2, SdlDB.countRows("SxInvoiceTransaction", "WHERE InvoiceID=" + inv.InvoiceID + " AND VenueID=" + res.VenueID, SdlDB.newConnection()));

            Assert.Equal(2, Assert.Single(SdlInvoices.LoadAllOnReser(res.Row_ReservationID)).Transactions.Length);
            Assert.True(SdlInvoices.VoidAllInvoicesOnReser(res.Row_ReservationID, "reissue", 4));
            // The second call finds the only invoice already voided and returns false, and the
            // stored reason stays the first one.
            Assert.False(SdlInvoices.VoidAllInvoicesOnReser(res.Row_ReservationID, "again", 4));  // open invoices only
            Assert.Equal("reissue", SdlInvoices.LoadAllOnReser(res.Row_ReservationID)[0].Cancel_Reason);
        }

        // A transaction on an open invoice (the TOP 1 sub-select on SxInvoiceTransaction) is not cancelled.
        [Fact]
        public void InvoicedTransactionIsCancelledOnlyAfterTheInvoiceIsVoided()
        {
            SdlReservation res = Res();
            SdlInvoice inv = Invoice(res, -1, Data.Tran(res, 7, -1, 120m));
            SdlTransaction t = Assert.Single(SdlTransaction.GetResTrans(res.Row_ReservationID));
            // Saving the invoice wrote its id onto the transaction, which is what blocks the
            // cancellation below.
            Assert.Equal(inv.InvoiceID, t.InvoiceID);
            Assert.False(t.CancelTransaction("refund", 1));

            Assert.True(SdlInvoice.VoidInvoice(inv.InvoiceID, "wrong guest", 1, res.VenueID));
            t = Assert.Single(SdlTransaction.GetResTrans(res.Row_ReservationID));
            // Voiding the invoice clears OnInvoice on its transaction, which lets the cancellation
            // go through.
            Assert.False(t.OnInvoice);
            Assert.True(t.CancelTransaction("refund", 1));
            // With the charge and its reversal both left out, GetResTrans gives null here, not an
            // empty array.
            Assert.Null(SdlTransaction.GetResTrans(res.Row_ReservationID));
        }
    }
}
