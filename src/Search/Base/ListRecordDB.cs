using System;
using ADOX;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Windows.Forms;

namespace Velnefen.Search.Base
{
    /// <summary>
    /// Paging state shared by ListRecordDb. NRPP must be non-zero before FillLsvData runs, and Page
    /// counts from 1.
    /// </summary>
    public class ListRecordDbGlobVar
    {
        public static string ConStr;
        public static int TotalRec;
        public static int NRPP;
        public static int Page;
        public static int TotalPages;
        public static int RecStart;
        public static int RecEnd;
        public static DataTable sqlDataTable = new DataTable();
    }


    public class ListRecordDb
    {
        /// <summary>
        /// TempPath is joined without a separator, so it has to end with one.
        /// </summary>
        static string dbPath = Search.TempPath + @"temp.mdb";
        static MDB _db = new MDB(dbPath);


        /// <summary>
        /// Returns true only if the database opens. A missing or unopenable file is recreated,
        /// which discards its contents. This sets ConStr, so it must run before ExecSQLQry.
        /// </summary>
        public static bool DbConnection()
        {
            bool isConnectCreate = false;
            try
            {
                /*try to create if it doesn't exist, or file exists, but needs recovery because of errors.*/
                if (!_db.isValid())
                    _db.Create(); 

                ListRecordDbGlobVar.ConStr = _db.ConnectString;

                OleDbConnection newConnection = new OleDbConnection(ListRecordDbGlobVar.ConStr);
                newConnection.Open();
                isConnectCreate = true;
                newConnection.Close();
            }
            catch (Exception ex)
            {
                Diagnostics.Debug.WriteLine(ex.ToString());
                isConnectCreate = false;
            }
            return isConnectCreate;
        }

        public static DataTable ExecSQLQry(string SQLQuery)
        {

            try
            {
                OleDbConnection newConnection = new OleDbConnection(ListRecordDbGlobVar.ConStr);
                /* Create a DataApadter object and associate it with the SQL.
                 */

                OleDbDataAdapter newAdapter = new OleDbDataAdapter(SQLQuery, newConnection);
                OleDbCommandBuilder oleCMDBuilder = new OleDbCommandBuilder(newAdapter);

                // Reset drops both rows and columns, so a query with a different shape doesn't mix
                // with the last one. The same table instance is returned every time, so tables
                // returned earlier change too.
                ListRecordDbGlobVar.sqlDataTable.Reset();

                /*Call the DataAdapter's Fill method. The Fill method returns the results of the 
                 * SQL contained in the DataAdapter. It uses the filled table to retrieve SQL
                 * initialized query in DataAdapter object into newDataSet.
                 */
                newAdapter.Fill(ListRecordDbGlobVar.sqlDataTable);
            
            }
            catch (Exception ex)
            {
                Diagnostics.Debug.WriteLine("Error : " + ex.ToString());
            }
            // After an error this still returns the shared table, emptied by Reset or partly
            // filled.
            return ListRecordDbGlobVar.sqlDataTable;
        }
        
        public static void FillLsvData(DataTable sqlData, ListView lvList, int imageID)
        {
            int intCol = 0;
            int intRow = 0;
            int intCount = 0;

            // Clear removes columns as well as items, so the headers added below are not
            // duplicated.
            lvList.Clear();

            /* Bind the query with result set to ListView. */

            ListRecordDbGlobVar.TotalRec = sqlData.Rows.Count;
            // Ceiling division. For example, 45 records at 20 per page give 45/20 = 2 plus a
            // remainder of 5, so 3 pages. NRPP of zero throws here.
            ListRecordDbGlobVar.TotalPages = ListRecordDbGlobVar.TotalRec / ListRecordDbGlobVar.NRPP;
            if (ListRecordDbGlobVar.TotalRec % ListRecordDbGlobVar.NRPP > 0)
                ListRecordDbGlobVar.TotalPages++;

            /* Step 1 Add headers to ListView (lvList). */
            for (intCol = 0; intCol <= sqlData.Columns.Count - 1; intCol++)
            {
                lvList.Columns.Add(sqlData.Columns[intCol].ColumnName);
            }

            /* Calculate record number to start and end, starting from 0. It may have to
             * add 1 in case the query does not return recordset starting 
             * from 1, like Oracle.
             */
            int recFrom = (ListRecordDbGlobVar.Page - 1) * ListRecordDbGlobVar.NRPP;
            // For example, Page 2 with NRPP 20 gives recFrom 20 and recTo 40, shown as records 21
            // to 40.
            int recTo = ListRecordDbGlobVar.Page * ListRecordDbGlobVar.NRPP;


            /*  The following 2 fields show start and end record numer in the status bar */
            ListRecordDbGlobVar.RecStart = recFrom + 1;
            // The last page may be short. With 45 records, page 3 shows 41 to 45.
            if (recTo > ListRecordDbGlobVar.TotalRec)
                ListRecordDbGlobVar.RecEnd = ListRecordDbGlobVar.TotalRec;
            else
                ListRecordDbGlobVar.RecEnd = recTo;


            /* Step 2: Loop to add rowa to listview lvList. */
            while (recFrom < recTo)
            {
                // Stops at the real row count when the last page holds fewer than NRPP rows.
                if (recFrom >= ListRecordDbGlobVar.TotalRec)
                    break;

                // The first column becomes the item text. intCount matches this item's index
                // because the list was cleared above.
                lvList.Items.Add(sqlData.Rows[recFrom][0].ToString(), imageID);
                intCol = 1;
                while (intCol <= sqlData.Columns.Count - 1)
                {
                    // DBNull becomes an empty subitem, so later values stay under their own
                    // headers.
                    if (!Convert.IsDBNull(sqlData.Rows[recFrom][intCol]))
                    {
                        lvList.Items[intCount].SubItems.Add(sqlData.Rows[recFrom][intCol].ToString());
                    }
                    else
                    {
                        lvList.Items[intCount].SubItems.Add("");
                    }

                    intCol++;
                }

                intCount++;
                recFrom++;
            }

            /* Resize the Column width */
            for (intCol = 0; intCol <= sqlData.Columns.Count - 1; intCol++)
            {
                // Splits the list width evenly, less 8 per column. For example, a width of 800
                // with 4 columns gives 192.
                int isize = lvList.Width / sqlData.Columns.Count - 8;
                if (isize > 1450)
                {
                    lvList.Columns[intCol].Width = isize;
                    lvList.Columns[intCol].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
                }
                else
                {
                    lvList.Columns[intCol].Width = 2000;
                    lvList.Columns[intCol].AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
                }
            }
        }

    }
}
