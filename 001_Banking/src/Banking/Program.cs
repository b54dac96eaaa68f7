using System;
using System.Globalization;
using System.Windows.Forms;

namespace Banking
{
    static class Program
    {
        /// <summary>
        /// Banking.exe [amount]: takes card payments for the merchant in App.config. An amount given fixes the
        /// amount and closes the window when done. The exit code is 1 when a payment went through.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            decimal pAmount = 0;
            if (args.Length > 0)
                decimal.TryParse(args[0], NumberStyles.Number, CultureInfo.InvariantCulture, out pAmount);

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Under Mono a WCF call made on the UI thread hangs when its HTTP continuation is posted back to that (waiting) thread.
            WindowsFormsSynchronizationContext.AutoInstall = false;
            Application.Run(new BankForm(pAmount));
        }
    }
}
