/*
 * Builds a fixed-header command whose third header byte is P1_SLEEP or P1_NOT_SLEEP, chosen by
 * toEnableSleep, using the Command constructor with no body argument.
 */
namespace melnolia.common.router.miura.message
{
    public class BatteryStatus : Command
    {

        private static byte CLASS = 0xD0;
        private static byte INSTRUCTION = 0x62;
        private static byte P1_SLEEP = 0x01;
        private static byte P1_NOT_SLEEP = 0x00;
        private static byte P2 = 0x00;


        public BatteryStatus(bool toEnableSleep)
            : base(new byte[] { CLASS, INSTRUCTION, (toEnableSleep ? P1_SLEEP : P1_NOT_SLEEP ), P2 }, false)
        {
        }
    }
}
