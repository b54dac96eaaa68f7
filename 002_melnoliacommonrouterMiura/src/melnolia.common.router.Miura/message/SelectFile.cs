/*
 * Builds a file-selection command whose P1 is 0x00 for Append and 0x01 for Truncate. setFileName
 * stores the name's UTF-8 bytes as the length-prefixed body; until it is called, the command holds
 * only the header.
 */
using System;

namespace melnolia.common.router.miura.message
{
    public class SelectFile : Command
    {
        private static readonly byte CLASS = 0x00;
        private static readonly byte INSTRUCTION = 0xA4;
        private static readonly byte P1_APPEND = 0x00;
        private static readonly byte P1_TRUNCATE = 0x01;
        private static readonly byte P2 = 0x00;

        public enum MODE { Append, Truncate };

        public SelectFile(SelectFile.MODE mode) : base(new byte[] { CLASS, INSTRUCTION, mode == SelectFile.MODE.Append ? P1_APPEND : P1_TRUNCATE, P2 }, false) { }

        public void setFileName(String fileName)
        {
            setBody(System.Text.Encoding.UTF8.GetBytes(fileName));
        }
    }
}
