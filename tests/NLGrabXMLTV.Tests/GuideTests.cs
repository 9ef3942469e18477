/*
 * Runs the built program end to end against a local listings server and reads back what it writes.
 * The first fact serves two days for three channels, of which two are configured, and leaves the
 * third day unserved. It then checks the written channels, the order and content of the
 * programmes, the deletion log, the download error and the Download folder. The second fact runs
 * -sample on one served day and checks the generated sample config.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace NLGrabXMLTV.Tests
{
    public class GuideTests
    {
        // Listing files hold one element to a line, as the program's readers expect.
        private const string Channels =
            "<channel id=\"ned1\"><display-name>NPO 1</display-name></channel>\n" +
            "<channel id=\"ned2\"><display-name>NPO 2</display-name></channel>\n" +
            "<channel id=\"rtl4\"><display-name>RTL 4</display-name></channel>\n";

        [Fact]
        public void Normal_run_writes_the_cleaned_guide_of_the_configured_channels()
        {
            string Folder = Runner.NewFolder();
            Runner.WriteConfig(Folder, "false", "ned1|NPO 1|1", "ned2|NPO 2|2");
            using (Listings Site = new Listings())
            {
                // Days 0 and 1 are served; day 2 is not, and the download error checked below
                // depends on that.
                for (int Day = 0; Day < 2; Day++)
                {
                    Site.WriteDay(Day, Channels +
                        "<programme start=\"{d}200000 +0100\" stop=\"{d}202800 +0100\" channel=\"ned1\">\n<title>Journaal</title>\n" +
                        "<credits>\n<presenter>Anna</presenter>\n</credits>\n</programme>\n" +
                        "<programme start=\"{d}202800 +0100\" stop=\"{d}203000 +0100\" channel=\"ned1\">\n<title>Kort</title>\n</programme>\n" +
                        "<programme start=\"{d}203000 +0100\" stop=\"{d}213000 +0100\" channel=\"ned1\">\n<title>Film</title>\n" +
                        "<episode-num system=\"xmltv_ns\">0.1.</episode-num>\n</programme>\n" +
                        "<programme start=\"{d}200000 +0100\" stop=\"{d}210000 +0100\" channel=\"ned2\">\n<title>Sport</title>\n</programme>\n" +
                        "<programme start=\"{d}200000 +0100\" stop=\"{d}210000 +0100\" channel=\"rtl4\">\n<title>Show</title>\n</programme>");
                }
                Runner.Run(Folder, Site.Proxy, null);
            }

            XElement Guide = XElement.Load(Path.Combine(Folder, "guide.xml"));
            Assert.Equal(new[] { "ned1 NPO 1 1", "ned2 NPO 2 2" }, Guide.Elements("channel")
                .Select(c => (string)c.Attribute("id") + " " + string.Join(" ", c.Elements("display-name").Select(n => n.Value))));
            XElement[] Programmes = Guide.Elements("programme").ToArray();
            // Programmes come grouped by channel and then by day: ned1 today and tomorrow, then
            // ned2 twice; rtl4 is left out, and Kort, from 20:28 to 20:30, is dropped.
            Assert.Equal(new[] { "Journaal", "Film", "Journaal", "Film", "Sport", "Sport" }, Programmes.Select(p => p.Element("title").Value));
            string Today = Listings.Date(0);
            // Journaal's stop moves from 20:28 to 20:30, the start of the kept Film, once Kort is
            // gone.
            Assert.Equal(Today + "203000 +0100", (string)Programmes[0].Attribute("stop"));
            Assert.Equal("Anna", Programmes[0].Element("credits").Element("presenter").Value);
            Assert.Equal("0.1.", Programmes[1].Element("episode-num").Value);
            Assert.Contains("Programma: Kort", Runner.ReadLog(Folder, "Deletedprograms.log"));
            Assert.Contains("ERROR Fout bij download van tv-" + Listings.Date(2) + ".xmltv.gz", Runner.ReadLog(Folder, "Nlgrabxmltv.exe.log"));
            // No day file is left in Download, only the DTD.
            Assert.Equal(new[] { "xmltv.dtd" }, Directory.GetFiles(Path.Combine(Folder, "Download")).Select(Path.GetFileName));
        }

        [Fact]
        public void Sample_writes_a_config_of_every_channel_in_todays_listing()
        {
            string Folder = Runner.NewFolder();
            Runner.WriteConfig(Folder, "false");
            using (Listings Site = new Listings())
            {
                Site.WriteDay(0, Channels);
                Runner.Run(Folder, Site.Proxy, null, "-sample");
            }

            XElement Sample = XElement.Load(Path.Combine(Folder, "Sample_config.xml"));
            // Each channel gets the number of its place in the listing, 1 to 3, followed by
            // updateepg false and a fixed output path; the children of each channel are joined
            // with spaces.
            Assert.Equal(new[] { "ned1 NPO 1 1", "ned2 NPO 2 2", "rtl4 RTL 4 3", "false", "c:\\xmltv.xml" },
                Sample.Elements().Select(e => e.HasElements ? string.Join(" ", e.Elements().Select(c => c.Value)) : e.Value));
            Assert.Equal(new[] { "channel", "channel", "channel", "updateepg", "outputfile" }, Sample.Elements().Select(e => e.Name.LocalName));
        }
    }
}
