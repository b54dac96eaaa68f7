/*
 * Runs MiuraDriver end to end against a simulated terminal reached through BlueToothCommsProvider.
 * Each Session writes a card description to a temporary file, points the MIURA_CARD_FILE
 * environment variable at it, connects to the single device found and builds the driver with fixed
 * parameters and a recording callback. Tests call the driver in the order query, start, then
 * complete, reset, reprint or log retrieval. They then check the returned JSON, the status
 * messages the callback collected and the terminal log handed to it. The card file is chosen
 * through one process-wide variable, so each session is disposed before the next one is opened.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Banking;
using melnolia.common.router;
using melnolia.common.router.exception;
using melnolia.common.router.miura.api;
using melnolia.common.router.util;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Miura
{
    // The driver's commands and its error paths: MiuraDriver over Banking's BlueToothCommsProvider, whose Bluetooth link
    // (stubs/InTheHand) ends in the simulated Miura terminal presenting the card written to a card file.
    public class MiuraDriverTests
    {
        /// <summary>
        /// Key=value card description read by the simulated terminal; tests append lines such as
        /// Printer, Battery, Entry, Key, Mute or Error to change its behaviour. Start is expected
        /// to return the PAN masked to its first six and last four digits, and Expiry 2912 split
        /// into year 29 and month 12.
        /// </summary>
        const string Visa = "PAN=4000123456789010\nExpiry=2912\nName=J Smith\nLabel=VISA CREDIT\n";
        /// <summary>
        /// Two BIN lists in the bank's JSON form for the same prefix 4000, which the card's PAN
        /// starts with; they differ only in IsPinCard, and that is what separates the signature
        /// swipe test from the PIN swipe test.
        /// </summary>
        const string SignatureBins = "[{\"BIN\":\"4000\",\"IsPinCard\":0}]", PinBins = "[{\"BIN\":\"4000\",\"IsPinCard\":1}]";

        // What BankControl gives the driver: the BIN list built from the bank's JSON as BankControl.Process builds it.
        class CallBack : MobilePosCallBack
        {
            /// <summary>
            /// Newline-separated "BIN,code" lines, built once and served on every BIN request.
            /// </summary>
            readonly string bins;
            /// <summary>
            /// Every status JSON the driver reports, in arrival order; guarded by a lock because
            /// the driver runs threads of its own, such as the authorisation wait stopped in
            /// Dispose.
            /// </summary>
            public readonly List<string> Statuses = new List<string>();
            /// <summary>
            /// Text of the last system log delivered; it stays null until retrieveSystemLogs has
            /// run.
            /// </summary>
            public string Logs;

            /// <summary>
            /// Turns each JSON entry into one line: IsPinCard 0 takes the signature code, 1 takes
            /// the PIN code, and any other value adds nothing. For example,
            /// [{"BIN":"4000","IsPinCard":1}] becomes the single line "4000," plus the PIN code.
            /// </summary>
            public CallBack(string json)
            {
                var sb = new StringBuilder();
                // Convert.ToString turns the numeric IsPinCard 0 or 1 into the strings the cases
                // compare against.
                foreach (JObject o in JArray.Parse(json))
                    switch (Convert.ToString(o.GetValue("IsPinCard")))
                    {
                        case "0": sb.Append(Convert.ToString(o.GetValue("BIN")) + "," + "ÆÙ1\n"); break;
                        case "1": sb.Append(Convert.ToString(o.GetValue("BIN")) + "," + "ÆÙ7\n"); break;
                    }
                bins = sb.ToString();
            }

            public void callBackMethod(string json) { lock (Statuses) Statuses.Add(json); }
            /// <summary>
            /// Each BIN request gets a fresh stream over the same text, so no request sees a stream
            /// an earlier one has read; every other data type gets null.
            /// </summary>
            public Stream callBackFileData(DataType type) { return type == DataType.BIN ? new MemoryStream(Encoding.UTF8.GetBytes(bins)) : null; }
            /// <summary>
            /// Reads the whole stream when it carries the system log; other data types are ignored.
            /// </summary>
            public void callBackFileData(DataType type, Stream stream) { if (type == DataType.SystemLog) Logs = new StreamReader(stream).ReadToEnd(); }
        }

        // One connection to the terminal, for the card in a fresh card file; the driver set up as BankControl does.
        class Session : IDisposable
        {
            /// <summary>
            /// A fresh temporary file per session, so cards from different tests never share a
            /// file.
            /// </summary>
            readonly string file = Path.GetTempFileName();
            readonly BlueToothCommsProvider comms = new BlueToothCommsProvider();
            public readonly CallBack CallBack;
            public readonly MiuraDriver Driver;

            /// <summary>
            /// The timeout reaches the driver as a string. NoAnswerEndsInTimeout passes 2 and
            /// expects the failure within 1.5 to 10 seconds, which shows the value is in seconds.
            /// </summary>
            public Session(string cardFile, int timeout = 10, string bins = SignatureBins)
            {
                File.WriteAllText(file, cardFile);
                // Set before LoadDevices and OpenConnection, so the terminal that answers presents
                // this session's card.
                Environment.SetEnvironmentVariable("MIURA_CARD_FILE", file);
                // Single throws unless exactly one device is found, which stops the test when the
                // simulation offers none or several.
                var device = comms.LoadDevices().Single();
                Assert.StartsWith("Miura", device.DeviceName);
                Assert.True(comms.OpenConnection(device));
                CallBack = new CallBack(bins);
                // Fixed settings: manual entry and the cash, budget-period and tip prompts are
                // off, PIN, signature and smart cards are accepted, and receipts are HTML.
                var p = new JObject();
                p.Add(ParameterKey.Timeout, timeout.ToString());
                p.Add(ParameterKey.AcceptManualEntry, "false");
                p.Add(ParameterKey.AcceptPinCard, "true");
                p.Add(ParameterKey.AcceptSignatureCard, "true");
                p.Add(ParameterKey.AcceptSmartCard, "true");
                p.Add(ParameterKey.PromptForCash, "false");
                p.Add(ParameterKey.PromptForBudgetPeriod, "false");
                p.Add(ParameterKey.ReceiptFormat, "html");
                p.Add(ParameterKey.PromptForTip, "false");
                p.Add(ParameterKey.IsDebug, "false");
                // The callback and the already open connection are both given to the driver when
                // it is built.
                Driver = new MiuraDriver(CallBack, comms, p.ToString());
            }

            public JObject Query() { return JObject.Parse(Driver.queryDeviceStatus()); }
            public JObject Start(long cents) { return JObject.Parse(Driver.startTransaction(Sale(cents))); }

            /// <summary>
            /// Sends an approved gateway answer with the given issuer response code. The chip test
            /// expects 00 to end Approved with result 0, and 05 Declined with result 4.
            /// </summary>
            public JObject Complete(string responseCode)
            {
                Thread.Sleep(1000); // the gateway's time, while the terminal shows "Waiting for Authorisation"
                return JObject.Parse(Driver.completeTransaction(Gateway(responseCode)));
            }

            public void Dispose()
            {
                // The authorisation-wait thread is stopped before the link closes. After that, the
                // variable is cleared and the file deleted, so the next session starts from its
                // own card.
                Driver.miuraDevice.stopWaitingForAuthorisationThread();
                comms.CloseConnection();
                Environment.SetEnvironmentVariable("MIURA_CARD_FILE", null);
                File.Delete(file);
            }
        }

        /// <summary>
        /// Sale request with the amount in cents. Start(12345) sends Amount "12345", which the
        /// terminal log shows as amount 000000012345 with currency 0710.
        /// </summary>
        static string Sale(long cents)
        {
            var t = new JObject();
            t.Add(ParameterKey.ResultCode, "0");
            t.Add(ParameterKey.TransactionType, MobilePosUtil.Sale);
            t.Add(ParameterKey.Currency, CurrencyCodes.ZAR);
            t.Add(ParameterKey.Amount, cents.ToString());
            t.Add(ParameterKey.MerchantReference, "REF-1");
            return t.ToString();
        }

        // The gateway's answer as BankControl passes it on: approved, with the issuer's response code.
        static string Gateway(string responseCode)
        {
            var t = new JObject();
            t.Add(ParameterKey.ResultCode, "0");
            t.Add(ParameterKey.ResultDescription, "");
            t.Add(ParameterKey.ResultSource, "");
            t.Add(ParameterKey.EMV_ResponseCode, responseCode);
            t.Add(ParameterKey.AuthorisationCode, "A12345");
            t.Add(ParameterKey.MerchantName, "Test Lodge");
            t.Add(ParameterKey.DisplayTransactionAmount, "R 123.45");
            return t.ToString();
        }

        /// <summary>
        /// Returns the property as a string, or null when the key is absent.
        /// </summary>
        static string S(JObject j, string key) { return (string)j[key]; }

        [Fact]
        public void QueryDeviceStatusReadsSerialVersionsBatteryAndPrinter()
        {
            // The default card file is expected to report the serial, firmware versions and no
            // printer.
            using (var s = new Session(Visa))
            {
                var j = s.Query();
                Assert.Equal("123-4567890", S(j, ParameterKey.DeviceSerialNumber));
                Assert.Equal("1-16", S(j, ParameterKey.MPIVersion));
                Assert.Equal("7-5", S(j, ParameterKey.OSVersion));
                Assert.Equal("1", S(j, ParameterKey.Status));                       // no printer: the common case,
                Assert.Equal("NoPrinter", S(j, ParameterKey.StatusDescription));    // which BankControl accepts
                // The callback should have received the power-on status while the session was set
                // up and queried.
                Assert.Contains(s.CallBack.Statuses, x => x.Contains("Device Powered On"));
            }
            // Adding Printer=yes turns Status from 1 to 0.
            using (var s = new Session(Visa + "Printer=yes\n"))
                Assert.Equal("0", S(s.Query(), ParameterKey.Status));
            // Battery=8 is expected to produce the low-battery description with that same number.
            using (var s = new Session(Visa + "Battery=8\n"))
                Assert.Equal("Battery Level below 8", S(s.Query(), ParameterKey.StatusDescription));
        }

        [Theory]
        [InlineData("00", "0", "Approved")]
        [InlineData("05", "4", "Declined")]
        public void ChipCardIsReadThenCompletedByTheIssuersAnswer(string responseCode, string resultCode, string status)
        {
            using (var s = new Session(Visa))
            {
                // Each transaction test queries before starting, keeping the same call order
                // throughout.
                s.Query();
                var j = s.Start(12345);
                Assert.Equal("0", S(j, ParameterKey.Status));
                // 4000123456789010 keeps 400012 and 9010, with six asterisks between them.
                Assert.Equal("400012******9010", S(j, ParameterKey.PAN));
                Assert.Equal("12", S(j, ParameterKey.ExpiryMonth));
                Assert.Equal("29", S(j, ParameterKey.ExpiryYear));
                // The card file's name comes back in upper case.
                Assert.Equal("J SMITH", S(j, ParameterKey.CustomerName));
                Assert.Equal("VISA CREDIT", S(j, ParameterKey.EMV_ApplicationLabel));
                Assert.Equal("A0000000031010", S(j, ParameterKey.EMV_ApplicationIdentifier));
                Assert.Equal("80", S(j, ParameterKey.EMV_CryptogramInformationData));     // an ARQC: go online
                Assert.Matches("^[0-9A-F]{16}$", S(j, ParameterKey.EMV_AuthorisationRequestCryptogram));
                Assert.Equal("1E0300", S(j, ParameterKey.EMV_CardHolderVerificationMethodResult)); // signature
                // One or more groups of 16 hex digits, meaning whole 8-byte blocks of encrypted
                // data.
                Assert.Matches("^([0-9A-F]{16})+$", S(j, ParameterKey.Track2));          // encrypted track2
                Assert.Matches("^[0-9A-F]{20}$", S(j, ParameterKey.Track2KeySerialNumber));

                var done = s.Complete(responseCode);
                Assert.Equal(status, S(done, ParameterKey.StatusDescription));
                Assert.Equal(resultCode, S(done, ParameterKey.ResultCode));
            }
        }

        [Fact]
        public void LongApplicationLabelTakesTheLongFormLength()
        {
            string label = new string('A', 130);    // over 127 bytes: tag 50 comes with length 81 82
            // Only the label changes; the expiry and name are checked too, to show that tags after
            // the long label are still read.
            using (var s = new Session(Visa.Replace("Label=VISA CREDIT", "Label=" + label)))
            {
                s.Query();
                var j = s.Start(12345);
                Assert.Equal(label, S(j, ParameterKey.EMV_ApplicationLabel));
                Assert.Equal("12", S(j, ParameterKey.ExpiryMonth));
                Assert.Equal("J SMITH", S(j, ParameterKey.CustomerName));
            }
        }

        [Fact]
        public void CompleteAtOnceAfterStartReadsItsOwnAnswer()
        {
            for (int i = 0; i < 8; i++)     // BankControl completes at once when the start's status is neither 0 nor 1
                using (var s = new Session(Visa, timeout: 2))
                {
                    s.Query();
                    s.Start(12345);
                    // Called straight after Start, without Complete's one-second pause. The answer
                    // parsed must still be the completion's own, not a message left over from the
                    // start.
                    var done = JObject.Parse(s.Driver.completeTransaction(Gateway("00")));
                    Assert.Equal("Approved", S(done, ParameterKey.StatusDescription));
                    Assert.Equal("0", S(done, ParameterKey.ResultCode));
                }
        }

        [Fact]
        public void SwipedSignatureCardChecksTheLastFourDigits()
        {
            // Entry=swipe presents the same card as a magnetic-stripe swipe instead of a chip
            // read.
            using (var s = new Session(Visa + "Entry=swipe\n"))
            {
                s.Query();
                var j = s.Start(5000);
                Assert.Equal("400012******9010", S(j, ParameterKey.PAN));
                Assert.Equal("12", S(j, ParameterKey.ExpiryMonth));
                Assert.Equal("29", S(j, ParameterKey.ExpiryYear));
                // A swiped card listed as a signature card is expected to ask for a signature.
                Assert.Equal("True", S(j, "RequestSignature"));
                Assert.Matches("^([0-9A-F]{16})+$", S(j, ParameterKey.Track2));
                Assert.Matches("^[0-9A-F]{20}$", S(j, ParameterKey.Track2KeySerialNumber));
                Assert.Equal("0", S(s.Complete("00"), ParameterKey.ResultCode));     // no ARQC: the gateway's word stands
            }
        }

        [Fact]
        public void SwipedPinCardTakesTheOnlinePinAndAccount()
        {
            // PinBins marks 4000 as a PIN card; PIN=1234 is the PIN entered on the terminal and
            // Account=1 the account chosen.
            using (var s = new Session(Visa + "Entry=swipe\nPIN=1234\nAccount=1\n", bins: PinBins))
            {
                s.Query();
                var j = s.Start(5000);
                Assert.Matches("^[0-9A-F]{16}$", S(j, ParameterKey.PINBlock));
                Assert.Matches("^[0-9A-F]{20}$", S(j, ParameterKey.KeySerialNumber));
                // Account 1 in the card file is expected to read back as Cheque.
                Assert.Equal("Cheque", S(j, ParameterKey.AccountType));
                Assert.Equal("False", S(j, "RequestSignature"));
            }
        }

        [Fact]
        public void ResetDeviceStatusEndsTheWaitAndShowsReady()
        {
            using (var s = new Session(Visa))
            {
                s.Query();
                // The sale is started but never completed, so the terminal is left waiting when
                // the reset comes.
                s.Start(100);
                Thread.Sleep(1000);
                s.Driver.resetDeviceStatus();
                s.Driver.retrieveSystemLogs();
                var lines = s.CallBack.Logs.Split('\n');
                // The first start and the last reset are searched for, so the reset checked is one
                // that follows the transaction.
                int start = Array.FindIndex(lines, l => l.Contains("START TRANSACTION"));
                int reset = Array.FindLastIndex(lines, l => l.Contains("SOFT RESET"));
                Assert.True(start >= 0 && reset > start);
                // The ready display must appear after that reset, not merely somewhere in the log.
                Assert.Contains(lines.Skip(reset), l => l.Contains("DISPLAY Ready for Transaction"));
            }
        }

        [Fact]
        public void ResetInsideTheDisplayCycleLeavesTheNextCommandItsOwnAnswer()
        {
            using (var s = new Session(Visa, timeout: 2))
            {
                s.Query();
                s.Start(100);
                Thread.Sleep(1300);     // "Waiting for Authorisation" is up; the blank display is due
                s.Driver.resetDeviceStatus();
                s.Driver.retrieveSystemLogs();
                Assert.Contains("SOFT RESET", s.CallBack.Logs);
                // The last DISPLAY line of the whole log must be the ready prompt, so a display
                // due before the reset must not land after it.
                Assert.EndsWith("DISPLAY Ready for Transaction", s.CallBack.Logs.Split('\n').Last(l => l.Contains(" DISPLAY")));
            }
        }

        [Fact]
        public void RetrieveSystemLogsHandsTheTerminalsLogToTheCallback()
        {
            using (var s = new Session(Visa))
            {
                s.Query();
                s.Start(12345);
                s.Complete("00");
                s.Driver.retrieveSystemLogs();
                string log = s.CallBack.Logs;
                // Each stage of one session should leave its line in the log: power-on with the
                // serial, reset, start with the padded amount, approval, card removal and the
                // archive.
                Assert.Contains("POWER ON 123-4567890", log);
                Assert.Contains("SOFT RESET", log);
                Assert.Contains("START TRANSACTION amount 000000012345 currency 0710", log);
                Assert.Contains("CONTINUE TRANSACTION response code 00 APPROVED", log);
                Assert.Contains("CARD REMOVED", log);
                Assert.Contains("SYSTEM LOG archive", log);
            }
        }

        [Fact]
        public void ReprintPrintsBothReceiptsOnTheTerminalsPrinter()
        {
            using (var s = new Session(Visa + "Printer=yes\n"))
            {
                Assert.Equal("0", S(s.Query(), ParameterKey.Status));
                s.Start(12345);
                Assert.Equal("0", S(s.Complete("00"), ParameterKey.ResultCode));
                // Cleared so the reads below can only see streams set by reprintTransaction.
                s.Driver.merchantReceipt = s.Driver.customerReceipt = null;
                s.Driver.reprintTransaction();
                string merchant = new StreamReader(s.Driver.merchantReceipt).ReadToEnd();
                string customer = new StreamReader(s.Driver.customerReceipt).ReadToEnd(); // after the terminal's Enter key
                Assert.Contains("Merchant", merchant);
                Assert.Contains("Customer", customer);
                // The merchant receipt is expected to mask all but the last four digits and to
                // carry the authorisation code from the gateway answer.
                Assert.Contains("************9010", merchant);
                Assert.Contains("A12345", merchant);
            }
        }

        [Fact]
        public void CancelKeyAtTheCardPromptEndsInCancelled()
        {
            // Key=cancel presses cancel at the card prompt, and Start is expected to throw
            // MobilePosCancelledException.
            using (var s = new Session(Visa + "Key=cancel\n"))
            {
                s.Query();
                Assert.Throws<MobilePosCancelledException>(() => s.Start(100));
            }
        }

        [Fact]
        public void NoAnswerEndsInTimeout()
        {
            // Mute=yes leaves the terminal silent, and the 2-second timeout keeps the wait short.
            using (var s = new Session(Visa + "Mute=yes\n", timeout: 2))
            {
                s.Query();
                var watch = Stopwatch.StartNew();
                Assert.Throws<MobilePosTimeoutException>(() => s.Start(100));
                // The lower bound shows the timeout was actually waited out, and the upper bound
                // shows it ended well before any longer default.
                Assert.InRange(watch.Elapsed.TotalSeconds, 1.5, 10);
            }
        }

        [Fact]
        public void ErrorStatusFromTheTerminalEndsInMobilePosException()
        {
            using (var s = new Session(Visa + "Error=30\n"))
            {
                s.Query();
                var e = Assert.Throws<MobilePosException>(() => s.Start(100));  // exactly, not a subclass
                // Error=30 in the card file is expected to surface with the message ICC Read
                // error.
                Assert.Equal("ICC Read error", e.Message);
            }
        }
    }
}
