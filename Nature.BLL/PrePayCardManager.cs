/*
 * Routes prepaid card lookup, password checks, insertion, listing and deletion to
 * PrePayCardService and returns its results unchanged; card IDs and passwords pass through this
 * layer with no checks.
 */
using System.Collections.Generic;
using Nature.Model;
using Nature.DAL;

namespace Nature.BLL
{
	public class PrePayCardManager
	{
        #region 直接对数据库操作

        //通过卡号获取卡信息
        public static PrePayCard GetPrePayCard(string CardID, string pwd)
        {
            return PrePayCardService.GetPrePayCard(CardID, pwd);
        }

        //插入预付卡
        public static bool InsertPrePayCard(PrePayCard PPCard)
        {
            return PrePayCardService.InsertPrePayCard(PPCard);
        }

       
        //分页获取
        public static List<PrePayCard> GetPrePayCardList(int start, int limit, Dictionary<string, string> searchParams, out int count)
        {
            return PrePayCardService.GetPrePayCardList(start, limit, searchParams, false, out count);
        }
        //取全部
        public static List<PrePayCard> GetPrePayCardList(Dictionary<string, string> searchParams)
        {
            int count;
            // Fetch-all form: start and limit are sent as 0 with the flag true, where the paged
            // overload sends false; the count set by the service is discarded.
            return PrePayCardService.GetPrePayCardList(0, 0, searchParams, true, out count);
        }

        //卡号是否有效
        public static bool CardIsVaild(string cardid)
        { 
            return PrePayCardService.CardIsVaild(cardid);
        }

        //密码是否正确，是否已经使用
        public static bool CheckPwdIsVaild(string cardid, string pwd)
        { 
            // Unlike CardIsVaild, which takes only the card ID, this check also needs the
            // password.
            return PrePayCardService.CheckPwdIsVaild(cardid,pwd);
        }



        //删除预付卡
        public static bool DelPrePaidCard(string Cardstr)
        {
            return PrePayCardService.DelPrePaidCard(Cardstr);
        }

        #endregion
	}
}
