/*
 * Builds a system-log command whose P1 is 0x00 when toArchive is true and 0x01 otherwise; the
 * empty body serializes as one zero length byte after the header.
 */
using melnolia.common.router.miura.util;
using System;

namespace melnolia.common.router.miura.message
{
    public class SystemLog : Command
    {
        private static readonly byte CLASS = 0xD0;
        private static readonly byte INSTRUCTION = 0xE1;
        private static readonly byte P1_Archive = 0x00;
        private static readonly byte P1_Remove = 0x01;
        private static readonly byte P2 = 0x00;
        public SystemLog(Boolean toArchive) : base(new byte[] { CLASS, INSTRUCTION, toArchive? P1_Archive : P1_Remove, P2 }, new byte[] { }, false) { }
    }
}
