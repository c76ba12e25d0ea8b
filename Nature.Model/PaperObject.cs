/*
 * Builds a paper as a tree in memory. The root is the paper, its children are question-type
 * partitions, and each partition holds either problems directly or groups that hold problems. Both
 * AddProblem overloads reach partition and group nodes through GetChild, which reuses a node by ID
 * or creates it. Problem nodes are appended on every call, so adding the same problem ID twice
 * gives two nodes.
 */
using System.Collections.Generic;

namespace Nature.Model
{
    /// <summary>
    /// 试卷结构：试卷 → 题型 → 题目（或组题 → 组内题目）
    /// </summary>
    public class PaperObject
    {
        public PaperObject(int id)
        {
            ID = id;
            Children = new List<PaperObject>();
        }

        /// <summary>
        /// 试卷ID、题型ID、组题ID或题目ID
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// 题型下是组题
        /// </summary>
        public bool IsGroup { get; set; }

        /// <summary>
        /// 组内题目按顺序出现
        /// </summary>
        public bool IsSequence { get; set; }

        /// <summary>
        /// 下一级
        /// </summary>
        public List<PaperObject> Children { get; set; }

        /// <summary>
        /// 在题型下加一道题
        /// </summary>
        public void AddProblem(int partitionID, int problemID)
        {
            GetChild(partitionID).Children.Add(new PaperObject(problemID));
        }

        /// <summary>
        /// 在题型的组题下加一道题
        /// </summary>
        public void AddProblem(int partitionID, bool isSequence, int groupID, int problemID)
        {
            PaperObject partition = GetChild(partitionID);
            partition.IsGroup = true;
            // Every call overwrites IsGroup and IsSequence on the partition, so the isSequence
            // from the latest call wins.
            partition.IsSequence = isSequence;
            partition.GetChild(groupID).Children.Add(new PaperObject(problemID));
        }

        private PaperObject GetChild(int id)
        {
            // This is a linear search, and the first child whose ID matches is reused.
            PaperObject child = Children.Find(delegate (PaperObject o) { return o.ID == id; });
            if (child == null)
            {
                child = new PaperObject(id);
                Children.Add(child);
            }
            return child;
        }
    }
}
