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
                Assert.True(lSession.ServerSaid("sendAuthenticationEmail user1@example.com: sent"));
                lSession.Run("sendreceive");
                Assert.True(lSession.ServerSaid("isValidToken user1@example.com: True"));
                Assert.True(lSession.ServerSaid("GetServerProperty user1@example.com License: False"));

                string lItems = lSession.RunUntil("items Bratatra/directQuarantine", lOutput => lOutput.Contains("Invoice attached"));
                Assert.Contains("Invoice attached | from: orders@supplier.example | to: user1@example.com | unread | Type=Forbidden attachment, Probability=Low", lItems);
                Assert.Equal(5, lItems.Split('\n').Count(lLine => lLine.Contains(" | from: ")));
                // The verification mail was deleted.
                Assert.DoesNotContain("Authentication email", lSession.Run("items user1@example.com/Inbox"));
                lSession.Quit();

                lSession.Start();
                Assert.True(lSession.ServerSaid("isValidToken user1@example.com: True", 2));
                Assert.Equal(1, lSession.Times("sendAuthenticationEmail"));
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
                for (int i = 0; i < 40 && !(File.Exists(lLog) && File.ReadAllText(lLog).Contains("Cannot access the server at 127.0.0.1:8732")); i++)
                    System.Threading.Thread.Sleep(250);
                Assert.Contains("Cannot access the server at 127.0.0.1:8732", File.ReadAllText(lLog));
                Assert.Contains("/Inbox", lSession.Run("folders"));
                lSession.Quit();
            }
        }
    }
}
