/*
 * Writes bills into the ERP database from warehouse callbacks: a transfer bill built from a stored
 * transfer notice, and a stock-count bill built from a count result. For transfers,
 * AddTransBillOrder reads the stored in/out type for the ERP bill and may return early. Otherwise
 * it resolves both warehouses, then in one transaction calls AAddTransBill for the TransBill
 * header and AddTransDetail for the TransDetail rows and header totals, and afterwards may run the
 * back-to-pass step. AddInventoryBill gathers operator, products, an open count preparation and
 * prices (through GetPtypePrice), then writes the bill and its log row in one transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version.FZDERP;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Infrastructure.Log;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZDRP.V58
{
    public partial class WMS : Interface.IWMS
    {
        /// <summary>
        /// 新增出调通知单
        /// </summary> 
        /// <param name="param"></param>
        protected virtual string AddTransBillOrder(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, string newBillcode, ParamCallBack param, int orderType, List<RaldalinProductRelationsDetail> raldalinProductList, DataSet dataSet)
        {
            // The new bill's internal number comes from the clock: the format yields 4+2+2+2+2+2+4
            // = 18 digits, which fits in a long (up to 19 digits). The same number keys the header
            // insert, every detail insert, the totals update and the back-to-pass call.
            long billno = DateTime.Now.ToString("yyyyMMddHHmmssffff").ToLong();
            
            {//回调单据内部处理流程
                // Everything up to the commit runs in this block. Any failure is rethrown as a
                // WMSException whose message starts with the callback-failed prefix. A
                // WMSException keeps its own error code, and every other exception becomes
                // DataError.
                try
                {
                    RaldalinDal raldalinDal = new RaldalinDal();
                    //获取上载规则设置
                    var cfgList = raldalinDal.GetRaldalinUpOrderBillConfig(db, shopID, -1, -1);
                    // The rule list itself is not used further here; an empty or null list only
                    // stops the callback with StopCallBack.
                    if (null == cfgList || cfgList.Count == 0)
                    {
                        // StopCallBack is the code handed to the caller, and the outer catch keeps
                        // it while prefixing the message.
                        throw new WMSException(StopCallBack, "未获取到上载配置信息");
                    }

                    //jky重复生成单据无法回写直接跳过
                    db.ClearParam();
                    // ClearParam above drops any parameters still bound on the shared db object
                    // before this query. The result must hold at least two tables: table 0 gives
                    // the inbound type and table 1 the outbound type, each read from the first
                    // column of the first row.
                    var uppOrderData = new RaldalinUpOutOrderDal().GetUpOrderDataSet(db, shopID, param.ERPBillNo, 300501, 0);
                    // Stays -1 when the table has no rows, which the checks below treat the same
                    // as any value other than 1 or 2.
                    int inOrderType = -1;
                    if (uppOrderData.Tables[0] != null && uppOrderData.Tables[0].Rows.Count > 0)
                    {
                        inOrderType = uppOrderData.Tables[0].Rows[0][0].ToInt32IfNull(0);
                    }
                    int outOrderType = -1;
                    if (uppOrderData.Tables[1] != null && uppOrderData.Tables[1].Rows.Count > 0)
                    {
                        outOrderType = uppOrderData.Tables[1].Rows[0][0].ToInt32IfNull(0);
                    }
                    // The notice data is stored on the upload record before the early returns, so
                    // it is kept even when no bill is written.
                    raldalinUpOrder.ErpBillOriginalInfo = dataSet.GetJsonByObj();
                    // For an inbound callback (orderType 1) whose stored inbound type is not 1 or
                    // 2, for example -1 when nothing was found, no bill is written. The callback
                    // numbers point at the existing ERP bill, and its number is returned in place
                    // of the new bill code, skipping the transaction and the back-to-pass step.
                    if (orderType == 1)
                    {
                        if (inOrderType != 1 && inOrderType != 2)
                        {
                            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                            raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
                            return param.ERPBillNo;
                        }
                    }
                    else if (orderType == 2)
                    {
                        // The outbound branch tests outOrderType against 1 and 2, as the inbound
                        // branch tests inOrderType. A maintainer changing either condition should
                        // keep the two branches in step deliberately.
                        if (outOrderType != 1 && outOrderType != 2)
                        {
                            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                            raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
                            return param.ERPBillNo;
                        }
                    }

                    #region 考虑仓库档案一个编码多个商铺的情况

                    // Both warehouse ids come from the first row of the notice header table (table
                    // 0), so the notice must have a header row. Each id is resolved on its own
                    // because one warehouse code can belong to several shops.
                    var erpConfigIn = new ParamConfig
                    {
                        shopId = shopID,
                        storageNo = param.storageNo,
                        erpBillKtypeId = dataSet.Tables[0].Rows[0]["InWhsId"].ToString()
                    };
                    RaldalinConfigErp inConfig = new RaldalinConfigErp();
                    // The resolved warehouse is then read from the KtypeInfo of the
                    // RaldalinConfigErp object passed in, so a fresh object is used for each side.
                    GetKtypeInfo(db, erpConfigIn, param.RaldalinConfig,
                        inConfig);
                    KtypeInfo inKtypeInfo = inConfig.KtypeInfo;

                    var erpConfigOut = new ParamConfig
                    {
                        shopId = shopID,
                        storageNo = param.storageNo,
                        erpBillKtypeId = dataSet.Tables[0].Rows[0]["OutWhsId"].ToString(),
                    };
                    RaldalinConfigErp outConfig = new RaldalinConfigErp();
                    GetKtypeInfo(db, erpConfigOut, param.RaldalinConfig,
                        outConfig);
                    KtypeInfo outKtypeInfo = outConfig.KtypeInfo;
                    #endregion

                    // The header and detail inserts commit or roll back together, so a detail that
                    // cannot be matched leaves no header row behind.
                    db.BeginTransaction();
                    AAddTransBill(db, shopID, billno, newBillcode, param, inKtypeInfo, outKtypeInfo, orderType, dataSet);
                    AddTransDetail(db, shopID, billno, newBillcode, param, raldalinProductList, dataSet);
                    raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                    // With a written bill, the callback points at the new bill code, whereas the
                    // early returns point it at the ERP bill number.
                    raldalinUpOrder.CallBackErpNewOrderNo = newBillcode;
                    db.CommitTransaction();

                }
                catch (WMSException ex)
                {
                    // Rollback runs for any failure in the block, including failures before
                    // BeginTransaction, such as a missing config or an unresolvable warehouse.
                    db.RollbackTransaction();
                    throw new WMSException(ex.ErrorCode, "单据回调失败。" + ex.Message);
                }
                catch (Exception ex)
                {
                    db.RollbackTransaction();
                    throw new WMSException((int)EnumCommonWMSSyncErrorType.DataError, "单据回调失败。" + ex.Message);
                }           
            }


            //通知后端再次检测
            try
            {
                // Runs only after the commit and outside the transaction. Both checks must pass
                // before BackToPass is called, and the second check is skipped when the first
                // fails.
                bool isCheckGeneratePrepare = IsBackToPass(db, param.isDraft, shopID, SPYCTZD, orderType);
                if (isCheckGeneratePrepare)
                {
                    isCheckGeneratePrepare = CheckSPYCTZDoPass(db, shopID, param.ERPBillNo, SPYCTZD, orderType);
                }
                if (isCheckGeneratePrepare)
                {
                    BackToPass(db, billno, newBillcode, SPYCD, shopID);
                }
            }
            catch (WMSException ex)
            {
                // The bill is already committed at this point, so the error is reported as
                // StopCallBack with a saved-successfully prefix and carries the ERP bill number.
                // Other exception types leave this method unwrapped.
                throw new WMSException(StopCallBack, "单据保存成功，" + ex.Message, param.ERPBillNo);

            }


            return newBillcode;
        }





        /// <summary>
        /// 新增出调入调主表
        /// </summary> 
        /// <param name="param"></param>
        protected virtual string AAddTransBill(IDataBase db, int shopID, long billno, string newBillcode, ParamCallBack param, KtypeInfo inKtypeInfo, KtypeInfo outKtypeInfo, int orderType, DataSet dataSet)
        {
            // Audit, check, stop and in/out fields are inserted as null, and their flags and print
            // counts as 0. alterguid gets a new GUID from the database, and remark, billdate and
            // both warehouse ids come from the parameters bound below.
            string sql = @"Insert Into TransBill(billno,billcode,typeno,ordbillno,ntfbillno,billdate,exebillno,dlvdate,transtype,cnlid,inwhsid,outwhsid,elyid,stdprice,discount,tradeid,ctrltypeid,creator,createtime,editor,edittime,auditor,audittime,checker,checktime,tallyman,tallytime,stopman,stoptime,outman,outtime,inman,intime,ifaudit,ifcheck,ifexec,iftally,ifstop,ifout,ifin,printnum,crrnum,crrtime,remark,viewtype,ogncode,billntfqty,ordbillcode,ntfbillcode,alterguid,deptid,referprice) values(@billno,@billcode,@typeno,@ordbillno,@ntfbillno,@billdate,@exebillno,@dlvdate,@transtype,@cnlid,@inwhsid,@outwhsid,@elyid,@stdprice,@discount,@tradeid,@ctrltypeid,@creator,@createtime,null,null,null,null,null,null,null,null,null,null,null,null,null,null,0,0,0,0,0,0,0,0,0,null,@remark,@viewtype,'',0.00,@ordbillcode,@ntfbillcode,newid(),@deptid,@referprice)";
            // Every header value not computed here is copied from the first row of the notice
            // header table.
            DataRow trsRow = dataSet.Tables[0].Rows[0];
            db.AddInParam("billno", billno);
            db.AddInParam("billcode", newBillcode);
            db.AddInParam("typeno", SPYCD);
            db.AddInParam("ordbillno", trsRow["OrdBillNo"]);
            db.AddInParam("ntfbillno", trsRow["BillNo"]);

            // The adjusted bill date is written back into the notice row itself, so it replaces
            // the original date in the DataSet for any later reader.
            trsRow["billdate"] = GetBillDate(param.RaldalinConfig.ExtInfo, param.billDate, trsRow["billdate"].ToString(), "yyyy-MM-dd");
            db.AddInParam("billdate", trsRow["billdate"]);

            db.AddInParam("exebillno", trsRow["ExeBillNo"]);
            var dlvDate = trsRow["DlvDate"];
            db.AddInParam("dlvdate", dlvDate);

            db.AddInParam("transtype", trsRow["TransType"]);
            db.AddInParam("cnlid", trsRow["CnlId"]);
            
            // orderType must be 1 or 2 for both warehouse parameters to be bound. On the inbound
            // side (1), only the in warehouse takes the resolved id and the out warehouse stays as
            // the notice has it; on the outbound side (2), the reverse holds.
            if (orderType == 1)
            {
                db.AddInParam("inwhsid", inKtypeInfo.KtypeID);
                db.AddInParam("outwhsid", trsRow["OutWhsId"]);
            }
            if (orderType == 2)
            {
                db.AddInParam("inwhsid", trsRow["InWhsId"]);
                db.AddInParam("outwhsid", outKtypeInfo.KtypeID);
            }

            db.AddInParam("elyid", trsRow["ElyId"]);
            db.AddInParam("stdprice", trsRow["StdPrice"]);
            db.AddInParam("discount", trsRow["Discount"]);
            db.AddInParam("tradeid", trsRow["TradeId"]);
            db.AddInParam("ctrltypeid", trsRow["CtrlTypeId"]);
            db.AddInParam("creator", trsRow["Creator"]);
            db.AddInParam("createtime", DateTime.Now);

            // The remark joins the WMS bill number, the logistics number when there is one, and
            // the caller's remark, and is cut to 255 characters.
            db.AddInParam("remark", OrderImportUtil.SubOrderCommentLength("第三方回写生成" + " :" + param.WMSBillNo + (param.TMSBillNo.IsNullOrEmpty() ? "" : ",物流单号:" + param.TMSBillNo) + " " + param.remark, 255));
            db.AddInParam("viewtype", trsRow["ViewType"]);
            db.AddInParam("ordbillcode", trsRow["OrdBillCode"]);
            db.AddInParam("ntfbillcode", trsRow["BillCode"]);
            db.AddInParam("deptid", trsRow["DeptId"]);
            db.AddInParam("referprice", trsRow["referprice"]);
            // A false result from ExecSQL becomes a DataError. Inside AddTransBillOrder that rolls
            // back the whole transaction.
            if (!db.ExecSQL(sql))
            {
                throw new WMSException((int)EnumCommonWMSSyncErrorType.DataError, "添加主表失败！");
            }
            // The return value is always empty, and AddTransBillOrder ignores it.
            return "";
        }

        /// <summary>
        /// 新增出调入调单据详情表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        protected virtual string AddTransDetail(IDataBase db, int shopID, long billno, string newBillcode, ParamCallBack param, List<RaldalinProductRelationsDetail> raldalinProductList, DataSet dataSet)
        {
            List<ParamCallBackDetail> _orderDetails = param.detail;

            // Called after the header insert and inside the same transaction. Inserts one
            // TransDetail row for each callback detail and then updates the header totals.
            string sql = @"Insert Into TransDetail (billno,goodsid,sku1id,sku2id,rowid,qty,vldqty,stopqty,ntfqty,execqty,stdprice,discount,price,total,stoptotal,vldtotal,stdtotal,costprice,remark,adjbillno,inbinid,outbinid,batchno,productdate,expirydate,rfid,referprice) values (@billno,@goodsid,@sku1id,@sku2id,@rowid,@qty,@vldqty,@stopqty,@ntfqty,@execqty,@stdprice,@discount,@price,@total,@stoptotal,@vldtotal,@stdtotal,@costprice,@remark,@adjbillno,@inbinid,@outbinid,@batchno,@productdate,@expirydate,@rfid,@referprice);";
            DataRow trsRow = null;
            DataTable detailDataTable = dataSet.Tables[1];
            DataRow[] detailRows = null;
            // One above the highest existing RowId becomes the first number reassigned to notice rows
            // matched without a row id, and it is incremented after each use. Max throws on an
            // empty detail table, so the notice must carry at least one detail row.
            int maxRow = detailDataTable.AsEnumerable().Max(p => Convert.ToInt32(p["RowId"])) + 1;

            decimal totalQty;
            decimal totalStdPrice;
            decimal totalPrice;
            totalQty = totalStdPrice = totalPrice = 0;
            // Each callback detail goes through the same steps: find its product relation by
            // skuId, find the matching notice detail row, get the quantity and price figures from
            // the tax helper, insert, and add to the running totals.
            foreach (ParamCallBackDetail item in _orderDetails)
            {
                // When several relations share the same skuId, the first is taken; none at all
                // stops the whole bill.
                RaldalinProductRelationsDetail itemRaldalinProduct = raldalinProductList.Where(p => p.EcShopSkuID == item.skuId).FirstOrDefault();
                if (null == itemRaldalinProduct)
                {
                    throw new WMSException((int)EnumCommonWMSSyncErrorType.DataError, "商品编号:"+item.skuNo+",skuId:"+item.skuId+",找不到对应规格");
                }
                // The notice row is matched first on its row id (erpdetailId) plus goods, colour
                // and size. SKU1Id is compared as a number and the other fields as quoted text.
                detailRows = detailDataTable.Select(string.Format("RowId='{0}' and GoodsId='{1}' and SKU1Id={2} and SKU2Id='{3}'", item.erpdetailId, itemRaldalinProduct.ErpProductID, itemRaldalinProduct.ErpColorId, itemRaldalinProduct.ErpSizeId));
                if (detailRows == null || detailRows.Count() <= 0)
                {
                    // When no row matches with the row id, the lookup falls back to goods, colour
                    // and size alone, and the first such row gets a fresh RowId. Example: notice
                    // row ids 1, 2 and 3 give maxRow 4, so the first fallback match is renumbered
                    // 4 and the next 5.
                    detailRows = detailDataTable.Select(string.Format("GoodsId='{0}' and SKU1Id={1} and SKU2Id='{2}'", itemRaldalinProduct.ErpProductID, itemRaldalinProduct.ErpColorId,
                        itemRaldalinProduct.ErpSizeId));
                    if (detailRows != null && detailRows.Count() > 0)
                    {
                        detailRows[0]["RowId"] = maxRow;
                        maxRow++;
                    }
                }
                if (detailRows == null || detailRows.Count() <= 0)
                {
                    throw new WMSException((int)EnumCommonWMSSyncErrorType.DataError, "商品编号:" + item.skuNo + ",skuId:" + item.skuId + ",在通知单中找不到");
                }
                trsRow = detailRows[0];
                // Qty, Price, Total and StdTotal for the row come from this helper, built from the
                // callback detail and the matched notice row. Other amounts, such as stop,
                // standard and refer prices, are copied from the notice row.
                FZDRPOrderTaxHelper FZDRPOrderHelper = FZDRPOrderTaxHelper.GetBackTaxHelper(db, shopID, item, trsRow);

                db.AddInParam("billno", billno);
                db.AddInParam("goodsid", trsRow["GoodsId"]);
                db.AddInParam("sku1id", trsRow["SKU1Id"]);
                db.AddInParam("sku2id", trsRow["SKU2Id"]);
                db.AddInParam("rowid", trsRow["RowId"]);
                db.AddInParam("qty", FZDRPOrderHelper.Qty);
                db.AddInParam("vldqty", FZDRPOrderHelper.Qty);
                db.AddInParam("stopqty", trsRow["StopQty"]);
                // ntfqty keeps the notice quantity, while qty and vldqty carry the callback
                // quantity from the helper.
                db.AddInParam("ntfqty", trsRow["Qty"]);
                db.AddInParam("execqty", 0);
                db.AddInParam("stdprice", trsRow["StdPrice"]);
                db.AddInParam("discount", trsRow["Discount"]);
                db.AddInParam("price", FZDRPOrderHelper.Price);
                db.AddInParam("total", FZDRPOrderHelper.Total);
                db.AddInParam("stoptotal", trsRow["StopTotal"]);

                db.AddInParam("vldtotal", FZDRPOrderHelper.Total);
                db.AddInParam("stdtotal", FZDRPOrderHelper.StdTotal);
                db.AddInParam("costprice", FZDRPOrderHelper.Price);

                db.AddInParam("remark", OrderImportUtil.SubOrderCommentLength(item.remark, 255));
                db.AddInParam("adjbillno", trsRow["AdjBillNo"]);
                db.AddInParam("inbinid", trsRow["InBinid"]);
                db.AddInParam("outbinid", trsRow["OutBinID"]);
                // Batch, production and expiry dates and RFID are not carried over, so they are
                // written as empty or null.
                db.AddInParam("batchno", "");
                db.AddInParam("productdate", null);
                db.AddInParam("expirydate", null);
                db.AddInParam("rfid", "");
                db.AddInParam("referprice", trsRow["ReferPrice"]);
                if (!db.ExecSQL(sql))
                {
                    throw new WMSException((int)EnumCommonWMSSyncErrorType.DataError, "添加明细失败！");
                }
                // The running totals use the same helper values that were inserted. For two lines
                // with totals 10 and 15, BillTotal becomes 25.
                totalQty += FZDRPOrderHelper.Qty;
                totalStdPrice += FZDRPOrderHelper.StdTotal;
                totalPrice += FZDRPOrderHelper.Total;
            }

            // The header totals are set after all detail rows exist. For an empty detail list they
            // are written as 0.
            db.AddInParam("billqty", totalQty);
            db.AddInParam("billstdtotal", totalStdPrice);
            db.AddInParam("billtotal", totalPrice);
            db.AddInParam("billno", billno);
            db.ExecSQL("update TransBill set BillQty=@billqty,BillStdTotal=@billstdtotal,BillTotal=@billtotal where BillNo=@billno");

            return "";
        }

        /// <summary>
        /// Builds a stock-count bill from a WMS count result. It refuses to run if a count bill
        /// already exists under the ERP bill number. Every attempt, whether it succeeds or fails,
        /// is logged as an RaldalinUpInOrder row.
        /// </summary>
        public override string AddInventoryBill(IDataBase db, int shopId, ParamInventoryBill param, RaldalinConfig cfg)
        {
            // When the caller gives no ERP bill number, one is looked up from the WMS bill number,
            // and the same number is used for the duplicate check, the bill and the log row.
            string erpBillNo = param.ERPBillNo;
            if (erpBillNo.IsNullOrEmpty())
            {
                erpBillNo=GetBillNumber(db, shopId, param.WMSBillNo);
            }
            DataSet dataSet = GetOrderInfo(db, erpBillNo, KCPDD, true);
            // Any existing row for this number under the KCPDD type stops the callback with
            // StopCallBack and passes the existing number along.
            if (dataSet != null && dataSet.Tables != null && dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0)
            {
                throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + erpBillNo, erpBillNo);
            }
            var erpConfig = new ParamConfig
            {
                shopId = shopId,
                storageNo = param.storageNo
            };
            RaldalinConfigErp raldalinConfigErp = GetErpConfig(db, erpConfig, cfg);


            // The default creator is stored as JSON in the ExtInfo entry keyed by CreateName. Its
            // Erec is looked up again in the database, and an empty or unknown result stops with
            // DataError.
            RaldalinExtConfig identification = cfg.ExtInfo.FirstOrDefault(p => p.KeyWord == EnumIdentification.CreateName.ToString());
            if (identification == null || identification.KeyValue.IsNullOrEmpty())
            {
                throw new WMSException((int)EnumCommonWMSSyncErrorType.DataError, "请先在全程通中设置默认制单人。");
            }
            if (identification != null && !identification.KeyValue.IsNullOrEmpty())
            {
                Config baseBusiness = new Config();
                EtypeInfo etypeInfoJson = identification.KeyValue.ParseFormJson<EtypeInfo>();
                raldalinConfigErp.EtypeInfo = baseBusiness.GetOperatorInfoByErec(db, etypeInfoJson.Erec);
                if (raldalinConfigErp.EtypeInfo == null || raldalinConfigErp.EtypeInfo.Erec.IsNullOrEmpty())
                {
                    throw new WMSException((int)EnumCommonWMSSyncErrorType.DataError, "请先在全程通中设置默认制单人。");

                }
                raldalinConfigErp.ETypeId = raldalinConfigErp.EtypeInfo.EtypeID;
            }



            #region 根据第三方skuID获取全程通的商品信息
            // Product relations are fetched in pages of 50 SKU ids. Example: 120 details give
            // pages of 50, 50 and 20, and page 4 is empty, which ends the loop.
            List<ParamInventoryBillDetail> orderDetails = param.detail;
            int page = 1;
            int pageSize = 50;
            IProduct baseProduct = SyncFactory.GetProduct(shopId.ToString());
            List<RaldalinProductRelationsDetail> raldalinProductRelationsDetails = new List<RaldalinProductRelationsDetail>();
            List<RaldalinProductRelationsDetail> pageProductRelationsDetails = new List<RaldalinProductRelationsDetail>();
            while (true)
            {
                List<string> allSkuID = orderDetails.Skip((page - 1) * pageSize).Take(pageSize).Select(p => p.skuId).ToList();
                if (allSkuID == null || !allSkuID.Any())
                {
                    break;
                }
                pageProductRelationsDetails = baseProduct.GetErpProductByEcSkuId(db, shopId, allSkuID).ToList();
                if (pageProductRelationsDetails != null && pageProductRelationsDetails.Count > 0)
                {
                    raldalinProductRelationsDetails.AddRange(pageProductRelationsDetails);
                }
                page += 1;
            }
            // Failure happens only when no page returned any relation. Details whose SKU had no
            // match are not checked here.
            if (raldalinProductRelationsDetails == null || raldalinProductRelationsDetails.Count == 0)
            {
                throw new WMSException((int)EnumCommonWMSSyncErrorType.DataError, "未找到商品的信息");
            }
            #endregion
            RaldalinUpInOrderDal bllRaldalinUpInOrder = new RaldalinUpInOrderDal();
            RaldalinUpInOrder upOrder = new RaldalinUpInOrder();
            upOrder.ErpOrderNo = erpBillNo;

            upOrder.ThirdOrderNo = param.WMSBillNo;
            upOrder.BillCreateTime = param.billDate.ToDateTimeIfNull(default(DateTime));
            upOrder.BillUpdateTime = param.billDate.ToDateTimeIfNull(default(DateTime));
            // The log row starts with state "F" and the callback's own bill date; IsSync and the
            // callback numbers are set later, depending on the outcome.
            upOrder.ErpOrderState = "F";
            upOrder.ShopId = shopId;
            upOrder.ErpOrderType = ((int)Client.Model.Enums.ExtEnumUpOrderTypeDefine.DefaultValueType).ToString();
            upOrder.ErpOrderTypeName = OrderFZDRPHelper.UpOrderName(KCPDD.ToString());
            upOrder.OriginalInfo = param.GetJsonByObj();

            db.AddInParam("whsid", raldalinConfigErp.KTypeId);
            // Picks the newest count preparation for the configured warehouse whose stt is 0 and
            // whose channel passes the ppt and channel-tree filters. A count bill cannot be made
            // without one.
            DataTable InWhs = db.GetDataTable(
                            "select top 1 i.stkid,stkdate,i.whsid,i.cnlid,b.cnlname, i.stktype,i.oprid,i.stt,i.remark,c.sttbin,c.WhsName,c.WhsCode from StkPrepare AS i INNER JOIN dbo.Channel AS b ON i.CnlId = b.CnlId INNER JOIN dbo.Warehouse as c on i.whsid=c.whsid where 1 = 1  and b.ppt = 'Z' and EXISTS( select 1 from fGetCnlChirdsTab(1) as Cnl where Cnl.cnlid=i.cnlid ) and i.stt=0 and i.WhsId=@whsid order by stkdate desc");
            if (InWhs == null || InWhs.Rows.Count == 0)
            {
                throw new WMSException((int)EnumCommonWMSSyncErrorType.DataError, "请先在ERP中创建[" + raldalinConfigErp.KtypeInfo.KFullName + "]对应的盘点准备。");
            }
            DataTable dtAll = new DataTable();
            DataTable dt = new DataTable();

            // The rows returned by the price procedure for each product are merged into one table
            // and handed to AddStkDetail.
            foreach (RaldalinProductRelationsDetail item in raldalinProductRelationsDetails)
            {
                dt = GetPtypePrice(db, raldalinConfigErp, item);
                if (dt != null && dt.Rows.Count != 0)
                {
                    dtAll.Merge(dt);
                }
            }

            DateTime beginTime = DateTime.Now;
            long billno = beginTime.ToString("yyyyMMddHHmmssffff").ToLong();

            // The caller's bill date is replaced by the preparation's count date before the bill
            // is written.
            param.billDate = InWhs.Rows[0]["stkdate"].ToString();
            try
            {
                db.BeginTransaction();
                // The preparation's stkid links the new count bill to it, and 0 is used if the
                // value is empty.
                AddStkBill(db, billno, erpBillNo, param, raldalinConfigErp, InWhs.Rows[0]["stkid"].ToInt32IfNull(0));

                AddStkDetail(db, shopId, billno, param, raldalinConfigErp, raldalinProductRelationsDetails, dtAll);
                upOrder.IsSync = (int)Client.Model.Enums.ExtOrderService.Stop;
                upOrder.CallBackOrderNo = param.WMSBillNo;
                upOrder.CallBackErpNewOrderNo = upOrder.ErpOrderNo;
                // On success the log row is written inside the transaction with state Stop, so it
                // commits or rolls back with the bill.
                bllRaldalinUpInOrder.AddRaldalinUpInOrder(db, upOrder);
                db.CommitTransaction();
            }
            catch (WMSException exa)
            {
                db.RollbackTransaction();
                // On a WMSException the log row is written after the rollback with state Fail and
                // the error message, so the failure record is kept. Other exceptions are rethrown
                // without writing a log row.
                upOrder.IsSync = (int)Client.Model.Enums.ExtOrderService.Fail;
                upOrder.Message = exa.Message;
                bllRaldalinUpInOrder.AddRaldalinUpInOrder(db, upOrder);
                throw exa;
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                throw ex;
            }
            upOrder.CallBackOrderNo = param.WMSBillNo;
            upOrder.CallBackErpNewOrderNo = erpBillNo;
            // The returned value is the ERP bill number, whether it came in with the call or was
            // looked up above.
            return erpBillNo;
        }


        /// <summary>
        /// 根据不同的配置，获取商品价格等信息 typeno 单据类型 数据业务key
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinConfigErp"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        private static DataTable GetPtypePrice(IDataBase db, RaldalinConfigErp raldalinConfigErp, RaldalinProductRelationsDetail item, string typeno = "KCPDD", string priceTypeIdS = "0,1,2,3,4,5,6,7,8", int ctmID = -1, int splID = -1)
        {
            // Binds the inputs of the pGetGoodsPrice procedure: the goods id, the bill type (KCPDD
            // by default), the price type list, today's date, the channel and warehouse from the
            // resolved warehouse info, and -1 for customer and supplier. adjbillno is bound as an
            // in-out Int32 starting at 0.
            db.AddInParam("goodsid", item.ErpProductID);
            db.AddInParam("Typeno", typeno);
            db.AddInParam("PriceTypeIdS", priceTypeIdS);
            db.AddInParam("CurrentDate", DateTime.Now.ToDateStr(default(DateTime)));
            db.AddInParam("ChlID", raldalinConfigErp.KtypeInfo.SId);
            db.AddInParam("CtmID", ctmID);
            db.AddInParam("WhsID", raldalinConfigErp.KtypeInfo.Krec);
            db.AddInParam("SplID", splID);
            db.AddInParam("ChooseType", 0);
            db.AddInParam("discount", 1);
            db.AddInParam("Operatetype", "1");
            db.AddInOutParam("adjbillno", DbType.Int32, 10, 0);
            var val = db.GetDataTableByProc("pGetGoodsPrice");
            return val;
        }
    }
}
