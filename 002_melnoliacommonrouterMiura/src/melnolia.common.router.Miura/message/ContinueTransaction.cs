/*
 * Builds a command with fixed header bytes and offers two ways to fill its body. One carries only
 * an application identifier under tag 9F06. The other wraps authorisation response data in an E0
 * template. Each setConstructedBody call replaces the body through setBody. A null required
 * argument returns before setBody, leaving any earlier body in place.
 */
using System.Text;
using System.IO;
using melnolia.common.router.miura.util;

namespace melnolia.common.router.miura.message
{
    public class ContinueTransaction : Command
    {

        private static byte CLASS = 0xDE;
        private static byte INSTRUCTION = 0xD2;
        private static byte P1 = 0x00;
        private static byte P2 = 0x00;


        public ContinueTransaction()
            : base(new byte[] { CLASS, INSTRUCTION, P1, P2 }, true){}

        /// <summary>
        /// Writes 9F 06, one length byte, then the bytes parsed from the hex aid; e.g. a seven-byte
        /// aid gives 9F 06 07 followed by those seven bytes.
        /// </summary>
        public void setConstructedBody(string aid)
        {
            if (aid == null)
            {
                return;
            }

            byte[] concat = new byte[] { 0x9F, 0x06 };
            byte[] AID = MessageUtil.parseHexString(aid);
            int AID_LENGTH = AID.Length;

            MemoryStream output = new MemoryStream();
            output.Write(concat, 0, concat.Length);
            output.WriteByte((byte)(AID_LENGTH & 0xFF));
            output.Write(AID, 0, AID.Length);
            setBody(output.ToArray());
        }

        /// <summary>
        /// Each non-empty element is written as a one-byte tag, a one-byte length and its bytes, in
        /// the order 8A, 91, 71, 72; null scripts become empty arrays and are left out.
        /// </summary>
        public void setConstructedBody(string authorisationResponseCode,
                string issuerScript1, string issuerScript2, string issuerAuthenticationData)
        {
            byte TEMPLATE_TAG = 0xE0;

            if (authorisationResponseCode == null || issuerAuthenticationData == null)
            {
                return;
            }
            // The response code goes out as its UTF-8 text bytes rather than parsed hex, so "00"
            // becomes 0x30 0x30.
            byte[] arc = Encoding.UTF8.GetBytes(authorisationResponseCode);

            byte[] iad = MessageUtil.parseHexString(issuerAuthenticationData);
            byte[] is1 = issuerScript1 == null ? new byte[0] : MessageUtil.parseHexString(issuerScript1);
            byte[] is2 = issuerScript2 == null ? new byte[0] : MessageUtil.parseHexString(issuerScript2);

            // Template length is the data bytes plus two per element present; e.g. a two-byte code
            // and an eight-byte iad with no scripts give 2 + 8 + 2 + 2 = 14.
            int sum = arc.Length + iad.Length + is1.Length + is2.Length;
            if (arc.Length > 0)
            {
                sum += 2; // tag/length
            }
            if (iad.Length > 0)
            {
                sum += 2; // tag/length
            }
            if (is1.Length > 0)
            {
                sum += 2; // tag/length
            }
            if (is2.Length > 0)
            {
                sum += 2; // tag/length
            }

            MemoryStream output = new MemoryStream();
            output.WriteByte(TEMPLATE_TAG);
            // The 0x81 marker is written even for short lengths, so exactly one length byte always
            // follows it.
            output.WriteByte(0x81);	// tagLength - fixed
            output.WriteByte((byte)sum);	// tagLength

            if (arc.Length > 0)
            {
                output.WriteByte(0x8A);
                output.WriteByte((byte)arc.Length);
                output.Write(arc, 0, arc.Length);
            }

            if (iad.Length > 0)
            {
                output.WriteByte(0x91);
                output.WriteByte((byte)iad.Length);
                output.Write(iad, 0, iad.Length);
            }

            if (is1.Length > 0)
            {
                output.WriteByte(0x71);
                output.WriteByte((byte)is1.Length);
                output.Write(is1, 0, is1.Length);
            }

            if (is2.Length > 0)
            {
                output.WriteByte(0x72);
                output.WriteByte((byte)is2.Length);
                output.Write(is2, 0, is2.Length);
            }

            setBody(output.ToArray());
        }

    }
}
