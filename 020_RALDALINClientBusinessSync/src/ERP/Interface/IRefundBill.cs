/*
 * Base for importing refund bills. A version implements ImportPay, can report results through the
 * importRefundBillDG delegate field, and can use isPassABill to read the IsImportBill setting from
 * the config's ExtInfo.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.MethodResult;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Interface
{
    /// <summary>
    /// 导入退款单
    /// </summary>
    public abstract class IRefundBill
    {
        /// <summary>
        /// 导入单据成功的 委托事件
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="pay"></param>
        /// <param name="isImportSuccess"></param>
        public delegate void importRefundBillDelegate(RaldalinConfig cfg, RefundOrderIndex pay, bool isImportSuccess);

        /// <summary>
        /// 导入单据成功的 委托事件
        /// </summary>
        public importRefundBillDelegate importRefundBillDG;
        /// <summary>
        /// 单据是否过账
        /// </summary>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public virtual bool isPassABill(RaldalinConfig cfg)
        {
            // A missing config, a missing ExtInfo or an empty ExtInfo all give false.
            if ((cfg == null) || (cfg.ExtInfo == null) || cfg.ExtInfo.Count == 0)
            {
                return false;
            }
            // The entry is found by a KeyWord equal to the name of
            // EnumIdentification.IsImportBill. Only a trimmed value of "2" gives true, so " 2 " is
            // true, while "1" or a missing entry is false.
            var IsImportBill = cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.IsImportBill.ToString());

            if ((IsImportBill == null) || (IsImportBill.KeyValue.Trim() != "2"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 导入
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="JobbatchId"></param>
        /// <param name="pays"></param>
        /// <returns></returns>
        public abstract ImportOrderResult ImportPay(RaldalinConfig cfg, int JobbatchId, List<RefundOrderIndex> pays);
    }
}
