/*
 * Holds a card's capability flags. MobilePosUtil.getCardSupport builds it from a service code, and
 * the is-getters read it. The flags cannot change after construction.
 */
namespace melnolia.common.router.util {
	public class CardSupport {
		private bool chipSupported;

		private bool signatureSupported;
		private bool pinSupported;
		private bool cashbackSupported;
		private bool track2;

		/// <summary>
		/// The argument order (signature, pin, cashback, track2, chip) differs from the field
		/// order; this four-argument form leaves chip false.
		/// </summary>
		public CardSupport(bool signatureSupported, bool pinSupported, bool cashbackSupported, bool track2)
			: this(signatureSupported, pinSupported, cashbackSupported, track2, false) {
		}

		public CardSupport(bool signatureSupported, bool pinSupported, bool cashbackSupported, bool track2, bool chipSupported) {
			this.chipSupported = chipSupported;
			this.signatureSupported = signatureSupported;
			this.pinSupported = pinSupported;
			this.cashbackSupported = cashbackSupported;
			this.track2 = track2;
		}

		public bool isTrack2() {
			return track2;
		}

		public bool isChipSupported() {
			return chipSupported;
		}

		public bool isPinSupported() {
			return pinSupported;
		}

		public bool isSignatureSupported() {
			return signatureSupported;
		}

		public bool isCashbackSupported() {
			return cashbackSupported;
		}
	}
}
