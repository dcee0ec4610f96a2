/*
 * Appends one line per call to PCL.log in the local folder. Each line is an invariant-culture
 * timestamp with milliseconds, the level in brackets, then source and message. Info, Warning and
 * Error differ only in the level text they pass to the shared static Write.
 */
using System;
using System.Globalization;
using System.IO;
using PCL.Class;

namespace Logger
{
    public class Logger
    {
        #region Fields

        private static readonly object Obj = new object();

        private const string FileName = @"PCL.log";

        #endregion Fields

        #region Methods

        public void Info(string message, string source, bool show)
        {
            Write("Info", message, source);
        }

        public void Warning(string message, string source, bool show)
        {
            Write("Warning", message, source);
        }

        public void Error(string message, string source, bool show)
        {
            Write("Error", message, source);
        }

        private static void Write(string level, string message, string source)
        {
            string line = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2} {3}{4}",
                DateTime.Now, level, source, message, Environment.NewLine);
            // The static lock covers every Logger instance, so lines from concurrent threads are
            // never interleaved within the file.
            lock (Obj)
            {
                File.AppendAllText(Path.Combine(Globals.Instance.LocalFolder, FileName), line);
            }
        }

        #endregion Methods
    }
}
