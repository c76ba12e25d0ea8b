/*
 * Passes problem extension reads and inserts to ProblemExtService and returns its results
 * unchanged; both bulk reads are marked Obsolete.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Web;

using Nature.Model;
using Nature.DAL;

namespace Nature.BLL
{
	public class ProblemExtManager
	{ 
		public static ProblemExt getProblemExt(int problemID) 
		{
			return ProblemExtService.getProblemExt(problemID);
		}
        public static int AddProblemExt(ProblemExt proExt)
		{
			return ProblemExtService.AddProblemExt(proExt);
		}
        /// <summary>
        /// Obsolete, so any use raises a build warning; getProblemExt reads a single ProblemExt by
        /// problemID.
        /// </summary>
        [Obsolete]
		public static List<int> getProblemExtProIDs() 
		{
			return ProblemExtService.getProblemExtProIDs();
		}
        [Obsolete]
		public static Dictionary<int,ProblemExt> getProblemExtList()
		{
			return ProblemExtService.getProblemExtList();
		}
	}

}
