/*
 * Thrown by MagStripe's track 2 parsers when the expiry, service code or PAN cannot be extracted;
 * an inner cause can be attached.
 */
using System;

namespace melnolia.common.router.exception {
	public class InvalidMagStripeException : MobilePosException {
		private static readonly long serialVersionUID = 1L;

		public InvalidMagStripeException(String message)
			: base(message) {
		}

		public InvalidMagStripeException(String message, Exception innerException)
			: base(message, innerException) {
		}
	}
}
