/*
 * Defines a fixed-header command built with the Command constructor that takes no body argument.
 */
namespace melnolia.common.router.miura.message
{
    public class P2PEInitialise : Command
    {
		static byte CLASS = 0xEE;
		static byte INSTRUCTION = 0xE1;
		static byte P1 = 0x00;
		static byte P2 = 0x00;


        public P2PEInitialise() 
            : base( new byte[] { CLASS, INSTRUCTION, P1, P2 }, false ){}
	}
}
