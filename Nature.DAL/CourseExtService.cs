/*
 * Stores a course's price and deadline in CourseExt, updating the course's row when one exists and
 * inserting one otherwise, all in a single batch through the DBUtil helper.
 */
using Nature.Model;
using Nature.DAL.Util;
using System.Data.Common;

namespace Nature.DAL
{
    public class CourseExtService
    {

        /// <summary>
        /// 为课程增加或者修改价格及截止时间
        /// </summary>
        /// <param name="courseID">课程ID</param>
        /// <param name="price">价格，注意数据格式</param>
        /// <param name="endtime">截止时间，datetime类型</param>
        /// <returns></returns>
        public static bool AddorModifyCourseExt(int courseID,string price,string endtime)
        {
            // price and endtime are bound as strings, so their conversion to the column types
            // happens in the database and a malformed value fails there; true means the update or
            // insert changed a row.
            string strSql = " if exists (select * from CourseExt where courseid = @courseid) ";
            strSql = strSql + " update CourseExt set price=@price,deadline=@deadline where courseid=@courseid ";
            strSql = strSql + " else insert into CourseExt(courseid,price,deadline) values(@courseid,@price,@deadline) ";
            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] dbpar = new DbParameter[] 
            { helper.MakeInParam("courseid",courseID),
              helper.MakeInParam("price",price),
              helper.MakeInParam("deadline",endtime)
            };

            if (helper.ExecuteNonQuery(strSql,dbpar)>0)
            {
                return true;
            }
            return false;

        }

    }
}
