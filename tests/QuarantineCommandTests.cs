using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using Bratatra.dQ.Client;
using Bratatra.dQ.Client.Authentication;
using Xunit;

namespace Bratatra.Framework.Tests
{
    /// <summary>
    /// The add-in started in this process by the host, as Outlook starts it, signed in to the
    /// quarantine server: the commands behind the licence run here, with the test's own call to set
    /// the licence.
    /// </summary>
    public class AddInFixture : IDisposable
    {
        private readonly StringBuilder _serverOutput = new StringBuilder();
        private readonly List<ServiceHost> _serverHosts;
        private readonly OutlookHost.Host _host;
        private StringWriter _hostOutput = new StringWriter();
        private int _mails;

        public string DataFolder { get; private set; }
        public string MailDrop { get; private set; }

        public string ServerOutput { get { lock (_serverOutput) return _serverOutput.ToString(); } }

        public AddInFixture()
        {
            string lBin = AppDomain.CurrentDomain.BaseDirectory;
            string lFolder = Path.Combine(Path.GetTempPath(), "dq-" + Guid.NewGuid().ToString("N"));
            DataFolder = Path.Combine(lFolder, "data");
            MailDrop = Path.Combine(lFolder, "maildrop");
            HostSession.CopyFolder(HostSession.SampleData, DataFolder);
            // The add-in's own settings, store and WCF configuration start afresh.
            File.Copy(Path.Combine(lBin, "..", "..", "..", "..", "Bratatra.dQ.Client", "Client_dQ.dll.config"), Path.Combine(lBin, "Client_dQ.dll.config"), true);
            string lStorage = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Bratatra", "directQuarantine");
            if (Directory.Exists(lStorage))
                foreach (string lFile in Directory.GetFiles(lStorage).Where(lFile => !lFile.EndsWith(".log")))
                    File.Delete(lFile);

            _serverHosts = QuarantineServer.Program.Open(new QuarantineServer.Store(DataFolder, MailDrop, "http://127.0.0.1:8732/", new ServerWriter(_serverOutput)), 8732);
            string lSid = "S-1-5-21-" + Math.Abs(lFolder.GetHashCode());
            OutlookHost.Host.Install(lSid);
            System.Reflection.Assembly.Load("Bratatra.Framework.Office.SharedAddinRegistration").GetType("Bratatra.Framework.Office.SharedAddinRegistration.AddinRegistration").GetMethod("Main", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .Invoke(null, new object[] { new[] { Path.Combine(lBin, "Client_dQ.dll"), "Bratatra", lSid } });

            // Notices show in balloons, which do not block the UI thread.
            Bratatra.Framework.Core.Configuration.ConfigurationInterop.SetSettingValue("Bratatra.Framework.Notify.NotifyMode", "Balloon", false);
            _host = new OutlookHost.Host(_hostOutput);
            NotifyTests.RunOnDispatcher(() => _host.Start(HostSession.User, lSid, MailDrop, Path.Combine(lFolder, "outlook")));
            WaitFor(() => ServerOutput.Contains("sendAuthenticationEmail"));
            Run("sendreceive");
            WaitFor(() => AuthenticationManager.This.CurrentState.Authenticated);
            // The first synchronisation pages through the sample quarantine until it is complete.
            WaitFor(() => true.Equals(Bratatra.Framework.Core.Configuration.ConfigurationInterop.GetSettingValue("directQuarantine.Server.IsFirstTimeSyncFinished")), 120);
        }

        public static void WaitFor(Func<bool> pCondition, int pSeconds = 60)
        {
            DateTime lEnd = DateTime.Now.AddSeconds(pSeconds);
            bool lDone;
            while (!(lDone = pCondition()) && DateTime.Now < lEnd)
                Thread.Sleep(200);
            Assert.True(lDone, "waited for " + pCondition.Method.Name);
        }

        /// <summary>
        /// Runs a host command on the UI thread and returns what it printed.
        /// </summary>
        public string Run(string pCommand)
        {
            string lOutput = null;
            NotifyTests.RunOnDispatcher(() =>
            {
                _hostOutput.GetStringBuilder().Clear();
                _host.Run(pCommand);
                lOutput = _hostOutput.ToString();
            });
            return lOutput;
        }

        /// <summary>
        /// Puts a mail into the user's quarantine on the server, lets the add-in synchronise it
        /// (entering the quarantine folder asks for a sync) and returns its number in the folder.
        /// </summary>
        public int Quarantine(string pSubject, string pFrom, string pCategory, string pConfidence = "High")
        {
            int lMail = Interlocked.Increment(ref _mails);
            File.WriteAllText(Path.Combine(DataFolder, HostSession.User, "t" + lMail + ".eml"), string.Format(
                "From: {0}\r\nTo: {1}\r\nSubject: {2}\r\nDate: {3:r}\r\nX-dQ-Category: {4}\r\nX-dQ-Confidence: {5}\r\nContent-Type: text/html\r\n\r\n<p>{2} body</p>\r\n",
                pFrom, HostSession.User, pSubject, DateTime.UtcNow.AddMinutes(lMail), pCategory, pConfidence));
            WaitFor(() =>
            {
                Run("switch user1@example.com/Inbox");
                Run("switch Bratatra/directQuarantine");
                Thread.Sleep(1000);
                return Run("items").Contains(pSubject);
            });
            return Items().IndexOf(pSubject) + 1;
        }

        /// <summary>
        /// Delivers a normal mail to the user's Inbox through the mail drop and returns its number
        /// there, with the Inbox the current folder.
        /// </summary>
        public int Deliver(string pSubject, string pFrom)
        {
            File.WriteAllText(Path.Combine(MailDrop, Guid.NewGuid().ToString("N") + ".eml"), string.Format(
                "From: {0}\r\nTo: {1}\r\nSubject: {2}\r\nContent-Type: text/plain\r\n\r\n{2} body\r\n", pFrom, HostSession.User, pSubject));
            Run("sendreceive");
            Run("switch user1@example.com/Inbox");
            Assert.Contains(pSubject, Items());
            return Items().IndexOf(pSubject) + 1;
        }

        public List<string> Items()
        {
            return Run("items").Split('\n').Where(lLine => lLine.Contains(" | from: ")).Select(lLine => lLine.Substring(lLine.IndexOf(". ") + 2, lLine.IndexOf(" | from: ") - lLine.IndexOf(". ") - 2)).ToList();
        }

        /// <summary>
        /// The test's own call: the licence server refuses, so tests of what lies behind the licence
        /// set the licence state themselves.
        /// </summary>
        public void License()
        {
            // A synchronisation asks the licence server again, so it must be over first.
            string lOutput;
            do
            {
                lOutput = ServerOutput;
                Thread.Sleep(3000);
            }
            while (lOutput != ServerOutput);
            LicenseManager.This.IsLicensed = true;
            WaitFor(() => LicenseManager.This.IsLicensed == true);
            Run("folders");
        }

        /// <summary>
        /// Runs the command behind the licence until it took effect: the add-in asks the licence
        /// server again on its own timer, so the licence is set again before each try.
        /// </summary>
        public void Licensed(string pSelection, string pCommand, Func<bool> pDone)
        {
            WaitFor(() =>
            {
                License();
                if (pSelection != null)
                    Run("select " + pSelection);
                Run(pCommand);
                DateTime lEnd = DateTime.Now.AddSeconds(15);
                while (DateTime.Now < lEnd && !pDone())
                    Thread.Sleep(250);
                return pDone();
            }, 120);
        }

        public void Dispose()
        {
            _serverHosts.ForEach(lHost => lHost.Close());
            Run("quit");
        }

        private class ServerWriter : StringWriter
        {
            private readonly StringBuilder _output;
            public ServerWriter(StringBuilder pOutput) { _output = pOutput; }
            public override void WriteLine(string pValue) { lock (_output) _output.AppendLine(pValue); }
        }
    }

    public class QuarantineCommandTests : IClassFixture<AddInFixture>
    {
        private readonly AddInFixture _addIn;

        public QuarantineCommandTests(AddInFixture pAddIn)
        {
            _addIn = pAddIn;
        }

        [Fact]
        public void ReleaseDeliversTheMailAndRemovesItFromTheQuarantine()
        {
            int lMail = _addIn.Quarantine("Release me", "sender@release.example", "PlainSpam");
            _addIn.License();
            _addIn.Run("select " + lMail);
            Assert.Contains("ReleaseCommand | label: Release | screentip: Release | visible: True | enabled: True", _addIn.Run("menu item"));
            // The body, fetched on selection, is waited for first: a release overlapping that fetch
            // can wait for its timeout under Mono (issue 20, a Mono fault).
            _addIn.Licensed(null, "select " + lMail, () => _addIn.Run("body " + lMail).Contains("<p>Release me body</p>"));

            _addIn.Licensed(lMail.ToString(), "menuclick item ReleaseCommand", () => _addIn.ServerOutput.Contains("ReleaseOnly: Success"));
            AddInFixture.WaitFor(() => !_addIn.Items().Contains("Release me"));
            _addIn.Run("sendreceive");
            Assert.Contains("Release me", _addIn.Run("items user1@example.com/Inbox"));
        }

        [Fact]
        public void CategoriesTheRulesForbidCannotBeReleased()
        {
            int lClean = _addIn.Quarantine("Clean pass", "partner@clean.example", "CleanPass");
            _addIn.License();
            _addIn.Run("select " + lClean);
            Assert.Contains("ReleaseCommand | label: Release | screentip: Release | visible: True | enabled: False", _addIn.Run("menu item"));
        }

        [Fact]
        public void ReportAsSpamSendsTheMailToTheReportAddressAndDeletesIt()
        {
            int lMail = _addIn.Deliver("Spam to report", "spammer@report.example");
            string lReport = null;
            _addIn.Licensed(lMail.ToString(), "menuclick item ReportAsSpamCommand", () => (lReport = Directory.GetFiles(_addIn.MailDrop).Select(File.ReadAllText).FirstOrDefault(lText => lText.Contains("reportspam@bratatra.example"))) != null);
            Assert.Contains("Spam to report", lReport);
            Assert.Contains("Content-Disposition: attachment", lReport);
            Assert.Contains("Spam to report", _addIn.Run("items user1@example.com/Deleted Items"));
        }

        [Fact]
        public void SelectingAQuarantinedMailFetchesItsBody()
        {
            int lMail = _addIn.Quarantine("Read my body", "writer@body.example", "PlainSpam");
            _addIn.Licensed(null, "select " + lMail, () => _addIn.Run("body " + lMail).Contains("<p>Read my body body</p>"));
            Assert.Contains("attachment: Attachments.htm", _addIn.Run("body " + lMail));
        }

        [Fact]
        public void TheInventoryReachesTheServer()
        {
            _addIn.Licensed(null, "folders", () =>
            {
                NotifyTests.RunOnDispatcher(() => ClientManager.This.UpdateInventory());
                Thread.Sleep(3000);
                return _addIn.ServerOutput.Contains("updateInventory user1@example.com: version 3.0.314.24025, Outlook 16.0.0.0");
            });
        }

        [Fact]
        public void EmptyingTheQuarantineDeletesItsMailsHereAndOnTheServer()
        {
            _addIn.Quarantine("Empty me", "someone@empty.example", "PlainSpam");
            _addIn.Licensed(null, "menuclick folder EmptyQuarantineCommand", () => _addIn.Items().Count == 0);
            AddInFixture.WaitFor(() => Directory.GetFiles(Path.Combine(_addIn.DataFolder, HostSession.User), "*.eml").Length == 0);
        }
    }
}
