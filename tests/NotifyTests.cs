/*
 * Runs one background STA thread whose dispatcher drives the host's message loop, and other tests
 * hand their UI work to it through RunOnDispatcher. The tests set the notify mode, raise notices
 * from the test thread and from another thread, then find the shown forms by their text and close
 * them on their own thread. One test takes the balloon notifier's assembly away to check that the
 * failure is logged and the other notifier still shows.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Threading;
using Bratatra.Framework.Core;
using Bratatra.Framework.Core.Application;
using Bratatra.Framework.Core.Configuration;
using Bratatra.Framework.Core.Notify;
using Bratatra.Framework.Core.Notify.Interface;
using Xunit;

namespace Bratatra.Framework.Tests
{
    public class NotifyTests
    {
        /// <summary>
        /// Lazy starts the thread on first use only, and its default mode lets concurrent first
        /// callers share the one dispatcher.
        /// </summary>
        private static readonly Lazy<Dispatcher> __dispatcher = new Lazy<Dispatcher>(StartDispatcher);

        /// <summary>
        /// The one UI thread, running the host's message loop; Mono's Windows Forms keeps to one.
        /// </summary>
        internal static Dispatcher Dispatcher
        {
            get { return __dispatcher.Value; }
        }

        /// <summary>
        /// Runs the action on the dispatcher's thread and waits for it.
        /// </summary>
        internal static void RunOnDispatcher(Action pAction)
        {
            // An exception is caught on the dispatcher thread and thrown again here, wrapped, so
            // it fails the calling test. The wait is 180000 ms, three minutes.
            Exception lException = null;
            ManualResetEvent lDone = new ManualResetEvent(false);
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                try { pAction(); }
                catch (Exception exception) { lException = exception; }
                finally { lDone.Set(); }
            }));
            Assert.True(lDone.WaitOne(180000), "the dispatcher ran the action");
            if (lException != null)
                throw new Exception("On the dispatcher", lException);
        }

        private static Dispatcher StartDispatcher()
        {
            System.Windows.Threading.Dispatcher lDispatcher = null;
            ManualResetEvent lStarted = new ManualResetEvent(false);
            Thread lThread = new Thread(() =>
            {
                // CurrentDispatcher creates this thread's dispatcher. It is stored before the
                // event is set, so StartDispatcher never returns null.
                lDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
                lStarted.Set();
                OutlookHost.Program.RunMessageLoop(lDispatcher);
            });
            // A background thread does not keep the test process alive, and the thread must be STA
            // before Start for Windows Forms.
            lThread.IsBackground = true;
            lThread.SetApartmentState(ApartmentState.STA);
            lThread.Start();
            lStarted.WaitOne();
            return lDispatcher;
        }

        /// <summary>
        /// Waits for a form of another thread with the text, closes it and tells whether it came.
        /// </summary>
        internal static bool CloseForm(string pText)
        {
            // Polls up to 100 times at 100 ms, 10 seconds in all. A form counts only once
            // InvokeRequired is true, and BeginInvoke closes it on its own thread without blocking
            // the test.
            for (int i = 0; i < 100; i++)
            {
                Form lForm = System.Windows.Forms.Application.OpenForms.Cast<Form>().FirstOrDefault(lOpen => lOpen.Text == pText);
                if (lForm != null && lForm.InvokeRequired)
                {
                    lForm.BeginInvoke(new Action(lForm.Close));
                    return true;
                }
                Thread.Sleep(100);
            }
            return false;
        }

        [Fact]
        public void ErrorAndDebugShowThroughEachChosenNotifierFromAnyThread()
        {
            CoreApplication.InitializeCore(ApplicationType.Template, Assembly.GetExecutingAssembly());
            // With two notifiers chosen, the test expects two forms for each notice: one whose
            // text is the title and one whose text is the message.
            ConfigurationInterop.SetSettingValue("Bratatra.Framework.Notify.NotifyMode", "MessageBox, Balloon", false);
            NotifyManager.This.Initialize(Dispatcher);
            NotifyManager.This.SetImages(new Bitmap(16, 16), new Bitmap(16, 16));

            NotifyManager.This.Error("Error title", "error text");
            Assert.True(CloseForm("Error title"), "Error title");
            Assert.True(CloseForm("error text"), "error text");

            // Debug is called from a new thread, which is joined before the search, so a notice
            // raised off the UI thread must still show.
            Thread lThread = new Thread(() => NotifyManager.This.Debug("Debug title", "debug text"));
            lThread.Start();
            lThread.Join();
            Assert.True(CloseForm("Debug title"), "Debug title");
            Assert.True(CloseForm("debug text"), "debug text");
        }

        [Fact]
        public void AMissingNotifierIsLoggedAndTheOthersStillShow()
        {
            string lBalloon = Path.Combine(Path.GetDirectoryName(typeof(NotifyManager).Assembly.Location), "Bratatra.Framework.Notify.BalloonNotifier.dll");
            // The renamed assembly cannot be loaded, and the finally block renames it back so
            // later tests find it.
            File.Move(lBalloon, lBalloon + ".away");
            try
            {
                CoreApplication.InitializeCore(ApplicationType.Template, Assembly.GetExecutingAssembly());
                ConfigurationInterop.SetSettingValue("Bratatra.Framework.Notify.NotifyMode", "MessageBox, Balloon", false);
                NotifyManager.This.Initialize(Dispatcher);
                NotifyManager.This.Error("Still shown", "text");

                Assert.True(CloseForm("Still shown"), "Still shown");
                Assert.Contains("Balloon not properly initialized", File.ReadAllText(CoreApplication.GetLogFilePath()));
            }
            finally
            {
                File.Move(lBalloon + ".away", lBalloon);
            }
        }
    }
}
