/*
 * MobilePosException subtype for cancellation; it has only a message constructor, so no inner
 * exception can be attached.
 */
using System;

namespace melnolia.common.router.exception {
	public class MobilePosCancelledException : MobilePosException {
		private static readonly long serialVersionUID = 8382451429504145935L;

		public MobilePosCancelledException(String message)
			: base(message) {
		}
	}
}
