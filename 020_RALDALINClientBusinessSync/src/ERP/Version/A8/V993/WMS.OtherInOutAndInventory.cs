/*
 * Turns warehouse callbacks into ERP bill data. AddOtherInOrOutBill maps each callback line to an
 * ERP product, a warehouse, units and batches, and writes one row per batch entry into a DataTable
 * the caller supplies, adding up quantity and taxed money as it goes. AddInventoryBill rejects a
 * WMS number that already produced a bill and loads the warehouse config. Inside one transaction
 * it writes a StockCheckIndex header through AddAddInventoryIndex, then the StockCheck lines
 * through AddAddInventoryDetail, and it logs an up-in-order record on success and on a
 * WMSException. AddMultAtype runs the Gp_InsertMultAtype procedure once for each row of an account
 * table. Every statement reads its values from parameters queued on db with AddInParam just before
 * ExecSQL or ExecProc.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.QueryResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V993
{
    /// <summary>
    /// 库存相关的ERP操作。
    /// </summary>
    public partial class WMS : V992.WMS
    {
        #region 其他出入库单添加
        /// <summary>
        /// 其他出入库单添加
        /// </summary>
        /// <param name="db"></param>
        /// <param name="indexId"></param>
        /// <param name="shopId">店铺ID</param>
        /// <param name="param"></param>
        /// <param name="vchType"></param>
        /// <param name="dt"></param>
        /// <param name="qtyTotal"></param>
        /// <param name="moneyTotal"></param>
        /// <param name="productIsUpdate"></param>
        public virtual void AddOtherInOrOutBill(IDataBase db, int indexId, int shopId, ParamAddCallBack param, string vchType, DataTable dt, out decimal qtyTotal, out decimal moneyTotal , out bool productIsUpdate)
        {
            // All three outputs start cleared. The totals then grow by helper.qty and
            // helper.TaxedMoney for each row added to dt, and productIsUpdate can only move from
            // false to true.
            productIsUpdate = false;
            qtyTotal = 0; moneyTotal = 0;
            // The product service is chosen by the shop id as a string. Every ERP lookup for the
            // lines below goes through it.
            IProduct product = SyncFactory.GetProduct(shopId.ToString());
            // One ParamConfig is reused for every line whose warehouse differs from the header.
            // Only storageNo and OwnerName are changed before each GetErpConfig call.
            ParamConfig paramConfig = new ParamConfig();
            paramConfig.shopId = shopId;

            List<ParamCallBackDetail> list = param.detail;
            // This counter is written to ShowOrder and rises once per row across the whole bill. A
            // line split into three batch entries therefore takes three consecutive numbers, such
            // as 4, 5 and 6.
            int goodsOrder = 1;//排序为1、2、3、…

            IxsaVanOrderTaxHelper helper = new IxsaVanOrderTaxHelper();

            List<GoodsBatchQuery> goods = new List<GoodsBatchQuery>();
            string comment = "";

            //取系统变量 "ExtInfo"　配置都标识默认返回二期的批次与效期字段
            bool isSetDate = IsSetDate(param.RaldalinConfig.ExtInfo);

            // The header warehouse values are saved before the loop, because lines in other
            // warehouses overwrite the same fields on param.raldalinConfigErp.
            var headerKTypeId = param.raldalinConfigErp.KTypeId;
            var headerKtypeInfo = param.raldalinConfigErp.KtypeInfo;

            foreach (ParamCallBackDetail deatil in list)
            {
                // The product is looked up by SKU one line at a time, and only the first relation
                // is used. A missing product aborts with code -2, and rows that earlier lines
                // already added to dt stay in the table.
                List<RaldalinProductRelations> productRelations = product.GetErpProductByEcNo(db, shopId, new List<string>() { deatil.skuNo });

                RaldalinProductRelations productRelation = productRelations?.FirstOrDefault();

                if (productRelation == null)
                {
                    throw new WMSException(-2, "ERP中找不到商品编号:" + deatil.skuNo);
                }

                // The id is wrapped in SQL quotes here, because this method takes a list of quoted
                // ids. Its result is queried below by IsDefaultUnit and RateType.
                DataTable ProductUnits = product.GetProductUnitByPtypeId(db, "'" + productRelation.ERPType + "'");

                // GetUnit gets a copy of the line for the first unit resolution, so this call
                // works on the copy and not on deatil.
                ParamCallBackDetail callBackDetail = deatil.Copy<ParamCallBackDetail>();
                DataRow dataRow = GetUnit(productRelation.ERPType, ProductUnits, new List<ParamCallBackDetail> { callBackDetail });
                // A line stored in a different warehouse than the bill header reloads the
                // warehouse config and overwrites KTypeId and KtypeInfo on param.raldalinConfigErp;
                // a line in the header warehouse restores the header values.
                if (param.storageNo != deatil.storageNo)
                {
                    paramConfig.shopId = shopId;
                    paramConfig.storageNo = deatil.storageNo;
                    paramConfig.OwnerName = param.OwnerName;
                    RaldalinConfigErp ErpConfig = GetErpConfig(db, paramConfig, param.RaldalinConfig);
                    param.raldalinConfigErp.KTypeId = ErpConfig.KTypeId;
                    param.raldalinConfigErp.KtypeInfo = ErpConfig.KtypeInfo;
                }
                else
                {
                    param.raldalinConfigErp.KTypeId = headerKTypeId;
                    param.raldalinConfigErp.KtypeInfo = headerKtypeInfo;
                }
                // The batch entry list is rebuilt for each line, so entries never carry over from
                // the previous product.
                goods = new List<GoodsBatchQuery>();

                // For batch-tracked products on an OtherOutOrderVchtype bill, entries come from
                // GetGoodsBatchInfoList. It receives a one-row table of the product, warehouse and
                // related ids, and may return several entries. Other bill types use the callback's
                // own batch number and dates as a single entry.
                if (productRelation.IsJobNumber == 1)
                {
                    if (OtherOutOrderVchtype == vchType)
                    {
                        DataTable detailElement = new DataTable { Columns = { "PtypeId", "ktypeid", "cargoid", "etypeid", "btypeid", "StypeID" } };
                        DataRow row = detailElement.NewRow();
                        row["PtypeId"] = productRelation.ERPType;
                        row["ktypeid"] = param.raldalinConfigErp.KTypeId;
                        row["cargoid"] = param.raldalinConfigErp.KtypeInfo.CargoId;
                        row["etypeid"] = param.raldalinConfigErp.ETypeId;
                        row["btypeid"] = param.raldalinConfigErp.BTypeId;
                        row["StypeID"] = param.raldalinConfigErp.KtypeInfo.StypeID;
                        goods = GetGoodsBatchInfoList(db, shopId, row, "",(vchType).ToInt32IfNull(), deatil);
                    }
                    else
                    {
                        goods.Add(new GoodsBatchQuery
                        {
                            JobNumber = deatil.batchNumber,
                            OutFactoryDate = deatil.manufactureDate,
                            UsefulEndDate = deatil.validityDate,
                            ptypeId = productRelation.ERPType,
                            ktypeId = param.raldalinConfigErp.KTypeId,
                            qty = deatil.qty.ToDecimalIfNull(0)
                        });
                    }
                }
                else
                {
                    // A product without batch tracking always yields exactly one entry with an
                    // empty job number. Its dates are kept only when isSetDate is true.
                    goods.Add(new GoodsBatchQuery
                    {
                        JobNumber = "",
                        OutFactoryDate = isSetDate ? deatil.manufactureDate : "",
                        UsefulEndDate = isSetDate ? deatil.validityDate : "",
                        ptypeId = productRelation.ERPType,
                        ktypeId = param.raldalinConfigErp.KTypeId,
                        qty = deatil.qty.ToDecimalIfNull(0)
                    });
                }

                IWMS.GoodsIsGift(deatil.goodsStatus);

                foreach (GoodsBatchQuery gbq in goods)
                {
                    // The comment is taken from the current line and cut to 255 characters when
                    // the row is written.
                    comment = deatil.remark;

                    // For batch products on bill type "6", an entry whose quantity differs from
                    // the line is rewritten to that quantity in the base unit, and the unit row is
                    // resolved again. deatil is changed in place, so later entries compare against
                    // the rewritten value. For example, a line of 10 split into entries of 6 and 4
                    // is set to 6 and then to 4.
                    if (productRelation.IsJobNumber == 1 && "6" == vchType)//批次商品的序列号子表记录
                    {
                        if (!gbq.qty.Equals(deatil.qty.ToDecimalIfNull(0)))//当上架给的数量与序列号或者要求批次数量不一样时只能修改数量后计算。序列的验证将会拆分
                        {
                            deatil.qty = gbq.qty.ToString();
                            deatil.assQty = gbq.qty.ToString();
                            deatil.assUnit = deatil.unit;
                            deatil.unitRate = "1";
                            dataRow = GetUnit(productRelation.ERPType, ProductUnits, new List<ParamCallBackDetail> { deatil });//需要重新调用
                        }
                        // productIsUpdate is ORed across entries, so one entry reporting true is
                        // enough to keep it true.
                        productIsUpdate = productIsUpdate||gbq.productIsUpdate;
                    }

                    // A fresh helper is made for each row and loaded from the line by setHelper.
                    // Its unit fields are then set from ProductUnits and from the row GetUnit
                    // returned.
                    helper = new IxsaVanOrderTaxHelper(db, shopId);

                    setHelper(deatil, helper);

                    // The base unit is the row with IsDefaultUnit=1. First() throws when the
                    // product has no such row.
                    helper.baseUnitId = ProductUnits.Select("IsDefaultUnit=1").First()["UnitsId"].ToString();
                    helper.MUnitID = dataRow["UnitsId"].ToString();
                    // The main unit rate defaults to 1 when the unit row's rate cannot be
                    // converted.
                    helper.MUnitRate = dataRow["UnitRate"].ToDecimalIfNull(1);
                    // The RateType=1 row is used as the secondary unit. nQty is filled only when
                    // its rate is above 0; for example, qty 24 at rate 12 gives nQty 2. Otherwise
                    // the nUnit fields keep the helper's values.
                    DataRow dataRow1 = ProductUnits.Select("RateType=1").FirstOrDefault();
                    if (dataRow1 != null)
                    {
                        helper.nUnitRate = dataRow1["UnitRate"].ToDecimalIfNull(0);
                        if (helper.nUnitRate > 0)
                        {
                            helper.nUnitID = dataRow1["UnitsId"].ToInt32IfNull();
                            helper.nQty = helper.qty / helper.nUnitRate;
                        }
                    }

                    // dt must already contain every column set here. The batch goes to
                    // GoodsNumber, ProduceDate and ValidDate, while JobNumber is left blank and
                    // OutFactoryDate gets a fixed far-future value.
                    DataRow dr = dt.NewRow();
                    dr["BillNumberId"] = indexId;
                    dr["BillType"] = vchType;
                    dr["KTypeID"] = param.raldalinConfigErp.KTypeId;
                    dr["PtypeId"] = productRelation.ERPType;
                    dr["Qty"] = helper.qty;
                    dr["JobNumber"] = "";
                    dr["GoodsNo"] = 0;
                    dr["OutFactoryDate"] ="9999-12-31 23:59:59.000";
                    dr["Comment"] =  OrderImportUtil.SubOrderCommentLength(comment,255);//取订单备注信息
                    dr["IsUnit2"] = 0;
                    if (productRelation.IsEnableSerial == "1")
                    {
                        // GetSerial receives 1 for OtherOutOrderVchtype and 0 for any other type,
                        // along with the line's serial numbers, the batch entry and the branch id.
                        // It can also set productIsUpdate on the entry.
                        dr["Serial"] = GetSerial(db, OtherOutOrderVchtype == vchType ? 1 : 0, deatil.serialNo, gbq, param.raldalinConfigErp.KtypeInfo.StypeID);
                        productIsUpdate = productIsUpdate || gbq.productIsUpdate;
                    }
                    else
                    {
                        dr["Serial"] = "";
                    }
                    dr["InputCostPrice"] = 0;

                    dr["GoodsOrder"] = -1;
                    dr["GoodsNumber"] = gbq.JobNumber;
                    dr["ProduceDate"] = gbq.OutFactoryDate;
                    dr["ValidDate"] = gbq.UsefulEndDate;
                    dr["GoodsBTypeID"] = "";
                    dr["GoodsCostPrice"] = -1;
                    dr["GoodsCostTotal"] = 0;
                    dr["HandZeroCost"] = 0;

                    // Price and Total come from the taxed values the helper derived, and they also
                    // feed moneyTotal below.
                    dr["Price"] = helper.TaxedPrice;
                    dr["Total"] = helper.TaxedMoney;

                    dr["STypeID"] = param.raldalinConfigErp.KtypeInfo.StypeID;
                    dr["UnitId"] = helper.baseUnitId;
                    dr["NUnitId"] = helper.nUnitID;
                    dr["NQty"] = helper.nQty;
                    dr["UnitRate"] = helper.nUnitRate;
                    dr["NUnitMsg"] = "";
                    dr["MUnitId"] = helper.MUnitID;
                    dr["MQty"] = helper.MQty;
                    dr["MUnitRate"] = helper.MUnitRate;
                    dr["MUnitMsg"] = "";
                    dr["MPrice"] = helper.MPrice;
                    dr["CargoId"] = param.raldalinConfigErp.KtypeInfo.CargoId;
                    dr["ItemId"] = 0;
                    dr["IsCombined"] = 0;
                    // ShowOrder follows the goodsOrder sequence across all lines rather than
                    // restarting for each detail.
                    dr["ShowOrder"] = goodsOrder;
                    goodsOrder++;

                    // contractid is filled only when the caller's table has that column, so the
                    // same code works with tables that lack it.
                    if (dr.Table.Columns.Contains("contractid"))
                    {
                        dr["contractid"] = "";
                    }

                    dt.Rows.Add(dr);

                    qtyTotal = qtyTotal + helper.qty;
                    moneyTotal= moneyTotal + helper.TaxedMoney;
                }  
            }
        }
        #endregion
        #region 盘点单
        /// <summary>
        /// 盘点单保存
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="param"></param>
        /// <param name="cfg">这个店铺的配置</param>
        /// <returns></returns>
        public override string AddInventoryBill(IDataBase db, int shopID, ParamInventoryBill param,RaldalinConfig cfg)
        {
            // The ERP bill code is derived from the WMS number and the shop. The same code is
            // returned and logged.
            string billcode = OrderImportUtil.getErpNumber(param.WMSBillNo, shopID);
            // A non-empty result means this WMS number already produced an ERP bill. The
            // StopCallBack error then carries that existing number back to the caller.
            string reterpNo = IsExitByWMSNumber(db, param.WMSBillNo, shopID, 1);
            if (!reterpNo.IsNullOrWhiteSpace())
            {
                throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + reterpNo, reterpNo);
            }
            // A warehouse number is required, because the ERP config below is resolved for that
            // warehouse.
            if (param.storageNo.IsNullOrEmpty())
            {
                throw new WMSException(-2, "请传入仓库编号");
            }
            ParamConfig paramConfig = new ParamConfig();
            paramConfig.shopId = shopID;
            paramConfig.storageNo = param.storageNo;
            paramConfig.empNo = param.empNo;
            paramConfig.OwnerName = param.OwnerName;
            // The config gives the warehouse, employee and cargo ids that both the header and the
            // lines use.
            RaldalinConfigErp raldalinConfigErp= GetErpConfig(db, paramConfig, cfg);
            RaldalinUpInOrderDal qctup = new RaldalinUpInOrderDal();
            // The log record is filled before the transaction, so it can be written with either
            // the success or the failure state.
            RaldalinUpInOrder up = new RaldalinUpInOrder();
            try
            {
                up.ErpOrderNo = billcode;
                up.ThirdOrderNo = param.WMSBillNo;
                up.BillCreateTime = param.billDate.ToDateTimeIfNull();
                up.BillUpdateTime = param.billDate.ToDateTimeIfNull();
                up.ErpOrderState = "F";
                up.ShopId = shopID;
                up.ErpOrderType = InventoryType;
                up.ErpOrderTypeName = IxsaVanOrderIndexHelper.UpOrderName(InventoryType.ToString());
                up.OriginalInfo = param.GetJsonByObj();
                // The header and all detail lines are written in one transaction, so a
                // WMSException from either one rolls back the whole bill.
                db.BeginTransaction();
                int indexId = AddAddInventoryIndex(db, shopID, param, raldalinConfigErp, billcode);
                if (indexId <= 0)
                {
                    throw new WMSException(-1, "添加盘点单错误");
                }
                if (!AddAddInventoryDetail(db, shopID, indexId, param, raldalinConfigErp, cfg))
                {
                    throw new WMSException(-1, "添加盘点单明细错误");
                }
                // The commit happens before the success record is written, so the log insert is
                // not part of the bill's transaction.
                db.CommitTransaction();
                up.CallBackOrderNo = param.WMSBillNo;
                up.CallBackErpNewOrderNo = up.ErpOrderNo;
                up.IsSync = (int)FxBillErpOutOrderIsSync.F4_WHITOUT_UPDATE;
                qctup.AddRaldalinUpInOrder(db, up);
            }
            catch (WMSException ex)
            {
                // On a WMSException the bill is rolled back, the failure state and message are
                // logged, and a new WMSException with the same code and message is thrown.
                db.RollbackTransaction();
                up.IsSync = (int)FxBillErpOutOrderIsSync.F3_ERRR_OPRATION_ERRP;
                up.Message = ex.Message;
                qctup.AddRaldalinUpInOrder(db, up);
                throw new WMSException(ex.ErrorCode, ex.Message);
            }
            return billcode;
        }
        /// <summary>
        /// 添加盘点单表头
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="param"></param>
        /// <param name="raldalinConfigErp"></param>
        /// <param name="billCode"></param>
        /// <returns></returns>
        protected virtual int AddAddInventoryIndex(IDataBase db, int shopId, ParamInventoryBill param , RaldalinConfigErp raldalinConfigErp, string billCode)
        {
            // The new header id is the current maximum plus one, and 1 when the table is empty.
            // For example, a maximum of 57 gives 58. The same id is passed to the detail insert.
            int indexId = db.GetInt32("SELECT ISNULL(MAX(StockCheckID),0) AS MaxID FROM StockCheckIndex");
            indexId++;
            db.AddInParam("StockCheckID", indexId);
            // The bill date is passed as yyyy-MM-dd text, with DateTime.Now supplied as the
            // fallback value. StockQtyEndDate below uses the same expression.
            db.AddInParam("BillDate", param.billDate.ToDateTimeIfNullOrEmpty(param.billDate.ToDateTimeIfNull(DateTime.Now)).ToString("yyyy-MM-dd"));
            db.AddInParam("BillCode", billCode);
            db.AddInParam("ETypeID", raldalinConfigErp.ETypeId);
            db.AddInParam("KTypeID", raldalinConfigErp.KTypeId);
            // The comment records the WMS number followed by the remark, and it is truncated to
            // 255 characters.
            string comment = "第三方添加 单号:" + param.WMSBillNo + " " + param.remark;

            db.AddInParam("Comment",  OrderImportUtil.SubOrderCommentLength(comment, 255));
            db.AddInParam("ifWX", 0);//外箱标记本次盘点是否盘外箱

            db.AddInParam("StockQtyEndDate", param.billDate.ToDateTimeIfNullOrEmpty(param.billDate.ToDateTimeIfNull(DateTime.Now)).ToString("yyyy-MM-dd"));//盘点截至日期
            db.AddInParam("SerialCheck", 0);//序列号盘点标记。
            // Checke gets the same employee id as ETypeID.
            db.AddInParam("Checke", raldalinConfigErp.ETypeId);
            
            string sql = @"INSERT INTO StockCheckIndex(StockCheckID,BillDate,BillCode,ETypeID,KTypeID,Comment,ifWX,StockQtyEndDate,SerialCheck,Checke)
                    VALUES(@StockCheckID,@BillDate,@BillCode,@ETypeID,@KTypeID,@Comment,@ifWX,@StockQtyEndDate,@SerialCheck,@Checke);";
            // The insert reads every parameter queued on db above.
            db.ExecSQL(sql);
            return indexId;
        }
        /// <summary>
        /// 添加盘点单明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="indexId"></param>
        /// <param name="param"></param>
        /// <param name="raldalinConfigErp"></param>
        /// <param name="cfg">商家配置，使用商家自定义扩展字段</param>
        /// <returns></returns>
        protected virtual bool AddAddInventoryDetail(IDataBase db, int shopID, int indexId, ParamInventoryBill param, RaldalinConfigErp raldalinConfigErp, RaldalinConfig cfg)
        {
            // The distinct SKUs are mapped in one query, and each line is then matched by
            // EcShopSkuNo.
            List<string> productIds = param.detail.Select(p => p.skuNo).Distinct().ToList();
            IProduct product = SyncFactory.GetProduct(shopID.ToString());

            List<RaldalinProductRelations> productRelationsList = product.GetErpProductByEcNo(db, shopID, productIds);

            List<string> erpProductIds = productRelationsList.Select(p => p.ERPType).Distinct().ToList();
            // Units for all products are loaded at once. If none are found the bill fails with
            // code -2, which AddInventoryBill rolls back.
            DataTable ProductUnits = product.GetProductUnitByPtypeId(db, erpProductIds.ToJoinSqlString());
            if (ProductUnits == null || ProductUnits.Rows.Count == 0)
            {
                throw new WMSException(-2, "未找到商品的单位信息");
            }
            // Current stock for all products in the bill's warehouse is loaded once, and products
            // without batch tracking take their book quantity from it.
            DataTable stocks = db.GetDataTable("select * from GOODSSTOCKS where PTypeID in (" + erpProductIds.ToJoinSqlString() + ") and  KTypeID='" + raldalinConfigErp.KTypeId + "'");

            //取系统变量 "ExtInfo"　配置都标识默认返回二期的批次与效期字段
            bool isSetDate = IsSetDate(cfg.ExtInfo);

            int showOrder = 1;
            decimal qty = 0;
            string sql = "";
            foreach (ParamInventoryBillDetail item in param.detail)
            {
                qty = 0;
                RaldalinProductRelations productRelation = productRelationsList?.FirstOrDefault(p => p.EcShopSkuNo == item.skuNo);
                if (productRelation == null)
                {
                    throw new WMSException(-2, "ERP中找不到商品编号:" + item.skuNo);
                }
                // The line's secondary quantity, unit and rate are copied onto the callback shape,
                // so GetUnit can pick the unit row the line was entered in.
                ParamCallBackDetail callBackDetail = item.Copy<ParamCallBackDetail>();
                callBackDetail.assQty = item.mqty;
                callBackDetail.assUnit = item.munit;
                callBackDetail.unitRate = item.mrate;
                DataRow dataRow = GetUnit(productRelation.ERPType, ProductUnits, new List<ParamCallBackDetail> { callBackDetail });
                // The book quantity comes from CheckDetailBatch for batch products. For other
                // products it comes from the first matching GOODSSTOCKS row, and it stays 0 when
                // there is no stock row.
                if (productRelation.IsJobNumber == 1)
                {
                    qty = CheckDetailBatch(db, item, productRelation.ERPType, raldalinConfigErp, InventoryType);
                }
                else if (stocks != null && stocks.Rows.Count > 0)
                {
                    DataRow goodsStocks = stocks.Select("PtypeId='" + productRelation.ERPType + "'").FirstOrDefault();
                    if (goodsStocks != null)
                    {
                        qty = goodsStocks["Qty"].ToDecimalIfNull();
                    }
                }

                // Every parameter name ends with the line's showOrder, so the parameters of
                // different lines stay distinct. Each line's insert refers only to its own set.
                db.AddInParam("PTypeID_" + showOrder, productRelation.ERPType);
                db.AddInParam("Qty_" + showOrder, item.qty);
                // For products without batch tracking, the batch number is cleared and the dates
                // are kept only when isSetDate is true. This changes the item in param itself.
                if (productRelation.IsJobNumber == 0)
                {
                    item.batchNumber = "";
                    item.manufactureDate = isSetDate ? item.manufactureDate : "";
                    item.validityDate = isSetDate ? item.validityDate : "";
                }
                db.AddInParam("GoodsNumber_" + showOrder, item.batchNumber);
                db.AddInParam("ProduceDate_" + showOrder, item.manufactureDate);
                db.AddInParam("ValidDate_" + showOrder, item.validityDate);
                db.AddInParam("GoodsCostPrice_" + showOrder, 0);
                db.AddInParam("StockQty_" + showOrder, qty);
                db.AddInParam("CargoID_" + showOrder, raldalinConfigErp.KtypeInfo.CargoId);
                db.AddInParam("ItemID_" + showOrder, 0);
                db.AddInParam("IsCombined_" + showOrder, 0);
                db.AddInParam("ShowOrder_" + showOrder, showOrder);
                // UnitID comes from the product relation, while the main unit id and rate come
                // from the row GetUnit returned.
                db.AddInParam("UnitID_" + showOrder, productRelation.unitId);
                db.AddInParam("MUnitID_" + showOrder, dataRow["UnitsId"]);
                db.AddInParam("MQty_" + showOrder, item.mqty);
                db.AddInParam("MUnitRate_" + showOrder, dataRow["UnitRate"]);
                db.AddInParam("MUnitMsg_" + showOrder, "");
                db.AddInParam("MPrice_" + showOrder, 0);

                // When there is no secondary unit or its rate is 0 or less, the nqty, stocknqty,
                // NUnitID and UnitRate parameters for this line are added as 0.
                dataRow = ProductUnits.Select("ptypeid='" + productRelation.ERPType + "' and RateType=1").FirstOrDefault();
                // For example, a counted qty of 24 and a stock of 30 at rate 12 give nqty 2 and
                // stocknqty 2.5.
                if (dataRow != null && dataRow["UnitRate"].ToDecimalIfNull() > 0)
                {
                    if (dataRow["UnitRate"].ToDecimalIfNull() > 0)
                    {
                        db.AddInParam("nqty_" + showOrder, item.qty.ToDecimalIfNull() / dataRow["UnitRate"].ToDecimalIfNull());
                        db.AddInParam("stocknqty_" + showOrder, qty / dataRow["UnitRate"].ToDecimalIfNull());
                        db.AddInParam("NUnitID_" + showOrder, dataRow["UnitsId"]);
                        db.AddInParam("UnitRate_" + showOrder, dataRow["UnitRate"]);
                    }
                }
                else
                {
                    db.AddInParam("nqty_" + showOrder, 0);
                    db.AddInParam("stocknqty_" + showOrder, 0);
                    db.AddInParam("NUnitID_" + showOrder, 0);
                    db.AddInParam("UnitRate_" + showOrder, 0);
                }

                // For serial-tracked products, Serial is built from the counted quantity and the
                // line's serial numbers, and StockCheckSerial from a count of 1 and the book
                // serial numbers. Other products pass 0.
                db.AddInParam("Serial_" + showOrder, GetSerial((productRelation.IsEnableSerial.ToBoolean(false) ? item.qty.ToDecimalIfNull() : 0), item.serialNo));
                db.AddInParam("StockCheckSerial_" + showOrder, GetSerial(productRelation.IsEnableSerial.ToBoolean(false) ? 1 : 0, item.bookSerialNo));

                db.AddInParam("NUnitMsg_" + showOrder, "");
                // Only indexId is written into the SQL text. Every other value is a parameter with
                // this line's suffix.
                sql = $@"INSERT INTO StockCheck(StockCheckID,Serial,StockCheckSerial,PTypeID,Qty,GoodsNumber,ProduceDate,ValidDate,GoodsCostPrice,StockQty,CargoID,ItemID,IsCombined,nqty,stocknqty,ShowOrder,UnitID,NUnitID,UnitRate,NUnitMsg,MUnitID,MQty,MUnitRate,MUnitMsg,MPrice)
                  VALUES
                  ({indexId},@Serial_{showOrder},@StockCheckSerial_{showOrder},@PTypeID_{showOrder},@Qty_{showOrder},@GoodsNumber_{showOrder},@ProduceDate_{showOrder},@ValidDate_{showOrder},@GoodsCostPrice_{showOrder},@StockQty_{showOrder},@CargoID_{showOrder},@ItemID_{showOrder},@IsCombined_{showOrder},@nqty_{showOrder},@stocknqty_{showOrder},@ShowOrder_{showOrder},@UnitID_{showOrder},@NUnitID_{showOrder},@UnitRate_{showOrder},@NUnitMsg_{showOrder},@MUnitID_{showOrder},@MQty_{showOrder},@MUnitRate_{showOrder},@MUnitMsg_{showOrder},@MPrice_{showOrder})";

                // showOrder is raised before ExecSQL, which is harmless because the SQL text
                // already holds this line's number.
                showOrder++;
                db.ExecSQL(sql);
            }
            // Failures are reported only by exceptions, so reaching this line means every line was
            // inserted.
            return true;
        }
        #endregion

        #region 其他多类型收付账，新业务
        /// <summary>
        /// 其他多类型收付账，新业务
        /// </summary>
        /// <param name="db"></param>
        /// <param name="accountBill"></param>
        public virtual void AddMultAtype(IDataBase db, DataTable accountBill)
        {
            // A null or empty table is a no-op.
            if (accountBill == null || accountBill.Rows.Count == 0)
            {
                return;
            }
            // Each account row runs the procedure once. Only the total, money, bill number,
            // account id and bill type come from the row, and the remaining parameters are fixed
            // defaults, with vipcardid passed as null.
            foreach (DataRow accountRow in accountBill.Select())
            {
                db.AddInParam("Total", accountRow["Total"]);
                db.AddInParam("NTotalMoney", accountRow["NTotalMoney"]);
                db.AddInParam("BillNumberID", accountRow["BillNumberID"]);
                db.AddInParam("atypeid", accountRow["AtypeID"]);
                db.AddInParam("comment", "");
                db.AddInParam("vipcardid", null);
                db.AddInParam("tradeno", "");
                db.AddInParam("paytype", 0);
                db.AddInParam("billtype", accountRow["BillType"]);
                db.AddInParam("yhtype", 0);
                db.AddInParam("couponcode", "");
                db.AddInParam("viptotal", 0);
                db.AddInParam("atypecomment", "");
                db.ExecProc("Gp_InsertMultAtype");
            }
        }
        #endregion
    }
}
