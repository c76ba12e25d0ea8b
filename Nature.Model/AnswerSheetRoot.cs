/*
 * Serializable container for a list of Answersheet items. The constructor starts it with an empty
 * list, so the property is non-null until a caller assigns null.
 */
using System;
using System.Collections.Generic;


namespace Nature.Model
{
    /// <summary>
    /// 答题卡列表
    /// </summary>
    [Serializable]
    public class AnswersheetRoot
    {
        private List<Answersheet> _answersheetList;

        //构造函数
        public AnswersheetRoot()
        {
            AnswersheetList = new List<Answersheet>();
        }

        /// <summary>
        /// 答题卡列表
        /// </summary>
        public List<Answersheet> AnswersheetList
        {
            get { return _answersheetList; }
            set { _answersheetList = value; }
        }
    }
}
