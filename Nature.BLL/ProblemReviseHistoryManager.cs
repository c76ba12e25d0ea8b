/*
 * Passes a problem ID to the data layer and returns its revision history list unchanged.
 */
using System.Collections.Generic;
using Nature.DAL;
using Nature.Model;

namespace Nature.BLL
{
	public class ProblemReviseHistoryManager
	{
		public static List<ProblemReviseHistory> GetProblemHistory(int problemID)
		{
			return ProblemReviseHistoryService.GetProblemHistory(problemID);
		}

	}
}
