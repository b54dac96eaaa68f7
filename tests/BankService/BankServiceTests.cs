// Tests for stubs/BankService (the bank web service's stand-in), run as a child process and called through the WCF
// client the Banking program uses (ServiceReference1.BankServiceClient, configured by Banking.exe.config), against the
// databases that stubs/setup.sh makes.
using System;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Banking.ServiceReference1;
using Npgsql;
using Xunit;

namespace Tests.BankService
{
    // The BankService program, started for these tests; and an AppDomain set up like the Banking program (its config file).
    public class BankServiceProcess : IDisposable
    {
        public readonly string Exe;
        public readonly BankingSide Banking;
        private Process mProcess;
        private AppDomain mDomain;

        public BankServiceProcess()
        {
            string pBin = AppDomain.CurrentDomain.BaseDirectory;
            string pConfiguration = new DirectoryInfo(pBin).Parent.Name;
            // Four folders up from this test's output folder, then into the service's own output
            // for the same configuration, whose name is taken from the folder just above the
            // output folder (Debug in bin/Debug/net48).
            Exe = Path.GetFullPath(Path.Combine(pBin, "..", "..", "..", "..", "stubs", "BankService", "bin", pConfiguration, "net48", "BankService.exe"));

            // Started under mono in its own folder, with standard output captured so the tests can
            // tell when it is up.
            ProcessStartInfo pStart = new ProcessStartInfo("mono", "\"" + Exe + "\"");
            pStart.UseShellExecute = false;
            pStart.RedirectStandardOutput = true;
            pStart.WorkingDirectory = Path.GetDirectoryName(Exe);
            mProcess = Process.Start(pStart);
            ManualResetEvent pReady = new ManualResetEvent(false);
            // The handler is attached before BeginOutputReadLine, so no line is missed; end of
            // output (null Data) also releases the wait, so a process that dies quietly does not
            // hold the tests for the full 60 seconds.
            mProcess.OutputDataReceived += (s, e) => { if (e.Data == null || e.Data.Contains("BankService listening") || e.Data.Contains("Could not start")) pReady.Set(); };
            mProcess.BeginOutputReadLine();
            pReady.WaitOne(60000);  // "Could not start" when one runs already: the tests talk to that one

            // A second AppDomain with Banking.exe.config as its configuration file, so the WCF
            // client reads the Banking program's settings rather than the test assembly's;
            // BankingSide, a MarshalByRefObject, runs its calls in that domain.
            AppDomainSetup pSetup = new AppDomainSetup();
            pSetup.ApplicationBase = pBin;
            pSetup.ConfigurationFile = Path.Combine(pBin, "Banking.exe.config");
            mDomain = AppDomain.CreateDomain("Banking", null, pSetup);
            Banking = (BankingSide)mDomain.CreateInstanceAndUnwrap(typeof(BankingSide).Assembly.FullName, typeof(BankingSide).FullName);
        }

        public void Dispose()
        {
            AppDomain.Unload(mDomain);
            // A service that could not start has already exited, so an instance that was running
            // before the tests is left running.
            if (!mProcess.HasExited) mProcess.Kill();
        }
    }

    // The calls BankControl makes, on its side of the wire.
    public class BankingSide : MarshalByRefObject
    {
        /// <summary>
        /// Builds the payment record as the Banking program would, with a masked card number and no
        /// e-mail, and sends it through a fresh client that is closed after the one call.
        /// </summary>
        public bool AddTransaction(int pClientID, decimal pAmount, string pReference, string pCell, string pMerchant)
        {
            LANREVO.BankTransaction pTran = new LANREVO.BankTransaction();
            pTran.ClientID = pClientID; pTran.Amount = pAmount; pTran.Reference = pReference; pTran.HolderCell = pCell;
            pTran.HolderEmail = ""; pTran.CardNumber = "476173******0119";
            BankServiceClient pClient = new BankServiceClient();
            bool ret = pClient.AddTransaction(pTran, pMerchant);
            pClient.Close();
            return ret;
        }
    }

    public class BankServiceTests : IClassFixture<BankServiceProcess>
    {
        private readonly BankServiceProcess mService;
        /// <summary>
        /// Random venue and application IDs keep this merchant apart from earlier runs' rows;
        /// Next's upper bound is exclusive, so IDs run from 900000 to 999998.
        /// </summary>
        private readonly int mVenueID = new Random().Next(900000, 999999);
        private readonly string mAppID = "APP" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public BankServiceTests(BankServiceProcess pService)
        {
            mService = pService;
        }

        // The merchant, in LANREVO's Clients table (LordaliaWebHD, reached as LANREVO reaches it).
        private void WriteMerchant()
        {
            DbConnectionStringBuilder pSql = new DbConnectionStringBuilder();
            pSql.ConnectionString = LANREVO.SdlDB.SHDConnection.ConnectionString;
            NpgsqlConnectionStringBuilder pPg = new NpgsqlConnectionStringBuilder();
            // The SQL Server connection string becomes an Npgsql one: only the host before any
            // backslash instance name or comma port is kept, so srv,1433 gives srv.
            pPg.Host = ((string)pSql["Data Source"]).Split('\\', ',')[0];
            pPg.Database = (string)pSql["Initial Catalog"];
            pPg.Username = (string)pSql["User ID"];
            pPg.Password = (string)pSql["Password"];
            using (NpgsqlConnection c = new NpgsqlConnection(pPg.ConnectionString))
            {
                c.Open();
                // Deleting first makes the insert repeatable when a random venue ID meets a
                // leftover row.
                NpgsqlCommand cmd = new NpgsqlCommand("DELETE FROM Clients WHERE ClientID = @id; INSERT INTO Clients (ClientID, Name, ApplicationID, "
                    + "LiteApplicationID, InvoiceText, InvoiceLogoURL, BankingUserGroup, BankingSMS) VALUES (@id, @name, @app, '', 'Thank you', '', @group, @sms)", c);
                cmd.Parameters.AddWithValue("id", mVenueID);
                cmd.Parameters.AddWithValue("name", "Test Merchant " + mVenueID);
                cmd.Parameters.AddWithValue("app", mAppID);
                cmd.Parameters.AddWithValue("group", "UG" + mVenueID);
                cmd.Parameters.AddWithValue("sms", (short)1);  // BankingSMS: a bit column, smallint here
                cmd.ExecuteNonQuery();
            }
        }

        [Fact]
        public void AddTransaction_StoresThePayment_AndTextsTheReceipt()
        {
            string pReference = "T" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper();
            // A ten-digit mobile number: 082 followed by seven random digits.
            string pCell = "082" + new Random().Next(1000000, 9999999);
            WriteMerchant();

            Assert.True(mService.Banking.AddTransaction(mVenueID, 123.45m, pReference, pCell, "Test Merchant " + mVenueID));

            // The payment must be found exactly once by venue and reference among records from
            // today to tomorrow.
            var pFound = LANREVO.Banking.Search(mVenueID, 0, pReference, "", "", "", "", DateTime.Today, DateTime.Today.AddDays(1));
            Assert.Single(pFound);
            Assert.Equal(123.45m, pFound[0].Amount);
            Assert.Equal(pCell, pFound[0].HolderCell);
            // The receipt SMS is checked in the log that SMSGateway writes beside the started exe,
            // one line per recipient ending "to <mobile>: <text>".
            string pLog = File.ReadAllText(Path.Combine(Path.GetDirectoryName(mService.Exe), "BankService.log"));
            Assert.Contains("to " + pCell + ": Merchant Receipt - Test Merchant " + mVenueID, pLog);
        }
    }
}
