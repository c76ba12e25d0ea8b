/*
 * Holds the four strings practiceid, selcount, problemscore and typetotal, set together by the
 * constructor and readable or replaceable through matching properties; any numeric use needs a
 * parse by the caller.
 */
namespace Nature.BLL
{
   public  class ArrayListTemp
    {
        private string practiceid;

        private string selcount;

        private string problemscore;

        private string typetotal;
       /// <summary>
       /// No argument is checked, so nulls are stored as given.
       /// </summary>
       public  ArrayListTemp(string PracticeID,string selCount,string problemScore,string TypeTotal)
        {
            practiceid = PracticeID;
            selcount = selCount;
            problemscore = problemScore;
            typetotal = TypeTotal;
        }
       public string Practiceid
       {
           set { practiceid = value; }
           get { return practiceid; }
       }
       public string Selcount
       {
           set { selcount = value; }
           get { return selcount; }
       }
       public string Problemscore
       {
           set { problemscore = value; }
           get { return problemscore; }
       }
       public string Typetotal
       {
           set { typetotal = value; }
           get { return typetotal; }
       }
    }
}
