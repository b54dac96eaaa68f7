using System;

namespace LANREVO {
	// codes the reports filter on; each mirrors the code the rest of LANREVO writes
	public class SdlCommon {

		public enum ReservationStatus {
			/// <summary>
			/// Takes its value, 3, from SdlDB.ReservationStatusConsts, so a report filtering on
			/// CheckedOut matches the code SdlDB uses.
			/// </summary>
			CheckedOut = SdlDB.ReservationStatusConsts.CheckedOut,
			// a cancelled reservation is written as IsActive=0 and keeps its status; no status code above Blocked (5) is written
			Cancelled = 6
		}

		public enum ProductTypes {
			CancellationFee = SdlTransaction.Products.CancellationFee
		}

		public enum ExpenseTypes {
			Refund = SdlTransaction.ExpenseTypes.Refund,
			CompanyCommission = SdlTransaction.ExpenseTypes.Commissions,
			CompanyCommissionPaid = SdlTransaction.ExpenseTypes.CommissionsPaid
		}
	}
}
