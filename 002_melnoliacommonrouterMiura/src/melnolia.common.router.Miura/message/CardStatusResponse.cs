/*
 * Holds two status bytes and exposes single bits as flags. Bit 0x01 of smartCard means a card is
 * present and 0x02 means EMV compatible. Bits 0x01, 0x02, 0x04 and 0x08 of magneticSwipe mean
 * swipe data and tracks 1 to 3.
 */
namespace melnolia.common.router.miura.message
{
    public class CardStatusResponse
    {

        private byte smartCard;
        private byte magneticSwipe;

        public CardStatusResponse(byte smartCard, byte magneticSwipe)
        {
            this.smartCard = smartCard;
            this.magneticSwipe = magneticSwipe;
        }

        /// <summary>
        /// Each test masks one bit and ignores the rest; e.g. smartCard 0x03 makes both card checks
        /// true.
        /// </summary>
        public bool isCardPresent() {
            return (smartCard & 0x01) == 0x01;
        }

        public bool isEmvCompatible() {
            return (smartCard & 0x02) == 0x02;
        }

        public bool isMsrDataAvailable() {
            return (magneticSwipe & 0x01) == 0x01;
        }

        public bool isTrack1Available() {
            return (magneticSwipe & 0x02) == 0x02;
        }

        public bool isTrack2Available() {
            return (magneticSwipe & 0x04) == 0x04;
        }

        public bool isTrack3Available() {
            return (magneticSwipe & 0x08) == 0x08;
        }

        public byte getSmartCard() {
            return smartCard;
        }

        public void setSmartCard(byte smartCard) {
            this.smartCard = smartCard;
        }

        public byte getMagneticSwipe() {
            return magneticSwipe;
        }

        public void setMagneticSwipe(byte magneticSwipe) {
            this.magneticSwipe = magneticSwipe;
        }

    }

}
