/*
 * Writes WMS callback results back onto ERP lend and borrow bills, and builds zero-priced detail
 * rows for a sale-style table. Each of the four callback overrides passes a bill type and a
 * direction (1 inbound, 2 outbound) to BorrowInOrOutOrderCallBack. That method checks the bill is
 * still a draft, then rewrites its lines through UpdateBorrowOrderDetail and updates the header
 * comment inside one transaction before committing. After the commit it reapplies the
 * available-quantity deduction and may post the bill. UpdateBorrowOrderDetail reports failures as
 * a returned message rather than an exception, and uses isCheckBatch to signal a product change
 * from a batch or serial lookup, which blocks posting.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V992;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.SDK;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V993
{
    public partial class WMS : V992.WMS
    {
        /// <summary>
        /// Appends one zero-priced line to dtSale for the callback detail, then one line per entry
        /// of goodsBtachList to the table that owns rowNew. Quantities come from detail, while
        /// product, store, cargo and unit ids come from the dictionary returned by
        /// GetBillNewDetailParam. Inside the batch loop detail may be changed in place, so the
        /// caller sees any adjusted quantity and unit afterwards.
        /// </summary>
        public virtual void AddNewComSaleReturnDetail(IDataBase db, int shopId, ParamCallBackDetail detail, DataRow rowNew, DataTable dtSale)
        {
            // Keys read below are ptypeid, ktypeid, cargoid, defaultUnit, unitid, unitrate,
            // nUnitid, nUnitrate, IfUseGoodsNum and IfSerial; the Dictionary indexer throws
            // KeyNotFoundException if any is absent.
            Dictionary<string, string> drPtype = GetBillNewDetailParam(db, shopId, detail.skuNo, detail.storageNo, detail.assUnit);
            List<GoodsBatchQuery> goodsBtachList = new List<GoodsBatchQuery>();
            DataRow rsale = dtSale.NewRow();
            // Composed of ptypeid, the row's 1-based position once added (3 existing rows give
            // _4_) and a yyyyMMddHHmmssFFF timestamp.
            rsale["pindexid"] = drPtype["ptypeid"] + "_" + (dtSale.Rows.Count + 1).ToString() + "_" + DateTime.Now.ToString("yyyyMMddHHmmssFFF");
            rsale["combinationptypeid"] = "";
            rsale["STypeID"] = rowNew["STypeID"];
            rsale["BillNumberId"] = rowNew["BillNumberId"];
            rsale["PtypeId"] = drPtype["ptypeid"];
            rsale["Qty"] = detail.qty;
            rsale["SalePrice"] = "0";
            rsale["Discount"] = 0;
            rsale["DiscountPrice"] = "0";
            rsale["JobNo"] = "";
            rsale["Total"] = 0;
            rsale["TaxPrice"] = 0;
            rsale["TaxTotal"] = 0;
            rsale["OrderID"] = "-1";
            rsale["intisUnitTow"] = "0";
            rsale["GoodsBTypeID"] = "";
            rsale["GoodsCostPrice"] = "0";
            rsale["HandZeroCost"] = "0";
            rsale["Tax"] = 0;
            rsale["SaleTotal"] = 0;
            rsale["KTypeID"] = drPtype["ktypeid"];
            rsale["TaxMoney"] = 0;
            rsale["NSalePrice"] = 0;
            rsale["NSaleTotal"] = 0;
            rsale["NDiscountPrice"] = 0;
            rsale["NTotal"] = 0;
            rsale["NTaxPrice"] = 0;
            rsale["NTaxTotal"] = 0;
            rsale["NTaxMoney"] = 0;
            rsale["CargoId"] = drPtype["cargoid"];
            rsale["UnitId"] = drPtype["defaultUnit"];
            rsale["NUnitId"] = drPtype["nUnitid"];
            // Converts the base quantity into the nUnit: qty 12 with nUnitrate 6 gives 2. A
            // missing, zero or negative rate yields 0 instead of dividing by zero.
            rsale["NQty"] = drPtype["nUnitrate"].ToDecimalIfNull(0) > 0 ? detail.qty.ToDecimalIfNull(0) / drPtype["nUnitrate"].ToDecimalIfNull(0) : 0m;
            rsale["UnitRate"] = drPtype["nUnitrate"];
            rsale["NUnitMsg"] = "";
            rsale["MUnitId"] = drPtype["unitid"];
            // MQty keeps the assistant quantity as WMS sent it, paired with unitid and unitrate
            // from the dictionary.
            rsale["MQty"] = detail.assQty;
            rsale["MUnitRate"] = drPtype["unitrate"];
            rsale["MUnitMsg"] = "";
            rsale["MSalePrice"] = "0";
            rsale["MDiscountPrice"] = "0";
            rsale["MTaxPrice"] = "0";
            rsale["CurMSalePrice"] = "0";
            rsale["CurMDiscountPrice"] = "0";
            rsale["CurMTaxPrice"] = "0";
            rsale["ItemId"] = 0;
            rsale["IsCombined"] = "0";
            rsale["entryCode"] = "";
            rsale["PriceSource"] = "";
            rsale["IsGift"] = IWMS.GoodsIsGift(detail.goodsStatus);
            rsale["ReferPrice"] = "0";
            rsale["PriceStyle"] = "0";
            rsale["PromoType"] = "0";
            rsale["ID"] = "0";
            rsale["ShowOrder"] = "0";
            rsale["combinationptypeid"] = "";
            rsale["pindexid"] = "";
            rsale["IsUnit2"] = "0";
            dtSale.Rows.Add(rsale);
            // Stays empty unless a batch row is written; each batch row then takes detail.remark
            // into its Comment.
            string strRemark = "";
            foreach (GoodsBatchQuery Model in goodsBtachList)
            {
                strRemark = detail.remark;
                // Batch rows go into rowNew's table rather than dtSale, and take the header's
                // STypeID and BillNumberId from rowNew.
                DataRow rOther = rowNew.Table.NewRow();

                rOther["pindexid"] = rsale["pindexid"];
                rOther["combinationptypeid"] = "";
                rOther["STypeID"] = rowNew["STypeID"];
                rOther["BillNumberId"] = rowNew["BillNumberId"];

                // For batch-tracked goods whose batch quantity differs from the WMS quantity, the
                // line is restated in the base unit. For example, detail qty 10 with a batch of 4
                // sets qty and assQty to 4, assUnit to unit and unitRate to 1. Both detail and
                // drPtype change in place, so later batches and the caller see the base unit.
                if (drPtype["IfUseGoodsNum"].ToBoolean(false) && !Model.qty.Equals(detail.qty.ToDecimalIfNull(0)))
                {
                    detail.qty = Model.qty.ToString();
                    detail.assQty = Model.qty.ToString();
                    detail.assUnit = detail.unit;
                    detail.unitRate = "1";
                    drPtype["unitid"] = drPtype["defaultUnit"];
                    drPtype["unitrate"] = "1";
                }

                rOther["PtypeId"] = drPtype["ptypeid"];
                rOther["Qty"] = detail.qty;
                rOther["SalePrice"] = "0";
                rOther["Discount"] = 0;
                rOther["DiscountPrice"] = "0";
                rOther["JobNo"] = "";
                rOther["Total"] = 0;
                rOther["TaxPrice"] = 0;
                rOther["TaxTotal"] = 0;
                // Records the written-back assistant quantity and unit plus the remark, cut to 255
                // characters.
                rOther["Comment"] = OrderImportUtil.SubOrderCommentLength(" 回写新增：" + detail.assQty + detail.assUnit + " " + strRemark, 255);
                rOther["OrderID"] = "-1";
                rOther["intisUnitTow"] = "0";
                rOther["GoodsNumber"] = Model.JobNumber;
                rOther["ProduceDate"] = Model.OutFactoryDate;
                rOther["ValidDate"] = Model.UsefulEndDate;
                rOther["GoodsBTypeID"] = "";
                rOther["GoodsCostPrice"] = "0";
                rOther["HandZeroCost"] = "0";
                rOther["Tax"] = 0;
                rOther["SaleTotal"] = 0;
                rOther["KTypeID"] = drPtype["ktypeid"];
                rOther["TaxMoney"] = 0;
                rOther["NSalePrice"] = 0;
                rOther["NSaleTotal"] = 0;
                rOther["NDiscountPrice"] = 0;
                rOther["NTotal"] = 0;
                rOther["NTaxPrice"] = 0;
                rOther["NTaxTotal"] = 0;
                rOther["NTaxMoney"] = 0;
                rOther["CargoId"] = drPtype["cargoid"];
                rOther["UnitId"] = drPtype["defaultUnit"];
                rOther["NUnitId"] = drPtype["nUnitid"];
                rOther["NQty"] = drPtype["nUnitrate"].ToDecimalIfNull(0) > 0 ? detail.qty.ToDecimalIfNull(0) / drPtype["nUnitrate"].ToDecimalIfNull(0) : 0m;
                rOther["UnitRate"] = drPtype["nUnitrate"];
                rOther["NUnitMsg"] = "";
                rOther["MUnitId"] = drPtype["unitid"];
                rOther["MQty"] = detail.assQty;
                rOther["MUnitRate"] = drPtype["unitrate"];
                rOther["MUnitMsg"] = "";
                rOther["MSalePrice"] = "0";
                rOther["MDiscountPrice"] = "0";
                rOther["MTaxPrice"] = "0";
                rOther["CurMSalePrice"] = "0";
                rOther["CurMDiscountPrice"] = "0";
                rOther["CurMTaxPrice"] = "0";
                rOther["ItemId"] = 0;
                rOther["IsCombined"] = "0";
                rOther["PriceSource"] = "";
                rOther["IsGift"] = IWMS.GoodsIsGift(detail.goodsStatus);
                rOther["ReferPrice"] = "0";
                rOther["PriceStyle"] = "0";
                rOther["PromoType"] = "0";
                rOther["ID"] = "0";
                rOther["ShowOrder"] = "0";
                rOther["DiyID"] = "0";
                rOther["combinationptypeid"] = "";
                rOther["pindexid"] = "0";
                // Serial numbers are fetched only for serial-managed goods; GetSerial gets
                // detail.serialNo, the batch and the header's STypeId.
                rOther["Serial"] = drPtype["IfSerial"].ToBoolean(false) ? GetSerial(db, 1, detail.serialNo, Model, rowNew["STypeId"].ToString()) : "";
                rowNew.Table.Rows.Add(rOther);
            }
        }

        /// <summary>
        /// 借进单回写
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="raldalinUpOrder"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override string BorrowOrderCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            // Direction 1 (inbound), so UpdateBorrowOrderDetail stores positive quantities.
            return BorrowInOrOutOrderCallBack(db, shopID, raldalinUpOrder, param, BorrowOrderType, 1);
        }

        /// <summary>
        /// 借出单回写
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="raldalinUpOrder"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override string BorrowOutOrderCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            // Direction 2 makes UpdateBorrowOrderDetail store quantities as negatives.
            return BorrowInOrOutOrderCallBack(db, shopID, raldalinUpOrder, param, BorrowOutOrderType, 2);
        }

        /// <summary>
        /// 借出单回写
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="raldalinUpOrder"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override string LoanOutOrderCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            // Same outbound handling as BorrowOutOrderCallBack, only with LoanOutOrderType.
            return BorrowInOrOutOrderCallBack(db, shopID, raldalinUpOrder, param, LoanOutOrderType, 2);
        }

        /// <summary>
        /// 归还单回写（lendbill）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="raldalinUpOrder"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override string LoanOutInOrderCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            // A return of lent goods is booked as inbound (1).
            return BorrowInOrOutOrderCallBack(db, shopID, raldalinUpOrder, param, LoanOutInOrderType, 1);
        }

        /// <summary>
        /// 借进单回写通用(目前适用于，借进单，借出单，拆借单)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="raldalinUpOrder"></param>
        /// <param name="param"></param>
        /// <param name="billType"></param>
        /// <param name="inOrOut">1入单2出单</param>
        /// <returns></returns>
        public virtual string BorrowInOrOutOrderCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param, string billType, int inOrOut)
        {
            // Looks up the header by ERP bill number and type. A missing bill stops with code -2
            // before anything is written.
            DataTable dtLendbill = ExistsBill(db, param.ERPBillNo, billType);
            if (dtLendbill == null || dtLendbill.Rows.Count == 0)
            {
                throw new WMSException(-2, "WMS单号：" + param.WMSBillNo + ",未找到对应的借进单：" + param.ERPBillNo);
            }

            // Only draft bills may be rewritten; a posted bill is rejected with the StopCallBack
            // code.
            if (!dtLendbill.Rows[0]["draft"].ToBoolean(false))
            {
                throw new WMSException(StopCallBack, "ERP单据已过账!");
            }
            // Stays true unless a batch or serial lookup reports productIsUpdate; it is read after
            // the commit to decide whether posting is allowed.
            bool isCheckBatch = true;
            try
            {
                db.AddInParam("BillCode", param.ERPBillNo);
                // Loads the bill's current lines together with header fields and the product's
                // user code and batch/serial flags. PUserCode is what the WMS skuNo is matched
                // against. billType is inlined into the SQL, while BillCode is bound as a
                // parameter, and this read happens before the transaction starts.
                DataTable dtDetail = db.GetDataTable("select a.*,p.UserCode as PUserCode,p.IfUseGoodsNum,p.IfSerial,b.ktypeId,b.etypeid,b.btypeid,b.Stypeid,b.BillDate from lendbill a inner join LendIndex b on a.BillNumberId = b.BillNumberId " +
                           " inner join ptype p on a.PtypeId = p.typeId " +
                           $" where b.BillType = {billType} and b.BillCode = @BillCode");

                // Everything from the detail rewrite to the header comment update runs in this
                // transaction, and both catch blocks below roll it back.
                db.BeginTransaction();

                // A non-empty result means the rewrite failed, including errors caught inside it.
                // The order record is marked IsSync 3 with the message, and the throw leads to a
                // rollback with code -1.
                string updateResult = UpdateBorrowOrderDetail(db, shopID, param, billType, inOrOut, dtDetail, out isCheckBatch);
                if (!updateResult.IsNullOrEmpty())
                {
                    raldalinUpOrder.Message = updateResult;
                    raldalinUpOrder.IsSync = 3;
                    throw new WMSException(-1, updateResult);
                }

                // Merges the callback remark (prefixed with strBackRemark) with the bill's
                // existing Comment and explain according to the SummaryOrComment setting. The
                // returned Summary goes to Comment and the returned Comment goes to Explain.
                Dictionary<string, string> SummaryOrComment = GetSummaryOrComment(param.RaldalinConfig.SummaryOrComment, strBackRemark + param.remark, dtLendbill.Rows[0]["Comment"].ToString(), dtLendbill.Rows[0]["explain"].ToString());
                db.AddInParam("Comment", SummaryOrComment["Summary"]);
                db.AddInParam("Explain", SummaryOrComment["Comment"]);
                db.ExecSQL($"update LendIndex set Comment=@Comment,Explain=@Explain where BillNumberId={dtLendbill.Rows[0]["BillNumberId"].ToInt32IfNull(0)}");

                raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
                //流程结束提交事务
                db.CommitTransaction();
            }
            catch (WMSException we)
            {
                // WMSException codes such as StopCallBack are kept; any other failure becomes -2.
                // Both get the same callback-failed prefix.
                db.RollbackTransaction();
                throw new WMSException(we.ErrorCode, "单据回调失败。" + we.Message);
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                throw new WMSException(-2, "单据回调失败。" + ex.Message);
            }
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
            //可用数扣减
            DraftQTY(db, dtLendbill.Rows[0]["BillNumberId"].ToInt32IfNull(0), billType.ToInt32IfNull(0));
            try
            {
                // Decides from param.isDraft, shopID, the bill type and the direction whether to
                // post the bill now.
                bool isBackToPass = IsBackToPass(db, param.isDraft, shopID, billType, inOrOut);
                // A product change reported during a batch or serial lookup blocks posting, and
                // the bill stays a saved draft.
                if (isBackToPass && !isCheckBatch)
                {
                    throw new WMSException(StopCallBack, "未过账。单据存在商品的信息修改", param.ERPBillNo);
                }

                if (isBackToPass)
                {
                    BillCallBack(db, shopID, billType, param, dtLendbill.Rows[0]["BillNumberID"].ToString());
                }
            }
            catch (Exception ex)
            {
                throw new WMSException(StopCallBack, "单据保存成功，" + ex.Message, param.ERPBillNo);
            }
            return param.ERPBillNo;
        }

        /// <summary>
        /// 借进借出单修改单据明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <param name="dtDetail"></param>
        /// <returns></returns>
        public virtual string UpdateBorrowOrderDetail(IDataBase db, int shopID, ParamCallBack param, string billType, int inOrOut, DataTable dtDetail, out bool isCheckBatch)
        {
            isCheckBatch = true;
            List<ParamCallBackDetail> details = param.detail;
            if (details == null || details.Count == 0)
            {
                return "回写单据明细为空";
            }

            try
            {
                // Declaring a variable of the table type and selecting from it yields an empty
                // DataTable with the columns of TbType_LendBorrow, so the rows built below fit the
                // structured parameter.
                string strDetailTmpSQL = $"declare @p1 dbo.TbType_LendBorrow; select * from @p1";
                DataTable dtDetailTmp = db.GetDataTable(strDetailTmpSQL);
                // Sums the unsigned quantities of all rows written and becomes the header
                // totalqty, so outbound bills still get a positive total.
                decimal dQty = 0.0m;
                List<string> PtypeIdList = new List<string>();
                // Collects the distinct product ids of the existing lines so that their unit data
                // is loaded in one query.
                foreach (DataRow row in dtDetail.Rows)
                {
                    if (!PtypeIdList.Contains(row["ptypeid"].ToString()))
                    {
                        PtypeIdList.Add(row["ptypeid"].ToString());
                    }
                }
                DataTable dtProductUnit = SyncFactory.GetProduct(shopID.ToString()).GetProductUnitByPtypeId(db, PtypeIdList.ToJoinSqlString());
                if (dtProductUnit == null || dtProductUnit.Rows.Count == 0)
                {
                    return "未找到商品的单位信息";
                }

                string strRemark = "";
                bool isSetDate = IsSetDate(param.RaldalinConfig.ExtInfo);
                foreach (ParamCallBackDetail detail in details)
                {
                    strRemark = detail.remark;
                    // Single quotes are doubled because the sku is embedded in a DataTable.Select
                    // filter string; a null sku becomes empty.
                    string skuNoFilter = (detail.skuNo ?? "").Replace("'", "''");
                    // Prefers the exact ERP line (erpdetailId plus product code). If that finds
                    // nothing, it falls back to any line with the same product code, and the first
                    // match is used.
                    var drList = dtDetail.Select($"Id={detail.erpdetailId.ToInt32IfNull(0)} and PUserCode='{skuNoFilter}'");

                    if (drList == null || drList.Count() <= 0)
                    {
                        drList = dtDetail.Select("PUserCode='" + skuNoFilter + "'");
                    }

                    // An unmatched sku aborts the whole rewrite with a message; nothing has been
                    // deleted or inserted yet at this point.
                    if (drList == null || drList.Count() <= 0)
                    {
                        return "明细中找不到商品编号:" + detail.skuNo;
                    }

                    if (drList.Length != 0)
                    {
                        DataRow dr = drList[0];
                        GetUnit(drList[0]["ptypeid"].ToString(), dtProductUnit, new List<ParamCallBackDetail>() { detail });

                        List<GoodsBatchQuery> goodsBtachList = new List<GoodsBatchQuery>();
                        // Batch-tracked goods take their batches from GetGoodsBatchInfoList. Other
                        // goods get one entry with no batch number and the full WMS quantity, and
                        // carry production and expiry dates only when IsSetDate is on.
                        if (drList[0]["IfUseGoodsNum"].ToBoolean(false))
                        {
                            goodsBtachList = GetGoodsBatchInfoList(db, shopID, dr, "", billType.ToInt32IfNull(0), detail);
                        }
                        else
                        {
                            goodsBtachList.Add(new GoodsBatchQuery() { JobNumber = "", OutFactoryDate = isSetDate ? detail.manufactureDate : "", UsefulEndDate = isSetDate ? detail.validityDate : "", ptypeId = dr["PtypeId"].ToString(), qty = detail.qty.ToDecimalIfNull(0) });
                        }
                        foreach (GoodsBatchQuery g in goodsBtachList)
                        {
                            if (dr["IfUseGoodsNum"].ToBoolean(false))
                            {
                                // When a batch carries a different quantity than the WMS line, the
                                // detail is restated in the base unit with that batch's quantity
                                // and GetUnit runs again. For example, WMS qty 10 over batches of
                                // 6 and 4 yields rows of 6 and 4. The change stays on detail,
                                // which the caller's param shares.
                                if (!g.qty.Equals(detail.qty.ToDecimalIfNull(0)))
                                {
                                    detail.qty = g.qty.ToString();
                                    detail.assQty = g.qty.ToString();
                                    detail.assUnit = detail.unit;
                                    detail.unitRate = "1";
                                    GetUnit(drList[0]["ptypeid"].ToString(), dtProductUnit, new List<ParamCallBackDetail>() { detail });
                                }
                                // isCheckBatch latches to false: once any batch reports
                                // productIsUpdate it stays false. Posting is later refused when
                                // this ends up false.
                                isCheckBatch = g.productIsUpdate ? false : isCheckBatch;
                            }

                            // Writes one output row per batch. Line fields such as FromBillid,
                            // BackItemId and CargoId are copied from the matched ERP line, so
                            // several WMS lines may map onto the same ERP line.
                            DataRow drNew = dtDetailTmp.NewRow();
                            drNew["PTypeId"] = dr["PTypeId"];
                            drNew["Comment"] = OrderImportUtil.SubOrderCommentLength(strRemark, 255);
                            if (drList[0]["IfSerial"].ToBoolean(false))
                            {
                                drNew["Serial"] = GetSerial(db, 1, detail.serialNo, g, dr["STypeId"].ToString());
                                // The serial lookup can also report a product change, which
                                // latches isCheckBatch to false just as the batch check does.
                                isCheckBatch = g.productIsUpdate ? false : isCheckBatch;
                            }
                            else
                            {
                                drNew["Serial"] = "";
                            }
                            drNew["BackItemId"] = dr["BackItemId"];
                            drNew["CargoId"] = dr["CargoId"];
                            drNew["ItemId"] = dr["ItemId"];
                            drNew["IsCombined"] = dr["IsCombined"];
                            drNew["NQty"] = dr["NQty"];
                            drNew["UnitRate"] = dr["UnitRate"];
                            // NQty becomes the signed quantity divided by the ERP line's UnitRate,
                            // kept to 4 decimal places. An outbound qty of 10 with UnitRate 4
                            // gives -2.5. A zero UnitRate keeps the ERP line's NQty.
                            if (Math.Abs(drNew["Qty"].ToDecimalIfNull(0)) != detail.qty.ToDecimalIfNull(0) && dr["UnitRate"].ToDecimalIfNull(0) != 0)
                            {
                                drNew["NQty"] = ((inOrOut == 2 ? -detail.qty.ToDecimalIfNull(0) : detail.qty.ToDecimalIfNull(0)) / dr["UnitRate"].ToDecimalIfNull(0)).ToKeepDecimalPlaces(4, false);
                            }
                            // Outbound bills (inOrOut 2) store negative quantities and inbound
                            // bills store positive ones.
                            drNew["Qty"] = inOrOut == 2 ? -detail.qty.ToDecimalIfNull(0) : detail.qty.ToDecimalIfNull(0);
                            drNew["GoodsNumber"] = g.JobNumber;
                            drNew["ProduceDate"] = g.OutFactoryDate;
                            drNew["ValidDate"] = g.UsefulEndDate;
                            drNew["FromBillid"] = dr["FromBillid"];
                            drNew["ShowOrder"] = 0;
                            dtDetailTmp.Rows.Add(drNew);

                            dQty += detail.qty.ToDecimalIfNull(0);
                        }
                    }
                }

                // This throw is caught by the catch below and returned as a message, so the caller
                // treats it as a failed rewrite rather than code -2.
                if (dtDetailTmp == null || dtDetailTmp.Rows.Count == 0)
                {
                    throw new WMSException(-2, "组装明细错误");
                }
                SetTabelShowOrder(dtDetailTmp, "ShowOrder");
                //可用数反扣减
                DelDraftQTY(db, dtDetail.Rows[0]["BillNumberId"].ToInt32IfNull(0), billType.ToInt32IfNull(0));

                // Removes every old line of the bill, not only the matched ones, so ERP lines
                // without a WMS counterpart do not return.
                db.ExecSQL($"delete lendbill where BillNumberID = {dtDetail.Rows[0]["BillNumberId"]};");

                db.AddInParam("BillNumberID", dtDetail.Rows[0]["BillNumberId"].ToInt32IfNull(0));
                db.AddInParam("BillType", billType.ToInt32IfNull(0));
                db.AddInParam("StypeId", dtDetail.Rows[0]["StypeId"].ToString());
                // The rebuilt rows go in as a table-valued parameter of type TbType_LendBorrow,
                // matching the schema read at the start.
                db.AddInParam("tb", SqlDbType.Structured, "TbType_LendBorrow", dtDetailTmp);
                db.ExecProc("Gp_InsertLendBillDT");
                bool isBillDate = IsBillDate(param.RaldalinConfig.ExtInfo);
                db.AddInParam("BillCode", param.ERPBillNo);
                // Sets totalqty to the summed quantity. BillDate is overwritten with the WMS
                // billDate, with DateTime.Now passed as the fallback, unless the IsBillDate option
                // keeps the ERP date.
                db.ExecSQL($"update LendIndex set  totalqty = {dQty}{(isBillDate ? "" : ",BillDate='" + param.billDate.ToDateStr(DateTime.Now) + "'")} where billtype = {billType} and Billcode = @BillCode;");
            }
            catch (Exception ex)
            {
                // Any exception, SQL errors included, becomes a message; the caller then throws
                // with code -1 and rolls back the transaction.
                return "修改单据明细出错：" + ex.Message;
            }
            return "";
        }
    }
}
