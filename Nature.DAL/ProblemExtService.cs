/*
 * Reads and writes the extension record kept for each problem in ProblemExt, which holds its SN,
 * revision number and last modification details. getProblemExt loads one full record or null, and
 * getProblemExtList loads a reduced set of columns for all problems into a dictionary keyed by
 * problem id. getProblemExtProIDs returns only the ids. AddProblemExt inserts or updates: it
 * raises the revision on an existing row and gives a new row a server-generated SN.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using Nature.Model;
using Nature.DAL.Util;

namespace Nature.DAL
{
    /// <summary>
    /// 题目的扩展信息
    /// </summary>
    public class ProblemExtService
    {
        /// <summary>
        /// 获取item详细信息
        /// </summary>
        /// <param name="problemID">题目id</param>
        /// <returns>返回item 没有返回null</returns>
        public static ProblemExt getProblemExt(int problemID)
        {
            // Only the first row for the problem is read and null is returned when none exists. A
            // NULL in any of the int or date columns makes Convert throw.
            string sql = " select problemID,SN,Hash,Keywords,DIRECTIVE,Revision,Modifyuserid,Modifydate,Modifyreason from ProblemExt where problemID=@problemID";

            IDBHelper impl = DBUtil.GetInstance();
            using (IDataReader Reader = impl.ExecuteReader(sql, impl.MakeInParam("problemID", problemID)))
            {
                if (Reader.Read())
                {
                    ProblemExt ppm = new ProblemExt();
                    ppm.ProblemID = Convert.ToInt32(Reader["problemID"]);
                    ppm.SN = Convert.ToString(Reader["SN"]);
                    ppm.Hash = Convert.ToString(Reader["Hash"]);
                    ppm.Keywords = Convert.ToString(Reader["Keywords"]);
                    ppm.Directive = Convert.ToInt32(Reader["DIRECTIVE"]);
                    ppm.Revision = Convert.ToInt32(Reader["Revision"]);
                    ppm.Modifyuserid = Convert.ToInt32(Reader["Modifyuserid"]);
                    ppm.Modifydate = Convert.ToDateTime(Reader["Modifydate"]);
                    ppm.Modifyreasion = Convert.ToString(Reader["Modifyreason"]);

                    Reader.Close();
                    Reader.Dispose();

                    return ppm;
                }
                else
                {
                    Reader.Close();
                    Reader.Dispose();
                    return null;
                }
            }
        }

        /// <summary>
        /// 获取题目扩展信息列表
        /// </summary>
        /// <returns></returns>
        public static Dictionary<int, ProblemExt> getProblemExtList()
        {
            // Hash, Keywords and DIRECTIVE are not selected, so those properties keep their
            // defaults in the returned objects.
            string sql = "select problemID,Revision,Modifyuserid,Modifydate,Modifyreason,SN from ProblemExt";

            IDBHelper impl = DBUtil.GetInstance();
            Dictionary<int, ProblemExt> dicext = new Dictionary<int, ProblemExt>();

            DataTable dt = new DataTable();
            impl.Fill(dt, sql);

            foreach (DataRow Reader in dt.Rows)
            {
                ProblemExt ppm = new ProblemExt();
                ppm.ProblemID = Convert.ToInt32(Reader["problemID"]);
                ppm.Revision = Convert.ToInt32(Reader["Revision"]);
                ppm.Modifyuserid = Convert.ToInt32(Reader["Modifyuserid"]);
                ppm.Modifydate = Convert.ToDateTime(Reader["Modifydate"]);
                ppm.Modifyreasion = Convert.ToString(Reader["Modifyreason"]);
                ppm.SN = Convert.ToString(Reader["SN"]);
                // Dictionary.Add throws ArgumentException if two rows share a problemID.
                dicext.Add(ppm.ProblemID, ppm);
            }
            return dicext;
        }


        /// <summary>
        /// 添加扩展信息
        /// </summary>
        /// <param name="proExt"></param>
        /// <returns></returns>
        public static int AddProblemExt(ProblemExt proExt)
        {
            // For an existing row, Revision becomes the passed Revision plus one, not the stored
            // value plus one; for example, passing 3 stores 4. A new row stores the passed
            // Revision unchanged and gets its SN from newid(). Hash, Keywords and DIRECTIVE are
            // never written here.
            string sql = "if exists (select * from ProblemExt where problemID = @problemID) update ProblemExt set Revision =@Revision+1,ModifyUserID=@ModifyUserID, ModifyDate=@ModifyDate,ModifyReason=@ModifyReason where ProblemID = @ProblemID "
            + "else insert into ProblemExt (problemID,SN, Revision,ModifyUserID,ModifyDate,ModifyReason) values (@problemID,newid(), @Revision,@ModifyUserID,@ModifyDate,@ModifyReason)";

            IDBHelper impl = DBUtil.GetInstance();
            DbParameter[] dbParam = new DbParameter[]{
                impl.MakeInParam("problemID",proExt.ProblemID),
                impl.MakeInParam("Revision",proExt.Revision),
                impl.MakeInParam("ModifyUserID",proExt.Modifyuserid), 
                impl.MakeInParam("ModifyDate",proExt.Modifydate),
                impl.MakeInParam("ModifyReason",proExt.Modifyreasion)
            };
            // Returns the affected row count from ExecuteNonQuery, not an id.
            return Convert.ToInt32(impl.ExecuteNonQuery(sql, dbParam));

        }

        /// <summary>
        /// 获取题目扩展信息的id列表
        /// </summary>
        /// <returns></returns>
        public static List<int> getProblemExtProIDs()
        {
            // There is no ORDER BY, so the order of the returned ids is not fixed.
            string sql = "select ProblemID from ProblemExt ";
            IDBHelper impl = DBUtil.GetInstance();

            DataTable dt = new DataTable();
            impl.Fill(dt, sql);

            List<int> lists = new List<int>();
            foreach (DataRow Reader in dt.Rows)
            {
                lists.Add(Convert.ToInt32(Reader["ProblemID"]));
            }

            return lists;
        }
    }
}
