/*
 * Supplies the SQL Server side of DbHelperBase. The constructor hands a SqlConnection to the base
 * class, CreateAdapter wraps commands in a SqlDataAdapter, and MakeInParam turns a column name and
 * a value into a SqlParameter whose type is picked from the value's runtime type.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace Nature.DAL.Util
{
    /// <summary>
    /// 针对SQL Server数据库的通用操作类,支持各种数据库操作
    /// </summary>
    public class SqlHelper : DbHelperBase
    {
        /// <summary>
        /// SqlConnection parses the connection string here, so a malformed one throws at
        /// construction.
        /// </summary>
        public SqlHelper(string connectionString) : base(new SqlConnection(connectionString))
        {
        }

        protected override DbDataAdapter CreateAdapter(DbCommand command)
        {
            // Any DbCommand that is not a SqlCommand makes this cast throw.
            return new SqlDataAdapter((SqlCommand)command);
        }

        /// <summary>
        /// The column name gets an "@" prefix so it matches the names in the SQL text. The SQL
        /// type is chosen from the runtime type of the value.
        /// </summary>
        public override DbParameter MakeInParam(string targetFiled, object targetValue)
        {
            SqlParameter param = null;
            // Null is sent as DBNull with the type NVarChar.
            if (targetValue == null)
            {
                param = new SqlParameter("@" + targetFiled, SqlDbType.NVarChar);
                param.Value = DBNull.Value;
                return param;
            }
            if (targetValue is string)
            {
                // Example: a string of 2001 characters becomes NText, while one of 2000 characters
                // stays NVarChar.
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
                // An empty byte array is stored as NULL rather than as a zero-length image.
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
            // The typed branches meet here; in the byte-array case Value becomes DBNull.
            param.Value = targetValue;
            return param;
        }
    }
}
