/*
 * Handles user-to-user messages in the Message table. It counts and lists unread or all messages
 * for a recipient, reads one message and its neighbours by MessageID, marks messages read, deletes
 * them and adds new ones. Recieved is the read flag: 0 means unread and 1 is set when a message is
 * marked. Sender names come from USERINFO joins. The detail readers copy their result into a fresh
 * table with fixed lower-case column names, so callers see the same shape whether or not a row was
 * found. Batch delete and batch mark-read take comma-separated ID strings that end in a comma.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using Nature.DAL.Util;
using System.Data;
using System.Data.OleDb;
using System.Data.Common;

namespace Nature.DAL
{
    public class MessageSend
    {
        public static int GetMessageCount(int userID)
        {
            // Counts the recipient's messages whose Recieved is 0. The scalar is converted through
            // its string form.
            string sql = "select count(*) from Message where ToUserID=@userID and Recieved=0";
            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] parms = new DbParameter[] { helper.MakeInParam("userID", userID) };
            return Convert.ToInt32(helper.ExecuteScalar(sql, parms).ToString());
        }

        public static void del(string messageIDs)
        {

            // Everything after the last comma is dropped, so the input should end with a comma.
            // '3,7,' deletes 3 and 7, '3,7' deletes only 3, and a string with no comma throws
            // ArgumentOutOfRangeException. Each ID is deleted with its own statement.
            string[] idArray = messageIDs.Substring(0, messageIDs.LastIndexOf(',')).Split(',');

            IDBHelper helper = DBUtil.GetInstance();
            foreach (string id in idArray)
            {
                string sql = "delete Message where MessageID=@messageID";
                DbParameter[] parms = new DbParameter[] { helper.MakeInParam("messageID", id) };
                helper.ExecuteNonQuery(sql, parms);
            }



        }

        /// <summary>
        /// 取得全部未读Message
        /// </summary>
        /// <returns></returns>
        public static DataTable GetAllUnReadMessages()
        {

            // isnull counts a NULL Recieved as unread here, while the per-recipient queries test
            // Recieved=0 directly. This covers all recipients, and the left join keeps messages
            // whose sender has no USERINFO row, with FromUserName null.
            string sql = @"select b.NAME as FromUserName,a.MessageID,a.ToUserID,a.Type,a.Title,a.[Message],a.Recieved,a.SendTime from [Message] a
                               left join USERINFO b on b.USERID=a.FromUserID  where isnull( Recieved,0)=0 ";
            IDBHelper helper = DBUtil.GetInstance();
            DataTable table = new DataTable();
            helper.Fill(table, sql);
            return table;
        }

        public static DataTable GetNoread(string UserID)
        {
            // Unread messages for one recipient, newest SendTime first. The left join keeps
            // messages from senders missing in USERINFO.
            string sql = "select b.NAME as FromUserName,a.MessageID,a.Type,a.Title,a.Message,a.Recieved,a.SendTime from Message a left join USERINFO b on b.USERID=a.FromUserID  where a.ToUserID=@UserID and Recieved=0 order by a.SendTime desc";
            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] parms = new DbParameter[] { helper.MakeInParam("UserID", UserID) };
            DataTable table = new DataTable();
            helper.Fill(table, sql, parms);
            return table;
        }

        public static DataTable GetAllMessage(string UserID)
        {
            // Every message for the recipient, read or not, newest first.
            string sql = "select b.NAME as FromUserName,a.MessageID,a.Type, a.Title,a.Message,a.Recieved,a.SendTime from [Message] a left join USERINFO b on b.USERID=a.FromUserID  where a.ToUserID=@UserID order by a.SendTime desc";
            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] parms = new DbParameter[] { helper.MakeInParam("UserID", UserID) };
            DataTable table = new DataTable();
            helper.Fill(table, sql, parms);
            return table;
        }

        public static DataTable GetDetails(string messgaeID, string userID)
        {
            // Both joins are inner and the filter is on the recipient, so a row comes back only
            // when userID is the message's recipient and both users exist. Otherwise the returned
            // table has the columns but no rows.
            string sql = @"select u1.NAME as fromname,u2.name as toname, m.Title,m.Message,m.SendTime,m.MessageID from Message m inner join USERINFO u1 on m.FromUserID =u1.USERID inner join USERINFO u2 on m.ToUserID =u2.USERID where u2.USERID =@userID and m.MessageID=@messageID";
            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] parms = new DbParameter[] { helper.MakeInParam("userID", userID), helper.MakeInParam("messageID", messgaeID) };
            DataTable table = new DataTable();
            helper.Fill(table, sql, parms);
            DataTable details = new DataTable();
            details.Columns.Add("fromname");
            details.Columns.Add("toname");
            details.Columns.Add("title");
            details.Columns.Add("message");
            details.Columns.Add("sendtime");
            details.Columns.Add("messageID");
            foreach (DataRow dr in table.Rows)
            {
                DataRow detailRow = details.NewRow();
                detailRow["fromname"] = dr["fromname"];
                detailRow["toname"] = dr["toname"];
                // Title, Message, SendTime and MessageID are copied into lower-case column names,
                // which callers of all three detail readers rely on.
                detailRow["title"] = dr["Title"];
                detailRow["message"] = dr["Message"];
                detailRow["sendtime"] = dr["SendTime"];
                detailRow["messageID"] = dr["MessageID"];
                details.Rows.Add(detailRow);
            }
            return details;
        }

        public static void SetRead(string messageid)
        {
            // Marks one message read without checking who its recipient is.
            string sql = "update Message set Recieved=1 where MessageID=@messageid";
            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] parms = new DbParameter[] { helper.MakeInParam("messageid", messageid) };
            helper.ExecuteNonQuery(sql, parms);
        }

        public static void SetSomeRead(string messageid)
        {
            // Uses the same trailing-comma format as del: '4,9,' marks 4 and 9.
            string[] idStr = messageid.Substring(0, messageid.LastIndexOf(',')).Split(',');
            foreach (string id in idStr)
            {
                string sql = "update Message set Recieved=1 where MessageID=@messageid";
                IDBHelper helper = DBUtil.GetInstance();
                DbParameter[] parms = new DbParameter[] { helper.MakeInParam("messageid", id) };
                helper.ExecuteNonQuery(sql, parms);
            }
        }

        public static void SetAllRead(string Userid)
        {
            // Marks every message to the user as read, including ones already read.
            string sql = "update Message set Recieved=1 where ToUserID=@userID";
            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] parms = new DbParameter[] { helper.MakeInParam("userID", Userid) };
            helper.ExecuteNonQuery(sql, parms);
        }

        public static DataTable NextDetail(string userID, string messageID)
        {
            // Returns one message for the same recipient with a MessageID greater than the given
            // one, or an empty table when there is none. The result is reshaped the same way as in
            // GetDetails.
            string sql = @"select top 1 u1.NAME as fromname,u2.name as toname, m.Title,m.Message,m.SendTime,m.MessageID from Message m inner join USERINFO u1 on m.FromUserID =u1.USERID inner join USERINFO u2 on m.ToUserID =u2.USERID where u2.USERID =@userID and m.MessageID>@messageID ";
            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] parms = new DbParameter[] { helper.MakeInParam("userID", userID), helper.MakeInParam("messageID", messageID) };
            DataTable table = new DataTable();
            helper.Fill(table, sql, parms);
            DataTable details = new DataTable();
            details.Columns.Add("fromname");
            details.Columns.Add("toname");
            details.Columns.Add("title");
            details.Columns.Add("message");
            details.Columns.Add("sendtime");
            details.Columns.Add("messageID");
            foreach (DataRow dr in table.Rows)
            {
                DataRow detailRow = details.NewRow();
                detailRow["fromname"] = dr["fromname"];
                detailRow["toname"] = dr["toname"];
                detailRow["title"] = dr["Title"];
                detailRow["message"] = dr["Message"];
                detailRow["sendtime"] = dr["SendTime"];
                detailRow["messageID"] = dr["MessageID"];
                details.Rows.Add(detailRow);
            }
            return details;
        }

        public static DataTable BackDetail(string userID, string messageID)
        {
            // Descending order picks the nearest lower MessageID. For example, from 15, with the
            // recipient holding 9, 12 and 20, it returns 12.
            string sql = @"select top 1 u1.NAME as fromname,u2.name as toname, m.Title,m.Message,m.SendTime,m.MessageID from Message m inner join USERINFO u1 on m.FromUserID =u1.USERID inner join USERINFO u2 on m.ToUserID =u2.USERID where u2.USERID =@userID and m.MessageID<@messageID order by m.MessageID desc ";
            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] parms = new DbParameter[] { helper.MakeInParam("userID", userID), helper.MakeInParam("messageID", messageID) };
            DataTable table = new DataTable();
            helper.Fill(table, sql, parms);
            DataTable details = new DataTable();
            details.Columns.Add("fromname");
            details.Columns.Add("toname");
            details.Columns.Add("title");
            details.Columns.Add("message");
            details.Columns.Add("sendtime");
            details.Columns.Add("messageID");
            foreach (DataRow dr in table.Rows)
            {
                DataRow detailRow = details.NewRow();
                detailRow["fromname"] = dr["fromname"];
                detailRow["toname"] = dr["toname"];
                detailRow["title"] = dr["Title"];
                detailRow["message"] = dr["Message"];
                detailRow["sendtime"] = dr["SendTime"];
                detailRow["messageID"] = dr["MessageID"];
                details.Rows.Add(detailRow);
            }
            return details;
        }

        public static void AddMessage(string from, string to, int type, string Title, string message, int Recieved = 0)
        {
            // SendTime comes from the application's DateTime.Now, not the database clock. Recieved
            // defaults to 0, so new messages count as unread.
            string sql = "insert into Message(FromUserID,ToUserID,Type, Title,Message,Recieved,SendTime) values(@FromUserID,@ToUserID,@Type,@Title,@Message,@Recieved,@SendTime)";
            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] parms = new DbParameter[] { helper.MakeInParam("FromUserID", from),helper.MakeInParam("ToUserID", to), helper.MakeInParam("Type", type),
                                                     helper.MakeInParam("Title", Title),helper.MakeInParam("Message", message),helper.MakeInParam("Recieved", Recieved),helper.MakeInParam("SendTime", DateTime.Now)};
            helper.ExecuteNonQuery(sql, parms);
        }
    }
}
