using System;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Npgsql;

namespace Tests.Banking
{
    // What BankControl needs around it, as the program has it: the bank service (stubs/BankService, started here),
    // a merchant for VenueID in LANREVO's Clients table (needs the databases stubs/setup.sh makes), and an AppDomain set up
    // like Banking.exe (its config: the WCF endpoint, receipts, certificate) where BankControlSide runs.
    public sealed class BankingHost : IDisposable
    {
        public readonly int VenueID = new Random().Next(900000, 999999);
        public readonly BankControlSide Side;
        private readonly Process mService;
        private readonly AppDomain mDomain;

        public BankingHost()
        {
            // The merchant row is written before the service and the Banking domain start.
            AddMerchant(VenueID);
            string pBin = AppDomain.CurrentDomain.BaseDirectory;
            // Same path as the BankService tests: the build configuration is the folder above the
            // output folder.
            string pService = Path.GetFullPath(Path.Combine(pBin, "../../../../stubs/BankService/bin", new DirectoryInfo(pBin).Parent.Name, "net48/BankService.exe"));
            // No working directory is set; the service still writes BankService.log beside its
            // exe, because Log uses the base directory.
            mService = Process.Start(new ProcessStartInfo("mono", "\"" + pService + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            // "Could not start" when one already listens: the test talks to that one
            for (string l = mService.StandardOutput.ReadLine(); l != null && !l.Contains("listening at") && !l.Contains("Could not start"); l = mService.StandardOutput.ReadLine()) { }

            // Banking.exe.config gives the WCF client its endpoint, the receipt settings and the
            // certificate, as in the real program.
            mDomain = AppDomain.CreateDomain("Banking", null, new AppDomainSetup { ApplicationBase = pBin, ConfigurationFile = Path.Combine(pBin, "Banking.exe.config") });
            Side = (BankControlSide)mDomain.CreateInstanceAndUnwrap(typeof(BankControlSide).Assembly.FullName, typeof(BankControlSide).FullName);
        }

        public void Dispose()
        {
            AppDomain.Unload(mDomain);
            if (!mService.HasExited) mService.Kill();
            mService.Dispose();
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
        /// <summary>
        /// Gives the merchant name, the user group and the selected device, in that order.
        /// </summary>
        public string[] LoadAll(int pVenueID)
        {
            using (global::Banking.BankControl pControl = new global::Banking.BankControl())
            {
                pControl.LoadAll(pVenueID, 0, false);
                ComboBox pDevices = (ComboBox)pControl.Controls["comboBoxDevice"];
                return new[] { pControl.Controls["textBoxMerchantName"].Text, pControl.Controls["textBoxUserGroup"].Text, pDevices.Text };
            }
        }

        // A payment as the user takes it: the window shown, the reference typed, Request Payment clicked. Gives the status box.
        public string Pay(int pVenueID, decimal pAmount, string pReference)
        {
            // The form is shown so the button can be selected; PerformClick does nothing on a
            // control that cannot be selected.
            using (Form pForm = new Form())
            {
                global::Banking.BankControl pControl = new global::Banking.BankControl();
                pForm.Controls.Add(pControl);
                pForm.Show();
                // LoadAll fills the merchant, user group, amount and device, which Process needs
                // to be enabled.
                pControl.LoadAll(pVenueID, pAmount, false);
                pControl.Controls["textBoxReference"].Text = pReference;
                ((Button)pControl.Controls["buttonProcess"]).PerformClick();
                // The status is read as soon as the click handler returns.
                return pControl.Controls["richTextBoxStatus"].Text;
            }
        }
    }
}
