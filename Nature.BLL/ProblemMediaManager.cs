/*
 * Static helpers that store problem media through ProblemMediaService and record the media lists a
 * problem or paper uses through PROBLEMService and PAPERService.
 */
using System.Collections.Generic;
using Nature.DAL;
using Nature.Model;

namespace Nature.BLL
{
   public class ProblemMediaManager
    {
       public static bool InsertProblemMedia(string sn, string type, byte[] data)
       {
           return ProblemMediaService.InsertProblemMedia(sn, type, data);
       }

       public static void InsertProblemMediaUsed(int problemid, List<string> imageList)
       {
           // Returns nothing, so a caller gets no success flag from this method or from
           // InsertPaperMediaUsed.
           PROBLEMService.SaveProblemsMedia(problemid, imageList);
       }

       public static void InsertPaperMediaUsed(int paperID, List<string> imageList)
       {
           PAPERService.SavePaperMediaUsed(paperID, imageList);
       }
    }
}
