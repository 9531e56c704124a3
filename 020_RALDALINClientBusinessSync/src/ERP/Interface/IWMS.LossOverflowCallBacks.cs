/*
 * Handles warehouse callbacks for scrap (outbound) reports, surplus (inbound) reports and a
 * general callback. AddLossReport and AddReportOverflow each validate every detail line and build
 * an upload snapshot. They reject a WMS bill number that is already linked to a generated
 * document, then run a type-specific callback hook. After that they either record the failure
 * through SetExUpOrder or store the synced record through UpdateUpOrder. CallBack tries a
 * status-only path, validates, then tries CallBack2, NewCallBack or CallBack1 in turn. It then
 * starts a background push in which ToEcShopGoodsBatchNo sends the latest goods batch information
 * in pages of 50 SKUs.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Infrastructure;  
using System.Data;  
using System.Linq;  
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.SDK;
using RALDALIN.Client.Model.CustomField;

namespace RALDALIN.Client.Business.Sync.ERP.Interface
{
    public abstract partial class IWMS
    {
        /// <summary>
        /// 报废单出库出库回传
        /// POST
        /// 回传类型： 报废出库
        /// </summary>
        public virtual string AddLossReport(IDataBase db, int shopID, ParamAddCallBack param)
        {
            #region MyRegion

            // Snapshot of the outbound document built from the request; it is serialized into
            // OriginalInfo on both the failure and success paths, so the stored record shows what
            // was received.
            UploadOutStock st = new UploadOutStock();
            st.WarehouseNo = param.storageNo;
            st.WarehouseName = param.storageName;
            st.Warehouse_No = param.storageNo;
            st.Warehouse_Name = param.storageName;
            st.SalesManCode = param.empNo;
            st.SalesManName = param.empName;
            st.Draft = param.isDraft;
            st.BillDate = param.billDate;
            st.Detail = new List<RaldalinUploadStockOutDetail>();


            // All lines are checked before any database work, and the first bad line aborts with
            // code -2. Both quantities must be above zero after conversion, so qty 5 with assQty 0
            // throws.
            foreach (var d in param.detail)
            {
                if (d.skuNo.IsNullOrEmpty())
                {
                    throw new WMSException(-2, "请传入商品编号");
                }
                if (d.qty.ToDecimalIfNull() <= 0 || d.assQty.ToDecimalIfNull() <= 0)
                {
                    throw new WMSException(-2, "商品:" + d.skuNo + "，请传入数量");
                }
                if (d.unit.IsNullOrEmpty() || d.assUnit.IsNullOrEmpty())
                {
                    throw new WMSException(-2, "商品:" + d.skuNo + "，请传入单位");
                }
                if (d.unitRate.IsNullOrEmpty())
                {
                    // The unit rate is only checked for presence here; its decimal conversion
                    // happens when the detail is filled below.
                    throw new WMSException(-2,  "商品:" + d.skuNo + "，请传入单位比率");
                }
                var skuDetail = new RaldalinUploadStockOutDetail();
                // Product number and name are written to both field pairs (ErpProductNo/Product_No
                // and their names), in the same way as the header warehouse fields.
                skuDetail.ErpProductNo = d.skuNo;
                skuDetail.ErpProductName = d.skuName;
                skuDetail.Product_No = d.skuNo;
                skuDetail.Product_Name = d.skuName;
                skuDetail.Qty = d.qty.ToDecimalIfNull();
                skuDetail.Price = d.price.ToDecimalIfNull();
                skuDetail.UnitName = d.unit;
                skuDetail.UnitRate = d.unitRate.ToDecimalIfNull();
                skuDetail.SaleQty = d.assQty.ToDecimalIfNull();
                skuDetail.SaleUnitName = d.assUnit;
                skuDetail.MPrice = d.assPrice.ToDecimalIfNull();
                skuDetail.Warehouse_No = d.storageNo;
                skuDetail.Warehouse_Name = d.storageName;
                st.Detail.Add(skuDetail);
            }
            // Duplicate guard: a non-empty result is the document already generated for this WMS
            // bill number. It is thrown with StopCallBack and passed as ErpBillCode so the caller
            // receives that number. The flag 2 marks the outbound path and is passed again to
            // UpdateUpOrder.
            string valueStr = IsExitByWMSNumber(db, param.WMSBillNo, shopID, 2);
            if (!valueStr.IsNullOrWhiteSpace())
            {
                throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + valueStr,valueStr);
            }
            #endregion

            #region 保存回传的原单数据
            RaldalinUpOrderBase raldalinUpOrder = new RaldalinUpOrderBase();
            // Starts as the ERP bill number from the request and is replaced by the newly created
            // number only after the hook succeeds.
            raldalinUpOrder.ErpOrderNo = param.ERPBillNo;//回传WMS单号
            raldalinUpOrder.ShopId = shopID;
            raldalinUpOrder.BillCreateTime = DateTime.Now;
            raldalinUpOrder.Message = "";
            raldalinUpOrder.ErpOrderType = ((int)EnumUpOrderType.EnumUploadStockOut).ToString();
            raldalinUpOrder.ErpOrderTypeName = EnumHelper.GetMemberDescription<EnumUpOrderType>(EnumUpOrderType.EnumUploadStockOut);
            #endregion

            string newErpOrderNo = "";

            try
            {
                // The hook receives raldalinUpOrder as well as the request, so it can work with
                // the same record that is saved afterwards.
                newErpOrderNo = LossReportCallBack(db, shopID, param, raldalinUpOrder);
            }

            catch (WMSException e)
            {
                // On a WMSException, newErpOrderNo is still empty here. The failure is recorded
                // with the snapshot, then rethrown with the same code, message and bill code.
                raldalinUpOrder.OriginalInfo = st.GetJsonByObj();
                SetExUpOrder(db, param, raldalinUpOrder, newErpOrderNo, e, EnumUpInOrOut.Out);
                throw new WMSException(e.ErrorCode, e.Message, e.ErpBillCode);
            }
            catch (Exception ee)
            {              
                // Any other exception is rewrapped as code -2 with its message only, and no
                // failure record is written on this path.
                throw new WMSException(-2, ee.Message);
            }

            // Success path: the record takes the new ERP number and the WMS bill number, is marked
            // Synced, and its snapshot is re-serialized so it includes the new number.
            raldalinUpOrder.ErpOrderNo = newErpOrderNo;
            raldalinUpOrder.ThirdOrderNo = param.WMSBillNo;//回传WMS单号
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;//回传WMS单号
            raldalinUpOrder.CallBackErpNewOrderNo = newErpOrderNo;//erp回传后的单号
            raldalinUpOrder.IsSync = (int)EnumUpOrderStatus.Synced;//标记已有数据可以拉取
            st.ErpOrderNo = newErpOrderNo;
            raldalinUpOrder.OriginalInfo = st.GetJsonByObj();
            
            UpdateUpOrder(db, raldalinUpOrder, 2);

            return newErpOrderNo;
        }

        /// <summary>
        /// 报溢单入库回传
        /// POST
        /// 回传类型： 报溢入库
        /// </summary>
        public virtual string AddReportOverflow(IDataBase db, int shopID, ParamAddCallBack param)
        {
            #region MyRegion

            // Mirrors AddLossReport for inbound stock. It differs in its use of UploadInStock,
            // type flag 1, EnumUploadStockEnter, ReportOverflowCallBack and EnumUpInOrOut.In.
            UploadInStock st = new UploadInStock();
            st.WarehouseNo = param.storageNo;
            st.WarehouseName = param.storageName;
            st.SalesManCode = param.empNo;
            st.SalesManName = param.empName;
            st.Draft = param.isDraft;
            st.BillDate = param.billDate;
            st.Detail = new List<RaldalinUploadStockInDetail>();
            st.Warehouse_No = param.storageNo;
            st.Warehouse_Name = param.storageName;

            foreach (var d in param.detail)
            {
                if (d.skuNo.IsNullOrEmpty())
                {
                    throw new WMSException(-2, "请传入商品编号");
                }
                if (d.qty.ToDecimalIfNull() <= 0 || d.assQty.ToDecimalIfNull() <= 0)
                {
                    throw new WMSException(-2, "商品:" + d.skuNo + "，请传入数量");
                }
                if (d.unit.IsNullOrEmpty() || d.assUnit.IsNullOrEmpty())
                {
                    throw new WMSException(-2, "商品:" + d.skuNo + "，请传入单位");
                }
                if (d.unitRate.IsNullOrEmpty())
                {
                    throw new WMSException(-2, "商品:" + d.skuNo + "，请传入单位比率");
                }
                var skuDetail = new RaldalinUploadStockInDetail();
                skuDetail.ErpProductNo = d.skuNo;
                skuDetail.ErpProductName = d.skuName;
                skuDetail.Product_No = d.skuNo;
                skuDetail.Product_Name = d.skuName;
                skuDetail.Qty = d.qty.ToDecimalIfNull();
                skuDetail.Price = d.price.ToDecimalIfNull();
                skuDetail.UnitName = d.unit;
                skuDetail.UnitRate = d.unitRate.ToDecimalIfNull();
                skuDetail.SaleQty = d.assQty.ToDecimalIfNull();
                skuDetail.SaleUnitName = d.assUnit;
                skuDetail.MPrice = d.assPrice.ToDecimalIfNull();
                skuDetail.Warehouse_No = d.storageNo;
                skuDetail.Warehouse_Name = d.storageName;
                st.Detail.Add(skuDetail);
            }
            // Flag 1 marks the inbound path; an existing document for this WMS number stops the
            // callback with that document's number.
            string valueStr = IsExitByWMSNumber(db, param.WMSBillNo, shopID, 1);
            if (!valueStr.IsNullOrWhiteSpace())
            {
                throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + valueStr, valueStr);
            }
            #endregion

            #region 保存回传的原单数据
            RaldalinUpOrderBase raldalinUpOrder = new RaldalinUpOrderBase();
            raldalinUpOrder.ErpOrderNo = param.ERPBillNo;//回传WMS单号
            raldalinUpOrder.ShopId = shopID;
            raldalinUpOrder.BillCreateTime = DateTime.Now;
            raldalinUpOrder.Message = "";
            raldalinUpOrder.ErpOrderType = ((int)EnumUpOrderType.EnumUploadStockEnter).ToString();
            raldalinUpOrder.ErpOrderTypeName = EnumHelper.GetMemberDescription<EnumUpOrderType>(EnumUpOrderType.EnumUploadStockEnter);
            #endregion

            string newErpOrderNo = "";

            try
            {
                newErpOrderNo = ReportOverflowCallBack(db, shopID, param, raldalinUpOrder);
            }
            catch (WMSException e)
            {
                // Same failure recording as the outbound path, but tagged as inbound before
                // rethrowing.
                raldalinUpOrder.OriginalInfo = st.GetJsonByObj();
                SetExUpOrder(db, param, raldalinUpOrder, newErpOrderNo, e, EnumUpInOrOut.In);
                throw new WMSException(e.ErrorCode, e.Message,e.ErpBillCode);
            }
            catch (Exception ee)
            {                
                // Non-WMS exceptions become code -2 without a failure record.
                throw new WMSException(-2, ee.Message);
            }           

            raldalinUpOrder.ErpOrderNo = newErpOrderNo;

            raldalinUpOrder.ThirdOrderNo = param.WMSBillNo;//回传WMS单号
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;//回传WMS单号
            raldalinUpOrder.CallBackErpNewOrderNo = newErpOrderNo;//erp回传后的单号
            raldalinUpOrder.IsSync = (int)EnumUpOrderStatus.Synced;//标记已有数据可以拉取
            st.ErpOrderNo = newErpOrderNo;
            raldalinUpOrder.OriginalInfo = st.GetJsonByObj();
            // The same flag 1 as the duplicate check is used to store the synced record.
            UpdateUpOrder(db, raldalinUpOrder, 1);

            return newErpOrderNo;
        }



        /// <summary>
        /// 通用WMS回传
        /// </summary>
        public virtual string CallBack(IDataBase db, int shopID, ParamCallBack param)
        {
            // The order type code is converted once and drives every later step.
            EnumUpOrderType orderType = param.orderTypeCode.ToEnum<EnumUpOrderType>();

            // A non-empty result from the status step is returned at once, before the detail lines
            // are validated.
            var setStatus = InCallBackSetStatus(db, shopID, param , orderType);
            if (!setStatus.IsNullOrEmpty())
            {
                return setStatus;
            }

            // Same line rules as the two methods above, but no upload snapshot is built on this
            // path.
            foreach (var d in param.detail)
            {
                if (d.skuNo.IsNullOrEmpty())
                {
                    throw new WMSException(-2, "请传入商品编号");
                }
                if (d.qty.ToDecimalIfNull() <= 0 || d.assQty.ToDecimalIfNull() <= 0)
                {
                    throw new WMSException(-2, "商品:" + d.skuNo + "，请传入数量");
                }
                if (d.unit.IsNullOrEmpty() || d.assUnit.IsNullOrEmpty())
                {
                    throw new WMSException(-2, "商品:" + d.skuNo + "，请传入单位");
                }
                if (d.unitRate.IsNullOrEmpty())
                {
                    throw new WMSException(-2, "商品:" + d.skuNo + "，请传入单位比率");
                }
            }

            // CallBack2 is tried first. A non-empty number from it is final and skips both the
            // other callbacks and the batch-number push.
            var newErpOrderNo = CallBack2(db, shopID, param, orderType);

            if (!newErpOrderNo.IsNullOrEmpty())
            {
                return newErpOrderNo;
            }

            // IsNewCallBack selects which of the two remaining callback implementations produces
            // the number.
            if (IsNewCallBack())
            {
                newErpOrderNo = NewCallBack(db, shopID, param, orderType);
            }
            else
            {

                newErpOrderNo = CallBack1(db, shopID, param, orderType);
            }
            // The push runs on a separate task started through ThreadHelper, and the returned
            // number does not wait for it.
            ThreadHelper.StartNew(() =>
            {
                #region 推送电商货品批次号
                // Distinct SKU numbers, so several lines for one SKU lead to a single lookup.
                List<string> ecSkuNoList = param.detail.Select(p => p.skuNo).Distinct().ToList();
                ToEcShopGoodsBatchNo(db, shopID,param.RaldalinConfig,ecSkuNoList);

                #endregion
            });

            return newErpOrderNo;
        }

        /// <summary>
        /// 推送电商货品批次号
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="raldalinConfig"></param>
        /// <param name="ecSkuNoList"></param>
        public virtual void ToEcShopGoodsBatchNo(IDataBase db, int shopId, RaldalinConfig raldalinConfig, List<string> ecSkuNoList)
        {
        
            // The push is enabled only when ExtInfo holds a BusinessLib107 entry with a non-empty
            // value. Otherwise the method returns silently. That value's JSON supplies the target
            // shop, the display fields, the custom field label and the type.
            RaldalinExtConfig raldalinExtConfig = raldalinConfig.ExtInfo.Find(p => p.KeyWord == EnumIdentification.BusinessLib107.ToString());
            if (raldalinExtConfig == null || raldalinExtConfig.KeyValue.IsNullOrEmpty())
            {
               
                return;
            }
            //反序列化获取要回传的同步信息
            RaldalinToEcShopGoodsBatchNo raldalinToEcShop = raldalinExtConfig.KeyValue.ParseFormJson<RaldalinToEcShopGoodsBatchNo>();

            // The product data access object is resolved per shop and used for both the custom
            // field lookup and the ERP product lookups.
            IProduct productDal = SyncFactory.GetProduct(shopId.ToString());
            List<CustomFieldData> customFieldData = productDal.GetCustomFieldData(db, shopId);
            if (customFieldData == null || customFieldData.Count == 0)
            {
               
                return;
            }
            //判断是否有匹配到自定义字段
            if (!customFieldData.Any(p => p.Label == raldalinToEcShop.ProductCustomField))
            {
               
                return;
            }
            // The API client uses this shop's credentials, while ecShopCfg is loaded for the
            // configured target shop and handed to the push.
            RaldalinServiceAPI raldalinServiceAPI = new RaldalinServiceAPI(raldalinConfig.appSecret, raldalinConfig.AccessToken, shopId);                  
            var raldalinDal = new RaldalinDal();

            //获取对应要推送的电商店铺配置
            RaldalinConfig ecShopCfg = raldalinDal.GetRaldalinConfig(db, raldalinToEcShop.EcShopId.ToString());
            // The comma-separated ShowField list becomes the column names passed to
            // PushEcProductExtAttr.
            string[] colunms = raldalinToEcShop.ShowField.Split(',');
            int i = 1;
            int pageSize = 50;
            List<RaldalinProductRelations> productList = new List<RaldalinProductRelations>();
            while (true)
            {
                // Page i covers items (i-1)*50 to i*50-1. For example, 120 SKUs give pages of 50,
                // 50 and 20, and the empty fourth page ends the loop. i is advanced before any
                // continue, so skipped pages still move forward.
                List<string> ecProductLis = ecSkuNoList.Skip((i - 1) * pageSize).Take(pageSize)?.ToList();
                if (ecProductLis == null || ecProductLis.Any() == false)
                {
                    break;
                }
                i += 1;
                //获取ERP对应的货品信息
                productList = productDal.GetErpProductByEcNo(db, shopId, ecProductLis);
                // A page whose SKUs match no ERP products is skipped.
                if (productList == null || productList.Count == 0)
                {
                 
                    continue;
                }
                Dictionary<string, string> keyValues = new Dictionary<string, string>();
                // The request carries one "Data" key holding JSON with the configured type and the
                // distinct EcShopSkuID values of products whose IsJobNumber is 1.
                keyValues.Add("Data", new { type = raldalinToEcShop.type, list = productList.Where(p => p.IsJobNumber == 1).Select(p => p.EcShopSkuID).Distinct().ToList() }.GetJsonByObj());
                //获取最新的货品批次信息
                var productNoResult = raldalinServiceAPI.GetLastGoodsNumber(keyValues);
                // A missing response, result or list skips this page without stopping the
                // remaining pages.
                if (productNoResult == null || productNoResult.result == null || productNoResult.result.list == null )
                {
                    continue;
                }

                // Each page's matched products and the batch result are pushed before the next
                // page is fetched.
                PushEcProductExtAttr(db, shopId, raldalinToEcShop, productDal, ecShopCfg, colunms, productList, productNoResult);
            }
        }
    }
}
