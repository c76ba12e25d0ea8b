/*
 * Declares an internal class, PaperPreiewCreator, that holds no members.
 */
using Nature.DAL.Util;
using Nature.Common;
using Nature.Common.Export;

namespace Nature.BLL.Export
{
    class PaperPreiewCreator
    {
    }
}
