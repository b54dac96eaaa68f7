using System;

namespace LANREVO
{
    // the kind of account an SdlAccount is; SdAccounts.Type holds its text (SdlAccount.GetAccountTypeText)
    public enum AccountType
    {
        /// <summary>
        /// Values are explicit, so reordering members does not change them.
        /// </summary>
        TravelAgent = 0,
        TourOperator = 1,
        IntTourOperator = 2,
        CorporateCompany = 3,
        InternetChannelOrWebsitePortal = 4
    }
}
