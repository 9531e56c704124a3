/*
 * Turns WMS callbacks into ERP documents for overflow (surplus) reports, production material
 * returns, finished-goods receipts, other inbound bills, sales orders and sales outbound bills.
 * Each handler takes or looks up the ERP bill number, writes the document inside one db
 * transaction, commits, and only then may post it with Order.BackToPass outside that transaction.
 * Failures before the commit roll back and surface as WMSException. Posting failures after the
 * commit are reported with StopCallBack and the bill number, because the document already exists.
 * In the handlers that check for it, error code -999 from the add routine commits the write anyway
 * and stops the callback. The overflow and other-inbound handlers write detail rows in pages of
 * 50, and the overflow handler first gathers ERP products and fallback cost prices for those
 * pages.
 */
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using System.Data;
using System.Data.SqlClient;

using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Model.APIParam;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;


namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V130
{
    public partial class WMS : IWMS
    {
        #region 溢余

        #region 添加报溢单回调
        /// <summary>
        /// 报溢单
        /// </summary>
        public override string ReportOverflowCallBack(IDataBase db, int shopID, ParamAddCallBack param, RaldalinUpOrderBase raldalinUpOrder)
        {
            // The caller's ERP bill number is used when given; otherwise it is looked up from the
            // WMS bill number, and every later step (duplicate check, master row, posting, return
            // value) uses this value.
            string strBillNumber = param.ERPBillNo;
            if (param.ERPBillNo.IsNullOrEmpty())
            {
                //获取EBSNO,先判断通知单号是否存在
                strBillNumber = GetBillNumber(db, shopID, param.WMSBillNo);
            }
            //检查通知单是否存在
            DataSet ds = GetOrderInfo(db, strBillNumber, OverflowBillType);
            // Any row for this bill number and OverflowBillType means the document was already
            // written, so the callback is stopped with StopCallBack and the existing number
            // instead of writing a second copy.
            if (ds != null && ds.Tables != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + strBillNumber, strBillNumber);
            }

            //配置表完善
            ParamConfig paramConfig = new ParamConfig();
            // The shop, storage and employee from the callback are resolved by GetErpConfig into
            // the ERP configuration on param; GetProductCostPrice reads its KTypeId, so this must
            // run first.
            paramConfig.shopId = shopID;
            paramConfig.storageNo = param.storageNo;
            paramConfig.empNo = param.empNo;
            param.raldalinConfigErp = GetErpConfig(db, paramConfig, param.RaldalinConfig);

            List<RaldalinProductRelations> raldalinProductList;
            Dictionary<string, decimal> priceDic;
            // Products and fallback cost prices are gathered before the transaction opens, so a
            // missing product throws here while nothing has been written yet.
            this.GetProductCostPrice(db, shopID, param, out raldalinProductList, out priceDic);


            #region 添加报溢单

            try
            {
                // The master row and all detail pages share one transaction, so a failure on any
                // page leaves no partial document.
                db.BeginTransaction();

                //先添加master单据
                int masterId = AddReportInfo(db, param, strBillNumber, OverflowBillType);
                // AddReportInfo signals failure with -1 rather than by throwing.
                if (masterId == -1)
                {
                    throw new WMSException(-2, "添加报溢单信息失败！");
                }
                string strResult = "";

                //添加到子单据
                int rows = param.detail.Count;
                // Above 50 rows the details are written in pages of 50; 50 or fewer, including
                // none, go through a single AddReportDetail call.
                if (rows > 50)
                {
                    int startIndex = 1;
                    int pageSize = 50;
                    List<ParamCallBackDetail> list = param.detail;
                    do
                    {
                        // With 120 rows, startIndex 1, 2 and 3 take rows 0-49, 50-99 and 100-119;
                        // then (4-1)*50 = 150 is not below 120 and the loop ends.
                        var item = list.Skip((startIndex - 1) * pageSize).Take(pageSize).ToList();

                        if (item == null || !item.Any())
                        {
                            break;
                        }

                        // AddReportDetail reads its rows from param.detail, so each page is
                        // swapped in; afterwards param.detail holds the last page written, not the
                        // full list.
                        param.detail = item;
                        strResult = AddReportDetail(db, masterId, shopID, param, OverflowBillType, raldalinProductList, priceDic);
                        // A non-empty result is an error message: the remaining pages are skipped
                        // and the message is thrown below, which rolls everything back.
                        if (!string.IsNullOrWhiteSpace(strResult))
                        {
                            break;
                        }
                        startIndex++;
                    } while ((startIndex - 1) * pageSize < rows);
                }
                else
                {
                    strResult = AddReportDetail(db, masterId, shopID, param, OverflowBillType, raldalinProductList, priceDic);
                }


                if (!string.IsNullOrEmpty(strResult))
                {
                    throw new WMSException(-2, strResult);
                }
                db.CommitTransaction();
            }
            catch (WMSException ex)
            {
                // Both catches roll back and rethrow; a WMSException keeps its code and any other
                // exception is rethrown as is, not wrapped.
                db.RollbackTransaction();
                throw ex;
            }
            catch (Exception e)
            {
                db.RollbackTransaction();
                throw e;
            }
            #endregion

            #region 报溢单的过账
            // Exceptions other than WMSException from posting are not caught here and propagate
            // unchanged.
            try
            {
                // Posting runs only when isDraft is "2" and only after the commit, so a posting
                // failure cannot undo the saved document.
                if (param.isDraft == "2")
                {
                    new Order().BackToPass(db, strBillNumber, OverflowBillType, param.RaldalinConfig.NotVerifyCode);
                }
            }
            catch (WMSException e)
            {
                // A message containing 未找到单据 ("document not found") becomes code -1, asking for
                // the push to be repeated; any other posting failure stops the callback with the
                // bill number, since the document is already saved.
                if (e.Message.Contains("未找到单据"))
                {
                    throw new WMSException(-1, "过账时未找到单据，请重新推送。");
                }
                throw new WMSException(StopCallBack, "已处理单据,但过账失败。" + e.Message, strBillNumber);
            }
            #endregion

            // The number resolved at the start is returned whether or not posting ran.
            return strBillNumber;
        }

        /// <summary>
        /// Walks param.detail in pages of 50 and loads the ERP products for each page's skuNo
        /// values into raldalinProductList. For rows whose price or total is 0 or less, it records
        /// an ERP cost price in priceDic. param.raldalinConfigErp must already be set, because its
        /// KTypeId is read; an empty detail list returns both outputs empty.
        /// </summary>
        public virtual void GetProductCostPrice(IDataBase db, int shopID, ParamAddCallBack param, out List<RaldalinProductRelations> raldalinProductList, out Dictionary<string, decimal> priceDic)
        {
            IProduct iProduct = SyncFactory.GetProduct(shopID.ToString());
            Order o = new Order();
            decimal AssQuantityChange = 0;
            raldalinProductList = new List<RaldalinProductRelations>();
            priceDic = new Dictionary<string, decimal>();

            #region 先获取报溢单成本价
            int startIndex = 1;
            int pageSize = 50;
            List<ParamCallBackDetail> list = param.detail;
            do
            {
                // Page n covers rows (n-1)*50 to n*50-1, so 51 rows give one page of 50 and one of
                // 1.
                var item = list.Skip((startIndex - 1) * pageSize).Take(pageSize).ToList();

                if (item == null || !item.Any())
                {
                    break;
                }

                #region 先获取料号对应erp十进制编号、erp单位（转换前单位、转换后单位）获成本价
                // A page whose SKUs match no ERP product at all fails the whole callback; partial
                // matches pass here and are caught per row below.
                List<RaldalinProductRelations> Products = iProduct.GetErpProductByEcNo(db, shopID, item.Select(p => p.skuNo).ToList());
                if (Products == null || Products.Count == 0)
                {
                    throw new WMSException(-2, "获取ERP中找不到商品信息");
                }

                // Products accumulate across pages, and the per-row lookup below searches this
                // whole list.
                raldalinProductList.AddRange(Products);

                foreach (var record in item)
                {
                    // Rows with a positive price and total keep their own values and get no
                    // dictionary entry; only the others need an ERP cost price.
                    if (record.price.ToDecimalIfNull(0M) <= 0 || record.total.ToDecimalIfNull(0M) <= 0)
                    {
                        var product = raldalinProductList.Where(p => p.ErpProductNo == record.skuNo)?.FirstOrDefault();
                        if (product == null)
                        {
                            throw new WMSException(-2, "ERP中找不到商品编号:" + record.skuNo);
                        }
                        // The quantity passed is assQty, and the last argument is 1 when the row's
                        // unit differs from its assUnit, otherwise 0.
                        AssQuantityChange = o.GetPtypeCostPrice(db, product.ERPType, record.assQty.ToDecimalIfNull(0M)
                            , param.raldalinConfigErp.KTypeId, product.CostMode, record.unit != record.assUnit ? 1 : 0);

                        // The key joins ERPType, assUnit, KTypeId and CostMode; when rows repeat a
                        // key, the first computed price is kept and later ones are discarded.
                        if (!priceDic.ContainsKey(product.ERPType + record.assUnit + param.raldalinConfigErp.KTypeId + product.CostMode))
                        {
                            priceDic.Add(product.ERPType + record.assUnit + param.raldalinConfigErp.KTypeId + product.CostMode, AssQuantityChange);
                        }
                    }

                }

                #endregion

                startIndex++;
            } while ((startIndex - 1) * pageSize < param.detail.Count);
            #endregion

        }

        #endregion
        #endregion

        #region 生产退料

        #region 退料单
        /// <summary>
        /// 添加退料单
        /// </summary>
        /// <param name="param"></param>
        /// <param name="raldalinUpOrder"></param>
        /// <returns></returns>
        public override string TLDCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            // Only the add step is inside the transaction; posting happens after the commit in its
            // own try.
            try
            {
                db.BeginTransaction();

                // AddTLD reports failure either by returning false, mapped here to -1, or by
                // throwing.
                if (!AddTLD(db, param, raldalinUpOrder, shopID))
                {
                    throw new WMSException(-1, "生成退料单错误");
                }

                db.CommitTransaction();
            }
            catch (WMSException e)
            {
                // Code -999 commits whatever was written, marks the tracking record synced with
                // the error message, and stops the callback with the ERP bill number.
                if (e.ErrorCode == -999) //此单据错误无法修改
                {
                    db.CommitTransaction();
                    raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                    raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
                    raldalinUpOrder.Message = e.Message;
                    raldalinUpOrder.IsSync = 1;
                    throw new WMSException(StopCallBack, raldalinUpOrder.Message, param.ERPBillNo);
                }
                db.RollbackTransaction();
                // Other WMSExceptions are rebuilt with only their code and message; non-WMS
                // exceptions become code -2.
                throw new WMSException(e.ErrorCode, e.Message);
            }
            catch (Exception e)
            {
                db.RollbackTransaction();
                throw new WMSException(-2, e.Message);
            }
            // The tracking record is filled only after a successful commit; this overload never
            // calls UpdateUpOrder, so the caller saves it.
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;

            #region 过账
            try
            {
                // Whether to post is decided by IsBackToPass from isDraft, the shop and
                // TLDBillType, not by isDraft alone as in the overflow handler.
                if (IsBackToPass(db, param.isDraft, shopID, WMS.TLDBillType, 1))
                {
                    new Order().BackToPass(db, param.ERPBillNo, WMS.TLDBillType, param.RaldalinConfig.NotVerifyCode);
                }
            }
            catch (WMSException e)
            {
                // A posting failure after the commit stops the callback instead of asking for a
                // retry, because the bill already exists.
                throw new WMSException(StopCallBack, "已处理单据,但过账失败。" + e.Message, param.ERPBillNo);
            }
            #endregion

            // The bill number is taken from param as given; this handler does not look it up.
            return param.ERPBillNo;
        }
        #endregion
        #endregion

        #region 生产入库

        #region 完工入库单
        /// <summary>
        /// 添加完工入库
        /// </summary>
        /// <param name="param"></param>
        /// <param name="raldalinUpOrder"></param>
        /// <returns></returns>
        public override string WGRKDCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {

            // Same flow as TLDCallBack with AddWGRKD and WGRKDBillType: the add runs in a
            // transaction, -999 commits and stops, other errors roll back, then optional posting
            // follows.
            try
            {
                db.BeginTransaction();

                if (!AddWGRKD(db, param, raldalinUpOrder, shopID))
                {
                    throw new WMSException(-1, "生成完工入库单错误");
                }

                db.CommitTransaction();
            }
            catch (WMSException e)
            {
                if (e.ErrorCode == -999) //此单据错误无法修改
                {
                    db.CommitTransaction();
                    raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                    raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
                    raldalinUpOrder.Message = e.Message;
                    raldalinUpOrder.IsSync = 1;
                    throw new WMSException(StopCallBack, raldalinUpOrder.Message, param.ERPBillNo);
                }
                db.RollbackTransaction();
                throw new WMSException(e.ErrorCode, e.Message);
            }
            catch (Exception e)
            {
                db.RollbackTransaction();
                throw new WMSException(-2, e.Message);
            }
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;

            #region 过账
            try
            {
                // Posting depends on IsBackToPass for WGRKDBillType; its failure leaves the
                // committed receipt in place and stops the callback.
                if (IsBackToPass(db, param.isDraft, shopID, WMS.WGRKDBillType, 1))
                {
                    new Order().BackToPass(db, param.ERPBillNo, WMS.WGRKDBillType, param.RaldalinConfig.NotVerifyCode);
                }
            }
            catch (WMSException e)
            {
                throw new WMSException(StopCallBack, "已处理单据,但过账失败。" + e.Message, param.ERPBillNo);
            }
            #endregion

            return param.ERPBillNo;
        }
        #endregion
        #endregion

        #region 账表调整

        #region 添加其他入库单回调
        /// <summary>
        /// 添加其他入库单回调
        /// </summary>
        public override string AddOtherInBill(IDataBase db, int shopId, ParamAddCallBack param, RaldalinUpOrderBase raldalinUpOrder)
        {
            // Bill-number resolution and the duplicate check match ReportOverflowCallBack, here
            // against OtherInOrderVchtype.
            string strBillNumber = param.ERPBillNo;
            if (param.ERPBillNo.IsNullOrEmpty())
            {
                //获取EBSNO,先判断通知单号是否存在
                strBillNumber = GetBillNumber(db, shopId, param.WMSBillNo);
            }
            //检查通知单是否存在
            DataSet ds = GetOrderInfo(db, strBillNumber, OtherInOrderVchtype);
            if (ds != null && ds.Tables != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + strBillNumber, strBillNumber);
            }

            //配置表完善
            ParamConfig paramConfig = new ParamConfig();
            paramConfig.shopId = shopId;
            paramConfig.storageNo = param.storageNo;
            paramConfig.empNo = param.empNo;
            // Unlike the overflow handler, userNo also goes into the configuration lookup.
            paramConfig.userNo = param.userNo;

            param.raldalinConfigErp = GetErpConfig(db, paramConfig, param.RaldalinConfig);

            #region 添加其他入库单

            try
            {
                #region 获取日结日期

                // The gathering date comes from the configured BTypeId and the bill date; it is
                // read before the transaction begins and passed into the master row.
                string GatheringDate = HHOrderIndexHelper.GetGatheringDate(db, param.raldalinConfigErp.BTypeId, param.billDate);

                #endregion

                db.BeginTransaction();

                //先添加master单据
                int masterId = AddInfo(db, param, strBillNumber, OtherInOrderVchtype, GatheringDate);

                // AddInfo signals failure with -1.
                if (masterId == -1)
                {
                    throw new WMSException(-2, "添加其他入库单失败！");
                }
                string strResult = "";

                //添加到子单据
                int rows = param.detail.Count;
                // Paging mirrors the overflow handler: more than 50 rows go through AddDetail in
                // pages of 50, with param.detail swapped to each page and left holding the last
                // one.
                if (rows > 50)
                {
                    int startIndex = 1;
                    int pageSize = 50;
                    List<ParamCallBackDetail> list = param.detail;
                    do
                    {
                        var item = list.Skip((startIndex - 1) * pageSize).Take(pageSize).ToList();

                        if (item == null || !item.Any())
                        {
                            break;
                        }

                        param.detail = item;

                        strResult = AddDetail(db, masterId, shopId, param, OtherInOrderVchtype);

                        // The first error message stops the paging and is thrown below, rolling
                        // back the master row too.
                        if (!string.IsNullOrWhiteSpace(strResult))
                        {
                            break;
                        }
                        startIndex++;
                    } while ((startIndex - 1) * pageSize < rows);
                }
                else
                {
                    strResult = AddDetail(db, masterId, shopId, param, OtherInOrderVchtype);
                }

                if (!string.IsNullOrEmpty(strResult))
                {
                    throw new WMSException(-2, strResult);
                }
                db.CommitTransaction();
            }
            catch (WMSException e)
            {
                db.RollbackTransaction();
                throw e;
            }
            catch (Exception e)
            {
                db.RollbackTransaction();
                throw e;
            }
            #endregion

            #region 其他入库单的过账
            try
            {
                // Posting runs only for isDraft "2"; a not-found result asks for a re-push with
                // -1, and any other WMSException stops the callback with the saved number.
                if (param.isDraft == "2")
                {
                    new Order().BackToPass(db, strBillNumber, OtherInOrderVchtype, param.RaldalinConfig.NotVerifyCode);
                }
            }
            catch (WMSException e)
            {
                if (e.Message.Contains("未找到单据"))
                {
                    throw new WMSException(-1, "过账时未找到单据，请重新推送。");
                }
                throw new WMSException(StopCallBack, "已处理单据,但过账失败。" + e.Message, strBillNumber);
            }
            #endregion

            // The tracking record is filled only when the write and any posting both succeeded; on
            // those errors it is left untouched.
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            raldalinUpOrder.CallBackErpNewOrderNo = strBillNumber;
            return strBillNumber;
        }
        #endregion
        #endregion

        #region 销售

        #region 添加销售订单回调

        /// <summary>
        /// Entry point that builds its own tracking record and saves it. Both SaleOrderCallBack
        /// overloads lock _lockSaleOrder, so only one runs at a time for callers sharing that lock
        /// object.
        /// </summary>
        public override string SaleOrderCallBack(IDataBase db, int shopID, ParamCallBack param)
        {
            lock (_lockSaleOrder)
            {

                // Both bill numbers are required here, though the ERP number actually used comes
                // from GetBillNumber below.
                if (string.IsNullOrEmpty(param.ERPBillNo) || string.IsNullOrEmpty(param.WMSBillNo))
                {
                    throw new WMSException(-2, "请传入单号信息");
                }
                // The tracking record starts as a push-order callback in the document-creation
                // state and is saved through UpdateUpOrder once the posting outcome is known.
                RaldalinUpOrderBase raldalinUpOrder = CallBackGetRaldalinUpOrder(shopID, param, EnumUpOrderType.CallBackPushOrder, EnumUpOrderStatus.CallBackDocumentCreation);

                string strBillNumber = GetBillNumber(db, shopID, param.WMSBillNo);

                try
                {
                    db.BeginTransaction();
                    string retOrderNo = "0";
                    if (!AddErpSalesOrder(db, param, raldalinUpOrder, strBillNumber, shopID, out retOrderNo))
                    {
                        throw new WMSException(-1, "生成销售单错误");
                    }

                    db.CommitTransaction();
                }
                catch (WMSException e)
                {
                    // On -999 the write is committed and the callback stopped; the exception
                    // carries param.ERPBillNo while the record keeps strBillNumber.
                    if (e.ErrorCode == -999)
                    {
                        db.CommitTransaction();
                        raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                        raldalinUpOrder.CallBackErpNewOrderNo = strBillNumber;
                        raldalinUpOrder.Message = e.Message;
                        raldalinUpOrder.IsSync = 1;
                        throw new WMSException(StopCallBack, raldalinUpOrder.Message, param.ERPBillNo);
                    }
                    db.RollbackTransaction();
                    throw new WMSException(e.ErrorCode, e.Message);
                }
                catch (Exception e)
                {
                    db.RollbackTransaction();
                    throw new WMSException(-2, e.Message);
                }
                raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                raldalinUpOrder.CallBackErpNewOrderNo = strBillNumber;

                #region 到账
                try
                {
                    // The posting check receives type 8, while the posting itself uses
                    // SalenVchtype.
                    if (IsBackToPass(db, param.isDraft, shopID, 8, 2))
                    {
                        new Order().BackToPass(db, strBillNumber, SalenVchtype, param.RaldalinConfig.NotVerifyCode);
                    }
                }
                catch (WMSException e)
                {
                    // The posting failure is stored on the record and saved before stopping, so
                    // the record shows the bill exists but is unposted.
                    string msg = "已生成单据:" + strBillNumber + ",但过账失败。" + e.Message;
                    raldalinUpOrder.Message = msg;
                    UpdateUpOrder(db, raldalinUpOrder, 2);
                    throw new WMSException(StopCallBack, msg, strBillNumber);
                }

                // Only the fully successful path marks the record synced and saves it.
                raldalinUpOrder.IsSync = 1;
                UpdateUpOrder(db, raldalinUpOrder, 2);
                #endregion
                return strBillNumber;
            }
        }

        /// <summary>
        /// Variant for callers that already hold a tracking record: no bill-number validation, no
        /// record creation and no UpdateUpOrder call, so the caller saves the record.
        /// </summary>
        public override string SaleOrderCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            lock (_lockSaleOrder)
            {
                string strBillNumber = GetBillNumber(db, shopID, param.WMSBillNo);

                try
                {
                    db.BeginTransaction();
                    string retOrderNo = "0";
                    if (!AddErpSalesOrder(db, param, raldalinUpOrder, strBillNumber, shopID, out retOrderNo))
                    {
                        throw new WMSException(-1, "生成销售单错误");
                    }

                    db.CommitTransaction();
                }
                catch (WMSException e)
                {
                    if (e.ErrorCode == -999)
                    {
                        db.CommitTransaction();
                        raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                        raldalinUpOrder.CallBackErpNewOrderNo = strBillNumber;
                        raldalinUpOrder.Message = e.Message;
                        raldalinUpOrder.IsSync = 1;
                        // Here the stop carries strBillNumber, not param.ERPBillNo.
                        throw new WMSException(StopCallBack, raldalinUpOrder.Message, strBillNumber);
                    }
                    db.RollbackTransaction();
                    throw new WMSException(e.ErrorCode, e.Message);
                }
                catch (Exception e)
                {
                    db.RollbackTransaction();
                    throw new WMSException(-2, e.Message);
                }
                raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                raldalinUpOrder.CallBackErpNewOrderNo = strBillNumber;

                #region 到账
                try
                {
                    if (IsBackToPass(db, param.isDraft, shopID, 8, 2))
                    {
                        new Order().BackToPass(db, strBillNumber, SalenVchtype, param.RaldalinConfig.NotVerifyCode);
                    }
                }
                catch (WMSException e)
                {
                    string msg = "已生成单据:" + strBillNumber + ",但过账失败。" + e.Message;
                    // The message is not written to the record; the caller sees it only in the
                    // exception.
                    throw new WMSException(StopCallBack, msg, strBillNumber);
                }
                #endregion
                return strBillNumber;
            }
        }

        /// <summary>
        /// Sales outbound entry point; unlike the sales order handlers it takes no lock, and it
        /// first rejects WMS bills that already produced a document.
        /// </summary>
        public override string SaleWarehouseCallBack(IDataBase db, int shopID, ParamCallBack param)
        {
            if (string.IsNullOrEmpty(param.ERPBillNo) || string.IsNullOrEmpty(param.WMSBillNo))
            {
                throw new WMSException(-2, "请传入单号信息");
            }
            RaldalinUpOrderBase raldalinUpOrder = CallBackGetRaldalinUpOrder(shopID, param, EnumUpOrderType.CallBackIssueOrder, EnumUpOrderStatus.CallBackDocumentCreation);

            //销售出库过账验证
            string temp = IsExitByWMSNumber(db, param.WMSBillNo, shopID, 2);
            // A non-blank result from IsExitByWMSNumber is treated as an existing bill; it is
            // saved on the record and stops the callback with that number.
            if (!temp.IsNullOrWhiteSpace())
            {
                raldalinUpOrder.Message = "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + temp;
                UpdateUpOrder(db, raldalinUpOrder, 2);
                throw new WMSException(StopCallBack, raldalinUpOrder.Message, temp);
            }

            try
            {
                db.BeginTransaction();
                if (!AddErpSale(db, param, raldalinUpOrder, shopID))
                {
                    throw new WMSException(-2, "生成销售单错误");
                }
                db.CommitTransaction();
            }
            catch (WMSException e)
            {
                // -999 commits the write and other codes roll back, but both paths save the record
                // and rethrow with the original error code, so -999 reaches the caller as -999
                // rather than StopCallBack, and IsSync stays unset.
                if (e.ErrorCode == -999) //此单据错误无法修改
                {
                    db.CommitTransaction();
                    raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                    raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
                    raldalinUpOrder.Message = e.Message;
                }
                else
                {
                    db.RollbackTransaction();
                    raldalinUpOrder.Message = "单据回调失败。" + e.Message;
                }
                UpdateUpOrder(db, raldalinUpOrder, 2);
                throw new WMSException(e.ErrorCode, raldalinUpOrder.Message);
            }
            catch (Exception e)
            {
                db.RollbackTransaction();
                raldalinUpOrder.Message = "单据回调失败。" + e.Message;
                UpdateUpOrder(db, raldalinUpOrder, 2);
                throw new WMSException(-2, raldalinUpOrder.Message);
            }
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;

            #region 到账
            try
            {
                // The decision and the posting both use SalenVchtype here.
                if (IsBackToPass(db, param.isDraft, shopID, SalenVchtype, 2))
                {
                    new Order().BackToPass(db, param.ERPBillNo, WMS.SalenVchtype, param.RaldalinConfig.NotVerifyCode);
                }
            }
            catch (WMSException e)
            {
                // The posting failure is saved on the record before the callback is stopped with
                // the ERP bill number.
                string msg = "已处理单据,但过账失败。" + e.Message;
                raldalinUpOrder.Message = msg;
                UpdateUpOrder(db, raldalinUpOrder, 2);
                throw new WMSException(StopCallBack, msg, param.ERPBillNo);
            }

            // The record is marked synced and saved only after the write and any posting
            // succeeded.
            raldalinUpOrder.IsSync = 1;
            UpdateUpOrder(db, raldalinUpOrder, 2);
            #endregion
            return param.ERPBillNo;
        }


        /// <summary>
        /// Caller-supplied record variant following the TLDCallBack pattern with AddErpSale; it
        /// skips the duplicate check and saves nothing itself.
        /// </summary>
        public override string SaleWarehouseCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            try
            {
                db.BeginTransaction();
                if (!AddErpSale(db, param, raldalinUpOrder, shopID))
                {
                    throw new WMSException(-2, "生成销售单错误");
                }
                db.CommitTransaction();
            }
            catch (WMSException e)
            {
                if (e.ErrorCode == -999) //此单据错误无法修改
                {
                    db.CommitTransaction();
                    raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                    raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
                    raldalinUpOrder.Message = e.Message;
                    raldalinUpOrder.IsSync = 1;
                    throw new WMSException(StopCallBack, raldalinUpOrder.Message, param.ERPBillNo);
                }
                db.RollbackTransaction();
                throw new WMSException(e.ErrorCode, e.Message);
            }
            catch (Exception e)
            {
                db.RollbackTransaction();
                throw new WMSException(-2, e.Message);
            }
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;

            #region 到账
            try
            {
                if (IsBackToPass(db, param.isDraft, shopID, SalenVchtype, 2))
                {
                    new Order().BackToPass(db, param.ERPBillNo, WMS.SalenVchtype, param.RaldalinConfig.NotVerifyCode);
                }
            }
            catch (WMSException e)
            {
                throw new WMSException(StopCallBack, "已处理单据,但过账失败。" + e.Message, param.ERPBillNo);
            }
            #endregion
            return param.ERPBillNo;
        }
        #endregion

        #endregion
    }
}
