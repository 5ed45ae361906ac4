/*
 * Tests for the add-in lifecycle and the configuration window, run against the shared core, log
 * file and TestSettings statics. The window test starts the core on a fresh config file, queues
 * the viewer on the dispatcher, polls for its form, edits controls on the form's thread, then
 * checks both the static field and the stored file.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Threading;
using Bratatra.Framework.Application.AddIn;
using Bratatra.Framework.Configuration.UserInterface;
using Bratatra.Framework.Core;
using Bratatra.Framework.Core.Application;
using Bratatra.Framework.Core.Configuration;
using Bratatra.Framework.Core.Log.Interface;
using Xunit;

namespace Bratatra.Framework.Tests
{
    /// <summary>
    /// Minimal concrete add-in that only passes ApplicationType.Template to the base constructor.
    /// </summary>
    public class TestAddIn : BratatraAddIn
    {
        public TestAddIn() : base(ApplicationType.Template) { }
    }

    public class AddInTests
    {
        /// <summary>
        /// Rereads the whole log file on every access, so each assert sees what has been written by
        /// then.
        /// </summary>
        private static string Log
        {
            get { return File.ReadAllText(CoreApplication.GetLogFilePath()); }
        }

        [Fact]
        public void AnAddInStartsTheCoreAndReleasesTheLogAtShutdown()
        {
            TestAddIn lAddIn = new TestAddIn();
            // An empty array fills the ref custom parameter that both lifecycle calls take.
            Array lCustom = new object[0];
            NotifyTests.RunOnDispatcher(() => lAddIn.OnStartupComplete(ref lCustom));
            // The GUID keeps the message unique, so text left in the log by earlier tests cannot
            // satisfy the assert.
            string lMessage = "started " + Guid.NewGuid();
            LogManager.This.PostLog(this, "Test", LogSeverityType.Error, lMessage);
            Assert.Contains(lMessage, Log);

            NotifyTests.RunOnDispatcher(() => lAddIn.OnBeginShutdown(ref lCustom));
            LogManager.This.PostLog(this, "Test", LogSeverityType.Error, lMessage + " after");
            // The test expects nothing posted after OnBeginShutdown to reach the file.
            Assert.DoesNotContain(lMessage + " after", Log);
        }

        [Fact]
        public void TheConfigurationWindowAppliesAndStoresEditsOnOk()
        {
            // Count is set before the core starts, and the test later expects this 1 in the
            // default-value label.
            TestSettings.Count = 1;
            File.WriteAllText(Assembly.GetExecutingAssembly().Location + ".config", "<configuration><appSettings/></configuration>");
            CoreApplication.InitializeCore(ApplicationType.Template, Assembly.GetExecutingAssembly());
            NotifyTests.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(ConfigurationViewer.Show));

            Form lForm = null;
            // Polls up to 100 times, 100 ms apart (about ten seconds), for an open form titled
            // Configuration, because Show was only queued on the dispatcher.
            for (int i = 0; i < 100 && lForm == null; i++, Thread.Sleep(100))
                lForm = System.Windows.Forms.Application.OpenForms.Cast<Form>().FirstOrDefault(lOpen => lOpen.Text == "Configuration");
            Assert.NotNull(lForm);

            string lDefaultShown = null;
            bool lOldElementReleased = false;
            // Controls are touched through Invoke on the form's thread; Invoke waits, so the
            // captured results are set when it returns.
            lForm.Invoke(new Action(() =>
            {
                // A new array length rebuilds the element controls; the old ones are released.
                NumericUpDown lLength = Controls(lForm).OfType<NumericUpDown>().First(lControl => lControl.Parent.Parent is IUiValue && ((IUiValue)lControl.Parent.Parent).Variable.Path == "Test.Names");
                lLength.Value = 1;
                Control lElement = Controls(lLength.Parent.Parent).First(lControl => lControl is IUiValue && ((IUiValue)lControl).Variable.Path == "Test.Names[0]");
                lLength.Value = 2;
                lOldElementReleased = lElement.IsDisposed;

                TextBox lCount = Controls(lForm).OfType<TextBox>().First(lControl => lControl is IUiValue && ((IUiValue)lControl).Variable.Path == "Test.Count");
                // Focus comes first, because the default label is read right after the Count box
                // gets it.
                lCount.Focus();
                lDefaultShown = ((SettingsForm)lForm).DefaultValueLabel.Text;
                lCount.Text = "99";
                ((Button)lForm.AcceptButton).PerformClick();
            }));
            NotifyTests.RunOnDispatcher(() => { });

            Assert.Equal("1", lDefaultShown);
            Assert.True(lOldElementReleased);
            Assert.Equal(99, TestSettings.Count);
            Assert.Contains("key=\"Test.Count\" value=\"99\"", File.ReadAllText(Assembly.GetExecutingAssembly().Location + ".config"));
        }

        /// <summary>
        /// Lazily lists every descendant depth first, each control before its own children.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Control> Controls(Control pControl)
        {
            return pControl.Controls.Cast<Control>().SelectMany(lChild => new[] { lChild }.Concat(Controls(lChild)));
        }
    }
}
