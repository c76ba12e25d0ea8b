/*
 * Stores how many points each study item is worth, with one StudyPointSettings row per point type
 * and ID. Saving inserts or updates that key in one batch, reading returns the matching row or
 * null, and deleting removes it.
 */
namespace Nature.DAL
{
    using Nature.DAL.Util;
    using Nature.Model;
    using System;
    using System.Data;
    using System.Data.Common;

    public class StudyPointSettingsService
    {
        /// <summary>
        /// Upserts the setting for its type and ID, with Points passed through DB2Value with 0 as
        /// the fallback. True is returned whatever the affected-row count.
        /// </summary>
        public static bool SaveStudyPointSettings(StudyPointSettings StudyPoint)
        {
            string cmdText = " if not exists (select Points from StudyPointSettings where studyPointType=@studyPointType and ID=@ID)";
            cmdText = cmdText + " insert into StudyPointSettings( [studyPointType], [ID], [Points]) ";
            cmdText = cmdText + " values (@studyPointType,@ID,@Points) ";
            cmdText = cmdText + " else update StudyPointSettings set Points=@Points where studyPointType=@studyPointType and  ID=@ID";
            IDBHelper instance = DBUtil.GetInstance();
            DbParameter[] dbParameters = new DbParameter[] { instance.MakeInParam("studyPointType", StudyPoint.StudyPointType), instance.MakeInParam("ID", StudyPoint.ID), instance.MakeInParam("Points", DBUtil.DB2Value(StudyPoint.Points, 0)) };
            instance.ExecuteNonQuery(cmdText, dbParameters);
            return true;
        }

        /// <summary>
        /// Reads the first row for the type and ID, or returns null; ID and Points are converted
        /// through ToString before parsing to int.
        /// </summary>
        public static StudyPointSettings GetStudyPointSettings(string studyType, int id)
        {
            string strSql = "select * from StudyPointSettings where studyPointType=@studyPointType and ID=@ID";
            IDBHelper instance = DBUtil.GetInstance();
            using (IDataReader reader = instance.ExecuteReader(strSql, new DbParameter[] { instance.MakeInParam("studyPointType", studyType), instance.MakeInParam("ID", id) }))
            {
                if (reader.Read())
                {
                    StudyPointSettings studyPoint = new StudyPointSettings();
                    studyPoint.StudyPointType = reader["studyPointType"].ToString();
                    studyPoint.ID = Convert.ToInt32(reader["ID"].ToString());
                    studyPoint.Points = Convert.ToInt32(reader["Points"].ToString());
                    return studyPoint;
                }
                return null;
            }
        }

        public static bool DelStudyPointSettings(string studyType, int id)
        {
            string sql = " delete from StudyPointSettings where studyPointType=@studyPointType and ID=@ID ";
            IDBHelper dbHelper = DBUtil.GetInstance();
            // A null type is sent as an empty string, so the parameter always carries a value. The
            // helper is closed after the delete, and true is returned regardless of how many rows
            // were removed.
            dbHelper.ExecuteNonQuery(sql, new DbParameter[] { dbHelper.MakeInParam("studyPointType", studyType ?? string.Empty), dbHelper.MakeInParam("ID", id) });
            dbHelper.Close();
            return true;
        }
    }
}
