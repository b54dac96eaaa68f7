/*
 * Builds a command whose header is 00 DA followed by the two caller-given tag bytes as P1 and P2;
 * setData supplies a length-prefixed body.
 */
using System;

namespace melnolia.common.router.miura.message
{
    public class PutData : Command
    {
        private static readonly byte CLASS = 0x00;
        private static readonly byte INSTRUCTION = 0xDA;

        public PutData(Byte tagPart1, Byte tagPart2) : base(new byte[] { CLASS, INSTRUCTION, tagPart1, tagPart2 }, false) { }

        public void setData(Byte[] data)
        {
            setBody(data);
        }
    }
}
