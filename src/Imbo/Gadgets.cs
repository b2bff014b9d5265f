/*
 * Holds helpers shared by the import. Two helpers show text in Notepad. The others read platform
 * configuration variables and return a default when a variable is undefined (null) or, for
 * numbers, unparsable.
 */
using System.Diagnostics;
using System.IO;

using Bentley.DgnPlatformNET;

namespace Imbo
{
    public class Gadgets
    {
        /// <summary>
        /// Returns false when the file is missing. Otherwise it returns the result of
        /// Process.Start. The using block releases only the Process object; Notepad keeps running.
        /// </summary>
        public static bool Notepad(string file)
        {
            if (!File.Exists(file))
            {
                return false;
            }
            using (Process proc = new Process
            {
                StartInfo = { FileName = "notepad.exe", Arguments = file }
            })
                return (proc.Start());
        }

        public static void NotepadInfo(string content)
        {
            // The same temp file is overwritten on every call.
            string fn = Path.GetTempPath() + @"Imbo.txt";
            File.WriteAllText(fn, content);
            Notepad(fn);
        }


        public static bool GetBoolVariable(string variableName, bool defaultValue)
        {
            string stringValue = ConfigurationManager.GetVariable(variableName);
            if (stringValue != null)
            {
                // Only the exact text "1" counts as true. "true" or " 1" give false, not the
                // default.
                return stringValue.Equals("1");
            }
            return defaultValue;
        }

        public static double GetDoubleVariable(string variableName, double defaultValue)
        {
            double d;
            string stringValue = ConfigurationManager.GetVariable(variableName);
            // Parsing uses the current culture, so the decimal mark follows the system settings.
            if (stringValue != null)
                if (double.TryParse(stringValue, out d))
                    return d;
            return defaultValue;
        }

        public static uint GetUintVariable(string variableName, uint defaultValue)
        {
            uint u;
            string stringValue = ConfigurationManager.GetVariable(variableName);
            if (stringValue != null)
            {
                // "-1" maps to uint.MaxValue, the same value Vykreslenie uses as the default
                // colour.
                if (stringValue.Trim() == "-1")
                    return uint.MaxValue;
                if (uint.TryParse(stringValue, out u))
                    return u;
            }
            return defaultValue;
        }

        public static string GetStringVariable(string variableName, string defaultValue)
        {
            string stringValue = ConfigurationManager.GetVariable(variableName);
            if (stringValue == null)
                return defaultValue;
            return stringValue;
        }
    }
}
