/*
 * Checks the card rules on their own, without a terminal. MagStripe splits track data into PAN,
 * expiry, service code and holder name. MobilePosUtil picks a card type from leading PAN digits,
 * maps a service code to the methods a card supports and decides acceptance. It also looks up a
 * service code in a BIN list stream. That stream uses the same "BIN,code" line format the driver
 * tests' callback builds, so the lookups run on the text the driver receives.
 */
using System.IO;
using System.Text;
using melnolia.common.router.exception;
using melnolia.common.router.util;
using Xunit;

namespace Tests.MobilePos
{
    // 003 card rules: MagStripe track parsing, card type, card support, BIN-list service codes.
    public class CardRulesTests
    {
        [Theory]
        [InlineData(";4761739001010119=25122011143804400000?", "201")] // swipe: ';' start sentinel, '=' separator
        [InlineData("4761739001010119D25121011143804400000F", "101")]  // chip track2: 'D' separator
        public void TrackTwoFieldsFollowTheSeparator(string track2, string serviceCode)
        {
            // With track 1 null, every field comes from track 2: the PAN before the separator,
            // then YYMM, then three service-code digits, so =25122011 gives year 25, month 12 and
            // code 201.
            var m = new MagStripe(null, track2);
            Assert.Equal("4761739001010119", m.getPAN());
            Assert.Equal(25, m.getExpiryYear());
            Assert.Equal(12, m.getExpiryMonth());
            Assert.Equal(serviceCode, m.getServiceCode());
        }

        [Fact]
        public void TrackTwoWithoutItsFieldsIsInvalid()
        {
            // With no separator, the whole string is the PAN and each later field throws
            // InvalidMagStripeException.
            var noSeparator = new MagStripe(null, "4761739001010119");
            Assert.Equal("4761739001010119", noSeparator.getPAN());
            Assert.Throws<InvalidMagStripeException>(() => noSeparator.getExpiryYear());
            Assert.Throws<InvalidMagStripeException>(() => noSeparator.getExpiryMonth());
            Assert.Throws<InvalidMagStripeException>(() => noSeparator.getServiceCode());
            // Two digits after the separator are enough for the year but not for the month.
            var cut = new MagStripe(null, "4761739001010119=25");
            Assert.Equal(25, cut.getExpiryYear());
            Assert.Throws<InvalidMagStripeException>(() => cut.getExpiryMonth());
            Assert.Throws<InvalidMagStripeException>(() => new MagStripe(null, null).getPAN());
        }

        [Theory]
        [InlineData("2512201", false, true)]
        [InlineData("2512601", false, true)]
        [InlineData("2512101", false, false)]
        [InlineData("2512101", true, true)]
        public void SmartcardWhenServiceCodeStartsWith2Or6(string afterSeparator, bool flagged, bool smartcard)
        {
            // The last argument forces smartcard: 201 and 601 qualify by their first digit, while
            // 101 qualifies only when it is flagged.
            var m = new MagStripe(null, null, "4761739001010119=" + afterSeparator, null, null, false, flagged);
            Assert.Equal(smartcard, m.IsSmartcard);
        }

        [Fact]
        public void CardHolderIsTrackOneNameBetweenCarets()
        {
            const string track1 = "%B4761739001010119^TEST/CARD 01 ^2512201?";
            // The holder is the track 1 text between the carets, with the trailing space dropped,
            // so "TEST/CARD 01 " gives "TEST/CARD 01".
            Assert.Equal("TEST/CARD 01", new MagStripe(track1, ";4761739001010119=2512101?").getCardHolder());
            Assert.Equal("", new MagStripe(null, null, track1, "4761739001010119=2512101", null, null, false, true).getCardHolder());
            Assert.Equal("", new MagStripe(null, "4761739001010119=2512101").getCardHolder());
        }

        /// <summary>
        /// Prefix ranges are checked at their edges: 622126 and 622925 are Discover but 622926 is
        /// Unknown, 644 is Discover but 643 is not, and a lone 4 or a null PAN is Unknown.
        /// </summary>
        [Theory]
        [InlineData("341111111111111", CardType.AmericanExpress)]
        [InlineData("371449635398431", CardType.AmericanExpress)]
        [InlineData("6011000990139424", CardType.Discover)]
        [InlineData("6500000000000002", CardType.Discover)]
        [InlineData("6221260000000000", CardType.Discover)]
        [InlineData("6229250000000000", CardType.Discover)]
        [InlineData("6229260000000000", CardType.Unknown)]
        [InlineData("6440000000000000", CardType.Discover)]
        [InlineData("6430000000000000", CardType.Unknown)]
        [InlineData("30569309025904", CardType.DinersClub)]
        [InlineData("36000000000008", CardType.DinersClub)]
        [InlineData("38520000023237", CardType.DinersClub)]
        [InlineData("3530111333300000", CardType.JCB)]
        [InlineData("3100000000000000", CardType.Unknown)]
        [InlineData("4761739001010119", CardType.Visa)]
        [InlineData("6759000000000000", CardType.MasterCard)]
        [InlineData("5413330089010608", CardType.MasterCard)]
        [InlineData("4", CardType.Unknown)]
        [InlineData(null, CardType.Unknown)]
        public void CardTypeFollowsIssuerPrefixes(string pan, CardType type)
        {
            Assert.Equal(type, MobilePosUtil.getCardType(pan));
        }

        /// <summary>
        /// Rows map a code to five flags: null gives signature only, 120 gives PIN, cash and track
        /// 2, and the BIN list's PIN-card code gives signature, PIN and track 2.
        /// </summary>
        [Theory]
        //          code   sig    pin    cash   track2 chip
        [InlineData(null, true, false, false, false, false)]
        [InlineData("120", false, true, true, true, false)]
        [InlineData("605", false, true, false, true, true)]
        [InlineData("226", true, true, true, true, true)]
        [InlineData("\u00C6\u00D97", true, true, false, true, false)] // BankControl's PIN-card code
        [InlineData("201", true, false, false, true, true)]
        public void CardSupportFollowsServiceCode(string code, bool sig, bool pin, bool cash, bool track2, bool chip)
        {
            var s = MobilePosUtil.getCardSupport(code);
            Assert.Equal(new[] { sig, pin, cash, track2, chip },
                new[] { s.isSignatureSupported(), s.isPinSupported(), s.isCashbackSupported(), s.isTrack2(), s.isChipSupported() });
        }

        [Fact]
        public void CardIsAcceptedWhenAMethodItSupportsIsAccepted()
        {
            // A card is accepted only when one of its own methods is switched on: 201 passes with
            // the second flag set but not with only the first, and 120 fails with only the second.
            var signatureOnly = MobilePosUtil.getCardSupport("201");
            var pinOnly = MobilePosUtil.getCardSupport("120");
            Assert.True(MobilePosUtil.isCardTypeAccepted(signatureOnly, false, true));
            Assert.False(MobilePosUtil.isCardTypeAccepted(signatureOnly, true, false));
            Assert.False(MobilePosUtil.isCardTypeAccepted(pinOnly, false, true));
            Assert.False(MobilePosUtil.isCardTypeAccepted(MobilePosUtil.getCardSupport("226"), false, false));
        }

        // The stream BankControl builds from the bank's JSON BIN list: one "BIN,code" line per entry,
        // "ÆÙ7" for IsPinCard 1 and "ÆÙ1" for IsPinCard 0; here for
        // [{"BIN":"4","IsPinCard":0},{"BIN":"476173","IsPinCard":1},{"BIN":"51234567","IsPinCard":1}]
        const string Pin = "\u00C6\u00D97", Signature = "\u00C6\u00D91";
        /// <summary>
        /// Built anew on each call, because each lookup reads the stream through.
        /// </summary>
        static Stream BinList() =>
            new MemoryStream(Encoding.UTF8.GetBytes("4," + Signature + "\n476173," + Pin + "\n51234567," + Pin + "\n"));

        [Theory]
        [InlineData("4761739001010119", Pin)]             // longest matching prefix wins over "4"
        [InlineData("4000000000000002", Signature)]
        [InlineData("5123450000000008", Pin)]             // a BIN longer than six matches on the PAN's first six
        [InlineData("6011000000000004", null)]            // no BIN: read from the PAN, which has no separator
        public void ServiceCodeComesFromTheBinList(string pan, string code)
        {
            Assert.Equal(code, MobilePosUtil.getServiceCode(pan, BinList()));
        }

        [Fact]
        public void ServiceCodeFallsBackToThePansOwn()
        {
            // Without a list, the code is the three digits after the separator; with a list but no
            // matching BIN, the PAN's own 101 is used.
            Assert.Equal("201", MobilePosUtil.getServiceCode("4761739001010119=2512201", null));
            Assert.Equal("101", MobilePosUtil.getServiceCode("6011000000000004=2512101000", BinList()));
            Assert.Null(MobilePosUtil.getServiceCode("4761", BinList())); // under six digits: "4" is not tried
        }
    }
}
