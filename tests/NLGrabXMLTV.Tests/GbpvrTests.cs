/*
 * Runs the built program end to end with updateepg on and checks how it drives the recorder's
 * guide update. RegisterStandIn copies pvrx2.exe and register.sh from the stubs folder into a
 * fresh install folder and runs the script against a fresh registry folder. Run hands that
 * registry folder to the program and returns the main log.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace NLGrabXMLTV.Tests
{
    public class GbpvrTests
    {
        /// <summary>
        /// A copy of the recorder stand-in in its own folder, registered in a new registry folder
        /// by the copy of register.sh; returns the install folder.
        /// </summary>
        private static string RegisterStandIn(string Registry)
        {
            string Install = Runner.NewFolder();
            foreach (string Name in new[] { "pvrx2.exe", "register.sh" })
                File.Copy(Path.Combine(Runner.Repo, "stubs", "gbpvr", Name), Path.Combine(Install, Name));
            // Waiting for the script makes sure the registry entry exists before the program
            // starts.
            Process.Start("bash", "\"" + Path.Combine(Install, "register.sh") + "\" \"" + Registry + "\"").WaitForExit();
            return Install;
        }

        private static string Run(Listings Site, string Registry)
        {
            string Folder = Runner.NewFolder();
            Runner.WriteConfig(Folder, "true", "ned1|NPO 1|1");
            Runner.Run(Folder, Site.Proxy, Registry);
            return Runner.ReadLog(Folder, "Nlgrabxmltv.exe.log");
        }

        [Fact]
        public void Updateepg_empties_then_refills_the_recorders_guide()
        {
            string Registry = Runner.NewFolder();
            string Install = RegisterStandIn(Registry);
            using (Listings Site = new Listings())
            {
                Site.WriteDay(0, "<channel id=\"ned1\"><display-name>NPO 1</display-name></channel>");
                Assert.Contains("EPG-update voor GBPVR gereed", Run(Site, Registry));
            }
            // The recorder's own log must show two calls in this order, emptying the guide before
            // the update, and each call gets the install folder.
            Assert.Equal(new[] { "-emptyepgonly " + Install, "-updateepgonly " + Install },
                File.ReadAllLines(Path.Combine(Install, "pvrx2.log")));
        }

        [Fact]
        public void Updateepg_calls_nothing_without_a_recorder_or_a_downloaded_day()
        {
            using (Listings Site = new Listings())
            {
                string Registry = Runner.NewFolder();
                string Install = RegisterStandIn(Registry);
                // Tomorrow is served but does not unpack: logged and left out, in both runs.
                File.WriteAllText(Path.Combine(Site.Folder, "tv-" + Listings.Date(1) + ".xmltv.gz"), "geen gzip");
                string Log = Run(Site, Registry);
                Assert.DoesNotContain("GBPVR", Log);
                Assert.Contains("ERROR Fout bij uitpakken van tv-" + Listings.Date(1) + ".xmltv.gz", Log);
                Assert.False(File.Exists(Path.Combine(Install, "pvrx2.log")));

                Site.WriteDay(0, "<channel id=\"ned1\"><display-name>NPO 1</display-name></channel>");
                // A new, empty registry folder holds no recorder entry, so the second run, now
                // with today's listing, is expected to report the recorder as missing.
                Assert.Contains("GBPVR werd niet gevonden op deze PC.", Run(Site, Runner.NewFolder()));
            }
        }
    }
}
