/*
 * Account types; MobilePosUtil.isValidAccountType accepts their numbers "0" to "2" as strings.
 */
namespace melnolia.common.router.util {
	public enum AccountType {
		Credit = 0,
		Cheque = 1,
		Savings = 2
	}
}
