/*
 * Appends timestamped or raw lines to one text file whose path is set through LogFile, and can
 * echo lines to the console. Every write method opens the file in append mode, writes, and closes
 * it again in a finally block, so no handle stays open between calls. LogFile must therefore be
 * set before CreateFile or any message method is called.
 */
using System;
using System.IO;

namespace Elroren.System
{
    public class Log
    {
        private string logfile;

        public string LogFile
        {
            set { logfile = value; }
            get { return logfile; }
        }

        public Log()
        {
        }

        /// <summary>
        /// Removes any earlier file at this path rather than creating a new one; the next message
        /// call creates the file again, because File.AppendText creates a missing file.
        /// </summary>
        public void CreateFile()
        {
            FileInfo ExistingFile = new FileInfo(logfile);
            if (ExistingFile.Exists)
            {
                ExistingFile.Delete();
            }
        }

        /// <summary>
        /// The date and time come from DateTime.ToString() in the current culture, followed by a
        /// dot and the milliseconds padded to three digits. The "INFO " level has a trailing space
        /// so that it lines up with the five-letter "ERROR".
        /// </summary>
        private static string FormatMessage(string Level, string Msg)
        {
            DateTime Now = DateTime.Now;
            return string.Format("{0:G}.{1:000} {2} {3}", Now.ToString(), Now.Millisecond, Level, Msg);
        }

        public void InfoMessage(string Msg)
        {
            StreamWriter Writer = File.AppendText(logfile);
            try
            {
                Writer.WriteLine(FormatMessage("INFO ", Msg));
            }
            finally
            {
                Writer.Close();
            }
        }

        public void InfoMessage(string Msg, bool ConsoleOutput)
        {
            StreamWriter Writer = File.AppendText(logfile);
            try
            {
                string Line = FormatMessage("INFO ", Msg);
                Writer.WriteLine(Line);
                if (ConsoleOutput)
                {
                    Console.WriteLine(Line);
                }
            }
            finally
            {
                Writer.Close();
            }
        }

        /// <summary>
        /// Unlike the overload that takes a flag, this one always echoes the line to the console,
        /// with an empty line in front of it.
        /// </summary>
        public void ErrorMessage(string Msg)
        {
            StreamWriter Writer = File.AppendText(logfile);
            try
            {
                string Line = FormatMessage("ERROR", Msg);
                Writer.WriteLine(Line);
                Console.WriteLine("\n" + Line);
            }
            finally
            {
                Writer.Close();
            }
        }

        public void ErrorMessage(string Msg, bool ConsoleOutput)
        {
            StreamWriter Writer = File.AppendText(logfile);
            try
            {
                string Line = FormatMessage("ERROR", Msg);
                Writer.WriteLine(Line);
                if (ConsoleOutput)
                {
                    Console.WriteLine("\n" + Line);
                }
            }
            finally
            {
                Writer.Close();
            }
        }

        /// <summary>
        /// Writes the text without a timestamp or level. With NewParagraph, a newline plus the line
        /// terminator from WriteLine leaves blank lines after the entry, which separates the blocks
        /// written by Channel.DeletePrograms.
        /// </summary>
        public void LongMessage(string Msg, bool NewParagraph)
        {
            StreamWriter Writer = File.AppendText(logfile);
            try
            {
                Writer.WriteLine(Msg);
                if (NewParagraph)
                {
                    Writer.WriteLine("\n");
                }
            }
            finally
            {
                Writer.Close();
            }
        }
    }
}
