namespace Nature.Model
{
    /// <summary>
    /// 题目类型（与试卷 XML 中 TYPE 的值一致）
    /// </summary>
    public enum QuestionType
    {
        /// <summary>
        /// 问答题（带采分点）
        /// </summary>
        SpecialProblem = 1,
        /// <summary>
        /// 判断题
        /// </summary>
        TrueOrFalse = 2,
        /// <summary>
        /// 填空题
        /// </summary>
        FillBlank = 3,
        /// <summary>
        /// 单选题
        /// </summary>
        MultipleChoice = 4,
        /// <summary>
        /// 多选题
        /// </summary>
        MultipleCorrection = 5,
        /// <summary>
        /// 阅读理解（组题）
        /// </summary>
        ReadComplete = 6,
        /// <summary>
        /// 是非判断题
        /// </summary>
        ImageOption = 7,
        /// <summary>
        /// 操作题
        /// </summary>
        Diagram = 8,
        /// <summary>
        /// 程序题
        /// </summary>
        CompletionOfTheProgram = 9,
        /// <summary>
        /// 打字题
        /// </summary>
        Custom = 10
    }
}
