/*
 * Manages one Access database file at a fixed path: isValid checks that it exists and opens,
 * Create rebuilds it empty through ADOX, both using the same ACE OLE DB connection string.
 */
using System;
using System.Windows.Forms;
using System.Data.OleDb;
using System.IO;
using System.Runtime.InteropServices;

namespace Velnefen.Search.Base
{

    public class MDB
    {
        private readonly string path;

        public MDB(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// Deletes any existing file first, so its contents are lost; only COM errors become false,
        /// so file-system errors still reach the caller.
        /// </summary>
        public bool Create()
        {
            ADOX.Catalog cat = new ADOX.Catalog();
            try
            {
                if (File.Exists(path))
                    File.Delete(path);

                cat.Create(ConnectString);
                FinalReleaseComObject(cat.ActiveConnection);
                return true;
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                Diagnostics.Debug.WriteLine(ex.ToString());
                return false;
            }
            finally
            {
                FinalReleaseComObject(cat);
            }
        }

        /// <summary>
        /// False when the file is missing; otherwise true only if a connection opens, and any
        /// failure is shown in a message box.
        /// </summary>
        public bool isValid()
        {
            bool isConnectCreate = false;

            if (!File.Exists(path))
                return false;

            try
            {
                OleDbConnection newConnection = new OleDbConnection(ConnectString);
                newConnection.Open();
                isConnectCreate = true;
                newConnection.Close();
            }
            catch (Exception ex)
            {
                isConnectCreate = false;
                MessageBox.Show("Error : " + ex.ToString());
            }
            return isConnectCreate;
        }

        static void FinalReleaseComObject(object obj)
        {
            // ReleaseComObject returns the remaining reference count, so looping until it reaches
            // zero drops every reference.
            do { } while (Marshal.ReleaseComObject(obj) > 0);
        }

        public string ConnectString
        {
            get
            {
                return string.Format("Provider=Microsoft.ACE.OLEDB.12.0;" + "Data Source={0}", path);
            }
        }
    }
}
