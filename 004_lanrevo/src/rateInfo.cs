using System;

namespace LANREVO
{
    // one night's rate of a reservation (SdReservationRates); SdlReservation.RateDetails holds these
    [Serializable]
    public struct rateInfo
    {
        public DateTime EffectiveDate;
        public decimal AmountAfterTax;
    }
}
