/*
 * Builds an XMLTV guide from daily gzipped listing files. DownloadFromWww fetches and unpacks one
 * file per day and returns the paths of the unpacked XML files. LoadChannelsFromConfig or
 * GetChannelsFromFile builds the list of Channel objects, and GetProgramsFromFile adds each
 * programme element from the unpacked files to the matching channel. Each Channel then sorts its
 * programs, fills in missing end times, flags and removes programs that are too short or have no
 * end time, and fills the end times again. GenerateXmltvFile writes the remaining programs, and
 * UpdateEpgGbpvr optionally runs an external tool afterwards.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Net;
using System.Collections;
using System.IO;
using System.Diagnostics;
using ICSharpCode.SharpZipLib.GZip;
using Elroren.System;

namespace Elroren.Xmltv
{
    /// <summary>
    /// One channel with its programs in an untyped list. The list holds only TvProgram objects, and
    /// the methods below cast to that type.
    /// </summary>
    public class Channel
    {
        private string id;
        private string nr;
        private string name;
        private ArrayList tvprograms;

        public string Id
        {
            set { id = value; }
            get { return id; }
        }

        public string Nr
        {
            set { nr = value; }
            get { return nr; }
        }

        public string Name
        {
            set { name = value; }
            get { return name; }
        }

        public ArrayList TvPrograms
        {
            set { tvprograms = value; }
            get { return tvprograms; }
        }

        public Channel()
        {
            tvprograms = new ArrayList();
        }

        public void AddProgram(TvProgram TvProgram)
        {
            tvprograms.Add(TvProgram);
        }

        /// <summary>
        /// Removes every program whose Delete flag is set and logs channel name, title, start and
        /// end for each one. Matches are collected first, because removing items from an ArrayList
        /// during its own foreach throws InvalidOperationException.
        /// </summary>
        public void DeletePrograms(Log DeleteLogFile)
        {
            ArrayList DeletedPrograms = new ArrayList();
            foreach (TvProgram tvprogram in tvprograms)
            {
                if (tvprogram.Delete == true)
                    DeletedPrograms.Add(tvprogram);
            }

            foreach (TvProgram DeletedProgram in DeletedPrograms)
            {
                tvprograms.Remove(DeletedProgram);
                DeleteLogFile.LongMessage("Zender:    " + name, false);
                DeleteLogFile.LongMessage("Programma: " + DeletedProgram.Name, false);
                DeleteLogFile.LongMessage("Start:     " + DeletedProgram.StartTime.ToString(), false);
                DeleteLogFile.LongMessage("Einde:     " + DeletedProgram.EndTime.ToString(), true);
            }

        }

        /// <summary>
        /// Sets each program's end to the next program's start, so it expects the list to be sorted
        /// by start time first. For example, a program at 20:00 followed by one at 20:35 ends at
        /// 20:35. The last program keeps its end time, and so does a program whose next program has
        /// no start time (DateTime.MinValue).
        /// </summary>
        public void EndTimeIsStartTimeNextProgram()
        {

            int Index = 0;

            foreach (TvProgram tvprogram in tvprograms)
            {
                int NextIndex = Index + 1;

                TvProgram NextProgram = new TvProgram();
                bool NextProgramIsPresent = false;

                if (NextIndex < TvPrograms.Count)
                {
                    NextProgram = (TvProgram)TvPrograms[NextIndex];
                    NextProgramIsPresent = true;
                }

                if (NextProgramIsPresent == true)
                {
                    if (NextProgram.StartTime != DateTime.MinValue)
                    {
                        TimeSpan Difference = NextProgram.StartTime - tvprogram.StartTime;
                        // The end is overwritten only when the gap is under one whole day. A next
                        // start that is 24 hours or more later leaves the end unchanged.
                        if (Difference.Days == 0)
                        {
                            tvprogram.EndTime = NextProgram.StartTime;
                        }
                    }
                }

                Index++;
    
            }
        }

        /// <summary>
        /// Flags programs for removal and adjusts their neighbours. It depends on the end times
        /// that EndTimeIsStartTimeNextProgram has already filled in, because a program still ending
        /// at DateTime.MinValue is always flagged here.
        /// </summary>
        public void CorrectProgramInfo()
        {

            int Index = 0;
            TvProgram NextProgram = new TvProgram();
            TvProgram PreviousProgram = new TvProgram();

            foreach (TvProgram tvprogram in tvprograms)
            {
                int PreviousIndex = Index - 1;
                int NextIndex = Index + 1;
                bool NextProgramIsPresent = false;
                bool PreviousProgramIsPresent = false;

                if (NextIndex < TvPrograms.Count)
                {
                    NextProgram = (TvProgram)TvPrograms[NextIndex];
                    NextProgramIsPresent = true;
                }

                if (PreviousIndex >= 0)
                {
                    PreviousProgram = (TvProgram)TvPrograms[PreviousIndex];
                    PreviousProgramIsPresent = true;
                }

                TimeSpan ProgrammaLengte;

                ProgrammaLengte = tvprogram.EndTime - tvprogram.StartTime;

                // A program is flagged when its length has zero hours and at most two minutes, or
                // when its clumpidx starts with "0" and its length has zero hours and at most five
                // minutes. For example, 20:00 to 20:02 is flagged, and 20:00 to 20:04 is flagged
                // only if clumpidx is something like "0/2".
                if ((ProgrammaLengte.Hours == 0 && ProgrammaLengte.Minutes <= 2) || (tvprogram.ClumpIdx != null && tvprogram.ClumpIdx.Substring(0,1) == "0" && ProgrammaLengte.Hours == 0 && ProgrammaLengte.Minutes <= 5))
                {
                    tvprogram.Delete = true;
                    // The next program takes over the flagged program's start time when that next
                    // start is not on the hour or half hour, or when the flagged program is longer
                    // than two minutes, which happens only in the clumpidx case. The previous
                    // program is then extended up to that start.
                    if ((NextProgramIsPresent && NextProgram.StartTime.Minute != 0 && NextProgram.StartTime.Minute != 30)
                        || (ProgrammaLengte.Minutes > 2))
                    {
                        NextProgram.StartTime = tvprogram.StartTime;
                    }
                    if (PreviousProgramIsPresent)
                    {
                        if (NextProgramIsPresent)
                        {
                            PreviousProgram.EndTime = NextProgram.StartTime;
                        }
                    }
                }
                // A zero-length program, or one that has no end time, is flagged regardless of the
                // tests above.
                if (tvprogram.StartTime == tvprogram.EndTime ||
                    tvprogram.EndTime == DateTime.MinValue)
                {
                    tvprogram.Delete = true;
                }

                if (tvprogram.EndTime == DateTime.MinValue)
                {
                    tvprogram.Delete = true;
                }
                Index++;

            }
        }

        /// <summary>
        /// Sorts in place by start time using StartTimeCompare. This must run before the end-time
        /// and correction passes, because they look at list neighbours by index.
        /// </summary>
        public void SortPrograms()
        {
            StartTimeCompare TimeOfStarting = new StartTimeCompare();
            tvprograms.Sort(TimeOfStarting);
        }
    }

    // Interface voor ArrayList (TvPrograms) sorteer op basis van starttijd
    public class StartTimeCompare : IComparer
    {
        /// <summary>
        /// Orders TvProgram objects by StartTime, earliest first.
        /// </summary>
        int IComparer.Compare(object x, object y)
        {
            return DateTime.Compare((x as TvProgram).StartTime, (y as TvProgram).StartTime);
        }
    }

    // Interface voor ArrayList (Channels) op basis van Id
    public class ChannelIdCompare : IComparer
    {
        int IComparer.Compare(object x, object y)
        {
            // Orders channels by Id without regard to case. GetProgramsFromFile relies on this to
            // sort the list before a binary search with ChannelIdFind.
            return string.Compare((x as Channel).Id, (y as Channel).Id, true);
        }
    }

    // Interface voor ArrayList (Channels) op basis van Nr
    public class ChannelNrCompare : IComparer
    {
        int IComparer.Compare(object x, object y)
        {
            // Compares Nr as text without regard to case, so "10" sorts before "2".
            return string.Compare((x as Channel).Nr, (y as Channel).Nr, true);
        }
    }

    // Interface voor ArrayList (Channels) search op basis van Id
    public class ChannelIdFind : IComparer
    {
        int IComparer.Compare(object x, object y)
        {
            // Compares a Channel on the left with a plain id string on the right, using the same
            // case-insensitive rule as ChannelIdCompare, so that ArrayList.BinarySearch can look a
            // channel up by its id string.
            return string.Compare((x as Channel).Id, y as string, true);
        }
    }

    internal static class Xmltv
    {

        /// <summary>
        /// Loads the whole config file and returns the inner text of the first element with this
        /// tag name anywhere in it, or null when no such element exists. Each call parses the file
        /// again.
        /// </summary>
        public static string GetParameterFromConfig(string Parameter, string ConfigFile)
        {
            string FoundElementText = null;
            XmlDocument ReadXmlFile = new XmlDocument();
            ReadXmlFile.Load(ConfigFile);
            XmlNodeList ElementList = ReadXmlFile.GetElementsByTagName(Parameter);
            if (ElementList.Count > 0)
            {
                FoundElementText = ElementList.Item(0).InnerText;
            }

            return FoundElementText;
        }

        /// <summary>
        /// Only the exact lowercase text "true" gives true; null, "True" and every other value give
        /// false.
        /// </summary>
        public static bool ConvertStringParameterToBool(string Parameter)
        {
            if (Parameter == "true")
                return true;
            return false;
        }

        /// <summary>
        /// Streams the config file and builds one Channel for each channel element, in document
        /// order. This order becomes the output order in GenerateXmltvFile. An id, name or nr
        /// element that is missing leaves that property null.
        /// </summary>
        public static ArrayList LoadChannelsFromConfig(string ConfigFile)
        {
            XmlTextReader XmlSource = new XmlTextReader(ConfigFile);
            ArrayList Channels = new ArrayList();

            while (XmlSource.Read())
            {
                if (XmlSource.NodeType == XmlNodeType.Element)
                {
                    switch(XmlSource.LocalName)
                    {
                        case ("channel"):
                            Channel tvchannel = new Channel();
                            Channels.Add(tvchannel);
                            // The subtree reader shares its position with XmlSource, so reading
                            // child content through XmlSource moves this inner loop forward too.
                            // The loop ends at the channel's closing tag.
                            XmlReader NestedDocument = XmlSource.ReadSubtree();
                            while (NestedDocument.Read())
                            {
                                switch (XmlSource.LocalName)
                                {
                                    case ("id"):
                                        tvchannel.Id = XmlSource.ReadElementContentAsString();
                                        break;
                                    case ("name"):
                                        tvchannel.Name = XmlSource.ReadElementContentAsString();
                                        break;
                                    case ("nr"):
                                        tvchannel.Nr = XmlSource.ReadElementContentAsString();
                                        break;
                                }
                            }
                            break;
                    }
                }
            }
            XmlSource.Close();
            return Channels;
        }

        /// <summary>
        /// Returns null after logging when the file cannot be created. Otherwise it returns the
        /// writer with the XML declaration written and the root tv element open; the caller has to
        /// finish the file with CloseDocument.
        /// </summary>
        private static XmlTextWriter CreateXmltvFileAndStart(string XmltvTarget, Log LogFile)
        {
            XmlTextWriter XmltvTargetFile = null;
            bool FileError = false;

            // Maak een xmltvoutput aan

            try
            {
                XmltvTargetFile = new XmlTextWriter(XmltvTarget, null);
            }
            catch (Exception CreateFileError1)
            {
                LogFile.ErrorMessage("Het bestand " + XmltvTarget + " kan niet worden aangemaakt. " + CreateFileError1.Message, true);
                FileError = true;
            }

            if (FileError)
                return null;

            XmltvTargetFile.Formatting = Formatting.Indented;
            XmltvTargetFile.Indentation = 6;

            XmltvTargetFile.Namespaces = false;

            XmltvTargetFile.WriteStartDocument();

            XmltvTargetFile.WriteStartElement("tv");
            XmltvTargetFile.WriteAttributeString("generator-info-name", "NLGrabXMLTV for tvguide.example");
            XmltvTargetFile.WriteAttributeString("generator-info-url", "grabber@mail.example");

            return XmltvTargetFile;
        }

        /// <summary>
        /// Writes a settings file in the format that LoadChannelsFromConfig and
        /// GetParameterFromConfig read. It contains one channel element for each channel, followed
        /// by updateepg set to false and a default output file path. If the file cannot be created,
        /// the error is logged and nothing is written.
        /// </summary>
        public static void CreateSampleConfigFile(string XmlConfig, ArrayList Channels, Log LogFile)
        {
            XmlTextWriter XmltvTargetFile = null;
            bool FileError = false;

            try
            {
                XmltvTargetFile = new XmlTextWriter(XmlConfig, null);
            }
            catch (Exception CreateFileError1)
            {
                LogFile.ErrorMessage("Het bestand " + XmlConfig + " kan niet worden aangemaakt. " + CreateFileError1.Message, true);
                FileError = true;
            }

            if (FileError)
                return;

            XmltvTargetFile.Formatting = Formatting.Indented;
            XmltvTargetFile.Indentation = 6;
            XmltvTargetFile.Namespaces = false;
            XmltvTargetFile.WriteStartDocument();
            XmltvTargetFile.WriteStartElement("settings");
            // Channel numbers are assigned from 1 in list order, and any Nr already on the channel
            // is ignored. The third channel gets "3".
            int Nr = 0;
            foreach (Channel tvchannel in Channels)
            {
                Nr++;
                XmltvTargetFile.WriteStartElement("channel");
                XmltvTargetFile.WriteStartElement("id");
                XmltvTargetFile.WriteString(tvchannel.Id);
                XmltvTargetFile.WriteEndElement();
                XmltvTargetFile.WriteStartElement("name");
                XmltvTargetFile.WriteString(tvchannel.Name);
                XmltvTargetFile.WriteEndElement();
                XmltvTargetFile.WriteStartElement("nr");
                XmltvTargetFile.WriteString(Nr.ToString());
                XmltvTargetFile.WriteEndElement();
                XmltvTargetFile.WriteEndElement();
            }
            XmltvTargetFile.WriteStartElement("updateepg");
            XmltvTargetFile.WriteString("false");
            XmltvTargetFile.WriteEndElement();
            XmltvTargetFile.WriteStartElement("outputfile");
            XmltvTargetFile.WriteString("c:\\xmltv.xml");
            XmltvTargetFile.WriteEndElement();
            XmltvTargetFile.WriteEndElement();
            XmltvTargetFile.Close();
        }

        /// <summary>
        /// Closes the root element opened by CreateXmltvFileAndStart, then closes the writer, which
        /// flushes the output to the file.
        /// </summary>
        private static void CloseDocument(XmlTextWriter XmltvTargetFile)
        {
            // Einde bestand
            XmltvTargetFile.WriteEndElement();
            XmltvTargetFile.Close();
        }

        /// <summary>
        /// Returns the paths of the unpacked XML files, one for each day that downloaded and
        /// unpacked successfully. Days that fail are logged and skipped, so the list can be shorter
        /// than Days or empty.
        /// </summary>
        public static ArrayList DownloadFromWww(string DownloadDirectory, int Days, Log LogFile)
        {

            string Website = "http://tvguide.example/";

            LogFile.InfoMessage("Website: " + Website, true);

            // xmltv.dtd

            string DownloadUrl = null;
            string DownloadFile = DownloadDirectory + "\\xmltv.dtd";
            string FileNameWithoutExtension = null;
            string FileExtension = null;
            string FileName = null;
            string UnzippedFile = null;
            string DownloadPlace = null;
            bool DownloadError = false;
            ArrayList XmlFiles = new ArrayList();


            // The DTD is fetched only when it is not already in the download directory. If that
            // download fails, the method returns the empty list before any day is tried.
            if (!File.Exists(DownloadFile))
            {
                LogFile.InfoMessage("Xmltv.dtd is nog niet aanwezig en zal worden gedownload", false);

                DownloadUrl = Website + "xmltv.dtd";

                FileNameWithoutExtension = "xmltv";
                FileExtension = "dtd";
                FileName = FileNameWithoutExtension + "." + FileExtension;
                DownloadPlace = DownloadDirectory + "\\" + FileName;

                try
                {
                    WebClient client = new WebClient();
                    client.Headers.Add("user-agent", "NLGrabXMLTV 1.0");
                    LogFile.InfoMessage("Download van " + FileName, true);
                    client.DownloadFile(DownloadUrl, DownloadPlace);
                }

                catch (Exception DownloadError1)
                {
                    DownloadError = true;
                    LogFile.ErrorMessage("Fout bij download van " + FileName + " ->" + DownloadError1.Message, true);
                    LogFile.ErrorMessage(FileName + " is niet beschikbaar, dus de overige downloads worden geanuleerd", false);
                    return XmlFiles;
                }

                if (!DownloadError)
                {
                    LogFile.InfoMessage("Download van " + FileName + " geslaagd", false);
                }
            }


            // download.xmltv.gz en haal uit


            string ExtractFile = null;

            // Day 0 is today. With Days = 3 the files for today and the next two days are
            // requested, each based on DateTime.Now plus i days.
            for (int i = 0; i < Days; i++)
            {
                DateTime DownloadDate = DateTime.Now;
                DownloadDate = DownloadDate.AddDays(i);
                int Month = DownloadDate.Month;
                int Year = DownloadDate.Year;
                int Day = DownloadDate.Day;

                // The name is "tv-" followed by a four-digit year and a two-digit month and day.
                // The download keeps the "xmltv.gz" extension, and the unpacked file gets the same
                // stem with ".xml".
                FileNameWithoutExtension = "tv-" + Year.ToString() + String.Format("{0:00}", Month) + String.Format("{0:00}", Day);
                FileExtension = "xmltv.gz";
                FileName = FileNameWithoutExtension + "." + FileExtension;
                DownloadPlace = DownloadDirectory + "\\" + FileName;

                DownloadUrl = Website + FileName;

                FileExtension = "xml";
                UnzippedFile = FileNameWithoutExtension + "." + FileExtension;

                ExtractFile = DownloadDirectory + "\\" + UnzippedFile;

                DownloadError = false;

                try
                {
                    WebClient client = new WebClient();
                    client.Headers.Add("user-agent", "NLGrabXMLTV 1.0");
                    LogFile.InfoMessage("Download van " + FileName, true);
                    client.DownloadFile(DownloadUrl, DownloadPlace);
                }

                catch (Exception DownloadError1)
                {
                    DownloadError = true;
                    LogFile.ErrorMessage("Fout bij download van " + FileName + " ->" + DownloadError1.Message, true);
                }

                // uit het gedownloade bestand pakken we zodadelijk een .xml bestand
                if (!DownloadError)
                {

                    LogFile.InfoMessage("Download van " + FileName + " geslaagd");

                    // Decompresses with SharpZipLib's GZip stream into a new file. Any existing
                    // file with that name is overwritten by File.Create.
                    Stream UnzipFileStream = new GZipInputStream(File.OpenRead(DownloadPlace));
                    FileStream ExtractFileStream = File.Create(ExtractFile);

                    int Size = 2048;
                    byte[] Bytes = new byte[Size];

                    LogFile.InfoMessage("Uitpakken " + FileName);

                    // A file that cannot be unpacked is logged and skipped like a failed download;
                    // both streams are closed either way.
                    try
                    {
                        while (true)
                        {
                            // Size serves both as the count requested from Read and as the count
                            // it returns. The loop stops when Read returns 0 at the end of the
                            // stream.
                            Size = UnzipFileStream.Read(Bytes, 0, Size);
                            if (Size > 0)
                            {
                                ExtractFileStream.Write(Bytes, 0, Size);
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                    catch (Exception UnzipError1)
                    {
                        LogFile.ErrorMessage("Fout bij uitpakken van " + FileName + " ->" + UnzipError1.Message, true);
                        // The continue runs the finally block first, so both streams are closed.
                        // It then skips adding the path and deleting the downloaded archive for
                        // this day.
                        continue;
                    }
                    finally
                    {
                        UnzipFileStream.Close();
                        ExtractFileStream.Close();
                    }
                    LogFile.InfoMessage(FileName + " is uitgepakt naar " + UnzippedFile);

                    // Only after unpacking succeeds is the path added to the result and the gz
                    // archive deleted.
                    XmlFiles.Add(ExtractFile);

                    // Originele gedownloade bestand wissen
                    File.Delete(DownloadPlace);
                    LogFile.InfoMessage(FileName + " is verwijderd");

                }
            }
            return XmlFiles;
        }

        /// <summary>
        /// Adds each programme element to the channel whose Id matches its channel attribute.
        /// Programmes for channels that are not in the list are skipped.
        /// </summary>
        public static void GetProgramsFromFile(XmlTextReader XmlSource, ArrayList Channels)
        {
            ArrayList TempChannels = new ArrayList();
            // Clone is shallow, so the sorted copy holds the same Channel objects. Programs added
            // through it end up on the caller's channels, while the caller's list keeps its own
            // order.
            TempChannels = (ArrayList)Channels.Clone();
            ChannelIdCompare IdSorteren = new ChannelIdCompare();
            TempChannels.Sort(IdSorteren);

            ChannelIdFind Find = new ChannelIdFind();
            while (XmlSource.Read())
            {
                if (XmlSource.NodeType == XmlNodeType.Element)
                {
                    switch (XmlSource.LocalName)
                    {
                        case "programme":
                            TvProgram tvprogram = new TvProgram();

                            string StartTime = XmlSource.GetAttribute("start");
                            if (StartTime != null)
                            {
                                tvprogram.StartTime = StringToDateTime(StartTime);
                                // The start attribute is read as 14 digits, a space at index 14,
                                // and a five-character UTC offset from index 15, such as "+0200".
                                // Only this offset is kept, and it is later written for both the
                                // start and the stop time.
                                tvprogram.TimeZone = StartTime.Substring(15, 5);
                            }

                            string StopTime = XmlSource.GetAttribute("stop");
                            if (StopTime != null)
                            {
                                tvprogram.EndTime = StringToDateTime(StopTime);
                            }

                            string ClumpIdx = XmlSource.GetAttribute("clumpidx");
                            if (ClumpIdx != null)
                            {
                                tvprogram.ClumpIdx = ClumpIdx;
                            }


                            string ChannelId = XmlSource.GetAttribute("channel");

                            // A binary search is valid here only because TempChannels was sorted
                            // with ChannelIdCompare, which uses the same comparison as
                            // ChannelIdFind. A negative result means the id is unknown.
                            int ChannelIndex = TempChannels.BinarySearch(ChannelId, Find);
   
                            if (ChannelIndex >= 0)
                            {
                                Channel SelectedChannel = (Channel)TempChannels[ChannelIndex];
    
                                SelectedChannel.AddProgram(tvprogram);

                                // Child elements are read through XmlSource while the subtree
                                // reader drives the loop, in the same way as in
                                // LoadChannelsFromConfig.
                                XmlReader NestedDocument = XmlSource.ReadSubtree();
                                while (NestedDocument.Read())
                                {
                                    switch (XmlSource.LocalName)
                                    {
                                        case "title":
                                            tvprogram.Name = XmlSource.ReadElementContentAsString();
                                            break;
                                        case "sub-title":
                                            tvprogram.SubTitle = XmlSource.ReadElementContentAsString();
                                            break;
                                        case "desc":
                                            tvprogram.Description = XmlSource.ReadElementContentAsString();
                                            // Line breaks in descriptions are turned into spaces.
                                            // Double breaks are replaced first, so that a
                                            // paragraph break becomes one space rather than two.
                                            tvprogram.Description = tvprogram.Description.Replace("\n\n", " ");
                                            tvprogram.Description = tvprogram.Description.Replace("\n", " ");
                                            break;
                                        case "category":
                                            tvprogram.Genre = XmlSource.ReadElementContentAsString();
                                            break;
                                        case "credits":
                                            // Credits, subtitles, url and episode-num are stored
                                            // as their complete outer XML text. GenerateXmltvFile
                                            // parses these fragments again and copies them
                                            // unchanged into the output.
                                            tvprogram.AddNonGbpvrData(XmlSource.ReadOuterXml());
                                            break;
                                        case "subtitles":
                                            string Subtitle = XmlSource.ReadOuterXml();
                                            tvprogram.AddNonGbpvrData(Subtitle);
                                            break;
                                        case "url":
                                            tvprogram.AddNonGbpvrData(XmlSource.ReadOuterXml());
                                            break;
                                        case "episode-num":
                                            tvprogram.AddNonGbpvrData(XmlSource.ReadOuterXml());
                                            break;
                                    }
                                }
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Builds channels from the channel elements of a downloaded guide file. The id comes from
        /// the id attribute and the name from display-name, and Nr stays null.
        /// </summary>
        public static ArrayList GetChannelsFromFile(XmlTextReader XmlSource)
        {
            ArrayList Channels = new ArrayList();

            while (XmlSource.Read())
            {
                if (XmlSource.NodeType == XmlNodeType.Element)
                {
                    switch (XmlSource.LocalName)
                    {
                        case "channel":
                            Channel tvchannel = new Channel();
                            Channels.Add(tvchannel);
                            tvchannel.Id = XmlSource.GetAttribute("id");
                            XmlReader NestedDocument = XmlSource.ReadSubtree();
                            while (NestedDocument.Read())
                            {
                                switch (XmlSource.LocalName)
                                {
                                    case "display-name":
                                        tvchannel.Name = XmlSource.ReadElementContentAsString();
                                        break;
                                }
                            }
                            break;
                    }
                }
            }
            return Channels;
        }

        private static DateTime StringToDateTime(string datetime)
        {

            // 20080424110000 +0200

            string datetimewithouttimezone = datetime.Substring(0, 14);

            // Only the first 14 characters are parsed with the exact pattern yyyyMMddHHmmss. The
            // offset after them is dropped, so the result is the wall-clock time as written in the
            // file.
            return XmlConvert.ToDateTime(datetimewithouttimezone, "yyyyMMddHHmmss");

        }

        /// <summary>
        /// Rebuilds the XMLTV time text from the date and time parts, with the seconds always
        /// written as "00" and the given offset appended after a space. For example, 21:05:30 is
        /// written as hour 21, minute 05 and seconds 00. A null offset leaves only the trailing
        /// space.
        /// </summary>
        public static string DateTimeToString(DateTime datetime, string timezone)
        {
            int Year = datetime.Year;
            int Month = datetime.Month;
            int Date = datetime.Day;
            int Hour = datetime.Hour;
            int Minute = datetime.Minute;

            string DateTimeString = Year.ToString() + String.Format("{0:00}", Month) + String.Format("{0:00}", Date)
                + String.Format("{0:00}", Hour) + String.Format("{0:00}", Minute) + "00" + " " + timezone;

            return DateTimeString;
        }

        /// <summary>
        /// Writes every channel definition first and then all programs channel by channel, in the
        /// order of the Channels list. Returns without writing anything if the output file cannot
        /// be created.
        /// </summary>
        public static void GenerateXmltvFile(string XmltvTarget, ArrayList Channels, Log LogFile)
        {

            XmlTextWriter XmltvTargetFile = CreateXmltvFileAndStart(XmltvTarget, LogFile);
            if (XmltvTargetFile == null)
                return;

            LogFile.InfoMessage(XmltvTarget + " is aangemaakt");

            foreach (Channel tvchannel in Channels)
            {
                // Each channel gets two display-name elements: first its name, then its Nr.
                XmltvTargetFile.WriteStartElement("channel");
                XmltvTargetFile.WriteAttributeString("id", tvchannel.Id);
                XmltvTargetFile.WriteStartElement("display-name");
                XmltvTargetFile.WriteString(tvchannel.Name);
                XmltvTargetFile.WriteEndElement();
                XmltvTargetFile.WriteStartElement("display-name");
                XmltvTargetFile.WriteString(tvchannel.Nr);
                XmltvTargetFile.WriteEndElement();
                XmltvTargetFile.WriteEndElement();
            }
            
            foreach (Channel tvchannel in Channels)
            {

                foreach (TvProgram tvprogram in tvchannel.TvPrograms)
                {
                    
                    // Programs still flagged for deletion are skipped here as well, so the output
                    // is correct even when DeletePrograms has not run.
                    if (tvprogram.Delete == false)
                    {

                        XmltvTargetFile.WriteStartElement("programme");

                        string StartTime = DateTimeToString(tvprogram.StartTime, tvprogram.TimeZone);
                        XmltvTargetFile.WriteAttributeString("start", StartTime);
                        string EndTime = DateTimeToString(tvprogram.EndTime, tvprogram.TimeZone);
                        XmltvTargetFile.WriteAttributeString("stop", EndTime);
                        XmltvTargetFile.WriteAttributeString("channel", tvchannel.Id);

                        XmltvTargetFile.WriteStartElement("title");
                        XmltvTargetFile.WriteAttributeString("lang", "nl");
                        XmltvTargetFile.WriteString(tvprogram.Name);
                        XmltvTargetFile.WriteEndElement();

                        if (tvprogram.SubTitle != null)
                        {
                            XmltvTargetFile.WriteStartElement("sub-title");
                            XmltvTargetFile.WriteAttributeString("lang", "nl");
                            XmltvTargetFile.WriteString(tvprogram.SubTitle);
                            XmltvTargetFile.WriteEndElement();
                        }

                        if (tvprogram.Description != null)
                        {
                            XmltvTargetFile.WriteStartElement("desc");
                            XmltvTargetFile.WriteAttributeString("lang", "nl");
                            XmltvTargetFile.WriteString(tvprogram.Description);
                            XmltvTargetFile.WriteEndElement();
                        }

                        if (tvprogram.Genre != null)
                        {
                            XmltvTargetFile.WriteStartElement("category");
                            XmltvTargetFile.WriteAttributeString("lang", "nl");
                            XmltvTargetFile.WriteString(tvprogram.Genre);
                            XmltvTargetFile.WriteEndElement();
                        }

                        // Each stored fragment is parsed into its own XmlDocument and copied node
                        // by node, with attributes, into the programme element.
                        foreach (string NonGbpvrData in tvprogram.Nongbpvrdata)
                        {
                            XmlDocument CreditsXml = new XmlDocument();
                            CreditsXml.Load(new StringReader(NonGbpvrData));

                            XmlNodeReader CreditsElement = new XmlNodeReader(CreditsXml);
                            XmltvTargetFile.WriteNode(CreditsElement, true);
                             
                        }

                        XmltvTargetFile.WriteEndElement();
                    }
                }
            }

            CloseDocument(XmltvTargetFile);

            LogFile.InfoMessage(XmltvTarget + " is gereed", true);
        }

        /// <summary>
        /// Deletes each unpacked guide file and logs its bare file name, which FileInfo.Name
        /// supplies.
        /// </summary>
        internal static void DeleteTemporaryXmlFiles(ArrayList XmlFiles, Log LogFile)
        {
            // Verwijder de gebruikte XmlFiles
            foreach (string XmlFile in XmlFiles)
            {
                FileInfo TempFile = new FileInfo(XmlFile);
                File.Delete(XmlFile);
                LogFile.InfoMessage(TempFile.Name + " is verwijderd");
            }
        }

        /// <summary>
        /// Reads an install directory from a value under a LocalMachine registry key. If the key or
        /// the value is missing, it logs that and returns. Otherwise it runs an executable from
        /// that directory twice, first to empty the guide data and then to load it again, and waits
        /// for each run to finish.
        /// </summary>
        internal static void UpdateEpgGbpvr(Log LogFile)
        {
            // Voer pvrx2.exe uit om de EPG van GBPVR te legen en opnieuw te vullen

            Microsoft.Win32.RegistryKey RegistryCurrentKey = Microsoft.Win32.Registry.LocalMachine;
            // The value name is passed through ToUpper before the lookup.
            string RegistryKey = "SOFTWARE\\devnz";
            Microsoft.Win32.RegistryKey RegGBPVR = RegistryCurrentKey.OpenSubKey(RegistryKey);
            string RegistryValue = "GBPVR InstallDir";
            
            string GbpvrInstallDirectory = null;
            if (RegGBPVR != null)
                GbpvrInstallDirectory = (string)RegGBPVR.GetValue(RegistryValue.ToUpper());

            // GBPVR niet gevonden
            if (GbpvrInstallDirectory == null)
            {
                LogFile.InfoMessage("GBPVR werd niet gevonden op deze PC.");
                return;
            }
                    
            // The directory is joined to the executable name without adding a separator, so the
            // stored value has to end with one.
            ProcessStartInfo EmptyEpg = new ProcessStartInfo(GbpvrInstallDirectory + "pvrx2.exe", "-emptyepgonly");
            EmptyEpg.WindowStyle = ProcessWindowStyle.Minimized;
            EmptyEpg.WorkingDirectory = GbpvrInstallDirectory;

            LogFile.InfoMessage("Verwijderen EPG GBPVR ...", true);
            Process CommandEmptyEpg = Process.Start(EmptyEpg);
            CommandEmptyEpg.WaitForExit();
            LogFile.InfoMessage("Verwijderen EPG GBPVR gereed", true);

            ProcessStartInfo UpdateEpg = new ProcessStartInfo(GbpvrInstallDirectory + "pvrx2.exe", "-updateepgonly");
            UpdateEpg.WindowStyle = ProcessWindowStyle.Minimized;
            UpdateEpg.WorkingDirectory = GbpvrInstallDirectory;

            LogFile.InfoMessage("Uitvoeren EPG-update voor GBPVR ...", true);
            Process CommandUpdateEpg = Process.Start(UpdateEpg);
            CommandUpdateEpg.WaitForExit();
            LogFile.InfoMessage("EPG-update voor GBPVR gereed", true);



        }
    }

    /// <summary>
    /// One programme entry. StartTime and EndTime stay DateTime.MinValue when the source has no
    /// start or stop attribute, and the Channel correction methods test for that value.
    /// </summary>
    public class TvProgram
    {
        private int key;
        private DateTime starttime;
        private DateTime endtime;
        private string timezone;
        private string name;
        private string subtitle;
        private string description;
        private string genre;
        private string clumpidx;
        /// <summary>
        /// Set by Channel.CorrectProgramInfo. Flagged programs are removed by DeletePrograms and
        /// skipped by GenerateXmltvFile.
        /// </summary>
        private bool delete;
        /// <summary>
        /// Raw outer-XML fragments of source elements that are copied to the output without being
        /// read further.
        /// </summary>
        private ArrayList nongbpvrdata;

        public int Key
        {
            set { key = value; }
            get { return key; }
        }

        public DateTime StartTime
        {
            set { starttime = value; }
            get { return starttime; }
        }

        public DateTime EndTime
        {
            set { endtime = value; }
            get { return endtime; }
        }

        public string TimeZone
        {
            set { timezone = value; }
            get { return timezone; }
        }

        public string Name
        {
            set { name = value; }
            get { return name; }
        }

        public string SubTitle
        {
            set { subtitle = value; }
            get { return subtitle; }
        }

        public string Description
        {
            set { description = value; }
            get { return description; }
        }

        public string Genre
        {
            set { genre = value; }
            get { return genre; }
        }

        public string ClumpIdx
        {
            set { clumpidx = value; }
            get { return clumpidx; }
        }

        public bool Delete
        {
            set { delete = value; }
            get { return delete; }
        }

        public ArrayList Nongbpvrdata
        {
            set { nongbpvrdata = value; }
            get { return nongbpvrdata; }
        }

        public TvProgram()
        {
            nongbpvrdata = new ArrayList();
        }

        public void AddNonGbpvrData(string XmlData)
        {
            nongbpvrdata.Add(XmlData);
        }

        
    }
}
