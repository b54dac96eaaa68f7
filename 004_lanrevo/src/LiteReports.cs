/*
 * Builds the data sets behind the venue reports by running SQL Server queries over reservation,
 * transaction, contact, room, account, user and invoice tables and returning the rows as DataSets.
 * Each public method gets its own connection from SdlDB.newConnection. It then runs one query, one
 * stored procedure or a fixed sequence of queries on that connection. Every filled table is
 * stamped with a report-specific Namespace and copied into a fresh DataSet, so several tables with
 * the same default name can sit side by side. Boolean and status values are spliced into the SQL
 * text through SdlDB.SQLBoolean and enum casts, while venue, dates and status mostly travel as
 * typed parameters. On failure most methods close the connection and rethrow a wrapped Exception,
 * whereas GetReservationReport returns null.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace LANREVO {
	/// <summary>
	/// Holds no fields: every method creates its own connection, command and adapter, so calls do
	/// not depend on each other and can run in any order.
	/// </summary>
	public class LiteReports {

		/// <summary>
		/// Numbers the reports 1 to 16 with explicit values, so adding or reordering members does
		/// not change the number of an existing report.
		/// </summary>
		public enum Reports {
			ArrivalsDepartures = 1,
			BusinessSource = 2,
			Cancelled = 3,
			CashFlow = 4,
			CommissionsDue = 5,
			CompanyIncome = 6,
			OutstandingBalances = 7,
			PaymentReceived = 8,
			ReservationsIncome = 9,
			Invoices = 10,
			Reservations = 11,
			ReservationsAnalysis = 12,
			ReservationsByStatus = 13,
			CommissionsPaid = 14,
			DepositsDue = 15,
            /// <summary>
            /// GetReservationReport stamps its table with the namespace CRSReservations, the same
            /// text as this member's name.
            /// </summary>
            CRSReservations = 16
		}

        #region ArrivalsDepartures()

        /// <summary>
        /// Returns up to three tables for one day at one venue, with the namespaces Arrivals,
        /// StayOvers and Departures. All three share the same column list, which is built once, and
        /// differ only in the date clause placed before ORDER BY. Only active, non-cancelled
        /// reservations that have a room (ProductID set) are read.
        /// </summary>
        public static DataSet ArrivalsDepartures(Int32 pVenueID, DateTime pDate) {
			DataSet ReturnValue = new DataSet();
			DataSet MyData = new DataSet();
			String SQL;
			String SQLWhereDate = "";
			// ORDER BY has to come last, so each command text is assembled as SQL + date clause +
			// this suffix.
			String SQLOrderBy = " ORDER BY res.DateArrival, res.ReservationID";
			SqlCommand myCommand;
			SqlDataAdapter myAdapter;
			// Created outside the try so the catch can close it whichever step failed; Close on a
			// SqlConnection that never opened or is already closed does nothing.
			SqlConnection myConnection = SdlDB.newConnection();
			try {
				// Correlated subqueries yield one value per reservation. Room number and type come
				// from SdRooms for this venue. The guest name wraps each part in ISNULL, so a
				// missing first or last name becomes an empty string instead of making the whole
				// name NULL. The four Trans columns total the uncancelled transactions, split into
				// accommodation charges, other charges, expenses and payments. The ISNULL inside
				// and outside SUM shows a reservation with no transactions as 0 rather than NULL.
				SQL = "SELECT" +
					"	(SELECT room.ProductName FROM SdRooms AS room WHERE room.ProductID = res.ProductID AND room.VenueID = @VenueID) AS RoomNum," +
					"	(SELECT room.ProductTypeName FROM SdRooms AS room WHERE room.ProductID = res.ProductID AND room.VenueID = @VenueID) AS RoomName," +
					"	res.Row_ReservationID," +
					"	res.ReservationStatusID," +
					"	res.DateArrival," +
					"	res.DateDeparture," +
					"	(SELECT (ISNULL(con.FirstName, '') + ' ' + ISNULL(con.LastName, ''))" +
					" FROM SdContacts AS con WHERE con.Row_ContactID = res.CRSContactID) AS Guest," +
					"	res.BookedByName," +
					"	res.GroupName," +
					"	res.Adults," +
					"	(res.Child1 + res.Child2 + res.Child3) AS Children," +
					"	(SELECT ISNULL(SUM(ISNULL(trans.Amount,0)),0) FROM SdTransactions as trans WHERE trans.Row_ReservationID = res.Row_ReservationID AND trans.Cancel_TransactionID IS NULL AND trans.IsAccommodation = " + SdlDB.SQLBoolean(true) + " AND trans.ExpenseTypeID IS NULL AND trans.PaymentTypeID IS NULL) AS TransAccom," +
					"	(SELECT ISNULL(SUM(ISNULL(trans.Amount,0)),0) FROM SdTransactions as trans WHERE trans.Row_ReservationID = res.Row_ReservationID AND trans.Cancel_TransactionID IS NULL AND trans.IsAccommodation = " + SdlDB.SQLBoolean(false) + " AND trans.ExpenseTypeID IS NULL AND trans.PaymentTypeID IS NULL) AS TransExtra," +
					"	(SELECT ISNULL(SUM(ISNULL(trans.Amount,0)),0) FROM SdTransactions as trans WHERE trans.Row_ReservationID = res.Row_ReservationID AND trans.Cancel_TransactionID IS NULL AND trans.ExpenseTypeID IS NOT NULL) AS TransExpense," +
					"	(SELECT ISNULL(SUM(ISNULL(trans.Amount,0)),0) FROM SdTransactions as trans WHERE trans.Row_ReservationID = res.Row_ReservationID AND trans.Cancel_TransactionID IS NULL AND trans.PaymentTypeID IS NOT NULL) AS TransPay," +
					"	(SELECT con.UserText1 FROM SdContacts AS con WHERE con.Row_ContactID = res.CRSContactID) AS ContactText1," +
					"	(SELECT con.UserText2 FROM SdContacts AS con WHERE con.Row_ContactID = res.CRSContactID) AS ContactText2," +
					"	res.Remarks" +
					"	FROM SdReservations AS res" +
					"	WHERE res.VenueID = @VenueID" +
					"	AND res.ProductID IS NOT NULL" +
					"	AND res.IsActive=" + SdlDB.SQLBoolean(true) +
					"	AND res.ReservationStatusID <> " + (Int32) SdlCommon.ReservationStatus.Cancelled + "";
				// One open connection serves all three commands and is closed after the last fill.
				myConnection.Open();

				// Arrivals use equality against midnight of pDate, so a row matches only when its
				// stored arrival is exactly that midnight; a stored time of day would leave the
				// row out.
				SQLWhereDate = " AND res.DateArrival=@Date";
				// Parameters belong to a command, so each new SqlCommand gets its own @VenueID and
				// @Date even though the values repeat.
				myCommand = new SqlCommand(SQL + SQLWhereDate + SQLOrderBy, myConnection);
				myCommand.Parameters.Add("@VenueID", SqlDbType.Int).Value = pVenueID;
				// pDate.Date drops the time of day, so a call made at 14:30 still queries midnight
				// of that day.
				myCommand.Parameters.Add("@Date", SqlDbType.DateTime).Value = pDate.Date;
				myAdapter = new SqlDataAdapter(myCommand);
				myAdapter.Fill(MyData);
				// Fill creates a table named Table even when the query returns no rows, so an
				// empty day still produces a table with columns and no rows.
				if (MyData != null && MyData.Tables != null && MyData.Tables.Count > 0) {
					foreach (DataTable aDT in MyData.Tables) {
						// The namespace is set before Copy so that the copy carries it. All three
						// results are named Table, and a DataSet holds tables of the same name
						// only when their namespaces differ; without this step the second Add
						// would throw.
						aDT.Namespace = "Arrivals";
						// Copy is needed because a DataTable can belong to only one DataSet;
						// adding aDT while it is still in MyData would throw.
						ReturnValue.Tables.Add(aDT.Copy());
					}
				}

				// Stay-overs arrived before the day and leave after it, both compared strictly, so
				// a guest arriving or leaving on the day lands only in the Arrivals or Departures
				// table.
				SQLWhereDate = " AND res.DateDeparture>@Date AND res.DateArrival<@Date";
				myCommand = new SqlCommand(SQL + SQLWhereDate + SQLOrderBy, myConnection);
				myCommand.Parameters.Add("@VenueID", SqlDbType.Int).Value = pVenueID;
				myCommand.Parameters.Add("@Date", SqlDbType.DateTime).Value = pDate.Date;
				myAdapter = new SqlDataAdapter(myCommand);
				// A fresh DataSet stops this fill from appending rows to the arrivals table that
				// is still in MyData.
				MyData = new DataSet();
				myAdapter.Fill(MyData);
				if (MyData != null && MyData.Tables != null && MyData.Tables.Count > 0) {
					foreach (DataTable aDT in MyData.Tables) {
						aDT.Namespace = "StayOvers";
						ReturnValue.Tables.Add(aDT.Copy());
					}
				}

				// A reservation whose arrival and departure both fall on this day matches here and
				// also in Arrivals, so it appears in two tables.
				SQLWhereDate = " AND res.DateDeparture=@Date";
				myCommand = new SqlCommand(SQL + SQLWhereDate + SQLOrderBy, myConnection);
				myCommand.Parameters.Add("@VenueID", SqlDbType.Int).Value = pVenueID;
				myCommand.Parameters.Add("@Date", SqlDbType.DateTime).Value = pDate.Date;
				myAdapter = new SqlDataAdapter(myCommand);
				MyData = new DataSet();
				myAdapter.Fill(MyData);
				if (MyData != null && MyData.Tables != null && MyData.Tables.Count > 0) {
					foreach (DataTable aDT in MyData.Tables) {
						aDT.Namespace = "Departures";
						ReturnValue.Tables.Add(aDT.Copy());
					}
				}
				// Closed here on success; the catch closes it on the failure path.
				myConnection.Close();
			} catch (Exception oEx) {
				// The original exception is kept as InnerException, so callers can reach the real
				// cause under the report-level message.
				myConnection.Close();
				throw new Exception("Could not load Arrivals and Departures", oEx);
			}
			return ReturnValue;
		}
        #endregion

        #region BusinessSource()

		/// <summary>
		/// Totals transaction amounts net of tax per referral source, giving one row per Referral.
		/// Reservations must overlap the range: departure after midnight of the start day and
		/// arrival no later than the last second of the end day. Transactions count only when they
		/// are uncancelled and their DateEffective falls inside the range.
		/// </summary>
		public static DataSet BusinessSource(Int32 pVenueID, DateTime pStartDate, DateTime pEndDate) {
			DataSet ReturnValue = new DataSet();
			DataSet MyData = new DataSet();
			SqlDataAdapter myAdapter;
			String SQL;

			SqlCommand myCommand;
			SqlConnection myConnection = SdlDB.newConnection();
			try {
				// The derived table has one row per transaction, grouped by reservation and
				// TransactionID. Its four correlated subqueries classify that single transaction:
				// an accommodation or other charge when neither expense nor payment type is set,
				// an expense when only ExpenseTypeID is set, a payment when only PaymentTypeID is
				// set. Each gives Amount minus Tax. The outer query joins these rows to
				// reservations, sums them per Referral and shows a NULL referral as Unspecified.
				// The columns have no aliases, so the filled table has generated column names and
				// their order is what identifies them.
				SQL = "SELECT ISNULL(res.Referral,'Unspecified'), SUM(ISNULL(tmpTransAccom,0)), SUM(ISNULL(tmpTransExtra,0)), SUM(ISNULL(tmpTransExpense,0)), SUM(ISNULL(tmpTransPay,0))" +
					" FROM SdReservations AS res" +
					" INNER JOIN (SELECT " +
					" (SELECT ISNULL(SUM(ISNULL(trans.Amount,0) - ISNULL(trans.Tax,0)),0) FROM SdTransactions as accom WHERE accom.IsAccommodation = " + SdlDB.SQLBoolean(true) + " AND accom.ExpenseTypeID IS NULL AND accom.PaymentTypeID IS NULL AND accom.TransactionID = trans.TransactionID) as tmpTransAccom," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Amount,0) - ISNULL(trans.Tax,0)),0) FROM SdTransactions as accom WHERE accom.IsAccommodation = " + SdlDB.SQLBoolean(false) + " AND accom.ExpenseTypeID IS NULL AND accom.PaymentTypeID IS NULL AND accom.TransactionID = trans.TransactionID) as tmpTransExtra," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Amount,0) - ISNULL(trans.Tax,0)),0) FROM SdTransactions as accom WHERE accom.ExpenseTypeID IS NOT NULL AND accom.PaymentTypeID IS NULL AND accom.TransactionID = trans.TransactionID) as tmpTransExpense," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Amount,0) - ISNULL(trans.Tax,0)),0) FROM SdTransactions as accom WHERE accom.ExpenseTypeID IS NULL AND accom.PaymentTypeID IS NOT NULL AND accom.TransactionID = trans.TransactionID) as tmpTransPay," + 
					" trans.Row_ReservationID as transRowResID" +
					" FROM SdTransactions as trans WHERE trans.Cancel_TransactionID IS NULL AND trans.DateEffective >= @startDate AND trans.DateEffective <=@endDate" +
					" GROUP BY trans.Row_ReservationID, trans.TransactionID) AS innerTrans ON innerTrans.transRowResID = res.Row_ReservationID" +
					" WHERE res.VenueID = @VenueID AND res.ProductID IS NOT NULL" +
					"	AND res.IsActive=" + SdlDB.SQLBoolean(true) +
					"	AND res.ReservationStatusID <> " + ((Int32)SdlCommon.ReservationStatus.Cancelled) + "" +
					" AND res.DateDeparture>@startDate AND res.DateArrival<=@endDate" +
					" GROUP BY res.Referral" +
					" ORDER BY res.Referral";

				myConnection.Open();
				myCommand = new SqlCommand(SQL, myConnection);
				myCommand.Parameters.Add("@VenueID", SqlDbType.Int).Value = pVenueID;
				// The start bound is midnight of pStartDate.
				myCommand.Parameters.Add("@startDate", SqlDbType.DateTime).Value = pStartDate.Date;
				// The end bound is the last second of pEndDate's day: an end day D becomes D at
				// 23:59:59, so <= takes in every transaction timed on that day.
				myCommand.Parameters.Add("@endDate", SqlDbType.DateTime).Value = pEndDate.Date.AddDays(1).AddSeconds(-1);
				myAdapter = new SqlDataAdapter(myCommand);
				myAdapter.Fill(MyData);
				// Closed before the copy loop, which works only on the in-memory tables.
				myConnection.Close();
				if (MyData != null && MyData.Tables != null && MyData.Tables.Count > 0) {
					foreach (DataTable aDT in MyData.Tables) {
						aDT.Namespace = "BusinessSource";
						ReturnValue.Tables.Add(aDT.Copy());
					}
				}
			} catch (Exception oEx) {
				myConnection.Close();
				throw new Exception("Could not load Business Source", oEx);
			}
			return ReturnValue;
		}
        #endregion

        #region Cancelled()

		/// <summary>
		/// Lists reservations at the venue that have IsActive false and a status other than
		/// Cancelled. Each row has a computed accommodation total and totals of payments,
		/// cancellation fees and refunds, with fees and refunds split by OnAccount into a direct
		/// pair and an on-account pair. Only reservations departing after midnight of pStartDate
		/// are kept.
		/// </summary>
		public static DataSet Cancelled(Int32 pVenueID, DateTime pStartDate) {
			DataSet ReturnValue = new DataSet();
			DataSet MyData = new DataSet();
			SqlDataAdapter myAdapter;
			String SQL;

			SqlCommand myCommand;
			SqlConnection myConnection = SdlDB.newConnection();
			try {
				// AccomTotal is priced from the stored rates, with nights = DATEDIFF(DAY, arrival,
				// departure). A positive unit rate wins outright as rate × nights. Otherwise 1
				// adult uses the single rate, 2 adults use twice the sharing rate, and more than 2
				// adults use the extra-adult rate × adults, each multiplied by nights; each child
				// rate × child count is then added on top. With 0 adults the total is 0. Example:
				// 1 adult, single rate 500, 3 nights, one Child1 at 100 gives 500×3 + 100×1 =
				// 1600.
				SQL = "SELECT res.Row_ReservationID, res.DateArrival, res.DateDeparture, (SELECT (ISNULL(con.FirstName,'') + ' ' + ISNULL(con.LastName,''))" +
					" FROM SdContacts AS con WHERE con.Row_ContactID = res.CRSContactID) AS Guest, res.BookedByName, res.GroupName, (SELECT room.ProductName FROM SdRooms AS room WHERE room.ProductID = res.ProductID AND room.VenueID = @VenueID) AS RoomNum, res.Adults, (res.Child1 + res.Child2 + res.Child3) AS Children," + 
					" CASE WHEN (res.PricePerDayUnit > 0) THEN (res.PricePerDayUnit * DATEDIFF(DAY, res.DateArrival, res.DateDeparture))" +
					" ELSE" +
					"	CASE WHEN (res.Adults = 1) THEN " +
					"		(((res.PricePerDaySingle * DATEDIFF(DAY, res.DateArrival, res.DateDeparture))) + (res.PricePerDayChild1 * res.Child1) + (res.PricePerDayChild2 * res.Child2) + (res.PricePerDayChild3 * res.Child3))" +
					"	ELSE" +
					"		CASE WHEN (res.Adults = 2) THEN" +
					"			(((res.PricePerDaySharing * 2) * DATEDIFF(DAY, res.DateArrival, res.DateDeparture)) + (res.PricePerDayChild1 * res.Child1) + (res.PricePerDayChild2 * res.Child2) + (res.PricePerDayChild3 * res.Child3))" +
					"		ELSE" +
					"			CASE WHEN (res.Adults > 2) THEN" +
					"				(((res.PricePerDayExtraAdult * res.Adults) * DATEDIFF(DAY, res.DateArrival, res.DateDeparture)) + (res.PricePerDayChild1 * res.Child1) + (res.PricePerDayChild2 * res.Child2) + (res.PricePerDayChild3 * res.Child3))" +
					"			ELSE 0" +
					"			end" +
					"		end" +
					"	end" +
					" END AS AccomTotal," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Amount,0)),0) FROM SdTransactions as trans WHERE trans.Row_ReservationID = res.Row_ReservationID AND trans.Cancel_TransactionID IS NULL AND trans.PaymentTypeID IS NOT NULL) AS TransPay," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Amount,0)),0) FROM SdTransactions as trans WHERE trans.Row_ReservationID = res.Row_ReservationID AND trans.Cancel_TransactionID IS NULL AND trans.ProductID IS NOT NULL AND trans.ProductID= " + (Int32)SdlCommon.ProductTypes.CancellationFee + " AND trans.OnAccount = " + SdlDB.SQLBoolean(false) + ") AS TransCancel," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Amount,0)),0) FROM SdTransactions as trans WHERE trans.Row_ReservationID = res.Row_ReservationID AND trans.Cancel_TransactionID IS NULL AND trans.ExpenseTypeID IS NOT NULL AND trans.ExpenseTypeID= " + (Int32)SdlCommon.ExpenseTypes.Refund + " AND trans.OnAccount = " + SdlDB.SQLBoolean(false) + ") AS TransRefund," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Amount,0)),0) FROM SdTransactions as trans WHERE trans.Row_ReservationID = res.Row_ReservationID AND trans.Cancel_TransactionID IS NULL AND trans.ProductID IS NOT NULL AND trans.ProductID= " + (Int32)SdlCommon.ProductTypes.CancellationFee + " AND trans.OnAccount = " + SdlDB.SQLBoolean(true) + ") AS TransCancelAccount," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Amount,0)),0) FROM SdTransactions as trans WHERE trans.Row_ReservationID = res.Row_ReservationID AND trans.Cancel_TransactionID IS NULL AND trans.ExpenseTypeID IS NOT NULL AND trans.ExpenseTypeID= " + (Int32)SdlCommon.ExpenseTypes.Refund + " AND trans.OnAccount = " + SdlDB.SQLBoolean(true) + ") AS TransRefundAccount," +
					" res.PayByName" +
					" FROM SdReservations AS res" +
					" WHERE res.VenueID = @VenueID" +
					"	AND res.ProductID IS NOT NULL" +
					"	AND res.IsActive=" + SdlDB.SQLBoolean(false) +
					"	AND res.ReservationStatusID <> " + (Int32)SdlCommon.ReservationStatus.Cancelled + "" +
					" AND res.DateDeparture>@startDate" + (pStartDate.Date < DateTime.Now.Date ? " AND res.DateArrival<GETDATE()" : "") +
					" ORDER BY res.DateArrival";

				myConnection.Open();
				myCommand = new SqlCommand(SQL, myConnection);
				myCommand.Parameters.Add("@VenueID", SqlDbType.Int).Value = pVenueID;
				// The extra arrival clause built above is chosen in C# by comparing pStartDate
				// with the client's date, but GETDATE() inside it is evaluated on the server's
				// clock. When pStartDate is today or later, no arrival limit is added.
				myCommand.Parameters.Add("@startDate", SqlDbType.DateTime).Value = pStartDate.Date;
				myAdapter = new SqlDataAdapter(myCommand);
				myAdapter.Fill(MyData);
				myConnection.Close();
				if (MyData != null && MyData.Tables != null && MyData.Tables.Count > 0) {
					foreach (DataTable aDT in MyData.Tables) {
						aDT.Namespace = "Cancelled";
						ReturnValue.Tables.Add(aDT.Copy());
					}
				}
			} catch (Exception oEx) {
				myConnection.Close();
				throw new Exception("Could not load Arrivals and Departures", oEx);
			}
			return ReturnValue;
		}
        #endregion

        #region CashFlow()

		/// <summary>
		/// Splits one calendar month's payments into three tables. CashFlowCurrent holds payments
		/// banked and effective inside the month. CashFlowFuture holds payments banked inside the
		/// month but effective after it. CashFlowPrevious holds payments banked before the month
		/// but effective inside it. Only the year and month of pStartDate matter.
		/// </summary>
		public static DataSet CashFlow(Int32 pVenueID, DateTime pStartDate) {
			DataSet ReturnValue = new DataSet();
			DataSet MyData = new DataSet();
			SqlDataAdapter myAdapter;
			String SQL;
			String SQLOrderBy = " ORDER BY trans.DateEffective, res.Row_ReservationID";
			String SQLWhereDate = "";

			SqlCommand myCommand;
			SqlConnection myConnection = SdlDB.newConnection();
			// Moves the date to day 1 of its month, so any day in the month gives the same report.
			pStartDate = new DateTime(pStartDate.Year, pStartDate.Month, 1);
			// DaysInMonth gives the month's last day, for example 30 for a 30-day month or 29 for
			// a leap-year February.
			DateTime pEndDate = new DateTime(pStartDate.Year, pStartDate.Month, DateTime.DaysInMonth(pStartDate.Year, pStartDate.Month));
			pEndDate = pEndDate.AddDays(1);
			// Adding a day and removing a second gives the last day at 23:59:59. The parameters
			// below pass endDate.Date, which is midnight of that last day, so the <= bounds reach
			// up to that midnight.
			DateTime endDate = pEndDate.AddSeconds(-1);
			try {
				// Load all transactions for the month
				SQL = "SELECT res.Row_ReservationID, res.DateArrival, res.DateDeparture, (SELECT (ISNULL(con.FirstName, '') + ' ' + ISNULL(con.LastName, '')) " +
					" FROM SdContacts AS con WHERE con.Row_ContactID = res.CRSContactID) AS Guest, res.BookedByName, res.GroupName, trans.Comments, " +
					" trans.Amount, trans.DateCreated, trans.BankDate, trans.DateEffective" +
					" FROM SdTransactions AS trans INNER JOIN SdReservations as res ON trans.Row_ReservationID = res.Row_ReservationID" +
					" WHERE trans.PaymentTypeID IS NOT NULL AND trans.Cancel_TransactionID IS NULL AND res.VenueID=@VenueID";

				// Only uncancelled rows with PaymentTypeID set are read. The join to
				// SdReservations supplies the venue filter and the guest and booking details.
				myConnection.Open();
				// In the current window both BankDate and DateEffective lie inside the month.
				SQLWhereDate = " AND (trans.BankDate>=@startDate AND trans.BankDate<=@endDate AND trans.DateEffective>=@startDate AND trans.DateEffective<=@endDate)";
				myCommand = new SqlCommand(SQL + SQLWhereDate + SQLOrderBy, myConnection);
				myCommand.Parameters.Add("@VenueID", SqlDbType.Int).Value = pVenueID;
				myCommand.Parameters.Add("@startDate", SqlDbType.DateTime).Value = pStartDate.Date;
				myCommand.Parameters.Add("@endDate", SqlDbType.DateTime).Value = endDate.Date;
				myAdapter = new SqlDataAdapter(myCommand);
				// Clear removes the rows from every table already in MyData, so one query's rows
				// do not mix with the previous query's rows; the other methods get the same result
				// by creating a new DataSet.
				MyData.Clear();
				myAdapter.Fill(MyData);
				if (MyData != null && MyData.Tables != null && MyData.Tables.Count > 0) {
					foreach (DataTable aDT in MyData.Tables) {
						// Each table gets its own namespace, so the three copies, all named Table,
						// can sit together in ReturnValue.
						aDT.Namespace = "CashFlowCurrent";
						ReturnValue.Tables.Add(aDT.Copy());
					}
				}

				// Load all transactions for the month that are in the future
				SQLWhereDate = " AND (trans.BankDate>=@startDate AND trans.BankDate<=@endDate AND trans.DateEffective>@endDate)";
				myCommand = new SqlCommand(SQL + SQLWhereDate + SQLOrderBy, myConnection);
				myCommand.Parameters.Add("@VenueID", SqlDbType.Int).Value = pVenueID;
				myCommand.Parameters.Add("@startDate", SqlDbType.DateTime).Value = pStartDate.Date;
				myCommand.Parameters.Add("@endDate", SqlDbType.DateTime).Value = endDate.Date;
				myAdapter = new SqlDataAdapter(myCommand);
				MyData.Clear();
				myAdapter.Fill(MyData);
				if (MyData != null && MyData.Tables != null && MyData.Tables.Count > 0) {
					foreach (DataTable aDT in MyData.Tables) {
						aDT.Namespace = "CashFlowFuture";
						ReturnValue.Tables.Add(aDT.Copy());
					}
				}

				// Load all transactions for the month that are in the past
				SQLWhereDate = " AND (trans.BankDate<@startDate AND trans.DateEffective>=@startDate AND trans.DateEffective<=@endDate)";
				// The three windows never overlap. Current and Future share the banked-in-month
				// test and split on DateEffective inside the month versus after it, while Previous
				// needs BankDate before the month. A payment banked before the month and effective
				// after it matches none of the three.
				myCommand = new SqlCommand(SQL + SQLWhereDate + SQLOrderBy, myConnection);
				myCommand.Parameters.Add("@VenueID", SqlDbType.Int).Value = pVenueID;
				myCommand.Parameters.Add("@startDate", SqlDbType.DateTime).Value = pStartDate.Date;
				myCommand.Parameters.Add("@endDate", SqlDbType.DateTime).Value = endDate.Date;
				myAdapter = new SqlDataAdapter(myCommand);
				MyData.Clear();
				myAdapter.Fill(MyData);
				if (MyData != null && MyData.Tables != null && MyData.Tables.Count > 0) {
					foreach (DataTable aDT in MyData.Tables) {
						aDT.Namespace = "CashFlowPrevious";
						ReturnValue.Tables.Add(aDT.Copy());
					}
				}
				myConnection.Close();
			} catch (Exception oEx) {
				myConnection.Close();
				throw new Exception("Could not load Arrivals and Departures", oEx);
			}
			return ReturnValue;
		}
        #endregion

        #region Commissions()

		/// <summary>
		/// Runs in one of two modes chosen by pPaid. With pPaid false, it lists checked-out
		/// reservations booked by a named party other than the payer, with a negative
		/// BalanceCompany and a non-zero CompanyCommission total. With pPaid true, it lists
		/// reservations that have non-zero CompanyCommissionPaid transactions effective in the date
		/// range. In both modes CommAmount totals uncancelled, on-account transactions of the
		/// selected expense type over all dates.
		/// </summary>
		public static DataSet Commissions(Int32 pVenueID, DateTime pStartDate, DateTime pEndDate, Boolean pPaid) {
			DataSet ReturnValue = new DataSet();
			DataSet MyData = new DataSet();
			SqlDataAdapter myAdapter;
			String SQL;

			SqlCommand myCommand;
			SqlConnection myConnection = SdlDB.newConnection();
			try {
				// pPaid chooses the expense type in CommAmount while the SQL is built, so the
				// column always uses the same type as the matching filter below. BookedBy shows
				// the text Guest when BookedByName is NULL.
				SQL = "SELECT res.Row_ReservationID, res.DateArrival, res.DateDeparture, (SELECT (ISNULL(con.FirstName, '') + ' ' + ISNULL(con.LastName, ''))" +
					" FROM SdContacts AS con WHERE con.Row_ContactID = res.CRSContactID) AS Guest, ISNULL(res.BookedByName, 'Guest') AS BookedBy, res.GroupName," +
					" (SELECT ISNULL(SUM(ISNULL(comm.Amount,0)),0) FROM SdTransactions AS comm WHERE comm.Row_ReservationID = res.Row_ReservationID AND comm.OnAccount=1 AND comm.Cancel_TransactionID IS NULL AND comm.ExpenseTypeID = " + (pPaid ? (Int32)SdlCommon.ExpenseTypes.CompanyCommissionPaid : (Int32)SdlCommon.ExpenseTypes.CompanyCommission) + ") AS CommAmount, res.BalanceCompany" +
					" FROM SdReservations AS res" +
					" WHERE res.VenueID = @VenueID AND res.ProductID IS NOT NULL" +
					"	AND res.IsActive = " + SdlDB.SQLBoolean(true) + "";
				// Kept apart and appended after both conditional blocks, because ORDER BY must
				// follow every WHERE condition added below.
				String SQLOrderBy = " ORDER BY res.BookedByName, res.DateArrival";

				if(!pPaid) {
					// BookedByName != ISNULL(PayByName,'') keeps reservations with no payer named,
					// because a direct comparison with NULL would be unknown and drop the row.
					SQL += " AND res.ReservationStatusID = " + (Int32)SdlCommon.ReservationStatus.CheckedOut + " AND res.BookedByName IS NOT NULL AND (res.BookedByName != ISNULL(res.PayByName,'')) AND res.BalanceCompany < 0";
				}
				if(pPaid) {
					// Only this branch refers to @StartDate and @EndDate, and the date range
					// applies only here; the unpaid filter considers commissions of any date.
					SQL += " AND ((SELECT ISNULL(SUM(ISNULL(comm.Amount,0)),0) FROM SdTransactions AS comm WHERE comm.Row_ReservationID = res.Row_ReservationID AND comm.OnAccount=1 AND comm.Cancel_TransactionID IS NULL AND comm.DateEffective >= @StartDate AND comm.DateEffective <= @EndDate AND comm.ExpenseTypeID = " + (Int32)SdlCommon.ExpenseTypes.CompanyCommissionPaid + ") != 0)";
				} else { 
					SQL += " AND ((SELECT ISNULL(SUM(ISNULL(comm.Amount,0)),0) FROM SdTransactions AS comm WHERE comm.Row_ReservationID = res.Row_ReservationID AND comm.OnAccount=1 AND comm.Cancel_TransactionID IS NULL AND comm.ExpenseTypeID = " + (Int32)SdlCommon.ExpenseTypes.CompanyCommission + ") != 0)";
				}

				SQL += SQLOrderBy;
				
				myConnection.Open();
				myCommand = new SqlCommand(SQL, myConnection);
				myCommand.Parameters.Add("@VenueID", SqlDbType.Int).Value = pVenueID;
				// This check must match the branch above. The paid SQL refers to @StartDate and
				// @EndDate, and running it without them fails with a must-declare error from SQL
				// Server.
				if(pPaid) {
					myCommand.Parameters.Add("@StartDate", SqlDbType.DateTime).Value = pStartDate.Date;
					// The end bound is midnight of pEndDate rather than its last second, so a
					// commission timed later on that day falls outside the range.
					myCommand.Parameters.Add("@EndDate", SqlDbType.DateTime).Value = pEndDate.Date;
				}
				myAdapter = new SqlDataAdapter(myCommand);
				myAdapter.Fill(MyData);
				myConnection.Close();
				if (MyData != null && MyData.Tables != null && MyData.Tables.Count > 0) {
					foreach (DataTable aDT in MyData.Tables) {
						aDT.Namespace = "CompanyIncome";
						ReturnValue.Tables.Add(aDT.Copy());
					}
				}
			} catch (Exception oEx) {
				myConnection.Close();
				throw new Exception("Could not load Arrivals and Departures", oEx);
			}
			return ReturnValue;
		}
        #endregion

        #region CompanyIncome()

		/// <summary>
		/// Lists active, non-cancelled reservations that overlap the range, with transaction totals
		/// by category and BalanceCompany, ordered by booking party and then arrival. Both overlap
		/// tests are strict: departure must be after midnight of the start day and arrival before
		/// the last second of the end day, so a stay that departs exactly at start midnight is left
		/// out.
		/// </summary>
		public static DataSet CompanyIncome(Int32 pVenueID, DateTime pStartDate, DateTime pEndDate) {
			DataSet ReturnValue = new DataSet();
			DataSet MyData = new DataSet();
			SqlDataAdapter myAdapter;
			String SQL;

			SqlCommand myCommand;
			SqlConnection myConnection = SdlDB.newConnection();
			try {
				// The transaction subqueries have no date filter, so a long stay that overlaps the
				// range brings in all of its charges and payments, not only those inside the
				// range.
				SQL = "SELECT res.Row_ReservationID, res.ReservationStatusID, res.DateArrival, res.DateDeparture, (SELECT (ISNULL(con.FirstName, '') + ' ' + ISNULL(con.LastName, ''))" +
					" FROM SdContacts AS con WHERE con.Row_ContactID = res.CRSContactID) AS Guest, res.BookedByName, res.GroupName," +
					" (SELECT room.ProductName FROM SdRooms AS room WHERE room.ProductID = res.ProductID AND room.VenueID = @VenueID) AS RoomNum, res.Adults, (res.Child1 + res.Child2 + res.Child3) AS Children," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Amount,0)),0) FROM SdTransactions as trans WHERE trans.Row_ReservationID = res.Row_ReservationID AND trans.Cancel_TransactionID IS NULL AND trans.IsAccommodation = " + SdlDB.SQLBoolean(true) + " AND trans.ExpenseTypeID IS NULL AND trans.PaymentTypeID IS NULL) AS TransAccom," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Amount,0)),0) FROM SdTransactions as trans WHERE trans.Row_ReservationID = res.Row_ReservationID AND trans.Cancel_TransactionID IS NULL AND trans.IsAccommodation = " + SdlDB.SQLBoolean(false) + " AND trans.ExpenseTypeID IS NULL AND trans.PaymentTypeID IS NULL) AS TransExtra," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Amount,0)),0) FROM SdTransactions as trans WHERE trans.Row_ReservationID = res.Row_ReservationID AND trans.Cancel_TransactionID IS NULL AND trans.ExpenseTypeID IS NOT NULL) AS TransExpense," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Amount,0)),0) FROM SdTransactions as trans WHERE trans.Row_ReservationID = res.Row_ReservationID AND trans.Cancel_TransactionID IS NULL AND trans.PaymentTypeID IS NOT NULL) AS TransPay, res.BalanceCompany" +
					" FROM SdReservations AS res" +
					" WHERE res.VenueID = @VenueID AND res.ProductID IS NOT NULL" +
					"	AND res.IsActive = " + SdlDB.SQLBoolean(true) +
					"	AND res.ReservationStatusID <> " + (Int32)SdlCommon.ReservationStatus.Cancelled +
					" AND res.DateDeparture>@startDate AND res.DateArrival<@endDate" +
					" ORDER BY res.BookedByName, res.DateArrival";

				myConnection.Open();
				myCommand = new SqlCommand(SQL, myConnection);
				myCommand.Parameters.Add("@VenueID", SqlDbType.Int).Value = pVenueID;
				myCommand.Parameters.Add("@startDate", SqlDbType.DateTime).Value = pStartDate.Date;
				myCommand.Parameters.Add("@endDate", SqlDbType.DateTime).Value = pEndDate.Date.AddDays(1).AddSeconds(-1);
				myAdapter = new SqlDataAdapter(myCommand);
				myAdapter.Fill(MyData);
				myConnection.Close();
				if (MyData != null && MyData.Tables != null && MyData.Tables.Count > 0) {
					foreach (DataTable aDT in MyData.Tables) {
						aDT.Namespace = "CompanyIncome";
						ReturnValue.Tables.Add(aDT.Copy());
					}
				}
			} catch (Exception oEx) {
				myConnection.Close();
				throw new Exception("Could not load Arrivals and Departures", oEx);
			}
			return ReturnValue;
		}
        #endregion



        #region OutstandingBalances()

		/// <summary>
		/// Takes no dates. It reads checked-out reservations plus any that departed before the
		/// server's current time with a non-zero guest or company balance, and leaves out cancelled
		/// ones. Each row carries guest-side totals (OnAccount false) and company-side totals
		/// (OnAccount true), with phone, cell and email for both the guest and the booking company.
		/// </summary>
		public static DataSet OutstandingBalances(Int32 pVenueID) {
			DataSet ReturnValue = new DataSet();
			DataSet MyData = new DataSet();
			SqlDataAdapter myAdapter;
			String SQL;

			SqlCommand myCommand;
			SqlConnection myConnection = SdlDB.newConnection();
			try {
				// Guest, Company
				SQL = "SELECT res.Row_ReservationID, res.ReservationStatusID, res.DateArrival, res.DateDeparture, (SELECT (ISNULL(con.FirstName, '') + ' ' + ISNULL(con.LastName, ''))" +
					" FROM SdContacts AS con WHERE con.Row_ContactID = res.CRSContactID) AS Guest, res.BookedByName, res.GroupName," +
					" (SELECT room.ProductName FROM SdRooms AS room WHERE room.ProductID = res.ProductID AND room.VenueID = @VenueID) AS RoomNum, res.Adults, (res.Child1 + res.Child2 + res.Child3) AS Children," +
					" res.BalanceGuest," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Amount,0)),0) FROM SdTransactions as trans WHERE trans.Row_ReservationID = res.Row_ReservationID AND trans.Cancel_TransactionID IS NULL AND trans.IsAccommodation = " + SdlDB.SQLBoolean(true) + " AND trans.ExpenseTypeID IS NULL AND trans.PaymentTypeID IS NULL AND trans.OnAccount = " + SdlDB.SQLBoolean(false) + ") AS TransAccomGuest," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Amount,0)),0) FROM SdTransactions as trans WHERE trans.Row_ReservationID = res.Row_ReservationID AND trans.Cancel_TransactionID IS NULL AND trans.IsAccommodation = " + SdlDB.SQLBoolean(false) + " AND trans.ExpenseTypeID IS NULL AND trans.PaymentTypeID IS NULL AND trans.OnAccount = " + SdlDB.SQLBoolean(false) + ") AS TransExtraGuest," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Amount,0)),0) FROM SdTransactions as trans WHERE trans.Row_ReservationID = res.Row_ReservationID AND trans.Cancel_TransactionID IS NULL AND trans.ExpenseTypeID IS NOT NULL AND trans.OnAccount = " + SdlDB.SQLBoolean(false) + ") AS TransExpenseGuest," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Amount,0)),0) FROM SdTransactions as trans WHERE trans.Row_ReservationID = res.Row_ReservationID AND trans.Cancel_TransactionID IS NULL AND trans.PaymentTypeID IS NOT NULL AND trans.OnAccount = " + SdlDB.SQLBoolean(false) + ") AS TransPayGuest," +
					" res.BalanceCompany," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Amount,0)),0) FROM SdTransactions as trans WHERE trans.Row_ReservationID = res.Row_ReservationID AND trans.Cancel_TransactionID IS NULL AND trans.IsAccommodation = " + SdlDB.SQLBoolean(true) + " AND trans.ExpenseTypeID IS NULL AND trans.PaymentTypeID IS NULL AND trans.OnAccount = " + SdlDB.SQLBoolean(true) + ") AS TransAccomCompany," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Amount,0)),0) FROM SdTransactions as trans WHERE trans.Row_ReservationID = res.Row_ReservationID AND trans.Cancel_TransactionID IS NULL AND trans.IsAccommodation = " + SdlDB.SQLBoolean(false) + " AND trans.ExpenseTypeID IS NULL AND trans.PaymentTypeID IS NULL AND trans.OnAccount = " + SdlDB.SQLBoolean(true) + ") AS TransExtraCompany," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Amount,0)),0) FROM SdTransactions as trans WHERE trans.Row_ReservationID = res.Row_ReservationID AND trans.Cancel_TransactionID IS NULL AND trans.ExpenseTypeID IS NOT NULL AND trans.OnAccount = " + SdlDB.SQLBoolean(true) + ") AS TransExpenseCompany," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Amount,0)),0) FROM SdTransactions as trans WHERE trans.Row_ReservationID = res.Row_ReservationID AND trans.Cancel_TransactionID IS NULL AND trans.PaymentTypeID IS NOT NULL AND trans.OnAccount = " + SdlDB.SQLBoolean(true) + ") AS TransPayCompany," +
					" (SELECT con.TellWork FROM SdContacts AS con WHERE con.Row_ContactID = res.CRSContactID) AS GuestTell, (SELECT con.Cell FROM SdContacts AS con WHERE con.Row_ContactID = res.CRSContactID) AS GuestCell, (SELECT con.Email FROM SdContacts AS con WHERE con.Row_ContactID = res.CRSContactID) AS GuestEmail," + 
					" (SELECT TOP 1 (ISNULL(compCon.FirstName,'') + ' ' + ISNULL(compCon.LastName, '')) FROM SdContacts as compCon WHERE compCon.CompanyID = (SELECT TOP 1 acc.Row_AccountID FROM SdAccounts AS acc WHERE acc.CompanyName = res.BookedByName)) AS CompanyContact," +
					" (SELECT TOP 1 Tell FROM SdAccounts WHERE CompanyName = res.BookedByName) AS CompTell, (SELECT TOP 1 Cell FROM SdAccounts WHERE CompanyName = res.BookedByName) AS CompCell, (SELECT TOP 1 Email FROM SdAccounts WHERE CompanyName = res.BookedByName) AS CompEmail" +
					" FROM SdReservations AS res" +
					" WHERE res.VenueID = @VenueID AND res.ProductID IS NOT NULL" +
					"	AND res.IsActive = " + SdlDB.SQLBoolean(true) +
					"	AND (res.ReservationStatusID = " + (Int32)SdlCommon.ReservationStatus.CheckedOut + " OR ((res.BalanceGuest != 0 OR res.BalanceCompany != 0) AND res.DateDeparture < GETDATE()))" +
					"	AND res.ReservationStatusID <> " + (Int32)SdlCommon.ReservationStatus.Cancelled +
					" ORDER BY res.Row_ReservationID";

				// Company details come from SdAccounts rows whose CompanyName equals the
				// reservation's BookedByName, and the company contact is a contact whose CompanyID
				// is that account's Row_AccountID. TOP 1 keeps each subquery to a single value
				// when several rows match, and a booking name with no matching account gives NULL
				// company fields.
				myConnection.Open();
				myCommand = new SqlCommand(SQL, myConnection);
				myCommand.Parameters.Add("@VenueID", SqlDbType.Int).Value = pVenueID;
				myAdapter = new SqlDataAdapter(myCommand);
				myAdapter.Fill(MyData);
				myConnection.Close();
				if (MyData != null && MyData.Tables != null && MyData.Tables.Count > 0) {
					foreach (DataTable aDT in MyData.Tables) {
						aDT.Namespace = "OutstandingBalances";
						ReturnValue.Tables.Add(aDT.Copy());
					}
				}
			} catch (Exception oEx) {
				myConnection.Close();
				throw new Exception("Could not load Arrivals and Departures", oEx);
			}
			return ReturnValue;
		}
        #endregion

        #region PaymentReceived()

		/// <summary>
		/// Lists uncancelled payments whose BankDate falls in the range, whatever the reservation's
		/// stay dates are, ordered by each payment's creation time.
		/// </summary>
		public static DataSet PaymentReceived(Int32 pVenueID, DateTime pStartDate, DateTime pEndDate) {
			DataSet ReturnValue = new DataSet();
			DataSet MyData = new DataSet();
			SqlDataAdapter myAdapter;
			String SQL;

			SqlCommand myCommand;
			SqlConnection myConnection = SdlDB.newConnection();
			try {
				// The inner join leaves out payments with no matching reservation row, and the
				// venue is checked on the reservation rather than on the transaction.
				SQL = "SELECT res.Row_ReservationID, res.DateArrival, res.DateDeparture, (SELECT (ISNULL(con.FirstName, '') + ' ' + ISNULL(con.LastName, ''))" +
					" FROM SdContacts AS con WHERE con.Row_ContactID = res.CRSContactID) AS Guest, res.BookedByName, trans.Comments, trans.Amount, trans.DateCreated, trans.BankDate, trans.DateEffective" +
					" FROM SdTransactions AS trans INNER JOIN SdReservations as res ON trans.Row_ReservationID = res.Row_ReservationID " + 
					" WHERE trans.PaymentTypeID IS NOT NULL AND trans.Cancel_TransactionID IS NULL AND (trans.BankDate >= @startDate AND trans.BankDate <= @endDate) AND res.VenueID = @VenueID" +
					" ORDER BY trans.DateCreated, res.Row_ReservationID";

				myConnection.Open();
				myCommand = new SqlCommand(SQL, myConnection);
				myCommand.Parameters.Add("@VenueID", SqlDbType.Int).Value = pVenueID;
				myCommand.Parameters.Add("@startDate", SqlDbType.DateTime).Value = pStartDate.Date;
				// The end bound is the last second of pEndDate, so payments banked at any time on
				// that day are included.
				myCommand.Parameters.Add("@endDate", SqlDbType.DateTime).Value = pEndDate.Date.AddDays(1).AddSeconds(-1);
				myAdapter = new SqlDataAdapter(myCommand);
				myAdapter.Fill(MyData);
				myConnection.Close();
				if (MyData != null && MyData.Tables != null && MyData.Tables.Count > 0) {
					foreach (DataTable aDT in MyData.Tables) {
						aDT.Namespace = "PaymentReceived";
						ReturnValue.Tables.Add(aDT.Copy());
					}
				}
			} catch (Exception oEx) {
				myConnection.Close();
				throw new Exception("Could not load Arrivals and Departures", oEx);
			}
			return ReturnValue;
		}
        #endregion

        #region ReservationsIncome()

		/// <summary>
		/// For reservations that overlap the range, inclusive at both ends, totals only the
		/// transactions effective within the range. Totals are split into guest columns and company
		/// columns by OnAccount.
		/// </summary>
		public static DataSet ReservationsIncome(Int32 pVenueID, DateTime pStartDate, DateTime pEndDate) {
			DataSet ReturnValue = new DataSet();
			DataSet MyData = new DataSet();
			String SQL;
			String SQLOrderBy = " ORDER BY res.DateArrival,res.Row_ReservationID";

			SqlCommand myCommand;
			SqlDataAdapter myAdapter;
			SqlConnection myConnection = SdlDB.newConnection();
			try {
				// One shared fragment is placed in every Trans subquery, so all eight columns use
				// the same reservation link, cancellation check and effective-date window; editing
				// it changes all of them.
				String SQLWhere = "trans.Row_ReservationID = res.Row_ReservationID AND trans.Cancel_TransactionID IS NULL AND trans.DateEffective>=@startDate AND trans.DateEffective<=@endDate";

				// Accommodation and extra columns select rows by ProductID IS NOT NULL plus
				// IsAccommodation, while expense and payment columns select on their own type ID.
				// A transaction with none of these set is counted in no column.
				SQL = "SELECT" +
					"	res.Row_ReservationID," +
					"	res.ReservationStatusID," +
					"	res.DateArrival," +
					"	res.DateDeparture," +
					"	(SELECT (ISNULL(con.FirstName, '') + ' ' + ISNULL(con.LastName, ''))" +
					" FROM SdContacts AS con WHERE con.Row_ContactID = res.CRSContactID) AS Guest," +
					"	res.BookedByName," +
					"	res.GroupName," +
					"	(SELECT room.ProductName FROM SdRooms AS room WHERE room.ProductID = res.ProductID AND room.VenueID = @VenueID) AS RoomNum," +
					"	res.Adults," +
					"	(res.Child1 + res.Child2 + res.Child3) AS Children," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Amount,0)),0) FROM SdTransactions as trans WHERE " + SQLWhere + " AND trans.ProductID IS NOT NULL AND trans.IsAccommodation = " + SdlDB.SQLBoolean(true) + " AND trans.OnAccount = " + SdlDB.SQLBoolean(false) + ") AS TransAccomGuest," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Amount,0)),0) FROM SdTransactions as trans WHERE " + SQLWhere + " AND trans.ProductID IS NOT NULL AND trans.IsAccommodation = " + SdlDB.SQLBoolean(false) + " AND trans.OnAccount = " + SdlDB.SQLBoolean(false) + ") AS TransExtraGuest," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Amount,0)),0) FROM SdTransactions as trans WHERE " + SQLWhere + " AND trans.ExpenseTypeID IS NOT NULL AND trans.OnAccount = " + SdlDB.SQLBoolean(false) + ") AS TransExpenseGuest," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Amount,0)),0) FROM SdTransactions as trans WHERE " + SQLWhere + " AND trans.PaymentTypeID IS NOT NULL AND trans.OnAccount = " + SdlDB.SQLBoolean(false) + ") AS TransPayGuest," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Amount,0)),0) FROM SdTransactions as trans WHERE " + SQLWhere + " AND trans.ProductID IS NOT NULL AND trans.IsAccommodation = " + SdlDB.SQLBoolean(true) + " AND trans.OnAccount = " + SdlDB.SQLBoolean(true) + ") AS TransAccomCompany," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Amount,0)),0) FROM SdTransactions as trans WHERE " + SQLWhere + " AND trans.ProductID IS NOT NULL AND trans.IsAccommodation = " + SdlDB.SQLBoolean(false) + " AND trans.OnAccount = " + SdlDB.SQLBoolean(true) + ") AS TransExtraCompany," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Amount,0)),0) FROM SdTransactions as trans WHERE " + SQLWhere + " AND trans.ExpenseTypeID IS NOT NULL AND trans.OnAccount = " + SdlDB.SQLBoolean(true) + ") AS TransExpenseCompany," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Amount,0)),0) FROM SdTransactions as trans WHERE " + SQLWhere + " AND trans.PaymentTypeID IS NOT NULL AND trans.OnAccount = " + SdlDB.SQLBoolean(true) + ") AS TransPayCompany" +
					"	FROM SdReservations AS res" +
					"	WHERE res.VenueID = @VenueID" +
					"	AND res.ProductID IS NOT NULL" +
					"	AND res.IsActive=" + SdlDB.SQLBoolean(true) +
					"	AND res.ReservationStatusID <> " + (Int32) SdlCommon.ReservationStatus.Cancelled  + "" +
					" AND res.DateDeparture>=@startDate AND res.DateArrival<=@endDate";
				myConnection.Open();

				// ORDER BY is kept in its own string and joined only when the command is created.
				myCommand = new SqlCommand(SQL + SQLOrderBy, myConnection);
				myCommand.Parameters.Add("@VenueID", SqlDbType.Int).Value = pVenueID;
				myCommand.Parameters.Add("@startDate", SqlDbType.DateTime).Value = pStartDate.Date;
				myCommand.Parameters.Add("@endDate", SqlDbType.DateTime).Value = pEndDate.Date.AddDays(1).AddSeconds(-1);
				myAdapter = new SqlDataAdapter(myCommand);
				myAdapter.Fill(MyData);
				myConnection.Close();
				if (MyData != null && MyData.Tables != null && MyData.Tables.Count > 0) {
					foreach (DataTable aDT in MyData.Tables) {
						aDT.Namespace = "ReservationsIncome";
						ReturnValue.Tables.Add(aDT.Copy());
					}
				}
			} catch (Exception oEx) {
				myConnection.Close();
				throw new Exception("Could not load Arrivals and Departures", oEx);
			}
			return ReturnValue;
		}
        #endregion

        #region Invoices()

		/// <summary>
		/// Lists invoices at the venue created within the range, plus invoices cancelled within it
		/// that have a Cancel_Reason. Because both tests sit in one WHERE joined by OR, an invoice
		/// created and cancelled in the range appears once. Per-invoice totals come from the
		/// transactions linked through SxInvoiceTransaction.
		/// </summary>
		public static DataSet Invoices(Int32 pVenueID, DateTime pStartDate, DateTime pEndDate) {
			DataSet ReturnValue = new DataSet();
			DataSet MyData = new DataSet();
			String SQL;

			SqlCommand myCommand;
			SqlDataAdapter myAdapter;
			SqlConnection myConnection = SdlDB.newConnection();
			try {
				// Each total follows the link table, matched on both InvoiceID and the invoice's
				// VenueID. Sales takes linked rows with neither an expense nor a payment type,
				// Levies adds Levy1Total and Levy2Total per row, and Tax sums Tax. The creating
				// and cancelling users' names come from SdUsers. Company becomes an empty string
				// when the invoice has no matching account.
				SQL = "SELECT inv.InvoiceID, inv.DateCreated, " +
					" (SELECT (ISNULL(u.Firstname, '') + ' ' + ISNULL(u.Lastname, '')) FROM SdUsers as u WHERE u.UserID = inv.UserID) as UserName," +
					"(SELECT ISNULL(SUM(ISNULL(trans.Amount,0)),0) FROM SdTransactions as trans WHERE trans.TransactionID in (SELECT sx.TransactionID FROM SxInvoiceTransaction as sx WHERE sx.InvoiceID = inv.InvoiceID and sx.VenueID = inv.VenueID) AND trans.ExpenseTypeID IS NULL AND trans.PaymentTypeID IS NULL) AS Sales," +
					"(SELECT ISNULL(SUM(ISNULL(trans.Amount,0)),0) FROM SdTransactions as trans WHERE trans.TransactionID in (SELECT sx.TransactionID FROM SxInvoiceTransaction as sx WHERE sx.InvoiceID = inv.InvoiceID and sx.VenueID = inv.VenueID) AND trans.ExpenseTypeID IS NOT NULL) AS Expenses," +
					"(SELECT ISNULL(SUM(ISNULL(trans.Amount,0)),0) FROM SdTransactions as trans WHERE trans.TransactionID in (SELECT sx.TransactionID FROM SxInvoiceTransaction as sx WHERE sx.InvoiceID = inv.InvoiceID and sx.VenueID = inv.VenueID) AND trans.PaymentTypeID IS NOT NULL) AS Payments," +
					"(SELECT ISNULL(SUM(ISNULL(trans.Levy1Total,0) + ISNULL(trans.Levy2Total,0)),0) FROM SdTransactions as trans WHERE trans.TransactionID in (SELECT sx.TransactionID FROM SxInvoiceTransaction as sx WHERE sx.InvoiceID = inv.InvoiceID and sx.VenueID = inv.VenueID)) AS Levies," +
					"(SELECT ISNULL(SUM(ISNULL(trans.Tax,0)),0) FROM SdTransactions as trans WHERE trans.TransactionID in (SELECT sx.TransactionID FROM SxInvoiceTransaction as sx WHERE sx.InvoiceID = inv.InvoiceID and sx.VenueID = inv.VenueID)) AS Tax, " +
					" (SELECT (ISNULL(con.FirstName, '') + ' ' + ISNULL(con.LastName, ''))" +
					" FROM SdContacts AS con WHERE con.Row_ContactID = inv.ContactID) AS Guest," +
					"ISNULL((SELECT a.CompanyName FROM SdAccounts as a WHERE a.Row_AccountID = inv.AccountID), '') as Company," +
					"(SELECT (ISNULL(u.Firstname, '') + ' ' + ISNULL(u.Lastname, '')) FROM SdUsers as u WHERE u.UserID = inv.Cancel_UserID) as CancelUser," +
					" inv.Cancel_Date," +
					" inv.Cancel_Reason," +
					" inv.Row_ReservationID" +
					" FROM SdInvoices as inv" +
					" WHERE ((inv.DateCreated>= @startDate AND inv.DateCreated <= @endDate) OR (inv.Cancel_Date>= @startDate AND inv.Cancel_Date <= @endDate AND Cancel_Reason IS NOT NULL)) AND inv.VenueID = @VenueID" +
					" ORDER BY inv.DateCreated, inv.InvoiceID";
				myConnection.Open();
				myCommand = new SqlCommand(SQL, myConnection);
				myCommand.Parameters.Add("@VenueID", SqlDbType.Int).Value = pVenueID;
				myCommand.Parameters.Add("@startDate", SqlDbType.DateTime).Value = pStartDate.Date;
				myCommand.Parameters.Add("@endDate", SqlDbType.DateTime).Value = pEndDate.Date.AddDays(1).AddSeconds(-1);
				myAdapter = new SqlDataAdapter(myCommand);
				myAdapter.Fill(MyData);
				myConnection.Close();
				if (MyData != null && MyData.Tables != null && MyData.Tables.Count > 0) {
					foreach (DataTable aDT in MyData.Tables) {
						aDT.Namespace = "Invoices";
						ReturnValue.Tables.Add(aDT.Copy());
					}
				}
			} catch (Exception oEx) {
				myConnection.Close();
				throw new Exception("Could not load Arrivals and Departures", oEx);
			}
			return ReturnValue;
		}
        #endregion

        #region Reservations()

		/// <summary>
		/// The range version of ArrivalsDepartures, with the same column list. It returns arrivals
		/// inside the range, stays that span the whole range, and departures inside the range.
		/// </summary>
		public static DataSet Reservations(Int32 pVenueID, DateTime pStartDate, DateTime pEndDate) {
			DataSet ReturnValue = new DataSet();
			DataSet MyData = new DataSet();
			String SQL;
			String SQLWhereDate = "";
			String SQLOrderBy = " ORDER BY res.DateArrival, res.ReservationID";
			SqlCommand myCommand;
			SqlDataAdapter myAdapter;
			SqlConnection myConnection = SdlDB.newConnection();
			try {
				SQL = "SELECT" +
					"	(SELECT room.ProductName FROM SdRooms AS room WHERE room.ProductID = res.ProductID AND room.VenueID = @VenueID) AS RoomNum," +
					"	(SELECT room.ProductTypeName FROM SdRooms AS room WHERE room.ProductID = res.ProductID AND room.VenueID = @VenueID) AS RoomName," +
					"	res.Row_ReservationID," +
					"	res.ReservationStatusID," +
					"	res.DateArrival," +
					"	res.DateDeparture," +
					"	(SELECT (ISNULL(con.FirstName, '') + ' ' + ISNULL(con.LastName, ''))" +
					" FROM SdContacts AS con WHERE con.Row_ContactID = res.CRSContactID) AS Guest," +
					"	res.BookedByName," +
					"	res.GroupName," +
					"	res.Adults," +
					"	(res.Child1 + res.Child2 + res.Child3) AS Children," +
					"	(SELECT ISNULL(SUM(ISNULL(trans.Amount,0)),0) FROM SdTransactions as trans WHERE trans.Row_ReservationID = res.Row_ReservationID AND trans.Cancel_TransactionID IS NULL AND trans.IsAccommodation = " + SdlDB.SQLBoolean(true) + " AND trans.ExpenseTypeID IS NULL AND trans.PaymentTypeID IS NULL) AS TransAccom," +
					"	(SELECT ISNULL(SUM(ISNULL(trans.Amount,0)),0) FROM SdTransactions as trans WHERE trans.Row_ReservationID = res.Row_ReservationID AND trans.Cancel_TransactionID IS NULL AND trans.IsAccommodation = " + SdlDB.SQLBoolean(false) + " AND trans.ExpenseTypeID IS NULL AND trans.PaymentTypeID IS NULL) AS TransExtra," +
					"	(SELECT ISNULL(SUM(ISNULL(trans.Amount,0)),0) FROM SdTransactions as trans WHERE trans.Row_ReservationID = res.Row_ReservationID AND trans.Cancel_TransactionID IS NULL AND trans.ExpenseTypeID IS NOT NULL) AS TransExpense," +
					"	(SELECT ISNULL(SUM(ISNULL(trans.Amount,0)),0) FROM SdTransactions as trans WHERE trans.Row_ReservationID = res.Row_ReservationID AND trans.Cancel_TransactionID IS NULL AND trans.PaymentTypeID IS NOT NULL) AS TransPay," +
					"	(SELECT con.UserText1 FROM SdContacts AS con WHERE con.Row_ContactID = res.CRSContactID) AS ContactText1," +
					"	(SELECT con.UserText2 FROM SdContacts AS con WHERE con.Row_ContactID = res.CRSContactID) AS ContactText2," +
					"	res.Remarks" +
					"	FROM SdReservations AS res" +
					"	WHERE res.VenueID = @VenueID" +
					"	AND res.ProductID IS NOT NULL" +
					"	AND res.IsActive=" + SdlDB.SQLBoolean(true) +
					"	AND res.ReservationStatusID <> " + (Int32) SdlCommon.ReservationStatus.Cancelled + "";
				myConnection.Open();

				// Arrival must fall between midnight of the start day and the last second of the
				// end day, both inclusive.
				SQLWhereDate = " AND res.DateArrival>=@StartDate AND res.DateArrival<=@EndDate";
				myCommand = new SqlCommand(SQL + SQLWhereDate + SQLOrderBy, myConnection);
				myCommand.Parameters.Add("@VenueID", SqlDbType.Int).Value = pVenueID;
				myCommand.Parameters.Add("@StartDate", SqlDbType.DateTime).Value = pStartDate.Date;
				myCommand.Parameters.Add("@EndDate", SqlDbType.DateTime).Value = pEndDate.Date.AddDays(1).AddSeconds(-1);
				myAdapter = new SqlDataAdapter(myCommand);
				myAdapter.Fill(MyData);
				if (MyData != null && MyData.Tables != null && MyData.Tables.Count > 0) {
					foreach (DataTable aDT in MyData.Tables) {
						aDT.Namespace = "Arrivals";
						ReturnValue.Tables.Add(aDT.Copy());
					}
				}

				// These stays arrive before the range and leave after it. A stay that arrives
				// before the range and leaves inside it goes only to Departures, and one that
				// arrives inside and leaves after goes only to Arrivals.
				SQLWhereDate = " AND res.DateDeparture>@EndDate AND res.DateArrival<@StartDate";
				myCommand = new SqlCommand(SQL + SQLWhereDate + SQLOrderBy, myConnection);
				myCommand.Parameters.Add("@VenueID", SqlDbType.Int).Value = pVenueID;
				myCommand.Parameters.Add("@StartDate", SqlDbType.DateTime).Value = pStartDate.Date;
				myCommand.Parameters.Add("@EndDate", SqlDbType.DateTime).Value = pEndDate.Date.AddDays(1).AddSeconds(-1);
				myAdapter = new SqlDataAdapter(myCommand);
				MyData = new DataSet();
				myAdapter.Fill(MyData);
				if (MyData != null && MyData.Tables != null && MyData.Tables.Count > 0) {
					foreach (DataTable aDT in MyData.Tables) {
						aDT.Namespace = "StayOvers";
						ReturnValue.Tables.Add(aDT.Copy());
					}
				}

				// A reservation that arrives and departs inside the range matches both this query
				// and the arrivals query, so it appears in both tables.
				SQLWhereDate = " AND res.DateDeparture<=@EndDate AND res.DateDeparture>=@StartDate";
				myCommand = new SqlCommand(SQL + SQLWhereDate + SQLOrderBy, myConnection);
				myCommand.Parameters.Add("@VenueID", SqlDbType.Int).Value = pVenueID;
				myCommand.Parameters.Add("@StartDate", SqlDbType.DateTime).Value = pStartDate.Date;
				myCommand.Parameters.Add("@EndDate", SqlDbType.DateTime).Value = pEndDate.Date.AddDays(1).AddSeconds(-1);
				myAdapter = new SqlDataAdapter(myCommand);
				MyData = new DataSet();
				myAdapter.Fill(MyData);
				if (MyData != null && MyData.Tables != null && MyData.Tables.Count > 0) {
					foreach (DataTable aDT in MyData.Tables) {
						aDT.Namespace = "Departures";
						ReturnValue.Tables.Add(aDT.Copy());
					}
				}
				myConnection.Close();
			} catch (Exception oEx) {
				myConnection.Close();
				throw new Exception("Could not load Arrivals and Departures", oEx);
			}
			return ReturnValue;
		}
        #endregion

        #region ReservationsAnalysis()

		/// <summary>
		/// Uses the same reservation filter and guest/company split as ReservationsIncome and adds
		/// tax and the two levy totals for each category. Expense categories carry tax only, with
		/// no levy columns.
		/// </summary>
		public static DataSet ReservationsAnalysis(Int32 pVenueID, DateTime pStartDate, DateTime pEndDate) {
			DataSet ReturnValue = new DataSet();
			DataSet MyData = new DataSet();
			String SQL;

			SqlCommand myCommand;
			SqlDataAdapter myAdapter;
			SqlConnection myConnection = SdlDB.newConnection();
			try {
				// The leading and trailing spaces stop the fragment from running into WHERE and
				// the following AND when the strings are joined.
				String SQLWhere = " trans.Row_ReservationID = res.Row_ReservationID AND trans.Cancel_TransactionID IS NULL AND trans.DateEffective>=@startDate AND trans.DateEffective<=@endDate ";

				// Each tax or levy column repeats the filters of the amount column for the same
				// category and side. For example, TransAccomGuestTax is the Tax part of the rows
				// summed into TransAccomGuest.
				SQL = "SELECT" +
					"	res.Row_ReservationID," +
					"	res.ReservationStatusID," +
					"	res.DateArrival," +
					"	res.DateDeparture," +
					"	(SELECT (ISNULL(con.FirstName, '') + ' ' + ISNULL(con.LastName, ''))" +
					" FROM SdContacts AS con WHERE con.Row_ContactID = res.CRSContactID) AS Guest," +
					"	res.BookedByName," +
					"	res.GroupName," +
					"	(SELECT room.ProductName FROM SdRooms AS room WHERE room.ProductID = res.ProductID AND room.VenueID = @VenueID) AS RoomNum," +
					"	res.Adults," +
					"	(res.Child1 + res.Child2 + res.Child3) AS Children," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Amount,0)),0) FROM SdTransactions as trans WHERE " + SQLWhere + " AND trans.ProductID IS NOT NULL AND trans.IsAccommodation = " + SdlDB.SQLBoolean(true) + " AND trans.OnAccount = " + SdlDB.SQLBoolean(false) + ") AS TransAccomGuest," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Amount,0)),0) FROM SdTransactions as trans WHERE " + SQLWhere + " AND trans.ProductID IS NOT NULL AND trans.IsAccommodation = " + SdlDB.SQLBoolean(false) + " AND trans.OnAccount = " + SdlDB.SQLBoolean(false) + ") AS TransExtraGuest," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Amount,0)),0) FROM SdTransactions as trans WHERE " + SQLWhere + " AND trans.ExpenseTypeID IS NOT NULL AND trans.OnAccount = " + SdlDB.SQLBoolean(false) + ") AS TransExpenseGuest," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Amount,0)),0) FROM SdTransactions as trans WHERE " + SQLWhere + " AND trans.PaymentTypeID IS NOT NULL AND trans.OnAccount = " + SdlDB.SQLBoolean(false) + ") AS TransPayGuest," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Amount,0)),0) FROM SdTransactions as trans WHERE " + SQLWhere + " AND trans.ProductID IS NOT NULL AND trans.IsAccommodation = " + SdlDB.SQLBoolean(true) + " AND trans.OnAccount = " + SdlDB.SQLBoolean(true) + ") AS TransAccomCompany," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Amount,0)),0) FROM SdTransactions as trans WHERE " + SQLWhere + " AND trans.ProductID IS NOT NULL AND trans.IsAccommodation = " + SdlDB.SQLBoolean(false) + " AND trans.OnAccount = " + SdlDB.SQLBoolean(true) + ") AS TransExtraCompany," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Amount,0)),0) FROM SdTransactions as trans WHERE " + SQLWhere + " AND trans.ExpenseTypeID IS NOT NULL AND trans.OnAccount = " + SdlDB.SQLBoolean(true) + ") AS TransExpenseCompany," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Amount,0)),0) FROM SdTransactions as trans WHERE " + SQLWhere + " AND trans.PaymentTypeID IS NOT NULL AND trans.OnAccount = " + SdlDB.SQLBoolean(true) + ") AS TransPayCompany," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Tax,0)),0) FROM SdTransactions as trans WHERE " + SQLWhere + " AND trans.ProductID IS NOT NULL AND trans.IsAccommodation = " + SdlDB.SQLBoolean(true) + " AND trans.OnAccount = " + SdlDB.SQLBoolean(false) + ") AS TransAccomGuestTax," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Levy1Total,0)),0) FROM SdTransactions as trans WHERE " + SQLWhere + " AND trans.ProductID IS NOT NULL AND trans.IsAccommodation = " + SdlDB.SQLBoolean(true) + " AND trans.OnAccount = " + SdlDB.SQLBoolean(false) + ") AS TransAccomGuestLevy1," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Levy2Total,0)),0) FROM SdTransactions as trans WHERE " + SQLWhere + " AND trans.ProductID IS NOT NULL AND trans.IsAccommodation = " + SdlDB.SQLBoolean(true) + " AND trans.OnAccount = " + SdlDB.SQLBoolean(false) + ") AS TransAccomGuestLevy2," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Tax,0)),0) FROM SdTransactions as trans WHERE " + SQLWhere + " AND trans.ProductID IS NOT NULL AND trans.IsAccommodation = " + SdlDB.SQLBoolean(false) + " AND trans.OnAccount = " + SdlDB.SQLBoolean(false) + ") AS TransExtraGuestTax," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Levy1Total,0)),0) FROM SdTransactions as trans WHERE " + SQLWhere + " AND trans.ProductID IS NOT NULL AND trans.IsAccommodation = " + SdlDB.SQLBoolean(false) + " AND trans.OnAccount = " + SdlDB.SQLBoolean(false) + ") AS TransExtraGuestLevy1," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Levy2Total,0)),0) FROM SdTransactions as trans WHERE " + SQLWhere + " AND trans.ProductID IS NOT NULL AND trans.IsAccommodation = " + SdlDB.SQLBoolean(false) + " AND trans.OnAccount = " + SdlDB.SQLBoolean(false) + ") AS TransExtraGuestLevy2," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Tax,0)),0) FROM SdTransactions as trans WHERE " + SQLWhere + " AND trans.ExpenseTypeID IS NOT NULL AND trans.OnAccount = " + SdlDB.SQLBoolean(false) + ") AS TransExpenseGuestTax," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Tax,0)),0) FROM SdTransactions as trans WHERE " + SQLWhere + " AND trans.ProductID IS NOT NULL AND trans.IsAccommodation = " + SdlDB.SQLBoolean(true) + " AND trans.OnAccount = " + SdlDB.SQLBoolean(true) + ") AS TransAccomCompanyTax," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Levy1Total,0)),0) FROM SdTransactions as trans WHERE " + SQLWhere + " AND trans.ProductID IS NOT NULL AND trans.IsAccommodation = " + SdlDB.SQLBoolean(true) + " AND trans.OnAccount = " + SdlDB.SQLBoolean(true) + ") AS TransAccomCompanyLevy1," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Levy2Total,0)),0) FROM SdTransactions as trans WHERE " + SQLWhere + " AND trans.ProductID IS NOT NULL AND trans.IsAccommodation = " + SdlDB.SQLBoolean(true) + " AND trans.OnAccount = " + SdlDB.SQLBoolean(true) + ") AS TransAccomCompanyLevy2," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Tax,0)),0) FROM SdTransactions as trans WHERE " + SQLWhere + " AND trans.ProductID IS NOT NULL AND trans.IsAccommodation = " + SdlDB.SQLBoolean(false) + " AND trans.OnAccount = " + SdlDB.SQLBoolean(true) + ") AS TransExtraCompanyTax," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Levy1Total,0)),0) FROM SdTransactions as trans WHERE " + SQLWhere + " AND trans.ProductID IS NOT NULL AND trans.IsAccommodation = " + SdlDB.SQLBoolean(false) + " AND trans.OnAccount = " + SdlDB.SQLBoolean(true) + ") AS TransExtraCompanyLevy1," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Levy2Total,0)),0) FROM SdTransactions as trans WHERE " + SQLWhere + " AND trans.ProductID IS NOT NULL AND trans.IsAccommodation = " + SdlDB.SQLBoolean(false) + " AND trans.OnAccount = " + SdlDB.SQLBoolean(true) + ") AS TransExtraCompanyLevy2," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Tax,0)),0) FROM SdTransactions as trans WHERE " + SQLWhere + " AND trans.ExpenseTypeID IS NOT NULL AND trans.OnAccount = " + SdlDB.SQLBoolean(true) + ") AS TransExpenseCompanyTax" +
					"	FROM SdReservations AS res" +
					"	WHERE res.VenueID = @VenueID" +
					"	AND res.ProductID IS NOT NULL" +
					"	AND res.IsActive=" + SdlDB.SQLBoolean(true) +
					"	AND res.ReservationStatusID <> " + (Int32)SdlCommon.ReservationStatus.Cancelled + "" +
					" AND res.DateDeparture>=@StartDate AND res.DateArrival<=@EndDate" +
					" ORDER BY res.DateArrival,res.Row_ReservationID";
				myConnection.Open();

				myCommand = new SqlCommand(SQL, myConnection);
				myCommand.Parameters.Add("@VenueID", SqlDbType.Int).Value = pVenueID;
				myCommand.Parameters.Add("@StartDate", SqlDbType.DateTime).Value = pStartDate.Date;
				myCommand.Parameters.Add("@EndDate", SqlDbType.DateTime).Value = pEndDate.Date.AddDays(1).AddSeconds(-1);
				myAdapter = new SqlDataAdapter(myCommand);
				myAdapter.Fill(MyData);
				myConnection.Close();

				if (MyData != null && MyData.Tables != null && MyData.Tables.Count > 0) {
					foreach (DataTable aDT in MyData.Tables) {
						aDT.Namespace = "ReservationsAnalysis";
						ReturnValue.Tables.Add(aDT.Copy());
					}
				}
			} catch (Exception oEx) {
				myConnection.Close();
				throw new Exception("Could not load Arrivals and Departures", oEx);
			}
			return ReturnValue;
		}
        #endregion
        #region GetReservationReport()

        /// <summary>
        /// Returns raw reservation rows, or null when pStartDate is after pEndDate or when any step
        /// fails, so callers must check for null instead of catching an exception. Only active
        /// reservations that are neither NoShow nor IsTempStorage are read, and any extra condition
        /// in pSQLWhere is spliced in before ORDER BY.
        /// </summary>
        public static DataSet GetReservationReport(DateTime pStartDate, DateTime pEndDate, int pVenueID, string pSQLWhere) {
            string SQL = "";
            SqlCommand myCommand;
            SqlConnection myConnection = SdlDB.newConnection();
            SqlDataAdapter myAdapter;
            DataSet ReturnValue = new DataSet();
            DataSet MyData = new DataSet();

            // A reversed range returns before the connection is opened.
            if (pStartDate > pEndDate)
                return null;

            try {
                // pVenueID is written into the text as an integer literal, which formats as plain
                // digits. The columns without aliases (room number, room type, guest name, extras
                // total) get generated names, so their position is what identifies them. A missing
                // name part becomes a space here. The extras column sums Price × Quantity and is
                // NULL when the reservation has no extras.
                SQL = "SELECT ReservationID," +
                        "Row_ReservationID," +
                        "(SELECT TOP 1 ProductName FROM SdRooms WHERE ProductID=SdReservations.ProductID AND VenueID=" + pVenueID + ")," +
                        "(SELECT TOP 1 ProductTypeName FROM SdRooms WHERE ProductID=SdReservations.ProductID AND VenueID=" + pVenueID + ")," +
                        "(SELECT ISNULL(SdContacts.FirstName, ' ') + ' ' + ISNULL(SdContacts.LastName, ' ') FROM SdContacts WHERE SdContacts.Row_ContactID = SdReservations.CRSContactID)," +
                        "BookedByName," +
                        "PayByName," +
                        "DateArrival," +
                        "DateDeparture," +
                        "ReservationStatusID," +
                        "Adults," +
                        "Child1," +
                        "Child2," +
                        "Child3," +
                        "PricePerDaySingle," +
                        "PricePerDaySharing," +
                        "PricePerDayExtraAdult," +
                        "PricePerDayUnit," +
                        "PricePerDayChild1," +
                        "PricePerDayChild2," +
                        "PricePerDayChild3," +
                        "(SELECT SUM((Price * Quantity)) FROM SdExtraProducts WHERE Row_ReservationID=SdReservations.Row_ReservationID)," +
                        "Payment1Amount," +
                        "Payment2Amount," +
                        "AccommodationTotal " +
                        "FROM SdReservations " +
                        "WHERE DateDeparture>@StartDate AND DateArrival<=@EndDate AND IsActive=" + SdlDB.SQLBoolean(true) + " AND NoShow=" + SdlDB.SQLBoolean(false) + " AND IsTempStorage=" + SdlDB.SQLBoolean(false) + " AND VenueID=" + pVenueID;
                // pSQLWhere is appended as given, so it must start with its own connector such as
                // AND. A blank or whitespace-only string adds nothing, and a null string throws
                // inside the try, which makes the method return null.
                if (pSQLWhere.Trim().Length > 0)
                    SQL += pSQLWhere;
                SQL += " ORDER BY ReservationID";

                myConnection.Open();
                myCommand = new SqlCommand(SQL, myConnection);
                myCommand.Parameters.Add("@StartDate", SqlDbType.DateTime).Value = pStartDate.Date;
                // The end bound is midnight of pEndDate compared with <=, so arrivals at that
                // midnight count; departure must be strictly after midnight of the start day.
                myCommand.Parameters.Add("@EndDate", SqlDbType.DateTime).Value = pEndDate.Date;
                myAdapter = new SqlDataAdapter(myCommand);
                myAdapter.Fill(MyData);
                myConnection.Close();
                if (MyData != null && MyData.Tables != null && MyData.Tables.Count > 0) {
                    foreach (DataTable aDT in MyData.Tables) {
                        aDT.Namespace = "CRSReservations";
                        ReturnValue.Tables.Add(aDT.Copy());
                    }
                }
            } catch (Exception) {
                myConnection.Close();
                return null;
            }

            return ReturnValue;

        }

        /// <summary>
        /// Returns the total amount paid for the accommodation
        /// </summary>
        private static decimal getReportAccomAmount(SdlReservation.reportInfo pInfo, DateTime pStartDate, DateTime pEndDate) {
            decimal ReturnValue = 0;
            int nights = 0;

            if (pInfo.ArrivalDate <= pStartDate && pInfo.DepartureDate > pStartDate) {
                nights = (pInfo.DepartureDate.Date - pStartDate.Date).Days;
            } else if (pInfo.ArrivalDate >= pStartDate && pInfo.DepartureDate <= pEndDate) {
                nights = (pInfo.DepartureDate.Date - pInfo.ArrivalDate.Date).Days;
            } else if (pInfo.ArrivalDate <= pEndDate && pInfo.DepartureDate > pEndDate) {
                nights = (pEndDate.Date - pInfo.ArrivalDate.Date).Days + 1; //adding 1 because the end date is not read
            } else if (pInfo.ArrivalDate < pStartDate && pInfo.DepartureDate > pEndDate) {
                nights = (pEndDate.Date - pStartDate.Date).Days + 1;
            }

            if (pInfo.UnitRate > 0) {
                ReturnValue = pInfo.UnitRate * nights;
            } else {
                if (pInfo.SingleRate > 0) {
                    ReturnValue = pInfo.SingleRate * pInfo.Adults * nights;
                } else if (pInfo.SharingRate > 0) {
                    ReturnValue = pInfo.SharingRate * pInfo.Adults * nights;
                } else if (pInfo.ExtraRate > 0) {
                    ReturnValue = pInfo.ExtraRate * pInfo.Adults * nights;
                }
                ReturnValue += pInfo.Child1Rate * pInfo.Child1 * nights;
                ReturnValue += pInfo.Child2Rate * pInfo.Child2 * nights;
                ReturnValue += pInfo.Child3Rate * pInfo.Child3 * nights;
            }

            return ReturnValue;
        }

        /// <summary>
        /// Calculates and returns the amount of tax payable on the accommodation
        /// </summary>
        /// <param name="pAccomTotal">Accommodation total including VAT</param>
        private static decimal getReportVATAmount(decimal pAccomTotal) {
            return pAccomTotal * 14 / 114; //the full amount is already including VAT because the rates are receiving the vat
        }
        #endregion

        /// <summary>
        /// Lists active reservations at the venue with the given status, carrying all-time
        /// transaction totals split into guest and company columns by OnAccount. The status filter
        /// is joined by AND with the not-Cancelled clause, so passing the Cancelled status returns
        /// no rows.
        /// </summary>
        public static DataSet ReservationsByStatus(Int32 pVenueID, Int32 pStatusID) {
			DataSet ReturnValue = new DataSet();
			DataSet MyData = new DataSet();
			String SQL;

			SqlCommand myCommand;
			SqlDataAdapter myAdapter;
			SqlConnection myConnection = SdlDB.newConnection();
			try {
				// There is no date condition, so each total covers every uncancelled transaction
				// of the reservation.
				String SQLWhere = " trans.Row_ReservationID = res.Row_ReservationID AND trans.Cancel_TransactionID IS NULL ";

				SQL = "SELECT" +
					"	res.Row_ReservationID," +
					"	res.DateArrival," +
					"	res.DateDeparture," +
					"	(SELECT room.ProductName FROM SdRooms AS room WHERE room.ProductID = res.ProductID AND room.VenueID = @VenueID) AS RoomNum," +
					" (SELECT room.ProductTypeName FROM SdRooms AS room WHERE room.ProductID = res.ProductID AND room.VenueID = @VenueID) AS RoomName," +
					" (SELECT (ISNULL(con.FirstName, '') + ' ' + ISNULL(con.LastName, ''))" +
					" FROM SdContacts AS con WHERE con.Row_ContactID = res.CRSContactID) AS Guest," +
				    "	res.GroupName," +
					"	res.BookedByName," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Amount,0)),0) FROM SdTransactions as trans WHERE " + SQLWhere + " AND trans.ProductID IS NOT NULL AND trans.IsAccommodation = " + SdlDB.SQLBoolean(true) + " AND trans.OnAccount = " + SdlDB.SQLBoolean(false) + ") AS TransAccomGuest," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Amount,0)),0) FROM SdTransactions as trans WHERE " + SQLWhere + " AND trans.ProductID IS NOT NULL AND trans.IsAccommodation = " + SdlDB.SQLBoolean(false) + " AND trans.OnAccount = " + SdlDB.SQLBoolean(false) + ") AS TransExtraGuest," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Amount,0)),0) FROM SdTransactions as trans WHERE " + SQLWhere + " AND trans.ExpenseTypeID IS NOT NULL AND trans.OnAccount = " + SdlDB.SQLBoolean(false) + ") AS TransExpenseGuest," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Amount,0)),0) FROM SdTransactions as trans WHERE " + SQLWhere + " AND trans.PaymentTypeID IS NOT NULL AND trans.OnAccount = " + SdlDB.SQLBoolean(false) + ") AS TransPayGuest," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Amount,0)),0) FROM SdTransactions as trans WHERE " + SQLWhere + " AND trans.ProductID IS NOT NULL AND trans.IsAccommodation = " + SdlDB.SQLBoolean(true) + " AND trans.OnAccount = " + SdlDB.SQLBoolean(true) + ") AS TransAccomCompany," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Amount,0)),0) FROM SdTransactions as trans WHERE " + SQLWhere + " AND trans.ProductID IS NOT NULL AND trans.IsAccommodation = " + SdlDB.SQLBoolean(false) + " AND trans.OnAccount = " + SdlDB.SQLBoolean(true) + ") AS TransExtraCompany," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Amount,0)),0) FROM SdTransactions as trans WHERE " + SQLWhere + " AND trans.ExpenseTypeID IS NOT NULL AND trans.OnAccount = " + SdlDB.SQLBoolean(true) + ") AS TransExpenseCompany," +
					" (SELECT ISNULL(SUM(ISNULL(trans.Amount,0)),0) FROM SdTransactions as trans WHERE " + SQLWhere + " AND trans.PaymentTypeID IS NOT NULL AND trans.OnAccount = " + SdlDB.SQLBoolean(true) + ") AS TransPayCompany" +
					"	FROM SdReservations AS res" +
					"	WHERE res.VenueID = @VenueID AND res.ReservationStatusID = @StatusID" +
					"	AND res.ProductID IS NOT NULL" +
					"	AND res.IsActive=" + SdlDB.SQLBoolean(true) +
					"	AND res.ReservationStatusID <> " + (Int32)SdlCommon.ReservationStatus.Cancelled + "" +
					" ORDER BY res.Row_ReservationID,res.DateArrival";
				myConnection.Open();

				myCommand = new SqlCommand(SQL, myConnection);
				myCommand.Parameters.Add("@VenueID", SqlDbType.Int).Value = pVenueID;
				// The status arrives as a typed parameter, while the excluded Cancelled value is
				// spliced in as a literal; both conditions apply together.
				myCommand.Parameters.Add("@StatusID", SqlDbType.Int).Value = pStatusID;
				myAdapter = new SqlDataAdapter(myCommand);
				myAdapter.Fill(MyData);
				myConnection.Close();
				if (MyData != null && MyData.Tables != null && MyData.Tables.Count > 0) {
					foreach (DataTable aDT in MyData.Tables) {
						aDT.Namespace = "ReservationByStatus";
						ReturnValue.Tables.Add(aDT.Copy());
					}
				}
			} catch (Exception oEx) {
				myConnection.Close();
				throw new Exception("Could not load Reservations", oEx);
			}
			return ReturnValue;
		}

        #region DepositsDue()

		/// <summary>
		/// Hands the whole report to the DepositReport stored procedure, passing the four arguments
		/// as typed parameters. Every result set it returns is copied back with the namespace
		/// DepositsDue.
		/// </summary>
		public static DataSet DepositsDue(Int32 pVenueID, Int32 pChannelID, float pVenueDepositPerc, Boolean pIsLiteChannel) {
			DataSet ReturnValue = new DataSet();
			DataSet MyData = new DataSet();
			String SQL;

			SqlCommand myCommand;
			SqlDataAdapter myAdapter;
			SqlConnection myConnection = SdlDB.newConnection();
			try {
				// Because CommandType is set to StoredProcedure below, this text is read as the
				// procedure name rather than as SQL.
				SQL = "DepositReport";
				myConnection.Open();
				myCommand = new SqlCommand(SQL, myConnection);
				myCommand.Parameters.Add("@VenueID", SqlDbType.Int).Value = pVenueID;
				myCommand.Parameters.Add("@ChannelID", SqlDbType.Int).Value = pChannelID;
				// SqlDbType.Float is SQL Server's 8-byte float, and widening the single-precision
				// argument to it loses nothing.
				myCommand.Parameters.Add("@VenueDepositPerc", SqlDbType.Float).Value = pVenueDepositPerc;
				myCommand.Parameters.Add("@IsLiteChannel", SqlDbType.Bit).Value = pIsLiteChannel;
				// Only the value at execution time matters, so setting it after the parameters are
				// added works the same as setting it first.
				myCommand.CommandType = CommandType.StoredProcedure;
				myAdapter = new SqlDataAdapter(myCommand);
				myAdapter.Fill(MyData);
				myConnection.Close();
				// A procedure that returns several result sets fills tables named Table, Table1
				// and so on. They can share one namespace because their names already differ.
				if (MyData != null && MyData.Tables != null && MyData.Tables.Count > 0) {
					foreach (DataTable aDT in MyData.Tables) {
						aDT.Namespace = "DepositsDue";
						ReturnValue.Tables.Add(aDT.Copy());
					}
				}
			} catch (Exception oEx) {
				myConnection.Close();
				throw new Exception("Could not load Reservations", oEx);
			}
			return ReturnValue;
		}
        #endregion

    }
}
