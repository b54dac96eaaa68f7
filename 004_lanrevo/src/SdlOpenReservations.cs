/*
 * Uses the SsOpenReservations table to record which user has a reservation open. reservationExist
 * looks for a row held by another user for the same reservation, or the same group for group
 * reservations. If it finds none, it inserts a row for the current user. The remove methods delete
 * rows for one reservation and user, for one user, or for everyone. Each method opens its own
 * connection and rethrows failures wrapped.
 */
using System;
using System.Windows.Forms;
using System.Data.SqlClient;
namespace LANREVO {
	[Serializable()]
	public class SdlOpenReservations {
		/// <summary>
		/// Returns true only when another user holds the reservation. In that case msg holds a
		/// prompt naming that user and blockingUserID their ID. A null or unsaved reservation
		/// returns false with msg empty and blockingUserID -1.
		/// </summary>
		public static bool reservationExist(SdlReservation pRes, int pCurrentUserID, out string msg, out int blockingUserID) {
			msg = "";
			blockingUserID = -1;
			if (pRes == null) return false;
			if (pRes.Row_ReservationID <= 0) return false;
			int resID = pRes.Row_ReservationID;
			int gResID = pRes.CRS_GroupID;
			int isUserID = -1;
			string userName = "";
			isUserID = getUserID(resID, gResID, pCurrentUserID, ref userName);
			if (isUserID > 0) {
				msg = "This" + (gResID > 0?" group ":" ") + "reservation is currently active and held by " + userName + "\n\nDo you wish to reset the status on this reservation to active ?";
				blockingUserID = isUserID;
			} else {
				// Reached only when no other holder was found, so the result is false whether or
				// not the insert succeeded.
				if (addReservation(pRes, pCurrentUserID)) return false;
			}
			return (isUserID > 0);
		}
		
		/// <summary>
		/// Rows of the current user are excluded. If several rows match, the last one read wins.
		/// Returns -1 when none match. The name joins first and last name with a space and is then
		/// trimmed, so a missing last name leaves no trailing space.
		/// </summary>
		private static int getUserID(int resID, int groupResID, int pCurrentUserID, ref string pUserName){
			int retID = -1;
			pUserName = "";
			string SQLstr;
			SqlCommand cmd;
			SqlDataReader dtr;
			SqlConnection Dcon = SdlDB.newConnection();
			try {
				SQLstr = "SELECT S.UserID, (SELECT ISNULL(U.Firstname, '') + ' ' + ISNULL(U.Lastname, '') FROM SdUsers AS U WHERE U.UserID = S.UserID) " +
					"FROM SsOpenReservations AS S";
				// A positive group ID matches any reservation in that group held by another user,
				// not just this row.
				if (groupResID > 0) SQLstr += " WHERE UserID!=" + pCurrentUserID + " AND CRS_GroupReservationID=" + groupResID;
				else SQLstr += " WHERE UserID!=" + pCurrentUserID + " AND Row_ReservationID=" + resID;
				Dcon.Open();
				cmd = new SqlCommand(SQLstr,Dcon);
				dtr = cmd.ExecuteReader();
				while (dtr.Read()) {
					retID = SdlDB.SQLGetId(dtr,0);
					pUserName = SdlDB.SQLGetString(dtr,1).Trim();
				}
				dtr.Close();
				Dcon.Close();
			} catch (Exception ex) {
				Dcon.Close();
				throw new Exception("Could not load user details", ex);
			}
			return (retID);
		}
		
		public static bool addReservation(SdlReservation pRes, int pCurrentUserID) {
			bool retBool = false;
			string SQLstr;
			SqlCommand cmd;
			SqlConnection Dcon = SdlDB.newConnection();
			if (pRes == null) return false;
			try {
				SQLstr = "INSERT INTO SsOpenReservations (Row_ReservationID,CRS_GroupReservationID,UserID) VALUES (" + SdlDB.SQLSetIdStr(pRes.Row_ReservationID) + "," +
					SdlDB.SQLSetIdStr(pRes.CRS_GroupID) + "," + SdlDB.SQLSetIdStr(pCurrentUserID) + ")";
				Dcon.Open();
				cmd = new SqlCommand(SQLstr,Dcon);
				// True only when exactly one row was inserted.
				retBool = (cmd.ExecuteNonQuery() == 1);
				Dcon.Close();
			} catch (Exception ex) {
				Dcon.Close();
				throw new Exception("Could not add user reservations", ex);
			}
			return (retBool);
		}
		/// <summary>
		/// Deletes only this user's row for this reservation. A non-positive ID returns false
		/// without a query, and false is also returned when nothing was deleted.
		/// </summary>
		public static bool removeReservation(int pResID, int pCurrentUserID) {
			bool retBool = false;
			string SQLstr;
			SqlCommand cmd;
			SqlConnection Dcon = SdlDB.newConnection();
			if (pResID <= 0) return false;
			try {
				Dcon.Open();
				SQLstr = "DELETE FROM SsOpenReservations WHERE Row_ReservationID=" + pResID + " AND UserID=" + pCurrentUserID;
				cmd = new SqlCommand(SQLstr,Dcon);
				retBool = (cmd.ExecuteNonQuery() > 0);
				Dcon.Close();
			} catch (Exception ex) {
				Dcon.Close();
				throw new Exception("Could not remove reservation", ex);
			}
			return (retBool);
		}
		/// <summary>
		/// Returns false if the user held no open reservations.
		/// </summary>
		public static bool removeUserReservations(int pCurrentUserID) {
			string SQLstr;
			SqlCommand cmd;
			SqlConnection Dcon = SdlDB.newConnection();
			bool retBool = false;
			try {
				Dcon.Open();
				SQLstr = "DELETE FROM SsOpenReservations WHERE UserID=" + pCurrentUserID;
				cmd = new SqlCommand(SQLstr,Dcon);
				retBool = (cmd.ExecuteNonQuery() > 0);
				Dcon.Close();
			} catch (Exception ex) {
				Dcon.Close();
				throw new Exception("Could not remove user reservations", ex);
			}
			return (retBool);
		}
		/// <summary>
		/// No filter, so every user's open reservations are cleared.
		/// </summary>
		public static void removeAllReservations() {
			string SQLstr;
			SqlCommand cmd;
			SqlConnection Dcon = SdlDB.newConnection();
			try {
				Dcon.Open();
				SQLstr = "DELETE FROM SsOpenReservations";
				cmd = new SqlCommand(SQLstr,Dcon);
				cmd.ExecuteNonQuery();
				Dcon.Close();
			} catch (Exception ex) {
				Dcon.Close();
				throw new Exception("Could not remove reservations", ex);
			}
		}
	}
}
