using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V992;
using RALDALIN.Client.Business.Sync.CustomEx;
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using System.Data;
using RALDALIN.Client.Model.APIParam;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.Extension;
using System.Linq;
using RALDALIN.Client.Model.QueryResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V993
{
    /// <summary>
    /// 
    /// </summary>
    public partial class WMS : global::RALDALIN.Client.Business.Sync.ERP.Version.A8.V992.WMS
    {
        #region 采购换货单回写

        /// <summary>
        /// 采购换货单回写
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="raldalinUpOrder"></param>
        /// <param name="param"></param>
        /// <param name="orderType"></param>
        /// <returns></returns>
        public override string BuyGoodsExchangeCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param, int orderType)
        {
            //单据状态校验(已过账单据不进行回写)
            //是否存在ErpBillNo的单据
            var billIndex = ExistsBill(db, param.ERPBillNo, BuyGoodsExchangeType);
            // A bill number that matches no bill of this type fails before anything is read or
            // written.
            if (billIndex == null || billIndex.Rows.Count == 0)
            {
                throw new WMSException(WMSExceptionCode.CALLBACKFAILED, "WMS单号：" + param.WMSBillNo + ",未找到对应的采购换货单：" + param.ERPBillNo);
            }
            // Only draft bills are rewritten; a posted bill stops the callback with the
            // StopCallBack code instead of a plain failure.
            if (!billIndex.Rows[0]["draft"].ToBoolean())
            {
                throw new WMSException(StopCallBack, "ERP单据已过账!");
            }

            bool IsRetained = true;
            var backBillNumberId = billIndex.Rows[0]["BillNumberId"].ToInt32IfNull(0);

            // 单据回写
            // 取得明细信息
            var orderInOutFlag = orderType == 2 ? "O" : "I";
            // Single quotes are doubled because the bill number is concatenated into SQL string
            // literals. A null bill number becomes an empty literal.
            var erpBillNoSql = (param.ERPBillNo ?? "").Replace("'", "''");
            var dtMaster = db.GetDataTable("select a.*,p.UserCode as PUserCode,p.IfUseGoodsNum,p.IfSerial,b.etypeid,b.btypeid,b.Stypeid,b.BillDate,pu.FullName as SaleUnitName" +
                " from BuyGoodsExchangeBill a inner join BillIndex b on a.BillNumberId = b.BillNumberId " +
                " inner join ptype p on a.PtypeId = p.typeId " +
                " left join PType_Units pu ON a.MUnitID = pu.UnitsId" +
                " where b.BillType = " + BuyGoodsExchangeType + @" and b.BillCode = '" + erpBillNoSql + "' and a.inorout='" + orderInOutFlag + "' ");
            dtMaster.TableName = "BuyGoodsExchangeBill";

            List<string> aryPtypeId = new List<string>();
            foreach (DataRow drDetails in dtMaster.Rows)
            {
                if (!aryPtypeId.Contains<object>(drDetails["ptypeid"]))
                {
                    aryPtypeId.Add(drDetails["ptypeid"].ToString());
                }
            }
            DataTable dtUnit = SyncFactory.GetProduct(shopID.ToString()).GetProductUnitByPtypeId(db, aryPtypeId.ToJoinSqlString());
            if (dtUnit == null || dtUnit.Rows.Count == 0)
            {
                throw new WMSException(WMSExceptionCode.CALLBACKFAILED, "未找到商品的单位信息");
            }

            try
            {
                var dtMulAccount = GetMulAccount(db, param.ERPBillNo, BuyGoodsExchangeType);

                // Declares an empty table-valued variable only to get the column schema of
                // TbType_BuyGoodsExchange. Rows are added to it later and passed to the bulk
                // insert.
                var dtTbBuyGoodsExchangeBill = "declare @p1 dbo.TbType_BuyGoodsExchange; select * from @p1";
                var bilPType = db.GetDataTable(dtTbBuyGoodsExchangeBill);

                // The new detail rows are built before the transaction opens, so a failure here
                // leaves the bill untouched. The out flag turns false when a batch or serial
                // lookup reports a changed product, and that later blocks auto-posting.
                UpdateBuyGoodsExchangeDetail(db, shopID, param, orderInOutFlag, dtMaster, dtUnit, bilPType, out IsRetained);
                db.BeginTransaction();

                //删除单据暂存表的数量
                DelDraftQTY(db, dtMaster.Rows[0]["BillNumberId"].ToInt32IfNull(0), BuyGoodsExchangeType.ToInt32IfNull(0));
                //删除单据明细
                db.ExecSQL(string.Format("delete BuyGoodsExchangeBill where BillNumberID = {0} and inorout='{1}';",
                        dtMaster.Rows[0]["BillNumberId"], orderInOutFlag));

                //批量化暂存
                db.AddInParam("tb", System.Data.SqlDbType.Structured, "TBType_BuyGoodsExchange", bilPType);
                db.ExecProc("Gp_InsertBuyGoodsExchangeBillDT");

                // 更新单据索引信息
                // 重新获取单据明细
                DataTable dtDetailRow = db.GetDataTable("select a.* from BuyGoodsExchangeBill a inner join BillIndex b on a.BillNumberId = b.BillNumberId " +
                  " inner join ptype p on a.PtypeId = p.typeId " +
                  " where b.BillType = " + BuyGoodsExchangeType + @" and b.BillCode = '" + erpBillNoSql + "'");
                if (dtDetailRow == null || dtDetailRow.Rows.Count == 0)
                {
                    throw new WMSException(WMSExceptionCode.CALLBACKFAILED, "单据回调失败。获取明细信息失败");
                }
                //获取资金已经商品总金额
                var Money = dtDetailRow.Select("InOrOut='O'").Sum(row => row.Field<decimal>("Qty"));
                var TotalMon = dtDetailRow.Select("InOrOut='O'").Sum(row => row.Field<decimal>("TaxTotal"));
                //入库
                var InQty = dtDetailRow.Select("InOrOut='I'").Sum(row => row.Field<decimal>("Qty"));
                var InMoney = dtDetailRow.Select("InOrOut='I'").Sum(row => row.Field<decimal>("TaxTotal"));
                //入库-出库
                Money = InQty - Money;
                TotalMon = InMoney - TotalMon;

                // 日期sql设值
                var dateSetSql = IsBillDate(param.RaldalinConfig.ExtInfo) ? "" : ",BillDate='" + param.billDate.ToDateStr(DateTime.Now) + "'";

                db.ExecSQL(string.Format("update BillIndex set " +
                        " LastUpdateTime='{0}',totalqty = {1},totalmoney = {2},NTotalMoney= {3}{4} where billtype = {5} and Billcode = '{6}';",
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), Money, TotalMon.ToKeepDecimalPlaces(2, false), TotalMon.ToKeepDecimalPlaces(2, false), dateSetSql, BuyGoodsExchangeType, erpBillNoSql));


                DraftQTY(db, billIndex.Rows[0]["BillNumberId"].ToInt32IfNull(0), BuyGoodsExchangeType.ToInt32IfNull(0));
                AddMultAtype(db, dtMulAccount);

                // 更新Summary或Comment
                if (orderType == 1)
                {
                    // The callback remark marker is added only once. If it already appears in
                    // Comment or explain, a space is used in its place. The incoming remark is
                    // merged into the existing comment unless the comment already contains it.
                    var AppendStr = (billIndex.Rows[0]["Comment"].ToString().Contains(strBackRemark) || billIndex.Rows[0]["explain"].ToString().Contains(strBackRemark)) ? " " : strBackRemark;
                    param.remark = billIndex.Rows[0]["Comment"].ToString().Contains(param.remark ?? "") ? billIndex.Rows[0]["Comment"].ToString() :
                        billIndex.Rows[0]["Comment"].ToString() + " " + param.remark;
                    UpdateBillSummaryOrComment(db, billIndex.Rows[0]["BillNumberID"].ToInt32IfNull(0), param.RaldalinConfig.SummaryOrComment, AppendStr + param.remark,
                        billIndex.Rows[0]["Comment"].ToString(), billIndex.Rows[0]["explain"].ToString(), "BillIndex");
                }
                else
                {
                    UpdateBillSummaryOrComment(db, billIndex.Rows[0]["BillNumberID"].ToInt32IfNull(0), param.RaldalinConfig.SummaryOrComment, strBackRemark + param.remark,
                        billIndex.Rows[0]["Comment"].ToString(), billIndex.Rows[0]["explain"].ToString(), "BillIndex");
                }

                raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
                db.CommitTransaction();
            }
            catch (WMSException wmsEx)
            {
                // The transaction is rolled back and the error code is kept, with a failure prefix
                // added to the message.
                db.RollbackTransaction();
                throw new WMSException(wmsEx.ErrorCode, "单据回调失败。" + wmsEx.Message);
            }
            catch (Exception ex)
            {
                // Non-WMS errors are rolled back and reported as CALLBACKFAILED.
                db.RollbackTransaction();
                throw new WMSException(WMSExceptionCode.CALLBACKFAILED, "单据回调失败。" + ex.Message);
            }
            #region 单据自动过账

            // Posting runs only after the rewrite has been committed. Any WMSException here is
            // reported as StopCallBack with a "saved" prefix, because the new lines stay in place
            // even when posting fails.
            try
            {
                var IsAutoPass = IsBackToPass(db, param.isDraft, shopID, BuyGoodsExchangeType, orderType);
                //校验通过后判断是否自动过账
                if (IsAutoPass)
                {
                    IsAutoPass = CheckBuyGoodsExchangeToPass(db, shopID, param.ERPBillNo, BuyGoodsExchangeType.ToInt32IfNull(0), orderType);
                }
                // The bill is auto-posted only when every batch and serial line kept its product.
                // Otherwise the saved draft is reported as not posted.
                if (IsAutoPass && !IsRetained)
                {
                    throw new WMSException(StopCallBack, "未过账。单据存在商品的信息修改", param.ERPBillNo);
                }
                else if (IsAutoPass && IsRetained)
                {
                    // Uses the bill id read before the detail rows were replaced.
                    BackToPass(db, backBillNumberId, BuyGoodsExchangeType, shopID);
                }
            }
            catch (WMSException ex)
            {
                throw new WMSException(StopCallBack, "单据保存成功，" + ex.Message, param.ERPBillNo);
            }
            #endregion
            return param.ERPBillNo;
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="param"></param>
        /// <param name="inorout"></param>
        /// <param name="dtDetail"></param>
        /// <param name="unitTable"></param>
        /// <param name="buyGoodsTable"></param>
        /// <param name="isCheckBatch"></param>
        /// <returns></returns>
        public virtual string UpdateBuyGoodsExchangeDetail(IDataBase db, int shopID, ParamCallBack param, string inorout, DataTable dtDetail, DataTable unitTable, DataTable buyGoodsTable, out bool isCheckBatch)
        {
            // Starts true and becomes false once any batch or serial lookup reports
            // productIsUpdate. It is never set back to true.
            isCheckBatch = true;
            // An empty callback detail is rejected before any rows are built.
            if (param.detail == null || param.detail.Count == 0)
            {
                throw new WMSException(WMSExceptionCode.CALLBACKFAILED, "回写单据明细为空");
            }
            try
            {
                //取仓库信息
                KtypeInfo curKtypeInfo = new KtypeInfo();
                var ShowOrder = 1;
                var comment = "";
                //单据日期设值
                var isSetDate = IsSetDate(param.RaldalinConfig.ExtInfo);
                foreach (var pCallBack in param.detail)
                {
                    // Quotes are doubled for the DataTable.Select filter literal, and null becomes
                    // empty.
                    var skuNoFilter = EscapeFilterValue(pCallBack.skuNo);
                    // Lines are matched in this order: detail id plus SKU, then SKU plus sale
                    // unit, then SKU alone. Only the first matching row is used.
                    DataRow[] rows = dtDetail.Select(string.Format("Id={0} and PUserCode='{1}'", pCallBack.erpdetailId.ToInt32IfNull(0), skuNoFilter));
                    if (rows == null || rows.Count() <= 0)
                    {
                        rows = dtDetail.Select("PUserCode='" + skuNoFilter + "' and SaleUnitName='" + EscapeFilterValue(pCallBack.assUnit) + "'");
                    }
                    if (rows == null || rows.Count() <= 0)
                    {
                        rows = dtDetail.Select("PUserCode='" + skuNoFilter + "'");
                    }
                    if (rows == null || rows.Count() <= 0)
                    {
                        throw new WMSException(WMSExceptionCode.CALLBACKFAILED, "明细中找不到商品编号:" + pCallBack.skuNo);
                    }
                    else
                    {
                        var drBackDetail = rows[0];
                        //获取商品的批号属性
                        var lstGoodsBatchInfo = new List<GoodsBatchQuery>();
                        if (drBackDetail["IfUseGoodsNum"].ToBoolean(false))
                        {
                            if (string.Equals(inorout, "O", StringComparison.OrdinalIgnoreCase))
                            {
                                lstGoodsBatchInfo = GetGoodsBatchInfoList(db, shopID, drBackDetail, "", SaleBilltype.ToInt32IfNull(0), pCallBack);
                            }
                            else
                            {
                                lstGoodsBatchInfo.Add(new GoodsBatchQuery()
                                {
                                    JobNumber = pCallBack.batchNumber,
                                    OutFactoryDate = pCallBack.manufactureDate,
                                    UsefulEndDate = pCallBack.validityDate,
                                    ptypeId = drBackDetail["PtypeId"].ToString(),
                                    ktypeId = drBackDetail["ktypeId"].ToString(),
                                    qty = pCallBack.qty.ToDecimalIfNull(0),
                                    price = drBackDetail["GoodsCostPrice"].ToDecimalIfNull(0)

                                });
                            }
                        }
                        else
                        {
                            // For products without batches, the production and validity dates come
                            // from the callback only when the date option is set. Otherwise the
                            // dates already on the line are kept.
                            lstGoodsBatchInfo.Add(new GoodsBatchQuery()
                            {
                                JobNumber = "",
                                OutFactoryDate = isSetDate ? pCallBack.manufactureDate : drBackDetail["ProduceDate"].ToString(),
                                UsefulEndDate = isSetDate ? pCallBack.validityDate : drBackDetail["ValidDate"].ToString(),
                                ptypeId = drBackDetail["PtypeId"].ToString(),
                                ktypeId = drBackDetail["ktypeId"].ToString(),
                                qty = pCallBack.qty.ToDecimalIfNull(0),
                                price = drBackDetail["GoodsCostPrice"].ToDecimalIfNull(0)

                            });
                        }

                        foreach (var goodBatch in lstGoodsBatchInfo)
                        {
                            comment = pCallBack.remark;
                            //如果数量不等则修改商品的的数
                            //当出库时
                            if (drBackDetail["IfUseGoodsNum"].ToBoolean(false) && string.Equals(inorout, "O", StringComparison.OrdinalIgnoreCase))
                            {
                                // When the allocated batch quantity differs from the returned
                                // quantity, the callback item is rewritten to that quantity in the
                                // base unit with a rate of 1. This change carries over to later
                                // batches of the same item.
                                if (!goodBatch.qty.Equals(pCallBack.qty.ToDecimalIfNull(0)))
                                {
                                    pCallBack.qty = goodBatch.qty.ToString();
                                    pCallBack.assQty = goodBatch.qty.ToString();
                                    pCallBack.assUnit = pCallBack.unit;
                                    pCallBack.unitRate = "1";
                                }
                                isCheckBatch = isCheckBatch && !goodBatch.productIsUpdate;
                            }


                            //依据ERP配置选择数量
                            //重新组织计价转换关系

                            DataRow dr = GetUnit(rows[0]["ptypeid"].ToString(), unitTable, new List<ParamCallBackDetail>() { pCallBack });
                            //重新计算金额
                            IxsaVanOrderTaxHelper taxHelper = new IxsaVanOrderTaxHelper(db, shopID).GetBackTaxHelper(pCallBack, drBackDetail, dr);
                            //仓库

                            pCallBack.storageNo = pCallBack.storageNo.IsNullOrEmpty() ? param.storageNo : pCallBack.storageNo;
                            //获取仓库信息
                            if (curKtypeInfo.KtypeID != drBackDetail["KtypeId"].ToString()
                                || curKtypeInfo.CargoId != drBackDetail["CargoId"].ToString())
                            {
                                var paramConfig = new ParamConfig();
                                paramConfig.shopId = shopID;
                                paramConfig.storageNo = pCallBack.storageNo;
                                paramConfig.erpBillKtypeId = drBackDetail["KtypeId"].ToString();
                                var ktypeConfig = GetErpConfig(db, paramConfig, param.RaldalinConfig);
                                // A warehouse that cannot be resolved aborts the whole rewrite.
                                if (ktypeConfig == null || ktypeConfig.KTypeId.IsNullOrEmpty())
                                {
                                    throw new WMSException(WMSExceptionCode.CALLBACKFAILED, "未找到编号为[" + pCallBack.storageNo + "]的仓库信息");
                                }
                                curKtypeInfo = ktypeConfig.KtypeInfo;
                            }

                            DataRow buyGoodsRow = buyGoodsTable.NewRow();
                            buyGoodsRow["BillNumberID"] = drBackDetail["BillNumberID"];
                            buyGoodsRow["InOrOut"] = drBackDetail["InOrOut"];
                            buyGoodsRow["PtypeID"] = drBackDetail["PtypeID"];
                            buyGoodsRow["Stypeid"] = drBackDetail["Stypeid"];
                            buyGoodsRow["Qty"] = taxHelper.qty;
                            buyGoodsRow["SalePrice"] = taxHelper.Price;
                            buyGoodsRow["Discount"] = taxHelper.disCount;
                            buyGoodsRow["DiscountPrice"] = taxHelper.disPrice;
                            buyGoodsRow["Jobnumber"] = drBackDetail["jobnumber"];
                            buyGoodsRow["Total"] = taxHelper.disMoney;
                            buyGoodsRow["OutFactoryDate"] = DateTime.Now.ToString("yyyy-MM-dd");
                            buyGoodsRow["TaxPrice"] = taxHelper.TaxedPrice;
                            buyGoodsRow["TaxTotal"] = taxHelper.TaxedMoney;
                            // The comment is cut to fit 255 characters.
                            buyGoodsRow["Comment"] = OrderImportUtil.SubOrderCommentLength(comment, 255);
                            buyGoodsRow["intisUnitTow"] = drBackDetail["IsUnit2"];
                            if (drBackDetail["IfSerial"].ToBoolean(false))
                            {
                                buyGoodsRow["Serial"] = GetSerial(db, string.Equals(inorout, "O", StringComparison.OrdinalIgnoreCase) ? 1 : 0, pCallBack.serialNo, goodBatch, drBackDetail["STypeID"].ToString());
                                isCheckBatch = isCheckBatch && !goodBatch.productIsUpdate;
                            }
                            else
                            {
                                buyGoodsRow["Serial"] = "";
                            }
                            buyGoodsRow["InputCostPrice"] = drBackDetail["InputCostPrice"];
                            buyGoodsRow["GoodsNumber"] = goodBatch.JobNumber;
                            buyGoodsRow["ProduceDate"] = goodBatch.OutFactoryDate;
                            buyGoodsRow["ValidDate"] = goodBatch.UsefulEndDate;
                            buyGoodsRow["GoodsBTypeID"] = drBackDetail["GoodsBTypeID"];
                            buyGoodsRow["GoodsCostPrice"] = inorout == "O" ? goodBatch.price : drBackDetail["GoodsCostPrice"];
                            buyGoodsRow["HandZeroCost"] = drBackDetail["HandZeroCost"];
                            buyGoodsRow["Tax"] = taxHelper.tax;
                            buyGoodsRow["SaleTotal"] = taxHelper.SaleTotal;
                            buyGoodsRow["KTypeID"] = curKtypeInfo.KtypeID;
                            buyGoodsRow["TaxMoney"] = taxHelper.TaxMoney;
                            buyGoodsRow["NSalePrice"] = taxHelper.NSalePrice;
                            buyGoodsRow["NSaleTotal"] = taxHelper.NSaleTotal;
                            //辅计价
                            buyGoodsRow["NDiscountPrice"] = taxHelper.NDiscountPrice;
                            buyGoodsRow["NTotal"] = taxHelper.NTotal;
                            buyGoodsRow["NTaxPrice"] = taxHelper.NTaxPrice;
                            buyGoodsRow["NTaxTotal"] = taxHelper.NTaxTotal;
                            buyGoodsRow["NTaxMoney"] = taxHelper.NTaxMoney;

                            buyGoodsRow["CargoId"] = curKtypeInfo.CargoId;
                            buyGoodsRow["UnitId"] = taxHelper.baseUnitId;
                            buyGoodsRow["NUnitId"] = taxHelper.nUnitID;
                            buyGoodsRow["NQty"] = taxHelper.nQty;
                            buyGoodsRow["UnitRate"] = taxHelper.unitRate;
                            buyGoodsRow["NUnitMsg"] = drBackDetail["NUnitMsg"];
                            //获取销售单位信息
                            buyGoodsRow["MUnitId"] = taxHelper.MUnitID;
                            buyGoodsRow["MQty"] = taxHelper.MQty;
                            buyGoodsRow["MUnitRate"] = taxHelper.MUnitRate;
                            buyGoodsRow["MUnitMsg"] = drBackDetail["MUnitMsg"];

                            buyGoodsRow["MSalePrice"] = taxHelper.MPrice;
                            buyGoodsRow["MDiscountPrice"] = taxHelper.MdisPrice;
                            buyGoodsRow["MTaxPrice"] = taxHelper.MTaxedPrice;
                            buyGoodsRow["CurMSalePrice"] = taxHelper.CurMSalePrice;
                            buyGoodsRow["CurMDiscountPrice"] = taxHelper.CurMDiscountPrice;
                            buyGoodsRow["CurMTaxPrice"] = taxHelper.CurMTaxPrice;

                            buyGoodsRow["ItemId"] = drBackDetail["ItemId"];
                            buyGoodsRow["IsCombined"] = drBackDetail["IsCombined"];
                            buyGoodsRow["CompleteQty"] = drBackDetail["CompleteQty"];
                            buyGoodsRow["InvoiceQty"] = drBackDetail["InvoiceQty"];
                            buyGoodsRow["InvoiceMoney"] = drBackDetail["InvoiceMoney"];
                            buyGoodsRow["NInvoiceMoney"] = drBackDetail["NInvoiceMoney"];
                            buyGoodsRow["IsGift"] = IWMS.GoodsIsGift(pCallBack.goodsStatus);
                            buyGoodsRow["OldID"] = drBackDetail["OldID"];
                            buyGoodsRow["OldBillNumberID"] = drBackDetail["OldBillNumberID"];
                            buyGoodsRow["CompleteTotal"] = drBackDetail["CompleteTotal"];
                            buyGoodsRow["NCompleteTotal"] = drBackDetail["NCompleteTotal"];
                            // Display order is 1-based and continues across all callback items and
                            // their batches.
                            buyGoodsRow["ShowOrder"] = ShowOrder;
                            ShowOrder++;
                            buyGoodsRow["PriceSource"] = drBackDetail["PriceSource"];
                            buyGoodsTable.Rows.Add(buyGoodsRow);
                        }
                    }
                }
                // Fails when no row was produced, for example when every batch list came back
                // empty.
                if (buyGoodsTable == null || buyGoodsTable.Rows.Count == 0)
                {
                    throw new WMSException(WMSExceptionCode.CALLBACKFAILED, "组装明细错误");
                }
            }
            catch (Exception ex)
            {
                // Every error here, including a WMSException, is rethrown as CALLBACKFAILED with
                // only the message kept.
                throw new WMSException(WMSExceptionCode.CALLBACKFAILED, ex.Message);
            }
            return "";
        }

        private static string EscapeFilterValue(string value)
        {
            return (value ?? "").Replace("'", "''");
        }
        #endregion


        #region 单据过账
        /// <summary>
        /// 单据过账
        /// </summary>
        /// <param name="db"></param>
        /// <param name="billIndexId"></param>
        /// <param name="billType"></param>
        /// <param name="shopId"></param>
        public override void BackToPass(IDataBase db, int billIndexId, string billType, int shopId)
        {

            try
            {
                //检查客户端必填项
                db.AddInParam("BillNumberID", billIndexId);
                db.AddInParam("BillType", billType);
                // Required custom fields are checked by the database before posting.
                db.ExecProc("GP_Valid_CostomRequired");

                // 单据过账
                db.AddInParam("nBillID", billIndexId);
                db.AddInParam("szCheckMan", "00001");
                db.AddInParam("chvOpID", "00001");
                db.AddInParam("billtype", billType);
                db.AddInParam("CommissionConfirm", 0);
                db.AddOutParam("szPId", System.Data.DbType.String, 1000);
                db.AddOutParam("KTypeID", System.Data.DbType.String, 1000);
                db.AddOutParam("voucherMsg", System.Data.DbType.String, 1000);
                db.AddOutParam("VipCentInfo", System.Data.DbType.String, 1000);
                db.AddOutParam("AssetMsg", System.Data.DbType.String, 1000);
                db.AddOutParam("VipCardCode", System.Data.DbType.String, 1000);
                db.AddOutParam("strReturnBillCode", System.Data.DbType.String, 1000);
                db.AddOutParam("Ret", System.Data.DbType.Int32, 10, 0);
                db.AddReturnParam();
                // Posts the bill. The out parameters carry the failure details that are read
                // below.
                db.ExecProc("Gp_NewAuditing");

                var szPId = db.GetOutParamValue<string>("szPID");
                var KTypeID = db.GetOutParamValue<string>("KTypeID");
                var voucherMsg = db.GetOutParamValue<string>("voucherMsg");
                var VipCentInfo = db.GetOutParamValue<string>("VipCentInfo");
                var AssetMsg = db.GetOutParamValue<string>("AssetMsg");
                var VipCardCode = db.GetOutParamValue<string>("VipCardCode");
                var strReturnBillCode = db.GetOutParamValue<string>("strReturnBillCode");
                var ret = db.GetOutParamValue<int>("Ret");
                var retReturnValue = db.GetReturnValue<string>();

                // A non-empty szPID means the posting failed on that product, typically because of
                // stock or price.
                if (!string.IsNullOrEmpty(szPId))
                {
                    throw new WMSException(StopCallBack, "过账失败，【出错商品ID值：" + szPId + "】,请检查库存或价格信息");
                }

                // Only return codes listed in errorCodeMsg are raised; any other return value is
                // treated as success.
                if (!string.IsNullOrWhiteSpace(retReturnValue) && errorCodeMsg.ContainsKey(retReturnValue.ToInt(0)))
                {
                    throw new WMSException(StopCallBack, "过账失败，返回错误码：" + retReturnValue + "," + errorCodeMsg[retReturnValue.ToInt(0)]);
                }
                // A Ret value of 3 is reported as the system not having opened its accounts.
                if (ret == 3)
                {
                    throw new WMSException(StopCallBack, "过账失败,系统可能还没有开账。");
                }

                // Parameters are cleared so the posting parameters do not leak into the batch
                // procedure.
                db.ClearParam();
                db.AddInParam("billnumberid", billIndexId);
                db.AddInParam("billtype", billType);
                db.ExecProc("GP_BatchPassPT");
            }
            catch (WMSException e)
            {
                throw new WMSException(e.ErrorCode, e.Message);
            }

        }
        #endregion

        #region 单据回调
        public void BillCallBack(IDataBase db, int shopID, string BuyBilltype, ParamCallBack param, string billNumberId)
        {
            // A missing upload configuration is an error.
            var config = GetUpBillConfig(db, shopID, BuyBilltype, -1);
            if (config == null)
            {
                throw new WMSException(WMSExceptionCode.NULLORDERUPCFG, "单据上载配置为空");
            }
            //回调配置为空时返回
            if (config.CallBackSetting == null)
            {
                // Without a callback setting, the bill is left unposted and no error is raised.
                return;
            }
            //配置要求要过账
            if (config.CallBackSetting.BackIsDraft == (int)CallBackSetting.CallBackIsDraft.Yes)
            {
                // The bill is posted only when the configuration asks for it.
                BackToPass(db, billNumberId.ToInt32IfNull(0), BuyBilltype, config.shopID);
            }
        }
        #endregion


        #region 服务器获取单据
        /// <summary>
        /// 从服务器获取单据信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <param name="vchType"></param>
        /// <returns></returns>
        public override DataSet GetOrderInfo(IDataBase db, ParamCallBack param, out string vchType)
        {
            vchType = "";
            var tblName = "BillIndex";
            var retDs = new DataSet();
            db.ClearParam();
            db.AddInParam("ERPBillNo", param.ERPBillNo);

            var tableName =
                "BillNumberID,BillCode,BillType,BillDate,btypeid,etypeid,ktypeid,ktypeid2,atypeid,Stypeid,Comment,explain,ifcheck,checke,totalmoney,totalqty,period,RedWord,draft";

            // The bill number is looked up in both BillIndex and LendIndex. The first row found
            // decides the bill type.
            var sqlCheckErpBill =
                @"select top 1 " + tableName + " from BillIndex where Billcode=@ERPBillNo union all select top 1 " +
                tableName + " from LendIndex where Billcode=@ERPBillNo;";
            DataTable dtMater = db.GetDataTable(sqlCheckErpBill);
            if (dtMater == null || dtMater.Rows.Count == 0)
            {
                // An unknown bill number returns an empty DataSet with an empty vchType.
                return retDs;
            }
            string billNumberID = dtMater.Rows[0]["BillNumberId"].ToString();
            vchType = dtMater.Rows[0]["BillType"].ToString();
            var tableDetailName = "";
            switch (vchType)
            {
                case BuyBilltype:
                    tableDetailName = "BuyBill";
                    break;
                case "6":
                    tableDetailName = "buybackbill";
                    break;
                case SaleOrderReturnBilltype:
                    tableDetailName = "salebackbill";
                    break;
                case SaleBilltype:
                    tableDetailName = "salebill";
                    break;
                case OtherInOrderVchtype:
                case OtherOutOrderVchtype:
                    tableDetailName = "otherinoutbill";
                    break;
                case TransferOrderBilltype:
                    tableDetailName = "movebill";
                    break;
                case TransferOrderBilltype2:
                    tableDetailName = "movebjbill";
                    break;
                case SaleGoodsExchangeType:
                    tableDetailName = "SaleGoodsExchangeBill";
                    break;
                case BuyGoodsExchangeType:
                    tableDetailName = "BuyGoodsExchangeBill";
                    break;
                case DisAndAssVchtype:
                    tableDetailName = "disassemblebill";
                    break;
                case GiveOrderVchtype:
                    tableDetailName = "givebill"; //赠品单
                    break;
                case ReceiveOrderVchtype:
                    tableDetailName = "givemebill"; //收受赠品单
                    break;
                case StypeTransferOutBilltype:
                case StypeTransferInBilltype:
                    tableDetailName = "stypemovebill"; //批号转换单
                    break;
                case EntrustOutBillType:
                case EntrustOutBackBillType:
                case BeEntrustInBillType:
                case BeEntrustInBackBillType:
                    tableDetailName = "commissionbill"; //寄卖单
                    break;
                case BorrowOrderType://借调单
                case BorrowOutOrderType://借调出仓单
                case LoanOutOrderType://外借单
                case LoanOutInOrderType://外借归还单
                    // Lend-type bills keep their header in LendIndex, so the header table is
                    // renamed to match.
                    tblName = "LendIndex";
                    tableDetailName = "lendbill";
                    break;
                default:
                    break;
            }

            var sqlGetOrderInfo =
                "SELECT p.usercode pusercode,p.fullName pfullName,pu.FullName as SaleUnitName,p.IfUseGoodsNum,p.IfSerial,a.*\r\n" +
                "                                    FROM " + tableDetailName + " a \r\n" +
                "                                    left join ptype p on a.ptypeid=p.typeId\r\n" +
                "                                    left join PType_Units pu ON pu.UnitsId=a.UnitID \t\t\t\t\t\t\t\t\r\n" +
                "                                    where a.BillNumberId = @billNumberId ;";


            db.ClearParam();
            db.AddInParam("billNumberId", billNumberID);
            var dtOrderDetail = db.GetDataTable(sqlGetOrderInfo);
            // When the header exists but has no detail lines, an empty DataSet is returned, while
            // vchType still holds the bill type.
            if (dtOrderDetail == null || dtOrderDetail.Rows.Count == 0)
            {
                return new DataSet();
            }
            dtMater.TableName = tblName;
            // Copies are added so the returned tables do not belong to the query's own DataTables.
            retDs.Tables.Add(dtMater.Copy());

            dtOrderDetail.TableName = tableDetailName;
            retDs.Tables.Add(dtOrderDetail.Copy());
            return retDs;
        }
        #endregion
    }
}
