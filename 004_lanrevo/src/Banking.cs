/*
 * Searches SdBankTransactions and returns every matching row as a BankTransaction. The query
 * always begins with a ClientID condition, so each optional criterion can be joined with AND. A
 * criterion is added only when its argument is non-zero or non-empty, and the caller's filter text
 * goes on the end unchanged. @Date1 and @Date2 are always bound, but they are used only if that
 * filter text refers to them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using LANREVO;

namespace LANREVO
{

    /// <summary>
    /// Holds only static query helpers; it has no instance state.
    /// </summary>
    public class Banking
    {

        /// <summary>
        /// Returns an empty list when nothing matches. ClientID of zero or below means every client
        /// with a non-NULL ClientID. Amount 0 turns the amount criterion off, so it cannot be used
        /// to find zero-amount rows.
        /// </summary>
        public static List<BankTransaction> Search(int ClientID, decimal Amount, string Reference, string HolderCell, 
                                                    string HolderEmail, string CardNumber, string filter, DateTime pDate1, DateTime pDate2)
        {
            BankTransaction tran;
            List<BankTransaction> Trans = new List<BankTransaction>();
            string mysql;
            SqlCommand sqlC;
            SqlDataReader rxReader;
            SqlConnection m_Connection = SdlDB.newConnection();

            try
            {
                mysql = "SELECT TransactionID,ClientID,DateCreated,Amount,Reference,HolderCell,HolderEmail,CardNumber FROM SdBankTransactions";

                // A WHERE clause is always present here, which is what lets every later fragment
                // start with " AND".
                if (ClientID > 0)
                    mysql += " WHERE ClientID = " + ClientID;
                else
                    mysql += " WHERE ClientID IS NOT NULL";

                // The @Amount placeholder added here is bound below under the same Amount != 0
                // test; the two tests must stay in step, or the command has an unbound or unused
                // parameter.
                if (Amount != 0)
                    mysql += " AND Amount=@Amount";
                if (!String.IsNullOrEmpty(Reference))
                    mysql += " AND Reference=" + SdlDB.setString(Reference, false);
                if (!String.IsNullOrEmpty(HolderCell))
                    mysql += " AND HolderCell=" + SdlDB.setString(HolderCell, false);
                if (!String.IsNullOrEmpty(HolderEmail))
                    mysql += " AND HolderEmail=" + SdlDB.setString(HolderEmail, false);
                if (!String.IsNullOrEmpty(CardNumber))
                {
                    // Matches a stored card number that begins or ends with the given text. For
                    // example, "1234" matches both "1234…" and "…1234". @CardNumber is used twice
                    // but bound once.
                    mysql += " AND (CardNumber LIKE @CardNumber + '%'";
                    mysql += " OR CardNumber LIKE '%' + @CardNumber)";
                }
                // Appended without a separator, so the caller must supply a leading space and its
                // own AND or ORDER BY, for example " AND DateCreated>=@Date1 AND
                // DateCreated<@Date2".
                mysql += filter;

                sqlC = new SqlCommand(mysql, m_Connection);
                sqlC.Parameters.Add("@Date1", SqlDbType.DateTime).Value = pDate1;
                sqlC.Parameters.Add("@Date2", SqlDbType.DateTime).Value = pDate2;
                if (Amount != 0)
                    sqlC.Parameters.Add("@Amount", SqlDbType.Money).Value = Amount;
                if (!String.IsNullOrEmpty(CardNumber))
                    sqlC.Parameters.Add("@CardNumber", SqlDbType.VarChar).Value = CardNumber;
                m_Connection.Open();
                rxReader = sqlC.ExecuteReader();

                while (rxReader.Read())
                {
                    tran = new BankTransaction();
                    tran.TransactionID = SdlDB.SQLGetId(rxReader, 0);
                    tran.ClientID = SdlDB.SQLGetId(rxReader, 1);
                    // DateCreated is read without a NULL check, so a NULL there throws out of
                    // Search.
                    tran.DateCreated = rxReader.GetDateTime(2);
                    tran.Amount = SdlDB.SQLGetDecimal(rxReader, 3);
                    tran.Reference = rxReader.IsDBNull(4) ? "" : rxReader.GetString(4);
                    tran.HolderCell = rxReader.IsDBNull(5) ? "" : rxReader.GetString(5);
                    tran.HolderEmail = rxReader.IsDBNull(6) ? "" : rxReader.GetString(6);
                    tran.CardNumber = rxReader.IsDBNull(7) ? "" : rxReader.GetString(7);
                    Trans.Add(tran);
                }
                rxReader.Close();
                m_Connection.Close();
            }
            catch
            {
                m_Connection.Close();
                // A bare throw rethrows the original exception with its stack trace, unwrapped,
                // unlike the wrapped exceptions in the other classes.
                throw;
            }

            return Trans;
        }
    }
}
