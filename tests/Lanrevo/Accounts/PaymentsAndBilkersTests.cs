// Card payments on the library side (BankTransaction, Banking.Search) and the guest blacklist (SdlBilkers).
using System;
using System.Drawing;
using System.Linq;
using LANREVO;
using Xunit;

namespace Tests.Lanrevo.Accounts
{
    /// <summary>
    /// Saves card payments and blacklist entries through the library classes and reads them back
    /// directly and through the search methods.
    /// </summary>
    public class PaymentsAndBilkersTests
    {
        // the receipt's e-mail (SMTP on localhost) and SMS fail here, which Save allows
        static BankTransaction Pay(int client, decimal amount, string card)
        {
            // The tagged reference keeps each run's payment apart from earlier ones.
            BankTransaction t = new BankTransaction { ClientID = client, Amount = amount, Reference = "INV-" + Data.Tag(), CardNumber = card,
                HolderCell = "0821234567", HolderEmail = "guest@example.com" };
            Assert.True(t.Save());
            return t;
        }

        [Fact]
        public void CardPaymentSavedOnceAndLoadedBack()
        {
            // A new venue id serves as the client, so the payment belongs to this test alone.
            BankTransaction t = Pay(Data.Venue(), 249.95m, "476173******0119");
            // A second Save on an object that is already saved returns false.
            Assert.False(t.Save());  // not saved twice
            BankTransaction b = BankTransaction.Load(t.TransactionID);
            // Every field written is expected back, including the masked card number as it was
            // stored.
            Assert.Equal(new object[] { t.TransactionID, t.ClientID, 249.95m, t.Reference, "0821234567", "guest@example.com", "476173******0119" },
                new object[] { b.TransactionID, b.ClientID, b.Amount, b.Reference, b.HolderCell, b.HolderEmail, b.CardNumber });
            // Both objects carry a DateCreated, and the stored one must be within a second of the
            // one in memory, either way.
            Assert.InRange((b.DateCreated - t.DateCreated).TotalSeconds, -1, 1);
        }

        // CardNumber LIKE @CardNumber + '%' OR LIKE '%' + @CardNumber; the amount; a filter on @Date1 and @Date2.
        [Fact]
        public void CardPaymentsFoundByCardStartOrEndAmountAndDates()
        {
            // A new client means the searches below can only find the two payments made here.
            int client = Data.Venue();
            int visa = Pay(client, 100m, "476173******0119").TransactionID, master = Pay(client, 55m, "520000******4444").TransactionID;
            // An amount of 0 and an empty card string are expected not to narrow the results. The
            // date range runs from today plus fromDay to two days after that: -1 gives yesterday
            // to tomorrow, which covers today's payments, and -30 gives 30 to 28 days ago, which
            // does not. The ids are sorted ascending.
            Func<decimal, string, string, int, int[]> find = (amount, card, filter, fromDay) => LANREVO.Banking.Search(client, amount, "", "", "", card, filter,
                DateTime.Today.AddDays(fromDay), DateTime.Today.AddDays(fromDay + 2)).Select(t => t.TransactionID).OrderBy(i => i).ToArray();
            // The first six digits match the start of the first card only.
            Assert.Equal(new[] { visa }, find(0, "476173", "", 0));
            // The last four digits match the end of the same card.
            Assert.Equal(new[] { visa }, find(0, "0119", "", 0));
            Assert.Empty(find(0, "9999", "", 0));
            // An amount of 55 picks out the second payment alone.
            Assert.Equal(new[] { master }, find(55m, "", "", 0));
            // The filter text is added to the query and uses the @Date1 and @Date2 values given as
            // the range.
            Assert.Equal(new[] { visa, master }, find(0, "", " AND DateCreated BETWEEN @Date1 AND @Date2", -1));
            Assert.Empty(find(0, "", " AND DateCreated BETWEEN @Date1 AND @Date2", -30));
        }

        /// <summary>
        /// Saves a contact first, then a blacklist entry linked to it through Row_ContactID, and
        /// hands the contact back through out so tests can search by its fields.
        /// </summary>
        static SdlBilkers Bilker(out SdlContact c)
        {
            int venue = Data.Venue();
            // The tag makes the last name and the identity number unique to this run.
            c = new SdlContact { VenueID = venue, FirstName = "Johan", LastName = "Bilk" + Data.Tag(), IdentityNumber = "ID" + Data.Tag() };
            Assert.True(c.save());
            // Photo1 is a 4 by 3 bitmap. Alias2 and Photo2 are left unset, to show how empty
            // values read back.
            SdlBilkers b = new SdlBilkers { Row_ContactID = c.Row_ContactID, VenueID = venue, CaseNumber = "CAS" + Data.Tag(),
                Offence = "left without paying " + Data.Tag(), Alias1 = "Jo", Category = "Fraud", Photo1 = new Bitmap(4, 3) };
            Assert.True(b.save());
            return b;
        }

        [Fact]
        public void BilkerSavedWithPhotoAndLoadedBackByContact()
        {
            SdlContact c;
            SdlBilkers b = Bilker(out c), back = new SdlBilkers();
            // load takes the contact's id, not the BilkerID.
            Assert.True(back.load(c.Row_ContactID));
            // First name, last name and ID number come back from the linked contact. The unset
            // Alias2 reads back as "" and Photo2 as null, and the photo keeps its 4 by 3 size.
            Assert.Equal(new object[] { b.BilkerID, b.VenueID, "Johan", c.LastName, c.IdentityNumber, b.CaseNumber, b.Offence, "Jo", "", "Fraud", new Size(4, 3), null },
                new object[] { back.BilkerID, back.VenueID, back.FirstName, back.LastName, back.IDNumber, back.CaseNumber, back.Offence, back.Alias1,
                               back.Alias2, back.Category, back.Photo1.Size, back.Photo2 });
        }

        // search: ID, passport or case number match exactly; otherwise names by their start, the offence anywhere, the category.
        [Fact]
        public void BilkersFoundByIdCaseNumberNameStartOrOffenceWords()
        {
            SdlContact c;
            SdlBilkers b = Bilker(out c);
            // A null result from search is treated as no match.
            Func<SdlBilkers[], int[]> ids = found => (found ?? new SdlBilkers[0]).Select(x => x.BilkerID).ToArray();
            Assert.Equal(new[] { b.BilkerID }, ids(SdlBilkers.search("", "", c.IdentityNumber, "", "", "", "", "")));
            Assert.Equal(new[] { b.BilkerID }, ids(SdlBilkers.search("", "", "", "", "", "", "", b.CaseNumber)));
            // "joh", the lower-cased first nine characters of the last name and "FRAUD" all match
            // the stored Johan, last name and Fraud. Case does not matter, and a name prefix is
            // enough.
            Assert.Equal(new[] { b.BilkerID }, ids(SdlBilkers.search("joh", c.LastName.Substring(0, 9).ToLowerInvariant(), "", "", "", "", "FRAUD", "")));
            // Text from the sixth character of the offence matches inside it. The category "All"
            // still finds a Fraud entry.
            Assert.Equal(new[] { b.BilkerID }, ids(SdlBilkers.search("", "", "", "", "", b.Offence.Substring(5), "All", "")));
            // An exact last name with the wrong category, Theft, finds nothing.
            Assert.Empty(ids(SdlBilkers.search("", c.LastName, "", "", "", "", "Theft", "")));
        }
    }
}
