/*
 * Plain field holder for one parsed problem, with no behaviour; Description and LegacyFeatures
 * start empty rather than null, so callers can add to them without checks.
 */
using System.Collections.Generic;

namespace Nature.BLL
{
    public class LegacyProblem
    {        
        public int startLine;        
        public string PartitionNumber;
        public string ProblemNumber;
        public int LegacyGroupID;
        public int LegacyProblemID;
        public int partitionID;
        public string Question;
        public string Key;

        public string Description = string.Empty;
        public Dictionary<string, string> LegacyFeatures = new Dictionary<string, string>();
    }
}
