/*
 * Reads structure and data from a Jet (Access) database file given by its path: the names of its
 * user tables, the column names of one table, its row count, and its whole contents as a
 * DataTable. Each method opens its own OleDbConnection, built by appending the path to a Jet 4.0
 * provider string, so the methods share no state and can be called in any order. The two schema
 * methods pass the table name as a restriction value. The two query methods bracket-quote the name
 * before putting it into SQL.
 */
using System.Data;
using System.Data.OleDb;


namespace Nature.BLL
{
    /// <summary>
    /// 数据库操作类
    /// </summary>
    public class AccessLoad
    {
        /// <summary>
        /// 获取表列
        /// </summary>
        /// <param name="database_path">database_path</param>
        /// <param name="varTableName">varTableName</param>
        public string[] GetTableColumn(string database_path, string varTableName)
        {
            DataTable columnsSchema = new DataTable();
            OleDbConnection con = new OleDbConnection();
            try
            {
                con.ConnectionString = "Provider = Microsoft.Jet.OleDb.4.0;Data Source=" + database_path;
                con.Open();
                // The restriction array follows the OLE DB column schema order of catalog, schema,
                // table and column, so only the table name filters. The result has one row per
                // column of that table, and a name that matches no table gives an empty array
                // rather than an error.
                columnsSchema = con.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new object[] { null, null, varTableName, null });
                int row_count = columnsSchema.Rows.Count;
                string[] columnNameArray = new string[row_count];
                int index = columnsSchema.Columns.IndexOf("COLUMN_NAME");//从整个表结构中找到表列的对应ID
                for (int i = 0; i < row_count; i++)
                {
                    DataRow dr = columnsSchema.Rows[i];
                    columnNameArray[i] = dr.ItemArray.GetValue(index).ToString();//以表格列数为基本，将列名保存数组
                }
                return columnNameArray;//返回表列数组
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Closing here releases the connection whether the loop finishes or the caught
                // exception is thrown again.
                con.Close();
            }
        }       

        /// <summary>
        /// 获取表名
        /// </summary>
        /// <param name="database_path">database_path</param>
        public string[] GetShemaTableName(string database_path)
        {
            OleDbConnection con = new OleDbConnection();
            try
            {
                con.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + database_path + ";";
                con.Open();
                // The fourth restriction filters on TABLE_TYPE, so only rows of type TABLE come
                // back, leaving out views and system tables.
                DataTable tbNames = con.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });
                int count = tbNames.Rows.Count;//数据库表的个数
                string[] tableNameArray = new string[count];
                int index = tbNames.Columns.IndexOf("TABLE_NAME");//从整个表结构中获得表名对应的ID值
                for (int i = 0; i < count; i++)
                {
                    DataRow dr = tbNames.Rows[i];
                    tableNameArray[i] = dr.ItemArray.GetValue(index).ToString();//以表数目为基础，将表名保存到数组当中
                }
                return tableNameArray;//返回保存表名的数组
            }
            catch (OleDbException e)
            {
                System.Console.Write("指定的限制集无效:\n" + e.Message);
                // Only OleDbException is caught, and callers then get null instead of an array.
                // Any other exception still propagates after finally closes the connection.
                return null;
            }
            finally
            {
                con.Close();
                con.Dispose();
            }

        }

        /// <summary>
        /// 获取表行数
        /// </summary>
        /// <param name="database_path">database_path</param>
        /// <param name="varTableName">varTableName</param>
        public int GetTableRows(string database_path, string varTableName)
        {
            OleDbConnection con = new OleDbConnection();
            con.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + database_path + ";";
            // Wrapping the name in brackets and doubling each closing bracket keeps the whole name
            // one identifier. For example a]b becomes [a]]b], and a null name becomes [].
            varTableName = "[" + (varTableName ?? string.Empty).Replace("]", "]]") + "]";
            OleDbCommand countCommand = new OleDbCommand("select count(*) From " + varTableName, con);
            countCommand.Connection.Open();
            // COUNT(*) comes back as a boxed integer that the cast unboxes.
            int rowsCount = (int)countCommand.ExecuteScalar();//统计数据表的行数
            con.Close();
            return rowsCount;
           
        }

        /// <summary>
        /// 获取表
        /// </summary>
        /// <param name="database_path">database_path</param>
        /// <param name="varTableName">varTableName</param>
        public DataTable GetTable(string database_path, string varTableName)
        {
            OleDbConnection con = new OleDbConnection();
            con.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + database_path + ";";
            try
            {
                con.Open();
                DataSet dataSet = new DataSet();
                varTableName = "[" + (varTableName ?? string.Empty).Replace("]", "]]") + "]";
                // The adapter uses the connection opened above, which is closed in finally.
                OleDbDataAdapter adapter = new OleDbDataAdapter(new OleDbCommand("select * From " + varTableName, con));
                adapter.Fill(dataSet, varTableName); //填充数据集                     
                // The lookup key is the bracketed name, the same name given to Fill, so a table
                // a]b is stored and found as [a]]b].
                return dataSet.Tables[varTableName];
            }
            finally
            {
                con.Close();
                con.Dispose();
            }
        }

    }
}
