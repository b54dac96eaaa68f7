/*
 * Builds a fixed-header command and fills its body with an E0 template. The template holds the
 * amount, application label, currency and masked PAN elements, in that order.
 */
using System;
using System.Text;
using System.IO;
using melnolia.common.router.miura.util;

namespace melnolia.common.router.miura.message
{
    public class EnterPIN : Command {

        private static byte CLASS = 0xDE;
        private static byte INSTRUCTION = 0xD6;
        private static byte P1 = 0x01;
        private static byte P2 = 0x00;

        public EnterPIN()
        : base(new byte[] { CLASS, INSTRUCTION, P1, P2 }, true){}


        public void setRequestBody(string maskedPAN, string amount,
                string currency, string applicationLabel)
        {
            byte[] TemplateTag = { 0xE0 };
            // Amount element: hex 9F0206, then the amount after MessageUtil.leftPadZero with 12,
            // all parsed as hex, so the amount digits go out packed two per byte.
            byte[] AmountTag = MessageUtil.parseHexString("9F0206"
                    + MessageUtil.leftPadZero(amount, 12));
            // Masked PAN element: the four bytes parsed from "DFAE2226", then the PAN's UTF-8
            // bytes, with the array sized from the PAN's character count.
            byte[] MaskedPANTag = new byte[maskedPAN.Length + 4];
            byte[] bitmapTag = MessageUtil.parseHexString("DFAE2226");
            Array.Copy(bitmapTag, 0, MaskedPANTag, 0, bitmapTag.Length);
            byte[] bPAN = Encoding.UTF8.GetBytes(maskedPAN);
            Array.Copy(bPAN, 0, MaskedPANTag, 4, bPAN.Length);
            byte[] CurrencyTag = MessageUtil.parseHexString("5F2A02"
                    + currency);
            // Label element: tag 0x50, a length byte taken from the label's character count, then
            // the label's UTF-8 bytes.
            byte[] ApplicationIdentifierTag = new byte[applicationLabel
                    .Length + 2];
            ApplicationIdentifierTag[0] = 0x50;
            ApplicationIdentifierTag[1] = (byte)(applicationLabel.Length);
            byte[] apL = Encoding.UTF8.GetBytes(applicationLabel);
            Array.Copy(apL, 0, ApplicationIdentifierTag, 2, apL.Length);

            // The template length counts all four elements in full, but only its low eight bits
            // are written.
            int l = MaskedPANTag.Length + AmountTag.Length + CurrencyTag.Length + ApplicationIdentifierTag.Length;

            MemoryStream output = new MemoryStream();
            output.WriteByte(TemplateTag[0]);
            output.WriteByte((byte)(l & 0xFF)); // request length
            output.Write(AmountTag, 0, AmountTag.Length);
            output.Write(ApplicationIdentifierTag, 0, ApplicationIdentifierTag.Length);
            output.Write(CurrencyTag, 0, CurrencyTag.Length);
            output.Write(MaskedPANTag, 0, MaskedPANTag.Length);
            setBody(output.ToArray());
        }

    }
}
