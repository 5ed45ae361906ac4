using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using Xunit;

namespace Bratatra.Framework.Tests
{
    /// <summary>
    /// The program as a user runs it: the quarantine server on the sample data, the add-in installed
    /// (in a folder of its own, so its settings and store are this session's) and registered for a
    /// user, and the Outlook host started on it, answering typed commands.
    /// </summary>
    public class HostSession : IDisposable
    {
        public const string User = "user1@example.com";
        private static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string SampleData = Path.Combine(Bin, "..", "..", "..", "..", "stubs", "QuarantineServer", "SampleData");

        private readonly StringBuilder _serverOutput = new StringBuilder();
        private List<ServiceHost> _serverHosts;
        private Process _host;

        public string Folder { get; private set; }
        public string Sid { get; private set; }
        public string AddInFolder { get { return Path.Combine(Folder, "addin"); } }
        public string DataFolder { get { return Path.Combine(Folder, "data"); } }
        public string MailDrop { get { return Path.Combine(Folder, "maildrop"); } }

        /// <summary>
        /// What the server printed, a line a call.
        /// </summary>
        public string ServerOutput { get { lock (_serverOutput) return _serverOutput.ToString(); } }

        public HostSession(string pBrand = "Bratatra", bool pServer = true)
        {
            Folder = Path.Combine(Path.GetTempPath(), "dq-" + Guid.NewGuid().ToString("N"));
            Sid = "S-1-5-21-" + Math.Abs(Folder.GetHashCode());
            Directory.CreateDirectory(AddInFolder);
            foreach (string lFile in Directory.GetFiles(Bin))
                File.Copy(lFile, Path.Combine(AddInFolder, Path.GetFileName(lFile)));
            string lConfig = Path.Combine(AddInFolder, "Client_dQ.dll.config");
            File.WriteAllText(lConfig, File.ReadAllText(lConfig).Replace("key=\"Brand\" value=\"Bratatra\"", "key=\"Brand\" value=\"" + pBrand + "\""));

            CopyFolder(SampleData, DataFolder);
            if (pServer)
                StartServer();
            Mono("OutlookHost.exe", "install", Sid);
            Mono("Bratatra.Framework.Office.SharedAddinRegistration.exe", Path.Combine(AddInFolder, "Client_dQ.dll"), pBrand, Sid);
        }

        public void StartServer()
        {
            QuarantineServer.Store lStore = new QuarantineServer.Store(DataFolder, MailDrop, "http://127.0.0.1:8732/", new ServerWriter(_serverOutput));
            _serverHosts = QuarantineServer.Program.Open(lStore, 8732);
        }

        public void StopServer()
        {
            if (_serverHosts != null)
                _serverHosts.ForEach(lHost => lHost.Close());
            _serverHosts = null;
        }

        public static void CopyFolder(string pFrom, string pTo)
        {
            Directory.CreateDirectory(pTo);
            foreach (string lFile in Directory.GetFiles(pFrom))
                File.Copy(lFile, Path.Combine(pTo, Path.GetFileName(lFile)));
            foreach (string lFolder in Directory.GetDirectories(pFrom))
                CopyFolder(lFolder, Path.Combine(pTo, Path.GetFileName(lFolder)));
        }

        private ProcessStartInfo MonoStart(string pProgram, params string[] pArguments)
        {
            ProcessStartInfo lStart = new ProcessStartInfo("mono", Path.Combine(Bin, pProgram) + " " + string.Join(" ", pArguments.Select(lArgument => "\"" + lArgument + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // The add-in's store, settings and log are the session's own.
            lStart.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(Folder, "home");
            lStart.EnvironmentVariables["MONO_IOMAP"] = "all";
            return lStart;
        }

        /// <summary>
        /// Runs a program to its end and returns what it printed.
        /// </summary>
        public string Mono(string pProgram, params string[] pArguments)
        {
            using (Process lProcess = Process.Start(MonoStart(pProgram, pArguments)))
            {
                string lOutput = lProcess.StandardOutput.ReadToEnd();
                lProcess.WaitForExit();
                return lOutput;
            }
        }

        /// <summary>
        /// Starts Outlook for the user and returns what it printed until its first prompt.
        /// </summary>
        public string Start(string pSid = null)
        {
            _host = Process.Start(MonoStart("OutlookHost.exe", User, pSid ?? Sid, MailDrop, Path.Combine(Folder, "outlook")));
            return ReadToPrompt();
        }

        private string ReadToPrompt()
        {
            StringBuilder lOutput = new StringBuilder();
            string lLine;
            while ((lLine = _host.StandardOutput.ReadLine()) != null && lLine != "> ")
                lOutput.AppendLine(lLine);
            return lOutput.ToString();
        }

        /// <summary>
        /// Runs a host command and returns what it printed.
        /// </summary>
        public string Run(string pCommand)
        {
            _host.StandardInput.WriteLine(pCommand);
            return ReadToPrompt();
        }

        /// <summary>
        /// Runs the command every second until its output passes the test, for at most the time given.
        /// </summary>
        public string RunUntil(string pCommand, Func<string, bool> pDone, int pSeconds = 90)
        {
            string lOutput = Run(pCommand);
            for (int i = 0; i < pSeconds && !pDone(lOutput); i++)
            {
                Thread.Sleep(1000);
                lOutput = Run(pCommand);
            }
            return lOutput;
        }

        /// <summary>
        /// Waits until the server printed the text the number of times given.
        /// </summary>
        public bool ServerSaid(string pText, int pTimes = 1)
        {
            for (int i = 0; i < 360 && Times(pText) < pTimes; i++)
                Thread.Sleep(250);
            return Times(pText) >= pTimes;
        }

        public int Times(string pText)
        {
            return System.Text.RegularExpressions.Regex.Matches(ServerOutput, System.Text.RegularExpressions.Regex.Escape(pText)).Count;
        }

        public string Quit()
        {
            string lOutput = Run("quit");
            // A notifier's tray icon left to the finalizer ended Outlook with a fatal error (exit code 255).
            Assert.True(_host.WaitForExit(30000) && _host.ExitCode == 0, "Outlook ended with exit code 0");
            _host = null;
            return lOutput;
        }

        public void Dispose()
        {
            if (_host != null && !_host.HasExited)
                _host.Kill();
            StopServer();
        }

        private class ServerWriter : StringWriter
        {
            private readonly StringBuilder _output;
            public ServerWriter(StringBuilder pOutput) { _output = pOutput; }
            public override void WriteLine(string pValue) { lock (_output) _output.AppendLine(pValue); }
        }
    }
}
