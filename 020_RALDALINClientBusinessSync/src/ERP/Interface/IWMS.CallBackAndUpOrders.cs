/*
 * Handles warehouse callbacks for orders uploaded from the ERP, and pushes warehouse stock figures
 * to shop product attributes. The callback path checks the bill numbers and maps the order type to
 * a group: 1 for in, 2 for out, 3 for stock adjustments, and 9999999 for none. It then checks
 * stored upload records for repeat callbacks, dispatches to a per-type handler, and writes the
 * outcome back to the in or out upload table. The remark path continues only when the bill
 * config's OrderStatus is "2", and it wraps the remark update and the status write in one database
 * transaction. The stock path sends each formatted quantity to the shop API and keeps a merged log
 * of each product's custom fields.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using RALDALIN.SDK;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Interface
{
    public abstract partial class IWMS
    {
        /// <summary>
        /// For each warehouse stock row, finds the shop mapping whose EcShopSkuID equals the row's
        /// pid, then resolves that mapping again through product by its ERP id. It joins the
        /// showField values, formats them, and sends the text as one custom-field attribute through
        /// SetProductExtAttr. Rows with no mapping, or with only blank field values, are skipped.
        /// </summary>
        private void PushEcProductExtAttr(IDataBase db, int shopId, RaldalinToEcShopGoodsBatchNo raldalinToEcShop, IProduct product, RaldalinConfig toEcSshopCfg, string[] showField, List<RaldalinProductRelations> raldalinProducts, CoreAPIResult<WMSPyteLastGoodsQtyResult> sdkResult)
        {
            // Declared once outside the loop, but reset at the start of every row before values
            // are appended.
            var qty = string.Empty;
            foreach (var item in sdkResult.result.list)
            {
                // Find returns the first match only, so any later mappings with the same SKU id
                // are not used for this row.
                var raldalinProduct = raldalinProducts.Find(p => p.EcShopSkuID == item.pid);
                if (raldalinProduct == null) continue;
                // Replaces the first lookup with the relation returned by product for the same ERP
                // product id. Its EcShopProductID is the one that is pushed.
                raldalinProduct =
                     product.GetPtypeByErpProductID(db, raldalinToEcShop.EcShopId,
                         raldalinProduct.ErpProductID);
                if (raldalinProduct == null) continue;
                qty = "";
                foreach (var v in showField)
                {
                    // Each value is followed by one space, and a null value adds just the space.
                    // For example, two null fields give two spaces, which trim to empty at the
                    // next check, so nothing is pushed.
                    qty += item.GetFiledValue(v, false)?.ToString() + " ";
                }
                // Only a row that has at least one non-blank field value reaches the API.
                if (!qty.Trim().IsNullOrEmpty())
                {
                    // The joined text is replaced by the ShowFormat output, which is given the
                    // text, the quantity converted with ToDecimalIfNull and kept to two decimal
                    // places, and the unit name.
                    qty = raldalinToEcShop.ShowFormat.Format(qty, item.qty.ToDecimalIfNull().ToKeepDecimalPlaces(2), item.unitName);
                    ParamSetExtAttr param = new ParamSetExtAttr
                    {
                        productId = raldalinProduct.EcShopProductID,
                        attrs = new List<NameValue>
                        {
                            new NameValue
                            {
                                // The attribute name comes from the config's ProductCustomField.
                                // SetProductExtAttr removes this same name from the old logged
                                // attributes before merging, so the new value takes its place.
                                name = raldalinToEcShop.ProductCustomField,
                                value = qty
                            }
                        }
                    };
                    // The bool result is not checked. Whether the push worked shows only in the
                    // saved log's SyncState.
                    SetProductExtAttr(db, shopId, raldalinToEcShop.EcShopId, toEcSshopCfg, param,
                        raldalinProduct, raldalinToEcShop);
                }
            }
        }
        /// <summary>
        /// Sends the attribute to the shop API and sets SyncState to 1 only on success. Any
        /// exception from the call is swallowed, so the log is written whether or not the push
        /// worked. Before saving, earlier logged attributes for the same shop and ERP product are
        /// merged in, and the result of the save is returned.
        /// </summary>
        private bool SetProductExtAttr(IDataBase db, int shopid, int ecShopId, RaldalinConfig toEcConfig, ParamSetExtAttr model, RaldalinProductRelations relation, RaldalinToEcShopGoodsBatchNo raldalinToEcShop)
        {
            RaldalinProductCustomFieldLogDal dal = new RaldalinProductCustomFieldLogDal();
            // The log starts with only the new attributes as JSON. SyncState keeps its default
            // unless the API call succeeds.
            RaldalinProductCustomFieldLog log = new RaldalinProductCustomFieldLog() { ShopId = shopid, ErpProductId = relation.ErpProductID, ErpProductNo = relation.ErpProductNo, ErpProductName = relation.ErpProductName, CustomFields = model.attrs?.GetJsonByObj() };
            try
            {
                // A new API client is built for each call from the config's secret and access
                // token and the shop id.
                CoreAPIResult<SetExtAttrResult> apiResult = new RaldalinServiceAPI(toEcConfig.appSecret, toEcConfig.AccessToken, ecShopId).SetExtAttr(model);
                // A missing response or result is turned into an exception. Its text is the API
                // message, or a fixed fallback when that is null.
                if (apiResult == null || apiResult.result == null)
                    throw new Exception(apiResult?.message ?? "开放接口请求错误");
                // A result state of 0 counts as failure, with the shop's own msg used as the error
                // text when it is present.
                if (apiResult.result.state == 0)
                    throw new Exception(apiResult.result.msg ?? "商城接口未知错误");
                // Reached only when both checks above pass without throwing.
                log.SyncState = 1;
            }
            catch (Exception)
            {
            }
            // Exceptions from the push are dropped by the empty catch, so control always reaches
            // this lookup. It finds the existing log row for this shop and ERP product.
            var otherOldModel = dal.GetIdByErpProductId(db, shopid, log.ErpProductId);

            // Merging happens only when an existing row with a positive Id was found.
            if (otherOldModel != null && otherOldModel.Id > 0)
            {
                //合并原有扩展属性
                var otherlisAttr = otherOldModel.CustomFields.ParseFormJson<List<NameValue>>();

                // Drops the old entry for this custom field so the newly pushed value replaces it
                // rather than appearing twice.
                otherlisAttr = otherlisAttr.Where(p => p.name != raldalinToEcShop.ProductCustomField).ToList();

                if (otherlisAttr != null)
                {
                    // Appends onto the caller's model.attrs list, which changes that object. For
                    // example, new [A="5 pcs"] plus old [A="3", B="x"] gives [A="5 pcs", B="x"].
                    model.attrs.AddRange(otherlisAttr);
                }

            }
            // Serialized again after the merge. The shop API received only the new attribute, but
            // the log holds the merged set.
            log.CustomFields = model.attrs?.GetJsonByObj();
            return dal.SaveProductCustomFieldLog(db, log);

        }

        /// <summary>
        /// Handles one warehouse callback for an uploaded ERP bill. It checks both bill numbers,
        /// maps the type to group 1, 2 or 3, and rejects a WMS number or ERP number already written
        /// back. It then runs the handler for the type and records the message and sync flag on the
        /// upload record. Failures from the handler are recorded before a WMSException is thrown
        /// again.
        /// </summary>
        public virtual String CallBack1(IDataBase db, int shopID, ParamCallBack param, EnumUpOrderType upOderType)
        {
            string returnMsg = "";
            #region 验证接口参数
            // Both the ERP and WMS bill numbers are required, and a missing one fails with code
            // -2.
            if (string.IsNullOrEmpty(param.ERPBillNo)
                || string.IsNullOrEmpty(param.WMSBillNo))
            {
                throw new WMSException(-2, "请传入单号信息");
            }
            int orderType = IWMS.GetOrderType(upOderType, true);
            // 9999999 is what GetOrderType returns for a type it does not map. With isDecideOrder
            // true, 订单, 销售订单 and 无偿借入单 all map to a group.
            if (orderType == 9999999)
            {
                // The message shows param.orderTypeCode, not the enum value that failed to map.
                throw new WMSException(-2, "未找到单据类型:" + param.orderTypeCode);
            }

            // The converted type is used to build and look up the upload record, while the switch
            // below still branches on the original upOderType.
            EnumUpOrderType conversionOrderType = this.UpOrderTypeConversion(upOderType);
            // This record is built before the repeat checks. A validation failure from here up to
            // the try block throws without writing it.
            var raldalinUpOrder = CallBackGetRaldalinUpOrder(shopID, param, conversionOrderType, EnumUpOrderStatus.更新备注);

            #region 检查WMS单号是否重复回写
            // A non-empty result means this WMS number already produced an ERP bill. The
            // StopCallBack code carries that bill number.
            string erpBillNo = this.IsExitByWMSNumber(db, param.WMSBillNo, shopID, orderType);
            if (!string.IsNullOrWhiteSpace(erpBillNo))
            {
                throw new WMSException(this.StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + erpBillNo, erpBillNo);
            }
            #endregion

            #region 获取上载单据信息
            // Looks up the uploaded record by the ERP bill number, the converted type as an int,
            // and the in/out group.
            var upOrder = this.GetUpOrder(db, param.ERPBillNo, shopID, (int)conversionOrderType, orderType);
            if (upOrder == null)
            {
                throw new WMSException(-2, "单据没有上载或上载失败，不能进行回调写入！");
            }
            // CallBackOrderNo and CallBackErpNewOrderNo are filled by CallBackUpdateRemark on
            // success. These Contains checks read them to stop a second write-back.
            if (!string.IsNullOrEmpty(upOrder.CallBackOrderNo)
                && upOrder.CallBackOrderNo.Contains(param.WMSBillNo))
            {
                throw new WMSException(this.StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + erpBillNo, erpBillNo);
            }

            if (!string.IsNullOrEmpty(upOrder.CallBackErpNewOrderNo)
                && upOrder.CallBackErpNewOrderNo.Contains(param.ERPBillNo))
            {
                throw new WMSException(this.StopCallBack, "ERP单号：" + param.ERPBillNo + ",已回写过", param.ERPBillNo);
            }

            #endregion
            #endregion
            try
            {
                // Branches on the unconverted type. In/out pairs share one handler and pass 1 for
                // the in side or 2 for the out side.
                switch (upOderType)
                {
                    case EnumUpOrderType.订单:
                        returnMsg = BuyOrderCallBack(db, shopID, raldalinUpOrder, param);
                        break;
                    case EnumUpOrderType.销售退单:
                        returnMsg = SaleOrderReturnCallBack(db, shopID, raldalinUpOrder, param);
                        break;
                    case EnumUpOrderType.其他入库单:
                        returnMsg = OtherInOrderCallBack(db, shopID, raldalinUpOrder, param);
                        break;
                    case EnumUpOrderType.转仓单_进:
                        returnMsg = TransferOrderCallBack(db, shopID, raldalinUpOrder, param, 1);
                        break;
                    case EnumUpOrderType.采购入库单:
                        returnMsg = BuyWarehouseCallBack(db, shopID, raldalinUpOrder, param);
                        break;
                    case EnumUpOrderType.拆装入库单:
                        returnMsg = DisAndAssOrderCallBack(db, shopID, raldalinUpOrder, param, 1);
                        break;
                    case EnumUpOrderType.领料入库单:
                        returnMsg = ReceiveOrderCallBack(db, shopID, raldalinUpOrder, param);
                        break;
                    case EnumUpOrderType.销售换货单_进:
                        returnMsg = SaleGoodsExchangeCallBack(db, shopID, raldalinUpOrder, param, 1);
                        break;
                    case EnumUpOrderType.调拨单:
                        returnMsg = TLDCallBack(db, shopID, raldalinUpOrder, param);
                        break;
                    case EnumUpOrderType.无偿入库单:
                        returnMsg = WGRKDCallBack(db, shopID, raldalinUpOrder, param);
                        break;
                    case EnumUpOrderType.业务类型调拨入库:
                        returnMsg = StypeTransferInCallBack(db, shopID, raldalinUpOrder, param);
                        break;
                    case EnumUpOrderType.受托转出回退单:
                        returnMsg = EntrustOutBackBill(db, shopID, raldalinUpOrder, param);
                        break;
                    case EnumUpOrderType.受托转入单:
                        returnMsg = BeEntrustInBill(db, shopID, raldalinUpOrder, param);
                        break;
                    case EnumUpOrderType.组装销售单:
                        returnMsg = CombinationProductSaleReturnCallBack(db, shopID, raldalinUpOrder, param);
                        break;
                    case EnumUpOrderType.采购通知单:
                        returnMsg = BuyNoticeOrderCallBack(db, shopID, raldalinUpOrder, param);
                        break;
                    case EnumUpOrderType.销售退货通知单:
                        returnMsg = SaleReturnNoticeCallBack(db, shopID, raldalinUpOrder, param);
                        break;
                    case EnumUpOrderType.组装拆卸通知单_进:
                        returnMsg = DisAndAssNoticeOrderCallBack(db, shopID, raldalinUpOrder, param, 1);
                        break;
                    case EnumUpOrderType.借用单:
                        returnMsg = BorrowOrderCallBack(db, shopID, raldalinUpOrder, param);
                        break;
                    case EnumUpOrderType.借入单:
                        returnMsg = LoanOutInOrderCallBack(db, shopID, raldalinUpOrder, param);
                        break;
                    case EnumUpOrderType.无偿借入单:
                        returnMsg = WWJGDCallBack(db, shopID, raldalinUpOrder, param);
                        break;
                    case EnumUpOrderType.移库单_进:
                        returnMsg = ProudctMoveWareHouseNoticeCallBack(db, shopID, raldalinUpOrder, param, 1);
                        break;
                    case EnumUpOrderType.采购换货单_进:
                        returnMsg = BuyGoodsExchangeCallBack(db, shopID, raldalinUpOrder, param, 1);
                        break;
                    case EnumUpOrderType.销售订单:
                        returnMsg = SaleOrderCallBack(db, shopID, raldalinUpOrder, param);
                        break;
                    case EnumUpOrderType.仓库退货单:
                        returnMsg = SaleWarehouseCallBack(db, shopID, raldalinUpOrder, param);
                        break;
                    case EnumUpOrderType.采购退货单:
                        returnMsg = BuyOrderReturnCallBack(db, shopID, raldalinUpOrder, param);
                        break;
                    case EnumUpOrderType.其他出库单:
                        returnMsg = OtherOutOrderCallBack(db, shopID, raldalinUpOrder, param);
                        break;
                    case EnumUpOrderType.转仓单_出:
                        // The out side of the transfer handler also used for 转仓单_进, where 1 is
                        // passed instead.
                        returnMsg = TransferOrderCallBack(db, shopID, raldalinUpOrder, param, 2);
                        break;
                    case EnumUpOrderType.组装拆卸通知单_出:
                        returnMsg = DisAndAssNoticeOrderCallBack(db, shopID, raldalinUpOrder, param, 2);
                        break;
                    case EnumUpOrderType.拆装出库单:
                        returnMsg = DisAndAssOrderCallBack(db, shopID, raldalinUpOrder, param, 2);
                        break;
                    case EnumUpOrderType.销售换货单_出:
                        returnMsg = SaleGoodsExchangeCallBack(db, shopID, raldalinUpOrder, param, 2);
                        break;
                    case EnumUpOrderType.赠品出库单:
                        returnMsg = GiveOrderCallBack(db, shopID, raldalinUpOrder, param);
                        break;
                    case EnumUpOrderType.领料出库单:
                        returnMsg = LLDCallBack(db, shopID, raldalinUpOrder, param);
                        break;
                    case EnumUpOrderType.业务类型调拨出库:
                        returnMsg = StypeTransferOutCallBack(db, shopID, raldalinUpOrder, param);
                        break;
                    case EnumUpOrderType.受托转出单:
                        returnMsg = EntrustOutBill(db, shopID, raldalinUpOrder, param);
                        break;
                    case EnumUpOrderType.受托转入回退单:
                        returnMsg = BeEntrustInBackBill(db, shopID, raldalinUpOrder, param);
                        break;
                    case EnumUpOrderType.组装拆卸单:
                        returnMsg = CombinationProductSaleOrderCallBack(db, shopID, raldalinUpOrder, param);
                        break;

                    case EnumUpOrderType.组装销售通知单:
                        returnMsg = CombinationProductSaleCallBack(db, shopID, raldalinUpOrder, param);
                        break;
                    case EnumUpOrderType.销售通知单:
                        returnMsg = SaleOrderNoticeCallBack(db, shopID, raldalinUpOrder, param);
                        break;
                    case EnumUpOrderType.采购退货通知单:
                        returnMsg = BuyReturnNoticeCallBack(db, shopID, raldalinUpOrder, param);
                        break;
                    case EnumUpOrderType.借出单:
                        returnMsg = LoanOutOrderCallBack(db, shopID, raldalinUpOrder, param);
                        break;
                    case EnumUpOrderType.归还单:
                        returnMsg = BorrowOutOrderCallBack(db, shopID, raldalinUpOrder, param);
                        break;
                    case EnumUpOrderType.移库单_出:
                        returnMsg = ProudctMoveWareHouseNoticeCallBack(db, shopID, raldalinUpOrder, param, 2);
                        break;
                    case EnumUpOrderType.采购换货单_出:
                        returnMsg = BuyGoodsExchangeCallBack(db, shopID, raldalinUpOrder, param, 2);
                        break;
                    // Reached by types that map to a group but have no handler here. For example,
                    // 盘点单 maps to 3 and 赠品入库单 maps to 1, so both pass the check above and then
                    // fail with -3. Because this is inside the try, the failure is recorded on the
                    // upload record.
                    default:
                        throw new WMSException(-3, "单据类型编号错误");

                }
            }
            catch (WMSException ex)
            {
                // A handler's WMSException is saved as the record's message. StopCallBack marks
                // the record as synced, and the exception is thrown again with the same code,
                // message and bill code.
                raldalinUpOrder.Message = ex.Message;
                if (ex.ErrorCode == this.StopCallBack)
                {
                    raldalinUpOrder.IsSync = 1;
                }
                this.UpdateUpOrder(db, raldalinUpOrder, orderType);
                throw new WMSException(ex.ErrorCode, ex.Message, ex.ErpBillCode);
            }
            catch (Exception ex)
            {
                // Any other exception is recorded without setting IsSync and is turned into a
                // WMSException with code -2.
                raldalinUpOrder.Message = ex.Message;
                this.UpdateUpOrder(db, raldalinUpOrder, orderType);
                throw new WMSException(-2, ex.Message);
            }
            // Only a handler that returns normally marks the record synced with its return message
            // unchanged.
            raldalinUpOrder.IsSync = 1;
            this.UpdateUpOrder(db, raldalinUpOrder, orderType);
            return returnMsg;
        }

        /// <summary>
        /// Runs the remark write-back for an ERP bill. It returns an empty string when the subclass
        /// has no ERP voucher type, when the type is unmapped, when a stocktake bill is not found,
        /// or when the config's OrderStatus is not "2". Only an OrderStatus of "2" reaches
        /// CallBackUpdateRemark.
        /// </summary>
        public virtual String CallBack2(IDataBase db, int shopID, ParamCallBack param, EnumUpOrderType upOderType)
        {
            #region 如果是专门基础档案进行回写不进行后续更新操作
            // With the base IsErpVchType, which returns empty, this method ends here. A subclass
            // must override it to go further.
            if (IsErpVchType().IsNullOrEmpty())
            {
                return string.Empty;
            }
            #endregion

            #region 获取和业务单据相对应的表头
            // With isDecideOrder false, 订单, 销售订单 and 无偿借入单 stay at 9999999 and return empty here.
            int orderType = IWMS.GetOrderType(upOderType, false);
            if (orderType == 9999999)
            {
                return string.Empty;
            }
            #endregion

            #region 获取单据，如果是盘点单据则进行盘盈单以及盘亏单的获取
            // The conversion runs after orderType was taken from the original type, so the group
            // does not change.
            upOderType = this.UpOrderTypeConversion(upOderType);
            // This is the default voucher type. For a stocktake bill it is replaced by the out
            // value from GetErpBill.
            string vchType = GetErpBillType(upOderType);
            DataSet erpSet = null;
            //盘点进行特殊处理
            if (upOderType == EnumUpOrderType.盘点单)
            {
                // Stocktaking fetches the bill now because the voucher type for the config lookup
                // comes from the bill itself.
                erpSet = GetErpBill(db, param, out vchType);
                if (erpSet == null || erpSet.Tables.Count == 0 || vchType.IsNullOrEmpty())
                {
                    return string.Empty;
                }
            }
            #endregion

            #region 获取表单对应的单据类型配置
            // Looks up configs for exactly one voucher type, and only the first one returned is
            // used.
            var configs = new RaldalinDal().GetRaldalinUpOrderBillConfigByOrderCode(db, shopID, new string[] { vchType }, orderType);
            var config = configs.FirstOrDefault();
            if (config == null)
                throw new WMSException(-3, "单据类型配置错误");
            #endregion

            if (config.OrderStatus == "2")//修改状态为2表示单据是创建之后暂存完整数据，然后进行暂存修改
            {
                // Reuses the stocktake data set when it was already fetched, and otherwise fetches
                // the bill here.
                if (erpSet == null || erpSet.Tables.Count == 0)
                {
                    erpSet = GetErpBill(db, param, out vchType);
                    if (erpSet == null || erpSet.Tables.Count == 0 || vchType.IsNullOrEmpty())
                    {
                        throw new WMSException(-3, "未找到对应的单据");
                    }
                }

                #region 使用新逻辑，通过ERP单据类型进行回写操作
                // Passes the already converted type, and returns the ERP bill number given by
                // CallBackUpdateRemark.
                return CallBackUpdateRemark(db, shopID, param, orderType, upOderType, erpSet);
                #endregion
            }
            else
            {
                // Any other OrderStatus means no write-back and an empty result.
                return string.Empty;
            }
        }

        /// <summary>
        /// Overridable hook for loading the ERP bill. The base delegates to GetOrderInfo, which
        /// also sets the voucher type.
        /// </summary>
        public virtual DataSet GetErpBill(IDataBase db, ParamCallBack param, out string vchType)
        {
            return GetOrderInfo(db, param, out vchType);
        }

        /// <summary>
        /// The base returns empty, which makes CallBack2 return at its first check.
        /// </summary>
        public virtual String IsErpVchType()
        {
            return string.Empty;
        }

        /// <summary>
        /// Maps an upload type to group 1 for in, 2 for out, 3 for stock adjustments, or 9999999
        /// for unmapped. isDecideOrder matters only for 订单, 销售订单 and 无偿借入单. For example, 订单 gives 1
        /// with true and 9999999 with false, and 销售订单 gives 2 with true.
        /// </summary>
        public static int GetOrderType(EnumUpOrderType upOderType, bool isDecideOrder = true)
        {
            int orderType = 9999999;
            switch (upOderType)
            {
                //采购订单，销售订单走此单据类型
                case EnumUpOrderType.订单:
                case EnumUpOrderType.销售订单:
                    // When false, both order types keep the 9999999 sentinel.
                    if (isDecideOrder)
                    {
                        if (upOderType == EnumUpOrderType.订单)
                        {
                            orderType = 1;
                        }
                        if (upOderType == EnumUpOrderType.销售订单)
                        {
                            orderType = 2;
                        }
                    }
                    break;

                //此部分为ERP入库接口
                case EnumUpOrderType.销售退单:
                case EnumUpOrderType.其他入库单:
                case EnumUpOrderType.转仓单_进:
                case EnumUpOrderType.采购入库单:
                case EnumUpOrderType.领料入库单:
                case EnumUpOrderType.拆装入库单:
                case EnumUpOrderType.无偿入库单:
                case EnumUpOrderType.赠品入库单:
                case EnumUpOrderType.组装销售单:
                case EnumUpOrderType.销售换货单_进:
                case EnumUpOrderType.调拨单:
                case EnumUpOrderType.业务类型调拨入库:
                case EnumUpOrderType.受托转出回退单:
                case EnumUpOrderType.受托转入单:
                case EnumUpOrderType.采购通知单:
                case EnumUpOrderType.销售退货通知单:
                case EnumUpOrderType.组装拆卸通知单_进:
                case EnumUpOrderType.借用单:
                case EnumUpOrderType.借入单:
                case EnumUpOrderType.移库单_进:
                case EnumUpOrderType.采购换货单_进:
                    orderType = 1;
                    break;

                // Like the order types, 无偿借入单 maps to 1 only when isDecideOrder is true.
                case EnumUpOrderType.无偿借入单:
                    if (isDecideOrder)
                    {
                        orderType = 1;
                    }
                    break;
                case EnumUpOrderType.其他出库单:
                case EnumUpOrderType.仓库退货单:
                case EnumUpOrderType.采购退货单:
                case EnumUpOrderType.领料出库单:
                case EnumUpOrderType.拆装出库单:
                case EnumUpOrderType.转仓单_出:
                case EnumUpOrderType.赠品出库单:
                case EnumUpOrderType.组装拆卸单:
                case EnumUpOrderType.销售换货单_出:
                case EnumUpOrderType.业务类型调拨出库:
                case EnumUpOrderType.受托转出单:
                case EnumUpOrderType.受托转入回退单:
                case EnumUpOrderType.组装销售通知单:
                case EnumUpOrderType.销售通知单:
                case EnumUpOrderType.采购退货通知单:
                case EnumUpOrderType.组装拆卸通知单_出:
                case EnumUpOrderType.借出单:
                case EnumUpOrderType.归还单:
                case EnumUpOrderType.移库单_出:
                case EnumUpOrderType.采购换货单_出:
                    orderType = 2;
                    break;

                case EnumUpOrderType.报损单:
                case EnumUpOrderType.盘点单:
                case EnumUpOrderType.形态转换单:
                case EnumUpOrderType.货位调整单:
                    orderType = 3;
                    break;
                // Types not listed keep 9999999, which callers test for.
                default:
                    break;
            }
            return orderType;
        }

        /// <summary>
        /// Writes the warehouse callback back as a remark on an ERP bill. It builds the upload
        /// record, rejects a repeated WMS number, and requires an uploaded record and a data set of
        /// at least two tables. On success, the remark update and the synced status are committed
        /// together.
        /// </summary>
        public virtual String CallBackUpdateRemark(IDataBase db, int shopID, ParamCallBack param, int orderType, EnumUpOrderType upOderType, DataSet erpSet)
        {
            #region 获取参数
            if (String.IsNullOrEmpty(param.ERPBillNo)
                || String.IsNullOrEmpty(param.WMSBillNo))
            {
                throw new WMSException(-2, "请传入单号信息");
            }
            #endregion
            #region 获取上载单据
            // Called from CallBack2 with the already converted type, so the lookups below use it
            // directly.
            var upOrder = CallBackGetRaldalinUpOrder(shopID, param, upOderType,
                            EnumUpOrderStatus.更新备注);
            var erpBillNo = IsExitByWMSNumber(db, param.WMSBillNo, shopID, orderType);
            if (!String.IsNullOrWhiteSpace(erpBillNo))
            {
                // Unlike CallBack1, the repeat message is saved on the record before the
                // StopCallBack exception is thrown.
                upOrder.Message = "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + erpBillNo;
                UpdateUpOrder(db, upOrder, orderType);
                throw new WMSException(this.StopCallBack, upOrder.Message, erpBillNo);
            }
            // A missing upload record throws -2 without writing any status.
            var oneUpOrder = GetUpOrder(db, param.ERPBillNo, shopID, (int)upOderType, orderType);
            if (oneUpOrder == null)
            {
                throw new WMSException(-2, "单据没有上载或上载失败，不能进行回调写入！");
            }
            #endregion
            #region 获取ERP单据
            DataSet dataSet = erpSet;
            // Fewer than two tables is treated as the bill not being found.
            if (dataSet == null || dataSet.Tables == null || dataSet.Tables.Count < 2)
            {
                throw new WMSException(-2, "未找到单据相关信息！");
            }
            #endregion
            // The remark update and the status row share one transaction. If either fails with
            // WMSException, both roll back, and the message is then written outside the
            // transaction. Exceptions of any other type are rolled back and rethrown with no
            // status write.
            try
            {
                db.BeginTransaction();
                UpdateBillRemark(db, shopID, param, dataSet, orderType, upOderType);

                // Storing both numbers is what lets CallBack1's Contains checks detect a later
                // repeat of this callback.
                upOrder.CallBackOrderNo = param.WMSBillNo;
                upOrder.CallBackErpNewOrderNo = param.ERPBillNo;
                upOrder.IsSync = 1;
                UpdateUpOrder(db, upOrder, orderType);

                db.CommitTransaction();
            }
            catch (WMSException ex)
            {
                db.RollbackTransaction();
                upOrder.Message = ex.Message;
                UpdateUpOrder(db, upOrder, orderType);
                // Thrown again with the original code and message, but without an ERP bill code.
                throw new WMSException(ex.ErrorCode, upOrder.Message);
            }
            catch (Exception)
            {
                db.RollbackTransaction();
                throw;
            }
            // Returns the ERP bill number that was passed in.
            return param.ERPBillNo;
        }

        public virtual String GetBillNumber(IDataBase db, int shopID, String billNo)
        {
            // Delegates to OrderImportUtil with the bill number, shop id and "-" separator.
            return OrderImportUtil.getErpNumber(billNo, shopID, "-");
        }

        public virtual String SetBillNumber(String billNo, int no)
        {
            // For example, ("PO100", 2) gives "PO100_2".
            return String.Format("{0}_{1}", billNo, no);
        }

        public virtual String GetErpBillNumber(IDataBase db, int shopID, String wmsNo, String billDate, int billType)
        {
            // Only wmsNo feeds the base result. For example, "W01" gives "EC-W01".
            return "EC-" + wmsNo;
        }

        /// <summary>
        /// Builds a fresh record from scalar values. Group 1 goes to the in table and any other
        /// value, including 3, goes to the out table. vchType is stored as a string.
        /// </summary>
        public virtual void UpdateUpOrder(IDataBase db, string ERPBillNo, string callBackOrderNo, int shopId, int vchType, int orderType, int sync, string message, string callBackErpNewOrderNo = "")
        {
            if (orderType == 1)
            {
                RaldalinUpInOrderDal upInOrderDal = new RaldalinUpInOrderDal();
                RaldalinUpInOrder upInOrder = new RaldalinUpInOrder()
                {
                    ErpOrderNo = ERPBillNo,
                    CallBackOrderNo = callBackOrderNo,
                    CallBackErpNewOrderNo = callBackErpNewOrderNo,
                    ShopId = shopId,
                    ErpOrderType = vchType.ToString(),
                    IsSync = sync,
                    Message = message
                };
                upInOrderDal.AddRaldalinUpInOrder(db, upInOrder);
            }
            else
            {
                RaldalinUpOutOrderDal upOutOrderDal = new RaldalinUpOutOrderDal();
                RaldalinUpOutOrder upOutOrder = new RaldalinUpOutOrder()
                {
                    ErpOrderNo = ERPBillNo,
                    CallBackOrderNo = callBackOrderNo,
                    CallBackErpNewOrderNo = callBackErpNewOrderNo,
                    ShopId = shopId,
                    ErpOrderType = vchType.ToString(),
                    IsSync = sync,
                    Message = message
                };
                upOutOrderDal.AddRaldalinUpOutOrder(db, upOutOrder);
            }
        }

        /// <summary>
        /// Copies the shared record into the in or out type, stamps BillUpdateTime with the local
        /// time, and saves it. Group 1 goes to the in table and every other group to the out table.
        /// All exceptions are swallowed, so callers can record a failure from inside their catch
        /// blocks without losing the exception they rethrow.
        /// </summary>
        public virtual void UpdateUpOrder(IDataBase db, RaldalinUpOrderBase raldalinUpOrder, int orderType)
        {
            try
            {
                if (orderType == 1)
                {
                    RaldalinUpInOrderDal upInOrderDal = new RaldalinUpInOrderDal();
                    RaldalinUpInOrder upInOrder = raldalinUpOrder.Copy<RaldalinUpInOrder>();
                    upInOrder.BillUpdateTime = System.DateTime.Now;
                    upInOrderDal.AddRaldalinUpInOrder(db, upInOrder);
                }
                else
                {
                    RaldalinUpOutOrderDal upOutOrderDal = new RaldalinUpOutOrderDal();
                    RaldalinUpOutOrder upOutOrder = raldalinUpOrder.Copy<RaldalinUpOutOrder>();
                    upOutOrder.BillUpdateTime = System.DateTime.Now;
                    upOutOrderDal.AddRaldalinUpOutOrder(db, upOutOrder);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads the upload record by shop, ERP bill number and ERP type string. inOrOut 1 reads
        /// the in table and any other value reads the out table. The DAL result is returned as it
        /// is.
        /// </summary>
        public virtual RaldalinUpOrderBase GetUpOrder(IDataBase db, int shopId, string erpOrderNo, string erpOrderType, int inOrOut)
        {
            RaldalinUpOrderBase raldalinUpOrder = null;
            if (inOrOut == 1)
            {
                var upInOrderDal = new RaldalinUpInOrderDal();
                raldalinUpOrder = upInOrderDal.GetRaldalinUpInOrder(db, shopId, erpOrderNo, erpOrderType);
            }
            else
            {
                var upOurOrderDal = new RaldalinUpOutOrderDal();
                raldalinUpOrder = upOurOrderDal.GetRaldalinUpOutOrder(db, shopId, erpOrderNo, erpOrderType);
            }
            return raldalinUpOrder;
        }


    }
}
