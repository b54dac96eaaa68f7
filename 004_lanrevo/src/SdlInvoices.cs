/*
 * Reads and voids the invoices tied to one reservation in the SdInvoices table on SQL Server.
 * LoadAllOnReser runs one parameterized SELECT, maps each row to an SdlInvoice and fetches that
 * invoice's transactions as it goes. VoidAllInvoicesOnReser marks the reservation's invoices that
 * are not yet cancelled in a single UPDATE. Both methods get a fresh connection from SdlDB, close
 * it on success and on error, and wrap any failure in a new Exception that keeps the original as
 * the inner exception.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace LANREVO
{
#region Class SdlInvoices
    /// <summary>
    /// Holds only static methods and no fields, so instances carry no state of their own.
    /// </summary>
    [Serializable]
    public class SdlInvoices
    {
        #region LoadAllOnReser
        /// <summary>
        /// Load all details belonging to a reservation's invoices from table SdInvoices
        /// </summary>
        public static SdlInvoice[] LoadAllOnReser(int pRow_ReservationID)
        {
            List<SdlInvoice> lInvoiceDT = new List<SdlInvoice>();
            SdlInvoice lInvoice = null;

            SqlCommand lSqlCommand;
            SqlDataReader lSqlDataReader;
            SqlConnection lSqlConnection = SdlDB.newConnection();
           
            try
            {
                // Pull out the SdInvoices records that belong to this reservation
                // Note that we also need to create our special InvoiceTo field.....
                string lSql = "SELECT I.InvoiceID,I.UserID,I.Cancel_UserID,I.Row_ReservationID,I.ContactID,I.AccountID,I.VenueID,I.ChannelID" +
                    ",I.DateCreated,I.Cancel_Date,I.Cancel_Reason,I.Amount,I.Tax" +
                    ",(CASE WHEN (I.ContactID IS NOT NULL) " +
                    "      THEN (SELECT (c.FirstName + ' ' + c.LastName) FROM SdContacts AS c WHERE c.Row_ContactID = I.ContactID) " +
                    "      ELSE (SELECT a.CompanyName FROM SdAccounts AS a WHERE a.Row_AccountID = I.AccountID) end) as InvTo " +
                    "FROM SdInvoices AS I WHERE I.Row_ReservationID=@Row_ReservationID";
                // Column 13, InvTo, is the contact's first and last name joined by a space when
                // ContactID is set, otherwise the account's company name; the reader indices below
                // depend on this column order.
                lSqlConnection.Open();
                lSqlCommand = new SqlCommand(lSql, lSqlConnection);
                lSqlCommand.Parameters.Add("@Row_ReservationID", System.Data.SqlDbType.Int).Value = pRow_ReservationID;
                lSqlDataReader = lSqlCommand.ExecuteReader();

                while (lSqlDataReader.Read())
                {
                    // GetTransactions is called for each row while this reader is still open, so
                    // five invoices mean five further transaction lookups.
                    lInvoice = new SdlInvoice();
                    lInvoice.InvoiceID = SdlDB.SQLGetId(lSqlDataReader, 0);
                    lInvoice.UserID = SdlDB.SQLGetId(lSqlDataReader, 1);
                    lInvoice.Cancel_UserID = SdlDB.SQLGetId(lSqlDataReader, 2);
                    lInvoice.Row_ReservationID = SdlDB.SQLGetId(lSqlDataReader, 3);
                    lInvoice.ContactID = SdlDB.SQLGetId(lSqlDataReader, 4);
                    lInvoice.AccountID = SdlDB.SQLGetId(lSqlDataReader, 5);
                    lInvoice.VenueID = SdlDB.SQLGetId(lSqlDataReader, 6);
                    lInvoice.ChannelID = SdlDB.SQLGetId(lSqlDataReader, 7);
                    // A null creation or cancel date becomes the current time, so an invoice that
                    // was never cancelled still comes back with a Cancel_Date; only Cancel_UserID
                    // separates open from cancelled rows, which is the test the void query uses.
                    lInvoice.DateCreated = (lSqlDataReader.IsDBNull(8)) ? DateTime.Now : lSqlDataReader.GetDateTime(8);
                    lInvoice.Cancel_Date = (lSqlDataReader.IsDBNull(9)) ? DateTime.Now : lSqlDataReader.GetDateTime(9);
                    lInvoice.Cancel_Reason = SdlDB.SQLGetString(lSqlDataReader, 10);
                    lInvoice.Amount = SdlDB.SQLGetDecimal(lSqlDataReader, 11);
                    lInvoice.Tax = SdlDB.SQLGetDecimal(lSqlDataReader, 12);
                    lInvoice.InvoiceTo = SdlDB.SQLGetString(lSqlDataReader, 13);
                    // Get invoice transactions
                    lInvoice.Transactions = SdlInvoice.GetTransactions(lInvoice.InvoiceID, lInvoice.VenueID);

                    // Add...
                    lInvoiceDT.Add(lInvoice);
                }
                lSqlDataReader.Close();
                lSqlConnection.Close();
            }
            catch (Exception ex)
            {
                // Closes the connection before rethrowing; the message carries the reservation id
                // to identify the failed load.
                lSqlConnection.Close();
                throw new Exception("SdlInvoice : Error in Invoice table, could not load Invoices for Reservation (" + pRow_ReservationID.ToString() + ")'s details...", ex);
            }

            // Gives an empty array, not null, when the reservation has no invoices.
            return lInvoiceDT.ToArray();
        }
        #endregion

        #region VoidAllInvoicesOnReser
        /// <summary>
        /// Returns true when at least one invoice row changed; false means none matched, for
        /// example all were already cancelled or the reservation has no invoices.
        /// </summary>
        public static bool VoidAllInvoicesOnReser(int pRow_ReservationID, string pReason, int pUserID)
        {
            string lSql;
            SqlConnection lSqlConnection = SdlDB.newConnection();
            SqlCommand lSqlCommand;

            bool lResult = false;
            try
            {
                
                // The Cancel_UserID null filter leaves earlier cancellations untouched, so a
                // second call keeps the first date, reason and user and returns false.
                lSql = "UPDATE SdInvoices SET Cancel_Date=@Cancel_Date,Cancel_Reason=@Cancel_Reason,Cancel_UserID=@Cancel_UserID " +
                    "WHERE Row_ReservationID=@Row_ReservationID and Cancel_UserID is null";
                lSqlConnection.Open();
                lSqlCommand = new SqlCommand(lSql, lSqlConnection);
                // Every row in this call gets the same timestamp, taken from this process's clock
                // rather than the database's.
                lSqlCommand.Parameters.Add("@Cancel_Date", System.Data.SqlDbType.DateTime).Value = System.DateTime.Now;
                lSqlCommand.Parameters.Add("@Cancel_Reason", System.Data.SqlDbType.VarChar).Value = SdlDB.setStringPar(pReason, true);
                lSqlCommand.Parameters.Add("@Cancel_UserID", System.Data.SqlDbType.Int).Value = SdlDB.SQLSetIdParm(pUserID);
                lSqlCommand.Parameters.Add("@Row_ReservationID", System.Data.SqlDbType.Int).Value = SdlDB.SQLSetIdParm(pRow_ReservationID);
                // ExecuteNonQuery gives the affected row count, so three open invoices yield 3 and
                // the result is true.
                lResult = (lSqlCommand.ExecuteNonQuery() > 0);
                lSqlConnection.Close();
            }
            catch (Exception ex)
            {
                lSqlConnection.Close();
                throw new Exception("Could not cancel Invoice", ex);
            }

            return lResult;
        }
        #endregion
    }
#endregion
}
