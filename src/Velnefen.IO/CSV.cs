#region NameSpaces
using System;
using System.IO;
using System.Linq;
using System.Text;
#endregion

namespace Velnefen.IO
{
    /// <summary>
    /// A CSV file written a row at a time; rows may come from several threads.
    /// </summary>
    public class CSV
    {
        #region members
        private readonly object _lock = new object();
        private readonly int _columns;
        private readonly int _maxRows;
        private readonly string _path;
        private int _rows;
        #endregion

        /// <summary>
        /// </summary>
        /// <param name="columns">fields of a row: shorter rows are padded, longer ones cut</param>
        /// <param name="maxRows">rows the file takes at most, 0 for no limit</param>
        /// <param name="path">the file</param>
        /// <param name="overwrite">start a new file rather than append to one</param>
        public CSV(int columns, int maxRows, string path, bool overwrite)
        {
            this._columns = columns;
            this._maxRows = maxRows;
            this._path = path;
            // When appending, the existing line count seeds the row limit, so a header already in
            // the file counts as one row. A quoted field holding a line break counts as extra
            // lines.
            if (overwrite || !File.Exists(path))
                File.WriteAllText(path, string.Empty);
            else
                this._rows = File.ReadAllLines(path).Length;
        }

        #region methods
        /// <summary>
        /// Appends a row.
        /// </summary>
        /// <param name="fields">the row's fields</param>
        /// <param name="encoding">the file's encoding, null for UTF-8</param>
        /// <param name="quoteAll">quote every field, not only those that need it</param>
        public void Add(string[] fields, Encoding encoding, bool quoteAll)
        {
            // The line is built outside the lock, so only the file write is serialized. With 3
            // columns, {"a"} becomes "a,,".
            string line = string.Join(",", Enumerable.Range(0, this._columns)
                .Select(i => Quote(i < fields.Length ? fields[i] ?? string.Empty : string.Empty, quoteAll)));
            lock (this._lock)
            {
                // Rows past the limit are dropped silently.
                if (this._maxRows > 0 && this._rows >= this._maxRows)
                    return;
                // UTF8Encoding(false) writes no byte order mark. Each call opens and closes the
                // file.
                File.AppendAllText(this._path, line + "\r\n", encoding ?? new UTF8Encoding(false));
                this._rows++;
            }
        }

        private static string Quote(string field, bool quoteAll)
        {
            // Quotes inside a field are doubled: x,"y" is written as "x,""y""".
            if (quoteAll || field.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0)
                return "\"" + field.Replace("\"", "\"\"") + "\"";
            return field;
        }
        #endregion
    }
}
