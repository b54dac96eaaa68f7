/*
 * MobilePosException subtype for timeouts; it has only a message constructor, so no inner cause is
 * kept.
 */
using System;

namespace melnolia.common.router.exception {
	public class MobilePosTimeoutException : MobilePosException {
		private static readonly long serialVersionUID = 8382451429504145945L;

		public MobilePosTimeoutException(String message)
			: base(message) {
		}
	}
}
