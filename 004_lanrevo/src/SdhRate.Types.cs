using System;

namespace LANREVO
{
    public partial class SdhRate
    {
        // rate types (SdMonthRates.RateType), mirroring SdlDB.RateTypeConsts
        public const int RATE_TYPE_UNIT = (int)SdlDB.RateTypeConsts.perUnit;
        public const int RATE_TYPE_PP = (int)SdlDB.RateTypeConsts.perPerson;
        /// <summary>
        /// Sliding is also what getRateType returns when no matching product type entry is found.
        /// </summary>
        public const int RATE_TYPE_AUTH = (int)SdlDB.RateTypeConsts.Sliding; //Authorised Persons: single, sharing, extra adult

        public enum PackagesRateType
        {
            PerUnit = SdlDB.RateTypeConsts.perUnit
        }
    }
}
