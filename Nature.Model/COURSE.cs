/*
 * Holds a course record: its code, name and description, its key subject, counts of problems and
 * resources, author, revision, lock state and price. It also stores the creating user, the branch
 * group and the last update time. Subjectsensitive, Multisubject and Locked are ints, not bools.
 */
using System;

namespace Nature.Model
{
    /// <summary>
    /// 课程
    /// </summary>
    public class COURSE
    {
        public int CourseID { get; set; }
        public string CourseCode { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int Subjectsensitive { get; set; }
        public int Multisubject { get; set; }
        public int KeySubjectID { get; set; }
        public string KeySubjectName { get; set; }
        public string Contenthieyarchy { get; set; }
        public int CreateID { get; set; }
        public int BranchGroupID { get; set; }
        public int ProblemCount { get; set; }
        public int ResourceCount { get; set; }
        public string SN { get; set; }
        public int Revision { get; set; }
        public string Author { get; set; }
        public int Locked { get; set; }
        public float Price { get; set; }
        public DateTime Lastupdated { get; set; }
    }
}
