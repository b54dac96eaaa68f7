/*
 * Checks the parsing helpers the driver relies on. MessageUtil reads, tests and merges JSON
 * properties, reporting text that is not JSON as MobilePosException. EMV reads tag-length-value
 * data, and ResponseMessage and UnsolicitedMessage read the terminal's templates into fields. Hex
 * text becomes bytes through MessageUtil.parseHexString, and each message is deserialized before
 * any getter is read.
 */
using System.Linq;
using System.Threading.Tasks;
using melnolia.common.router.exception;
using melnolia.common.router.miura;
using melnolia.common.router.miura.util;
using melnolia.common.router.util;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.MobilePos
{
    // 002 parsing the driver relies on: JSON properties, the EMV TLV list, the online-PIN answer.
    public class MessageParsingTests
    {
        /// <summary>
        /// ServiceCode is a JSON number and CustomerName an explicit null, so type conversion and
        /// key presence can be tested separately.
        /// </summary>
        const string Json = "{\"Amount\":\"1500\",\"ServiceCode\":201,\"CustomerName\":null}";

        [Fact]
        public void GetPropertyMatchesAnyCaseElseGivesTheDefault()
        {
            // The key matches whatever its case, and the value takes the default's type: "1500"
            // can be read as 1500, the number 201 as "201", and a missing key returns the default.
            Assert.Equal("1500", MessageUtil.getProperty(Json, "amount", "0"));
            Assert.Equal(1500, MessageUtil.getProperty(Json, "Amount", 0));
            Assert.Equal("201", MessageUtil.getProperty(Json, "ServiceCode", "999"));
            Assert.Equal("0", MessageUtil.getProperty(Json, "Tip", "0"));
            Assert.Throws<MobilePosException>(() => MessageUtil.getProperty("not json", "Amount", "0"));
        }

        [Fact]
        public void HasPropertyNeedsTheExactKeyWhateverItsValue()
        {
            // hasProperty is true for a key holding null, but it needs the key's exact case.
            Assert.True(MessageUtil.hasProperty(Json, "CustomerName"));
            Assert.False(MessageUtil.hasProperty(Json, "customername"));
            Assert.False(MessageUtil.hasProperty(Json, "PAN"));
            Assert.Throws<MobilePosException>(() => MessageUtil.hasProperty("not json", "PAN"));
        }

        [Fact]
        public void MergeKeepsTheFirstAndLetsTheSecondWin()
        {
            // The second object's B replaces the first's, the nested C is kept whole, and the
            // result has three keys.
            var merged = JObject.Parse(MessageUtil.mergeProperties("{\"A\":\"1\",\"B\":\"2\"}", "{\"B\":\"3\",\"C\":{\"x\":4}}"));
            Assert.Equal("1", (string)merged["A"]);
            Assert.Equal("3", (string)merged["B"]);
            Assert.Equal(4, (int)merged["C"]["x"]);
            Assert.Equal(3, merged.Count);
            Assert.Throws<MobilePosException>(() => MessageUtil.mergeProperties("{}", "not json"));
            // A null first argument fails the same way as text that is not JSON.
            Assert.Throws<MobilePosException>(() => MessageUtil.mergeProperties(null, "{}"));
        }

        [Fact]
        public void EmvTagLengthFollowsItsFirstByte()
        {
            // one-byte 82, 50, 9A; two-byte 5F.., 9F..; three-byte DFAE..
            var emv = new EMV(MessageUtil.parseHexString(
                "82021980" + "5F2403251231" + "9F26080102030405060708" + "500456495341" +
                "DFAE0408AABBCCDDEEFF0011" + "DFAE5A08476173FFFFFF0119" + "5F30020201" + "9A03260115"));
            // Values come back as upper-case hex of their bytes; for example, 500456495341 gives
            // the label as 56495341, not as decoded text.
            Assert.True(emv.deserialize());
            Assert.Equal("1980", emv.getApplicationInterchangeProfile_82());
            Assert.Equal("251231", emv.getApplicationExpirationDate_5F24());
            Assert.Equal("0102030405060708", emv.getApplicationCryptogram_9F26());
            Assert.Equal("56495341", emv.getApplicationLabel_50());
            Assert.Equal("AABBCCDDEEFF0011", emv.getPinBlock_DFAE04());
            Assert.Equal("476173FFFFFF0119", emv.getDottedPAN_DFAE5A());
            Assert.Equal("0201", emv.getServiceCode_5F30());
            Assert.Equal("260115", emv.getDate_9A());
        }

        [Fact]
        public void EmvParseStopsAtATruncatedTag()
        {
            // 9F37 claims 4 bytes but only 2 follow, so the earlier 82 is still read, the parse
            // still reports success and 9F37 stays null.
            var emv = new EMV(MessageUtil.parseHexString("82021980" + "9F37040102"));
            Assert.True(emv.deserialize());
            Assert.Equal("1980", emv.getApplicationInterchangeProfile_82());
            Assert.Null(emv.getUnpredictableNumber_9F37());
            // Null data makes deserialize return false.
            Assert.False(new EMV(null).deserialize());
        }

        [Fact]
        public void PinBlockComesFromTheOnlinePinAnswer()
        {
            // E1 { DFAE04 08 pin, DFAE05 0A ksn } 90 00, made into a PINBlock as MiuraDevice.getPINBlock does
            var answer = new ResponseMessage(MessageUtil.parseHexString(
                "E11A" + "DFAE04081122334455667788" + "DFAE050AFFFF9876543210E00001" + "9000"), null, false);
            Assert.True(answer.deserialize());
            // An E1 template holding DFAE04 is typed as an online-PIN answer.
            Assert.Equal(ResponseMessage.TYPE.OnlinePIN, answer.MessageType);
            var pin = new PINBlock(answer.EncryptedPIN, answer.KeySerialNumber);
            Assert.Equal("1122334455667788", pin.getEncryptedPin());
            Assert.Equal("FFFF9876543210E00001", pin.getKeySerialNumber());

            // a KSN whose length runs past the data is not taken (the driver then reports a cancel)
            var cut = new ResponseMessage(MessageUtil.parseHexString(
                "E10E" + "DFAE04081122334455667788" + "DFAE050AFFFF"), null, false);
            // The PIN block is still taken even though the KSN after it is cut short.
            Assert.True(cut.deserialize());
            Assert.Equal("1122334455667788", cut.EncryptedPIN);
            Assert.Null(cut.KeySerialNumber);
        }

        [Fact]
        public void CandidateListSkipsOtherTagsAndTakesTheLongFormLength()
        {
            // E2 { 9F12 03 "ABC", 9F06 07 AID } 90 00: the 9F12 is passed over
            var m = new ResponseMessage(MessageUtil.parseHexString(
                "E210" + "9F1203414243" + "9F0607A0000000031010" + "9000"), null, false);
            // Runs on a task with a 5-second wait, so a parse that never moves past the skipped
            // 9F12 fails the test instead of hanging it.
            Assert.True(Task.Run(() => m.deserialize()).Wait(5000));
            Assert.Equal(ResponseMessage.TYPE.MultiApplication, m.MessageType);
            Assert.Equal("A0000000031010", m.Applications.Single().applicationIdentifier);

            // the same list behind a two-byte length 82 00 0A
            var longForm = new ResponseMessage(MessageUtil.parseHexString(
                "E282000A" + "9F0607A0000000031010" + "9000"), null, false);
            Assert.True(longForm.deserialize());
            Assert.Equal("A0000000031010", longForm.Applications.Single().applicationIdentifier);
        }

        [Fact]
        public void TagIsFoundWhereATagStartsNotInsideAnotherTagsValue()
        {
            // E6 { C4 04 11C30102, C3 01 01 }: the C4 text holds the digits C30102
            var status = new UnsolicitedMessage(MessageUtil.parseHexString("E609" + "C40411C30102" + "C30101"), null, false);
            // Tags are read one after another, so the C3 01 02 inside C4's value is passed over
            // and the real C3 gives 01.
            Assert.True(status.deserialize());
            Assert.Equal("01", status.getDeviceStatusValue());

            // E1 { 48 card status, DFAE02 08 track2 holding the digits DFAE0300, DFAE03 0A ksn }
            var swipe = new UnsolicitedMessage(MessageUtil.parseHexString(
                "E11E" + "48020005" + "DFAE0208110DFAE0300A2233" + "DFAE030AFFFF9876543210E00001"), null, false);
            Assert.True(swipe.deserialize());
            // The track 2 value holds the bytes DFAE03 00, yet the key serial number comes from
            // the real DFAE03 that follows it.
            Assert.Equal("110DFAE0300A2233", swipe.getEncryptedTrack2());
            Assert.Equal("FFFF9876543210E00001", swipe.getKeySerialNumber());

            // EE { DFAE02 08 data holding the same digits, DFAE03 0A ksn } 90 00
            var encrypted = new ResponseMessage(MessageUtil.parseHexString(
                "EE1A" + "DFAE0208110DFAE0300A2233" + "DFAE030AFFFF9876543210E00001" + "9000"), null, false);
            Assert.True(encrypted.deserialize());
            // The same holds in the EE answer, where the data field and the key serial number are
            // read from their own tags.
            Assert.Equal("110DFAE0300A2233", encrypted.P2PEData);
            Assert.Equal("FFFF9876543210E00001", encrypted.KeySerialNumber);
        }
    }
}
