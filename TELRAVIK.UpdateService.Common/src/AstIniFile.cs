/*
 * Keeps an INI file in memory as a case-insensitive map from section to a case-insensitive map of
 * item to text, which NewConfig fills from disk at construction. Each change takes the lock on
 * that map, edits it and calls Save, which rewrites the whole file. A failed write is reported,
 * not thrown, and the change stays in memory. Typed getters read the text under the lock and parse
 * it outside. They fall back to the default on a missing item or bad text unless throwExceptions
 * is set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// An INI file ("[section]" lines, then "item=value" lines; ';' starts a comment), read when
    /// created and written back after every change. Names ignore case. It is the update service's
    /// config store (Context.ConfigFile); values are stored as text, dates as ticks.
    /// </summary>
    public class AstIniFile : IUpdateConfig
    {
        private readonly string path;
        private readonly IReport report;
        /// <summary>
        /// Also serves as the lock object for every read and write of the configuration.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, string>> sections =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public AstIniFile(string path, IReport report)
        {
            this.path = path;
            this.report = report;
            NewConfig();
        }

        /// <summary>
        /// Reads the file again, dropping what is held in memory.
        /// </summary>
        public void NewConfig()
        {
            lock (sections)
            {
                sections.Clear();
                // A missing file leaves an empty configuration without error.
                if (!File.Exists(path))
                {
                    return;
                }

                // Stays null until the first header, so item lines above any header are dropped.
                Dictionary<string, string> current = null;
                foreach (string rawLine in File.ReadAllLines(path))
                {
                    string line = rawLine.Trim();
                    if (line.StartsWith("[", StringComparison.Ordinal) && line.EndsWith("]", StringComparison.Ordinal))
                    {
                        // A repeated header returns the existing section, so its items merge; "[
                        // Main ]" names section "Main".
                        current = Section(line.Substring(1, line.Length - 2).Trim(), true);
                    }
                    else if (current != null && line.Length > 0 && !line.StartsWith(";", StringComparison.Ordinal) && line.Contains("="))
                    {
                        // Splits at the first '=', so " Path = a=b " stores item "Path" with value
                        // "a=b". A later duplicate item overwrites the earlier one.
                        int split = line.IndexOf('=');
                        current[line.Substring(0, split).Trim()] = line.Substring(split + 1).Trim();
                    }
                }
            }
        }

        public void SetObject(string section, string item, object value)
        {
            lock (sections)
            {
                // A null value is stored as empty text.
                Section(section, true)[item] = Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
                Save();
            }
        }

        public void RemoveObject(string section, string item)
        {
            lock (sections)
            {
                // An absent section changes nothing, but the file is still rewritten.
                Section(section, false)?.Remove(item);
                Save();
            }
        }

        public void RemoveSection(string section)
        {
            lock (sections)
            {
                sections.Remove(section);
                Save();
            }
        }

        public void ClearConfig()
        {
            lock (sections)
            {
                sections.Clear();
                // Leaves an empty file on disk.
                Save();
            }
        }

        public bool ContainsItem(string section, string item)
        {
            lock (sections)
            {
                return Section(section, false)?.ContainsKey(item) == true;
            }
        }

        public string[] GetItems(string section, bool throwExceptions = false)
        {
            lock (sections)
            {
                var items = Section(section, false);
                // Without throwExceptions, a missing section yields an empty array.
                if (items == null && throwExceptions)
                {
                    throw new UpdateServiceException(ErrorType.ConfigError, "Section [{0}] not found in {1}", section, path);
                }

                return items == null ? new string[0] : items.Keys.ToArray();
            }
        }

        public string GetString(string section, string item, string defaultValue, bool throwExceptions = false)
        {
            return Get(section, item, defaultValue, throwExceptions, text => text);
        }

        public bool GetBool(string section, string item, bool defaultValue = false, bool throwExceptions = false)
        {
            // "1" and "0" are checked first. Other text goes to bool.Parse, so "True" works and
            // "yes" falls back to the default.
            return Get(section, item, defaultValue, throwExceptions, text => text == "1" || (text != "0" && bool.Parse(text)));
        }

        public int GetInt(string section, string item, int defaultValue = 0, bool throwExceptions = false)
        {
            return Get(section, item, defaultValue, throwExceptions, text => int.Parse(text, CultureInfo.InvariantCulture));
        }

        public DateTime GetDateTime(string section, string item, DateTime defaultValue, bool throwExceptions = false)
        {
            // The text must be a tick count, since it is parsed as a long.
            return Get(section, item, defaultValue, throwExceptions, text => new DateTime(long.Parse(text, CultureInfo.InvariantCulture)));
        }

        public DateTime? GetDateTimeNullable(string section, string item, DateTime? defaultValue = null, bool throwExceptions = false)
        {
            return Get(section, item, defaultValue, throwExceptions, text => (DateTime?)new DateTime(long.Parse(text, CultureInfo.InvariantCulture)));
        }

        public T GetEnumValue<T>(string section, string item, T defaultValue, bool throwExceptions = false) where T : struct
        {
            // Names match ignoring case. An unknown name raises ArgumentException, which is caught
            // like a bad format.
            return Get(section, item, defaultValue, throwExceptions, text => (T)Enum.Parse(typeof(T), text, true));
        }

        private T Get<T>(string section, string item, T defaultValue, bool throwExceptions, Func<string, T> parse)
        {
            string text = null;
            lock (sections)
            {
                // Only the lookup is locked; parsing runs on the copied text.
                Section(section, false)?.TryGetValue(item, out text);
            }

            try
            {
                if (text == null)
                {
                    // Thrown into the filter below, so a missing item follows the same rule as bad
                    // text and keeps this message when throwExceptions is set.
                    throw new KeyNotFoundException(FormattableString.Invariant($"[{section}] {item} not found in {path}"));
                }

                return parse(text);
            }
            catch (Exception exception) when (!throwExceptions && (exception is FormatException || exception is ArgumentException || exception is OverflowException || exception is KeyNotFoundException))
            {
                // Only format, argument, overflow and missing-item errors become the default. For
                // example, GetInt on "99999999999" overflows and returns defaultValue. Any other
                // exception propagates.
                return defaultValue;
            }
        }

        private Dictionary<string, string> Section(string name, bool create)
        {
            // With create false, an absent section returns null, which callers test with ?.
            if (!sections.TryGetValue(name, out var items) && create)
            {
                items = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                sections[name] = items;
            }

            return items;
        }

        private void Save()
        {
            try
            {
                // Runs under the caller's lock, so the whole map is written in one pass, with each
                // section followed by a blank line.
                var text = new StringBuilder();
                foreach (var section in sections)
                {
                    text.AppendLine("[" + section.Key + "]");
                    foreach (var item in section.Value)
                    {
                        text.AppendLine(item.Key + "=" + item.Value);
                    }

                    text.AppendLine();
                }

                // Creates the containing folder so that the first save into a new location can
                // succeed.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                File.WriteAllText(path, text.ToString());
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                // Only IO and access errors are caught here, leaving memory holding a change the
                // file lacks.
                Record.ReportError(report, ErrorCode.ConfigFileError, "AstIniFile.Save", false, exception, "Unable to write {0}", path);
            }
        }
    }
}
