/*
 * Represents status codes as a fixed set of shared instances, each wrapping one byte. It maps a
 * byte or a name back to one of those instances. The constructor is private, so only these
 * instances exist and callers can compare results by reference.
 */
namespace melnolia.common.router.miura.message
{
    public class P2PEError
    {

		public static P2PEError OK = new P2PEError(0x00);
		public static P2PEError RootCertificateError = new P2PEError(0x81);
		public static P2PEError ProductCertificateError = new P2PEError(0x82);
		public static P2PEError TerminalCertificateError = new P2PEError(0x83);
		public static P2PEError KeySigningError = new P2PEError(0x84);
		public static P2PEError InternalError = new P2PEError(0x85);

		private byte value;

		private P2PEError(byte value)
        {
			this.value = value;
		}

        public byte Value
        {
            get { return value; }
        }

        /// <summary>
        /// Known codes return their own instance; any other byte, 0x85 included, returns
        /// InternalError.
        /// </summary>
        public static P2PEError get(byte value)
        {
			switch (value)
            {
			    case 0x00: return OK;
			    case 0x81: return RootCertificateError;
			    case 0x82: return ProductCertificateError;
			    case 0x83: return TerminalCertificateError;
                case 0x84: return KeySigningError;
			    default: return InternalError;
			}
		}

        /// <summary>
        /// Matches the field name without regard to case; unknown names return InternalError, and a
        /// null name throws NullReferenceException.
        /// </summary>
        public static P2PEError get(string name)
        {
			if (name.ToUpper().Equals("OK"))
                return OK;
			if (name.ToUpper().Equals("ROOTCERTIFICATEERROR"))
                return RootCertificateError;
			if (name.ToUpper().Equals("PRODUCTCERTIFICATEERROR"))
                return ProductCertificateError;
			if (name.ToUpper().Equals("TERMINALCERTIFICATEERROR"))
                return TerminalCertificateError;
			if (name.ToUpper().Equals("KEYSIGNINGERROR"))
                return KeySigningError;
			return InternalError;
		}


    }
}
