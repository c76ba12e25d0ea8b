/*
 * Reads and writes rows of the Semester table for the data layer, mapping each row onto a Semester
 * model. Each method gets a helper from DBUtil.GetInstance and runs one parameterized SQL
 * statement through it, so no state is kept between calls. Listing methods sort by SemesterID
 * descending, and single-row lookups return null when nothing matches. AddSemester returns the new
 * identity value, while update and delete report whether any row was affected. Nullable columns
 * are handled differently by method: the list mapper passes fallbacks for the English name and
 * review dates, while the lookups convert review dates directly.
 */
namespace Nature.DAL
{
    using Nature.DAL.Util;
    using Nature.Model;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;

    public class SemesterService
    {
        /// <summary>
        /// Loads every semester, highest SemesterID first, and maps each DataTable row into a new
        /// Semester; an empty table yields an empty list, never null.
        /// </summary>
        public static List<Semester> getSemesterList()
        {
            string strSql = "select SemesterID,Name,SemesterEnglishName,StartDate,EndDate,startReviewDate,endReviewDate,DueDate from Semester order by SemesterID desc";
            IDBHelper instance = DBUtil.GetInstance();
            List<Semester> list = new List<Semester>();
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, strSql);
            foreach (DataRow row in dataTable.Rows)
            {
                Semester semester = new Semester();
                semester.SemesterID = Convert.ToInt32(row["SemesterID"]);
                semester.Name = row["Name"].ToString();
                // The English name column may be null, so DB2Value is handed an empty string as
                // its fallback before ToString is called.
                semester.SemesterEnglishName = DBUtil.DB2Value(row["SemesterEnglishName"], "").ToString();
                semester.StartDate = Convert.ToDateTime(row["StartDate"].ToString());
                semester.EndDate = Convert.ToDateTime(row["EndDate"].ToString());
                // Both review dates pass the current time as the DB2Value fallback, so the value
                // that fills a null column depends on the moment of the call.
                semester.StartReviewDate = Convert.ToDateTime(DBUtil.DB2Value(row["startReviewDate"], DateTime.Now));
                semester.EndReviewDate = Convert.ToDateTime(DBUtil.DB2Value(row["endReviewDate"], DateTime.Now));
                // DueDate is nullable in the model, so it goes through DBDateTime2Null rather than
                // Convert.ToDateTime.
                semester.DueDate = DBUtil.DBDateTime2Null(row["DueDate"]);
                list.Add(semester);
            }
            return list;
        }

        /// <summary>
        /// Returns the same rows and order as getSemesterList as a raw DataTable, with DueDate
        /// placed before the review dates, for callers that work with columns directly.
        /// </summary>
        public static DataTable getSemesterTable()
        {
            string strSql = "select SemesterID,Name,SemesterEnglishName,StartDate,EndDate,DueDate,StartReviewDate,EndReviewDate from Semester order by SemesterID desc";
            IDBHelper instance = DBUtil.GetInstance();
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, strSql);
            return dataTable;
        }

        /// <summary>
        /// Reads at most the first row for the given id; the using block disposes the reader on
        /// both return paths, and null is returned when no semester has that id.
        /// </summary>
        public static Semester GetSemesterByID(int SemesterID)
        {
            string strSql = "select SemesterID,Name,SemesterEnglishName,StartDate,EndDate,DueDate,StartReviewDate,EndReviewDate from Semester where SemesterID=@SemesterID";
            IDBHelper instance = DBUtil.GetInstance();
            using (IDataReader reader = instance.ExecuteReader(strSql, instance.MakeParameters("SemesterID", SemesterID)))
            {
                if (reader.Read())
                {
                    Semester semester = new Semester();
                    semester.SemesterID = Convert.ToInt32(reader["SemesterID"]);
                    semester.Name = reader["NAME"].ToString();
                    semester.SemesterEnglishName = DBUtil.DB2Value(reader["SemesterEnglishName"], "").ToString();
                    semester.StartDate = Convert.ToDateTime(reader["StartDate"]);
                    semester.EndDate = Convert.ToDateTime(reader["EndDate"]);
                    semester.DueDate = DBUtil.DBDateTime2Null(reader["DueDate"]);
                    // Unlike getSemesterList, the review dates are converted without a fallback,
                    // so a null review date in the row makes Convert.ToDateTime throw here.
                    semester.StartReviewDate = Convert.ToDateTime(reader["StartReviewDate"]);
                    semester.EndReviewDate = Convert.ToDateTime(reader["EndReviewDate"]);
                    return semester;
                }
                return null;
            }
        }

        /// <summary>
        /// Same mapping as GetSemesterByID but matched on Name; if several semesters share a name,
        /// only the first row the server returns is used.
        /// </summary>
        public static Semester GetSemesterByName(string SemesterName)
        {
            string strSql = "select SemesterID,Name,SemesterEnglishName,StartDate,EndDate,DueDate,StartReviewDate,EndReviewDate from Semester where Name=@Name";
            IDBHelper instance = DBUtil.GetInstance();
            using (IDataReader reader = instance.ExecuteReader(strSql, instance.MakeParameters("Name", SemesterName)))
            {
                if (reader.Read())
                {
                    Semester semester = new Semester();
                    semester.SemesterID = Convert.ToInt32(reader["SemesterID"]);
                    semester.Name = reader["NAME"].ToString();
                    semester.SemesterEnglishName = DBUtil.DB2Value(reader["SemesterEnglishName"], "").ToString();
                    semester.StartDate = Convert.ToDateTime(reader["StartDate"]);
                    semester.EndDate = Convert.ToDateTime(reader["EndDate"]);
                    semester.DueDate = DBUtil.DBDateTime2Null(reader["DueDate"]);
                    semester.StartReviewDate = Convert.ToDateTime(reader["StartReviewDate"]);
                    semester.EndReviewDate = Convert.ToDateTime(reader["EndReviewDate"]);
                    return semester;
                }
                return null;
            }
        }

        /// <summary>
        /// Inserts the semester and returns the identity value the server generated for it, for
        /// example 12 when the new row receives SemesterID 12; the SemesterID already on the passed
        /// object is not sent.
        /// </summary>
        public static int AddSemester(Semester semester)
        {
            string cmdText = "insert into Semester (Name,SemesterEnglishName,StartDate,EndDate,DueDate,startReviewDate,endReviewDate) values (@Name,@SemesterEnglishName,@StartDate,@EndDate,@DueDate,@startReviewDate,@endReviewDate)";
            IDBHelper instance = DBUtil.GetInstance();
            DbParameter[] dbParameters = new DbParameter[] { instance.MakeInParam("NAME", semester.Name), instance.MakeInParam("SemesterEnglishName", semester.SemesterEnglishName), instance.MakeInParam("StartDate", semester.StartDate), instance.MakeInParam("EndDate", semester.EndDate), instance.MakeInParam("startReviewDate", semester.StartReviewDate), instance.MakeInParam("endReviewDate", semester.EndReviewDate), instance.MakeInParam("DueDate", DBUtil.GetNull(semester.DueDate)) };
            // Appending SELECT @@IDENTITY to the same batch makes ExecuteScalar return the
            // generated key instead of an affected-row count.
            cmdText = cmdText + " SELECT @@IDENTITY";
            return Convert.ToInt32(instance.ExecuteScalar(cmdText, dbParameters));
        }

        /// <summary>
        /// Overwrites every editable column of the row matching semester.SemesterID; returns false
        /// when no row has that id, so callers can tell a missing semester from a successful save.
        /// </summary>
        public static bool UpdateSemester(Semester semester)
        {
            string cmdText = "update Semester set NAME=@NAME,SemesterEnglishName=@SemesterEnglishName,StartDate=@StartDate,EndDate=@EndDate,startReviewDate=@startReviewDate,endReviewDate=@endReviewDate,DueDate=@DueDate where SemesterID=@SemesterID";
            IDBHelper instance = DBUtil.GetInstance();
            DbParameter[] dbParameters = new DbParameter[] { instance.MakeInParam("SemesterID", semester.SemesterID), instance.MakeInParam("NAME", semester.Name), instance.MakeInParam("SemesterEnglishName", semester.SemesterEnglishName), instance.MakeInParam("StartDate", semester.StartDate), instance.MakeInParam("EndDate", semester.EndDate), instance.MakeInParam("startReviewDate", semester.StartReviewDate), instance.MakeInParam("endReviewDate", semester.EndReviewDate), instance.MakeInParam("DueDate", DBUtil.GetNull(semester.DueDate)) };
            if (instance.ExecuteNonQuery(cmdText, dbParameters) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true only when a row with the id existed and was deleted.
        /// </summary>
        public static bool DeleteSemester(int SemesterID)
        {
            string cmdText = "delete Semester where SemesterID=@SemesterID ";
            IDBHelper instance = DBUtil.GetInstance();
            if (instance.ExecuteNonQuery(cmdText, new DbParameter[] { instance.MakeInParam("SemesterID", SemesterID) }) > 0)
            {
                return true;
            }
            return false;
        }
    }
}
