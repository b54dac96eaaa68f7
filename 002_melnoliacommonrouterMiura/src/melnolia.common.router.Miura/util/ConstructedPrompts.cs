/*
 * Holds a fixed set of named prompt descriptors, each pairing a twelve-character index string with
 * a four-character format string. Callers pick one of the static instances and read both strings
 * back through promptIndex and numberFormat, which return them exactly as declared.
 */
namespace melnolia.common.router.miura.util
{
  public class ConstructedPrompts
  {
    /// <summary>
    /// Hex-digit text given at construction and returned unchanged by promptIndex.
    /// </summary>
    private string index;
    /// <summary>
    /// Digit text given at construction and returned unchanged by numberFormat.
    /// </summary>
    private string format;

    /// <summary>
    /// Private, so instances come only from the static fields declared below; neither string is
    /// checked or reformatted.
    /// </summary>
    private ConstructedPrompts(string index, string format)
    {
      this.index = index;
      this.format = format;
    }

    //20.5.2 PayCode Compatible Display Constructed Prompts
    public static ConstructedPrompts StoreNumber = new ConstructedPrompts("001200000000", "0400");
    public static ConstructedPrompts UserId = new ConstructedPrompts("001300000000", "1000");
    public static ConstructedPrompts TableNumber = new ConstructedPrompts("001400000000", "0400");
    public static ConstructedPrompts CheckNumber = new ConstructedPrompts("001500000000", "1000");
    public static ConstructedPrompts CashAmount = new ConstructedPrompts("001100000000", "0602");
    //20.5.3 General Purpose Constructed Prompts
    public static ConstructedPrompts Amount = new ConstructedPrompts("001C00000000", "0602");
    public static ConstructedPrompts TipAmount = new ConstructedPrompts("002D00000000", "0602");
    public static ConstructedPrompts CardNumber = new ConstructedPrompts("000D00000000", "1900");
    public static ConstructedPrompts ExpiryDate = new ConstructedPrompts("000E001B0000", "0400");
    public static ConstructedPrompts CardSecurityCode = new ConstructedPrompts("000F00000000", "0400");
    public static ConstructedPrompts AccountType = new ConstructedPrompts("000700080009", "0100");
    public static ConstructedPrompts BudgetPeriod = new ConstructedPrompts("000A00000000", "0200");
    public static ConstructedPrompts LoginMethod = new ConstructedPrompts("000B000C0000", "0100");
    public static ConstructedPrompts TransactionType = new ConstructedPrompts("0019001A0000", "0100");
    public static ConstructedPrompts AmountOption = new ConstructedPrompts("001D001E0000", "0100");
    public static ConstructedPrompts TableCheck = new ConstructedPrompts("001700180000", "0100");
    public static ConstructedPrompts Last4Digits = new ConstructedPrompts("000600000000", "0400");

    public string promptIndex()
    {
      return index;
    }

    public string numberFormat()
    {
      return format;
    }
  }
}
