/*
 * Callback through which a MobilePos reports JSON text and obtains or hands over file data, with
 * each stream selected by DataType.
 */
using System;
using System.IO;

using melnolia.common.router.util;

namespace melnolia.common.router {
	public interface MobilePosCallBack {
		void callBackMethod(String json);
		Stream callBackFileData(DataType type);
		void callBackFileData(DataType type, Stream stream);
	}
}
