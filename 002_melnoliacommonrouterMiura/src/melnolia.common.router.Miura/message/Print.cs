/*
 * Builds print commands for the reader. The header picks printing or storing through P1.
 * setPrintText turns slip text with ${...} placeholders into control bytes, ends it with a
 * carriage return and sets it as the length-prefixed body. The placeholders map to
 * StringContolCodes, which are the ByteContolCodes decoded as UTF-8, so encoding them back yields
 * the same escape bytes.
 */
using System;
using System.Text;
using melnolia.common.router.miura.util;
using melnolia.common.router.miura;

namespace melnolia.common.router.miura.message
{
    public class Print : Command
    {
        /// <summary>
        /// Header bytes; P1 is P1_PRINT when printOrStore is true, otherwise P1_STORE.
        /// </summary>
        private static readonly byte CLASS = 0xD2;
        private static readonly byte INSTRUCTION = 0xA1;
        private static readonly byte P1_STORE = 0x00;
        private static readonly byte P1_PRINT = 0x01;
        private static readonly byte P2 = 0x00;

        // ascii code https://unicode-table.com/kr/
        // 0x1B 27 escape
        // 0x14 20
        // 0x43 67 C
        public static class StringContolCodes
        {
            /// <summary>
            /// Every code byte is below 0x80, so UTF-8 decoding gives one character per byte and
            /// RequestAsBytes restores the exact bytes.
            /// </summary>
            public readonly static string PRINTER_RESET = Encoding.UTF8.GetString(Print.ByteContolCodes.PRINTER_RESET, 0, Print.ByteContolCodes.PRINTER_RESET.Length);
            public readonly static string FF = Encoding.UTF8.GetString(Print.ByteContolCodes.FF, 0, Print.ByteContolCodes.FF.Length);
            public readonly static string FONT_BOLD = Encoding.UTF8.GetString(Print.ByteContolCodes.FONT_BOLD, 0, Print.ByteContolCodes.FONT_BOLD.Length);
            public readonly static string FONT_PLAIN = Encoding.UTF8.GetString(Print.ByteContolCodes.FONT_PLAIN, 0, Print.ByteContolCodes.FONT_PLAIN.Length);
            public readonly static string FONT_LARGE = Encoding.UTF8.GetString(Print.ByteContolCodes.FONT_LARGE, 0, Print.ByteContolCodes.FONT_LARGE.Length);
            public readonly static string FONT_MEDIUM = Encoding.UTF8.GetString(Print.ByteContolCodes.FONT_MEDIUM, 0, Print.ByteContolCodes.FONT_MEDIUM.Length);
            public readonly static string FONT_SMALL = Encoding.UTF8.GetString(Print.ByteContolCodes.FONT_SMALL, 0, Print.ByteContolCodes.FONT_SMALL.Length);
            public readonly static string FONT_WIDE = Encoding.UTF8.GetString(Print.ByteContolCodes.FONT_WIDE, 0, Print.ByteContolCodes.FONT_WIDE.Length);
        }

        public static class ByteContolCodes
        {
            /// <summary>
            /// Some entries share bytes: FONT_PLAIN, FONT_MEDIUM and FONT_SMALL all emit 0x14,
            /// while FONT_BOLD and FONT_WIDE both emit 1B 44.
            /// </summary>
            public readonly static byte[] PRINTER_RESET = { 0x1B, 0x40 };                               // byte code ESC
            public readonly static byte[] FF = { 0x1B, 0x42, 0x05 };                                    // byte code ESC (escape) + B
            public readonly static byte[] FONT_BOLD = { 0x1B, 0x44 };                                   // byte code ESC + D
            public readonly static byte[] FONT_PLAIN = { 0x14 };
            public readonly static byte[] FONT_LARGE = { 0x1B, 0x43 };                                  // byte code ESC + C
            public readonly static byte[] FONT_MEDIUM = { 0x14 };
            public readonly static byte[] FONT_SMALL = { 0x14 };
            public readonly static byte[] FONT_WIDE= { 0x1B, 0x44 };
        }

        public static class PrintText
        {
            /// <summary>
            /// Placeholder tokens that RequestAsString looks for in slip text; any other text
            /// passes through unchanged.
            /// </summary>
            public readonly static string NEWLINE = "${NEWLINE}";
            public readonly static string BOLD = "${BOLD}";
            public readonly static string STOPBOLD = "${STOPBOLD}";
            public readonly static string LARGE = "${LARGE}";
            public readonly static string MEDIUM = "${MEDIUM}";
            public readonly static string SMALL = "${SMALL}";
            public readonly static string WIDE = "${WIDE}";

            public static byte[] RequestAsBytes(String slip)
            {
                return Encoding.UTF8.GetBytes(PrintText.RequestAsString(slip));
            }

            public static String RequestAsString(String slip)
            {
                // Each token is replaced everywhere it occurs, and none is a substring of another,
                // so the order of the Replace calls does not change the result. Example:
                // "Total${NEWLINE}${BOLD}9" becomes "Total\n", then bytes 1B 44, then "9".
                var sb = slip
                    .Replace(NEWLINE, "\n")
                    .Replace(BOLD, StringContolCodes.FONT_BOLD)
                    .Replace(STOPBOLD, StringContolCodes.FONT_PLAIN)
                    .Replace(LARGE, StringContolCodes.FONT_LARGE)
                    .Replace(MEDIUM, StringContolCodes.FONT_MEDIUM)
                    .Replace(SMALL, StringContolCodes.FONT_SMALL)
                    .Replace(WIDE, StringContolCodes.FONT_WIDE);

                // A carriage return is appended unless the text already ends with one: "a" and
                // "a\rb" gain a trailing \r, while "a\r" is left as is.
                int last_CR_index = sb.LastIndexOf("\r");

                if (last_CR_index == -1 || last_CR_index < sb.Length - 1)
                {
                    sb += "\r";
                }
                return sb;
            }
        }

        /// <summary>
        /// The body starts null, so a Print sent before setPrintText carries only the four header
        /// bytes; appendLE is false, so no trailing byte is added.
        /// </summary>
        public Print(Boolean printOrStore) : base(new byte[] { CLASS, INSTRUCTION, printOrStore ? P1_PRINT : P1_STORE, P2 }, false) { }

        /// <summary>
        /// Lets one instance switch between printing and storing by rebuilding the header.
        /// </summary>
        public void setPrintHeader(Boolean printOrStore)
        {
            this.setHeader(new byte[] { CLASS, INSTRUCTION, printOrStore ? P1_PRINT : P1_STORE, P2 });
        }

        /// <summary>
        /// A null text throws inside RequestAsString before the body is changed.
        /// </summary>
        public void setPrintText(String text)
        {

            byte[] printTextBody = PrintText.RequestAsBytes(text);

            this.setBody(printTextBody);
        }
    }
}
