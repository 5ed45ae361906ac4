namespace Bratatra.dQ.Client.Commands
{
    using System;
    using System.Reflection;
    using System.Windows.Input;
    using Bratatra.dQ.Client.Authentication;
    using Bratatra.dQ.Client.Branding;

    /// <summary>
    /// Go to the quarantine folder for the Outlook client.
    /// </summary>
    internal class GoToQTCommand : DqCommandBase
    {
        /// <summary>
        /// Gets Label for the command
        /// </summary>
        public override string Label
        {
            // The label is the unread count of the quarantine folder, so it changes as that count
            // changes.
            get { return ClientManager.This.QtFolder.UnRead.ToString(); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GoToQTCommand"/> class.
        /// </summary>
        public GoToQTCommand()
        {
            this._icon = CommandImages.GoToFolder;
            this._iconLarge = CommandImages.GoToFolderLarge;
            this._tooltip = Properties.Resources.TooltipGoToDqFolder;

            // Tooltip refreshes are driven by these events.
            AuthenticationManager.This.AuthenticationChanged += this.HandleAuthenticationChanged;
            LicenseManager.This.LicenseChanged += this.HandleLicenseChanged;

            this.EnableType = EnableType.All;
            // Adds QtUnRead to the update triggers so the unread-count label is redrawn.
            this.UpdateUIType |= UpdateUIType.QtUnRead;
        }

        /// <summary>
        /// Invokes the Form for the login
        /// </summary>
        /// <param name="pObject">This parameter is not used.</param>
        protected override void DoExecute(object pObject)
        {
            // Forced refresh connection
            if (Keyboard.IsKeyDown(Key.LeftCtrl) && Keyboard.IsKeyDown(Key.LeftShift))
            {
                // The Ctrl+Shift path only reauthenticates when connected; otherwise the click
                // does nothing.
                if (ConnectionManager.This.Connected == true)
                {
                    // Hosted brand : force resend one time password
                    var xmlConfig = System.Configuration.ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);
                    // A missing Brand setting yields null, which takes the manual authentication
                    // branch.
                    var branding = (xmlConfig.AppSettings.Settings["Brand"] == null) ? null : xmlConfig.AppSettings.Settings["Brand"].Value;

                    // Compared lower-cased, so the Brand value matches in any letter case.
                    if (branding != null && branding.ToLower() == "vircomhosted")
                    {
                        AuthenticationManager.This.ForceEmailResend();
                    }
                    else
                    {
                        AuthenticationManager.This.DoManuallyAuthenticate(null);
                    }
                }
            }
            else
            {
                // A plain click only switches Outlook to the quarantine folder.
                ClientManager.This.QtFolder.SetAsCurrentFolder();
            }
        }

        /// <summary>
        /// Handles the authentication changed.
        /// </summary>
        /// <param name="pAuthenticationManager">The authentication manager.</param>
        private void HandleAuthenticationChanged(AuthenticationManager pAuthenticationManager)
        {
            this.UpdateTooltip();
        }

        /// <summary>
        /// Handles the license changed.
        /// </summary>
        /// <param name="pLicenseManager">The license manager.</param>
        private void HandleLicenseChanged(LicenseManager pLicenseManager)
        {
            this.UpdateTooltip();
        }

        /// <summary>
        /// Updates the tooltip.
        /// </summary>
        private void UpdateTooltip()
        {
            string tip = Properties.Resources.TooltipGoToDqFolder;
            string extend = " ({0}){1}[{2}]";
            string clientVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

            this.Tooltip = tip + string.Format(extend,
                                clientVersion,
                                    (LicenseManager.This.IsLicensed == true) ? " + " : " --- ",
                                        AuthenticationManager.This.CurrentState.Credentials.UserName);
        }
    }
}
