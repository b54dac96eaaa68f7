/*
 * Builds the transaction-start command. setConstructedBody stamps the local date and time, writes
 * each value as a hex tag string parsed to bytes, and wraps them all in one 0xE0 container with a
 * single length byte. The shorter overload omits the currency code and uses exponent 2. appendLE
 * is true but nothing in this class sets le, so serialize ends with a 0x00 byte.
 */
using System;
using System.IO;
using melnolia.common.router.miura.util;
using melnolia.common.router.util;

//Enables the application, i.e. prepares the reader for the transaction
// By sending coomands
namespace melnolia.common.router.miura.message
{
	public class StartTransaction : Command
	{
		private static readonly byte CLASS = 0xDE;
		private static readonly byte INSTRUCTION = 0xD1;
		private static readonly byte P1 = 0x00;
		private static readonly byte P2 = 0x00;

		public StartTransaction() : base(new byte[] { CLASS, INSTRUCTION, P1, P2 }, true) { }

		public void setConstructedBody(String amount, String transactionType)
		{
			this.setConstructedBody(amount, transactionType, null, 2);
		}

		public void setConstructedBody(string amount, string transactionType, string currencyCode, int currencyExponent)
		{
			// Date and time come from the local clock, each as six digits, which matches the 03
			// length bytes in the date and time tags.
			DateTime now = DateTime.Now;
			String constDate = now.ToString("yyMMdd");
			String constTime = now.ToString("HHmmss");

			Byte TYPE_CONSTRUCTED = 0xE0;

			// The 06 length expects leftPadZero to yield twelve digits, that is six bytes;
			// transactionType likewise must be two hex digits to match its 01 length.
			Byte[] tagAmt = MessageUtil.parseHexString("9F0206" + MessageUtil.leftPadZero(amount, 12));
			Byte[] tagDate = MessageUtil.parseHexString("9A03" + constDate);
			Byte[] tagTime = MessageUtil.parseHexString("9F2103" + constTime);
			Byte[] tagTxnType = MessageUtil.parseHexString("9C01" + transactionType);
			Byte[] tagCurrencyCode = currencyCode == null ? null : MessageUtil.parseHexString("5F2A02" + MessageUtil.leftPadZero(currencyCode, 4));
			// The exponent is one digit appended after "5F36010", so 2 gives 5F 36 01 02; an
			// exponent of 10 or more drops the tag.
			Byte[] tagTXNCurrencyExponent = currencyExponent < 10 ? MessageUtil.parseHexString("5F36010" + currencyExponent) : null;
			Byte[] tagTransactionCode = MessageUtil.parseHexString("DFA2040101"); // transaction code from POS application
			Byte[] tagCashBackFlag = MessageUtil.parseHexString("DFA2030101");

			int currencyCodeLength = tagCurrencyCode == null ? 0 : tagCurrencyCode.Length;
			int curreencyExponentLength = tagTXNCurrencyExponent == null ? 0 : tagTXNCurrencyExponent.Length;

			// Only transaction type "20" adds the cash-back flag tag, both to the length and to
			// the stream below.
			int cashBackFlagLength = transactionType.Equals("20") ? tagCashBackFlag.Length : 0;

			// bodyLength must count exactly the tags written below. Adding a tag to the stream
			// without adding it here makes the length byte wrong. Only its low eight bits are
			// written.
			int bodyLength = tagAmt.Length + tagDate.Length + tagTime.Length + tagTxnType.Length + tagTransactionCode.Length + cashBackFlagLength +
				currencyCodeLength + curreencyExponentLength;

			MemoryStream msStream = new MemoryStream();
			msStream.WriteByte(TYPE_CONSTRUCTED);
			msStream.WriteByte((Byte)(bodyLength & 0xFF));
			msStream.Write(tagAmt, 0, tagAmt.Length);
			msStream.Write(tagDate, 0, tagDate.Length);
			msStream.Write(tagTime, 0, tagTime.Length);
			msStream.Write(tagTxnType, 0, tagTxnType.Length);
			if (tagCurrencyCode != null)
			{
				msStream.Write(tagCurrencyCode, 0, tagCurrencyCode.Length);
			}

			if (tagTXNCurrencyExponent != null)
			{
				msStream.Write(tagTXNCurrencyExponent, 0, tagTXNCurrencyExponent.Length);
			}
			msStream.Write(tagTransactionCode, 0, tagTransactionCode.Length);

			if (transactionType.Equals("20"))
			{
				msStream.Write(tagCashBackFlag, 0, tagCashBackFlag.Length);
			}
			base.setBody(msStream.ToArray());
		}
	}
}
