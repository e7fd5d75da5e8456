using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace service.ini
{
    /// <summary>
    /// Reads and writes a settings file in the profile format of kernel32's
    /// GetPrivateProfileString/WritePrivateProfileString: "[section]" headers and "key=value"
    /// lines, names matched without regard to case. The file is read and rewritten whole on each
    /// call, under one lock shared by every instance, since the service's jobs, its WCF
    /// operations and the GUI all write the same file.
    /// </summary>
    public class IniFile
    {
        private static readonly object fileLock = new object();
        public string path;

        public IniFile(string INIPath)
        {
            path = INIPath;
        }

        /// <summary>
        /// Writes the value under the key. A null key removes the whole section, and a null value
        /// removes the key. Missing sections are added at the end of the file, missing keys at the
        /// end of their section.
        /// </summary>
        public void IniWriteValue(string Section, string Key, string Value)
        {
            lock (fileLock)
            {
                List<string> lines = ReadLines();
                int start = FindSection(lines, Section);
                if (start < 0)
                {
                    if (Key == null || Value == null)
                        return;
                    lines.Add("[" + Section + "]");
                    lines.Add(Key + "=" + Value);
                }
                else
                {
                    int end = SectionEnd(lines, start);
                    if (Key == null)
                    {
                        lines.RemoveRange(start, end - start);
                    }
                    else
                    {
                        int keyLine = FindKey(lines, start, end, Key);
                        if (Value == null)
                        {
                            if (keyLine >= 0)
                                lines.RemoveAt(keyLine);
                        }
                        else if (keyLine >= 0)
                        {
                            lines[keyLine] = Key + "=" + Value;
                        }
                        else
                        {
                            // After the section's last non-blank line.
                            int insertAt = end;
                            while (insertAt > start + 1 && lines[insertAt - 1].Trim() == "")
                                insertAt--;
                            lines.Insert(insertAt, Key + "=" + Value);
                        }
                    }
                }
                File.WriteAllBytes(path, Encoding.Default.GetBytes(string.Join("\r\n", lines) + "\r\n"));
            }
        }

        /// <summary>
        /// The value of the key, or def when the file, the section or the key is missing.
        /// </summary>
        public string IniReadValue(string Section, string Key, string def)
        {
            lock (fileLock)
            {
                List<string> lines = ReadLines();
                int start = FindSection(lines, Section);
                if (start < 0)
                    return def;
                int keyLine = FindKey(lines, start, SectionEnd(lines, start), Key);
                if (keyLine < 0)
                    return def;
                string line = lines[keyLine];
                return line.Substring(line.IndexOf('=') + 1).Trim();
            }
        }

        /// <summary>
        /// The key names of a section, in file order; empty when the section is missing.
        /// </summary>
        public string[] GetEntryNames(string section)
        {
            lock (fileLock)
            {
                List<string> lines = ReadLines();
                int start = FindSection(lines, section);
                if (start < 0)
                    return new string[0];
                return lines.Skip(start + 1).Take(SectionEnd(lines, start) - start - 1)
                    .Where(l => l.Contains("=") && !l.TrimStart().StartsWith(";"))
                    .Select(l => l.Substring(0, l.IndexOf('=')).Trim())
                    .ToArray();
            }
        }

        private List<string> ReadLines()
        {
            if (!File.Exists(path))
                return new List<string>();
            return File.ReadAllLines(path, Encoding.Default).ToList();
        }

        private static int FindSection(List<string> lines, string section)
        {
            return lines.FindIndex(l => string.Equals(l.Trim(), "[" + section + "]", StringComparison.OrdinalIgnoreCase));
        }

        private static int SectionEnd(List<string> lines, int start)
        {
            int end = start + 1;
            while (end < lines.Count && !lines[end].TrimStart().StartsWith("["))
                end++;
            return end;
        }

        private static int FindKey(List<string> lines, int start, int end, string key)
        {
            for (int i = start + 1; i < end; i++)
            {
                int eq = lines[i].IndexOf('=');
                if (eq > 0 && string.Equals(lines[i].Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }
    }
}
