/*
 * Runs either a full grab or a sample-config run, chosen by the single optional argument
 * "-sample". Both modes first set up a log folder and log file under the current working
 * directory, and both need Config.xml with an outputfile element. A full grab downloads three days
 * of listings, loads the channels from the config, reads their programs, corrects each channel's
 * schedule, and writes the XMLTV output. It then removes the temporary files and, depending on a
 * config flag, runs the external guide update. Sample mode downloads one day and writes the
 * channels found in it to a new sample config file.
 */
using System;
using System.Xml;
using System.Collections;
using System.IO;
using ICSharpCode.SharpZipLib.GZip;
using Elroren.Xmltv;
using Elroren.System;

namespace NLGrabXMLTV
{
    class Program
    {
        static void Main(string[] args)
        {
            bool SampleConfig = false;
            const string Version = "NLgrabXMLTV Versie 1.0.7";

            // No argument means a full grab. More than one argument, or any argument other than
            // "-sample", prints a message and waits for console input before exiting.
            if (args.Length != 0)
            {
                if (args.Length > 1)
                {
                    Console.WriteLine("NLgrabXMLTV accepteert maximaal 1 argument");
                    Console.Read();
                    return;
                }
                if (args[0] != "-sample")
                {
                    Console.WriteLine("Het argument '" + args[0] + "' is niet bekend");
                    Console.Read();
                    return;
                }
                SampleConfig = true;
            }

            // All paths are based on the current working directory, not on the folder of the
            // executable.
            string ProgramDirectory = Directory.GetCurrentDirectory();
            string LogDirectory = ProgramDirectory + "\\Logs";
            string LogFileName = LogDirectory + "\\Nlgrabxmltv.exe.log";

            if (!Directory.Exists(LogDirectory))
            {
                try
                {
                    Directory.CreateDirectory(LogDirectory);
                }
                catch (Exception CreateDirError1)
                {
                    Console.WriteLine("Het programma kan niet worden uitgevoerd: " + CreateDirError1.Message);
                    Console.Read();
                    return;
                }
            }

            Log LogFile = new Log();
            LogFile.LogFile = LogFileName;
            // CreateFile only deletes an existing log; if that fails, the program stops before it
            // writes anything else.
            try
            {
                LogFile.CreateFile();
            }
            catch (Exception CreateFileError1)
            {
                Console.WriteLine("Het programma kan niet worden uitgevoerd: " + CreateFileError1.Message);
                Console.Read();
                return;
            }

            LogFile.InfoMessage(Version);

            string DeletedProgramsLog = LogDirectory + "\\Deletedprograms.log";
            string ChangedProgramsLog = LogDirectory + "\\Changedprograms.log";

            string ConfigFile = ProgramDirectory + "\\Config.xml";
            string DownloadDirectory = ProgramDirectory + "\\Download";

            //// In programmadirectory zit te de config.xml
            //// Anders wordt het programma stopgezet
            //
            if (!File.Exists(ConfigFile))
            {
                Console.WriteLine("Config.xml ontbreekt. Het programma wordt gestopt.");
                Console.Read();
                return;
            }

            // Controleer of een gebruiker een outputfile heeft gedefinieerd
            string OutputFile = Xmltv.GetParameterFromConfig("outputfile", ConfigFile);
            // This check applies in sample mode too, so a sample run also needs Config.xml with an
            // outputfile element.
            if (OutputFile == null)
            {
                Console.WriteLine("Parameter <outputfile> ontbreekt in config.xml. Het programma wordt gestopt.");
                Console.Read();
                return;
            }

            if (!Directory.Exists(DownloadDirectory))
            {
                Directory.CreateDirectory(DownloadDirectory);
            }
            
            ArrayList XmlFiles = new ArrayList(); 
            int Days;
            ArrayList ReadFromFile = new ArrayList();
            // The two extra logs are cleared at the start of each full run. The deleted-programs
            // log receives the entries written by Channel.DeletePrograms, while the
            // changed-programs log is cleared here but is not passed to any method that writes to
            // it.
            if (SampleConfig == false)
            {
                Log DeleteLogFile = new Log();
                DeleteLogFile.LogFile = DeletedProgramsLog;
                DeleteLogFile.CreateFile();

                Log ChangeLogFile = new Log();
                ChangeLogFile.LogFile = ChangedProgramsLog;
                ChangeLogFile.CreateFile();

                //// Download en uitpakken tv-gids. Hoeveel dagen ? 
                Days = 3;
                // If the DTD download fails, the list is empty, no programs are read, and the
                // output still contains the channel definitions.
                XmlFiles = Xmltv.DownloadFromWww(DownloadDirectory, Days, LogFile);

                //// Lees de config en maak een lijst van kanalen
                ReadFromFile = Xmltv.LoadChannelsFromConfig(ConfigFile);

                //// Lees de programma's uit de tv-gids en voeg toe aan kanalen
                foreach (string FileName in XmlFiles)
                {
                    XmlTextReader Document = new XmlTextReader(FileName);
                    Document.XmlResolver = null;
                    Xmltv.GetProgramsFromFile(Document, ReadFromFile);
                    Document.Close();
                }

                //// Sorteer programma's op starttijd
                //// Einde programma is begin vervolgprogramma
                //// Bepaal de programma's die worden verwijderd
                //// Wis programma's die niet zijn gewenst
                foreach (Channel tvchannel in ReadFromFile)
                {
                    // The order of these calls matters. Sorting comes first because the next
                    // passes look at neighbours by index. End times are filled in before the
                    // correction pass so that programs without a stop time are not flagged
                    // wrongly. The second fill closes the gaps left by removed programs.
                    tvchannel.SortPrograms();
                    tvchannel.EndTimeIsStartTimeNextProgram();
                    tvchannel.CorrectProgramInfo();
                    tvchannel.DeletePrograms(DeleteLogFile);
                    tvchannel.EndTimeIsStartTimeNextProgram();
                }

                //// Maak de xmltv-gids en geef de zenders een volgnummer
                Xmltv.GenerateXmltvFile(OutputFile, ReadFromFile, LogFile);

                //// Verwijder de tijdelijke tv-gidsen 
                Xmltv.DeleteTemporaryXmlFiles(XmlFiles, LogFile);

                //// Update Epg GBPVR? Alleen na download
                bool UpdateEpg = Xmltv.ConvertStringParameterToBool(Xmltv.GetParameterFromConfig("updateepg", ConfigFile));
                // The external update runs only when the config value is exactly "true" and at
                // least one day's file was downloaded and unpacked.
                if (UpdateEpg && XmlFiles.Count > 0)
                {
                    Xmltv.UpdateEpgGbpvr(LogFile);
                }
            }
            else
            {
                //// Alleen download van 1 dag is voldoende
                //// En de nieuwe config wordt weggeschreven als default
                string SampleOutputFile = ProgramDirectory + "\\Sample_config.xml";
                // One day is enough to find the channel list. The sample file is written only when
                // that day was downloaded and unpacked.
                Days = 1;
                XmlFiles = Xmltv.DownloadFromWww(DownloadDirectory, Days, LogFile);
                if (XmlFiles != null && XmlFiles.Count > 0)
                {
                    string XmlSource = (string)(XmlFiles[0]);
                    XmlTextReader Document = new XmlTextReader(XmlSource);
                    Document.XmlResolver = null;
                    ReadFromFile = Xmltv.GetChannelsFromFile(Document);
                    Document.Close();
                    Xmltv.CreateSampleConfigFile(SampleOutputFile, ReadFromFile, LogFile);
                }
            }
        }
    }
}
