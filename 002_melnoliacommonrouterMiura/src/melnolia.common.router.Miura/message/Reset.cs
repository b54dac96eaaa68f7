/*
 * Builds a reset command: P1 is 0x00 for a soft reset and 0x01 otherwise. The empty body makes
 * serialize emit five bytes: the header plus a zero length byte.
 */
using System;
using melnolia.common.router.miura.util;
/// <summary>
/// Reset Command
/// </summary>
namespace melnolia.common.router.miura.message
{
    public class Reset : Command
    {
        private static readonly byte CLASS = 0xD0;
        private static readonly byte INSTRUCTION = 0x00;
        private static readonly byte P1_SOFT = 0x00;
        private static readonly byte P1_HARD = 0x01;
        private static readonly byte P2 = 0x00;

        public Reset(Boolean isSoftReset) : base(new byte[] { CLASS, INSTRUCTION, isSoftReset ? P1_SOFT: P1_HARD, P2 }, new byte[] { }, false) { }
    }
}
