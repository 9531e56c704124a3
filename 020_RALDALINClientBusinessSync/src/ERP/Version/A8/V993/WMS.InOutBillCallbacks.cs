/*
 * Writes WMS callback results back into ERP bills that are still drafts: warehouse transfers,
 * other outbound and inbound bills, sales returns and purchase returns. Each callback finds the
 * bill in BillIndex by its ERP number and rejects it with StopCallBack once it is no longer a
 * draft. It then stores the mapped ERP warehouse config in param.raldalinConfigErp, rebuilds the
 * detail rows, updates the summary or comment, and marks the bill postable through DraftQTY. Sales
 * and purchase returns do the rewrite inside a transaction and decide on automatic posting in a
 * separate step after the commit. Values spliced into SQL text and DataTable filters pass through
 * ToSqlText.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.QueryResult;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V993
{
    public partial class WMS : V992.WMS
    {
        #region 入库单回写两期版无差异功能

        /// <summary>
        /// 更新出入库/调拨单明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <param name="BillType"></param>
        public string UpdateStypeTransferDetail(IDataBase db, int shopID, ParamCallBack param, string billType, DataTable dtDetail, out bool isCheckBatch)
        {
            // Starts true and becomes false for good as soon as any batch or serial entry reports
            // productIsUpdate, so the caller sees false if even one line changed.
            isCheckBatch = true;

            List<ParamCallBackDetail> detailInfo = param.detail;
            // Failure is reported through the returned string, and an empty string means success,
            // so an empty callback detail returns a message instead of throwing.
            if (detailInfo == null || detailInfo.Count == 0)
            {
                return "回写单据明细为空";
            }
            try
            {
                // Declaring an empty variable of the table type and selecting from it gives an
                // empty DataTable whose columns match TBType_STypeMoveBill, ready to be filled and
                // passed to GP_InsertSTypeMoveBillDT.
                string detailSql = "declare @p1 dbo.TBType_STypeMoveBill; select * from @p1";
                DataTable tb = db.GetDataTable(detailSql);

                decimal totalqty = 0;
                decimal totalMoney = 0;
                // Collects the distinct product ids on the existing bill so unit data can be
                // loaded for them in batches.
                List<string> ptypeidList = new List<string>();
                foreach (var item in dtDetail.Rows)
                {
                    DataRow rows = (DataRow)item;
                    if (!ptypeidList.Contains<object>(rows["ptypeid"]))
                    {
                        ptypeidList.Add(rows["ptypeid"].ToString());
                    }
                }
                DataTable dtUnits = new DataTable();
                int index = 1;
                // Ids are sent to GetProductUnitByPtypeId in pages of 30. For example, 65 ids give
                // pages of 30, 30 and 5, and the fourth page is empty, which ends the loop.
                int take = 30;
                DataTable dt = new DataTable();

                while (true)
                {
                    List<string> ls = ptypeidList.Skip((index - 1) * take).Take(take).ToList();
                    if (ls == null || !ls.Any())
                    {
                        break;
                    }
                    //多单位
                    dt = SyncFactory.GetProduct(shopID.ToString()).GetProductUnitByPtypeId(db, ls.ToJoinSqlString());
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        dtUnits.Merge(dt);
                    }
                    index++;
                }
                // Without unit rows no line can be converted, so the method stops here with a
                // message.
                if (dtUnits == null || dtUnits.Rows.Count == 0)
                {
                    return "未找到商品的单位信息";
                }
                ParamConfig config = new ParamConfig();
                config.shopId = shopID;
                config.storageNo = param.storageNo;
                // The config lookup uses the source warehouse of the first bill row, or the
                // destination warehouse (KtypeId2) when this is a transfer-in bill.
                config.erpBillKtypeId = dtDetail.Rows[0]["KtypeId"].ToString();//调出仓库Id
                if (StypeTransferInBilltype == billType)
                {
                    config.erpBillKtypeId = dtDetail.Rows[0]["KtypeId2"].ToString();//调入仓库Id
                }
                // The resulting KTypeId is written into each new row later, as the destination for
                // transfer-in bills and as the source otherwise.
                param.raldalinConfigErp = new WMS().GetErpConfig(db, config, param.RaldalinConfig);

                string billReMark = "";
                //如果更新出货日期到配置选项，且开启了在买入更新到出入库
                bool IsUpdateDate = IsSetDate(param.RaldalinConfig.ExtInfo);
                foreach (ParamCallBackDetail detail in detailInfo)
                {
                    billReMark = detail.remark;
                    // Matching falls back in three steps: detail id plus SKU code, then SKU plus
                    // unit name, then SKU alone. Only the first matching row is used.
                    DataRow[] drDetailSelect = dtDetail.Select(string.Format("Id={0} and PUserCode='{1}'", detail.erpdetailId.ToInt32IfNull(0), ToSqlText(detail.skuNo)));
                    if (drDetailSelect == null || drDetailSelect.Count() <= 0)
                    {
                        drDetailSelect = dtDetail.Select("PUserCode='" + ToSqlText(detail.skuNo) + "' and SaleUnitName='" + ToSqlText(detail.assUnit) + "'");
                    }
                    if (drDetailSelect == null || drDetailSelect.Count() <= 0)
                    {
                        drDetailSelect = dtDetail.Select("PUserCode='" + ToSqlText(detail.skuNo) + "'");
                    }
                    if (drDetailSelect == null || drDetailSelect.Count() <= 0)
                    {
                        // This is thrown inside the try, so the catch at the end turns it into the
                        // returned error string rather than letting it escape.
                        throw new WMSException(-2, "明细中找不到商品编号:" + detail.skuNo);
                    }
                    if (drDetailSelect.Length == 0)
                    {
                        continue;
                    }
                    var row = drDetailSelect[0];
                    // Picks the unit row that matches this callback line; it is used to convert
                    // the reported quantity into base-unit figures.
                    DataRow dr = GetUnit(row["ptypeid"].ToString(), dtUnits, new List<ParamCallBackDetail>() { detail });
                    List<GoodsBatchQuery> goodsBatchQueryList = new List<GoodsBatchQuery>();
                    // For batch-tracked products, a transfer-out reads its batches from stock
                    // through GetGoodsBatchInfoList, which can yield several entries. A
                    // transfer-in takes the single batch reported by the WMS and costs it at the
                    // bill line's GoodsCostPrice.
                    if (row["IfUseGoodsNum"].ToBoolean(false))
                    {//按批次扣库存
                        if (billType == StypeTransferOutBilltype)
                        {//调出取批次
                            goodsBatchQueryList = GetGoodsBatchInfoList(db, shopID, row, "", billType.ToInt32IfNull(0), detail);
                        }
                        else
                        {
                            goodsBatchQueryList.Add(new GoodsBatchQuery() { JobNumber = detail.batchNumber ?? "", OutFactoryDate = detail.manufactureDate ?? "", UsefulEndDate = detail.validityDate ?? "", ptypeId = row["PtypeId"].ToString(), ktypeId = row["ktypeId"].ToString(), qty = detail.qty.ToDecimalIfNull(0), price = drDetailSelect[0]["GoodsCostPrice"].ToDecimalIfNull(0) });
                        }
                    }
                    else
                    {
                        goodsBatchQueryList.Add(new GoodsBatchQuery() { JobNumber = "", OutFactoryDate = IsUpdateDate ? detail.manufactureDate : "", UsefulEndDate = IsUpdateDate ? detail.validityDate : "", ptypeId = row["PtypeId"].ToString(), ktypeId = row["ktypeId"].ToString(), qty = detail.qty.ToDecimalIfNull(0), price = drDetailSelect[0]["GoodsCostPrice"].ToDecimalIfNull(0) });
                    }
                    foreach (GoodsBatchQuery gb in goodsBatchQueryList)
                    {
                        billReMark = detail.remark;
                        // When a transfer-out batch holds a different quantity from the detail,
                        // the detail itself is rewritten to that quantity in the base unit (rate
                        // 1) and the unit row is looked up again, so the tax helper prices just
                        // that batch. Because detail is changed in place, each later batch is
                        // compared with the previous batch's quantity. For example, a detail of 10
                        // split into 6 and 4 first becomes 6, then 4.
                        if (row["IfUseGoodsNum"].ToBoolean(false) && billType == StypeTransferOutBilltype)
                        {
                            if (!gb.qty.Equals(detail.qty.ToDecimalIfNull(0)))
                            {
                                detail.qty = gb.qty.ToString();
                                detail.assQty = gb.qty.ToString();
                                detail.assUnit = detail.unit;
                                detail.unitRate = "1";
                                dr = GetUnit(drDetailSelect[0]["ptypeid"].ToString(), dtUnits, new List<ParamCallBackDetail>() { detail });
                            }
                            isCheckBatch = isCheckBatch ? (gb.productIsUpdate == true ? false : true) : false;
                        }
                        // Derives the base quantity, price, amounts and multi-unit figures for
                        // this line from the callback detail, the bill row and the unit row.
                        IxsaVanOrderTaxHelper bt = new IxsaVanOrderTaxHelper(db, shopID).GetBackTaxHelper(detail, row, dr);

                        DataRow drNew = tb.NewRow();
                        drNew["BillNumberId"] = row["BillNumberId"];
                        drNew["BillType"] = row["BillType"];
                        drNew["PtypeId"] = row["PtypeId"];
                        drNew["Qty"] = bt.qty;//最小单位数量
                        drNew["Price"] = bt.Price;//商品单价
                        drNew["Total"] = bt.disMoney;//明细金额
                        drNew["Comment"] = OrderImportUtil.SubOrderCommentLength(billReMark, 255);//明细备注
                        drNew["GoodsNumber"] = gb.JobNumber;
                        drNew["ProduceDate"] = gb.OutFactoryDate;
                        drNew["ValidDate"] = gb.UsefulEndDate;//到期日期
                        drNew["GoodsBTypeID"] = row["GoodsBTypeID"];
                        drNew["GoodsCostPrice"] = gb.price;
                        // Cost total is the batch cost price times the base quantity, for example
                        // 2.5 × 4 = 10.
                        drNew["GoodsCostTotal"] = gb.price * bt.qty;
                        drNew["HandZeroCost"] = row["HandZeroCost"];
                        // On a transfer-in, the source warehouse stays as on the bill and the
                        // destination becomes the mapped ERP warehouse. Other bill types keep the
                        // bill's destination and replace the source.
                        if (StypeTransferInBilltype == billType)
                        {
                            drNew["KTypeID"] = row["Ktypeid"];
                            drNew["KTypeID2"] = param.raldalinConfigErp.KTypeId;
                        }
                        else
                        {
                            drNew["KTypeID2"] = row["Ktypeid2"];
                            drNew["KTypeID"] = param.raldalinConfigErp.KTypeId;
                        }
                        drNew["STypeID"] = row["Stypeid"];
                        drNew["UnitId"] = row["UnitID"];
                        drNew["NUnitId"] = row["NUnitID"];
                        drNew["IsUnit2"] = row["IsUnit2"];
                        drNew["NQty"] = bt.nQty;
                        drNew["UnitRate"] = bt.unitRate;
                        drNew["NUnitMsg"] = row["NUnitMsg"];
                        //多单位赋值
                        drNew["MUnitId"] = bt.MUnitID;
                        drNew["MQty"] = bt.MQty;
                        drNew["MPrice"] = bt.MPrice;
                        drNew["MUnitRate"] = bt.MUnitRate;
                        drNew["MUnitMsg"] = row["MUnitMsg"];
                        drNew["ItemId"] = row["ItemId"];
                        drNew["IsCombined"] = row["IsCombined"];
                        // Placeholder only; SetTabelShowOrder renumbers the column after all rows
                        // are built.
                        drNew["ShowOrder"] = 0;
                        drNew["InCargoID"] = row["InCargoID"];
                        drNew["OutCargoID"] = row["OutCargoID"];
                        drNew["FromBillNumberID"] = row["FromBillNumberID"];
                        drNew["FromBillID"] = row["FromBillID"];

                        drNew["InputCostPrice"] = row["InputCostPrice"];
                        if (row["IfSerial"].ToBoolean(false))//启用序列号
                        {
                            // Serial numbers are resolved per batch entry. A serial-tracked line
                            // can also clear isCheckBatch, whether or not it is batch-tracked.
                            drNew["Serial"] = GetSerial(db, 1, detail.serialNo, gb, dtDetail.Rows[0]["STypeID"].ToString());
                            isCheckBatch = isCheckBatch ? (gb.productIsUpdate == true ? false : true) : false;
                        }
                        else
                        {
                            drNew["Serial"] = "";
                        }
                        tb.Rows.Add(drNew);

                        // Totals add up the base quantities and taxed amounts of every generated
                        // row, and these sums later go into BillIndex.
                        totalqty += bt.qty;
                        totalMoney += bt.TaxedMoney;
                    }
                }
                // Reaching here with no rows means nothing could be assembled, so the code throws
                // instead of replacing the bill's detail with nothing.
                if (tb == null || tb.Rows.Count == 0)
                {
                    throw new WMSException(-2, $"组装明细错误");
                }
                SetTabelShowOrder(tb, "ShowOrder");
                //先删除草稿数据
                DelDraftQTY(db, dtDetail.Rows[0]["BillNumberId"].ToInt32IfNull(0), billType.ToInt32IfNull(0));
                //删除已存在的单据
                db.ExecSQL(string.Format("delete STypeMoveBill where BillNumberID = {0};", dtDetail.Rows[0]["BillNumberId"]));
                //插入明细
                db.AddInParam("details", SqlDbType.Structured, "TBType_STypeMoveBill", tb);
                db.ExecProc("GP_InsertSTypeMoveBillDT");
                // BillDate is written from param.billDate only when IsBillDate returns false;
                // otherwise the stored date is left alone.
                bool IsUpdatebificationdate = IsBillDate(param.RaldalinConfig.ExtInfo);
                // Both money columns receive the same taxed total kept to 2 decimals, and totalqty
                // is the summed base quantity.
                db.ExecSQL(string.Format("update BillIndex set  LastUpdateTime='{0}',totalqty = {1},totalmoney = {2},NTotalMoney= {3}{4} where billtype = {5} and Billcode = '{6}';",
                                                                           DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), totalqty, (totalMoney).ToKeepDecimalPlaces(2, false), (totalMoney).ToKeepDecimalPlaces(2, false),
                                                                           IsUpdatebificationdate ? "" : ",BillDate='" + param.billDate.ToDateStr() + "'",
                                                                           billType, ToSqlText(param.ERPBillNo)));
                return "";
            }
            catch (Exception ex)
            {
                // Every exception, including the WMSException raised for an unmatched SKU, is
                // turned into a returned message that begins with the error prefix.
                return "修改单据明细出错：" + ex.Message;
            }
        }

        /// <summary>
        /// 其他出库单回调
        /// </summary>
        public override string OtherOutOrderCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            // Only WMSException is caught here; it marks the sync record as failed (IsSync 3) and
            // is rethrown with its original code. Other exceptions pass through unchanged.
            try
            {
                //检查单据是否存在
                DataTable dtBill = db.GetDataTable("select * from BillIndex where BillCode = '" + ToSqlText(param.ERPBillNo) + "'");
                if (dtBill == null || dtBill.Rows.Count == 0)
                {
                    throw new WMSException(-2, "WMS单号：" + param.WMSBillNo + ",未找到对应的其他出库单：" + param.ERPBillNo);
                }
                // A bill that is no longer a draft has already been posted and cannot be
                // rewritten, so StopCallBack is used.
                if (!dtBill.Rows[0]["draft"].ToBoolean(false))
                {
                    throw new WMSException(StopCallBack, "ERP单据已过账!");
                }
                ParamConfig config = new ParamConfig();
                config.shopId = shopID;
                config.storageNo = param.storageNo;
                config.erpBillKtypeId = dtBill.Rows[0]["KtypeId"].ToString();//查找ERP关联仓库
                param.raldalinConfigErp = new WMS().GetErpConfig(db, config, param.RaldalinConfig);

                // Overwritten by UpdateOtherBillDetail; it decides below whether BillCallBack
                // runs.
                bool IsBack = true;//是否能回到草稿,且按配置过账
                DataTable dtDetail = db.GetDataTable("select a.*,p.UserCode as PUserCode,p.IfUseGoodsNum,p.IfSerial,b.etypeid,b.btypeid,b.Stypeid,b.BillDate,pu.FullName as SaleUnitName from otherinoutbill a inner join BillIndex b on a.BillNumberId = b.BillNumberId inner join ptype p on a.PtypeId = p.typeId left join PType_Units pu ON a.MUnitID = pu.UnitsId  where b.BillType = 202 and b.BillCode = '" + ToSqlText(param.ERPBillNo) + "'"); //查询单据明细
                //更新明细
                string resultInfo = UpdateOtherBillDetail(db, shopID, param, OtherOutOrderVchtype, dtDetail, out IsBack);
                // A non-empty result marks the sync record as failed and throws -1. The catch
                // below then sets the same fields again and rethrows.
                if (!resultInfo.IsNullOrEmpty())
                {
                    raldalinUpOrder.Message = resultInfo;
                    raldalinUpOrder.IsSync = 3;
                    throw new WMSException(-1, resultInfo);
                }
                //更新摘要/备注
                UpdateBillSummaryOrComment(db, dtBill.Rows[0]["BillNumberId"].ToInt32IfNull(), param.RaldalinConfig.SummaryOrComment, strBackRemark + param.remark, dtBill.Rows[0]["Comment"].ToString(), dtBill.Rows[0]["explain"].ToString(), "BillIndex");
                //标记可以过账
                DraftQTY(db, dtBill.Rows[0]["BillNumberId"].ToInt32IfNull(), OtherOutOrderVchtype.ToInt32IfNull(0));//标记可以过账

                raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;//回写单号
                raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;

                //判断当前回调完成后是否符合审核过账条件
                if (IsBack)
                {
                    // Runs only when the detail update left IsBack true; otherwise the bill stays
                    // a draft that is marked as postable.
                    BillCallBack(db, shopID, OtherOutOrderVchtype, param, dtBill.Rows[0]["BillNumberID"].ToString());//回调后保存
                }
            }
            catch (WMSException ex)
            {
                raldalinUpOrder.Message = ex.Message;
                raldalinUpOrder.IsSync = 3;
                throw new WMSException(ex.ErrorCode, ex.Message);
            }
            // On success the ERP bill number is returned as the callback result.
            return param.ERPBillNo;
        }

        /// <summary>
        /// 其他入库单回调
        /// </summary>
        public override string OtherInOrderCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            //检查单据是否存在
            DataTable dtBill = db.GetDataTable("select * from BillIndex where BillCode = '" + ToSqlText(param.ERPBillNo) + "'");
            if (dtBill == null || dtBill.Rows.Count == 0)
            {
                throw new WMSException(-2, "WMS单号：" + param.WMSBillNo + ",未找到对应的其他入库单：" + param.ERPBillNo);
            }
            if (!dtBill.Rows[0]["draft"].ToBoolean(false))
            {
                throw new WMSException(StopCallBack, "ERP单据已过账!");
            }
            ParamConfig config = new ParamConfig();
            config.shopId = shopID;
            config.storageNo = param.storageNo;
            config.erpBillKtypeId = dtBill.Rows[0]["KtypeId"].ToString();//查找ERP关联仓库
            param.raldalinConfigErp = new WMS().GetErpConfig(db, config, param.RaldalinConfig);

            bool IsBack = true;
            DataTable dtDetail = db.GetDataTable("select a.*,p.UserCode as PUserCode,p.IfUseGoodsNum,p.IfSerial,b.etypeid,b.btypeid,b.Stypeid,b.BillDate,pu.FullName as SaleUnitName from otherinoutbill a inner join BillIndex b on a.BillNumberId = b.BillNumberId inner join ptype p on a.PtypeId = p.typeId left join PType_Units pu ON a.MUnitID = pu.UnitsId  where b.BillType = 201 and b.BillCode = '" + ToSqlText(param.ERPBillNo) + "'"); //查询单据明细
            //更新明细
            string resultInfo = UpdateOtherBillDetail(db, shopID, param, OtherInOrderVchtype, dtDetail, out IsBack);
            if (!resultInfo.IsNullOrEmpty())
            {
                raldalinUpOrder.Message = resultInfo;
                raldalinUpOrder.IsSync = 3;
                throw new WMSException(-1, resultInfo);
            }
            //更新摘要/备注
            UpdateBillSummaryOrComment(db, dtBill.Rows[0]["BillNumberID"].ToInt32IfNull(), param.RaldalinConfig.SummaryOrComment, strBackRemark + param.remark, dtBill.Rows[0]["Comment"].ToString(), dtBill.Rows[0]["explain"].ToString(), "BillIndex");
            //标记可以过账
            DraftQTY(db, dtBill.Rows[0]["BillNumberId"].ToInt32IfNull(), OtherInOrderVchtype.ToInt32IfNull(0));//标记可以过账

            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;//回写单号
            raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;

            //判断当前回调完成后是否符合审核过账条件
            if (IsBack)
            {
                BillCallBack(db, shopID, OtherInOrderVchtype, param, dtBill.Rows[0]["BillNumberID"].ToString());//回调后保存
            }
            return param.ERPBillNo;
        }

        /// <summary>
        /// 销售退货单回调
        /// </summary>
        public override string SaleOrderReturnCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            //检查单据是否存在
            DataTable dtBill = ExistsBill(db, param.ERPBillNo, SaleOrderReturnBilltype);
            if (dtBill == null || dtBill.Rows.Count == 0)
            {
                throw new WMSException(-2, "WMS单号：" + param.WMSBillNo + ",未找到对应的销售退货单：" + param.ERPBillNo);
            }
            if (!dtBill.Rows[0]["draft"].ToBoolean(false))
            {
                throw new WMSException(StopCallBack, "ERP单据已过账!");
            }
            bool IsBack = true;//是否能回到草稿,且按配置过账
            try
            {
                ParamConfig config = new ParamConfig();
                config.shopId = shopID;
                config.storageNo = param.storageNo;
                config.erpBillKtypeId = dtBill.Rows[0]["KtypeId"].ToString();//查找ERP关联仓库
                param.raldalinConfigErp = new WMS().GetErpConfig(db, config, param.RaldalinConfig);
                //是否存在多账户信息
                DataTable dtMulAtype = GetMulAccount(db, param.ERPBillNo, SaleOrderReturnBilltype);

                // Empty table shaped like TBType_SaleBack, filled by UpdateSaleBackBillDetail and
                // then passed to Gp_InsertSaleBackBillDT.
                string detailSql = "declare @p1 dbo.TBType_SaleBack; select * from @p1";
                DataTable tb = db.GetDataTable(detailSql);

                decimal totalqty = 0;
                decimal totalMoney = 0;
                // Everything from the detail rewrite to the multi-account restore commits or rolls
                // back together.
                db.BeginTransaction();
                //更新明细
                string resultInfo = UpdateSaleBackBillDetail(db, shopID, param, SaleOrderReturnBilltype, tb, out totalqty, out totalMoney, out IsBack, 0);
                if (!resultInfo.IsNullOrEmpty())
                {
                    raldalinUpOrder.Message = resultInfo;
                    raldalinUpOrder.IsSync = 3;
                    throw new WMSException(-1, resultInfo);
                }
                //插入明细
                db.AddInParam("details", SqlDbType.Structured, "TBType_SaleBack", tb);
                db.ExecProc("Gp_InsertSaleBackBillDT");

                // The recomputed date replaces the value in dtBill before it is serialized into
                // ErpBillOriginalInfo, so that JSON carries the new BillDate.
                dtBill.Rows[0]["BillDate"] = GetBillDate(param.RaldalinConfig.ExtInfo, param.billDate, dtBill.Rows[0]["BillDate"].ToString(), "yyyy-MM-dd");
                db.AddInParam("BillDate", dtBill.Rows[0]["BillDate"]);
                // BillDate goes in as a parameter, while the totals are formatted to two decimals
                // in the SQL text.
                db.ExecSQL(string.Format("update BillIndex set BillDate=@BillDate,LastUpdateTime='{0}',totalqty = {1},totalmoney = {2},NTotalMoney= {3}" +
                                                                              "where billtype = {4} and Billcode = '{5}';",
                     DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), totalqty,
                     totalMoney.ToString("0.00"), totalMoney.ToString("0.00"),
                     SaleOrderReturnBilltype, ToSqlText(param.ERPBillNo)));

                //更新摘要/备注
                UpdateBillSummaryOrComment(db, dtBill.Rows[0]["BillNumberID"].ToInt32IfNull(), param.RaldalinConfig.SummaryOrComment, strBackRemark + param.remark, dtBill.Rows[0]["Comment"].ToString(), dtBill.Rows[0]["explain"].ToString(), "BillIndex");
                //标记可以过账
                DraftQTY(db, dtBill.Rows[0]["BillNumberId"].ToInt32IfNull(), SaleOrderReturnBilltype.ToInt32IfNull(0));//标记可以过账

                //更新多账户信息
                AddMultAtype(db, dtMulAtype);
                raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;//回写单号
                raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
                raldalinUpOrder.ErpBillOriginalInfo = dtBill.GetJsonByObj();//单据原始数据

                db.CommitTransaction();
            }
            catch (WMSException ex)
            {
                // After a rollback a WMSException keeps its error code, and any other exception
                // becomes -2. Both get the callback-failed prefix.
                db.RollbackTransaction();
                throw new WMSException(ex.ErrorCode, "单据回调失败。" + ex.Message);
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                throw new WMSException(-2, "单据回调失败。" + ex.Message);
            }
            // Posting is attempted only after the commit, so a failure here leaves the saved draft
            // in place. Every WMSException from this block is rethrown as StopCallBack with a
            // "saved successfully" prefix.
            try
            {
                //darft字段:1,单据保存后是否直接过账
                bool isBackToPass = IsBackToPass(db, param.isDraft, shopID, SaleOrderReturnBilltype.ToInt(), 1);
                // If posting is configured but the detail update cleared IsBack, the bill is left
                // unposted and the caller is told why.
                if (isBackToPass && !IsBack)
                {
                    throw new WMSException(StopCallBack, "未过账。商品有新增,修改或库存不足", param.ERPBillNo);
                }
                if (isBackToPass && IsBack)
                {
                    BackToPass(db, dtBill.Rows[0]["BillNumberID"].ToInt32IfNull(), SaleOrderReturnBilltype, shopID);
                }
            }
            catch (WMSException ex)
            {
                throw new WMSException(StopCallBack, "单据保存成功，" + ex.Message, param.ERPBillNo);
            }
            return param.ERPBillNo;
        }

        /// <summary>
        /// Purchase-return callback: bill type 6, a not-found code of -1, and the same
        /// transaction-then-post pattern as the sales return.
        /// </summary>
        public override string BuyOrderReturnCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            //检查单据是否存在
            DataTable dtBill = db.GetDataTable("select * from BillIndex where BillCode = '" + ToSqlText(param.ERPBillNo) + "'");
            if (dtBill == null || dtBill.Rows.Count == 0)
            {
                throw new WMSException(-1, "WMS单号：" + param.WMSBillNo + ",未找到对应的采购退货单：" + param.ERPBillNo);
            }
            if (!dtBill.Rows[0]["draft"].ToBoolean(false))
            {
                throw new WMSException(StopCallBack, "ERP单据已过账!");
            }
            bool IsBack = true;//是否能回到草稿,且按配置过账
            try
            {
                ParamConfig config = new ParamConfig();
                config.shopId = shopID;
                config.storageNo = param.storageNo;
                config.erpBillKtypeId = dtBill.Rows[0]["KtypeId"].ToString();//查找ERP关联仓库
                param.raldalinConfigErp = new WMS().GetErpConfig(db, config, param.RaldalinConfig);//查找ERP关联仓库
                //是否存在多账户信息
                DataTable dtMulAtype = GetMulAccount(db, param.ERPBillNo, "6");
                // Detail rows, joined with product and unit names, are read before the transaction
                // starts and are used to match callback lines.
                DataTable dtDetail = db.GetDataTable("select a.*,p.UserCode as PUserCode,p.IfUseGoodsNum,p.IfSerial,b.etypeid,b.btypeid,b.Stypeid,b.BillDate,pu.FullName as SaleUnitName from BuyBackBill a inner join BillIndex b on a.BillNumberId = b.BillNumberId  inner join ptype p on a.PtypeId = p.typeId left join PType_Units pu ON a.MUnitID = pu.UnitsId where b.BillType = 6 and b.BillCode = '" + ToSqlText(param.ERPBillNo) + "'"); //查询单据明细

                db.BeginTransaction();
                //更新明细
                string resultInfo = UpdateBuyBackBillDetail(db, param, "6", raldalinUpOrder.ShopId, dtDetail, out IsBack);
                if (!resultInfo.IsNullOrEmpty())
                {
                    raldalinUpOrder.Message = resultInfo;
                    raldalinUpOrder.IsSync = 3;
                    throw new WMSException(-1, resultInfo);
                }

                //更新摘要/备注
                UpdateBillSummaryOrComment(db, dtBill.Rows[0]["BillNumberId"].ToInt32IfNull(), param.RaldalinConfig.SummaryOrComment, strBackRemark + param.remark, dtBill.Rows[0]["Comment"].ToString(), dtBill.Rows[0]["explain"].ToString(), "BillIndex");
                //标记可以过账
                DraftQTY(db, dtBill.Rows[0]["BillNumberId"].ToInt32IfNull(), "6".ToInt32IfNull(0));//标记可以过账

                //更新多账户信息
                AddMultAtype(db, dtMulAtype);
                raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;//回写单号
                raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
                raldalinUpOrder.ErpBillOriginalInfo = dtBill.GetJsonByObj();//单据原始数据
                db.CommitTransaction();
            }
            catch (WMSException ex)
            {
                db.RollbackTransaction();
                throw new WMSException(ex.ErrorCode, "单据回调失败。" + ex.Message);
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                throw new WMSException(-2, "单据回调失败。" + ex.Message);
            }
            try
            {
                //darft字段:2,单据保存后是否直接过账
                bool isBackToPass = IsBackToPass(db, param.isDraft, shopID, "6".ToInt(), 2);
                if (isBackToPass && !IsBack)
                {
                    throw new WMSException(StopCallBack, "未过账。单据存在商品的信息修改", param.ERPBillNo);
                }
                if (isBackToPass && IsBack)
                {
                    BackToPass(db, dtBill.Rows[0]["BillNumberID"].ToInt32IfNull(), "6", shopID);
                }
            }
            catch (WMSException ex)
            {
                throw new WMSException(StopCallBack, "单据保存成功，" + ex.Message, param.ERPBillNo);
            }
            return param.ERPBillNo;
        }

        #endregion

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string ToSqlText(string value)
        {
            // Null becomes an empty string, and each single quote is doubled, so a'b becomes a''b.
            // This escape works both in SQL literals and in DataTable.Select filters.
            return (value ?? "").Replace("'", "''");
        }
    }
}
