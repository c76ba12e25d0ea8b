/*
 * Forwards message operations to MessageSend, taking user and message IDs as strings except in
 * GetMessageCount. GetAllUnReadMessages is the only exception to this pass-through: it reads from
 * CacheManager instead. Nothing in this class clears that cache, including after AddMessage or the
 * SetRead methods.
 */
using System;
using System.Data;
using Nature.DAL;
using Nature.Model;
using System.Web;
using Nature.Common;

namespace Nature.BLL
{
    public class MessageManager
    {
        /// <summary>
        /// 返回该用户所有未读消息的总数
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static int GetMessageCount(int userID)
        {
            return MessageSend.GetMessageCount(userID);
        }



        public static void AddMessage(string from, string to, int type, string title, string message)
        {
            // The final argument to MessageSend.AddMessage is always 0 from this class.
            MessageSend.AddMessage(from, to,type, title, message,0);
        }
        public static void AddMessage(string from, string to, string title, string message)
        {
            // Without a type argument, the message is sent with type 0.
            MessageSend.AddMessage(from, to, 0, title, message, 0);
        }

        [Obsolete]
        public static DataTable GetNoRead( string userID)
        {
            return MessageSend.GetNoread(userID);
        }                  

        public static DataTable GetAllMessage(string userID)
        {
            return MessageSend.GetAllMessage(userID);
        }

        public static DataTable GetAllUnReadMessages()
        {
            // Takes no user and comes from CacheManager rather than MessageSend, unlike every
            // other read here.
            return CacheManager.GetCache_AllUnReadMessages();
        }

        

        public static void Del(string messageID)
        {
            MessageSend.del(messageID);
        }
        public static DataTable GetDetails(string MessageID, string userID)
        {
            return MessageSend.GetDetails(MessageID, userID);
        }
        public static void SetRead(string messageid)
        {
             MessageSend.SetRead(messageid);
        }
        public static void SetAllRead(string userid)
        {
            MessageSend.SetAllRead(userid);
        }
        /// <summary>
        /// messageid is passed as one string; how several IDs are written in it is up to
        /// MessageSend.
        /// </summary>
        public static void SetSomeRead(string messageid)
        {
            MessageSend.SetSomeRead(messageid);
        }
        public static DataTable NextDetail(string userID, string messageID)
        {
            // Paired with BackDetail; both take userID before messageID, the reverse of
            // GetDetails.
            return MessageSend.NextDetail(userID, messageID);
        }

        public static DataTable BackDetail(string userID, string messageID)
        {
            return MessageSend.BackDetail(userID, messageID);
        }
    }
}
