/*
 * Creates ERP documents from WMS callbacks: finished-goods split/assembly bills, sales exchange
 * bills and stock-count bills. The two callback methods share one flow. They open a transaction,
 * create the bill through an Add… method, commit, store the WMS and ERP numbers on the upload
 * order, then post the bill only if IsBackToPass and a Check…ToPass test both agree.
 * AddInventoryBill rejects a WMS number that is already mapped, gets a count tag from
 * p_hh_AddOneCheckTag and builds the bill number. It then calls addInventoryDetail and writes a
 * success or failure log row through RaldalinUpInOrderDal. addInventoryDetail merges duplicate
 * lines and adds their quantities to existing checkedcount rows or packs them into delimited
 * strings, which it passes to SaveCheckedCount.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V130
{
    public partial class WMS : IWMS
    {

        #region 成品拆分
        /// <summary>
        /// 成品拆分
        /// </summary>
        /// <returns>ERP成品拆分编号</returns>
        public override string DisAndAssOrderCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param, int orderType)
        {
            // Creation has its own transaction, and posting starts only after the commit, so a
            // failed posting never rolls back the created bill.
            try
            {
                db.BeginTransaction();

                if (!AddDisAndAssOrder(db, param, raldalinUpOrder, shopID, orderType))
                {
                    throw new WMSException((int)ERP_RESULT.CreateBillError, "生成组装单错误");
                }
                db.CommitTransaction();
            }
            catch (WMSException ex)
            {
                // Error code -999 commits instead of rolling back. It marks the upload order
                // synced (IsSync = 1) with both numbers and the message, then throws StopCallBack
                // carrying the ERP bill number.
                if (ex.ErrorCode == -999)
                {
                    db.CommitTransaction();
                    raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                    raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
                    raldalinUpOrder.Message = ex.Message;
                    raldalinUpOrder.IsSync = 1;
                    throw new WMSException(StopCallBack, raldalinUpOrder.Message, param.ERPBillNo);
                }
                // Any other WMSException discards the partial work and is rethrown with the same
                // code and message.
                db.RollbackTransaction();
                throw new WMSException(ex.ErrorCode, ex.Message);

            }
            catch (Exception ex)
            {
                // Exceptions that are not WMSException are rolled back and reported as
                // ERP_RESULT.UnKnow, keeping the original message.
                db.RollbackTransaction();
                throw new WMSException((int)ERP_RESULT.UnKnow, ex.Message);
            }
            // Reached only after a successful commit. The numbers are stored before posting is
            // tried, so they remain set even if posting throws.
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;

            //过账
            try
            {
                // Posting has two gates: IsBackToPass, which looks at the draft flag and document
                // type, then CheckDisAndAssOrderToPass on the new bill. BackToPass runs only when
                // both return true.
                var isPass = IsBackToPass(db, param.isDraft, shopID, DisAndAssVchtype, orderType);
                if (isPass)
                {
                    isPass = CheckDisAndAssOrderToPass(db, shopID, param.ERPBillNo, DisAndAssVchtype, orderType);
                }
                if (isPass)
                {
                    new Order().BackToPass(db, param.ERPBillNo, DisAndAssVchtype, param.RaldalinConfig.NotVerifyCode);
                }
            }
            catch (WMSException ex)
            {
                // A posting failure becomes StopCallBack with the ERP bill number and a message
                // saying the bill was handled but not posted; the bill itself stays committed.
                throw new WMSException(StopCallBack, "已处理单据,但过账失败。" + ex.Message, param.ERPBillNo);
            }
            // The ERP number is returned whether or not posting happened.
            return param.ERPBillNo;
        }
        #endregion

        #region 商品换货（销售）
        /// <summary>
        /// Follows DisAndAssOrderCallBack with SaleGoodsExchangeType, except that there is no -999
        /// case and a posting failure keeps its original error code instead of becoming
        /// StopCallBack.
        /// </summary>
        public override string SaleGoodsExchangeCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param, int orderType)
        {
            try
            {
                db.BeginTransaction();

                if (!AddSaleGoodsExchangeOrder(db, param, raldalinUpOrder, shopID, orderType))
                {
                    throw new WMSException((int)ERP_RESULT.CreateBillError, "生成销售换货单错误");
                }
                db.CommitTransaction();
            }
            catch (WMSException ex)
            {
                // Every WMSException rolls back here and is rethrown with a prefix marking a
                // failed callback.
                db.RollbackTransaction();
                throw new WMSException(ex.ErrorCode, "单据回调失败。" + ex.Message);
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                throw new WMSException((int)ERP_RESULT.UnKnow, ex.Message);
            }
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;

            //过账
            try
            {
                var isPass = IsBackToPass(db, param.isDraft, shopID, SaleGoodsExchangeType, orderType);
                if (isPass)
                {
                    isPass = CheckSaleGoodsExchangeToPass(db, shopID, param.ERPBillNo, SaleGoodsExchangeType, orderType);
                }
                if (isPass)
                {
                    new Order().BackToPass(db, param.ERPBillNo, SaleGoodsExchangeType, param.RaldalinConfig.NotVerifyCode);
                }
            }
            catch (WMSException ex)
            {
                // The original error code is kept, so the caller sees why posting failed rather
                // than a stop signal.
                throw new WMSException(ex.ErrorCode, "已处理单据,但过账失败。" + ex.Message, param.ERPBillNo);
            }

            return param.ERPBillNo;
        }
        #endregion

        #region 生成盘点单
        public override string AddInventoryBill(IDataBase db, int shopId, ParamInventoryBill param, RaldalinConfig cfg)
        {
            // Duplicate guard: if the WMS number already maps to an ERP bill (lookup flag 1),
            // StopCallBack is thrown with that existing number, so a repeated call creates no
            // second count.
            string ERPBillNo = IsExitByWMSNumber(db, param.WMSBillNo, shopId, 1);
            if (!ERPBillNo.IsNullOrWhiteSpace())
            {

                throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + ERPBillNo, ERPBillNo);
            }

            ParamConfig config = new ParamConfig();
            config.shopId = shopId;
            config.storageNo = param.storageNo;
            config.empNo = param.empNo;

            // The resolved KTypeId and ETypeId scope both the new count tag and the later
            // checkedcount query in addInventoryDetail.
            RaldalinConfigErp ErpCfg = GetErpConfig(db, config, cfg);

            #region 获取新盘点单号

            string strbilldate = param.billDate;
            //转换成系统日期格式
            DateTime dtBilldate = new DateTime();
            // billDate is converted with new DateTime() as the fallback and formatted as
            // yyyy-MM-dd. That text goes to the procedure and into the bill number.
            dtBilldate = strbilldate.ToDateTimeIfNull(dtBilldate);
            string strbilldateF = dtBilldate.ToString("yyyy-MM-dd");
            // updatetag goes in as 0 and mode as 1; after p_hh_AddOneCheckTag runs, updatetag is
            // read back as the new count tag.
            db.AddInOutParam("updatetag", DbType.Int32, SalenVchtype, 0);
            db.AddInOutParam("mode", DbType.Int32, SalenVchtype, 1);
            db.AddInParam("ktypeid", ErpCfg.KTypeId);
            db.AddInOutParam("date", DbType.String, 4000, strbilldateF);
            db.AddInParam("etypeid", ErpCfg.ETypeId);
            db.AddReturnParam();
            db.ExecProc("p_hh_AddOneCheckTag");

            int updatetag = db.GetOutParamValue<int>("updatetag");
            // A tag of 0 means the procedure created no count, so nothing further is attempted.
            if (updatetag == 0)
            {
                throw new WMSException((int)ERP_RESULT.UnKnow, "创建盘点单失败。");
            }

            // The number is "PDD-", the formatted date and the tag's absolute value. For example,
            // tag -37 and tag 37 both end in "-37".
            var newBillNo = "PDD-" + strbilldateF + "-" + Math.Abs(updatetag);

            #endregion

            RaldalinUpInOrderDal ERPDal = new RaldalinUpInOrderDal();
            // The header fields are filled inside the try so the WMSException handler can log a
            // failure row with the same header data.
            RaldalinUpInOrder ERPModel = new RaldalinUpInOrder();

            try
            {
                ERPModel.ErpOrderNo = newBillNo;
                ERPModel.ThirdOrderNo = param.WMSBillNo;
                ERPModel.BillCreateTime = param.billDate.ToDateTimeIfNull(new DateTime());
                ERPModel.BillUpdateTime = param.billDate.ToDateTimeIfNull(new DateTime());
                ERPModel.ErpOrderState = "F";
                ERPModel.ShopId = shopId;
                ERPModel.ErpOrderType = ((int)ERP_VCHTYPE.CheckVouch).ToString();
                ERPModel.ErpOrderTypeName = HHOrderIndexHelper.UpOrderName(InventoryType.ToString());
                ERPModel.OriginalInfo = param.GetJsonByObj();

                bool addok = addInventoryDetail(db, shopId, updatetag, param, ErpCfg);

                if (addok)
                {
                    // On success one row is logged as Success, with the WMS number and the new
                    // bill number as callback numbers.
                    ERPModel.IsSync = (int)RaldalinCallBackState.Success;
                    ERPModel.CallBackOrderNo = param.WMSBillNo;
                    ERPModel.CallBackErpNewOrderNo = ERPModel.ErpOrderNo;
                    ERPDal.AddRaldalinUpInOrder(db, ERPModel);
                    return newBillNo;
                }
                else
                {
                    throw new WMSException((int)ERP_RESULT.CreateBillError, "添加盘点单失败");
                }
            }
            catch (WMSException ex)
            {
                // On failure a Fail row with empty callback numbers and the message is written
                // before rethrowing, so failed attempts are also recorded.
                ERPModel.CallBackOrderNo = "";
                ERPModel.CallBackErpNewOrderNo = "";
                ERPModel.IsSync = (int)RaldalinCallBackState.Fail;
                ERPModel.Message = ex.Message;
                ERPDal.AddRaldalinUpInOrder(db, ERPModel);
                throw new WMSException(ex.ErrorCode, ex.Message);
            }
            catch (Exception ex)
            {
                // Other exceptions are mapped to UnKnow without writing a log row.
                throw new WMSException((int)ERP_RESULT.UnKnow, ex.Message);
            }
        }
        #endregion

        #region 添加盘点单详情

        /// <summary>
        /// Either adds quantities to existing count rows or appends one entry per new row to
        /// parallel delimited strings, then hands both to SaveCheckedCount. It returns true or
        /// throws.
        /// </summary>
        protected virtual bool addInventoryDetail(IDataBase db, int shopId, int updatetag, ParamInventoryBill param, RaldalinConfigErp raldalinConfigErp)
        {
            #region 拼接商品数据
            // Each string gets one value plus detailSplitCode per new count line, so position n in
            // every string describes the same line. All of them must be appended together for each
            // line, or the columns fall out of step.
            string szptypeids = "";
            string szKWtypeids = "";
            string dQtys = "";
            string lCostModes = "";
            string Stockqtys = "";//盘点前库存
            string djobnumber = "";
            string doutfactory = "";
            string goodsBatchIDs = "";
            string total = "";
            string GOODSORDERIDs = "";

            string checkSideQtys = "";
            string pgholnqtys = "";
            string stockpgHolInqts = "";
            string pgholqtys = "";

            string issNews = "";
            string strsnmancodes = "";
            string strpgmancodes = "";
            string strkwmancodes = "";
            string dusefullife = "";
            string szSLtypeids = "";

            // y is the 1-based page number used by the paging loop below.
            var y = 1;
            
            IProduct dic = SyncFactory.GetProduct(shopId.ToString());
            List<RaldalinProductRelations> productRelations = new List<RaldalinProductRelations>();

            // Mappings are fetched once for the distinct SKUs. An empty result aborts before
            // anything is written.
            var skus = param.detail.Select(p => p.skuNo).Distinct().ToList();
            productRelations = dic.GetErpProductByEcNo(db, shopId, skus);
            if (productRelations == null || productRelations.Count == 0)
            {
                throw new WMSException((int)ERP_RESULT.UnKnow, "未找到商品信息");
            }
            #region 合并同商品、批次
            // Lines with the same SKU, unit, batch, validity and manufacture date are merged. The
            // first line of each group is kept and its qty and mqty are replaced by the group
            // sums, so lines of 3 and 5 become one line of 8. That first object inside
            // param.detail is changed in place.
            var compareList = param.detail.GroupBy(p => new { p.skuNo, p.munit, p.batchNumber, p.validityDate, p.manufactureDate });
            var inventoryBillDetailsList = new List<ParamInventoryBillDetail>();
            foreach (var item in compareList)
            {
                var compareModel = param.detail.Where(p => p.skuNo == item.Key.skuNo && p.munit == item.Key.munit && p.batchNumber == item.Key.batchNumber && p.validityDate == item.Key.validityDate && p.manufactureDate == item.Key.manufactureDate).ToList();
                if (compareModel != null && compareModel.Count > 0)
                {
                    var detailMoth = compareModel.First();
                    detailMoth.qty = compareModel.Sum(p => p.qty.ToDecimalIfNull(0)).ToString();
                    detailMoth.mqty = compareModel.Sum(p => p.mqty.ToDecimalIfNull(0)).ToString();
                    inventoryBillDetailsList.Add(detailMoth);
                }
            }
            #endregion

            #region 获取盘点商品的库存
            // Loads the rows already in checkedcount for this tag, employee and warehouse with a
            // non-empty PTypeID; single quotes in the ids are doubled before they are embedded.
            var goodsDt = db.GetDataTable(string.Format("select * from checkedcount where UpdateTag={0} and ETypeid='{1}' and KTypeID='{2}' and PTypeID<>''", updatetag, (raldalinConfigErp.ETypeId + "").Replace("'", "''"), (raldalinConfigErp.KTypeId + "").Replace("'", "''")));
            // dr counts the lines appended to the strings; while it stays 0, ip remains empty.
            var dr = 0;

            #endregion

            #endregion

            // Maps a checkedcount row Id to its new counted quantity for rows that already exist;
            // SaveCheckedCount receives it.
            var packWHlist = new Dictionary<int, decimal>();
            try
            {
                while (true)
                {
                    // Page y takes items (y-1)*20 to y*20-1. For 45 merged lines the pages hold
                    // 20, 20 and 5, and the fourth page is empty and ends the loop.
                    var detailList = inventoryBillDetailsList.Skip((y - 1) * 20).Take(20)?.ToList();
                    if (detailList == null || !detailList.Any()) break;
                    y += 1;
                    foreach (var item in detailList)
                    {
                        #region
                        // A merged line whose SKU has no mapping aborts the whole count and names
                        // that SKU.
                        var product = productRelations != null ? productRelations.FirstOrDefault(p => p.EcShopSkuNo == item.skuNo) : null;
                        if (product == null)
                        {
                            throw new WMSException((int)ERP_RESULT.UnKnow, "未找到编号:[" + item.skuNo + "]的商品信息");
                        }


                        DataRow goodsInfo = null;

                        var goodsOrderId = "0";
                        var batchNumber = item.batchNumber;//生产批次、批次
                        var manufactureDate = item.manufactureDate;//生成日期
                        var validityDate = item.validityDate;//有效期
                        var goodsBatch = "";

                        #region 查询商品库存同盘点单明细共用一个盘点单的存储位库存
                        if (goodsDt != null && goodsDt.Rows.Count > 0)
                        {
                            // The match uses tag, warehouse and the product's ERPType;
                            // batch-tracked products must also match batch number, validity date
                            // and manufacture date.
                            var exp = string.Format("UpdateTag={0} and KTypeID='{1}' and PTypeID='{2}'", updatetag, raldalinConfigErp.KTypeId, product.ERPType);
                            if (product.IsJobNumber == (int)IsJobNumber.YES)
                            {
                                exp += " and JobNumber='" + (batchNumber + "").Replace("'", "''") + "' and UsefulEndDate='" + (validityDate + "").Replace("'", "''") + "' and OutFactoryDate='" + (manufactureDate + "").Replace("'", "''") + "'";
                            }
                            var goodsRow = goodsDt.Select(exp).FirstOrDefault();
                            if (goodsRow != null && goodsRow["PtypeId"].IsNotNull())
                            {
                                // The WMS quantity is added to the already counted number, keyed
                                // by row Id. Merged lines that hit the same row Id add up.
                                var rowId = goodsRow["Id"].ToInt32IfNull(0);
                                // Example: row Id 12 with CheckedNumber 4 and item qty 3 becomes
                                // 7; a later line on row 12 with qty 2 makes it 9.
                                packWHlist[rowId] = item.qty.ToDecimalIfNull(0) + (packWHlist.ContainsKey(rowId) ? packWHlist[rowId] : goodsRow["CheckedNumber"].ToDecimalIfNull(0));
                                continue;//此与ERP的逻辑有关 如包装存的明细不能需要新增 而是将数量加到已增加的明细就可以了
                            }
                        }

                        #endregion
                        // From here the line becomes a new count row, and its storage-location id
                        // is always 0.
                        szptypeids += product.ErpProductID + detailSplitCode;
                        szKWtypeids += 0 + detailSplitCode;
                        lCostModes += product.CostMode + detailSplitCode;

                        #region 查询商品的库存
                        // Parameters left from earlier calls are cleared first. The stock query
                        // uses the bill date and operator "00000", and cmode is "JOB" only when
                        // IsJobNumber equals 1.
                        db.ClearParam();
                        db.AddInParam("goodsorderid", 0);
                        db.AddInParam("qty", 0);
                        db.AddInParam("cmode", product.IsJobNumber == 1 ? "JOB" : "");
                        db.AddInParam("szktypeid", raldalinConfigErp.KTypeId);
                        //szsltypeid 暂时不存在 放空
                        db.AddInParam("szsltypeid", "");
                        db.AddInParam("szkwtypeid", "");
                        db.AddInParam("szptypeid", product.ERPType);
                        db.AddInParam("goodsbatchid", "");
                        db.AddInParam("date", param.billDate.ToDateTimeIfNull(new DateTime()).ToString("yyyy-MM-dd"));
                        db.AddInParam("operator", "00000");

                        var dt = db.GetDataTableByProc("P_HH_QueryOneGoodsStocks");
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            // GetGoodsStocks picks the row for this item. Its stock is read from
                            // Qty or StockQty, whichever the result has, and its batch, dates,
                            // goods order id and batch id replace the WMS values.
                            goodsInfo = GetGoodsStocks(db, dt, product, raldalinConfigErp.KTypeId, item);
                            if (dt.Columns.Contains("Qty"))
                            {
                                Stockqtys += (goodsInfo["Qty"].ToDecimalIfNull(0).ToFormattedDecimal(false)) + detailSplitCode;
                            }
                            else
                            {
                                Stockqtys += (goodsInfo["StockQty"].ToDecimalIfNull(0).ToFormattedDecimal(false)) + detailSplitCode;
                            }
                            total += (goodsInfo["total"].ToDecimalIfNull(0).ToFormattedDecimal(false)) + detailSplitCode;

                            goodsOrderId = goodsInfo["GOODSORDERID"].ToString();
                            batchNumber = goodsInfo["JobNumber"].ToString();
                            validityDate = goodsInfo["UsefulEndDate"].ToString();
                            manufactureDate = goodsInfo["OutFactoryDate"].ToString();
                            goodsBatch = goodsInfo["GoodsBatchID"].ToString();
                            issNews += goodsInfo["IsNew"].ToString() + detailSplitCode;
                        }
                        else
                        {
                            // With no stock, zero stock and total are recorded. Batch-tracked
                            // products are flagged new (1) and get a batch id from
                            // p_hh_GetGoodsBatchID, keeping the WMS batch fields; other products
                            // are flagged 0 and their batch fields cleared.
                            Stockqtys += ("0.0000") + detailSplitCode;
                            total += ("0.00") + detailSplitCode;

                            if (product.IsJobNumber == (int)IsJobNumber.YES)
                            {
                                issNews += ("1") + detailSplitCode;
                                goodsBatch = p_hh_GetGoodsBatchID(db, product.ERPType, raldalinConfigErp.KTypeId, item);
                            }
                            else
                            {
                                issNews += ("0") + detailSplitCode;
                                batchNumber = "";
                                manufactureDate = "";
                                validityDate = "";
                            }
                        }
                        #endregion

                        // The counted quantity is the merged WMS qty. The side, holding and
                        // man-code columns get 0 for every line.
                        dQtys += item.qty.ToDecimalIfNull(0).ToFormattedDecimal(false) + detailSplitCode;
                        GOODSORDERIDs += goodsOrderId + detailSplitCode;
                        djobnumber += batchNumber + detailSplitCode;
                        doutfactory += manufactureDate + detailSplitCode;
                        goodsBatchIDs += goodsBatch + detailSplitCode;
                        checkSideQtys += ("0") + detailSplitCode;
                        pgholnqtys += ("0") + detailSplitCode;

                        stockpgHolInqts += ("0") + detailSplitCode;
                        pgholqtys += ("0") + detailSplitCode;

                        strsnmancodes += ("0") + detailSplitCode;
                        strpgmancodes += ("0") + detailSplitCode;
                        strkwmancodes += ("0") + detailSplitCode;

                        // The UsefulEndDate column takes the validity date resolved above, from
                        // the stock row or from the WMS line.
                        dusefullife += validityDate + detailSplitCode;

                        szSLtypeids += "" + detailSplitCode;
                        dr = dr + 1;

                        #endregion


                    }

                }
                // A guid is always created, even when dr is 0. It tags every row built into ip so
                // SaveCheckedCount can find this batch.
                var guid = Guid.NewGuid().ToString();
                var ip = "";
                if (dr > 0)
                {
                    guid = Guid.NewGuid().ToString();
                    // ip is one SQL batch of UNION ALL selects, each giving one row of (guid,
                    // procedure parameter name, delimited values). Single quotes are doubled only
                    // in strings built from product, batch or date data; the others hold numbers
                    // or constants.
                    ip = "select '" + guid + "','@szPtypeid','" + szptypeids.Replace("'", "''") + "' union all " +
                        " select '" + guid + "','@szKWtypeid','" + szKWtypeids + "' union all" +
                        " select '" + guid + "','@dQty','" + dQtys + "' union all" +
                        " select '" + guid + "','@lCostMode','" + lCostModes + "' union all" +
                        " select '" + guid + "','@StockQty','" + Stockqtys + "' union all" +
                        " select '" + guid + "','@JobNumber','" + djobnumber.Replace("'", "''") + "' union all" +
                        " select '" + guid + "','@OutFactoryDate','" + doutfactory.Replace("'", "''") + "' union all" +
                        " select '" + guid + "','@GoodsBatchID','" + goodsBatchIDs.Replace("'", "''") + "' union all" +
                        " select '" + guid + "','@TotaL','" + total + "' union all" +
                        " select '" + guid + "','@SqlGoodsOrderID','" + GOODSORDERIDs.Replace("'", "''") + "' union all" +
                        " select '" + guid + "','@checkSideQty','" + checkSideQtys + "' union all" +
                        " select '" + guid + "','@Sqlpgholnqty','" + pgholnqtys + "' union all" +
                        " select '" + guid + "','@SqlStockpgHolInqt','" + stockpgHolInqts + "' union all" +
                        " select '" + guid + "','@pgholqty','" + pgholqtys + "' union all" +
                        " select '" + guid + "','@sqlIsNew','" + issNews.Replace("'", "''") + "' union all " +
                        " select '" + guid + "','@sqlSnManCode','" + strsnmancodes + "' union all" +
                        " select '" + guid + "','@sqlPgManCode','" + strpgmancodes + "' union all" +
                        " select '" + guid + "','@sqlKwManCode','" + strkwmancodes + "' union all" +
                        " select '" + guid + "','@UsefulEndDate','" + dusefullife.Replace("'", "''") + "' union all" +
                        " select '" + guid + "','@szSLtypeid','" + szSLtypeids + "';";
                }

                // Called even when dr is 0, with an empty ip, so quantities collected in
                // packWHlist for existing rows are still passed on.
                SaveCheckedCount(db, ip, guid, updatetag, raldalinConfigErp, param.billDate, packWHlist);
            }
            catch (WMSException ex)
            {
                // WMSException keeps its code and message; other exceptions pass through unchanged
                // to AddInventoryBill, which maps them to UnKnow.
                throw new WMSException(ex.ErrorCode, ex.Message);
            }
            return true;
        }
        #endregion

    }
}
