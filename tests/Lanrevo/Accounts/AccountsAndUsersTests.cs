// Accounts (SdlAccount) and users and login (SdlUser, SdlUsers, SdlUserLogin).
using System.Collections.Generic;
using LANREVO;
using Xunit;

namespace Tests.Lanrevo.Accounts
{
    public class AccountsAndUsersTests
    {
        /// <summary>
        /// Saves a tour-operator account with fixed terms and a tagged company name, so names stay
        /// distinct between runs; -1 is passed through for whichever of venue or channel the caller
        /// leaves out.
        /// </summary>
        static SdlAccount Account(int venue, int channel)
        {
            SdlAccount a = new SdlAccount { CompanyName = "Acme " + Data.Tag(), VenueID = venue, ChannelID = channel, TaxRegistered = true,
                Type = SdlAccount.GetAccountTypeText(AccountType.TourOperator), OnlineCommissionPerc = 12.5f, UserName = "agent", Password = "Secret" };
            Assert.True(a.save());
            return a;
        }

        [Fact]
        public void AccountSavedLoadedBackAndListedForItsVenue()
        {
            int venue = Data.Venue();
            SdlAccount a = Account(venue, -1), b = new SdlAccount();
            Assert.True(b.load(a.Row_AccountID));
            Assert.Equal(new object[] { a.CompanyName, venue, -1, "Tour Operator", true, 12.5f, "agent", "Secret" },
                new object[] { b.CompanyName, b.VenueID, b.ChannelID, b.Type, b.TaxRegistered, b.OnlineCommissionPerc, b.UserName, b.Password });
            b.Tell = "021 555"; b.TaxRegistered = false;
            Assert.True(b.save());
            // Single holds because the venue is random and new, so only this account is listed;
            // the listed copy must carry the second save's Tell and TaxRegistered.
            SdlAccount listed = Assert.Single(SdlAccount.LoadAllVenue(venue));
            Assert.Equal(new object[] { "021 555", false }, new object[] { listed.Tell, listed.TaxRegistered });
            Assert.False(SdlAccount.CheckIfAccountExists(a.CompanyName, -1, venue));   // taken, whatever the case (it asks in upper case)
        }

        // An agent logs in to a venue or a channel with the account's user name (any case) and its exact password.
        [Fact]
        public void AccountLoginTakesUserNameInAnyCaseAndExactPassword()
        {
            int venue = Data.Venue(), channel = Data.Channel();
            // The user name is found with spaces around it and in upper case: " AGENT " matches
            // the saved "agent".
            Assert.Equal(Account(venue, -1).Row_AccountID, SdlAccount.GetRow_AccountID(-1, venue, " AGENT ", "Secret"));
            Assert.Equal(Account(-1, channel).Row_AccountID, SdlAccount.GetRow_AccountID(channel, -1, "agent", "Secret"));
            // The password is compared exactly: "secret" against "Secret" gives -1, the not-found
            // result.
            Assert.Equal(-1, SdlAccount.GetRow_AccountID(-1, venue, "agent", "secret"));
        }

        // The account's own rate names carry its terms; the channel's other active ones are listed unauthorised, plus a custom rate.
        [Fact]
        public void AccountRateNamesListTheAccountsOwnAndTheRest()
        {
            int venue = Data.Venue(), channel = Data.Channel();
            SdlAccount a = Account(venue, channel);
            SdhRateName standard = new SdhRateName { VenueID = venue, ChannelID = channel, Name = "Standard" };
            Assert.True(standard.save() && new SdhRateName { VenueID = venue, ChannelID = channel, Name = "Winter" }.save());
            // Only Standard gets the account's terms, 10 percent commission and 25 percent
            // deposit; Winter is saved for the channel but given none.
            var own = new SdlAccount.AccountRateNames { Row_RateNameID = standard.Row_RateNameID, VenueID = venue, CommPerc = 10, DepositPerc = 25 };
            Assert.True(SdlAccount.SaveAccountRateNames(new List<SdlAccount.AccountRateNames> { own }, channel, venue, true, a.Row_AccountID));

            // Expected: Custom Rate, then Standard, then Winter. The first two count as authorised
            // and Winter does not; names[1] is Standard, with its commission read back as 10.0.
            var names = SdlAccount.GetAccountRateNames(a.Row_AccountID, channel, venue, true);
            Assert.Equal(new[] { "Custom Rate", "Standard", "Winter" }, names.ConvertAll(n => n.RateName));
            Assert.Equal(new[] { true, true, false }, names.ConvertAll(n => n.IsAuthorised));
            Assert.Equal(new object[] { standard.RateNameID, 10.0 }, new object[] { names[1].RateNameID, names[1].CommPerc });
            // For a reservation only one rate name comes back here, and it carries the 25 percent
            // deposit set above.
            Assert.Equal(25, Assert.Single(SdlAccount.GetAccountRateNamesForReser(a.Row_AccountID, channel, venue)).DepositPerc);
        }

        [Fact]
        public void UserSavedLoadedBackAndLogsInOnlyWithItsPassword()
        {
            int venue = Data.Venue();
            // RoomIDs 11 and 12 are what make RoomVisible true for 12 and false for 13 below.
            SdlUser u = new SdlUser { VenueID = venue, Firstname = "Sipho" + Data.Tag(), Lastname = "Dube", Password = "Pa55word", UserType = 1,
                HasAdminRights = false, RoomIDs = new[] { 11, 12 } }, b = new SdlUser();
            Assert.True(u.save(SdlDB.newConnection()));
            Assert.True(b.load(u.UserID, SdlDB.newConnection()));
            Assert.Equal(new object[] { venue, u.Firstname, "Dube", 1, false, true, true, false },
                new object[] { b.VenueID, b.Firstname, b.Lastname, b.UserType, b.HasAdminRights, b.SyncStatus, b.RoomVisible(12), b.RoomVisible(13) });
            // Exist takes the first name in any case but the password exactly: the lower-cased
            // name passes, the lower-cased password fails.
            Assert.True(SdlUsers.Exist(u.Firstname.ToLowerInvariant(), "Pa55word", venue));
            Assert.False(SdlUsers.Exist(u.Firstname, "pa55word", venue));
            Assert.Equal(u.UserID, SdlUsers.getUserID(u.Firstname, "Pa55word"));
            Assert.Equal(u.UserID, Assert.Single(SdlUsers.loadAll(venue)).UserID);
            SdlUsers.mUsers = new[] { u };   // the list can be set
        }

        // IF ((SELECT COUNT (*) ...) = 0) BEGIN INSERT ... SELECT 0 END ELSE SELECT 1, and IF ... INSERT without a block.
        [Fact]
        public void LoginSessionIsMadeOnceAndEndsOnLogOut()
        {
            // User 5 needs no SdlUser row. On a fresh venue no session exists, so the first
            // IsLoggedOn reports false and the second finds the one it made.
            int venue = Data.Venue(), user = 5;
            Assert.False(SdlUserLogin.IsLoggedOn(venue, user));  // not yet: the session is made now
            Assert.True(SdlUserLogin.IsLoggedOn(venue, user));
            Assert.True(SdlUserLogin.LogIn(venue, user));
            // One row after IsLoggedOn and LogIn shows LogIn does not add a second session.
            Assert.Equal(1, SdlDB.countRows("SsLoggedInUsers", "WHERE VenueID=" + venue, SdlDB.newConnection()));
            Assert.True(SdlUserLogin.LogOut(venue, user));
            // The session is already gone, so a second LogOut returns false; the LogIn after it
            // makes a new one.
            Assert.False(SdlUserLogin.LogOut(venue, user));
            Assert.True(SdlUserLogin.LogIn(venue, user));
            Assert.True(SdlUserLogin.IsLoggedOn(venue, user));
        }
    }
}
