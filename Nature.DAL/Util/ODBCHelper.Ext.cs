/*
 * Implements the remaining IDBHelper members for one ODBC connection that the whole instance
 * shares. The executing members build their command through CreateCommand, which opens the
 * connection if it is closed, attaches the running transaction and binds the parameters. All of
 * them except ExecuteReader then pass the command to Finish in a finally block. Finish releases
 * the command and closes the connection unless isInTransaction is set. So outside a transaction
 * each call opens and closes the connection itself, while inside one the connection stays open
 * across calls.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using Nature.Common;

namespace Nature.DAL.Util
{
    /// <summary>
    /// The rest of ODBCHelper's IDBHelper members. Like ExecuteNonQuery, they rewrite the named
    /// parameters into positional '?' markers through BindParameters.
    /// </summary>
    public partial class ODBCHelper
    {
        IDbConnection IDBHelper.GetDbConnection()
        {
            // Returns the shared connection as it stands; outside a transaction it has usually
            // been closed again after the last call.
            return connection;
        }

        DbParameter[] IDBHelper.MakeParameters(string targetFiled, object targetValue)
        {
            return new DbParameter[] { ((IDBHelper)this).MakeInParam(targetFiled, targetValue) };
        }

        /// <summary>
        /// Opens the connection and makes a command with the parameters bound by position.
        /// </summary>
        OdbcCommand CreateCommand(string sqlQuery, CommandType myCommandType, DbParameter[] dbParameters)
        {
            // Only a Closed connection is opened, because opening one that is already open, as it
            // is inside a transaction, throws.
            if (connection.State == ConnectionState.Closed)
            {
                connection.Open();
            }
            OdbcCommand command = new OdbcCommand(sqlQuery, connection);
            command.CommandType = myCommandType;
            // Each command is enlisted in the running transaction so that its statements belong to
            // it.
            if (isInTransaction)
            {
                command.Transaction = transaction;
            }
            // With null parameters the SQL text is used unchanged; otherwise BindParameters
            // returns the rewritten text and fills command.Parameters.
            if (dbParameters != null)
            {
                command.CommandText = BindParameters(sqlQuery, dbParameters, command.Parameters);
            }
            return command;
        }

        /// <summary>
        /// Closes the connection after a call unless a transaction is running.
        /// </summary>
        void Finish(OdbcCommand command)
        {
            // Clearing detaches the parameters from this command; an ADO.NET parameter can belong
            // to only one collection, so this lets the caller reuse them in a later call.
            command.Parameters.Clear();
            command.Dispose();
            if (!isInTransaction)
            {
                connection.Close();
            }
        }

        IDataReader IDBHelper.ExecuteReader(string sqlQuery)
        {
            // The null reaches the params array as null, so CreateCommand skips binding.
            return ((IDBHelper)this).ExecuteReader(sqlQuery, null);
        }

        /// <summary>
        /// Outside a transaction the reader owns the connection: disposing the reader closes it.
        /// </summary>
        IDataReader IDBHelper.ExecuteReader(string sqlQuery, params DbParameter[] dbParameters)
        {
            OdbcCommand command = CreateCommand(sqlQuery, CommandType.Text, dbParameters);
            // Inside a transaction the connection has to outlive the reader, so Default behavior
            // leaves it open.
            return command.ExecuteReader(isInTransaction ? CommandBehavior.Default : CommandBehavior.CloseConnection);
        }

        object IDBHelper.ExecuteScalar(string sqlQuery)
        {
            return ((IDBHelper)this).ExecuteScalar(sqlQuery, null);
        }

        object IDBHelper.ExecuteScalar(string sqlQuery, params DbParameter[] dbParameters)
        {
            OdbcCommand command = CreateCommand(sqlQuery, CommandType.Text, dbParameters);
            try
            {
                return command.ExecuteScalar();
            }
            finally
            {
                // This runs even when ExecuteScalar throws, so the connection is not left open
                // outside a transaction.
                Finish(command);
            }
        }

        int IDBHelper.ExecuteProcedure(string procedureName, params DbParameter[] dbParameters)
        {
            // ODBC calls a procedure through the call escape, one '?' per parameter.
            string call = "{call " + procedureName;
            // Example: procedure GetUser with parameters named p1 and p2 gives {call
            // GetUser(p1,p2)}; with no parameters it gives {call GetUser}.
            if (dbParameters != null && dbParameters.Length > 0)
            {
                string[] names = new string[dbParameters.Length];
                for (int i = 0; i < dbParameters.Length; i++)
                {
                    names[i] = dbParameters[i].ParameterName;
                }
                call += "(" + string.Join(",", names) + ")";
            }
            OdbcCommand command = CreateCommand(call + "}", CommandType.Text, dbParameters);
            try
            {
                return command.ExecuteNonQuery();
            }
            finally
            {
                Finish(command);
            }
        }

        System.Data.DataTable IDBHelper.Fill(System.Data.DataTable dataTable, string sqlQuery, params DbParameter[] dbParameters)
        {
            // The elapsed time covers opening, binding and filling, and it is logged only on
            // success, because an exception skips WriteLog.
            DateTime dateStart = DateTime.Now;
            OdbcCommand command = CreateCommand(sqlQuery, CommandType.Text, dbParameters);
            try
            {
                // The connection is already open from CreateCommand, so the adapter leaves it open
                // and Finish closes it.
                using (OdbcDataAdapter da = new OdbcDataAdapter(command))
                {
                    da.Fill(dataTable);
                }
                WriteLog(DateTime.Now - dateStart, sqlQuery, dbParameters);
                return dataTable;
            }
            finally
            {
                Finish(command);
            }
        }

        DataSet IDBHelper.Fill(DataSet dataSet, string sqlQuery, string tableName)
        {
            OdbcCommand command = CreateCommand(sqlQuery, CommandType.Text, null);
            try
            {
                using (OdbcDataAdapter da = new OdbcDataAdapter(command))
                {
                    da.Fill(dataSet, tableName);
                }
                return dataSet;
            }
            finally
            {
                Finish(command);
            }
        }

        void IDBHelper.RollbackTransaction()
        {
            transaction.Rollback();
        }

        /// <summary>
        /// Writes the query, its parameters and how long it took to the debug log.
        /// </summary>
        void WriteLog(TimeSpan timeSpan, string sqlQuery, DbParameter[] dbParameters)
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            // Example: a 12.5 ms query with parameter @id set to 7 logs "12.5ms select ... @id=7".
            // Null entries are skipped, and a null Value appends nothing.
            builder.Append(timeSpan.TotalMilliseconds).Append("ms ").Append(sqlQuery);
            if (dbParameters != null)
            {
                foreach (DbParameter dbParameter in dbParameters)
                {
                    if (dbParameter != null)
                    {
                        builder.Append(' ').Append(dbParameter.ParameterName).Append('=').Append(dbParameter.Value);
                    }
                }
            }
            Logger.Log(Logger.LEVEL.DEBUG, "ODBCHelper", builder.ToString());
        }
    }
}
