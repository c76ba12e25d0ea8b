/*
 * Passes course practice settings through to CoursePracticeSettingService. Each static method
 * forwards its arguments unchanged and returns the service result, so this class holds no state
 * and adds no checks of its own.
 */
using System.Collections.Generic;
using Nature.DAL;
using Nature.Common;
using Nature.Model;
using Nature.Core;
namespace Nature.BLL
{
   public class CoursePracticeSettingManager
   {
       /// <summary>
       /// 增加一条课程练习设定
       /// </summary>
       /// <param name="courseID"></param>
       /// <param name="points"></param>
       /// <param name="deadline"></param>
       /// <param name="During"></param>
       /// <param name="consumptionType"></param>
       /// <returns></returns>
       public static bool AddCoursePracticeSetting(int courseID, decimal points, string deadline, int During, string consumptionType)
       {
           // The field-by-field overload: deadline stays a string and During an int, and neither
           // is parsed or checked at this layer.
           return CoursePracticeSettingService.AddCoursePracticeSetting(courseID, points, deadline, During, consumptionType);
       }
       /// <summary> 
       /// 获得课程练习设定
       /// </summary>
       /// <param name="courseID"></param>
       /// <returns></returns>
       public static CoursePracticeSetting GetCoursePracticeSetting(int courseID, bool loadPracticeArrange,int BranchGroupID)
       {
           return CoursePracticeSettingService.GetCoursePracticeSetting(courseID, loadPracticeArrange,BranchGroupID);
       }
       public static CoursePracticeSetting GetCoursePracticeSetting(int courseID, bool loadPracticeArrange)
       {
           // The overload without a branch group passes 0 as BranchGroupID, so both overloads end
           // at the same three-argument service call.
           return CoursePracticeSettingService.GetCoursePracticeSetting(courseID, loadPracticeArrange, 0);
       }

       public static Dictionary<int, Model.CoursePracticeSetting> GetCoursePracticeSettingByIDs(List<int> courseIDs)
       {
           // The batch form of the lookup: the whole ID list goes to the service in one call, and
           // the service builds the dictionary.
           return CoursePracticeSettingService.GetCoursePracticeSettingByIDs(courseIDs);
       }

       public static bool AddCoursePracticeSetting(CoursePracticeSetting cps)
       {
           // The model-object counterpart of the field-by-field overload; the caller fills in the
           // CoursePracticeSetting itself.
           return CoursePracticeSettingService.AddCoursePracticeSetting(cps);
       }
       /// <summary>
       /// 获取题库总数
       /// </summary>
       /// <param name="courseID"></param>
       /// <returns></returns>
       public static int GetTotalPracticeProblemCount(int courseID)
       {
           return CoursePracticeSettingService.GetTotalPracticeProblemCount(courseID);
       }

   }
}
