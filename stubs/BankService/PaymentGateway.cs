// Stands in for the card payment gateway behind the bank web service (IBankService.DoTransaction): reads the gateway
// request BankControl builds (a sale with the card's data, or a void naming a transaction index) and approves or declines it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BankService
{
    public class PaymentGateway
    {
        private class Sale
        {
            public string Index, MerchantReference, AuthorisationCode, DisplayAmount;
            public bool Voided;
        }

        private readonly object mLock = new object();
        /// <summary>
        /// Sales are held only in this process's memory, unlike a real gateway's records, so after
        /// the program restarts a void of an earlier index gets the not-found answer.
        /// </summary>
        private readonly Dictionary<string, Sale> mSales = new Dictionary<string, Sale>();
        private readonly Dictionary<string, string> mMerchants = new Dictionary<string, string>();
        // Transaction indexes count up from the start time in seconds, so they do not repeat when the program starts again.
        private long mLastIndex = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;

        // Merchant names by ApplicationID, as the bank service handed them out (the receipt shows them).
        public void RememberMerchant(string pApplicationID, string pName)
        {
            if (String.IsNullOrEmpty(pApplicationID)) return;
            lock (mLock) mMerchants[pApplicationID] = pName ?? "";
        }

        // Answers the JSON that BankControl.BuildMiuraCompleteTransactionRequest reads: Result (Status "0" = approved) and Transaction.
        public string Process(string pRequest, out bool pWellFormed)
        {
            JObject pTran = null;
            try { pTran = JObject.Parse(pRequest ?? "")["Transaction"] as JObject; }
            catch (JsonException) { }

            pWellFormed = pTran != null;
            if (pTran == null)
                return result("2", "30", "Format error: no Transaction in the request", null);

            // GatewayRequest.Transaction is a VoidRequestTransaction (it names a TransactionIndex) or a TransactionRequest.
            if (get(pTran, "TransactionIndex") != "")
                return processVoid(pTran);
            return processSale(pTran);
        }

        private string processSale(JObject pIn)
        {
            string pAppID = get(pIn, "ApplicationID");
            string pReference = get(pIn, "MerchantReference");
            string pCard = get(pIn, "EncryptedTrack2", "ARQC");  // the swiped track, or the chip's cryptogram
            string pExpiry = get(pIn, "ExpiryDate");
            string pCurrency = get(pIn, "CurrencyCode");
            long pCents, pCash;

            // Beyond these format checks nothing about the card is verified, unlike a real gateway
            // and issuer: any card with data, an unexpired MMYY date and a positive amount is
            // approved.
            if (pAppID == "")
                return result("1", "03", "Invalid merchant: no application ID", null);
            if (pCard == "" || pExpiry == "")
                return result("1", "14", "Card data missing", null);

            DateTime pValidTo;
            if (!expiryEnd(pExpiry, out pValidTo))
                return result("1", "14", "Card data missing: expiry date " + pExpiry + " not understood", null);
            if (pValidTo < DateTime.Today)
                return result("1", "54", "Expired card (" + pExpiry + ")", null);
            if (!long.TryParse(get(pIn, "Amount"), out pCents) || pCents <= 0)
                return result("1", "13", "Invalid amount", null);
            if (!long.TryParse(get(pIn, "CashAmount"), out pCash)) pCash = 0;

            Sale pSale = new Sale();
            DateTime pNow = DateTime.Now;
            lock (mLock)
            {
                pSale.Index = (++mLastIndex).ToString(CultureInfo.InvariantCulture);
                pSale.MerchantReference = pReference;
                // The authorisation code is made here from an MD5 of merchant, reference, amount
                // and index, cut to six digits, rather than coming from an issuer.
                pSale.AuthorisationCode = authCode(pAppID + "|" + pReference + "|" + pCents + "|" + pSale.Index);
                pSale.DisplayAmount = money(pCents, pCurrency);
                mSales[pSale.Index] = pSale;
            }

            string pMerchant;
            lock (mLock) mMerchants.TryGetValue(pAppID, out pMerchant);

            JObject pTran = transaction(pSale, pNow);
            pTran["CashAmount"] = pCash.ToString(CultureInfo.InvariantCulture);
            pTran["DisplayCurrentBalance"] = "";
            pTran["DisplayAvailableBalance"] = "";
            pTran["EMV_ResponseCode"] = "00";
            pTran["EMV_IssuerScriptTemplate1"] = "";
            pTran["EMV_IssuerScriptTemplate2"] = "";
            pTran["EMV_IssuerAuthenticationData"] = "";
            pTran["MerchantName"] = pMerchant ?? "";
            pTran["MerchantUSN"] = pAppID;
            pTran["MerchantAddress"] = "";
            pTran["MerchantCity"] = "";
            pTran["MerchantCountry"] = pCurrency == "ZAR" || pCurrency == "" ? "South Africa" : "";
            return result("0", "0", "Approved", pTran);
        }

        private string processVoid(JObject pIn)
        {
            string pIndex = get(pIn, "TransactionIndex");
            string pReference = get(pIn, "MerchantReference");
            Sale pSale;

            lock (mLock)
            {
                if (!mSales.TryGetValue(pIndex, out pSale))
                    return result("1", "25", "Transaction " + pIndex + " not found", null);
                if (pReference != "" && pReference != pSale.MerchantReference)
                    return result("1", "12", "Merchant reference " + pReference + " does not match transaction " + pIndex, null);
                if (pSale.Voided)
                    return result("1", "94", "Transaction " + pIndex + " already voided", null);
                pSale.Voided = true;
            }
            return result("0", "0", "Voided", transaction(pSale, DateTime.Now));
        }

        private static JObject transaction(Sale pSale, DateTime pNow)
        {
            JObject pTran = new JObject();
            pTran["TransactionIndex"] = pSale.Index;
            pTran["MerchantReference"] = pSale.MerchantReference;
            pTran["RequestID"] = Guid.NewGuid().ToString();
            pTran["AuthorisationCode"] = pSale.AuthorisationCode;
            pTran["DisplayAmount"] = pSale.DisplayAmount;
            pTran["AcquirerDate"] = pNow.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            pTran["AcquirerTime"] = pNow.ToString("HHmmss", CultureInfo.InvariantCulture);
            pTran["Acquirer"] = "BankService";
            pTran["AcquirerReference"] = "BS" + pSale.Index;
            return pTran;
        }

        private static string result(string pStatus, string pCode, string pDescription, JObject pTransaction)
        {
            JObject pResponse = new JObject();
            pResponse["Result"] = new JObject { { "Status", pStatus }, { "Code", pCode }, { "Description", pDescription }, { "Source", "Gateway" } };
            pResponse["Transaction"] = pTransaction ?? new JObject();
            return pResponse.ToString(Formatting.None);
        }

        private static string get(JObject pIn, params string[] pNames)
        {
            foreach (string pName in pNames)
            {
                JToken t = pIn[pName];
                if (t is JValue && t.Type != JTokenType.Null && t.ToString().Trim() != "")
                    return t.ToString().Trim();
            }
            return "";
        }

        // MMYY (as BankControl joins ExpiryMonth and ExpiryYear; a swiped card's month may lack its leading 0):
        // the card is good to the end of that month.
        private static bool expiryEnd(string pExpiry, out DateTime pEnd)
        {
            int pMonth, pYear;
            pEnd = DateTime.MinValue;
            if (pExpiry.Length < 3 || pExpiry.Length > 4
                || !int.TryParse(pExpiry.Substring(0, pExpiry.Length - 2), out pMonth)
                || !int.TryParse(pExpiry.Substring(pExpiry.Length - 2), out pYear)
                || pMonth < 1 || pMonth > 12)
                return false;
            pEnd = new DateTime(2000 + pYear, pMonth, 1).AddMonths(1).AddDays(-1);
            return true;
        }

        private static string money(long pCents, string pCurrency)
        {
            string pAmount = (pCents / 100m).ToString("0.00", CultureInfo.InvariantCulture);
            return (pCurrency == "ZAR" || pCurrency == "" ? "R " : pCurrency + " ") + pAmount;
        }

        private static string authCode(string pSeed)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] h = md5.ComputeHash(Encoding.UTF8.GetBytes(pSeed));
                return (BitConverter.ToUInt32(h, 0) % 1000000).ToString("D6");
            }
        }
    }
}
