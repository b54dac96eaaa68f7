/*
 * Parses one raw response frame from the card reader into typed fields. deserialize chooses a
 * branch from the first byte. For 0xE1 frames it first scans the hex text for known tags, and
 * otherwise walks the body as TLV to find a serial number and configuration entries. For 0xE2
 * frames it yields either a candidate application list or an EMV template, for 0xE3 to 0xE5 an EMV
 * template with a decision status, and for 0xEE encrypted data; other frames are classified by
 * their header or trailing bytes. Callers read the results through the properties, with
 * MessageType saying which fields were filled. MPIVersion must be set before deserialize because
 * one branch depends on it.
 */
using melnolia.common.router.miura.util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using melnolia.common.router.miura;

namespace melnolia.common.router.miura
{
	/// <summary>
	/// Holds one frame and everything deserialize extracts from it. Configs and Applications are
	/// only appended to, never cleared, so calling deserialize twice on the same instance adds
	/// their entries again.
	/// </summary>
	public class ResponseMessage
	{
		/// <summary>
		/// Kind of frame found by deserialize. messageType starts at the zero value EMV, so
		/// MessageType reads EMV until deserialize assigns something else.
		/// </summary>
		public enum TYPE
		{
			EMV,
			MultiApplication,
			OnlinePIN,
			P2PEStatus,
			BatteryStatus,
			SystemClock,
			GetConfiguration,
			GetNumeric,
			GetSecurePAN,
			SelectFile,
			ReadBinary,
			GetEncryptedData,
			/// <summary>
			/// Set only for two-byte frames whose first byte is 0x90.
			/// </summary>
			Ok,
			Error,
			/// <summary>
			/// Reached only for a one-byte frame whose byte matches none of the template constants.
			/// </summary>
			Unknown
		}

		/// <summary>
		/// Raw frame as received; deserialize reads it but never writes to it.
		/// </summary>
		private byte[] message;
		/// <summary>
		/// Copy of a template body without its tag and length bytes, handed to the EMV parser.
		/// </summary>
		private byte[] templateEMV;
		/// <summary>
		/// Filled only when an E1 frame reaches the TLV walk, that is when none of the hex-tag
		/// checks matched.
		/// </summary>
		private byte[] templateE1;
		private EMV emv;
		/// <summary>
		/// Raw bytes of a numeric entry, filled either from the DFA208 tag inside an E1 frame or
		/// from a frame whose header is DFA208.
		/// </summary>
		private byte[] numericEntered;
		private byte[] fileData;
		private ResponseMessage.TYPE messageType;
		private string date;
		private string time;
		private string p2peStatus;
		private string batteryStatus;
		/// <summary>
		/// Kept as hex text; the debug output converts it with base 16.
		/// </summary>
		private string batteryLevel;
		private string encryptedPIN;
		private string dottedPAN;
		private string securePAN;
		/// <summary>
		/// Shared by three paths: DFAE03 in the secure PAN and encrypted data responses, and DFAE05
		/// in the PIN response.
		/// </summary>
		private string keySerialNumber;
		private string deviceSerialNumber;
		private string p2peData;
		/// <summary>
		/// Stays 0 unless one of the Error branches assigns it.
		/// </summary>
		private byte errorCode;
		/// <summary>
		/// These first-byte constants are written in decimal: 225, 226, 227, 228, 229, 238 and 111
		/// are 0xE1, 0xE2, 0xE3, 0xE4, 0xE5, 0xEE and 0x6F.
		/// </summary>
		private static readonly byte TEMPLATE_E1 = 225;
		private static readonly byte TEMPLATE_E2 = 226;
		private static readonly byte TEMPLATE_E3 = 227;
		private static readonly byte TEMPLATE_E4 = 228;
		private static readonly byte TEMPLATE_E5 = 229;
		private static readonly byte TEMPLATE_EE = 238;
		private static readonly byte TEMPLATE_6F = 111;
		/// <summary>
		/// 237 and 239 are 0xED and 0xEF, the two tags accepted for a configuration entry. 223
		/// followed by 13 or 127 forms the inner two-byte tags DF0D and DF7F.
		/// </summary>
		private static readonly byte TAG_CONFIG = 237;
		private static readonly byte TAG_CONFIG_SR = 239;
		private static readonly byte TAG_DF = 223;
		private static readonly byte TAG_IDENTIFIER = 13;
		private static readonly byte TAG_VERSION = 127;
		/// <summary>
		/// String tags are matched against the output of MessageUtil.toHex, so they are written as
		/// hex text.
		/// </summary>
		private static readonly string TAG_P2PE_STATUS = "DFAE01";
		private static readonly string TAG_P2PE_DATA = "DFAE02";
		private static readonly string TAG_P2PE_KSN = "DFAE03";
		private static readonly string TAG_GET_NUMERIC = "DFA208";
		private static readonly string TAG_BATTERY_DFA209 = "DFA209";
		private static readonly string TAG_BATTERY_DFA20A = "DFA20A";
		private static readonly string TAG_PIN = "DFAE04";
		private static readonly string TAG_KSN = "DFAE05";
		/// <summary>
		/// Created here and only appended to by deserialize.
		/// </summary>
		private List<Configuration> configs = new List<Configuration>();
		private List<Application> applications = new List<Application>();
		private MobilePosCallBack callback;
		private bool isDebug;

		/// <summary>
		/// The number after the first dash is parsed by deserialize; for "1-15" it reads 15.
		/// </summary>
		private string mpiVersion = "1-15";
		/// <summary>
		/// Uses the default version "1-15", so a frame whose header is DFA208 is read as a numeric
		/// entry.
		/// </summary>
		public ResponseMessage(byte[] message, MobilePosCallBack callback, bool isDebug)
		{
			this.message = message;
			this.callback = callback;
			this.isDebug = isDebug;
			this.mpiVersion = "1-15";
		}

		/// <summary>
		/// Takes an explicit version string, which decides whether a frame with a DFA208 header is
		/// treated as a numeric entry.
		/// </summary>
		public ResponseMessage(byte[] message, MobilePosCallBack callback, bool isDebug, string mpiVersion)
		{
			this.message = message;
			this.callback = callback;
			this.isDebug = isDebug;
			this.mpiVersion = mpiVersion;
		}

		/// <summary>
		/// Returns false for a null or empty frame, for a null numeric tag, and whenever a length
		/// byte points past the end of its buffer. Every other frame returns true, Unknown ones
		/// included. Fields and list entries filled before a failure stay set.
		/// </summary>
		public bool deserialize()
		{
			if (this.message == null || this.message.Length == 0)
			{
				return false;
			}

			// In this branch the substring checks run in a fixed order and the first match wins.
			// IndexOf scans the whole hex text, value bytes included, so a frame containing both
			// DFA209 and DFAE04 is treated as a battery response.
			if (this.message[0] == ResponseMessage.TEMPLATE_E1 )
			{
				string text = MessageUtil.toHex(this.message);

				// Handle 9A03, 9F2103 Date Time Response
				if (text.IndexOf("9A03") >= 0 || text.IndexOf("9F2103") >= 0)
				{
					// Both tags are looked up even when only one of the two patterns matched.
					this.date = MessageUtil.getTagInTemplate("9A", text);
					this.time = MessageUtil.getTagInTemplate("9F21", text);
					this.messageType = ResponseMessage.TYPE.SystemClock;

					if (this.isDebug)
					{
                        StringBuilder debugMsg = new StringBuilder();
                        debugMsg.Append("Date : " + this.date + Environment.NewLine);
                        debugMsg.Append("Time : " + this.time + Environment.NewLine);
                        this.callback.callBackFileData(melnolia.common.router.util.DataType.DEBUG, new MemoryStream(Encoding.UTF8.GetBytes(debugMsg.ToString())));
                    }


					return true;
				}

				// Handle DFA20800 Numeric Data Response
				if (text.IndexOf(ResponseMessage.TAG_GET_NUMERIC) >= 0)
				{
					// This is the only hex-tag case that can fail. A missing value stops the parse
					// before numericEntered is set.
					string numericHex = MessageUtil.getTagInTemplate(ResponseMessage.TAG_GET_NUMERIC, text);
					if (numericHex == null)
					{
						return false;
					}
					// The tag value is hex text; this turns it back into the raw entered bytes.
					this.numericEntered = MessageUtil.parseHexString(numericHex);

					this.messageType = ResponseMessage.TYPE.GetNumeric;

					if (this.isDebug)
					{
                        this.callback.callBackFileData(melnolia.common.router.util.DataType.DEBUG, new MemoryStream(Encoding.UTF8.GetBytes("Get Numeric : " + Encoding.UTF8.GetString(this.numericEntered, 0, this.numericEntered.Length) + Environment.NewLine)));
                    }

					// Handle DFAE02 P2PE Data Response
					if (text.IndexOf(ResponseMessage.TAG_P2PE_DATA) >= 0)
					{
						// The same entered bytes, read as UTF-8 text, become the dotted PAN. The
						// frame is then reported as GetSecurePAN, which replaces the GetNumeric
						// type assigned above.
						this.dottedPAN = Encoding.UTF8.GetString(this.numericEntered, 0, this.numericEntered.Length);
						this.securePAN = MessageUtil.getTagInTemplate(ResponseMessage.TAG_P2PE_DATA, text);
						this.keySerialNumber = MessageUtil.getTagInTemplate(ResponseMessage.TAG_P2PE_KSN, text);

						if (this.isDebug)
						{
                            StringBuilder debugMsg = new StringBuilder();
                            debugMsg.Append("Dotted PAN : " + this.dottedPAN + Environment.NewLine);
                            debugMsg.Append("Secure PAN : " + this.securePAN + Environment.NewLine);
                            debugMsg.Append("Key Serial Number : " + this.keySerialNumber + Environment.NewLine);
                            this.callback.callBackFileData(melnolia.common.router.util.DataType.DEBUG, new MemoryStream(Encoding.UTF8.GetBytes(debugMsg.ToString())));
                        }

						this.messageType = ResponseMessage.TYPE.GetSecurePAN;
						return true;
					}

					// Without DFAE02 the frame stays GetNumeric.
					return true;
				}

				// Handle DFA209 to get battery status and battery level.
				if (text.IndexOf(ResponseMessage.TAG_BATTERY_DFA209) >= 0)
				{
					// DFA209 supplies the status and DFA20A the level, both as hex text. For
					// example, a level of "64" is shown as 100 in the debug line.
					this.batteryStatus = MessageUtil.getTagInTemplate(ResponseMessage.TAG_BATTERY_DFA209, text);
					this.batteryLevel = MessageUtil.getTagInTemplate(ResponseMessage.TAG_BATTERY_DFA20A, text);

					this.messageType = ResponseMessage.TYPE.BatteryStatus;

					if (this.isDebug)
					{
                        StringBuilder debugMsg = new StringBuilder();
                        debugMsg.Append("Battery Status : " + this.batteryStatus + Environment.NewLine);
                        debugMsg.Append("Battery Level Reading : " + Convert.ToUInt32(this.batteryLevel, 16) + Environment.NewLine);
                        this.callback.callBackFileData(melnolia.common.router.util.DataType.DEBUG, new MemoryStream(Encoding.UTF8.GetBytes(debugMsg.ToString())));
                    }


					return true;
				}

				// Handle DFAE01 P2PE Status Response
				if (text.IndexOf(ResponseMessage.TAG_P2PE_STATUS) >= 0)
				{
					this.p2peStatus = MessageUtil.getTagInTemplate(ResponseMessage.TAG_P2PE_STATUS, text);

					this.messageType = ResponseMessage.TYPE.P2PEStatus;

					if (this.isDebug)
					{
                        this.callback.callBackFileData(melnolia.common.router.util.DataType.DEBUG, new MemoryStream(Encoding.UTF8.GetBytes("P2PE Status : " + this.p2peStatus + Environment.NewLine)));
                    }

					return true;
				}

				// Handle DFAE04 to get encrypted PIN.
				if (text.IndexOf(ResponseMessage.TAG_PIN) >= 0)
				{
					this.encryptedPIN = MessageUtil.getTagInTemplate(ResponseMessage.TAG_PIN, text);
					// Here the key serial number comes from DFAE05, not from DFAE03 as in the
					// secure PAN path.
					this.keySerialNumber = MessageUtil.getTagInTemplate(ResponseMessage.TAG_KSN, text);

					this.messageType = ResponseMessage.TYPE.OnlinePIN;

					if (this.isDebug)
					{
                        StringBuilder debugMsg = new StringBuilder();
                        debugMsg.Append("Encrypted PIN : " + this.encryptedPIN + Environment.NewLine);
                        debugMsg.Append("Key Serial Number : " + this.keySerialNumber + Environment.NewLine);
                        this.callback.callBackFileData(melnolia.common.router.util.DataType.DEBUG, new MemoryStream(Encoding.UTF8.GetBytes(debugMsg.ToString())));
                    }


					return true;
				}

				// indicatorOrLength counts the extra length bytes after the first length byte: 0
				// for the short form, 1 after 0x81 and 2 after 0x82. The body therefore starts at
				// indicatorOrLength + 2.
				int indicatorOrLength = 0;
				int templateLength = 0;
				if (this.message.Length < 2)
				{
					return false;
				}
				// 0x82 means the next two bytes hold a big-endian length. For example, E1 82 01 2C
				// gives 0x012C = 300, with the body starting at offset 4.
				if (this.message[1] == 0x82)
				{
					if (this.message.Length < 4)
					{
						return false;
					}
					indicatorOrLength = 2;
					templateLength = (this.message[2] & 0xff) << 8;
					templateLength |= (this.message[3] & 0xff);
				}
				else if (this.message[1] == 0x81)
				{
					if (this.message.Length < 3)
					{
						return false;
					}
					indicatorOrLength = 1;
					templateLength = (this.message[2] & 0xff);
				}
				else
				{
					templateLength = (this.message[1] & 0xff);
				}

				// Rejects a frame whose declared body length runs past its end.
				if (!fitsIn(this.message, indicatorOrLength + 2, templateLength))
				{
					return false;
				}
				templateE1 = new byte[templateLength];
				Array.Copy(this.message, indicatorOrLength + 2, templateE1, 0, templateLength); // Skip E1 and Length Specification Indicator. We are not interested in them

				// tlvLength is the read cursor inside templateE1, not a length.
				int tlvLength = 0;

				// The serial number is read only if the body starts with 9F 1E. The three-byte
				// minimum covers the tag and its one-byte length.
				if (templateE1.Length >= 3 && templateE1[tlvLength] == 0x9f && templateE1[tlvLength + 1] == 0x1e)
				{
					// Get device serial number
					tlvLength += 2;
					int deviceSerialNumberLength = templateE1[tlvLength] & 0xff;
					tlvLength += 1;
					if (!fitsIn(templateE1, tlvLength, deviceSerialNumberLength))
					{
						return false;
					}
					byte[] deviceSerialNumberBytes = new byte[deviceSerialNumberLength];
					Array.Copy(templateE1, tlvLength, deviceSerialNumberBytes, 0, deviceSerialNumberLength);
					tlvLength += deviceSerialNumberLength;

					this.deviceSerialNumber = Encoding.UTF8.GetString(deviceSerialNumberBytes, 0, deviceSerialNumberBytes.Length);
					if (this.isDebug)
					{
                        this.callback.callBackFileData(melnolia.common.router.util.DataType.DEBUG, new MemoryStream(Encoding.UTF8.GetBytes("Device Serial Number : " + this.deviceSerialNumber + Environment.NewLine)));
                    }
				}


				// Reads consecutive entries tagged 0xED or 0xEF, each with a one-byte length. The
				// loop stops at the first other byte or at the end of the body, and anything after
				// that is ignored.
				while (tlvLength < templateE1.Length && (templateE1[tlvLength] == ResponseMessage.TAG_CONFIG || templateE1[tlvLength] == ResponseMessage.TAG_CONFIG_SR))
				{
					// 0xED
					tlvLength++;
					// A tag byte with no length byte after it fails the parse.
					if (tlvLength >= templateE1.Length)
					{
						return false;
					}
					int configurationLength = templateE1[tlvLength] & 0xff;
					tlvLength++;
					if (!fitsIn(templateE1, tlvLength, configurationLength))
					{
						return false;
					}
					byte[] configurationBytes = new byte[configurationLength];
					Array.Copy(templateE1, tlvLength, configurationBytes, 0, configurationLength);
					tlvLength += configurationLength;

					// Trace: the entry ED 09 DF 0D 02 41 42 DF 7F 01 31 gives identifier "AB",
					// moves innerTLVLength to 5, and then gives version "1".
					Configuration configuration = new Configuration();
					int innerTLVLength = 0;
					// The identifier is recognised only at the very start of the entry.
					if (configurationBytes.Length >= innerTLVLength + 3 && configurationBytes[innerTLVLength] == ResponseMessage.TAG_DF && configurationBytes[innerTLVLength + 1] == ResponseMessage.TAG_IDENTIFIER)
					{
						configurationLength = configurationBytes[innerTLVLength + 2] & 0xff;
						if (!fitsIn(configurationBytes, innerTLVLength + 3, configurationLength))
						{
							return false;
						}
						byte[] identifier = new byte[configurationLength];
						Array.Copy(configurationBytes, innerTLVLength + 3, identifier, 0, configurationLength);
						configuration.identifier = Encoding.UTF8.GetString(identifier, 0, identifier.Length);
						innerTLVLength += 3 + configurationLength;
					}

					// The version is looked for only at innerTLVLength, right after the identifier
					// or at the start when there is none. Any other inner layout leaves version
					// null.
					if (configurationBytes.Length >= innerTLVLength + 3 && configurationBytes[innerTLVLength] == ResponseMessage.TAG_DF && configurationBytes[innerTLVLength + 1] == ResponseMessage.TAG_VERSION)
					{
						configurationLength = configurationBytes[innerTLVLength + 2] & 0xff;
						if (!fitsIn(configurationBytes, innerTLVLength + 3, configurationLength))
						{
							return false;
						}
						byte[] version = new byte[configurationLength];
						Array.Copy(configurationBytes, innerTLVLength + 3, version, 0, configurationLength);
						configuration.version = Encoding.UTF8.GetString(version, 0, version.Length);
					}

					// An entry is added even when neither field was found, and then both fields
					// are null.
					configs.Add(configuration);

					if (this.isDebug)
					{
                        StringBuilder debugMsg = new StringBuilder();
                        debugMsg.Append("Identifier : " + configuration.identifier + Environment.NewLine);
                        debugMsg.Append("Version : " + configuration.version + Environment.NewLine);
                        this.callback.callBackFileData(melnolia.common.router.util.DataType.DEBUG, new MemoryStream(Encoding.UTF8.GetBytes(debugMsg.ToString())));
                    }
				}

				// Also set when no entries were read, for example when the body holds only the
				// serial number or is empty.
				this.messageType = ResponseMessage.TYPE.GetConfiguration; // All Configurations

			}
			//Template E2 (Application Selection)
			else if (this.message[0] == ResponseMessage.TEMPLATE_E2)
			{
				// Unlike the E1 branch, indicatorOrLength here is the body offset itself: 2, 3 or
				// 4.
				int length = 0;
				int indicatorOrLength = 0;

				if (this.message.Length < 2)
				{
					return false;
				}
				if (this.message[1] == 0x82)
				{
					if (this.message.Length < 4)
					{
						return false;
					}
					length = (this.message[2] & 0xff) << 8;
					length |= (this.message[3] & 0xff);
					indicatorOrLength = 4;
				}
				else if (this.message[1] == 0x81)
				{
					if (this.message.Length < 3)
					{
						return false;
					}
					length = (this.message[2] & 0xff);
					indicatorOrLength = 3;
				}
				else
				{
					length = (this.message[1] & 0xff);
					indicatorOrLength = 2;
				}

				if (!fitsIn(this.message, indicatorOrLength, length))
				{
					return false;
				}
				byte[] templateE2 = new byte[length];
				Array.Copy(this.message, indicatorOrLength, templateE2, 0, length);

				int tlvLength = 0;
				// A body starting with 0x9F is read as a candidate list. Any other body is passed
				// whole to the EMV parser.
				if (templateE2.Length > 0 && templateE2[tlvLength] == 0x9f)
				{
					// Handle Multiple Applications being returned (Candidate List)
					while (tlvLength < templateE2.Length && templateE2[tlvLength] == 0x9f)
					{
						Application application = new Application();
						if (tlvLength + 3 <= templateE2.Length && templateE2[tlvLength] == 0x9f && templateE2[tlvLength + 1] == 0x06)
						{
							length = (templateE2[tlvLength + 2] & 0xff);
							if (!fitsIn(templateE2, tlvLength + 3, length))
							{
								return false;
							}
							byte[] applicationBytes = new byte[length];
							Array.Copy(templateE2, tlvLength + 3, applicationBytes, 0, length);
							application.applicationIdentifier = MessageUtil.toHex(applicationBytes);
							tlvLength += 3 + length;
						}
						else if (tlvLength + 3 <= templateE2.Length)
						{
							// Skip other two-byte 9F tags
							length = (templateE2[tlvLength + 2] & 0xff);
							if (!fitsIn(templateE2, tlvLength + 3, length))
							{
								return false;
							}
							tlvLength += 3 + length;
							// Skipping goes straight to the next tag without adding an
							// Application, so only 9F06 tags create entries.
							continue;
						}
						else
						{
							// Fewer than three bytes left cannot hold a tag and length, so the
							// walk ends.
							break;
						}

						// A label is read only when it directly follows the identifier. Without
						// one, the label stays null.
						if (tlvLength + 2 <= templateE2.Length && templateE2[tlvLength] == 0x50)
						{
							length = (templateE2[tlvLength + 1] & 0xff);
							if (!fitsIn(templateE2, tlvLength + 2, length))
							{
								return false;
							}
							byte[] applicationBytes = new byte[length];
							Array.Copy(templateE2, tlvLength + 2, applicationBytes, 0, length);
							application.applicationLabel = Encoding.UTF8.GetString(applicationBytes, 0, applicationBytes.Length);
							tlvLength += 2 + length;
						}

						this.applications.Add(application);

						if (this.isDebug)
						{
                            StringBuilder debugMsg = new StringBuilder();
                            debugMsg.Append("Application Identifier : " + application.applicationIdentifier + Environment.NewLine);
                            debugMsg.Append("Application Label : " + application.applicationLabel + Environment.NewLine);
                            this.callback.callBackFileData(melnolia.common.router.util.DataType.DEBUG, new MemoryStream(Encoding.UTF8.GetBytes(debugMsg.ToString())));
                        }
					}

					this.messageType = ResponseMessage.TYPE.MultiApplication;
				}
				else
				{
					// length still holds the body length here because the list loop did not run,
					// so this copies the same bytes as templateE2.
					this.templateEMV = new byte[length];
					Array.Copy(this.message, indicatorOrLength, this.templateEMV, 0, length); // Skip TEMPLATE_E2 and Length

					this.emv = new EMV(this.templateEMV);
					this.emv.deserialize();
					// A 0xE2 EMV template always gets the DecisionRequired status.
					this.emv.setTransactionStatus(EMV.Status.DecisionRequired);

					this.messageType = ResponseMessage.TYPE.EMV;
				}
			}
			//Template E3/E4/E5 (Transaction Decision)
			else if (this.message[0] == ResponseMessage.TEMPLATE_E3 || this.message[0] == ResponseMessage.TEMPLATE_E4 || this.message[0] == ResponseMessage.TEMPLATE_E5)
			{
				// The starting value of 1 already suits the 0x81 form. It becomes 2 for 0x82 and 0
				// for the short form, and the body starts at indicatorOrLength + 2.
				int indicatorOrLength = 1;
				int length = 0;
				if (this.message.Length < 2)
				{
					return false;
				}
				if (this.message[1] == 0x82)
				{
					if (this.message.Length < 4)
					{
						return false;
					}
					indicatorOrLength = 2;
					length = (this.message[2] & 0xff) << 8;
					length |= (this.message[3] & 0xff);
				}
				else if (this.message[1] == 0x81)
				{
					if (this.message.Length < 3)
					{
						return false;
					}
					length = (this.message[2] & 0xff);
				}
				else
				{
					indicatorOrLength = 0;
					length = (this.message[1] & 0xff);
				}


				if (!fitsIn(this.message, indicatorOrLength + 2, length))
				{
					return false;
				}
				this.templateEMV = new byte[length];
				Array.Copy(this.message, indicatorOrLength + 2, this.templateEMV, 0, length); // Skip TEMPLATE_E3/TEMPLATE_E4/TEMPLATE_E5 and Length

				this.emv = new EMV(this.templateEMV);
				this.emv.deserialize();
				// E4 maps to OnlineAuthorisation and E3 to Approved. The final else can only be
				// E5, because the branch admits just these three bytes.
				if (this.message[0] == ResponseMessage.TEMPLATE_E4)
				{
					this.emv.setTransactionStatus(EMV.Status.OnlineAuthorisation);
				}
				else if (this.message[0] == ResponseMessage.TEMPLATE_E3)
				{
					this.emv.setTransactionStatus(EMV.Status.Approved);
				}
				else
				{
					this.emv.setTransactionStatus(EMV.Status.Declined);
				}

				this.messageType = ResponseMessage.TYPE.EMV;

				if (this.isDebug)
				{
                    StringBuilder debugMsg = new StringBuilder();
                    // The cardholder name and application label are held as hex text and are
                    // decoded to UTF-8 only for this output.
                    debugMsg.Append("cardholderName_5F20 : " + Encoding.UTF8.GetString(MessageUtil.parseHexString(emv.getCardholderName_5F20())) + Environment.NewLine);
                    debugMsg.Append("terminalIdentification_9F1C : " + emv.getTerminalIdentification_9F1C() + Environment.NewLine);
                    debugMsg.Append("applicationExpirationDate_5F24 : " + emv.getApplicationExpirationDate_5F24() + Environment.NewLine);
                    debugMsg.Append("applicationInterchangeProfile_82 : " + emv.getApplicationInterchangeProfile_82() + Environment.NewLine);
                    debugMsg.Append("applicationIdentifier_9F06 : " + emv.getApplicationIdentifier_9F06() + Environment.NewLine);
                    debugMsg.Append("applicationLabel_50 : " + Encoding.UTF8.GetString(MessageUtil.parseHexString(emv.getApplicationLabel_50())) + Environment.NewLine);
                    debugMsg.Append("transactionType_9C : " + emv.getTransactionType_9C() + Environment.NewLine);
                    debugMsg.Append("terminalVerificationResults_95 : " + emv.getTerminalVerificationResults_95() + Environment.NewLine);
                    debugMsg.Append("applicationVersionNumber_9F09 : " + emv.getApplicationVersionNumber_9F09() + Environment.NewLine);
                    debugMsg.Append("issuerApplicationData_9F10 : " + emv.getIssuerApplicationData_9F10() + Environment.NewLine);
                    debugMsg.Append("applicationCryptogram_9F26 : " + emv.getApplicationCryptogram_9F26() + Environment.NewLine);
                    debugMsg.Append("cryptogramInformationData_9F27 : " + emv.getCryptogramInformationData_9F27() + Environment.NewLine);
                    debugMsg.Append("terminalCapabilities_9F33 : " + emv.getTerminalCapabilities_9F33() + Environment.NewLine);
                    debugMsg.Append("terminalType_9F35 : " + emv.getTerminalType_9F35() + Environment.NewLine);
                    debugMsg.Append("transactionStatusInformation_9B : " + emv.getTransactionStatusInformation_9B() + Environment.NewLine);
                    debugMsg.Append("unpredictableNumber_9F37 : " + emv.getUnpredictableNumber_9F37() + Environment.NewLine);
                    debugMsg.Append("applicationTransactionCounter_9F36 : " + emv.getApplicationTransactionCounter_9F36() + Environment.NewLine);
                    debugMsg.Append("date_9A : " + emv.getDate_9A() + Environment.NewLine);
                    debugMsg.Append("amount_9F02 : " + emv.getAmount_9F02() + Environment.NewLine);
                    debugMsg.Append("currency_5F2A : " + emv.getCurrency_5F2A() + Environment.NewLine);
                    debugMsg.Append("dottedPAN_DFAE5A : " + emv.getDottedPAN_DFAE5A() + Environment.NewLine);
                    debugMsg.Append("serviceCode_5F30 : " + emv.getServiceCode_5F30() + Environment.NewLine);
                    debugMsg.Append("country_9F1A : " + emv.getCountry_9F1A() + Environment.NewLine);
                    debugMsg.Append("cardholderVerificationMethodResults_9F34 : " + emv.getCardholderVerificationMethodResults_9F34() + Environment.NewLine);
                    debugMsg.Append("applicationPanSequenceNumber_5F34 : " + emv.getApplicationPanSequenceNumber_5F34() + Environment.NewLine);
                    this.callback.callBackFileData(melnolia.common.router.util.DataType.DEBUG, new MemoryStream(Encoding.UTF8.GetBytes(debugMsg.ToString())));
                }
			}
			//DFAE Get Encrypted Data Response
			else if (this.message[0] == ResponseMessage.TEMPLATE_EE)
			{
				// No length is checked here; both tags are searched in the hex text of the whole
				// frame, and the type is set whether or not they are found.
				string text = MessageUtil.toHex(this.message);
				this.p2peData = MessageUtil.getTagInTemplate(ResponseMessage.TAG_P2PE_DATA, text);
				this.keySerialNumber = MessageUtil.getTagInTemplate(ResponseMessage.TAG_P2PE_KSN, text);
				this.messageType = ResponseMessage.TYPE.GetEncryptedData;


				if (this.isDebug)
				{
                    StringBuilder debugMsg = new StringBuilder();
                    debugMsg.Append("P2PE Data : " + this.p2peData + Environment.NewLine);
                    debugMsg.Append("P2PE iKsn : " + this.keySerialNumber + Environment.NewLine);
                    this.callback.callBackFileData(melnolia.common.router.util.DataType.DEBUG, new MemoryStream(Encoding.UTF8.GetBytes(debugMsg.ToString())));
                }
			}
			//Application Error/Ok Status or Numeric Entered/File read/Configuration
			else if (this.message.Length >= 3)
			{
				// The first three bytes become the header text, for example DF A2 08 gives
				// "DFA208", which is compared ignoring case.
				byte[] tagNumericBytes = new byte[3];
				tagNumericBytes[0] = this.message[0];
				tagNumericBytes[1] = this.message[1];
				tagNumericBytes[2] = this.message[2];

				string messageHeader = MessageUtil.toHex(tagNumericBytes);
				// Takes the text after the first dash, so "1-15" gives 15. A version with no dash
				// is parsed whole, and a non-numeric remainder makes int.Parse throw.
				int mpiIndex = int.Parse(mpiVersion.Substring(mpiVersion.IndexOf("-") + 1));

				// The DFA208 header is accepted only when mpiIndex is at most 16. With "1-17" the
				// frame falls through to the SelectFile, Error and ReadBinary checks below.
				if (messageHeader.Equals(ResponseMessage.TAG_GET_NUMERIC, StringComparison.OrdinalIgnoreCase) && mpiIndex <= 16)
				{
					if (this.message.Length < 4)
					{
						return false;
					}
					// The one-byte length allows 0 to 255 value bytes, starting at offset 4.
					int numericLength = (byte)(this.message[3] & 0xff);
					if (!fitsIn(this.message, 4, numericLength))
					{
						return false;
					}
					this.numericEntered = new byte[numericLength];
					Array.Copy(this.message, 4, this.numericEntered, 0, numericLength);
					this.messageType = ResponseMessage.TYPE.GetNumeric;

					if (this.isDebug)
					{
                        this.callback.callBackFileData(melnolia.common.router.util.DataType.DEBUG, new MemoryStream(Encoding.UTF8.GetBytes("Get Numeric : " + Encoding.UTF8.GetString(this.numericEntered, 0, this.numericEntered.Length) + Environment.NewLine)));
                    }
				}
				else if (this.message[0] == ResponseMessage.TEMPLATE_6F && this.message[2] == 0x80)
				{
					this.messageType = ResponseMessage.TYPE.SelectFile;
				}
				else if (this.message[this.message.Length - 2] == 0x9f)
				{
					this.messageType = ResponseMessage.TYPE.Error;
					if (this.message[this.message.Length - 1] == 0x0d)
					{
						this.errorCode = this.message[0];
						MessageUtil.checkErrorCode(this.errorCode);
					}
					else
					{
						this.errorCode = this.message[this.message.Length - 1];
						MessageUtil.checkErrorCode(this.errorCode);
					}
				}
				else
				{
					// Any remaining frame of three or more bytes is file data minus its final two
					// bytes. For example, a five-byte frame yields three bytes.
					this.messageType = ResponseMessage.TYPE.ReadBinary;
					this.fileData = new byte[this.message.Length - 2];
					Array.Copy(this.message, 0, this.fileData, 0, this.fileData.Length);

					if (this.isDebug)
					{
                        this.callback.callBackFileData(melnolia.common.router.util.DataType.DEBUG, new MemoryStream(Encoding.UTF8.GetBytes("Read Binary : " + MessageUtil.toHex(this.fileData) + Environment.NewLine)));
                    }
				}
			}
			//Status OK ("\x90\x00") or Error
			else if (this.message.Length == 2)
			{
				// Only the first byte is checked: 0x90 with any second byte is Ok. Any other first
				// byte is an error whose code is the second byte.
				if (this.message[0] == 0x90)
				{
					this.messageType = ResponseMessage.TYPE.Ok;
				}
				else
				{
					this.messageType = ResponseMessage.TYPE.Error;
					this.errorCode = this.message[this.message.Length - 1];
					MessageUtil.checkErrorCode(this.errorCode);
				}
			}
			else
			{
				this.messageType = ResponseMessage.TYPE.Unknown;
			}

			return true;
		}

		/// <summary>
		/// Checks that offset and length both lie inside the buffer. Comparing length with
		/// buffer.Length - offset avoids overflowing offset + length. With a 10-byte buffer and
		/// offset 4, length 6 fits and length 7 does not.
		/// </summary>
		private static bool fitsIn(byte[] buffer, int offset, int length)
		{
			return offset >= 0 && length >= 0 && offset <= buffer.Length && length <= buffer.Length - offset;
		}

		// Getters and Setters

		public byte[] TemplateEMV
		{
			set
			{
				this.templateEMV = value;
			}
			get
			{
				return this.templateEMV;
			}
		}

		/// <summary>
		/// Set only for a 0xE2 EMV template or a 0xE3 to 0xE5 frame; null otherwise.
		/// </summary>
		public EMV Emv
		{
			set
			{
				this.emv = value;
			}
			get
			{
				return this.emv;
			}
		}

		/// <summary>
		/// Replacing the frame does not clear fields parsed from the previous one; a new
		/// deserialize call overwrites only the fields its branch assigns.
		/// </summary>
		public byte[] Message
		{
			set
			{
				this.message = value;
			}
			get
			{
				return this.message;
			}
		}

		/// <summary>
		/// Tells which of the other properties the last deserialize call filled.
		/// </summary>
		public ResponseMessage.TYPE MessageType
		{
			set
			{
				this.messageType = value;
			}
			get
			{
				return this.messageType;
			}
		}

		/// <summary>
		/// Filled only for GetNumeric and GetSecurePAN responses.
		/// </summary>
		public byte[] NumericEntered
		{
			set
			{
				this.numericEntered = value;
			}
			get
			{
				return this.numericEntered;
			}
		}

		public byte[] TemplateE1
		{
			set
			{
				this.templateE1 = value;
			}
			get
			{
				return this.templateE1;
			}
		}

		/// <summary>
		/// The setter replaces the list that deserialize appends to.
		/// </summary>
		public List<Configuration> Configs
		{
			set
			{
				this.configs = value;
			}
			get
			{
				return this.configs;
			}
		}

		public string Date
		{
			set
			{
				this.date = value;
			}
			get
			{
				return this.date;
			}
		}

		public string Time
		{
			set
			{
				this.time = value;
			}
			get
			{
				return this.time;
			}
		}

		public string P2PEStatus
		{
			set
			{
				this.p2peStatus = value;
			}
			get
			{
				return this.p2peStatus;
			}
		}

		public byte[] FileData
		{
			set
			{
				this.fileData = value;
			}
			get
			{
				return this.fileData;
			}
		}

		public string BatteryStatus
		{
			set
			{
				this.batteryStatus = value;
			}
			get
			{
				return this.batteryStatus;
			}
		}

		public string BatteryLevel
		{
			set
			{
				this.batteryLevel = value;
			}
			get
			{
				return this.batteryLevel;
			}
		}

		/// <summary>
		/// Filled only for MultiApplication responses, one entry per 9F06 tag found.
		/// </summary>
		public List<Application> Applications
		{
			set
			{
				this.applications = value;
			}
			get
			{
				return this.applications;
			}
		}

		public string EncryptedPIN
		{
			set
			{
				this.encryptedPIN = value;
			}
			get
			{
				return this.encryptedPIN;
			}
		}

		/// <summary>
		/// Holds whichever key serial number the last matching branch read.
		/// </summary>
		public string KeySerialNumber
		{
			set
			{
				this.keySerialNumber = value;
			}
			get
			{
				return this.keySerialNumber;
			}
		}

		public string P2PEData
		{
			set
			{
				this.p2peData = value;
			}
			get
			{
				return this.p2peData;
			}
		}

		/// <summary>
		/// 0 unless MessageType is Error.
		/// </summary>
		public byte ErrorCode
		{
			set
			{
				this.errorCode = value;
			}
			get
			{
				return this.errorCode;
			}
		}

		public string DeviceSerialNumber
		{
			set
			{
				this.deviceSerialNumber = value;
			}
			get
			{
				return this.deviceSerialNumber;
			}
		}

		public string SecurePAN
		{
			set
			{
				this.securePAN = value;
			}
			get
			{
				return this.securePAN;
			}
		}

		public string DottedPAN
		{
			set
			{
				this.dottedPAN = value;
			}
			get
			{
				return this.dottedPAN;
			}
		}

		/// <summary>
		/// Must be set before deserialize to affect the DFA208 header check. It is parsed only when
		/// a frame of three or more bytes reaches that check.
		/// </summary>
		public string MPIVersion
		{
			set
			{
				this.mpiVersion = value;
			}
			get
			{
				return this.mpiVersion;
			}
		}
	}
}
