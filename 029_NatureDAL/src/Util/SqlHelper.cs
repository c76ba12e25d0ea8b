using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace Nature.DAL.Util
{
    /// <summary>
    /// 针对SQL Server数据库的通用操作类,支持各种数据库操作
    /// </summary>
    public class SqlHelper : IDBHelper
    {
        /// <summary>
        /// Shared by every call on this helper while isInTransaction is set; it is assigned only by
        /// BeginTransaction. SqlClient refuses a command without it while the transaction runs.
        /// </summary>
        SqlTransaction transaction;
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
        /// One connection per helper instance. Each method opens it on demand and closes it again
        /// unless a transaction is running, so an open transaction (and its #temp tables) keeps it
        /// open between calls.
        /// </summary>
        SqlConnection connection = new SqlConnection();

        public SqlHelper(string connectionString)
        {
            connection.ConnectionString = connectionString;
        }

        public IDbConnection Open()
        {
            if (connection.State == ConnectionState.Broken)
            {
                connection.Close();
            }
            if (connection.State == ConnectionState.Closed)
            {
                connection.Open();
            }
            return connection;
        }

        void IDBHelper.Close()
        {
            connection.Close();
        }

        IDbConnection IDBHelper.GetDbConnection()
        {
            return connection;
        }

        /// <summary>
        /// Opens the connection and makes a command on it, enlisted in the running transaction.
        /// </summary>
        SqlCommand CreateCommand(string sqlQuery, CommandType myCommandType, DbParameter[] dbParameters)
        {
            Open();
            SqlCommand command = new SqlCommand(sqlQuery, connection);
            command.CommandType = myCommandType;
            if (isInTransaction)
            {
                command.Transaction = transaction;
            }
            if (dbParameters != null)
            {
                foreach (DbParameter dbParameter in dbParameters)
                {
                    if (dbParameter != null)
                    {
                        // A null Value would leave the parameter unset, so it is sent as DBNull.
                        if (dbParameter.Value == null)
                        {
                            dbParameter.Value = DBNull.Value;
                        }
                        command.Parameters.Add(dbParameter);
                    }
                }
            }
            return command;
        }

        /// <summary>
        /// Detaches the caller's parameters (an ADO.NET parameter can belong to one collection
        /// only, and callers reuse them) and closes the connection unless a transaction runs.
        /// </summary>
        void Finish(SqlCommand command)
        {
            command.Parameters.Clear();
            command.Dispose();
            if (!isInTransaction)
            {
                connection.Close();
            }
        }

        int IDBHelper.ExecuteNonQuery(string sqlQuery)
        {
            return ((IDBHelper)this).ExecuteNonQuery(sqlQuery, null);
        }

        int IDBHelper.ExecuteNonQuery(string sqlQuery, params DbParameter[] dbParameters)
        {
            SqlCommand command = CreateCommand(sqlQuery, CommandType.Text, dbParameters);
            try
            {
                return command.ExecuteNonQuery();
            }
            finally
            {
                Finish(command);
            }
        }

        int IDBHelper.ExecuteProcedure(string procedureName, params DbParameter[] dbParameters)
        {
            SqlCommand command = CreateCommand(procedureName, CommandType.StoredProcedure, dbParameters);
            try
            {
                return command.ExecuteNonQuery();
            }
            finally
            {
                Finish(command);
            }
        }

        object IDBHelper.ExecuteScalar(string sqlQuery)
        {
            return ((IDBHelper)this).ExecuteScalar(sqlQuery, null);
        }

        /// <summary>
        /// Returns null when there are no rows and DBNull when the first column is NULL.
        /// </summary>
        object IDBHelper.ExecuteScalar(string sqlQuery, params DbParameter[] dbParameters)
        {
            SqlCommand command = CreateCommand(sqlQuery, CommandType.Text, dbParameters);
            try
            {
                return command.ExecuteScalar();
            }
            finally
            {
                Finish(command);
            }
        }

        IDataReader IDBHelper.ExecuteReader(string sqlQuery)
        {
            return ((IDBHelper)this).ExecuteReader(sqlQuery, null);
        }

        /// <summary>
        /// Outside a transaction the reader owns the connection: disposing the reader closes it.
        /// </summary>
        IDataReader IDBHelper.ExecuteReader(string sqlQuery, params DbParameter[] dbParameters)
        {
            SqlCommand command = CreateCommand(sqlQuery, CommandType.Text, dbParameters);
            try
            {
                IDataReader reader = command.ExecuteReader(isInTransaction ? CommandBehavior.Default : CommandBehavior.CloseConnection);
                command.Parameters.Clear();
                return reader;
            }
            catch
            {
                Finish(command);
                throw;
            }
        }

        DataTable IDBHelper.Fill(DataTable dataTable, string sqlQuery)
        {
            return ((IDBHelper)this).Fill(dataTable, CommandType.Text, sqlQuery, null);
        }

        DataTable IDBHelper.Fill(DataTable dataTable, string sqlQuery, params DbParameter[] dbParameters)
        {
            return ((IDBHelper)this).Fill(dataTable, CommandType.Text, sqlQuery, dbParameters);
        }

        /// <summary>
        /// Fill appends rows to dataTable and does not clear it first.
        /// </summary>
        DataTable IDBHelper.Fill(DataTable dataTable, CommandType myCommandType, string sqlQuery, params DbParameter[] dbParameters)
        {
            SqlCommand command = CreateCommand(sqlQuery, myCommandType, dbParameters);
            try
            {
                using (SqlDataAdapter dataAdapter = new SqlDataAdapter(command))
                {
                    dataAdapter.Fill(dataTable);
                }
                return dataTable;
            }
            finally
            {
                Finish(command);
            }
        }

        /// <summary>
        /// The rows go into the DataSet table named tableName, which is created if it is absent.
        /// </summary>
        DataSet IDBHelper.Fill(DataSet dataSet, string sqlQuery, string tableName)
        {
            SqlCommand command = CreateCommand(sqlQuery, CommandType.Text, null);
            try
            {
                using (SqlDataAdapter dataAdapter = new SqlDataAdapter(command))
                {
                    dataAdapter.Fill(dataSet, tableName);
                }
                return dataSet;
            }
            finally
            {
                Finish(command);
            }
        }

        /// <summary>
        /// The column name gets an "@" prefix so it matches the names in the SQL text. The SQL
        /// type is chosen from the runtime type of the value.
        /// </summary>
        DbParameter IDBHelper.MakeInParam(string targetFiled, object targetValue)
        {
            SqlParameter param = null;
            // A null value still yields a parameter, typed NVarChar with value DBNull.
            if (targetValue == null)
            {
                param = new SqlParameter("@" + targetFiled, SqlDbType.NVarChar);
                param.Value = DBNull.Value;
                return param;
            }
            if (targetValue is string)
            {
                // Strings longer than 2000 characters go to NText, shorter ones to NVarChar.
                if (targetValue.ToString().Length > 2000)
                    param = new SqlParameter("@" + targetFiled, SqlDbType.NText);
                else
                    param = new SqlParameter("@" + targetFiled, SqlDbType.NVarChar);
            }
            else if (targetValue is bool)
            {
                param = new SqlParameter("@" + targetFiled, SqlDbType.Bit);
            }
            else if (targetValue is DateTime)
            {
                param = new SqlParameter("@" + targetFiled, SqlDbType.DateTime);
            }
            else if (targetValue is int)
            {
                param = new SqlParameter("@" + targetFiled, SqlDbType.Int);
            }
            else if (targetValue is long)
            {
                param = new SqlParameter("@" + targetFiled, SqlDbType.BigInt);
            }
            else if (targetValue is double)
            {
                param = new SqlParameter("@" + targetFiled, SqlDbType.Float);
            }
            else if (targetValue is byte[])
            {
                // An empty byte array is stored as NULL rather than as a zero-length binary.
                if ((targetValue as byte[]).Length == 0)
                {
                    targetValue = DBNull.Value;
                }
                param = new SqlParameter("@" + targetFiled, SqlDbType.Image);
            }
            else if (targetValue is Guid)
            {
                param = new SqlParameter("@" + targetFiled, SqlDbType.UniqueIdentifier);
            }
            else if (DBNull.Value.Equals(targetValue))
            {
                param = new SqlParameter("@" + targetFiled, SqlDbType.VarChar);
            }
            else if (Type.GetTypeCode(targetValue.GetType()) != TypeCode.Object)
            {
                // Enums, decimals and the other simple values: SqlClient takes the type from the
                // value (an enum as its underlying integer).
                return new SqlParameter("@" + targetFiled, targetValue);
            }
            else if (targetValue.ToString().Length > 5000)
            {
                param = new SqlParameter("@" + targetFiled, SqlDbType.NText);
                targetValue = targetValue.ToString();
            }
            else
            {
                param = new SqlParameter("@" + targetFiled, SqlDbType.NVarChar);
                targetValue = targetValue.ToString();
            }
            param.Value = targetValue;
            return param;
        }

        DbParameter[] IDBHelper.MakeParameters(string targetFiled, object targetValue)
        {
            return new DbParameter[] { ((IDBHelper)this).MakeInParam(targetFiled, targetValue) };
        }

        /// <summary>
        /// The connection is opened if it was closed, and stays open until the transaction ends.
        /// </summary>
        IDbTransaction IDBHelper.BeginTransaction()
        {
            if (!isInTransaction)
            {
                Open();
                transaction = connection.BeginTransaction();
                isInTransaction = true;
            }
            return transaction;
        }

        /// <summary>
        /// The flag is cleared first, so later calls run outside the finished transaction and
        /// close the connection again.
        /// </summary>
        void IDBHelper.CommitTransaction()
        {
            if (isInTransaction)
            {
                isInTransaction = false;
                try
                {
                    transaction.Commit();
                }
                finally
                {
                    connection.Close();
                }
            }
        }

        void IDBHelper.RollbackTransaction()
        {
            if (isInTransaction)
            {
                isInTransaction = false;
                try
                {
                    transaction.Rollback();
                }
                finally
                {
                    connection.Close();
                }
            }
        }
    }
}
