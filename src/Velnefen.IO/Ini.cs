/*
 * Answers each lookup by reading the whole file again, so edits to the file show up on the next
 * read. Lines are trimmed, and blank lines and lines starting with ";" are skipped. Bracketed
 * lines set the current section. Both section and key are compared case-insensitively, and the
 * first matching key in a matching section gives the value.
 */
#region NameSpaces
using System;
using System.IO;
#endregion

namespace Velnefen.IO
{
    /// <summary>
    /// Reads an INI file; every lookup reads the file as it is now.
    /// </summary>
    public class Ini
    {
        #region members
        private readonly string _path;
        #endregion

        public Ini(string path)
        {
            this._path = path;
        }

        #region properties
        /// <summary>
        /// The value of key in section, "" when either or the file is missing.
        /// </summary>
        public string this[string section, string key]
        {
            get
            {
                if (!File.Exists(this._path))
                    return string.Empty;

                // Null until the first header is read, so keys above any section never match a
                // non-null section name.
                string current = null;
                foreach (string raw in File.ReadAllLines(this._path))
                {
                    string line = raw.Trim();
                    if (line.Length == 0 || line.StartsWith(";"))
                        continue;
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        current = line.Substring(1, line.Length - 2).Trim();
                        continue;
                    }
                    // Requiring eq > 0 skips lines that start with "=". Splitting at the first "="
                    // keeps later ones in the value, so "url=a=b" gives "a=b".
                    int eq = line.IndexOf('=');
                    if (eq > 0 && string.Equals(current, section, StringComparison.OrdinalIgnoreCase)
                        && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    {
                        // Returns at the first match, so a repeated key in a later block of the
                        // same section is never read.
                        return line.Substring(eq + 1).Trim();
                    }
                }
                return string.Empty;
            }
        }
        #endregion
    }
}
