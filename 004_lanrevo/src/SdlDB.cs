using System;
using System.Collections;
using System.Data.SqlClient;
using System.DirectoryServices;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.Net;
using System.Net.Mail;
using System.IO;
using System.Data;
using System.Reflection;
using System.Data.Sql;
using System.Security.Principal;
using System.Diagnostics;
using System.Web.Services.Protocols;

namespace LANREVO
{
    public partial class SdlDB
    {       
        public enum IntegratorID
        { eRes = 1, Lordalia = 2, In1Solutions = 3 }
                
        public enum RateConsts
        {            
            standard=0,         //standard room rate - in addition to extra cost of already existing room
            rates=1,            //should be exclusive room rates (must be room type) - when converting to property room this becomes the new room cost -> the overbooking
            packages=2,         //additional packages
            internet=3,         //internet
            all=4               //all
        }

        public enum RateTypeConsts
        {            
            perUnit = 0,         
            perPerson = 1,            
            Sliding=2
        }

        public enum ReservationStatusConsts
        {
            Provisional = 0,    //Reservation created awaiting payment
            Confirmed = 1,      //can have paymnet
            InHouse = 2,        //Being checked in
            CheckedOut = 3,     //Guest has Left
            ActiveOut = 4,      //Guest has Left and is not expected back
            Blocked = 5         //Room Blocked and not to be used
        }

        public enum ChannelID
        {
            Lordalia = 1,
            In1 = 11,
            eRes = 12,
            Staah = 42,
            SiteMinder = 52,
            BookVenues=73,
            Lite = 76,
            BookingCom = 84
        }

        public enum LevyRateTypeEnum
        { DeductLevyFromRatePrice = 1, DeductAllFromRatePrice = 2, AddToRatePrice = 3 }
       
        private static String mLordaliaSQLServer = "db.booking.example\\sqlinst,1600";
     
        private static SqlConnection mConnection = null;
                
        //directory where error logs are to be saved
        private static string mLogFileDirectory = @"C:\LordaliaServices\Logs\";
        private static string mTraceFileDirectory = @"C:\LordaliaServices\Logs\TraceFiles\";

        private static string mVCSLordaliaTerminal = "S024";
        private static string mVCSLordaliaActivityTerminal = "S025";

        //the service fee which is charged for VCS transactions
        private static float mVCSLordaliaPercentage = 2.25F;
        private static float mSAVATPercentage = 14F;
        // the database login, from SemperCRS.config
        private static String mDBLogin = "User ID=" + getSetting("DBUSER") + ";Password=" + getSetting("DBPASSWORD") + ";";
        static SqlConnection mSHDConnection = new SqlConnection("Data Source=db.booking.example\\sqlinst,1600;Initial Catalog=LordaliaWebHD;" + mDBLogin);

        // password and username for Lordalia's SMS Agent
        private static String mSMSPassword = getSetting("SMSPASSWORD");
        private static String mSMSUserName = getSetting("SMSUSERNAME");

        //this is the ID of the lordalia user "root"
        public static int LordaliaUserID { get { return 1; } }

        /*
         * returns mLogFileDirectory
         */
        public static string LogFileDirectory { get { return mLogFileDirectory; } }

        public static string TraceFileDirectory { get { return mTraceFileDirectory; } }

        public static string VCSLordaliaTerminal { get { return mVCSLordaliaTerminal; } }
        public static string VCSLordaliaActivityTerminal { get { return mVCSLordaliaActivityTerminal; } }

        /*
         * returns mVCSLordaliaPercentage
         */
        public static float VCSLordaliaPercentage { get { return mVCSLordaliaPercentage; } }

        public static float SAVATPercentage { get { return mSAVATPercentage; } }

        /*
         * returns  mLordaliaSQLServer. Used for lordalia functionality such as convert lordalia to venue
         */
        public static string LordaliaSQLServer { get { return mLordaliaSQLServer; } }

        public static SqlConnection Connection
        {
            get
            {
                if (mConnection == null)
                {
                    mConnection = new SqlConnection();
                    mConnection.ConnectionString = getConnString();
                }
                return mConnection;
            }
        }

        public static bool IsConnectedToInternet()
        {
            try
            {
                System.Net.IPHostEntry myHost;
                myHost = System.Net.Dns.GetHostEntry("services.booking.example");
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static List<T> ToList<T>(ArrayList pArrayList)
        {
            List<T> list = new List<T>(pArrayList.Count);
            foreach (T element in pArrayList)
            {
                list.Add(element);
            }

            return list;
        }

        public static string SMSUserName { get { return mSMSUserName.Trim(); } }

        public static string SMSPassword { get { return mSMSPassword.Trim(); } }

        public static SqlConnection SHDConnection
        {
            get
            {
                return mSHDConnection;
            }
        }

        private static string ConfigPath
        {
            get
            {
                return Path.Combine(Path.GetDirectoryName(new Uri(System.Reflection.Assembly.GetAssembly(
                        typeof(SdlDB)).CodeBase).LocalPath), "SemperCRS.config").Replace(@"file:\", "");
            }
        }

        // a line NAME=value of SemperCRS.config (the database login, the SMS agent's), "" without one
        private static string getSetting(string pName)
        {
            if (File.Exists(ConfigPath))
                foreach (string tLine in File.ReadAllLines(ConfigPath))
                    if (tLine.StartsWith(pName + "="))
                        return tLine.Substring(pName.Length + 1);
            return "";
        }

        public static SqlConnection newConnection()
        {
            return new SqlConnection(getConnString());
        }

        public static SqlConnection newForceLiveConnection()
        {
            String connString = getConnString();
            connString = connString.Replace("Debug", "");
            connString = connString.Replace("Test", "");

            return new SqlConnection(connString);
        }

        public static string getConnString()
        {
            String pConnStr = "";
            String pServer = "";
            String pDBName = "";
            String tLine = "";

            string pConfigPath = ConfigPath;

            try
            {

                if (!File.Exists(pConfigPath))
                {
                    //Create a premade file
                    FileStream outStrm = new FileStream(pConfigPath, FileMode.Create, FileAccess.Write);
                    StreamWriter sendTo = new StreamWriter(outStrm);
                    sendTo.WriteLine("SERVER=" + LordaliaSQLServer);
                    sendTo.WriteLine("DBNAME=LordaliaCRS");
                    sendTo.Close();
                    outStrm.Close();
                    return getConnString();
                }
                // Read the file for the server and database name
                using (StreamReader reader = new StreamReader(pConfigPath))
                {
                    tLine = reader.ReadLine();
                    while (tLine != null && tLine.Trim() != "")
                    {
                        if (tLine.Contains("SERVER="))
                            pServer = tLine.Replace("SERVER=","");
                        else if (tLine.Contains("DBNAME="))
                            pDBName = tLine.Replace("DBNAME=","");

                        tLine = reader.ReadLine();
                    }
                }

                pConnStr = "Data Source=" + pServer + ";Initial Catalog=" + pDBName + ";" + mDBLogin;

            }
            catch (Exception ex)
            {

                throw new Exception("Error reading / creating connection file", ex);

            }

            if (pConnStr == "")
            {
                throw new Exception("connection file empty");
            }

            return pConnStr;
        }

        public enum UserType
        {
            Admin = 0, //Lordalia user with full control
            Venue = 1, //Venue Level
            Channel = 2, //ChannelID
            Integrator = 3, //IntegratorID
            LordaliaEmployee = 4, //LordaliaEmployee           
        }

        /*
         * returns the int of the object or -1 if value was empty
         */

        public static int DataSetGetId(object val)
        {
            if (val != null && val != DBNull.Value)
                return Convert.ToInt32(val);
            else
                return -1;
        }

        public static string DataSetGetString(object val)
        {
            if (val != null && val != DBNull.Value)
                return Convert.ToString(val);
            else
                return "";
        }

        public static float DataSetGetFloat(object val)
        {
            if (val != null && val != DBNull.Value)
                return (float)val;
            else
                return 0;
        }

        public static decimal DataSetGetDecimal(object val)
        {
            if (val != null && val != DBNull.Value)
                return (Convert.ToDecimal(val));
            else
                return 0;
        }

        /*
         * returns the int of the object or -1 if value was empty
         */
        public static int SQLGetId(SqlDataReader reader, int readerIndex)
        {
            if (reader.IsDBNull(readerIndex))
                return -1;
            else
                return reader.GetInt32(readerIndex);

        }

        /*
         * returns the string of the object or blank if value was empty
         */

        public static string SQLGetString(SqlDataReader reader, int readerIndex)
        {

            if (reader.IsDBNull(readerIndex))
                return "";
            else
                return reader.GetString(readerIndex);

        }



        public static decimal SQLGetDecimal(SqlDataReader reader, int readerIndex)
        {
            if (reader.IsDBNull(readerIndex))
                return 0;
            else
                return reader.GetDecimal(readerIndex);

        }

        /* 
         * returns 1 for true or 0 for false
         */

        public static string SQLBoolean(bool doTRUE)
        {
            if (doTRUE)
                return "1";
            else
                return "0";
        }

        // Used To Get The Next Primary Key To Insert Into SQL
        public static int getNextValue(SqlConnection conn, string fieldName, string tableName)
        {
            return getNextValue(conn, fieldName, tableName, -1, -1);
        }

        // This method Sets The Venue ID For The Specific Values To Be Retrieved
        public static int getNextValue(SqlConnection conn, string fieldName, string tableName, int pVenueID)
        {
            return getNextValue(conn, fieldName, tableName, pVenueID, -1);
        }

        // This method Sets The Channel ID And Venue ID For The Specific Values To Be Retrieved
        public static int getNextValue(SqlConnection conn, string pFieldName, string pTableName, int pVenueID, int pChannelID)
        {
            int val = 0;
            int newval = 0;
            bool closeConn = false;
            try
            {


                if (conn.State == ConnectionState.Closed)
                {
                    conn.Open();
                    closeConn = true;
                }

                string sqlquery;
                SqlCommand sqlcommand;
                SqlDataReader rdr;

                do
                {
                    sqlquery = "SELECT NextValue FROM SsSequences WHERE TableName = @TableName";

                    // This If Statement Determines Which Query To Help Retrieve The Correct Primary Key
                    // First Time Will Be Empty
                    if (pChannelID > 0 && pVenueID > 0)
                        sqlquery += " AND ChannelID=" + pChannelID + " AND VenueID=" + pVenueID;
                    else if (pVenueID > 0)
                        sqlquery += " AND ChannelID IS NULL AND VenueID=" + pVenueID;
                    else sqlquery += " AND ChannelID IS NULL AND VenueID IS NULL";

                    sqlcommand = new SqlCommand(sqlquery, conn);
                    sqlcommand.Parameters.AddWithValue("@TableName", pTableName ?? "");

                    // Execute SQL Query
                    rdr = sqlcommand.ExecuteReader();
   
                    // If The Command Retrieved The Primary Key
                    if (rdr.Read())
                    {
                        // Primary Key (Val) Receives Next Value
                        val = SQLGetId(rdr, 0);
                    }
                    // Prepare For Next Query
                    rdr.Close();

                    // If Primary Key (Val) Is null
                    if (val <= 0)
                    {
                        // This Query Is To Find The Current Value
                        sqlquery = "SELECT MAX(" + pFieldName + ") FROM " + pTableName;

                        // Determines Which Query To Filter The Table
                        if (pChannelID > 0 && pVenueID > 0)
                            sqlquery += " WHERE ChannelID=" + pChannelID + " AND VenueID=" + pVenueID;
                        else if (pVenueID > 0)
                            sqlquery += " WHERE VenueID=" + pVenueID;

                        // Execute SQL Query
                        sqlcommand = new SqlCommand(sqlquery, conn);
                        rdr = sqlcommand.ExecuteReader();

                        // If The Command Retrieved Any Data
                        if (rdr.Read())
                        {
                            // Primary Key (Val) Receives Value
                            val = SQLGetId(rdr, 0);
                        }

                        // Prepare For Next Query
                        rdr.Close();

                        // New Primary Key
                        if (val <= 0)
                            val = 1;
                        else
                            val = val + 1;

                        // This Query To Set The New Sequence
                        sqlquery = "INSERT INTO SsSequences (TableName,NextValue,ChannelID,VenueID) VALUES (@TableName," +
                                      val.ToString() + "," + SdlDB.SQLSetIdStr(pChannelID) + "," + SdlDB.SQLSetIdStr(pVenueID) + ")";

                        // Executes SQL
                        sqlcommand = new SqlCommand(sqlquery, conn);
                        sqlcommand.Parameters.AddWithValue("@TableName", pTableName ?? "");
                        sqlcommand.ExecuteNonQuery();
                    }
                    newval = val + 1;
                } while (val <= 0);

                // This Query Is To Help Increment The Previous Primary Key At The End Of The Function
                sqlquery = "UPDATE SsSequences SET NextValue = " + newval.ToString() + " WHERE TableName=@TableName" +
                    " AND NextValue=" + val.ToString();
                if (pChannelID > 0 && pVenueID > 0)
                    sqlquery += " AND ChannelID=" + pChannelID + " AND VenueID=" + pVenueID;
                else if (pVenueID > 0)
                    sqlquery += " AND ChannelID IS NULL AND VenueID=" + pVenueID;
                else sqlquery += " AND ChannelID IS NULL AND VenueID IS NULL";

                // Executes SQL
                sqlcommand = new SqlCommand(sqlquery, conn);
                sqlcommand.Parameters.AddWithValue("@TableName", pTableName ?? "");
                sqlcommand.ExecuteNonQuery();

                if (closeConn)
                    conn.Close();

            }
            catch (Exception ex)
            {
                conn.Close();
                throw new Exception("Error calculating next value", ex);
            }

            // If No Primary Key Retrieved And Layer Can Not Load
            if (val == -1)
                throw new Exception("Unknown Sequence " + pTableName);

            // Return Primary Key
            return val;
        }

        /*
         * Use this for setting sql parameter values, it will give DBNull if < 0
         */
        //the values is always a primary key, so -1 isnt allowed
        //-2 is meant for context diagnosis
        public static object SQLSetIdParm(int id)
        {
            if (id == -2)
                return id;
            else if (id < 0)
                return DBNull.Value;
            else
                return id;
        }

        public static string SQLSetIdStr(int id)
        {
            if (id == -2)
                return id.ToString();
            else if (id < 0)
                return "NULL";
            else
                return id.ToString();
        }

        public static object setStringPar(string pString, bool mayNull)
        {

            if (pString != null)
                pString = pString.Trim();

            if (pString == null || pString.Length <= 0)

                if (mayNull)
                    return DBNull.Value;
                else
                    return ("?");

            else
            {
                string xString = pString.Trim();
                xString = xString.Replace("'", "’");
                return (xString);
            }

        }


		/*
		 * use this for sql statement, not for parameters
		 */
        public static string setString(string pString, bool mayNull)
        {
            if (pString != null)
                pString = pString.Trim();

            if (pString == null)
            {
                if (mayNull)
                    return "NULL";
                else
                    return "'?'";
            }
            else if (!(pString.Length > 0))
            {
                if (mayNull)
                    return "NULL";
                else
                    return "'?'";
            }
            else
            {
                string xString = pString.Trim();
                xString = xString.Replace("'", "’");
                xString = "'" + xString + "'";
                return (xString);
            }

        }



		 public static int countRows(string tableName, string whereClause, SqlConnection SQLcon)
        {
            bool closeCon = false;
            string selectStr;
            SqlCommand cmd;
            SqlDataReader reader;
            int retVal = 0;

            try
            {

                if (SQLcon.State == ConnectionState.Closed)
                {
                    SQLcon.Open();
                    closeCon = true;
                }
                selectStr = "SELECT COUNT(*) FROM " + tableName + " " + whereClause;

                cmd = new SqlCommand(selectStr, SQLcon);
                reader = cmd.ExecuteReader();

                if (reader.Read())
                    retVal = reader.GetInt32(0);

                reader.Close();

                if (closeCon)
                    SQLcon.Close();

                return retVal;

            }
            catch (Exception ex)
            {
                SQLcon.Close();
                throw new Exception("Could not do count(*) on " + tableName, ex);
            }

        }

        /// This Method Returns The Total Amount Of Rows From A Table That Are Inbetween One Date To Another
        /// Set SQLcon To null If No Connection Was Created In Caller
        public static int countRows(string pTableName, DateTime pStartDate, DateTime pEndDate, string pWhereStr, string pParameter1Name,
            string pParameter2Name, SqlConnection SQLcon)
        {
            bool closeCon = false;
            string selectStr = "";
            int retVal = 0;

            try
            {
                if (SQLcon.State == ConnectionState.Closed)
                {
                    SQLcon.Open();
                    closeCon = true;
                }

                selectStr = "SELECT COUNT(*) FROM " + pTableName + " " + pWhereStr;

                SqlCommand cmd = new SqlCommand(selectStr, SQLcon);
                cmd.Parameters.Add(pParameter1Name, SqlDbType.DateTime).Value = pStartDate.Date;
                cmd.Parameters.Add(pParameter2Name, SqlDbType.DateTime).Value = pEndDate.Date;

                SqlDataReader reader = cmd.ExecuteReader();

                if (reader.Read())
                    retVal = reader.GetInt32(0);

                reader.Close();

                if (closeCon)
                    SQLcon.Close();
            }
            catch (Exception ex)
            {
                SQLcon.Close();
                throw new Exception(ex.Message, ex);
            }

            return retVal;
        }

        /// <summary>
        /// Writes the Log and Adds : Venue.txt
        /// If Filename doesn't exist - create
        /// If Filename exists - APPEND Message
        /// </summary>
        /// <param name="pMessage">Message to Log </param>
        /// <param name="pVenueID">Family.txt | Venue.txt </param>
        /// <param name="pLogType">Which Type Of log</param>
        public static void WriteLog(string pMessage, int pVenueID, SdlDB.LogType pLogType)
        {
            try
            {
                string FilePath = LogFileDirectory + pLogType.ToString() + @"\" + pVenueID.ToString() + ".txt";

                FileStream outStrm = new FileStream(FilePath, FileMode.Append, FileAccess.Write);
                StreamWriter sendTo = new StreamWriter(outStrm);

                sendTo.WriteLine(DateTime.Now.ToString());
                sendTo.WriteLine(pMessage);
                sendTo.WriteLine("====================");

                sendTo.Close();
                outStrm.Close();
                
                
            }
            catch
            { } //If we cant write dont worry just try to continue
        }

        /// <summary>
        /// Writes the Log and Adds : Venue.txt
        /// If Filename doesn't exist - create
        /// If Filename exists - APPEND Message
        /// </summary>
        /// <param name="pObject">Object to Log, serialized as XML</param>
        /// <param name="pVenueID">Family.txt | Venue.txt</param>
        /// <param name="pLogType">Which Type Of log</param>
        public static void WriteLog(object pObject, int pVenueID, SdlDB.LogType pLogType)
        {
            try
            {
                //Determine Filename
                string FilePath = LogFileDirectory + pLogType.ToString() + @"\" + pVenueID.ToString() + ".txt";

                //Save path exists? 
                FileStream outStrm = File.Open(FilePath, FileMode.Append, FileAccess.Write);
                StreamWriter sendTo = new StreamWriter(outStrm);


                XmlSerializer serializer = new XmlSerializer(pObject.GetType());
                serializer.Serialize(outStrm, pObject);

                sendTo.WriteLine("");
                sendTo.WriteLine(DateTime.Now.ToString());
                sendTo.WriteLine("====================");

                sendTo.Close();
                outStrm.Close();
            }
            catch
            { } //If we cant write dont worry just try to continue            
        }


   

        public enum LogType
        {
            eRes = 0,
            In1 = 1,
            Staah = 2,
            SiteMinder = 3,
            BookingCom = 4,
            BookEngineExceptions = 5,
            BookEngineErrors = 6,
            BookActivityErrors = 7,
            BookSaveErrors = 8
        }

        /// <summary>
        /// Writes the Log From Exceptions
        /// </summary>
        /// <param name="pMessage">Message To Be Stored</param>
        /// <param name="pException">Exception Thrown</param>
        /// <param name="pLogType">Type Of Log To Store In (BookEngineExceptions.txt , BookEngineErrors.txt)</param>
        public static void WriteLog(string pMessage, Exception pException, LogType pLogType, string pURL)
        {
            try
            {
                if (String.IsNullOrEmpty(pMessage) && pException == null) return;

                //Create File Path
                string FilePath = LogFileDirectory;

                switch (pLogType)
                {
                    case LogType.BookEngineExceptions:
                        FilePath += LogType.BookEngineExceptions.ToString();
                        break;
                    case LogType.BookEngineErrors:
                        FilePath += LogType.BookEngineErrors.ToString();
                        break;
                    case LogType.BookActivityErrors:
                        FilePath += LogType.BookActivityErrors.ToString();
                        break;
                    case LogType.BookSaveErrors:
                        FilePath += LogType.BookSaveErrors.ToString();
                        break;
                }
                FilePath += "-" + DateTime.Now.ToString("MM") + DateTime.Now.ToString("yyyy") + ".txt";

                //Setup File Stream
                FileStream outStrm = new FileStream(FilePath, FileMode.Append, FileAccess.Write);
                StreamWriter sendTo = new StreamWriter(outStrm);

                if (!String.IsNullOrEmpty(pMessage))
                {
                    //Add Message to Log
                    sendTo.WriteLine(pMessage);
                }

                sendTo.WriteLine("URL:" + pURL);

                //Add Exception to Log
                if (pException != null)
                {
                    sendTo.WriteLine(DateTime.Now.ToString() + " - " + pException.Message);
                    sendTo.WriteLine(pException.StackTrace);

                    if (pException.InnerException != null)
                    {
                        sendTo.WriteLine(pException.InnerException.Message);
                        sendTo.WriteLine(pException.InnerException.StackTrace);
                    }

                    if (pException.InnerException != null && pException.InnerException.InnerException != null)
                    {
                        sendTo.WriteLine(pException.InnerException.InnerException.Message);
                        sendTo.WriteLine(pException.InnerException.InnerException.StackTrace);
                    }
                }
                else
                {
                    //Add Stack Trace to Log
                    sendTo.WriteLine("Error Trace:");
                    StackTrace stTrace = new System.Diagnostics.StackTrace(true);
                    StackFrame[] aryFrames = stTrace.GetFrames();
                    Int32 i = 1;
                    foreach (StackFrame stFrame in aryFrames)
                    {
                        sendTo.WriteLine(i.ToString() + ": " + stFrame.GetMethod().Name);
                        i++;
                    }
                }

                sendTo.WriteLine("");
                sendTo.Close();
                outStrm.Close();
            }
            catch
            { } //If we cant write dont worry just try to continue            
        }
                

               
    }

    public class Trace
    {
        public static void NewTrace(int pVenueID, int pChannelID, string pUrl, out string pTraceFileName)
        {
            string path = SdlDB.TraceFileDirectory;

            //If the directory of today does not exist - Create a new directory
            if (!System.IO.Directory.Exists(path + DateTime.Now.Date.ToString("dd-MMMM-yyyy")))
            {
                System.IO.Directory.CreateDirectory(SdlDB.TraceFileDirectory 
                    + DateTime.Now.Date.ToString("dd-MMMM-yyyy"));
            }

            DateTime temp = DateTime.Now;
            pTraceFileName = DateTime.Now.Date.ToString("dd-MMMM-yyyy") + @"\" + "Trace_LO" + pVenueID + "_ChannelID" + pChannelID + "_" + 
                temp.ToString("dd-MMMM-yyyy_H-mm-ss-fff") + ".txt";                              

            FileStream outStram = new FileStream(SdlDB.TraceFileDirectory + pTraceFileName, FileMode.Create, FileAccess.Write);
            StreamWriter sendTo = new StreamWriter(outStram);

            sendTo.WriteLine("Stace Started DateTime : " + temp.ToString("dd-MMMM-yyyy H:mm:ss:fff"));
            sendTo.WriteLine("URL : " + pUrl);

            sendTo.Close();
            outStram.Close();
        }

        public static void AddText(string pString, string pTraceFileName)
        {
            AddTextList(new List<string>() { pString }, pTraceFileName);
        }

        public static void AddTextList(List<string> pString, string pTraceFileName)
        {
            if (pString.Count <= 0)
            {
                return;
            }

            FileStream outStram = new FileStream(SdlDB.TraceFileDirectory + pTraceFileName, FileMode.Append, FileAccess.Write);
            StreamWriter sendTo = new StreamWriter(outStram);

            addSpace(ref sendTo);
            sendTo.WriteLine("DateTime : " + DateTime.Now.ToString("dd-MMMM-yyyy H:mm:ss:fff"));
            sendTo.WriteLine("");

            foreach(string s in pString)
            {
                sendTo.WriteLine(s);
            }
            
            sendTo.Close();
            outStram.Close();
        }

        private static void addSpace(ref StreamWriter sr)
        {
            sr.WriteLine("");
            sr.WriteLine("---------------------------------------------------------------");
            sr.WriteLine("");
        }
    }

}
