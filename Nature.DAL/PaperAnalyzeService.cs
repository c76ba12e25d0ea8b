/*
 * Reads and saves the stored analysis summary for a paper: subject, student count, analysis date
 * and comments. GetPaperAnalyze maps the first matching row or returns null, and
 * InsertOrModifyPaperAnalyze writes the row with a single upsert batch.
 */
using System;
using System.Data;
using Nature.DAL.Util;
using System.Data.SqlClient;
using System.Data.Common;
using Nature.Model; 
using Nature.Common; 

namespace  Nature.DAL
{
	public class PaperAnalyzeService
    {
        /// <summary>
        /// Only the first row is mapped; Convert.ToString turns a NULL comment into an empty
        /// string, while the integer and date columns are converted directly.
        /// </summary>
        public static PaperAnalyze GetPaperAnalyze(int paperid)
        {
            string sql = @"select * from PaperAnalyze where paperid=@paperid ";
            IDBHelper dbHelper = DBUtil.GetInstance();
            using (IDataReader idr = dbHelper.ExecuteReader(sql, dbHelper.MakeInParam("paperid", paperid)))
            {
                if (idr.Read())
                {
                    PaperAnalyze pAnalyze = new PaperAnalyze();
                    pAnalyze.PaperID = Convert.ToInt32(idr["paperid"]);
                    pAnalyze.SubjectID = Convert.ToInt32(idr["SubjectID"]);
                    pAnalyze.StudentCount = Convert.ToInt32(idr["StudentCount"]);
                    pAnalyze.AnalyzeDate = Convert.ToDateTime(idr["AnalyzeDate"]);
                    pAnalyze.Comments = Convert.ToString(idr["Comments"]);

                    idr.Close();
                    idr.Dispose();
                    return pAnalyze;
                }
                else
                {
                    idr.Close();
                    idr.Dispose();
                    return null;
                }
            }
        }
     
	    public static bool InsertOrModifyPaperAnalyze(PaperAnalyze pAnalyze)
	    {
		    // The IF EXISTS batch updates the paper's row when present and inserts it otherwise,
		    // so repeated saves for the same paper update rather than add rows.
		    string sql = @" if exists (select * from PaperAnalyze where paperid=@paperid) ";
		    sql+=@" update PaperAnalyze set SUBJECTID=@SUBJECTID,STUDENTCOUNT=@STUDENTCOUNT,AnalyzeDate=@AnalyzeDate,Comments=@Comments where paperid=@paperid ";
		    sql+=@" else insert into PaperAnalyze(PAPERID,SUBJECTID,STUDENTCOUNT,AnalyzeDate,Comments) values(@PAPERID,@SUBJECTID,@STUDENTCOUNT,@AnalyzeDate,@Comments) ";
		    
		    IDBHelper dbHelper = DBUtil.GetInstance();
		    DbParameter[] paramters = 
		    {
				dbHelper.MakeInParam("PAPERID",pAnalyze.PaperID),
				dbHelper.MakeInParam("SUBJECTID", pAnalyze.SubjectID),
				dbHelper.MakeInParam("STUDENTCOUNT", pAnalyze.StudentCount),
				dbHelper.MakeInParam("AnalyzeDate", pAnalyze.AnalyzeDate),
				dbHelper.MakeInParam("Comments", pAnalyze.Comments)
			};
		
		    // True when the executed batch reports affected rows, false when the count is zero or
		    // less.
		    if (dbHelper.ExecuteNonQuery(sql, paramters) > 0) return true;
		
		
		    return false;
	    }
    }
}
