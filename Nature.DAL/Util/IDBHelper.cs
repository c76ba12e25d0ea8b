/*
 * Declares the provider-neutral database contract, which ODBCHelper implements member by member.
 * Callers build parameters with MakeInParam or MakeParameters, then pass them to the
 * ExecuteReader, ExecuteNonQuery, ExecuteScalar, Fill and ExecuteProcedure overloads. Several
 * calls can share one transaction between BeginTransaction and CommitTransaction or
 * RollbackTransaction.
 */
using System;
using System.Data;
using System.Data.Common;

namespace Nature.DAL.Util
{
    /// <summary>
    /// 数据库操作接口,由DBUtil.GetInstance/CreateInstance按providerName创建的帮助类实现
    /// </summary>
    public interface IDBHelper
    {
        /// <summary>
        /// 是否在事务中
        /// </summary>
        bool InTransaction { get; set; }

        /// <summary>
        /// 打开数据库连接
        /// </summary>
        IDbConnection Open();

        /// <summary>
        /// 关闭数据库连接
        /// </summary>
        void Close();

        /// <summary>
        /// 取得数据库连接
        /// </summary>
        IDbConnection GetDbConnection();

        /// <summary>
        /// 创建输入参数,参数名为"@"+字段名
        /// </summary>
        DbParameter MakeInParam(string targetFiled, object targetValue);

        /// <summary>
        /// 创建只含一个输入参数的参数数组
        /// </summary>
        DbParameter[] MakeParameters(string targetFiled, object targetValue);

        /// <summary>
        /// In ODBCHelper the reader comes back open, and outside a transaction closing it also
        /// closes the connection, so callers have to dispose it.
        /// </summary>
        IDataReader ExecuteReader(string sqlQuery);
        IDataReader ExecuteReader(string sqlQuery, params DbParameter[] dbParameters);

        int ExecuteNonQuery(string sqlQuery);
        int ExecuteNonQuery(string sqlQuery, params DbParameter[] dbParameters);

        object ExecuteScalar(string sqlQuery);
        object ExecuteScalar(string sqlQuery, params DbParameter[] dbParameters);

        DataTable Fill(DataTable dataTable, string sqlQuery);
        DataTable Fill(DataTable dataTable, string sqlQuery, params DbParameter[] dbParameters);
        DataTable Fill(DataTable dataTable, CommandType myCommandType, string sqlQuery, params DbParameter[] dbParameters);
        DataSet Fill(DataSet dataSet, string sqlQuery, string tableName);

        /// <summary>
        /// 执行存储过程,返回影响的行数
        /// </summary>
        int ExecuteProcedure(string procedureName, params DbParameter[] dbParameters);

        /// <summary>
        /// In ODBCHelper, while a transaction runs, each command is enlisted in it and the
        /// connection stays open between calls.
        /// </summary>
        IDbTransaction BeginTransaction();
        void CommitTransaction();
        void RollbackTransaction();
    }
}
