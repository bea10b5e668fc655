using System;

namespace Velnefen.Search
{
    /// <summary>
    /// What a category control reports when its choice changes.
    /// </summary>
    public class BrandCategoryChangedEventArg : EventArgs
    {
        #region Properties
        /// <summary>
        /// True when the brand was changed, false for a category.
        /// </summary>
        public bool BrandChanged { get; set; }

        /// <summary>
        /// The chosen category's url.
        /// </summary>
        public string Url { get; set; }
        #endregion
    }
}
