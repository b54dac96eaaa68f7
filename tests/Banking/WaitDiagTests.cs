/*
 * Checks SulWaitDiag from the test thread while the dialog runs on its own thread. Visibility is
 * polled with Until, which tries every 50 ms for up to ten seconds and returns the condition's
 * last value. A dialog that never appears or never closes therefore fails the assertion after that
 * wait instead of hanging the test.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Banking;
using Xunit;

namespace Tests.Banking
{
    // The wait dialog shows itself on its own thread, takes a new prompt, and goes.
    public class WaitDiagTests
    {
        [Fact]
        public void WaitDialogShowsItsPromptChangesItAndGoes()
        {
            SulWaitDiag pDiag = new SulWaitDiag("Connecting to device", "");
            Control pPrompt = pDiag.Controls["PromptLabel"];

            Assert.True(Until(() => pDiag.Visible));
            Assert.Equal("Lordalia", pDiag.Text);      // the header when none is given
            Assert.Equal("Connecting to device", pPrompt.Text);

            pDiag.changeLabel("Waiting for card");
            Assert.Equal("Waiting for card", pPrompt.Text);

            pDiag.kill();
            Assert.True(Until(() => !pDiag.Visible));
        }

        [Fact]
        public void WaitDialogKilledAtOnceGoes()
        {
            // Ten rounds of kill straight after construction, so a kill arriving before the
            // dialog's thread has shown it gets several chances to show up.
            for (int i = 0; i < 10; i++)
            {
                SulWaitDiag pDiag = new SulWaitDiag("Connecting to device", "");
                pDiag.kill();
                Assert.True(Until(() => !pDiag.Visible));
            }
        }

        private static bool Until(Func<bool> pCondition)
        {
            Stopwatch pWatch = Stopwatch.StartNew();
            while (!pCondition() && pWatch.ElapsedMilliseconds < 10000)
                Thread.Sleep(50);
            return pCondition();
        }
    }
}
