using System;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Npgsql;
using Xunit;

namespace Tests.Banking
{
    // B1: LoadAll asks the bank service (stubs/BankService, started here) for the merchant and lists the Bluetooth devices.
    // Needs the databases stubs/setup.sh makes; BankControl runs in an AppDomain set up like the program (Banking.exe.config).
    public class LoadAllTests
    {
        [Fact]
        public void LoadAllFillsMerchantAndUserGroupAndListsTheDevices()
        {
            int pVenueID = new Random().Next(900000, 999999);
            AddMerchant(pVenueID);

            string pBin = AppDomain.CurrentDomain.BaseDirectory;
            string pService = Path.GetFullPath(Path.Combine(pBin, "../../../../stubs/BankService/bin", new DirectoryInfo(pBin).Parent.Name, "net48/BankService.exe"));
            ProcessStartInfo pStart = new ProcessStartInfo("mono", "\"" + pService + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
            AppDomain pDomain = AppDomain.CreateDomain("Banking", null, new AppDomainSetup { ApplicationBase = pBin, ConfigurationFile = Path.Combine(pBin, "Banking.exe.config") });
            using (Process pProcess = Process.Start(pStart))
            {
                try
                {
                    // "Could not start" when one already listens: the test talks to that one
                    for (string l = pProcess.StandardOutput.ReadLine(); l != null && !l.Contains("listening at") && !l.Contains("Could not start"); l = pProcess.StandardOutput.ReadLine()) { }

                    BankControlSide pBanking = (BankControlSide)pDomain.CreateInstanceAndUnwrap(typeof(BankControlSide).Assembly.FullName, typeof(BankControlSide).FullName);
                    Assert.Equal(new[] { "Merchant " + pVenueID, "UG" + pVenueID, "Miura 123" }, pBanking.LoadAll(pVenueID));
                }
                finally
                {
                    AppDomain.Unload(pDomain);
                    if (!pProcess.HasExited) pProcess.Kill();
                }
            }
        }

        // The merchant, in LANREVO's Clients table, reached as LANREVO reaches it.
        private static void AddMerchant(int pVenueID)
        {
            DbConnectionStringBuilder pSql = new DbConnectionStringBuilder { ConnectionString = LANREVO.SdlDB.SHDConnection.ConnectionString };
            NpgsqlConnectionStringBuilder pPg = new NpgsqlConnectionStringBuilder { Host = ((string)pSql["Data Source"]).Split('\\', ',')[0],
                Database = (string)pSql["Initial Catalog"], Username = (string)pSql["User ID"], Password = (string)pSql["Password"] };
            using (NpgsqlConnection c = new NpgsqlConnection(pPg.ConnectionString))
            {
                c.Open();
                NpgsqlCommand pCommand = new NpgsqlCommand("DELETE FROM Clients WHERE ClientID = @id; INSERT INTO Clients (ClientID, Name, ApplicationID, LiteApplicationID, "
                    + "InvoiceText, InvoiceLogoURL, BankingUserGroup, BankingSMS) VALUES (@id, 'Merchant ' || @id, 'APP' || @id, '', '', '', 'UG' || @id, 1)", c);
                pCommand.Parameters.AddWithValue("id", pVenueID);
                pCommand.ExecuteNonQuery();
            }
        }
    }

    // BankControl on the program's side: its configuration, the WCF client endpoint.
    public class BankControlSide : MarshalByRefObject
    {
        public string[] LoadAll(int pVenueID)
        {
            using (global::Banking.BankControl pControl = new global::Banking.BankControl())
            {
                pControl.LoadAll(pVenueID, 0, false);
                ComboBox pDevices = (ComboBox)pControl.Controls["comboBoxDevice"];
                return new[] { pControl.Controls["textBoxMerchantName"].Text, pControl.Controls["textBoxUserGroup"].Text, pDevices.Text };
            }
        }
    }
}
