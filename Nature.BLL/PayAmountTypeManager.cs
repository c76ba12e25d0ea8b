using System.Collections.Generic;

namespace Nature.BLL
{
    /// <summary>
    /// Recharge amount options. Each pairs a Money amount with a Points amount.
    /// </summary>
    public class PayAmountTypeManager
    {
        /// <summary>
        /// 获取金额列表
        /// </summary>
        /// <returns></returns>
        public static List<Nature.Model.PayAmountType> GetPayAmountTypeList()
        {
            return DAL.PayAmountTypeService.GetPayAmountTypeList();
        }
        /// <summary>
        /// 修改充值金额
        /// </summary>
        /// <param name="AmountTypeID"></param>
        /// <param name="Money"></param>
        /// <param name="Points"></param>
        /// <returns></returns>
        public static bool ModifyPayAmountType(int AmountTypeID, decimal Money, decimal Points)
        {
            // Money and Points are forwarded without range checks, so zero or negative values
            // reach the DAL as they are.
            return DAL.PayAmountTypeService.ModifyPayAmountType(AmountTypeID, Money, Points);
        }
        /// <summary>
        /// 删除充值金额
        /// </summary>
        /// <param name="AmountTypeID"></param>
        /// <returns></returns>
        public static bool DeletePayAmountType(int AmountTypeID)
        {
            // Deletes by ID only; no check here on whether the option is still in use.
            return DAL.PayAmountTypeService.DeletePayAmountType(AmountTypeID);
        }

        /// <summary>
        /// 添加充值金额
        /// </summary>
        /// <param name="payamount"></param>
        /// <returns></returns>
        public static bool AddPayAmountType(Nature.Model.PayAmountType payamount)
        {
            return DAL.PayAmountTypeService.AddPayAmountType(payamount);
        }
    }
}
