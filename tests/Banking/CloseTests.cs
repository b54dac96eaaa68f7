using System;
using System.Windows.Forms;
using Banking;
using Xunit;

namespace Tests.Banking
{
    // Close hands the success flag (a payment went through: exit code 1) to whoever holds BankControl.
    // History opens the client portal in the browser (Process.Start of its URL): nothing to observe without one.
    public class CloseTests
    {
        [Fact]
        public void CloseRaisesDoCloseWithTheSuccessFlag()
        {
            // ExitCode is shared by the whole process and payment tests set it, so it is saved
            // here and restored afterwards.
            int pExitCode = Environment.ExitCode;
            using (Form pForm = new Form())
            {
                BankControl pControl = new BankControl();
                pForm.Controls.Add(pControl);
                pForm.Show();
                Button pClose = (Button)pControl.Controls["buttonClose"];
                bool? pSuccess = null;
                pControl.evDoClose += delegate(bool s) { pSuccess = s; };

                try
                {
                    // The flag follows Environment.ExitCode when Close is clicked: 0 gives false,
                    // 1 gives true.
                    Environment.ExitCode = 0;
                    pClose.PerformClick();
                    Assert.Equal(false, pSuccess);
                    Environment.ExitCode = 1;           // what Process sets when the payment is approved
                    pClose.PerformClick();
                    Assert.Equal(true, pSuccess);
                }
                finally
                {
                    Environment.ExitCode = pExitCode;
                }
            }
        }
    }
}
