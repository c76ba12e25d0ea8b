/*
 * Exposes resource record operations as static methods, most of which hand their arguments to
 * ResourcesRecordService and return its result. Both add overloads also clear the cache entry
 * keyed "resources_" plus the course ID. The course ID is found from the record's category, and
 * GetResourcesByCourseID reads its data through CacheManager. The out-parameter add overload also
 * raises the matching course's in-memory ResourceCount and writes an upload log. The two-argument
 * delete, the batch delete and the move first write a user log entry with the session's
 * LoginUserID and the client address, then call the service. Every other method is a bare
 * pass-through with no cache, count or log side effects.
 */
using System;
using System.Collections.Generic;
using Nature.Model;
using Nature.DAL;
using Nature.Common;
using System.Data;

namespace Nature.BLL
{
	/// <summary>
	/// 资源业务逻辑类
	/// </summary>
	public class ResourcesRecordManager
	{
		/// <summary>
		/// 新增一个资源，并将新的FileID写回资源对象
		/// </summary>
		/// <param name="record"></param>
		/// <returns></returns>
		public static bool AddResourcesRecord(ResourcesRecord record)
		{
			int fileID;
			// The service reports success as the return value and always assigns fileID through
			// the out parameter, so it can be read below without a check.
			var ret = ResourcesRecordService.AddResourcesRecord(record, out fileID);
			// Writes the new ID onto the caller's object whatever ret is, so callers can use
			// record.Fileid right after adding.
			record.Fileid = fileID;
			//---删除课程资源缓存
			var courseid = CONTENTManager.GetCourseID(record.Categoryid);
			// Removes the course's cached resource list even if the add failed. For a category
			// whose course is 12, the key is "resources_12".
			CacheManager.Remove("resources_" + courseid);
			return ret;
		}


		/// <summary>
		/// 新增一个资源
		/// </summary>
		/// <param name="record"></param>
		/// <param name="outFileid"></param>
		public static bool AddResourcesRecord(ResourcesRecord record, out int outFileid)
		{
			// Same insert as the one-argument overload; outFileid receives the new ID and is also
			// copied onto the record.
			var ret = ResourcesRecordService.AddResourcesRecord(record, out outFileid);
			record.Fileid = outFileid;
			//--删除课程资源缓存
			var categoryid = record.Categoryid;
			var courseid = CONTENTManager.GetCourseID(categoryid);
			// Clears the cached per-course list so a later GetResourcesByCourseID does not miss
			// the new record.
			CacheManager.Remove("resources_" + courseid);
			//--重要资源个数+1
			var course = COURSEManager.GetAllCourses().Find(c_temp => c_temp.CourseID == courseid);
			if (course != null) course.ResourceCount += 1;
			//---添加用户日志记录
			var userID = 0;
			// Outside a web request the user ID stays 0. Inside one, a missing LoginUserID entry
			// also gives 0, because Convert.ToInt32 turns null into 0.
			if (System.Web.HttpContext.Current != null)
			{
				userID = System.Convert.ToInt32(System.Web.HttpContext.Current.Session["LoginUserID"]);
			}
			//--记录上传资源日志
			USERLOGManager.InsertUserLog(userID, DateTime.Now, System.Web.HttpContext.Current != null ? System.Web.HttpContext.Current.Request.UserHostAddress : string.Empty, new Action("Upload_Resource", "上传资源", 0), "上传资源[" + record.Filename + "],id:" + outFileid + "。");

			// The cache removal, count increment and upload log have all run by now, whether or
			// not the service reported success.
			return ret;
		}

		/// <summary>
		/// 获取指定资源的父节点集合
		/// </summary>
		/// <param name="categoryid"></param>
		public static List<ResourcesRecord> GetFileParents(int categoryid)
		{
			// Despite the parameter name, the category ID is what is sent to the service here.
			return ResourcesRecordService.GetFileParents(categoryid);
		}


		/// <summary>
		/// 获取全部资源
		/// </summary>
		/// <returns></returns>
		public static List<ResourcesRecord> GetFileList(int categoryid)
		{
			// Filters by category only; for one level of the tree use GetFileChildren instead.
			return ResourcesRecordService.GetFileList(categoryid);
		}

		public static DataTable GetALLFileTable()
		{
			return ResourcesRecordService.GetALLFileTable();
		}



		/// <summary>
		/// 获取指定章节下的资源
		/// </summary>
		/// <param name="contentID"></param>
		/// <returns></returns>
		public static List<ResourcesRecord> GetFileListByContentID(int contentID)
		{
			// Returns the list for one content ID; GetResourcesByContentIDs and the string
			// overloads take a set of content IDs as one string.
			return ResourcesRecordService.GetFileListByContentID(contentID);
		}

		/// <summary>
		/// 获取和内容ID相关的资源
		/// </summary>
		/// <returns></returns>
		public static DataTable getAllContentResources()
		{
			return ResourcesRecordService.getAllContentResources();
		}

		/// <summary>
		/// 获取和课程所有内容ID相关的资源,暂时确定只用于当前专业条件下相关的资源返回
		/// </summary>
		/// <returns></returns>
		public static DataTable GetResourcesByContentIDs(string contentIDs, int studentUserID)
		{
			// The student user ID travels to the service alongside the content IDs, so results can
			// differ per user.
			return ResourcesRecordService.GetResourcesByContentIDs(contentIDs, studentUserID);
		}


		/// <summary>
		/// 获取指定节点的子集合
		/// </summary>
		/// <param name="parentID"></param>
		/// <param name="categoryid"></param>
		/// <returns></returns>
		/// <remarks>
		///     parentID=0时，返回categoryid下的根节点
		///		parentID>0时，返回对应节点的下一级子节点
		/// </remarks>
		public static List<ResourcesRecord> GetFileChildren(int parentID, int categoryid)
		{
			// Passes 0 as the file type, which makes this the same call as the three-argument
			// overload with fileTypeID 0.
			return ResourcesRecordService.GetFileChildren(parentID, categoryid, 0);
		}

		/// <summary>
		/// 获取课件总量
		/// </summary>
		/// <returns></returns>
		public static DataTable GetCoursewareTotal()
		{
			return ResourcesRecordService.GetCoursewareTotal();
		}
		/// <summary>
		/// 获取完成的课件总量
		/// </summary>
		/// <returns></returns>
		public static DataTable GetFinishedCoursewareTotal(int userID)
		{
			// Takes a user ID, so the finished count is per user, unlike GetCoursewareTotal, which
			// takes no arguments.
			return ResourcesRecordService.GetFinishedCoursewareTotal(userID);
		}
		/// <summary>
		/// 返回指定课程下的所有资源
		/// </summary>
		/// <param name="courseID"></param>
		/// <returns></returns>
		public static List<ResourcesRecord> GetResourcesByCourseID(int courseID)
		{
			// Served from CacheManager rather than the service, so what it returns depends on that
			// cache. Both add overloads drop this course's entry; modify, rename, delete and move
			// here leave it in place.
			return CacheManager.GetCache_Resources(courseID);
		}

		/// <summary>
		/// 获取指定节点的子集合
		/// </summary>
		/// <param name="parentID"></param>
		/// <param name="categoryid"></param>
		/// <param name="fileTypeID"></param>
		/// <returns></returns>
		/// <remarks>
		///     parentID=0时，返回categoryid下的根节点
		///		parentID>0时，返回对应节点的下一级子节点
		/// </remarks>
		public static List<ResourcesRecord> GetFileChildren(int parentID, int categoryid, int fileTypeID)
		{
			return ResourcesRecordService.GetFileChildren(parentID, categoryid, fileTypeID);
		}


		/// <summary>
		/// [新增] 获取在指定树节点下子节点的总数
		/// </summary>
		/// <param name="categoryid">课程分类目录</param>
		/// <param name="parentid">父节点ID[为0查所有根节点]</param>
		/// <returns></returns>
		public static int GetFileChildrenCount(int categoryid, int parentid)
		{
			// The argument order is category then parent, the reverse of GetFileChildren; a parent
			// of 0 counts root nodes.
			return ResourcesRecordService.GetFileChildrenCount(categoryid, parentid);
		}

		/// <summary>
		/// 获取指定资源记录的父节点
		/// </summary>
		/// <param name="childID"></param>
		/// <param name="categoryid"></param>
		/// <returns></returns>
		public static ResourcesRecord GetFileParentRecord(int childID, int categoryid)
		{
			return ResourcesRecordService.GetFileParentRecord(childID, categoryid);
		}


		/// <summary>
		/// 获取一条资源记录
		/// </summary>
		/// <param name="fileid"></param>
		/// <returns></returns>
		public static ResourcesRecord GetResourcesRecord(int fileid)
		{
			// Reads a single record by file ID directly from the service, not from the per-course
			// cache.
			return ResourcesRecordService.GetResourcesRecord(fileid);
		}


		/// <summary>
		/// 获得指定目录和父ID下的资源文件集合
		/// 如果父ID等于0，则查找所有根节点
		///</summary>
		///<param name="parentid"></param>
		///<param name="categoryid"></param>
		[Obsolete]
		public static List<ResourcesRecord> GetResourcesRecordList(int categoryid, int parentid, int start, int limit, out int count)
		{
			// Kept for existing callers; the out count is filled by the service.
			return ResourcesRecordService.GetResourcesRecordList(categoryid, parentid, start, limit, out count);
		}

		public static List<ResourcesRecord> GetResourcesRecordList(string contentids, int start, int limit, out int count)
		{
			// Chosen over the obsolete overload by its string first argument of content IDs
			// instead of category and parent IDs.
			return ResourcesRecordService.GetResourcesRecordList(contentids, start, limit, out count);
		}

		public static DataTable GetResourcesRecordTable(string contentids, int userid)
		{
			return ResourcesRecordService.GetResourcesRecordTable(contentids, userid);
		}

		public static List<ResourcesRecord> GetResourcesRecordList(int courseid, int start, int limit, out int count)
		{
			// Overload keyed by course ID; it reads from the service, not from the cache that
			// GetResourcesByCourseID uses.
			return ResourcesRecordService.GetResourcesRecordList(courseid, start, limit, out count);
		}

		/// <summary>
		/// 根据资源ID集合获取资源
		/// </summary>
		/// <param name="fileIDs"></param>
		public static List<ResourcesRecord> GetFileListByFileIDs(string fileIDs)
		{
			return ResourcesRecordService.GetFileListByFileIDs(fileIDs);
		}

		/// <summary>
		/// 根据章节取资源排序的最大数值
		/// </summary>
		/// <param name="contentID"></param>
		/// <returns></returns>
		public static int GetMaxSortByContentID(int contentID)
		{
			// Returns whatever maximum the service computes for the content ID; callers appending
			// a resource can build the next sort value from it.
			return ResourcesRecordService.GetMaxSortByContentID(contentID);
		}

		/// <summary>
		/// 根据指定章节ID和搜索关键词，搜索该课程下的相关资源
		/// </summary>
		/// <param name="contentids">课程下的全部章节</param>
		/// <param name="searchName">搜索</param>
		/// <returns></returns>
		public static List<ResourcesRecord> GetResourcesRecordList(string contentids, string searchName)
		{
			return ResourcesRecordService.GetResourcesRecordList(contentids, searchName);
		}

		/// <summary>
		/// 根据指定课程章节ID，该章节下的全部资源
		/// </summary>
		/// <param name="categoryid"></param>
		/// <param name="contentids"></param>
		/// <returns></returns>
		public static List<ResourcesRecord> GetResourcesRecordList(int categoryid, string contentids, int userid)
		{
			// Same method name as the search overload, but an int first argument and a user ID
			// select this variant.
			return ResourcesRecordService.GetResourcesRecordList(categoryid, contentids, userid);
		}

		public static DataTable GetResourcesRecordTable(int categoryid, int parentid)
		{
			return ResourcesRecordService.GetResourcesRecordTable(categoryid, parentid);
		}

		public static DataTable GetDataTableByContentid(int contentid)
		{
			return ResourcesRecordService.GetDataTableByContentid(contentid);
		}

		public static DataTable GetDataTableByFileIDs(string fileIDs)
		{
			return ResourcesRecordService.GetDataTableByFileIDs(fileIDs);
		}

		/// <summary>
		/// 重命名资源节点
		/// </summary>
		/// <param name="fileid"></param>
		public static bool RenameResourceRecord(int fileid, string newName)
		{
			// Changes only the name through the service; no log is written and the per-course
			// cache entry is not cleared.
			return ResourcesRecordService.RenameResourceRecord(fileid, newName);
		}

		/// <summary>
		/// 修改资源记录
		/// </summary>
		/// <param name="record"></param>
		public static bool ModifyResourcesRecord(ResourcesRecord record)
		{
			// Writes the whole record through the service without touching the "resources_" cache
			// entry that the add methods remove.
			return ResourcesRecordService.ModifyResourcesRecord(record);
		}

		public static bool ModifyResourcesRecordStudyDuration(int fileID, int studyDuration)
		{
			// Updates a single field by file ID; the record object and cache are untouched.
			return ResourcesRecordService.ModifyResourcesRecordStudyDuration(fileID, studyDuration);
		}
		public static bool ModifyResourcesRecordisDownloadStatus(int fileID, bool downStatus)
		{
			// Same pattern as the other single-field updates: only the file ID and new value reach
			// the service.
			return ResourcesRecordService.ModifyResourcesRecordisDownloadStatus(fileID, downStatus);
		}

		public static bool ModifyResourcesRecordisShowProgress(int fileID, int Status)
		{
			// The status is an int here, unlike the bool used for the download flag.
			return ResourcesRecordService.ModifyResourcesRecordisShowProgress(fileID, Status);
		}
		/// <summary>
		/// 解决外部视频资源的镜像地址问题
		/// </summary>
		/// <param name="fileID"></param>
		/// <returns></returns>
		public static bool ModifyResourcesRecordMirrorUrl(int fileID, string mirrorUrl1)
		{
			// Only the first mirror URL field is set by this call.
			return ResourcesRecordService.ModifyResourcesRecordMirrorUrl(fileID, mirrorUrl1);
		}
		/// <summary>
		/// 删除指定资源
		/// </summary>
		/// <param name="fileID"></param>
		/// <returns></returns>
		public static bool DelResourcesRecord(int fileID)
		{
			// This single-ID overload writes no user log, unlike the contentid and batch overloads
			// below.
			return ResourcesRecordService.DelResourcesRecord(fileID);
		}

		public static bool DelResourcesRecord(int contentid, int fileID)
		{
			//--- 记录删除资源日志 ---

			var userID = 0;
			if (System.Web.HttpContext.Current != null)
			{
				// When Session is null, an error is logged and the user ID stays 0, so the user
				// log below still runs with user 0.
				if (System.Web.HttpContext.Current.Session != null)
					userID = System.Convert.ToInt32(System.Web.HttpContext.Current.Session["LoginUserID"]);
				else
					Logger.Log(Logger.LEVEL.ERROR, "ResourcesRecordManager.DelResourcesRecord", "Session is null");
			}
			// The log entry is written before the delete and whatever its outcome; with no current
			// request the address is an empty string.
			USERLOGManager.InsertUserLog(userID, DateTime.Now, System.Web.HttpContext.Current != null ? System.Web.HttpContext.Current.Request.UserHostAddress : string.Empty, new Action("Delete_Resource", "删除资源", 0), "删除多个资源,id:" + fileID + "。");
			// Passes both the content ID and the file ID to the service.
			return ResourcesRecordService.DelResourcesRecord(contentid, fileID);
		}
		/// <summary>
		/// 利用集合fileIDs,批量删除
		/// </summary>
		/// <param name="fileIDs"></param>
		/// <returns></returns>
		/// <remarks>
		///     资源ID集合，可以批量删除资源
		/// </remarks>
		public static bool DelResourcesRecord(string fileIDs)
		{
			//--- 记录删除资源日志 ---
			var userID = 0;
			if (System.Web.HttpContext.Current != null)
			{
				// Reads LoginUserID straight from Session; a missing entry converts to 0.
				userID = System.Convert.ToInt32(System.Web.HttpContext.Current.Session["LoginUserID"]);
			}
			// The fileIDs string goes into the log text exactly as the caller passed it.
			USERLOGManager.InsertUserLog(userID, DateTime.Now, System.Web.HttpContext.Current != null ? System.Web.HttpContext.Current.Request.UserHostAddress : string.Empty, new Action("Delete_Resource", "删除资源", 0), "删除多个资源,id:" + fileIDs + "。");
			// Deletes the whole set in one service call; the log above already records the full ID
			// string.
			return ResourcesRecordService.DelResourcesRecord(fileIDs);
		}


		/// <summary>
		///  更新资源下载次数
		/// </summary>
		/// <param name="fileIDs"></param>
		/// <returns></returns>
		public static bool ModifyResourcesDownLoads(string fileIDs)
		{
			// Takes a set of IDs as one string, so one call updates the download counts of several
			// resources.
			return ResourcesRecordService.ModifyResourcesDownLoads(fileIDs);
		}

		/// <summary>
		///  更新资源长度
		/// </summary>
		/// <param name="_fileID"></param>
		/// <param name="pageCount"></param>
		/// <returns></returns>
		public static bool ModifyResourceLength(int _fileID, int pageCount)
		{
			// The length value is passed as pageCount; the name suggests page counts for paged
			// documents.
			return ResourcesRecordService.ModifyResourceLength(_fileID, pageCount);
		}


		/// <summary>
		/// 资源排序
		/// </summary>
		/// <param name="contentID">章节ID</param>
		/// <param name="fileID">资源ID</param>
		/// <param name="sort">目标位置</param>
		/// <returns></returns>
		public static bool ModifyFileSort(int contentID, int fileID, int sort)
		{
			// sort is the target position within the given content ID.
			return ResourcesRecordService.ModifyFileSort(contentID, fileID, sort);
		}

		/// <summary>
		/// 新加或修改链接资源，外部资源
		/// </summary>
		/// <param name="record"></param>
		/// <returns></returns>
		public static bool AddOrUpdateOuterLink(ResourcesRecord record, out int outFileid)
		{
			// One call covers both insert and update; outFileid receives the resulting ID from the
			// service.
			return ResourcesRecordService.AddOrUpdateOuterLink(record, out outFileid);
		}

		/// <summary>
		/// 统计指定课程ID,所包含的资源数
		/// </summary>
		/// <param name="courseID"></param>
		/// <returns></returns>
		public static int StatCourseResourceCount(int courseID)
		{
			// Counts from the service each time; this does not read or update the in-memory
			// ResourceCount that the add overload increments.
			return ResourcesRecordService.StatCourseResourceCount(courseID);
		}

		/// <summary>
		/// 统计资源数大于0的课程ID集合
		/// </summary>
		/// <returns></returns>
		public static DataTable StatCourseResourceCount()
		{
			// The parameterless overload returns a table instead of a single count.
			return ResourcesRecordService.StatCourseResourceCount();
		}

		/// <summary>
		/// 移动操作：即将指定资源所在章节的contentid改为另一个
		/// </summary>
		/// <param name="fileid"></param>
		/// <param name="old_contentID"></param>
		/// <param name="new_contentID"></param>
		/// <returns></returns>
		public static bool MoveResource(int fileid, int old_contentID, int new_contentID)
		{
			//--- 记录移动资源日志 ---
			var userID = 0;
			if (System.Web.HttpContext.Current != null)
			{
				userID = System.Convert.ToInt32(System.Web.HttpContext.Current.Session["LoginUserID"]);
			}
			// The log entry is written before the move runs, so a failed move still leaves a log
			// entry naming both content IDs.
			USERLOGManager.InsertUserLog(userID, DateTime.Now, System.Web.HttpContext.Current != null ? System.Web.HttpContext.Current.Request.UserHostAddress : string.Empty, new Action("Move_Resource", "移动资源", 0), string.Format("把资源文件id:{0},从章节{1}移动到章节{2}", fileid, old_contentID, new_contentID));
			// Only the content link changes; the cache and course counts are left as they are.
			return ResourcesRecordService.MoveResource(fileid, old_contentID, new_contentID);
		}

		/// <summary>
		/// 统计资源文件类型[不包括文件夹]
		/// </summary>
		public static Dictionary<string, int> GetResourceTypeCountList()
		{
			// Returns the service's dictionary unchanged; its keys are the type names and its
			// values the counts.
			return ResourcesRecordService.GetResourceTypeCountList();
		}

		public static bool updateResourcesUserProgress(int userid, int fileid, int progress)
		{
			// Progress is stored per user and file through the service, with no log entry.
			return ResourcesRecordService.updateResourcesUserProgress(userid, fileid, progress);
		}
		public static DataTable GetResourcesUserTable(int userID)
		{
			// Returns the per-user table that pairs with updateResourcesUserProgress.
			return ResourcesRecordService.GetResourcesUserTable(userID);
		}
	}
}
