/*
 * Parses a flat BER-TLV byte buffer into a dictionary keyed by tag, with each value kept as hex
 * text, then copies a fixed set of EMV tags into string fields. A caller builds the object with
 * the raw bytes, calls deserialize, and reads fields through the getters. The setters only
 * overwrite the cached fields and never re-encode the data. Tag width comes from the first hex
 * byte, or from a DFAE prefix, and lengths may use the long form. Parsing stops quietly at the
 * first element that runs past the end of the input, and tags missing from the input leave their
 * fields null.
 */
using System;
using System.Collections.Generic;
using melnolia.common.router.miura.util;

namespace melnolia.common.router.miura
{
    public class EMV
    {

        /// <summary>
        /// deserialize never sets this, so a new instance reports DecisionRequired, the zero value,
        /// until setTransactionStatus is called.
        /// </summary>
        public enum Status
        {
            DecisionRequired,
            Approved,
            OnlineAuthorisation,
            Declined
        }

        /// <summary>
        /// Raw bytes as given; deserialize reads them, and setData replaces them without parsing
        /// again.
        /// </summary>
        private byte[] data;
        /// <summary>
        /// Every parsed tag, keyed by the exact hex substring of the tag and holding its value as
        /// hex text, two characters per byte; it is never cleared between deserialize calls.
        /// </summary>
        private Dictionary<string,string> tags = new Dictionary<string,string>();

        /// <summary>
        /// Each field below holds the hex value of the tag named in its suffix, or null when
        /// deserialize did not find that tag.
        /// </summary>
        private string currency_5F2A;
        private string applicationInterchangeProfile_82;
        private string terminalIdentification_9F1C;
        private string applicationIdentifier_9F06;
        private string applicationLabel_50;
        private string cardholderName_5F20;
        private string applicationPanSequenceNumber_5F34;
        private string applicationExpirationDate_5F24;
        private string dedicatedFileName_84;
        private string terminalVerificationResults_95;
        private string date_9A;
        private string transactionType_9C;
        private string amount_9F02;
        private string cashAmount_9F03;
        private string applicationVersionNumber_9F09;
        private string issuerApplicationData_9F10;
        private string country_9F1A;
        private string deviceSerialNumber_9F1E;
        private string applicationCryptogram_9F26;
        private string cryptogramInformationData_9F27;
        private string terminalCapabilities_9F33;
        private string cardholderVerificationMethodResults_9F34;
        private string terminalType_9F35;
        private string applicationTransactionCounter_9F36;
        private string unpredictableNumber_9F37;
        private string transactionStatusInformation_9B;
        private string serviceCode_5F30;
        private string dottedPAN_DFAE5A;
        private string pinBlock_DFAE04;
        private string pinIksn_DFAE05;
        private Status transactionStatus;


        public EMV(byte[] data)
        {
            this.data = data;
        }

        /// <summary>
        /// Returns false only for null data; otherwise it returns true even for an empty buffer or
        /// when parsing stops early, so a true result does not mean every byte was consumed.
        /// </summary>
        public bool deserialize()
        {

            if (data == null)
            {
                return false;
            }
            // All offsets below count hex characters, so one byte is two positions.
            String str = MessageUtil.toHex(data);

            // First bytes whose tag continues into a second byte; both letter cases are listed
            // because the set's default string comparer treats them as different.
            SortedSet<string> predictors = new SortedSet<string>();
            predictors.Add("5F");
            predictors.Add("9F");
            predictors.Add("BF");
            predictors.Add("DF");
            
            // accept same in lower case
            predictors.Add("5f");
            predictors.Add("9f");
            predictors.Add("bf");
            predictors.Add("df");


            String t, v;
            // i only advances inside the body; each pass consumes one tag, one length field and
            // that many value bytes.
            for (int i = 0; i < str.Length;)
            {
                int pos = i;
                try
                {
                    // A listed first byte gives a two-byte tag (four hex characters), otherwise a
                    // one-byte tag; e.g. text starting 9F02 gives t = 9F02, and text starting 82
                    // gives t = 82.
                    int l = predictors.Contains(str.Substring(i, 2)) ? 4 : 2;
                    //special case to handle DFAE tags
                    if (str.Substring(i, 4).Equals("DFAE", StringComparison.OrdinalIgnoreCase))
                    {
                        // Tags starting DFAE are three bytes wide, such as DFAE5A, DFAE04 and
                        // DFAE05 read below.
                        l = 6;
                    }
                    t = str.Substring(i, l);
                    i += l;
                    // Short-form length is one byte read as two hex digits; e.g. 06 gives 6.
                    int ls = HexDigit(str[i]) * 16 + HexDigit(str[i + 1]);
                    i += 2;
                    // Long form: the low seven bits give how many further length bytes follow,
                    // read big-endian; e.g. 81 10 gives n = 1 and then ls = 0x10 = 16.
                    if (ls > 0x80)
                    {
                        int n = ls & 0x7F;
                        ls = 0;
                        for (int k = 0; k < n; k++, i += 2)
                        {
                            ls = ls * 256 + HexDigit(str[i]) * 16 + HexDigit(str[i + 1]);
                        }
                    }
                    // Converts the byte count into hex characters; for 9F02 with length 06 the
                    // value is the next 12 characters.
                    ls *= 2;
                    v = str.Substring(i, ls);
                    i += ls;

                    // Values stay raw hex and are not parsed further, so the children of a
                    // constructed tag stay inside its value. A repeated tag makes Add throw
                    // ArgumentException, which is not caught here. A second deserialize call on
                    // the same instance throws the same way.
                    tags.Add(t, v);
                }
                catch (ArgumentOutOfRangeException e)
                {
                    // Substring throws this when a tag, length or value runs past the end of the
                    // string; the elements already added are kept.
                    i = pos;
                    break;
                }
                catch (IndexOutOfRangeException e)
                {
                    // Indexing str[i] past the end throws this instead, and it is handled the same
                    // way.
                    i = pos;
                    break;
                }
                
            }

            // TryGetValue writes null for a missing tag, so each of these fields reflects only the
            // current dictionary contents.
            tags.TryGetValue("5F2A", out currency_5F2A);
            tags.TryGetValue("82", out applicationInterchangeProfile_82);
            tags.TryGetValue("9F1C", out terminalIdentification_9F1C);
            tags.TryGetValue("9F06", out applicationIdentifier_9F06);
            tags.TryGetValue("50", out applicationLabel_50);
            tags.TryGetValue("5F20", out cardholderName_5F20);
            tags.TryGetValue("5F34", out applicationPanSequenceNumber_5F34);
            tags.TryGetValue("5F24", out applicationExpirationDate_5F24);
            tags.TryGetValue("84", out dedicatedFileName_84);
            tags.TryGetValue("95", out terminalVerificationResults_95);
            tags.TryGetValue("9A", out date_9A);
            tags.TryGetValue("9C", out transactionType_9C);
            tags.TryGetValue("9F02", out amount_9F02);
            tags.TryGetValue("9F03", out cashAmount_9F03);
            tags.TryGetValue("9F09", out applicationVersionNumber_9F09);
            tags.TryGetValue("9F10", out issuerApplicationData_9F10);
            tags.TryGetValue("9F1A", out country_9F1A);
            tags.TryGetValue("9F1E", out deviceSerialNumber_9F1E);
            tags.TryGetValue("9F26", out applicationCryptogram_9F26);
            tags.TryGetValue("9F27", out cryptogramInformationData_9F27);
            tags.TryGetValue("9F33", out terminalCapabilities_9F33);
            tags.TryGetValue("9F34", out cardholderVerificationMethodResults_9F34);
            tags.TryGetValue("9F35", out terminalType_9F35);
            tags.TryGetValue("9F36", out applicationTransactionCounter_9F36);
            tags.TryGetValue("9F37", out unpredictableNumber_9F37);
            tags.TryGetValue("9B", out transactionStatusInformation_9B);
            tags.TryGetValue("5F30", out serviceCode_5F30);
            tags.TryGetValue("DFAE5A", out dottedPAN_DFAE5A);
            tags.TryGetValue("DFAE04", out pinBlock_DFAE04);
            tags.TryGetValue("DFAE05", out pinIksn_DFAE05);

            return true;
        }

        /// <summary>
        /// Converts one hex character of either case to 0 to 15 for the length arithmetic above.
        /// </summary>
        private static int HexDigit(char hexChar)
        {
            if (hexChar >= '0' && hexChar <= '9')
            {
                return hexChar - '0';
            }
            if (hexChar >= 'A' && hexChar <= 'F')
            {
                return (hexChar - 'A') + 10;
            }
            if (hexChar >= 'a' && hexChar <= 'f')
            {
                return (hexChar - 'a') + 10;
            }

            return hexChar;
        }

        public byte[] getData() {
		    return data;
	    }

	    /// <summary>
	    /// Replaces the raw bytes only; the fields and the tag dictionary keep their old values
	    /// until deserialize runs again.
	    /// </summary>
	    public void setData(byte[] data) {
		    this.data = data;
	    }

	    public string getCurrency_5F2A() {
		    return currency_5F2A;
	    }

	    public void setCurrency_5F2A(string currency_5f2a) {
		    currency_5F2A = currency_5f2a;
	    }

	    public string getApplicationInterchangeProfile_82() {
		    return applicationInterchangeProfile_82;
	    }

	    public void setApplicationInterchangeProfile_82(
			    string applicationInterchangeProfile_82) {
		    this.applicationInterchangeProfile_82 = applicationInterchangeProfile_82;
	    }

	    public string getTerminalIdentification_9F1C() {
		    return terminalIdentification_9F1C;
	    }

	    public void setTerminalIdentification_9F1C(
			    string terminalIdentification_9F1C) {
		    this.terminalIdentification_9F1C = terminalIdentification_9F1C;
	    }

	    public string getApplicationIdentifier_9F06() {
		    return applicationIdentifier_9F06;
	    }

	    public void setApplicationIdentifier_9F06(
			    string applicationIdentifier_9F06) {
		    this.applicationIdentifier_9F06 = applicationIdentifier_9F06;
	    }

	    public string getCardholderName_5F20() {
		    return cardholderName_5F20;
	    }

	    public void setCardholderName_5F20(string cardholderName_5F20) {
		    this.cardholderName_5F20 = cardholderName_5F20;
	    }

	    public string getApplicationPanSequenceNumber_5F34() {
		    return applicationPanSequenceNumber_5F34;
	    }

	    public void setApplicationPanSequenceNumber_5F34(
			    string applicationPanSequenceNumber_5F34) {
		    this.applicationPanSequenceNumber_5F34 = applicationPanSequenceNumber_5F34;
	    }

	    public string getApplicationExpirationDate_5F24() {
		    return applicationExpirationDate_5F24;
	    }

	    public void setApplicationExpirationDate_5F24(
			    string applicationExpirationDate_5F24) {
		    this.applicationExpirationDate_5F24 = applicationExpirationDate_5F24;
	    }

	    public string getDedicatedFileName_84() {
		    return dedicatedFileName_84;
	    }

	    public void setDedicatedFileName_84(string dedicatedFileName_84) {
		    this.dedicatedFileName_84 = dedicatedFileName_84;
	    }

	    public string getTerminalVerificationResults_95() {
		    return terminalVerificationResults_95;
	    }

	    public void setTerminalVerificationResults_95(
			    string terminalVerificationResults_95) {
		    this.terminalVerificationResults_95 = terminalVerificationResults_95;
	    }

	    public string getDate_9A() {
		    return date_9A;
	    }

	    public void setDate_9A(string date_9a) {
		    date_9A = date_9a;
	    }

	    public string getTransactionType_9C() {
		    return transactionType_9C;
	    }

	    public void setTransactionType_9C(string transactionType_9C) {
		    this.transactionType_9C = transactionType_9C;
	    }

	    public string getAmount_9F02() {
		    return amount_9F02;
	    }

	    public void setAmount_9F02(string amount_9f02) {
		    amount_9F02 = amount_9f02;
	    }

	    public string getCashAmount_9F03() {
		    return cashAmount_9F03;
	    }

	    public void setCashAmount_9F03(string cashAmount_9F03) {
		    this.cashAmount_9F03 = cashAmount_9F03;
	    }

	    public string getApplicationVersionNumber_9F09() {
		    return applicationVersionNumber_9F09;
	    }

	    public void setApplicationVersionNumber_9F09(
			    string applicationVersionNumber_9F09) {
		    this.applicationVersionNumber_9F09 = applicationVersionNumber_9F09;
	    }

	    

	    public string getIssuerApplicationData_9F10() {
		    return issuerApplicationData_9F10;
	    }

	    public void setIssuerApplicationData_9F10(string issuerApplicationData_9F10) {
		    this.issuerApplicationData_9F10 = issuerApplicationData_9F10;
	    }

	    public string getCountry_9F1A() {
		    return country_9F1A;
	    }

	    public void setCountry_9F1A(string country_9f1a) {
		    country_9F1A = country_9f1a;
	    }

	    public string getDeviceSerialNumber_9F1E() {
		    return deviceSerialNumber_9F1E;
	    }

	    public void setDeviceSerialNumber_9F1E(string deviceSerialNumber_9F1E) {
		    this.deviceSerialNumber_9F1E = deviceSerialNumber_9F1E;
	    }

	    public string getApplicationCryptogram_9F26() {
		    return applicationCryptogram_9F26;
	    }

	    public void setApplicationCryptogram_9F26(string applicationCryptogram_9F26) {
		    this.applicationCryptogram_9F26 = applicationCryptogram_9F26;
	    }

	    public string getCryptogramInformationData_9F27() {
		    return cryptogramInformationData_9F27;
	    }

	    public void setCryptogramInformationData_9F27(
			    string cryptogramInformationData_9F27) {
		    this.cryptogramInformationData_9F27 = cryptogramInformationData_9F27;
	    }

	    public string getTerminalCapabilities_9F33() {
		    return terminalCapabilities_9F33;
	    }

	    public void setTerminalCapabilities_9F33(string terminalCapabilities_9F33) {
		    this.terminalCapabilities_9F33 = terminalCapabilities_9F33;
	    }

	    public string getCardholderVerificationMethodResults_9F34() {
		    return cardholderVerificationMethodResults_9F34;
	    }

	    public void setCardholderVerificationMethodResults_9F34(
			    string cardholderVerificationMethodResults_9F34) {
		    this.cardholderVerificationMethodResults_9F34 = cardholderVerificationMethodResults_9F34;
	    }

	    public string getTerminalType_9F35() {
		    return terminalType_9F35;
	    }

	    public void setTerminalType_9F35(string terminalType_9F35) {
		    this.terminalType_9F35 = terminalType_9F35;
	    }

	    public string getApplicationTransactionCounter_9F36() {
		    return applicationTransactionCounter_9F36;
	    }

	    public void setApplicationTransactionCounter_9F36(
			    string applicationTransactionCounter_9F36) {
		    this.applicationTransactionCounter_9F36 = applicationTransactionCounter_9F36;
	    }

	    public string getUnpredictableNumber_9F37() {
		    return unpredictableNumber_9F37;
	    }

	    public void setUnpredictableNumber_9F37(string unpredictableNumber_9F37) {
		    this.unpredictableNumber_9F37 = unpredictableNumber_9F37;
	    }

	    public string getTransactionStatusInformation_9B() {
		    return transactionStatusInformation_9B;
	    }

	    public void setTransactionStatusInformation_9B(
			    string transactionStatusInformation_9B) {
		    this.transactionStatusInformation_9B = transactionStatusInformation_9B;
	    }

	    public string getDottedPAN_DFAE5A() {
		    return dottedPAN_DFAE5A;
	    }

	    public void setDottedPAN_DFAE5A(string dottedPAN_DFAE5A) {
		    this.dottedPAN_DFAE5A = dottedPAN_DFAE5A;
	    }

	    public Status getTransactionStatus() {
		    return transactionStatus;
	    }

	    public void setTransactionStatus(Status transactionStatus) {
		    this.transactionStatus = transactionStatus;
	    }

	    public string getApplicationLabel_50() {
		    return applicationLabel_50;
	    }

	    public void setApplicationLabel_50(string applicationLabel_50) {
		    this.applicationLabel_50 = applicationLabel_50;
	    }

	    public string getPinBlock_DFAE04() {
		    return pinBlock_DFAE04;
	    }

	    public void setPinBlock_DFAE04(string pinBlock_DFAE04) {
		    this.pinBlock_DFAE04 = pinBlock_DFAE04;
	    }

	    public string getPinIksn_DFAE05() {
		    return pinIksn_DFAE05;
	    }

	    public void setPinIksn_DFAE05(string pinIksn_DFAE05) {
		    this.pinIksn_DFAE05 = pinIksn_DFAE05;
	    }

	    public string getServiceCode_5F30() {
		    return serviceCode_5F30;
	    }

	    public void setServiceCode_5F30(string serviceCode_5F30) {
		    this.serviceCode_5F30 = serviceCode_5F30;
	    }


    }
}
