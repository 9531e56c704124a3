/*
 * When a warehouse callback arrives for a sales order, this code copies the order into a new sales
 * bill: the header goes into BillIndex and the lines are written by AddSaleBillDetail, all in one
 * database transaction. SaleOrderCallBack checks the incoming numbers, and SaleWarehouse then runs
 * in order: existence check, header read, per-stock config, header insert, line read, line insert
 * and WMS info write. Each step returns an empty string on success or a message on failure, and
 * any failure rolls back the whole transaction. The SaleWarehouseCallBack overloads instead
 * delegate to BillCallBack and record the outcome. AddBuyBillDetail and buyDetailSql insert
 * purchase lines into BuyBill, and IsExitByBuyWarehouse checks whether a purchase bill code
 * exists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.Base
{
    public partial class WMS : ERP.Interface.IWMS
    {
        /// <summary>
        /// Inserts one BuyBill row per row of dt, all under bill number indexId, and opens no
        /// transaction of its own. A null or empty table returns a message before any database
        /// call. The loop stops at the first failed insert and returns a message, leaving earlier
        /// rows as written unless the caller rolls back. An empty string means every row was
        /// inserted.
        /// </summary>
        public virtual string AddBuyBillDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, DataTable dt)
        {
            if (dt == null || dt.Rows.Count < 1) { return "销售订单无明细信息！"; }
            DataRowCollection drList = dt.Rows;
            #region      ------  循环写入明细 --------
            for (int i = 0, length = drList.Count; i < length; i++)
            {
                // Reads the property on every row, which builds the same INSERT text each time.
                string sql = buyDetailSql;
                string Ptypeid = drList[i]["ptypeid"].ToString();
                string Ktypeid = drList[i]["KTypeID"].ToString();
                // This product unit ID is used only as the fallback MUnitID when the product has
                // no master unit row. The UnitID parameter itself comes from the row.
                string UnitID = new Order().GetCurrentPtypeUnitID(db, Ptypeid);
                DataTable dtunitmaster = new Order().GetCurrentPtypeMUnitID(db, Ptypeid);
                string MUnitID, MQty, MUnitRate;
                // Without a master unit row, the line is kept in its base unit with rate "1". With
                // one, the quantity is divided by that row's rate. For example, qty 25 and rate 12
                // give 2.0833, written as MQty "2.08" with MUnitRate "12".
                if (dtunitmaster == null || dtunitmaster.Rows.Count == 0)
                {
                    MUnitID = UnitID;
                    MQty = drList[i]["qty"].ToString();
                    MUnitRate = "1";
                }
                else
                {
                    MUnitID = dtunitmaster.Rows[0]["unitsid"].ToString();
                    // If the conversion yields null, GetValueOrDefault makes the quantity 0, so
                    // MQty becomes "0.00".
                    decimal? Qty = drList[i]["qty"].ToString().ToDecimal();
                    // decimal.Parse throws on a rate that is not numeric. Nothing in this method
                    // catches the exception, so it leaves the loop with earlier rows already
                    // inserted.
                    decimal Rate = decimal.Parse(dtunitmaster.Rows[0]["rate"].ToString());
                    MQty = (Qty.GetValueOrDefault() / Rate).ToString("0.00");
                    MUnitRate = dtunitmaster.Rows[0]["rate"].ToString();
                }
                // Parameters are added again for every row just before its ExecSQL. Their names
                // follow the placeholders in buyDetailSql, so a new column needs both a
                // placeholder and a parameter here.
                db.AddInParam("MUnitID", MUnitID);
                db.AddInParam("MQty", MQty);
                db.AddInParam("MUnitRate", MUnitRate);
                db.AddInParam("billNumberID", indexId);
                db.AddInParam("PtypeId", Ptypeid);
                db.AddInParam("qty", drList[i]["qty"]);
                db.AddInParam("SalePrice", drList[i]["price"]);
                db.AddInParam("discount", drList[i]["Discount"]);
                db.AddInParam("DiscountPrice", drList[i]["DiscountPrice"]);
                db.AddInParam("jobnumber", "");
                db.AddInParam("total", drList[i]["total"]);
                // The factory date is the time of insertion, not a value read from the source row.
                db.AddInParam("OutFactoryDate", DateTime.Now);
                db.AddInParam("TaxPrice", drList[i]["TaxPrice"]);
                db.AddInParam("TaxTotal", drList[i]["TaxTotal"]);
                db.AddInParam("Comment", drList[i]["comment"]);
                db.AddInParam("TeamNo1", null);
                db.AddInParam("TeamNo", null);
                db.AddInParam("orderid", drList[i]["OrderID"]);
                db.AddInParam("IsUnit2", drList[i]["IsUnit2"]);
                db.AddInParam("Serial", "");
                db.AddInParam("InputCostPrice", "0");
                db.AddInParam("GoodsOrder", drList[i]["GoodsOrder"]);
                db.AddInParam("BackQty", 0);
                db.AddInParam("GoodsNumber", drList[i]["GoodsNumber"]);
                db.AddInParam("ProduceDate", drList[i]["ProduceDate"]);
                db.AddInParam("ValidDate", drList[i]["ValidDate"]);
                db.AddInParam("GoodsBTypeID", "");
                db.AddInParam("CompleteQTY", "0");
                db.AddInParam("GoodsCostPrice", drList[i]["GoodsCostPrice"]);
                db.AddInParam("GoodsCostTotal", "0");
                db.AddInParam("HandZeroCost", "1");
                db.AddInParam("SaleTotal", drList[i]["SaleTotal"]);
                db.AddInParam("Tax", drList[i]["Tax"]);
                db.AddInParam("KTypeID", Ktypeid);
                db.AddInParam("Stypeid", drList[i]["Stypeid"]);
                db.AddInParam("FromBillNumberID", drList[i]["FromBillNumberID"]);
                db.AddInParam("FromBillID", drList[i]["FromBillID"]);
                db.AddInParam("ShareFee", "0");
                db.AddInParam("TaxMoney", drList[i]["TaxMoney"]);
                db.AddInParam("NSalePrice", drList[i]["NSalePrice"]);
                db.AddInParam("NSaleTotal", drList[i]["NSaleTotal"]);
                db.AddInParam("NDiscountPrice", drList[i]["NDiscountPrice"]);
                db.AddInParam("NTotal", drList[i]["NTotal"]);
                db.AddInParam("NTaxPrice", drList[i]["NTaxPrice"]);
                db.AddInParam("NTaxTotal", drList[i]["NTaxTotal"]);
                db.AddInParam("NTaxMoney", drList[i]["NTaxMoney"]);
                db.AddInParam("UnitID", drList[i]["UnitID"]);
                db.AddInParam("NUnitID", drList[i]["NUnitID"]);
                db.AddInParam("NQty", drList[i]["NQty"]);
                db.AddInParam("UnitRate", drList[i]["UnitRate"]);
                db.AddInParam("MSalePrice", drList[i]["MSalePrice"]);
                db.AddInParam("MDiscountPrice", drList[i]["MDiscountPrice"]);
                db.AddInParam("MTaxPrice", drList[i]["MTaxPrice"]);
                db.AddInParam("CurMSalePrice", drList[i]["CurMSalePrice"]);
                db.AddInParam("CurMDiscountPrice", drList[i]["CurMDiscountPrice"]);
                db.AddInParam("CurMTaxPrice", drList[i]["CurMTaxPrice"]);
                db.AddInParam("CargoID", drList[i]["CargoID"]);
                db.AddInParam("ItemID", drList[i]["ItemID"]);
                db.AddInParam("IsCombined", drList[i]["IsCombined"]);
                db.AddInParam("entryCode", drList[i]["entrycode"]);
                db.AddInParam("InvoiceQty", "0");
                db.AddInParam("InvoiceMoney", "0");
                db.AddInParam("NInvoiceMoney", "0");
                db.AddInParam("IsGift", drList[i]["IsGift"]);
                // ShowOrder is the zero-based position of the row in dt, so the lines keep the
                // table's order.
                db.AddInParam("ShowOrder", i);
                db.AddInParam("LendBillNumberID", "0");
                db.AddInParam("LendBillID", "0");
                db.AddInParam("CompleteTotal", "0");
                db.AddInParam("NCompleteTotal", "0");
                db.AddInParam("AskBillNumberID", drList[i]["AskBillNumberID"]);
                db.AddInParam("AskBillID", drList[i]["AskBillID"]);
                //验证
                if (!db.ExecSQL(sql))
                {
                    return "导入订单明细失败!";
                }
            }
            #endregion
            // Callers test the result with string.IsNullOrEmpty, so an empty string is the only
            // success value.
            return "";
        }

        /// <summary>
        /// Builds the detail INSERT. The column list and the VALUES placeholder list are in the
        /// same order, so any change has to be made in both at the same position.
        /// </summary>
        public string buyDetailSql
        {
            get
            {
                return
             @"INSERT  INTO BuyBill ( BillNumberId,PtypeId,Qty,SalePrice,discount,DiscountPrice,jobnumber,
                                               total,OutFactoryDate,TaxPrice,TaxTotal,comment,TeamNo1,TeamNo,orderid,
                                               IsUnit2,Serial,InputCostPrice,GoodsOrder,BackQty,GoodsNumber,ProduceDate,ValidDate,
                                               GoodsBTypeID,CompleteQTY,GoodsCostPrice,GoodsCostTotal,HandZeroCost,SaleTotal,Tax,KTypeID,Stypeid,
                                               FromBillNumberID,FromBillID,ShareFee,TaxMoney,NSalePrice,NSaleTotal,NDiscountPrice,NTotal,NTaxPrice,NTaxTotal,
                                               NTaxMoney,UnitID,NUnitID,NQty,UnitRate,
                                               MUnitID,MQty,MUnitRate,MSalePrice,MDiscountPrice,MTaxPrice,CurMSalePrice,CurMDiscountPrice,CurMTaxPrice,CargoID,ItemID,
                                               IsCombined,entryCode,InvoiceQty,InvoiceMoney,NInvoiceMoney,IsGift,ShowOrder,LendBillNumberID,LendBillID,CompleteTotal,
                                               NCompleteTotal,AskBillNumberID,AskBillID
                                               )
                                      VALUES (@BillNumberId,@PtypeId,@Qty,@SalePrice,@discount,@DiscountPrice,@jobnumber,
                                               @total,@OutFactoryDate,@TaxPrice,@TaxTotal,@comment,@TeamNo1,@TeamNo,@orderid,
                                               @IsUnit2,@Serial,@InputCostPrice,@GoodsOrder,@BackQty,@GoodsNumber,@ProduceDate,@ValidDate,
                                               @GoodsBTypeID,@CompleteQTY,@GoodsCostPrice,@GoodsCostTotal,@HandZeroCost,@SaleTotal,@Tax,@KTypeID,@Stypeid,
                                               @FromBillNumberID,@FromBillID,@ShareFee,@TaxMoney,@NSalePrice,@NSaleTotal,@NDiscountPrice,@NTotal,@NTaxPrice,@NTaxTotal,
                                               @NTaxMoney,@UnitID,@NUnitID,@NQty,@UnitRate,
                                               @MUnitID,@MQty,@MUnitRate,@MSalePrice,@MDiscountPrice,@MTaxPrice,@CurMSalePrice,@CurMDiscountPrice,@CurMTaxPrice,@CargoID,@ItemID,
                                               @IsCombined,@entryCode,@InvoiceQty,@InvoiceMoney,@NInvoiceMoney,@IsGift,@ShowOrder,@LendBillNumberID,@LendBillID,@CompleteTotal,
                                               @NCompleteTotal,@AskBillNumberID,@AskBillID
                                               )";
            }
        }

        #region  ------- 采购单回写 --------
        //判断是否存在
        protected bool IsExitByBuyWarehouse(IDataBase db, string billCode)
        {
            // Looks up the bill by code, limited to the purchase bill type, so the same code under
            // another bill type does not count.
            string sql = "select BillNumberId from Billindex a where a.Billcode=@Billcode and billtype=@billtype;";
            db.AddInParam("Billcode", billCode);
            db.AddInParam("billtype", BuyBilltype);
            DataTable dtmain = db.GetDataTable(sql);

            // One or more matching rows count as existing. No rows, or a null table, count as
            // absent.
            if (dtmain != null && dtmain.Rows.Count > 0) { return true; }
            return false;
        }

        #endregion

        #region

        /// <summary>
        /// 销售出库单回写
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override string SaleWarehouseCallBack(IDataBase db, int shopID, ParamCallBack param)
        {
            // Both outcomes go to UpdateUpOrder with the same fixed argument 2. Success passes 1
            // and the ERP number; failure passes 3 and the exception message.
            try
            {
                BillCallBack(db, shopID, SaleBilltype, param);
                UpdateUpOrder(db, param.ERPBillNo, param.WMSBillNo, shopID, SaleBilltype.ToInt32IfNullOrEmpty(0), 2, 1, param.ERPBillNo, "");
                return param.ERPBillNo;
            }
            catch (Exception e)
            {
                UpdateUpOrder(db, param.ERPBillNo, param.WMSBillNo, shopID, SaleBilltype.ToInt32IfNullOrEmpty(0), 2, 3, e.Message, "");
                // The exception is rethrown after the failure is recorded, so the caller still
                // sees it.
                throw;
            }
        }

        #endregion

        #region
        //销售出库单回写
        public override string SaleWarehouseCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            try
            {
                BillCallBack(db, shopID, SaleBilltype, param);
                // This overload records the WMS and ERP numbers on the passed raldalinUpOrder object
                // instead of calling UpdateUpOrder. Only WMSException is caught, and it is
                // rethrown as a new instance with the same code and message; any other exception
                // propagates as is.
                raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
                return param.ERPBillNo;
            }
            catch (WMSException ex)
            {
                throw new WMSException(ex.ErrorCode, ex.Message);
            }
        }
        #endregion

        #region  -------销售订单回写 --------
        public override string SaleOrderCallBack(IDataBase db, int shopID, ParamCallBack param)
        {
            // Both the ERP and WMS numbers are required. If either is null or empty, a message is
            // returned and no database work is done.
            if (string.IsNullOrEmpty(param.ERPBillNo) || string.IsNullOrEmpty(param.WMSBillNo)) { return "请传入单号信息"; }
            return SaleWarehouse(db, shopID, param);
        }

        protected virtual string SaleWarehouse(IDataBase db, int shopID, ParamCallBack param)
        {
            // The shop config and ERP config are loaded before the transaction starts. An
            // exception here is not caught by this method.
            var raldalinUpOrder = new RaldalinDal();
            RaldalinConfig cfg = raldalinUpOrder.GetRaldalinConfig(db, shopID.ToString());
            RaldalinConfigErp erpcfg = SyncFactory.GetConfig(shopID.ToString()).GetErpType(db, cfg);
            try
            {
                #region   // 销售出库单回写
                // Every early return below calls RollbackTransaction before returning. Only a full
                // run reaches CommitTransaction, and the finally block calls DestroyTransaction in
                // every case.
                db.BeginTransaction();
                //获取生成ERP订单号 ( cfg.upBillPrefix +  ERP销售出库单号 )
                string ERPVocherNo = OrderImportUtil.getErpNumber(param.ERPBillNo, cfg.shopID);

                //销售出库单是否存在
                if (IsExitBySaleOrder(db, ERPVocherNo))
                {
                    db.RollbackTransaction();
                    return "销售单据已存在";
                }
                //获取销售单信息
                DataTable dtIndex = GetSaleOrderIndexInfo(db, param.ERPBillNo);
                // The source order is looked up by the raw ERP number. Only Rows[0] is used
                // afterwards.
                if (dtIndex == null || dtIndex.Rows.Count < 1) { db.RollbackTransaction(); return "销售订单信息不存在！单据编号：" + param.ERPBillNo; }
                //增加根据ktypeid获取临时存储Config
                ParamConfig p = new ParamConfig();
                p.shopId = shopID;
                p.storageNo = param.storageNo;
                p.erpBillKtypeId = dtIndex.Rows[0]["KtypeId"].ToString();
                //资料不需要全局临时存储主键信息，可根据临时传参数判断修改
                param.raldalinConfigErp = new WMS().GetErpConfig(db, p, param.RaldalinConfig);
                //写入公共销售出库表	BillIndex			
                int indexId = AddSaleBillIndex(db, cfg, dtIndex, param);
                // A value of -1 is reported as an existing bill. Any other value below 1,
                // including the 0 that AddSaleBillIndex returns when nothing is inserted, is
                // reported as an insert failure.
                if (indexId == -1) { db.RollbackTransaction(); return "销售出库单已存在！单据编号：" + param.ERPBillNo; }
                if (indexId < 1) { db.RollbackTransaction(); return "销售出库单插入失败！"; }
                //获取订单明细信息
                DataTable dtBill = GetSaleOrderBillInfo(db, dtIndex.Rows[0]["billNumberId"].ToString());
                if (dtBill == null || dtBill.Rows.Count < 1) { db.RollbackTransaction(); return "当前单据无明细信息！单据编号：" + param.ERPBillNo; }
                //写入销售出库单明细
                string res = AddSaleBillDetail(db, cfg, erpcfg, indexId, dtBill);
                if (!string.IsNullOrEmpty(res)) { db.RollbackTransaction(); return res + " 单据编号：" + param.ERPBillNo; }
                //修改订单BillWmsInfo数据
                string resWmsInfo = AddWMSInfoByIndexId(db, indexId, SaleBilltype, param.WMSBillNo, param.TMSBillNo);
                if (!string.IsNullOrEmpty(resWmsInfo)) { db.RollbackTransaction(); return resWmsInfo + " 单据编号：" + param.ERPBillNo; }
                // Commits only after the header, the lines and the WMS info have all succeeded.
                db.CommitTransaction();
                #endregion
                return "";
            }
            catch (Exception emsg)
            {
                // Exceptions are turned into a returned message rather than rethrown, so
                // SaleOrderCallBack's caller always receives a string.
                db.RollbackTransaction();
                return emsg.Message;
            }
            finally
            {
                db.DestroyTransaction();
            }
        }

        //获取销售订单主表信息
        protected virtual DataTable GetSaleOrderIndexInfo(IDataBase db, string ERPBillNo)
        {
            // The SQL filters by Billcode only; the billtype parameter added below is not
            // referenced in the text. If several orders share a code, callers take the first row
            // returned.
            string sql = @"SELECT a.billNumberId,a.billtype,a.BillDate,a.Billcode,a.[comment],a.btypeid,a.etypeid,a.ktypeid,a.period,
                                        a.totalqty,a.Stypeid,a.atypeID,a.DtypeId,a.TEL,a.PackWay,a.Tax,a.WayBillCode,a.[explain],a.etypeid2,a.totalmoney,
                                        a.IfAudit,a.Ntotalmoney,a.ntotalinmoney,a.redWord,a.totalinmoney,a.CID,a.CustomerTotal,a.NCustomerTotal,a.Checke
                                      from OrderIndex a 
                                      where a.Billcode=@Billcode;";
            db.AddInParam("Billcode", ERPBillNo);
            db.AddInParam("billtype", SaleOrderBilltype);
            return db.GetDataTable(sql);
        }

        //写入主表信息
        public virtual int AddSaleBillIndex(IDataBase db, RaldalinConfig cfg, DataTable orderIndex, ParamCallBack param, string ErpOrderNo = "", int alertDay = 9999)
        {
            // The table needs at least one row, or Rows[0] throws. SaleWarehouse checks this
            // before calling.
            DataRow r = orderIndex.Rows[0];
            string ErpOrderNo1 = ErpOrderNo;
            // When no ERP number is passed, which is the default, it is derived from the order's
            // BillCode with the shop prefix, in the same way as SaleWarehouse's duplicate check.
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                ErpOrderNo1 = OrderImportUtil.getErpNumber(r["BillCode"].ToString(), cfg.shopID);
            }
            // The INSERT selects a single row of parameter values and keeps it only when no bill
            // of the same type already has this BillCode or UF5. Both columns receive ErpOrderNo1,
            // so repeating a callback for the same order inserts nothing.
            string sql = @"
                        INSERT  INTO [BillIndex] ( [btypeid], [etypeid], [ktypeid], [BillDate], [Billcode], [billtype], [totalmoney],
                                                   [totalinmoney], [totalqty], [period], [Checke], [RedWord], [comment], [explain], [Tax],
                                                   [OrderId], [waybillcode], [TEL], [DtypeId], STypeID, ifcheck, ptypeid, ktypeid2, vipCZMoney,
                                                   ktypeid3, checkTime, IfAudit, Assessor, Audit_explain, OtherInOutType, alertday, atypeid,
                                                   draft, CID, DealBTypeID, Ntotalmoney, ATypeID1, Rate,preferencemoney,NPreferenceMoney,ntotalinmoney,UF5)
                        select * from ( select @btypeid as c1, @etypeid as c2, @ktypeid as c3, @BillDate as c4, @Billcode as c5, @billtype as c6, @totalmoney as c7, 
                                    @totalinmoney as c8, @totalqty as c9, @period as c10,
                                  @Checke as c11, @RedWord as c12, @Comment as c13, @explain as c14, @Tax as c15, @OrderId as c16, @WayBillCode as c17, @TEL as c18,
                                @DtypeId as c19, @STypeID as c20, @ifcheck as c21,
                                  @ptypeid as c22, @ktypeid2 as c23, @vipCZMoney  as c24, @ktypeid3  as c25, @checkTime  as c26, @IfAudit  as c27, @Assessor  as c28, @Audit_explain  as c29, @OtherInOutType  as c30,
                                  @AlertDay  as c31, @atypeid  as c32, @draft  as c33, @CID  as c34, @DealBTypeID  as c35, @Ntotalmoney  as c36, @atypeid1  as c37, 1  as c38,@preferencemoney  as c39,@NPreferenceMoney  as c40,@ntotalinmoney  as c41,@UF5 as c42)a
                        where Not EXISTS(select billcode from BillIndex where (BillCode=@Billcode or UF5=@UF5) and BillType=@billtype);";
            // When the NOT EXISTS filter suppresses the insert, SCOPE_IDENTITY() yields no new key for
            // this statement, and ToInt32IfNull(0) turns a null result into 0, which SaleWarehouse
            // treats as an insert failure.
            sql += "select SCOPE_IDENTITY();";
            //获取销售单据号前缀
            string atypeid = GetAtypeid(db, orderIndex.Rows[0]["Stypeid"].ToString(), SaleBilltype);
            // CustomerTotal wins unless it is null or zero. For example, CustomerTotal 0 with
            // totalinmoney 150 stores 150, and CustomerTotal 120 stores 120. The N-prefixed pair
            // below follows the same rule.
            db.AddInParam("totalinmoney", r["CustomerTotal"].ToDecimalIfNull(0M) == 0M ? r["totalinmoney"] : r["CustomerTotal"]);
            db.AddInParam("ntotalinmoney", r["NCustomerTotal"].ToDecimalIfNull(0M) == 0M ? r["ntotalinmoney"] : r["NCustomerTotal"]);
            db.AddInParam("atypeid", r["atypeID"]);
            db.AddInParam("BillCode", ErpOrderNo1);
            // BillDate is today's date with no time part, while checkTime further down keeps the
            // full current time.
            db.AddInParam("BillDate", DateTime.Now.Date);
            db.AddInParam("BillType", SaleBilltype);
            string Comment = "原单:" + param.ERPBillNo + " 第三方回写生成 " + param.remark;
            // The built note (original ERP number, fixed marker text and param.remark) is combined
            // with the order's comment and explain text according to the SummaryOrComment setting.
            // The "Summary" entry goes to the comment column and the "Comment" entry to explain.
            Dictionary<string, string> dic = GetSummaryOrComment(param.RaldalinConfig.SummaryOrComment, Comment, r["Comment"].ToString(), r["explain"].ToString());
            db.AddInParam("Comment", dic["Summary"]);
            db.AddInParam("Explain", dic["Comment"]);
            db.AddInParam("BtypeId", r["btypeid"]);
            db.AddInParam("EtypeId", r["etypeid"]);
            // The stock comes from param.raldalinConfigErp, not from the order row, so the caller
            // must have set that config first.
            db.AddInParam("Ktypeid", param.raldalinConfigErp.KTypeId);
            db.AddInParam("STypeID", r["Stypeid"]);
            db.AddInParam("Checke", r["Checke"]);
            db.AddInParam("Period", r["Period"]);
            db.AddInParam("RedWord", r["redWord"]);
            db.AddInParam("DtypeId", r["DtypeId"]);
            // The new bill is saved as a draft with OrderId -1, and the Rate column is the literal
            // 1 in the SQL.
            db.AddInParam("draft", true);
            db.AddInParam("TEL", r["TEL"]);
            db.AddInParam("PackWay", r["PackWay"]);
            db.AddInParam("Tax", r["Tax"]);
            db.AddInParam("OrderId", -1);
            db.AddInParam("waybillcode", r["WayBillCode"]);
            db.AddInParam("totalmoney", r["totalmoney"]);
            db.AddInParam("preferencemoney", 0);
            db.AddInParam("NPreferenceMoney", 0);
            db.AddInParam("totalqty", r["totalqty"]);
            db.AddInParam("ifcheck", "f");
            db.AddInParam("ptypeid", "");
            db.AddInParam("ktypeid2", "");
            db.AddInParam("ktypeid3", "");
            db.AddInParam("vipCZMoney", 0);
            db.AddInParam("checkTime", DateTime.Now);
            db.AddInParam("IfAudit", r["IfAudit"]);
            db.AddInParam("Assessor", "");
            // The ERP number is also written to Audit_explain and UF5. UF5 is one of the two
            // columns the NOT EXISTS duplicate guard checks.
            db.AddInParam("Audit_explain", ErpOrderNo1);
            db.AddInParam("OtherInOutType", "-1");
            db.AddInParam("CID", r["CID"]);
            db.AddInParam("DealBTypeID", r["btypeid"]);
            db.AddInParam("atypeid1", atypeid);
            db.AddInParam("Ntotalmoney", r["Ntotalmoney"]);
            db.AddInParam("UF5", ErpOrderNo1);
            db.AddInParam("AlertDay", alertDay);
            // Returns the new identity value, or 0 when the guard suppressed the insert and
            // SCOPE_IDENTITY gave null.
            return db.ExecSQLReturnObj(sql).ToInt32IfNull(0);
        }

        /// <summary>
        /// 获取销售订单.
        /// </summary>
        /// <param name="db">The database.</param>
        /// <param name="billNumberId">The ERP bill number identifier.</param>
        /// <returns>DataTable.</returns>
        protected virtual DataTable GetSaleOrderBillInfo(IDataBase db, string billNumberId)
        {
            // Returns the order's lines with the unit, tax and currency columns used by the sales
            // detail insert. Every row carries the requested billNumberID.
            string sql = @"SELECT o.billNumberID,o.ptypeid,o.qty,o.price,o.total,o.UnitID,o.Stypeid,o.KTypeID,o.[comment],o.UnitRate,
                                            o.TaxMoney,o.DiscountPrice,o.SaleTotal,o.TaxPrice,o.TaxTotal,o.Tax,o.OrderID,o.CargoID,
                                           o.entrycode,o.Discount,o.GoodsOrder,o.CurMSalePrice,o.CurMDiscountPrice,o.CurMTaxPrice,o.MTaxPrice,o.MDiscountPrice,
                                              o.MSalePrice,o.IsUnit2,o.GoodsCostPrice,o.GoodsNumber,o.ValidDate,o.ProduceDate,o.IsGift,o.IsCombined,o.ItemID,
                                           o.NTaxMoney,o.NTaxTotal,o.NTotal,o.NTaxPrice,o.NDiscountPrice,o.NSalePrice,o.NSaleTotal
                                    FROM OrderBill o
                                    where o.billNumberID=@billNumberID
	                                order by o.billNumberID asc ";
            db.AddInParam("billNumberID", billNumberId);
            return db.GetDataTable(sql);
        }
        #endregion
    }
}
