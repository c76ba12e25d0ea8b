/*
 * Forwards library item operations to LibraryService with no checks or caching: adding, which
 * returns the service's int result, deleting by a string of IDs, modifying, read updates, paged
 * and full listings, and lookups by library or content ID.
 */
using System.Collections.Generic;
using Nature.Model;
using Nature.DAL;
using System.Data;

namespace Nature.BLL
{
	public class LibraryManager
	{

        #region 文库操作函数


        public static int AddLibrary(Library library)
        {
            return LibraryService.AddLibrary(library);
        }

        public static bool DelLibrary(string libraryIDs)
        {
            // libraryIDs is passed through as one string; no parsing is done here.
            return LibraryService.DelLibrary(libraryIDs);
        }

        public static bool ModifyLibrary(Library library)
        {
            return LibraryService.ModifyLibrary(library);
        }

        public static bool ModifyReads(int libraryID)
        {
            return LibraryService.ModifyReads(libraryID);
        }
        public static Library GetLibraryByLibraryID(int libraryID)
        {
            return LibraryService.GetLibraryByLibraryID(libraryID);
        }

        /// <summary>
        /// Paging arguments come start then limit, the opposite order to the
        /// LibraryBrowseRecordManager list methods, so callers must not swap them.
        /// </summary>
        public static List<Library> GetLibrary(int start, int limit, out int count)
        {
            return LibraryService.GetLibrary(start, limit,out count);
        }

        public static List<Library> GetLibrary()
        {
            return LibraryService.GetLibrary();
        }

        public static Library GetLibraryByContentID(int contentID)
        {
            return LibraryService.GetLibraryByContentID(contentID);
        }
        public static DataTable getAllContentLibrary()
        {
            return LibraryService.getAllContentLibrary();
        }
        #endregion 文库操作函数

    }



}
