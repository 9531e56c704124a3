/*
 * Creates sales delivery vouchers in the ERP through its SDK from downloaded orders and returns,
 * and reads the sync database for cancelled, synced and pending orders. Both create methods follow
 * the same steps. They check for an existing bill by external code, build a
 * SaleDeliveryCreateParam header from shop and ERP settings, and resolve each item to an ERP
 * product through mapping rows. They then send the request as JSON and turn the reply into 1, 0 or
 * -1. The query methods join RaldalinNewOrder to ERP voucher tables, filtering on voucherState
 * 189, and delErpOrder asks the SDK to delete a synced voucher by its external code.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.SDK.JalveVan.Param;
using RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V160;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V170
{
    public class Order : V160.Order
    {
        /// <summary>
        /// Returns -1 when a bill for this order id already exists or the SDK reports that the
        /// external document was already generated. Returns 0 with errorMsg set when a mapping, a
        /// product lookup or the SDK call fails, and 1 when the SDK replies with an empty body or
        /// "null". extendCode receives the order id before any early return.
        /// </summary>
        public override int addOrderIndexByAPI(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index, ref string errorMsg, out string extendCode, string ErpOrderNo = "")
        {
            errorMsg = "";
            var erpOrdercode = ErpOrderNo;
            var code = index.orderID;
            extendCode = code;
            // A duplicate found here returns -1 before any request is built, so running the sync
            // again does not post the same order twice.
            DataTable dtDH = this.ExistsBill(db, code, "");
            if (dtDH != null && dtDH.Rows.Count > 0)
            {
                return -1;
            }
            // A payMannerID of "2" selects the credit-sale label; any other value, null included,
            // keeps the cash-settlement label, which is written to the pubuserdefnvc2 dynamic
            // property below.
            string detailMemo = "现结";
            if (index.payMannerID == "2")
            {
                detailMemo = "赊销";
            }
            var param = new BaseParam<SaleDeliveryCreateParam>();
            // DynamicPropertyKeys and DynamicPropertyValues are parallel lists, so entry i of each
            // forms one pair. OrigAllowances adds pmtFee and couponFaceValue, each defaulting to 0
            // when missing: "5.5" and "10" give 15.5.
            var dto = new SaleDeliveryCreateParam
            {
                VoucherDate = index.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd"),
                ExternalCode =code,
                Code=erpOrdercode,
                BusinessType=new BusiTypeDTO{Code="15"},
                InvoiceType = JalveVanOrderTaxHelper.getInvoiceType(cfg,"02"),
                Address = index.addAddr,
                ContactPhone = index.addMobile,
                Memo =  OrderImportUtil.GetCommentStr(index,cfg,255),
                LinkMan = index.addName,
                Customer = new CodeReferenceDTO() { Code =erpcfg.BTypeId},
                OrigAllowances = index.pmtFee.ToDecimal(0) + index.couponFaceValue.ToDecimal(0),
                SaleDeliveryDetails = new List<SaleDeliveryDetailsParam>(),
                Warehouse = new WarehouseDTO() { Code = erpcfg.KtypeInfo.KUserCode },
                ReciveType=new ReciveTypeDTO{Code="05"},
                DynamicPropertyKeys = new List<string>(){
                    "pubuserdefnvc2"
                },
                DynamicPropertyValues = new List<string>(){
                    detailMemo
                },
                Clerk =new CodeDTO(){
                    Code=erpcfg.EtypeInfo?.EUserCode
                },
                IsPriceTrace=true
            };

            param.dto = dto;
            // Department is sent only when a department user code is configured; otherwise it
            // stays unset on the request.
            if (!string.IsNullOrEmpty(erpcfg.DtypeInfo?.DUserCode))
            {
                param.dto.Department = new CodeDTO()
                {
                    Code = erpcfg.DtypeInfo?.DUserCode
                };
            }

            // Called before any detail line is added, so the handler receives param with its
            // header filled and an empty detail list.
            this.ToAnNto(db, cfg, index, param);

            // The type-1 mapping rows link SKUs to ERP product ids, and all of their keyIds are
            // loaded into tb in one call, so the loop resolves products in memory instead of
            // querying per item.
            var outPerDto = JalveVanOrderIndexHelper.GetErpPidAndTaxRate(db, cfg.shopID.ToString(), erpcfg.BTypeId, index);
            var tb = JalveVanOrderIndexHelper.getPtype(db, outPerDto.Where(n => n.type == 1).Select(n => n.keyId).ToList(), cfg);
            foreach (var item in index.orderItems)
            {

                // A null skuOwnerID is matched as "0", so mapping rows for items without an owner
                // must carry "0"; the first matching type-1 row is used.
                string owner = item.skuOwnerID ?? "0";
                var che = outPerDto.FirstOrDefault(N => N.ecKeyId1 == item.skuId && N.ecKeyId2 == owner && N.type == 1);
                string   pid = che?.keyId ?? "";
                // An empty id, "-1" and "-2" are all treated as unmapped; the first failing item
                // returns 0 for the whole order and nothing is sent to the ERP.
                if (string.IsNullOrEmpty(pid) || pid == "-1" || pid == "-2")
                { errorMsg = $"商品：【{item.skuName}】未设置商品对应关系"; return 0; }
                var product = JalveVanOrderIndexHelper.getPtype(tb, pid);
                if (product == null)
                { errorMsg = $"商品：【{item.skuName}】在erp系统中不存在"; return 0; }
              
                // isSunit decides which quantity is sent. When true, qty "12" is sent as 12; when
                // false, maxQty "1" is sent instead. IsPresent is true only for productType "1",
                // and a null or empty buyerMemo becomes "".
                JalveVanOrderIndexHelper.getPtypeUnit(product, item.maxUnit, cfg, item.maxUnitRate.ToDecimalIfNull(0), out string ptypeID, out string managementType, out bool isSunit);
                var detail = new SaleDeliveryDetailsParam
                {
                    Inventory = new CodeReferenceDTO() { Code = ptypeID },
                    Unit = new UnitParam() { Name = managementType },
                    Quantity = isSunit ? item.qty.ToDecimalIfNull(0) : item.maxQty.ToDecimalIfNull(0),
                    OrigTaxAmount =item.total.ToDecimalIfNull(0),
                    IsPresent =item.productType == "1",
                    DetailMemo=item.buyerMemo.IsNullOrEmpty() ?"":item.buyerMemo
                };
                // The tax rate is taken from the mapping rows for this customer and is then handed
                // to GetLatestPrice with the product row to complete the detail.
                var taxRate = JalveVanOrderIndexHelper.getProductTaxRate(outPerDto, che,erpcfg.BTypeId);

                // The barcode is copied only when the column holds a value, so DBNull never
                // reaches the request.
                if (product["barCode"] != DBNull.Value)
                {
                    detail.InventoryBarCode = product["barCode"].ToStringIfNull("");
                }
                // Each line gets its own warehouse, resolved from the item's StorageId, with the
                // configured warehouse code passed along.
                detail.Warehouse = JalveVanOrderIndexHelper.GetErpWarehouseCode(cfg, outPerDto, item.StorageId, erpcfg.KtypeInfo.KUserCode);
                this.GetLatestPrice(taxRate, product, detail);
                param.dto.SaleDeliveryDetails.Add(detail);
            }

            // A non-null freight line from addOrderDetailDlyFee is appended after all product
            // lines.
            var dlyParam = addOrderDetailDlyFee(db,cfg,erpcfg,index);
            if (dlyParam != null)
            {
                param.dto.SaleDeliveryDetails.Add(dlyParam);
            }

            var helperSDK = RaldalinConfigHelper.GetSDK(db, cfg.shopID);

            try
            {
                // Any non-empty reply other than the literal "null" is treated as error text. A
                // reply saying the external document already exists maps to -1, matching the local
                // duplicate check.
                string s = helperSDK.SaleDeliveryCreate(param.GetJsonByObj());
                if (!s.IsNullOrEmpty() && s != "null")
                {
                    if (s.Contains("外部单据已生成"))
                    {
                        return -1;
                    }
                    errorMsg = "添加销货单错误：" + s; return 0;
                }
                else
                {
                    return 1;
                }

            }
            catch (SDK.JalveVan.RestException e)
            {
                // Only RestException is caught here, and other exceptions reach the caller; the
                // response body is preferred over the message when present.
                if (e.ResponseBody != null)
                {
                    errorMsg = e.ResponseBody;
                }
                else
                {
                    errorMsg = e.Message;
                }
                return 0;
            }
        }

        /// <summary>
        /// Passes the order and request to the shop's WMS handler with the "SaleDelivery15" tag;
        /// every exception is swallowed, so a failure here never stops voucher creation.
        /// </summary>
        void ToAnNto(IDataBase db, RaldalinConfig cfg, OrderIndexResult index, BaseParam<SaleDeliveryCreateParam> param)
        {
            try
            {
                SyncFactory.GetWMS(cfg.shopID.ToString()).SetOrderAnNto(db, index, param, cfg, "SaleDelivery15");//对接货位
            }
            catch (Exception) { }
        }
        

        /// <summary>
        /// 根据API返回的退货单信息插入到ERP退货单据
        /// </summary>
        public override int AddReturnOrderIndexByAPI(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, returnedOrderListResult returnedOrder, ref string errorMsg, out string extendCode, string ErpOrderNo = "")
        {
            // Same flow and return codes as addOrderIndexByAPI, except that no SDK reply maps to
            // -1. errorMsg is not cleared here, so on success it keeps whatever value the caller
            // passed in.
            var erpOrdercode = ErpOrderNo;
            var code = returnedOrder.returnedOrderID;
            extendCode = code;
            DataTable dtDH = this.ExistsBill(db, code, "");
            if (dtDH != null && dtDH.Rows.Count > 0)
            {
                return -1;
            }

            var param = new BaseParam<SaleDeliveryCreateParam>();
            // Returns use business type "16", leave address and contact blank, send no allowances,
            // take the warehouse from cfg.Krec and erpcfg.KTypeId, and always write the
            // cash-settlement label.
            var dto = new SaleDeliveryCreateParam
            {
                VoucherDate = returnedOrder.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd"),
                ExternalCode = code,
                Code = erpOrdercode,
                BusinessType = new BusiTypeDTO { Code = "16" },
                 InvoiceType = JalveVanOrderTaxHelper.getInvoiceType(cfg,"02"),
                Address = "",
                ContactPhone = "",
                Memo = returnedOrder.description,
                LinkMan = "",
                Customer = new CodeReferenceDTO() { Code = erpcfg.BTypeId },
                OrigAllowances = 0,
                SaleDeliveryDetails = new List<SaleDeliveryDetailsParam>(),
                Warehouse = new WarehouseDTO { ID = cfg.Krec, Code = erpcfg.KTypeId },
                ReciveType = new ReciveTypeDTO { Code = "05" },
                DynamicPropertyKeys = new List<string>(){
                    "pubuserdefnvc2"
                },
                Clerk = new CodeDTO()
                {
                    Code = erpcfg.EtypeInfo?.EUserCode
                },
                DynamicPropertyValues = new List<string>(){
                    "现结"
                }
            };

            param.dto = dto;
            if (!string.IsNullOrEmpty(erpcfg.DtypeInfo?.DUserCode))
            {
                param.dto.Department = new CodeDTO()
                {
                    Code = erpcfg.DtypeInfo?.DUserCode
                };
            }
            var outPerDto = JalveVanOrderIndexHelper.GetErpPidAndTaxRate(db, cfg.shopID.ToString(), erpcfg.BTypeId, returnedOrder);
            var tb = JalveVanOrderIndexHelper.getPtype(db, outPerDto.Where(n => n.type == 1).Select(n => n.keyId).ToList(), cfg);
            foreach (var item in returnedOrder.returnedItems)
            {
                // Product resolution matches the order path: a null owner becomes "0", and an
                // unmapped or missing product returns 0 before anything is sent.
                string owner = item.skuOwnerID ?? "0";
                var che = outPerDto.FirstOrDefault(N => N.ecKeyId1 == item.skuId && N.ecKeyId2 == owner && N.type == 1);
                string pid = che?.keyId ?? "";
                if (string.IsNullOrEmpty(pid) || pid == "-1" || pid == "-2")
                { errorMsg = $"商品：【{item.skuName}】未设置商品对应关系"; return 0; }
                var product = JalveVanOrderIndexHelper.getPtype(tb, pid);
                if (product == null)
                { errorMsg = $"商品：【{item.skuName}】在erp系统中不存在"; return 0; }

                // Quantity and amount are negated, so returnedQty "3" and returnedTotal "45" are
                // sent as -3 and -45. A returnedPrice that is 0 or missing marks the line as a
                // gift. Unlike orders, no barcode, price lookup or freight line is added.
                JalveVanOrderIndexHelper.getPtypeUnit(product, item.returnedMaxUnit, cfg, item.returnedUnitRate.ToDecimalIfNull(0), out string ptypeID, out string managementType, out bool isSunit);
                var detail = new SaleDeliveryDetailsParam
                {
                    Inventory = new CodeReferenceDTO() { Code = ptypeID },
                    Unit = new UnitParam() { Name = managementType },
                    Quantity = - (isSunit ? item.returnedQty.ToDecimalIfNull(0) : item.returnedMaxQty.ToDecimalIfNull(0)),
                    OrigTaxAmount =- item.returnedTotal.ToDecimalIfNull(0),
                     IsPresent =item.returnedPrice.ToDecimalIfNull(0) ==0
                };
                detail.Warehouse = JalveVanOrderIndexHelper.GetErpWarehouseCode(cfg, outPerDto, item.warehouseId,erpcfg.KtypeInfo.KUserCode);
                param.dto.SaleDeliveryDetails.Add(detail);
            }



            var helperSDK = RaldalinConfigHelper.GetSDK(db, cfg.shopID);

            try
            {
                // Every non-empty reply other than "null" is reported as an error, including one
                // about an already generated document.
                string s = helperSDK.SaleDeliveryCreate(param.GetJsonByObj());
                if (!s.IsNullOrEmpty() && s != "null")
                {
                    errorMsg = "添加销货退货单错误：" + s; return 0;
                }
                else
                {
                    return 1;
                }
            }
            catch (SDK.JalveVan.RestException e)
            {
                if (e.ResponseBody != null)
                {
                    errorMsg = e.ResponseBody;
                }
                else
                {
                    errorMsg = e.Message;
                }
                return 0;
            }
        }

        
        /// <summary>
        /// Throws ArgumentNullException for a null query and also for a shopId of zero or below.
        /// </summary>
        public override PageResult<List<RaldalinNewOrder>> GetCancelList(IDataBase db, QueryPageParam query)
        {
            if (query == null || query.shopId <= 0)
            {
                throw new ArgumentNullException("query");
            }

            var raldalin = new RaldalinDal();
            RaldalinConfig raldalinManager = raldalin.GetRaldalinConfig(db, query.shopId.ToString());
            string voucherType = "";

            // The voucher table queried for draft status depends on the shop's download mode,
            // either sale deliveries or sale orders.
            switch (raldalinManager.DownLoadOrderType)
            {
                case DownLoadOrderTypeEnum.SaleDaily:
                    voucherType = "SA_SaleDelivery";
                    break;
                case DownLoadOrderTypeEnum.SaleOrder:
                    voucherType = "SA_SaleOrder";
                    break;
            }

            db.AddSelect("raldalin_sys_data..RaldalinNewOrder a ", "");

            // Erpdraft holds the code of the first voucher in state 189 that matches by external
            // code or ERP order number, and falls back to 1 when none matches.
            db.ColumnNames = "a.orderID,a.erpOrderNo,issync,\r\n" +
                "                  isnull((select top 1 code as erpDraft from " + voucherType + "  where (ExternalCode=a.orderID or code=a.erpOrderNo) and voucherState=189),1) as Erpdraft";
            // Only cancelled rows of this shop are listed, optionally narrowed to one orderID by
            // keyword, newest update first, one page at a time.
            db.AddInWhere("a.isCancel", "1");
            db.AddInWhere("a.shopId", query.shopId.ToString());
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                db.AddInWhere("a.orderID", query.keyword);
            }
            db.PageSize = query.pageSize;
            db.SortColumnNames = "a.updateTime desc";
            int recordCount, pageCount;

            var resultData = db.GetResultToTable(query.pageIndex, out recordCount, out pageCount).ToEntitiyList<RaldalinNewOrder>();

            return new PageResult<List<RaldalinNewOrder>>()
            {
                data = resultData,
                pageCount = pageCount,
                pageSize = query.pageSize,
                rowCount = recordCount
            };
        }

        /// <summary>
        /// 获取已经同步的全部订单的查询语句
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <param name="cfg">店铺对象</param>
        /// <returns>已经同步的全部订单的查询语句</returns>
        public override System.Data.DataTable GetSyncOrderCancelAllList(IDataBase db, RaldalinConfig cfg)
        {
            // Unlike GetCancelList, this reads rows with isCancel 0 and always checks
            // SA_SaleDelivery. Erpdraft is 0 when a matching voucher in state 189 exists and 1
            // otherwise.
            string sql = "select a.orderID,a.erpOrderNo,issync, \r\n" +
                        "                        isnull( (select 0 as erpDraft from SA_SaleDelivery  where (ExternalCode=a.orderID or code=a.erpOrderNo) and voucherState=189),1)  as Erpdraft\r\n" +
                        "                        from raldalin_sys_data..RaldalinNewOrder a\r\n" +
                        "                        where  a.isCancel = 0  and a.shopId = '" + cfg.shopID.ToString() + "'";
            return db.GetDataTable(sql);
        }

        /// <summary>
        /// 获取未下载的订单列表
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <param name="shopId">店铺id</param>
        /// <returns>未下载的订单列表</returns>
        public override List<RaldalinNewOrder> GetUnSyncList(IDataBase db, int shopId)
        {
            // The current local time is the NextSyncTime cutoff, so only rows due for another
            // attempt come back. Because voucherState=189 sits in the WHERE clause, the left join
            // keeps only orders with a matching delivery. Rows must also have fewer than 6
            // failures and are ordered by newest id, with storageID holding the voucher warehouse
            // id as text.
            string sDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string sql = string.Format(" select a.orderID,a.erpOrderNo,a.issync,CAST(b.idwarehouse as varchar) as storageID\r\n" +
                            "                            from  {0}RaldalinNewOrder a \r\n" +
                            "                            left join SA_SaleDelivery b on (b.ExternalCode=a.orderID or b.code=a.erpOrderNo)\r\n" +
                            "                            where a.issync=0 and  b.voucherState=189 and (b.ExternalCode=a.orderID or b.code=a.erpOrderNo) and a.shopId='{1}' \r\n" +
                            "                            and a.faileCount<6 and a.NextSyncTime<='{2}' \r\n" +
                            "                            order by a.id desc", "raldalin_sys_data..", shopId, sDate);
            return db.GetEntityList<RaldalinNewOrder>(sql);
        }

        /// <summary>
        /// 删除订单
        /// </summary>
        /// <param name="db">数据库连接对象</param>
        /// <param name="cfg">店铺对象</param>
        /// <param name="order">订单信息</param>
        /// <returns>删除结果</returns>
        public override bool delErpOrder(IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {
            string sql;
            // Matches the non-cancelled record whose erpOrderNo equals a delivery voucher code;
            // the order id is bound through @a_orderID.
            sql = string.Format("select a.orderID,a.erpOrderNo,issync,b.ExternalCode\r\n" +
                            "                            from {0}RaldalinNewOrder a\r\n" +
                            "                            inner join SA_SaleDelivery b on a.erpOrderNo=b.code\r\n" +
                            "                            where a.isCancel = 0  and a.shopId = '{1}' and a.orderID = @a_orderID \r\n" +
                            "                            ", "raldalin_sys_data..", cfg.shopID);
            db.AddInParam("a_orderID", order.orderID);
            DataSet ds = db.GetDataSet(sql);
            DataRow cancelOrderRow = ds.Tables[0].Rows.Count > 0 ? ds.Tables[0].Rows[0] : null;

            // No matching voucher counts as success, because there is nothing to delete.
            if (cancelOrderRow == null)
            {
                return true;
            }
            var helperSDK = RaldalinConfigHelper.GetSDK(db, cfg.shopID);
            // The delete request carries the voucher's ExternalCode. Any exception from the SDK
            // yields false, and a call that returns normally yields true without its reply being
            // inspected.
            var customParam = new BaseParam<SDK.JalveVan.Param.cancel> { dto = new SDK.JalveVan.Param.cancel( cancelOrderRow["ExternalCode"].ToString()) };
            try
            {

                helperSDK.DeleteSaleDeliveryCreate(
                customParam.GetJsonByObj());

                return true;
            }
            catch
            {
                return false;
            }
        }

    }
}
