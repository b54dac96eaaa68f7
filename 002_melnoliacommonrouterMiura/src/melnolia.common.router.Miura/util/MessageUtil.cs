/*
 * Static helpers for hex and byte conversion, PAN masking, unmasking and Luhn checking, finding a
 * tag inside BER-TLV data held as hex text, wrapping and centring display and printer text, and
 * reading and editing JSON property strings. The PAN helpers fit together: getDottedPan stars the
 * middle digits, convertDottedPan refills them so that isMod10 passes, and removePanPadding trims
 * trailing filler. The JSON helpers reparse their input on every call and wrap JsonException in
 * MobilePosException. checkErrorCode turns known code bytes into exceptions. The only shared state
 * is two read-only static fields.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using melnolia.common.router.exception;
using System.Resources;
using System.Reflection;

namespace melnolia.common.router.miura.util
{
  public class MessageUtil
  {
    /// <summary>
    /// Line separator that formatDisplay and centerDisplay split on, and that ends each line they
    /// write.
    /// </summary>
    public static readonly char newLineChar = '\n';
    /// <summary>
    /// Uppercase digit lookup indexed by a 4-bit nibble value, so hex output from both toHex
    /// overloads is uppercase.
    /// </summary>
    protected static readonly String[] hexChars = { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9", "A", "B", "C", "D", "E", "F" };

    /// <summary>
    /// Writes each byte as two hex digits, high nibble first: {0x1F, 0xA0} gives "1FA0". An empty
    /// array gives "", and null gives the literal text "null" rather than throwing.
    /// </summary>
    public static String toHex(byte[] data)
    {
      if (data == null)
        return "null";
      StringBuilder sb = new StringBuilder(256);
      for (int i = 0; i < data.Length; i++)
      {
        sb.Append(hexChars[(data[i] >> 4) & 0xF]);
        sb.Append(hexChars[data[i] & 0xF]);
      }
      return sb.ToString();
    }

    /// <summary>
    /// Turns each pair of hex digits into one character code: "4142" gives "AB". An odd length
    /// makes Substring throw on the last pair, and a non-hex digit makes Convert throw.
    /// </summary>
    public static String hexToAscii(String hex)
    {
      StringBuilder sb = new StringBuilder();
      for (int i = 0; i < hex.Length; i += 2)
      {
        String str = hex.Substring(i, 2);
        sb.Append((char)Convert.ToUInt32(str, 16));
      }
      return sb.ToString();
    }

    /// <summary>
    /// Same pair-by-pair decoding as hexToAscii, but into bytes. Null yields an empty array, while
    /// an odd length throws because the final Substring runs past the end.
    /// </summary>
    public static byte[] parseHexString(string byteString)
    {
      if (byteString == null)
      {
        return new byte[0];
      }
      byte[] by = new byte[byteString.Length / 2];

      for (int i = 0; i < byteString.Length; i += 2)
      {
        String str = byteString.Substring(i, 2);
        by[i / 2] = (byte)Convert.ToUInt32(str, 16);
      }

      return by;
    }

    /// <summary>
    /// Uses only the lowest byte of val, so 0x1AB gives "AB" and -1 gives "FF"; the result is
    /// always two characters.
    /// </summary>
    public static String toHex(int val)
    {
      return (hexChars[((val & 0xFF) & 0xF0) >> 4] +
          hexChars[val & 0xF]);
    }

    /// <summary>
    /// Appends the separator after every byte, including the last: {0x0A, 0xFF} with ':' gives
    /// "0A:FF:". Single-digit values are zero-padded to two characters.
    /// </summary>
    public static String byteArrayToHexString(byte[] bytes, char separator)
    {
      StringBuilder hexString = new StringBuilder();
      foreach (byte b in bytes)
      {
        string hex = b.ToString("X").ToUpper();
        hexString.Append(hex.Length > 1 ? hex : "0" + hex);
        hexString.Append(separator);
      }
      return hexString.ToString();
    }

    /// <summary>
    /// Prepends zeros up to length: ("7", 3) gives "007". Input that is already that long or longer
    /// comes back unchanged and is never truncated.
    /// </summary>
    public static String leftPadZero(String input, int length)
    {
      int zerosLeft = length - input.Length;
      String ret = "";
      for (int i = 0; i < zerosLeft; i++)
        ret += "0";
      return ret + input;
    }

    /// <summary>
    /// Turns '.' and '*' into '0', then tries digits 0 to 9 in the fifth character from the end and
    /// keeps the first one that passes isMod10. That position has weight 1 in isMod10, so for
    /// all-digit input the ten tries cover every sum mod 10 and one of them passes. Example:
    /// "4111........1111" becomes "4111000000001111", the Luhn sum is 17 plus the tried digit, so 2
    /// passes and "4111000000021111" is returned. Input shorter than five characters makes
    /// Substring throw.
    /// </summary>
    public static String convertDottedPan(String pan)
    {
      pan = pan.Replace('.', '0').Replace('*', '0');
      String newPan = pan;
      for (int i = 0; i <= 9; i++)
      {
        newPan = pan.Substring(0, pan.Length - 5) + ((char)(0x30 + i)) + pan.Substring(pan.Length - 4);
        if (isMod10(newPan))
          break;
      }
      return newPan;
    }

    /**
     * Removes trailing padding from a card number. Only digits are valid in PAN, so everything after the
     * last digit is dropped.
     *
     * @param pan Padded PAN
     * @return The PAN without trailing padding, or null if the input is blank
     */
    public static String removePanPadding(String pan)
    {
      if (String.IsNullOrWhiteSpace(pan))
        return null;
      // If there is no digit at all, the loop ends with i at -1 and the result is "" rather than
      // null: "1234FFF" gives "1234", and "FFF" gives "".
      int i = pan.Length - 1;
      for (; i >= 0; i--)
        if (Char.IsDigit(pan[i]))
          break;
      return pan.Substring(0, i + 1);
    }

    /// <summary>
    /// Luhn check. Starting at the second-to-last character with weight 2, the weight alternates
    /// 2,1 through 3 - weight, and each product adds its digit sum (product/10 + product%10, since
    /// digit products stay below 19). The last character must equal (10 - sum % 10) % 10; for "18"
    /// the sum is 2, so 8 passes. Empty input returns false, and characters are not checked to be
    /// digits.
    /// </summary>
    public static bool isMod10(String pan)
    {
      int weight = 2;
      int sum = 0;

      for (int i = pan.Length - 2; i >= 0; i--)
      {
        int digit = pan[i] - 0x30;
        int product = digit * weight;

        sum += (product / 10) + (product % 10);

        weight = 3 - weight;
      }
      return (pan.Length > 0) && (pan[pan.Length - 1] - 0x30 == ((10 - (sum % 10)) % 10));
    }

    /// <summary>
    /// Keeps the first and last four characters and stars everything between them, so a 16-digit
    /// PAN gets eight '*'. Input shorter than nine characters comes back unmasked.
    /// </summary>
    public static String getDottedPan(String pan)
    {
      if (pan.Length < 9)
        return pan;
      return pan.Substring(0, 4) + replicate('*', pan.Length - 8) + pan.Substring(pan.Length - 4);
    }

    // The tag's value in the hex text of BER-TLV data: the tags are walked (into constructed ones), so digits inside a value are not taken for a tag
    public static string getTagInTemplate(string tag, string template)
    {
      // Example, searching for "5F2A" in "6F055F2A020978": 6F is a one-byte tag with bit 0x20 set,
      // so after its length 05 the walk steps into its value. 5F has its low five bits set, so the
      // next byte 2A, with bit 0x80 clear, ends the tag. Length 02 follows, and "0978" is
      // returned.
      int position = 0;
      while (position + 2 <= template.Length)
      {
        int tagPosition = position;
        int firstByte = Convert.ToInt32(template.Substring(position, 2), 16);
        position += 2;
        // When the low five bits are all set, the tag has more bytes. Continuation bytes have bit
        // 0x80 set, and the final byte, which has it clear, is consumed by the step after the
        // inner loop.
        if ((firstByte & 0x1F) == 0x1F)
        {
          while (position + 2 <= template.Length && (Convert.ToInt32(template.Substring(position, 2), 16) & 0x80) != 0)
          {
            position += 2;
          }
          position += 2;
        }
        int dataLengthPosition = position;
        // Input cut short at the length, at a long-form length or at the value returns null here
        // and in the checks below, rather than letting Substring throw.
        if (dataLengthPosition + 2 > template.Length)
        {
          return null;
        }
        String dataLength = template.Substring(dataLengthPosition, 2); // Length of data in next 2 characters
        int dataValuePosition = dataLengthPosition + 2;
        // Short form: the byte itself is the length in bytes, doubled to count hex characters. The
        // long forms 81 and 82 overwrite it below.
        int dataValueLength = Convert.ToInt32(dataLength, 16) * 2;
        if (dataLength == "81" || dataLength == "82")
        {
          int lengthDigits = (dataLength == "81") ? 2 : 4;    // Long form: the length is in the next one or two bytes
          if (dataValuePosition + lengthDigits > template.Length)
          {
            return null;
          }
          dataValueLength = Convert.ToInt32(template.Substring(dataValuePosition, lengthDigits), 16) * 2;
          dataValuePosition += lengthDigits;
        }
        if (dataValueLength > template.Length - dataValuePosition)
        {
          return null;
        }
        // A match needs the same encoded tag width and identical text. The comparison is
        // case-sensitive, so tag must use the same letter case as the template.
        if (dataLengthPosition - tagPosition == tag.Length && template.Substring(tagPosition, tag.Length) == tag)
        {
          return template.Substring(dataValuePosition, dataValueLength);
        }
        // Constructed tags (bit 0x20) are entered, so nested tags are searched; primitive values
        // are skipped whole.
        position = (firstByte & 0x20) != 0 ? dataValuePosition : dataValuePosition + dataValueLength;
      }
      return null;
    }

    /// <summary>
    /// Gives count copies of c; zero gives "", and a negative count makes PadRight throw.
    /// </summary>
    public static String replicate(char c, int count)
    {
      return "".PadRight(count, c);
    }

    /// <summary>
    /// Strings already at least width long come back unchanged; nothing is truncated.
    /// </summary>
    public static String padLeft(String s, char c, int width)
    {
      return s.PadLeft(width, c);
    }

    public static String padRight(String s, char c, int width)
    {
      return s.PadRight(width, c);
    }

    /// <summary>
    /// Replaces every literal occurrence; search is not treated as a pattern.
    /// </summary>
    public static string replaceAll(String source, String search, String replacement)
    {
      return source.Replace(search, replacement);
    }

    /// <summary>
    /// Runs lazily, so nothing happens, and a null text does not throw, until the result is
    /// enumerated. The last chunk may be shorter: ("ABCDE", 2) yields "AB", "CD", "E".
    /// </summary>
    public static IEnumerable<String> SplitIntoChunks(String text, int chunkSize)
    {
      int offset = 0;
      while (offset < text.Length)
      {
        int size = Math.Min(chunkSize, text.Length - offset);
        yield return text.Substring(offset, size);
        offset += size;
      }
    }

    public static String formatDisplay(String prompt)
    {
      StringBuilder stringBuilder = new StringBuilder();

      if (prompt != null)
      {
        String[] parts = prompt.Split(newLineChar);
        foreach (String part in parts)
        {
          int marginSpaceCount = 0;
          foreach (char ch in part.ToCharArray())
          {
            if (ch == ' ')
              marginSpaceCount++;
            else if (marginSpaceCount > 0)
              break;
          }

          String[] words = part.Split(new Char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

          StringBuilder builder = null;
          foreach (String singleWord in words)
          {
            String word = singleWord;
            if (part.Trim().Length != 0 && word.Equals(""))
            {
              // Missing whitespace hack
              while (word.Length < marginSpaceCount)
                word += " ";
            }

            if (builder == null)
            {
              builder = new StringBuilder(word);
              // A word longer than 21 characters is cut into 21-character pieces, each written
              // straight to the output followed by a space rather than a newline; the remainder
              // becomes the current line.
              while (builder.Length > 21)
              {
                stringBuilder.Append(builder.ToString().Substring(0, 21));
                stringBuilder.Append('\u0020');
                builder = new StringBuilder(builder.ToString().Substring(21));
              }
            }
            else if (builder.Length + 1 + word.Length < 22)
            {
              // Reached when the current length, one space and the word total at most 21.
              builder.Append('\u0020');
              builder.Append(word);
            }
            else
            {
              // Otherwise the current line is flushed with a newline and the word starts the next
              // line, with the same long-word splitting.
              stringBuilder.Append(builder.ToString() + newLineChar);
              builder = new StringBuilder(word);
              while (builder.Length > 21)
              {
                stringBuilder.Append(builder.ToString().Substring(0, 21));
                stringBuilder.Append('\u0020');
                builder = new StringBuilder(builder.ToString().Substring(21));
              }
            }
          }
          if (builder != null)
            stringBuilder.Append(builder.ToString() + newLineChar);
        }
      }
      return stringBuilder.ToString();
    }

    /// <summary>
    /// Centres each trimmed line by prefixing totalWidth/2 - length/2 spaces, both halves rounded
    /// down: a width of 21 and "PIN OK" give 10 - 3 = 7 spaces.
    /// </summary>
    public static String centerDisplay(String prompt, int totalWidth)
    {
      StringBuilder stringBuilder = new StringBuilder();
      String tempString = "";
      String[] parts;
      parts = prompt.Split(newLineChar);
      // Fewer than three parts get a leading blank line. A trailing '\n', as formatDisplay writes,
      // counts as an extra empty part and becomes a line of totalWidth/2 spaces.
      if (parts.Length < 3)
        stringBuilder.Append(newLineChar);

      foreach (String tempLine in parts)
      {
        tempString = "";
        for (int k = 0; k < totalWidth / 2 - tempLine.Trim().Length / 2; k++)
        {
          tempString = tempString + " ";
        }
        stringBuilder.Append(tempString + tempLine.Trim() + newLineChar);
      }
      return stringBuilder.ToString();
    }

    /// <summary>
    /// Fits a printer line to 42 characters when isNormal, otherwise to 23. A short line is
    /// right-padded with spaces to one more than that limit. A longer one is broken at word
    /// boundaries into pieces joined by '\r', and the last piece is left unpadded.
    /// </summary>
    public static String formatPrintingLine(String line, bool isNormal)
    {
      String[] lineSplit = line.Split(new Char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
      String newLine = "";
      if (isNormal)
      {
        if (line.Length > 42)
        {
          line = "";
          foreach (String tempWord in lineSplit)
          {
            if (line.Length + tempWord.Length <= 42)
              line += " " + tempWord;
            else
            {
              line = padRight(line, ' ', 24);
              newLine += line + "\r";
              line = tempWord;
            }
          }
          newLine += line;
        }
        else
          newLine = padRight(line, ' ', 43);
      }
      else
      {
        if (line.Length > 23)
        {
          line = "";
          foreach (String tempWord in lineSplit)
          {
            if (line.Length + tempWord.Length <= 23)
              line += " " + tempWord;
            else
            {
              line = padRight(line, ' ', 24);
              newLine += line + "\r";
              line = tempWord;
            }
          }
          newLine += line;
        }
        else
          newLine = padRight(line, ' ', 24);
      }
      return newLine;
    }

    /// <summary>
    /// Puts a space before each ASCII capital: "cardNumber" gives "card Number". A leading capital
    /// also gets a space, so "CardNumber" gives " Card Number".
    /// </summary>
    public static String formatCamelCase(String value)
    {
      StringBuilder result = new StringBuilder();
      for (int i = 0; i < value.Length; i++)
      {
        char ch = value[i];
        if ("ABCDEFGHIJKLMNOPQRSTUVWXYZ".Contains(ch.ToString()))
        {
          result.Append(" " + ch);
        }
        else
        {
          result.Append(ch);
        }
      }
      return result.ToString();
    }

    /// <summary>
    /// Looks the key up ignoring case; a missing key returns defaultValue. A parse error comes out
    /// as MobilePosException naming the key.
    /// </summary>
    public static T getProperty<T>(String jsonProperties, String key, T defaultValue)
    {
      try
      {
        JObject jo = JObject.Parse(jsonProperties);
        JToken ja;
        if (jo.TryGetValue(key, StringComparison.OrdinalIgnoreCase, out ja))
          return ja.Value<T>();
        else
          return defaultValue;
      }
      catch (JsonException e)
      {
        throw new MobilePosException("Failed to get property. [" + key + "]", e);
      }
    }

    /// <summary>
    /// Stores value.ToString() as a JSON string, so setProperty(json, "n", 5) writes "5" rather
    /// than 5. A null value throws NullReferenceException before any key is written, the key match
    /// is case-sensitive, and the result is returned as indented JSON.
    /// </summary>
    public static String setProperty<T>(String jsonProperties, String key, T value)
    {
      try
      {
        JObject jo = JObject.Parse(jsonProperties);
        jo[key] = value.ToString();
        return jo.ToString();
      }
      catch (JsonException e)
      {
        throw new MobilePosException("Failed to set property. [" + key + "]", e);
      }
    }

    /// <summary>
    /// Matches the key exactly, unlike getProperty, so a key that getProperty finds under other
    /// casing can still report false here.
    /// </summary>
    public static Boolean hasProperty(String jsonProperties, String key)
    {
      try
      {
        JObject jo = JObject.Parse(jsonProperties);
        return jo.Property(key) != null;
      }
      catch (JsonException e)
      {
        throw new MobilePosException("Failed to check for property. [" + key + "]", e);
      }
    }

    /// <summary>
    /// Removing an absent key is not an error; the JSON comes back with only its formatting changed
    /// to indented.
    /// </summary>
    public static String removeProperty(String jsonProperties, String key)
    {
      try
      {
        JObject jo = JObject.Parse(jsonProperties);
        jo.Remove(key);
        return jo.ToString();
      }
      catch (JsonException e)
      {
        throw new MobilePosException("Failed to remove property. [" + key + "]", e);
      }
    }

    /// <summary>
    /// Copies every top-level property of json2 onto json1, so json2 wins on a shared name:
    /// {"a":1,"b":2} merged with {"b":3} gives a=1, b=3. Nested objects are replaced whole, not
    /// merged. If either input fails to parse as an object, MobilePosException is thrown.
    /// </summary>
    public static String mergeProperties(String json1, String json2)
    {
      JObject jo1;
      JObject jo2;
      try
      {
        if (!isJson(json1, out jo1))
          throw new JsonException("No JSON found to merge in json1.");
        if (!isJson(json2, out jo2))
          throw new JsonException("No JSON found to merge in json2.");
        foreach (JProperty p in jo2.Properties())
        {
          jo1[p.Name] = p.Value;
        }
        return jo1.ToString();
      }
      catch (JsonException e)
      {
        throw new MobilePosException("Merging of properties failed.", e);
      }
    }

    /// <summary>
    /// Any exception while parsing counts as not JSON, and jsonObject is left null.
    /// </summary>
    private static bool isJson(String json, out JObject jsonObject)
    {
      jsonObject = null;
      try
      {
        jsonObject = JObject.Parse(json);
        return true;
      }
      catch (Exception)
      {
        return false;
      }
    }

    /// <summary>
    /// Maps a code byte to an exception for each listed error code, and 0x41 raises the separate
    /// MobilePosCancelledException type. Only 0x28 returns null, and every unlisted code returns
    /// "", so callers can tell those two outcomes apart.
    /// </summary>
    public static String checkErrorCode(byte code)
    {
      switch (code)
      {
        case 0x21:
          throw new MobilePosException("Invalid data in command APDU"); // message for code 0x21
        case 0x22:
          throw new MobilePosException("Terminal not ready"); // message for code 0x22
        case 0x23:
          throw new MobilePosException("No smartcard in slot"); // message for code 0x23
        case 0x25:
          throw new MobilePosException("Invalid card, card responded incorrectly, no MSR fall back allowed"); // message for code 0x25
        case 0x26:
          throw new MobilePosException("Transaction already in progress"); // message for code 0x26
        case 0x27:
          throw new MobilePosException("Data missing from command APDU"); // message for code 0x27
        case 0x28:
          return null;
        case 0x2A:
          throw new MobilePosException("Missing file"); // message for code 0x2A
        case 0x30:
          throw new MobilePosException("ICC Read error"); // message for code 0x30
        case 0x40:
          throw new MobilePosException("Invalid issuer public key, hash check failed"); // message for code 0x40
        case 0x41:
          throw new MobilePosCancelledException("User Cancelled"); // message for code 0x41
        default:
          // unexpected error code
          return "";
      }
    }
  }
}
