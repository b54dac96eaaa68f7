using melnolia.common.router.miura;
using melnolia.common.router.miura.message;
using Xunit;

namespace Tests.MobilePos
{
    // Host-to-terminal APDUs (Command.serialize) and the frame around them (MiuraMessage).
    public class FramingTests
    {
        /// <summary>
        /// Expected order: CLA INS P1 P2, then Lc and data if the command carries a data field,
        /// then Le if it wants data back.
        /// </summary>
        [Fact]
        public void CommandIsHeaderThenLcAndDataThenLe()
        {
            // empty data still gets its Lc 00
            Assert.Equal(new byte[] { 0xD0, 0xFF, 0x00, 0x00, 0x00 }, new Abort().serialize());
            // no data at all: the bare header
            Assert.Equal(new byte[] { 0xD0, 0x62, 0x00, 0x00 }, new BatteryStatus(false).serialize());
            // Lc = 3 + 7, data 9F06 07 AID, then Le 00 because the command asks for it
            var cont = new ContinueTransaction();
            // The AID is wrapped as tag 9F06 with length 07, so Lc is 0A.
            cont.setConstructedBody("A0000000031010");
            Assert.Equal(new byte[] { 0xDE, 0xD2, 0x00, 0x00, 0x0A, 0x9F, 0x06, 0x07,
                0xA0, 0x00, 0x00, 0x00, 0x03, 0x10, 0x10, 0x00 }, cont.serialize());
        }

        /// <summary>
        /// NAD 01, PCB 00, LEN 05 as the APDU's length, the APDU, then an LRC that XORs every byte
        /// before it.
        /// </summary>
        [Fact]
        public void FrameIsNadPcbLenApduThenLrcOfAllBytes()
        {
            // LRC = 01^00^05^D0^60^09^00^00 = BD
            Assert.Equal(new byte[] { 0x01, 0x00, 0x05, 0xD0, 0x60, 0x09, 0x00, 0x00, 0xBD },
                new MiuraMessage(null, false).prepareCommand(new CardStatus(true)));
        }

        [Fact]
        public void DecodeTellsKindByPcbAndTakesLenBytes()
        {
            // PCB 40 marks an unsolicited message, 00 a response and 01 a multipacket response.
            // LEN 06 takes six bytes, and the last byte is the LRC.
            var m = Decode(0x01, 0x40, 0x06, 0xE1, 0x04, 0x48, 0x02, 0x03, 0x00, 0xEB);
            Assert.Equal(MiuraMessageType.Unsolicited, m.MessageType);
            Assert.Equal(new byte[] { 0xE1, 0x04, 0x48, 0x02, 0x03, 0x00 }, m.getInformationField());
            Assert.Equal(MiuraMessageType.Response, Decode(0x01, 0x00, 0x02, 0x90, 0x00, 0x93).MessageType);
            Assert.Equal(MiuraMessageType.MultipacketResponse, Decode(0x01, 0x01, 0x02, 0x90, 0x00, 0x92).MessageType);
            // LEN larger than what came: only the bytes present
            Assert.Equal(new byte[] { 0x90, 0x00 }, Decode(0x01, 0x00, 0x09, 0x90, 0x00).getInformationField());
            // shorter than a prologue: nothing decoded
            var shortFrame = Decode(0x01, 0x40);
            // Fewer than three bytes leave the field null and the type at Command.
            Assert.Null(shortFrame.getInformationField());
            Assert.Equal(MiuraMessageType.Command, shortFrame.MessageType);
        }

        /// <summary>
        /// Decodes one frame with a fresh message and returns it for inspection.
        /// </summary>
        static MiuraMessage Decode(params byte[] frame)
        {
            var m = new MiuraMessage(null, false);
            m.decodeMessage(frame);
            return m;
        }
    }
}
