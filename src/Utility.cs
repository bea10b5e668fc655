/*
 * Reads the operating system's language codes through WMI. Each read of SystemOSLanguages queries
 * every Win32_OperatingSystem instance, turns each OSLanguage value into an int, and disposes the
 * WMI objects it used.
 */
#region NameSpaces
using System;
using System.Collections.Generic;
using System.Management;
using System.Security.Cryptography;
using System.Web;
using System.Windows.Forms;
using System.Xml.Serialization;
#endregion

namespace Velnefen.Net
{
    public class Utility
    {
        public List<int> SystemOSLanguages
        {
            get
            {
                List<int> Languages = new List<int>();
                ManagementClass mgmtClass = new ManagementClass("Win32_OperatingSystem");
                ManagementObjectCollection moc = mgmtClass.GetInstances();
                foreach (ManagementObject obj in moc)
                {
                    // The value is formatted to text and then parsed; a null becomes an empty
                    // string, and Int32.Parse then throws FormatException.
                    Languages.Add(Int32.Parse(string.Format("{0}", obj["OSLanguage"])));
                    obj.Dispose();
                }
                moc.Dispose();
                mgmtClass.Dispose();
                return Languages;
            }
        }
    }
}
