using System;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.Enum;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V993
{
    /// <summary>
    /// 用友A8单据同步处理过程类
    /// </summary>
    public partial class WMS : V992.WMS
    { 
        /// <summary>
        /// 生成单据索引表
        /// </summary>
        public virtual int AddBillIndex(IDataBase db, string number, AddDataParam addDataParam, DataTable billIndex)
        {
            // Only the first row of billIndex is read, so an empty table throws
            // IndexOutOfRangeException before any SQL runs.
            var row = billIndex.Rows[0];         
            // INSERT…SELECT from a one-row derived table guarded by NOT EXISTS: nothing is
            // inserted when a BillIndex row of the same billtype already has this Billcode or this
            // UF5. Column alertday is fixed at 9999 and Rate at 1 in the SQL text, not taken from
            // parameters.
            var sqlmanager= " \r\n INSERT  INTO [BillIndex] " +
                                    "( [btypeid], [etypeid], [ktypeid], [BillDate], [Billcode], [billtype], [totalmoney],\r\n " +
                                        "  [totalinmoney], [totalqty], [period], [Checke], [RedWord], [comment], [explain], [Tax],\r\n" +
                                        " [OrderId], [waybillcode], [TEL], [DtypeId], STypeID, ifcheck, ptypeid, ktypeid2, vipCZMoney,\r\n" +
                                         "                                          ktypeid3, checkTime, IfAudit, Assessor, Audit_explain, OtherInOutType, alertday, atypeid,\r\n " +
                                         "                                         draft, CID, DealBTypeID, Ntotalmoney, ATypeID1, Rate,preferencemoney,NPreferenceMoney,ntotalinmoney,UF5) " +
                                        "                select * from ( select " +
                                        "                                     @btypeid as c1, @etypeid as c2, @ktypeid as c3, @BillDate as c4, @Billcode as c5, @billtype as c6, @totalmoney as c7, \r\n" +
                             "                @totalinmoney as c8, @totalqty as c9, @period as c10,\r\n" +
                             "                  @Checke as c11, @RedWord as c12, @Comment as c13, @explain as c14, @Tax as c15, @OrderId as c16, @WayBillCode as c17, @TEL as c18,\r\n" +
                             "               @DtypeId as c19, @STypeID as c20, @ifcheck as c21,\r\n" +
                             "                  @ptypeid as c22, @ktypeid2 as c23, @vipCZMoney  as c24, @ktypeid3  as c25, @checkTime  as c26, @IfAudit  as c27, @Assessor  as c28, @Audit_explain  as c29, @OtherInOutType  as c30,\r\n" +
                             "                  9999  as c31, @atypeid  as c32, @draft  as c33, @CID  as c34, @DealBTypeID  as c35, @Ntotalmoney  as c36, @atypeid1  as c37, 1  as c38,@preferencemoney  as c39,@NPreferenceMoney  as c40,@ntotalinmoney  as c41,@UF5 as c42)a \r\n" +
                             "        where Not EXISTS(select billcode from BillIndex where (BillCode=@Billcode or UF5=@UF5) and BillType=@billtype);";
            // The batch's result is the identity created in this scope. When the NOT EXISTS guard
            // skips the insert, SCOPE_IDENTITY yields NULL, and the caller receives whatever
            // ToInt32IfNull makes of that.
            sqlmanager += $"select SCOPE_IDENTITY();";
            // Each parameter is filled from the header row or from a constant, matched to an @
            // placeholder in the SQL text above.
            db.AddInParam("totalinmoney", row["totalinmoney"]);
            db.AddInParam("ntotalinmoney", row["ntotalinmoney"]);
            db.AddInParam("atypeid", row["atypeID"]);

            db.AddInParam("BillCode", row["BillCode"]);
            db.AddInParam("BillDate", row["BillDate"]);
            db.AddInParam("BillType", row["BillType"]);
            db.AddInParam("Comment", row["Comment"]);
            db.AddInParam("Explain", row["Explain"]);
            db.AddInParam("BtypeId", row["btypeid"]);
            db.AddInParam("EtypeId", row["etypeid"]);
            db.AddInParam("Ktypeid", row["ktypeid"]);
            db.AddInParam("STypeID", row["Stypeid"]);
            db.AddInParam("Checke", row["Checke"]);
            db.AddInParam("Period", row["Period"]);
            db.AddInParam("RedWord", row["redWord"]);
            db.AddInParam("DtypeId", row["DtypeId"]);
            // The header is always inserted with draft set to true.
            db.AddInParam("draft", true);
            db.AddInParam("TEL", row["TEL"]);
            db.AddInParam("PackWay", row["PackWay"]);
            db.AddInParam("Tax", row["Tax"]);
            // OrderId is not copied from the row; it is always -1.
            db.AddInParam("OrderId", -1);
            db.AddInParam("waybillcode", row["WayBillCode"]);
            db.AddInParam("totalmoney", row["totalmoney"]);
            db.AddInParam("preferencemoney", 0);
            db.AddInParam("NPreferenceMoney", 0);
            db.AddInParam("totalqty", row["totalqty"]);
            db.AddInParam("ifcheck", "f");
            db.AddInParam("ptypeid", "");
            db.AddInParam("ktypeid2", "");
            db.AddInParam("ktypeid3", "");
            db.AddInParam("vipCZMoney", 0);
            // checkTime is the client's local time at insert, not a value from the source
            // document.
            db.AddInParam("checkTime", DateTime.Now);
            db.AddInParam("IfAudit", row["IfAudit"]);
            db.AddInParam("Assessor", "");
            // Audit_explain receives the same UF5 value that is written to the UF5 column and used
            // in the duplicate check.
            db.AddInParam("Audit_explain", row["UF5"]);
            db.AddInParam("OtherInOutType", "-1");
            db.AddInParam("CID", row["CID"]);
            // DealBTypeID reuses the btypeid column of the source row.
            db.AddInParam("DealBTypeID", row["btypeid"]);
            db.AddInParam("atypeid1", row["ATypeID1"]);
            db.AddInParam("Ntotalmoney", row["Ntotalmoney"]);
            db.AddInParam("UF5", row["UF5"]);
            // ExecSQLReturnObj runs the insert and the identity select as one batch, so
            // SCOPE_IDENTITY sees the insert from the same scope.
            return db.ExecSQLReturnObj(sqlmanager).ToInt32IfNull();
        }

        /// <summary>
        /// 入库加款项
        /// </summary>
        /// <param name="db"></param>
        /// <param name="indexId"></param>
        /// <param name="addDataParam"></param>
        /// <param name="addDataSet"></param>
        /// <returns></returns>
        public virtual  string AddBakDly(IDataBase db,int indexId, AddDataParam addDataParam, DataSet addDataSet)
        {
            // ParamCallBack supplies the detail list, order type code, bill date, config and ERP
            // bill number used below.
            var paramCallBack = addDataParam.ParamCallBack;
            var lst = paramCallBack.detail;
            // A null or empty detail list stops before any database work and returns an error
            // message. Success is signalled by the empty string at the end.
            if (lst == null || lst.Count < 1)
            {
                return "单据无明细信息！";
            }

            // indexTable row 0 supplies Summary, Comment and BillDate for the header update.
            DataTable indexTable = addDataSet.Tables[indexTableName];
            DataTable detailTable = addDataSet.Tables[detailTableName];
            decimal qty = 0, totalMoney = 0;

            // For these two inbound types, every detail row in the DataSet is stamped with indexId
            // before SyncEvent3 sees it. The totals accumulate through ToDecimalIfNull, e.g. Qty 3
            // and 2 with TaxTotal 30 and 20.5 give qty 5 and totalMoney 50.5.
            if (addDataParam.UpOderType == EnumUpOrderType.GysOutInstore ||
                addDataParam.UpOderType == EnumUpOrderType.SprinIntoStockSheet)
            {
                foreach (DataRow item in detailTable.Select())
                {
                    item["BillNumberId"] = indexId;
                    qty += item["Qty"].ToDecimalIfNull();
                    totalMoney += item["TaxTotal"].ToDecimalIfNull();
                }
            }
            else if (addDataParam.UpOderType == EnumUpOrderType.YYTInventoryCountingOrder
                || addDataParam.UpOderType == EnumUpOrderType.SprinProfitLossBill)
            {
                // Counting and profit/loss bills take their totals from the second detail table
                // instead of detailTableName.
                var table2 = addDataSet.Tables[detailTableName2];
                // Field<decimal> throws if a Qty or TaxTotal cell is DBNull or is not a decimal,
                // unlike the ToDecimalIfNull path above.
                qty = table2.AsEnumerable().Sum(row => row.Field<decimal>("Qty"));
                totalMoney = table2.AsEnumerable().Sum(row => row.Field<decimal>("TaxTotal"));
            }
            else
            {
                // Any other order type sums the main detail table without touching BillNumberId.
                qty = detailTable.AsEnumerable().Sum(row => row.Field<decimal>("Qty"));
                totalMoney = detailTable.AsEnumerable().Sum(row => row.Field<decimal>("TaxTotal"));
            }

            // The optional SyncEvent3 hook runs with the same db, indexId and DataSet after the
            // totals are computed and before the header update.
            if (SyncEvent3 != null)
            {
                SyncEvent3(db, indexId, addDataParam, addDataSet);
            }
            // The header's Comment column is fed from the Summary field, and its Explain column
            // from the Comment field.
            db.AddInParam("Comment", indexTable.Rows[0]["Summary"]);
            db.AddInParam("Explain", indexTable.Rows[0]["Comment"]);
            // The order type is compared as a string against the enum member names. Only the two
            // inbound types keep BillDate as it is; every other type recomputes it.
            if (paramCallBack.orderTypeCode != EnumUpOrderType.GysOutInstore.ToString()
                && paramCallBack.orderTypeCode != EnumUpOrderType.SprinIntoStockSheet.ToString())
            {
                // GetBillDate gets the config ExtInfo, the callback's billDate, the row's current
                // date text and the "yyyy-MM-dd" format. Its result is written back into the
                // DataSet row before it is used as a parameter.
                indexTable.Rows[0]["BillDate"] = GetBillDate(
                    paramCallBack.RaldalinConfig.ExtInfo, paramCallBack.billDate,
                    indexTable.Rows[0]["BillDate"].ToString(), "yyyy-MM-dd");
                db.AddInParam("BillDate", indexTable.Rows[0]["BillDate"]);
            }
            else
            {
                db.AddInParam("BillDate", indexTable.Rows[0]["BillDate"]);
            }
            // A null ERP bill number becomes an empty string, so the update then matches only rows
            // whose Billcode is empty.
            db.AddInParam("ERPBillNo", paramCallBack.ERPBillNo ?? string.Empty);
            // The header is found by billtype and Billcode, not by indexId. qty and totalMoney are
            // put into the SQL text, and totalMoney uses "0.00", so 50.5 is stored as 50.50 in
            // both totalmoney and NTotalMoney.
            db.ExecSQL(
                $"update BillIndex set LastUpdateTime='{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}',BillDate=@BillDate,Comment=@Comment,Explain=@Explain,totalqty = {qty},totalmoney = {totalMoney.ToString("0.00")},NTotalMoney= {totalMoney.ToString("0.00")}where billtype = {addDataParam.ErpVchType} and Billcode = @ERPBillNo;");
            return string.Empty;
        }
        /// <summary>
        /// 销售订单单据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="indexId"></param>
        /// <param name="addDataParam"></param>
        /// <param name="addDataSet"></param>
        public void AddTBType_Sale(IDataBase db, int indexId, AddDataParam addDataParam, DataSet addDataSet)
        {
            // DelDraftQTY runs while the old detail rows still exist and DraftQTY only after the
            // new rows are inserted; the delete-then-insert between them makes repeated calls for
            // the same indexId replace rows rather than add to them.
            DelDraftQTY(db, indexId.ToInt32IfNull(), SaleBilltype.ToInt32IfNull());
            db.ExecSQL($"delete SaleBill where BillNumberID={indexId};");
            // The whole detail table goes to the procedure as a structured parameter of type
            // TBType_Sale, so its columns must line up with that table type.
            db.AddInParam("details", SqlDbType.Structured, "TBType_Sale", addDataSet.Tables[detailTableName]);
            db.ExecProc("Gp_InsertSaleBillDT");
            DraftQTY(db, indexId.ToInt32IfNull(), SaleBilltype.ToInt32IfNull());
           // Extra account rows are written only when the DataSet has an accountTable with at
           // least one row.
           DataTable dt= addDataSet.Tables["accountTable"];
            if (dt!=null&&dt.Rows.Count>0)
            {
                this.AddMultAtype(db, dt);
            }
           
        }
        /// <summary>  /// 销售退货订单单据       /// </summary>      
        public void AddTBType_SaleBack(IDataBase db, int indexId, AddDataParam addDataParam, DataSet addDataSet)
        {
            // Sales returns use SaleOrderReturnBilltype for both draft-quantity calls and replace
            // rows in salebackbill.
            DelDraftQTY(db, indexId.ToInt32IfNull(), SaleOrderReturnBilltype.ToInt32IfNull());
            db.ExecSQL($"delete salebackbill where BillNumberID={indexId};");
            db.AddInParam("details", SqlDbType.Structured, "TBType_SaleBack", addDataSet.Tables[detailTableName]);
            db.ExecProc("Gp_InsertSaleBackBillDT");
            DraftQTY(db, indexId.ToInt32IfNull(), SaleOrderReturnBilltype.ToInt32IfNull());
        }
        
        /// <summary>     
        /// 采购订单
        /// </summary>      
        public void AddTbType_Buy(IDataBase db, int indexId, AddDataParam addDataParam, DataSet addDataSet)
        {
            // Purchase orders pass the detail table under the parameter name "tb" rather than
            // "details".
            DelDraftQTY(db, indexId.ToInt32IfNull(), BuyBilltype.ToInt32IfNull());
            db.ExecSQL($"delete BuyBill where BillNumberID={indexId};");
            db.AddInParam("tb", SqlDbType.Structured, "TbType_Buy", addDataSet.Tables[detailTableName]);
            db.ExecProc("GP_InsertBuyBillDT");
            DraftQTY(db, indexId.ToInt32IfNull(), BuyBilltype.ToInt32IfNull());
        }
        
        /// <summary>     
        /// 采购退货
        /// </summary>      
        public void AddTbType_BuyBack(IDataBase db, int indexId, AddDataParam addDataParam, DataSet addDataSet)
        {
            // The bill type here is the literal "6" converted through ToInt32IfNull, not a named
            // member.
            DelDraftQTY(db, indexId.ToInt32IfNull(), "6".ToInt32IfNull());
            db.ExecSQL($"delete BuyBackBill where BillNumberID={indexId};");
            db.AddInParam("tb", SqlDbType.Structured, "TbType_BuyBack", addDataSet.Tables[detailTableName]);
            db.ExecProc("GP_InsertBuyBackBillDT");
            DraftQTY(db, indexId.ToInt32IfNull(), "6".ToInt32IfNull());
        }

        /// <summary>  /// 其他出入库单     /// </summary>  
        public void AddTBType_OtherInOutBill(IDataBase db, int indexId, AddDataParam addDataParam, DataSet addDataSet)
        {
            // ErpVchType from the caller decides the bill type, so this one method serves every
            // bill type routed to otherinoutbill.
            DelDraftQTY(db, indexId.ToInt32IfNull(), addDataParam.ErpVchType.ToInt32IfNull());
            db.ExecSQL($"delete otherinoutbill where BillNumberID={indexId};");
            db.AddInParam("details", SqlDbType.Structured, "TBType_OtherInOutBill", addDataSet.Tables[detailTableName]);
            db.ExecProc("Gp_InsertOtherInOutBillDT");
            DraftQTY(db, indexId.ToInt32IfNull(), addDataParam.ErpVchType.ToInt32IfNull());
        }
        
        /// <summary>     /// 调拨单     /// </summary>      
        public void AddTBType_MoveBill(IDataBase db, int indexId, AddDataParam addDataParam, DataSet addDataSet)
        {
            // Transfer bills use TransferOrderBilltype and replace rows in movebill.
            DelDraftQTY(db, indexId.ToInt32IfNull(), TransferOrderBilltype.ToInt32IfNull());
            db.ExecSQL($"delete movebill where BillNumberID={indexId};");
            db.AddInParam("details", SqlDbType.Structured, "TBType_MoveBill", addDataSet.Tables[detailTableName]);
            db.ExecProc("Gp_InsertMoveBillDT");
            DraftQTY(db, indexId.ToInt32IfNull(), TransferOrderBilltype.ToInt32IfNull());
        }
         /// <summary>     /// 变价调拨单     /// </summary>       
        public void AddTBType_MoveBjBill(IDataBase db, int indexId, AddDataParam addDataParam, DataSet addDataSet)
        {
            // Price-change transfers use TransferOrderBilltype2 and replace rows in MoveBjBill.
            DelDraftQTY(db, indexId.ToInt32IfNull(), TransferOrderBilltype2.ToInt32IfNull());
            db.ExecSQL($"delete MoveBjBill where BillNumberID={indexId};");
            db.AddInParam("details", SqlDbType.Structured, "TBType_MoveBjBill", addDataSet.Tables[detailTableName]);
            db.ExecProc("GP_InsertMoveBjBillDT");
            DraftQTY(db, indexId.ToInt32IfNull(), TransferOrderBilltype2.ToInt32IfNull());
        }
        
        /// <summary>     /// 组装 拆卸单     /// </summary>      
        public void AddTBType_DissBill(IDataBase db, int indexId, AddDataParam addDataParam, DataSet addDataSet)
        {
            // Assembly/disassembly bills use DisAndAssVchtype and replace rows in disassemblebill.
            DelDraftQTY(db, indexId.ToInt32IfNull(), DisAndAssVchtype.ToInt32IfNull());
            db.ExecSQL($"delete disassemblebill where BillNumberID={indexId};");
            db.AddInParam("details", SqlDbType.Structured, "TBType_DissBill", addDataSet.Tables[detailTableName]);
            db.ExecProc("Gp_InsertDissBillDT");
            DraftQTY(db, indexId.ToInt32IfNull(), DisAndAssVchtype.ToInt32IfNull());
        }

        /// <summary>     
        /// 送货订单	
        /// </summary>    
        public void AddTbType_GiveMe(IDataBase db, int indexId, AddDataParam addDataParam, DataSet addDataSet)
        {
            // Delivery orders pass the table under "tb" and use ReceiveOrderVchtype for both
            // draft-quantity calls.
            DelDraftQTY(db, indexId.ToInt32IfNull(), ReceiveOrderVchtype.ToInt32IfNull());
            db.ExecSQL($"delete GivemeBill where BillNumberID={indexId};");
            db.AddInParam("tb", SqlDbType.Structured, "TbType_GiveMe", addDataSet.Tables[detailTableName]);
            db.ExecProc("Gp_InsertGivemeBillDT");
            DraftQTY(db, indexId.ToInt32IfNull(), ReceiveOrderVchtype.ToInt32IfNull());
        }
        
        /// <summary>     
        /// 销售换货单	
        /// </summary>      
        public void AddTBType_SaleGoodsExchange(IDataBase db, int indexId, AddDataParam addDataParam, DataSet addDataSet)
        {
            // UpOutput maps to "O" and anything else to "I". The delete then removes only this
            // direction's rows, and rows of the other direction for the same BillNumberID remain.
            string type = addDataParam.OrderInOrOut == EnumUpInOrOut.UpOutput ? "O" : "I";
            DelDraftQTY(db, indexId.ToInt32IfNull(), SaleGoodsExchangeType.ToInt32IfNull());
            db.ExecSQL($"delete SaleGoodsExchangeBill where BillNumberID={indexId}" + $" and inorout='{type}';");
            db.AddInParam("details", SqlDbType.Structured, "TBType_SaleGoodsExchange", addDataSet.Tables[detailTableName]);
            db.ExecProc("Gp_InsertSaleGoodsExchangeBillDT");
            DraftQTY(db, indexId.ToInt32IfNull(), SaleGoodsExchangeType.ToInt32IfNull());
        }
       
        /// <summary>     
        /// 业务调拨单	
        /// </summary>      
        public void AddTBType_STypeMoveBill(IDataBase db, int indexId, AddDataParam addDataParam, DataSet addDataSet)
        {
            // Business transfers take their bill type from ErpVchType, like the other in/out
            // method.
            DelDraftQTY(db, indexId.ToInt32IfNull(), addDataParam.ErpVchType.ToInt32IfNull());
            db.ExecSQL($"delete STypeMoveBill where BillNumberID={indexId};");
            db.AddInParam("details", SqlDbType.Structured, "TBType_STypeMoveBill", addDataSet.Tables[detailTableName]);
            db.ExecProc("GP_InsertSTypeMoveBillDT");
            DraftQTY(db, indexId.ToInt32IfNull(), addDataParam.ErpVchType.ToInt32IfNull());
        }
        
        /// <summary>     
        /// 代销单	
        /// </summary>      
        public void AddTbType_Commission(IDataBase db, int indexId, AddDataParam addDataParam, DataSet addDataSet)
        {
            // Commission bills pass the table under "tb" and take their bill type from ErpVchType.
            DelDraftQTY(db, indexId.ToInt32IfNull(), addDataParam.ErpVchType.ToInt32IfNull());
            db.ExecSQL($"delete commissionbill where BillNumberID={indexId};");
            db.AddInParam("tb", SqlDbType.Structured, "TbType_Commission", addDataSet.Tables[detailTableName]);
            db.ExecProc("Gp_InsertCommissionBillDT");
            DraftQTY(db, indexId.ToInt32IfNull(), addDataParam.ErpVchType.ToInt32IfNull());
        }
       
        /// <summary>     
        /// 赠送单	
        /// </summary>      
        public void AddTBType_Give(IDataBase db, int indexId, AddDataParam addDataParam, DataSet addDataSet)
        {
            // Gift bills use GiveOrderVchtype and replace rows in givebill.
            DelDraftQTY(db, indexId.ToInt32IfNull(),GiveOrderVchtype.ToInt32IfNull());
            db.ExecSQL($"delete givebill where BillNumberID={indexId};");
            db.AddInParam("details", SqlDbType.Structured, "TbType_Give", addDataSet.Tables[detailTableName]);
            db.ExecProc("GP_InsertGiveBillDT");
            DraftQTY(db, indexId.ToInt32IfNull(),GiveOrderVchtype.ToInt32IfNull());
        }
        
        /// <summary>     
        /// 组合产品销售单	
        /// </summary>      
        public void AddTBType_CombinationSale(IDataBase db, int indexId, AddDataParam addDataParam, DataSet addDataSet)
        {
            // The multi-account table is read by ERP bill number and bill type "12" before any
            // delete. AddMultAtype is then called with it unconditionally at the end.
            DataTable dt= GetMulAccount(db, addDataParam.ParamCallBack.ERPBillNo, "12");
            DelDraftQTY(db, indexId.ToInt32IfNull(), "12".ToInt32IfNull());
            // Both combination tables are cleared for this BillNumberID in one batch before either
            // procedure runs.
            db.ExecSQL($"delete PT_Combin_SaleBill where BillNumberID={indexId};" +
                       $"delete PT_Combin_SaleBillDetail where BillNumberID={indexId};"
            );
            // The first procedure gets detailTableName and the second gets detailTableName2, both
            // under the same parameter name and table type.
            db.AddInParam("details", SqlDbType.Structured, "TBType_CombinationSale", addDataSet.Tables[detailTableName]);
            db.ExecProc("Gp_InsertCombinationSaleBillDT");
            db.AddInParam("details", SqlDbType.Structured, "TBType_CombinationSale", addDataSet.Tables[detailTableName2]);
            db.ExecProc("Gp_InsertCombinationSaleBillDetailsDT");
            // Combination bills finish with DraftCombinQTY instead of DraftQTY.
            DraftCombinQTY(db, indexId.ToInt32IfNull(), "12".ToInt32IfNull());
            AddMultAtype(db, dt);
        }
        
        /// <summary>
        /// 组合产品销售退货单	
        /// </summary>      
        public void AddTBType_CombinationSaleBack(IDataBase db, int indexId, AddDataParam addDataParam, DataSet addDataSet)
        {
            // Unlike the combination sale, the return takes its account rows from the DataSet's
            // accountTable and writes them only when that table has rows.
            DelDraftQTY(db, indexId.ToInt32IfNull(), CombinationProductSaleReturnType.ToInt32IfNull());
            db.ExecSQL($"delete PT_Combin_SaleBackBill where BillNumberID={indexId};" +
                       $"delete PT_Combin_SaleBackBillDetail where BillNumberID={indexId};"
            );
            // The main table and the second detail table both use table type
            // TBType_CombinationSaleBack, each for its own procedure.
            db.AddInParam("details", SqlDbType.Structured, "TBType_CombinationSaleBack", addDataSet.Tables[detailTableName]);
            db.ExecProc("Gp_InsertCombinationSaleBackBillDT");
            db.AddInParam("details", SqlDbType.Structured, "TBType_CombinationSaleBack", addDataSet.Tables[detailTableName2]);
            db.ExecProc("Gp_InsertCombinationSaleBackBillDetailDT");
            DraftCombinQTY(db, indexId.ToInt32IfNull(), CombinationProductSaleReturnType.ToInt32IfNull());
            DataTable dt = addDataSet.Tables["accountTable"];
            if (dt != null && dt.Rows.Count > 0)
            {
                this.AddMultAtype(db, dt);
            }
        }
    }
}
