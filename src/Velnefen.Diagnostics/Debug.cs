namespace Velnefen.Diagnostics
{
    /// <summary>
    /// Trace output of the library, kept in release builds too.
    /// </summary>
    public static class Debug
    {
        #region Methods
        public static void WriteLine(string message)
        {
            System.Diagnostics.Trace.WriteLine(message);
        }

        public static void WriteLine(string message, string category)
        {
            System.Diagnostics.Trace.WriteLine(message, category);
        }
        #endregion
    }
}
