// Stand-in of the shared utility library (assembly Vector.Common): reads and writes ini files the
// way the Windows profile functions do.
using System;
using System.Collections.Generic;
using System.IO;

namespace Vector.CommonUtilities
{
    /// <summary>
    /// Ini file access: section and key names are case-insensitive, a missing file, section or key
    /// gives the default, and a write creates what is missing and keeps every other line.
    /// </summary>
    public static class IniFileHelper
    {
        public static int GetIniInt(string section, string key, int defaultValue, string fileName)
        {
            string value = GetIniString(section, key, null, fileName);
            if (value == null)
            {
                return defaultValue;
            }
            // like GetPrivateProfileInt: the leading digits count, anything else gives 0
            int end = (value.StartsWith("-") || value.StartsWith("+")) ? 1 : 0;
            while (end < value.Length && char.IsDigit(value[end]))
            {
                end++;
            }
            int result;
            return int.TryParse(value.Substring(0, end), out result) ? result : 0;
        }

        public static string GetIniString(string section, string key, string defaultValue, string fileName)
        {
            List<string> lines = ReadLines(fileName);
            int sectionLine = FindSection(lines, section);
            if (sectionLine >= 0)
            {
                int keyLine = FindKey(lines, sectionLine, key);
                if (keyLine >= 0)
                {
                    string line = lines[keyLine];
                    return line.Substring(line.IndexOf('=') + 1).Trim();
                }
            }
            return defaultValue;
        }

        public static bool WriteIniInt(string section, string key, int value, string fileName)
        {
            return WriteIniString(section, key, value.ToString(), fileName);
        }

        public static bool WriteIniString(string section, string key, string value, string fileName)
        {
            try
            {
                List<string> lines = ReadLines(fileName);
                string entry = key + "=" + value;
                int sectionLine = FindSection(lines, section);
                if (sectionLine < 0)
                {
                    lines.Add("[" + section + "]");
                    lines.Add(entry);
                }
                else
                {
                    int keyLine = FindKey(lines, sectionLine, key);
                    if (keyLine >= 0)
                    {
                        lines[keyLine] = entry;
                    }
                    else
                    {
                        // behind the last non-empty line of the section
                        int insertAt = sectionLine + 1;
                        for (int i = sectionLine + 1; i < lines.Count && !IsSectionHeader(lines[i]); i++)
                        {
                            if (lines[i].Trim().Length > 0)
                            {
                                insertAt = i + 1;
                            }
                        }
                        lines.Insert(insertAt, entry);
                    }
                }
                File.WriteAllLines(fileName, lines);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static List<string> ReadLines(string fileName)
        {
            try
            {
                if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
                {
                    return new List<string>(File.ReadAllLines(fileName));
                }
            }
            catch (Exception)
            {
            }
            return new List<string>();
        }

        private static bool IsSectionHeader(string line)
        {
            string trimmed = line.Trim();
            return trimmed.StartsWith("[") && trimmed.EndsWith("]");
        }

        private static int FindSection(List<string> lines, string section)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                string trimmed = lines[i].Trim();
                if (IsSectionHeader(trimmed) &&
                    string.Equals(trimmed.Substring(1, trimmed.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        private static int FindKey(List<string> lines, int sectionLine, string key)
        {
            for (int i = sectionLine + 1; i < lines.Count && !IsSectionHeader(lines[i]); i++)
            {
                int separator = lines[i].IndexOf('=');
                if (separator > 0 && !lines[i].TrimStart().StartsWith(";") &&
                    string.Equals(lines[i].Substring(0, separator).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
