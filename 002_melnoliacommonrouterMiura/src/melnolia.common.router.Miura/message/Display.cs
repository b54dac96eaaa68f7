/*
 * Builds a display command whose fourth header byte is P2_LCD_ON or P2_LCD_OFF according to
 * lightOn. setDisplayText replaces the body with the text's UTF-8 bytes.
 */
using System.Text;

namespace melnolia.common.router.miura.message
{
    public class Display : Command {

        private static byte CLASS = 0xD2;
        private static byte INSTRUCTION = 0x01;
        private static byte P1 = 0x00;
        private static byte P2_LCD_OFF = 0x0;
        private static byte P2_LCD_ON = 0x1;


        public Display(bool lightOn)
            : base(new byte[] { CLASS, INSTRUCTION, P1, lightOn ? P2_LCD_ON : P2_LCD_OFF }, false) { }

        public void setDisplayText(string text){
                setBody(Encoding.UTF8.GetBytes(text));
        }
    }
}
