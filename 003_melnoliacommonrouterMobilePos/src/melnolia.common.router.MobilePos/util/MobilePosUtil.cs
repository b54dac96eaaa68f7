/*
 * Stateless card helpers. They check string-coded options, derive a service code from a BIN table
 * stream or from track 2 text, classify a PAN by its leading digits, and turn a service code into
 * CardSupport flags. Those flags can then be matched against what the merchant accepts. The result
 * of getServiceCode can be passed to getCardSupport, whose result can be passed to
 * isCardTypeAccepted.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace melnolia.common.router.util {
	public static class MobilePosUtil {
		public static readonly String Sale = "00";
		public static readonly String Payment = "20";

		/// <summary>
		/// Only an exact string match passes, so "03" or " 3" is rejected, and null falls to
		/// default and returns false.
		/// </summary>
		public static bool isValidBudgetPeriod(String value) {
			switch(value) {
			case "0":
			case "3":
			case "6":
			case "9":
			case "12":
			case "18":
			case "24":
			case "36":
				return true;
			default:
				return false;
			}
		}

		public static bool isValidLoginMethod(String value) {

            switch (value)
            {
                case "0":
                case "1":
                    return true;

                default: return false;
            }

		}

		public static bool isValidTableCheck(String value) {

            switch (value)
            {
                case "0":
                case "1":
                    return true;

                default: return false;
            }

			
		}

		public static bool isValidAccountType(String value) {

            switch (value)
            {
                case "0":
                case "1":
                case "2":
                    return true;

                default: return false;
            }
		}

		/// <summary>
		/// Each "prefix,value" line is loaded. The first six PAN characters are then shortened one
		/// at a time until a prefix matches. Example: with key "4567" and PAN "456712...", the
		/// search tries 456712, then 45671, then 4567. A duplicate prefix line, a PAN shorter than
		/// six characters or a read error lands in the catch and falls back to parsing the PAN
		/// text.
		/// </summary>
		public static String getServiceCode(String pan, Stream stream) {

            try
            {
                System.IO.StreamReader fileReader = new System.IO.StreamReader(stream);

                Dictionary<String, String> mapping = new Dictionary<String, String>();
                String line = null;
                String[] split;

                while ((line = fileReader.ReadLine()) != null)
                {
                    split = line.Split(',');

                    if (split.Length == 2)
                    {
                        mapping.Add(split[0], split[1]);
                    }
                }

                String bin = pan.Substring(0, 6);

                if (mapping.Count > 0)
                {
                    for (; bin.Length != 0; bin = bin.Substring(0, bin.Length - 1))
                    {
                        if (mapping.ContainsKey(bin))
                        {
                            break;
                        }
                    }

                    if (!bin.Equals(""))
                    {
                        return mapping[bin];
                    }

                    // When no prefix of six characters or fewer matched, a longer key beginning
                    // with the six characters is used; if several qualify, dictionary enumeration
                    // order decides.
                    foreach (String key in mapping.Keys)
                    {
                        if (key.Length > 6 && key.StartsWith(pan.Substring(0, 6)))
                        {
                            return mapping[key];
                        }
                    }
                }
            }
            catch (Exception) { }
			
			return getServiceCode(pan);
		}

		/// <summary>
		/// Expects track 2 style text. Returns the three characters five places past the first '='
		/// or 'D', or null when there is no separator or the text is too short.
		/// </summary>
		public static String getServiceCode(String pan) {
			try 
			{
				int i = pan.IndexOf('=');

				if (i == -1) {

				    i = pan.IndexOf('D');
                    if (i == -1)
                    {
                        throw new Exception();
                    }
					
				}
				i += 5;
				int j = i + 3;
				return pan.Substring(i, j-i);
			} 
			catch (Exception) { }
			
			return null;
		}

		/// <summary>
		/// The order of checks matters: Amex and Discover are tested before the '3' Diners and '35'
		/// JCB rules, and the four-digit MasterCard list before the '5' rule. A PAN shorter than
		/// six characters that reaches the Substring(0, 6) test ends as Unknown; for example,
		/// "4111" ends there before the Visa check.
		/// </summary>
		public static CardType getCardType(String pan) {
			try {
				if (pan.Substring(0, 2).Equals("34") ||
						pan.Substring(0, 2).Equals("37")) {
					return CardType.AmericanExpress;
				} else if (pan.Substring(0, 4).Equals("6011") ||
						pan.Substring(0, 2).Equals("65") ||
						(int.Parse(pan.Substring(0, 6)) >= 622126 && int.Parse(pan.Substring(0, 6))
								< 622926) ||
						(int.Parse(pan.Substring(0, 3)) >= 644 && int.Parse(pan.Substring(0, 3)) <= 649)) {
					return CardType.Discover;
				} else if (pan.Substring(0, 1).Equals("3")) {
					switch(pan.Substring(1, 1)) {
					case "0":
					case "6":
					case "8":
						return CardType.DinersClub;
					}
				}

				if ((int.Parse(pan.Substring(0, 4)) >= 3528 &&
						int.Parse(pan.Substring(0, 4)) <= 3589)) {
					return CardType.JCB;
				} else if (pan.Substring(0, 2).Equals("35")) {
					return CardType.JCB;
				} else if (pan.Substring(0, 1).Equals("4")) {
					return CardType.Visa;
				}

				switch(pan.Substring(0, 4)) {
				case "6304":
				case "6759":
				case "6761":
				case "6762":
				case "6763":
					return CardType.MasterCard;
				}

				if (pan.Substring(0, 1).Equals("5")) {
					return CardType.MasterCard;
				}
			} catch (Exception) { }
			
			return CardType.Unknown;
		}

		public static bool isCardTypeAccepted(CardSupport cp, bool acceptPinCard, bool acceptSignatureCard) {
			byte supported = 0;
			byte accepted = 0;

			if(cp.isPinSupported()) {
				supported += 1;
			}

			if(cp.isSignatureSupported()) {
				supported += 2;
			}

			if(acceptPinCard) {
				accepted += 1;
			}

			if(acceptSignatureCard) {
				accepted += 2;
			}

			// Pin is bit 1 and signature is bit 2. A pin-only card (1) with a signature-only
			// merchant (2) gives 1 & 2 = 0, so the result is false.
			return (supported & accepted) > 0;
		}

		public static CardSupport getCardSupport(String serviceCode) {
			if (serviceCode == null) {
				//by default cards are signature card without cashback
				return new CardSupport(true, false, false, false, false);
			}

			bool chipcard = false;
			switch(serviceCode[0]) {
			case '2':
				chipcard = true;
				break;
			case '6':
				chipcard = true;
				break;
			}

			// The third digit picks the methods: '0' pin with cashback, '5' pin only, '6'
			// signature and pin with cashback, '7' signature and pin, anything else signature
			// only. For example, "201" gives a chip card that is signature only. A non-null code
			// needs at least three characters, or indexing throws.
			switch(serviceCode[2]) {
			case '0':
				return new CardSupport(false, true, true, true, chipcard);
			case '5':
				return new CardSupport(false, true, false, true, chipcard);
			case '6':
				return new CardSupport(true, true, true, true, chipcard);
			case '7':
				return new CardSupport(true, true, false, true, chipcard);
			default:
				return new CardSupport(true, false, false, true, chipcard);
			}
		}
	}
}
