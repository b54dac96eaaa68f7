using Xunit;

namespace Tests.Banking
{
    // LoadAll asks the bank service for the merchant and lists the Bluetooth devices.
    public class LoadAllTests
    {
        [Fact]
        public void LoadAllFillsMerchantAndUserGroupAndListsTheDevices()
        {
            // Expects the names AddMerchant writes and the single device the simulated stack
            // lists.
            using (BankingHost pHost = new BankingHost())
                Assert.Equal(new[] { "Merchant " + pHost.VenueID, "UG" + pHost.VenueID, "Miura 123" }, pHost.Side.LoadAll(pHost.VenueID));
        }
    }
}
