/*
 * Plain data holder for one course chapter row; the page code links chapters into a tree through
 * ParentContentId, where 0 marks a top-level chapter, and reads ProblemCount and Level into tree
 * nodes.
 */
using System;

namespace Nature.Model
{
    /// <summary>
    /// 课程章节
    /// </summary>
    public class CONTENT
    {
        public int ContentID { get; set; }
        public int CourseID { get; set; }
        public string Name { get; set; }
        public string Name2 { get; set; }
        public string Description { get; set; }
        public int ParentContentId { get; set; }
        public int Level { get; set; }
        public int Sort { get; set; }
        public bool IsLeaf { get; set; }
        public int ProblemCount { get; set; }
        public DateTime Lastupdated { get; set; }
    }
}
