/*
 * Holds the track data read from a card and parses track 2 on demand. The PAN, expiry year and
 * month, and the three-character service code are sliced at fixed offsets from the first '=' or,
 * if there is none, the first 'D'. The constructors chain down to the eight-argument one, which
 * leaves status and aid null unless they are given. Reading IsSmartcard can set the stored
 * smartcard flag from the service code, and getCardHolder tests that stored flag, so reading
 * IsSmartcard first can turn a later holder name into an empty string.
 */
using System;

using melnolia.common.router.exception;

namespace melnolia.common.router.util {
	public class MagStripe {
		private String status;
		private String aid;
		private String track1;
		private String track2;
		private String encryptedTrack2;
		private String track2KeySerialNumber;
		private Boolean isMagneticSwipe;
		private Boolean isSmartcard;
		private bool isEMVFallback;

		public MagStripe(String track1, String track2)
			: this(track1, track2, null, null) {
		}

		public MagStripe(String track1, String track2, String track2KeySerialNumber, String encryptedTrack2)
			: this(track1, track2, track2KeySerialNumber, encryptedTrack2, false, false) {
		}

		public MagStripe(String track1, String track2, String track2KeySerialNumber, String encryptedTrack2, Boolean isMagneticSwipe, Boolean isSmartcard)
			: this(null, track1, track2, track2KeySerialNumber, encryptedTrack2, isMagneticSwipe, isSmartcard) {
		}

		public MagStripe(String aid, String track1, String track2, String track2KeySerialNumber,
			String encryptedTrack2, Boolean isMagneticSwipe, Boolean isSmartcard)
			: this(null, aid, track1, track2, track2KeySerialNumber, encryptedTrack2, isMagneticSwipe, isSmartcard) {
		}

		public MagStripe(String status, String aid, String track1, String track2, 
			String track2KeySerialNumber, String encryptedTrack2, 
			Boolean isMagneticSwipe, Boolean isSmartcard) {
			this.status = status;
			this.aid = aid;
			this.track1 = track1;
			this.track2 = track2;
			// Empty or whitespace-only values become null, so a null check alone tells whether a
			// serial number or encrypted track is present.
			this.track2KeySerialNumber = (track2KeySerialNumber == null || track2KeySerialNumber.Trim().Length == 0 ? null : track2KeySerialNumber);
			this.encryptedTrack2 = (encryptedTrack2 == null || encryptedTrack2.Trim().Length == 0 ? null : encryptedTrack2);
			this.isMagneticSwipe = isMagneticSwipe;
			this.isSmartcard = isSmartcard;
		}

		public bool IsEMVFallback 
		{
			get { 
				return this.isEMVFallback; 
			}
			set { 
				this.isEMVFallback = value; 
			}
		}

		public String getStatus() {
			return status;
		}

		public String getAID() {
			return aid;
		}

		public String getTrack1() {
			return track1;
		}

		public String getTrack2() {
			return track2;
		}

		public String getTrack2KeySerialNumber() {
			return track2KeySerialNumber;
		}

		public String getEncryptedTrack2() {
			return encryptedTrack2;
		}

		public Boolean IsSmartcard
		{
			get {
				// A service code starting with '2' or '6' raises the flag; the getter never lowers
				// it. An unparsable track 2 throws InvalidMagStripeException here.
				char sc = getServiceCode()[0];
				if(sc == '2') {
					this.isSmartcard = true;
				} else if(sc == '6') {
					this.isSmartcard = true;
				}
				return this.isSmartcard;
			}
		}

		public Boolean IsMagneticSwipe
		{
			get {
				return this.isMagneticSwipe;
			}
		}

		public int getExpiryMonth() {
			try {
				int i = track2.IndexOf('=');
				if (i == -1) {
					i = track2.IndexOf('D');
				}
				if (i == -1) {
					throw new Exception();
				}
				// Example: for track 2 "1234=3009201" the '=' is at index 4, the year starts at 5
				// ("30"), the month at 7 ("09") and the service code at 9 ("201").
				i += 3;
				return int.Parse(track2.Substring(i, 2));
			} catch (Exception) {
				throw new InvalidMagStripeException("Invalid TRACK2: error extracting expiry month");
			}
		}

		public int getExpiryYear() {
			try {
				int i = track2.IndexOf('=');
				if (i == -1) {
					i = track2.IndexOf('D');
				}
				if (i == -1) {
					throw new Exception();
				}
				i += 1;
				return int.Parse(track2.Substring(i, 2));
			} catch (Exception) {
				throw new InvalidMagStripeException("Invalid TRACK2: error extracting expiry year");
			}
		}

		public String getServiceCode() {
			try {
				int i = track2.IndexOf('=');
				if (i == -1) {
					i = track2.IndexOf('D');
				}
				if (i == -1) {
					throw new Exception();
				}
				i += 5;
				return track2.Substring(i, 3);
			} catch (Exception) {
				throw new InvalidMagStripeException("Invalid TRACK2: error extracting card service code");
			}
		}

		public String getPAN() {
			try {
				int i = track2.IndexOf(";");
				int j = track2.IndexOf('=');
				if (j == -1) {
					j = track2.IndexOf('D');
				}

				// A leading ';' is skipped and a missing separator lets the PAN run to the end, so
				// ";1234=3009" gives "1234".
				if (i == -1) {
					i = 0;
				} else {
					i += 1;
				}
				if (j == -1) {
					j = track2.Length;
				}

				return track2.Substring(i, j-i);
			} 
			catch (Exception) {
				throw new InvalidMagStripeException("Invalid TRACK2: error extracting PAN");
			}
		}

		public String getCardHolder() {
		    try
		    {
		        // The name lies between the first and last '^' of track 1 and is trimmed. A null
		        // track 1, or fewer than two carets, throws inside the try, and the method returns
		        // an empty string.
		        if (!this.isSmartcard)
		        {
                   int start = this.track1.IndexOf('^') + 1;
                   return this.track1.Substring(start, this.track1.LastIndexOf('^') - start).Trim();
		        }
		    }
		    catch (Exception) { }

            return "";
        }
	}
}
