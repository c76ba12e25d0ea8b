/*
 * Saves the media bytes for a resource keyed by SN in ProblemMedia. It inserts a new row, or
 * overwrites Type and Data when the SN already exists.
 */
using System;
using System.Data.Common;
using Nature.Model;
using Nature.DAL.Util;

namespace Nature.DAL
{
    /// <summary>
    /// 题目的媒体信息，图片，视频等
    /// </summary>
    public class ProblemMediaService
    {
        /// <summary>
        /// 添加媒体信息
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="type"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static bool InsertProblemMedia(string sn, string type, byte[] data)
        {
            IDBHelper impl = DBUtil.GetInstance();

            // The existence check and the insert or update are sent as one batch with the same
            // three parameters.
            string strSQL = " if not exists (select SN from ProblemMedia where SN=@SN) ";
            strSQL += " insert into ProblemMedia(SN,Type,Data) values (@SN,@Type,@Data) ";
            strSQL += " else update ProblemMedia set Type=@Type, Data=@Data where SN=@SN ";

            // Data is bound through DBUtil.GetNull rather than as the raw array.
            DbParameter[] dbParam = new DbParameter[]{impl.MakeInParam("SN",sn), impl.MakeInParam("Type",type), impl.MakeInParam("Data", DBUtil.GetNull(data))};

            // True when either branch affected a row.
            if (impl.ExecuteNonQuery(strSQL, dbParam) > 0) { return true; }
            else { return false; }
        }
    }
}
