/*
 * Maintains the list of audit states for papers (ID, name, enabled flag) and a log of audit
 * transitions per paper. The settings methods list, add, rename and clear the states. The record
 * methods append a transition from one audit ID to another, with the auditing user and a reason.
 * They also read a paper's transitions back, with both state names and the user resolved through
 * joins.
 */
using System; 
using System.Data;
using Nature.DAL.Util; 
using System.Data.Common; 
using System.Collections.Generic;
using Nature.Model;

namespace Nature.DAL
{
	public class PaperAuditSettingService
	{
		/// <summary>
		/// The list form fills only AuditID and Name on each object, while
		/// GetPaperAuditSettingTable returns all three selected columns as they are.
		/// </summary>
		public static List<PaperAuditSetting> GetPaperAuditSettingList()
	    {string sql=@" select AuditID,Name,Enabled from paperauditsetting ";
	
		    List<PaperAuditSetting> paperSetList = new List<PaperAuditSetting>();
            IDBHelper dbhelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            dbhelper.Fill(dt, sql);
            foreach (DataRow dr in dt.Rows)
            {
                PaperAuditSetting pas = new PaperAuditSetting();
		        pas.AuditID=Convert.ToInt32(dr["AuditID"]);
		        pas.Name=dr["Name"].ToString();
		        paperSetList.Add(pas);
            }

		
		    return paperSetList;
	    }
	
	    public static DataTable GetPaperAuditSettingTable()
	    {
		    string sql=@" select AuditID,Name,Enabled from paperauditsetting ";
		
            IDBHelper dbhelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            dbhelper.Fill(dt, sql);
		    return dt;
	    }
	
	    /// <summary>
	    /// New states are stored with Enabled=1; the result says whether a row was inserted.
	    /// </summary>
	    public static bool InsertPaperAuditSetting(int auditID,string name)
	    {string sql=@" insert into paperauditsetting(AuditID,Name,Enabled) values(@AuditID,@Name,1) ";
            IDBHelper dbhelper = DBUtil.GetInstance();
            DbParameter[] para = { dbhelper.MakeInParam("AuditID", auditID),
                                  dbhelper.MakeInParam("Name", name)
                                 };
            if (Convert.ToInt32(dbhelper.ExecuteNonQuery(sql, para)) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }	
	    }
	    /// <summary>
	    /// The delete has no WHERE clause, so every audit state is removed; the result is false
	    /// when the table was already empty.
	    /// </summary>
	    public static bool DeletePaperAuditSetting()
	    {string sql=@" delete paperauditsetting ";
            if (Convert.ToInt32(DBUtil.GetInstance().ExecuteNonQuery(sql)) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
	    }
	    /// <summary>
	    /// Renames the state with the given AuditID; false when no state has that ID.
	    /// </summary>
	    public static bool ModifyPaperAuditSetting(int auditID,string name)
	    {string sql=@" update paperauditsetting set  name=@name where AuditID=@AuditID ";
            IDBHelper dbhelper = DBUtil.GetInstance();
            DbParameter[] para = { dbhelper.MakeInParam("AuditID", auditID),
					                   dbhelper.MakeInParam("name",name)
				                    };
		    if (dbhelper.ExecuteNonQuery(sql, para) > 0)
		    {
			    return true;
		    }
		    else
		    {
			    return false;
		    }	
	    }

	    /// <summary>
	    /// Overload that records a transition with an empty reason.
	    /// </summary>
	    public static bool InsertpaperAuditRecord(int paperID,int AuditUserID,int beforeauditid,int auditID)
	    {
		    return InsertpaperAuditRecord(paperID, AuditUserID, beforeauditid, auditID,"");
	    }
	    /// <summary>
	    /// Appends one transition from beforeauditid to auditID for the paper; the audit time comes
	    /// from the database server's getdate(), not from this machine's clock.
	    /// </summary>
	    public static bool InsertpaperAuditRecord(int paperID,int AuditUserID,int beforeauditid,int auditID,string reason)
	    {string sql=@" insert into PaperAuditRecord(paperid,audituserid,beforeauditid,auditID,audittime,reason) values(@paperid,@audituserid,@beforeauditid,@auditID,getdate(),@reason) ";
            IDBHelper dbhelper = DBUtil.GetInstance();
            DbParameter[] para = { 	dbhelper.MakeInParam("paperid",paperID),
                                    dbhelper.MakeInParam("audituserid", AuditUserID),
                                    dbhelper.MakeInParam("beforeauditid",beforeauditid),
                                    dbhelper.MakeInParam("auditID",auditID),
                                    dbhelper.MakeInParam("reason",reason)
						                                 };
		    if (Convert.ToInt32(dbhelper.ExecuteNonQuery(sql, para)) > 0)
		    {
			    return true;
		    }
		    else
		    {
			    return false;
		    }	
	    }
	
	    /// <summary>
	    /// The inner join on userinfo drops records whose auditing user has no userinfo row, while
	    /// the two left joins keep records whose before or current audit ID has no setting, leaving
	    /// beforename or currname NULL.
	    /// </summary>
	    public static System.Data.DataTable GetPaperAuditRecord(int paperID)
	    {string sql=@"select PaperID,AuditUserID,BeforeAuditID,par.AuditID,AuditTime,par.reason,patbefore.name beforename,patcurr.name currname,u.name username,u.chinesename from paperauditrecord par ";
		    sql+=@" inner join userinfo u on u.userid= par.audituserid  ";
		    sql+=@" left join paperauditsetting patbefore on patbefore.auditid=par.beforeauditid ";
		    sql+=@" left join paperauditsetting patCurr on patCurr.auditid=par.auditid where paperID=@paperID ";
            IDBHelper dbhelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            dbhelper.Fill(dt, sql, dbhelper.MakeInParam("paperID", paperID));
            return dt;
	    }
	}
}
