using melnolia.common.router.miura.util;
using System;
//This class is used for read a file in binary. The start byte part of the message.
namespace melnolia.common.router.miura.message
{
    /// <summary>
    /// Builds the READ BINARY command; the header starts with offset zero and setAddressToRead
    /// places a nonzero offset.
    /// </summary>
    public class ReadBinary : Command
    {
        private static readonly byte CLASS = 0x00;
        private static readonly byte INSTRUCTION = 0xB0;

        public ReadBinary() : base(new byte[] { CLASS, INSTRUCTION, 0x00, 0x00 }, false) { }

        /// <summary>
        /// This function is used for setting up the message for callback.
        /// The read command reads the file from the internal card's flash memory.
        /// Because of this, the file has certain address (position) in the memory.
        /// In this function, we set the address for the file we want to read.
        /// </summary>
        /// <param name="position">Indicates the start byte where we want to start reading.</param>
        /// <param name="bytesToRead">How many bytes we want to read starting at the position.</param>
        public void setAddressToRead(int position, int bytesToRead)
        {
            // Offset zero keeps the header's zero P1 and P2 and sends no offset byte, only the
            // read length.
            if (position == 0)
            {
                base.setBody(new Byte[0], (Byte)bytesToRead);
                return;
            }
            else
            {
                // X6 yields six hex digits (three bytes); more digits means the offset is above
                // 0xFFFFFF.
                String str = position.ToString("X6");
                if (str.Length > 6)
                    throw new Exception("Offset is too big.");

                Byte[] addressToRead = MessageUtil.parseHexString(str);

                // The top bit of P1 is set with the offset's high byte, e.g. position 0x012345
                // gives P1 0x81, P2 0x23 and a body byte 0x45.
                Byte p1 = (Byte)(addressToRead[0] + 0x80);
                Byte p2 = addressToRead[1];
                base.setHeader(new Byte[] { CLASS, INSTRUCTION, p1, p2 });
                // The length is cast to a byte, so bytesToRead must be 0 to 255.
                base.setBody(new Byte[1] { addressToRead[2] }, (byte)bytesToRead);
            }


        }
    }
}
