/*
 * Builds a secure-PAN command whose fourth header byte follows lightOn. Its body is an E0 template
 * holding at most one DFA206 prompt-index element.
 */
using System.IO;
using melnolia.common.router.miura.util;

namespace melnolia.common.router.miura.message
{
    public class GetSecurePAN : Command {

        private static byte CLASS = 0xD2;
        private static byte INSTRUCTION = 0x5A;
        private static byte P1 = 0x00;
        private static byte P2_LCD_OFF = 0x0;
        private static byte P2_LCD_ON = 0x1;


        public GetSecurePAN(bool lightOn)
            : base(new byte[] { CLASS, INSTRUCTION, P1, lightOn ? P2_LCD_ON : P2_LCD_OFF }, true) { }

        public void setConstructedBody(string securePromptIndex)
        {
            byte TEMPLATE_TAG = 0xE0;
            int sum = 0;

            byte[] sPIndex = securePromptIndex == null ? null : MessageUtil.parseHexString(securePromptIndex);
            // The element size is the data bytes plus four for tag and length; a null index gives
            // an empty template with body E0 00.
            sum = sPIndex == null ? 0 : sPIndex.Length + 4;

            MemoryStream output = new MemoryStream();
            output.WriteByte(TEMPLATE_TAG);
            output.WriteByte((byte)(sum & 0xFF));
            if (sPIndex != null)
            {
                byte[] spIndexTag = MessageUtil.parseHexString("DFA206");
                output.Write(spIndexTag, 0, spIndexTag.Length);
                output.WriteByte((byte)(sPIndex.Length & 0xFF));
                output.Write(sPIndex, 0, sPIndex.Length);
            }
            setBody(output.ToArray());
        }
    }
}
