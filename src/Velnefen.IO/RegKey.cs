#region NameSpaces
using System;
using System.Linq;
using Microsoft.Win32;
#endregion

namespace Velnefen.IO
{
    /// <summary>
    /// Registry roots a RegKey opens under.
    /// </summary>
    public enum RegType
    {
        CurrentUser
    }

    /// <summary>
    /// A registry key of the program's settings, under Software\Velnefen.
    /// </summary>
    public class RegKey
    {
        #region members
        private readonly RegistryKey _root;
        private readonly bool _writable;
        private readonly string _path;
        #endregion

        /// <summary>
        /// </summary>
        /// <param name="type">root of the key</param>
        /// <param name="writable">whether values may be stored</param>
        /// <param name="subKey">path under Software\Velnefen</param>
        /// <param name="description">stored as the key's default value when not empty</param>
        public RegKey(RegType type, bool writable, string subKey, string description)
        {
            this._root = Registry.CurrentUser;
            this._writable = writable;
            this._path = @"Software\Velnefen\" + subKey;
            if (writable && description.Length > 0)
            {
                using (RegistryKey key = this._root.CreateSubKey(this._path))
                    key.SetValue(string.Empty, description);
            }
        }

        #region properties
        /// <summary>
        /// A value of the key, null when missing; stored with the given kind
        /// (QWord as a long, also when handed a string).
        /// </summary>
        public object this[string name, RegistryValueKind kind]
        {
            get
            {
                using (RegistryKey key = this._root.OpenSubKey(this._path))
                {
                    if (key == null || !key.GetValueNames().Contains(name))
                        return null;
                    // Mono's registry fails to expand an empty ExpandString, so it is expanded here
                    object value = key.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames) ?? string.Empty;
                    return kind == RegistryValueKind.ExpandString ? Environment.ExpandEnvironmentVariables((string)value) : value;
                }
            }
            set
            {
                if (!this._writable)
                    throw new UnauthorizedAccessException(this._path);
                if (kind == RegistryValueKind.QWord)
                    value = Convert.ToInt64(value);
                using (RegistryKey key = this._root.CreateSubKey(this._path))
                    key.SetValue(name, value, kind);
            }
        }
        #endregion
    }
}
