/*
 * Drives a card terminal over a byte-level comms provider. A background reader thread splits the
 * incoming byte stream into framed packets (a 3-byte header, an information field and a 1-byte
 * footer). It passes each unsolicited packet to checkUnsolicitedMessage for status callbacks and
 * then adds every completed packet to a lock-guarded queue. Most command methods follow one
 * pattern: build a command object, frame it with a MiuraMessage, send it through write, then poll
 * ReadFromQueue and skip packets until one of the wanted type deserializes. Results come back as
 * JSON strings built with JObject, as typed objects, or as receipt text; other failures are
 * wrapped in MobilePosException, while timeout and cancel exceptions mostly pass through
 * unchanged. The queue, the read timeout, the abort flag and the authorisation-display thread's
 * stop flag are shared across threads, and initDevice must start the reader before any reply can
 * be received.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using melnolia.common.router.exception;
using melnolia.common.router.miura.message;
using melnolia.common.router.miura.util;
using melnolia.common.router.util;

namespace melnolia.common.router.miura.api
{
    /// <summary>
    /// One instance serves one connected device and owns one reader thread and one packet queue.
    /// Each command method takes replies from the shared queue in arrival order, so two commands
    /// running at the same time would receive each other's packets.
    /// </summary>
    public class MiuraDevice
    {
        /// <summary>
        /// Reported as the EMV terminal type in startEMVTransaction's result instead of a value
        /// read from the card data.
        /// </summary>
        public static readonly string AttendedTerminal = "22";

        /// <summary>
        /// Compared with header byte 1, the PCB, of each incoming packet. A match sends the
        /// information field to checkUnsolicitedMessage on the reader thread before the packet is
        /// queued.
        /// </summary>
        private static readonly byte PCB_UNSOLICITED    = 0x40;

        /// <summary>
        /// Number of bytes read before the information field. Byte 2 of this header holds the
        /// information-field length, so one packet carries at most 255 information bytes.
        /// </summary>
        private const int HEADER_LENGTH = 3;

        /// <summary>
        /// Compared with getDeviceStatusValue() in checkUnsolicitedMessage. This value and
        /// DeviceRebooting both produce a status "1" callback that carries the device's own status
        /// text.
        /// </summary>
        private static readonly string DevicePoweringOff    = "0A";                                         // Device is powering off
        private static readonly string DeviceRebooting      = "0B";                                         // Device is rebooting

        /// <summary>
        /// Battery levels arrive as hex strings and are converted with base 16 before this
        /// comparison. So "0A" equals this limit and triggers the warning, while "0B" (11) does
        /// not.
        /// </summary>
        private static readonly int BatteryLevelWarning = 10;                                                // 10%

        /// <summary>
        /// Name of the device-side file that getSystemLog selects before reading it in 200-byte
        /// requests.
        /// </summary>
        private static readonly string LOG_FILE         = "mpi.log";

        /// <summary>
        /// Prompt texts shown on the device display. PromptForCardRemoval, PromptForCardSwipe,
        /// PromptForCardSwipeInsert, PromptForCardInsert and PromptReadingCard are sent by the
        /// card-handling methods in this class, and four of the others are joined in pairs.
        /// </summary>
        public static readonly string PromptForTip              = "Please Enter Tip Amount";
        public static readonly string PromptForCardRemoval      = "Please Remove Card";
        public static readonly string PromptForCardSwipeInsert  = "Please Swipe/Insert Card";
        public static readonly string PromptForCardSwipe        = "Please Swipe Card";
        public static readonly string PromptForCardInsert       = "Please Insert Card";
        public static readonly string PromptForLast4Digits      = "Enter Last 4 Digits";
        public static readonly string PromptForPinCode          = "Enter Pin Code";
        public static readonly string PromptReadingCard         = "Reading Card...";
        /// <summary>
        /// Both halves of a joined prompt start with a newline. "\nWaiting for" plus
        /// "\nAuthorisation" therefore gives two lines, each preceded by a line break, before
        /// formatDisplay and centerDisplay lay the text out. PromptReady and PromptTransaction are
        /// joined the same way in SetCardStatus.
        /// </summary>
        public static readonly string PromptWaiting             = "\nWaiting for";
        public static readonly string PromptAuthorisation       = "\nAuthorisation";
        public static readonly string PromptPressEnter          = "Press Enter for";
        public static readonly string PromptCustomerReceipt     = "\nCustomer Receipt";
        public static readonly string PromptReady               = "\nReady for";       
        public static readonly string PromptTransaction         = "\nTransaction";   

        /// <summary>
        /// Receives status JSON from checkUnsolicitedMessage and log data from getSystemLog. It is
        /// also handed to every MiuraMessage, ResponseMessage and UnsolicitedMessage this class
        /// creates.
        /// </summary>
        private MobilePosCallBack callback;

        /// <summary>
        /// Byte transport used for reading only by the reader thread and for writing only by write.
        /// All outgoing traffic goes through write, and all incoming traffic reaches callers
        /// through the queue.
        /// </summary>
        private CommsProvider provider;

        /// <summary>
        /// Background reader started once in initDevice. It loops until ShutDownMiuraDevice is set.
        /// </summary>
        private Thread deviceReadThread;
        /// <summary>
        /// Set by startWaitingForAuthorisationThread. ignoreTimeout inspects this thread's state,
        /// so while it exists, has not stopped and its stop flag is clear, read timeouts are
        /// disabled for every caller of ReadFromQueue.
        /// </summary>
        private Thread waitingForAuthorisationThread;

        /// <summary>
        /// Overwritten by the constructor. ReadFromQueue falls back to it when given -1, and
        /// startEMVTransaction passes it to abort after an approved payment.
        /// </summary>
        private int timeout = 60;                           // Timeout in seconds
        /// <summary>
        /// checkLast4Digits throws after a mismatch once its retry count has reached this value.
        /// With 3, that allows four entries in total.
        /// </summary>
        private int allowedRetries = 3;

        /// <summary>
        /// Guards queuedMessages, which the reader thread fills while ReadFromQueue and ClearQueue
        /// drain it from other threads.
        /// </summary>
        private object queueLock = new object();

        // If the comms to the device is going to be Bluetooth, then the messages will have to be long anyway so that we don't miss any data.
        private Queue<byte[]> queuedMessages = new Queue<byte[]>();

        /// <summary>
        /// Volatile, so the authorisation-display thread and ignoreTimeout see changes made by
        /// stopWaitingForAuthorisationThread and by the finalizer without taking a lock.
        /// </summary>
        internal volatile bool StopWaitingForAuthorisationThread;
        /// <summary>
        /// Checked once per loop by the reader, so the reader stops only after its current provider
        /// read returns.
        /// </summary>
        internal volatile bool ShutDownMiuraDevice;

        /// <summary>
        /// True only while abort is running. ReadFromQueue checks it so that a timeout inside
        /// abort's own reads does not call abort again.
        /// </summary>
        private bool isAbort;

        /// <summary>
        /// Passed through unchanged to every message object this class creates.
        /// </summary>
        private bool isDebug;

        /// <summary>
        /// Last ErrorCode seen when a display reply failed to deserialize in DisplayAndWait. It is
        /// reset to 0 each time the authorisation-display thread starts, and completeEMVTransaction
        /// hands it to MessageUtil.checkErrorCode first.
        /// </summary>
        private byte randomErrorCode;

        /// <summary>
        /// Stores the dependencies and then runs initDevice, so construction starts the reader
        /// thread and blocks on device replies, and it can fail with whatever initDevice throws.
        /// timeout is in seconds and must be assigned before initDevice, because the first
        /// ReadFromQueue(-1) reads it.
        /// </summary>
        public MiuraDevice(MobilePosCallBack callback, CommsProvider provider, int timeout, bool isDebug)
        {
            this.callback = callback;
            this.provider = provider;
            this.timeout = timeout;
            this.isDebug = isDebug;

            initDevice();
        }

        /// <summary>
        /// Only raises both stop flags; it joins neither thread. The reader is a background thread,
        /// so it also ends with the process.
        /// </summary>
        ~MiuraDevice()
        {
            ShutDownMiuraDevice = true;
            StopWaitingForAuthorisationThread = true;
        }
        
        /// <summary>
        /// Order matters here. The reader thread must be running before any ReadFromQueue call,
        /// because nothing else fills the queue. SetCardStatus and SetKeyboardStatus each need the
        /// queue to deliver their replies.
        /// </summary>
        internal void initDevice()
        {
            try
            {
                deviceReadThread = new Thread(new ThreadStart(DeviceReadThread));
                // IsBackground lets the process exit even while the provider read in the loop has
                // not returned.
                deviceReadThread.IsBackground = true;
                deviceReadThread.Start();

                // Waits up to the instance timeout for one packet and discards it, so it removes
                // at most one pending packet rather than emptying the queue. If nothing arrives,
                // ReadFromQueue sends an abort and throws its timeout exception, which leaves
                // initDevice through one of the catches below.
                ReadFromQueue(-1);    // Clear the queue if any

                // Enables the card reader and, if a card is already present, waits for its removal
                // before SetKeyboardStatus runs.
                SetCardStatus();
                SetKeyboardStatus();
            }
            catch (MobilePosException e) 
            {
                // MobilePosException passes through as is, so a card-status or keyboard failure
                // keeps its own message.
                throw e;
            }
            catch (Exception e) 
            {
                // Any other exception, including a timeout not derived from MobilePosException, is
                // wrapped with the initialisation message.
                throw new MobilePosException("Initialising of device failed.", e);
            }
        }   

        /// <summary>
        /// The main thread on which data is read from the Miura device.

        /// </summary>
        public void DeviceReadThread()
        {
            // Each loop reads one packet in three provider calls: the header, a buffer of len
            // information bytes, then one footer byte. If any of these reads returns 0 or less,
            // the partial packet is dropped and the next loop starts again with a fresh header
            // read.
            int bytesRead = 0;                                          // Number of bytes read into the buffer

            while (!ShutDownMiuraDevice)
            {
                // A fresh stream per loop, so bytes from an abandoned packet never leak into the
                // next one.
                var PacketBuffer = new MemoryStream();                  // Dynamic buffer in which the multiple packets will be collected
                Byte[] headerBuffer = new Byte[ HEADER_LENGTH ];        // Buffer in which the header will be read

                bytesRead = provider.read(headerBuffer);
                if (bytesRead > 0)
                {
                    // Remember this packet so that it can be included in the buffered data
                    //
                    PacketBuffer.Write(headerBuffer, 0, headerBuffer.Length);
                    
                    // Length of information field
                    //
                    // MSB First
                    int len = headerBuffer[2] & 0xFF;

                    // Collect the information field
                    //
                    Byte[] infoBuffer = new Byte[ len ];
                    // Example: a header whose third byte is 0x05 gives a 5-byte information field,
                    // so the queued packet is 3 + 5 + 1 = 9 bytes; a length byte of 0xFF gives the
                    // maximum 255-byte field.
                    bytesRead = provider.read(infoBuffer);
                    if (bytesRead > 0)
                    {
                        // PCB Check for unsolicited message
                        //
                        if (headerBuffer[1] == PCB_UNSOLICITED)
                        {
                            // Runs on this reader thread, so status callbacks are raised here,
                            // before the packet is queued. The unsolicited packet is still queued
                            // afterwards, so command methods waiting for card or key events also
                            // receive it.
                            checkUnsolicitedMessage(infoBuffer);                            
                        }

                        // Written only after any unsolicited check, so the queued bytes are the
                        // whole frame, header included, that MiuraMessage.decodeMessage later
                        // parses.
                        PacketBuffer.Write(infoBuffer, 0, infoBuffer.Length);

                        // Collect the footer
                        //
                        //  etx Int8UBE Mandatory Packet terminator. Always 0x03
                        //
                        var footerBuffer = new Byte[1];
                        // The packet is queued only after the footer read succeeds; the footer's
                        // value itself is not examined here.
                        bytesRead = provider.read(footerBuffer);
                        if (bytesRead > 0)
                        {
                            PacketBuffer.Write(footerBuffer, 0, footerBuffer.Length);

                            // ToArray copies the collected frame, so the queued array is
                            // independent of the stream that is discarded at the end of this loop.
                            Byte[] buffer = PacketBuffer.ToArray();
                            if (buffer != null)
                            {
                                lock (queueLock)
                                {
                                    // Enqueued under queueLock. ReadFromQueue dequeues in arrival
                                    // order, so callers see replies and events in the order the
                                    // device sent them.
                                    queuedMessages.Enqueue(buffer);
                                }
                            }

                            // Pauses 50 ms after each complete packet before starting the next
                            // header read.
                            System.Threading.Thread.Sleep(50);
                        }
                    }
                }
            }
        }

        // Clear dangling reponses from an aborted previous transaction
        public void ClearQueue()
        {
            // Drops every queued packet, unsolicited ones included. It uses the same lock as the
            // reader, so a packet arriving during the clear is queued after it and survives.
            lock (queueLock)
            {
                queuedMessages.Clear();
            }
        }

        /// <summary>
        /// Returns the oldest queued packet, polling until one is present, and never returns null.
        /// timeout is in seconds: -1 means the instance timeout, 0 means no limit, and no limit
        /// applies while ignoreTimeout() is true either. On timeout it sends an abort (unless it is
        /// already inside abort) and rethrows; an IOException is wrapped.
        /// </summary>
        public Byte[] ReadFromQueue(int timeout=-1)
        {
            Byte[] ret = null;

            try
            {
                // -1 is the default, so most callers get the constructor's timeout. abort passes
                // its own shorter value.
                if (timeout == -1)
                    timeout = this.timeout;

                // Example: a timeout of 60 gives 60000 ms. The product is computed as an int
                // before it is widened to double.
                double timeoutInMilliseconds = timeout * 1000;

                DateTime dateTimeStart = DateTime.Now;
                while (ret == null)
                {
                    // Re-evaluated on every poll, so starting or stopping the
                    // authorisation-display thread changes the limit for a read already in
                    // progress. The elapsed time is still measured from dateTimeStart.
                    if (!ignoreTimeout() && timeout != 0)
					{
						TimeSpan diff = DateTime.Now - dateTimeStart;
						if (diff.TotalMilliseconds > timeoutInMilliseconds)
						{
							throw new MobilePosTimeoutException("Device read timeout");
						}
					}

                    // The count check and the dequeue share one lock, so no other thread can take
                    // the packet between them.
                    lock (queueLock)
                    {
                        if (queuedMessages.Count > 0)
                            ret = queuedMessages.Dequeue();
                    }
                }

            }
            catch (MobilePosTimeoutException e)
            {
                // isAbort is true when this read belongs to abort itself, and skipping the call
                // then stops abort from starting another abort. Otherwise abort(1) sends an abort
                // command and waits up to one second for its reply before the timeout is rethrown.
                if (!isAbort)
                    abort(1);
                throw e;
            }
            catch (MobilePosCancelledException e)
            {
                // A cancellation sends an abort with a one-second wait without checking isAbort.
                abort(1);
                throw e;
            }
            catch (IOException e)
            {
                // IOException is reported as a MobilePosException that keeps the original as its
                // inner exception.
                throw new MobilePosException("Reading from queue failed", e);
            }

            return ret;
        }

        /// <summary>
        /// The thread on which the display is handled while waiting for authorisation from the host.
        /// </summary>        
        public void WaitingForAuthorisationThread()
        {
            // Any exception ends this thread silently and nothing is reported to the starter. That
            // includes a read timeout, which becomes possible again once the stop flag is set.
            try
            {
                // Cleared on each start, so completeEMVTransaction sees only an error code
                // recorded during the current wait.
                randomErrorCode = 0;

                // Alternates the centred two-line prompt with an empty display, each held for at
                // least 500 ms by DisplayAndWait. The text therefore blinks until the stop flag is
                // set.
                while (StopWaitingForAuthorisationThread == false)
                {
                    // The formatted text is centred with the 22 passed to centerDisplay, the same
                    // value SetCardStatus and getMagStripe use for their centred prompts.
                    DisplayAndWait(MessageUtil.centerDisplay(MessageUtil.formatDisplay(PromptWaiting + PromptAuthorisation), 22));
                    DisplayAndWait("");
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sends one display command, then consumes packets until a Response arrives whose
        /// deserialize does not throw, and then holds the text for 500 ms. Packets of other types
        /// are taken off the queue and dropped. A MobilePosException from deserialize records that
        /// response's ErrorCode in randomErrorCode, and the wait continues for another Response.
        /// </summary>
        private void DisplayAndWait(string displayText)
        {
            // The flag is checked only on entry. Once the command is sent, the method still waits
            // for its reply, and stopWaitingForAuthorisationThread's Join waits for that too.
            if (StopWaitingForAuthorisationThread)
                return;
            MiuraMessage message = new MiuraMessage(callback, isDebug);
            Display displayCommand = new Display(true);
            displayCommand.setDisplayText(displayText);
            // Uses the shared write, so this thread's traffic interleaves with any command sent
            // from another thread during the wait.
            write(message.prepareCommand(displayCommand));

            while (true)             
            {
                Byte[] buffer = ReadFromQueue();

                message = new MiuraMessage(callback, isDebug);
                message.decodeMessage(buffer);
                if (message.MessageType == MiuraMessageType.Response)
                {
                    ResponseMessage responseMessage = new ResponseMessage(message.getInformationField(), callback, isDebug);
                    try
                    {
                        // The boolean result of deserialize is ignored, so any Response that
                        // deserializes without throwing ends the wait.
                        responseMessage.deserialize();                   
                    }
                    catch (MobilePosException)
                    {
                        // The failed response is still consumed; continue just reads the next
                        // packet while keeping the recorded code.
                        randomErrorCode = responseMessage.ErrorCode;
                        continue;
                    }
                    break;
                }
            }

            // Keeps the current text visible for half a second before the loop sends the next
            // display command.
            Thread.Sleep(500);
        }

        /// <summary>
        /// Starts the thread on which the display is handled while waiting for authorisation from the host
        /// </summary>        
        public void startWaitingForAuthorisationThread()
        {            
            // The flag is cleared before the thread object is assigned. ignoreTimeout therefore
            // returns true as soon as the field holds the unstarted thread, and from then on every
            // ReadFromQueue caller waits without a limit. Calling this again overwrites the field
            // with the new thread.
            StopWaitingForAuthorisationThread = false;
            waitingForAuthorisationThread = new Thread(new ThreadStart(WaitingForAuthorisationThread));
            // Started as a foreground thread, the Thread default, unlike the reader thread.
            waitingForAuthorisationThread.Start();
        }

        /// <summary>
        /// Stops waitingForAuthorisationThread which displays the default prompt on the device
        /// </summary>        
        public void stopWaitingForAuthorisationThread()
        {
            // Raising the flag also makes ignoreTimeout false, so the thread's pending read is
            // again bounded by the normal timeout. Join then blocks until the current
            // DisplayAndWait cycle ends or times out. Call this before sending other commands,
            // because the thread takes packets from the same queue.
            StopWaitingForAuthorisationThread = true;
            if (waitingForAuthorisationThread != null)
                waitingForAuthorisationThread.Join();
        }

        /// <summary>
        /// Enables card swipe on the device
        /// </summary>        
        public void SetCardStatus(bool enable = true)
        {
            // Every failure in this method, timeouts included, reaches the caller as a
            // MobilePosException with the cause attached.
            try
            {
                // Sends CardStatus and treats the very next queued packet as an unsolicited
                // card-status report. If deserialize returns false, the method does nothing more.
                MiuraMessage message = new MiuraMessage(callback, isDebug);
                CardStatus cardStatus = new CardStatus(enable);
                write(message.prepareCommand(cardStatus));

                Byte[] buffer = ReadFromQueue();
                message = new MiuraMessage(callback, isDebug);
                message.decodeMessage(buffer);
                UnsolicitedMessage unsolicitedMessage = new UnsolicitedMessage(message.getInformationField(), callback, isDebug);
                if (unsolicitedMessage.deserialize())
                {
                    CardStatusResponse cardStatusResponse = unsolicitedMessage.getCardStatusResponse();
                    // A card already in the reader is handled first: the method prompts for
                    // removal until an unsolicited report says no card is present, then shows the
                    // ready prompt. With no card present, only the card-status command's exchange
                    // takes place.
                    if (cardStatusResponse.isCardPresent())
                    {
                        while (true)
                        {
                            Display displayCommand = new Display(true);
                            // Literal text equal to PromptForCardRemoval, sent without
                            // formatDisplay.
                            displayCommand.setDisplayText("Please Remove Card");
                            // Each pass re-sends the removal prompt before reading a single
                            // packet. So every packet that is not a card-removed report, the
                            // display command's own reply included, causes the prompt to be sent
                            // again.
                            write(message.prepareCommand(displayCommand));
                            buffer = ReadFromQueue();
                            message = new MiuraMessage(callback, isDebug);
                            message.decodeMessage(buffer);
                            if (message.MessageType == MiuraMessageType.Unsolicited)
                            {
                                unsolicitedMessage = new UnsolicitedMessage(message.getInformationField(), callback, isDebug);
                                if (unsolicitedMessage.deserialize())
                                {
                                    cardStatusResponse = unsolicitedMessage.getCardStatusResponse();
                                    if (cardStatusResponse != null && !cardStatusResponse.isCardPresent())
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        // Uses display, which also waits for that command's Response packet.
                        display(MessageUtil.centerDisplay(MessageUtil.formatDisplay(PromptReady + PromptTransaction), 22));
                    }
                }
            }
            catch (Exception e) 
            {
                // Wrapping here also turns a timeout from ReadFromQueue into a plain
                // MobilePosException for initDevice.
                throw new MobilePosException("Enabling of Card failed.", e);
            }
        }

        /// <summary>
        /// Enables keyboard on the device
        /// </summary>        
        public void SetKeyboardStatus(bool enable = true)
        {
            // Failures, timeouts included, are wrapped into MobilePosException with the keyboard
            // message.
            try
            {       
                // A fresh MiuraMessage frames the KeyboardStatus command; enable passes straight
                // to its constructor.
                MiuraMessage message = new MiuraMessage(callback, isDebug);
                KeyboardStatus keyboardStatus = new KeyboardStatus(enable);
                write(message.prepareCommand(keyboardStatus));

                // Parse responses here
                Byte[] buffer = ReadFromQueue();
                // The single packet read above is decoded but not inspected. Its only effect is to
                // take one reply off the queue so that the next command does not see it.
                message = new MiuraMessage(callback, isDebug);
                message.decodeMessage(buffer);
            }
            catch (Exception e) 
            {
                // Wraps every exception, including a timeout or a decode failure of the reply.
                throw new MobilePosException("Enabling of Keyboard failed.", e);
            }
        }

        /// <summary>
        /// Gets the battery information
        /// </summary>
        public String getBatteryStatus() 
        {
            // Returns JSON with Status "0" for a normal level and "1" at or below
            // BatteryLevelWarning. Any failure is wrapped in MobilePosException.
            try
            {       
                MiuraMessage message = new MiuraMessage(callback, isDebug);
                // BatteryStatus(false) is the request sent here; the meaning of its argument lies
                // in that class.
                BatteryStatus battery = new BatteryStatus(false);
                write(message.prepareCommand(battery));

                Byte[] buffer;
                ResponseMessage responseMessage;
                do
                {
                    // Keeps reading until a packet deserializes successfully as a response.
                    // Packets whose deserialize returns false are discarded.
                    buffer = ReadFromQueue();
                    message = new MiuraMessage(callback, isDebug);
                    message.decodeMessage(buffer);
                    responseMessage = new ResponseMessage(message.getInformationField(), callback, isDebug);
                }
                while (! responseMessage.deserialize());

                // BatteryLevel is a hex string: "64" gives 100 and "0A" gives 10. Convert.ToInt32
                // returns 0 for a null string, so the null test on the next line is what stops a
                // missing level from raising the warning.
                int batteryLevel = Convert.ToInt32(responseMessage.BatteryLevel, 16);
                String status = "0";
                String statusDescription = "Battery Level " + batteryLevel;
                
                // At or below the limit, the status becomes "1" and the description names the
                // measured level. Example: "05" gives "Battery Level below 5"; otherwise the text
                // is "Battery Level " plus the number.
                if (responseMessage.BatteryLevel != null && batteryLevel <= BatteryLevelWarning)
                {
                    status = "1";
                    statusDescription = "Battery Level below " + batteryLevel;
                }

                // Only the Status and StatusDescription keys are returned.
                JObject properties = new JObject();
                properties.Add(ParameterKey.Status, status);
                properties.Add(ParameterKey.StatusDescription, statusDescription);

                return properties.ToString();
            }
            catch (Exception e) 
            {
                throw new MobilePosException("Retrieval of BatteryStatus failed.", e);
            }
        }

        /// <summary>
        /// Gets the printer status
        /// </summary>
        public String getPrinterStatus() 
        {
            try
            {       
                MiuraMessage message = new MiuraMessage(callback, isDebug);
                // Print(true) is sent here as the status query, while printReceipt sends its text
                // with Print(false).
                Print print = new Print(true);
                write(message.prepareCommand(print));

                Byte[] buffer;
                ResponseMessage responseMessage;
                do
                {
                    // Same reply loop as getBatteryStatus: only a successfully deserialized
                    // response ends it.
                    buffer = ReadFromQueue();
                    message = new MiuraMessage(callback, isDebug);
                    message.decodeMessage(buffer);
                    responseMessage = new ResponseMessage(message.getInformationField(), callback, isDebug);
                }
                while (! responseMessage.deserialize());                

                JObject properties = new JObject();
                // PrintError.OK maps to status "0". Any other mapped error gives "1", with that
                // error's name as the description.
                properties.Add(ParameterKey.Status, PrintError.get(responseMessage.ErrorCode) == PrintError.OK ? "0" : "1");
                properties.Add(ParameterKey.StatusDescription, PrintError.get(responseMessage.ErrorCode).ToString());

                return properties.ToString();
            }
            catch (Exception e) 
            {
                throw new MobilePosException("Retrieval of PrinterStatus failed.", e);
            }
        }

        /// <summary>
        /// Gets the P2PE status
        /// </summary>
        public String getP2PEStatus() 
        {
            try
            {       
                MiuraMessage message = new MiuraMessage(callback, isDebug);
                // The local named print holds a P2PEStatus command, not a print command.
                P2PEStatus print = new P2PEStatus();
                write(message.prepareCommand(print));

                Byte[] buffer;
                ResponseMessage responseMessage;
                do
                {
                    buffer = ReadFromQueue();
                    message = new MiuraMessage(callback, isDebug);
                    message.decodeMessage(buffer);
                    responseMessage = new ResponseMessage(message.getInformationField(), callback, isDebug);
                }
                while (! responseMessage.deserialize());                

                JObject properties = new JObject();
                // The status is compared as the two-character string "06". Only that value yields
                // "0" and "OK"; anything else yields "1" and the encrypt-error text.
                properties.Add(ParameterKey.Status, responseMessage.P2PEStatus.Equals("06") ? "0" : "1");
                properties.Add(ParameterKey.StatusDescription, responseMessage.P2PEStatus.Equals("06") ? "OK" : "P2PE Encrypt Error");

                // A non-OK ErrorCode overrides the status byte, replacing both keys with "1" and
                // the error's name.
                if (P2PEError.get(responseMessage.ErrorCode) != P2PEError.OK)
                {
                    properties[ParameterKey.Status] = "1";
                    properties[ParameterKey.StatusDescription] = P2PEError.get(responseMessage.ErrorCode).ToString();
                }

                return properties.ToString();
            }
            catch (Exception e) 
            {
                throw new MobilePosException("Retrieval of P2PEStatus failed.", e);
            }
        }

        /// <summary>
        /// Gets the device serial number
        /// </summary>
        public String getDeviceSerialNumber() 
        {
            try
            {       
                MiuraMessage message = new MiuraMessage(callback, isDebug);
                // The serial number is read from the reply to a Reset(true) command.
                Reset reset = new Reset(true);
                write(message.prepareCommand(reset));

                Byte[] buffer;
                ResponseMessage responseMessage;
                do
                {
                    buffer = ReadFromQueue();
                    message = new MiuraMessage(callback, isDebug);
                    message.decodeMessage(buffer);
                    // Non-Response packets are skipped, and so are responses without a serial
                    // number. The loop therefore ends only on a response carrying
                    // DeviceSerialNumber, or on a read timeout.
                    if (message.MessageType == MiuraMessageType.Response)
                    {
                        responseMessage = new ResponseMessage(message.getInformationField(), callback, isDebug);

                        // Ignore ERROR_GET_CONFIG_INFO 
                        if (responseMessage.deserialize() && responseMessage.DeviceSerialNumber != null)
                        {
                            break;
                        }
                    }
                }
                while (true);

                JObject properties = new JObject();
                properties.Add(ParameterKey.DeviceSerialNumber, responseMessage.DeviceSerialNumber);
                // Configs is iterated without a null check, so the response must supply a list
                // here.
                List<Configuration> configs = responseMessage.Configs;
                
                // Each configuration whose identifier contains "MPI" or "OS", ignoring case, adds
                // its version, and an identifier containing both adds both keys. JObject.Add
                // throws on a repeated key, so a second matching configuration surfaces as the
                // wrapped MobilePosException below.
                foreach (Configuration config in configs)
                {
                    if (config.identifier.IndexOf("MPI", StringComparison.OrdinalIgnoreCase) != -1)
                    {
                        properties.Add(ParameterKey.MPIVersion, config.version);
                    }
                    if (config.identifier.IndexOf("OS", StringComparison.OrdinalIgnoreCase) != -1)
                    {
                        properties.Add(ParameterKey.OSVersion, config.version);
                    }
                }

                return properties.ToString();
            }
            catch (Exception e) 
            {
                throw new MobilePosException("Retrieval of DeviceSerialNumber failed.", e);
            }
        }
        
        public String getChipTrack2Data()
        {
            try
            {       
                // Requests encrypted Track 2 data and returns it with its key serial number as
                // JSON; startEMVTransaction merges this result into its own.
                MiuraMessage message = new MiuraMessage(callback, isDebug);
                P2PEGetEncryptedData getTrack2 = new P2PEGetEncryptedData();
                getTrack2.setRequestData(new byte[] { 0x57 });                                                      // Ascii value of 'W' (Track2)
                write(message.prepareCommand(getTrack2));

                Byte[] buffer;
                ResponseMessage responseMessage;
                do
                {
                    // The loop ends only on a Response that deserializes successfully and carries
                    // a Message. Every other packet is dropped.
                    buffer = ReadFromQueue();
                    message = new MiuraMessage(callback, isDebug);
                    message.decodeMessage(buffer);
                    if (message.MessageType == MiuraMessageType.Response)
                    {
                        responseMessage = new ResponseMessage(message.getInformationField(), callback, isDebug);

                        if (responseMessage.deserialize() && responseMessage.Message != null)
                        {
                            break;
                        }
                    }
                }
                while (true);

                // P2PEData and KeySerialNumber are copied as they are, so a null in either becomes
                // a JSON null.
                JObject properties = new JObject();
                properties.Add(ParameterKey.Track2, responseMessage.P2PEData);
                properties.Add(ParameterKey.Track2KeySerialNumber, responseMessage.KeySerialNumber);

                return properties.ToString();
            }
            catch (Exception e) 
            {
                throw new MobilePosException("Retrieval of Chip Track2Data failed.", e);
            }
        }

        /// <summary>
        /// Shows the store-number prompt and returns the digits entered as text. Most numeric-entry
        /// methods below share this flow: a GetNumericData(true) command with a prompt index and
        /// number format from ConstructedPrompts, a reply parsed with the caller's mpiVersion, and
        /// an empty or missing NumericEntered treated as an operator cancel. Timeout and cancel
        /// exceptions pass through, and anything else is wrapped.
        /// </summary>
        public String getStoreNumber(string mpiVersion) 
        {
            try
            {
                MiuraMessage message = new MiuraMessage(callback, isDebug);                
                GetNumericData getStoreNumber = new GetNumericData(true);

                // The third argument is an empty string here, while the amount, cash-amount, tip
                // and budget prompts use the two-argument overload.
                getStoreNumber.setConstructedBody(
                    ConstructedPrompts.StoreNumber.promptIndex(),
                    ConstructedPrompts.StoreNumber.numberFormat(),
                    "");

                write(message.prepareCommand(getStoreNumber));

                Byte[] buffer;
                ResponseMessage responseMessage;
                do
                {
                    buffer = ReadFromQueue();
                    message = new MiuraMessage(callback, isDebug);
                    message.decodeMessage(buffer);
                    if (message.MessageType == MiuraMessageType.Response)
                    {
                        responseMessage = new ResponseMessage(message.getInformationField(), callback, isDebug, mpiVersion);
                        // mpiVersion is passed to the response parser so that it can read
                        // NumericEntered for that firmware. Only a successful deserialize ends the
                        // loop.
                        if (responseMessage.deserialize())
                        {
                            break;
                        }
                    }
                }
                while (true);

                byte[] inputBytes = responseMessage.NumericEntered;
                // A zero-length entry is the only cancel signal on this path; there is no separate
                // cancel flag.
                if (inputBytes == null || inputBytes.Length == 0)
                {
                    throw new MobilePosCancelledException("Operation cancelled by operator.");
                }
                // Decoded as UTF-8 and returned without trimming or further validation.
                return System.Text.Encoding.UTF8.GetString(inputBytes, 0, inputBytes.Length);
            }
            catch (MobilePosTimeoutException e)
            {
                throw e;
            }
            catch (MobilePosCancelledException e)
            {
                throw e;
            }
            catch (Exception e) 
            {
                // Wraps everything except the two exception types rethrown above, for example an
                // encoding failure.
                throw new MobilePosException("Retrieval of Store Number failed.", e);
            }
        }

        /// <summary>
        /// Same flow as getStoreNumber, using the UserId prompt.
        /// </summary>
        public String getUserID(string mpiVersion) 
        {
            try
            {
                MiuraMessage message = new MiuraMessage(callback, isDebug);                
                GetNumericData getUserID = new GetNumericData(true);

                // Prompt index and number format come from the UserId entry of ConstructedPrompts,
                // with an empty third argument.
                getUserID.setConstructedBody(
                    ConstructedPrompts.UserId.promptIndex(),
                    ConstructedPrompts.UserId.numberFormat(),
                    "");

                write(message.prepareCommand(getUserID));

                Byte[] buffer;
                ResponseMessage responseMessage;
                do
                {
                    buffer = ReadFromQueue();
                    message = new MiuraMessage(callback, isDebug);
                    message.decodeMessage(buffer);
                    if (message.MessageType == MiuraMessageType.Response)
                    {
                        responseMessage = new ResponseMessage(message.getInformationField(), callback, isDebug, mpiVersion);
                        if (responseMessage.deserialize())
                        {
                            break;
                        }
                    }
                }
                while (true);

                // An empty entry raises the cancel exception, which the matching catch below
                // rethrows unchanged.
                byte[] inputBytes = responseMessage.NumericEntered;
                if (inputBytes == null || inputBytes.Length == 0)
                {
                    throw new MobilePosCancelledException("Operation cancelled by operator.");
                }
                return System.Text.Encoding.UTF8.GetString(inputBytes, 0, inputBytes.Length);
            }
            catch (MobilePosTimeoutException e)
            {
                throw e;
            }
            catch (MobilePosCancelledException e)
            {
                throw e;
            }
            catch (Exception e) 
            {
                throw new MobilePosException("Retrieval of User Id failed.", e);
            }
        }

        /// <summary>
        /// Same flow as getStoreNumber, using the TableNumber prompt.
        /// </summary>
        public String getTableNumber(string mpiVersion) 
        {
            try
            {
                MiuraMessage message = new MiuraMessage(callback, isDebug);                
                GetNumericData getTableNumber = new GetNumericData(true);

                // Only the ConstructedPrompts entry differs from getUserID; the reply handling is
                // identical.
                getTableNumber.setConstructedBody(
                    ConstructedPrompts.TableNumber.promptIndex(), 
                    ConstructedPrompts.TableNumber.numberFormat(),
                    "");

                write(message.prepareCommand(getTableNumber));

                Byte[] buffer;
                ResponseMessage responseMessage;
                do
                {
                    buffer = ReadFromQueue();
                    message = new MiuraMessage(callback, isDebug);
                    message.decodeMessage(buffer);
                    if (message.MessageType == MiuraMessageType.Response)
                    {
                        responseMessage = new ResponseMessage(message.getInformationField(), callback, isDebug, mpiVersion);
                        if (responseMessage.deserialize())
                        {
                            break;
                        }
                    }
                }
                while (true);

                // Returns the entered text as is; no range or format check is made here.
                byte[] inputBytes = responseMessage.NumericEntered;
                if (inputBytes == null || inputBytes.Length == 0)
                {
                    throw new MobilePosCancelledException("Operation cancelled by operator.");
                }
                return System.Text.Encoding.UTF8.GetString(inputBytes, 0, inputBytes.Length);
            }
            catch (MobilePosTimeoutException e)
            {
                throw e;
            }
            catch (MobilePosCancelledException e)
            {
                throw e;
            }
            catch (Exception e) 
            {
                throw new MobilePosException("Retrieval of Table Number failed.", e);
            }
        }

        /// <summary>
        /// Same flow as getStoreNumber, using the CheckNumber prompt.
        /// </summary>
        public String getCheckNumber(string mpiVersion) 
        {
            try
            {
                MiuraMessage message = new MiuraMessage(callback, isDebug);
                GetNumericData getCheckNumber = new GetNumericData(true);

                // The prompt index and number format decide what the device accepts; this method
                // only reads back NumericEntered.
                getCheckNumber.setConstructedBody(
                    ConstructedPrompts.CheckNumber.promptIndex(), 
                    ConstructedPrompts.CheckNumber.numberFormat(),
                    "");

                write(message.prepareCommand(getCheckNumber));

                Byte[] buffer;
                ResponseMessage responseMessage;
                do
                {
                    buffer = ReadFromQueue();
                    message = new MiuraMessage(callback, isDebug);
                    message.decodeMessage(buffer);
                    if (message.MessageType == MiuraMessageType.Response)
                    {
                        responseMessage = new ResponseMessage(message.getInformationField(), callback, isDebug, mpiVersion);
                        if (responseMessage.deserialize())
                        {
                            break;
                        }
                    }
                }
                while (true);

                // Cancellation is detected only by an empty entry, as in the other numeric
                // prompts.
                byte[] inputBytes = responseMessage.NumericEntered;
                if (inputBytes == null || inputBytes.Length == 0)
                {
                    throw new MobilePosCancelledException("Operation cancelled by operator.");
                }
                return System.Text.Encoding.UTF8.GetString(inputBytes, 0, inputBytes.Length);
            }
            catch (MobilePosTimeoutException e)
            {
                throw e;
            }
            catch (MobilePosCancelledException e)
            {
                throw e;
            }
            catch (Exception e) 
            {
                throw new MobilePosException("Retrieval of Check Number failed.", e);
            }
        }

        /// <summary>
        /// Returns the entered cash amount as a whole number with every dot removed.
        /// </summary>
        public long getCashAmount(string mpiVersion) 
        {
            try
            {
                MiuraMessage message = new MiuraMessage(callback, isDebug);
                GetNumericData cashAmount = new GetNumericData(true);

                // Two-argument overload, the same as getAmount and getTipAmount.
                cashAmount.setConstructedBody(
                    ConstructedPrompts.CashAmount.promptIndex(), 
                    ConstructedPrompts.CashAmount.numberFormat());
                
                write(message.prepareCommand(cashAmount));

                Byte[] buffer;
                ResponseMessage responseMessage;
                do
                {
                    buffer = ReadFromQueue();
                    message = new MiuraMessage(callback, isDebug);
                    message.decodeMessage(buffer);
                    if (message.MessageType == MiuraMessageType.Response)
                    {
                        responseMessage = new ResponseMessage(message.getInformationField(), callback, isDebug, mpiVersion);
                        if (responseMessage.deserialize())
                        {
                            break;
                        }
                    }
                }
                while (true);

                byte[] inputBytes = responseMessage.NumericEntered;
                if (inputBytes == null || inputBytes.Length == 0)
                {
                    throw new MobilePosCancelledException("Operation cancelled by operator.");
                }
                String numericValue = System.Text.Encoding.UTF8.GetString(inputBytes, 0, inputBytes.Length);
                // Example: "12.50" becomes "1250" and then 1250, while "5" stays 5. Only dots are
                // removed, so any other non-digit makes Int64.Parse throw, and that is reported as
                // MobilePosException.
                return Int64.Parse(numericValue.Replace(".", ""));
            }
            catch (MobilePosTimeoutException e)
            {
                throw e;
            }
            catch (MobilePosCancelledException e)
            {
                throw e;
            }
            catch (Exception e) 
            {
                throw new MobilePosException("Retrieval of CashAmount failed.", e);
            }
        }

        /// <summary>
        /// Same entry and parsing as getCashAmount, using the Amount prompt.
        /// </summary>
        public long getAmount(string mpiVersion) 
        {
            try
            {                                
                MiuraMessage message = new MiuraMessage(callback, isDebug);
                GetNumericData getAmount = new GetNumericData(true);

                // Two-argument overload, unlike the text prompts that pass an empty third
                // argument.
                getAmount.setConstructedBody(
                    ConstructedPrompts.Amount.promptIndex(), 
                    ConstructedPrompts.Amount.numberFormat());

                write(message.prepareCommand(getAmount));

                Byte[] buffer;
                ResponseMessage responseMessage;
                do
                {
                    buffer = ReadFromQueue();
                    message = new MiuraMessage(callback, isDebug);
                    message.decodeMessage(buffer);
                    if (message.MessageType == MiuraMessageType.Response)
                    {
                        responseMessage = new ResponseMessage(message.getInformationField(), callback, isDebug, mpiVersion);
                        if (responseMessage.deserialize())
                        {
                            break;
                        }
                    }
                }
                while (true);

                byte[] inputBytes = responseMessage.NumericEntered;
                if (inputBytes == null || inputBytes.Length == 0)
                {
                    throw new MobilePosCancelledException("Operation cancelled by operator.");
                }
                String numericValue = System.Text.Encoding.UTF8.GetString(inputBytes, 0, inputBytes.Length);
                // Removing dots turns a formatted "100.00" into 10000; the caller receives that
                // integer.
                return Int64.Parse(numericValue.Replace(".", ""));
            }
            catch (MobilePosTimeoutException e)
            {
                throw e;
            }
            catch (MobilePosCancelledException e)
            {
                throw e;
            }
            catch (Exception e) 
            {
                throw new MobilePosException("Retrieval of Amount failed.", e);
            }
        }
                
        /// <summary>
        /// Same entry and parsing as getCashAmount, using the TipAmount prompt.
        /// </summary>
        public long getTipAmount(string mpiVersion) 
        {
            try
            {
                MiuraMessage message = new MiuraMessage(callback, isDebug);
                
                GetNumericData getTipAmount = new GetNumericData(true);

                // The tip prompt uses the two-argument overload like the other amounts.
                getTipAmount.setConstructedBody(
                    ConstructedPrompts.TipAmount.promptIndex(), 
                    ConstructedPrompts.TipAmount.numberFormat());

                write(message.prepareCommand(getTipAmount));

                Byte[] buffer;
                ResponseMessage responseMessage;
                do
                {
                    buffer = ReadFromQueue();
                    message = new MiuraMessage(callback, isDebug);
                    message.decodeMessage(buffer);
                    if (message.MessageType == MiuraMessageType.Response) 
                    {
                        responseMessage = new ResponseMessage(message.getInformationField(), callback, isDebug, mpiVersion);
                        if (responseMessage.deserialize()) 
                        {
                            break;
                        }
                    }
                }
                while (true);

                byte[] inputBytes = responseMessage.NumericEntered;
                if (inputBytes == null || inputBytes.Length == 0)
                {
                    throw new MobilePosCancelledException("Operation cancelled by operator.");
                }
                String numericValue = System.Text.Encoding.UTF8.GetString(inputBytes, 0, inputBytes.Length);
                // An empty entry never reaches this line; it is turned into a cancel exception
                // above.
                return Int64.Parse(numericValue.Replace(".", ""));                
            }
            catch (MobilePosTimeoutException e)
            {
                throw e;
            }
             catch (MobilePosCancelledException e)
            {
                throw e;
            }
           catch (Exception e) 
            {
                throw new MobilePosException("Retrieval of TipAmount failed.", e);
            }
        }

        /// <summary>
        /// Same flow as getStoreNumber, using the CardNumber prompt, and returns the digits as
        /// entered.
        /// </summary>
        public String getCardNumber(string mpiVersion) 
        {
            try
            {
                MiuraMessage message = new MiuraMessage(callback, isDebug);               
                GetNumericData getCardNumber = new GetNumericData(true);

                // Digits come back unmasked in NumericEntered and are returned as a plain string.
                getCardNumber.setConstructedBody(
                    ConstructedPrompts.CardNumber.promptIndex(), 
                    ConstructedPrompts.CardNumber.numberFormat(),
                    "");

                write(message.prepareCommand(getCardNumber));

                Byte[] buffer;
                ResponseMessage responseMessage;
                do
                {
                    buffer = ReadFromQueue();
                    message = new MiuraMessage(callback, isDebug);
                    message.decodeMessage(buffer);
                    if (message.MessageType == MiuraMessageType.Response)
                    {
                        responseMessage = new ResponseMessage(message.getInformationField(), callback, isDebug, mpiVersion);
                        if (responseMessage.deserialize())
                        {
                            break;
                        }
                    }
                }
                while (true);

                byte[] inputBytes = responseMessage.NumericEntered;
                if (inputBytes == null || inputBytes.Length == 0)
                {
                    throw new MobilePosCancelledException("Operation cancelled by operator.");
                }
                // No length or checksum test is applied to the entered card number here.
                return System.Text.Encoding.UTF8.GetString(inputBytes, 0, inputBytes.Length);
            }
            catch (MobilePosTimeoutException e)
            {
                throw e;
            }
            catch (MobilePosCancelledException e)
            {
                throw e;
            }
            catch (Exception e) 
            {
                throw new MobilePosException("Retrieval of CardNumber failed.", e);
            }
        }

        /// <summary>
        /// Asks the device for secured PAN entry and returns its dotted form, its secured form and
        /// the key serial number as JSON. Timeout and cancel exceptions pass through, and
        /// everything else is wrapped.
        /// </summary>
        public String getSecurePAN(string mpiVersion)
        {
            try
            {
                MiuraMessage message = new MiuraMessage(callback, isDebug);               
                GetSecurePAN getSecurePan = new GetSecurePAN(true);
                // The body string is passed to GetSecurePAN unchanged.
                getSecurePan.setConstructedBody("00040000");
                write(message.prepareCommand(getSecurePan));

                Byte[] buffer;
                ResponseMessage responseMessage;
                do
                {
                    buffer = ReadFromQueue();
                    message = new MiuraMessage(callback, isDebug);
                    message.decodeMessage(buffer);

                    if (message.MessageType == MiuraMessageType.Response)
                    {
                        responseMessage = new ResponseMessage(message.getInformationField(), callback, isDebug, mpiVersion);
                        if (responseMessage.deserialize())
                        {
                            string panPayload = responseMessage.DottedPAN;
                            string keySerialNumber = responseMessage.KeySerialNumber;
                            string PANSecure = responseMessage.SecurePAN;
                            // A blank dotted PAN keeps the loop reading, so only a response
                            // carrying PAN data ends the wait.
                            if (!panPayload.Trim().Equals(""))
                            {
                                break;
                            }
                        }
                    }
                }
                while (true);

                // The result values are read again from the final responseMessage left by the
                // loop.
                string panPayload1 = responseMessage.DottedPAN;
                string keySerialNumber1 = responseMessage.KeySerialNumber;
                string PANSecure1 = responseMessage.SecurePAN;


                // A missing key serial number or secured PAN is reported with the keys-not-loaded
                // message even after a dotted PAN was received.
                if (keySerialNumber1 == null || PANSecure1 == null)
                {
                    throw new MobilePosException("Track2 Keys are not loaded on device");
                }

                JObject properties = new JObject();
                properties.Add(ParameterKey.DottedPAN, panPayload1);
                properties.Add(ParameterKey.PAN, PANSecure1);
                properties.Add(ParameterKey.PANKeySerialNumber, keySerialNumber1);

                return properties.ToString();
            }
                catch (MobilePosTimeoutException e)
            {
                throw e;
            }
            catch (MobilePosCancelledException e)
            {
                throw e;
            }
            catch (Exception e) 
            {
                throw new MobilePosException("Retrieval of SecurePAN failed.", e);
            }
        }

        /// <summary>
        /// Same flow as getStoreNumber, using the ExpiryDate prompt, and returns the entered text.
        /// </summary>
        public String getExpiryDate(string mpiVersion) 
        {
            try
            {
                MiuraMessage message = new MiuraMessage(callback, isDebug);
                GetNumericData getExpirationDate = new GetNumericData(true);

                // The number format from ConstructedPrompts.ExpiryDate governs the input layout;
                // nothing here reorders or checks the digits.
                getExpirationDate.setConstructedBody(
                    ConstructedPrompts.ExpiryDate.promptIndex(), 
                    ConstructedPrompts.ExpiryDate.numberFormat(),
                    "");

                write(message.prepareCommand(getExpirationDate));

                Byte[] buffer;
                ResponseMessage responseMessage;
                do
                {
                    buffer = ReadFromQueue();
                    message = new MiuraMessage(callback, isDebug);
                    message.decodeMessage(buffer);
                    if (message.MessageType == MiuraMessageType.Response)
                    {
                        responseMessage = new ResponseMessage(message.getInformationField(), callback, isDebug, mpiVersion);
                        if (responseMessage.deserialize())
                        {
                            break;
                        }
                    }
                }
                while (true);

                byte[] inputBytes = responseMessage.NumericEntered;
                if (inputBytes == null || inputBytes.Length == 0)
                {
                    throw new MobilePosCancelledException("Operation cancelled by operator.");
                }
                // Returned as entered; unlike startEMVTransaction, no month/year split is made.
                return System.Text.Encoding.UTF8.GetString(inputBytes, 0, inputBytes.Length);
            }
            catch (MobilePosTimeoutException e)
            {
                throw e;
            }
            catch (MobilePosCancelledException e)
            {
                throw e;
            }
            catch (Exception e) 
            {
                throw new MobilePosException("Retrieval of ExpiryDate failed.", e);
            }
        }

        /// <summary>
        /// Same flow as getStoreNumber, using the CardSecurityCode prompt.
        /// </summary>
        public String getCardSecurityCode(string mpiVersion)
        {
            try
            {
                MiuraMessage message = new MiuraMessage(callback, isDebug);          
                GetNumericData cardSecurityCode = new GetNumericData(true);

                // Same three-argument call as the other text prompts.
                cardSecurityCode.setConstructedBody(
                    ConstructedPrompts.CardSecurityCode.promptIndex(), 
                    ConstructedPrompts.CardSecurityCode.numberFormat(),
                    "");

                write(message.prepareCommand(cardSecurityCode));

                Byte[] buffer;
                ResponseMessage responseMessage;
                do
                {
                    buffer = ReadFromQueue();
                    message = new MiuraMessage(callback, isDebug);
                    message.decodeMessage(buffer);
                    if (message.MessageType == MiuraMessageType.Response)
                    {
                        responseMessage = new ResponseMessage(message.getInformationField(), callback, isDebug, mpiVersion);
                        if (responseMessage.deserialize())
                        {
                            break;
                        }
                    }
                }
                while (true);

                byte[] inputBytes = responseMessage.NumericEntered;
                if (inputBytes == null || inputBytes.Length == 0)
                {
                    throw new MobilePosCancelledException("Operation cancelled by operator.");
                }
                // The code is returned as plain text to the caller.
                return System.Text.Encoding.UTF8.GetString(inputBytes, 0, inputBytes.Length);
            }
            catch (MobilePosTimeoutException e)
            {
                throw e;
            }
            catch (MobilePosCancelledException e)
            {
                throw e;
            }
            catch (Exception e) 
            {
                throw new MobilePosException("Retrieval of CardSecurityCode failed.", e);
            }
        }

        /// <summary>
        /// Unlike the earlier numeric prompts, the value is validated, and the same prompt is sent
        /// again until it passes. The loop ends only by returning, by a cancel on an empty entry,
        /// or by a read timeout.
        /// </summary>
        public String getAccountType(string mpiVersion) 
        {
            try
            {
                MiuraMessage message = new MiuraMessage(callback, isDebug);                
                GetNumericData accountType = new GetNumericData(true);

                // The command object is built once and reused for every retry below.
                accountType.setConstructedBody(
                    ConstructedPrompts.AccountType.promptIndex(), 
                    ConstructedPrompts.AccountType.numberFormat(),
                    "");

                write(message.prepareCommand(accountType));

                while (true)
                {
                    Byte[] buffer = ReadFromQueue();
                    message = new MiuraMessage(callback, isDebug);
                    message.decodeMessage(buffer);
                    if (message.MessageType == MiuraMessageType.Response)
                    {
                        ResponseMessage responseMessage = new ResponseMessage(message.getInformationField(), callback, isDebug, mpiVersion);
                        if (responseMessage.deserialize())
                        {
                            byte[] inputBytes = responseMessage.NumericEntered;
                            if (inputBytes == null || inputBytes.Length == 0)
                            {
                                throw new MobilePosCancelledException("Operation cancelled by operator.");
                            }

                            String numericValue = System.Text.Encoding.UTF8.GetString(inputBytes, 0, inputBytes.Length);

                            AccountType accountTypeValue;
                            // Enum.TryParse with ignoreCase accepts a member name in any case, and
                            // it also accepts any integer string. For an integer that matches no
                            // declared member, ToString returns the digits themselves. Text that
                            // parses neither way makes the prompt appear again.
                            if (Enum.TryParse(numericValue, true, out accountTypeValue))
                            {
                                return accountTypeValue.ToString();
                            }
                            else
                            {                                
                                // Re-sends the identical command object; its reply is read on the
                                // next pass of the loop.
                                write(message.prepareCommand(accountType));
                            }
                        }
                    }
                }
            }
            catch (MobilePosTimeoutException e)
            {
                throw e;
            }
            catch (MobilePosCancelledException e)
            {
                throw e;
            }
            catch (Exception e) 
            {
                throw new MobilePosException("Retrieval of AccountType failed.", e);
            }
        }

        /// <summary>
        /// Like getAccountType, but an empty entry returns "0" instead of cancelling. Other entries
        /// must pass MobilePosUtil.isValidBudgetPeriod, or the prompt is repeated.
        /// </summary>
        public String getBudgetPeriod(string mpiVersion)
        {
            try
            {
                MiuraMessage message = new MiuraMessage(callback, isDebug);                
                GetNumericData budgetPeriod = new GetNumericData(true);
                // Two-argument overload, the same as the amount prompts.
                budgetPeriod.setConstructedBody(
                    ConstructedPrompts.BudgetPeriod.promptIndex(), 
                    ConstructedPrompts.BudgetPeriod.numberFormat());
                write(message.prepareCommand(budgetPeriod));

                while (true)
                {
                    Byte[] buffer = ReadFromQueue();
                    message = new MiuraMessage(callback, isDebug);
                    message.decodeMessage(buffer);
                    if (message.MessageType == MiuraMessageType.Response)
                    {
                        ResponseMessage responseMessage = new ResponseMessage(message.getInformationField(), callback, isDebug, mpiVersion);
                        if (responseMessage.deserialize())
                        {
                            byte[] inputBytes = responseMessage.NumericEntered;
                            if (inputBytes == null || inputBytes.Length == 0)
                            {
                                // The empty-entry result is the string "0", not a cancel
                                // exception.
                                return "0";
                            }

                            String numericValue = System.Text.Encoding.UTF8.GetString(inputBytes, 0, inputBytes.Length);

                            // A value that fails the check re-sends the prompt and keeps waiting,
                            // with the normal read timeout still applying.
                            if (MobilePosUtil.isValidBudgetPeriod(numericValue))
                            {
                                return numericValue;
                            }
                            else
                            {
                                write(message.prepareCommand(budgetPeriod));
                            }
                        }
                    }
                }
            }
            catch (MobilePosTimeoutException e)
            {
                throw e;
            }
            catch (MobilePosCancelledException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw new MobilePosException("Retrieval of BudgetPeriod failed.", e);
            }
        }

        /// <summary>
        /// Prompts for a login method and repeats the prompt until MobilePosUtil.isValidLoginMethod
        /// accepts the entry; an empty entry cancels.
        /// </summary>
        public String getLoginMethod(string mpiVersion)
        {
            try
            {
                MiuraMessage message = new MiuraMessage(callback, isDebug);
                GetNumericData loginMethod = new GetNumericData(true);
                // Prompt settings come from ConstructedPrompts.LoginMethod, with the usual empty
                // third argument.
                loginMethod.setConstructedBody(
                    ConstructedPrompts.LoginMethod.promptIndex(),
                    ConstructedPrompts.LoginMethod.numberFormat(),
                    "");
                write(message.prepareCommand(loginMethod));

                while (true)
                {
                    Byte[] buffer = ReadFromQueue();
                    message = new MiuraMessage(callback, isDebug);
                    message.decodeMessage(buffer);
                    if (message.MessageType == MiuraMessageType.Response)
                    {
                        ResponseMessage responseMessage = new ResponseMessage(message.getInformationField(), callback, isDebug, mpiVersion);
                        if (responseMessage.deserialize())
                        {
                            byte[] inputBytes = responseMessage.NumericEntered;
                            if (inputBytes == null || inputBytes.Length == 0)
                            {
                                throw new MobilePosCancelledException("Operation cancelled by operator.");
                            }

                            String numericValue = System.Text.Encoding.UTF8.GetString(inputBytes, 0, inputBytes.Length);

                            // Accepted values are returned as the entered text, not converted to a
                            // number.
                            if (MobilePosUtil.isValidLoginMethod(numericValue))
                            {
                                return numericValue;
                            }
                            else
                            {
                                write(message.prepareCommand(loginMethod));
                            }
                        }
                    }
                }
            }
            catch (MobilePosTimeoutException e)
            {
                throw e;
            }
            catch (MobilePosCancelledException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw new MobilePosException("Retrieval of LoginMethod failed.", e);
            }
        }

        /// <summary>
        /// Same loop as getLoginMethod, using the TransactionType prompt.
        /// </summary>
        public String getTransactionType(string mpiVersion)
        {
            try
            {
                MiuraMessage message = new MiuraMessage(callback, isDebug);
                GetNumericData transactionType = new GetNumericData(true);
                // The ConstructedPrompts entry differs from getLoginMethod's; the reply handling
                // and retry are the same.
                transactionType.setConstructedBody(
                    ConstructedPrompts.TransactionType.promptIndex(),
                    ConstructedPrompts.TransactionType.numberFormat(),
                    "");
                write(message.prepareCommand(transactionType));

                while (true)
                {
                    Byte[] buffer = ReadFromQueue();
                    message = new MiuraMessage(callback, isDebug);
                    message.decodeMessage(buffer);
                    if (message.MessageType == MiuraMessageType.Response)
                    {
                        ResponseMessage responseMessage = new ResponseMessage(message.getInformationField(), callback, isDebug, mpiVersion);
                        if (responseMessage.deserialize())
                        {
                            byte[] inputBytes = responseMessage.NumericEntered;
                            if (inputBytes == null || inputBytes.Length == 0)
                            {
                                throw new MobilePosCancelledException("Operation cancelled by operator.");
                            }

                            String numericValue = System.Text.Encoding.UTF8.GetString(inputBytes, 0, inputBytes.Length);

                            if (MobilePosUtil.isValidLoginMethod(numericValue))
                            {
                                return numericValue;
                            }
                            else
                            {
                                write(message.prepareCommand(transactionType));
                            }
                        }
                    }
                }
            }
            catch (MobilePosTimeoutException e)
            {
                throw e;
            }
            catch (MobilePosCancelledException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw new MobilePosException("Retrieval of TransactionType failed.", e);
            }
        }

        /// <summary>
        /// Same loop as getLoginMethod, using the AmountOption prompt.
        /// </summary>
        public String getAmountOption(string mpiVersion)
        {
            try
            {
                MiuraMessage message = new MiuraMessage(callback, isDebug);
                GetNumericData amountOption = new GetNumericData(true);
                // The prompt is repeated on invalid input exactly as in getTransactionType.
                amountOption.setConstructedBody(
                    ConstructedPrompts.AmountOption.promptIndex(),
                    ConstructedPrompts.AmountOption.numberFormat(),
                    "");
                write(message.prepareCommand(amountOption));

                while (true)
                {
                    Byte[] buffer = ReadFromQueue();
                    message = new MiuraMessage(callback, isDebug);
                    message.decodeMessage(buffer);
                    if (message.MessageType == MiuraMessageType.Response)
                    {
                        ResponseMessage responseMessage = new ResponseMessage(message.getInformationField(), callback, isDebug, mpiVersion);
                        if (responseMessage.deserialize())
                        {
                            byte[] inputBytes = responseMessage.NumericEntered;
                            if (inputBytes == null || inputBytes.Length == 0)
                            {
                                throw new MobilePosCancelledException("Operation cancelled by operator.");
                            }

                            String numericValue = System.Text.Encoding.UTF8.GetString(inputBytes, 0, inputBytes.Length);
                            
                            if (MobilePosUtil.isValidLoginMethod(numericValue))
                            {
                                return numericValue;
                            }
                            else
                            {
                                write(message.prepareCommand(amountOption));
                            }
                        }
                    }
                }
            }
            catch (MobilePosTimeoutException e)
            {
                throw e;
            }
            catch (MobilePosCancelledException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw new MobilePosException("Retrieval of AmountOption failed.", e);
            }
        }

        /// <summary>
        /// Same loop as getLoginMethod, using the TableCheck prompt and
        /// MobilePosUtil.isValidTableCheck.
        /// </summary>
        public String getTableCheck(string mpiVersion)
        {
            try
            {
                MiuraMessage message = new MiuraMessage(callback, isDebug);
                GetNumericData tableCheck = new GetNumericData(true);
                // The prompt settings come from ConstructedPrompts.TableCheck.
                tableCheck.setConstructedBody(
                    ConstructedPrompts.TableCheck.promptIndex(),
                    ConstructedPrompts.TableCheck.numberFormat(),
                    "");
                write(message.prepareCommand(tableCheck));
                while (true)
                {
                    Byte[] buffer = ReadFromQueue();
                    message = new MiuraMessage(callback, isDebug);

                    message.decodeMessage(buffer);
                    if (message.MessageType == MiuraMessageType.Response)
                    {
                        ResponseMessage responseMessage = new ResponseMessage(message.getInformationField(), callback, isDebug, mpiVersion);

                        if (responseMessage.deserialize())
                        {
                            byte[] inputBytes = responseMessage.NumericEntered;

                            if (inputBytes == null || inputBytes.Length == 0)
                            {
                                throw new MobilePosCancelledException("Operation cancelled by operator.");
                            }

                            String numericValue = System.Text.Encoding.UTF8.GetString(inputBytes, 0, inputBytes.Length);

                            // A rejected value re-sends the prompt; only an accepted one returns.
                            if (MobilePosUtil.isValidTableCheck(numericValue))
                            {
                                return numericValue;
                            }
                            else
                            {
                                write(message.prepareCommand(tableCheck));
                            }
                        }
                    }
                }
            }
             catch (MobilePosTimeoutException e)
            {
                throw e;
            }
            catch (MobilePosCancelledException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw new MobilePosException("Retrieval of getTableCheck failed.", e);
            }
        }

        /// <summary>
        /// Waits for a card event and returns the swiped Track 2 data. It returns null when an
        /// EMV-capable card is inserted, so the caller can take the EMV path. isEMVFallback picks
        /// the opening prompt, and once it is true any readable swipe is accepted.
        /// </summary>
        public MagStripe getMagStripe(bool isEMVFallback)
        {
            MagStripe magStripe = null;
            try
            {
                // Step 1
                MiuraMessage message = new MiuraMessage(callback, isDebug);
                Display displayCommand = new Display(true);
                // In fallback mode, only the swipe prompt is shown; otherwise swiping and
                // inserting are both offered.
                if (isEMVFallback)
                {
                   displayCommand.setDisplayText(MessageUtil.formatDisplay(PromptForCardSwipe));
                }
                else
                {
                    displayCommand.setDisplayText(MessageUtil.formatDisplay(PromptForCardSwipeInsert));
                }
                write(message.prepareCommand(displayCommand));
                // Consumes one packet before the event loop begins, taking the display command's
                // reply off the queue.
                Byte[] buffer = ReadFromQueue();

                // Step 2
                while (true)
                {
                    // Only unsolicited packets are examined; responses and other packets read here
                    // are dropped.
                    buffer = ReadFromQueue();
                    message = new MiuraMessage(callback, isDebug);
                    message.decodeMessage(buffer);
                    if (message.MessageType == MiuraMessageType.Unsolicited)
                    {
                        UnsolicitedMessage unsolicitedMessage = new UnsolicitedMessage(message.getInformationField(), callback, isDebug);
                        if (unsolicitedMessage.deserialize())
                        {
                            string key = unsolicitedMessage.getKeyPressed();

                            // CANCEL Button Pressed
                            if (key != null && key.Equals(UnsolicitedMessage.CANCEL_BUTTON))
                            {
                                // The cancel key ends the wait at once, and the matching catch
                                // below rethrows the exception unchanged.
                                throw new MobilePosCancelledException("Operation cancelled by operator.");
                            }

                            CardStatusResponse cardStatusResponse = unsolicitedMessage.getCardStatusResponse();
                            if (cardStatusResponse != null)
                            {
                                // Card present means a card is in the reader. An EMV-capable card
                                // ends the method with null after the reading prompt is shown. Any
                                // other card switches to swipe-only fallback, and the wait
                                // continues.
                                if (cardStatusResponse.isCardPresent()) 
                                {
                                    if (cardStatusResponse.isEmvCompatible())
                                    {
                                        displayCommand = new Display(true);
                                        displayCommand.setDisplayText(MessageUtil.centerDisplay(PromptReadingCard, 22));
                                        write(message.prepareCommand(displayCommand));
                                        buffer = ReadFromQueue();
                                        return null;
                                    }
                                    else
                                    {
                                        displayCommand = new Display(true);
                                        displayCommand.setDisplayText(PromptForCardSwipe);
                                        write(message.prepareCommand(displayCommand));
                                        buffer = ReadFromQueue();
                                        // From here on, any successful swipe is returned, and the
                                        // resulting MagStripe is marked as a fallback.
                                        isEMVFallback = true;
                                    }
                                }
                                else
                                {

                                    // A report with no card present is treated as a swipe. The
                                    // dotted Track 2 hex string becomes bytes that are read as
                                    // UTF-8 text, and a blank result is ignored so that the loop
                                    // keeps waiting.
                                    byte[] panBuffer = MessageUtil.parseHexString(unsolicitedMessage.getDottedTrack2());
                                    string panPayload = System.Text.Encoding.UTF8.GetString(panBuffer, 0, panBuffer.Length);
                                    string keySerialNumber = unsolicitedMessage.getKeySerialNumber();
                                    string encryptedTrack2 = unsolicitedMessage.getEncryptedTrack2();

                                    if (!panPayload.Trim().Equals(""))
                                    {
                                        // A swipe without key serial number or encrypted track is
                                        // reported as keys not loaded rather than retried.
                                        if (keySerialNumber == null || encryptedTrack2 == null)
                                        {
                                            throw new MobilePosException("Track2 Keys are not loaded on device");
                                        }
                                        // The magnetic-swipe and smart-card flags are non-zero
                                        // tests on the card-status fields.
                                        magStripe = new MagStripe(null, panPayload, keySerialNumber,
                                            encryptedTrack2, cardStatusResponse.getMagneticSwipe() != 0,
                                            cardStatusResponse.getSmartCard() != 0);
                                        magStripe.IsEMVFallback = isEMVFallback;

                                        // A swipe is accepted in fallback mode, or when the card
                                        // reports a magnetic stripe and no chip. A chip card that
                                        // was swiped is asked to be inserted instead, and the wait
                                        // goes on.
                                        if (isEMVFallback || (!magStripe.IsSmartcard && magStripe.IsMagneticSwipe))
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            // After this prompt, the next insertion is reported as
                                            // card present, so it can end the method with null.
                                            displayCommand = new Display(true);
                                            displayCommand.setDisplayText(PromptForCardInsert);
                                            write(message.prepareCommand(displayCommand));
                                            buffer = ReadFromQueue();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Reached only through the break above, so magStripe is always set when it is
                // returned.
                return magStripe;
            }
            catch (MobilePosTimeoutException e)
            {
                throw e;
            }
            catch (MobilePosCancelledException e)
            {
                throw e;
            }
            catch (MobilePosException e)
            {
                // MobilePosException and its subtypes pass through unchanged; only other
                // exceptions are wrapped.
                throw e;
            }
            catch (Exception e) 
            {
                // For example, a hex-parsing or decoding failure of the track data is reported
                // with the MagStripe message.
                throw new MobilePosException("Retrieval of MagStripe failed.", e);
            }  
        }
        
        /// <summary>
        /// Starts an EMV transaction and runs it until the device's final reply. It returns null
        /// when the device reports no error or the card approves. Otherwise it returns JSON with
        /// the EMV tags, PAN, expiry, status and signature flag, merged with Track 2 data. For a
        /// declined card it also waits for the card to be removed.
        /// </summary>
        public String startEMVTransaction(long amount, String transactionType, String currencyCode, int currencyExponent) 
        {
            try
            {
                MiuraMessage message = new MiuraMessage(callback, isDebug);
                StartTransaction startTransaction = new StartTransaction();
                // The amount is sent as its decimal string, e.g. 1250 as "1250".
                startTransaction.setConstructedBody(
                    amount.ToString(), 
                    transactionType, 
                    currencyCode, 
                    currencyExponent);
                write(message.prepareCommand(startTransaction));                

                Byte[] buffer;
                byte[] rspBuffer = null;                                                // Response buffer to which all the packets can be collected
                // Starts true, and only an unsolicited device status of "02" during the wait turns
                // it off. It becomes the RequestSignature key that printReceipt and getHtmlReceipt
                // read.
                bool signatureRequired = true;

                ResponseMessage responseMessage;
                while (true)
                {
                    buffer = ReadFromQueue();

                    // Receive the unsolicited message for CANCELLATION
                    message = new MiuraMessage(callback, isDebug);
                    message.decodeMessage(buffer);
                    // Unsolicited events can arrive at any point before the final reply. The
                    // cancel key aborts with a cancel exception, and device status "02" clears
                    // signatureRequired. A packet handled here is then also tested against the
                    // response types below.
                    if (message.MessageType == MiuraMessageType.Unsolicited)
                    {
                        UnsolicitedMessage unsolicitedMessage = new UnsolicitedMessage(message.getInformationField(), callback, isDebug);
                        if (unsolicitedMessage.deserialize())
                        {
                            string key = unsolicitedMessage.getKeyPressed();

                            // CANCEL Button Pressed
                            if (key != null && key.Equals(UnsolicitedMessage.CANCEL_BUTTON))
                            {
                                throw new MobilePosCancelledException("Operation cancelled by operator");
                            }

                            // Get device status
                            string deviceStatus = unsolicitedMessage.getDeviceStatusValue();

                            // Check if require signature is required
                            if (deviceStatus != null && deviceStatus.Equals("02"))
                                signatureRequired = false;
                        }
                    }

                    // Intermediate parts of a multi-packet reply are gathered in rspBuffer, and
                    // the final part arrives as an ordinary Response. Example: two parts of 250
                    // bytes each followed by a 40-byte Response give one 540-byte information
                    // field.
                    if (message.MessageType == MiuraMessageType.MultipacketResponse)
                    {
                        // appendPacket returns the first part itself and copies into a new array
                        // for later parts.
                        rspBuffer = appendPacket(rspBuffer, message.getInformationField());
                        continue;                   // Loop round and check the next packer
                    }


                    // R=Response.
                    // Check for this response packet
                    //
                    if (message.MessageType == MiuraMessageType.Response)
                    {
                        responseMessage = null;
                        // A Response that arrives with nothing buffered is parsed on its own.
                        if (rspBuffer == null)
                        {
                            // This packet is only 1 of 1.
                            // Read un-paged output
                            responseMessage = new ResponseMessage(message.getInformationField(), callback, isDebug);
                        }
                        else
                        {
                            // This packet contains the last packet.
                            // Stitch the packets together
                            //
                            int newLength = rspBuffer.Length + message.getInformationField().Length;
                            byte[] rspLastBuffer = new byte[newLength];

                            Array.Copy(rspBuffer, 0, rspLastBuffer, 0, rspBuffer.Length);
                            Array.Copy(message.getInformationField(), 0, rspLastBuffer, rspBuffer.Length,
                                message.getInformationField().Length);
                            // rspBuffer is reset right after stitching, so a stitched reply that
                            // fails to deserialize is not combined with later parts.
                            responseMessage = new ResponseMessage(rspLastBuffer, callback, isDebug);
                            rspBuffer = null;
                        }
                        // A false result keeps the loop reading until a reply deserializes or the
                        // read times out.
                        if (responseMessage.deserialize())
                        {
                            break;
                        }
                    }
                }

                // MessageUtil.checkErrorCode returns null on success, and then nothing is
                // returned. Its non-null result is used only for this test.
                String sourceFormatReceipt = MessageUtil.checkErrorCode(responseMessage.ErrorCode);
                if (sourceFormatReceipt == null)                    // OK
                {
                    return null;
                }
                else if (responseMessage.Emv == null) // ERROR_EMV_TRANSACTION_CANCELLED
                {
                    // An error reply without EMV data is reported as a cancel.
                    throw new MobilePosCancelledException("No EMV data found");
                }

                // Get the EMV data from the response 
                JObject properties = new JObject();
                // Every tag below is added unconditionally, so an absent tag becomes a JSON null.
                EMV emv = responseMessage.Emv;
               
                properties.Add(ParameterKey.EMV_AuthorisationRequestCryptogram, emv.getApplicationCryptogram_9F26());
                properties.Add(ParameterKey.EMV_ApplicationIdentifier, emv.getApplicationIdentifier_9F06());
                properties.Add(ParameterKey.EMV_ApplicationInterchangeProfile, emv.getApplicationInterchangeProfile_82());
                properties.Add(ParameterKey.EMV_CardSequenceNumber, emv.getApplicationPanSequenceNumber_5F34());
                properties.Add(ParameterKey.EMV_ApplicationTransactionCounter, emv.getApplicationTransactionCounter_9F36());
                properties.Add(ParameterKey.EMV_ApplicationVersion, emv.getApplicationVersionNumber_9F09());
                properties.Add(ParameterKey.EMV_CryptogramInformationData, emv.getCryptogramInformationData_9F27());
                properties.Add(ParameterKey.EMV_IssuerApplicationData, emv.getIssuerApplicationData_9F10());
                properties.Add(ParameterKey.EMV_TerminalCapabilities, emv.getTerminalCapabilities_9F33());
                properties.Add(ParameterKey.EMV_TerminalType, AttendedTerminal);  // Provide default, because not in some firmware versions
                properties.Add(ParameterKey.EMV_TerminalVerificationResult, emv.getTerminalVerificationResults_95());
                properties.Add(ParameterKey.EMV_UnpredictableNumber, emv.getUnpredictableNumber_9F37());
                properties.Add(ParameterKey.EMV_CardHolderVerificationMethodResult, emv.getCardholderVerificationMethodResults_9F34());
                properties.Add(ParameterKey.EMV_TransactionStatusInformation, emv.getTransactionStatusInformation_9B());
                properties.Add(ParameterKey.EMV_ApplicationLabel, emv.getApplicationLabel_50());
                properties.Add(ParameterKey.PINBlock, emv.getPinBlock_DFAE04());
                properties.Add(ParameterKey.KeySerialNumber, emv.getPinIksn_DFAE05());
                // DottedPAN and PAN both receive the same padding-stripped DFAE5A value.
                properties.Add(ParameterKey.DottedPAN, MessageUtil.removePanPadding(emv.getDottedPAN_DFAE5A()));
                properties.Add(ParameterKey.PAN, MessageUtil.removePanPadding(emv.getDottedPAN_DFAE5A()));

                string expirationDate = emv.getApplicationExpirationDate_5F24();
                // Characters 2–3 of tag 5F24 become the month and characters 0–1 the year, so the
                // value must be at least four characters long.
                properties.Add(ParameterKey.ExpiryMonth, expirationDate.Substring(2, 2));
                properties.Add(ParameterKey.ExpiryYear, expirationDate.Substring(0, 2));
                if (emv.getServiceCode_5F30() != null)
                {
                    // Parsed as an int, so leading zeros are dropped ("021" is stored as 21). The
                    // key is a literal name rather than a ParameterKey constant.
                    properties.Add("ServiceCode", int.Parse(emv.getServiceCode_5F30()));
                }
                properties.Add(ParameterKey.CustomerName, emv.getCardholderName_5F20());

                // Check the transaction status
                properties.Add(ParameterKey.Status, emv.getTransactionStatus() == EMV.Status.Declined ? "9" : "0");
                // Any status other than Declined is reported as "0" and "Approved".
                properties.Add(ParameterKey.StatusDescription, emv.getTransactionStatus() == EMV.Status.Declined ? "Declined" : "Approved");
                properties.Add("RequestSignature", signatureRequired ? "true" : "false");

                String responseProperties = properties.ToString();

                // Now get the Track2 Data seperately
                String track2Properties = getChipTrack2Data();
                // getChipTrack2Data sends a further command and waits for its reply before this
                // method continues, and its JSON is merged into the result.
                if (track2Properties != null)
                {
                    responseProperties = MessageUtil.mergeProperties(responseProperties, track2Properties);
                }

                //Call Abort
                //
                if (emv.getTransactionStatus() == EMV.Status.Approved && transactionType.Equals(MobilePosUtil.Payment))
                {
                    // Send an Abort if EMV Payment has Approved
                    abort(timeout);
                }

                // Declined adds result code "4" with source Card, prompts for card removal, waits
                // until an unsolicited report shows no card, and then returns the merged JSON.
                // Approved discards the built JSON and returns null; just before this switch, an
                // approved MobilePosUtil.Payment also gets an abort with the instance timeout. Any
                // other status returns the merged JSON without waiting for removal.
                switch (emv.getTransactionStatus())
                {
                    case EMV.Status.Declined:
                        properties = new JObject();
                        properties.Add(ParameterKey.ResultCode, "4");
                        properties.Add(ParameterKey.ResultDescription, "Declined");
                        properties.Add(ParameterKey.ResultSource, "Card");
                        responseProperties = MessageUtil.mergeProperties(responseProperties, properties.ToString());

                        Display displayCommand = new Display(true);
                        displayCommand.setDisplayText(PromptForCardRemoval);
                        write(message.prepareCommand(displayCommand));
                        // This read takes the display command's reply; the loop below then waits
                        // for the card-removed report.
                        buffer = ReadFromQueue();
                        while (true)
                        {
                            buffer = ReadFromQueue();
                            message = new MiuraMessage(callback, isDebug);
                            message.decodeMessage(buffer);
                            if (message.MessageType == MiuraMessageType.Unsolicited)
                            {
                                UnsolicitedMessage unsolicitedMessage = new UnsolicitedMessage(message.getInformationField(), callback, isDebug);
                                if (unsolicitedMessage.deserialize())
                                {
                                    CardStatusResponse cardStatusResponse = unsolicitedMessage.getCardStatusResponse();
                                    if (cardStatusResponse != null && !cardStatusResponse.isCardPresent())
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        // Leaves the switch and returns the merged JSON, including the declined
                        // result fields.
                        break;
                    case EMV.Status.Approved:
                        // The abort for an approved payment has already been sent, and the
                        // collected data is not returned.
                        return null;
                }                
                return responseProperties;                
            }
            catch (MobilePosTimeoutException e)
            {
                throw e;
            }
            catch (MobilePosCancelledException e)
            {
                throw e;
            }
            catch (MobilePosException e)
            {
                throw e;
            }
            catch (Exception e) 
            {
                throw new MobilePosException("Failed to start EMV transaction.", e);
            }                        
        }

        /// <summary>
        /// Sends the host's response code and issuer data to the device and waits for the final
        /// result. It returns null when the device reports success. Otherwise it returns the EMV
        /// result tags that are present, with Status "9" for Declined and "0" for anything else,
        /// after prompting for and waiting on card removal.
        /// </summary>
        public String completeEMVTransaction(String responseCode, String issuerScriptTemplate1, String issuerScriptTemplate2, String issuerAuthenticationData) 
        {
            try
            {
                // The returned string is discarded. The call only passes on the error code that
                // DisplayAndWait recorded while the authorisation prompt was shown, so any effect
                // comes from checkErrorCode itself.
                MessageUtil.checkErrorCode(randomErrorCode);                

                MiuraMessage message = new MiuraMessage(callback, isDebug);
                ContinueTransaction transaction = new ContinueTransaction();   
                transaction.setConstructedBody(responseCode, issuerScriptTemplate1, issuerScriptTemplate2, issuerAuthenticationData);                
                // Sent without clearing the queue first, so any packets left from the
                // authorisation wait are read by the loop below.
                write(message.prepareCommand(transaction));

                Byte[] buffer;
                byte[] rspBuffer = null;                                                                    // Response buffer to which all the packets can be collected
                ResponseMessage responseMessage;
                while (true)
                {
                    buffer = ReadFromQueue();

                    message = new MiuraMessage(callback, isDebug);
                    message.decodeMessage(buffer);
                
                    // Multi-packet parts are gathered exactly as in startEMVTransaction.
                    if (message.MessageType == MiuraMessageType.MultipacketResponse)
                    {
                        rspBuffer = appendPacket(rspBuffer, message.getInformationField());
                        continue;                   // Loop round and check the next packer
                    }

                    // R=Response.
                    // Check for this response packet
                    //
                    if (message.MessageType == MiuraMessageType.Response)
                    {
                        responseMessage = null;
                        // A single-packet reply is parsed on its own; otherwise the stitched
                        // buffer is used and then reset.
                        if (rspBuffer == null)
                        {
                            // This packet is only 1 of 1.
                            // Read un-paged output
                            responseMessage = new ResponseMessage(message.getInformationField(), callback, isDebug);
                        }
                        else
                        {
                            // This packet contains the last packet.
                            // Stitch the packets together
                            //
                            int newLength = rspBuffer.Length + message.getInformationField().Length;
                            byte[] rspLastBuffer = new byte[newLength];

                            Array.Copy(rspBuffer, 0, rspLastBuffer, 0, rspBuffer.Length);
                            Array.Copy(message.getInformationField(), 0, rspLastBuffer, rspBuffer.Length, message.getInformationField().Length);
                            responseMessage = new ResponseMessage(rspLastBuffer, callback, isDebug);
                            rspBuffer = null;
                        }

                        if (responseMessage.deserialize())
                        {
                            // An error reply without EMV data does not end the loop. Reading
                            // continues until success, an error that carries EMV data, or a read
                            // timeout.
                            if (MessageUtil.checkErrorCode(responseMessage.ErrorCode) == null)     // OK
                            {
                                return null;
                            }
                            else if (responseMessage.Emv != null)
                            {
                                // Only an error reply with EMV data reaches the result-building
                                // code below.
                                break;
                            }
                        }
                    }
                }

                JObject properties = new JObject();
                EMV emv = responseMessage.Emv;
                
                // Each tag is added only when present, unlike startEMVTransaction, which adds
                // every tag unconditionally.
                if (emv.getTransactionStatusInformation_9B() != null) 
                {
                    properties.Add(ParameterKey.EMV_TransactionStatusInformation, emv.getTransactionStatusInformation_9B());
                }
                if (emv.getCardholderVerificationMethodResults_9F34() != null)
                {
                    properties.Add(ParameterKey.EMV_CardHolderVerificationMethodResult, emv.getCardholderVerificationMethodResults_9F34());
                }
                if (emv.getTerminalCapabilities_9F33() != null) 
                {
                    properties.Add(ParameterKey.EMV_TerminalCapabilities, emv.getTerminalCapabilities_9F33());
                }
                if (emv.getTerminalVerificationResults_95() != null) 
                {
                    properties.Add(ParameterKey.EMV_TerminalVerificationResult, emv.getTerminalVerificationResults_95());
                }
                if (emv.getIssuerApplicationData_9F10() != null)
                {
                    properties.Add(ParameterKey.EMV_IssuerApplicationData, emv.getIssuerApplicationData_9F10());
                }
                // Declined gives "9"; every other transaction status gives "0" and "Approved".
                properties.Add(ParameterKey.Status, emv.getTransactionStatus() == EMV.Status.Declined ? "9" : "0");
                properties.Add(ParameterKey.StatusDescription, emv.getTransactionStatus() == EMV.Status.Declined ? "Declined" : "Approved");

                Display displayCommand = new Display(true);
                displayCommand.setDisplayText(PromptForCardRemoval);
                write(message.prepareCommand(displayCommand));
                // Takes the display command's reply, then the loop waits for an unsolicited report
                // that the card is gone.
                buffer = ReadFromQueue();
                while (true)
                {
                    buffer = ReadFromQueue();
                    message = new MiuraMessage(callback, isDebug);
                    message.decodeMessage(buffer);
                    if (message.MessageType == MiuraMessageType.Unsolicited)
                    {
                        UnsolicitedMessage unsolicitedMessage = new UnsolicitedMessage(message.getInformationField(), callback, isDebug);
                        if (unsolicitedMessage.deserialize())
                        {
                            CardStatusResponse cardStatusResponse = unsolicitedMessage.getCardStatusResponse();
                            if (cardStatusResponse != null && !cardStatusResponse.isCardPresent())
                            {
                                break;
                            }
                        }
                    }
                }
                // Returned only after the card is removed, so this call blocks while the card
                // stays in the reader, within the read timeout.
                return properties.ToString();
            }
            catch (MobilePosTimeoutException e)
            {
                throw e;
            }
            catch (MobilePosCancelledException e)
            {
                throw e;
            }
            catch (MobilePosException e)
            {
                throw e;
            }
            catch (Exception e) 
            {
                throw new MobilePosException("Failed to complete EMV transaction.", e);
            }
        }

        /// <summary>
        /// Prompts for digits and returns when the PAN ends with them. After a mismatch it shows a
        /// message for two seconds and prompts again. With allowedRetries at 3, mismatches at
        /// counts 0, 1 and 2 are retried and the fourth throws.
        /// </summary>
        public void checkLast4Digits(string mpiVersion, string pan) 
        { 
            // Counts passes through the loop, not only mismatches; a pass whose packet is not a
            // Response also increments it.
            int retryCount = 0;

            try
            {
                while (true)
                {
                    MiuraMessage message = new MiuraMessage(callback, isDebug);                   
                    GetNumericData getLast4Numbers = new GetNumericData(true);

                    getLast4Numbers.setConstructedBody(
                        ConstructedPrompts.Last4Digits.promptIndex(), 
                        ConstructedPrompts.Last4Digits.numberFormat(),
                        "");

                    // Each pass sends the prompt again, including passes that follow a
                    // non-Response packet.
                    write(message.prepareCommand(getLast4Numbers));

                    Byte[] buffer = ReadFromQueue();
                    message = new MiuraMessage(callback, isDebug);

                    message.decodeMessage(buffer);
                    if (message.MessageType == MiuraMessageType.Response)
                    {
                        ResponseMessage responseMessage = new ResponseMessage(message.getInformationField(), callback, isDebug, mpiVersion);

                        if (responseMessage.deserialize())
                        {
                            byte[] userInput = responseMessage.NumericEntered;

                            if (userInput == null || userInput.Length == 0)
                            {
                                throw new MobilePosCancelledException("Operation cancelled by operator.");
                            }

                            string userInputStr = System.Text.Encoding.UTF8.GetString(userInput, 0, userInput.Length);
                            // The entry is compared as a suffix of pan with string.EndsWith.
                            if (!pan.EndsWith(userInputStr))
                            {
                                if (retryCount >= allowedRetries)
                                {
                                    throw new MobilePosException("Last 4 digits do not match.");
                                }
                            }
                            else
                            {
                                return;
                            }

                            // display waits for its own Response, and the two-second pause then
                            // keeps the message visible before the next prompt.
                            display(MessageUtil.formatDisplay("Last 4 digits do not match"));
                            Thread.Sleep(2000);
                        }                    
                    }                    

                    // Reached after a mismatch or after any packet that was not a successfully
                    // deserialized Response.
                    ++retryCount;
                }
            }
            catch (MobilePosTimeoutException e)
            {
                throw e;
            }
            catch (MobilePosCancelledException e)
            {
                throw e;
            }
            catch (MobilePosException e)
            {
                throw e;
            }
            catch (Exception e) 
            {
                throw new MobilePosException("Checking last 4 digits failed.", e);
            }
        }

        /// <summary>
        /// Asks the device for PIN entry bound to the given track 2, amount, currency and
        /// association, and returns the encrypted PIN with its key serial number.
        /// </summary>
        public PINBlock getPINBlock(string track2, long amount, string currency, string association)
        {
            try
            {
                MiuraMessage message = new MiuraMessage(callback, isDebug);                
                EnterPIN enterPIN = new EnterPIN();
                // The amount is sent as its decimal string, as in startEMVTransaction.
                enterPIN.setRequestBody(track2, amount.ToString(), currency, association);
                write(message.prepareCommand(enterPIN));

                Byte[] buffer;
                ResponseMessage responseMessage;
                while (true)
                {
                    buffer = ReadFromQueue();
                    message = new MiuraMessage(callback, isDebug);
                    message.decodeMessage(buffer);
                    if (message.MessageType == MiuraMessageType.Response)
                    {
                        responseMessage = new ResponseMessage(message.getInformationField(), callback, isDebug);
                        if (responseMessage.deserialize()) 
                        {
                            break;
                        }
                    }
                }

                // A reply missing either the encrypted PIN or the key serial number is treated as
                // an operator cancel.
                if (responseMessage.EncryptedPIN == null || responseMessage.KeySerialNumber == null)
                {
                    throw new MobilePosCancelledException("Operation cancelled by operator");
                }

                return new PINBlock(responseMessage.EncryptedPIN, responseMessage.KeySerialNumber);                
            }
            catch (MobilePosTimeoutException e)
            {
                throw e;
            }
            catch (MobilePosCancelledException e)
            {
                throw e;
            }
            catch (Exception e) 
            {
                throw new MobilePosException("Retrieval of PINBlock failed.", e);
            }
        }

        /// <summary>
        /// Shows a prompt and waits for the next Response packet, discarding other packets along
        /// the way.
        /// </summary>
        public void display(String prompt)
        {
            try
            {
                MiuraMessage message = new MiuraMessage(callback, isDebug);
                Display displayCommand = new Display(true);
                displayCommand.setDisplayText(prompt);
                write(message.prepareCommand(displayCommand));

                // Unsolicited packets read here are consumed and lost to later readers.
                do
                {
                    Byte[] buffer = ReadFromQueue();
                    message = new MiuraMessage(callback, isDebug);
                    message.decodeMessage(buffer);
                } 
                while (message.MessageType != MiuraMessageType.Response);
            }
            catch (Exception e)
            {
                // Any failure, timeouts included, becomes a MobilePosException whose message has
                // the original message appended, with no inner exception attached.
                throw new MobilePosException("Failed to display prompt." + e.Message);
            }
        }

        /// <summary>
        /// Sends an abort and waits for any Response, each read limited to the given number of
        /// seconds; a timeout of 0 means no limit. Errors are swallowed.
        /// </summary>
        public void abort(int timeout) 
        {
            // Set for the duration of the call so that a timeout inside these reads does not start
            // another abort from ReadFromQueue.
            isAbort = true;
            try
            {
                MiuraMessage message = new MiuraMessage(callback, isDebug);
                Abort abort = new Abort();
                write(message.prepareCommand(abort));

                do
                {
                    // Each read has its own limit, so packets arriving steadily without a Response
                    // can keep this loop running.
                    Byte[] buffer = ReadFromQueue(timeout);
                    message = new MiuraMessage(callback, isDebug);
                    message.decodeMessage(buffer);
                }    
                while (message.MessageType != MiuraMessageType.Response);
            }
            catch (Exception) 
            {
                // No need to throw as this is only here to clear the pipeline
            }
            // Cleared after the catch, so it is reset after both success and failure.
            isAbort = false;
        }

        /// <summary>
        /// Collects the device log file and hands it to the callback as a stream. The steps are:
        /// send SystemLog(true); if that reply deserializes, select the log file and read it in
        /// 200-byte requests until a reply comes back as Error or Unknown. After that
        /// SystemLog(false) is sent, and the collected bytes are delivered even when there are
        /// none.
        /// </summary>
        public void getSystemLog()
        {
            MemoryStream memoryStream = new MemoryStream();
            try 
            {
                MiuraMessage message = new MiuraMessage(callback, isDebug);
                // SystemLog(true) is sent first, and SystemLog(false) is sent near the end of the
                // method.
                SystemLog log = new SystemLog(true);
                write(message.prepareCommand(log));

                Byte[] buffer = ReadFromQueue();
                // Decodes into the same MiuraMessage instance that framed the command; the method
                // reuses it throughout.
                message.decodeMessage(buffer);
                if (message.MessageType == MiuraMessageType.Response) 
                {
                    ResponseMessage responseMessage = new ResponseMessage(message.getInformationField(), callback, isDebug);
                    bool result = responseMessage.deserialize();

                    if (result) 
                    {
                        // Append mode is passed to SelectFile together with the LOG_FILE name.
                        SelectFile selectFile = new SelectFile(SelectFile.MODE.Append);
                        selectFile.setFileName(LOG_FILE);

                        write(message.prepareCommand(selectFile));
                        buffer = ReadFromQueue();

                        // The select reply is decoded but not checked before the reads begin.
                        message.decodeMessage(buffer);

                        // The StreamWriter is never written to; file bytes go straight into
                        // memoryStream. Disposing or closing the writer also closes that stream.
                        using (StreamWriter writer = new StreamWriter(memoryStream))
                        {
                            int counter = 0;

                            while (true)
                            {
                                ReadBinary read = new ReadBinary();
                                // Example: replies of 200, 200 and 57 bytes request offsets 0, 200
                                // and 400, and the next request starts at 457.
                                read.setAddressToRead(counter, 200);

                                write(message.prepareCommand(read));

                                buffer = ReadFromQueue();
                                message.decodeMessage(buffer);

                                // A non-Response packet leaves counter unchanged, so the same
                                // offset is requested again on the next pass.
                                if (message.MessageType == MiuraMessageType.Response)
                                {
                                    responseMessage = new ResponseMessage(message.getInformationField(), callback, isDebug);
                                    result = responseMessage.deserialize();
                                    // Error or Unknown is the only end condition of the read loop,
                                    // apart from an exception.
                                    if (responseMessage.MessageType == ResponseMessage.TYPE.Error || responseMessage.MessageType == ResponseMessage.TYPE.Unknown)
                                    {
                                        if (writer != null)
                                        {
                                            writer.Flush();
                                            writer.Close();
                                        }
                                        break;
                                    }

                                    // FileData is written without a null check, so each data reply
                                    // must carry file data.
                                    byte[] fileData = responseMessage.FileData;
                                    if (writer != null)
                                    {
                                        memoryStream.Write(fileData, 0, fileData.Length);
                                    }

                                    // Advancing by the bytes actually received keeps the offsets
                                    // gap-free when a reply is shorter than 200 bytes.
                                    counter += fileData.Length;                                    
                                }

                                // Waits half a second between read requests.
                                Thread.Sleep(500);
                            }
                        }
                        
                    }
                }

                // Sent whether or not the log was read, including when the first reply did not
                // deserialize.
                log = new SystemLog(false);
                write(message.prepareCommand(log));
                buffer = ReadFromQueue();
                message.decodeMessage(buffer);

                if (message.MessageType == MiuraMessageType.Response)
                {
                    ResponseMessage responseMessage = new ResponseMessage(message.getInformationField(), callback, isDebug);
                    responseMessage.deserialize();
                }

                if (memoryStream != null)
                {
                    // MemoryStream.ToArray still works after the stream is closed, so the data is
                    // copied into a new open stream for the callback.
                    memoryStream = new MemoryStream(memoryStream.ToArray());
                    memoryStream.Seek(0, System.IO.SeekOrigin.Begin);
                    memoryStream.Position = 0;
                    // The copy starts at position 0, so the callback can read it from the start.
                    callback.callBackFileData(DataType.DATA_TYPE_LOGS, memoryStream);
                }
            }
            catch (Exception e) 
            {
                throw new MobilePosException("Getting the systemlog failed.", e);
            }
        }

        /// <summary>
        /// Builds a text receipt from the transaction JSON, sends it to the device printer one line
        /// per Print command, and returns the formatted text. printMerchant selects the merchant or
        /// customer copy. Merchant copies add the reference fields, and merchant copies of a Sale
        /// add a signature line or a PIN notice.
        /// </summary>
        public String printReceipt(String jsonProperties, bool printMerchant) 
        {
            String ret = "";

            try
            {
                // General
                String resultCode = MessageUtil.getProperty<string>(jsonProperties, ParameterKey.ResultCode, "9");
                String resultDescription = MessageUtil.getProperty<string>(jsonProperties, ParameterKey.ResultDescription, "Unable to process");
                String transactionType = MessageUtil.getProperty<string>(jsonProperties, ParameterKey.TransactionType, MobilePosUtil.Sale);
                // Only the exact value "00" prints as Sale; any other value prints as Refund.
                if (transactionType == "00")
                    transactionType = "Sale";
                else
                    transactionType = "Refund";
                String transactionDateTimeOut = MessageUtil.getProperty<string>(jsonProperties, ParameterKey.DisplayTransactionDateTime, "");
                String merchantName = MessageUtil.getProperty<string>(jsonProperties, ParameterKey.MerchantName, "");
                String merchantUsn = MessageUtil.getProperty<string>(jsonProperties, ParameterKey.MerchantUSN, "");
                String merchantAddress = MessageUtil.getProperty<string>(jsonProperties, ParameterKey.MerchantAddress, "");
                String merchantCity = MessageUtil.getProperty<string>(jsonProperties, ParameterKey.MerchantCity, "");
                String merchantCountry = MessageUtil.getProperty<string>(jsonProperties, ParameterKey.MerchantCountry, "");
                String customerName = MessageUtil.getProperty<string>(jsonProperties, ParameterKey.CustomerName, "");

                // Refund/Payment
                String pan = MessageUtil.getProperty<string>(jsonProperties, ParameterKey.DottedPAN, "");
                // Masks all but the last four characters, so "12345678" becomes "****5678". A PAN
                // shorter than four characters is kept as it is.
                if (pan.Length >= 4)
                    pan = MessageUtil.replicate('*', pan.Length - 4) + pan.Substring(pan.Length - 4);
                String transactionAmountOut = MessageUtil.getProperty<string>(jsonProperties, ParameterKey.DisplayTransactionAmount, "");

                // Others
                String acquirer = MessageUtil.getProperty<string>(jsonProperties, ParameterKey.Acquirer, "");
                // The card type is derived from the already-masked PAN, and an EMV application
                // label, when present, replaces it.
                String cardType = MobilePosUtil.getCardType(MessageUtil.convertDottedPan(pan)).ToString();
                if (MessageUtil.hasProperty(jsonProperties, ParameterKey.EMV_ApplicationLabel))
                {
                    cardType = MessageUtil.getProperty<string>(jsonProperties, ParameterKey.EMV_ApplicationLabel, cardType);
                }
                // Defaults to "Credit" when the JSON has no account type.
                String accountType = MessageUtil.getProperty<string>(jsonProperties, ParameterKey.AccountType, "Credit");

                // Overwrite the default account type with the card type if it can be derived from the bank response.
                // Credit Card - Visa, Mastercard, 305-Diners, 34/37-Amex

                if (!cardType.Equals(CardType.Unknown.ToString()))
                {
                    // Example: card type "LABEL" with the default account type gives "LABEL -
                    // Credit". An Unknown card type leaves the account type alone.
                    accountType = cardType + " - " + accountType;
                }

                String authCode = MessageUtil.getProperty<string>(jsonProperties, ParameterKey.AuthorisationCode, "");
                String aref = MessageUtil.getProperty<string>(jsonProperties, ParameterKey.AcquirerReference, "");

                String dsn = MessageUtil.getProperty<string>(jsonProperties, ParameterKey.DeviceSerialNumber, "");
                String mref = MessageUtil.getProperty<string>(jsonProperties, ParameterKey.MerchantReference, "");
                String aid = MessageUtil.getProperty<string>(jsonProperties, ParameterKey.EMV_ApplicationIdentifier, "");
                String tsi = MessageUtil.getProperty<string>(jsonProperties, ParameterKey.EMV_TransactionStatusInformation, "");
                String tc = MessageUtil.getProperty<string>(jsonProperties, ParameterKey.EMV_TerminalCapabilities, "");
                String tvr = MessageUtil.getProperty<string>(jsonProperties, ParameterKey.EMV_TerminalVerificationResult, "");
                String cvmr = MessageUtil.getProperty<string>(jsonProperties, ParameterKey.EMV_CardHolderVerificationMethodResult, "");

                String postText = MessageUtil.getProperty<string>(jsonProperties, ParameterKey.Name, "");
                String postPrintMsg = MessageUtil.getProperty<string>(jsonProperties, ParameterKey.Value, "");
                // Defaults to true, so a transaction without the key gets a signature line.
                bool signatureRequired = MessageUtil.getProperty<bool>(jsonProperties, "RequestSignature", true);

                // Result code "0" prints the approved layout; any other code prints the result
                // description in its place.
                if (resultCode.Equals("0"))
                {
                    ret += Print.PrintText.LARGE;
                    ret += Print.PrintText.BOLD;
                    ret += Print.PrintText.NEWLINE;
                    if (printMerchant)
                    {
                        ret += "          Merchant";
                        ret += Print.PrintText.NEWLINE;
                        ret += "          Receipt";
                    }
                    else
                    {
                        ret += "          Customer";
                        ret += Print.PrintText.NEWLINE;
                        ret += "          Receipt";
                    }
                    ret += Print.PrintText.STOPBOLD;
                    ret += Print.PrintText.NEWLINE;
                    ret += Print.PrintText.NEWLINE;
                    ret += acquirer;
                    ret += Print.PrintText.NEWLINE;
                    ret += transactionType;
                    ret += Print.PrintText.NEWLINE;
                    ret += transactionDateTimeOut;
                    ret += Print.PrintText.NEWLINE;
                    ret += Print.PrintText.NEWLINE;
                    ret += Print.PrintText.STOPBOLD;

                    // The word "Approved" is fixed text in this branch and does not come from the
                    // JSON.
                    ret += Print.PrintText.LARGE;
                    ret += MessageUtil.formatPrintingLine("Approved", true);
                    ret += Print.PrintText.NEWLINE;
                    ret += Print.PrintText.LARGE;
                    ret += MessageUtil.formatPrintingLine(merchantName, true);
                    ret += Print.PrintText.NEWLINE;
                    ret += Print.PrintText.STOPBOLD;
                    ret += Print.PrintText.MEDIUM;
                    // An empty address still adds one line break, which keeps the spacing before
                    // the city line.
                    if (!merchantAddress.Equals(""))
                    {
                        ret += merchantAddress;
                        ret += Print.PrintText.NEWLINE;
                        ret += Print.PrintText.NEWLINE;
                    }
                    else  
                    {
                        ret += Print.PrintText.NEWLINE;
                    }

                    if (!merchantCity.Equals(""))
                    {
                        ret += merchantCity;
                        ret += Print.PrintText.NEWLINE;
                    }
                    if (!merchantCountry.Equals(""))
                    {
                        ret += merchantCountry;
                        ret += Print.PrintText.NEWLINE;
                    }
                    if (!pan.Equals(""))
                    {
                        ret += "PAN " + pan;
                        ret += Print.PrintText.NEWLINE;
                    }
                    if (!customerName.Equals(""))
                    {
                        ret += customerName;
                        ret += Print.PrintText.NEWLINE;
                    }
                    if (!accountType.Equals(""))
                    {
                        ret += accountType;
                        ret += Print.PrintText.NEWLINE;
                    }
                    // An authorisation code of "0" is treated like an empty one and is not
                    // printed.
                    if (!authCode.Equals("") && !authCode.Equals("0"))
                    {
                        ret += "AuthCode " + authCode;
                        ret += Print.PrintText.NEWLINE;
                    }
                    ret += Print.PrintText.NEWLINE;
                    ret += Print.PrintText.STOPBOLD;
                    ret += Print.PrintText.LARGE;
                    ret += transactionAmountOut;
                    ret += Print.PrintText.NEWLINE;
                    ret += Print.PrintText.NEWLINE;
                    ret += Print.PrintText.STOPBOLD;
                    ret += Print.PrintText.MEDIUM;
                    // A signature line or PIN notice appears only on the merchant copy of a Sale.
                    // signatureRequired chooses between them.
                    if (printMerchant && transactionType == "Sale")
                    {                        
                        if (signatureRequired)
                        {
                            ret += Print.PrintText.NEWLINE;
                            ret += MessageUtil.padRight("", '_', 40);
                            ret += Print.PrintText.NEWLINE;
                            ret += Print.PrintText.STOPBOLD;
                            ret += Print.PrintText.SMALL;
                            ret += "Customer Signature";
                            ret += Print.PrintText.NEWLINE;
                            ret += Print.PrintText.NEWLINE;
                            ret += Print.PrintText.STOPBOLD;
                            ret += Print.PrintText.MEDIUM;
                        }
                        else
                        {
                            ret += Print.PrintText.NEWLINE;
                            ret += Print.PrintText.STOPBOLD;
                            ret += Print.PrintText.SMALL;
                            ret += "AUTHORIZED BY PIN";
                            ret += Print.PrintText.NEWLINE;
                            ret += "NO SIGNATURE REQUIRED";
                            ret += Print.PrintText.NEWLINE;
                            ret += Print.PrintText.NEWLINE;
                            ret += Print.PrintText.STOPBOLD;
                            ret += Print.PrintText.MEDIUM;
                        }                        
                    }
                    ret += Print.PrintText.NEWLINE;

                    // The post-print block needs both a title and a message; if either is empty,
                    // both are omitted.
                    if (!postText.Equals("") && !postPrintMsg.Equals(""))
                    {
                        ret += postText;
                        ret += Print.PrintText.NEWLINE;
                        // "$LF$" markers in the post-print message become printer line breaks.
                        if (postPrintMsg.IndexOf("$LF$") == -1)
                        {
                            ret += postPrintMsg;
                        }
                        else
                        {
                            ret += MessageUtil.replaceAll(postPrintMsg, "$LF$", Print.PrintText.NEWLINE);
                        }
                        ret += Print.PrintText.NEWLINE;
                    }
                }
                else
                {
                    ret += Print.PrintText.NEWLINE;
                    ret += Print.PrintText.NEWLINE;
                    ret += transactionType;
                    ret += Print.PrintText.NEWLINE;
                    ret += transactionDateTimeOut;
                    ret += Print.PrintText.NEWLINE;
                    ret += Print.PrintText.NEWLINE;
                    ret += Print.PrintText.STOPBOLD;
                    ret += Print.PrintText.LARGE;
                    ret += MessageUtil.formatPrintingLine(resultDescription, true);
                    ret += Print.PrintText.NEWLINE;
                    ret += Print.PrintText.LARGE;
                    ret += MessageUtil.formatPrintingLine(merchantName, true);
                    ret += Print.PrintText.NEWLINE;
                    ret += Print.PrintText.STOPBOLD;
                    ret += Print.PrintText.MEDIUM;
                    // Result codes "1", "9" and "255" omit the card details on a failure receipt,
                    // and other failure codes print them. "9" is also the default when the JSON
                    // has no result code.
                    List<string> errorCodes = new List<string>(new string[] { "1", "9", "255" });

                    // Here the PAN line is printed even when pan is empty, unlike in the approved
                    // layout.
                    if (!errorCodes.Contains(resultCode))
                    {
                        ret += "PAN " + pan;
                        ret += Print.PrintText.NEWLINE;
                        if (!customerName.Equals(""))
                        {
                            ret += customerName;
                            ret += Print.PrintText.NEWLINE;
                        }
                        if (!accountType.Equals(""))
                        {
                            ret += accountType;
                            ret += Print.PrintText.NEWLINE;
                        }
                    }
                    ret += Print.PrintText.NEWLINE;
                    ret += Print.PrintText.STOPBOLD;
                    ret += Print.PrintText.LARGE;
                    ret += transactionAmountOut;
                    ret += Print.PrintText.NEWLINE;
                    ret += Print.PrintText.NEWLINE;
                    ret += Print.PrintText.NEWLINE;

                    ret += Print.PrintText.STOPBOLD;
                    ret += Print.PrintText.MEDIUM;
                }

                // The transaction-details section follows both layouts.
                ret += Print.PrintText.SMALL;
                ret += "Transaction Details";
                ret += Print.PrintText.NEWLINE;
                // AREF, USN and DSN appear only on the merchant copy, and only when non-empty.
                if (printMerchant)
                {
                    if (!aref.Equals(""))
                    {
                        ret += "AREF " + aref;
                        ret += Print.PrintText.NEWLINE;
                    }
                    if (!merchantUsn.Equals(""))
                    {
                        ret += "USN " + merchantUsn;
                        ret += Print.PrintText.NEWLINE;
                    }
                    if (!dsn.Equals(""))
                    {
                        ret += "DSN " + dsn;
                        ret += Print.PrintText.NEWLINE;
                    }
                }
                // MREF is printed even when it is empty.
                ret += "MREF " + mref;
                ret += Print.PrintText.NEWLINE;
                ret += Print.PrintText.NEWLINE;
                if (!aid.Equals(""))
                {
                    ret += "AID " + aid;
                    ret += Print.PrintText.NEWLINE;
                }
                if (!tsi.Equals(""))
                {
                    ret += "TSI " + tsi;
                    ret += Print.PrintText.NEWLINE;
                }
                if (!tc.Equals(""))
                {
                    ret += "TC " + tc;
                    ret += Print.PrintText.NEWLINE;
                }
                if (!tvr.Equals(""))
                {
                    ret += "TVR " + tvr;
                    ret += Print.PrintText.NEWLINE;
                }
                if (!cvmr.Equals(""))
                {
                    ret += "CVMR " + cvmr;
                    ret += Print.PrintText.NEWLINE;
                }
                // A form feed ends the receipt before RequestAsString converts the markup.
                ret += Print.StringContolCodes.FF;
                // The converted string is what gets split into lines and what the method returns.
                ret = Print.PrintText.RequestAsString(ret);

                MiuraMessage message = new MiuraMessage(callback, isDebug);
                Print print = new Print(false);
                // Each line of the converted text becomes its own Print command, and exactly one
                // queued packet is read after each one, whatever it is.
                StringReader reader = new StringReader(ret);
   
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    print.setPrintText(line);
                    write(message.prepareCommand(print));

                    // The packet is discarded; this read only keeps each line paced to one device
                    // reply.
                    Byte[] buffer = ReadFromQueue();
                }
            }
            catch (Exception e)
            {
                throw new MobilePosException("Printing of receipt failed.", e);
            }

            // Returns the converted text after all lines are sent. Failures while building or
            // printing are wrapped in MobilePosException.
            return ret;
        }

        /// <summary>
        /// Builds an HTML version of the same receipt without contacting the device. It follows
        /// printReceipt's layout, but maps transaction types differently, HTML-encodes every
        /// inserted value and adds an optional graphic from ReceiptGraphicUrl. There is no
        /// try/catch, so exceptions from the property helpers reach the caller unwrapped.
        /// </summary>
        public String getHtmlReceipt(String jsonProperties, bool printMerchant)
        {
            String htmlReceipt = "";
            // Encoded once here for use inside the src attribute.
            String receiptWatermarkUrl = WebUtility.HtmlEncode(MessageUtil.getProperty<string>(jsonProperties, ParameterKey.ReceiptGraphicUrl, ""));
            // General
            String resultCode = MessageUtil.getProperty<string>(jsonProperties, ParameterKey.ResultCode, "9");
            String resultDescription = MessageUtil.getProperty<string>(jsonProperties, ParameterKey.ResultDescription, "Unable to process");
            
            String transactionType = MessageUtil.getProperty<string>(jsonProperties, ParameterKey.TransactionType, MobilePosUtil.Sale);
            // Here the type is Refund when it equals MobilePosUtil.Payment, and Sale otherwise.
            if (transactionType.Equals(MobilePosUtil.Payment))
            {
                transactionType = "Refund";
            }
            else
            {
                transactionType = "Sale";
            }
            String transactionDateTimeOut = MessageUtil.getProperty<string>(jsonProperties, ParameterKey.DisplayTransactionDateTime, "");
            String merchantName = MessageUtil.getProperty<string>(jsonProperties, ParameterKey.MerchantName, "");
            String merchantUsn = MessageUtil.getProperty<string>(jsonProperties, ParameterKey.MerchantUSN, "");

            String merchantAddress = WebUtility.HtmlEncode(MessageUtil.getProperty<string>(jsonProperties, ParameterKey.MerchantAddress, ""));
            // Encoding happens first, so the <br /> tags inserted for each newline are not
            // escaped.
            if (!merchantAddress.Trim().Equals(""))
            {
                merchantAddress = MessageUtil.replaceAll(merchantAddress, "\n", "<br />\n");
            }

            String merchantCity = MessageUtil.getProperty<string>(jsonProperties, ParameterKey.MerchantCity, "");
            String merchantCountry = MessageUtil.getProperty<string>(jsonProperties, ParameterKey.MerchantCountry, "");

            String customerName = MessageUtil.getProperty<string>(jsonProperties, ParameterKey.CustomerName, "");

            // Refund/Payment
            String pan = MessageUtil.getProperty<string>(jsonProperties, ParameterKey.DottedPAN, "");
            // Masking happens before encoding, so the asterisks pass through unchanged.
            if (pan.Length >= 4)
                pan = MessageUtil.replicate('*', pan.Length - 4) + pan.Substring(pan.Length - 4);
            
            String transactionAmountOut = MessageUtil.getProperty<string>(jsonProperties, ParameterKey.DisplayTransactionAmount, "");

            // Others
            String acquirer = MessageUtil.getProperty<string>(jsonProperties, ParameterKey.Acquirer, "");
            // As in printReceipt, the card type comes from the masked PAN unless an application
            // label is present.
            String cardType = MobilePosUtil.getCardType(MessageUtil.convertDottedPan(pan)).ToString();
            if (MessageUtil.hasProperty(jsonProperties, ParameterKey.EMV_ApplicationLabel))
            {
                cardType = MessageUtil.getProperty<string>(jsonProperties, ParameterKey.EMV_ApplicationLabel, cardType);
            }
            String accountType = MessageUtil.getProperty<string>(jsonProperties, ParameterKey.AccountType, "Credit");

            // Overwrite the default account type with the card type if it can be derived from the bank response.
            // Credit Card - Visa, Mastercard, 305-Diners, 34/37-Amex

            if (!cardType.Equals(CardType.Unknown.ToString()))
            {
                accountType = cardType + " - " + accountType;
            }

            String authCode = MessageUtil.getProperty<string>(jsonProperties, ParameterKey.AuthorisationCode, "");
            String aref = MessageUtil.getProperty<string>(jsonProperties, ParameterKey.AcquirerReference, "");

            String dsn = MessageUtil.getProperty<string>(jsonProperties, ParameterKey.DeviceSerialNumber, "");
            String mref = MessageUtil.getProperty<string>(jsonProperties, ParameterKey.MerchantReference, "");
            String aid = MessageUtil.getProperty<string>(jsonProperties, ParameterKey.EMV_ApplicationIdentifier, "");
            String tsi = MessageUtil.getProperty<string>(jsonProperties, ParameterKey.EMV_TransactionStatusInformation, "");
            String tc = MessageUtil.getProperty<string>(jsonProperties, ParameterKey.EMV_TerminalCapabilities, "");
            String tvr = MessageUtil.getProperty<string>(jsonProperties, ParameterKey.EMV_TerminalVerificationResult, "");
            String cvmr = MessageUtil.getProperty<string>(jsonProperties, ParameterKey.EMV_CardHolderVerificationMethodResult, "");

            String postText = MessageUtil.getProperty<string>(jsonProperties, ParameterKey.Name, "");
            String postPrintMsg = MessageUtil.getProperty<string>(jsonProperties, ParameterKey.Value, "");
            bool signatureRequired = MessageUtil.getProperty<bool>(jsonProperties, "RequestSignature", true);

            // Every value is encoded before the markup is assembled. "$LF$" survives encoding
            // unchanged, so the later replacement in postPrintMsg still finds it.
            resultDescription = WebUtility.HtmlEncode(resultDescription);
            transactionDateTimeOut = WebUtility.HtmlEncode(transactionDateTimeOut);
            merchantName = WebUtility.HtmlEncode(merchantName);
            merchantUsn = WebUtility.HtmlEncode(merchantUsn);
            merchantCity = WebUtility.HtmlEncode(merchantCity);
            merchantCountry = WebUtility.HtmlEncode(merchantCountry);
            customerName = WebUtility.HtmlEncode(customerName);
            pan = WebUtility.HtmlEncode(pan);
            transactionAmountOut = WebUtility.HtmlEncode(transactionAmountOut);
            acquirer = WebUtility.HtmlEncode(acquirer);
            accountType = WebUtility.HtmlEncode(accountType);
            authCode = WebUtility.HtmlEncode(authCode);
            aref = WebUtility.HtmlEncode(aref);
            dsn = WebUtility.HtmlEncode(dsn);
            mref = WebUtility.HtmlEncode(mref);
            aid = WebUtility.HtmlEncode(aid);
            tsi = WebUtility.HtmlEncode(tsi);
            tc = WebUtility.HtmlEncode(tc);
            tvr = WebUtility.HtmlEncode(tvr);
            cvmr = WebUtility.HtmlEncode(cvmr);
            postText = WebUtility.HtmlEncode(postText);
            postPrintMsg = WebUtility.HtmlEncode(postPrintMsg);

            // The document is built by string concatenation, and each value is placed in its own
            // clsReceipt div.
            htmlReceipt = "<!DOCTYPE html>";
            htmlReceipt += "<html>\n";
            htmlReceipt += "<head>\n";
            if (printMerchant)
            {
                htmlReceipt += "<title>MerchantReceipt</title>\n";
            }
            else
            {
                htmlReceipt += "<title>CustomerReceipt</title>\n";
            }
            htmlReceipt += "<style>\n";
            htmlReceipt += "div.clsReceipt { margin: 6px 1px 1px 15px; clear: both; float:left; text-align: left; vertical-align: middle; font-size: 11px; font-family: arial; font-weight: normal; width: 200px; }\n";
            htmlReceipt += "</style>\n";
            htmlReceipt += "<head>\n";
            htmlReceipt += "<body>\n";
            htmlReceipt += "<div style=\"position: absolute; top: 20px; left: 0px; width:220px;\">\n";
            htmlReceipt += "<div>\n";
            // An empty URL omits the image block entirely.
            if (!receiptWatermarkUrl.Equals(""))
            {
                htmlReceipt += "<div class=\"clsReceipt\">\n";
                htmlReceipt += "<img src=\"" + receiptWatermarkUrl + "\" />\n";
                htmlReceipt += "</div>\n";
            }
            htmlReceipt += "<div class=\"clsReceipt\" style=\"font-size: 15px; font-weight: bold; text-align: center;\">\n";
            // Result code "0" selects the approved layout, exactly as in printReceipt.
            if (resultCode.Equals("0"))
            {
                if (printMerchant)
                {
                    htmlReceipt += "Merchant\n";
                    htmlReceipt += "<br />\n";
                    htmlReceipt += "Receipt\n";
                }
                else
                {
                    htmlReceipt += "Customer\n";
                    htmlReceipt += "<br />\n";
                    htmlReceipt += "Receipt\n";
                }
                htmlReceipt += "</div>\n";
                htmlReceipt += "<div class=\"clsReceipt\">\n";
                htmlReceipt += acquirer + "\n";
                htmlReceipt += "</div>\n";
                htmlReceipt += "<div class=\"clsReceipt\">\n";
                htmlReceipt += transactionType + "\n";
                htmlReceipt += "</div>\n";
                htmlReceipt += "<div class=\"clsReceipt\">\n";
                htmlReceipt += transactionDateTimeOut + "\n";
                htmlReceipt += "</div>\n";
                htmlReceipt += "<div class=\"clsReceipt\" style=\"font-size: 15px; font-weight: bold;\">\n";
                htmlReceipt += "<br />\n";
                htmlReceipt += "Approved\n";
                htmlReceipt += "</div>\n";
                htmlReceipt += "<div class=\"clsReceipt\" style=\"font-size: 15px; font-weight: bold;\">\n";
                htmlReceipt += "<br />\n";
                htmlReceipt += merchantName + "\n";
                htmlReceipt += "</div>\n";
                if (!merchantAddress.Equals(""))
                {
                    htmlReceipt += "<div class=\"clsReceipt\">\n";
                    htmlReceipt += merchantAddress + "\n";
                    htmlReceipt += "</div>\n";
                    htmlReceipt += "<br />\n";
                }
                if (!merchantCity.Equals(""))
                {
                    htmlReceipt += "<div class=\"clsReceipt\">\n";
                    htmlReceipt += merchantCity + "\n";
                    htmlReceipt += "</div>\n";
                }
                if (!merchantCountry.Equals(""))
                {
                    htmlReceipt += "<div class=\"clsReceipt\">\n";
                    htmlReceipt += merchantCountry + "\n";
                    htmlReceipt += "</div>\n";
                }
                if (!pan.Equals(""))
                {
                    htmlReceipt += "<div class=\"clsReceipt\">\n";
                    htmlReceipt += "<br />\n";
                    htmlReceipt += "PAN: " + pan + "\n";
                    htmlReceipt += "</div>\n";
                }
                if (!customerName.Equals(""))
                {
                    htmlReceipt += "<div class=\"clsReceipt\">\n";
                    htmlReceipt += customerName + "\n";
                    htmlReceipt += "</div>\n";
                }
                if (!accountType.Equals(""))
                {
                    htmlReceipt += "<div class=\"clsReceipt\">\n";
                    htmlReceipt += accountType + "\n";
                    htmlReceipt += "</div>\n";
                }
                if (!authCode.Equals("") && !authCode.Equals("0"))
                {
                    htmlReceipt += "<div class=\"clsReceipt\">\n";
                    htmlReceipt += "AuthCode: " + authCode + "\n";
                    htmlReceipt += "</div>\n";
                }
                htmlReceipt += "<div class=\"clsReceipt\" style=\"font-size: 15px; font-weight: bold;\">\n";
                htmlReceipt += "<br />\n";
                htmlReceipt += transactionAmountOut + "\n";
                htmlReceipt += "</div>\n";
                htmlReceipt += "<div class=\"clsReceipt\">\n";
                htmlReceipt += "<br />\n";
                htmlReceipt += "</div>\n";

                // The merchant copy adds a spacer, plus the signature or PIN block for a Sale.
                if (printMerchant)
                {
                    if (transactionType == "Sale")
                    {
                        if (signatureRequired)
                        {
                            htmlReceipt += "<div class=\"clsReceipt\" style=\"vertical-align: bottom;\">\n";
                            htmlReceipt += "___________________________________\n";
                            htmlReceipt += "</div>\n";
                            htmlReceipt += "<div class=\"clsReceipt\" style=\"font-size: 8px; vertical-align: top;\">\n";
                            htmlReceipt += "Customer Signature\n";
                            htmlReceipt += "</div>\n";
                        }
                        else
                        {
                            htmlReceipt += "<div class=\"clsReceipt\">\n";
                            htmlReceipt += "AUTHORIZED BY PIN\n";
                            htmlReceipt += "</div>\n";
                            htmlReceipt += "<div class=\"clsReceipt\">\n";
                            htmlReceipt += "NO SIGNATURE REQUIRED\n";
                            htmlReceipt += "</div>\n";
                        }
                    }
                    htmlReceipt += "<div class=\"clsReceipt\">\n";
                    htmlReceipt += "<br />\n";
                    htmlReceipt += "</div>\n";
                }

                // Both the title and the message must be non-empty for the post-print block to
                // appear.
                if (!postText.Equals("") && !postPrintMsg.Equals(""))
                {
                    htmlReceipt += "<div class=\"clsReceipt\">\n";
                    htmlReceipt += postText + "\n";
                    htmlReceipt += "</div>\n";
                    if (postPrintMsg.IndexOf("$LF$") == -1)
                    {
                        htmlReceipt += "<div class=\"clsReceipt\">\n";
                        htmlReceipt += postPrintMsg + "\n";
                        htmlReceipt += "</div>\n";
                    }
                    else
                    {
                        htmlReceipt += "<div class=\"clsReceipt\">\n";
                        // Markers become <br /> tags here instead of printer line breaks.
                        htmlReceipt += MessageUtil.replaceAll(postPrintMsg, "$LF$", "<br />") + "\n";
                        htmlReceipt += "</div>\n";
                    }
                    htmlReceipt += "<div class=\"clsReceipt\">\n";
                    htmlReceipt += "<br />\n";
                    htmlReceipt += "</div>\n";
                }
            }
            else
            {
                htmlReceipt += "<div class=\"clsReceipt\">\n";
                htmlReceipt += transactionType + "\n";
                htmlReceipt += "</div>\n";
                htmlReceipt += "<div class=\"clsReceipt\">\n";
                htmlReceipt += transactionDateTimeOut + "\n";
                htmlReceipt += "</div>\n";
                htmlReceipt += "<div class=\"clsReceipt\" style=\"font-size: 15px; font-weight: bold;\">\n";
                htmlReceipt += "<br />\n";
                htmlReceipt += resultDescription + "\n";
                htmlReceipt += "</div>\n";
                htmlReceipt += "<div class=\"clsReceipt\" style=\"font-size: 15px; font-weight: bold;\">\n";
                htmlReceipt += "<br />\n";
                htmlReceipt += merchantName + "\n";
                htmlReceipt += "</div>\n";
                // The same three codes as in printReceipt hide the card details.
                List<string> errorCodes = new List<string>(new string[] { "1", "9", "255" });
                if (!errorCodes.Contains(resultCode))
                {
                    htmlReceipt += "<div class=\"clsReceipt\">\n";
                    htmlReceipt += "<br />\n";
                    htmlReceipt += pan + "\n";
                    htmlReceipt += "</div>\n";
                    if (!customerName.Equals(""))
                    {
                        htmlReceipt += "<div class=\"clsReceipt\">\n";
                        htmlReceipt += customerName + "\n";
                        htmlReceipt += "</div>\n";
                    }
                    if (!accountType.Equals(""))
                    {
                        htmlReceipt += "<div class=\"clsReceipt\">\n";
                        htmlReceipt += accountType + "\n";
                        htmlReceipt += "</div>\n";
                    }
                }
                htmlReceipt += "<div class=\"clsReceipt\" style=\"font-size: 15px; font-weight: bold;\">\n";
                htmlReceipt += "<br />\n";
                htmlReceipt += transactionAmountOut + "\n";
                htmlReceipt += "</div>\n";
                htmlReceipt += "<div class=\"clsReceipt\">\n";
                htmlReceipt += "<br />\n";
                htmlReceipt += "</div>\n";
            }

            htmlReceipt += "<div class=\"clsReceipt\" style=\"font-size: 8px; vertical-align: top;\">\n";
            htmlReceipt += "Transaction Details\n";
            htmlReceipt += "</div>\n";

            // Merchant-only reference fields, each shown only when non-empty.
            if (printMerchant)
            {
                if (!aref.Equals(""))
                {
                    htmlReceipt += "<div class=\"clsReceipt\" style=\"font-size: 8px; vertical-align: top;\">\n";
                    htmlReceipt += "AREF: " + aref + "\n";
                    htmlReceipt += "</div>\n";
                }
                if (!merchantUsn.Equals(""))
                {
                    htmlReceipt += "<div class=\"clsReceipt\" style=\"font-size: 8px; vertical-align: top;\">\n";
                    htmlReceipt += "USN: " + merchantUsn + "\n";
                    htmlReceipt += "</div>\n";
                }
                if (!dsn.Equals(""))
                {
                    htmlReceipt += "<div class=\"clsReceipt\" style=\"font-size: 8px; vertical-align: top;\">\n";
                    htmlReceipt += "DSN: " + dsn + "\n";
                    htmlReceipt += "</div>\n";
                }
            }
            // MREF is always emitted, even when empty, matching the printed receipt.
            htmlReceipt += "<div class=\"clsReceipt\" style=\"font-size: 8px; vertical-align: top;\">\n";
            htmlReceipt += "MREF: " + mref + "\n";
            htmlReceipt += "</div>\n";
            if (!aid.Equals(""))
            {
                htmlReceipt += "<div class=\"clsReceipt\" style=\"font-size: 8px; vertical-align: top;\">\n";
                htmlReceipt += "<br />\n";
                htmlReceipt += "AID: " + aid + "\n";
                htmlReceipt += "</div>\n";
            }
            if (!tsi.Equals(""))
            {
                htmlReceipt += "<div class=\"clsReceipt\" style=\"font-size: 8px; vertical-align: top;\">\n";
                htmlReceipt += "TSI: " + tsi + "\n";
                htmlReceipt += "</div>\n";
            }
            if (!tc.Equals(""))
            {
                htmlReceipt += "<div class=\"clsReceipt\" style=\"font-size: 8px; vertical-align: top;\">\n";
                htmlReceipt += "TC: " + tc + "\n";
                htmlReceipt += "</div>\n";
            }
            if (!tvr.Equals(""))
            {
                htmlReceipt += "<div class=\"clsReceipt\" style=\"font-size: 8px; vertical-align: top;\">\n";
                htmlReceipt += "TVR: " + tvr + "\n";
                htmlReceipt += "</div>\n";
            }
            if (!cvmr.Equals(""))
            {
                htmlReceipt += "<div class=\"clsReceipt\" style=\"font-size: 8px; vertical-align: top;\">\n";
                htmlReceipt += "CVMR: " + cvmr + "\n";
                htmlReceipt += "</div>\n";
            }
            htmlReceipt += "</div>\n";
            htmlReceipt += "</body>\n";
            htmlReceipt += "</html>\n";
            return htmlReceipt;
        }        

        /// <summary>
        /// Called on the reader thread for each unsolicited packet. It turns device status reports
        /// into Status and StatusDescription JSON passed to callback.callBackMethod, and reports
        /// without a device status value raise no callback. Only JsonException is wrapped; other
        /// exceptions propagate to the reader loop.
        /// </summary>
        public void checkUnsolicitedMessage(Byte[] informationField)
        {
            try
            {
                UnsolicitedMessage unsolicitedMessage = new UnsolicitedMessage(informationField, callback, isDebug);
                if (unsolicitedMessage.deserialize())
                {
                    // Card and key events usually carry no device status and stop here; their
                    // packets are still queued by the reader.
                    if (unsolicitedMessage.getDeviceStatusValue() == null)
                    {
                        return;
                    }
                    // Powering off and rebooting both report status "1" with the device's text.
                    if (unsolicitedMessage.getDeviceStatusValue().Equals(DevicePoweringOff))
                    {
                        // Power off by pressing the On button for 3 seconds
                        JObject properties = new JObject();
                        properties.Add(ParameterKey.Status, "1");
                        properties.Add(ParameterKey.StatusDescription, unsolicitedMessage.getDeviceStatusText());

                        callback.callBackMethod(properties.ToString());
                    }
                    else if (unsolicitedMessage.getDeviceStatusValue().Equals(DeviceRebooting))
                    {                        
                        // Reboot by pressing the On button for 8 seconds
                        JObject properties = new JObject();
                        properties.Add(ParameterKey.Status, "1");
                        properties.Add(ParameterKey.StatusDescription, unsolicitedMessage.getDeviceStatusText());

                        callback.callBackMethod(properties.ToString());
                    }
                    else 
                    {
                        JObject properties = new JObject();
                        // The battery level is hex: "0A" is 10 and warns, while "0B" is 11 and
                        // does not. The warning text names the limit, not the measured level, and
                        // a null level skips the warning.
                        if (unsolicitedMessage.getBatteryLevel() != null &&  Convert.ToInt32(unsolicitedMessage.getBatteryLevel(), 16) <= BatteryLevelWarning)
                        {
                            properties.Add(ParameterKey.Status, "1");
                            properties.Add(ParameterKey.StatusDescription, "Battery Level below " + BatteryLevelWarning);
                        }
                        else
                        {
                            properties.Add(ParameterKey.Status, "0");
                            properties.Add(ParameterKey.StatusDescription, unsolicitedMessage.getDeviceStatusText());
                        }

                        // Every other device status is forwarded, with status "0" unless the
                        // battery is low.
                        callback.callBackMethod(properties.ToString());
                    }
                }
             }
            catch (JsonException e)
            {
                throw new MobilePosException("Checking UnsolicitedMessage failed.", e);
            }
        }

        /// <summary>
        /// All commands pass through here. An IOException becomes a MobilePosException, and other
        /// exceptions from the provider pass through unchanged.
        /// </summary>
        public void write(byte[] data)
        {
            try
            {
                provider.write(data);
            }
            catch (IOException e)
            {
                throw new MobilePosException("Writing to device failed", e);
            }
        }

        /// <summary>
        /// True while an authorisation-display thread exists, has not stopped and has not been told
        /// to stop. While it holds, ReadFromQueue never times out for any caller.
        /// </summary>
        private bool ignoreTimeout() 
        {
            return (waitingForAuthorisationThread != null && waitingForAuthorisationThread.ThreadState != ThreadState.Stopped
                       && StopWaitingForAuthorisationThread == false);
        }

        /// <summary>
        /// Concatenates buffered multi-packet parts. Example: 200 buffered bytes plus a 150-byte
        /// packet give a new 350-byte array.
        /// </summary>
        private static byte[] appendPacket(byte[] rspBuffer, byte[] packet)
        {
            // With nothing buffered yet, the packet array itself is returned rather than a copy.
            if (rspBuffer == null)
                return packet;
            byte[] ret = new byte[rspBuffer.Length + packet.Length];
            Array.Copy(rspBuffer, 0, ret, 0, rspBuffer.Length);
            Array.Copy(packet, 0, ret, rspBuffer.Length, packet.Length);
            return ret;
        }
    }
}
