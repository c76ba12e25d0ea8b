/*
 * Plain holder for raw group text and its start and end lines.
 */
namespace Nature.BLL
{
    public class LegacyGroup
    {        
        public int StartLine;
        public int endLine;
        public string GroupRaw;

    }
}
