/*
 * Builds a command frame as a header byte array followed by an optional body. Subclasses supply
 * the header through a constructor and set the body either directly or with the setBody overloads,
 * which add a length byte and an optional trailing byte. serialize then joins the two parts.
 */
using System;

using melnolia.common.router.util;
using melnolia.common.router.device;

using melnolia.common.router.miura;

namespace melnolia.common.router.miura
{
    public abstract class Command
    {
        private Byte[] header;
        private Byte[] body;
        private bool isBodyConstructed;

        public Command(Byte[] header, bool isBodyConstructed)
        {
            this.header = header;
            this.isBodyConstructed = isBodyConstructed;
        }

        public Command(Byte[] header, Byte[] body, bool isBodyConstructed)
        {
            this.header = header;
            this.body = body;
            this.isBodyConstructed = isBodyConstructed;
        }

        /// <summary>
        /// Concatenates the header and then the body, so a 4-byte header and a 3-byte body give 7
        /// bytes. A null header throws. A null body is replaced by an empty array, and getBody
        /// returns that empty array afterwards.
        /// </summary>
        public Byte[] serialize()
        {
            if (this.header == null)
            {
                throw new Exception("Invalid header. It can NOT be null.");
            }

            if (this.body == null)
            {
                this.body = new Byte[0];
            }

            Byte[] buffer = new Byte[this.header.Length + this.body.Length];
            Array.Copy(this.header, 0, buffer, 0, this.header.Length);
            Array.Copy(this.body, 0, buffer, this.header.Length, this.body.Length);

            return buffer;
        }

        public Byte[] getHeader()
        {
            return header;
        }

        public void setHeader(Byte[] header)
        {
            this.header = header;
        }

        public Byte[] getBody()
        {
            return body;
        }

        /// <summary>
        /// Prefixes the data with one length byte that keeps only the low 8 bits of the length.
        /// Three data bytes become [3, d0, d1, d2], and a 300-byte array records 44.
        /// </summary>
        public void setBody(Byte[] body)
        {
            this.body = new Byte[body.Length + 1];
            this.body[0] = (Byte)(body.Length & 0xff);
            Array.Copy(body, 0, this.body, 1, body.Length);

        }

        /// <summary>
        /// Empty data yields only the le byte, with no length prefix. Otherwise the body is the
        /// length byte, the data, then le, so 2 data bytes give a 4-byte body.
        /// </summary>
        public void setBody(Byte[] body, Byte le)
        {
            if (body.Length == 0)
            {
                this.body = new Byte[] {le};
                return;
            }

            this.body = new Byte[body.Length + 2];
            this.body[0] = (Byte)(body.Length & 0xff);
            Array.Copy(body, 0, this.body, 1, body.Length);
            this.body[this.body.Length - 1] = le;

        }

        public bool IsBodyConstructed
        {
            get { return isBodyConstructed; }
            set { isBodyConstructed = value; }
        }
       
    }
}
