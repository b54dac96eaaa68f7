/*
 * Builds a numeric-entry command whose fourth header byte follows lightOn. Its body is an E0
 * template of up to three elements, under tags DFA206, DFA207 and DFA208. Each element is three
 * tag bytes, one length byte and the data. The first two elements are left out when their argument
 * is null. The default value is always written, as "0" when none is given.
 */
using System.IO;
using melnolia.common.router.miura.util;

namespace melnolia.common.router.miura.message
{
    public class GetNumericData : Command {

        private static byte CLASS = 0xD2;
        private static byte INSTRUCTION = 0x04;
        private static byte P1 = 0x00;
        private static byte P2_LCD_OFF = 0x0;
        private static byte P2_LCD_ON = 0x1;


        public GetNumericData(bool lightOn)
            : base(new byte[] { CLASS, INSTRUCTION, P1, lightOn ? P2_LCD_ON : P2_LCD_OFF }, true) { }

        /// <summary>
        /// Same as passing a null defaultValue, so the default element carries "0".
        /// </summary>
        public void setConstructedBody(string securePromptIndex, string numberFormat)
        {
            setConstructedBody(securePromptIndex, numberFormat, null);
        }

        public void setConstructedBody(string securePromptIndex, string numberFormat, string defaultValue)
        {
            byte TEMPLATE_TAG = 0xE0;
            int sum = 0;

            // The prompt index and number format are hex strings parsed to bytes, while the
            // default value is sent as UTF-8 text.
            byte[] sPIndex = securePromptIndex == null ? null : MessageUtil.parseHexString(securePromptIndex);
            byte[] nFormat = numberFormat == null ? null : MessageUtil.parseHexString(numberFormat);
            byte[] defValue = defaultValue == null ? System.Text.Encoding.UTF8.GetBytes("0") : System.Text.Encoding.UTF8.GetBytes(defaultValue);

            // Each present element adds its data length plus four, for three tag bytes and one
            // length byte. E.g. index "01" with no format and no default gives 5 + 0 + 5 = 10, so
            // the body is E0 0A DF A2 06 01 01 DF A2 08 01 30.
            sum = (sPIndex == null ? 0 : sPIndex.Length + 4)
                    + (nFormat == null ? 0 : nFormat.Length + 4)
                    + (defValue.Length + 4);

            MemoryStream output = new MemoryStream();
            output.WriteByte(TEMPLATE_TAG);
            // Only the low eight bits of the template length are written.
            output.WriteByte((byte)(sum & 0xFF));
            if (sPIndex != null)
            {
                byte[] spIndexTag = MessageUtil.parseHexString("DFA206");
                output.Write(spIndexTag, 0, spIndexTag.Length);
                output.WriteByte((byte)(sPIndex.Length & 0xFF));
                output.Write(sPIndex, 0, sPIndex.Length);
            }

            if (nFormat != null)
            {
                byte[] spFormatTag = MessageUtil.parseHexString("DFA207");
                output.Write(spFormatTag, 0, spFormatTag.Length);
                output.WriteByte((byte)(nFormat.Length & 0xFF));
                output.Write(nFormat, 0, nFormat.Length);
            }

            // defaultValue is always included
            {
                byte[] defValueTag = MessageUtil.parseHexString("DFA208");
                output.Write(defValueTag, 0, defValueTag.Length);
                output.WriteByte((byte)(defValue.Length & 0xFF));
                output.Write(defValue, 0, defValue.Length);
            }

            setBody(output.ToArray());
        }
    }
}
