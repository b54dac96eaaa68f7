/*
 * Builds a command with fixed CLASS and INSTRUCTION bytes followed by the caller's two tag bytes,
 * with an empty body.
 */
namespace melnolia.common.router.miura.message
{
    public class GetData : Command {

        private static byte CLASS = 0x00;
        private static byte INSTRUCTION = 0xCA;


        public GetData(byte tagPart1, byte tagPart2)
            : base(new byte[] { CLASS, INSTRUCTION, tagPart1, tagPart2 }, new byte[0], false) { }
    }
}
