/*
 * Builds a command whose third header byte is P1_ENABLE when toEnable is true and P1_DISABLE
 * otherwise, with an empty body.
 */
namespace melnolia.common.router.miura.message
{
    public class KeyboardStatus : Command {

        private static byte CLASS = 0xD0;
        private static byte INSTRUCTION = 0x61;
        private static byte P1_ENABLE = 0x01;
        private static byte P1_DISABLE = 0x00;
        private static byte P2 = 0x00;


        public KeyboardStatus(bool toEnable)
            : base(new byte[] { CLASS, INSTRUCTION, toEnable ? P1_ENABLE : P1_DISABLE, P2 }, new byte[0], false){ }
    }
}
