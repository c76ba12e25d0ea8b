/*
 * Mutable holder of public fields for one problem group, with no logic; groupMain and ProblemIDs
 * start non-null, and Subs starts null.
 */
using System.Collections.Generic;

namespace Nature.BLL
{
    public class GroupModel
    {
        public string groupMain = string.Empty;//存放题组主句
        public List<int> ProblemIDs = new List<int>();
        public int StartLine;

        public int problemGroupID;
        public string[] Subs;//存放小题

        public int FeaturePartitionID;

        public bool ExistError;
        public GroupModel()
        { }

    };


}
