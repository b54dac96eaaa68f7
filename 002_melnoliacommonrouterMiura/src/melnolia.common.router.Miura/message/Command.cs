/*
 * Base for the reader commands: a subclass fixes a header, may set a body, and serialize joins
 * them into the information field that MiuraMessage frames. The output is the header; then, only
 * when a body exists, one length byte and the body; then the le byte, only when appendLE is true.
 */
using System.Linq;
using System.IO;
using melnolia.common.router.util;
using melnolia.common.router.miura.util;

namespace melnolia.common.router.miura.message
{
    public abstract class Command
    {
        private byte[] header;
        private byte[] body;
        /// <summary>
        /// Trailing byte, written only when appendLE is set; it stays 0 unless the four-argument
        /// constructor or setBody(body, le) sets it.
        /// </summary>
        private byte le;

        public Command(byte[] header, bool appendLE)
        {
            this.header = header;
            this.appendLE = appendLE;
        }

        public Command(byte[] header, byte[] body, bool appendLE)
        {
            this.header = header;
            this.body = body;
            this.appendLE = appendLE;
        }

        public Command(byte[] header, byte[] body, byte le, bool appendLE)
        {
            this.header = header;
            this.body = body;
            this.le = le;
            this.appendLE = appendLE;
        }

        public void setHeader(byte[] header) { this.header = header; }

        public void setBody(byte[] body) { this.body = body; }

        public void setBody(byte[] body, byte le) { this.body = body; this.le = le; }

        private bool appendLE;

        public byte[] serialize()
        {
            var msStream = new MemoryStream();
            if (header != null)
                msStream.Write(header, 0, header.Length);
            // A null body writes nothing, but an empty one still writes a zero length byte, so
            // Reset's header D0 00 00 00 serializes to five bytes. A body over 255 bytes keeps
            // only the low eight bits of its size.
            if (body != null)
            {
                msStream.WriteByte((byte)(body.Length & 0xFF));
                msStream.Write(body, 0, body.Length);
            }
            if (appendLE)
            {
                msStream.WriteByte(le);
            }
            return msStream.ToArray();
        }
    }
}
