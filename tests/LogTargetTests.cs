/*
 * Hosts a WCF log service in this process and checks that a logged error reaches it once the log
 * mode includes the server target. The service records each message and signals an event, which
 * the test waits on before checking the list.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using Bratatra.Framework.Core;
using Bratatra.Framework.Core.Application;
using Bratatra.Framework.Core.Configuration;
using Bratatra.Framework.Core.Log.Interface;
using Xunit;

namespace Bratatra.Framework.Tests
{
    /// <summary>
    /// A ServiceHost built on a service instance, as in the test, needs the Single instance mode.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class LogService : ILogServiceContract
    {
        public readonly List<string> Messages = new List<string>();
        public readonly AutoResetEvent Posted = new AutoResetEvent(false);
        public string LogFileName { get { return null; } }
        public void PostLog(LogContent pLogContent)
        {
            // Calls arrive on WCF threads while the test polls, so each add is done under the
            // list's lock.
            lock (Messages) Messages.Add(pLogContent.Message);
            Posted.Set();
        }
        public void Dispose() { }
    }

    public class LogTargetTests
    {
        [Fact]
        public void LogToServerPostsToTheLogServiceOnceTheModeIsChanged()
        {
            LogService lService = new LogService();
            ServiceHost lHost = new ServiceHost(lService);
            lHost.AddServiceEndpoint(typeof(ILogServiceContract), new BasicHttpBinding(), "http://127.0.0.1:8732/LogService")
                .Contract.Namespace = "http://bratatra.com";
            lHost.Open();
            try
            {
                CoreApplication.InitializeCore(ApplicationType.Template, Assembly.GetExecutingAssembly());
                ConfigurationInterop.SetSettingValue("Bratatra.Framework.Log.LogToMode", LogToFactory.LogToType.LogToFile | LogToFactory.LogToType.LogToServer, false);
                Assert.Equal(LogToFactory.LogToType.LogToFile | LogToFactory.LogToType.LogToServer, ConfigurationInterop.GetSettingValue("Bratatra.Framework.Log.LogToMode"));
                string lMessage = "to server " + Guid.NewGuid();
                LogManager.This.PostLog(this, "Test", LogSeverityType.Error, lMessage);

                // Waits at most 50 rounds of 200 ms, 10 seconds in all. The event can be set by
                // some other message, so the list is checked again each round.
                for (int i = 0; i < 50 && !lService.Messages.Contains(lMessage); i++)
                    lService.Posted.WaitOne(200);
                Assert.Contains(lMessage, lService.Messages);
            }
            finally
            {
                // Puts the mode back to file-only logging, so later tests do not post to a host
                // that is closed on the next line.
                ConfigurationInterop.SetSettingValue("Bratatra.Framework.Log.LogToMode", LogToFactory.LogToType.LogToFile, false);
                lHost.Close();
            }
        }
    }
}
