using System;
using System.Data;
using System.Data.Common;

namespace Nature.DAL.Util
{
    /// <summary>
    /// SqlHelper 与 OracleHelper 共用的数据库操作:连接、命令、事务;参数与数据适配器由各自的提供程序给出
    /// </summary>
    public abstract class DbHelperBase : IDBHelper
    {
        /// <summary>
        /// Shared by every call on this helper while isInTransaction is set; it is assigned only by
        /// BeginTransaction. Every command is enlisted in it while the transaction runs.
        /// </summary>
        DbTransaction transaction;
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
        readonly DbConnection connection;

        protected DbHelperBase(DbConnection connection)
        {
            this.connection = connection;
        }

        /// <summary>
        /// The SQL text as the provider takes it; the callers write T-SQL style "@name" markers.
        /// </summary>
        protected virtual string CommandText(string sqlQuery, CommandType myCommandType)
        {
            return sqlQuery;
        }

        protected abstract DbDataAdapter CreateAdapter(DbCommand command);

        public abstract DbParameter MakeInParam(string targetFiled, object targetValue);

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
        DbCommand CreateCommand(string sqlQuery, CommandType myCommandType, DbParameter[] dbParameters)
        {
            Open();
            DbCommand command = connection.CreateCommand();
            command.CommandText = CommandText(sqlQuery, myCommandType);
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
        void Finish(DbCommand command)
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
            DbCommand command = CreateCommand(sqlQuery, CommandType.Text, dbParameters);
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
            DbCommand command = CreateCommand(procedureName, CommandType.StoredProcedure, dbParameters);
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
            DbCommand command = CreateCommand(sqlQuery, CommandType.Text, dbParameters);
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
            DbCommand command = CreateCommand(sqlQuery, CommandType.Text, dbParameters);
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
            DbCommand command = CreateCommand(sqlQuery, myCommandType, dbParameters);
            try
            {
                using (DbDataAdapter dataAdapter = CreateAdapter(command))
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
            DbCommand command = CreateCommand(sqlQuery, CommandType.Text, null);
            try
            {
                using (DbDataAdapter dataAdapter = CreateAdapter(command))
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

        DbParameter[] IDBHelper.MakeParameters(string targetFiled, object targetValue)
        {
            return new DbParameter[] { MakeInParam(targetFiled, targetValue) };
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
