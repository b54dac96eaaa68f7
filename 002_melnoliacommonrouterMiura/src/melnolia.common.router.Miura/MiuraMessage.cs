/*
 * Turns a Command into a framed byte array for sending, and splits a received frame into its
 * parts. prepareCommand uses the command's serialized bytes as the information field, puts a
 * three-byte prologue in front and one XOR checksum byte after it. decodeMessage slices a received
 * buffer the same way and sets MessageType from the second prologue byte. Both methods overwrite
 * the shared prologue, informationField and epilogue fields, so the getters return whatever the
 * last call built or decoded. The callback is used only when isDebug is set, to write hex trace
 * text.
 */
using System.IO;
using melnolia.common.router.miura;
using melnolia.common.router.miura.util;
using melnolia.common.router.miura.message;
using melnolia.common.router.util;

namespace melnolia.common.router.miura
{
    public class MiuraMessage
    {

        /// <summary>
        /// NAD and PCB are the fixed first and second prologue bytes of outgoing frames; the PCB_
        /// values below are matched against the second byte of incoming frames.
        /// </summary>
        private static readonly byte NAD = 0x01;
        private static readonly byte PCB = 0x00;
        private static readonly byte PCB_UNSOLICITED = 0x40;
        private static readonly byte PCB_RESPONSE = 0x00;

        private byte[] prologue, informationField;
        private byte epilogue;
        private MiuraMessageType messageType;
        private MobilePosCallBack callback;
        private bool isDebug = false;

        public MiuraMessage(MobilePosCallBack callback, bool isDebug)
        {
            // An instance starts as a Command frame; only decodeMessage or the MessageType setter
            // changes this.
            this.messageType = MiuraMessageType.Command;
            this.callback = callback;
            this.isDebug = isDebug;
        }
        public byte[] prepareCommand(Command cmd)
        {
            try
            {
                informationField = cmd.serialize();
                // Only the low eight bits of the field size are kept, so a 300-byte field is
                // announced with length 44.
                byte length = (byte)(informationField.Length & 0xFF);
                prologue = new byte[] { NAD, PCB, length };
                // The checksum is the XOR of every prologue and information byte. Example for a
                // soft Reset: field D0 00 00 00 00, prologue 01 00 05, XOR gives D4, so the frame
                // is 01 00 05 D0 00 00 00 00 D4.
                int checksum = 0;
                foreach (var pInt in prologue)
                {
                    checksum = checksum ^ (pInt & 0xFF);
                }
                foreach (var investigatedByte in informationField)
                {
                    checksum = checksum ^ (investigatedByte & 0xFF);
                }
                epilogue = (byte)(checksum & 0xFF);
                MemoryStream msStream = new MemoryStream();
                msStream.Write(prologue, 0, prologue.Length);
                msStream.Write(informationField, 0, informationField.Length);
                msStream.WriteByte(epilogue);
                if (this.isDebug)
                {
                    this.callback.callBackFileData(DataType.MOBILEPOS, new MemoryStream(System.Text.Encoding.UTF8.GetBytes("WRITE : " + MessageUtil.byteArrayToHexString(msStream.ToArray(), ' ') + System.Environment.NewLine)));
                }
                return msStream.ToArray();
            }
            catch (System.Exception ex)
            {
                // Any failure, including a null cmd or an exception from cmd.serialize, ends in a
                // null return, so callers must check for null.
                if (this.isDebug)
                {
                    this.callback.callBackFileData(DataType.MOBILEPOS, new MemoryStream(System.Text.Encoding.UTF8.GetBytes("ERROR @prepareCommand : " + ex.Message + System.Environment.NewLine)));
                }
            }
            return null;
        }

        public void decodeMessage(byte[] message)
        {
            if (this.isDebug)
            {
                this.callback.callBackFileData(DataType.MOBILEPOS, new MemoryStream(System.Text.Encoding.UTF8.GetBytes("READ : " + MessageUtil.byteArrayToHexString(message, ' ') + System.Environment.NewLine)));
            }
            // Null, empty or shorter-than-prologue input returns without touching the fields,
            // which keep their values from the previous call.
            if (message == null || message.Length == 0)
                return;
            int prologueLength = 3;
            if (message.Length < prologueLength)
                return;
            // The second prologue byte then sets the type: 0x40 is unsolicited, 0x00 is a
            // response, and any other value is a multipacket response.
            prologue = new byte[prologueLength];
            System.Array.Copy(message, 0, prologue, 0, prologueLength);

            //check messageType
            if (prologue[1] == PCB_UNSOLICITED)
                messageType = MiuraMessageType.Unsolicited;
            else if (prologue[1] == PCB_RESPONSE)
                messageType = MiuraMessageType.Response;
            else
                messageType = MiuraMessageType.MultipacketResponse;

            // The declared length is clamped to the bytes after the prologue. For 01 00 05 AA BB
            // the field is AA BB, not five bytes, so a short buffer never causes an out-of-range
            // copy.
            int informationFieldLength = System.Math.Min(prologue[2] & 0xFF, message.Length - prologueLength);
            informationField = new byte[informationFieldLength];
            System.Array.Copy(message, 3, informationField, 0, informationFieldLength);
            // The epilogue is always the buffer's final byte, whatever the declared length says;
            // in the short example above, BB is both the last field byte and the epilogue.
            epilogue = message[message.Length - 1];

            if (this.isDebug)
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.Append("\tPrologue : " + MessageUtil.byteArrayToHexString(prologue, ' ') + System.Environment.NewLine);
                sb.Append("\tInformation Field : " + MessageUtil.byteArrayToHexString(informationField, ' ') + System.Environment.NewLine);
                sb.Append("\tEpilogue : " + MessageUtil.toHex(epilogue) + System.Environment.NewLine);
                this.callback.callBackFileData(DataType.MOBILEPOS, new MemoryStream(System.Text.Encoding.UTF8.GetBytes(sb.ToString())));
            }
        }

        public byte[] getPrologue()
        {
            return prologue;
        }

        public void setPrologue(byte[] prologue)
        {
            this.prologue = prologue;
        }

        public byte[] getInformationField()
        {
            return informationField;
        }

        public void setInformationField(byte[] informationField)
        {
            this.informationField = informationField;
        }

        public byte getEpilogue()
        {
            return epilogue;
        }

        public void setEpilogue(byte epilogue)
        {
            this.epilogue = epilogue;
        }

        /// <summary>
        /// Lets callers read the type set by decodeMessage or override it.
        /// </summary>
        public MiuraMessageType MessageType
        {
            get { return messageType; }
            set { messageType = value; }
        }
    }
}
