/*
 * Holds two server-driven feature flags, report-as-spam and release-and-report, as a lazily
 * created singleton. GetServerOptions sets them, forced for the SpamReporter brand or cloud and
 * read from server properties otherwise. Each actual change queues PciComplianceChanged on the
 * client dispatcher, so listeners run later on that thread. Unlike LicenseManager, the setters
 * take no lock.
 */
using Bratatra.dQ.Client.Branding;
using Bratatra.dQ.DataContracts;
using System;
using Bratatra.Framework.Core.Log.Interface;
using Bratatra.dQ.Client.Commands;
using Bratatra.dQ.Client.Extensions;

namespace Bratatra.dQ.Client
{
    class PciComplianceManager : IDisposable
    {
        public delegate void PciComplianceManagerDelegate(PciComplianceManager pPciComplianceManager);
        static readonly Lazy<PciComplianceManager> _this = new Lazy<PciComplianceManager>(() => { return new PciComplianceManager(); });

        private PciComplianceManager() { }

        public static PciComplianceManager This { get { return _this.Value; } }
        public event PciComplianceManagerDelegate PciComplianceChanged;

        /// <summary>
        /// Both flags start as null, meaning unknown, until GetServerOptions runs.
        /// </summary>
        bool? _isReportAsSpamEnabled = null;
        bool? _isReleaseAndReportEnabled = null;


        internal bool? IsReportAsSpamEnabled
        {
            get
            {
                return _isReportAsSpamEnabled;
            }
            set
            {
                // Assigning an equal value raises nothing. An update that changes both flags
                // queues two events.
                if (_isReportAsSpamEnabled == value)
                    return;

                _isReportAsSpamEnabled = value;
                HandlePciComplianceChanged();
            }
        }

        internal bool? IsReleaseAndReportEnabled
        {
            get
            {
                return _isReleaseAndReportEnabled;
            }
            set
            {
                if (_isReleaseAndReportEnabled == value)
                    return;

                _isReleaseAndReportEnabled = value;
                HandlePciComplianceChanged();
            }
        }


        void HandlePciComplianceChanged()
        {
            ClientManager.This.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
            {
                PciComplianceChanged?.Invoke(this);
            }));
        }

        public void GetServerOptions()
        {
            //Set PCI Options
            if (ClientManager.SettingBrand == BrandType.SpamReporter
                    || ClientManager.IsSpamReporterCloud)
            {
                // The SpamReporter brand or cloud always allows report-as-spam and never allows
                // release-and-report, whatever the server says.
                IsReportAsSpamEnabled = true;
                IsReleaseAndReportEnabled = false;
            }
            else
            {
                bool enabled = false;
                // The bool returned by TryGetBool is not checked. Each flag takes whatever value
                // is written to enabled.
                ServerPropertiesAccessor.TryGetBool(ServerProperty.IsReportSpamEnabled, out enabled);
                IsReportAsSpamEnabled = enabled;

                enabled = false;
                ServerPropertiesAccessor.TryGetBool(ServerProperty.IsReleaseAndReportEnabled, out enabled);
                IsReleaseAndReportEnabled = enabled;
            }
        }

        public void Dispose()
        {
            // Only report-as-spam is reset, and it bypasses the setter, so no PciComplianceChanged
            // is raised.
            _isReportAsSpamEnabled = false;
        }
    }
}
