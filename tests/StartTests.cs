/*
 * Checks that the registered add-in starts, creates its store and finds it again on restart. It
 * also checks that the store's folder tree cannot be changed, and that a bad user SID or a missing
 * add-in file is reported while the client still starts. Most tests drive a HostSession without a
 * server; one calls a registration helper through reflection.
 */
using System.IO;
using Xunit;

namespace Bratatra.Framework.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheRegisteredAddInStartsInOutlookAndFindsItsStoreAgain()
        {
            using (HostSession lSession = new HostSession(pServer: false))
            {
                // Start and Quit return the session's output, so the tests can check startup and
                // shutdown messages.
                Assert.Contains("add-in started: Bratatra.dQ.Client.Connect", lSession.Start());
                Assert.Contains("Bratatra/directQuarantine (0 items", lSession.Run("folders"));
                Assert.Contains("GoToQTCommand | label: 0 | screentip: Go to the directQuarantine quarantine", lSession.Run("ribbon"));
                Assert.Contains("Outlook closed", lSession.Quit());

                // After the restart the store is listed once more with zero items, so the existing
                // store is found again.
                lSession.Start();
                Assert.Contains("Bratatra/directQuarantine (0 items", lSession.Run("folders"));
                lSession.Quit();
            }
        }

        [Fact]
        public void AnAssemblyWithoutADescriptionIsRegisteredWithAnEmptyOne()
        {
            // The method is looked up by name and invoked as a static method, hence the null
            // target. Given the test assembly, it must yield an empty string, not null.
            System.Reflection.MethodInfo lGetProductDescription = System.Reflection.Assembly.Load("Bratatra.Framework.Office.SharedAddinRegistration")
                .GetType("Bratatra.Framework.Office.SharedAddinRegistration.AddinRegistration").GetMethod("GetProductDescription");
            Assert.Equal(string.Empty, lGetProductDescription.Invoke(null, new object[] { typeof(StartTests).Assembly }));
        }

        [Fact]
        public void TheAddInsStoreKeepsItsFolders()
        {
            using (HostSession lSession = new HostSession(pServer: false))
            {
                lSession.Start();
                // Renaming the store's folder and adding a subfolder are both tried; the listing
                // afterwards must still show the original name and no new folder.
                lSession.Run("rename Bratatra/directQuarantine Renamed");
                lSession.Run("addfolder Bratatra/directQuarantine Extra");
                string lFolders = lSession.Run("folders");
                Assert.Contains("Bratatra/directQuarantine (0 items", lFolders);
                Assert.DoesNotContain("Renamed", lFolders);
                Assert.DoesNotContain("Extra", lFolders);
                lSession.Quit();
            }
        }

        [Fact]
        public void AWrongSidOrAMissingAddInFileIsReportedAndOutlookStillStarts()
        {
            using (HostSession lSession = new HostSession(pServer: false))
            {
                // Registers the add-in file for an unknown SID; the registration tool has to
                // report it as invalid, and starting under that SID has to report a missing
                // profile.
                Assert.Contains("Invalid user SID", lSession.Mono("Bratatra.Framework.Office.SharedAddinRegistration.exe", Path.Combine(lSession.AddInFolder, "Client_dQ.dll"), "Bratatra", "S-1-5-21-404"));
                Assert.Contains("no user profile for SID S-1-5-21-404", lSession.Start("S-1-5-21-404"));
                Assert.Contains("/Inbox", lSession.Run("folders"));
                lSession.Quit();

                // With the add-in file deleted, Start must report it and still return.
                File.Delete(Path.Combine(lSession.AddInFolder, "Client_dQ.dll"));
                Assert.Contains("The add-in's file is not there", lSession.Start());
                lSession.Quit();
            }
        }
    }
}
