/*
 * Builds the detail rows of ERP sale-out and sale-return bills from a callback's detail lines,
 * appending one DataRow per batch to the caller's DataTable and summing quantity and taxed money
 * into out parameters. Each detail is resolved to an ERP product and its unit list. Its warehouse
 * is switched by writing into the shared param.raldalinConfigErp. Its batches are either looked up
 * from stock or built from the detail itself. Prices, taxes and unit conversions come from a fresh
 * IxsaVanOrderTaxHelper that setHelper fills for each row. Returns that already carry an ERP bill
 * number go to UpdateSaleBackBillDetail instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V992;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure.DataBase;
using System.Data.SqlTypes;
using System.Collections.Concurrent;
using RALDALIN.SDK.BelvaLix;
using RALDALIN.Client.Business.Sync.ERP.Interface;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V993
{
    public partial class WMS : V992.WMS
    {
        #region 添加销售出库单

        /// <summary>
        /// 添加销售出库单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="param"></param>
        /// <param name="dt"></param>
        /// <param name="qtyTotal"></param>
        /// <param name="moneyTotal"></param>
        public virtual void AddInsertSaleBill(IDataBase db, int indexId, int shopId, ParamAddCallBack param, string vchType, DataTable dt, out decimal qtyTotal, out decimal moneyTotal, out bool productIsUpdate)
        {
            // The outputs start empty, so an empty detail list adds no rows and returns zero
            // totals and false.
            productIsUpdate = false;
            qtyTotal = 0;
            moneyTotal = 0;
            // The product service is obtained per shop, keyed by the shop id as a string.
            var productA8 = SyncFactory.GetProduct(shopId.ToString());
            // One ParamConfig is reused for every warehouse lookup in the loop; only storageNo
            // differs between details.
            ParamConfig paramConfigNew = new ParamConfig();
            paramConfigNew.shopId = shopId;
            var detailList = param.detail;
            var showOrder = 1;//默认显示序号为1
            IxsaVanOrderTaxHelper helper = null;
            // The header warehouse and its info are saved before the loop. A detail on the
            // header's storage can then restore them after an earlier detail switched the shared
            // config to another warehouse.
            var headKTypeId = param.raldalinConfigErp.KTypeId;
            var headKtypeInfo = param.raldalinConfigErp.KtypeInfo;
            var goodsIsGift = false;//是否赠品
            List<GoodsBatchQuery> goodsBatchInfoList = new List<GoodsBatchQuery>();
            string detailComment = "";
            // isSetDate decides whether a non-batch detail keeps its manufacture and validity
            // dates or gets empty strings.
            var isSetDate = IsSetDate(param.RaldalinConfig.ExtInfo);//获取是否添加保质期和生产日期
            foreach (var detail in detailList)
            {
                // Each detail is looked up on its own by sku number; the null-conditional also
                // covers a null result list.
                var productNew = productA8.GetErpProductByEcNo(db, shopId, new List<string>() { detail.skuNo })?.FirstOrDefault();
                if (productNew == null)
                {
                    // Error code -2 stops the whole bill. Rows already added to dt for earlier
                    // details stay in dt.
                    throw new WMSException(-2, "ERP中找不到商品编号:" + detail.skuNo);
                }
                var productUnitList = productA8.GetProductUnitByPtypeId(db, "'" + productNew.ERPType + "'");
                // GetUnit receives a copy here, not the detail. The detail itself is only passed
                // to GetUnit later, after a batch quantity has been written into it.
                ParamCallBackDetail detailTemp = detail.Copy<ParamCallBackDetail>();

                var a8ProductUnit = GetUnit(productNew.ERPType, productUnitList, new List<ParamCallBackDetail> { detailTemp });
                //临时多仓库代码-开始
                if (param.storageNo != detail.storageNo)
                {
                    // A detail whose storage differs from the header's gets the ERP config of its
                    // own storage. Only KTypeId and KtypeInfo are copied into the shared config.
                    paramConfigNew.shopId = shopId;
                    paramConfigNew.storageNo = detail.storageNo;
                    paramConfigNew.OwnerName = param.OwnerName;
                    RaldalinConfigErp erpConfigNew = GetErpConfig(db, paramConfigNew, param.RaldalinConfig);
                    // These writes go into param, so the caller sees the warehouse of the last
                    // processed detail after the method returns.
                    param.raldalinConfigErp.KTypeId = erpConfigNew.KTypeId;
                    param.raldalinConfigErp.KtypeInfo = erpConfigNew.KtypeInfo;
                }
                else
                {
                    // Resets to the header warehouse, in case a previous detail switched it.
                    param.raldalinConfigErp.KTypeId = headKTypeId;
                    param.raldalinConfigErp.KtypeInfo = headKtypeInfo;
                }
                //临时多仓库代码-结束

                //商品唯一编码有效时创建序列号
                goodsBatchInfoList = new List<GoodsBatchQuery>();

                // IsJobNumber 1 marks a batch-managed product. Its batches come from
                // GetGoodsBatchInfoList, which may return several entries, each with its own
                // quantity.
                if (productNew.IsJobNumber == 1)
                {
                    // A one-row table carries the product, warehouse, cargo, handler, unit and
                    // position ids into the batch lookup as untyped columns.
                    var dtGoodsInfo = new DataTable();
                    dtGoodsInfo.Columns.Add("PtypeId");
                    dtGoodsInfo.Columns.Add("ktypeid");
                    dtGoodsInfo.Columns.Add("cargoid");
                    dtGoodsInfo.Columns.Add("etypeid");
                    dtGoodsInfo.Columns.Add("btypeid");
                    dtGoodsInfo.Columns.Add("StypeID");
                    var dr = dtGoodsInfo.NewRow();
                    dr["PtypeId"] = productNew.ERPType;
                    dr["ktypeid"] = param.raldalinConfigErp.KTypeId;
                    dr["cargoid"] = param.raldalinConfigErp.KtypeInfo.CargoId;
                    dr["etypeid"] = param.raldalinConfigErp.ETypeId;
                    dr["btypeid"] = param.raldalinConfigErp.BTypeId;
                    dr["StypeID"] = param.raldalinConfigErp.KtypeInfo.StypeID;
                    // The warehouse, cargo, handler and unit ids in dr come from
                    // param.raldalinConfigErp. The multi-warehouse switch above must run first, or
                    // the batches come from the previous warehouse.
                    goodsBatchInfoList = GetGoodsBatchInfoList(db, shopId, dr, "", vchType.ToInt32IfNull(0), detail);
                }
                else
                {
                    // A non-batch product gets a single pseudo-batch with an empty batch number
                    // and the full detail quantity, so it yields exactly one row.
                    goodsBatchInfoList.Add(new GoodsBatchQuery
                    {
                        JobNumber = "",
                        OutFactoryDate = isSetDate == true ? detail.manufactureDate : "",
                        UsefulEndDate = isSetDate == true ? detail.validityDate : "",
                        ptypeId = productNew.ERPType,
                        ktypeId = param.raldalinConfigErp.KTypeId,
                        qty = detail.qty.ToDecimalIfNull(0)
                    });
                }
                // One bill row is written for each batch of the detail.
                foreach (var goodsBatchInfo in goodsBatchInfoList)
                {
                    detailComment = detail.remark;
                    if (productNew.IsJobNumber == 1)
                    {
                        // If a batch covers only part of the detail, the detail itself is
                        // rewritten. For example, detail qty 10 split into batches of 6 and 4
                        // becomes 6 for the first row. The second batch is then compared with 6,
                        // and the detail is rewritten to 4.
                        if (!goodsBatchInfo.qty.Equals(detail.qty.ToDecimalIfNull(0)))
                        {
                            detail.qty = goodsBatchInfo.qty.ToString();
                            detail.assQty = goodsBatchInfo.qty.ToString();
                            detail.assUnit = detail.unit;
                            // The auxiliary quantity and unit are set equal to the main ones with
                            // rate 1, so the batch quantity is not scaled again. The unit is then
                            // recomputed from the rewritten detail.
                            detail.unitRate = "1";
                            a8ProductUnit = GetUnit(productNew.ERPType, productUnitList, new List<ParamCallBackDetail> { detail });
                        }
                        // The flag accumulates over all batches and details; once true, it stays
                        // true.
                        productIsUpdate = (productIsUpdate || goodsBatchInfo.productIsUpdate) ? true : false;
                    }
                    //判断是否有赠品
                    //添加订单详细数据
                    DataRow newRow = dt.NewRow();
                    // Every row is tied to the bill header through indexId.
                    newRow["BillNumberId"] = indexId;
                    newRow["PtypeId"] = productNew.ERPType;//商品内码
                    //判断商品条码是否是赠品并赋值
                    goodsIsGift = GoodsIsGift(detail.goodsStatus);
                    #region 单据转换信息计算

                    // A new helper per row means no quantity, price or unit value carries over
                    // from the previous row.
                    helper = new IxsaVanOrderTaxHelper(db, shopId);

                    // setHelper must run before the unit block below, because nQty is derived from
                    // helper.qty.
                    setHelper(detail, helper);

                    // First() throws if the product's unit list has no row with IsDefaultUnit=1.
                    helper.baseUnitId = productUnitList.Select("IsDefaultUnit=1").First()["UnitsId"].ToString();
                    helper.MUnitID = a8ProductUnit["UnitsId"].ToString();
                    // A missing packaging rate falls back to 1.
                    helper.MUnitRate = a8ProductUnit["UnitRate"].ToDecimalIfNull(1);

                    //辅计量单位，卖家在ERP中设置的参数单位，默认为系统单位
                    DataRow a8NProductUnit = productUnitList.Select("RateType=1").FirstOrDefault();
                    //如果辅单位不等于空
                    if (a8NProductUnit != null)
                    {
                        // The auxiliary quantity is only set when the rate is positive. For
                        // example, qty 24 with rate 12 gives nQty 2. A zero or missing rate leaves
                        // nQty and nUnitID as the helper holds them, which avoids a division by
                        // zero.
                        helper.nUnitRate = a8NProductUnit["UnitRate"].ToDecimalIfNull(0);
                        if (helper.nUnitRate > 0)
                        {
                            helper.nQty = helper.qty / helper.nUnitRate;
                            helper.nUnitID = a8NProductUnit["UnitsId"].ToInt32IfNull(0);
                        }
                    }
                    #endregion
                    newRow["Qty"] = helper.qty;//数量
                    newRow["SalePrice"] = helper.Price;//销货单价
                    newRow["Discount"] = helper.disCount;//折扣率
                    newRow["DiscountPrice"] = helper.disPrice;//折扣单价
                    newRow["Jobnumber"] = "";//商品批号
                    newRow["SaleTotal"] = helper.Money;//含税总价
                    newRow["Total"] = helper.disMoney;// 折扣金额
                    newRow["Tax"] = helper.tax;//税率
                    newRow["TaxMoney"] = helper.TaxMoney;//税额
                    newRow["TaxPrice"] = helper.TaxedPrice;//无税单价=TaxedUnitPrice/(1+Tax/100)
                    newRow["TaxTotal"] = helper.TaxedMoney;//无税金额=TaxedTotal/(1+Tax/100)
                    // The detail remark is cut to at most 255 characters by SubOrderCommentLength.
                    newRow["Comment"] = OrderImportUtil.SubOrderCommentLength(detailComment, 255);//备注
                    newRow["OrderID"] = -1;//WEB销售订单ID
                    newRow["intisUnitTow"] = "0";//是否启用双计量单位
                    //商品是否启用序列号
                    if (productNew.IsEnableSerial == "1")
                    {
                        //如果没有传序列号则自动生成
                        newRow["Serial"] = GetSerial(db, 1, detail.serialNo, goodsBatchInfo, param.raldalinConfigErp.KtypeInfo.StypeID);
                        // For serial-tracked products, the serial lookup can also set the batch's
                        // update flag, which is OR-ed into the output.
                        productIsUpdate = productIsUpdate || goodsBatchInfo.productIsUpdate;
                    }
                    else
                    {
                        newRow["Serial"] = "";//序列号 
                    }
                    // Batch number and dates come from the batch entry. They are empty for
                    // non-batch goods unless isSetDate kept the dates.
                    newRow["GoodsNumber"] = goodsBatchInfo.JobNumber;//批次
                    newRow["ProduceDate"] = goodsBatchInfo.OutFactoryDate;//生产日期
                    newRow["ValidDate"] = goodsBatchInfo.UsefulEndDate;//有效期
                    newRow["GoodsBTypeID"] = "";//来往单位
                    newRow["GoodsCostPrice"] = "0";//批次成本价
                    newRow["HandZeroCost"] = "0";//是否零成本

                    // Warehouse and position are whatever the multi-warehouse step set for this
                    // detail.
                    newRow["KTypeID"] = param.raldalinConfigErp.KTypeId;//仓库ID

                    newRow["STypeID"] = param.raldalinConfigErp.KtypeInfo.StypeID;//仓位
                    #region 单据转换信息
                    newRow["NSalePrice"] = helper.NSalePrice;//辅计量销货单价
                    newRow["NSaleTotal"] = helper.NSaleTotal;//辅计量含税总价
                    newRow["NDiscountPrice"] = helper.NDiscountPrice;//辅计量折扣单价
                    newRow["NTotal"] = helper.NTotal;//辅计量折扣金额
                    newRow["NTaxPrice"] = helper.NTaxPrice;//辅计量无税单价=TaxedUnitPrice/(1+Tax/100)
                    newRow["NTaxTotal"] = helper.NTaxTotal;//辅计量无税金额=TaxedTotal/(1+Tax/100)
                    newRow["NTaxMoney"] = helper.NTaxMoney;//辅计量税额
                    newRow["CargoId"] = param.raldalinConfigErp.KtypeInfo.CargoId;//仓位货位
                    newRow["UnitId"] = helper.baseUnitId;//计量单位
                    newRow["NUnitId"] = helper.nUnitID;//辅计量单位
                    newRow["NQty"] = helper.nQty;//辅计量数量=Qty/UnitPerExchange
                    newRow["UnitRate"] = helper.nUnitRate;//单位换算率
                    newRow["NUnitMsg"] = "";//换算单位信息
                    newRow["MUnitId"] = helper.MUnitID;//包装单位id
                    newRow["MQty"] = helper.MQty;//包装数量
                    newRow["MUnitRate"] = helper.MUnitRate;//包装单位换算率
                    newRow["MUnitMsg"] = "";//包装换算单位信息
                    newRow["MSalePrice"] = helper.MPrice;//包装单位销售单价
                    newRow["MDiscountPrice"] = helper.MdisPrice;//包装单位折后单价
                    newRow["MTaxPrice"] = helper.MTaxedPrice;//包装单位含税单价
                    newRow["CurMSalePrice"] = helper.CurMSalePrice;//包销售单价
                    newRow["CurMDiscountPrice"] = helper.CurMDiscountPrice;//包折后单价
                    newRow["CurMTaxPrice"] = helper.CurMTaxPrice;//包折后含税单价
                    #endregion
                    newRow["ItemId"] = 0;//计费项目
                    newRow["IsCombined"] = 0;//是否组合商品
                    newRow["entryCode"] = "";//分录码
                    newRow["PriceSource"] = "";//价格来源
                    newRow["IsGift"] = goodsIsGift;//是否赠品
                    newRow["BeforePromoID"] = "0";//活动来源ID
                    newRow["ReferPrice"] = "0";//进出货参考价
                    newRow["PriceStyle"] = "0";//价格类型
                    newRow["PromoType"] = 0;//促销类型
                    newRow["OMBillID"] = "0";//来源票据数据ID
                    newRow["LendBillID"] = "0";//借货委托单ID
                    newRow["LendBillNumberID"] = "0";//借货委托单表头ID
                    newRow["ID"] = "0";
                    // showOrder counts rows across the whole bill, starting at 1. Batches of one
                    // detail therefore get consecutive numbers, and the next detail continues
                    // after them.
                    newRow["ShowOrder"] = showOrder;//序号（行号）
                    showOrder++;
                    newRow["DiyID"] = "0";//DIY单ID
                    newRow["combinationptypeid"] = "0";//组合装父商品内码
                    newRow["pindexid"] = "0";//FpindexId
                    newRow["ETypeID"] = param.raldalinConfigErp.ETypeId;//经手人ID
                    // dt must already define every column named above; assigning to an unknown
                    // column throws.
                    dt.Rows.Add(newRow);
                    // The totals add helper.qty and helper.TaxedMoney, the same value written to
                    // TaxTotal. For example, two rows of qty 6 and 4 give qtyTotal 10.
                    qtyTotal = qtyTotal + helper.qty;
                    moneyTotal = moneyTotal + helper.TaxedMoney;
                }
            }
        }
        #endregion

        #region 新增销售退货单
        /// <summary>
        /// 添加退货单
        /// </summary>
        /// <param name="param"></param>
        public virtual void AddInsertSaleReturnBill(IDataBase db, int indexId, int shopId, ParamAddCallBack param, string vchType, DataTable dt, out decimal qtyTotal, out decimal moneyTotal, out bool productIsUpdate)
        {
            // Same defaults as the sale path: zero totals and false when no rows are built.
            productIsUpdate = false;
            qtyTotal = 0;
            moneyTotal = 0;
            // A return that already names an ERP bill is handled entirely by
            // UpdateSaleBackBillDetail. No rows are built here for it.
            if (!param.ERPBillNo.IsNullOrEmpty())
            {
                UpdateSaleBackBillDetail(db, shopId, param, vchType, dt, out qtyTotal, out moneyTotal, out productIsUpdate, indexId);
                // The flag returned by UpdateSaleBackBillDetail is negated before this method
                // returns: false becomes true and true becomes false.
                productIsUpdate = !productIsUpdate ? true : false;
                return;
            }
            // From here on, the steps match AddInsertSaleBill up to the batch step.
            var productA8 = SyncFactory.GetProduct(shopId.ToString());
            ParamConfig paramConfigNew = new ParamConfig();
            paramConfigNew.shopId = shopId;
            var detailList = param.detail;
            var showOrder = 1;//默认显示序号为1
            // The header warehouse is saved so details on the header storage can restore it after
            // a switch.
            var headKTypeId = param.raldalinConfigErp.KTypeId;
            var headKtypeInfo = param.raldalinConfigErp.KtypeInfo;
            var goodsIsGift = false;//是否赠品
            string detailComment = "";
            var isSetDate = IsSetDate(param.RaldalinConfig.ExtInfo);//获取是否添加保质期和生产日期
            List<GoodsBatchQuery> goodsBatchInfoList = new List<GoodsBatchQuery>();
            foreach (var detail in detailList)
            {
                // An unknown sku stops the whole return with code -2; earlier rows stay in dt.
                var productNew = productA8.GetErpProductByEcNo(db, shopId, new List<string>() { detail.skuNo })?.FirstOrDefault();
                if (productNew == null)
                {
                    throw new WMSException(-2, "ERP中找不到商品编号:" + detail.skuNo);
                }
                var productUnitList = productA8.GetProductUnitByPtypeId(db, "'" + productNew.ERPType + "'");
                ParamCallBackDetail detailTemp = detail.Copy<ParamCallBackDetail>();
                // GetUnit works on a copy of the detail, as in the sale path.
                var a8ProductUnit = GetUnit(productNew.ERPType, productUnitList, new List<ParamCallBackDetail> { detailTemp });
                //临时多仓库代码-开始
                if (param.storageNo != detail.storageNo)
                {
                    // A detail on another storage gets that storage's ERP config. The change is
                    // written into param and remains there after return.
                    paramConfigNew.shopId = shopId;
                    paramConfigNew.storageNo = detail.storageNo;
                    paramConfigNew.OwnerName = param.OwnerName;
                    RaldalinConfigErp erpConfigNew = GetErpConfig(db, paramConfigNew, param.RaldalinConfig);
                    param.raldalinConfigErp.KTypeId = erpConfigNew.KTypeId;
                    param.raldalinConfigErp.KtypeInfo = erpConfigNew.KtypeInfo;
                }
                else
                {
                    // Restores the header warehouse for details on the header storage.
                    param.raldalinConfigErp.KTypeId = headKTypeId;
                    param.raldalinConfigErp.KtypeInfo = headKtypeInfo;
                }
                //临时多仓库代码-结束

                //商品唯一编码有效时创建序列号
                goodsBatchInfoList = new List<GoodsBatchQuery>();
                //判断是否传进销商编码
                if (productNew.IsJobNumber != 1)
                {
                    // For non-batch products, the detail itself is changed. Its batch number is
                    // cleared, and its dates are cleared unless isSetDate is true.
                    detail.batchNumber = "";
                    detail.manufactureDate = isSetDate == true ? detail.manufactureDate : "";
                    detail.validityDate = isSetDate == true ? detail.validityDate : "";
                }
                // Returns never look up stock batches. Each detail becomes exactly one batch entry
                // carrying the detail's own batch number, dates and quantity, so batch products
                // keep the batch number sent by the caller.
                goodsBatchInfoList.Add(new GoodsBatchQuery
                {
                    JobNumber = detail.batchNumber,
                    OutFactoryDate = detail.manufactureDate,
                    UsefulEndDate = detail.validityDate,
                    ptypeId = productNew.ERPType,
                    ktypeId = param.raldalinConfigErp.KTypeId,
                    qty = detail.qty.ToDecimalIfNull(0)
                });
                // The list always holds one entry here, so each detail yields one row.
                foreach (var goodsBatchInfo in goodsBatchInfoList)
                {
                    detailComment = detail.remark;
                    if (productNew.IsJobNumber == 1)
                    {
                        if (!goodsBatchInfo.qty.Equals(detail.qty.ToDecimalIfNull(0)))
                        {
                            detail.qty = goodsBatchInfo.qty.ToString();
                            detail.assQty = goodsBatchInfo.qty.ToString();
                            detail.assUnit = detail.unit;
                            detail.unitRate = "1";
                            a8ProductUnit = GetUnit(productNew.ERPType, productUnitList, new List<ParamCallBackDetail> { detail });
                        }
                        // The flag comes from the batch entry built above and accumulates across
                        // details.
                        productIsUpdate = (productIsUpdate || goodsBatchInfo.productIsUpdate) ? true : false;
                    }
                    //判断是否有赠品
                    //添加订单详细数据
                    DataRow newRow = dt.NewRow();
                    // Every row is tied to the return header through indexId.
                    newRow["BillNumberId"] = indexId;
                    newRow["PtypeId"] = productNew.ERPType;//商品内码
                    //判断商品条码是否是赠品并赋值
                    goodsIsGift = GoodsIsGift(detail.goodsStatus);
                    #region 单据转换信息计算

                    // A fresh helper per row, filled from the detail by setHelper before the unit
                    // fields are set.
                    var helper = new IxsaVanOrderTaxHelper(db, shopId);

                    setHelper(detail, helper);

                    // First() throws if no unit row has IsDefaultUnit=1.
                    helper.baseUnitId = productUnitList.Select("IsDefaultUnit=1").First()["UnitsId"].ToString();
                    helper.MUnitID = a8ProductUnit["UnitsId"].ToString();
                    helper.MUnitRate = a8ProductUnit["UnitRate"].ToDecimalIfNull(1);

                    //辅计量单位，卖家在ERP中设置的参数单位，默认为系统单位
                    DataRow a8NProductUnit = productUnitList.Select("RateType=1").FirstOrDefault();
                    //如果辅单位不等于空
                    if (a8NProductUnit != null)
                    {
                        // The auxiliary quantity is set only for a positive rate. For example, qty
                        // 24 with rate 12 gives nQty 2; otherwise the helper's values stay.
                        helper.nUnitRate = a8NProductUnit["UnitRate"].ToDecimalIfNull(0);
                        if (helper.nUnitRate > 0)
                        {
                            helper.nQty = helper.qty / helper.nUnitRate;
                            helper.nUnitID = a8NProductUnit["UnitsId"].ToInt32IfNull(0);
                        }


                    }
                    #endregion
                    newRow["SalePrice"] = helper.Price;//销货单价
                    newRow["Discount"] = helper.disCount;//折扣率
                    newRow["DiscountPrice"] = helper.disPrice;//折扣单价
                    newRow["SaleTotal"] = helper.Money;//含税总价
                    newRow["Total"] = helper.disMoney;// 折扣金额
                    newRow["TaxPrice"] = helper.TaxedPrice;//无税单价=TaxedUnitPrice/(1+Tax/100)
                    newRow["TaxTotal"] = helper.TaxedMoney;//无税金额=TaxedTotal/(1+Tax/100)
                    // The remark is cut to at most 255 characters.
                    newRow["Comment"] = OrderImportUtil.SubOrderCommentLength(detailComment, 255);//备注
                    //商品是否启用序列号
                    if (productNew.IsEnableSerial == "1")
                    {
                        //如果没有传序列号则自动生成
                        newRow["Serial"] = GetSerial(db, 1, detail.serialNo, goodsBatchInfo, param.raldalinConfigErp.KtypeInfo.StypeID);
                        // Serial-tracked products may set the update flag through their batch
                        // entry.
                        productIsUpdate = productIsUpdate || goodsBatchInfo.productIsUpdate;
                    }
                    else
                    {
                        newRow["Serial"] = "";//序列号
                    }
                    // Batch number and dates are the values placed into the single batch entry
                    // above.
                    newRow["GoodsNumber"] = goodsBatchInfo.JobNumber;//批次
                    newRow["ProduceDate"] = goodsBatchInfo.OutFactoryDate;//生产日期
                    newRow["ValidDate"] = goodsBatchInfo.UsefulEndDate;//有效期
                    newRow["GoodsBTypeID"] = "";//来往单位
                    newRow["GoodsCostPrice"] = "0";//批次成本价
                    newRow["HandZeroCost"] = "0";//是否零成本
                    newRow["Tax"] = helper.tax;//税率
                    newRow["Qty"] = helper.qty;//数量
                    // Warehouse and position follow the storage switch for this detail.
                    newRow["KTypeID"] = param.raldalinConfigErp.KTypeId;//仓库ID
                    newRow["STypeID"] = param.raldalinConfigErp.KtypeInfo.StypeID;//仓位
                    newRow["TaxMoney"] = helper.TaxMoney;//税额
                    #region 单据转换信息
                    newRow["NSalePrice"] = helper.NSalePrice;//辅计量销货单价
                    newRow["NSaleTotal"] = helper.NSaleTotal;//辅计量含税总价
                    newRow["NDiscountPrice"] = helper.NDiscountPrice;//辅计量折扣单价
                    newRow["NTotal"] = helper.NTotal;//辅计量折扣金额
                    newRow["NTaxPrice"] = helper.NTaxPrice;//辅计量无税单价=TaxedUnitPrice/(1+Tax/100)
                    newRow["NTaxTotal"] = helper.NTaxTotal;//辅计量无税金额=TaxedTotal/(1+Tax/100)
                    newRow["NTaxMoney"] = helper.NTaxMoney;//辅计量税额
                    newRow["CargoId"] = param.raldalinConfigErp.KtypeInfo.CargoId;//仓位货位
                    newRow["UnitId"] = helper.baseUnitId;//计量单位
                    newRow["NUnitId"] = helper.nUnitID;//辅计量单位
                    newRow["NQty"] = helper.nQty;//辅计量数量=Qty/UnitPerExchange
                    newRow["UnitRate"] = helper.nUnitRate;//单位换算率
                    newRow["NUnitMsg"] = "";//换算单位信息
                    newRow["MUnitId"] = helper.MUnitID;//包装单位id
                    newRow["MQty"] = helper.MQty;//包装数量
                    newRow["MUnitRate"] = helper.MUnitRate;//包装单位换算率
                    newRow["MUnitMsg"] = "";//包装换算单位信息
                    newRow["MSalePrice"] = helper.MPrice;//包装单位销售单价
                    newRow["MDiscountPrice"] = helper.MdisPrice;//包装单位折后单价
                    newRow["MTaxPrice"] = helper.MTaxedPrice;//包装单位含税单价
                    newRow["CurMSalePrice"] = helper.CurMSalePrice;//包销售单价
                    newRow["CurMDiscountPrice"] = helper.CurMDiscountPrice;//包折后单价
                    newRow["CurMTaxPrice"] = helper.CurMTaxPrice;//包折后含税单价

                    #endregion
                    newRow["ItemId"] = 0;//计费项目
                    newRow["IsCombined"] = 0;//是否组合商品
                    // The return row writes a different column set from the sale row. It uses
                    // intisUnit2 instead of intisUnitTow and omits Jobnumber, OrderID, entryCode
                    // and the lend, DIY and combination columns, so dt must use the return bill's
                    // schema.
                    newRow["intisUnit2"] = 0;//是否启用辅计量单位
                    newRow["PriceSource"] = "";//价格来源
                    newRow["IsGift"] = goodsIsGift;//是否赠品
                    newRow["ReferPrice"] = "0";//进出货参考价
                    newRow["PriceStyle"] = "0";//价格类型
                    newRow["PromoType"] = 0;//促销类型
                    newRow["OMBillID"] = "0";//来源票据数据ID
                    newRow["ID"] = "0";
                    // Row numbers run from 1 across all details of the return.
                    newRow["ShowOrder"] = showOrder;//序号（行号）
                    showOrder++;
                    newRow["ETypeID"] = param.raldalinConfigErp.ETypeId;//经手人ID
                    // Every column named above must exist in dt, or the assignment throws before
                    // the row is added.
                    dt.Rows.Add(newRow);
                    // The totals sum each row's quantity and TaxedMoney, the value also written to
                    // TaxTotal.
                    qtyTotal = qtyTotal + helper.qty;
                    moneyTotal = moneyTotal + helper.TaxedMoney;
                }
            }
        }
        #endregion
    }
}
