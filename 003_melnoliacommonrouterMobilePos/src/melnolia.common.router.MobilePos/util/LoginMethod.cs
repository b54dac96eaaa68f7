/*
 * Login methods; MobilePosUtil.isValidLoginMethod accepts their numbers as strings.
 */
namespace melnolia.common.router.util {
	public enum LoginMethod {
		Manual = 0,
		CardSwipe = 1
	}
}
