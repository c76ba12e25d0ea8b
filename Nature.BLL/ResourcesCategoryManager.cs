using System.Collections.Generic;
using Nature.Model;
using Nature.DAL;
using System.Data;

namespace Nature.BLL
{
	/// <summary>
	/// 资源库目录业务逻辑类
	/// </summary>
	public class ResourcesCategoryManager
	{
		/// <summary>
		/// 获得全部目录
		/// </summary>
		public static List<ResourcesCategory> GetResourcesCategoryList()
		{
			// Passes straight through to the data layer; no caching or filtering happens here.
			return ResourcesCategoryService.GetResourcesCategoryList();
		}

		/// <summary>
		/// 根据ID获取实体类
		/// </summary>
		/// <param name="categoryID"></param>
		/// <returns></returns>
		public static ResourcesCategory GetResourcesCategoryByID(int categoryID)
		{
			return ResourcesCategoryService.GetResourcesCategoryByID(categoryID);
		}


		/// <summary>
		/// 将指定集合中的FileID所对应的分类获取出来。
		/// </summary>
		/// <returns></returns>
		public static DataTable GetResourcesCategoryTable(string fileIDs)
		{
			// fileIDs is handed to the data layer unchanged as one string, so its format is
			// whatever that layer expects.
			return ResourcesCategoryService.GetResourcesCategoryTable(fileIDs);
		}


		/// <summary>
		/// 添加目录
		/// </summary>
		/// <param name="category"></param>
		/// <returns></returns>
		public static int AddResourcesCategory(ResourcesCategory category)
		{
			// Returns the data layer's result unchanged; unlike adding a resource, this does not
			// clear any course cache.
			return ResourcesCategoryService.AddResourcesCategory(category);
		}


		/// <summary>
		/// 根据目录ID删除目录
		/// </summary>
		/// <param name="categoryid"></param>
		public static bool DelResourcesCategory(int categoryid)
		{
			// Deletes through the data layer only; no user log is written and no cache is cleared
			// here.
			return ResourcesCategoryService.DelResourcesCategory(categoryid);
		}


		/// <summary>
		/// 修改目录名称，描述信息
		/// </summary>
		/// <param name="category"></param>
		public static bool ModifyDelResourcesCategory(ResourcesCategory category)
		{
			// Despite the name, this modifies the category's name and description rather than
			// deleting it.
			return ResourcesCategoryService.ModifyDelResourcesCategory(category);
		}
	}
}
