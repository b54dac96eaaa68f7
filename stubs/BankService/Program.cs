// Stands in for the bank web service (a remote server, not in the project) and the SMS gateway LANREVO sends through:
// a console program hosting ServiceReference1.IBankService over WCF basicHttpBinding, and a plain SOAP listener for SMS.
using System;
using System.Configuration;
using System.ServiceModel;
using System.Threading;

namespace BankService
{
    public class Program
    {
        public static int Main(string[] args)
        {
            string pServiceUrl = ConfigurationManager.AppSettings["BankServiceUrl"] ?? "http://localhost:8733/BankService";
            string pSMSUrl = ConfigurationManager.AppSettings["NuxSMSWebService"];

            SMSGateway pSMS = null;
            ServiceHost pHost = null;
            try
            {
                if (!String.IsNullOrEmpty(pSMSUrl))
                {
                    pSMS = new SMSGateway(pSMSUrl);
                    pSMS.Start();
                    Log.Write("SMS gateway listening at " + pSMSUrl);
                }

                pHost = new ServiceHost(new BankService());
                pHost.AddServiceEndpoint(typeof(Banking.ServiceReference1.IBankService), new BasicHttpBinding(), new Uri(pServiceUrl));
                pHost.Open();
                Log.Write("BankService listening at " + pServiceUrl);
            }
            catch (Exception ex)
            {
                Log.Write("Could not start: " + ex.Message);
                if (pSMS != null) pSMS.Stop();
                return 1;
            }

            ManualResetEvent pStop = new ManualResetEvent(false);
            Console.CancelKeyPress += delegate(object sender, ConsoleCancelEventArgs e) { e.Cancel = true; pStop.Set(); };
            pStop.WaitOne();

            pHost.Close();
            if (pSMS != null) pSMS.Stop();
            Log.Write("BankService stopped");
            return 0;
        }
    }

    // One line per event on the console and in BankService.log beside the program.
    public static class Log
    {
        static readonly object mLock = new object();

        public static string FileName
        {
            get { return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BankService.log"); }
        }

        public static void Write(string pText)
        {
            string pLine = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + pText;
            lock (mLock)
            {
                Console.WriteLine(pLine);
                try { System.IO.File.AppendAllText(FileName, pLine + Environment.NewLine); }
                catch { }
            }
        }
    }
}
