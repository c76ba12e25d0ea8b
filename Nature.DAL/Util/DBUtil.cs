/*
 * Converts values between .NET nulls and database nulls, both for command parameters and for
 * values read back, and builds the database helper that other data-access code runs its SQL
 * through. GetInstance resolves a connection string and provider name once. It keeps them in two
 * public static fields that every later call shares, and returns an opened SqlHelper or
 * OracleHelper. CreateInstance takes both values from the caller instead and never reads or writes
 * those fields. The GetNull family maps null, empty or zero inputs to DBNull before a write, while
 * DB2Null, DBDateTime2Null and DB2Value map DBNull back after a read.
 */
using System;
using System.Configuration;

namespace Nature.DAL.Util
{
    /// <summary>
    /// 数据访问相关的工具类
    /// </summary>
    public class DBUtil
    {
        /// <summary>
        /// Shared by every GetInstance call in the process; while it is empty the next GetInstance
        /// loads it from configuration, so assigning it beforehand skips the configuration lookup.
        /// </summary>
        public static string ConnectionString = "";
        /// <summary>
        /// Selects the helper class in GetInstance by comparing it, ignoring case, with the
        /// provider names checked there.
        /// </summary>
        public static string ProviderName = "";

        /// <summary>
        /// 如果数字小于等于0，则转换为DBNull，否则不变
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        [Obsolete]
        public static object Zero2DB(int i)
        {
            // Zero and negatives both become DBNull, e.g. -1 gives DBNull here but stays -1 in
            // GetNull(int).
            if (i <= 0)
            {
                return DBNull.Value;
            }
            return i;
        }

        /// <summary>
        /// 隔离分隔符
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string clearSeparator(string str)
        {
            // A null str throws here; every listed separator is dropped, so "A-B_C.D 1" splits
            // into A, B, C, D and 1 and comes back as "ABCD1", and runs of separators only yield
            // empty pieces that add nothing.
            string[] parts = str.Split(new char[] { ' ', ',', '.', ':', '-', '_' });

            string joined = string.Empty;

            for (int i = 0; i < parts.Length; i++)
            {
                joined += parts[i].ToString();
            }

            return joined;
        }

        /// <summary>
        /// 如果obj对象为null，则转换为DBNull，否则不变
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [Obsolete]
        public static object Null2DB(object obj)
        {
            if (obj == null)
            {
                return DBNull.Value;
            }
            return obj;
        }

        /// <summary>
        /// 如果obj对象为DBNull，则转换为null，否则不变
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static object DB2Null(object obj)
        {
            // Only DBNull is mapped, so a plain null passes through as null.
            if (System.Convert.IsDBNull(obj))
            {
                return null;
            }
            return obj;
        }
        /// <summary>
        /// 如果obj对象为DBNull，则转换为null，否则转换为DateTime
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static DateTime? DBDateTime2Null(object obj)
        {
            if (System.Convert.IsDBNull(obj))
            {
                return null;
            }
            // A plain null is not DBNull and reaches Convert.ToDateTime, which returns
            // DateTime.MinValue for null; strings are parsed with the current culture and throw
            // FormatException when unreadable, and other non-date types throw
            // InvalidCastException.
            return Convert.ToDateTime(obj);
        }
        /// <summary>
        /// 将DB的null value替换为指定的值
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="replaceValue"></param>
        /// <returns></returns>
        public static object DB2Value(object obj, object replaceValue)
        {
            // Unlike DB2Null, both a .NET null and DBNull count as missing, e.g.
            // DB2Value(DBNull.Value, 0) and DB2Value(null, 0) both give 0.
            if (obj == null)
            {
                return replaceValue;
            }
            if (System.Convert.IsDBNull(obj))
            {
                return replaceValue;
            }
            return obj;
        }

        /// <summary>
        /// 如果指定对象为null,则转换为DBNull,否则不变
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static object GetNull(object value)
        {
            if (value == null)
            {
                return DBNull.Value;
            }
            return value;
        }
        /// <summary>
        /// 如果指定字符串为null or empty,则转换为DBNull,否则不变
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static object GetNull(string value)
        {
            // The compiler picks this overload for any argument typed as string, so an empty
            // string is written as NULL rather than as an empty value.
            if (String.IsNullOrEmpty(value))
            {
                return DBNull.Value;
            }
            return value;
        }
        /// <summary>
        /// 如果指定的int为0,则转换为DBNull,否则不变
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static object GetNull(int value)
        {
            // Only exactly 0 maps to DBNull; negatives are kept, unlike Zero2DB.
            if (value == 0)
            {
                return DBNull.Value;
            }
            return value;
        }
        /// <summary>
        /// 如果指定的DateTime为null,则转换为DBNull,否则不变
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static object GetNull(DateTime? value)
        {
            if (!value.HasValue)
            {
                return DBNull.Value;
            }
            return value.Value;
        }
        /// <summary>
        /// Gives the same result as GetNull(DateTime?): DBNull when empty, otherwise the unwrapped
        /// DateTime.
        /// </summary>
        public static object GetNullDateTime(DateTime? value)
        {
            if (!value.HasValue)
            {
                return DBNull.Value;
            }
            return value.Value;
        }

        /// <summary>
        /// Same mapping as GetNull(int): only 0 becomes DBNull.
        /// </summary>
        [Obsolete]
        public static object GetNullZero(int value)
        {
            if (value == 0)
            {
                return DBNull.Value;
            }
            return value;
        }

        /// <summary>
        /// Same mapping as GetNull(string): null and "" both become DBNull.
        /// </summary>
        [Obsolete]
        public static object GetNullEmpty(string value)
        {
            if (String.IsNullOrEmpty(value))
            {
                return DBNull.Value;
            }
            return value;
        }

        /// <summary>
        /// The Guid constructor needs exactly 16 bytes; any other length throws ArgumentException
        /// and null throws ArgumentNullException.
        /// </summary>
        public static Guid ToGuid(byte[] arr)
        {
            return new Guid(arr);
        }

        public static IDBHelper GetInstance()
        {
            IDBHelper helper = null;

            // Configuration is read only while ConnectionString is still empty, so the first call
            // fixes both static fields for the rest of the process and later configuration changes
            // are not picked up.
            if (ConnectionString == "")
            {
                // The connection-string entry named "Nature" supplies both the connection string
                // and its provider name.
                ConnectionStringSettings connectionStringSettings = ConfigurationManager.ConnectionStrings["Nature"];
                if (connectionStringSettings != null)
                {
                    ConnectionString = connectionStringSettings.ConnectionString;
                    ProviderName = connectionStringSettings.ProviderName;
                }
                else
                {
                    // Without that entry, a built-in SQL Server connection string for a local
                    // server is used with the SqlClient provider.
                    ConnectionString = "server=.;uid=sa;pwd=YOUR_PASSWORD;database=n5";
                    ProviderName = "System.Data.SqlClient";
                }
            }
            // Names match ignoring case, so "system.data.sqlclient" also selects SqlHelper; this
            // method has no ODBC branch, unlike CreateInstance.
            if (ProviderName.Equals("System.Data.OracleClient", StringComparison.CurrentCultureIgnoreCase))
            {
                helper = new OracleHelper(ConnectionString);
            }
            else if (ProviderName.Equals("System.Data.SqlClient", StringComparison.CurrentCultureIgnoreCase))
            {
                helper = new SqlHelper(ConnectionString);
            }

            // The helper is opened before it is returned, so callers run commands on it directly
            // without opening it themselves.
            helper.Open();
            return helper;
        }




        public static IDBHelper CreateInstance(string providerName, string connectionString)
        {
            IDBHelper helper = null;

            // A null or empty provider name falls back to SQL Server; the connection string is
            // passed to the helper as given.
            if (String.IsNullOrEmpty(providerName))
            {
                providerName = "System.Data.SqlClient";
            }
            if (providerName.Equals("System.Data.OracleClient", StringComparison.CurrentCultureIgnoreCase))
            {
                helper = new OracleHelper(connectionString);
            }
            else if (providerName.Equals("System.Data.SqlClient", StringComparison.CurrentCultureIgnoreCase))
            {
                helper = new SqlHelper(connectionString);
            }
            else if (providerName.Equals("System.Data.Odbc", StringComparison.CurrentCultureIgnoreCase))
            {
                helper = new ODBCHelper(connectionString);
            }
            else
            {
                // Any provider name other than the three above ends here, before a helper is
                // created or opened.
                throw new Exception("不支持的providerName！");
            }

            helper.Open();
            return helper;
        }


    }
}
