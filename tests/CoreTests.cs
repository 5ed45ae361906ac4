/*
 * Tests of core startup, logging and settings against one config file beside the test assembly,
 * the log file and the static TestSettings fields. Start writes the config, then initializes the
 * core, which fills the Setting-marked members from its appSettings keys; ConfigurationInterop
 * reads and writes them afterwards. Because all tests share these statics and files, the assembly
 * turns off parallel test runs.
 */
using System;
using System.IO;
using System.Reflection;
using Bratatra.Framework.Core;
using Bratatra.Framework.Core.Application;
using Bratatra.Framework.Core.Configuration;
using Bratatra.Framework.Core.Log.Interface;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Bratatra.Framework.Tests
{
    /// <summary>
    /// Flag values are 1, 2 and 16, so the config text "Monday, Friday" gives 1 | 16 = 17.
    /// </summary>
    [Flags]
    public enum Days { None = 0, Monday = 1, Tuesday = 2, Friday = 16 }

    /// <summary>
    /// A struct setting is stored field by field, as the keys Test.Window.Width and
    /// Test.Window.Title.
    /// </summary>
    public struct Window
    {
        public int Width;
        public string Title;
    }

    public static class TestSettings
    {
        [Setting("Test.Count")]
        public static int Count = 1;

        [Setting("Test.Mode")]
        public static LogSeverityType Mode = LogSeverityType.Info;

        [Setting("Test.Days")]
        public static Days Days = Days.None;

        [Setting("Test.Window")]
        public static Window Window;

        /// <summary>
        /// Arrays are stored as a Test.Names.Length key plus one indexed key per element, such as
        /// Test.Names[0].
        /// </summary>
        [Setting("Test.Names")]
        public static string[] Names = new string[0];

        [Setting("Test.Due")]
        public static DateTime Due;

        /// <summary>
        /// Not a setting; it counts Watched setter calls across all tests, so readers compare
        /// against a snapshot.
        /// </summary>
        public static int SetterRuns;

        /// <summary>
        /// A property setting, so the test expects writes to go through the setter and raise
        /// SetterRuns.
        /// </summary>
        [Setting("Test.Watched")]
        public static bool Watched
        {
            get { return _watched; }
            set { _watched = value; SetterRuns++; }
        }
        private static bool _watched;
    }

    public class CoreTests
    {
        private static string ConfigPath
        {
            get { return Assembly.GetExecutingAssembly().Location + ".config"; }
        }

        private static string Log
        {
            get { return File.ReadAllText(CoreApplication.GetLogFilePath()); }
        }

        private static void Start(string pAppSettings)
        {
            // The file must be written before InitializeCore so that the new values are the ones
            // loaded.
            File.WriteAllText(ConfigPath, "<?xml version=\"1.0\"?><configuration><appSettings>" + pAppSettings + "</appSettings></configuration>");
            CoreApplication.InitializeCore(ApplicationType.Template, Assembly.GetExecutingAssembly());
        }

        [Fact]
        public void LoggingWritesToTheLogFileUntilDisposeLog()
        {
            Start("");
            string lMessage = "entry " + Guid.NewGuid();
            LogManager.This.PostLog(this, "Test", LogSeverityType.Error, lMessage);
            Assert.Contains(lMessage, Log);

            CoreApplication.DisposeLog();
            LogManager.This.PostLog(this, "Test", LogSeverityType.Error, lMessage + " after");
            // After DisposeLog the test expects posts to leave the file unchanged.
            Assert.DoesNotContain(lMessage + " after", Log);
        }

        [Fact]
        public void DebugInfoIsWrittenOnlyWhenLogDebugIsSet()
        {
            Start("");
            ConfigurationInterop.SetSettingValue("Bratatra.Framework.Log.LogDebug", false, false);
            string lDropped = "dropped " + Guid.NewGuid();
            // This message is posted while LogDebug is false, and the test expects it to be
            // dropped.
            LogManager.This.PostLog(this, "Test", LogSeverityType.DebugInfo, lDropped);
            ConfigurationInterop.SetSettingValue("Bratatra.Framework.Log.LogDebug", true, false);
            string lKept = "kept " + Guid.NewGuid();
            LogManager.This.PostLog(this, "Test", LogSeverityType.DebugInfo, lKept);
            // Restores false so debug logging does not stay on for later tests in this process.
            ConfigurationInterop.SetSettingValue("Bratatra.Framework.Log.LogDebug", false, false);

            Assert.DoesNotContain(lDropped, Log);
            Assert.Contains(lKept, Log);
        }

        [Fact]
        public void SettingsAreReadFromTheConfigFile()
        {
            Start("<add key=\"Test.Count\" value=\"42\"/><add key=\"Test.Mode\" value=\"Warning\"/>"
                + "<add key=\"Test.Days\" value=\"Monday, Friday\"/><add key=\"Test.Window.Width\" value=\"640\"/>"
                + "<add key=\"Test.Window.Title\" value=\"main\"/><add key=\"Test.Names.Length\" value=\"2\"/>"
                + "<add key=\"Test.Names[0]\" value=\"a\"/><add key=\"Test.Names[1]\" value=\"b\"/>"
                + "<add key=\"Test.Due\" value=\"2026-12-14\"/>");

            Assert.Equal(42, TestSettings.Count);
            Assert.Equal(LogSeverityType.Warning, TestSettings.Mode);
            Assert.Equal(Days.Monday | Days.Friday, TestSettings.Days);
            Assert.Equal(640, TestSettings.Window.Width);
            Assert.Equal("main", TestSettings.Window.Title);
            Assert.Equal(new[] { "a", "b" }, TestSettings.Names);
            Assert.Equal(new DateTime(2026, 12, 14), TestSettings.Due);
            // GetSettingValue returns the loaded value boxed, so it equals the int 42.
            Assert.Equal(42, ConfigurationInterop.GetSettingValue("Test.Count"));
        }

        [Fact]
        public void SetSettingValueRunsTheSetterAndIsReadBackAtTheNextStart()
        {
            Start("");
            // Takes a snapshot because SetterRuns keeps counting from earlier tests.
            int lRuns = TestSettings.SetterRuns;
            ConfigurationInterop.SetSettingValue("Test.Watched", true, true);
            // Passed as the string "7"; the test expects Count to read back as the int 7 after the
            // restart.
            ConfigurationInterop.SetSettingValue("Test.Count", "7", true);
            ConfigurationInterop.SetSettingValue("Test.Window", new Window { Width = 3, Title = "t" }, true);
            ConfigurationInterop.SetSettingValue("Test.Names", new[] { "x" }, true);
            Assert.True(TestSettings.SetterRuns > lRuns);

            // These values are overwritten so the asserts below can only pass if the
            // re-initialization reads them back from the file.
            TestSettings.Watched = false;
            TestSettings.Count = 0;
            TestSettings.Window = new Window();
            TestSettings.Names = new string[0];
            // Called directly rather than through Start, which would overwrite the config file
            // just written.
            CoreApplication.InitializeCore(ApplicationType.Template, Assembly.GetExecutingAssembly());

            Assert.True(TestSettings.Watched);
            Assert.Equal(7, TestSettings.Count);
            Assert.Equal(3, TestSettings.Window.Width);
            Assert.Equal("t", TestSettings.Window.Title);
            Assert.Equal(new[] { "x" }, TestSettings.Names);
        }

        [Fact]
        public void AnUnknownOrUnreadableSettingIsLoggedNotThrown()
        {
            // "many" cannot be read as an int, and Test.Nothing matches no member; the test
            // expects both to show up in the log, not as exceptions.
            Start("<add key=\"Test.Count\" value=\"many\"/>");
            ConfigurationInterop.SetSettingValue("Test.Nothing", 1, true);

            Assert.Null(ConfigurationInterop.GetSettingValue("Test.Nothing"));
            Assert.Contains("Unknown setting: Test.Nothing", Log);
            Assert.Contains("Error parsing the config file setting (many) for Test.Count", Log);
        }
    }
}
