using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace BelroVio
{
    /// <summary>
    /// The private-profile (INI file) calls ConfigString makes, in managed code: sections and keys
    /// match ignoring case, and a value is what follows the first '=', trimmed.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Copies the value, or the default when the file, the section or the key is missing, cut
        /// to nSize - 1 characters, into lpReturnedString; returns the number of characters copied.
        /// </summary>
        public static int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, int nSize, string lpFileName)
        {
            string value = lpDefault ?? string.Empty;
            if (File.Exists(lpFileName))
            {
                List<string> lines = File.ReadAllLines(lpFileName).ToList();
                int index = FindKey(lines, lpAppName, lpKeyName, out _);
                if (index != -1) value = lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
            }
            if (value.Length > nSize - 1) value = value.Substring(0, Math.Max(0, nSize - 1));
            lpReturnedString.Clear().Append(value);
            return value.Length;
        }

        /// <summary>
        /// Sets the key's value, creating the file, the section or the key as needed.
        /// </summary>
        public static bool WritePrivateProfileString(string lpAppName, string lpKeyName, string lpString, string lpFileName)
        {
            List<string> lines = File.Exists(lpFileName) ? File.ReadAllLines(lpFileName).ToList() : new List<string>();
            string entry = lpKeyName + "=" + lpString;
            int index = FindKey(lines, lpAppName, lpKeyName, out int sectionEnd);
            if (index != -1)
                lines[index] = lines[index].Substring(0, lines[index].IndexOf('=') + 1) + lpString;
            else if (sectionEnd != -1)
                lines.Insert(sectionEnd, entry);
            else
            {
                lines.Add("[" + lpAppName + "]");
                lines.Add(entry);
            }
            File.WriteAllLines(lpFileName, lines);
            return true;
        }

        /// <summary>
        /// The line of the key in the section, or -1; sectionEnd is the line after the section's
        /// last entry, or -1 when there is no such section.
        /// </summary>
        private static int FindKey(List<string> lines, string section, string key, out int sectionEnd)
        {
            sectionEnd = -1;
            bool inSection = false;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                    if (inSection) sectionEnd = i + 1;
                    continue;
                }
                if (!inSection || line.Length == 0 || line.StartsWith(";")) continue;
                sectionEnd = i + 1;
                int equals = line.IndexOf('=');
                if (equals != -1 && string.Equals(line.Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }
    }
}
