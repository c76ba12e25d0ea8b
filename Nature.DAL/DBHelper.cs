/*
 * Static ADO.NET helpers that run SQL against the "Nature" connection string from the application
 * configuration. The static field is read when the type is initialized. The query methods each
 * open their own SqlConnection, attach the caller's parameters and run the command. They send
 * caught failures through ErrMsg, which logs and writes to the console, and return null, -1 or
 * false instead. GetScalar and GetScalarOfDouble also keep the last caught SqlException in the
 * shared static field error.
 */
using System;

using System.Data;
using System.Data.SqlClient;
using System.Configuration;

using Nature.Common;

namespace Nature.DAL {
	public class DBHelper {
		static string connstring = ConfigurationManager.ConnectionStrings["Nature"].ConnectionString;
		/// <summary>
		/// Shared by all callers; it is set only on failure and never cleared, so after a later
		/// success it still holds an older exception.
		/// </summary>
		public static SqlException error;

		public DBHelper() {
			// connstring is static and is set when the type is initialized, so the static
			// methods can use it before any DBHelper has been constructed.
			connstring = ConfigurationManager.ConnectionStrings["Nature"].ConnectionString;
		}

		public static object GetNull(object value) {
			if (value == null) {
				return DBNull.Value;
			} else {
				return value;
			}
		}

		/// <summary>
		/// Maps 0 to DBNull.Value so that a zero value is stored as SQL NULL; for example,
		/// GetNull(0) gives DBNull.Value and GetNull(5) gives 5.
		/// </summary>
		public static object GetNull(int value) {
			if (value == 0) {
				return DBNull.Value;
			} else {
				return value;
			}
		}

		private static void ErrMsg(string sSql, Exception ex) {
			Logger.Log(Logger.LEVEL.ERROR, ex.Source, ex.Message);
			Console.WriteLine("数据库操作错误！\\n语句：" + sSql + "\\n错误信息：" + ex.Message);
		}

		public static SqlDataReader GetReader(string sql, params SqlParameter[] parameters) {
			try {
				SqlConnection conn = new SqlConnection(connstring);
				conn.Open();
				SqlCommand cmd = new SqlCommand(sql, conn);
				if (parameters != null) {
					for (int i = 0; i < parameters.Length; i++) {
						// Null entries in the params array are skipped here and in GetDataSet,
						// while the other query methods add every entry as given.
						if (parameters[i] != null) {
							cmd.Parameters.Add(parameters[i]);
						}
					}
				}
				// With CloseConnection, closing the returned reader also closes the connection,
				// and nothing else here closes it, so the caller must dispose the reader.
				return cmd.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
			} catch (SqlException ex) {
				ErrMsg(sql, ex);
				return null;
			}
		}

		/// <summary>
		/// 根据SQL语句返回一个DataSet。
		/// </summary>
		/// <param name="sql">要执行的SQL语句</param>
		/// <param name="parameters">SQL参数</param>
		/// <returns></returns>
		public static DataSet GetDataSet(string sql, params SqlParameter[] parameters) {
			try {
				SqlConnection conn = new SqlConnection(connstring);
				conn.Open();

				SqlCommand cmd = new SqlCommand(sql, conn);
				if (parameters != null) {
					for (int i = 0; i < parameters.Length; i++) {
						if (parameters[i] != null) {
							cmd.Parameters.Add(parameters[i]);
						}
					}
				}
				SqlDataAdapter sda = new SqlDataAdapter(cmd);
				DataSet ds = new DataSet();
				sda.Fill(ds);

				cmd.Parameters.Clear();
				cmd.Dispose();
				conn.Close();
				conn.Dispose();

				return ds;
			} catch (Exception ex) {
				ErrMsg(sql, ex);
				return null;
			}
		}

		public static int GetScalar(string sql, params SqlParameter[] parameters) {
			using (SqlConnection conn = new SqlConnection(connstring)) {
				try {
					conn.Open();
					SqlCommand cmd = new SqlCommand(sql, conn);
					if (parameters != null) {
						foreach (SqlParameter p in parameters) {
							cmd.Parameters.Add(p);
						}
					}
					// A null result converts to 0, but a DBNull or non-numeric value throws here
					// and is not caught by the SqlException handler; a real result of -1 cannot be
					// told apart from the failure value.
					int scalar = Convert.ToInt32(cmd.ExecuteScalar());
					cmd.Parameters.Clear();
					cmd.Dispose();
					conn.Close();
					conn.Dispose();
					return scalar;
				} catch (SqlException ex) {
					error = ex;
					ErrMsg(sql, ex);
					return -1;
				}
			}
		}

		public static double GetScalarOfDouble(string sql, params SqlParameter[] parameters) {
			using (SqlConnection conn = new SqlConnection(connstring)) {
				try {
					conn.Open();
					SqlCommand cmd = new SqlCommand(sql, conn);
					if (parameters != null) {
						foreach (SqlParameter p in parameters) {
							cmd.Parameters.Add(p);
						}
					}
					// A NULL or empty result returns 0. A non-numeric text value throws here, and
					// only SqlException is caught.
					object scalar = cmd.ExecuteScalar();
					double result = (scalar == null || scalar == DBNull.Value) ? 0 : double.Parse(scalar.ToString());
					cmd.Parameters.Clear();
					cmd.Dispose();
					conn.Close();
					conn.Dispose();
					return result;
				} catch (SqlException ex) {
					error = ex;
					ErrMsg(sql, ex);
					return -1;
				}
			}
		}

		public static bool GetExeNonQuery(string sql, params SqlParameter[] parameters) {
			return GetExeNonQuery(sql, false, parameters);
		}

		public static bool GetExeNonQuery(string sql, bool bProc, params SqlParameter[] parameters) {
			using (SqlConnection conn = new SqlConnection(connstring)) {
				try {
					conn.Open();
					SqlCommand cmd = new SqlCommand(sql, conn);
					// When bProc is true, sql is sent as a stored procedure name instead of
					// command text.
					if (bProc) cmd.CommandType = CommandType.StoredProcedure;
					if (parameters != null) {
						foreach (SqlParameter p in parameters) {
							cmd.Parameters.Add(p);
						}
					}
					int affectedRows = cmd.ExecuteNonQuery();
					cmd.Parameters.Clear();
					cmd.Dispose();
					conn.Close();
					conn.Dispose();
					// An UPDATE that matches no rows returns false, the same value as a caught
					// error.
					return affectedRows > 0 ? true : false;
				} catch (SqlException ex) {
					ErrMsg(sql, ex);
					return false;
				}
			}
		}

		/// <summary>
		/// Returns true only when the DataSet has a first table with at least one row; a null
		/// DataSet or one with no tables also gives false.
		/// </summary>
		private bool CheckEOF(DataSet ds) {
			if (ds == null) {
				return false;
			} else if (ds.Tables.Count <= 0) {
				return false;
			} else if (ds.Tables[0].Rows.Count <= 0) {
				return false;
			} else {
				return true;
			}
		}
	}
}
