/*
 * Names the string keys for parameters and results. Each constant's value is exactly its own
 * identifier, case included, so the key text can be found by searching for the field name. The
 * fields are static readonly rather than const, so they cannot be switch case labels and are read
 * at run time.
 */
using System;

namespace melnolia.common.router.util {
	/// <summary>
	/// Has no instance members; every field is static.
	/// </summary>
	public class ParameterKey {
		/// <summary>
		/// Keys for debugging and version information.
		/// </summary>
		public static readonly String IsDebug = "IsDebug";
		public static readonly String MPIVersion = "MPIVersion";
		public static readonly String OSVersion = "OSVersion";

		/// <summary>
		/// Keys for what input is accepted, what is prompted for, timeout and receipt output.
		/// </summary>
		public static readonly String AcceptManualEntry = "AcceptManualEntry";
		public static readonly String AcceptPinCard = "AcceptPinCard";
		public static readonly String AcceptSignatureCard = "AcceptSignatureCard";
		public static readonly String AcceptSmartCard = "AcceptSmartCard";
		public static readonly String PromptForTip = "PromptForTip";
		public static readonly String PromptForCash = "PromptForCash";
		public static readonly String PromptForBudgetPeriod = "PromptForBudgetPeriod";
		public static readonly String Timeout = "Timeout";
		public static readonly String ReceiptFormat = "ReceiptFormat";
		public static readonly String ReceiptGraphicUrl = "ReceiptGraphicUrl";
		public static readonly String PrintMerchantReceipt = "PrintMerchantReceipt";
		public static readonly String PrintCustomerReceipt = "PrintCustomerReceipt";

		/// <summary>
		/// Keys for transaction status, amounts and card data, including the key serial numbers
		/// that accompany track 2, PAN and PIN data.
		/// </summary>
		public static readonly String Status = "Status";
		public static readonly String StatusDescription = "StatusDescription";
		public static readonly String TransactionType = "TransactionType";
		public static readonly String Track2SessionKey = "Track2SessionKey";
		public static readonly String Currency = "Currency";
		public static readonly String Amount = "Amount";
		public static readonly String DottedPAN = "DottedPAN";
		public static readonly String PAN = "PAN";
		public static readonly String Track2 = "Track2";
		public static readonly String Track2KeySerialNumber = "Track2KeySerialNumber";
		public static readonly String PANKeySerialNumber = "PANKeySerialNumber";
		public static readonly String ExpiryMonth = "ExpiryMonth";
		public static readonly String ExpiryYear = "ExpiryYear";
		public static readonly String CardSecurityCode = "CardSecurityCode";
		public static readonly String DeviceSerialNumber = "DeviceSerialNumber";
		public static readonly String DeviceMake = "DeviceMake";
		public static readonly String PINBlock = "PINBlock";
		public static readonly String KeySerialNumber = "KeySerialNumber";
		/// <summary>
		/// Inside this class the field named AccountType hides the AccountType enum, so code
		/// written here must qualify the enum with its namespace.
		/// </summary>
		public static readonly String AccountType = "AccountType";
		public static readonly String BudgetPeriod = "BudgetPeriod";
		public static readonly String CashAmount = "CashAmount";
		public static readonly String TipAmount = "TipAmount";

		/// <summary>
		/// The EMV_ prefix keeps these keys grouped and distinct from the plain names above.
		/// </summary>
		public static readonly String EMV_ApplicationIdentifier = "EMV_ApplicationIdentifier";
		public static readonly String EMV_ApplicationInterchangeProfile = "EMV_ApplicationInterchangeProfile";
		public static readonly String EMV_ApplicationTransactionCounter = "EMV_ApplicationTransactionCounter";
		public static readonly String EMV_ApplicationVersion = "EMV_ApplicationVersion";
		public static readonly String EMV_AuthorisationRequestCryptogram = "EMV_AuthorisationRequestCryptogram";
		public static readonly String EMV_CardHolderVerificationMethodResult = "EMV_CardHolderVerificationMethodResult";
		public static readonly String EMV_CardSequenceNumber = "EMV_CardSequenceNumber";
		public static readonly String EMV_CryptogramInformationData = "EMV_CryptogramInformationData";
		public static readonly String EMV_IssuerApplicationData = "EMV_IssuerApplicationData";
		public static readonly String EMV_TerminalCapabilities = "EMV_TerminalCapabilities";
		public static readonly String EMV_TerminalType = "EMV_TerminalType";
		public static readonly String EMV_TerminalVerificationResult = "EMV_TerminalVerificationResult";
		public static readonly String EMV_UnpredictableNumber = "EMV_UnpredictableNumber";
		public static readonly String EMV_TransactionStatusInformation = "EMV_TransactionStatusInformation";
		public static readonly String EMV_ApplicationLabel = "EMV_ApplicationLabel";

		public static readonly String PANMode = "PANMode";

		/// <summary>
		/// Keys for result codes, display values, issuer data, and merchant and customer details.
		/// </summary>
		public static readonly String ResultCode = "ResultCode";
		public static readonly String ResultDescription = "ResultDescription";
		public static readonly String ResultSource = "ResultSource";
		public static readonly String DisplayTransactionDateTime = "DisplayTransactionDateTime";
		public static readonly String DisplayTransactionAmount = "DisplayTransactionAmount";
		public static readonly String DisplayCurrentBalance = "DisplayCurrentBalance";
		public static readonly String DisplayAvailableBalance = "DisplayAvailableBalance";
		public static readonly String EMV_ResponseCode = "EMV_ResponseCode";
		public static readonly String EMV_IssuerScriptTemplate1 = "EMV_IssuerScriptTemplate1";
		public static readonly String EMV_IssuerScriptTemplate2 = "EMV_IssuerScriptTemplate2";
		public static readonly String EMV_IssuerAuthenticationData = "EMV_IssuerAuthenticationData";
		public static readonly String MerchantName = "MerchantName";
		public static readonly String MerchantUSN = "MerchantUSN";
		public static readonly String MerchantAddress = "MerchantAddress";
		public static readonly String MerchantCity = "MerchantCity";
		public static readonly String MerchantCountry = "MerchantCountry";
		public static readonly String CustomerName = "CustomerName";
		public static readonly String AuthorisationCode = "AuthorisationCode";
		public static readonly String Acquirer = "Acquirer";
		public static readonly String AcquirerReference = "AcquirerReference";
		public static readonly String MerchantReference = "MerchantReference";

		public static readonly String RequestID = "RequestID";

		/// <summary>
		/// Plain Name and Value keys, whose values are "Name" and "Value".
		/// </summary>
		public static readonly String Name = "Name";
		public static readonly String Value = "Value";
	}
}
