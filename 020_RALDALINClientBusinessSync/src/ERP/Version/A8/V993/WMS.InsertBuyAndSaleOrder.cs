/*
 * Turns the detail lines of an incoming callback order into ERP bill detail rows: one method fills
 * a buy-bill table and the other a sale-order table, and the two follow the same steps. For each
 * detail line, the code finds the ERP product by its SKU, loads that product's unit table and
 * picks the warehouse for the line. It then builds a list of batch entries, and every entry
 * becomes one DataRow in the caller's table, priced by a tax helper filled from the line. Both
 * methods change shared state as they go: the warehouse fields on param.raldalinConfigErp are
 * overwritten for each line, and for batch products of voucher type "6" the quantity fields of the
 * detail item itself may be rewritten. The caller must pass a DataTable whose schema already has
 * every column written here. It receives the summed quantity, the taxed money and whether any
 * batch or serial lookup reported a product update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.SDK;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V993
{
    /// <summary>
    /// 处理 系统：arp 版本：8 子版本：V9.93.0
    /// </summary>
    public partial class WMS : global::RALDALIN.Client.Business.Sync.ERP.Version.A8.V992.WMS
    {
        /// <summary>
        /// 执行新增网单时扩展
        /// </summary>
        /// <param name="db">参数SQLHelper对象</param>
        /// <param name="param">URL参数</param>
        /// <param name="vchType">单据类型1313商城订单 ,6代理服务预订单</param>
        /// <param name="indexId">当前单据编号指数</param>
        /// <param name="shopId">当前登录门店</param>
        /// <param name="dt">相应主表结构数据表</param>
        public virtual void AddInsertBuyBill(IDataBase db, int indexId, int shopId, ParamAddCallBack param, string vchType, DataTable dt, out decimal qtyTotal, out decimal moneyTotal, out bool productIsUpdate)
        {
            // Totals start at zero and grow by one row at a time. productIsUpdate starts false
            // and, because of the OR below, stays true once any batch entry or serial lookup
            // reports an update.
            productIsUpdate = false;
            qtyTotal = 0;
            moneyTotal = 0;
            // One product service is resolved per call from the shop id and used for both the SKU
            // lookup and the unit table of every line.
            IProduct iProduct = SyncFactory.GetProduct(shopId.ToString());
            // A single config object serves all lines. Only storageNo and OwnerName are set again
            // when a line names a storage different from the header.
            ParamConfig pConfig = new ParamConfig();
            pConfig.shopId = shopId;

            List<ParamCallBackDetail> details = param.detail;
            int order = 1;
            bool isgift = false;
            // This first helper is replaced by a new one for every detail row built below.
            IxsaVanOrderTaxHelper helper = new IxsaVanOrderTaxHelper { };
            List<GoodsBatchQuery> listGoodsBatchQuery = new List<GoodsBatchQuery>();
            string remark = "";
            // The header warehouse is saved before the loop because the loop overwrites
            // param.raldalinConfigErp. For storages A (header), B, A, line two switches to B's
            // warehouse and line three restores A's.
            var headKTypeId = param.raldalinConfigErp.KTypeId;
            var headKtypeInfo = param.raldalinConfigErp.KtypeInfo;
            // isSetDate decides whether products without batches still carry the manufacture and
            // validity dates from the callback.
            bool isSetDate = IsSetDate(param.RaldalinConfig.ExtInfo);
            foreach (ParamCallBackDetail item in details)
            {
                // If a SKU has no ERP mapping, WMSException -2 ends the whole call. Rows already
                // added to dt for earlier lines stay in dt.
                RaldalinProductRelations product = iProduct.GetErpProductByEcNo(db, shopId, new List<string> { item.skuNo })?.FirstOrDefault();
                if (product == null)
                {
                    throw new WMSException(-2, "ERP中找不到商品编号:" + item.skuNo);
                }
                // The ERP product id is wrapped in single quotes before it is passed to the unit
                // lookup.
                DataTable dtunit = iProduct.GetProductUnitByPtypeId(db, "'" + product.ERPType + "'");
                // GetUnit is given a copy, so anything it does to its list item leaves item
                // untouched. The unit row is worked out again from item only when a batch quantity
                // replaces the line quantity.
                var paramItem = item.Copy<ParamCallBackDetail>();
                var unitrow = GetUnit(product.ERPType, dtunit, new List<ParamCallBackDetail>() { paramItem });
                // 防止详细中存在不同仓库编码的问题
                if (param.storageNo != item.storageNo)
                {
                    pConfig.shopId = shopId;
                    pConfig.storageNo = item.storageNo;
                    pConfig.OwnerName = param.OwnerName;
                    // A line stored in a different storage gets its own ERP config, and its
                    // warehouse and warehouse info replace the header values for this line's rows.
                    var configERP = GetErpConfig(db,
                                            pConfig,
                                            param.RaldalinConfig); //获取ERP中相关配置信息
                    param.raldalinConfigErp.KTypeId = configERP.KTypeId;//仓库
                    param.raldalinConfigErp.KtypeInfo = configERP.KtypeInfo;
                }
                else
                {
                    // A line matching the header storage must restore the saved header warehouse,
                    // otherwise it would inherit the warehouse of an earlier line with a different
                    // storage.
                    param.raldalinConfigErp.KTypeId = headKTypeId;
                    param.raldalinConfigErp.KtypeInfo = headKtypeInfo;
                }
                // The batch list is rebuilt for each line, so entries never carry over between
                // lines.
                listGoodsBatchQuery = new List<GoodsBatchQuery>();
                if (product.IsJobNumber == 1)
                {
                    // For batch products of voucher type "6", batches come from ERP stock. The
                    // parameter row carries product, warehouse, cargo, employee, customer and area
                    // ids. Each entry returned becomes its own detail row.
                    if ("6" == vchType)//代购订单则要取库存批次号信息
                    {
                        var ParaRow = new DataTable
                        {
                            Columns = { "PtypeId", "ktypeid", "cargoid", "etypeid", "btypeid","StypeID" },
                        }.NewRow();
                        ParaRow["PtypeId"] = product.ERPType; //商品ID
                        ParaRow["ktypeid"] = param.raldalinConfigErp.KTypeId;//仓库
                        ParaRow["cargoid"] = param.raldalinConfigErp.KtypeInfo.CargoId; //库位
                        ParaRow["etypeid"] = param.raldalinConfigErp.ETypeId;//员工
                        ParaRow["btypeid"] = param.raldalinConfigErp.BTypeId;//客户
                        ParaRow["StypeID"] = param.raldalinConfigErp.KtypeInfo.StypeID;
                        listGoodsBatchQuery = GetGoodsBatchInfoList(db, shopId, ParaRow, "", vchType.ToInt32IfNull(0), item);
                    }
                    else
                    {
                        // Batch products of any other voucher type use the single batch number and
                        // dates sent in the callback, with the line's full quantity.
                        listGoodsBatchQuery.Add(new GoodsBatchQuery
                        {
                            JobNumber = item.batchNumber,
                            OutFactoryDate = item.manufactureDate,
                            UsefulEndDate = item.validityDate,
                            ptypeId = product.ERPType,
                            ktypeId = param.raldalinConfigErp.KTypeId,
                            qty = item.qty.ToDecimalIfNull(0),
                        });
                    }
                }
                else
                {
                    // Products without batches always give exactly one entry, with an empty batch
                    // number and dates only when isSetDate is true.
                    listGoodsBatchQuery.Add(new GoodsBatchQuery
                    {
                        JobNumber = "",
                        OutFactoryDate = isSetDate ? item.manufactureDate : "",
                        UsefulEndDate = isSetDate ? item.validityDate : "",
                        ptypeId = product.ERPType,
                        ktypeId = param.raldalinConfigErp.KTypeId,
                        qty = item.qty.ToDecimalIfNull(0),
                    });
                }

                #region 添加明细

                // The gift flag is decided once per line and copied onto every batch row of that
                // line.
                isgift = IWMS.GoodsIsGift(item.goodsStatus);
                foreach (var gbq in listGoodsBatchQuery)
                {
                    remark = item.remark;
                    #region 批次商品要处理数量，这里是重新取库存数量的情况
                    // When a stock batch holds a different quantity, the line is rewritten to that
                    // quantity in the base unit (rate "1") and its unit row is found again. For a
                    // line of 10 split into batches of 6 and 4, the first row uses 6 and the
                    // second 4. The changes stay in param.detail.
                    if (product.IsJobNumber == 1 && "6" == vchType)
                    {
                        if (!gbq.qty.Equals(item.qty.ToDecimalIfNull(0)))
                        {
                            item.qty = gbq.qty.ToString();
                            item.assQty = gbq.qty.ToString();
                            item.assUnit = item.unit;
                            item.unitRate = "1";
                            unitrow = GetUnit(product.ERPType, dtunit, new List<ParamCallBackDetail>() { item });
                        }
                        productIsUpdate = productIsUpdate || gbq.productIsUpdate;
                    }
                    #endregion
                    // A new helper is built and filled from item for each row, so it uses any
                    // quantity rewritten just above.
                    helper = new IxsaVanOrderTaxHelper(db, shopId);
                    setHelper(item, helper);
                    // First() throws if the product has no unit marked IsDefaultUnit=1. The
                    // default unit id becomes both intIsUnit2 and UnitId.
                    helper.baseUnitId = dtunit.Select("IsDefaultUnit=1").First()["UnitsId"].ToString();

                    helper.MUnitID = unitrow["UnitsId"].ToString();
                    // A missing unit rate on the order unit counts as 1.
                    helper.MUnitRate = unitrow["UnitRate"].ToDecimalIfNull(1);
                    // The RateType=1 unit is filled in only when its rate is positive, which
                    // avoids a division by zero. For qty 24 and rate 12, nQty is 2. Otherwise
                    // nUnitID and nQty keep the helper's own values.
                    DataRow nRow = (dtunit.Select("RateType=1")).FirstOrDefault();
                    if (nRow != null)
                    {
                        helper.nUnitRate = nRow["UnitRate"].ToDecimalIfNull(0);
                        if (helper.nUnitRate > 0)
                        {
                            helper.nUnitID = nRow["UnitsId"].ToInt32IfNull(0);
                            helper.nQty = helper.qty / helper.nUnitRate;
                        }
                    }
                    DataRow dr = dt.NewRow();
                    //单据表头信息
                    dr["BillNumberId"] = indexId;
                    dr["PtypeId"] = product.ERPType;//商品ID
                    dr["Qty"] = helper.qty;
                    dr["SalePrice"] = helper.Price;
                    dr["Discount"] = helper.disCount;
                    dr["DiscountPrice"] = helper.disPrice;
                    dr["Jobno"] = "";
                    dr["Total"] = helper.disMoney;
                    // A missing or empty bill date falls back to the current time, and only the
                    // date part is written.
                    dr["MakeDate"] = param.billDate.ToDateTimeIfNullOrEmpty(DateTime.Now).ToString("yyyy-MM-dd");
                    dr["TaxPrice"] = helper.TaxedPrice;
                    dr["TaxTotal"] = helper.TaxedMoney;
                    // The line remark is cut to a length of 255 before it is stored.
                    dr["Comment"] = OrderImportUtil.SubOrderCommentLength(remark, 255);
                    // OrderID, like PriceStyle below, is written only when the target table has
                    // that column, so the method works with either table layout.
                    if (dt.Columns.Contains("OrderID"))
                    {
                        dr["OrderID"] = -1;//订单ID
                    }
                    dr["intIsUnit2"] = helper.baseUnitId;
                    if (product.IsEnableSerial == "1")
                    {
                        // The serial lookup gets 1 for voucher type "6" and 0 otherwise, along
                        // with the line's serial number, the batch entry and the warehouse area.
                        // Its update flag is ORed into productIsUpdate.
                        dr["Serial"] = GetSerial(db, vchType == "6" ? 1 : 0, item.serialNo, gbq, param.raldalinConfigErp.KtypeInfo.StypeID);
                        productIsUpdate = productIsUpdate || gbq.productIsUpdate;
                    }
                    else
                    {
                        dr["Serial"] = "";
                    }
                    //代购订单的批次信息传入订单中
                    dr["GoodsNumber"] = gbq.JobNumber;
                    dr["ProduceDate"] = gbq.OutFactoryDate;
                    dr["ValidDate"] = gbq.UsefulEndDate;
                    dr["GoodsBTypeID"] = "";
                    dr["Tax"] = helper.tax;
                    dr["SaleTotal"] = helper.Money;
                    // Warehouse, area and cargo come from the config chosen for this line.
                    dr["KTypeID"] = param.raldalinConfigErp.KTypeId;//仓库类型
                    dr["STypeID"] = param.raldalinConfigErp.KtypeInfo.StypeID;//仓库区域
                    dr["TaxMoney"] = helper.TaxMoney;
                    dr["NSalePrice"] = helper.NSalePrice;
                    dr["NSaleTotal"] = helper.NSaleTotal;
                    dr["NDiscountPrice"] = helper.NDiscountPrice;
                    dr["NTotal"] = helper.NTotal;
                    dr["NTaxPrice"] = helper.NTaxPrice;
                    dr["NTaxTotal"] = helper.NTaxTotal;
                    dr["NTaxMoney"] = helper.NTaxMoney;
                    dr["CargoId"] = param.raldalinConfigErp.KtypeInfo.CargoId;
                    dr["UnitId"] = helper.baseUnitId;
                    dr["NUnitId"] = helper.nUnitID;
                    dr["NQty"] = helper.nQty;
                    dr["UnitRate"] = helper.nUnitRate;
                    dr["NUnitMsg"] = "";
                    dr["MUnitId"] = helper.MUnitID;
                    dr["MQty"] = helper.MQty;
                    dr["MUnitRate"] = helper.MUnitRate;
                    dr["MUnitMsg"] = "";
                    dr["MSalePrice"] = helper.MPrice;
                    dr["MDiscountPrice"] = helper.MdisPrice;
                    dr["MTaxPrice"] = helper.MTaxedPrice;
                    dr["CurMSalePrice"] = helper.CurMSalePrice;
                    dr["CurMDiscountPrice"] = helper.CurMDiscountPrice;
                    dr["CurMTaxPrice"] = helper.CurMTaxPrice;
                    dr["ItemId"] = 0;
                    dr["IsCombined"] = 0;
                    dr["CompleteQty"] = "0";
                    dr["InvoiceQty"] = "0";
                    dr["InvoiceMoney"] = "0";
                    dr["NInvoiceMoney"] = "0";
                    dr["IsGift"] = isgift;
                    dr["CompleteTotal"] = "0";
                    dr["NCompleteTotal"] = "0";
                    dr["ID"] = 0;
                    // ShowOrder counts across all lines and batches. If line one splits into two
                    // batches it gets 1 and 2, and line two starts at 3.
                    dr["ShowOrder"] = order;
                    order += 1;
                    dr["PriceSource"] = 0;
                    if (dt.Columns.Contains("PriceStyle"))
                    {
                        dr["PriceStyle"] = 0;
                    }
                    dt.Rows.Add(dr);
                    // Totals add up each row's helper quantity and taxed money, so split batches
                    // are counted once each.
                    qtyTotal += helper.qty;
                    moneyTotal += helper.TaxedMoney;
                }
                #endregion
            }
        }

        /// <summary>
        /// 执行新增零售单-扩展
        /// </summary>
        /// <param name="db">参数SQLHelper对象</param>
        /// <param name="param">URL参数</param>
        /// <param name="vchType">单据类型 1313商城订单 ,6代理服务预订单</param>
        /// <param name="indexId">当前单据编号指数</param>
        /// <param name="shopId">当前登录门店</param>
        /// <param name="dt">相应主表结构数据表</param>
        public virtual void AddInsertSaleOrderBill(IDataBase db, int indexId, int shopId, ParamAddCallBack param, string vchType, DataTable dt, out decimal qtyTotal, out decimal moneyTotal, out bool productIsUpdate)
        {
            // Totals, flags and per-line warehouse handling work as in the buy-bill method. Only
            // the batch rule and the column layout differ.
            productIsUpdate = false;
            qtyTotal = 0;
            moneyTotal = 0;
            IProduct iProduct = SyncFactory.GetProduct(shopId.ToString());
            ParamConfig pConfig = new ParamConfig();
            pConfig.shopId = shopId;
            List<ParamCallBackDetail> details = param.detail;
            int order = 1;
            bool isgift = false;
            IxsaVanOrderTaxHelper helper = new IxsaVanOrderTaxHelper { };
            List<GoodsBatchQuery> listGoodsBatchQuery = new List<GoodsBatchQuery>();
            string remark = "";
            // The header warehouse is saved here too, because the loop overwrites the shared ERP
            // config for lines from another storage.
            var headKTypeId = param.raldalinConfigErp.KTypeId;
            var headKtypeInfo = param.raldalinConfigErp.KtypeInfo;
            bool isSetDate = IsSetDate(param.RaldalinConfig.ExtInfo);
            foreach (ParamCallBackDetail item in details)
            {
                RaldalinProductRelations product = iProduct.GetErpProductByEcNo(db, shopId, new List<string> { item.skuNo })?.FirstOrDefault();
                if (product == null)
                {
                    throw new WMSException(-2, "ERP中找不到商品编号:" + item.skuNo);
                }
                // The quoted product id is used to load the unit table that all unit choices for
                // this line rely on.
                DataTable dtunit = iProduct.GetProductUnitByPtypeId(db, "'" + product.ERPType + "'");
                var paramItem = item.Copy<ParamCallBackDetail>();
                var unitrow = GetUnit(product.ERPType, dtunit, new List<ParamCallBackDetail>() { paramItem });
                // 防止详细中存在不同仓库编码的问题
                if (param.storageNo != item.storageNo)
                {
                    pConfig.shopId = shopId;
                    pConfig.storageNo = item.storageNo;
                    pConfig.OwnerName = param.OwnerName;
                    var configERP = GetErpConfig(db,
                                            pConfig,
                                            param.RaldalinConfig); //获取ERP中相关配置信息
                    param.raldalinConfigErp.KTypeId = configERP.KTypeId;//仓库
                    param.raldalinConfigErp.KtypeInfo = configERP.KtypeInfo;
                }
                else
                {
                    param.raldalinConfigErp.KTypeId = headKTypeId;
                    param.raldalinConfigErp.KtypeInfo = headKtypeInfo;
                }
                listGoodsBatchQuery = new List<GoodsBatchQuery>();
                // Unlike the buy-bill method, every batch product fetches its batches from ERP
                // stock, whatever the voucher type. The callback's batch number is never used
                // here.
                if (product.IsJobNumber == 1)
                {
                    var ParaRow = new DataTable
                    {
                        Columns = { "PtypeId", "ktypeid", "cargoid", "etypeid", "btypeid","StypeID", },
                    }.NewRow();
                    ParaRow["PtypeId"] = product.ERPType; //商品ID
                    ParaRow["ktypeid"] = param.raldalinConfigErp.KTypeId;//仓库
                    ParaRow["cargoid"] = param.raldalinConfigErp.KtypeInfo.CargoId; //库位
                    ParaRow["etypeid"] = param.raldalinConfigErp.ETypeId;//员工
                    ParaRow["btypeid"] = param.raldalinConfigErp.BTypeId;//客户
                    ParaRow["StypeID"] = param.raldalinConfigErp.KtypeInfo.StypeID;
                    listGoodsBatchQuery = GetGoodsBatchInfoList(db, shopId, ParaRow, "", vchType.ToInt32IfNull(0), item);//ERP中无订单单号
                }
                else
                {
                    // A product without batches gives one entry with no batch number. Its dates
                    // are filled only when isSetDate is true.
                    listGoodsBatchQuery.Add(new GoodsBatchQuery
                    {
                        JobNumber = "",
                        OutFactoryDate = isSetDate ? item.manufactureDate : "",
                        UsefulEndDate = isSetDate ? item.validityDate : "",
                        ptypeId = product.ERPType,
                        ktypeId = param.raldalinConfigErp.KTypeId,
                        qty = item.qty.ToDecimalIfNull(0),
                    });
                }

                #region 添加明细

                isgift = IWMS.GoodsIsGift(item.goodsStatus);
                foreach (var gbq in listGoodsBatchQuery)
                {
                    remark = item.remark;
                    #region 批次商品要处理数量，这里是重新取库存数量的情况
                    // The line quantity is rewritten to the batch quantity only for voucher type
                    // "6". For example, batches of 7 and 3 on a line of 10 produce rows of 7 and
                    // 3.
                    if (product.IsJobNumber == 1 && "6" == vchType)
                    {
                        if (!gbq.qty.Equals(item.qty.ToDecimalIfNull(0)))
                        {
                            item.qty = gbq.qty.ToString();
                            item.assQty = gbq.qty.ToString();
                            item.assUnit = item.unit;
                            item.unitRate = "1";
                            unitrow = GetUnit(product.ERPType, dtunit, new List<ParamCallBackDetail>() { item });
                        }
                        productIsUpdate = productIsUpdate || gbq.productIsUpdate;
                    }
                    #endregion
                    // Unlike in the buy-bill method, this helper is created without the database
                    // and shop id before setHelper fills it from the line.
                    helper = new IxsaVanOrderTaxHelper();
                    setHelper(item, helper);
                    // As above, First() throws when no default unit exists for the product.
                    helper.baseUnitId = dtunit.Select("IsDefaultUnit=1").First()["UnitsId"].ToString();

                    helper.MUnitID = unitrow["UnitsId"].ToString();
                    helper.MUnitRate = unitrow["UnitRate"].ToDecimalIfNull(1);
                    // The secondary quantity is computed only for a RateType=1 unit with a
                    // positive rate.
                    DataRow nRow = (dtunit.Select("RateType=1")).FirstOrDefault();
                    if (nRow != null)
                    {
                        helper.nUnitRate = nRow["UnitRate"].ToDecimalIfNull(0);
                        if (helper.nUnitRate > 0)
                        {
                            helper.nUnitID = nRow["UnitsId"].ToInt32IfNull(0);
                            helper.nQty = helper.qty / helper.nUnitRate;
                        }
                    }
                    DataRow dr = dt.NewRow();
                    //单据表头信息
                    dr["chvPTypeID"] = product.ERPType;//商品ID
                    dr["numQty"] = helper.qty;
                    dr["numPrice"] = helper.Price;
                    dr["numTotal"] = helper.disMoney;
                    dr["numReachQty"] = "0";
                    // The remark is cut to a length of 255 before it is stored.
                    dr["chvComment"] = OrderImportUtil.SubOrderCommentLength(remark, 255);
                    dr["intisUnitTow"] = "0";
                    dr["numDiscount"] = helper.disCount;
                    dr["numDiscountPrice"] = helper.disPrice;
                    dr["numTaxPrice"] = helper.TaxedPrice;
                    dr["numTaxTotal"] = helper.TaxedMoney;
                    dr["numSaleTotal"] = helper.Money;
                    dr["numTax"] = helper.tax;
                    dr["KTypeID"] = param.raldalinConfigErp.KTypeId;//仓库类型
                    dr["STypeID"] = param.raldalinConfigErp.KtypeInfo.StypeID;//仓库区域
                    // Links to source, request and inquiry bills are written as zero, so each row
                    // stands alone.
                    dr["FromBillNumberID"] = "0";
                    dr["FromBillID"] = "0";
                    dr["requestbillnumberid"] = "0";
                    dr["requestbillid"] = "0";
                    dr["askbillnumberid"] = "0";
                    dr["askbillid"] = "0";
                    dr["TaxMoney"] = helper.TaxMoney;
                    dr["NSalePrice"] = helper.NSalePrice;
                    dr["NSaleTotal"] = helper.NSaleTotal;
                    dr["NDiscountPrice"] = helper.NDiscountPrice;
                    dr["NTotal"] = helper.NTotal;
                    dr["NTaxPrice"] = helper.NTaxPrice;
                    dr["NTaxTotal"] = helper.NTaxTotal;
                    dr["NTaxMoney"] = helper.NTaxMoney;
                    dr["UnitId"] = helper.baseUnitId;
                    dr["NUnitId"] = helper.nUnitID;
                    dr["NQty"] = helper.nQty;
                    dr["UnitRate"] = helper.nUnitRate;
                    dr["NUnitMsg"] = "";
                    dr["MUnitId"] = helper.MUnitID;
                    dr["MQty"] = helper.MQty;
                    dr["MUnitRate"] = helper.MUnitRate;
                    dr["MUnitMsg"] = "";
                    dr["MSalePrice"] = helper.MPrice;
                    dr["MDiscountPrice"] = helper.MdisPrice;
                    dr["MTaxPrice"] = helper.MTaxedPrice;
                    dr["CurMSalePrice"] = helper.CurMSalePrice;
                    dr["CurMDiscountPrice"] = helper.CurMDiscountPrice;
                    dr["CurMTaxPrice"] = helper.CurMTaxPrice;
                    dr["ItemId"] = "0";
                    dr["IsCombined"] = "0";
                    dr["CargoId"] = param.raldalinConfigErp.KtypeInfo.CargoId;
                    // Batch number and dates come from the batch entry, whether it was fetched
                    // from stock or built for a product without batches.
                    dr["GoodsNumber"] = gbq.JobNumber;
                    dr["ProduceDate"] = gbq.OutFactoryDate;
                    dr["ValidDate"] = gbq.UsefulEndDate;
                    dr["GoodsOrder"] = "-1";
                    dr["isrequest"] = "0";
                    dr["oldcurmtaxprice"] = "0";
                    dr["oldqty"] = "0";
                    dr["entrycode"] = "";
                    dr["IsGift"] = isgift;
                    dr["YapiID"] = "";
                    dr["PriceSource"] = "";
                    // OrderId is written without checking that the column exists, so the
                    // sale-order table must have it.
                    dr["OrderId"] = -1;
                    dr["Id"] = "0";
                    dr["PromoType"] = "0";
                    // Display order runs on across all lines and batch splits of the bill.
                    dr["ShowOrder"] = order;
                    order += 1;
                    dr["SaleOrderReachQty"] = "0";
                    dr["SaleOrderId"] = "0";
                    dr["PTCombinOrderBillDetailID"] = "0";

                    dt.Rows.Add(dr);
                    // Each row adds its quantity and taxed money to the totals returned to the
                    // caller.
                    qtyTotal += helper.qty;
                    moneyTotal += helper.TaxedMoney;
                }
                #endregion
            }
        }
    }
}
