/*
 * Static helpers for bringing ERP payment bills and their orders into the sync. Two builders turn
 * a PayListItemResult into comment text limited to a length. A validator reads keyed entries from
 * the RaldalinConfig's ExtInfo list to decide whether an order should be pushed down into a
 * receipt. The GetOrderErpCfg overloads forward payment or refund data to OrderImportUtil. No
 * state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;

using Item = System.Collections.Generic.Dictionary<string, System.String>;
using ItemList = System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, System.String>>;

namespace RALDALIN.Client.Business.Sync.ERP.Version
{
    public class ABillImportUtil
    {
        /// <summary>
        /// Builds one line of labeled fields (payment method, category, receipt number, serial
        /// number, user, business numbers), separated by full-width semicolons, with business
        /// numbers joined by '、'. The whole text then goes to OrderImportUtil.SubOrderCommentLength
        /// with length, which defaults to 255.
        /// </summary>
        public static string GetCommentStr(PayListItemResult index, int length = 255)
        {
            StringBuilder comment = new StringBuilder();
            comment.AppendFormat("收款方式:{0}；", index.payName);
            comment.AppendFormat("类别:{0}；", index.bizTypeName);
            comment.AppendFormat("收款单号:{0}；", index.payNo);
            comment.AppendFormat("流水号:{0}；", index.payCallbackNumber);
            comment.AppendFormat("用户:{0}；", index.userName);
            comment.AppendFormat("业务单号:{0}", index.bizNo.ToJoinString('、'));
            return OrderImportUtil.SubOrderCommentLength(comment.ToString(), length);
        }

        public static string GetDetailCommentStr(PayListItemResult index, int length = 255)
        {
            // A null or empty list gives an empty string, not a bare label.
            if (index.bizNo == null ||index.bizNo.Count == 0)
            {
                return "";
            }
            var bizNostr = index.bizNo.ToJoinString(',');
            //如果比注释长度大，那么先处理一下
            if (bizNostr.Length > length - 50)
            {
                bizNostr = OrderImportUtil.SubOrderCommentLength(bizNostr, length - 50);
                bizNostr += string.Format("...共{0}个业务单", index.bizNo.Count);
            }
            return "业务单号：" + bizNostr;
        }

        /// <summary>
        /// 验证根据业务单，是否要对单据进行下推收款单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public static bool ValidateIsDownPayByBiz(RaldalinConfig cfg, OrderIndexResult order)
        {
            // Stays false for any Payments setting other than NoTransfer or Paid, including None.
            var result = false;
            //Step 1. 必须设置了订单生成审核人
            if (cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.EtypeID.ToString() && !string.IsNullOrEmpty(x.KeyValue)) == null)
            {
                return false;
            }
            result = false;
            //Step 2. 排除一些 不签的收款单，如类型为协议结算单
            var paytypes = cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.PaynameF4Unused.ToString() && !string.IsNullOrEmpty(x.KeyValue));
            if (paytypes != null && !string.IsNullOrEmpty(paytypes.KeyValue))
            {
                // Names are compared exactly as split, so spaces around the commas keep a name
                // from matching.
                foreach (var payname in paytypes.KeyValue.Split(','))
                {
                    if (payname == order.payName)
                    {
                        return false;
                    }
                }
            }

            //Step 3. 收款单必须已支付，判断条件与收款单一致
            var paymentStr = cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.Payments.ToString())?.KeyValue;
            // A missing or empty Payments entry falls back to None, which matches no case in the
            // switch.
            EnumPayBillWayType paytype = string.IsNullOrEmpty(paymentStr) ? EnumPayBillWayType.None : paymentStr.ToEnum(EnumPayBillWayType.None);
            switch (paytype)
            {
                //不转收款单，根据订单自身情况
                case EnumPayBillWayType.NoTransfer:
                    // Both fields must equal the string "1"; any other value, including null,
                    // gives false.
                    result = order.payStatus == "1" && order.payMent == "1";
                    break;
                //已付款
                case EnumPayBillWayType.Paid:
                    // Only the pay status is checked here; payMent is ignored.
                    result = order.payStatus == "1";
                    break;
            }

            return result;
        }

        public static RaldalinConfigErp GetOrderErpCfg(IDataBase db, RaldalinConfigErp erpcfg, BtypeInfo btype, RaldalinConfig cfg, PayListItemResult pay)
        {
            return OrderImportUtil.GetOrderErpCfg(db, erpcfg, btype, cfg, pay.ClerkId, pay.DepotId);
        }

        public static RaldalinConfigErp GetOrderErpCfg(IDataBase db, RaldalinConfigErp erpcfg, BtypeInfo btype, RaldalinConfig cfg, RefundOrderIndex refund)
        {
            // None of the refund's data is passed on; clerk and depot are given as empty strings.
            return OrderImportUtil.GetOrderErpCfg(db, erpcfg, btype, cfg, "", "");
        }


        /// <summary>
        /// Writes into erpcfg.STypeId in place and leaves it unchanged when neither the salesman
        /// nor the buyer supplies a value.
        /// </summary>
        [Obsolete("统一使用OrderImportUtil中的逻辑来处理")]
        protected static void SetStype(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, BtypeInfo btype, EtypeInfo etype, string salesmanID)
        {
            //不符合按业务员自动带入往来单位的情况
            if (!OrderImportUtil.isAutoSelectStypeByEType(cfg) || cfg == null || cfg.ExtInfo == null || cfg.ExtInfo.Count == 0)
            {
                return;
            }

            //业务员取业务员的往来单位
            if (!string.IsNullOrEmpty(salesmanID) && salesmanID.Trim() != "0")
            {
                if (etype != null && !string.IsNullOrEmpty(etype.StypeId))
                {
                    erpcfg.STypeId = etype.StypeId;
                }
            }
            //如果购买人设置有往来单位，那么以购买人定义的往来单位为主（不管之前业务员的往来单位怎么样）
            if (btype != null && !string.IsNullOrEmpty(btype.EtypeID) && btype.EtypeID != "0" && !string.IsNullOrEmpty(btype.STypeId))
            {
                erpcfg.STypeId = btype.STypeId;
            }
        }
    }
}
