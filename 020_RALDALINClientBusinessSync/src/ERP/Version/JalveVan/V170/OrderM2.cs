/*
 * Creates and deletes ERP sales orders for shop orders and lists orders awaiting sync, overriding
 * the V160 OrderM2. addOrderIndexByAPI builds a sales order from the order header, the ERP config
 * and per-item product mappings, and adds a delivery-fee line when one is produced. It reads the
 * SDK response text as created, already existing or failed. GetUnSyncList and delErpOrder both
 * read RaldalinNewOrder in raldalin_sys_data: the former joins it to SA_SaleOrder, and the latter
 * deletes the ERP order by the stored order id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.SDK.JalveVan;
using RALDALIN.SDK.JalveVan.Param;
using System.Collections.Concurrent;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using System.Data;


namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V170
{
    public class OrderM2 : V160.OrderM2
    {
        /// <summary>
        /// Posts one shop order as a sales order. Returns -1 when the bill already exists, 0 on a
        /// mapping or API failure with errorMsg set, and 1 on success. billCode is taken from
        /// ErpOrderNo, so an empty ErpOrderNo leads to an empty Code; the lookup uses the store
        /// order id.
        /// </summary>
        public override int addOrderIndexByAPI(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index, ref string errorMsg, string ErpOrderNo = "")
        {
            errorMsg = "";
            var billCode = ErpOrderNo;
            //获取订单数据
            var exists_table = ExistsBill(db, index.orderID, "");
            //订单已经添加返回
            if (exists_table != null && exists_table.Rows.Count != 0) return -1;

            // Pay manner '2' marks the order 赊销 and anything else 现结; the label is sent as the
            // dynamic property pubuserdefnvc2.
            var OrderType = "现结";
            if (index.payMannerID == "2")
            {
                OrderType = "赊销";
            }
            var toAdd = new BaseParam<SaleOrderParam>();
            // VoucherDate becomes 0001-01-01 when createTime is missing or unparsable.
            // OrigAllowances adds promotion fee and coupon face value, each converted with 0 as
            // the default, e.g. 5 + 10 = 15. KtypeInfo is dereferenced without a null check, so
            // the config must carry a warehouse.
            toAdd.dto = new SaleOrderParam()
            {
                VoucherDate = index.createTime.ToDateTimeIfNull(DateTime.MinValue).ToString("yyyy-MM-dd"),
                ExternalCode = index.orderID,
                Code = billCode,
                BusinessType = new BusiTypeDTO()
                {
                    Code = "15"
                },
                Address = index.addAddr,
                ContactPhone = index.addMobile,
                Memo = OrderImportUtil.GetCommentStr(index, cfg, 255),
                LinkMan = index.addName,
                Customer = new CodeReferenceDTO()
                {
                    Code = erpcfg.BTypeId
                },
                OrigAllowances = index.pmtFee.ToDecimal(0) + index.couponFaceValue.ToDecimal(0),
                SaleOrderDetails = new List<SaleOrderDetailsParam>(),
                Warehouse = new WarehouseDTO() { Code = erpcfg.KtypeInfo.KUserCode },
                ReciveType = new ReciveTypeDTO { Code = "05" },
                DynamicPropertyKeys = new List<string> { "pubuserdefnvc2" },
                DynamicPropertyValues = new List<string> { OrderType },
                Clerk = new CodeDTO { Code = erpcfg.EtypeInfo?.EUserCode ?? "" }
            };

            if (!string.IsNullOrEmpty(erpcfg.DtypeInfo?.DUserCode))
            {
                toAdd.dto.Department = new CodeDTO { Code = erpcfg.DtypeInfo?.DUserCode };
            }

            // Mappings are looked up with BTypeId as the customer code, and product rows are
            // fetched once for all mapped ids.
            var allErpIds = JalveVanOrderIndexHelper.GetErpPidAndTaxRate(db, cfg.shopID.ToString(), erpcfg.BTypeId, index);
            var ptypeRows = JalveVanOrderIndexHelper.getPtype(db, allErpIds.Where(n => n.type == 1).Select(n => n.keyId).ToList(), cfg);


            foreach (var item in index.orderItems)
            {
                // An empty, '-1' or '-2' mapping id, or a product row missing from the ERP, stops
                // the whole order with 0 and a message naming the item.
                string ownerId = item.skuOwnerID ?? "0";
                var t = allErpIds.FirstOrDefault(N => N.ecKeyId1 == item.skuId && N.ecKeyId2 == ownerId && N.type == 1);
                var erpPid = t?.keyId ?? "";
                if (String.IsNullOrEmpty(erpPid) || erpPid == "-1" || erpPid == "-2")
                {
                    errorMsg = "商品：【" + item.skuName + "】未设置商品对应关系";
                    return 0;
                }
                var ptypeRow = JalveVanOrderIndexHelper.getPtype(ptypeRows, erpPid);
                if (ptypeRow == null)
                {
                    errorMsg = "商品：【" + item.skuName + "】在erp系统中不存在";
                    return 0;
                }
                // Unlike the purchase return, the unit is resolved from maxUnit with maxUnitRate;
                // isMinUnit then picks qty or maxQty.
                JalveVanOrderIndexHelper.getPtypeUnit(ptypeRow, item.maxUnit, cfg, item.maxUnitRate.ToDecimalIfNull(), out var pubuserdefnvc2, out var PtypeUnit, out var isMinUnit);

                // productType '1' marks the line as a gift, and a missing buyer memo becomes an
                // empty string.
                var addProduct = new SaleOrderDetailsParam()
                {
                    Inventory = new CodeReferenceDTO() { Code = pubuserdefnvc2 },
                    Unit = new UnitParam() { Name = PtypeUnit },
                    Quantity = isMinUnit ? item.qty.ToDecimalIfNull() : item.maxQty.ToDecimalIfNull(),
                    OrigTaxAmount = item.total.ToDecimalIfNull(),//订单明细项未税金额
                    IsPresent = item.productType == "1" ? true : false,//单品下是否赠品，购物车下淘宝送赠品单子
                    DetailMemo = item.buyerMemo ?? String.Empty
                };

                // The tax rate found from mapping entry t and the customer code goes, with the
                // product row, to GetLatestPrice, which receives the line being built.
                var decimalProTaxRate = JalveVanOrderIndexHelper.getProductTaxRate(allErpIds, t, erpcfg.BTypeId);
                GetLatestPrice(decimalProTaxRate, ptypeRow, addProduct);

                addProduct.Warehouse = JalveVanOrderIndexHelper.GetErpWarehouseCode(cfg, allErpIds, item.StorageId, erpcfg.KtypeInfo.KUserCode);
                toAdd.dto.SaleOrderDetails.Add(addProduct);
            }

            // A delivery-fee line is appended only when addOrderDetailDlyFee returns one.
            var dlyFee = addOrderDetailDlyFee(db, cfg, erpcfg, index);
            if (dlyFee != null)
            {
                toAdd.dto.SaleOrderDetails.Add(dlyFee);
            }


            var sdk = RaldalinConfigHelper.GetSDK(db, cfg.shopID, true);
            try
            {
                var sync_result = sdk.SaleOrderCreate(toAdd.GetJsonByObj());
                // An empty or literal 'null' response means success. Text containing 外部单据已生成 means
                // the order already exists and returns -1; any other text is an error.
                if (!sync_result.IsNullOrEmpty() && sync_result != "null")
                {
                    if (sync_result.Contains("外部单据已生成"))
                    {
                        return -1;
                    }
                    else
                    {
                        errorMsg = "添加销售订单错误：" + sync_result;
                        return 0;
                    }
                }
                else
                {
                    return 1;
                }
            }
            catch (RestException ex)
            {
                // A RestException reports its response body when present, else its message; other
                // exceptions propagate to the caller.
                if (ex.ResponseBody != null)
                {
                    errorMsg = ex.ResponseBody;
                }
                else
                    errorMsg = ex.Message;
                return 0;
            }
        }

        public override List<RaldalinNewOrder> GetUnSyncList(IDataBase db, int shopId)
        {
            // Rows qualify when unsynced, with fewer than 6 failures and a next sync time at or
            // before now. Repeating the join condition in WHERE drops rows without a matching
            // SA_SaleOrder, so only orders already found in the ERP come back. They are returned
            // newest id first, with the ERP warehouse id as storageID.
            string nextsynctime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            //获取订单表数据
            var sqlquey =
                $@" select a.orderID,a.erpOrderNo,a.issync,CAST(b.idwarehouse as varchar) as storageID
                            from  raldalin_sys_data..RaldalinNewOrder a 
                            left join SA_SaleOrder b on (a.orderID=b.ExternalCode or a.erpOrderNo=b.code)
                            where a.issync=0 and (a.orderID=b.ExternalCode or a.erpOrderNo=b.code) and a.shopId=@shopId 
                            and a.faileCount<6 and a.NextSyncTime<=@nextsynctime 
                            order by a.id desc";
            db.AddInParam("shopId", shopId.ToString());
            db.AddInParam("nextsynctime", nextsynctime);

            //获取订单表数据
            return db.GetEntityList<RaldalinNewOrder>(sqlquey);
        }



        public override bool delErpOrder(IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {
            string sql = $@"select a.orderID,a.erpOrderNo,issync
                            from raldalin_sys_data..RaldalinNewOrder a
                            where a.isCancel = 0  and a.shopId = @a_shopId and a.orderID = @a_orderID 
                            ";
            db.AddInParam("a_shopId", cfg.shopID.ToString());
            db.AddInParam("a_orderID", order.orderID);

            var orderRow = db.GetDataSet(sql);
            var raldalinOrderRow = orderRow.Tables[0].Rows.Count > 0 ? orderRow.Tables[0].Rows[0] : null;
            // With no non-cancelled local row there is nothing to delete, and true is returned.
            if (raldalinOrderRow == null)
            {
                return true;
            }
            var sdk = RaldalinConfigHelper.GetSDK(db, cfg.shopID, true);
            // The ERP order is deleted by ExternalCode, which addOrderIndexByAPI sets to the shop
            // order id. Any exception from the SDK yields false, and the SDK's return value is not
            // checked.
            var addParam = new { dto = new { ExternalCode = raldalinOrderRow["orderID"].ToString() } };
            try
            {
                sdk.SaleOrderDelete(addParam.GetJsonByObj());
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
