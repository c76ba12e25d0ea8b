/*
 * Static pass-throughs to FEATUREFORMATService for reading, adding, deleting and modifying
 * FEATUREFORMAT records. No method here checks arguments, caches results or changes what the
 * service returns.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Nature.Model;
using Nature.DAL;

namespace Nature.BLL
{
    public class FEATUREFORMATManager
    {
        /// <summary>
        /// 获取所有试题属性别名
        /// </summary>
        public static List<FEATUREFORMAT> GetAllFeatureformats()
        {
            return FEATUREFORMATService.GetAllFeatureformats();
        }
       /// <summary>
       /// 根据ID获取试题属性别名
       /// </summary>
       /// <param name="featureformatID">试题属性ID</param>
       /// <returns>试题属性别名</returns>
        public static FEATUREFORMAT GetFeatureformat(int featureformatID)
        {
            // The ID is forwarded unchecked. Behaviour for an unknown ID is decided by the
            // service.
            return FEATUREFORMATService.GetFeatureformat(featureformatID);
        }
        /// <summary>
        /// 根据id获取属性别名实体
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static FEATUREFORMAT GetFeatureFormatName(int id)
        {
            // Calls a separate service method from GetFeatureformat, although both take an int and
            // return a FEATUREFORMAT.
            return FEATUREFORMATService.GetFeatureFormatName(id);
        }
       /// <summary>
       /// 获取试题属性别名
       /// </summary>
       /// <returns></returns>
        public static List<FEATUREFORMAT> GetFeatureformats()
        {
            return FEATUREFORMATService.GetFeatureformats();
        }
    
        /// <summary>
        /// 添加试题属性别名
        /// </summary>
        /// <param name="featureformat">试题属性别名</param>
        /// <returns>是否添加成功</returns>
        public static int AddFeatureformat(FEATUREFORMAT featureformat)
        {
            // The int result is returned exactly as the service produces it and is not copied back
            // onto the featureformat argument.
            return FEATUREFORMATService.AddFeatureformat(featureformat);
        }

        /// <summary>
        /// 删除试题属性别名
        /// </summary>
        /// <param name="featureformatID">试题属性ID</param>
        /// <returns>是否删除成功</returns>
        public static bool DelFeatureformat(int featureformatID)
        {
            return FEATUREFORMATService.DelFeatureformat(featureformatID);
        }
        /// <summary>
        /// 修改试题属性别名
        /// </summary>
        /// <param name="featureformat">试题属性别名</param>
        /// <returns>是否修改成功</returns>
        public static bool ModifyFeatureformat(FEATUREFORMAT featureformat)
        {
            return FEATUREFORMATService.ModifyFeatureformat(featureformat);
        }

    }
}
