using System;
using System.Diagnostics;
using System.IO;

namespace NLGrabXMLTV.Tests
{
    /// <summary>
    /// Starts the built NLGrabXMLTV.exe under Mono as a user does: MONO_IOMAP=all, its own working
    /// folder, standard input closed, and the proxy and registry folder that the test hands in.
    /// </summary>
    internal static class Runner
    {
        // The tests run from tests/NLGrabXMLTV.Tests/bin/Debug/net48/.
        public static readonly string Repo = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", ".."));

        // The program as the README starts it, from its own build output.
        public static readonly string Program = Path.Combine(Repo, "src", "NLGrabXMLTV", "bin", "Debug", "net48", "NLGrabXMLTV.exe");

        public static string NewFolder()
        {
            string Folder = Path.Combine(Path.GetTempPath(), "nlgrab-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            return Folder;
        }

        public static string Run(string Folder, string Proxy, string Registry, params string[] Args)
        {
            ProcessStartInfo Info = new ProcessStartInfo("mono", "\"" + Program + "\" " + string.Join(" ", Args));
            Info.WorkingDirectory = Folder;
            Info.UseShellExecute = false;
            Info.RedirectStandardInput = true;
            Info.RedirectStandardOutput = true;
            Info.EnvironmentVariables["MONO_IOMAP"] = "all";
            Info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Registry ?? NewFolder();
            Info.EnvironmentVariables.Remove("http_proxy");
            if (Proxy != null)
                Info.EnvironmentVariables["http_proxy"] = Proxy;
            using (Process Started = Process.Start(Info))
            {
                Started.StandardInput.Close();
                string Output = Started.StandardOutput.ReadToEnd();
                Started.WaitForExit();
                return Output;
            }
        }

        /// <summary>
        /// A Config.xml laid out as CreateSampleConfigFile writes it; each channel is "id|name|nr".
        /// </summary>
        public static void WriteConfig(string Folder, string UpdateEpg, params string[] Channels)
        {
            string Text = "<?xml version=\"1.0\"?>\n<settings>\n";
            foreach (string Channel in Channels)
            {
                string[] Parts = Channel.Split('|');
                Text += "      <channel>\n            <id>" + Parts[0] + "</id>\n            <name>" + Parts[1]
                    + "</name>\n            <nr>" + Parts[2] + "</nr>\n      </channel>\n";
            }
            Text += "      <updateepg>" + UpdateEpg + "</updateepg>\n      <outputfile>guide.xml</outputfile>\n</settings>\n";
            File.WriteAllText(Path.Combine(Folder, "Config.xml"), Text);
        }

        public static string ReadLog(string Folder, string Name)
        {
            string Path = global::System.IO.Path.Combine(Folder, "Logs", Name);
            return File.Exists(Path) ? File.ReadAllText(Path) : "";
        }
    }

    /// <summary>
    /// The listings stand-in from stubs/tvguide on a free port, serving a folder of day files.
    /// </summary>
    internal sealed class Listings : IDisposable
    {
        public readonly string Folder = Runner.NewFolder();
        public readonly string Proxy;
        private readonly Process Server;

        public Listings()
        {
            ProcessStartInfo Info = new ProcessStartInfo("python3", "\"" + Path.Combine(Runner.Repo, "stubs", "tvguide", "server.py") + "\" \"" + Folder + "\"");
            Info.UseShellExecute = false;
            Info.RedirectStandardOutput = true;
            Server = Process.Start(Info);
            Proxy = "http://127.0.0.1:" + Server.StandardOutput.ReadLine() + "/";
        }

        public static string Date(int DaysFromToday)
        {
            return DateTime.Now.AddDays(DaysFromToday).ToString("yyyyMMdd");
        }

        /// <summary>
        /// Writes tv-YYYYMMDD.xml for today plus DaysFromToday; {d} in the body stands for that date.
        /// </summary>
        public void WriteDay(int DaysFromToday, string Body)
        {
            string Day = Date(DaysFromToday);
            File.WriteAllText(Path.Combine(Folder, "tv-" + Day + ".xml"),
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<!DOCTYPE tv SYSTEM \"xmltv.dtd\">\n<tv>\n" + Body.Replace("{d}", Day) + "\n</tv>\n");
        }

        public void Dispose()
        {
            Server.Kill();
        }
    }
}
