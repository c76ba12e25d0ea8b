/*
 * Carries one problem's identifiers, text parts, keys and numeric feature values as public fields,
 * with no behaviour of its own.
 */
using System.Collections.Generic;
namespace Nature.BLL
{
	public class ProblemModel
	{
		public int LegacyProblemID;
		public int problemID;
		public int GroupStartLine;
		public int problemGroupID;
		public string[] Subs;
		public string key;
		public string[] Keys;
		public string Main = string.Empty;
		public string Description;
		public Dictionary<int, double> featureValues = new Dictionary<int, double>();
		/// <summary>
		/// Keyed like featureValues, but each key holds a list of values.
		/// </summary>
		public Dictionary<int, List<double>> featureValues_Multi = new Dictionary<int, List<double>>();
		public bool ExistError;
		public int ContentID;
		public string ContentIDs;
		public string ContentName;
	}
}
