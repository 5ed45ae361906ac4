/*
 * Holds the tri-state license flag for the client as a lazily created singleton. CheckLicense
 * fills the flag from a server property, or sets it unconditionally for the SpamReporter brand or
 * cloud. Each real change to IsLicensed is logged, and LicenseChanged is then queued on the client
 * dispatcher. Subscribers therefore run later, on the dispatcher thread, and not inside the
 * setter's lock.
 */
using System;
using Bratatra.dQ.DataContracts;
using Bratatra.dQ.Client.ModusQuarantine;
using Bratatra.dQ.Client.Extensions;
using System.ServiceModel;
using Bratatra.Framework.Core.Log.Interface;
using Bratatra.Framework.Core.Public.WCF.ClientBase;
using System.Security.Cryptography.X509Certificates;

namespace Bratatra.dQ.Client.Authentication
{
    internal sealed class LicenseManager
    {
        readonly object _lockObject = new object();

        public delegate void LicenseManagerDelegate(LicenseManager pLicenseManager);
        static readonly Lazy<LicenseManager> _this = new Lazy<LicenseManager>(() => { return new LicenseManager(); });

        private LicenseManager() { }

        public static LicenseManager This { get { return _this.Value; } }

        public event LicenseManagerDelegate LicenseChanged;

        /// <summary>
        /// null means not yet determined. It stays null until CheckLicense succeeds once.
        /// </summary>
        bool? _isLicensed = null;
       
        internal bool? IsLicensed
        {
            get
            {
                lock (_lockObject)
                    return _isLicensed;
            }
            set
            {
                lock (_lockObject)
                {
                    // Assigning the current value is a no-op, so no event is queued.
                    if (_isLicensed == value)
                        return;

                    _isLicensed = value;

                    if (_isLicensed == false)
                        LogManager.This.PostInfo(LogCategoryType.License, $"The dQ license is not valid");

                    HandleLicenseChanged();
                }
            }
        }

        public void Dispose()
        {
            // Writes the field directly, bypassing the setter, so no log entry or LicenseChanged
            // event results.
            _isLicensed = false;
        }

        void HandleLicenseChanged()
        {
            LogManager.This.PostDebug(LogCategoryType.Network, $"HandleLicenseChanged, Licensed: {_isLicensed}");
            // BeginInvoke returns at once. Handlers read IsLicensed later, which may already hold
            // a newer value.
            ClientManager.This.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
            {
                LicenseChanged?.Invoke(this);
            }));
        }

        public void CheckLicense()
        {
            LogManager.This.PostDebug(LogCategoryType.Network, $"CheckLicense");

            try
            {
                if (ClientManager.SettingBrand == Branding.BrandType.SpamReporter
                    || ClientManager.IsSpamReporterCloud)
                {
                    IsLicensed = true;
                    return;
                }

                var value = ServerPropertiesAccessor.GetString(ServerProperty.License);
                bool license;
                // bool.TryParse accepts only "True" or "False" in any case, with surrounding
                // whitespace. Any other text, or null, leaves IsLicensed unchanged and logs an
                // error.
                if (bool.TryParse(value, out license) == true)
                    IsLicensed = license;
                else
                    LogManager.This.PostError(LogCategoryType.Network, $"CheckLicense, Output format error, input value: {value}");

                // After a failed parse this logs False, even though IsLicensed keeps its earlier
                // value.
                LogManager.This.PostDebug(LogCategoryType.Network, $"CheckLicense, Licensed: {license}");
            }
            catch (CommunicationException e)
            {
                // Both catch blocks only log, so a failed check leaves IsLicensed as it was.
                LogManager.This.PostError(LogCategoryType.Command, $"Communication Exception while retrieving license from dqSercer", e);
            }
            catch (Exception e)
            {
                LogManager.This.PostError(LogCategoryType.Network, $"Failed to retrieve license from dQ Server", e);
            }
        }
    }
}
