/*
 * Abstract base for a payment device driver. A subclass receives a callback for reporting JSON and
 * exchanging file data, and a CommsProvider for raw byte traffic. It then implements the device
 * status query, transaction start and completion, and reprint, with each call taking and returning
 * JSON-style strings.
 */
using System;
using System.IO;

using melnolia.common.router.exception;
using melnolia.common.router.util;

namespace melnolia.common.router {
	public abstract class MobilePos {
		public static readonly String versionNumber = "1.0.0.4";

		protected MobilePosCallBack callback;
		protected CommsProvider provider;

		public Stream customerReceipt;
		public Stream merchantReceipt;

		public MobilePos(MobilePosCallBack callback, CommsProvider provider, String jsonProperties) {
			this.callback = callback;
			this.provider = provider;
		}

		public abstract String queryDeviceStatus();
		public abstract String startTransaction(String jsonParameters);
		public abstract String completeTransaction(String jsonParameters);
		public abstract void reprintTransaction();
	}
}
