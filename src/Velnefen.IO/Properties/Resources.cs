#region NameSpaces
using System.Drawing;
using System.Reflection;
#endregion

namespace Velnefen.IO.Properties
{
    /// <summary>
    /// Icons embedded in the assembly.
    /// </summary>
    internal static class Resources
    {
        #region properties
        /// <summary>
        /// The locked padlock.
        /// </summary>
        internal static Icon encrypt
        {
            get { return Load("encrypt.ico"); }
        }

        /// <summary>
        /// The open padlock.
        /// </summary>
        internal static Icon decrypt
        {
            get { return Load("decrypt.ico"); }
        }
        #endregion

        private static Icon Load(string name)
        {
            Assembly asm = typeof(Resources).Assembly;
            return new Icon(asm.GetManifestResourceStream("Velnefen.Velnefen.IO.Resources." + name));
        }
    }
}
