/*
 * Records which modules a branch group has, with one int each for App, Study, Paper, Exam,
 * Problem, Score and Questionnaire. It also holds the branch's name, code and organization and an
 * optional expiration date.
 */
using System;

namespace Nature.Model
{
    /// <summary>
    /// 分公司开通的模块
    /// </summary>
    public class Branch_Modules
    {
        public int BranchGroupID { get; set; }
        public string BranchName { get; set; }
        public string BranchCode { get; set; }
        public string Organization { get; set; }
        public int App { get; set; }
        public int Study { get; set; }
        public int Paper { get; set; }
        public int Exam { get; set; }
        public int Problem { get; set; }
        public int Score { get; set; }
        public int Questionnaire { get; set; }
        public DateTime? ExpirationDate { get; set; }
    }
}
