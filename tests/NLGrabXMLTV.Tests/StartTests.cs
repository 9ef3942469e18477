/*
 * Runs the built program in an empty folder with bad input and checks what it prints: two
 * arguments, an unknown argument, no Config.xml, and then a config without outputfile. The log's
 * first line must be the version line, and no Download folder may appear, because every run stops
 * before it downloads anything.
 */
using System.IO;
using Xunit;

namespace NLGrabXMLTV.Tests
{
    public class StartTests
    {
        [Fact]
        public void Start_stops_on_wrong_arguments_and_missing_settings()
        {
            string Folder = Runner.NewFolder();

            Assert.Contains("NLgrabXMLTV accepteert maximaal 1 argument", Runner.Run(Folder, null, null, "-sample", "-sample"));
            Assert.Contains("Het argument '-x' is niet bekend", Runner.Run(Folder, null, null, "-x"));
            Assert.Contains("Config.xml ontbreekt. Het programma wordt gestopt.", Runner.Run(Folder, null, null));

            File.WriteAllText(Path.Combine(Folder, "Config.xml"), "<settings><updateepg>false</updateepg></settings>");
            Assert.Contains("Parameter <outputfile> ontbreekt in config.xml. Het programma wordt gestopt.", Runner.Run(Folder, null, null, "-sample"));

            string[] Log = File.ReadAllLines(Path.Combine(Folder, "Logs", "Nlgrabxmltv.exe.log"));
            Assert.EndsWith("INFO  NLgrabXMLTV Versie 1.0.7", Log[0]);
            Assert.False(Directory.Exists(Path.Combine(Folder, "Download")));
        }
    }
}
