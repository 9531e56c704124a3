/*
 * Imports mall purchase orders into the ERP as draft purchase bills of voucher type "34".
 * ImportBuy loops over the orders and tallies outcomes, while addErpBuy handles one order inside a
 * single database transaction. That transaction resolves the supplier, warehouse and salesperson
 * ids, then calls addBuyIndex to write the DlyNdx header and addBuyDetail to write one BakDly row
 * per item. It then records the mall-to-ERP relation and writes an import log. ImportBuyByLog
 * re-fetches an order through the service API and sends it down the same path, and
 * DeleteBuyByErpBillNo removes a bill only while it is still a draft.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.Base
{
    using global::RALDALIN.Client.Business.Sync.ERP.Interface;
    using global::RALDALIN.Client.Business.Sync.MyDBHelper;
    using global::RALDALIN.Client.Business.Sync.RALDALIN;
    using global::RALDALIN.Client.Infrastructure.DataBase;
    using global::RALDALIN.Client.Infrastructure.Extension;
    using global::RALDALIN.Client.Model;
    using global::RALDALIN.Client.Model.APIResult;
    using global::RALDALIN.Client.Model.MethodResult;
    using global::RALDALIN.Client.Model.RALDALINClientResult;
    using global::RALDALIN.SDK;
    using System.Data;

    /// <summary>
    /// Every public and virtual member takes the IDataBase and config from its caller, so a
    /// subclass can override single steps such as the period, the header insert or the detail SQL
    /// without repeating the rest of the flow.
    /// </summary>
    public class Buy:IBuy
    {
        /// <summary>
        /// Voucher type written to VchType on both header and detail rows, and used to filter the
        /// duplicate check and the delete, so all of them stay limited to purchase bills.
        /// </summary>
        public const string buyBillType = "34";

        //获取会计期
        public virtual string getPeriod()
        {
           // Returns the current calendar month with no zero padding, e.g. "7" in July, whatever
           // the bill's own date is; both the header and every detail row take their period from
           // here.
           return  DateTime.Now.Month.ToString();
        }

        #region 导入采购单
        public override ImportOrderResult ImportBuy(RaldalinConfig cfg, int JobbatchId, List<BuyIndexResult> buys)
        {
            ImportOrderResult result = new ImportOrderResult();
            result.successCount = 0;
            result.failCount = 0;
            // A null or empty list returns zero counts without opening a database or firing any
            // event.
            if (buys == null || buys.Count == 0)
            {
                return result;
            }
            for (int i = 0, limit = buys.Count; i < limit; i++)
            {
                AddErpBuyBillResult addResult = addErpBuy(cfg, JobbatchId, buys[i]);
                // addErpBuy reports 1 for imported and 2 for a bill number already in the ERP; any
                // other code, including an unset one from an early failure return, is counted as a
                // failure.
                switch (addResult.code)
                {
                    case 1:
                        result.successCount += 1;
                        break;
                    case 2:
                        result.existCount+=1;
                        break;
                    default:
                        result.failCount += 1;
                        break;
                }
                // Fires for every order whatever its outcome, after that order's transaction has
                // already been committed or rolled back.
                callEvent(cfg, buys[i], addResult);//订单导入后触发动作
            }


            return result;
        }
        /// <summary>
        /// Runs one order as one transaction: every failure branch rolls back before returning, so
        /// a header or partial detail rows never stay behind. The result code is set only on
        /// success (1) and on the duplicate case (2).
        /// </summary>
        public virtual AddErpBuyBillResult addErpBuy(RaldalinConfig cfg, int JobbatchId, BuyIndexResult buy)
        {
            AddErpBuyBillResult result = new AddErpBuyBillResult();
            RALDALINBuyLogDal logDal = new RALDALINBuyLogDal();
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                db.BeginTransaction();
                // The configured default base ids; if none are configured the order cannot be
                // imported at all.
                RaldalinConfigErp erpTypeInfo = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);  //获取基础档案信息
                if (erpTypeInfo == null)
                {
                    db.RollbackTransaction();
                    result.message = "基础信息未配置,请前往“系统设置”中进行设置";
                    logDal.addLog(cfg.shopID, JobbatchId, buy, result.message, 2, "0");
                    return result;
                }
                #region 供应商、仓库、业务员
                // The fallback to the default supplier is computed here, but the next check
                // rejects the order whenever no supplier mapping exists, so a mapped supplier is
                // required.
                BtypeInfo btypeInfo = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpBtypeByEcShopSupplierId(db, cfg.shopID, buy.ownerID);//获取供应商信息
                string btypeId = btypeInfo == null || string.IsNullOrEmpty(btypeInfo.BtypeID) ? erpTypeInfo.BTypeId : btypeInfo.BtypeID;
                if (btypeInfo == null || string.IsNullOrEmpty(btypeInfo.BtypeID))
                {
                    db.RollbackTransaction();
                    result.message = "往来单位【" + buy.ownerName + "】未找到对应关系";
                    logDal.addLog(cfg.shopID, JobbatchId, buy, result.message, 2, "0");
                    return result;
                }
                // Warehouse and salesperson do fall back to the configured defaults when no
                // mapping exists or the mapped id is empty.
                KtypeInfo ktypeInfo = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpKtypeByEcShopStorageId(db, cfg.shopID, buy.storageID);//获取仓库信息
                string ktypeId = ktypeInfo == null || string.IsNullOrEmpty(ktypeInfo.KtypeID) ? erpTypeInfo.KTypeId : ktypeInfo.KtypeID;
                EtypeInfo etypeInfo = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpEtypeByEcShopEmployeeId(db, cfg.shopID, buy.employeeID);//获取业务员信息
                string user = etypeInfo == null || string.IsNullOrEmpty(etypeInfo.EtypeID) ? erpTypeInfo.ETypeId : etypeInfo.EtypeID;
                // Overwriting the config object with the resolved ids is how addBuyIndex and
                // addBuyDetail receive them, since both read only erpTypeInfo.
                erpTypeInfo.BTypeId = btypeId;
                erpTypeInfo.KTypeId = ktypeId;
                erpTypeInfo.ETypeId = user;
                #endregion 供应商、仓库、业务员
                // Truncates the order time to midnight so the header date and every detail date
                // come from the same day value.
                buy.createTime = buy.createTime.ToDateTimeIfNull(default(DateTime)).ToString("yyyy-MM-dd 00:00:00.000");
                AddErpBuyBillResult indexRes = this.addBuyIndex(db, cfg, erpTypeInfo, buy);//插入订单主表
                int indexId = indexRes.erpBillId.ToInt32IfNull(0);
                // -1 is the sentinel addBuyIndex returns when the bill number already exists; this
                // case is rolled back and returned with code 2, and no failure log is written.
                if (indexId == -1)
                {
                    db.RollbackTransaction();
                    result.message = "erp中已存在相同的订单号的订单";
                    result.code = 2;
                    return result;
                }
                // A zero or unparsable id means the insert did not return a new identity.
                if (indexId < 1)
                {
                    db.RollbackTransaction();
                    result.message = "订单导入失败";
                    logDal.addLog(cfg.shopID, JobbatchId, buy, result.message, 2, "0");
                    return result;
                }
                // An empty string means every item was inserted; otherwise the text names the
                // first item that failed, and rows already inserted are discarded by the rollback.
                string messge = this.addBuyDetail(db, cfg, erpTypeInfo, indexId, buy.buyItems, buy.createTime.ToDateTimeIfNull(default(DateTime)));
                if (!string.IsNullOrEmpty(messge))
                {
                    db.RollbackTransaction();
                    result.message = messge;
                    logDal.addLog(cfg.shopID, JobbatchId, buy, messge, 2, "0");
                    return result;
                }
                // The mall-to-ERP relation is written inside the same transaction, so a failure
                // here also undoes the bill.
                if (!new RaldalinBuyDal().addRelation(db, cfg.shopID, buy, ""))
                {
                    db.RollbackTransaction();
                    result.message = "订单导入失败";
                    logDal.addLog(cfg.shopID, JobbatchId, buy, "订单导入失败", 2, "0");
                    return result;
                }

                // The success log is the only log call that receives db, so it is written before
                // the commit; the failure logs are written after rollback without it. Status 1
                // marks success here, 2 a failure and 3 an exception.
                logDal.addLog(cfg.shopID, JobbatchId, buy, "导入订单成功", 1, "", db);
                db.CommitTransaction();
                result.erpBillId = indexRes.erpBillId;
                result.erpBillNo = indexRes.erpBillNo;
                result.code = 1;
                return result;
            }
            catch (Exception ex)
            {
                // Any exception, including a NullReferenceException from a null item list in
                // addBuyDetail, ends up here and is logged with status 3.
                db.RollbackTransaction();
                result.message = "导入订单引发异常:" + ex.Message;
                logDal.addLog(cfg.shopID, JobbatchId, buy, result.message, 3, "0");
            }
            return result;
        }

        ///添加订单主表
        public virtual AddErpBuyBillResult addBuyIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, BuyIndexResult index, string ErpOrderNo = "")
        {
            AddErpBuyBillResult result = new AddErpBuyBillResult();
            // A caller-supplied ERP number is used as is; otherwise a number is generated from the
            // mall buy id and shop id.
            string OrderNumber = ErpOrderNo;
            if (string.IsNullOrEmpty(OrderNumber))
            {
                OrderNumber = OrderImportUtil.getBuyNumber(index.buyID, cfg.shopID);
            }
            // The number is also matched against UserDefined03, where this method stores it, so
            // the same order is not imported twice even if the bill number was changed in the ERP.
            DataTable order = this.ExistsBill(db, OrderNumber, buyBillType);
            if (order != null && order.Rows.Count > 0)
            {
                // Returned as a string so that addErpBuy's ToInt32IfNull turns it into -1, its
                // duplicate signal.
                result.erpBillId = "-1";
                return result;
            }
            string sql = @"INSERT INTO [DlyNdx] 
	                                                                 (	 
	                                                                 [Date],
	                                                                 [number],
	                                                                 [VchType],
	                                                                 [summary], 
	                                                                 [btypeid],
	                                                                 [etypeid],
	                                                                 [ktypeid],
	                                                                 [ktypeid2],
	                                                                 [ifcheck],
	                                                                 [period],
	                                                                 [inputno],
	                                                                 [draft],
	                                                                 [redword],
                                                                     [redold],
	                                                                 [GatheringDate],
	                                                                 [projectid],
	                                                                 [ETypeID2],
	                                                                 [sourcevchcode],
	                                                                 [sourcevchtype],
	                                                                 [BillTotal],
	                                                                 [Total],
	                                                                 [Acc],
	                                                                 [UserDefined01],
	                                                                 [UserDefined02],
	                                                                 [UserDefined03],
	                                                                 [AuditLeveal],
	                                                                 [BTypeID2],
                                                                     [DifAtype],
                                                                     [settlebtypeid]
                                                                ) 
 
                                                                VALUES 
	                                                                (	 
	                                                                 @Date,
	                                                                 @number,
	                                                                 @VchType,
	                                                                 @summary,
	                                                           
	                                                                 @btypeid,
	                                                                 @etypeid,
	                                                                 @ktypeid,
	                                                                 @ktypeid2,
	                                                                 @ifcheck,
	                                                                 
	                                                                 @Period,
	                                                                 
	                                                                 @inputno,
	                                                                 @draft,
	                                                                 @redword,@redold,
	                                                                  
	                                                                 @GatheringDate,
	                                                                 @projectid, @ETypeID2,
	                                                                 
	                                                                 
	                                                                 @SourceVchcode,
	                                                                 @SourceVchtype,
	                                                                 @BillTotal,
	                                                                 @Total,
	                                                                 @Acc,
	                                                                 @UserDefined01,
	                                                                 @UserDefined02,
	                                                                 @UserDefined03,
	                                                                 @AuditLeveal,
	                                                                 @BTypeID2,
                                                                     @DifAtype,
                                                                     @settlebtypeid
                                                                );";
            // Appended so the same command returns the new DlyNdx identity, which becomes the
            // vchcode that links the detail rows.
            sql += "select @@IDENTITY;";
            string period = getPeriod();
            // The supplier name and memo are folded into the summary text, as there is no separate
            // column for them here.
            string psummary = "供应商信息：" + index.ownerName + "  备注：" + index.memo;
            db.AddInParam("Date", index.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd"));
            db.AddInParam("Number", OrderNumber);
            db.AddInParam("VchType", buyBillType);
            db.AddInParam("Summary", psummary);
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeid", erpcfg.ETypeId);
            db.AddInParam("ktypeid", erpcfg.KTypeId);
            db.AddInParam("ktypeid2", "");
            db.AddInParam("Period", period);
            db.AddInParam("inputno", erpcfg.ETypeId);
            // The bill is saved as a draft; DeleteBuyByErpBillNo depends on this flag to allow
            // deletion.
            db.AddInParam("draft", 1);
            db.AddInParam("redword", "F");
            db.AddInParam("RedOld", "F");
            // Null amounts count as zero before they are added together.
            decimal cutOffMoney = index.cutOffMoney.ToDecimalIfNull(decimal.Zero);
            //订单总额
            decimal total = index.finalFee.ToDecimalIfNull(decimal.Zero) + cutOffMoney;
            // Total adds the cut-off amount back onto the final fee, while BillTotal takes the raw
            // final fee; e.g. finalFee 95 and cutOffMoney 5 give Total 100 and BillTotal 95.
            db.AddInParam("Total", total);
            db.AddInParam("ifcheck", "");
            db.AddInParam("DifAtype", "0");
            db.AddInParam("GatheringDate", "");
            db.AddInParam("Projectid", "");
            db.AddInParam("ETypeID2", "");
            db.AddInParam("SourceVchcode", 0);
            db.AddInParam("SourceVchtype", 0);
            db.AddInParam("BillTotal", index.finalFee);
            db.AddInParam("UserDefined01", "");
            db.AddInParam("UserDefined02", "");
            // The order number is stored again in UserDefined03; this is the key ExistsBill and
            // DeleteBuyByErpBillNo search on.
            db.AddInParam("UserDefined03", OrderNumber);
            db.AddInParam("AuditLeveal", 0);
            db.AddInParam("BTypeID2", "");
            db.AddInParam("Acc", 1);
            db.AddInParam("settlebtypeid", erpcfg.BTypeId);
            var erpId = db.ExecSQLReturnObj(sql);
            // A null scalar becomes "0", which addErpBuy treats as a failed insert.
            result.erpBillId = erpId.ToInt32IfNull(0).ToString();
            result.erpBillNo = OrderNumber;
            return result;
        }

        /// <summary>
        /// Virtual, so a subclass can change the BakDly column list; every placeholder must still
        /// match a parameter that addBuyDetail adds.
        /// </summary>
        public virtual string detailSql
        {
            get
            {
                return @"insert into BakDly
                              (vchcode,atypeid,btypeid,etypeid,ktypeid,
                               ptypeId, Qty,discount,DiscountPrice,Discounttotal,
                               CostTotal,CostPrice,Blockno, goodsno,Price,total,
                               TaxPrice,TaxTotal,Comment,date,usedtype,period,
                               Tax_total,tax,vchtype,Projectid,Costmode,Redword,unit,DetailSign
                              )values(
                               @vchcode,@atypeid,@btypeid,@etypeid,@ktypeid,
                               @ptypeId,@Qty,@discount,@DiscountPrice,@Discounttotal,
                               @CostTotal,@CostPrice,@Blockno,@goodsno,@Price,@total,
                               @TaxPrice,@TaxTotal,@Comment,@date,@usedtype,@period,
                               @Tax_total,@tax,@vchtype,@Projectid,@Costmode,@Redword,@unit,@DetailSign)";
            }
        }
        //添加订单明细
        public virtual string addBuyDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<buyItemResult> details, DateTime BillDate)
        {
            // Stops at the first failing item and returns its message; an empty list returns ""
            // and lets a header with no rows be committed.
            for (int i = 0, limit = details.Count; i < limit; i++)
            {
                string sql = this.detailSql;
                // Empty, "-1" and "-2" are all treated as "no product mapping" and stop the import
                // of the whole order.
                string ptypeid = SyncFactory.GetProduct(cfg.shopID.ToString()).GetPtypeTypeIDBySkuID(db, cfg.shopID, details[i].skuId, details[i].skuOwnerID);//获取Erp 商品的ID
                if (string.IsNullOrEmpty(ptypeid) || ptypeid == "-1" || ptypeid == "-2")
                {
                    return "商品：【" + details[i].skuName + "】" + "未设置商品对应关系";
                }
                // vchcode ties each detail row to the header identity returned by addBuyIndex.
                db.AddInParam("vchcode", indexId);
                db.AddInParam("atypeid", "");//部门ID
                db.AddInParam("btypeid", erpcfg.BTypeId);  //往来单位ID
                db.AddInParam("etypeid", erpcfg.ETypeId);
                db.AddInParam("ktypeid", erpcfg.KTypeId);//仓库ID
                db.AddInParam("ptypeId", ptypeid);//商品ID
                db.AddInParam("Qty", details[i].qty);
                db.AddInParam("discount", details[i].discount);
                db.AddInParam("DiscountPrice", details[i].discountPrice);
                db.AddInParam("Discounttotal", details[i].discountTotal);
                // Cost columns take the discounted price and total, so cost equals the discounted
                // purchase amount.
                db.AddInParam("CostTotal", details[i].discountTotal);
                db.AddInParam("CostPrice", details[i].discountPrice);
                db.AddInParam("Blockno", "");
                db.AddInParam("goodsno", 0);
                db.AddInParam("Price", details[i].price);
                db.AddInParam("total", details[i].total);
                db.AddInParam("tax", details[i].tax);
                db.AddInParam("TaxPrice", details[i].taxedPrice);
                db.AddInParam("TaxTotal", details[i].taxMoney);
                db.AddInParam("Tax_total", details[i].taxedMoney);
                db.AddInParam("Comment", "");
                db.AddInParam("date", BillDate.ToString("yyyy-MM-dd"));
                db.AddInParam("usedtype", 1);
                db.AddInParam("period", getPeriod());
                db.AddInParam("vchtype", buyBillType);
                // The project id and unit are fixed values for every row and are not read from the
                // item.
                db.AddInParam("Projectid", "00001");
                db.AddInParam("Costmode", 0);
                db.AddInParam("Redword", "F");
                db.AddInParam("unit", 1);
                // DetailSign is 1 only when productType parses to exactly 1; any other value, or
                // null, gives 0.
                db.AddInParam("DetailSign", details[i].productType.ToInt32IfNull(0)==1?1:0);
                // One insert per item, so parameters are bound again on each pass of the loop.
                if (!db.ExecSQL(sql))
                {
                    return "导入采购单明细失败【" + details[i].skuName + "】";
                }
            }
            return "";
        }
        /// <summary>
        /// 根据向上日志ID重新导入订单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="logId"></param>
        /// <returns></returns>
        public override string ImportBuyByLog(RaldalinConfig cfg,int logId)
        {
            // Re-imports the order behind a failed log entry; it returns "0" on success and a
            // message otherwise.
            IDataBase db=DataBaseHelper.GetDB(cfg.shopID.ToString());
            RALDALINBuyLogDal logDal=new RALDALINBuyLogDal();
            RALDALINBuyLog log=logDal.GetModel(db,logId,cfg.shopID);
            if (log == null)
            {
                return "日志不存在";
            }
            // The order is read again from the mall instead of from the log, so the import uses
            // the order's current content.
            RaldalinServiceAPI myapp = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            Dictionary<string, string> api_params = new Dictionary<string, string>();
            api_params["buyId"] = log.OrderId;
            CoreAPIResult<BuyResult> result = myapp.BuyGetList(api_params);
            // The lookup is by one buyId, so only the first returned buy is imported.
            if (result == null || result.code != 0 || result.result.buys.Count == 0)
            {
                return "商城采购单已不存在";
            }
            
            //导入采购单
            AddErpBuyBillResult addBuyResult=addErpBuy(cfg,0,result.result.buys[0]);
            if (!addBuyResult.success)
            {
                return addBuyResult.message;
            }
            // The original log entry is marked state 1 only after the new import has succeeded.
            logDal.UpdateState(db, logId, 1, log.OrderId, cfg.shopID.ToString());
            return "0";
        }

        /// <summary>
        /// 删除采购单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpBillNo"></param>
        public override bool DeleteBuyByErpBillNo(IDataBase db, string ErpBillNo)
        {
            // Finds the bill by the order number stored in UserDefined03, limited to purchase
            // vouchers.
            string sql = @"select b.draft,b.vchcode
                            from  dlyndx b 
                            where  UserDefined03=@a_orderID  and VchType=@billtype";
            db.AddInParam("a_orderID", ErpBillNo);
            db.AddInParam("billtype", buyBillType);
            DataRow dr = db.GetDataRow(sql);
            // A missing bill counts as already deleted and returns true.
            if (dr == null)
            {
                return true;
            }
            // Only drafts may be removed; a bill that is no longer a draft makes the method return
            // false and leaves the bill in place.
            if (dr["draft"].ToInt32IfNull(0) != 1)
            {
                return false;
            }
            // Detail rows are deleted before the header, and both statements repeat the draft and
            // type filter on vchcode.
            sql = @"delete from BakDly where vchcode in (select Vchcode from DlyNdx where Vchcode=@Vchcode and draft=1 and VchType=@billtype);
                        delete from DlyNdx where Vchcode=@Vchcode and draft=1 and VchType=@billtype";
            db.AddInParam("Vchcode", dr["Vchcode"].ToString());
            db.AddInParam("billtype", buyBillType);
            db.ExecSQL(sql);
            return true;
        }
        #endregion


        #region 根据编号检查是否已经在Cont中存在
        /// <summary>
        /// Matches on either the bill number or UserDefined03, so a number is found in either
        /// column.
        /// </summary>
        public virtual DataTable ExistsBill(IDataBase db, string billCode, string billType)
        {
            db.AddInParam("Number", billCode);
            db.AddInParam("VchType", billType);
            return db.GetDataTable("select Number from DlyNdx where (Number=@Number or UserDefined03=@Number) and VchType=@VchType");
        }

        /// <summary>
        /// Maps a header identity (vchcode) back to its bill number.
        /// </summary>
        public virtual string GetErpOrderNoById(IDataBase db, int vchcode)
        {
            db.AddInParam("Vchcode", vchcode);
            return db.GetString("select Number from DlyNdx where Vchcode=@Vchcode");
        }
        #endregion
    }

}
