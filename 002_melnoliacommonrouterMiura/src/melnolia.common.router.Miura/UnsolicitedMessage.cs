/*
 * Parses one frame that the reader sends without a request, such as a card status change, a key
 * press or a device status notice. deserialize accepts only frames whose first byte is 0xE1 or
 * 0xE6 and reads the body length from the single byte after it. An empty frame, any other first
 * byte, or a length running past the buffer makes it return false. For 0xE1 it may read a two-byte
 * card status object and then scans the body's hex text for track, key and battery tags; for 0xE6
 * it reads a status value and text. Callers read the results through the get methods after a true
 * return.
 */
using System;
using System.IO;
using System.Text;
using melnolia.common.router.miura.message;
using melnolia.common.router.miura.util;

namespace melnolia.common.router.miura
{
	public class UnsolicitedMessage
	{
		public enum TYPE
		{
			CardStatus,
			KeyPressed,
			DeviceStatus,
			BatteryStatus
		}

		/// <summary>
		/// Written as hex text, the same form in which tag values such as keyPressed are kept.
		/// </summary>
		public static readonly string CANCEL_BUTTON = "1B";
		private byte[] message;
		private byte[] templateE1;
		private byte[] templateE6;
		/// <summary>
		/// Set only when the 0xE1 body starts with tag 0x48.
		/// </summary>
		private CardStatusResponse cardStatusResponse;
		private string track2Data;
		private string encryptedTrack2;
		private string keySerialNumber;
		private string dottedTrack2;
		private string keyPressed;
		private string batteryLevel;
		private string deviceStatusValue;
		private string deviceStatusText;
		/// <summary>
		/// 0x48 is the one-byte card status tag, checked only at the start of an 0xE1 body.
		/// </summary>
		private static readonly byte TEMPLATE_E1 = 0xE1;
		private static readonly byte TEMPLATE_E6 = 0xE6;
		private static readonly byte DATA_OBJECT_48 = 0x48;
		private static readonly string TAG_5F22 = "5F22";
		private static readonly string TAG_DFAE02 = "DFAE02";
		private static readonly string TAG_DFAE03 = "DFAE03";
		private static readonly string TAG_DFAE22 = "DFAE22";
		private static readonly string TAG_DFA205 = "DFA205";
		private static readonly string TAG_DFA209 = "DFA209";
		private static readonly string TAG_C3 = "C3";
		private static readonly string TAG_C4 = "C4";
		private MobilePosCallBack callback;
		private bool isDebug;

		public UnsolicitedMessage(byte[] message, MobilePosCallBack callback, bool isDebug)
		{
			this.message = message;
			this.callback = callback;
			this.isDebug = isDebug;
		}

		/// <summary>
		/// Returns true once a recognised template has been read, even if none of its tags were
		/// present.
		/// </summary>
		public bool deserialize()
		{
			if (this.message == null || this.message.Length == 0)
			{
				return false;
			}

            //Template 48, 5F22, DFAE02, DFAE03, DFAE22, DFA205, DFA209
            if (this.message[0] == UnsolicitedMessage.TEMPLATE_E1)
            {
                if (this.message.Length < 2)
                {
                    return false;
                }
                // Only a one-byte length is read. For example, E1 05 needs five more bytes, so a
                // four-byte frame fails the fitsIn check.
                int length = (this.message[1] & 0xff);
				if (!fitsIn(this.message, 2, length))
				{
					return false;
				}
				this.templateE1 = new byte[length];
				Array.Copy(this.message, 2, this.templateE1, 0, length);

				// Tag 48 must sit at the start of the body and must have a length of exactly 2;
				// any other length rejects the whole frame.
				if (this.templateE1.Length >= 2 && this.templateE1[0] == UnsolicitedMessage.DATA_OBJECT_48)
				{
					length = (this.templateE1[1] & 0xff);
					if (length != 2)
					{
                        if (this.isDebug)
						{
                            this.callback.callBackFileData(melnolia.common.router.util.DataType.DEBUG, new MemoryStream(Encoding.UTF8.GetBytes("Error : Tag 48 has invalid length " + length + Environment.NewLine)));
                        }


						return false;
					}

					if (!fitsIn(this.templateE1, 2, length))
					{
						return false;
					}
					byte[] dataObject48 = new byte[length];
					Array.Copy(this.templateE1, 2, dataObject48, 0, length);
					// The two status bytes are passed to CardStatusResponse in their frame order.
					this.cardStatusResponse = new CardStatusResponse(dataObject48[0], dataObject48[1]);

					if (this.isDebug)
					{
                        this.callback.callBackFileData(melnolia.common.router.util.DataType.DEBUG, new MemoryStream(Encoding.UTF8.GetBytes("TAG 48 : " + MessageUtil.byteArrayToHexString(dataObject48, ' ') + Environment.NewLine)));
                    }
				}

				// The tag scan runs whether or not tag 48 was present, so each field depends only
				// on whether its tag appears in the body.
				string text = MessageUtil.toHex(this.templateE1);

				this.track2Data = MessageUtil.getTagInTemplate(UnsolicitedMessage.TAG_5F22, text);
				this.encryptedTrack2 = MessageUtil.getTagInTemplate(UnsolicitedMessage.TAG_DFAE02, text);
				this.keySerialNumber = MessageUtil.getTagInTemplate(UnsolicitedMessage.TAG_DFAE03, text);
				this.dottedTrack2 = MessageUtil.getTagInTemplate(UnsolicitedMessage.TAG_DFAE22, text);
				this.keyPressed = MessageUtil.getTagInTemplate(UnsolicitedMessage.TAG_DFA205, text);
				this.batteryLevel = MessageUtil.getTagInTemplate(UnsolicitedMessage.TAG_DFA209, text);

				if (this.isDebug)
				{
                    StringBuilder debugMsg = new StringBuilder();
                    // The raw track data is replaced by asterisks, one per hex character, so its
                    // value never reaches the debug output.
                    debugMsg.Append("Raw Track2 Data : " + (this.track2Data != null ? new string('*', this.track2Data.Length) : null) + Environment.NewLine);
                    debugMsg.Append("Encrypted Track2 : " + this.encryptedTrack2 + Environment.NewLine);
                    debugMsg.Append("Key Serial Number : " + this.keySerialNumber + Environment.NewLine);
                    debugMsg.Append("Dotted Track2 : " + Encoding.UTF8.GetString(MessageUtil.parseHexString(this.dottedTrack2)) + Environment.NewLine);
                    debugMsg.Append("Key Pressed : " + this.keyPressed + Environment.NewLine);
                    this.callback.callBackFileData(melnolia.common.router.util.DataType.DEBUG, new MemoryStream(Encoding.UTF8.GetBytes(debugMsg.ToString())));
                }
			}
			//DFA201C3<length><value>DFA202C4<length><value>
			else if (this.message[0] == UnsolicitedMessage.TEMPLATE_E6)
			{
				if (this.message.Length < 2)
				{
					return false;
				}
				// Same single-byte length rule and bounds check as the 0xE1 branch.
				int length = (this.message[1] & 0xff);
				if (!fitsIn(this.message, 2, length))
				{
					return false;
				}
				this.templateE6 = new byte[length];
				Array.Copy(this.message, 2, this.templateE6, 0, length);

				string text = MessageUtil.toHex(this.templateE6);
				this.deviceStatusValue = MessageUtil.getTagInTemplate(UnsolicitedMessage.TAG_C3, text);
				// The C3 value is kept as hex text, while the C4 value is decoded from hex into
				// UTF-8 text.
				byte[] deviceStatusValueBytes = MessageUtil.parseHexString(MessageUtil.getTagInTemplate(UnsolicitedMessage.TAG_C4, text));
				this.deviceStatusText = Encoding.UTF8.GetString(deviceStatusValueBytes, 0, deviceStatusValueBytes.Length);

				if (this.isDebug)
				{
                    StringBuilder debugMsg = new StringBuilder();
                    debugMsg.Append("Device Status Value : " + this.deviceStatusValue + Environment.NewLine);
                    debugMsg.Append("Device Status Text : " + this.deviceStatusText + Environment.NewLine);
                    this.callback.callBackFileData(melnolia.common.router.util.DataType.DEBUG, new MemoryStream(Encoding.UTF8.GetBytes(debugMsg.ToString())));
                }
			}
			else
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Same bounds rule as in ResponseMessage: offset and length must both lie inside the
		/// buffer, checked without adding them.
		/// </summary>
		private static bool fitsIn(byte[] buffer, int offset, int length)
		{
			return offset >= 0 && length >= 0 && offset <= buffer.Length && length <= buffer.Length - offset;
		}

		// Getters and Setters

		public byte[] getMessage()
		{
			return this.message;
		}

		public void setMessage(byte[] message)
		{
			this.message = message;
		}

		public void setTemplateE1(byte[] templateE1)
		{
			this.templateE1 = templateE1;
		}

		public byte[] getTemplateE1()
		{
			return this.templateE1;
		}

		public string getEncryptedTrack2()
		{
			return this.encryptedTrack2;
		}

		public void setEncryptedTrack2(string encryptedTrack2)
		{
			this.encryptedTrack2 = encryptedTrack2;
		}

		public string getKeySerialNumber()
		{
			return this.keySerialNumber;
		}

		public void setKeySerialNumber(string keySerialNumber)
		{
			this.keySerialNumber = keySerialNumber;
		}

		public string getDottedTrack2()
		{
			return this.dottedTrack2;
		}

		public void setDottedTrack2(string dottedTrack2)
		{
			this.dottedTrack2 = dottedTrack2;
		}

		public string getKeyPressed()
		{
			return this.keyPressed;
		}

		public void setKeyPressed(string keyPressed)
		{
			this.keyPressed = keyPressed;
		}

		public string getBatteryLevel()
		{
			return this.batteryLevel;
		}

		public void setBatteryLevel(string batteryLevel)
		{
			this.batteryLevel = batteryLevel;
		}

		/// <summary>
		/// Hex text from tag C3 of an 0xE6 frame.
		/// </summary>
		public string getDeviceStatusValue()
		{
			return this.deviceStatusValue;
		}

		public void setDeviceStatusValue(string deviceStatusValue)
		{
			this.deviceStatusValue = deviceStatusValue;
		}

		public string getDeviceStatusText()
		{
			return this.deviceStatusText;
		}

		public void setDeviceStatusText(string deviceStatusText)
		{
			this.deviceStatusText = deviceStatusText;
		}

		public byte[] getTemplateE6()
		{
			return this.templateE6;
		}

		public void setTemplateE6(byte[] templateE6)
		{
			this.templateE6 = templateE6;
		}

		/// <summary>
		/// Null unless the last 0xE1 frame started with a valid tag 48.
		/// </summary>
		public CardStatusResponse getCardStatusResponse()
		{
			return this.cardStatusResponse;
		}

		public void setCardStatusResponse(CardStatusResponse cardStatusResponse)
		{
			this.cardStatusResponse = cardStatusResponse;
		}

		public string getTrack2Data()
		{
			return this.track2Data;
		}

		public void setTrack2Data(string track2Data)
		{
			this.track2Data = track2Data;
		}
	}
}
