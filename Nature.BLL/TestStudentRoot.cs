/*
 * Wrapper object whose only content is a list of TestStudent records, exposed through a read-write
 * property.
 */
using System.Collections.Generic;
using Nature.Common;
using Nature.DAL;
using Nature.Model;

namespace Nature.BLL
{
    public class TestStudentRoot
    {
        //最外层的实体
        private List<TestStudent> _teststudentList;

        public TestStudentRoot()
        {
            // Starts with an empty list, so TestStudentList is non-null until a caller sets it.
            this.TestStudentList = new List<TestStudent>();
        }

        /// <summary>
        /// 考生的考试信息
        /// </summary>
        public List<TestStudent> TestStudentList
        {
            get
            {
                return _teststudentList;
            }
            set
            {
                _teststudentList = value;
            }
        }
    }
}
