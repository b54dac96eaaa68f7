namespace melnolia.common.router.util {
	public enum DataType {
		Unknown, BIN, SystemLog, Debug
	}
}
