/*
 * Card schemes; MobilePosUtil.getCardType falls back to Unknown, the zero value.
 */
namespace melnolia.common.router.util {
	public enum CardType {
		Unknown = 0,
		Visa = 1,
		MasterCard = 2,
		AmericanExpress = 3,
		DinersClub = 4,
		CarteBlanche = 5,
		Discover = 6,
		EnRoute = 7,
		JCB = 8
	}
}
