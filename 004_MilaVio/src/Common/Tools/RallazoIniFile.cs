using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace MilaVio.Common.Tools
{
    /// <summary>
    /// Reads and writes one ini file ("[Section]" lines, "Key=Value" lines, ';' comments).
    /// Section and key names match without regard to case. Every call reads the file again and
    /// every write saves it at once, so several instances on the same file stay in step.
    /// Numbers are written and read in the invariant culture.
    /// </summary>
    public class RallazoIniFile
    {
        private static readonly object s_lock = new object();

        public string Path { get; private set; }

        public RallazoIniFile(string path)
        {
            Path = path;
        }

        /// <summary>
        /// The stored value, or p_default when the file, the section or the key is missing or
        /// the text does not convert to the type of p_default.
        /// </summary>
        public T IniReadValue<T>(string p_section, string p_key, T p_default)
        {
            string text;
            lock (s_lock)
            {
                text = Find(ReadLines(), p_section, p_key, out int _);
            }
            if (text == null)
                return p_default;

            try
            {
                Type type = typeof(T);
                if (type == typeof(string))
                    return (T)(object)text;
                if (type.IsEnum)
                    return (T)Enum.Parse(type, text, true);
                if (type == typeof(bool) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int number))
                    return (T)(object)(number != 0);
                return (T)Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return p_default;
            }
        }

        /// <summary>
        /// Stores the value under the key, adding the section and the key when missing.
        /// </summary>
        public void IniWriteValue<T>(string p_section, string p_key, T p_value)
        {
            string text = p_value is IFormattable formattable
                ? formattable.ToString(null, CultureInfo.InvariantCulture)
                : (p_value == null ? "" : p_value.ToString());

            lock (s_lock)
            {
                List<string> lines = ReadLines();
                string found = Find(lines, p_section, p_key, out int index);
                string line = p_key + "=" + text;
                if (found != null)
                {
                    lines[index] = line;
                }
                else if (index >= 0)
                {
                    // section found: the key goes after its last non-blank line
                    lines.Insert(index, line);
                }
                else
                {
                    if (lines.Count > 0 && lines[lines.Count - 1].Trim().Length > 0)
                        lines.Add("");
                    lines.Add("[" + p_section + "]");
                    lines.Add(line);
                }

                FileInfo file = new FileInfo(Path);
                if (file.Directory != null && !file.Directory.Exists)
                    file.Directory.Create();
                File.WriteAllLines(Path, lines, Encoding.UTF8);
            }
        }

        private List<string> ReadLines()
        {
            if (!File.Exists(Path))
                return new List<string>();
            return new List<string>(File.ReadAllLines(Path));
        }

        /// <summary>
        /// The value text of the key, or null. index gives the key's line when found; else the
        /// line where a new key of that section goes, or -1 when the section is missing.
        /// </summary>
        private static string Find(List<string> lines, string p_section, string p_key, out int index)
        {
            index = -1;
            bool inSection = false;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    if (inSection)
                        return null;
                    inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), p_section, StringComparison.OrdinalIgnoreCase);
                    if (inSection)
                        index = i + 1;
                    continue;
                }
                if (!inSection || line.Length == 0 || line.StartsWith(";"))
                    continue;

                index = i + 1;
                int equal = line.IndexOf('=');
                if (equal < 0)
                    continue;
                if (string.Equals(line.Substring(0, equal).Trim(), p_key, StringComparison.OrdinalIgnoreCase))
                {
                    index = i;
                    return line.Substring(equal + 1).Trim();
                }
            }
            return null;
        }
    }
}
