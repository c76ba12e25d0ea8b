/*
 * Static business-layer calls for problem groups. Each one passes its arguments straight to
 * PROBLEMGROUPService and returns the service's result unchanged, except GetProblemHierarchy,
 * which turns a group's problem IDs into an XML string. No state is kept, so the calls can be made
 * in any order.
 */
namespace Nature.BLL
{
    using Nature.DAL;
    using Nature.Model;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Xml;

    public class PROBLEMGROUPManager
    {
        /// <summary>
        /// The Obsolete message points callers to GetProblemGroup(int) and says the Preamble
        /// returned here is not HTML-decoded, while that method returns decoded text.
        /// </summary>
        [Obsolete("请使用GetProblemGroup(int goupid)。注:此方式获取的Preamble没有Html解码，而请使用此方式获取的是解码后的文本") ]
        public static List<PROBLEMGROUP> GetAllProblemGroups()
        {
            return PROBLEMGROUPService.GetAllProblemGroups();
        }

        public static PROBLEMGROUP GetProblemGroup(int goupid)
        {
            return PROBLEMGROUPService.GetProblemGroup(goupid);
        }

        /// <summary>
        /// This is obsolete as a warning only (error flag false) and points to GetAllProblemGroups,
        /// which is itself obsolete.
        /// </summary>
        [Obsolete("请使用GetAllProblemGroups", false)]
        public static DataTable GetProblemGroupTable()
        {
            return PROBLEMGROUPService.GetProblemGroupTable();
        }

        /// <summary>
        /// PROBLEMInput.SyncProblems stores the returned int as the new group's target ID.
        /// </summary>
        public static int AddProblemGroup(PROBLEMGROUP group)
        {
            return PROBLEMGROUPService.AddProblemGroup(group);
        }

        public static bool DelProblemGroup(int groupid)
        {
            return PROBLEMGROUPService.DelProblemGroup(groupid);
        }

        public static bool ModifyProblemGroup(PROBLEMGROUP group)
        {
            return PROBLEMGROUPService.ModifyProblemGroup(group);
        }

        public static List<int> GetProblemIDsInGroup(int groupid)
        {
            return PROBLEMGROUPService.GetProblemIDsInGroup(groupid);
        }

        /// <summary>
        /// 根据题组ID获取题组下的试题层次
        /// </summary>
        /// <param name="problemGroupID"></param>
        /// <returns></returns>
        public static string GetProblemHierarchy(int problemGroupID)
        {
            // Example: service IDs 5 and 9 give <PROBLEMS><PROBLEM ID="5" /><PROBLEM ID="9"
            // /></PROBLEMS>, in list order. A group with no problems gives <PROBLEMS></PROBLEMS>.
            List<int> problemIDs = PROBLEMGROUPService.GetProblemIDsInGroup(problemGroupID);
            //创建XML文档
            XmlDocument docXml = new XmlDocument();
            docXml.LoadXml("<PROBLEMS></PROBLEMS>");
            foreach (int problemID in problemIDs)
            {
                //创建一个元素
                XmlElement xmlElement = docXml.CreateElement("PROBLEM");
                xmlElement.SetAttribute("ID", problemID.ToString());
                docXml.DocumentElement.AppendChild(xmlElement);
            }
            return docXml.OuterXml;
        }
    }
}
