/*
 * A modal dialog that collects a user name and password and, once closed, exposes them as
 * Credentials. The constructor builds the layout, and OnFormClosed fills Credentials, so callers
 * read it after the dialog has returned. When pIsFirstTime is false, the user name label also says
 * the last attempt was refused.
 */
using System.Windows.Forms;
using Bratatra.dQ.Client.Authentication.Credential;

namespace Bratatra.dQ.Client.UI
{
    /// <summary>
    /// Asks the user for the user name and password of the quarantine.
    /// </summary>
    internal class AuthenticateForm : Form
    {
        private readonly TextBox _userName = new TextBox { Dock = DockStyle.Top };
        private readonly TextBox _password = new TextBox { Dock = DockStyle.Top, UseSystemPasswordChar = true };

        /// <summary>
        /// The credentials entered, or null when the user cancelled.
        /// </summary>
        public Credentials Credentials { get; private set; }

        /// <param name="pUserName">The user name to start with.</param>
        /// <param name="pIsFirstTime">False when the last credentials were refused.</param>
        public AuthenticateForm(string pUserName, bool pIsFirstTime)
        {
            Text = Branding.Resources.ProductName;
            Width = 360;
            Height = 170;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            _userName.Text = pUserName;

            // Setting DialogResult on each button makes a click close the dialog with that result,
            // with no click handlers.
            Button lOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Right };
            Button lCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
            Panel lButtons = new Panel { Dock = DockStyle.Bottom, Height = 28 };
            lButtons.Controls.Add(lOk);
            lButtons.Controls.Add(lCancel);
            // Enter and Esc then act as OK and Cancel.
            AcceptButton = lOk;
            CancelButton = lCancel;

            // Docked controls are added from the bottom up, because WinForms docks the last-added
            // one first; on screen the order reads label, user name, label, password.
            Controls.Add(_password);
            Controls.Add(new Label { Text = "Password", Dock = DockStyle.Top });
            Controls.Add(_userName);
            Controls.Add(new Label { Text = pIsFirstTime ? "User name" : "Wrong user name or password. User name", Dock = DockStyle.Top, AutoSize = true });
            Controls.Add(lButtons);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Credentials are built only on OK; Cancel, Esc or any other close leaves them null.
            Credentials = DialogResult == DialogResult.OK ? new Credentials(_userName.Text, _password.Text) : null;
            base.OnFormClosed(e);
        }
    }
}
