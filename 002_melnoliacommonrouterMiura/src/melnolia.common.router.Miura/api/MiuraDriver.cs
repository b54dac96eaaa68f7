/*
 * Drives a Miura card terminal through a MiuraDevice and keeps the transaction state as a JSON
 * string in jsonProperties. queryDeviceStatus and resetDeviceStatus rebuild that string from the
 * constructor parameters. startTransaction merges request parameters and card data into it and, as
 * its last step, starts the device's authorisation wait thread. completeTransaction stops that
 * thread, merges the host response, completes any chip transaction and prints. printReceipt and
 * reprintTransaction read the same accumulated string, so calls are expected in the order query,
 * start, complete.
 */
using System;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using System.IO;
using Newtonsoft.Json.Linq;
using System.Diagnostics;


using melnolia.common.router.util;

using melnolia.common.router.miura.util;
using melnolia.common.router.miura;
using melnolia.common.router.miura.message;
using melnolia.common.router.miura.api;
using melnolia.common.router.exception;


namespace melnolia.common.router.miura.api
{
    public class MiuraDriver : MobilePos
    {
        /// <summary>
        /// Built by the constructor. The finalizer raises its stop flags and then clears this
        /// reference.
        /// </summary>
        public MiuraDevice miuraDevice;
        /// <summary>
        /// Read from the IsDebug parameter and passed on to the device and to every MiuraMessage
        /// and UnsolicitedMessage built in this class.
        /// </summary>
        bool isDebug = false;
        /// <summary>
        /// Only ever set to true, by queryDeviceStatus when the printer reports status "0".
        /// printReceipt skips device printing while it is false.
        /// </summary>
        bool isPrinterAvailable;
        /// <summary>
        /// Holds the constructor parameters and is the baseline every reset of jsonProperties
        /// starts from.
        /// </summary>
        string jsonInitialProperties = "{}";
        /// <summary>
        /// Working JSON for the current transaction. C# strings are immutable, so each MessageUtil
        /// result has to be assigned back here for a change to take effect.
        /// </summary>
        string jsonProperties = "{}";

        public MiuraDriver(
            MobilePosCallBack callback,
            CommsProvider provider,
            string jsonParameters)
            : base(callback, provider, jsonParameters)
        {
            // Timeout defaults to "60" and isDebug to "False", the text of its initial value.
            // int.Parse and bool.Parse throw on malformed text, so a bad parameter makes
            // construction fail.
            int timeout = int.Parse(MessageUtil.getProperty(jsonParameters, ParameterKey.Timeout, "60"));
            this.isDebug = bool.Parse(MessageUtil.getProperty(jsonParameters, ParameterKey.IsDebug, isDebug.ToString()));

            this.miuraDevice = new MiuraDevice(callback, provider, timeout, this.isDebug);

            // Save initial properties
            this.jsonInitialProperties = "{}";
            // Merging into an empty object stores the caller's parameters as the reset baseline.
            this.jsonInitialProperties = MessageUtil.mergeProperties(this.jsonInitialProperties, jsonParameters);
        }                

        /// <summary>
        /// Any failure, including one raised while stopping the authorisation wait, is replaced by
        /// a MobilePosException that carries no inner exception.
        /// </summary>
        public void retrieveSystemLogs()
        {
            try
            {
                this.miuraDevice.stopWaitingForAuthorisationThread();

                this.miuraDevice.getSystemLog();
            }
            catch(Exception )
            {
                throw new MobilePosException("Retrieving SystemLog failed.");

            }
        }

        /// <summary>
        /// Returns the driver to idle. It stops the authorisation wait and drops the transaction
        /// properties in favour of the constructor parameters. It then requires a non-null serial
        /// number response and shows the ready prompt. A MobilePosException passes through
        /// unchanged; anything else becomes a generic reset failure.
        /// </summary>
        public void resetDeviceStatus()
        {
            try
            {
                this.miuraDevice.stopWaitingForAuthorisationThread();

                this.jsonProperties = "{}";
                this.jsonProperties = MessageUtil.mergeProperties(this.jsonProperties, this.jsonInitialProperties);

                string serialNumberString = this.miuraDevice.getDeviceSerialNumber();
                if (serialNumberString == null)
                {
                    throw new MobilePosException("Querying of deviceserialnumber failed.");
                }

                this.miuraDevice.display(MessageUtil.centerDisplay(MessageUtil.formatDisplay(
                    MiuraDevice.PromptReady +
                    MiuraDevice.PromptTransaction),
                    22));
            }
            catch (melnolia.common.router.exception.MobilePosException ex)
            {
                throw ex;
            }
            catch (System.Exception )
            {
                throw new MobilePosException("Reset of DeviceStatus failed.");
            }
        }

        /// <summary>
        /// Checks serial number, battery, P2PE and printer, in that order. After a reset to the
        /// initial parameters, Status "0" and "Ok" are set. The first of battery or P2PE whose own
        /// Status is not "0" is merged over them and returned at once, so its status becomes the
        /// result. A missing Status key makes the string cast null and the Equals call throw, which
        /// surfaces as "Querying of DeviceStatus failed.".
        /// </summary>
        public override string queryDeviceStatus()
        {

            JObject json = null;

            try
            {                
               
                this.jsonProperties = "{}";
                this.jsonProperties = MessageUtil.mergeProperties(this.jsonProperties, this.jsonInitialProperties);


                string serialNumberString = this.miuraDevice.getDeviceSerialNumber();
                if (serialNumberString == null)
                {
                    throw new MobilePosException("Querying of deviceserialnumber failed.");
                }

                this.jsonProperties = MessageUtil.setProperty(this.jsonProperties, ParameterKey.Status, "0");
                this.jsonProperties = MessageUtil.setProperty(this.jsonProperties, ParameterKey.StatusDescription, "Ok");
                // The serial number response is JSON, and merging it adds its keys to the status
                // properties.
                this.jsonProperties = MessageUtil.mergeProperties(this.jsonProperties, serialNumberString);

                

                string batteryStatusString = this.miuraDevice.getBatteryStatus();
                if (batteryStatusString == null)
                {
                    throw new MobilePosException("Querying of battery status failed.");
                }

                json = JObject.Parse(batteryStatusString);
                if (!((String)json[ParameterKey.Status]).Equals("0"))
                {
                    this.jsonProperties = MessageUtil.mergeProperties(this.jsonProperties, batteryStatusString);
                    return this.jsonProperties;
                }

                string p2peStatusString = this.miuraDevice.getP2PEStatus();                
                if (p2peStatusString == null)
                {
                    throw new MobilePosException("Querying of P2PE status failed.");
                }

                json = JObject.Parse(p2peStatusString);
                if (!((String)json[ParameterKey.Status]).Equals("0"))
                {
                    this.jsonProperties = MessageUtil.mergeProperties(this.jsonProperties, p2peStatusString);
                    return this.jsonProperties;
                }

                string printerStatusString = this.miuraDevice.getPrinterStatus();
                if (printerStatusString == null)
                {
                    throw new MobilePosException("Querying of printer status failed.");
                }

                // Unlike battery and P2PE, a printer failure does not return early. Its status is
                // merged, a paper problem may be shown to the operator, and the method then
                // returns the properties carrying the printer status.
                json = JObject.Parse(printerStatusString);
                if (!((String)json[ParameterKey.Status]).Equals("0"))
                {
                    this.jsonProperties = MessageUtil.mergeProperties(this.jsonProperties, printerStatusString);

                    PrintError printError = PrintError.get((String)json[ParameterKey.StatusDescription]);
                    // For CheckPaper the description is shown and the call blocks until a device
                    // message arrives. Only a cancel key in an unsolicited message ends the call,
                    // as MobilePosCancelledException. Any other message lets it return the printer
                    // status.
                    if (printError == PrintError.CheckPaper)
                    {
                        this.miuraDevice.display(MessageUtil.formatCamelCase((String)json[ParameterKey.StatusDescription]));
                        byte[] bytes = this.miuraDevice.ReadFromQueue(-1);
                        MiuraMessage message = new MiuraMessage(callback, isDebug);
                        message.decodeMessage(bytes);

                        if (message.MessageType == MiuraMessageType.Unsolicited)
                        {
                            UnsolicitedMessage unsolicitedMessage = new UnsolicitedMessage(message.getInformationField(), callback, isDebug);

                            if (unsolicitedMessage.deserialize())
                            {
                                String keyPressed = unsolicitedMessage.getKeyPressed();
                                if ((keyPressed != null) && (keyPressed.Equals(UnsolicitedMessage.CANCEL_BUTTON)))
                                {
                                    throw new MobilePosCancelledException("Operation cancelled by operator.");
                                }
                            }
                        }
                    }
                } else
                {
                    // Set only on a clean printer status; printReceipt needs it before it will
                    // print on the device.
                    this.isPrinterAvailable = true;
                    
                }


            }
            catch (melnolia.common.router.exception.MobilePosCancelledException ex)
            {
                // Pass the exception on arbitarily
                throw ex;
            }
            catch (MobilePosTimeoutException ex)
            {
                // Pass the exception on arbitarily
                throw ex;
            }
            catch (MobilePosException ex)
            {
                // Pass the exception on arbitarily
                throw ex;
            }
            catch (System.Exception )
            {
                throw new MobilePosException("Querying of DeviceStatus failed.");
            }

            return this.jsonProperties;
        }
        
        /// <summary>
        /// Gathers card data and leaves it in jsonProperties for the caller to authorise. The
        /// request is merged over the current state, and tip and cash are prompted for if asked.
        /// The card is then read by swipe or by chip, or entered manually when a swipe is cancelled
        /// and manual entry is allowed. The authorisation wait thread is started only after
        /// everything succeeded, and completeTransaction stops it.
        /// </summary>
        public override string startTransaction(string jsonParameters)
        {

            Int64 cashAmount = 0;
            Int64 tipAmount = 0;
            Boolean manualEntry = false;
            string emvXmlData = null;
            string emvCardNumber;
            Int64 chargeAmount = 0;
            MagStripe magStripe = null;
            CardSupport cardSupport = null;            

            try
            {
                this.miuraDevice.ClearQueue();
                this.jsonProperties = MessageUtil.mergeProperties(this.jsonProperties, jsonParameters);

                // Defaults are MPI version "1-16", amount 0 and currency "0710". The currency then
                // goes through MessageUtil.padLeft with '0' and 4.
                String mpiVersion = MessageUtil.getProperty(this.jsonProperties, ParameterKey.MPIVersion, "1-16");
                chargeAmount = Int64.Parse(MessageUtil.getProperty(this.jsonProperties, ParameterKey.Amount, "0"));                
                String currency = MessageUtil.getProperty(this.jsonProperties, ParameterKey.Currency, "0710");
                currency = MessageUtil.padLeft(currency, '0', 4);

                Boolean promptForTip = MessageUtil.getProperty(this.jsonProperties, ParameterKey.PromptForTip, false);
                if (promptForTip)
                {
                    tipAmount = this.miuraDevice.getTipAmount(mpiVersion);
                }

                Boolean promptForCash = MessageUtil.getProperty(this.jsonProperties, ParameterKey.PromptForCash, false);
                if (promptForCash)
                {
                    cashAmount = this.miuraDevice.getCashAmount(mpiVersion);
                }

                this.jsonProperties = MessageUtil.setProperty(this.jsonProperties, ParameterKey.DeviceMake, "Miura");
                this.jsonProperties = MessageUtil.setProperty(this.jsonProperties, ParameterKey.CashAmount, cashAmount.ToString());
                this.jsonProperties = MessageUtil.setProperty(this.jsonProperties, ParameterKey.TipAmount, tipAmount.ToString());
                // Amount is replaced by the total: charge 1000, tip 150 and cash 200 give "1350".
                // chargeAmount keeps the base value, so the later sums in this method add tip and
                // cash only once.
                this.jsonProperties = MessageUtil.setProperty(this.jsonProperties, ParameterKey.Amount, (chargeAmount + tipAmount + cashAmount).ToString());
                this.jsonProperties = MessageUtil.setProperty(this.jsonProperties, "RequestSignature", true);

                this.jsonProperties = MessageUtil.setProperty(this.jsonProperties, ParameterKey.AcceptManualEntry, false);

                Boolean acceptManualEntry = MessageUtil.getProperty(this.jsonProperties, ParameterKey.AcceptManualEntry, false);
                Boolean acceptSignatureCard = MessageUtil.getProperty(this.jsonProperties, ParameterKey.AcceptSignatureCard, false);
                Boolean acceptPinCard = MessageUtil.getProperty(this.jsonProperties, ParameterKey.AcceptPinCard, false);
                Boolean acceptSmartCard = MessageUtil.getProperty(this.jsonProperties, ParameterKey.AcceptSmartCard, false);

                
                try
                {
                    // getMagStripe receives true exactly when smart cards are not accepted.
                    if (!acceptSmartCard)
                    {
                        magStripe = this.miuraDevice.getMagStripe(true);
                    }
                    else
                    {
                        magStripe = this.miuraDevice.getMagStripe(false);
                    }
                }
                catch (MobilePosCancelledException pe)
                {
                    // A cancelled swipe falls back to manual entry only when acceptManualEntry is
                    // true. Otherwise the cancellation is rethrown and the transaction ends.
                    if (acceptManualEntry)
                    {
                    
                        String securePanMannual;
                        // The number after '-' selects the path. "1-16" gives 16, which reads the
                        // card number directly. "1-18" or later first asks for a secure PAN and
                        // falls back to the plain number when that answer is null or "{}". A
                        // version with no '-' is parsed whole.
                        if (int.Parse(mpiVersion.Substring(mpiVersion.IndexOf('-') + 1)) < 18)
                        {
                            securePanMannual = this.miuraDevice.getCardNumber(mpiVersion);
                            this.jsonProperties = MessageUtil.setProperty(this.jsonProperties, ParameterKey.DottedPAN, MessageUtil.getDottedPan(securePanMannual));
                            this.jsonProperties = MessageUtil.setProperty(this.jsonProperties, ParameterKey.PAN, securePanMannual);
                        }
                        else
                        {
                            //For MPI 1.18 version and above query SecurePAN first.
                            String queryCardNumber = this.miuraDevice.getSecurePAN(mpiVersion);
                            if (queryCardNumber != null && !queryCardNumber.Equals("{}"))
                            {
                                this.jsonProperties = MessageUtil.mergeProperties(this.jsonProperties, queryCardNumber);
                            }
                            else
                            {
                                emvCardNumber = this.miuraDevice.getCardNumber(mpiVersion);
                                this.jsonProperties = MessageUtil.setProperty(this.jsonProperties, ParameterKey.DottedPAN, emvCardNumber);
                                this.jsonProperties = MessageUtil.setProperty(this.jsonProperties, ParameterKey.PAN, emvCardNumber);
                            }
                        }

                        String cardSecurityCode = this.miuraDevice.getCardSecurityCode(mpiVersion);
                        String expiryDate = this.miuraDevice.getExpiryDate(mpiVersion);

                        cardSupport = MobilePosUtil.getCardSupport(null);
                        manualEntry = true;
                        this.jsonProperties = MessageUtil.setProperty(this.jsonProperties, ParameterKey.CardSecurityCode, cardSecurityCode);
                        // Expiry is split into the first two characters and the rest, so "1227"
                        // gives month "12" and year "27". A shorter value throws and is wrapped as
                        // StartTransaction failed.
                        this.jsonProperties = MessageUtil.setProperty(this.jsonProperties, ParameterKey.ExpiryMonth, expiryDate.Substring(0, 2));
                        this.jsonProperties = MessageUtil.setProperty(this.jsonProperties, ParameterKey.ExpiryYear, expiryDate.Substring(2));
                        this.jsonProperties = MessageUtil.setProperty(this.jsonProperties, "RequestSignature", "true");
                    }
                    else
                    {
                        throw pe;
                    }
                }


                // The loop ends only by break or by exception. A swipe is processed and then
                // breaks. With no swipe, a chip transaction is started; if it returns data and
                // smart cards are accepted, the loop breaks with magStripe still null. Otherwise
                // another swipe is requested and the loop repeats.
                if (manualEntry == false)
                {                    
                    while (true)
                    {
                        if (magStripe != null)
                        {
                            // A service code resolved from the PAN against the callback's BIN
                            // range file takes priority over the one read from the stripe.
                            String resolvedServiceCode = MobilePosUtil.getServiceCode(magStripe.getPAN(), callback.callBackFileData(DataType.BIN_RANGE));
                            if (resolvedServiceCode != null)
                            {
                                cardSupport = MobilePosUtil.getCardSupport(resolvedServiceCode);
                            }
                            else
                            {
                                cardSupport = MobilePosUtil.getCardSupport(magStripe.getServiceCode());
                            }

                            if (!MobilePosUtil.isCardTypeAccepted(cardSupport, acceptPinCard, acceptSignatureCard))
                            {
                                throw new MobilePosException("Card type not accepted");
                            }

                            // Encrypted track 2 is sent together with its key serial number when
                            // present; otherwise the clear track 2 is sent.
                            if (magStripe.getEncryptedTrack2() == null)
                            {
                                this.jsonProperties = MessageUtil.setProperty(this.jsonProperties, ParameterKey.Track2, magStripe.getTrack2());
                            }
                            else
                            {
                                this.jsonProperties = MessageUtil.setProperty(this.jsonProperties, ParameterKey.Track2, magStripe.getEncryptedTrack2());
                                this.jsonProperties = MessageUtil.setProperty(this.jsonProperties, ParameterKey.Track2KeySerialNumber, magStripe.getTrack2KeySerialNumber());
                            }
                            this.jsonProperties = MessageUtil.setProperty(this.jsonProperties, ParameterKey.DottedPAN, magStripe.getPAN());
                            this.jsonProperties = MessageUtil.setProperty(this.jsonProperties, ParameterKey.PAN, magStripe.getPAN());
                            this.jsonProperties = MessageUtil.setProperty(this.jsonProperties, ParameterKey.ExpiryMonth, magStripe.getExpiryMonth().ToString());
                            this.jsonProperties = MessageUtil.setProperty(this.jsonProperties, ParameterKey.ExpiryYear, magStripe.getExpiryYear().ToString());
                            // Swiped cards request a signature exactly when the card does not
                            // support PIN. bool.ToString writes "True" or "False".
                            this.jsonProperties = MessageUtil.setProperty(this.jsonProperties, "RequestSignature", (!cardSupport.isPinSupported()).ToString());

                            // Non-PIN cards get a last-four-digits check on the device. PIN cards
                            // get a PIN block for the full total, followed by an account type
                            // prompt.
                            if (cardSupport.isPinSupported() == false)
                            {
                                this.miuraDevice.checkLast4Digits(mpiVersion, magStripe.getPAN());
                            }
                            else
                            {
                                string pan = magStripe.getPAN();
                                string cardType = MobilePosUtil.getCardType(MessageUtil.convertDottedPan(pan)).ToString();
                                PINBlock pinBlock = this.miuraDevice.getPINBlock(magStripe.getTrack2(), chargeAmount + tipAmount + cashAmount, currency, cardType);
                                // A null PIN block leaves PINBlock and KeySerialNumber unset, but
                                // the account type is still requested.
                                if (pinBlock != null)
                                {
                                    this.jsonProperties = MessageUtil.setProperty(this.jsonProperties, ParameterKey.PINBlock, pinBlock.getEncryptedPin());
                                    this.jsonProperties = MessageUtil.setProperty(this.jsonProperties, ParameterKey.KeySerialNumber, pinBlock.getKeySerialNumber());
                                }

                                String tempAcc = this.miuraDevice.getAccountType(mpiVersion);
                                this.jsonProperties = MessageUtil.setProperty(this.jsonProperties, ParameterKey.AccountType, tempAcc);
                            }
                            break;
                        }
                        else
                        {
                            // The transaction type defaults to a sale, and the chip transaction is
                            // started for the same total used in the amount property.
                            string transactionType = MessageUtil.getProperty(jsonProperties, ParameterKey.TransactionType, MobilePosUtil.Sale);
                            emvXmlData = this.miuraDevice.startEMVTransaction(chargeAmount + tipAmount + cashAmount, transactionType, currency, 2);
                            
                            if (emvXmlData != null)
                            {
                                if (acceptSmartCard)
                                {
                                    break;
                                }
                            }
                            magStripe = this.miuraDevice.getMagStripe(true);
                        }
                    }

                    // magStripe is null here only after the chip branch broke out, so emvXmlData
                    // is non-null in this block.
                    if (magStripe == null)
                    {
                        if (emvXmlData != null && !emvXmlData.Equals("{}"))
                        {
                            this.jsonProperties = MessageUtil.mergeProperties(this.jsonProperties, emvXmlData);
                        }

                        // Card support again prefers the BIN range lookup, then the chip data's
                        // ServiceCode, and finally "201".
                        String resolvedCardServiceCode = MobilePosUtil.getServiceCode(MessageUtil.getProperty<string>(emvXmlData, ParameterKey.PAN, null), callback.callBackFileData(DataType.BIN_RANGE));

                        if (resolvedCardServiceCode != null)
                        {
                            cardSupport = MobilePosUtil.getCardSupport(resolvedCardServiceCode);
                        }
                        else
                        {
                            cardSupport = MobilePosUtil.getCardSupport(MessageUtil.getProperty(emvXmlData, "ServiceCode", "201"));
                        }

                        if(MessageUtil.hasProperty(emvXmlData, ParameterKey.CustomerName))
                        {
                            // CustomerName and EMV_ApplicationLabel arrive as hex and are
                            // converted to ASCII; the name is also trimmed.
                            string customerName = MessageUtil.hexToAscii(MessageUtil.getProperty(emvXmlData, ParameterKey.CustomerName, ""));
                            this.jsonProperties = MessageUtil.setProperty(this.jsonProperties, ParameterKey.CustomerName, customerName.Trim());
                        }

                        if (MessageUtil.hasProperty(emvXmlData, ParameterKey.PAN))
                        {
                            // Each 'F' in the chip PAN becomes '*', so "5413FFFFFFFF0011" becomes
                            // "5413********0011".
                            string customerPan = MessageUtil.getProperty(emvXmlData, ParameterKey.PAN, "").Replace('F', '*');
                            this.jsonProperties = MessageUtil.setProperty(this.jsonProperties, ParameterKey.PAN, customerPan);
                        }

                        if (MessageUtil.hasProperty(emvXmlData, ParameterKey.EMV_ApplicationLabel))
                        {
                            string cardApplicationLabel = MessageUtil.hexToAscii(MessageUtil.getProperty(emvXmlData, ParameterKey.EMV_ApplicationLabel, ""));
                            this.jsonProperties = MessageUtil.setProperty(this.jsonProperties, ParameterKey.EMV_ApplicationLabel, cardApplicationLabel);
                        }
                    }
                }

                bool promptForBudgetPeriod = MessageUtil.getProperty(this.jsonProperties, ParameterKey.PromptForBudgetPeriod, false);

                var isDeclined = MessageUtil.getProperty(jsonProperties, ParameterKey.StatusDescription, "Approved").Equals("Declined", StringComparison.OrdinalIgnoreCase);

                var isTransactionSale = MessageUtil.getProperty(jsonProperties, ParameterKey.TransactionType, MobilePosUtil.Sale).Equals(MobilePosUtil.Sale);

                // A budget period is requested only when all of these hold: card support is known,
                // the card does not support PIN, the merged StatusDescription is not "Declined"
                // (compared ignoring case), PromptForBudgetPeriod is set, and the transaction is a
                // sale.
                if ((cardSupport != null) && (!cardSupport.isPinSupported()) && (!isDeclined))
                {
                    if (promptForBudgetPeriod)
                    {
                        if (isTransactionSale)
                        {
                            string budgetPeriod = this.miuraDevice.getBudgetPeriod(mpiVersion);
                            this.jsonProperties = MessageUtil.setProperty(this.jsonProperties, "BudgetPeriod", budgetPeriod);
                        }
                    }
                }


                // Reached only when every step above succeeded; any exception leaves the thread
                // unstarted.
                this.miuraDevice.startWaitingForAuthorisationThread();

            }
            catch (MobilePosTimeoutException ex)
            {
                throw ex;
            }
            catch (MobilePosCancelledException ex)
            {
                throw ex;
            }
            catch (MobilePosException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                // Exceptions other than the MobilePos ones are wrapped, with the original kept as
                // the inner exception.
                throw new MobilePosException("StartTransaction failed.", ex);
            }

            return this.jsonProperties;
        }

        /// <summary>
        /// Finishes the transaction after host authorisation. It stops the authorisation wait,
        /// merges the host response and completes any chip transaction. It then shows the result,
        /// prints receipts, restores the ready prompt and returns the properties. Display and print
        /// problems are swallowed, so only the earlier steps can fail the call.
        /// </summary>
        public override string completeTransaction(string jsonParameters)
        {
            string jsonOutputParameters = "{}";

            try
            {
                this.miuraDevice.stopWaitingForAuthorisationThread();

                this.jsonProperties = MessageUtil.mergeProperties(this.jsonProperties, jsonParameters);
               
                string emvData = null;
                // Missing host fields default to response code "91" and to empty issuer scripts
                // and authentication data.
                string responseCode = MessageUtil.getProperty(this.jsonProperties, ParameterKey.EMV_ResponseCode, "91");
                string issuerScriptTemplate1 = MessageUtil.getProperty(this.jsonProperties, ParameterKey.EMV_IssuerScriptTemplate1, "");
                string issuerScriptTemplate2 = MessageUtil.getProperty(this.jsonProperties, ParameterKey.EMV_IssuerScriptTemplate2, "");
                string issuerAuthenticationData = MessageUtil.getProperty(this.jsonProperties, ParameterKey.EMV_IssuerAuthenticationData, "");


                Boolean isDeclined = MessageUtil.getProperty(this.jsonProperties, ParameterKey.StatusDescription, "Approved").Equals("Declined", StringComparison.OrdinalIgnoreCase);
                // Chip completion runs only when an authorisation request cryptogram is present
                // and the host did not decline, so swiped and manual transactions skip it.
                if (MessageUtil.getProperty(this.jsonProperties, ParameterKey.EMV_AuthorisationRequestCryptogram, "").Trim().Length != 0)
                {
                    if (!isDeclined)
                    {
                        emvData = this.miuraDevice.completeEMVTransaction(responseCode, issuerScriptTemplate1, issuerScriptTemplate2, issuerAuthenticationData);

                        if (emvData != null && !emvData.Equals("{}"))
                        {
                            jsonOutputParameters = MessageUtil.mergeProperties(jsonOutputParameters, emvData);
                        }

                        // The card's output decides isDeclined when it carries a
                        // StatusDescription. Otherwise the fallback "False" never equals
                        // "Declined", so isDeclined stays false.
                        isDeclined = MessageUtil.getProperty(jsonOutputParameters, ParameterKey.StatusDescription, isDeclined.ToString()).Equals("Declined", StringComparison.OrdinalIgnoreCase);


                        // A host approval (ResultCode "0") that the card declines is rewritten as
                        // ResultCode "4", Declined, with source Card. With no ResultCode the
                        // default "9" leaves it untouched.
                        if (MessageUtil.getProperty(this.jsonProperties, ParameterKey.ResultCode, "9").Equals("0"))
                        {
                            if (isDeclined)
                            {
                                this.jsonProperties = MessageUtil.setProperty(this.jsonProperties, ParameterKey.ResultCode, "4");
                                this.jsonProperties = MessageUtil.setProperty(this.jsonProperties, ParameterKey.ResultDescription, "Declined");
                                this.jsonProperties = MessageUtil.setProperty(this.jsonProperties, ParameterKey.ResultSource, "Card");
                            }
                        }
                    }
                }

                this.jsonProperties = MessageUtil.mergeProperties(this.jsonProperties, jsonOutputParameters);

                try
                {
                    // Shows "Approved" for ResultCode "0", otherwise ResultDescription or "Unable
                    // to process". The 2000 ms sleep holds the result on screen for two seconds
                    // before receipts are printed.
                    String transactionResult = MessageUtil.getProperty(jsonProperties, ParameterKey.ResultCode, "9").Equals("0") ? "Approved" 
                        : MessageUtil.getProperty(jsonProperties, ParameterKey.ResultDescription, "Unable to process");
                    this.miuraDevice.display(MessageUtil.formatDisplay(transactionResult));
                    Thread.Sleep(2000);

                    // Print errors are ignored here, so the ready prompt is still shown after a
                    // failed print.
                    try
                    {
                        printReceipt();
                    }                    
                    catch(Exception )
                    { 
                        // ignore print error;                    
                    }

                    this.miuraDevice.display(MessageUtil.centerDisplay(MessageUtil.formatDisplay(
                        MiuraDevice.PromptReady +
                        MiuraDevice.PromptTransaction),
                        22));
                }
                catch (Exception )
                {
                    // ignore print error;                    
                }
            }
            catch (MobilePosTimeoutException ex)
            {
                throw ex;
            }
            catch (MobilePosCancelledException ex)
            {
                throw ex;
            }
            catch (MobilePosException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new MobilePosException("CompleteTransaction failed.", ex);
            }

            return this.jsonProperties;
        }

        /// <summary>
        /// Prints again from the properties of the last transaction after clearing the device
        /// queue, then restores the ready prompt. Anything other than timeout or cancellation,
        /// including a MobilePosException raised by printReceipt, is wrapped in a new
        /// MobilePosException.
        /// </summary>
        public override void reprintTransaction()
        {
            try
            {
                this.miuraDevice.ClearQueue();

                printReceipt();

                this.miuraDevice.display(MessageUtil.centerDisplay(MessageUtil.formatDisplay(
                    MiuraDevice.PromptReady +
                    MiuraDevice.PromptTransaction),
                    22));

            }
            catch (MobilePosTimeoutException toe)
            {
                throw toe;
            }
            catch (MobilePosCancelledException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new MobilePosException("Printing of the receipt failed.", ex);
            }
        }

        /// <summary>
        /// Fills the inherited merchantReceipt and customerReceipt streams. With ReceiptFormat
        /// "html", HTML receipts are made first, the customer one only when ResultCode is "0".
        /// Device printing follows only if isPrinterAvailable, and its text output replaces the
        /// merchant stream. The customer copy is printed only for an approved transaction, after
        /// the customer responds or the wait times out.
        /// </summary>
        private void printReceipt()
        {
            try
            {
                if (MessageUtil.getProperty(this.jsonProperties, ParameterKey.ReceiptFormat, "text").Equals("html", StringComparison.OrdinalIgnoreCase))
                {
                    this.merchantReceipt = new MemoryStream(Encoding.UTF8.GetBytes(this.miuraDevice.getHtmlReceipt(this.jsonProperties, true)));

                    if (MessageUtil.getProperty(this.jsonProperties, ParameterKey.ResultCode, "9").Equals("0"))
                    {
                        this.customerReceipt = new MemoryStream(Encoding.UTF8.GetBytes(this.miuraDevice.getHtmlReceipt(this.jsonProperties, false)));
                    }
                }

                // Without a printer, the HTML streams, if any, are the final receipts.
                if (!this.isPrinterAvailable)
                    return;

                if (MessageUtil.getProperty(this.jsonProperties, ParameterKey.PrintMerchantReceipt, true))
                {
                    this.merchantReceipt = new MemoryStream(Encoding.UTF8.GetBytes(this.miuraDevice.printReceipt(this.jsonProperties, true)));
                }

                // PrintMerchantReceipt and PrintCustomerReceipt both default to true.
                if (!MessageUtil.getProperty(this.jsonProperties, ParameterKey.PrintCustomerReceipt, true))
                    return;

                // Transaction approved 
                if (MessageUtil.getProperty(this.jsonProperties, ParameterKey.ResultCode, "9").Equals("0"))
                {
                    /*
                     * At this point all processing should be completed. The customer now asked to insert a key 
                     * to print their receipt. If they choose not to print, the transaction is complete and the 
                     * user may continue with the next transaction. 
                     */
                    this.miuraDevice.display(
                        MessageUtil.centerDisplay(
                        MessageUtil.formatDisplay(
                        MiuraDevice.PromptPressEnter +
                        MiuraDevice.PromptCustomerReceipt),
                        22));

                    try
                    {   
                        // Waits for an unsolicited message that deserializes and skips all other
                        // messages. A cancel key, matched ignoring case, returns without a
                        // customer receipt. Any other key breaks out of the loop to print it.
                        while (true)
                        {
                            byte[] bytes = this.miuraDevice.ReadFromQueue(-1);

                            MiuraMessage message = new MiuraMessage(callback, isDebug);
                            message.decodeMessage(bytes);

                            if (message.MessageType == MiuraMessageType.Unsolicited)
                            {
                                UnsolicitedMessage unsolicitedMessage = new UnsolicitedMessage(message.getInformationField(), callback, isDebug);

                                if (unsolicitedMessage.deserialize())
                                {
                                    String keyPressed = unsolicitedMessage.getKeyPressed();
                                    if ((keyPressed != null) && (keyPressed.Equals(UnsolicitedMessage.CANCEL_BUTTON, StringComparison.OrdinalIgnoreCase)))
                                    {
                                        return;
                                    }
                                    break;
                                }

                            }
                        }
                    }
                    catch (melnolia.common.router.exception.MobilePosTimeoutException)
                    {
                        // Timeout occured waiting for the user to press a button, print the customer response immediately
                    }

                    // Also reached after a timeout in the wait above.
                    this.customerReceipt = new MemoryStream(Encoding.UTF8.GetBytes(this.miuraDevice.printReceipt(this.jsonProperties, false)));
                }
            }
            catch (MobilePosTimeoutException ex)
            {
                throw ex;
            }
            catch (MobilePosCancelledException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new MobilePosException("Printing of the receipt failed.", ex);
            }
        }

        /// <summary>
        /// Sets the device's shutdown and stop-waiting flags and drops the reference. As a
        /// finalizer it runs on the garbage collector's thread, at a time the program does not
        /// control.
        /// </summary>
        ~MiuraDriver()
        {            
            if (this.miuraDevice != null)
            {
                this.miuraDevice.ShutDownMiuraDevice = true;
                this.miuraDevice.StopWaitingForAuthorisationThread = true;

                this.miuraDevice = null;
            }
        }


        /// <summary>
        /// Conditional("DEBUG") removes calls to this method when DEBUG is not defined. When
        /// present, it sends the text, prefixed with "DEBUG : ", to the callback as DEBUG_INFO, but
        /// only if a callback exists and isDebug is set.
        /// </summary>
        [Conditional("DEBUG")]
        private void DebugOutput(string t)
        {
            if (this.callback == null)
                return;
            if (!this.isDebug)
                return;
            this.callback.callBackFileData(DataType.DEBUG_INFO, new MemoryStream(Encoding.UTF8.GetBytes("DEBUG : " + t)));
        }
    }
}
