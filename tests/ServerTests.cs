/*
 * Runs a scripted mail client session against a server and checks the results through what the
 * server reports, command output and the quarantine log. Each test opens a HostSession in a using
 * block, calls Start, sends text commands through Run or RunUntil and ends with Quit. Calling
 * Start a second time in the same session shows what persists across a restart. The constructor
 * arguments choose the brand and, through pServer, whether a server is reachable.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Bratatra.Framework.Tests
{
    public class ServerTests
    {
        [Fact]
        public void SigningInByMailSynchronisesTheQuarantineAndTheStoredTokenSignsInAtTheNextStart()
        {
            using (HostSession lSession = new HostSession())
            {
                lSession.Start();
                // No command is run before this check, so the authentication mail must already
                // have been requested during Start.
                Assert.True(lSession.ServerSaid("sendAuthenticationEmail user1@example.com: sent"));
                // The send/receive delivers the verification mail, and only after it does the
                // token check have to succeed.
                lSession.Run("sendreceive");
                Assert.True(lSession.ServerSaid("isValidToken user1@example.com: True"));
                // The signed-in account is expected to be reported as unlicensed.
                Assert.True(lSession.ServerSaid("GetServerProperty user1@example.com License: False"));

                // The listing gets a predicate on its output, so it waits for a known item instead
                // of reading the quarantine only once.
                string lItems = lSession.RunUntil("items Bratatra/directQuarantine", lOutput => lOutput.Contains("Invoice attached"));
                Assert.Contains("Invoice attached | from: orders@supplier.example | to: user1@example.com | unread | Type=Forbidden attachment, Probability=Low", lItems);
                // Each item line holds " | from: ", so counting those lines counts items: exactly
                // five are expected.
                Assert.Equal(5, lItems.Split('\n').Count(lLine => lLine.Contains(" | from: ")));
                // The verification mail was deleted.
                Assert.DoesNotContain("Authentication email", lSession.Run("items user1@example.com/Inbox"));
                lSession.Quit();

                lSession.Start();
                // After the restart the token is reported valid again, while the next assertion
                // shows that no second authentication mail was sent, so the stored token was used.
                Assert.True(lSession.ServerSaid("isValidToken user1@example.com: True", 2));
                Assert.Equal(1, lSession.Times("sendAuthenticationEmail"));
                // The same five items after the restart mean that synchronising again added no
                // duplicates.
                Assert.Equal(5, lSession.Run("items Bratatra/directQuarantine").Split('\n').Count(lLine => lLine.Contains(" | from: ")));
                lSession.Quit();
            }
        }

        [Fact]
        public void AServerThatIsNotRunningIsLoggedAndOutlookGoesOn()
        {
            using (HostSession lSession = new HostSession(pServer: false))
            {
                lSession.Start();
                string lLog = Path.Combine(lSession.Folder, "home", "Bratatra", "directQuarantine", "directQuarantine.log");
                // Polls up to 40 times at 250 ms, about ten seconds, until the log exists and
                // holds the message; on timeout the assertion below fails or the read throws.
                for (int i = 0; i < 40 && !(File.Exists(lLog) && File.ReadAllText(lLog).Contains("Cannot access the server at 127.0.0.1:8732")); i++)
                    System.Threading.Thread.Sleep(250);
                Assert.Contains("Cannot access the server at 127.0.0.1:8732", File.ReadAllText(lLog));
                // The folder listing still shows an Inbox, which means the client kept running
                // without the server.
                Assert.Contains("/Inbox", lSession.Run("folders"));
                lSession.Quit();
            }
        }

        [Fact]
        public void TheSpamReporterBrandHasNoStoreAndItsOwnRibbonAndMenu()
        {
            // This brand runs without a server.
            using (HostSession lSession = new HostSession("SpamReporter", false))
            {
                lSession.Start();
                // No folder under Bratatra/ means this brand created no store of its own.
                Assert.DoesNotContain("Bratatra/", lSession.Run("folders"));
                string lRibbon = lSession.Run("ribbon");
                Assert.Contains("GoToWebQTCommand", lRibbon);
                Assert.DoesNotContain("GoToQTCommand", lRibbon);
                string lMenu = lSession.Run("menu item");
                Assert.Contains("ReportAsSpamCommand", lMenu);
                Assert.DoesNotContain("ReleaseCommand", lMenu);
                lSession.Quit();
            }
        }

        [Fact]
        public void ACloudBrandTrustsAndBlocksAsLicensedWithoutAStore()
        {
            using (HostSession lSession = new HostSession("SpamReporterCloud"))
            {
                lSession.Start();
                Assert.True(lSession.ServerSaid("sendAuthenticationEmail user1@example.com: sent"));
                lSession.Run("sendreceive");
                Assert.True(lSession.ServerSaid("isValidToken user1@example.com: True"));
                Assert.DoesNotContain("Bratatra/", lSession.Run("folders"));

                // A raw message dropped into MailDrop reaches the Inbox at the next send/receive.
                File.WriteAllText(Path.Combine(lSession.MailDrop, "normal.eml"), "From: friend@cloud.example\r\nTo: user1@example.com\r\nSubject: Hello\r\n\r\nHello\r\n");
                lSession.Run("sendreceive");
                lSession.Run("switch user1@example.com/Inbox");
                // Selects the first item in the Inbox, which the menu commands below act on.
                lSession.Run("select 1");
                Assert.Contains("TrustSenderCommand | label: Trust sender | screentip: Add the sender to your trusted senders list of directQuarantine | visible: True | enabled: True", lSession.Run("menu item"));
                lSession.Run("menuclick item TrustSenderCommand");
                Assert.True(lSession.ServerSaid("add to trusted user1@example.com friend@cloud.example: Success"));
                lSession.Run("menuclick item TrustSenderCommand");
                // Trusting the same sender twice makes the server answer AlreadyInList instead of
                // Success.
                Assert.True(lSession.ServerSaid("add to trusted user1@example.com friend@cloud.example: AlreadyInList"));
                lSession.Run("menuclick item BlockSenderCommand");
                Assert.True(lSession.ServerSaid("add to blocked user1@example.com friend@cloud.example: Success"));
                lSession.Quit();
            }
        }
    }
}
