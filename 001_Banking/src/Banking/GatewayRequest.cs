/*
 * Gives the payment gateway's JSON requests their shape as generic classes in which every
 * property's type is a type parameter, so the code that builds a request fixes each field's type
 * there. A GatewayRequest wraps one Transaction object: a TransactionRequest for a card payment or
 * a VoidRequestTransaction for a void. All three classes only copy constructor arguments into
 * public settable properties, with no checks or conversions, so null or empty values pass through
 * unchanged.
 */
namespace Banking
{
    /// <summary>
    /// The payment gateway's JSON request; its answer has Result and Transaction.
    /// </summary>
    public class GatewayRequest<TVersion, TCertificateID, TGateway, TProduct, TType, TTransaction>
    {
        /// <summary>
        /// Each argument goes to the property of the same name, in the order of the type
        /// parameters.
        /// </summary>
        public GatewayRequest(TVersion pVersion, TCertificateID pCertificateID, TGateway pGateway, TProduct pProduct, TType pType, TTransaction pTransaction)
        {
            Version = pVersion;
            CertificateID = pCertificateID;
            Gateway = pGateway;
            Product = pProduct;
            Type = pType;
            Transaction = pTransaction;
        }

        /// <summary>
        /// With public getters and setters, values can still change after construction, and
        /// anything that reads public properties by reflection sees all six.
        /// </summary>
        public TVersion Version { get; set; }
        public TCertificateID CertificateID { get; set; }
        public TGateway Gateway { get; set; }
        public TProduct Product { get; set; }
        public TType Type { get; set; }
        /// <summary>
        /// The type parameter has no constraint, so any object, or null, can be the Transaction.
        /// </summary>
        public TTransaction Transaction { get; set; }
    }

    /// <summary>
    /// The Transaction of a card payment request: the card data the terminal read.
    /// </summary>
    public class TransactionRequest<TApplicationID, TTransactionType, TMode, TMerchantReference, TDeviceMake, TDeviceID, TAID, TTVR, TATC, TApplicationVersionNumber, TARQC, TCardHolderVerificationMethodResult, TCardSequenceNumber, TCryptogramInformationData, TIssuerApplicationData, TTerminalCapabilities, TTerminalType, TTerminalVerificationResult, TUnpredictableNumber, TEMV_TerminalTransactionQualifiers, TCurrencyCode, TKeySerialNumber, TTrack2KeySerialNumber, TEncryptedTrack2, TPINBlock, TAmount, TCashAmount, TExpiryDate, TSecurityCode>
    {
        /// <summary>
        /// Takes 29 arguments by position, in the order of its type parameters. Two arguments of
        /// the same type, such as two strings, can be swapped without a compile error, and each is
        /// then stored under the other's name.
        /// </summary>
        public TransactionRequest(TApplicationID pApplicationID, TTransactionType pTransactionType, TMode pMode, TMerchantReference pMerchantReference, TDeviceMake pDeviceMake, TDeviceID pDeviceID, TAID pAID, TTVR pTVR, TATC pATC, TApplicationVersionNumber pApplicationVersionNumber, TARQC pARQC, TCardHolderVerificationMethodResult pCardHolderVerificationMethodResult, TCardSequenceNumber pCardSequenceNumber, TCryptogramInformationData pCryptogramInformationData, TIssuerApplicationData pIssuerApplicationData, TTerminalCapabilities pTerminalCapabilities, TTerminalType pTerminalType, TTerminalVerificationResult pTerminalVerificationResult, TUnpredictableNumber pUnpredictableNumber, TEMV_TerminalTransactionQualifiers pEMV_TerminalTransactionQualifiers, TCurrencyCode pCurrencyCode, TKeySerialNumber pKeySerialNumber, TTrack2KeySerialNumber pTrack2KeySerialNumber, TEncryptedTrack2 pEncryptedTrack2, TPINBlock pPINBlock, TAmount pAmount, TCashAmount pCashAmount, TExpiryDate pExpiryDate, TSecurityCode pSecurityCode)
        {
            ApplicationID = pApplicationID;
            TransactionType = pTransactionType;
            Mode = pMode;
            MerchantReference = pMerchantReference;
            DeviceMake = pDeviceMake;
            DeviceID = pDeviceID;
            AID = pAID;
            TVR = pTVR;
            ATC = pATC;
            ApplicationVersionNumber = pApplicationVersionNumber;
            ARQC = pARQC;
            CardHolderVerificationMethodResult = pCardHolderVerificationMethodResult;
            CardSequenceNumber = pCardSequenceNumber;
            CryptogramInformationData = pCryptogramInformationData;
            IssuerApplicationData = pIssuerApplicationData;
            TerminalCapabilities = pTerminalCapabilities;
            TerminalType = pTerminalType;
            TerminalVerificationResult = pTerminalVerificationResult;
            UnpredictableNumber = pUnpredictableNumber;
            EMV_TerminalTransactionQualifiers = pEMV_TerminalTransactionQualifiers;
            CurrencyCode = pCurrencyCode;
            KeySerialNumber = pKeySerialNumber;
            Track2KeySerialNumber = pTrack2KeySerialNumber;
            EncryptedTrack2 = pEncryptedTrack2;
            PINBlock = pPINBlock;
            Amount = pAmount;
            CashAmount = pCashAmount;
            ExpiryDate = pExpiryDate;
            SecurityCode = pSecurityCode;
        }

        /// <summary>
        /// The properties are declared in constructor order, and reflection-based serializers
        /// commonly write them in that order, though the runtime does not guarantee the order of
        /// properties it returns.
        /// </summary>
        public TApplicationID ApplicationID { get; set; }
        public TTransactionType TransactionType { get; set; }
        public TMode Mode { get; set; }
        public TMerchantReference MerchantReference { get; set; }
        public TDeviceMake DeviceMake { get; set; }
        public TDeviceID DeviceID { get; set; }
        public TAID AID { get; set; }
        public TTVR TVR { get; set; }
        public TATC ATC { get; set; }
        public TApplicationVersionNumber ApplicationVersionNumber { get; set; }
        public TARQC ARQC { get; set; }
        public TCardHolderVerificationMethodResult CardHolderVerificationMethodResult { get; set; }
        public TCardSequenceNumber CardSequenceNumber { get; set; }
        public TCryptogramInformationData CryptogramInformationData { get; set; }
        public TIssuerApplicationData IssuerApplicationData { get; set; }
        public TTerminalCapabilities TerminalCapabilities { get; set; }
        public TTerminalType TerminalType { get; set; }
        public TTerminalVerificationResult TerminalVerificationResult { get; set; }
        public TUnpredictableNumber UnpredictableNumber { get; set; }
        public TEMV_TerminalTransactionQualifiers EMV_TerminalTransactionQualifiers { get; set; }
        /// <summary>
        /// With a string type parameter, CurrencyCodes.ZAR ("710") fits here as is.
        /// </summary>
        public TCurrencyCode CurrencyCode { get; set; }
        public TKeySerialNumber KeySerialNumber { get; set; }
        public TTrack2KeySerialNumber Track2KeySerialNumber { get; set; }
        public TEncryptedTrack2 EncryptedTrack2 { get; set; }
        public TPINBlock PINBlock { get; set; }
        public TAmount Amount { get; set; }
        public TCashAmount CashAmount { get; set; }
        public TExpiryDate ExpiryDate { get; set; }
        public TSecurityCode SecurityCode { get; set; }
    }

    /// <summary>
    /// The Transaction of a void: the payment named by its TransactionIndex.
    /// </summary>
    public class VoidRequestTransaction<TApplicationID, TTransactionType, TMode, TMerchantReference, TTransactionIndex>
    {
        /// <summary>
        /// Shares its first four fields, ApplicationID through MerchantReference, with
        /// TransactionRequest and adds only TransactionIndex, so it carries no card data.
        /// </summary>
        public VoidRequestTransaction(TApplicationID pApplicationID, TTransactionType pTransactionType, TMode pMode, TMerchantReference pMerchantReference, TTransactionIndex pTransactionIndex)
        {
            ApplicationID = pApplicationID;
            TransactionType = pTransactionType;
            Mode = pMode;
            MerchantReference = pMerchantReference;
            TransactionIndex = pTransactionIndex;
        }

        public TApplicationID ApplicationID { get; set; }
        public TTransactionType TransactionType { get; set; }
        public TMode Mode { get; set; }
        public TMerchantReference MerchantReference { get; set; }
        /// <summary>
        /// Whatever type fills TTransactionIndex, the value is stored as given; nothing checks that
        /// it names an earlier payment.
        /// </summary>
        public TTransactionIndex TransactionIndex { get; set; }
    }
}
