/*
 * Takes a card payment through a paired Bluetooth device and a bank web service client, and hosts
 * the form that drives it. LoadAll must run first: it checks the merchant id and name resolution,
 * fetches the merchant details, creates the per-attempt objects through initialise and fills the
 * device list. Each Request Payment press then opens the device, downloads a BIN list into a
 * shared static stream, starts the sale on the device, sends the card data to the gateway, returns
 * the gateway answer to the device and, depending on the result, records or voids the transaction.
 * A successful payment sets Environment.ExitCode to 1, and the close event reports that to its
 * host.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using InTheHand.Net.Sockets;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using System.Configuration;
using System.Net;
using System.Net.NetworkInformation;
using System.IO;

namespace Banking
{
    public partial class BankControl : UserControl
    {
        /// <summary>
        /// Handler signature for closing; the flag passed is true only when a successful payment
        /// earlier in the process has set Environment.ExitCode to 1.
        /// </summary>
        public delegate void delDoClose(bool pSuccess);
        public event delDoClose evDoClose;

        /// <summary>
        /// Wraps a discovered device so the combo box shows its name, because ComboBox displays
        /// each item through ToString.
        /// </summary>
        private struct BTDevice
        {
            public BluetoothDeviceInfo Device;
            public override string ToString()
            {
                return Device.DeviceName;
            }
        }

        /// <summary>
        /// Service client, created and opened anew for LoadAll and for each payment, then closed;
        /// the general error handler aborts it instead.
        /// </summary>
        private ServiceReference1.BankServiceClient mClient = null;
        /// <summary>
        /// Callback and Bluetooth transport are replaced with fresh instances by initialise after
        /// every attempt, so a payment never reuses a connection that initialise has closed.
        /// </summary>
        private DeviceCallBack mDeviceCallBack = null;
        private BlueToothCommsProvider mDeviceComms = null;
        /// <summary>
        /// Built per payment from the callback, transport and device parameters; initialise resets
        /// its status and then drops it.
        /// </summary>
        private melnolia.common.router.miura.api.MiuraDriver mMiuraDriver = null;
        /// <summary>
        /// When set, the amount box is locked and evDoClose is raised after each payment attempt
        /// that reaches the end of buttonProcess_Click.
        /// </summary>
        private bool mCloseOnCompleted = false;
        /// <summary>
        /// Merchant id passed to LoadAll; -1 until then, and any value at or below zero makes
        /// LoadAll exit the application.
        /// </summary>
        private int mVenueID = -1;
        /// <summary>
        /// Merchant details from the service; UserGroup, Name, ApplicationID, SMS and InvoiceText
        /// feed the requests and the screen.
        /// </summary>
        private LANREVO.BankClient mBankClient = null;
        /// <summary>
        /// Separate generators supply the letters and the digits of a generated reference.
        /// </summary>
        private System.Random randomText = new Random();
        private System.Random randomNumber = new Random();

        /// <summary>
        /// Static so GetInputStream can return it without a control instance; holds the BIN list of
        /// the current attempt and is null between attempts.
        /// </summary>
        private static MemoryStream mInputStream = null;
        public BankControl()
        {
            InitializeComponent();

            try
            {
                // Replaces the designer logo with logo.png from the startup folder when present;
                // any load error is swallowed, so the built-in image stays.
                if (File.Exists(Application.StartupPath + "\\logo.png"))
                    pictureBoxLogo.Image = Image.FromFile(Application.StartupPath + "\\logo.png");
            }
            catch { }

        }

        private void buttonProcess_Click(object sender, EventArgs e)
        {

            // These early checks return before the try block, so they neither reset the form nor
            // raise evDoClose.
            if (comboBoxDevice.SelectedItem == null)
            {
                addText("No device selected");
                return;
            }

            if (!IsConnectedToInternet())
            {
                MessageBox.Show(this, "This computer must be connected to the internet to use this functionality !", "Lordalia", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // mDeviceComms must already exist here, which LoadAll guarantees through its call to
            // initialise.
            if (!mDeviceComms.OpenConnection(((BTDevice)comboBoxDevice.SelectedItem).Device))
            {
                addText("Could not connect to device");
                return;
            }

            try
            {
                // Device parameters read the receipt checkboxes now, so receipts follow the choice
                // made at the moment of the press.
                string deviceParameters = GetDeviceParameters();
                mMiuraDriver = new melnolia.common.router.miura.api.MiuraDriver(mDeviceCallBack, mDeviceComms, deviceParameters);

                mClient = new ServiceReference1.BankServiceClient();
                mClient.Open();

                // Fills the reference box only when it is empty; the same text is then sent to the
                // device as the merchant reference.
                generateReference();

                ServiceReference1.HttpStatusCode pStatusCode;
                string pData = "";
                string gatewayAuthorisationRequest = "";

                // The BIN list is fetched for the merchant's user group. A failed call resets the
                // form and stops, while a successful call with a non-OK status leaves mInputStream
                // null and carries on.
                if (mClient.GetInputStream(out pStatusCode, out pData, mBankClient.UserGroup))
                {
                    if (ServiceReference1.HttpStatusCode.OK == pStatusCode)
                    {
                        StringBuilder sb = new StringBuilder();

                        JArray pArray = JArray.Parse(pData);
                        foreach (JObject pObject in pArray)
                        {
                            // Each entry becomes one line "BIN,suffix" with the suffix chosen by
                            // IsPinCard; entries whose flag is neither "0" nor "1" are skipped, so
                            // three entries flagged "0", "1" and "2" give two lines.
                            string pPinCard = Convert.ToString(pObject.GetValue("IsPinCard"));
                            switch (pPinCard)
                            {
                                case "0":
                                    sb.Append(Convert.ToString(pObject.GetValue("BIN")) + "," + "ÆÙ1\n");
                                    break;
                                case "1":
                                    sb.Append(Convert.ToString(pObject.GetValue("BIN")) + "," + "ÆÙ7\n");
                                    break;
                            }
                        }

                        // Encoded as UTF-8 so the non-ASCII suffix characters become multi-byte
                        // sequences; other code reads the result through GetInputStream.
                        mInputStream = new MemoryStream(Encoding.UTF8.GetBytes(sb.ToString()));
                    }
                }
                else
                {
                    addText("Could not load input stream");
                    initialise();
                    return;
                }

                // The device must report Status "0"; any other status is tolerated only when its
                // description is "NoPrinter", so a missing printer alone does not block a sale.
                JObject deviceStatusResponse = JObject.Parse(mMiuraDriver.queryDeviceStatus());

                if (((deviceStatusResponse[melnolia.common.router.util.ParameterKey.Status]).ToString() != "0") &&
                    (((deviceStatusResponse[melnolia.common.router.util.ParameterKey.StatusDescription]).ToString() != "NoPrinter")))
                {
                    addText("Device not ready - " + deviceStatusResponse[melnolia.common.router.util.ParameterKey.StatusDescription].ToString());
                    initialise();
                    return;
                }

                // The amount is checked only after the device query; an empty, unparsable, zero or
                // negative entry resets the form and stops.
                decimal amount = getAmount();
                if (amount <= 0)
                {
                    addText("Incorrect amount entered");
                    initialise();
                    return;
                }

                JObject transactionRequest = new JObject();
                transactionRequest.Add(melnolia.common.router.util.ParameterKey.ResultCode, "0");
                transactionRequest.Add(melnolia.common.router.util.ParameterKey.TransactionType, melnolia.common.router.util.MobilePosUtil.Sale);
                transactionRequest.Add(melnolia.common.router.util.ParameterKey.Currency, CurrencyCodes.ZAR);
                // Amount is sent in cents with no decimals: 12.50 becomes 1250.00, which the "0"
                // format writes as "1250".
                transactionRequest.Add(melnolia.common.router.util.ParameterKey.Amount, (amount * 100).ToString("0"));
                transactionRequest.Add(melnolia.common.router.util.ParameterKey.MerchantReference, textBoxReference.Text);

                // This call runs while the card is presented; cancellation, timeout and device
                // errors arrive as the exceptions caught below.
                JObject transactionStartResponse = JObject.Parse(mMiuraDriver.startTransaction(transactionRequest.ToString()));

                //miura successfully request the card details, or a conditional exception was thrown
                //write it to gateway as an authorisation.

                pData = "";

                // Defaults to "{}", so when the start status is neither "0" nor "1" the device is
                // still given a completion call and pData stays "", which skips the result
                // handling.
                String gatewayCompleteTransactionResponse = "{}";
                if (((transactionStartResponse[melnolia.common.router.util.ParameterKey.Status]).ToString() == "0") ||
                    ((transactionStartResponse[melnolia.common.router.util.ParameterKey.Status]).ToString() == "1"))
                {
                    gatewayAuthorisationRequest = BuildGatewayTransactionRequest(transactionStartResponse);

                    // On success pData holds the gateway response JSON; both the completion
                    // message and any later void request are built from it.
                    Boolean success = mClient.DoTransaction(out pStatusCode, out pData, mBankClient.UserGroup, gatewayAuthorisationRequest);

                    if (success && ServiceReference1.HttpStatusCode.OK == pStatusCode && !String.IsNullOrEmpty(pData))
                        gatewayCompleteTransactionResponse = BuildMiuraCompleteTransactionRequest(pData);
                    else
                    {
                        // Clearing pData makes the result block below be skipped, while ResultCode
                        // "9" still tells the device that the gateway failed.
                        pData = "";
                        JObject gatewayFailure = new JObject();
                        gatewayFailure[melnolia.common.router.util.ParameterKey.ResultCode] = "9";
                        gatewayCompleteTransactionResponse = gatewayFailure.ToString();
                        addText("Gateway error - " + pStatusCode);
                    }
                }

                // The device's completion reply replaces the gateway text; its codes decide the
                // outcome below.
                gatewayCompleteTransactionResponse = mMiuraDriver.completeTransaction(gatewayCompleteTransactionResponse);

                JObject completeTransactionResponse = JObject.Parse(gatewayCompleteTransactionResponse);

                // Result handling only runs when the gateway returned data.
                if (!pData.Equals(""))
                {
                    bool pVoid = false;

                    // ResultCode "0" marks success through ExitCode 1 and stores amount, merchant
                    // id, contact fields, reference and the PAN from the start response via
                    // AddTransaction under the merchant name.
                    if ((completeTransactionResponse[melnolia.common.router.util.ParameterKey.ResultCode]).ToString() == "0")
                    {
                        Environment.ExitCode = 1;
                        addText("Transaction Processed Successfully - R " + amount.ToString("0.00"));

                        LANREVO.BankTransaction pBankTransaction = new LANREVO.BankTransaction();

                        pBankTransaction.Amount = amount;
                        pBankTransaction.ClientID = mVenueID;
                        pBankTransaction.HolderEmail = textBoxEmail.Text;
                        pBankTransaction.Reference = textBoxReference.Text;
                        pBankTransaction.HolderCell = textBoxCellphone.Text;

                        pBankTransaction.CardNumber = (transactionStartResponse[melnolia.common.router.util.ParameterKey.PAN]).ToString();

                        Boolean success = mClient.AddTransaction(pBankTransaction, mBankClient.Name);
                    }
                    else if ((completeTransactionResponse[melnolia.common.router.util.ParameterKey.Status]).ToString() == "9")
                    {
                        //rollbackTransaction
                        pVoid = true;
                        // Status "9" prints all four status and result fields and marks the sale
                        // for voiding.
                        addText("Status Code - " + (completeTransactionResponse[melnolia.common.router.util.ParameterKey.Status]).ToString());
                        addText("Status Description - " + (completeTransactionResponse[melnolia.common.router.util.ParameterKey.StatusDescription]).ToString());
                        addText("Result Code - " + (completeTransactionResponse[melnolia.common.router.util.ParameterKey.ResultCode]).ToString());
                        addText("Result Description - " + (completeTransactionResponse[melnolia.common.router.util.ParameterKey.ResultDescription]).ToString());
                    }
                    else
                    {
                        // Any other outcome prints the result code and description; of the codes
                        // tested, only "9" marks a void, while "19", "6", "7", "21" and unlisted
                        // codes just end.
                        addText("Result Code - " + (completeTransactionResponse[melnolia.common.router.util.ParameterKey.ResultCode]).ToString());
                        addText("Result Description - " + (completeTransactionResponse[melnolia.common.router.util.ParameterKey.ResultDescription]).ToString());

                        if ((completeTransactionResponse[melnolia.common.router.util.ParameterKey.ResultCode]).ToString() == "19")
                        {
                            //do nothing, just close.
                        }
                        else if ((completeTransactionResponse[melnolia.common.router.util.ParameterKey.ResultCode]).ToString() == "6")
                        {
                        }
                        else if ((completeTransactionResponse[melnolia.common.router.util.ParameterKey.ResultCode]).ToString() == "7")
                        {
                        }
                        else if ((completeTransactionResponse[melnolia.common.router.util.ParameterKey.ResultCode]).ToString() == "21")
                        {
                        }
                        else if ((completeTransactionResponse[melnolia.common.router.util.ParameterKey.ResultCode]).ToString() == "9")
                        {
                            pVoid = true;
                        }
                    }

                    // The void request reads MerchantReference and TransactionIndex from the
                    // Transaction section of the gateway response still held in pData.
                    if (pVoid)
                    {
                        //rollback transaction
                        mClient.DoTransaction(out pStatusCode, out pData, mBankClient.UserGroup, BuildGatewayVoidRequest(pData));
                    }
                }

                mClient.Close();

            }
            catch (melnolia.common.router.exception.MobilePosCancelledException pMobilePosCancelledException)
            {
                // Cancellation, timeout and other device exceptions show only their message and
                // close the client gracefully.
                mClient.Close();
                addText(pMobilePosCancelledException.Message);
            }
            catch (melnolia.common.router.exception.MobilePosTimeoutException pMobilePosTimeoutException)
            {
                mClient.Close();
                addText(pMobilePosTimeoutException.Message);
            }
            catch (melnolia.common.router.exception.MobilePosException pMobilePosException)
            {
                mClient.Close();
                addText(pMobilePosException.Message);
            }
            catch (Exception pException)
            {
                // This catch can run before the client exists, hence the null check; Abort drops
                // the channel without a graceful close, and both message and stack trace go to the
                // status box.
                if (mClient != null)
                    mClient.Abort();
                addText(pException.Message);
                addText(pException.StackTrace);
            }

            // Every path that leaves the try block ends here, so the device link is closed and the
            // form cleared; in close-on-completed mode this also empties the amount just before
            // the event.
            initialise();

            if (mCloseOnCompleted)
                if (evDoClose != null) evDoClose(Environment.ExitCode == 1);
        }

        private void buttonHistory_Click(object sender, EventArgs e)
        {
            // Opens the history page through the shell's default handler for web addresses.
            Process.Start("https://www.lordalia.example/clientportal/login.aspx");
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            // Reports the success flag from ExitCode; the device connection is not touched here.
            if (evDoClose != null) evDoClose(Environment.ExitCode == 1);
        }

        private void comboBoxDevice_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Changing the device selection re-evaluates whether Request Payment is available.
            doEnable();
        }

        private void textBoxAmount_TextChanged(object sender, EventArgs e)
        {
            // Every edit of the amount re-evaluates the button; it checks only for non-empty text,
            // not for a valid number.
            doEnable();
        }

        /// <summary>
        /// Appends the text plus a blank line and scrolls to it. Off the UI thread each step is
        /// marshalled by its own Invoke call; Application.DoEvents lets the box repaint while the
        /// payment runs on the UI thread. Exceptions are swallowed so a status failure never
        /// interrupts a payment.
        /// </summary>
        private void addText(string pText)
        {
            MethodInvoker pMethod;

            try
            {
                if (InvokeRequired)
                {
                    pMethod = delegate() { this.Focus(); };
                    this.Invoke(pMethod);

                    pMethod = delegate { richTextBoxStatus.AppendText(pText + "\n\n"); };
                    this.Invoke(pMethod);

                    pMethod = delegate { richTextBoxStatus.Focus(); };
                    this.Invoke(pMethod);

                    pMethod = delegate { richTextBoxStatus.ScrollToCaret(); };
                    this.Invoke(pMethod);

                    pMethod = delegate { Application.DoEvents(); };
                    this.Invoke(pMethod);
                }
                else
                {
                    this.Focus();
                    richTextBoxStatus.AppendText(pText + "\n\n");
                    richTextBoxStatus.Focus();
                    richTextBoxStatus.ScrollToCaret();
                    Application.DoEvents();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Resets per-attempt state; LoadAll must call it before loadDevices, and
        /// buttonProcess_Click calls it after every attempt, because both depend on the transport
        /// it creates.
        /// </summary>
        private void initialise()
        {
            // The driver status is reset before the transport it was built on is closed.
            if (mMiuraDriver != null)
                mMiuraDriver.resetDeviceStatus();

            if (mDeviceComms != null)
                mDeviceComms.CloseConnection();

            mDeviceComms = new BlueToothCommsProvider();
            mDeviceCallBack = new DeviceCallBack();

            textBoxReference.Text = "";
            textBoxAmount.Text = "";
            // Convert.ToBoolean of a missing setting (null) gives false; text other than true or
            // false throws FormatException.
            checkBoxMerchantReceipt.Checked = Convert.ToBoolean(ConfigurationManager.AppSettings["MerchantReceipt"]);
            checkBoxCustomerReceipt.Checked = Convert.ToBoolean(ConfigurationManager.AppSettings["CustomerReceipt"]);

            // With close-on-completed the caller supplies the amount, so the box is locked against
            // edits.
            textBoxAmount.Enabled = !mCloseOnCompleted;

            // Cleared so GetInputStream returns null until the next attempt downloads a new list.
            mInputStream = null;
            mMiuraDriver = null;

        }

        /// <summary>
        /// Rebuilds the list inside BeginUpdate/EndUpdate and selects the first device, which fires
        /// SelectedIndexChanged and so doEnable; with no devices nothing is selected and the button
        /// stays disabled.
        /// </summary>
        private void loadDevices()
        {
            comboBoxDevice.BeginUpdate();
            comboBoxDevice.Items.Clear();

            List<BluetoothDeviceInfo> pDevices;

            pDevices = mDeviceComms.LoadDevices();

            if (pDevices.Any())
            {
                foreach (BluetoothDeviceInfo pDevice in pDevices)
                {
                    BTDevice pBT = new BTDevice();
                    pBT.Device = pDevice;

                    comboBoxDevice.Items.Add(pBT);
                }
            }

            if (comboBoxDevice.Items.Count > 0)
                comboBoxDevice.SelectedIndex = 0;

            comboBoxDevice.EndUpdate();

        }

        /// <summary>
        /// Parses with the current culture; any parse error gives 0, which the caller rejects. For
        /// example "12.50" gives 12.50, while "abc" gives 0.
        /// </summary>
        private decimal getAmount()
        {
            decimal pAmount = 0;

            try
            {
                pAmount = Convert.ToDecimal(textBoxAmount.Text);

            }
            catch
            {
                pAmount = 0;
            }

            return pAmount;
        }

        /// <summary>
        /// Builds three rounds of letter, letter, digit, nine characters such as "KQ4ZB0TM7", and
        /// only when the user left the reference empty.
        /// </summary>
        private void generateReference()
        {
            if (!String.IsNullOrEmpty(textBoxReference.Text))
                return;

            string pText = "";

            for (int l = 0; l < 3; l++)
            {
                pText += (char)('A' + randomText.Next(0, 26));
                pText += (char)('A' + randomText.Next(0, 26));
                pText += (char)('0' + randomNumber.Next(0, 10));
            }

            textBoxReference.Text = pText;
        }

        /// <summary>
        /// The button is enabled only when merchant name, user group and amount are non-empty and a
        /// device is selected; the first two are filled by LoadAll, so the button stays off before
        /// it.
        /// </summary>
        private void doEnable()
        {
            bool pEnabled = true;

            if (String.IsNullOrEmpty(textBoxMerchantName.Text))
                pEnabled = false;

            if (String.IsNullOrEmpty(textBoxUserGroup.Text))
                pEnabled = false;

            if (String.IsNullOrEmpty(textBoxAmount.Text))
                pEnabled = false;

            if (comboBoxDevice.SelectedItem == null)
                pEnabled = false;

            buttonProcess.Enabled = pEnabled;
        }
        /// <summary>
        /// Treats a successful DNS lookup of the service host as being online; any exception,
        /// including a resolution failure, returns false. Only name resolution is tested, not
        /// reachability of the service.
        /// </summary>
        private bool IsConnectedToInternet()
        {
            try
            {
                Dns.GetHostEntry("services.lordalia.example");
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Entry point the host must call once before any payment. The venue id check and the
        /// authorisation check exit the application, while the online check only returns, leaving
        /// the form unloaded.
        /// </summary>
        public void LoadAll(int pVenueID, decimal pAmount, bool pCloseOnCompleted)
        {
            mVenueID = pVenueID;

            if (mVenueID <= 0)
            {
                MessageBox.Show(this, "Merchant not found, please check the configuration.", "Lordalia", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Application.Exit();
                return;
            }

            if (!IsConnectedToInternet())
            {
                MessageBox.Show(this, "This computer must be connected to the internet to use this application !", "Lordalia", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // A short-lived client fetches the merchant details and is closed before the form is
            // filled.
            mCloseOnCompleted = pCloseOnCompleted;
            mClient = new ServiceReference1.BankServiceClient();
            mClient.Open();
            mBankClient = mClient.LoadClientDetails(mVenueID);
            mClient.Close();

            // Both ApplicationID and UserGroup are needed later for gateway and BIN-list requests,
            // so an empty one exits the application.
            if (String.IsNullOrEmpty(mBankClient.ApplicationID) || String.IsNullOrEmpty(mBankClient.UserGroup))
            {
                MessageBox.Show(this, "Merchant not authorised, please contact the support office.", "Lordalia", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Application.Exit();
                return;
            }

            textBoxMerchantName.Text = mBankClient.Name;
            textBoxUserGroup.Text = mBankClient.UserGroup;
            // The cellphone box is editable only when the merchant's SMS flag is set.
            textBoxCellphone.Enabled = mBankClient.SMS;

            // Runs before the amount is set because initialise empties the amount box; 5 passed in
            // afterwards appears as "5.00" and fires doEnable.
            initialise();

            if (pAmount > 0)
                textBoxAmount.Text = pAmount.ToString("0.00");

            // loadDevices needs the transport just created by initialise.
            loadDevices();
            // Each box is passed to SulValidateText.initialise with a number and a character-list
            // string; the amount box gets 9 and a digits-and-dot list.
            SulValidateText.initialise(textBoxCellphone, 50, "0-9,(,),-, ,+", true);
            SulValidateText.initialise(textBoxEmail, 150, "a-z,A-Z,0-9,.,&,@,_,;,-", true);
            SulValidateText.initialise(textBoxReference, 150, "a-z,A-Z,0-9,\",/,\\,+,-,±,½,¼,°,=,_,(,),{,},[,],<,>,*,&,%,$,£,¥,#,@,!,:,;,’,',`,´,“,”,., ,,,?,|,ß,ê,é,ë,è,ê,É,â,ä,à,å,Ä,ô,ö,ò,Å,á,ó,ú,û,ù,ü,Ö,Ü", true);
            SulValidateText.initialise(textBoxAmount, 9, "0-9,.", true);
        }

        /// <summary>
        /// Turns a gateway response into the completion JSON the driver expects.
        /// </summary>
        private string BuildMiuraCompleteTransactionRequest(string gatewayRequest)
        {
            var request = JObject.Parse(gatewayRequest);

            // Result is read from the top level first, falling back to Transaction.Result.
            var result = request["Result"] ?? request["Transaction"]["Result"];
            var transaction = request["Transaction"];
            // Only Status "0" counts as success; any other value returns the gateway's Code,
            // Description and Source and skips the transaction details.
            bool success = result["Status"].ToString() == "0";

            var completeTxnToMiura = new JObject();
            completeTxnToMiura[melnolia.common.router.util.ParameterKey.ResultCode] = success ? "0" : result["Code"];
            completeTxnToMiura[melnolia.common.router.util.ParameterKey.ResultDescription] = success ? "" : result["Description"];
            completeTxnToMiura[melnolia.common.router.util.ParameterKey.ResultSource] = success ? "" : result["Source"];

            if (!success)
                return completeTxnToMiura.ToString();

            // Acquirer date and time are joined with no separator between them.
            completeTxnToMiura[melnolia.common.router.util.ParameterKey.DisplayTransactionDateTime] = string.Format("{0}{1}", transaction["AcquirerDate"], transaction["AcquirerTime"]);

            // Remaining fields are copied one to one; a missing gateway field yields a null token
            // under its key.
            completeTxnToMiura[melnolia.common.router.util.ParameterKey.DisplayTransactionAmount] = transaction["DisplayAmount"];
            completeTxnToMiura[melnolia.common.router.util.ParameterKey.CashAmount] = transaction["CashAmount"];
            completeTxnToMiura[melnolia.common.router.util.ParameterKey.DisplayCurrentBalance] = transaction["DisplayCurrentBalance"];
            completeTxnToMiura[melnolia.common.router.util.ParameterKey.DisplayAvailableBalance] = transaction["DisplayAvailableBalance"];
            completeTxnToMiura[melnolia.common.router.util.ParameterKey.EMV_ResponseCode] = transaction["EMV_ResponseCode"];
            completeTxnToMiura[melnolia.common.router.util.ParameterKey.EMV_IssuerScriptTemplate1] = transaction["EMV_IssuerScriptTemplate1"];
            completeTxnToMiura[melnolia.common.router.util.ParameterKey.EMV_IssuerScriptTemplate2] = transaction["EMV_IssuerScriptTemplate2"];
            completeTxnToMiura[melnolia.common.router.util.ParameterKey.EMV_IssuerAuthenticationData] = transaction["EMV_IssuerAuthenticationData"];
            completeTxnToMiura[melnolia.common.router.util.ParameterKey.MerchantName] = transaction["MerchantName"];
            completeTxnToMiura[melnolia.common.router.util.ParameterKey.MerchantUSN] = transaction["MerchantUSN"];
            completeTxnToMiura[melnolia.common.router.util.ParameterKey.MerchantAddress] = transaction["MerchantAddress"];
            completeTxnToMiura[melnolia.common.router.util.ParameterKey.MerchantCity] = transaction["MerchantCity"];
            completeTxnToMiura[melnolia.common.router.util.ParameterKey.MerchantCountry] = transaction["MerchantCountry"];
            completeTxnToMiura[melnolia.common.router.util.ParameterKey.AuthorisationCode] = transaction["AuthorisationCode"];
            completeTxnToMiura[melnolia.common.router.util.ParameterKey.Acquirer] = transaction["Acquirer"];
            completeTxnToMiura[melnolia.common.router.util.ParameterKey.AcquirerReference] = transaction["AcquirerReference"];
            completeTxnToMiura[melnolia.common.router.util.ParameterKey.MerchantReference] = transaction["MerchantReference"];
            completeTxnToMiura[melnolia.common.router.util.ParameterKey.RequestID] = transaction["RequestID"];

            return completeTxnToMiura.ToString();
        }

        /// <summary>
        /// Fixed device settings with a 60-unit timeout and manual entry off; the receipt flags are
        /// JSON booleans, while the other values are strings.
        /// </summary>
        private string GetDeviceParameters()
        {
            JObject jsonObject = new JObject();
            jsonObject.Add(melnolia.common.router.util.ParameterKey.Timeout, "60");
            jsonObject.Add(melnolia.common.router.util.ParameterKey.AcceptManualEntry, "false");
            jsonObject.Add(melnolia.common.router.util.ParameterKey.AcceptPinCard, "true");
            jsonObject.Add(melnolia.common.router.util.ParameterKey.AcceptSignatureCard, "true");
            jsonObject.Add(melnolia.common.router.util.ParameterKey.AcceptSmartCard, "true");
            jsonObject.Add(melnolia.common.router.util.ParameterKey.PromptForCash, "false");
            jsonObject.Add(melnolia.common.router.util.ParameterKey.PromptForBudgetPeriod, "false");
            jsonObject.Add(melnolia.common.router.util.ParameterKey.PrintMerchantReceipt, checkBoxMerchantReceipt.Checked);
            jsonObject.Add(melnolia.common.router.util.ParameterKey.PrintCustomerReceipt, checkBoxCustomerReceipt.Checked);
            jsonObject.Add(melnolia.common.router.util.ParameterKey.ReceiptFormat, "html");
            jsonObject.Add(melnolia.common.router.util.ParameterKey.PromptForTip, "false");
            jsonObject.Add(melnolia.common.router.util.ParameterKey.IsDebug, "false");

            // Line endings are unified before replacement: "A\r\nB\n" becomes "A\rB\r", then
            // "A$LF$B$LF$", and one more "$LF$" is appended, giving "A$LF$B$LF$$LF$".
            if (!string.IsNullOrEmpty(mBankClient.InvoiceText))
            {
                jsonObject.Add(melnolia.common.router.util.ParameterKey.Name, "Comments");
                jsonObject.Add(melnolia.common.router.util.ParameterKey.Value, mBankClient.InvoiceText.Replace("\r\n", "\r").Replace("\n", "\r").Replace("\r", "$LF$") + "$LF$");
            }

            return jsonObject.ToString();
        }

        /// <summary>
        /// Builds a void request from the gateway response of the sale; it needs that response's
        /// Transaction section with MerchantReference and TransactionIndex.
        /// </summary>
        private string BuildGatewayVoidRequest(string gatewayResponse)
        {
            var response = JObject.Parse(gatewayResponse);

            var transaction = response["Transaction"];

            // The CertificateID comes from application settings and the ApplicationID from the
            // merchant details, matching the sale request.
            var gatewayRequest = new GatewayRequest<string, string, string, string, string, VoidRequestTransaction<string, string, string, JToken, JToken>>(
                "2.0"
                , ConfigurationManager.AppSettings["CertificateID"]
                , "Enterprise"
                , "mPress"
                , "Request"
                , new VoidRequestTransaction<string, string, string, JToken, JToken>(
                    mBankClient.ApplicationID
                    , "Credit"
                    , "Live"
                    , transaction["MerchantReference"]
                    , transaction["TransactionIndex"]
                    )
                );

            return JsonConvert.SerializeObject(gatewayRequest);
        }

        /// <summary>
        /// Maps the device's start response onto the gateway request. Constructor arguments are
        /// positional, so the order of generic type arguments and of the values must match; a shift
        /// compiles when types agree but puts a field in the wrong slot.
        /// </summary>
        private string BuildGatewayTransactionRequest(JObject transactionStartResponse)
        {
            GatewayRequest<
                string, string, string, string, string
                , TransactionRequest<
                    string, string, string
                    , JToken /*Merchant Reference*/
                    , JToken /*Device Make*/
                    , JToken /*Device ID*/
                    , JToken /*AID*/
                    , JToken /*TVR*/
                    , JToken /*ATC*/
                    , JToken /*ApplicationVersionNumber*/
                    , JToken /*ARQC*/
                    , JToken /*CardHolderVerificationMethodResult*/
                    , JToken /*CardSequenceNumber*/
                    , JToken /*CryptogramInformationData*/
                    , JToken /*IssuerApplicationData*/
                    , JToken /*TerminalCapabilities*/
                    , JToken /*TerminalType*/
                    , JToken /*TerminalVerificationResult*/
                    , JToken /*UnpredictableNumber*/
                    , JToken /*EMV_TerminalTransactionQualifiers*/
                    , string /*CurrencyCode*/
                    , JToken /*KeySerialNumber*/
                    , JToken /*Track2KeySerialNumber*/
                    , JToken /*EncryptedTrack2*/
                    , JToken /*PIN Block*/
                    , JToken /*Amount*/
                    , JToken /*Cash Amount*/
                    , string /*ExpiryDate*/
                    , JToken /*Security Code*/
                    >
                > gatewayRequest;

            // Values are read by ParameterKey, and absent keys give null tokens. Expiry is the
            // month followed by the year, or empty when the month key is absent; currency is fixed
            // to "ZAR", matching the currency sent to the device, and the amount comes from the
            // device response rather than the text box.
            gatewayRequest = new GatewayRequest<
                string, string, string, string, string
                , TransactionRequest<
                    string, string, string
                    , JToken /*Merchant Reference*/
                    , JToken /*Device Make*/
                    , JToken /*Device ID*/
                    , JToken /*AID*/
                    , JToken /*TVR*/
                    , JToken /*ATC*/
                    , JToken /*ApplicationVersionNumber*/
                    , JToken /*ARQC*/
                    , JToken /*CardHolderVerificationMethodResult*/
                    , JToken /*CardSequenceNumber*/
                    , JToken /*CryptogramInformationData*/
                    , JToken /*IssuerApplicationData*/
                    , JToken /*TerminalCapabilities*/
                    , JToken /*TerminalType*/
                    , JToken /*TerminalVerificationResult*/
                    , JToken /*UnpredictableNumber*/
                    , JToken /*EMV_TerminalTransactionQualifiers*/
                    , string /*CurrencyCode*/
                    , JToken /*KeySerialNumber*/
                    , JToken /*Track2KeySerialNumber*/
                    , JToken /*EncryptedTrack2*/
                    , JToken /*PIN Block*/
                    , JToken /*Amount*/
                    , JToken /*Cash Amount*/
                    , string /*ExpiryDate*/
                    , JToken /*Security Code*/
                    >
                >
                (
                    "2.0"
                    , ConfigurationManager.AppSettings["CertificateID"]
                    , "Enterprise"
                    , "mPress"
                    , "Request"
                    , new TransactionRequest<
                        string, string, string
                        , JToken /*Merchant Reference*/
                        , JToken /*Device Make*/
                        , JToken /*Device ID*/
                        , JToken /*AID*/
                        , JToken /*TVR*/
                        , JToken /*ATC*/
                        , JToken /*ApplicationVersionNumber*/
                        , JToken /*ARQC*/
                        , JToken /*CardHolderVerificationMethodResult*/
                        , JToken /*CardSequenceNumber*/
                        , JToken /*CryptogramInformationData*/
                        , JToken /*IssuerApplicationData*/
                        , JToken /*TerminalCapabilities*/
                        , JToken /*TerminalType*/
                        , JToken /*TerminalVerificationResult*/
                        , JToken /*UnpredictableNumber*/
                        , JToken /*EMV_TerminalTransactionQualifiers*/
                        , string /*CurrencyCode*/
                        , JToken /*KeySerialNumber*/
                        , JToken /*Track2KeySerialNumber*/
                        , JToken /*EncryptedTrack2*/
                        , JToken /*PIN Block*/
                        , JToken /*Amount*/
                        , JToken /*Cash Amount*/
                        , string /*ExpiryDate*/
                        , JToken /*Security Code*/
                        >
                        (
                            mBankClient.ApplicationID
                            , "Debit"
                            , "Live"
                            , transactionStartResponse[melnolia.common.router.util.ParameterKey.MerchantReference]
                            , transactionStartResponse[melnolia.common.router.util.ParameterKey.DeviceMake]
                            , transactionStartResponse[melnolia.common.router.util.ParameterKey.DeviceSerialNumber]
                            , transactionStartResponse[melnolia.common.router.util.ParameterKey.EMV_ApplicationIdentifier]
                            , transactionStartResponse[melnolia.common.router.util.ParameterKey.EMV_ApplicationInterchangeProfile]
                            , transactionStartResponse[melnolia.common.router.util.ParameterKey.EMV_ApplicationTransactionCounter]
                            , transactionStartResponse[melnolia.common.router.util.ParameterKey.EMV_ApplicationVersion]
                            , transactionStartResponse[melnolia.common.router.util.ParameterKey.EMV_AuthorisationRequestCryptogram]
                            , transactionStartResponse[melnolia.common.router.util.ParameterKey.EMV_CardHolderVerificationMethodResult]
                            , transactionStartResponse[melnolia.common.router.util.ParameterKey.EMV_CardSequenceNumber]
                            , transactionStartResponse[melnolia.common.router.util.ParameterKey.EMV_CryptogramInformationData]
                            , transactionStartResponse[melnolia.common.router.util.ParameterKey.EMV_IssuerApplicationData]
                            , transactionStartResponse[melnolia.common.router.util.ParameterKey.EMV_TerminalCapabilities]
                            , transactionStartResponse[melnolia.common.router.util.ParameterKey.EMV_TerminalType]
                            , transactionStartResponse[melnolia.common.router.util.ParameterKey.EMV_TerminalVerificationResult]
                            , transactionStartResponse[melnolia.common.router.util.ParameterKey.EMV_UnpredictableNumber]
                            , transactionStartResponse[melnolia.common.router.util.ParameterKey.EMV_TransactionStatusInformation]
                            , "ZAR"
                            , transactionStartResponse[melnolia.common.router.util.ParameterKey.KeySerialNumber]
                            , transactionStartResponse[melnolia.common.router.util.ParameterKey.Track2KeySerialNumber]
                            , transactionStartResponse[melnolia.common.router.util.ParameterKey.Track2]
                            , transactionStartResponse[melnolia.common.router.util.ParameterKey.PINBlock]
                            , transactionStartResponse[melnolia.common.router.util.ParameterKey.Amount]
                            , transactionStartResponse[melnolia.common.router.util.ParameterKey.CashAmount]
                            , transactionStartResponse[melnolia.common.router.util.ParameterKey.ExpiryMonth] != null ? string.Format("{0}{1}", transactionStartResponse[melnolia.common.router.util.ParameterKey.ExpiryMonth], transactionStartResponse[melnolia.common.router.util.ParameterKey.ExpiryYear]) : ""
                            , transactionStartResponse[melnolia.common.router.util.ParameterKey.CardSecurityCode]
                    )
                );

            // Serialized with Json.NET default settings.
            return JsonConvert.SerializeObject(gatewayRequest);
        }

        /// <summary>
        /// Public and static, so the BIN list of the attempt in progress can be read without a
        /// control reference; returns null before the first download and after each initialise.
        /// </summary>
        public static MemoryStream GetInputStream()
        {
            return mInputStream;
        }
    }
}
