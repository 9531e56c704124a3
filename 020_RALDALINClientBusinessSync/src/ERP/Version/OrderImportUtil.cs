/*
 * Static helpers for importing shop orders and related bills into the ERP. They build byte-limited
 * remark text from key/value entries in a RaldalinConfig's ExtInfo, read flags from those entries,
 * compose ERP bill numbers from a bill prefix plus the shop ID, and fill a RaldalinConfigErp with
 * customer, handler, department, warehouse and sales-type details through
 * SyncFactory.GetConfig(shopID) lookups. The GetOrderErpCfg overloads all lead to the (salesmanID,
 * StorageId) overload. That overload changes and returns the same erpcfg in a fixed order:
 * customer, then handler, then warehouse, then SetStockAndStype, which reads the handler chosen
 * earlier. The remaining helpers test exception warehouses, pick an order date, fetch an order
 * from the service API and write log entries.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Common;
using RALDALIN.SDK;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version
{
    /// <summary>
    /// Every member is static and works only on the objects passed in, so calls share no state
    /// beyond the erpcfg instance a caller hands to several of them.
    /// </summary>
    public class OrderImportUtil
    {
        /// <summary>
        /// 基础档案unconfig配置提示消息
        /// </summary>
        public const string BaseUnConfigTips = "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置";

        /// <summary>
        /// Uses the fixed layout from GetCommentStr2 with no configuration involved, then cuts the
        /// result to length bytes through SubOrderCommentLength.
        /// </summary>
        public static string GetCommentStr(OrderIndexResult index, int length = 255)
        {
            return OrderImportUtil.SubOrderCommentLength(GetCommentStr2(index), length);
        }
        /// <summary>
        /// 订单备注(按默认编码截取指定字节数)
        /// </summary>
        /// <param name="index">订单实体</param>
        /// <param name="length">截取长度</param>
        /// <returns>留言:备注；收货信息：联系人、手机号、地址;运费：金额、支付方式；网店用户</returns>
        public static string GetCommentStr(OrderIndexResult index, RaldalinConfig cfg, int length = 255)
        {
            // GetCommentByConfig already cuts its result to 255 bytes. A length above 255
            // therefore changes nothing here, and only a smaller length shortens the text further.
            return OrderImportUtil.SubOrderCommentLength(GetCommentByConfig(index, cfg), length);
        }

        /// <summary>
        /// 订单备注
        /// </summary>
        /// <param name="index">订单实体</param>
        /// <returns>留言:备注；收货信息：联系人、手机号、地址;运费：金额、支付方式；网店用户</returns>
        public static string GetCommentStr2(OrderIndexResult index)
        {
            // Every section is written even when its fields are empty, because AppendFormat
            // renders a null argument as an empty string. A blank order still yields "留言:;收货信息:
            // ,;运费:;支付方式:;网店用户:".
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("留言:{0};", index.buyerMemo);
            sb.AppendFormat("收货信息:{0} {1} {2},", index.addName, index.addMobile, index.addTel);
            // The five address parts are joined with no separator, for example province P, city C,
            // district D, street S and detail A give "PCDSA;".
            sb.AppendFormat("{0}{1}{2}{3}{4};", index.addProvince, index.addCity, index.addDistrict, index.addStreet, index.addAddr);
            sb.AppendFormat("运费:{0};支付方式:{1};", index.dlyFee, index.payName);
            sb.AppendFormat("网店用户:{0}", index.userName);
            return sb.ToString();
        }

        /// <summary>
        /// True when the row-summary entry lists ShowFee. This method and the five after it differ
        /// only in the token they look for. Each one reads the
        /// OrderImportRowSummaryInformationTypeEnum entry, splits its value on commas and tests for
        /// an exact token.
        /// </summary>
        public static bool isDownRowFeeInfo(RaldalinConfig cfg)
        {

            // A null ExtInfo is treated as "entry not found". The cfg argument itself must not be
            // null, or the property access throws.
            var extConfig = cfg.ExtInfo != null
                ? cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.OrderImportRowSummaryInformationTypeEnum.ToString())
                : null;

            // A missing entry and an entry with an empty value both mean the option is off.
            if (extConfig == null || string.IsNullOrEmpty(extConfig.KeyValue))
            {
                return false;
            }

            // Tokens are not trimmed, so a value of "Remark, ShowFee" yields " ShowFee" with a
            // leading space. That token does not match ShowFee in the exact, case-sensitive
            // Contains test below.
            var types = extConfig.KeyValue.Split(',');

            if (types.Contains(RowSummaryInformationTypeEnum.ShowFee.ToString()))
            {
                return true;
            }


            return false;
        }
        /// <summary>
        /// Same lookup as isDownRowFeeInfo, but tests for the ShowName token.
        /// </summary>
        public static bool isDownRowFeeNameInfo(RaldalinConfig cfg)
        {

            var extConfig = cfg.ExtInfo != null
                ? cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.OrderImportRowSummaryInformationTypeEnum.ToString())
                : null;

            if (extConfig == null || string.IsNullOrEmpty(extConfig.KeyValue))
            {
                return false;
            }

            var types = extConfig.KeyValue.Split(',');

            if (types.Contains(RowSummaryInformationTypeEnum.ShowName.ToString()))
            {
                return true;
            }


            return false;
        }
        /// <summary>
        /// Same lookup as isDownRowFeeInfo, but tests for the Remark token.
        /// </summary>
        public static bool isDownRowRemark(RaldalinConfig cfg)
        {
            var extConfig = cfg.ExtInfo != null
                ? cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.OrderImportRowSummaryInformationTypeEnum.ToString())
                : null;

            if (extConfig == null || string.IsNullOrEmpty(extConfig.KeyValue))
            {
                return false;
            }

            var types = extConfig.KeyValue.Split(',');

            if (types.Contains(RowSummaryInformationTypeEnum.Remark.ToString()))
            {
                return true;
            }


            return false;
        }
        /// <summary>
        /// Same lookup as isDownRowFeeInfo, but tests for the SKUNO token, spelled exactly as the
        /// enum member.
        /// </summary>
        public static bool isDownRowSKuNo(RaldalinConfig cfg)
        {
            var extConfig = cfg.ExtInfo != null
                ? cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.OrderImportRowSummaryInformationTypeEnum.ToString())
                : null;

            if (extConfig == null || string.IsNullOrEmpty(extConfig.KeyValue))
            {
                return false;
            }

            var types = extConfig.KeyValue.Split(',');

            if (types.Contains(RowSummaryInformationTypeEnum.SKUNO.ToString()))
            {
                return true;
            }


            return false;
        }
        /// <summary>
        /// Same lookup as isDownRowFeeInfo, but tests for the SkuName token.
        /// </summary>
        public static bool isDownRowSkuName(RaldalinConfig cfg)
        {
            var extConfig = cfg.ExtInfo != null
                ? cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.OrderImportRowSummaryInformationTypeEnum.ToString())
                : null;

            if (extConfig == null || string.IsNullOrEmpty(extConfig.KeyValue))
            {
                return false;
            }

            var types = extConfig.KeyValue.Split(',');

            if (types.Contains(RowSummaryInformationTypeEnum.SkuName.ToString()))
            {
                return true;
            }


            return false;

        }
        /// <summary>
        /// Same lookup as isDownRowFeeInfo, but tests for the SkuSpec token.
        /// </summary>
        public static bool isDownRowSkuSpec(RaldalinConfig cfg)
        {
            var extConfig = cfg.ExtInfo != null
                ? cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.OrderImportRowSummaryInformationTypeEnum.ToString())
                : null;

            if (extConfig == null || string.IsNullOrEmpty(extConfig.KeyValue))
            {
                return false;
            }

            var types = extConfig.KeyValue.Split(',');

            if (types.Contains(RowSummaryInformationTypeEnum.SkuSpec.ToString()))
            {
                return true;
            }


            return false;

        }

        /// <summary>
        /// 是否导入订单细单码 默认为不导入
        /// </summary>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public static bool isSyncOrderDetailSerial(RaldalinConfig cfg)
        {
            // Reads the ImportOrderDetailSerial entry. Unlike the row-summary checks, the value is
            // converted to a boolean rather than split into tokens.
            var extConfig = cfg.ExtInfo != null
                ? cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.ImportOrderDetailSerial.ToString())
                : null;

            // With no entry the answer is false. Once an entry exists, the result depends only on
            // how ToBoolean converts its KeyValue.
            if (extConfig == null)
            {
                return false;
            }
            return extConfig.KeyValue.ToBoolean();

        }

        /// <summary>
        /// Reads the MarkPromoPrice entry the same way as isSyncOrderDetailSerial: a missing entry
        /// is false, otherwise the value's boolean conversion decides.
        /// </summary>
        public static bool IsMarkPromoPrice(RaldalinConfig cfg)
        {

            var extConfig = cfg.ExtInfo != null
                ? cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.MarkPromoPrice.ToString())
                : null;

            if (extConfig == null)
            {
                return false;
            }
            return extConfig.KeyValue.ToBoolean();
        }

        /// <summary>
        /// 由配置获取订单整单汇总信息
        /// </summary>
        /// <param name="index"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public static string GetCommentByConfig(OrderIndexResult index, RaldalinConfig cfg)
        {
            //1:下载订单备注和联系人信息
            StringBuilder result = new StringBuilder();
            // There are four outcomes. A missing entry gives the full default layout. An empty
            // value gives "". A two-token value naming exactly Contacts and Address gives a
            // compact unlabelled line. Any other value gives labelled sections for the listed
            // tokens.
            var extConfig = cfg.ExtInfo != null
                ? cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.OrderImportSummaryInformationTypeEnum.ToString())
                : null;


            // With no entry, all eight labelled sections are written, including the memo even when
            // it is blank. The configured path below skips a blank memo.
            if (extConfig == null)
            {
                result.AppendFormat("备注:{0};", index.buyerMemo);
                result.AppendFormat("类型:{0};", index.source);
                result.AppendFormat("联系人:{0}{1}{2};", index.addName, index.addMobile, index.addTel);
                result.AppendFormat("地址:{0}{1}{2}{3}{4};", index.addProvince, index.addCity, index.addDistrict, index.addStreet, index.addAddr);
                result.AppendFormat("支付:{0};", index.payName);
                result.AppendFormat("运费:{0};", index.dlyFee);
                result.AppendFormat("快递公司:{0};", index.dlyCorpName);
                result.AppendFormat("用户:{0};", index.userName);
                return OrderImportUtil.SubOrderCommentLength(result.ToString());
            }

            // An entry that exists but is empty means the user chose no sections. The result is
            // then an empty remark, not the default layout.
            if (string.IsNullOrEmpty(extConfig.KeyValue))
            {
                return "";
            }
            string[] types = extConfig.KeyValue.Split(',');
            if (types.Length == 0 ||
                 (types.Length == 1 && string.IsNullOrEmpty(types[0])))
            {
                return "";
            }

            //仅包涵收获地址和联系方式

            if (types.Length == 2)
            {
                // Both tokens must be present, in either order, for the compact form. With name N,
                // mobile M, telephone T and address parts P C D S A, the output is "N MT PCDSA":
                // mobile and telephone touch, and no labels are used. Any other pair, such as
                // "Contacts,Freight", falls through to the labelled layout.
                if (types.Contains(SummaryInformationTypeEnum.Contacts.ToString()))
                {
                    if (types.Contains(SummaryInformationTypeEnum.Address.ToString()))
                    {
                        result.AppendFormat("{0} {1}{2}", index.addName, index.addMobile, index.addTel);
                        result.AppendFormat(" {0}{1}{2}{3}{4}", index.addProvince, index.addCity, index.addDistrict, index.addStreet, index.addAddr);
                        return OrderImportUtil.SubOrderCommentLength(result.ToString());
                    }
                }
            }


            if (types.Contains(SummaryInformationTypeEnum.BuyMemo.ToString()))
            {
                // The memo section is added only when the IsNullOrEmpty check fails. All other
                // sections are appended even when their fields are blank.
                if (!index.buyerMemo.IsNullOrEmpty())
                {
                    result.AppendFormat("备注:{0};", index.buyerMemo);
                }

            }

            // Sections always appear in the order of these checks, not in token order. For
            // example, "UserName,Source" gives "类型:x;用户:y;".
            if (types.Contains(SummaryInformationTypeEnum.Source.ToString()))
            {
                result.AppendFormat("类型:{0};", index.source);
            }
            if (types.Contains(SummaryInformationTypeEnum.Contacts.ToString()))
            {
                result.AppendFormat("联系人:{0}{1}{2};", index.addName, index.addMobile, index.addTel);
            }
            if (types.Contains(SummaryInformationTypeEnum.Address.ToString()))
            {
                result.AppendFormat("地址:{0}{1}{2}{3}{4};", index.addProvince, index.addCity, index.addDistrict, index.addStreet, index.addAddr);
            }
            if (types.Contains(SummaryInformationTypeEnum.PayType.ToString()))
            {
                result.AppendFormat("支付:{0};", index.payName);
            }
            if (types.Contains(SummaryInformationTypeEnum.Freight.ToString()))
            {
                result.AppendFormat("运费:{0};", index.dlyFee);
            }
            if (types.Contains(SummaryInformationTypeEnum.ExpressCompany.ToString()))
            {
                result.AppendFormat("快递公司:{0};", index.dlyCorpName);
            }
            if (types.Contains(SummaryInformationTypeEnum.UserName.ToString()))
            {
                result.AppendFormat("用户:{0};", index.userName);
            }
            // Cut to the default 255 bytes, whatever length the caller later asks for in
            // GetCommentStr.
            return OrderImportUtil.SubOrderCommentLength(result.ToString());

        }


        /// <summary>
        /// 是否开启订单备注中联系人信息
        /// </summary>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public static bool IsOpenRemarkOfReceivingAddress(RaldalinConfig cfg)
        {
            // This is a substring test on the whole value, not a token test. Any value containing
            // the text "Address" anywhere returns true.
            var extConfig = cfg.ExtInfo?.Find(x => x.KeyWord == EnumIdentification.OrderImportSummaryInformationTypeEnum.ToString());

            if (extConfig == null || string.IsNullOrWhiteSpace(extConfig.KeyValue))
                return false;
            else
                return extConfig.KeyValue.Contains(SummaryInformationTypeEnum.Address.ToString());
        }

        /// <summary>
        /// 是否开启订单备注中支付方式信息
        /// </summary>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public static bool IsOpenRemarkOfPayType(RaldalinConfig cfg)
        {
            // Same substring test as IsOpenRemarkOfReceivingAddress, applied to the text
            // "PayType".
            var extConfig = cfg.ExtInfo?.Find(x => x.KeyWord == EnumIdentification.OrderImportSummaryInformationTypeEnum.ToString());

            if (extConfig == null || string.IsNullOrWhiteSpace(extConfig.KeyValue))
                return false;
            else
                return extConfig.KeyValue.Contains(SummaryInformationTypeEnum.PayType.ToString());
        }

        /// <summary>
        /// 按字节数截取字符串
        /// </summary>
        /// <param name="comment"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static string SubOrderCommentLength(string comment, int length = 255)
        {
            // Null or empty input returns an empty string, so callers never receive null from this
            // method.
            if (string.IsNullOrEmpty(comment))
            {
                return "";
            }
            // Byte length is measured in the process's default encoding. When the text is too
            // long, only its first length bytes are decoded. That cut can split a multi-byte
            // character, leaving a fragment that decodes as a replacement character.
            string resultComment = Encoding.Default.GetByteCount(comment) > length ? Encoding.Default.GetString(Encoding.Default.GetBytes(comment), 0, length) : comment;
            // When a cut happened, one more character is removed to drop that possible fragment.
            // Example with two bytes per character: 200 characters are 400 bytes. The first 255
            // bytes decode to 127 whole characters plus one fragment, and removing the last
            // character leaves 127. If the cut falls on a character boundary, a whole real
            // character is dropped instead. The length must be at least 1 whenever a cut happens,
            // because a length of 0 leaves an empty string and Substring(0, -1) throws.
            resultComment = Encoding.Default.GetByteCount(comment) > length ? resultComment.Substring(0, resultComment.Length - 1) : resultComment;
            return resultComment;
        }
        /// <summary>
        /// 获取ERP订单编码
        /// e店Id_订单编号(为防止不同客户端下载订单时重复问题)
        /// </summary>
        /// <param name="orderId"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public static string getErpNumber(string orderId, int shopId)
        {
            // Uses an underscore separator, so order "A1" of shop 123 gives "EC123_A1".
            return getErpNumber(orderId, shopId, "_");
        }

        /// <summary>
        /// The number is always "EC" + shop text + separator + order ID. Only the shop text differs
        /// by branch.
        /// </summary>
        public static string getErpNumber(string orderId, int shopId, string splitChar)
        {
            // Shop IDs below 10000 keep their decimal digits, so numbers already issued for those
            // shops keep the same form. Larger IDs use the text produced by ToOtherSystem(32). The
            // bill-number helpers below all apply this same threshold.
            if (shopId < 10000)
            {
                return string.Format("EC{1}{2}{0}", orderId, shopId, splitChar); //旧模式，兼容
            }
            string shopIdStr = shopId.ToOtherSystem(32);
            return "EC" + shopIdStr + splitChar + orderId;
        }

        /// <summary>
        /// 获取退货单的Erp单据编号
        /// </summary>
        /// <param name="THorderId"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public static string getTH_ErpNumber(string THorderId, int shopId)
        {
            // Passes an empty sourceHead, so return order "9" of shop 123 gives "ECTH123_9".
            return getTH_ErpNumber(THorderId, shopId, "");
        }

        /// <summary>
        /// The sourceHead goes between the prefix and the shop text. Shop 123, sourceHead "X" and
        /// ID "9" give "ECTKX123_9". With an empty sourceHead, this returns the same string as
        /// getErpRefundBillNumber for the same ID and shop.
        /// </summary>
        public static string getTK_ErpNumber(string THorderId, int shopId, string sourceHead = "")
        {
            if (shopId < 10000)
            {
                return string.Format("ECTK{2}{1}_{0}", THorderId, shopId, sourceHead);
            }
            string shopIdStr = shopId.ToOtherSystem(32);
            return "ECTK" + sourceHead + shopIdStr + "_" + THorderId;
        }
        /// <summary>
        /// Same layout as getTK_ErpNumber with the prefix "ECTH".
        /// </summary>
        public static string getTH_ErpNumber(string THorderId, int shopId, string sourceHead)
        {
            if (shopId < 10000)
            {
                return string.Format("ECTH{2}{1}_{0}", THorderId, shopId, sourceHead);
            }
            string shopIdStr = shopId.ToOtherSystem(32);
            return "ECTH" + sourceHead + shopIdStr + "_" + THorderId;
        }


        /// <summary>
        /// Purchase-style number with prefix "ECCG". Order "7" of shop 123 gives "ECCG123_7".
        /// </summary>
        public static string getBuyNumber(string orderId, int shopId)
        {

            if (shopId < 10000)
            {
                return string.Format("ECCG{1}_{0}", orderId, shopId);
            }
            string shopIdStr = shopId.ToOtherSystem(32);
            return "ECCG" + shopIdStr + "_" + orderId;
        }


        /// <summary>
        /// Prefix "ECCGTH", otherwise the same layout as getBuyNumber. Order "7" of shop 123 gives
        /// "ECCGTH123_7".
        /// </summary>
        public static string getBuyReturnNumber(string orderId, int shopId)
        {

            if (shopId < 10000)
            {
                return string.Format("ECCGTH{1}_{0}", orderId, shopId);
            }
            string shopIdStr = shopId.ToOtherSystem(32);
            return "ECCGTH" + shopIdStr + "_" + orderId;
        }

        /// <summary>
        /// 获取收款单编码
        /// </summary>
        /// <param name="abillId"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public static string getErpABillNumber(string abillId, int shopId)
        {
            // Prefix "ECSK" with the shared shop-then-ID layout.
            if (shopId < 10000)
            {
                return string.Format("ECSK{1}_{0}", abillId, shopId);
            }
            string shopIdStr = shopId.ToOtherSystem(32);
            return "ECSK" + shopIdStr + "_" + abillId;
        }
        /// <summary>
        /// 获取退款单编码
        /// </summary>
        /// <param name="refundId"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public static string getErpRefundBillNumber(string refundId, int shopId)
        {
            // Prefix "ECTK". It shares its prefix with getTK_ErpNumber, whose output is identical
            // when sourceHead is empty.
            if (shopId < 10000)
            {
                return string.Format("ECTK{1}_{0}", refundId, shopId);
            }
            string shopIdStr = shopId.ToOtherSystem(32);
            return "ECTK" + shopIdStr + "_" + refundId;
        }


        /// <summary>
        /// 获取调拨单编码
        /// </summary>
        /// <param name="billNo"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public static string getErpMoveBillNumber(string billNo, int shopId)
        {
            // The format arguments are ordered shop then bill, unlike the other helpers, but the
            // output layout is the same. Bill "B1" of shop 123 gives "ECYK123_B1".
            if (shopId < 10000)
            {
                return string.Format("ECYK{0}_{1}", shopId, billNo);
            }
            string shopIdStr = shopId.ToOtherSystem(32);
            return "ECYK" + shopIdStr + "_" + billNo;
        }


        /// <summary>
        ///  获取付款单编码
        /// </summary>
        /// <param name="orderId"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public static string getPaymentNumber(string orderId, int shopId)
        {
            // Prefix "ECFKD" with the shared shop-then-ID layout.
            if (shopId < 10000)
            {
                return string.Format("ECFKD{1}_{0}", orderId, shopId);
            }

            string shopIdStr = shopId.ToOtherSystem(32);
            return "ECFKD" + shopIdStr + "_" + orderId;
        }

        /// <summary>
        /// Prefix "ECFY" with the shared shop-then-ID layout.
        /// </summary>
        public static string getUtilityBillNumber(string orderId, int shopId)
        {
            if (shopId < 10000)
            {
                return string.Format("ECFY{1}_{0}", orderId, shopId);
            }

            string shopIdStr = shopId.ToOtherSystem(32);
            return "ECFY" + shopIdStr + "_" + orderId;
        }


        /// <summary>
        /// 现金费用单
        /// </summary>
        /// <param name="orderId"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public static string getCashUtilityBillNumber(string orderId, int shopId)
        {
            // Prefix "ECXF" with the shared shop-then-ID layout.
            if (shopId < 10000)
            {
                return string.Format("ECXF{1}_{0}", orderId, shopId);
            }

            string shopIdStr = shopId.ToOtherSystem(32);
            return "ECXF" + shopIdStr + "_" + orderId;
        }

        /// <summary>
        /// 获取订单经办人，优先从基础档案中搜索
        /// </summary>
        /// <param name="db"></param>
        /// <param name="erpcfg"></param>
        /// <param name="btype"></param>
        /// <param name="cfg"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public static string GetEtypeID(IDataBase db, RaldalinConfigErp erpcfg, BtypeInfo btype, RaldalinConfig cfg, OrderIndexResult order)
        {
            //我们的“售货员”对应erp的“业务员”，erp的“经办人”是erp独立于各种业务的概念

            //判断单据中是否有业务员信息。
            if (!string.IsNullOrEmpty(order.salesmanID))
            {
                // The salesman's handler mapping is tried first. It is accepted only when Soncount
                // is 0, and it also fixes the department.
                var EtypeInfo = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpEtypeByEcShopSalesManId(db, cfg.shopID, order.salesmanID);
                if (EtypeInfo != null && EtypeInfo.Soncount == 0)
                {
                    erpcfg.EtypeInfo = EtypeInfo;
                    // Falls back to the department already held in erpcfg when the handler has
                    // none. DtypeInfo is reloaded in both cases so it matches DTypeId.
                    erpcfg.DTypeId = !string.IsNullOrEmpty(EtypeInfo.DtypeID) ? EtypeInfo.DtypeID : erpcfg.DTypeId;
                    erpcfg.DtypeInfo = SyncFactory.GetConfig(cfg.shopID.ToString()).GetDtypeInfoByDTypeID(db, erpcfg.DTypeId);
                    // The ID is only returned; erpcfg.ETypeId is not updated in this branch or the
                    // next, so callers must use the return value.
                    return EtypeInfo.EtypeID;
                }
            }

            //没业务员的情况下取客户经办人
            if (btype != null && !string.IsNullOrEmpty(btype.EtypeID))
            {
                // The customer's handler is copied into a new EtypeInfo without a database lookup.
                // Only the ID, code and full name are filled.
                erpcfg.EtypeInfo = new EtypeInfo() { EtypeID = btype.EtypeID, EUserCode = btype.EUserCode, EFullName = btype.EFullName };
                erpcfg.DTypeId = !string.IsNullOrEmpty(btype.DtypeID) ? btype.DtypeID : erpcfg.DTypeId;
                erpcfg.DtypeInfo = SyncFactory.GetConfig(cfg.shopID.ToString()).GetDtypeInfoByDTypeID(db, erpcfg.DTypeId);
                return btype.EtypeID;
            }
            //匹配多仓库,没业务信息的情况下显示配置
            if (!string.IsNullOrEmpty(order.StorageId) && isMatchWarehouse(cfg))
            {
                var lstKid = new List<string>();
                lstKid.Add(order.StorageId);
                var RaldalinStorageRelationsLst = SyncFactory.GetConfig(cfg.shopID.ToString()).GetStorageRelationsByEcshopKID(db, cfg, lstKid);
                // When the warehouse mapping has no usable row, GetKTypeInfo returns the warehouse
                // erpcfg already holds, so KTypeId and KtypeInfo are rewritten with their own
                // values.
                var ktypeInfo = GetKTypeInfo(cfg, erpcfg, RaldalinStorageRelationsLst, order.StorageId);
                erpcfg.KTypeId = ktypeInfo.ERPType;
                erpcfg.KtypeInfo = new KtypeInfo()
                {
                    KtypeID = ktypeInfo.ERPType,
                    KUserCode = ktypeInfo.ErpStorageNo,
                    KFullName = ktypeInfo.ErpStorageName
                };
            }

            // In this last path only the warehouse may change, and the handler returned is
            // whatever erpcfg.ETypeId already contained.
            return erpcfg.ETypeId;
        }

        /// <summary>
        ///补充erpcfg缺失
        /// </summary>
        /// <param name="db"></param>
        /// <param name="erpcfg"></param>
        /// <param name="btype"></param>
        /// <param name="cfg"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public static RaldalinConfigErp GetOrderErpCfg(IDataBase db, RaldalinConfigErp erpcfg, BtypeInfo btype, RaldalinConfig cfg, OrderIndexResult order)
        {
            // A sales order uses its salesman and its single storage ID.
            erpcfg = GetOrderErpCfg(db, erpcfg, btype, cfg, order.salesmanID, order.StorageId);
            return erpcfg;
        }
        public static RaldalinConfigErp GetOrderErpCfg(IDataBase db, RaldalinConfigErp erpcfg, BtypeInfo btype, RaldalinConfig cfg, MoveBillIndexResult order)
        {
            // A move bill uses its creator as the salesman, its outbound warehouse as the main
            // warehouse and its inbound warehouse for the second warehouse.
            erpcfg = GetOrderErpCfg(db, erpcfg, btype, cfg, order.createrId, order.outWareHouseID, order.inWareHouseID);
            return erpcfg;
        }
        public static RaldalinConfigErp GetOrderErpCfg(IDataBase db, RaldalinConfigErp erpcfg, BtypeInfo btype, RaldalinConfig cfg, string salesmanID, string outStorageId, string inStorageId)
        {
            // The main configuration must be built first. The inbound step only fills KtypeInfo2
            // and does not touch the fields set here.
            erpcfg = GetOrderErpCfg(db, erpcfg, btype, cfg, salesmanID, outStorageId);
            erpcfg = GetOrderErpCfgInStorage(db, erpcfg, cfg, inStorageId);
            return erpcfg;
        }
        private static RaldalinConfigErp GetOrderErpCfgInStorage(IDataBase db, RaldalinConfigErp erpcfg, RaldalinConfig cfg, string inStorageId)
        {
            // Without an inbound ID or with warehouse matching off, the second warehouse comes
            // from the configured cfg.Krec.
            if (string.IsNullOrEmpty(inStorageId) || !isMatchWarehouse(cfg))
            {
                erpcfg.KtypeInfo2 = SyncFactory.GetConfig(cfg.shopID.ToString()).GetKtypeInfoByKrec(db, cfg.Krec);
                return erpcfg;
            }
            // The inbound ID is resolved through the same shop-to-ERP warehouse mapping used for
            // the main warehouse.
            var RaldalinStorageRelationsLstIn = SyncFactory.GetConfig(cfg.shopID.ToString()).GetStorageRelationsByEcshopKID(db, cfg, new List<string>() { inStorageId });
            if (RaldalinStorageRelationsLstIn == null || RaldalinStorageRelationsLstIn.Count == 0)
            {
                erpcfg.KtypeInfo2 = SyncFactory.GetConfig(cfg.shopID.ToString()).GetKtypeInfoByKrec(db, cfg.Krec);
                return erpcfg;
            }
            // The row is picked by comparing trimmed IDs on both sides. Only KtypeInfo2 is set;
            // KTypeId2 keeps whatever value it had.
            var findStroage = RaldalinStorageRelationsLstIn.Find(x => x.EcShopStorageID.Trim() == inStorageId.Trim());
            erpcfg.KtypeInfo2 = new KtypeInfo()
            {
                //缓存key为ErpStorageNo
                KtypeID = findStroage.ERPType,
                KUserCode = findStroage.ErpStorageNo,
                KFullName = findStroage.ErpStorageName
            };
            return erpcfg;
        }

        public static RaldalinConfigErp GetOrderErpCfg(IDataBase db, RaldalinConfigErp erpcfg, BtypeInfo btype, RaldalinConfig cfg, returnedOrderListResult order)
        {
            // When ToInt32IfNullOrEmpty(0) gives 0 for clerkid, the order's takerId is used as the
            // salesman instead.
            string salesmanID = order.clerkid;
            if (salesmanID.ToInt32IfNullOrEmpty(0) == 0)
            {
                salesmanID = order.takerId;
            }
            erpcfg = GetOrderErpCfg(db, erpcfg, btype, cfg, salesmanID, order.warehouseId);
            return erpcfg;
        }
        public static RaldalinConfigErp GetOrderErpCfg(IDataBase db, RaldalinConfigErp erpcfg, BtypeInfo btype, RaldalinConfig cfg, string salesmanID, string StorageId)
        {
            // Step one copies the customer. A customer with its own BtypeID2 that differs from
            // BtypeID has that second customer loaded through CustomerMemberRouter. Otherwise the
            // second customer is the same as the first.
            if (btype != null && !string.IsNullOrWhiteSpace(btype.BtypeID))
            {
                erpcfg.BTypeId = btype.BtypeID;
                erpcfg.BtypeInfo = btype;
                if (!string.IsNullOrWhiteSpace(btype.BtypeID2) && btype.BtypeID2 != btype.BtypeID)
                {
                    var btypeinfo2 = CustomerMemberRouter.GetBtypeInfoByBTypeID(db, cfg, btype.BtypeID2);
                    erpcfg.BTypeId2 = btypeinfo2.BtypeID;
                    erpcfg.BtypeInfo2 = btypeinfo2;

                }
                else
                {
                    erpcfg.BTypeId2 = btype.BtypeID;
                    erpcfg.BtypeInfo2 = btype;
                }
            }


            EtypeInfo EtypeInfo = null;
            var configer = SyncFactory.GetConfig(cfg.shopID.ToString());
            // Step two picks the handler. A salesman ID of "0" counts as none. The salesman
            // mapping is tried first, then the employee mapping for the same ID.
            if (!string.IsNullOrEmpty(salesmanID) && salesmanID.Trim() != "0")
            {
                EtypeInfo = configer.GetErpEtypeByEcShopSalesManId(db, cfg.shopID, salesmanID);
                if (EtypeInfo == null)
                {
                    EtypeInfo = configer.GetErpEtypeByEcShopEmployeeId(db, cfg.shopID, salesmanID);
                }
                if (EtypeInfo != null && EtypeInfo.Soncount == 0)
                {
                    erpcfg.ETypeId = EtypeInfo.EtypeID;
                    erpcfg.EtypeInfo = EtypeInfo;
                    // Unlike GetEtypeID, a handler with no department, or with department "0",
                    // clears DTypeId and DtypeInfo instead of keeping the earlier department.
                    if (!string.IsNullOrEmpty(EtypeInfo.DtypeID) && EtypeInfo.DtypeID != "0")
                    {
                        erpcfg.DTypeId = EtypeInfo.DtypeID;
                        erpcfg.DtypeInfo = configer.GetDtypeInfoByDTypeID(db, EtypeInfo.DtypeID);
                    }
                    else
                    {
                        erpcfg.DTypeId = "";
                        erpcfg.DtypeInfo = null;
                    }
                }
                else
                {
                    // A handler whose Soncount is not 0 is discarded, so the customer fallback
                    // below and SetStockAndStype both see no handler.
                    EtypeInfo = null;
                }
            }

            if (btype != null)
            {
                if (EtypeInfo == null || string.IsNullOrEmpty(EtypeInfo.EtypeID))
                {
                    if (!string.IsNullOrEmpty(btype.EtypeID) && btype.EtypeID != "0")
                    {
                        // ETypeId is set to the customer's handler before the lookup, so it stays
                        // set even when the lookup fails. In that case EtypeInfo keeps its earlier
                        // value. The lookup prefers the ID held in btype.EtypeInfo when present.
                        erpcfg.ETypeId = btype.EtypeID;
                        EtypeInfo = configer.GetEmployeeInfoByETypeID(db, btype.EtypeInfo?.EtypeID ?? btype.EtypeID);
                        if (EtypeInfo != null && EtypeInfo.Soncount == 0)
                        {
                            erpcfg.ETypeId = btype.EtypeID;
                            erpcfg.EtypeInfo = EtypeInfo;
                            if (!string.IsNullOrEmpty(EtypeInfo.DtypeID) && EtypeInfo.DtypeID != "0")
                            {
                                var dtypeinfo = configer.GetDtypeInfoByDTypeID(db, EtypeInfo.DtypeID);
                                // The department changes only when its record is found. Otherwise
                                // the department from the earlier configuration is kept.
                                if (dtypeinfo != null)
                                {
                                    erpcfg.DTypeId = EtypeInfo.DtypeID;
                                    erpcfg.DtypeInfo = dtypeinfo;
                                }
                            }

                        }
                        else
                        {
                            EtypeInfo = null;
                        }
                    }
                }
            }

            //仓库
            if (!string.IsNullOrEmpty(StorageId) && isMatchWarehouse(cfg))
            {
                var lstKid = new List<string>();
                lstKid.Add(StorageId);
                var RaldalinStorageRelationsLst = configer.GetStorageRelationsByEcshopKID(db, cfg, lstKid);
                var ktypeInfo = GetKTypeInfo(cfg, erpcfg, RaldalinStorageRelationsLst, StorageId);
                erpcfg.KTypeId = ktypeInfo.ERPType;
                erpcfg.KtypeInfo = new KtypeInfo()
                {
                    KtypeID = ktypeInfo.ERPType,
                    KUserCode = ktypeInfo.ErpStorageNo,
                    KFullName = ktypeInfo.ErpStorageName
                };
            }
            else
            {
                erpcfg.KtypeInfo = configer.GetKtypeInfoByKTypeID(db, erpcfg.KTypeId);
            }
            // SetStockAndStype runs last because it reads the accepted handler, which is null when
            // none qualified. It may change STypeId and KTypeId, but KtypeInfo was filled before
            // this call and is not reloaded.
            SetStockAndStype(db, cfg, erpcfg, btype, EtypeInfo, salesmanID, StorageId);
            return erpcfg;
        }
        /// <summary>
        /// 设置方案仓库与销售类型
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="btype"></param>
        /// <param name="etype"></param>
        /// <param name="order"></param>
        protected static void SetStockAndStype(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, BtypeInfo btype, EtypeInfo etype, OrderIndexResult order)
        {
            // Passes the order's salesman and storage ID to the string overload.
            SetStockAndStype(db, cfg, erpcfg, btype, etype, order.salesmanID, order.StorageId);
        }
        /// <summary>
        /// 设置方案仓库与销售类型
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="btype"></param>
        /// <param name="etype"></param>
        /// <param name="salesmanID"></param>
        /// <param name="StorageId"></param>
        protected static void SetStockAndStype(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, BtypeInfo btype, EtypeInfo etype, string salesmanID, string StorageId)
        {

            // Nothing changes unless the AutoSelectStkInRecord entry exists with a non-empty
            // value.
            if (!isAutoSelectStypeByEType(cfg))
            {
                return;
            }
            if (cfg == null || cfg.ExtInfo == null || cfg.ExtInfo.Count == 0)
            {
                return;
            }
            // The entry is known to exist here because isAutoSelectStypeByEType returned true. Its
            // value is read as an AutoSelectStypeByEType, with Default as the fallback.
            var configStype = cfg.ExtInfo.FirstOrDefault(x => x.KeyWord == EnumIdentification.AutoSelectStkInRecord.ToString()).KeyValue.ToEnum<AutoSelectStypeByEType>(AutoSelectStypeByEType.Default);
            // Default mode uses the warehouse mapping, EType mode uses the handler and then the
            // customer, and any other mode value changes nothing.
            if (configStype != AutoSelectStypeByEType.Default)
            {
                if (configStype == AutoSelectStypeByEType.EType)
                {
                    bool isFind = false;
                    //首先取订单业务员
                    if (!string.IsNullOrEmpty(salesmanID) || salesmanID?.Trim() != "0")
                    {
                        // The handler's sales type is taken first. Its warehouse replaces KTypeId
                        // only when set.
                        if (etype != null && !string.IsNullOrEmpty(etype.StypeId))
                        {
                            erpcfg.STypeId = etype.StypeId;
                            if (!string.IsNullOrEmpty(etype.KtypeId))
                            {
                                erpcfg.KTypeId = etype.KtypeId;
                            }
                            isFind = true;
                        }
                    }

                    // The customer's sales type and warehouse are used only when the handler
                    // supplied no sales type and the customer has a handler other than "0".
                    if (!isFind && btype != null && !string.IsNullOrEmpty(btype.EtypeID) && btype.EtypeID != "0")
                    {
                        //如果没有则取客户经办人
                        if (!string.IsNullOrEmpty(btype.STypeId))
                        {
                            erpcfg.STypeId = btype.STypeId;
                            if (!string.IsNullOrEmpty(btype.KtypeId))
                            {
                                erpcfg.KTypeId = btype.KtypeId;
                                return;
                            }
                        }
                    }
                }
            }
            else
            {
                // In the Default mode, the sales type and warehouse come from the mapping for the
                // order's shop warehouse. When no mapping exists, erpcfg is left unchanged, and an
                // empty sales type or warehouse keeps the configured one.
                var ecshopStorageId = StorageId;
                var configStorage = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpStypeByEcShopStorageId(db, cfg.shopID, ecshopStorageId);
                if (configStorage != null)
                {
                    if (!string.IsNullOrEmpty(configStorage.StypeID))
                    {
                        erpcfg.STypeId = configStorage.StypeID;
                    }
                    if (!string.IsNullOrEmpty(configStorage.KtypeID))
                    {
                        erpcfg.KTypeId = configStorage.KtypeID;
                    }
                }

            }

        }

        /// <summary>
        /// 判断是否勾选，根据操作员配置默认销售类型与仓库
        /// </summary>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public static bool isAutoSelectStypeByEType(RaldalinConfig cfg)
        {
            // True whenever the AutoSelectStkInRecord entry has any non-empty value. Even a value
            // that reads as Default enables the Default-mode mapping in SetStockAndStype.
            if (cfg == null)
            {
                return false;
            }
            if (cfg.ExtInfo == null || cfg.ExtInfo.Count == 0)
            {
                return false;
            }
            var extConfig = cfg.ExtInfo.FirstOrDefault(x => x.KeyWord == EnumIdentification.AutoSelectStkInRecord.ToString());
            return extConfig != null && !string.IsNullOrEmpty(extConfig.KeyValue);

        }

        /// <summary>
        /// Unit matching is on only when the CommonConfig_IsMatchUnit entry exists and its value
        /// converts to true.
        /// </summary>
        public static bool isMatchUnit(RaldalinConfig cfg)
        {
            if (cfg.ExtInfo == null) return false;
            var extConfig = cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.CommonConfig_IsMatchUnit.ToString());
            if (extConfig != null && extConfig.KeyValue.ToBoolean())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Warehouse matching gates every warehouse mapping above. A missing, empty or whitespace
        /// value means off; otherwise ToBool decides.
        /// </summary>
        public static bool isMatchWarehouse(RaldalinConfig cfg)
        {
            if (cfg.ExtInfo == null) return false;
            var extConfig = cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.CommonConfig_IsMatchWarehouse.ToString());
            if (extConfig == null || string.IsNullOrWhiteSpace(extConfig.KeyValue))
                return false;
            else
                return extConfig.KeyValue.ToBool();
        }
        /// <summary>
        /// 下单电商是否需要计算优惠金额
        /// </summary>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public static bool isCalculationDiscount(RaldalinConfig cfg)
        {
            // Discount calculation is on only when the PlaceOrder_CalculationDiscount entry exists
            // and ToBoolean(false) gives true for its value.
            if (cfg.ExtInfo == null) return false;
            var extConfig = cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.PlaceOrder_CalculationDiscount.ToString());
            if (extConfig != null && extConfig.KeyValue.ToBoolean(false))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 订单整单运费保留2位，默认保留4位
        /// </summary>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public static bool isDlyFeePrec(RaldalinConfig cfg)
        {
            // Any non-empty dlyFeePrec text turns this on; its content is not read. cfg.extCfg
            // must not be null.
            return !string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec);
        }

        /// <summary>
        /// Returns only the ERP warehouse ID from GetKTypeInfo.
        /// </summary>
        public static string GetKType(RaldalinConfig cfg, RaldalinConfigErp erpCfg, List<RaldalinStorageRelations> ktypeList, string ecShopKid)
        {
            var retKtye = GetKTypeInfo(cfg, erpCfg, ktypeList, ecShopKid);
            return retKtye.ERPType;
        }
        public static RaldalinStorageRelations GetKTypeInfo(RaldalinConfig cfg, RaldalinConfigErp erpCfg, List<RaldalinStorageRelations> ktypeList, string ecShopKid)
        {

            // The result starts as the warehouse erpCfg already holds, so every early return gives
            // that warehouse.
            var retStorage = new RaldalinStorageRelations()
            {
                ErpStorageNo = erpCfg.KtypeInfo?.KUserCode,
                ErpStorageName = erpCfg.KtypeInfo?.KFullName,
                ERPType = erpCfg.KTypeId,

            };
            if (!isMatchWarehouse(cfg))
            {
                return retStorage;
            }
            if (string.IsNullOrEmpty(ecShopKid))
            {
                return retStorage;
            }
            // The mapping replaces the default only when a row matches the trimmed ID and has an
            // ERPType. For example, a row with an empty ERPType leaves the default. ktypeList must
            // not be null once matching is on and an ID is given.
            var controlKtype = ktypeList.Find(x => x.EcShopStorageID.Trim() == ecShopKid.Trim());
            if (controlKtype != null && !string.IsNullOrEmpty(controlKtype.ERPType))
            {
                retStorage.ERPType = controlKtype.ERPType;
                retStorage.ErpStorageNo = controlKtype.ErpStorageNo;
                retStorage.ErpStorageName = controlKtype.ErpStorageName;
            }
            return retStorage;
        }

        /// <summary>
        /// Returns only the inbound ERP warehouse ID from GetKTypeInfoIn.
        /// </summary>
        public static string GetKTypeIn(RaldalinConfig cfg, RaldalinConfigErp erpCfg, List<RaldalinStorageRelations> ktypeList, string ecShopInKid)
        {
            var retKtye = GetKTypeInfoIn(cfg, erpCfg, ktypeList, ecShopInKid);
            return retKtye.ERPType;
        }

        public static RaldalinStorageRelations GetKTypeInfoIn(RaldalinConfig cfg, RaldalinConfigErp erpCfg, List<RaldalinStorageRelations> ktypeList, string ecShopInKid)
        {
            // Mirrors GetKTypeInfo, but the default comes from the second warehouse fields
            // KTypeId2 and KtypeInfo2.
            var retStorage = new RaldalinStorageRelations()
            {
                ErpStorageNo = erpCfg.KtypeInfo2?.KUserCode,
                ErpStorageName = erpCfg.KtypeInfo2?.KFullName,
                ERPType = erpCfg.KTypeId2,

            };
            if (!isMatchWarehouse(cfg))
            {
                return retStorage;
            }
            if (string.IsNullOrEmpty(ecShopInKid))
            {
                return retStorage;
            }
            var controlKtype = ktypeList.Find(x => x.EcShopStorageID.Trim() == ecShopInKid.Trim());
            if (controlKtype != null && !string.IsNullOrEmpty(controlKtype.ERPType))
            {
                retStorage.ERPType = controlKtype.ERPType;
                retStorage.ErpStorageNo = controlKtype.ErpStorageNo;
                retStorage.ErpStorageName = controlKtype.ErpStorageName;
            }
            return retStorage;



        }



        /// <summary>
        /// 获取订单/退货单/报损报溢单明细的所有仓库id的list
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="details"></param>
        /// <returns></returns>
        public static List<RaldalinStorageRelations> GetKTypeList<T>(IDataBase db, RaldalinConfig cfg, List<T> details) where T : OrderDetailResult
        {
            // Collects the storage ID of every detail line, including empty and repeated ones. The
            // string overload filters them.
            List<string> KidList = details.Select(s => s.StorageId).ToList();
            return GetKTypeList(db, cfg, KidList);
        }
        /// <summary>
        /// 获取订单/退货单/报损报溢单明细的所有仓库id的list
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="details"></param>
        /// <returns></returns>
        public static List<RaldalinStorageRelations> GetKTypeList(IDataBase db, RaldalinConfig cfg, List<OrderDetailResult> details)
        {
            List<string> KidList = details.Select(s => s.StorageId).ToList();
            return GetKTypeList(db, cfg, KidList);
        }
        /// <summary>
        /// 获取订单/退货单/报损报溢单明细的所有仓库id的list
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="details"></param>
        /// <returns></returns>
        public static List<RaldalinStorageRelations> GetKTypeList(IDataBase db, RaldalinConfig cfg, List<returnedItemsResult> details)
        {
            // Returned-item lines carry their warehouse as warehouseId instead of StorageId.
            List<string> KidList = details.Select(s => s.warehouseId).ToList();
            return GetKTypeList(db, cfg, KidList);
        }

        public static List<RaldalinStorageRelations> GetKTypeList(IDataBase db, RaldalinConfig cfg, List<string> storageIds)
        {
            List<RaldalinStorageRelations> RaldalinStorageRelationsLst = new List<RaldalinStorageRelations>();
            // The result is an empty list, never null, when matching is off or no usable IDs
            // remain.
            if (!isMatchWarehouse(cfg))
            {
                return RaldalinStorageRelationsLst;
            }

            // Empty and null IDs are dropped. Repeated IDs are passed on as they are.
            var findNotEmitKids = storageIds.FindAll(x => !string.IsNullOrEmpty(x));
            if (findNotEmitKids == null || findNotEmitKids.Count == 0)
            {
                return RaldalinStorageRelationsLst;
            }



            var findDisctictKids = findNotEmitKids.ToArray();
            if (findDisctictKids == null || findDisctictKids.Length == 0)
            {
                return RaldalinStorageRelationsLst;
            }

            RaldalinStorageRelationsLst = SyncFactory.GetConfig(cfg.shopID.ToString()).GetStorageRelationsByEcshopKID(db, cfg, findDisctictKids.ToList());
            return RaldalinStorageRelationsLst;

        }

        /// <summary>
        /// 导入订单时的支付状态
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public static string GetImportOrderState(IDataBase db, int shopId)
        {
            // The configuration is reloaded from the database by shop ID rather than taken from a
            // caller.
            var cfgDal = new RaldalinDal();
            var cfg = cfgDal.GetRaldalinConfig(db, shopId.ToString());
            if (cfg == null)
            {
                // A missing configuration or an empty orderState both fall back to
                // TRADE_NO_CREATE_PAY.
                return OrderTradeStatusEnum.TRADE_NO_CREATE_PAY.ToString();
            }

            if (!string.IsNullOrEmpty(cfg.orderState))
            {
                return cfg.orderState;
            }
            return OrderTradeStatusEnum.TRADE_NO_CREATE_PAY.ToString();
        }

        /// <summary>
        /// 获取收货信息
        /// </summary>
        /// <param name="index">订单实体</param>
        /// <param name="length">截取长度</param>
        /// <returns></returns>
        public static string GetConsigneeInfo(OrderIndexResult index, int length = 255)
        {
            // All nine consignee fields are always written, and blank fields show as empty text.
            // The first label has no colon while the others use a full-width colon.
            string consigneeInfo = "收货人姓名" + index.addName
            + ";收货人手机号码：" + index.addMobile
            + ";收货人邮编：" + index.addZip
            + ";收货人省：" + index.addProvince
            + ";收货人市：" + index.addCity
            + ";收货人区：" + index.addDistrict
            + ";收货人街道：" + index.addStreet
            + ";收货人详细地址：" + index.addAddr
            + ";收货人座机号：" + index.addTel;
            //按默认编码截取指定字节数
            string resultComment = Encoding.Default.GetByteCount(consigneeInfo) > length ? Encoding.Default.GetString(Encoding.Default.GetBytes(consigneeInfo), 0, length) : consigneeInfo;
            resultComment = Encoding.Default.GetByteCount(consigneeInfo) > length ? resultComment.Substring(0, resultComment.Length - 1) : resultComment;
            return resultComment;
        }

        /// <summary>
        /// 从订单中心获取指定状态的订单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="OrderNo">订单编码</param>
        /// <param name="orderState"></param>
        /// <returns></returns>
        public static OrderIndexResult getOrderByNo(RaldalinConfig cfg, string OrderNo, string orderState)
        {
            try
            {
                // A new API client is created on each call from the shop's secret, token and ID.
                return new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID).OrderGetByOrderNo(OrderNo, orderState);
            }
            catch
            {
                // Any exception from building the client or from the call gives null, so callers
                // cannot tell a failed call from an order that was not returned.
                return null;
            }
        }

        /// <summary>
        /// 仓库
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="storageId">仓库</param>
        /// <returns></returns>
        public static bool CheckExceptWarehouse(RaldalinConfig cfg, RaldalinConfigErp erpcfg, string storageId)
        {
            // Either match suffices: the ERP warehouse ID against an entry's TypeId, or the shop
            // storage ID against an entry's Id. Both are exact, untrimmed comparisons.
            if (cfg.ExceptWarehouse == null || cfg.ExceptWarehouse.Count == 0) return false;
            if (!string.IsNullOrWhiteSpace(erpcfg.KTypeId) && cfg.ExceptWarehouse.Find(i => i.TypeId == erpcfg.KTypeId) != null) return true;
            if (!string.IsNullOrWhiteSpace(storageId) && cfg.ExceptWarehouse.Find(i => i.Id == storageId) != null) return true;
            return false;
        }

        /// <summary>
        /// 仓库
        /// </summary>
        /// <param name="cfg">方案</param>
        /// <param name="erpcfg">方案</param>
        /// <param name="storageId">仓库</param>
        /// <returns></returns>
        public static bool CheckReturnOrderExceptWarehouse(RaldalinConfig cfg, RaldalinConfigErp erpcfg, string storageId)
        {
            // Unlike CheckExceptWarehouse, an empty ERP warehouse ID gives false at once, even
            // when storageId itself is listed.
            if (string.IsNullOrWhiteSpace(erpcfg.KTypeId)) return false;
            if (cfg.ReturnOrderExceptWarehouse == null || cfg.ReturnOrderExceptWarehouse.Count == 0) return false;
            if (!string.IsNullOrWhiteSpace(erpcfg.KTypeId) && cfg.ReturnOrderExceptWarehouse.Find(i => i.TypeId == erpcfg.KTypeId) != null) return true;
            if (!string.IsNullOrWhiteSpace(storageId) && cfg.ReturnOrderExceptWarehouse.Find(i => i.Id == storageId) != null) return true;
            return false;
        }



        /// <summary>
        /// 获取订单发货时间，如果没有则下单时间
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        public static string GetOrderDeTimeString(OrderIndexResult order)
        {
            // DeliveryTime is converted with createTime as its fallback, and createTime with the
            // current time as its fallback. Only the date is kept, as yyyy-MM-dd.
            return order.DeliveryTime.ToDateTimeIfNullOrEmpty(order.createTime.ToDateTimeIfNull(DateTime.Now)).ToString("yyyy-MM-dd");
        }


        /// <summary>
        /// 写日志
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="title"></param>
        /// <param name="msg"></param>
        public static void WriteLog(RaldalinConfig cfg, string title, string msg)
        {
            ILog logger = LogHelper.GetLogger();
            // The caption is built as "title shop:ID" so entries can be told apart by shop. The
            // message is then written at Notice level.
            logger.Caption = string.Format("{0} shop:{1}", title, cfg.shopID);
            logger.Content.AppendNewLine(msg);
            logger.WriteLog(LogType.Notice);
        }

        /// <summary>
        /// 写日志
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="title"></param>
        /// <param name="ex"></param>
        public static void WriteLog(RaldalinConfig cfg, string title, Exception ex)
        {
            // A null exception writes nothing.
            if (ex == null) return;
            ILog logger = LogHelper.GetLogger();
            logger.Caption = string.Format("{0} shop:{1}", title, cfg.shopID);
            logger.WriteTraceLog(ex);
            if (ex.InnerException != null)
            {
                // Each nested level is logged as its own entry with "-内部错误" appended again. Two
                // nested inner exceptions give the captions "T", "T-内部错误" and "T-内部错误-内部错误".
                WriteLog(cfg, title + "-内部错误", ex.InnerException);
            }
        }
    }
}
