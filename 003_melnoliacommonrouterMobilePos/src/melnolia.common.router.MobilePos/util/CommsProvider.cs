/*
 * Raw byte channel that MobilePos keeps as its protected provider.
 */
namespace melnolia.common.router.util {
	public interface CommsProvider {
		int read(byte[] b);
		int read(byte[] b, int start, int len);

		void write(byte[] b);
		void write(byte[] b, int start, int len);
	}
}
