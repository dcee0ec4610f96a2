/*
 * Reads Config.ini in the local folder as key=value lines, and also offers a substring helper.
 * ConfigIniValue rescans the file on every call and returns the trimmed text after the first '='
 * of the first line whose trimmed key matches. It returns an empty string when no line matches.
 * DeleteOnStartAndOnClose splits such a value on semicolons into file names to delete.
 */
using System;
using System.IO;
using PCL.Class;

namespace UtilsLib
{
    public static class UtilsL
    {
        #region Fields

        public enum ConfigIniType
        {
            HostPort,
            UsbCOMString
        }

        private const string ConfigIniFile = @"Config.ini";

        #endregion Fields

        #region Methods

        public static string ConfigIniValue(ConfigIniType type)
        {
            return ConfigIniValue(type.ToString());
        }

        private static string ConfigIniValue(string key)
        {
            foreach (string line in File.ReadAllLines(Path.Combine(Globals.Instance.LocalFolder, ConfigIniFile)))
            {
                int i = line.IndexOf('=');
                // i > 0 skips lines that have no '=' or that begin with one.
                if (i > 0 && line.Substring(0, i).Trim() == key)
                    return line.Substring(i + 1).Trim();
            }
            return string.Empty;
        }

        public static void DeleteOnStartAndOnClose()
        {
            foreach (string file in ConfigIniValue(nameof(DeleteOnStartAndOnClose)).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                File.Delete(Path.Combine(Globals.Instance.LocalFolder, file.Trim()));
        }

        public static string GetStringBetweenTwoStrings(string text, string start, string end)
        {
            int from = text.IndexOf(start, StringComparison.Ordinal);
            if (from < 0)
                return string.Empty;
            from += start.Length;
            int to = text.IndexOf(end, from, StringComparison.Ordinal);
            // For example, text "a<b>c</b>" with start "<b>" and end "</b>" gives from = 1 + 3 = 4
            // and to = 5, so the result is "c".
            return to < 0 ? string.Empty : text.Substring(from, to - from);
        }

        #endregion Methods
    }
}
