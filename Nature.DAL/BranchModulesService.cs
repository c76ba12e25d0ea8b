/*
 * Reads and writes the per-branch module switches in Branch_Modules, one integer column per
 * module. GetBranchModules loads one group's row, GetALLBranch joins every GroupInfo entry of type
 * Branch with its optional module row, and ModifyBranchModules sets a single named column,
 * inserting the row when it is missing. Each call gets its own helper from DBUtil.GetInstance and
 * no state is kept between calls.
 */
namespace Nature.DAL
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Text;
    using Nature.Model;
    using Nature.DAL.Util;

    #endregion Using Directives

    public class BranchModulesService
    {
        /// <summary>
        /// Returns null when no row matches the group and otherwise builds the object from the
        /// first row only. Null module columns take the 0 fallback given to DBUtil.DB2Value, while
        /// BranchGroupID is converted with no fallback. Questionnaire, Organization, ExpirationDate
        /// and BranchCode are not read here.
        /// </summary>
        public static Branch_Modules GetBranchModules(int BranchGroupID)
        {
            string cmdtext = "select BranchGroupID,APP,Study,Paper,Exam,Problem,Score from Branch_Modules where BranchGroupID=@BranchGroupID";
            IDBHelper db = DBUtil.GetInstance();
            using (IDataReader rs = db.ExecuteReader(cmdtext, db.MakeInParam("BranchGroupID", BranchGroupID)))
            {
                if (rs.Read())
                {
                    Branch_Modules modules = new Branch_Modules();
                    modules.BranchGroupID = Convert.ToInt32(rs["BranchGroupID"]);
                    modules.App = Convert.ToInt32(DBUtil.DB2Value(rs["APP"], 0));
                    modules.Study = Convert.ToInt32(DBUtil.DB2Value(rs["Study"], 0));
                    modules.Paper = Convert.ToInt32(DBUtil.DB2Value(rs["Paper"], 0));
                    modules.Exam = Convert.ToInt32(DBUtil.DB2Value(rs["Exam"], 0));
                    modules.Problem = Convert.ToInt32(DBUtil.DB2Value(rs["Problem"], 0));
                    modules.Score = Convert.ToInt32(DBUtil.DB2Value(rs["Score"], 0));
                    rs.Dispose();
                    return modules;
                }
                else
                {
                    rs.Close();
                    rs.Dispose();
                    return null;
                }
            }



        }
        /// <summary>
        /// 获取所有分公司的模块值
        /// </summary>
        /// <returns></returns>
        public static List<Branch_Modules> GetALLBranch()
        {
            // The left join keeps branches that have no Branch_Modules row; their module columns
            // come back null and take the 0 fallback.
            string cmdfromanother = "select gi.[NAME],GroupID, BranchGroupID,APP,Study,Paper,Exam,Problem,Score,Questionnaire,[ExpirationDate],BranchCode from GroupInfo  gi";
            cmdfromanother += " left join Branch_Modules bm on bm.BranchGroupID= gi.GroupID where [TYPE]='Branch' ";
            IDBHelper db = DBUtil.GetInstance();
            List<Branch_Modules> listbranchmodules = new List<Branch_Modules>();
            DataTable dt = new DataTable();
            db.Fill(dt, cmdfromanother);
            foreach (DataRow rs in dt.Rows)
            {
                Branch_Modules obj = new Branch_Modules();
                // The ID is read from GroupID on the GroupInfo side, because BranchGroupID from
                // the joined table is null for a branch with no module row.
                obj.BranchGroupID = Convert.ToInt32(DBUtil.DB2Value(rs["GroupID"], 0));
                obj.Organization = DBUtil.DB2Value(rs["NAME"], "").ToString();
                obj.App = Convert.ToInt32(DBUtil.DB2Value(rs["APP"], 0));
                obj.App = Convert.ToInt32(DBUtil.DB2Value(rs["APP"], 0));
                obj.Study = Convert.ToInt32(DBUtil.DB2Value(rs["Study"], 0));
                obj.Paper = Convert.ToInt32(DBUtil.DB2Value(rs["Paper"], 0));
                obj.Exam = Convert.ToInt32(DBUtil.DB2Value(rs["Exam"], 0));
                obj.Problem = Convert.ToInt32(DBUtil.DB2Value(rs["Problem"], 0));
                obj.Score = Convert.ToInt32(DBUtil.DB2Value(rs["Score"], 0));
                obj.Questionnaire = Convert.ToInt32(DBUtil.DB2Value(rs["Questionnaire"], 0));
                obj.ExpirationDate = DBUtil.DBDateTime2Null(rs["ExpirationDate"]);
                obj.BranchCode = DBUtil.DB2Value(rs["BranchCode"], "").ToString();

                listbranchmodules.Add(obj);
            }

            return listbranchmodules;

        }

        /// <summary>
        /// With BranchGroupID 5, field "Exam" and enabled 1, the batch runs update Branch_Modules
        /// set Exam=1 when the row exists, and otherwise inserts (5, 1) into (BranchGroupID, Exam).
        /// </summary>
        public static bool ModifyBranchModules(int BranchGroupID, string field, int enabled)
        {
            StringBuilder sqlbuilder = new StringBuilder();
            // A column name cannot be a SQL parameter, so it is spliced into the text; these steps
            // strip quotes, equals signs and then every non-word character, turning "Study; --"
            // into "Study".
            field = field.Replace("'", "");
            field = field.Replace("=", "");
            field = System.Text.RegularExpressions.Regex.Replace(field, @"[^\w]", "");
            sqlbuilder.AppendLine("if exists (select BranchGroupID from Branch_Modules where BranchGroupID=@BranchGroupID)");
            sqlbuilder.AppendLine("    update Branch_Modules set " + field + "=" + enabled + " where BranchGroupID=@BranchGroupID");
            sqlbuilder.AppendLine("else");
            sqlbuilder.AppendLine("insert into Branch_Modules (BranchGroupID," + field + ") values(@BranchGroupID," + enabled + ")");
            IDBHelper db = DBUtil.GetInstance();
            int count = db.ExecuteNonQuery(sqlbuilder.ToString(), db.MakeInParam("BranchGroupID", BranchGroupID));
            // A positive count from ExecuteNonQuery counts as success.
            if (count > 0)
                return true;
            return false;

        }
    }
}
