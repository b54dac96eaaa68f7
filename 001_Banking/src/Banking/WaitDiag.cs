/*
 * Shows a wait dialog, with an animated image beside a message, on its own background thread so
 * the creating thread can keep working. The constructor starts that thread, and the thread runs
 * the form modally. changeLabel updates the message and kill closes the form, both marshalling
 * onto the form's thread when called from another one. kill first blocks until the form has been
 * shown, so it never tries to close a form whose window does not exist yet.
 */
using System.Windows.Forms;

namespace Banking
{
    public class SulWaitDiag : Form
    {
        private System.Windows.Forms.Label PromptLabel;
        private System.Windows.Forms.PictureBox pictureBoxWait;
        /// <summary>
        /// Set once by the Shown event; kill waits on it.
        /// </summary>
        private readonly System.Threading.ManualResetEvent shownEvent = new System.Threading.ManualResetEvent(false);

        public SulWaitDiag(string pText, string pHeaderText)
        {
            InitializeComponent();
            // A null or empty header falls back to a fixed title.
            this.Text = string.IsNullOrEmpty(pHeaderText) ? "Lordalia" : pHeaderText;
            PromptLabel.Text = pText;
            this.Shown += delegate { shownEvent.Set(); };
            // IsBackground lets the process exit while the dialog is still open.
            new System.Threading.Thread(new System.Threading.ThreadStart(ShowForm)) { IsBackground = true }.Start();
            Application.DoEvents();
        }

        private void ShowForm()
        {
            ShowDialog();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.PromptLabel = new System.Windows.Forms.Label();
            this.pictureBoxWait = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxWait)).BeginInit();
            this.SuspendLayout();
            this.PromptLabel.BackColor = System.Drawing.Color.White;
            this.PromptLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.PromptLabel.Location = new System.Drawing.Point(68, 9);
            this.PromptLabel.Name = "PromptLabel";
            this.PromptLabel.Size = new System.Drawing.Size(214, 50);
            this.PromptLabel.TabIndex = 0;
            this.PromptLabel.Text = "label";
            this.PromptLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.pictureBoxWait.Image = Banking.Properties.Resources.Wait2;
            this.pictureBoxWait.Location = new System.Drawing.Point(12, 9);
            this.pictureBoxWait.Name = "pictureBoxWait";
            this.pictureBoxWait.Size = new System.Drawing.Size(50, 50);
            this.pictureBoxWait.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBoxWait.TabIndex = 1;
            this.pictureBoxWait.TabStop = false;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(294, 68);
            this.ControlBox = false;
            this.Controls.Add(this.pictureBoxWait);
            this.Controls.Add(this.PromptLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Location = new System.Drawing.Point(250, 250);
            this.MinimizeBox = false;
            this.Name = "SulWaitDiag";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "SulWaitDiag";
            this.TopMost = true;
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxWait)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Change the label text on the form
        /// </summary>
        /// <param name="pText">The text to change label to</param>
        public void changeLabel(string pText)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new System.Windows.Forms.MethodInvoker(delegate
                {
                    PromptLabel.Text = pText;
                }));
            }
            else
            {
                PromptLabel.Text = pText;
            }
            Application.DoEvents();
        }

        /// <summary>
        /// Kills the form
        /// </summary>
        public void kill()
        {
            shownEvent.WaitOne();
            if (this.InvokeRequired)
            {
                this.Invoke(new System.Windows.Forms.MethodInvoker(delegate
                {
                    this.Close();
                }));
            }
            else
            {
                this.Close();
            }
        }
    }
}
