using melnolia.common.router.miura.message;
using Xunit;

namespace Tests.MobilePos
{
    public class FramingTests
    {
        [Fact]
        public void AbortIsFramedWithItsLrc()
        {
            Assert.Equal(new byte[] { 0xD0, 0xFF, 0x00, 0x00, 0x00 }, new Abort().serialize());
        }
    }
}
