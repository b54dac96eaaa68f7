/*
 * Builds the system-clock command. Passing true to the constructor turns on appendLE, so a
 * trailing 0x00 le byte follows the body. setDateTime wraps a date tag and a time tag in a 0xE0
 * container. With six-digit date and time strings the tags are five and six bytes, so the
 * container length byte is 0x0B. Without setDateTime the body stays null.
 */
using System;
using System.IO;
using System.Linq;
using melnolia.common.router.miura.util;

namespace melnolia.common.router.miura.message
{
    public class SystemClock : Command
    {
        private static readonly byte CLASS = 0xD0;
        private static readonly byte INSTRUCTION = 0x10;
        private static readonly byte P1 = 0x00;
        private static readonly byte P2 = 0x00;

        public SystemClock(Boolean setDateTime) : base(new byte[] { CLASS, INSTRUCTION, P1, P2 }, setDateTime) { }

        public void setDateTime (String date, String time)
        {
            Byte TYPE_CONSTRUCTED = 0xE0;
            Byte[] tagDate = MessageUtil.parseHexString("9A03" + date);
            Byte[] tagTime = MessageUtil.parseHexString("9F2103" + time);

            Int32 bodyLenth = tagDate.Length + tagTime.Length;
            MemoryStream msStream = new MemoryStream();
            msStream.WriteByte(TYPE_CONSTRUCTED);
            msStream.WriteByte((Byte)(bodyLenth & 0xFF));
            msStream.Write(tagDate, 0, tagDate.Length);
            msStream.Write(tagTime, 0, tagTime.Length);
            base.setBody(msStream.ToArray());
        }
    }
}
