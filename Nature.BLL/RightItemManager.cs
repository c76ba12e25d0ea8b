using System.Collections.Generic;
using Nature.DAL;
using Nature.Model;

namespace Nature.BLL
{
	/// <summary>
	/// Thin pass-through to the data layer for permission items, with no caching or validation
	/// added here.
	/// </summary>
	public class RightItemManager
	{
		/// <summary>
		/// 获取所有权限
		/// </summary>
		/// <returns></returns>
		public static List<RightItem> GetAllPermissions()
		{
			return RightItemService.GetAllPermissions();
		}

		/// <summary>
		/// 按权限类型获取权限
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		public static List<RightItem> GetAllPermissionsByType(int type)
		{
			return RightItemService.GetAllPermissionsByType(type);
		}

		/// <summary>
		/// 获取一个权限明细
		/// </summary>
		/// <param name="itemID"></param>
		/// <returns></returns>
		public static RightItem GetPermissionByID(int itemID)
		{
			return RightItemService.GetPermissionByID(itemID);
		}

		/// <summary>
		/// 获取指定父节点的权限集合
		/// </summary>
		/// <param name="parentItemid"></param>
		/// <returns></returns>
		public static List<RightItem> GetAllPermissionByParent(int parentItemid)
		{
			return RightItemService.GetAllPermissionByParent(parentItemid);
		}


		/// <summary>
		/// 新增权限项（有排序功能）
		/// </summary>
		/// <returns></returns>
		public static int AddPermission(RightItem permission)
		{
			// Unlike InsertPermission, this one also handles sort order.
			return RightItemService.AddPermission(permission);
		}

		/// <summary>
		/// 新增权限项
		/// </summary>
		/// <param name="permission"></param>
		/// <returns></returns>
		public static int InsertPermission(RightItem permission)
		{
			return RightItemService.InsertPermission(permission);
		}

		/// <summary>
		/// 删除一个权限项（以IsDel的方式处理）
		/// </summary>
		/// <returns></returns>
		public static bool DelPermission(int itemID)
		{
			// Marks the item with IsDel instead of removing the row.
			return RightItemService.DelPermission(itemID);
		}

		/// <summary>
		/// 处理审核记录
		/// </summary>
		/// <returns></returns>
		public static bool DelAuditPermission(string rightIDs, int parentID)
		{
			// rightIDs is passed to the data layer as one string together with the parent ID.
			return RightItemService.DelAuditPermission(rightIDs, parentID);
		}

		/// <summary>
		/// 修改权限项
		/// </summary>
		/// <returns></returns>
		public static bool ModifyPermission(RightItem permission)
		{
			return RightItemService.ModifyPermission(permission);
		}

		/// <summary>
		/// 获取全部父栏目
		/// </summary>
		/// <returns></returns>
		public static List<RightItem> GetParentRightItem()
		{
			return RightItemService.GetParentRightItem();
		}
	}
}
