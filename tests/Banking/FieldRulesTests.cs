/*
 * Works BankControl's fields directly, with no bank service behind it. One test fills merchant,
 * user group, amount and device in turn and reads whether Request Payment is enabled. The other
 * gives two text boxes SulValidateText rules and feeds them characters through Type. The form is
 * shown first so the boxes have window handles before any message reaches them.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Banking;
using Xunit;

namespace Tests.Banking
{
    // What BankControl lets through before a payment.
    public class FieldRulesTests
    {
        [Fact]
        public void ProcessIsEnabledOnlyWithMerchantUserGroupAmountAndDevice()
        {
            using (BankControl pControl = new BankControl())
            {
                // Controls are looked up by name in BankControl's own collection, so a renamed
                // field gives null here rather than a compile error.
                Control pMerchant = pControl.Controls["textBoxMerchantName"], pGroup = pControl.Controls["textBoxUserGroup"], pAmount = pControl.Controls["textBoxAmount"];
                ComboBox pDevice = (ComboBox)pControl.Controls["comboBoxDevice"];
                Button pProcess = (Button)pControl.Controls["buttonProcess"];

                pMerchant.Text = "Merchant";
                pGroup.Text = "UG";
                pDevice.Items.Add("Miura 123");
                pDevice.SelectedIndex = 0;
                Assert.False(pProcess.Enabled);         // no amount yet
                pAmount.Text = "10.00";
                Assert.True(pProcess.Enabled);

                pMerchant.Text = "";
                pAmount.Text = "11.00";                 // the rule runs when the amount or the device changes
                Assert.False(pProcess.Enabled);
                pMerchant.Text = "Merchant";
                pGroup.Text = "";
                pAmount.Text = "12.00";
                Assert.False(pProcess.Enabled);
                pGroup.Text = "UG";
                pAmount.Text = "13.00";
                Assert.True(pProcess.Enabled);
                // Setting the index to -1 clears the selection, which counts as a device change,
                // so the rule runs again and turns the button off.
                pDevice.SelectedIndex = -1;
                Assert.False(pProcess.Enabled);
            }
        }

        [Fact]
        public void ValidateTextDropsWhatItDoesNotAllowAndStopsAtTheLength()
        {
            using (Form pForm = new Form())
            {
                TextBox pAmount = new TextBox(), pReference = new TextBox();
                pForm.Controls.Add(pAmount);
                pForm.Controls.Add(pReference);
                pForm.Show();
                // as LoadAll sets up the amount, and a reference where ",," is the comma itself
                SulValidateText.initialise(pAmount, 9, "0-9,.", true);
                SulValidateText.initialise(pReference, 150, "A-Z,0-9,,,-", true);

                // Trace for the amount: in "0-9,." a single comma separates the parts, so digits
                // and the point pass. The x and the comma are dropped, giving 123.4567890, and the
                // length of 9 cuts it to 123.45678. In the reference the lower-case c is dropped.
                Type(pAmount, "1x2,3.4567890");
                Type(pReference, "AB,1-c");
                Assert.Equal("123.45678", pAmount.Text);
                Assert.Equal("AB,1-", pReference.Text);
            }
        }

        // A key typed into the box: the WM_CHAR message a keyboard sends it.
        private static void Type(TextBox pBox, string pText)
        {
            // WndProc is protected, so it is fetched by reflection; invoking it with a built
            // message sends each character the way a real key press arrives.
            MethodInfo pWndProc = typeof(TextBox).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (char c in pText)
                pWndProc.Invoke(pBox, new object[] { Message.Create(pBox.Handle, 0x0102, (IntPtr)c, IntPtr.Zero) });
        }
    }
}
