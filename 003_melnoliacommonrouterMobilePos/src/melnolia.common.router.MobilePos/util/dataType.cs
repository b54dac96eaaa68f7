/*
 * File data kinds; the later names are aliases that share the earlier values.
 */
namespace melnolia.common.router.util {
	public enum DataType {
		Unknown, BIN, SystemLog, Debug,
		BIN_RANGE = BIN, DATA_TYPE_LOGS = SystemLog, DEBUG = Debug, DEBUG_INFO = Debug, MOBILEPOS = Debug
	}
}
