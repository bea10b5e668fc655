using System;
using System.Collections.Generic;

namespace Velnefen.Search
{
    /// <summary>
    /// What a host and the controls ask of a search engine.
    /// </summary>
    public interface ISearch
    {
        #region Events
        event EventHandler OnProgressChanged;
        #endregion

        #region Properties
        SearchStatus Status { get; }
        List<String> RecordColumn { get; }
        SiteCategories MainCategories { get; }
        SiteCategories SubCategories { get; }
        #endregion

        #region Methods
        List<Record> Do(Condition cond);
        bool DoAsync(Condition cond);
        bool GetProductDetails(ref Record prod);
        int ConditionLimitedValue(string condition);
        #endregion
    }

    /// <summary>
    /// A shop that offers a record.
    /// </summary>
    public interface IProvider
    {
    }

    /// <summary>
    /// A product found by an engine.
    /// </summary>
    public interface IRecord
    {
    }

    /// <summary>
    /// A pool of records.
    /// </summary>
    public interface IRecords
    {
    }
}
