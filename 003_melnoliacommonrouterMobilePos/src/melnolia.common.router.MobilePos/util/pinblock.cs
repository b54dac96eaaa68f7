/*
 * Pairs an encrypted PIN string with its key serial number, stored exactly as given, with no null
 * or blank checks.
 */
using System;

namespace melnolia.common.router.util {
	public class PINBlock {
		private String EncryptedPin;
		private String KeySerialNumber;

		public PINBlock(String EncryptedPin, String KeySerialNumber) {
			this.EncryptedPin = EncryptedPin;
			this.KeySerialNumber = KeySerialNumber;
		}

		public String getEncryptedPin() {
			return EncryptedPin;
		}

		public String getKeySerialNumber() {
			return KeySerialNumber;
		}
	}
}
