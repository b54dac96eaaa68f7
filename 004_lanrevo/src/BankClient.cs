/*
 * Reads per-client banking settings from the Clients table by ClientID. GetePayID, GetmPayID and
 * GetName each return one column, and Load fills a whole BankClient. Every static method gets its
 * connection from SdlDB.SHDConnection, opens it itself, runs one SELECT, reads at most the first
 * row and closes it again, so the connection must be closed when a call begins. A non-positive ID
 * returns before the database is touched.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using LANREVO;

namespace LANREVO
{
    /// <summary>
    /// Holds one client's settings. Only Load fills it; a fresh instance has null strings and SMS
    /// false.
    /// </summary>
    public class BankClient
    {
        private bool m_SMS;
        private string m_Name;
        private string m_UserGroup;
        private string m_InvoiceText;
        /// <summary>
        /// Backs the ApplicationID property, which is read from the ApplicationID column.
        /// </summary>
        private string m_AppID;
        private string m_InvoiceLogoURL;
        /// <summary>
        /// Backs the LiteApplicationID property, not a property named PayID; Load reads it from the
        /// LiteApplicationID column.
        /// </summary>
        private string m_PayID;

        #region AUTOGEN
        public bool SMS {
            get { return m_SMS; }
            set { m_SMS = value; }
        }
        public string Name {
            get { return m_Name; }
            set { m_Name = value; }
        }
        public string UserGroup {
            get { return m_UserGroup; }
            set { m_UserGroup = value; }
        }
        public string InvoiceText {
            get { return m_InvoiceText; }
            set { m_InvoiceText = value; }
        }
        public string ApplicationID {
            get { return m_AppID; }
            set { m_AppID = value; }
        }
        public string InvoiceLogoURL {
            get { return m_InvoiceLogoURL; }
            set { m_InvoiceLogoURL = value; }
        }
        public string LiteApplicationID {
            get { return m_PayID; }
            set { m_PayID = value; }
        }
        #endregion

        /// <summary>
        /// Returns the LiteApplicationID column, the same value Load puts in LiteApplicationID. An
        /// ID of zero or below, no matching row, or a NULL column all give an empty string.
        /// </summary>
        public static string GetePayID(int pVenueID)
        {
            if (pVenueID <= 0)
                return "";

            string ret = "";
            string mysql;
            SqlCommand sqlC;
            SqlDataReader rxReader;
            SqlConnection m_Connection = SdlDB.SHDConnection;

            try
            {
                // pVenueID is known to be positive here, so an ID of 42 yields "... WHERE ClientID
                // = 42".
                mysql = "SELECT LiteApplicationID FROM Clients WHERE ClientID = " + pVenueID;

                sqlC = new SqlCommand(mysql, m_Connection);
                m_Connection.Open();
                rxReader = sqlC.ExecuteReader();

                // Only the first row is read; if more rows matched ClientID, the rest are ignored.
                if (rxReader.Read())
                {
                    ret = rxReader.IsDBNull(0) ? "" : rxReader.GetString(0);
                }
                rxReader.Close();
                m_Connection.Close();
            }
            catch (Exception ex)
            {
                // The connection is opened inside the try, so it is closed here before the error
                // is rethrown with the original kept as InnerException.
                m_Connection.Close();
                throw new Exception("Could not load client details", ex);
            }

            return ret;
        }

        /// <summary>
        /// Same steps as GetePayID, but returns the ApplicationID column instead.
        /// </summary>
        public static string GetmPayID(int pVenueID)
        {
            if (pVenueID <= 0)
                return "";

            string ret = "";
            string mysql;
            SqlCommand sqlC;
            SqlDataReader rxReader;
            SqlConnection m_Connection = SdlDB.SHDConnection;

            try
            {
                mysql = "SELECT ApplicationID FROM Clients WHERE ClientID = " + pVenueID;

                sqlC = new SqlCommand(mysql, m_Connection);
                m_Connection.Open();
                rxReader = sqlC.ExecuteReader();

                if (rxReader.Read())
                {
                    ret = rxReader.IsDBNull(0) ? "" : rxReader.GetString(0);
                }
                rxReader.Close();
                m_Connection.Close();
            }
            catch (Exception ex)
            {
                m_Connection.Close();
                throw new Exception("Could not load client details", ex);
            }

            return ret;
        }

        /// <summary>
        /// Returns the client's Name, or an empty string. BankTransaction.Save uses it for the
        /// receipt heading.
        /// </summary>
        public static string GetName(int pVenueID)
        {
            if (pVenueID <= 0)
                return "";

            string ret = "";
            string mysql;
            SqlCommand sqlC;
            SqlDataReader rxReader;
            SqlConnection m_Connection = SdlDB.SHDConnection;

            try
            {
                mysql = "SELECT Name FROM Clients WHERE ClientID = " + pVenueID;

                sqlC = new SqlCommand(mysql, m_Connection);
                m_Connection.Open();
                rxReader = sqlC.ExecuteReader();

                if (rxReader.Read())
                {
                    ret = rxReader.IsDBNull(0) ? "" : rxReader.GetString(0);
                }
                rxReader.Close();
                m_Connection.Close();
            }
            catch (Exception ex)
            {
                m_Connection.Close();
                throw new Exception("Could not load client details", ex);
            }

            return ret;
        }
        /// <summary>
        /// An ID of zero or below, or no matching row, returns an instance whose strings are still
        /// null. Only a found row turns NULL columns into empty strings.
        /// </summary>
        public static BankClient Load(int pVenueID)
        {
            BankClient m_Client = new BankClient();

            if (pVenueID <= 0)
                return m_Client;

            string mysql;
            SqlCommand sqlC;
            SqlDataReader rxReader;
            SqlConnection m_Connection = SdlDB.SHDConnection;

            try
            {
                // The column order fixes the ordinals 0 to 6 read below, so adding or moving a
                // column means renumbering those reads.
                mysql = "SELECT Name,ApplicationID,InvoiceText,InvoiceLogoURL,BankingUserGroup,BankingSMS,LiteApplicationID FROM Clients WHERE ClientID = " + pVenueID;

                sqlC = new SqlCommand(mysql, m_Connection);
                m_Connection.Open();
                rxReader = sqlC.ExecuteReader();

                if (rxReader.Read())
                {
                    m_Client.Name = rxReader.IsDBNull(0) ? "" : rxReader.GetString(0);
                    m_Client.ApplicationID = rxReader.IsDBNull(1) ? "" : rxReader.GetString(1);
                    m_Client.InvoiceText = rxReader.IsDBNull(2) ? "" : rxReader.GetString(2);
                    m_Client.InvoiceLogoURL = rxReader.IsDBNull(3) ? "" : rxReader.GetString(3);
                    // The BankingUserGroup column feeds UserGroup.
                    m_Client.UserGroup = rxReader.IsDBNull(4) ? "" : rxReader.GetString(4);
                    // GetBoolean needs BankingSMS to be a bit column; any other type throws
                    // InvalidCastException, which surfaces as "Could not load client".
                    m_Client.SMS = rxReader.IsDBNull(5) ? false : rxReader.GetBoolean(5);
                    m_Client.LiteApplicationID = rxReader.IsDBNull(6) ? "" : rxReader.GetString(6);
                }
                rxReader.Close();
                m_Connection.Close();
            }
            catch (Exception ex)
            {
                m_Connection.Close();
                throw new Exception("Could not load client", ex);
            }

            return m_Client;
        }

    }
}
