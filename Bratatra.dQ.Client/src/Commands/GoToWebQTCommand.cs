/*
 * Opens the web quarantine in the user's browser. The constructor enables the command only when
 * connected and authenticated, and for Spam Reporter brands it takes the label and tooltip from
 * the WebQTLabel app setting. OnExec chooses the address from the brand: the WebQTDomain setting
 * or a fixed default for the Spam Reporter brand, the setting or the server for the cloud variant,
 * and the server for every other brand. It then rejects an empty address or one that is not
 * exactly one http or https address, returning Error432, before launching it.
 */
namespace Bratatra.dQ.Client.Commands
{
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    using Bratatra.dQ.Client.Branding;
    using Bratatra.dQ.Client.Extensions;
    using Bratatra.dQ.Client.ModusQuarantine;
    using Bratatra.dQ.Client.Properties;
    using Bratatra.dQ.DataContracts;
    using Bratatra.Framework.Core.Log.Interface;

    /// <summary>
    /// Launces the web quarantine with URL received from server.
    /// </summary>
    internal class GoToWebQTCommand : ModusCommandBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GoToWebQTCommand"/> class.
        /// </summary>
        public GoToWebQTCommand()
        {
            // Plain assignment replaces any enable flags set by the base constructor instead of
            // adding to them.
            this.EnableType = EnableType.Connected | EnableType.Authenticated;
            this._icon = Branding.Resources.Logo;
            this._iconLarge = Branding.Resources.LogoLarge;
            this._tooltip = Properties.Resources.TooltipGoToWebQt;

            // the Spam Reporter brands take the label from the configuration.
            if (ClientManager.SettingBrand == BrandType.SpamReporter ||
                ClientManager.IsSpamReporterCloud)
            {
                System.Configuration.Configuration config = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Reflection.Assembly.GetExecutingAssembly().Location);

                // A missing key or a blank value leaves both label and tooltip empty, overriding
                // the resource tooltip assigned above.
                if (config.AppSettings.Settings["WebQTLabel"] == null || string.IsNullOrWhiteSpace(config.AppSettings.Settings["WebQTLabel"].Value))
                {
                    this._tooltip = this._labelText = "";
                }
                else
                {
                    this._tooltip = this._labelText = config.AppSettings.Settings["WebQTLabel"].Value;
                }
            }
        }

        /// <summary>
        /// Executes the specified p client.
        /// </summary>
        /// <param name="pClient">The client.</param>
        /// <returns>
        /// Server response the GoToWebQTCommand
        /// </returns>
        protected override ServerResponse OnExec(IModusQuarantine pClient)
        {
            string url;

            // The Spam Reporter brand is tested first, so if the cloud flag is also set this
            // branch wins and the server is never asked for the address.
            if (ClientManager.SettingBrand == BrandType.SpamReporter)
            {
                System.Configuration.Configuration config = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Reflection.Assembly.GetExecutingAssembly().Location);

                if (config.AppSettings.Settings["WebQTDomain"] == null || string.IsNullOrWhiteSpace(config.AppSettings.Settings["WebQTDomain"].Value))
                {
                    url = "https://www.spamreporter.example";
                }
                else
                {
                    url = config.AppSettings.Settings["WebQTDomain"].Value;
                }
            }
            else if (ClientManager.IsSpamReporterCloud)
            {
                System.Configuration.Configuration config = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Reflection.Assembly.GetExecutingAssembly().Location);

                // Unlike the branch above, the cloud variant falls back to asking the server
                // rather than to a fixed address.
                if (config.AppSettings.Settings["WebQTDomain"] == null || string.IsNullOrWhiteSpace(config.AppSettings.Settings["WebQTDomain"].Value))
                {
                    url = pClient.GetWebQuarantineURL(this._credentials.Token, this._credentials.UserName);
                }
                else
                {
                    url = config.AppSettings.Settings["WebQTDomain"].Value;
                }
            }
            else
            {
                url = pClient.GetWebQuarantineURL(this._credentials.Token, this._credentials.UserName);
            }

            LogManager.This.PostDebug(LogCategoryType.Command, "URL: " + url);

            // Only an exactly empty string is caught here; anything else goes on to the syntax
            // check.
            if (url == string.Empty)
            {
                LogManager.This.PostError(LogCategoryType.Command, "Cannot browse to WebQT: Empty URL");
                return ServerResponse.Error432;
            }

            // if the URL does not respect the syntax defined by the W3cSpec we can conclude that it is not the one we are looking for
            // this should be detected and response returned as error

            Regex reg = new Regex(@"(((https?)://)(%[0-9A-Fa-f]{2}|[-()_.!~*';/?:@&=+$,A-Za-z0-9])+)([).!';/?:,])?", RegexOptions.IgnoreCase);
            MatchCollection match = reg.Matches(url);

            // A count of 1 is the only accepted outcome: zero means no http or https address was
            // found, and two or more means the string holds several, as in two addresses separated
            // by a space.
            if (match.Count != 1)
            {
                LogManager.This.PostError(LogCategoryType.Command, "Cannot browse to WebQT: Syntax error - URL: " + url);
                return ServerResponse.Error432;
            }

            // The whole configured or returned string is launched, not just the matched part,
            // using the shell's default handler for the address.
            System.Diagnostics.Process.Start(url);

            return ServerResponse.Success;
        }
    }
}
