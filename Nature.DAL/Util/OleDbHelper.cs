/*
 * Provides data access over one OleDbConnection, with a shared command, a shared data adapter, a
 * transaction flag, and a database type that picks SQL dialect fragments. Open must run first: it
 * opens the connection, taking the 'Nature' configuration entry when no string is set, and binds
 * the shared command and adapter to it. Each group of execute overloads funnels into one method
 * that builds a fresh command, attaches the transaction while InTransaction is set, adds non-null
 * parameters in order, runs the command and clears the parameters. BeginTransaction,
 * CommitTransaction and RollbackTransaction set and clear that flag.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data;
using System.CodeDom;
using System.Data.OleDb;
using Nature.DAL.Util;
using System.Configuration;

namespace Nature.DAL.Util
{
    /// <summary>
    /// 针对OleDb数据库的通用操作类,支持各种数据库操作
    /// </summary>
    public class OleDbHelper:DBUtil, IDBHelper
    {
        /// <summary>
        /// Returns the OleDb provider factory, so callers can create connections, commands and
        /// parameters of the matching provider type.
        /// </summary>
        public DbProviderFactory Instance()
        {
            return OleDbFactory.Instance;
        }
        /// <summary>
        /// Set by BeginTransaction. The execute and fill methods attach it only while inTransaction
        /// is true.
        /// </summary>
        public OleDbTransaction transaction;
        /// <summary>
        /// One connection shared by every method. The constructors only set its connection string;
        /// Open opens it.
        /// </summary>
        public OleDbConnection dbConnection = new OleDbConnection();
        /// <summary>
        /// Created without a connection; Open binds or replaces it. ExecuteReader(string) and
        /// ExecuteNonQuery(string) run on it directly, so they need Open to have run first. The
        /// other execute methods replace it with a new command.
        /// </summary>
        public OleDbCommand command = new OleDbCommand();
        /// <summary>
        /// Starts without a SelectCommand, and Open creates one. Fill(DataTable, ...) and
        /// BeginTransaction use that SelectCommand, so both depend on an earlier Open.
        /// Fill(DataSet, ...) replaces the whole adapter.
        /// </summary>
        public OleDbDataAdapter dataAdapter = new OleDbDataAdapter();
        private bool inTransaction = false;
        /// <summary>
        /// Selects the dialect fragments in GetDBNow and PlusSign. The parameterless constructor
        /// sets SQLServer.
        /// </summary>
        private DataBaseType dataBaseType;

        /// <summary>
        /// 默认构造
        /// </summary>
        public OleDbHelper()
        {
            dataBaseType = DataBaseType.SQLServer;
        }


        /// <summary>
        /// 构造带参数的OleDb数据库工具
        /// </summary>
        /// <param name="dbType"></param>
        public OleDbHelper(DataBaseType dbType)
        {
            dataBaseType = dbType;
        }

        /// <summary>
        /// 构造带参数的OleDb数据库工具
        /// </summary>
        /// <param name="dbType"></param>
        /// <param name="connectionString"></param>
        public OleDbHelper(DataBaseType dbType, string connectionString)
            : this()
        {
            // The chained parameterless constructor has already set SQLServer, which is
            // overwritten here by dbType.
            dataBaseType = dbType;
            dbConnection.ConnectionString = connectionString;
        }



        /// <summary>
        /// 获取数据库当前时间,Now字段
        /// </summary>
        /// <returns>数据库当前时间 String</returns>
        public string GetDBNow()
        {
            // Returns an SQL fragment rather than a value, for example ' SYSDATE ' for Oracle. For
            // Access, the application's local time is quoted as a literal in the current culture's
            // format, so it follows the client clock rather than the database. Types not listed
            // keep ' Getdate() '.
            string result = " Getdate() ";
            switch (dataBaseType)
            {
                case DataBaseType.Access:
                    {
                        result = "'" + DateTime.Now.ToString() + "'";
                        break;
                    }
                case DataBaseType.SQLServer:
                    {
                        result = " GetDate() ";
                        break;
                    }
                case DataBaseType.Oracle:
                    {
                        result = " SYSDATE ";
                        break;
                    }


                case DataBaseType.MySql:
                    {
                        result = " NOW() ";
                        break;
                    }
            }
            return result;
        }


        /// <summary>
        /// 获取数据库当前时间
        /// </summary>
        /// <returns></returns>
        public string GetDBDateTime()
        {
            // Builds, for example, ' SELECT  GetDate() '. For Oracle, which requires a table in a
            // SELECT, ' FROM DUAL ' is appended. The scalar result is returned through ToString.
            string sql = " SELECT " + GetDBNow();
            if (dataBaseType.Equals(DataBaseType.Oracle))
            {
                sql += " FROM DUAL ";
            }

            bool wasOpen = dbConnection.State != ConnectionState.Closed;
            this.Open();
            string time = this.ExecuteScalar(CommandType.Text, sql, null).ToString();
            // The connection stays open while a transaction is running so that the transaction
            // survives, and also when the caller had already opened it.
            if (!inTransaction && !wasOpen)
            {
                dbConnection.Close();
            }
            return time;
        }

        /// <summary>
        /// 是否在事务中
        /// </summary>
        public bool InTransaction
        {
            get
            {
                return inTransaction;
            }
            set
            {
                inTransaction = value;
            }
        }

        /// <summary>
        /// 取得数据库连接
        /// </summary>
        /// <returns></returns>
        public IDbConnection GetDbConnection()
        {
            return dbConnection;
        }

        /// <summary>
        /// 取得当前事务
        /// </summary>
        /// <returns></returns>
        public IDbTransaction GetDbTransaction()
        {
            return transaction;
        }

        /// <summary>
        /// 取得OleDb命令
        /// </summary>
        /// <returns></returns>
        public IDbCommand GetDbCommand()
        {
            return command;
        }

        /// <summary>
        /// 打开OleDb数据库连接
        /// </summary>
        /// <returns></returns>
        public IDbConnection Open()
        {
            // With no connection string, defers to Open(string) with the 'Nature' configuration
            // entry, which creates a new command and adapter. With a string set and the connection
            // closed, it opens the connection and rebinds the existing command. It creates an
            // adapter SelectCommand only when none exists. An already open connection is returned
            // unchanged.
            if (string.IsNullOrEmpty(dbConnection.ConnectionString))
            {
                Open(ConfigurationManager.ConnectionStrings["Nature"].ConnectionString);
            }
            else if (dbConnection.State == ConnectionState.Closed)
            {
                dbConnection.Open();
                command.Connection = dbConnection;
                if (dataAdapter.SelectCommand == null)
                {
                    dataAdapter.SelectCommand = new OleDbCommand(string.Empty, dbConnection);
                }
            }
            return dbConnection;
        }

        /// <summary>
        /// 打开数据库连接
        /// </summary>
        /// <param name="connectionString"></param>
        /// <returns>返回当前连接 </returns>
        public IDbConnection Open(string connectionString)
        {
            // Acts only when the connection is closed; otherwise the given string is ignored.
            // Opening replaces command and dataAdapter, so any transaction or parameters set on
            // the old objects are no longer attached.
            if (dbConnection.State == ConnectionState.Closed)
            {
                dbConnection.ConnectionString = connectionString;
                dbConnection.Open();
                command = new OleDbCommand(string.Empty, dbConnection);
                dataAdapter = new OleDbDataAdapter(string.Empty, dbConnection);
            }
            return dbConnection;
        }



        /// <summary>
        /// OleDb数据帮助类的Sql语句数据安全处理
        /// </summary>
        public string SqlSafe(string value)
        {
            // Doubles each single quote so that the value can sit inside a quoted SQL literal, for
            // example it's becomes it''s. A null value throws.
            return value.Replace("'", "''");
        }


        #region 参数的设置 创建参数
        /// <summary>
        /// 创建输入参数
        /// </summary>
        /// <param name="targetFiled">字段</param>
        /// <param name="targetValue">值</param>
        /// <returns>生成的参数</returns>
        public DbParameter MakeInParam(string targetFiled, object targetValue)
        {
            // Unlike the ODBC helper, the name is used as given, without an '@' prefix. OleDb text
            // commands bind '?' markers by position, so parameters must be passed in marker order.
            // A null value gives a VarChar parameter holding DBNull, and types not listed fall
            // back to VarChar.
            OleDbParameter param = null;
            if (targetValue == null)
            {
                param = new OleDbParameter(targetFiled, OleDbType.VarChar);
                param.Value = DBNull.Value;
                return param;
            }

            if (targetValue is string)
            {
                param = new OleDbParameter(targetFiled, OleDbType.VarChar);
            }
            else if (targetValue is bool)
            {
                param = new OleDbParameter(targetFiled, OleDbType.Boolean);
            }
            else if (targetValue is DateTime)
            {
                param = new OleDbParameter(targetFiled, OleDbType.Date);
            }
            else if (targetValue is int)
            {
                param = new OleDbParameter(targetFiled, OleDbType.Integer);
            }
            else if (targetValue is long)
            {
                param = new OleDbParameter(targetFiled, OleDbType.BigInt);
            }
            else if (targetValue is double)
            {
                param = new OleDbParameter(targetFiled, OleDbType.Double);
            }
            else if (targetValue is byte[])
            {
                param = new OleDbParameter(targetFiled, OleDbType.Binary);
            }
            else
            {
                param = new OleDbParameter(targetFiled, OleDbType.VarChar);
            }

            param.Value = targetValue;
            return param;
        }


        /// <summary>
        /// 创建输入参数数组
        /// </summary>
        /// <param name="targetFiled">字段列表</param>
        /// <param name="targetValue">字段对应值列表</param>
        /// <returns>生成的参数</returns>
        public DbParameter[] MakeParameters(string targetFiled, object targetValue)
        {
            // Returns null, not an empty array, when either argument is null. A null value
            // therefore produces no parameter at all rather than a DBNull one.
            DbParameter[] param = null;
            if ((targetFiled != null) && (targetValue != null))
            {
                param = new DbParameter[1];
                param[0] = this.MakeInParam(targetFiled, targetValue);
            }
            return param;
        }

        /// <summary>
        /// 创建输入参数数组
        /// </summary>
        /// <param name="targetFileds">字段列表</param>
        /// <param name="targetValues">字段对应值列表</param>
        /// <returns>生成的参数</returns>
        public DbParameter[] MakeParameters(string[] targetFileds, object[] targetValues)
        {
            // Builds one parameter per field name. targetValues needs at least as many entries,
            // because index i is read from both arrays; extra values are ignored. Returns an empty
            // array when either array is null.
            DbParameter[] parameterArray = new DbParameter[0];
            if ((targetFileds != null) && (targetValues != null))
            {
                parameterArray = new DbParameter[targetFileds.Length];
                for (int i = 0; i < targetFileds.Length; i++)
                {
                    parameterArray[i] = this.MakeInParam(targetFileds[i], targetValues[i]);
                }
            }
            return parameterArray;
        }




        /// <summary>
        /// 将参数复制到命令中
        /// </summary>
        /// <param name="myTargetDbCommand">目标命令</param>
        /// <param name="commandParameters">参数</param>
        public void AttachParameters(IDbCommand myTargetDbCommand, IDataParameter[] commandParameters)
        {
            (myTargetDbCommand as OleDbCommand).Parameters.AddRange(commandParameters);
        }


        /// <summary>
        /// 设置过程参数
        /// </summary>
        /// <param name="commandParameters"></param>
        public void AttachAdapterParameters(IDataParameter[] commandParameters)
        {
            // Adds the parameters to the shared adapter's SelectCommand, which exists only after
            // Open.
            AttachParameters(dataAdapter.SelectCommand, commandParameters);
        }


        /// <summary>
        /// 返回一个生成好的输出参数 ParamName,Type,Size
        /// </summary>
        /// <param name="paramName">参数名</param>
        /// <param name="DbType">参数类型</param>
        /// <param name="Size">参数大小</param>
        /// <returns>返回一个准备好的输出参数</returns>
        public DbParameter MakeOutParam(string paramName, DbType DbType, int Size)
        {
            // Passes a null value, which MakeParam leaves unassigned for output parameters.
            return MakeParam(paramName, DbType, Size, ParameterDirection.Output, null);
        }

        /// <summary>
        /// 返回一个准备好的输入参数 ParamName,Type,Size,Value
        /// </summary>
        /// <param name="paramName">参数名</param>
        /// <param name="DbType">参数类型</param>
        /// <param name="Size">参数大小</param>
        /// <param name="Value">参数值</param>
        /// <returns>返回准备好的输入参数</returns>
        public DbParameter MakeInParam(string paramName, DbType DbType, int Size, object Value)
        {
            return MakeParam(paramName, DbType, Size, ParameterDirection.Input, Value);
        }

        /// <summary>
        /// 返回一个生成好的参数 ParamName,Type,Size,Value
        /// </summary>
        /// <param name="paramName">参数名</param>
        /// <param name="DbType">参数类型</param>
        /// <param name="Size">参数大小</param>
        /// <param name="Direction">参数方向，输入参数，输出参数，返回参数</param>
        /// <param name="Value">参数值</param>
        /// <returns>返回一个生成好的参数</returns>
        public DbParameter MakeParam(string paramName, DbType DbType, int Size, ParameterDirection Direction, object Value)
        {
            // A Size of zero or less leaves the provider's default size. Value is assigned in
            // every case except an output parameter with a null value.
            OleDbParameter param = new OleDbParameter();
            param.ParameterName = paramName;
            param.DbType = DbType;
            if (Size > 0)
                param.Size = Size;

            param.Direction = Direction;
            if (!(Direction == ParameterDirection.Output && Value == null))
                param.Value = Value;
            return param;
        }

        /// <summary>
        /// 取得参数
        /// System.Data.OleDb 参数前要加？
        /// </summary>
        public string GetParameter(string parameter)
        {
            // Returns the positional marker whatever name is passed, because OleDb text commands
            // use '?' placeholders and bind parameters in the order they are added.
            return " ? ";
        }
        #endregion

        #region 拼接字符串

        /// <summary>
        /// 数据库连接符
        /// </summary>
        public string PlusSign(params string[] values)
        {
            // Joins expressions with the concatenation syntax of dataBaseType. For ('a', 'b'),
            // Access and SQL Server give 'a + b', Oracle gives 'a || b', and MySql gives '
            // CONCAT(a ,b)'. With no values, Access, SQL Server and Oracle return the bare
            // operator. Types not listed return an empty string.
            string plusString = string.Empty;
            switch (dataBaseType)
            {
                case DataBaseType.Access:
                case DataBaseType.SQLServer:
                    for (int i = 0; i < values.Length; i++) { plusString = plusString + values[i] + " + "; }
                    if (!string.IsNullOrEmpty(plusString))
                    {
                        // Removes the trailing three-character ' + ' left by the loop.
                        plusString = plusString.Substring(0, plusString.Length - 3);
                    }
                    else
                    {
                        plusString = " + ";
                    }
                    break;
                case DataBaseType.MySql:
                    plusString = " CONCAT(";
                    for (int j = 0; j < values.Length; j++) { plusString = plusString + values[j] + " ,"; }
                    // Removes the trailing ' ,' before the closing parenthesis is added.
                    plusString = plusString.Substring(0, plusString.Length - 2);
                    plusString += ")";
                    break;
                case DataBaseType.Oracle:
                    for (int k = 0; k < values.Length; k++) { plusString = plusString + values[k] + " || "; }
                    if (!string.IsNullOrEmpty(plusString))
                    {
                        plusString = plusString.Substring(0, plusString.Length - 4);
                    }
                    else
                    {
                        plusString = " || ";
                    }
                    break;
            }

            return plusString;
        }

        /// <summary>
        /// 数据库连接符
        /// </summary>
        public string PlusSign()
        {
            // Always returns the Access and SQL Server operator, whatever dataBaseType is.
            return " + ";
        }
        #endregion

        #region ExecuteReader 执行返回Reader

        /// <summary>
        /// 执行sql语句,返回DataReader
        /// </summary>
        /// <param name="sqlQuery">sql语句</param>
        /// <returns>返回DataReader</returns>
        public IDataReader ExecuteReader(string sqlQuery)
        {
            // Runs on the shared command, which Open must have bound to the connection.
            command.CommandType = CommandType.Text;
            command.CommandText = sqlQuery;
            if (InTransaction)
            {
                command.Transaction = transaction;
            }
            // CommandBehavior.CloseConnection makes closing the reader close dbConnection as well,
            // including during a transaction.
            OleDbDataReader reader = command.ExecuteReader(CommandBehavior.CloseConnection);
            WriteLog(sqlQuery);
            return reader;
        }

        /// <summary>
        /// 使用参数执行查询
        /// </summary>
        /// <param name="sqlQuery">sql查询语句</param>
        /// <param name="dbParameters">参数</param>
        /// <returns>返回DataReader</returns>
        public IDataReader ExecuteReader(string sqlQuery, params DbParameter[] dbParameters)
        {
            return ExecuteReader(CommandType.Text, sqlQuery, dbParameters);
        }


        /// <summary>
        /// 使用参数执行查询
        /// </summary>
        /// <param name="myCommandType">命令类型</param>
        /// <param name="sqlQuery">查询语句</param>
        /// <param name="dbParameters">参数</param>
        /// <returns></returns>
        public IDataReader ExecuteReader(CommandType myCommandType, string sqlQuery, params DbParameter[] dbParameters)
        {
            // A new command replaces the shared one. The transaction is attached only while
            // InTransaction is set, so a committed or rolled-back transaction is never reused.
            command = new OleDbCommand(sqlQuery, dbConnection);
            command.CommandType = myCommandType;

            if (InTransaction)
            {
                command.Transaction = transaction;
            }

            // Null entries are skipped, and the rest keep their order, which must follow the '?'
            // markers.
            if (dbParameters != null)
            {
                command.Parameters.Clear();
                for (int i = 0; i < dbParameters.Length; i++)
                {
                    if (dbParameters[i] != null)
                    {
                        command.Parameters.Add(dbParameters[i]);
                    }
                }
            }

            IDataReader reader = command.ExecuteReader(CommandBehavior.CloseConnection);
            // Clears the parameters so the caller's objects are released from this command and can
            // join another one; an ADO.NET parameter can belong to only one collection.
            command.Parameters.Clear();
            WriteLog(sqlQuery);
            return reader;
        }
        #endregion

        #region ExecuteNonQuery 执行非查询方法

        /// <summary>
        /// 执行Sql语句
        /// </summary>
        /// <param name="sqlQuery">要执行的sql语句</param>
        /// <returns>返回结果</returns>
        public int ExecuteNonQuery(string sqlQuery)
        {
            // Runs on the shared command after resetting its type and text, so Open must have
            // bound it to the connection.
            command.CommandType = CommandType.Text;
            command.CommandText = sqlQuery;

            if (InTransaction)
            {
                command.Transaction = transaction;
            }

            int affectedRows = command.ExecuteNonQuery();
            WriteLog(sqlQuery);
            return affectedRows;
        }

        /// <summary>
        /// 带参数执行Sql语句
        /// </summary>
        /// <param name="sqlQuery">要执行的sql语句</param>
        /// <param name="dbParameters">参数</param>
        /// <returns>返回结果</returns>
        public int ExecuteNonQuery(string sqlQuery, params DbParameter[] dbParameters)
        {
            return ExecuteNonQuery(CommandType.Text, sqlQuery, dbParameters);
        }


        /// <summary>
        /// 带参数执行Sql语句
        /// </summary>
        /// <param name="myCommandType">命令类型</param>
        /// <param name="sqlQuery">sql语句</param>
        /// <param name="dbParameters">参数</param>
        /// <returns>返回行数</returns>
        public int ExecuteNonQuery(CommandType myCommandType, string sqlQuery, params DbParameter[] dbParameters)
        {
            // Picks the held transaction only while InTransaction is set, then defers to the
            // overload that takes an explicit transaction. A null transaction runs the command
            // outside any transaction.
            OleDbTransaction transaction = null;
            if (InTransaction)
            {
                transaction = this.transaction;
            }
            return ExecuteNonQuery(transaction, myCommandType, sqlQuery, dbParameters);
        }

        /// <summary>
        /// 带参数执行Sql语句，开启事务
        /// </summary>
        /// <param name="transaction">事务对象</param>
        /// <param name="myCommandType">命令类型</param>
        /// <param name="sqlQuery">sql语句</param>
        /// <param name="dbParameters">参数</param>
        /// <returns>返回行数</returns>
        public int ExecuteNonQuery(IDbTransaction transaction, CommandType myCommandType, string sqlQuery, params DbParameter[] dbParameters)
        {
            // A new command replaces the shared one, so no text, type or parameters carry over
            // from an earlier call. A given transaction must be an OleDbTransaction, or the cast
            // below throws InvalidCastException.
            command = new OleDbCommand(sqlQuery, dbConnection);
            command.CommandType = myCommandType;

            if (transaction != null)
            {
                command.Transaction = (OleDbTransaction)transaction;
            }

            if (dbParameters != null)
            {
                command.Parameters.Clear();
                for (int i = 0; i < dbParameters.Length; i++)
                {
                    if (dbParameters[i] != null)
                    {
                        command.Parameters.Add(dbParameters[i]);
                    }
                }
            }

            int affectedRows = command.ExecuteNonQuery();
            if (command.Parameters != null)
            {
                // Releases the caller's parameter objects so they can be added to another command
                // later.
                command.Parameters.Clear();
            }
            WriteLog(sqlQuery);
            return affectedRows;
        }
        #endregion

        #region ExecuteScalar 执行返回第一行第一列

        /// <summary>
        /// 执行Sql语句
        /// </summary>
        /// <param name="sqlQuery">要执行的Sql语句</param>
        /// <returns>返回第一行第一列的值</returns>
        public Object ExecuteScalar(string sqlQuery)
        {
            // The null argument arrives as a null params array, so no parameters are added.
            return ExecuteScalar(CommandType.Text, sqlQuery, null);
        }

        /// <summary>
        /// 带参数执行Sql语句
        /// </summary>
        /// <param name="sqlQuery">要执行的Sql语句</param>
        /// <param name="dbParameters">参数</param>
        /// <returns>返回第一行第一列的值</returns>
        public Object ExecuteScalar(string sqlQuery, params DbParameter[] dbParameters)
        {
            return ExecuteScalar(CommandType.Text, sqlQuery, dbParameters);
        }


        /// <summary>
        /// 指定执行Sql方式执行
        /// </summary>
        /// <param name="myCommandType">命令类型</param>
        /// <param name="sqlQuery">sql语句</param>
        /// <param name="dbParameters">参数</param>
        /// <returns>返回首行首列</returns>
        public Object ExecuteScalar(CommandType myCommandType, string sqlQuery, params DbParameter[] dbParameters)
        {
            // Same transaction choice as ExecuteNonQuery: the held transaction is used only while
            // InTransaction is set.
            OleDbTransaction transaction = null;
            if (InTransaction)
            {
                transaction = this.transaction;
            }
            return ExecuteScalar(transaction, myCommandType, sqlQuery, dbParameters);
        }


        /// <summary>
        /// 指定执行Sql方式执行 开启事务
        /// </summary>
        /// <param name="transaction">事务对象</param>
        /// <param name="myCommandType">命令类型</param>
        /// <param name="sqlQuery">sql语句</param>
        /// <param name="dbParameters">参数</param>
        /// <returns>返回首行首列</returns>
        public Object ExecuteScalar(IDbTransaction transaction, CommandType myCommandType, string sqlQuery, params DbParameter[] dbParameters)
        {
            // Builds a fresh command in the same way as the ExecuteNonQuery overload that takes a
            // transaction, including the cast of a given transaction to OleDbTransaction.
            command = new OleDbCommand(sqlQuery, dbConnection);
            command.CommandType = myCommandType;
            if (transaction != null)
            {
                command.Transaction = (OleDbTransaction)transaction;
            }
            if (dbParameters != null)
            {
                command.Parameters.Clear();
                for (int i = 0; i < dbParameters.Length; i++)
                {
                    if (dbParameters[i] != null)
                    {
                        command.Parameters.Add(dbParameters[i]);
                    }
                }
            }

            // Gives the first column of the first row: null when there are no rows, and
            // DBNull.Value when that value is NULL.
            object scalar = command.ExecuteScalar();
            command.Parameters.Clear();
            WriteLog(sqlQuery);
            return scalar;
        }

        #endregion


        #region Fill 返回DataTable

        /// <summary>
        /// 执行Fill方法
        /// </summary>
        /// <param name="dataTable">数据表</param>
        /// <param name="sqlQuery">查询语句</param>
        /// <returns>返回数据集</returns>
        public DataTable Fill(DataTable dataTable, string sqlQuery)
        {
            return Fill(dataTable, CommandType.Text, sqlQuery, null);
        }

        /// <summary>
        /// 执行Fill方法
        /// </summary>
        /// <param name="dataTable">数据表</param>
        /// <param name="sqlQuery">查询语句</param>
        /// <param name="dbParameters">参数</param>
        /// <returns>返回数据集</returns>
        public DataTable Fill(DataTable dataTable, string sqlQuery, params DbParameter[] dbParameters)
        {
            return Fill(dataTable, CommandType.Text, sqlQuery, dbParameters);
        }


        /// <summary>
        /// 执行Fill方法
        /// </summary>
        /// <param name="dataTable">数据表</param>
        /// <param name="myCommandType">查询命令类型</param>
        /// <param name="sqlQuery">查询语句</param>
        /// <param name="dbParameters">参数</param>
        /// <returns>返回数据集</returns>
        public DataTable Fill(DataTable dataTable, CommandType myCommandType, string sqlQuery, params DbParameter[] dbParameters)
        {
            // Reuses the shared adapter's SelectCommand that Open created, changing only its text
            // and type. DataAdapter.Fill opens a closed connection for the call and returns it to
            // the closed state afterwards.
            dataAdapter.SelectCommand.CommandText = sqlQuery;
            dataAdapter.SelectCommand.CommandType = myCommandType;

            if (InTransaction)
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

            // Rows are added to the caller's dataTable, which is also returned.
            dataAdapter.Fill(dataTable);
            // Releases the caller's parameters from the adapter's command so they can be bound
            // elsewhere.
            dataAdapter.SelectCommand.Parameters.Clear();
            WriteLog(sqlQuery);
            return dataTable;
        }

        #endregion

        #region Fill 返回数据集

        /// <summary>
        /// 执行Fill方法
        /// </summary>
        /// <param name="dataSet">数据集</param>
        /// <param name="sqlQuery">查询语句</param>
        /// <param name="tableName">表名</param>
        /// <returns>返回数据集</returns>
        public DataSet Fill(DataSet dataSet, string sqlQuery, string tableName)
        {
            return Fill(dataSet, CommandType.Text, sqlQuery, tableName, null);
        }

        /// <summary>
        /// 执行Fill方法
        /// </summary>
        /// <param name="dataSet">数据集</param>
        /// <param name="sqlQuery">查询语句</param>
        /// <param name="tableName">表名</param>
        /// <param name="dbParameters">参数</param>
        /// <returns>返回数据集</returns>
        public DataSet Fill(DataSet dataSet, string sqlQuery, string tableName, params DbParameter[] dbParameters)
        {
            return Fill(dataSet, CommandType.Text, sqlQuery, tableName, dbParameters);
        }


        /// <summary>
        /// 执行Fill方法
        /// </summary>
        /// <param name="dataSet">数据集</param>
        /// <param name="myCommandType">查询命令类型</param>
        /// <param name="sqlQuery">查询语句</param>
        /// <param name="tableName">表名</param>
        /// <param name="dbParameters">参数</param>
        /// <returns>返回数据集</returns>
        public DataSet Fill(DataSet dataSet, CommandType myCommandType, string sqlQuery, string tableName, params DbParameter[] dbParameters)
        {
            // Creates a new adapter bound to dbConnection, which replaces the shared one for later
            // Fill(DataTable, ...) calls and BeginTransaction.
            dataAdapter = new OleDbDataAdapter(sqlQuery, dbConnection);
            dataAdapter.SelectCommand.CommandType = myCommandType;
            if (InTransaction)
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
            // Fills the table named tableName inside dataSet, creating it when absent.
            dataAdapter.Fill(dataSet, tableName);
            dataAdapter.SelectCommand.Parameters.Clear();
            WriteLog(sqlQuery);
            return dataSet;
        }
        #endregion

        #region ExecuteProcedure 执行存储过程

        /// <summary>
        /// 使用存储过程名
        /// </summary>
        /// <param name="procedureName">存储过程名</param>
        /// <returns>返回影响的行数</returns>
        public int ExecuteProcedure(string procedureName)
        {
            // Runs as CommandType.StoredProcedure, so procedureName is the command text. Without
            // parameters an empty params array is passed.
            return ExecuteNonQuery(CommandType.StoredProcedure, procedureName);
        }

        /// <summary>
        /// 使用存储过程名及参数
        /// </summary>
        /// <param name="procedureName">存储过程名</param>
        /// <param name="dbParameters">参数</param>
        /// <returns>返回影响行数</returns>
        public int ExecuteProcedure(string procedureName, params DbParameter[] dbParameters)
        {
            return ExecuteNonQuery(CommandType.StoredProcedure, procedureName, dbParameters);
        }


        /// <summary>
        /// 使用存储过程名及参数数组
        /// </summary>
        /// <param name="procedureName">存储过程名</param>
        /// <param name="tableName">表名</param>
        /// <param name="dbParameters">参数</param>
        /// <returns>返回执行结果的表</returns>
        public DataTable ExecuteProcedureForDataTable(string procedureName, string tableName, params DbParameter[] dbParameters)
        {
            // The returned table is named tableName. It is filled through Fill(DataTable, ...), so
            // Open must have run.
            DataTable dataTable = new DataTable(tableName);
            this.Fill(dataTable, CommandType.StoredProcedure, procedureName, dbParameters);
            return dataTable;
        }
        #endregion

        #region 事务处理

        /// <summary>
        /// 开始数据库事务
        /// </summary>
        public IDbTransaction BeginTransaction()
        {
            // A second call while a transaction is running returns the existing one instead of
            // starting another. The connection must already be open, and Open must have created
            // the adapter's SelectCommand.
            if (!InTransaction)
            {
                InTransaction = true;
                transaction = dbConnection.BeginTransaction();
                command.Transaction = transaction;
                dataAdapter.SelectCommand.Transaction = transaction;
            }
            return transaction;
        }

        /// <summary>
        /// 事务提交
        /// </summary>
        public void CommitTransaction()
        {
            // The flag is cleared before Commit, so later commands run without the transaction
            // even if the commit throws. Nothing happens when no transaction is running.
            if (InTransaction)
            {
                InTransaction = false;
                transaction.Commit();
            }
        }

        /// <summary>
        /// 事务回滚
        /// </summary>
        public void RollbackTransaction()
        {
            // Does nothing when no transaction is running. As in CommitTransaction, the flag is
            // cleared before the rollback.
            if (InTransaction)
            {
                InTransaction = false;
                transaction.Rollback();
            }
        }
        #endregion

        public void WriteLog(string sqlQuery)
        {
        }

        public void WriteLog(string fileName, string sqlQuery)
        {
        }
        /// <summary>
        /// 关闭DbConnection并释放所有资源
        /// </summary>
        public void Close()
        {
            // Closes and disposes the connection. The field still refers to the disposed object
            // afterwards.
            if (dbConnection != null)
            {
                dbConnection.Close();
                dbConnection.Dispose();
            }
        }
    }

}
