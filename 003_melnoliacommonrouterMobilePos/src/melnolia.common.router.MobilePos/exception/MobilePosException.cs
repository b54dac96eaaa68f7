/*
 * Base exception of the library: the cancellation, timeout and magnetic stripe exceptions derive
 * from it, so catching it handles all four.
 */
using System;

namespace melnolia.common.router.exception {
	public class MobilePosException : Exception {
		private static readonly long serialVersionUID = 8382451429504145925L;

		public MobilePosException(String message)
			: base(message) {
		}

		public MobilePosException(String message, Exception innerException)
			: base(message, innerException) {
		}
	}
}
