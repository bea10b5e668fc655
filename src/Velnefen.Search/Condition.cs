/*
 * Plain data holders for searches: Condition describes what to look for, and SearchEventArgs
 * carries progress, results or an error message from a search to its event handlers.
 */
using System;
using System.Collections.Generic;

namespace Velnefen.Search
{
    public class Condition
    {
        /// <summary>
        /// Defaults to one; the setter stores any value as given.
        /// </summary>
        int limit = 1;
        string category = "";
        string asin = "";
        CondStatus status = CondStatus.CondCategory;
        /// <summary>
        /// Starts as an empty list, so Keys is not null unless a caller assigns null.
        /// </summary>
        List<string> keys = new List<string>();

        public CondStatus Status
        {
            get { return status; }
            set { status = value; }
        }
        public string ASin
        {
            get { return asin; }
            set { asin = value; }
        }

        public string Category
        {
            get { return category; }
            set { category = value; }
        }

        public int Limit
        {
            get { return limit; }
            set { limit = value; }
        }

        public List<string> Keys
        {
            get { return keys; }
            set { keys = value; }
        }
    }

    /// <summary>
    /// Every field starts at zero, null or empty, so handlers must expect null for ResultUrl,
    /// postData, Product, DataSet and UserData until a sender sets them.
    /// </summary>
    public class SearchEventArgs : EventArgs
    {
        double _progress = 0;
        int _count = 0;
        string _url = null;
        byte[] _postData = null;
        /// <summary>
        /// An empty string means no error: Error is true exactly when ErrMsg holds any text.
        /// </summary>
        string _error = string.Empty;
        Record _record = null;
        List<Record> _recordList = null;
        object _userData = null;

        public byte[] postData
        {
            get { return _postData; }
            set { _postData = value; }
        }
        public object UserData
        {
            get { return _userData; }
            set { _userData = value; }
        }
        public bool Error
        {
            get { return _error.Length > 0; }
        }

        public string ErrMsg
        {
            get { return _error; }
            set { _error = value; }
        }

        public string ResultUrl 
        { 
            get { return _url; }
            set { _url = value; }
        }

        public double Progress
        {
            get { return _progress; }
            set { _progress = value; }
        }

        public Record Product
        {
            get { return _record; }
            set { _record = value; }
        }

        /// <summary>
        /// Count is set on its own; nothing here keeps it in step with the size of DataSet.
        /// </summary>
        public int Count
        {
            get { return _count; }
            set { _count = value; }
        }

        public List<Record> DataSet
        {
            get { return _recordList; }
            set { _recordList = value; }
        }
    }
}
