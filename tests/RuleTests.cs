/*
 * Tests single rules of the add-in in this process. The constructor copies the shipped settings,
 * starts the core as the add-in and first touches ClientManager on the dispatcher thread. Several
 * tests reach private members by reflection. Those that change shared state, such as the brand,
 * the Outlook version or the compliance flag, put it back afterwards.
 */
using System;
using System.Reflection;
using Bratatra.dQ.Client;
using Bratatra.dQ.Client.Authentication.Credential;
using Bratatra.dQ.Client.Branding;
using Bratatra.dQ.DataContracts;
using Bratatra.Framework.Core.Configuration;
using Bratatra.Framework.Core.Utility.Collections;
using Bratatra.Framework.Email.Parser;
using Xunit;

namespace Bratatra.Framework.Tests
{
    public class RuleTests
    {
        public RuleTests()
        {
            // The add-in's settings, as shipped and as the add-in starts the core.
            string lBin = AppDomain.CurrentDomain.BaseDirectory;
            // Overwriting replaces any copy left behind, so each test starts from the shipped
            // settings.
            System.IO.File.Copy(System.IO.Path.Combine(lBin, "..", "..", "..", "..", "Bratatra.dQ.Client", "Client_dQ.dll.config"), System.IO.Path.Combine(lBin, "Client_dQ.dll.config"), true);
            Bratatra.Framework.Core.Application.CoreApplication.InitializeCore(Bratatra.Framework.Core.ApplicationType.directQuarantine, typeof(ClientManager).Assembly);
            // As in Outlook, the add-in's manager is first touched on the UI thread, whose dispatcher it keeps.
            NotifyTests.RunOnDispatcher(() => Assert.NotNull(ClientManager.This));
        }

        [Fact]
        public void ResolveResourceTextReplacesEachTokenAndRefusesAnUnknownOne()
        {
            // Each [$Name] token is replaced. Under these settings MaximumSelection gives 25 and
            // Product gives directQuarantine. Text without a token is returned unchanged, and an
            // unknown token throws ArgumentException.
            Assert.Equal("25 of directQuarantine", ClientManager.This.ResolveResourceText("[$MaximumSelection] of [$Product]"));
            Assert.Equal("no token", ClientManager.This.ResolveResourceText("no token"));
            Assert.Throws<ArgumentException>(() => ClientManager.This.ResolveResourceText("[$Unknown]"));
        }

        [Theory]
        [InlineData("server.example:8732", true, "server.example:8732")]
        [InlineData("server.example", true, "server.example")]
        [InlineData("server.example:port", false, null)]
        [InlineData(" ", false, null)]
        public void IsIPValidReadsTheHostAndPort(string pAddress, bool pValid, string pExpected)
        {
            // The second slot receives IsIPValid's out value, because reflection writes out
            // parameters back into the argument array. A non-numeric port such as "port" and a
            // blank address are both refused.
            object[] lArguments = { pAddress, null };
            Assert.Equal(pValid, typeof(ClientManager).GetMethod("IsIPValid", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(ClientManager.This, lArguments));
            if (pValid)
                Assert.Equal(pExpected, lArguments[1]);
        }

        [Fact]
        public void GetCustomUIAnswersPerBrandAndOutlookVersion()
        {
            // ClientManager.This is shared, so the version set by reflection is restored in the
            // finally block.
            PropertyInfo lVersion = typeof(ClientManager).GetProperty("Version");
            object lPrevious = lVersion.GetValue(ClientManager.This);
            try
            {
                lVersion.SetValue(ClientManager.This, VersionType.Outlook2016);
                // The SpamReporter brand gets the web quarantine button in the Explorer and not
                // the GoToQTCommand button.
                ConfigurationInterop.SetSettingValue("Application.Brand", BrandType.SpamReporter, false);
                Assert.Contains("<button id=\"GoToWebQTCommand\"", ClientManager.This.GetCustomUI("Microsoft.Outlook.Explorer"));
                Assert.DoesNotContain("GoToQTCommand", ClientManager.This.GetCustomUI("Microsoft.Outlook.Explorer"));

                ConfigurationInterop.SetSettingValue("Application.Brand", BrandType.SpamReporterCloud, false);
                // With SpamReporterCloud the Explorer markup has no ribbon element, while the read
                // window still offers TrustSenderCommand.
                Assert.DoesNotContain("<ribbon>", ClientManager.This.GetCustomUI("Microsoft.Outlook.Explorer"));
                Assert.Contains("TrustSenderCommand", ClientManager.This.GetCustomUI("Microsoft.Outlook.Mail.Read"));

                ConfigurationInterop.SetSettingValue("Application.Brand", BrandType.Bratatra, false);
                Assert.Contains("<button id=\"GoToQTCommand\"", ClientManager.This.GetCustomUI("Microsoft.Outlook.Explorer"));
                Assert.Contains("idMso=\"EmptyFolder\"", ClientManager.This.GetCustomUI("Microsoft.Outlook.Explorer"));

                // For Outlook 2007 the Explorer gets an empty string, while the read window gets
                // markup in the 2006/01 customUI schema.
                lVersion.SetValue(ClientManager.This, VersionType.Outlook2007);
                Assert.Equal(string.Empty, ClientManager.This.GetCustomUI("Microsoft.Outlook.Explorer"));
                Assert.Contains("2006/01/customui", ClientManager.This.GetCustomUI("Microsoft.Outlook.Mail.Read"));
            }
            finally
            {
                lVersion.SetValue(ClientManager.This, lPrevious);
                ConfigurationInterop.SetSettingValue("Application.Brand", BrandType.Bratatra, false);
            }
        }

        [Fact]
        public void TheBrandChoosesItsResources()
        {
            try
            {
                // GarteNo must also count as a SpamReporterCloud brand. The brand is reset in
                // finally, and the assert after the block checks that the reset restored the
                // company name.
                ConfigurationInterop.SetSettingValue("Application.Brand", BrandType.Zenbetor, false);
                Assert.Equal("Zenbetor", Resources.CompanyName);
                ConfigurationInterop.SetSettingValue("Application.Brand", BrandType.GarteNo, false);
                Assert.Equal("GarteNo", Resources.CompanyName);
                Assert.True(ClientManager.IsSpamReporterCloud);
            }
            finally
            {
                ConfigurationInterop.SetSettingValue("Application.Brand", BrandType.Bratatra, false);
            }
            Assert.Equal("Bratatra", Resources.CompanyName);
        }

        [Theory]
        [InlineData("11.0.0.1", VersionType.Outlook2003)]
        [InlineData("12.0.6", VersionType.Outlook2007)]
        [InlineData("14.0", VersionType.Outlook2010)]
        [InlineData("15.0.4420", VersionType.Outlook2013)]
        [InlineData("16.0.0.0", VersionType.Outlook2016)]
        [InlineData("17.0", VersionType.Unknown)]
        public void GetVersionMapsTheOutlookVersion(string pVersion, VersionType pExpected)
        {
            // The rows map by major version: 11 to 2003, 12 to 2007, 14 to 2010, 15 to 2013 and 16
            // to 2016. Any other major number, such as 17, gives Unknown.
            Assert.Equal(pExpected, ApplicationShared.GetVersion(pVersion));
        }

        [Fact]
        public void ABodyTokenNeedsItsAuthenticator()
        {
            string lFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Microsoft.Office.Interop.Outlook.MailItem lMail = new Microsoft.Office.Interop.Outlook.Application(HostSession.User, lFolder, lFolder).CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem);
            lMail.HTMLBody = "<p>X-dQ-Token: abc</p><p>X-dQ-Authenticator: def</p>";
            // A token together with its authenticator gives the pair. A token whose authenticator
            // is missing gives null rather than a half pair.
            Assert.Equal(Tuple.Create("abc", "def"), Bratatra.dQ.Client.Extensions.MailItemExtension.GetBodyToken(lMail));
            lMail.HTMLBody = "<p>X-dQ-Token: abc</p><p>no authenticator</p>";
            Assert.Null(Bratatra.dQ.Client.Extensions.MailItemExtension.GetBodyToken(lMail));
        }

        [Fact]
        public void APasswordStoredWithoutATokenIsReadBack()
        {
            // _default holds the default credentials once read. Clearing it makes Default read the
            // saved password back, and clearing it again keeps this user from the other tests.
            FieldInfo lDefault = typeof(Credentials).GetField("_default", BindingFlags.NonPublic | BindingFlags.Static);
            new Credentials(HostSession.User, "secret").TrySave();
            lDefault.SetValue(null, null);
            Assert.Equal("secret", Credentials.Default.Password);
            lDefault.SetValue(null, null);
        }

        [Fact]
        public void ReleaseOrReportReleasesOnlyUntilTheServerAllowsReporting()
        {
            // The flag is saved and set to null, so the server has not yet allowed reporting. The
            // private ComputeEnabled overload must then label the command as release-only.
            bool? lFlag = PciComplianceManager.This.IsReleaseAndReportEnabled;
            PciComplianceManager.This.IsReleaseAndReportEnabled = null;
            NotifyTests.RunOnDispatcher(() =>
            {
                // The command's label follows the flag each time the compliance is computed.
                var lCommand = new Bratatra.dQ.Client.Commands.ReleaseReportOrReleaseCommand();
                lCommand.GetType().GetMethod("ComputeEnabled", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(PciComplianceManager) }, null).Invoke(lCommand, new object[] { PciComplianceManager.This });
                Assert.Equal(Bratatra.dQ.Client.Properties.Resources.CaptionReleaseOnly, lCommand.Label);
            });
            PciComplianceManager.This.IsReleaseAndReportEnabled = lFlag;
        }

        [Fact]
        public void HeaderFieldsGetFirstUnfoldsAndTakesTheFirst()
        {
            // Received is folded with a tab and Subject with a space. A second token follows in
            // lower case. GetFirst must join each folded line with a single space, match names in
            // any case and return the first match. A missing field or empty headers give null.
            const string lHeaders = "Received: from a\r\n\tby b\r\nX-dQ-Token: first\r\nSubject: folded\r\n line\r\nx-dq-token: second\r\n";
            Assert.Equal("from a by b", HeaderFields.GetFirst("Received", lHeaders));
            Assert.Equal("first", HeaderFields.GetFirst("X-dQ-Token", lHeaders));
            Assert.Equal("folded line", HeaderFields.GetFirst("subject", lHeaders));
            Assert.Null(HeaderFields.GetFirst("X-dQ-Authenticator", lHeaders));
            Assert.Null(HeaderFields.GetFirst("X-dQ-Token", string.Empty));
        }

        [Fact]
        public void SafeQueueDropsTheNewItemWhenFullAndGivesTheDefaultWhenEmpty()
        {
            // With capacity 2, an empty queue gives default(int), 0, for Dequeue and Peek. A third
            // Enqueue returns false and drops 3, keeping 1 and 2, so Peek shows 2 after 1 is
            // dequeued.
            SafeQueue<int> lQueue = new SafeQueue<int>(2);
            Assert.Equal(0, lQueue.Dequeue());
            Assert.Equal(0, lQueue.Peek());
            Assert.True(lQueue.Enqueue(1));
            Assert.True(lQueue.Enqueue(2));
            Assert.False(lQueue.Enqueue(3));
            Assert.Equal(1, lQueue.Dequeue());
            Assert.Equal(2, lQueue.Peek());
        }
    }
}
