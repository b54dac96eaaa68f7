/*
 * Builds a fixed-header command whose setRequestData passes the caller's bytes to setBody
 * unchanged.
 */
namespace melnolia.common.router.miura.message
{
    public class P2PEGetEncryptedData : Command
    {
		static byte CLASS = 0xEE;
		static byte INSTRUCTION = 0xE3;
		static byte P1 = 0x00;
		static byte P2 = 0x00;


        public P2PEGetEncryptedData() 
            : base( new byte[] { CLASS, INSTRUCTION, P1, P2 }, false ){}

        public void setRequestData(byte[] req)
        {
				setBody(req);
	    }

    }
}
