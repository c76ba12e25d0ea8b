/*
 * Moves data between the exam system's own database, reached through DBUtil.GetInstance, and a
 * separate exchange database. DoJob reloads the exchange database's connection string from the
 * Plugin_ConnectionString app setting into a static field on every call, then dispatches by job
 * name. SyncUserList and SyncCommissionList push rows into syn_userList and syn_commissionList
 * with updateflag 1. In their full-sync paths they first set the matching rows to 3, so only rows
 * rewritten in this run end at 1. SyncCommissionRecord reads syn_commissionRecord rows still at
 * UpdateFlag 1, records a bill, then either credits points or marks an exam registration as paid.
 * It then sets the row to 99 so later runs skip it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Configuration;
using Nature.DAL.Util;
using Nature.BLL;
using Nature.Common;
using System.Web;
using Nature.Model;

namespace Nature.Plugin
{
    public class KMPlugin : IExamPlugin
    {
        /// <summary>
        /// Exchange database connection string. It is static, so it holds whatever the last DoJob
        /// call loaded, and the three sync methods read it from there.
        /// </summary>
        public static string ConnectionString_Card = string.Empty;
        public KMPlugin()
        {
        }
        #region IExamPlugin 成员
        /// <summary>
        /// Product code that SyncCommissionRecord treats as a points recharge; any other product ID
        /// goes down the exam-fee path. It is also written into each syn_userList row.
        /// </summary>
        public static string ProductID_Recharge = "410";
        public static string ProductName_Recharge = "在线学习积分充值";
        public bool DoJob(string jobName, params object[] args)
        {
            // Reloaded on every call, so a changed app setting takes effect on the next job
            // without a restart.
            ConnectionString_Card = ConfigurationManager.AppSettings["Plugin_ConnectionString"];
            // Job names are compared case-sensitively; an unrecognised name does nothing and
            // returns false.
            if (jobName.Equals("SyncUserList"))
            {
                return SyncUserList(args);
            }
            else if (jobName.Equals("SyncCommission"))
            {
                return SyncCommissionList(args);
            }
            else if (jobName.Equals("SyncCommissionRecord"))
            {
                return SyncCommissionRecord(args);
            }
            return false;
        }

        /// <summary>
        /// 根据输入的userCode列表更新相应账户的同步状态。
        /// 当不使用输入参数时则检查所有账户的状态：<br/>
        /// 当账户为启用状态时，如果syn_userList不包含该账户，则将其插入syn_userList。<br/>
        /// 当账户状态为禁用、或者账户被删除时，如果syn_userList中包含该账户，则将其标记为已删除。
        /// </summary>
        /// <param name="args">args[0]为操作类型（ADDUSER或DELETEUSER），args[1]为需要检查的账户编码列表，以”，”区隔。</param>
        public bool SyncUserList(params object[] args)
        {
            //指定了需要同步的用户列表时
            if (args != null && args.Length != 0)
            {
                //若是新增用户，则令更新标志为1，添加或修改标注信息。
                if ("ADDUSER".Equals(args[0].ToString()))
                {
                    // args[1] is split on ASCII commas only; each piece, including an empty one
                    // left by a trailing comma, gets its own upsert.
                    string[] users = args[1].ToString().Split(',');
                    IDBHelper helperShare = DBUtil.CreateInstance("System.Data.SqlClient", ConnectionString_Card);
                    for (int i = 0; i < users.Length; i++)
                    {
                        // Upsert: inserts a new row with flag 1 or, if the outid already exists,
                        // resets its flag to 1 and its upload time. This branch has no try/catch,
                        // so a database error ends the loop and propagates to the caller.
                        string sqlCheck = "if not exists(select 1 from syn_userList where outid=@outid)";
                        sqlCheck += "insert into syn_userList([Outid], [ProductID], [ProductNAME], [updateflag], [Uploaddt]) values";
                        sqlCheck += "(@outid,'"+KMPlugin.ProductID_Recharge+"','"+KMPlugin.ProductName_Recharge+"',1,getdate())";
                        sqlCheck += "else";
                        sqlCheck += " update syn_userList set updateflag=1,uploaddt=getdate() where Outid=@outid";
                        helperShare.ExecuteNonQuery(sqlCheck, helperShare.MakeInParam("outid", users[i]));
                    }
                }
                else if ("DELETEUSER".Equals(args[0].ToString()))
                {
                    string[] users = args[1].ToString().Split(',');
                    IDBHelper helperShare = DBUtil.CreateInstance("System.Data.SqlClient", ConnectionString_Card);
                    for (int i = 0; i < users.Length; i++)
                    {
                        // Only rows that already exist are touched, with their flag set to 3;
                        // codes not in syn_userList are passed over with no error.
                        string sqlCheck = "if exists(select 1 from syn_userList where outid=@outid)";
                        sqlCheck += " update syn_userList set updateflag=3,uploaddt=getdate() where Outid=@outid";
                        helperShare.ExecuteNonQuery(sqlCheck, helperShare.MakeInParam("outid", users[i]));
                    }
                }
            }
            else//依次检查所有用户
            {
                IDBHelper helperCloud = DBUtil.GetInstance();
                IDBHelper helperShare = DBUtil.CreateInstance("System.Data.SqlClient", ConnectionString_Card);
                DataTable dt = new DataTable();
                // Selects unlocked users holding role -1, either directly through userrole or
                // through a group role. UNION returns a user who qualifies both ways only once.
                string sqlcloud = "select userID,usercode from UserInfo u where Locked=0 and userid in (select userid from userrole where roleid=-1 and userid=u.userid)"
                    +System.Environment.NewLine+" union "+System.Environment.NewLine+"select userID,usercode from UserInfo u where Locked=0 and "+System.Environment.NewLine+"userid in (select userid from groupuser gu inner join grouprole gr on gu.groupid=gr.groupid where gu.userid=u.userid and gr.roleid=-1)";
                helperCloud.Fill(dt, sqlcloud);
                //把当前账户表设置为已失效
                helperShare.ExecuteNonQuery("update syn_userList set updateflag=3");
                // Every qualifying user is set back to 1 below, so after the loop only accounts
                // that no longer qualify keep flag 3. Each row has its own try, so one failure is
                // logged and the remaining users are still processed.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    try
                    {
                        DataRow userRow = dt.Rows[i];
                        string sqlCheck = "if not exists(select 1 from syn_userList where outid=@outid) "+System.Environment.NewLine;
                        sqlCheck += " insert into syn_userList([Outid], [ProductID], [ProductNAME], [updateflag], [Uploaddt]) values " + System.Environment.NewLine;
                        sqlCheck += " (@outid,'" + KMPlugin.ProductID_Recharge + "','" + KMPlugin.ProductName_Recharge + "',1,getdate()) " + System.Environment.NewLine;
                        sqlCheck += " else " + System.Environment.NewLine;
                        sqlCheck += " update syn_userList set updateflag=1,uploaddt=getdate() where Outid=@outid ";
                        string userCode = userRow["UserCode"].ToString();
                        // The length check only logs; the write below still runs for a code longer
                        // than 10 characters.
                        if (userCode.Length > 10)
                        {
                            Logger.Log(Logger.LEVEL.ERROR, "SyncUserList", "用户编码[" + userCode + "]长度大于10，同步失败！");
                        }
                        helperShare.ExecuteNonQuery(sqlCheck, helperShare.MakeInParam("outid", Convert.ToString(userRow["UserCode"])));
                    }
                    catch (Exception e)
                    {
                        Logger.Log(Logger.LEVEL.ERROR, "写入中间库失败", e.Message + "\n" + e.StackTrace);
                    }
                }
            }
            // Returns true whatever happened to individual rows, and also when args[0] is neither
            // ADDUSER nor DELETEUSER.
            return true;
        }

        /// <summary>
        /// 把需要缴纳考试费的账户写入中间库的syn_commissionList表内
        /// </summary>
        /// <param name="args">args[0]为考试ID，args[1]为以”，”区隔的账户编码列表；不使用输入参数时按试卷检查并更新</param>
        public bool SyncCommissionList(params object[] args)
        {
            //指定需要下载的考试编号
            try
            {
                if (args != null && args.Length != 0)
                {
                    // Only the two-argument form is handled; any other non-empty args does nothing
                    // and still returns true.
                    if (args.Length == 2)
                    {
                        // args[0] is used as the paper ID for the test setting, paper name and
                        // product lookups below.
                        int delegateID = Convert.ToInt32(args[0]);
                        int item = 0;
                        string productID = "";
                        string productName = "数学期末考试补考费";
                        double fee = 0;
                        // The fee is stored multiplied by 100: a RegFee of 12.5 becomes 1250, and
                        // SyncCommissionRecord divides by 100 again when it reads the payment
                        // back.
                        fee = Convert.ToDouble(DAL.TestSettingService.GetTestSetting(delegateID).RegFee) * 100;
                        productName = PaperManager.GetPaper(delegateID, false).Name + "考试费";
                        // Falls back to 411 when the paper has no product mapping.
                        productID = GetProductID(delegateID);

                        string[] users = args[1].ToString().Split(',');
                        IDBHelper helper = DBUtil.CreateInstance("System.Data.SqlClient", ConnectionString_Card);
                        // Marks every row of this product as 3 before the loop resets the listed
                        // users to 1, so users dropped from the list stay at 3.
                        helper.ExecuteNonQuery("update syn_commissionList set updateflag=3 where ProductID=@productID", helper.MakeInParam("productID", productID));
                        for (int i = 0; i < users.Length; i++)
                        {
                            string sqlCheck = "if not exists(select 1 from syn_commissionList where outid=@outid and productID=@productID)";
                            sqlCheck += "insert into syn_commissionList([delegateID],[Outid],[ProductID],[ProductNAME],[OPFARE],[updateflag],[Uploaddt]) values";
                            // Here delegateID counts from 0 in list order for each call. It is
                            // written only on insert, so rows that already exist keep their old
                            // value.
                            sqlCheck += "(" + item + ",@outid,@productID,@productName," + fee + ",1,getdate())";
                            sqlCheck += "else";
                            sqlCheck += " update syn_commissionList set updateflag=1,uploaddt=getdate() where Outid=@outid and ProductID=@productID";
                            item++;
                            helper.ExecuteNonQuery(sqlCheck, helper.MakeInParam("outid", users[i]), helper.MakeInParam("productID", productID), helper.MakeInParam("productName", productName));
                        }
                    }

                }
                else//按试卷检查并更新
                {
                    IDBHelper helperCloud = DBUtil.GetInstance();
                    DataTable dt = new DataTable();
                    string sqlCloud = "SELECT p.[PaperID],p.[Name],pp.[ProductID],ts.RegFee FROM [dbo].[KM_Paper_ProductID] pp inner join Paper p on pp.PaperID=p.PaperID";
                    sqlCloud += " inner join TestSetting ts on ts.PaperID=p.paperID where ts.RegFee>0";
                    helperCloud.Fill(dt, sqlCloud);

                    IDBHelper helperShare = DBUtil.CreateInstance("System.Data.SqlClient", ConnectionString_Card);
                    int initNum = 1;
                    // New delegateIDs continue after the largest one already stored, with 0 passed
                    // to DB2Value as the fallback.
                    initNum = Convert.ToInt32(DBUtil.DB2Value( helperShare.ExecuteScalar("select max(delegateID) from syn_commissionList"),0));
                    initNum++;

                    // The query returns only papers that have a product mapping and a RegFee above
                    // zero.
                    foreach (DataRow row in dt.Rows)
                    {
                        //取佣考试编码、对应财务产品等
                        int paperID = Convert.ToInt32(row["PaperID"]);
                        string productID = row["ProductID"].ToString();
                        string productName = (row["Name"].ToString() + "考试费");
                        // Cuts the product name to its first 10 characters. For example, an
                        // 8-character paper name plus the 3-character suffix makes 11 characters,
                        // so the last one is dropped.
                        productName = productName.Length > 10 ? productName.Substring(0, 10) : productName;
                        double fee = Convert.ToDouble(row["RegFee"]) * 100;
                        // Finds students with RegStatus 0 on this paper whose test arrangement
                        // begins in the future. A paper with several future arrangements returns a
                        // student once per arrangement, and the upsert turns the repeats into
                        // plain updates.
                        string sql = "select StudentUserID,userCode from Teststudent ts inner join userinfo u on u.userid=ts.studentuserid  inner join Testarrange ta on ta.paperid=ts.paperid where RegStatus=0 and ta.testbegintime>getdate() and ts.PaperID=" + paperID;
                        DataTable dt1 = new DataTable();
                        helperCloud.Fill(dt1, sql);
                        // Same mark-then-restore pattern per product as the explicit-list branch.
                        helperShare.ExecuteNonQuery("update syn_commissionList set updateflag=3 where ProductID=@productID", helperShare.MakeInParam("productID", productID));
                        foreach (DataRow row1 in dt1.Rows)
                        {
                            string userCode = row1["UserCode"].ToString();
                            try
                            {
                                string sqlCheck = "if not exists(select 1 from syn_commissionList where outid=@outid and productID=@productID)" + System.Environment.NewLine;
                                sqlCheck += "insert into syn_commissionList([delegateID],[Outid],[ProductID],[ProductNAME],[OPFARE],[updateflag],[Uploaddt]) values" + System.Environment.NewLine;
                                sqlCheck += "(" + initNum + ",@outid,@productID,@productName," + fee + ",1,getdate())" + System.Environment.NewLine;
                                sqlCheck += "else" + System.Environment.NewLine;
                                sqlCheck += " update syn_commissionList set updateflag=1,uploaddt=getdate() where Outid=@outid and ProductID=@productID";
                                helperShare.ExecuteNonQuery(sqlCheck, helperShare.MakeInParam("outid", userCode), helperShare.MakeInParam("productID", productID), helperShare.MakeInParam("productName", productName));
                            }
                            catch (Exception e)
                            {
                                Logger.Log(Logger.LEVEL.ERROR, "SyncCommissionList写入中间库失败", e.Message + "\n" + e.StackTrace);
                            }
                            // Incremented for every student row, including failed or repeated
                            // ones, so delegateIDs inserted in one run can have gaps.
                            initNum++;
                        }
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                // Errors outside the per-row catch, such as a failed paper or fee lookup, end the
                // whole job and return false.
                Logger.Log(Logger.LEVEL.ERROR, "SyncCommissionList", e.Message + Environment.NewLine + e.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// 查询考试对应的产品ID，如果该考试不存在对应的产品则返回”411“
        /// </summary>
        /// <param name="paperid">考试编号</param>
        /// <returns>产品编码</returns>
        private string GetProductID(int paperid)
        {
            // Reads the paper-to-product mapping from the exam database, not from the exchange
            // database.
            string sql = "select productID from KM_Paper_ProductID where paperid=@paperid";
            IDBHelper helperCloud = DBUtil.GetInstance();
            object o = helperCloud.ExecuteScalar(sql, helperCloud.MakeInParam("paperid", paperid));
            // A missing row and a NULL value both give the fixed fallback 411.
            if (o == null || DBNull.Value.Equals(o))
                return "411";
            else
                return o.ToString();
        }

        /// <summary>
        /// 读取中间库中的缴费记录，完成积分充值或考试缴费处理
        /// </summary>
        public bool SyncCommissionRecord(params object[] args)
        {
            string sqlShare = string.Empty;
            IDBHelper helperShare = DBUtil.CreateInstance("System.Data.SqlClient", ConnectionString_Card);
            if (args != null && args.Length != 0)
            {
                // Only an args[0] of SyncUser narrows the query. Any other non-empty args leaves
                // sqlShare empty, so the method returns false below.
                if ("SyncUser".Equals(args[0]))
                {
                    string userCodes = string.Empty;
                    string[] userCodeArray = args[1].ToString().Split(',');
                    foreach (string uc in userCodeArray)
                    {
                        // Builds a quoted IN list with embedded quotes doubled: A01,B'2 becomes
                        // 'A01','B''2'.
                        userCodes += "'" + uc.Replace("'", "''") + "',";
                    }
                    if (userCodes.EndsWith(","))
                        userCodes = userCodes.TrimEnd(',');
                    sqlShare = "SELECT [Fareid], [Custid], [Cardno], [Cardsn], [Opcount], [Outid], [ProductID], [ProductNAME], [Opdt], [OPFARE], [delegateID], [Updateflag], [Uploaddt] FROM [syn_commissionRecord] where UpdateFlag=1 and outid in (" + userCodes + ")";
                }
            }
            else
            {
                // Reads only rows with UpdateFlag 1; processed rows are set to 99 at the end of
                // the loop body.
                sqlShare = "SELECT [Fareid], [Custid], [Cardno], [Cardsn], [Opcount], [Outid], [ProductID], [ProductNAME], [Opdt], [OPFARE], [delegateID], [Updateflag], [Uploaddt] FROM [syn_commissionRecord] where UpdateFlag=1";
            }
            if (string.IsNullOrEmpty(sqlShare))
                return false;
            DataTable dtShare = new DataTable();
            helperShare.Fill(dtShare, sqlShare);

            IDBHelper helperCloud = DBUtil.GetInstance();
            // Each row runs in its own try. On failure the error is logged with its Fareid and the
            // row's flag stays at 1, so it is read again on the next run.
            foreach (DataRow row in dtShare.Rows)
            {
                try
                {
                    //获取支付信息中
                    Bill bill = new Bill();
                    // Fareid serves as both the bill ID and the third-party order ID; these link
                    // the bill to the exchange row when the bill is finished and the row is
                    // flagged.
                    bill.BillID = row["Fareid"].ToString();
                    bill.ProductID = row["ProductID"].ToString();
                    bill.ProductName = row["ProductName"].ToString();
                    bill.ProductInfo = bill.ProductID;
                    bill.UserID = DAL.USERService.GetUserByUserCode(row["Outid"].ToString()).UserID;
                    // OPFARE is stored multiplied by 100, so 1250 becomes an amount of 12.5.
                    bill.Amount = Convert.ToDouble(row["OPFARE"]) / Convert.ToDouble(100);
                    bill.Third_Category = "KM_Card";
                    bill.Third_OrderID = row["Fareid"].ToString();
                    DAL.BillService.AddBill(bill);
                    if (bill.ProductID.Equals(KMPlugin.ProductID_Recharge))
                    {
                        double input = bill.Amount;
                        List<PayAmountType> typeList = PayAmountTypeManager.GetPayAmountTypeList();
                        int userid = bill.UserID;
                        int points = 0;
                        double maxRate = 0;
                        // Looks for a pay type whose Money is within 0.01 of the amount and takes
                        // its points. Until a match is found, it tracks the highest
                        // points-per-money rate. Example: with types 10→100 and 50→600, an amount
                        // of 20 matches neither, the rates are 10 and 12, and the result is 20 ×
                        // 12 = 240 points. An amount of 50 matches the second type and gives 600.
                        for (int j = 0; j < typeList.Count; j++)
                        {
                            PayAmountType type = typeList[j];
                            if (Math.Abs(type.Money - Convert.ToDecimal(input)) < Convert.ToDecimal(0.01))
                            {
                                points = Convert.ToInt32(type.Points);
                                break;
                            }
                            double rate = Convert.ToDouble(type.Points) / Convert.ToDouble(type.Money);
                            if (rate > maxRate)
                                maxRate = rate;
                        }
                        // The rate fallback also applies when the matched type has 0 points.
                        // Math.Round with no rounding mode rounds halves to even.
                        if (points == 0)
                            points = (int)System.Math.Round(maxRate * input, 0);
                        AccountChange record = new AccountChange();
                        record.Category = (int)AccountChangeType.充值;
                        record.Type = (int)AccountChangeCategory.充值卡充值;
                        record.Userid = userid;
                        record.Eventdate = System.DateTime.Now;
                        record.Money = Convert.ToDecimal(input);
                        record.Points = points;
                        record.Cardid = bill.BillID;
                        record.Description = "使用一卡通充值，花费" + input + "元直接充值" + points + "点积分。";
                        DAL.AccountChangeService.InsertAccountChange(record);
                    }
                    else//需要进行考试付款处理
                    {
                        // Exam path: maps the product back to a paper in the exam database; a
                        // product with no paper throws into the row's catch.
                        sqlShare = "SELECT [PaperID] FROM [KM_Paper_ProductID] where ProductID=@productID";
                        object paperObj = helperCloud.ExecuteScalar(sqlShare, helperShare.MakeInParam("productID", bill.ProductID));
                        if (paperObj == null || DBNull.Value.Equals(paperObj))
                            throw new Exception("产品[" + bill.ProductID + "]没有对应的考试");
                        int paperID = Convert.ToInt32(paperObj);
                        // Sets RegStatus to 1, so this student drops out of SyncCommissionList's
                        // RegStatus=0 query on later runs.
                        sqlShare = "update TestStudent set RegStatus=1,RegCheckTime=getdate() where PaperID=@paperid and StudentUserID=@studentUserID";
                        helperCloud.ExecuteNonQuery(sqlShare, helperCloud.MakeInParam("paperid", paperID), helperCloud.MakeInParam("studentUserID", bill.UserID));
                    }
                    // Reached only after the recharge or registration step has succeeded.
                    DAL.BillService.FinishedBill(bill.BillID, bill.Third_OrderID);

                    //更新中间库状态。
                    sqlShare = "Update syn_commissionRecord set Updateflag=99,Uploaddt=getdate() where Fareid=@fareid";
                    // Flag 99 takes the row out of the UpdateFlag=1 query.
                    helperShare.ExecuteNonQuery(sqlShare, helperShare.MakeInParam("fareid", bill.Third_OrderID));


                }
                catch (Exception e)
                {
                    Logger.Log(Logger.LEVEL.ERROR, "SyncCommissionRecord", "数据处理失败,FareID:" + Convert.ToString(row["Fareid"]) + System.Environment.NewLine + e.Message + e.StackTrace);
                }
            }

            // Returns true even if every row failed.
            return true;
        }
        #endregion
    }
}
