/*
 * Defines a parameterless command with fixed header bytes CLASS, INSTRUCTION, P1, P2 and an empty
 * body.
 */
namespace melnolia.common.router.miura.message
{
    public class Beep : Command
    {

        private static byte CLASS = 0xD2;
        private static byte INSTRUCTION = 0xA1;
        private static byte P1 = 0x01;
        private static byte P2 = 0x00;

        public Beep()
            : base(new byte[] { CLASS, INSTRUCTION, P1, P2 }, new byte[0], false)
        {
        }
    }
}
