/*
 * Represents one SdBankTransactions row. It can read a row back, insert a new row once, and send
 * the holder a receipt. Load reads by TransactionID through a new connection from
 * SdlDB.newConnection. Save takes a new ID from SdlDB.getNextValue, inserts with parameters, then
 * builds a receipt using the client name from BankClient.GetName and passes it to sendEmail and
 * sendSMS. A positive TransactionID marks an instance as already stored, and Save refuses to
 * insert it again. sendEmail and sendSMS swallow their own exceptions.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Net.Mail;
using LANREVO.SMSService;

namespace LANREVO
{
    /// <summary>
    /// Save is the only member that writes; Load and Banking.Search only create instances from
    /// existing rows.
    /// </summary>
    public class BankTransaction
    {
        private int m_TransactionID;
        private int m_ClientID;
        private DateTime m_DateCreated;
        private decimal m_Amount;
        private string m_Reference;
        private string m_HolderCell;
        private string m_HolderEmail;
        private string m_CardNumber;
        #region AUTOGEN
        public int TransactionID {
            get { return m_TransactionID; }
            set { m_TransactionID = value; }
        }
        public int ClientID {
            get { return m_ClientID; }
            set { m_ClientID = value; }
        }
        public DateTime DateCreated {
            get { return m_DateCreated; }
            set { m_DateCreated = value; }
        }
        public decimal Amount {
            get { return m_Amount; }
            set { m_Amount = value; }
        }
        public string Reference {
            get { return m_Reference; }
            set { m_Reference = value; }
        }
        public string HolderCell {
            get { return m_HolderCell; }
            set { m_HolderCell = value; }
        }
        public string HolderEmail {
            get { return m_HolderEmail; }
            set { m_HolderEmail = value; }
        }
        public string CardNumber {
            get { return m_CardNumber; }
            set { m_CardNumber = value; }
        }
        #endregion

        /// <summary>
        /// TransactionID is set only when a row is read. An ID of zero or below, or no row, returns
        /// an instance with TransactionID 0, so callers can test TransactionID &gt; 0 to learn
        /// whether a row was found.
        /// </summary>
        public static BankTransaction Load(int pTranID)
        {
            BankTransaction m_Tran = new BankTransaction();

            if (pTranID <= 0)
                return m_Tran;

            string mysql;
            SqlCommand sqlC;
            SqlDataReader rxReader;
            SqlConnection m_Connection = SdlDB.newConnection();

            try
            {
                mysql = "SELECT ClientID,DateCreated,Amount,Reference,HolderCell,HolderEmail,CardNumber FROM SdBankTransactions WHERE TransactionID = " + pTranID;

                sqlC = new SqlCommand(mysql, m_Connection);
                m_Connection.Open();
                rxReader = sqlC.ExecuteReader();

                if (rxReader.Read())
                {
                    m_Tran.ClientID = SdlDB.SQLGetId(rxReader, 0);
                    // DateCreated and Amount have no NULL check. GetDateTime and GetDecimal throw
                    // on NULL, and the error surfaces as "Could not load transaction".
                    m_Tran.DateCreated = rxReader.GetDateTime(1);
                    m_Tran.Amount = rxReader.GetDecimal(2);
                    m_Tran.Reference = rxReader.IsDBNull(3) ? "" : rxReader.GetString(3);
                    m_Tran.HolderCell = rxReader.IsDBNull(4) ? "" : rxReader.GetString(4);
                    m_Tran.HolderEmail = rxReader.IsDBNull(5) ? "" : rxReader.GetString(5);
                    m_Tran.CardNumber = rxReader.IsDBNull(6) ? "" : rxReader.GetString(6);
                    // Assigned from the argument rather than read from the row; it comes last,
                    // after every column read has succeeded.
                    m_Tran.TransactionID = pTranID;
                }
                rxReader.Close();
                m_Connection.Close();
            }
            catch (Exception ex)
            {
                m_Connection.Close();
                throw new Exception("Could not load transaction", ex);
            }

            return m_Tran;
        }

        /// <summary>
        /// Returns false without touching the database when TransactionID is already positive, so a
        /// loaded or saved instance is never inserted twice. Returns true when the INSERT affected
        /// a row, and throws a wrapped exception on any error.
        /// </summary>
        public bool Save()
        {
            if (TransactionID > 0)
                return false;

            bool ret = false;
            string mysql;
            SqlCommand cSql;
            SqlConnection m_Connection = SdlDB.newConnection();
            try
            {
                // The new ID is stored on the object before the INSERT runs and is not reset if a
                // later step throws, so a second Save on the same instance returns false.
                TransactionID = SdlDB.getNextValue(m_Connection, "TransactionID", "SdBankTransactions");
                if (TransactionID <= 0)
                {
                    throw new Exception("SdBankTransactions : Error: Bank Transaction Sequence returned -1");
                }
                mysql = "INSERT INTO SdBankTransactions ( TransactionID,ClientID,DateCreated,Amount,Reference,HolderCell,HolderEmail,CardNumber ";
                mysql = mysql + ") VALUES (@TransactionID,@ClientID,@DateCreated,@Amount,@Reference,@HolderCell,@HolderEmail,@CardNumber)";
                // Overwrites any DateCreated the caller set with the current local time.
                DateCreated = DateTime.Now;
                m_Connection.Open();
                cSql = new SqlCommand(mysql, m_Connection);
                cSql.Parameters.Add("@TransactionID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(TransactionID);
                cSql.Parameters.Add("@ClientID", SqlDbType.Int).Value = SdlDB.SQLSetIdParm(ClientID);
                cSql.Parameters.Add("@DateCreated", SqlDbType.DateTime).Value = DateCreated;
                // Amount is sent as SQL money, which keeps four decimal places.
                cSql.Parameters.Add("@Amount", SqlDbType.Money).Value = Amount;
                cSql.Parameters.Add("@Reference", SqlDbType.VarChar).Value = SdlDB.setStringPar(Reference, false);
                cSql.Parameters.Add("@HolderCell", SqlDbType.VarChar).Value = SdlDB.setStringPar(HolderCell, true);
                cSql.Parameters.Add("@HolderEmail", SqlDbType.VarChar).Value = SdlDB.setStringPar(HolderEmail, true);
                cSql.Parameters.Add("@CardNumber", SqlDbType.VarChar).Value = SdlDB.setStringPar(CardNumber, true);
                // True when at least one row was inserted; notifications go out only in that case.
                ret = (cSql.ExecuteNonQuery() > 0);
                // Closed before the notifications, so mail and SMS delivery happen with no
                // connection held.
                m_Connection.Close();

                if (ret)
                {
                    // GetName uses its own connection. An unknown ClientID gives an empty venue,
                    // and the receipt is still sent.
                    string venue = BankClient.GetName(ClientID);
                    // Four CRLF-separated lines. For venue Cafe and Amount 12.5 they are "Merchant
                    // Receipt - Cafe", the current time as day/month/year with a 24-hour clock, "R
                    // 12.50" and "Processed Successfully". The time comes from a second
                    // DateTime.Now call, so it can differ slightly from DateCreated.
                    string mess = "Merchant Receipt - " + venue + "\r\n" +
                        DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + "\r\n" +
                        "R " + Amount.ToString("0.00") + "\r\n" +
                        "Processed Successfully";
                    // Each channel checks its own target, so an empty email or cell number skips
                    // only that channel.
                    sendEmail(HolderEmail, mess);
                    sendSMS(venue, HolderCell, mess);
                }
            }
            catch (Exception ex)
            {
                m_Connection.Close();
                throw new Exception("Error saving Transaction", ex);
            }

            return ret;
        }

        /// <summary>
        /// Sends pText as a plain-text message with a fixed sender and subject through an SMTP
        /// server on localhost. A null or empty address sends nothing, and any failure is
        /// discarded, so Save's result never depends on mail delivery.
        /// </summary>
        private void sendEmail(string pEmail, string pText)
        {
            try
            {
                if (String.IsNullOrEmpty(pEmail))
                    return;

                MailMessage m = new MailMessage();
                // MailAddressCollection.Add throws FormatException for a malformed address; the
                // empty catch below absorbs it.
                m.To.Add(pEmail);
                m.IsBodyHtml = false;
                m.Subject = "Merchant Receipt";
                m.From = new MailAddress("no-reply@lordalia.co.za");
                m.Body = pText;
                SmtpClient SMTP = new SmtpClient("localhost");
                SMTP.Send(m);
            }
            catch
            {
            }

            return;
        }

        /// <summary>
        /// Sends pText to a single mobile number through the SMS web service. pMerchant becomes the
        /// message's CustomerID, and the credentials come from SdlDB.SMSUserName and
        /// SdlDB.SMSPassword. An empty cell number sends nothing, and any exception, including one
        /// from the service call, is discarded.
        /// </summary>
        private void sendSMS(string pMerchant, string pCell, string pText)
        {
            try
            {
                if (String.IsNullOrEmpty(pCell))
                    return;

                SMSMessage myMessage = new SMSMessage();

                myMessage.CustomerID = pMerchant;
                myMessage.SenderName = "Lordalia";
                myMessage.SenderEMail = SdlDB.SMSUserName;
                myMessage.SenderID = "";
                myMessage.SMSCID = "";
                myMessage.Password = SdlDB.SMSPassword;
                myMessage.AppName = "Lordalia Banking";
                myMessage.AppVersion = "1.0";
                myMessage.AppBuild = "199";
                myMessage.Type = 0;
                myMessage.ToSendDate.Add(new TimeSpan(0));
                myMessage.DataHeader = "";
                myMessage.DataEncoding = "A";
                myMessage.DataClass = "1";
                myMessage.TTL = 6;
                // Trimmed, so the receipt's CRLF separators stay between lines but none are left
                // at either end.
                myMessage.Data = pText.Trim();
                // Exactly one recipient, with Seq_No 1; sending to more numbers would mean growing
                // this array and numbering each entry.
                myMessage.Recipient = new SMSRecipient[1];
                myMessage.Recipient[0] = new SMSRecipient();
                myMessage.Recipient[0].Name = "";
                myMessage.Recipient[0].Mobile = pCell;
                myMessage.Recipient[0].Seq_No = 1;
                NuxSMSWebService C = new NuxSMSWebService();
                C.SendSMS(myMessage);
            }
            catch
            {
            }

            return;
        }

    }
}
