/*
 * Builds a binary-write command that splits a file offset between the header and the body.
 */
using System;
using melnolia.common.router.miura.util;

namespace melnolia.common.router.miura.message
{
    public class UpdateBinary : Command
    {
        private static readonly byte CLASS = 0x00;
        private static readonly byte INSTRUCTION = 0xD6;

        public UpdateBinary() : base(new byte[] { CLASS, INSTRUCTION, 0x00, 0x00 }, false) { }

        public void setAddressToWrite(int position, byte[] bytesToWrite)
        {
            // Offset 0 sends the data unchanged as the body and keeps the current header, which on
            // a fresh instance has P1 and P2 of 00.
            if (position == 0)
            {
                setBody(bytesToWrite);
                return;
            }
            else
            {
                // Any other offset becomes six hex digits split into three bytes. For example,
                // 0x012345 gives P1 0x81 (01 plus 0x80) and P2 0x23, and 45 is placed before the
                // data. Offsets of 0x1000000 or more throw, and so do negative offsets, whose hex
                // form has eight digits.
                String str = position.ToString("X6");
                if (str.Length > 6)
                    throw new Exception("Offset is too big.");

                Byte[] addressToWrite = MessageUtil.parseHexString(str);

                Byte p1 = (Byte)(addressToWrite[0] + 0x80);
                Byte p2 = addressToWrite[1];
                setHeader(new Byte[] { CLASS, INSTRUCTION, p1, p2 });
                Byte[] writeData = new Byte[bytesToWrite.Length + 1];
                writeData[0] = addressToWrite[2];
                Array.Copy(bytesToWrite, 0, writeData, 1, bytesToWrite.Length);
                setBody(writeData);
            }
        }
    }
}
