using System;
using System.Data;
using System.Data.Common;
using System.Data.OracleClient;
using System.Text.RegularExpressions;

namespace Nature.DAL.Util
{
    /// <summary>
    /// 针对Oracle数据库的通用操作类,支持各种数据库操作
    /// </summary>
    public class OracleHelper : DbHelperBase
    {
        public OracleHelper(string connectionString) : base(new OracleConnection(connectionString))
        {
        }

        /// <summary>
        /// The SQL text marks parameters T-SQL style ("@name"); Oracle wants ":name". "@@" is
        /// left alone.
        /// </summary>
        protected override string CommandText(string sqlQuery, CommandType myCommandType)
        {
            if (myCommandType == CommandType.Text)
            {
                sqlQuery = Regex.Replace(sqlQuery, @"(?<!@)@(?=\w)", ":");
            }
            return sqlQuery;
        }

        protected override DbDataAdapter CreateAdapter(DbCommand command)
        {
            return new OracleDataAdapter((OracleCommand)command);
        }

        /// <summary>
        /// The parameter takes the column name; the "@name" markers of the SQL text become
        /// ":name" in CreateCommand. OracleClient takes the type from the value.
        /// </summary>
        public override DbParameter MakeInParam(string targetFiled, object targetValue)
        {
            // Oracle has no bit or uniqueidentifier type: bool goes as 1/0, Guid as its 16 bytes.
            if (targetValue == null || (targetValue is byte[] && (targetValue as byte[]).Length == 0))
            {
                targetValue = DBNull.Value;
            }
            else if (targetValue is bool)
            {
                targetValue = (bool)targetValue ? 1 : 0;
            }
            else if (targetValue is Guid)
            {
                targetValue = ((Guid)targetValue).ToByteArray();
            }
            else if (targetValue is Enum)
            {
                targetValue = Convert.ToInt64(targetValue);
            }
            return new OracleParameter(targetFiled, targetValue);
        }
    }
}
