/*
 * Abstract base for ERP-specific import of receipt and payment bills. Derived classes must supply
 * ImportPay. The other import methods return a "not supported" failure unless a derived class
 * overrides them. isPassABill and ClearBizBillDownABill read only the store's extension settings
 * in RaldalinConfig. ClearBizBillDownABill splits a payment batch into items that need a
 * receipt/payment bill and order-type items set aside, according to the configured download mode.
 */
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.RALDALINClientResult;
using System;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.DataBase;

namespace RALDALIN.Client.Business.Sync.ERP.Interface
{
    public abstract class IABill
    {
        /// <summary>
        /// Signature for a callback that takes the config, one payment item and whether its import
        /// succeeded.
        /// </summary>
        public delegate void importABillDelegate(RaldalinConfig cfg, PayListItemResult pay, bool isImportSuccess);
        /// <summary>
        /// Starts null, so nothing is attached until a caller assigns a handler.
        /// </summary>
        public importABillDelegate importABillDG = null;


        public abstract ImportOrderResult ImportPay(RaldalinConfig cfg, int JobbatchId, List<PayListItemResult> pays);

        /// <summary>
        /// 判断客户是否开启收支单同步
        /// </summary>
        public virtual bool isPassABill(RaldalinConfig cfg)
        {
            // A missing config or an absent or empty extension list counts as "not enabled" rather
            // than an error.
            if (cfg == null || cfg.ExtInfo == null || cfg.ExtInfo.Count == 0)
                return false;

            RaldalinExtConfig ext = cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.PassA_Bill.ToString());
            // Only the trimmed value "2" enables the sync: " 2 " passes, while "1" or no
            // PassA_Bill entry returns false.
            if (ext == null || ext.KeyValue.Trim() != "2")
                return false;

            return true;
        }

        /// <summary>
        /// 【收支单生成方式】为支付接口生成收支单时
        /// </summary>
        public virtual ClearBizBillDownABillResult ClearBizBillDownABill(List<PayListItemResult> pays, RaldalinConfig cfg)
        {
            ClearBizBillDownABillResult result = new ClearBizBillDownABillResult();

            result.Exclude = new List<PayListItemResult>();
            // By default every payment is downloaded. Download refers to the caller's own list
            // instance, not a copy.
            result.Download = pays;

            // An entry matches only when its keyword is ABill_Download_Mode, its value is
            // non-empty, and the value converts (with ByOrder as the fallback) to ByPayMode or
            // ByPayModeOrOrder.
            RaldalinExtConfig mode = cfg.ExtInfo.Find(x => (x.KeyWord == EnumIdentification.ABill_Download_Mode.ToString()) &&
                                                        string.IsNullOrEmpty(x.KeyValue) == false &&
                                                       (x.KeyValue.ToEnum<EnumPayBillWayType>(EnumPayBillWayType.ByOrder) == EnumPayBillWayType.ByPayMode ||
                                                       x.KeyValue.ToEnum<EnumPayBillWayType>(EnumPayBillWayType.ByOrder) == EnumPayBillWayType.ByPayModeOrOrder));
            if (mode == null)
            {
                // Any other mode, or no mode entry, leaves Exclude empty and all payments in
                // Download.
                return result;
            }

            // FindAll builds new lists, so the two halves split the input by bizType. For example,
            // bizTypes [ORDER, X, ORDER] give Download [X] and Exclude [ORDER, ORDER].
            result.Download = pays.FindAll(x => x.bizType != EnumPayBillType.ORDER.ToString());
            result.Exclude = pays.FindAll(x => x.bizType == EnumPayBillType.ORDER.ToString());
            return result;
        }

        /// <summary>
        /// 导入其他应收或应付单
        /// </summary>
        public virtual ImportUtilityBillIResult ImportUtilityBill(RaldalinConfig cfg, UtilityBillRequest data)
        {
            // Base behaviour is a failure result whose message says this version does not support
            // it. The same holds for the two import methods below.
            return new ImportUtilityBillIResult() { success = false, message = "该版本暂不支持" };
        }

        /// <summary>
        /// 导入其他应收或应付单（即时收付）
        /// </summary>
        public virtual ImportUtilityBillIResult ImportCashUtilityBill(RaldalinConfig cfg, UtilityBillRequest data)
        {
            return new ImportUtilityBillIResult() { success = false, message = "该版本暂不支持" };
        }

        /// <summary>
        /// 导入收款单或付款单
        /// </summary>
        public virtual ImportPaymentBillIResult ImportPaymentBill(RaldalinConfig cfg, PaymentBillListItemResult data)
        {
            return new ImportPaymentBillIResult() { success = false, message = "该版本暂不支持" };
        }
    }
    /// <summary>
    /// 收支单下发方式 清单处理方法
    /// </summary>
    public class ClearBizBillDownABillResult
    {
        /// <summary>
        /// 排除不需要收支单，直接作为收款单下载的交易单
        /// </summary>
        public List<PayListItemResult> Exclude { get; set; }
        /// <summary>
        /// 按需要下载生成收支单的交易单
        /// </summary>
        public List<PayListItemResult> Download { get; set; }
    }
}
