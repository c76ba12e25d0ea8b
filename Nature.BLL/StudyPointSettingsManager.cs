/*
 * Holds the study point type keys ("Paper", "Resource", "Questionnaire") and their display labels.
 * It also passes saving, loading and deleting of settings to StudyPointSettingsService; settings
 * are addressed by a study type string plus an item id.
 */
using System.Collections.Generic;
using Nature.Model;
using Nature.DAL;

namespace Nature.BLL
{
    public class StudyPointSettingsManager
    {
        /// <summary>
        /// The three type keys are public static and writable, and CreditDic reads them when the
        /// class is initialised, so reassigning a key later leaves the dictionary unchanged.
        /// </summary>
        public static string Paper = "Paper";
        public static string Resource = "Resource";
        public static string Questionnaire = "Questionnaire";
        public static Dictionary<string, string> CreditDic = new Dictionary<string, string>
           {
               {Paper,"考试"},
               {Resource,"资源"},
               {Questionnaire,"问卷"}
           };
        public static bool SaveStudyPointSettings(StudyPointSettings StudyPoint)
        {
            return StudyPointSettingsService.SaveStudyPointSettings(StudyPoint);
        }

        /// <summary>
        /// Looks up the settings for one item by its study type key and id.
        /// </summary>
        public static StudyPointSettings GetStudyPointSettings(string studyType,int id)
        {
            return StudyPointSettingsService.GetStudyPointSettings(studyType, id);
        }
        public static bool DelStudyPointSettings(string studyType,int id)
        {
            return StudyPointSettingsService.DelStudyPointSettings(studyType,id);
        }




    }
}
