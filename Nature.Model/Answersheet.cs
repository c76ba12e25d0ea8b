/*
 * Holds one student's answer sheet for a paper: the submitted Results text, the score, whether it
 * was scored and passed, and the notes and student comments. It is Serializable so the runtime
 * serializers accept it.
 */
using System;

namespace Nature.Model
{
    /// <summary>
    /// 答题卡
    /// </summary>
    [Serializable]
    public class Answersheet
    {
        public string StudentId { get; set; }
        public int PaperID { get; set; }
        public string StudentName { get; set; }
        public DateTime DataSubmitted { get; set; }
        public string Results { get; set; }
        public int ValID { get; set; }
        public double Score { get; set; }
        public bool Scored { get; set; }
        public bool Passed { get; set; }
        public string Notes { get; set; }
        public string StudentComments { get; set; }
        public int OffLineMode { get; set; }
        public int NoPassed { get; set; }
    }
}
