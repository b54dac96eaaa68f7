/*
 * Hosts a BankControl that fills the window and ties the form's life to it, with the control's
 * size fixing the client area before the form shows. On Load the venue number from the application
 * settings and the amount go to the control; any exception from that load shows an error box and
 * ends the application. The control's close event closes the form, whatever success flag it
 * carries.
 */
using System;
using System.Configuration;
using System.Windows.Forms;

namespace Banking
{
    /// <summary>
    /// The window holding BankControl.
    /// </summary>
    public class BankForm : Form
    {
        private BankControl mBankControl;
        private decimal mAmount;

        public BankForm(decimal pAmount)
        {
            mAmount = pAmount;
            mBankControl = new BankControl();
            mBankControl.Dock = DockStyle.Fill;
            mBankControl.evDoClose += new BankControl.delDoClose(mBankControl_evDoClose);
            this.Controls.Add(mBankControl);
            this.ClientSize = mBankControl.Size;
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Lordalia";
            this.Load += new EventHandler(BankForm_Load);
        }

        private void BankForm_Load(object sender, EventArgs e)
        {
            int pVenueID;
            // A missing or non-numeric VenueID leaves pVenueID at 0.
            int.TryParse(ConfigurationManager.AppSettings["VenueID"], out pVenueID);

            try
            {
                mBankControl.LoadAll(pVenueID, mAmount, mAmount > 0);
            }
            catch (Exception pException)
            {
                MessageBox.Show(this, "Could not connect to the bank service - " + pException.Message, "Lordalia", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Application.Exit();
            }
        }

        private void mBankControl_evDoClose(bool pSuccess)
        {
            this.Close();
        }
    }
}
