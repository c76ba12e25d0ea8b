/*
 * Runs SQL against one ODBC connection that the object holds for its whole life, behind the
 * IDBHelper interface. When a statement carries named DbParameters, BindParameters rewrites it
 * into '?' markers with a matching positional parameter list. The Fill overloads instead add
 * parameters to the select command as they are given. Once BeginTransaction has run, the
 * transaction is attached to later commands while isInTransaction is set, and in that state the
 * methods leave the connection open instead of closing it after each call. MakeInParam gives
 * parameter names an '@' prefix, which is the form BindParameters looks for in the SQL text.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Configuration;

namespace Nature.DAL.Util
{
    /// <summary>
    /// 针对ODBC数据库的通用操作类,支持各种数据库操作
    /// </summary>
    public partial class ODBCHelper : IDBHelper
    {
        /// <summary>
        /// Set by BeginTransaction; the command and fill methods attach it only while
        /// isInTransaction is true.
        /// </summary>
        OdbcTransaction transaction;
        /// <summary>
        /// While this is true, the methods leave the connection open after each call.
        /// CommitTransaction does not reset it; only the InTransaction property setter does.
        /// </summary>
        bool isInTransaction;
        bool IDBHelper.InTransaction
        {
            get
            {
                return isInTransaction;
            }
            set
            {
                isInTransaction = value;
            }
        }
        /// <summary>
        /// Every method shares this one connection. The constructor only sets its connection
        /// string; the connection is opened later by the execute methods, by Open, or by
        /// DataAdapter.Fill.
        /// </summary>
        OdbcConnection connection = new OdbcConnection();
        /// <summary>
        /// Open(string) replaces this with a command created from the connection. The
        /// ExecuteNonQuery overloads run on local commands of the same name instead.
        /// </summary>
        public OdbcCommand command = new OdbcCommand();
        public OdbcDataAdapter dataAdapter = new OdbcDataAdapter();


        public ODBCHelper(string connectionString)
        {
            connection.ConnectionString = connectionString;
        }

        /// <summary>
        /// The connection must already be open, because an ADO.NET connection cannot begin a
        /// transaction while closed. The flag is set before the call, so it stays true if
        /// BeginTransaction throws.
        /// </summary>
        IDbTransaction IDBHelper.BeginTransaction()
        {
            isInTransaction = true;
            transaction = connection.BeginTransaction();
            return transaction;
        }

        void IDBHelper.Close()
        {
            connection.Close();
        }

        /// <summary>
        /// Commits but leaves isInTransaction and the transaction field as they are. Callers reset
        /// the flag through the InTransaction property.
        /// </summary>
        void IDBHelper.CommitTransaction()
        {
            transaction.Commit();
        }

        /// <summary>
        /// The connection is opened if closed but never closed here, and the command joins the
        /// running transaction, if any.
        /// </summary>
        int IDBHelper.ExecuteNonQuery(string sqlQuery)
        {
            if (connection.State == System.Data.ConnectionState.Closed)
            {
                connection.Open();
            }

            using (OdbcCommand command = new OdbcCommand(sqlQuery, connection))
            {
                if (isInTransaction)
                {
                    command.Transaction = transaction;
                }
                return command.ExecuteNonQuery();
            }

        }

        /// <summary>
        /// Unlike the overload without parameters, this one closes the connection after the
        /// statement when no transaction is active. During a transaction it stays open, because
        /// closing a connection ends its pending transaction.
        /// </summary>
        int IDBHelper.ExecuteNonQuery(string sqlQuery, params DbParameter[] dbParameters)
        {

            if (connection.State == System.Data.ConnectionState.Closed)
            {
                connection.Open();
            }
            using (OdbcCommand command = new OdbcCommand(sqlQuery, connection))
            {
                if (isInTransaction)
                {
                    command.Transaction = transaction;
                }
                // A null array leaves the SQL text untouched. Otherwise each named marker is
                // rewritten to '?' and a matching parameter is added, in the order the markers
                // occur.
                if (dbParameters != null)
                {
                    command.Parameters.Clear();
                    command.CommandText = BindParameters(sqlQuery, dbParameters, command.Parameters);
                }
                int affectedRows = command.ExecuteNonQuery();
                command.Parameters.Clear();
                command.Dispose();
                if (!isInTransaction)
                {
                    connection.Close();
                }
                return affectedRows;
            }
        }

        private static string BindParameters(string sqlQuery, DbParameter[] dbParameters, OdbcParameterCollection parameters)
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            int position = 0;
            while (true)
            {
                int found = -1;
                DbParameter match = null;
                foreach (DbParameter dbParameter in dbParameters)
                {
                    // An empty name would match at position itself without moving position
                    // forward, so the loop would never end. Null entries are skipped as well.
                    if (dbParameter == null || string.IsNullOrEmpty(dbParameter.ParameterName))
                    {
                        continue;
                    }
                    int index = sqlQuery.IndexOf(dbParameter.ParameterName, position, StringComparison.Ordinal);
                    // match is non-null whenever found is 0 or more, so match.ParameterName is
                    // only read in the tie case after an earlier hit.
                    if (index >= 0 && (found < 0 || index < found || (index == found && dbParameter.ParameterName.Length > match.ParameterName.Length)))
                    {
                        found = index;
                        match = dbParameter;
                    }
                }
                // No remaining name occurs at or after position, so the rest of the text is copied
                // unchanged after the loop.
                if (match == null)
                {
                    break;
                }
                // Copies the text between the previous match and this one, then the positional
                // marker in place of the name.
                builder.Append(sqlQuery, position, found - position).Append('?');
                OdbcParameter odbcParameter = match as OdbcParameter;
                OdbcParameter bound;
                if (odbcParameter != null)
                {
                    // A clone is bound instead of the caller's object because an ADO.NET parameter
                    // can belong to only one collection, and a name that occurs several times
                    // needs one entry per occurrence.
                    bound = (OdbcParameter)((ICloneable)odbcParameter).Clone();
                }
                else
                {
                    // A parameter from another provider is copied by name, DbType and Value only.
                    // Direction and size keep the OdbcParameter defaults.
                    bound = new OdbcParameter();
                    bound.ParameterName = match.ParameterName;
                    bound.DbType = match.DbType;
                    bound.Value = match.Value;
                }
                // A null Value is replaced so that the marker is sent as SQL NULL instead of
                // leaving the parameter without a value.
                if (bound.Value == null)
                {
                    bound.Value = DBNull.Value;
                }
                parameters.Add(bound);
                // Moves past the whole matched name so that the next search starts right after it.
                position = found + match.ParameterName.Length;
            }
            builder.Append(sqlQuery, position, sqlQuery.Length - position);
            return builder.ToString();
        }

        /// <summary>
        /// Opens through Open(), which falls back to the 'Plugin' connection string when none is
        /// set. Closes the connection again afterwards unless a transaction is active.
        /// </summary>
        System.Data.DataTable IDBHelper.Fill(System.Data.DataTable dataTable, string sqlQuery)
        {
            try
            {
                Open();
                dataAdapter = new OdbcDataAdapter(sqlQuery, connection);
                dataAdapter.SelectCommand.CommandType = System.Data.CommandType.Text;
                // The query timeout is set to the connection's ConnectionTimeout, both in seconds.
                dataAdapter.SelectCommand.CommandTimeout = connection.ConnectionTimeout;
                if (isInTransaction)
                {
                    dataAdapter.SelectCommand.Transaction = transaction;
                }

                dataAdapter.Fill(dataTable);
                dataAdapter.SelectCommand.Parameters.Clear();
                dataAdapter.SelectCommand.Dispose();
                if (!isInTransaction)
                {
                    connection.Close();
                }

                return dataTable;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// This Fill does not call Open; DataAdapter.Fill opens a closed connection for the call.
        /// Parameters are bound in array order, with null entries skipped, and the '?' rewriting of
        /// BindParameters is not applied here.
        /// </summary>
        System.Data.DataTable IDBHelper.Fill(System.Data.DataTable dataTable, System.Data.CommandType myCommandType, string sqlQuery, params DbParameter[] dbParameters)
        {
            try
            {
                // Start time for the duration passed to WriteLog after a successful fill. On
                // failure, a zero duration and the query prefixed with an error text are passed
                // instead.
                DateTime dateStart = DateTime.Now;
                dataAdapter = new OdbcDataAdapter(sqlQuery, connection);
                dataAdapter.SelectCommand.CommandType = myCommandType;
                dataAdapter.SelectCommand.CommandTimeout = connection.ConnectionTimeout;
                if (isInTransaction)
                {
                    dataAdapter.SelectCommand.Transaction = transaction;
                }
                if (dbParameters != null)
                {
                    command.Parameters.Clear();
                    for (int i = 0; i < dbParameters.Length; i++)
                    {
                        if (dbParameters[i] != null)
                        {
                            dataAdapter.SelectCommand.Parameters.Add(dbParameters[i]);
                        }
                    }
                }

                dataAdapter.Fill(dataTable);
                dataAdapter.SelectCommand.Parameters.Clear();
                dataAdapter.SelectCommand.Dispose();
                if (!isInTransaction)
                {
                    connection.Close();
                }
                WriteLog(DateTime.Now - dateStart, sqlQuery, dbParameters);
                return dataTable;
            }
            catch (Exception ex)
            {
                WriteLog(new TimeSpan(0), "发生异常ERROR" + sqlQuery, dbParameters);
                throw ex;
            }
        }

        DbParameter IDBHelper.MakeInParam(string targetFiled, object targetValue)
        {
            OdbcParameter param = null;
            if (targetValue == null)
            {
                param = new OdbcParameter("@" + targetFiled, OdbcType.NVarChar);
                param.Value = DBNull.Value;
                return param;
            }
            if (targetValue is string)
            {
                // Strings longer than 2000 characters become NText, shorter ones NVarChar.
                // Unmatched types are measured against 5000 characters further down.
                if (targetValue.ToString().Length > 2000)
                    param = new OdbcParameter("@" + targetFiled, OdbcType.NText);
                else
                    param = new OdbcParameter("@" + targetFiled, OdbcType.NVarChar);

            }
            else if (targetValue is bool)
            {
                param = new OdbcParameter("@" + targetFiled, OdbcType.Bit);
            }
            else if (targetValue is DateTime)
            {
                param = new OdbcParameter("@" + targetFiled, OdbcType.DateTime);
            }
            else if (targetValue is int)
            {
                param = new OdbcParameter("@" + targetFiled, OdbcType.Int);
            }
            else if (targetValue is long)
            {
                param = new OdbcParameter("@" + targetFiled, OdbcType.BigInt);
            }
            else if (targetValue is double)
            {
                // A double is sent typed as Decimal.
                param = new OdbcParameter("@" + targetFiled, OdbcType.Decimal);
            }
            else if (targetValue is byte[])
            {
                // An empty byte array is stored as DBNull, so a zero-length image is written as
                // NULL.
                if ((targetValue as byte[]).Length == 0)
                {
                    targetValue = DBNull.Value;
                }
                param = new OdbcParameter("@" + targetFiled, OdbcType.Image);
            }
            else if (targetValue is Guid)
            {
                param = new OdbcParameter("@" + targetFiled, OdbcType.VarBinary);
                // The Guid is sent as the 16-byte array from ToByteArray.
                targetValue = ((Guid)targetValue).ToByteArray();
            }
            else if (DBNull.Value.Equals(targetValue))
            {
                param = new OdbcParameter("@" + targetFiled, OdbcType.VarChar);
            }
            else if (targetValue.ToString().Length > 5000)
            {
                param = new OdbcParameter("@" + targetFiled, OdbcType.NText);
            }
            else
            {
                param = new OdbcParameter("@" + targetFiled, OdbcType.NVarChar);
            }
            param.Value = targetValue;
            return param;
        }  

        /// <summary>
        /// With no connection string set, reads the 'Plugin' entry of the configuration's
        /// connectionStrings section and passes it to Open(string). Otherwise a closed connection
        /// is opened and an open one is left as it is.
        /// </summary>
        public IDbConnection Open()
        {
            if (string.IsNullOrEmpty(connection.ConnectionString))
            {
                Open(ConfigurationManager.ConnectionStrings["Plugin"].ConnectionString);
            }
            else if (connection.State == ConnectionState.Closed)
            {
                connection.Open();
            }
            return connection;
        }
        /// <summary>
        /// Acts on the current state. Closed sets the given string and opens; Broken closes and
        /// reopens with the old string; Open closes the connection and does not reopen it. In every
        /// case command and dataAdapter are replaced with new objects bound to the connection.
        /// </summary>
        public IDbConnection Open(string connectionString)
        {
            if (connection.State == ConnectionState.Closed)
            {
                connection.ConnectionString = connectionString;
                connection.Open();
            }
            else if (connection.State == ConnectionState.Broken)
            {
                connection.Close();
                connection.Open();
            }
            else if (connection.State == ConnectionState.Open)
            {
                connection.Close();
            }

            command = connection.CreateCommand();
            dataAdapter = new OdbcDataAdapter(string.Empty, connection);
            return connection;
        }

        /// <summary>
        /// Uses neither Open nor the running transaction. DataAdapter.Fill opens a closed
        /// connection for the call and closes it again, and leaves an open one open. Parameters are
        /// bound in array order, with null entries skipped.
        /// </summary>
        public DataTable Fill(string sqlQuery, params DbParameter[] dbParameters)
        {
            try
            {

                using (OdbcDataAdapter da = new OdbcDataAdapter(sqlQuery, connection))
                {
                    if (dbParameters != null)
                    {
                        for (int i = 0; i < dbParameters.Length; i++)
                        {
                            if (dbParameters[i] != null)
                            {
                                da.SelectCommand.Parameters.Add(dbParameters[i]);
                            }
                        }
                    }

                    DataTable dt = new DataTable();
                    da.Fill(dt);
                    return dt;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
