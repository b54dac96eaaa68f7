namespace Banking
{
    /// <summary>
    /// ISO 4217 numeric currency codes.
    /// </summary>
    public static class CurrencyCodes
    {
        public const string ZAR = "710";
    }
}
