/*
 * Turns a WMS stock-count request into an ERP stock check bill, and reads ERP bills back as
 * DataSets for the sync layer. AddInventoryBill first makes sure the WMS number has no related ERP
 * bill and resolves the ERP config. GetFxERPS3PDDBill then builds the header and lines from local
 * base tables, ToS3APIStockCheckBill saves the bill through the S3 SDK, and the outcome is stored
 * as a RaldalinUpInOrder row. The two CheckBatch overloads ask the Web_StockGoodsNumber procedure
 * which batches are visible and throw unless the detail's batch and dates appear. GetErpBillInfo
 * and GetBillIndex map a bill kind to its index and detail tables, run a multi-statement query and
 * rename the result tables after those table names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Business.Sync.CustomEx;
using System.Data;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.SDK.FxS3;
using RALDALIN.SDK.FxS3.ModelParam;
using RALDALIN.SDK.FxS3.ModelResult;
using RALDALIN.SDK.BelvaLix;
using RALDALIN.SDK.JalveVan;
using RALDALIN.SDK.SELDAZO;
using RALDALIN.Client.Infrastructure;
using RALDALIN.SDK.HH;
using RALDALIN.SDK.FxS3.Model;
using System.Linq.Expressions;


namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V65
{
    public partial class WMS : IWMS
    {
        /// <summary>
        /// Returns the ERP number once the save call finishes, whether the SDK reports success or
        /// not. A rejected save is only recorded in the sync table as FailSync and is not thrown to
        /// the caller.
        /// </summary>
        public override string AddInventoryBill(IDataBase db, int shopID, ParamInventoryBill param, RaldalinConfig cfg)
        {
            // erpNumber is derived from the WMS bill number and the shop. It becomes both the bill
            // code sent to the ERP and the ErpOrderNo of the sync record.
            string erpNumber = OrderImportUtil.getErpNumber(param.WMSBillNo, shopID);

            #region 验证ERP中已经有相关单据（类型有相关单据、已审核、已作废）
            // A non-empty result means this WMS bill already produced an ERP bill. The request
            // then stops before any config lookup or save, and the exception carries StopCallBack
            // and the related number.
            string relatErpBillno = IsExitByWMSNumber(db, param.WMSBillNo, shopID, 1);
            if (!relatErpBillno.IsNullOrWhiteSpace())
            {
                throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + relatErpBillno, relatErpBillno);
            }
            #endregion

            #region 鉴权

            // The storage number is needed twice: to resolve the ERP config here, and in
            // GetFxERPS3PDDBill to find the warehouse row in Bas_Stock.
            if (param.storageNo.IsNullOrEmpty())
            {
                throw new WMSException(-2, "请传入仓库编号");
            }
            var paramConfig = new ParamConfig { shopId = shopID, storageNo = param.storageNo, empNo = param.empNo };
            // configErp supplies the employee (EtypeInfo) that GetFxERPS3PDDBill uses as maker and
            // to look up the SType.
            RaldalinConfigErp configErp = GetErpConfig(db, paramConfig, cfg);
            #endregion

            var raldalinUpInOrderDal = new RaldalinUpInOrderDal();
            var raldalinUpInOrder = new RaldalinUpInOrder();
            try
            {
                // An exception thrown here that is not a WMSException, such as Rows[0] on an empty
                // lookup, passes the catch below, so no sync record is written for it.
                FxERPS3PDDIndex s3pddBill = GetFxERPS3PDDBill(db, erpNumber, param, configErp, cfg);
                var result = ToS3APIStockCheckBill(db, shopID, s3pddBill, false); // 库存盘点，直接生成已审核订单；
                // The record's identity, dates, type and original JSON are filled before the
                // result is checked, so the success and failure branches store the same fields
                // apart from status.
                raldalinUpInOrder.ErpOrderNo = erpNumber;
                raldalinUpInOrder.ThirdOrderNo = param.WMSBillNo;
                // billDate is converted once with ToDateTimeIfNull and used for both the create
                // time and the update time.
                raldalinUpInOrder.BillCreateTime = param.billDate.ToDateTimeIfNull();
                raldalinUpInOrder.BillUpdateTime = param.billDate.ToDateTimeIfNull();
                raldalinUpInOrder.ErpOrderState = "F"; //审核
                raldalinUpInOrder.ShopId = shopID;
                raldalinUpInOrder.ErpOrderType = EnumUpOrderType.库存盘点单.ToString();
                raldalinUpInOrder.ErpOrderTypeName = EnumUpOrderType.库存盘点单.ToDescription();
                raldalinUpInOrder.OriginalInfo = param.GetJsonByObj();

                // Only the first SDK error message is kept in Message.
                if (result.Code != 0 && result.Errors.Count > 0)
                {
                    raldalinUpInOrder.IsSync = (int)EnumUpOrderStatus.FailSync;
                    raldalinUpInOrder.Message = result.Errors[0].ErrorMessage;
                }
                else
                {
                    // On success the callback numbers pair the WMS bill number with the new ERP
                    // number.
                    raldalinUpInOrder.CallBackOrderNo = param.WMSBillNo;
                    raldalinUpInOrder.CallBackErpNewOrderNo = raldalinUpInOrder.ErpOrderNo;
                    raldalinUpInOrder.IsSync = (int)EnumUpOrderStatus.Synced;
                }
                // On the normal path the record is written exactly once per call, whichever branch
                // ran.
                raldalinUpInOrderDal.AddRaldalinUpInOrder(db, raldalinUpInOrder);
            }
            catch (WMSException ex)
            {
                // This can run after the record was already filled or written in the try block. A
                // WMSException from AddRaldalinUpInOrder itself leads to a second insert attempt
                // here.
                raldalinUpInOrder.IsSync = (int)EnumUpOrderStatus.FailSync;
                raldalinUpInOrder.Message = ex.Message;
                raldalinUpInOrderDal.AddRaldalinUpInOrder(db, raldalinUpInOrder);
                // The rethrown exception keeps the error code and message, but not the original
                // stack trace.
                throw new WMSException(ex.ErrorCode, ex.Message);
            }
            return erpNumber;
        }

        /// <summary>
        /// A new SDK client is built on every call, configured by GetFxSDKCfgInfo for this shop
        /// with the version string "2.0". The save result is returned as is, so the caller inspects
        /// its Code and Errors.
        /// </summary>
        protected FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> ToS3APIStockCheckBill(IDataBase db, int shopID, FxERPS3PDDIndex fxs3Index, bool isPass)
        {
            IxsaVanS3SDKV2 ixsaVanS3SDKV2 = new IxsaVanS3SDKV2(new IxsaVanS3Helper().GetFxSDKCfgInfo(db, shopID, "2.0"));
            return ixsaVanS3SDKV2.SelfStockCheckBillSave(fxs3Index, isPass);
        }
        /// <summary>
        /// The header data comes from row 0 of two lookup queries, so both the warehouse code and
        /// the maker's SType must exist. An empty table makes Rows[0] throw an
        /// IndexOutOfRangeException.
        /// </summary>
        public FxERPS3PDDIndex GetFxERPS3PDDBill(IDataBase db, string erpNumber, ParamInventoryBill param, RaldalinConfigErp configErp, RaldalinConfig cfg)
        {
            FxERPS3PDDIndex fxERPS3PDDIndex = new FxERPS3PDDIndex();
            // The left join keeps the warehouse even when it has no default cargo type. CargoID
            // and CFullName are then DBNull, and every detail gets them as empty strings.
            DataTable dtKtype = db.GetDataTable("select a.KID,a.UserCode,a.FullName,b.CargoID,b.FullName CFullName from Bas_Stock a left join Bas_CargoType b on a.KID = b.KID and b.IsDefault = 1  where a.UserCode = '" + (param.storageNo ?? "").Replace("'", "''") + "';");
            // The SType is reached through the maker employee's SID, so the header and every line
            // carry the maker's SType.
            DataTable dtstype = db.GetDataTable("select * from Bas_SType where SID = (select SID from Bas_Employee where EID=" + configErp.EtypeInfo.Erec + ")");
            #region 基础信息

            // The same "-1" is written into every detail's BillNumberID below.
            fxERPS3PDDIndex.BillNumberID = "-1";
            fxERPS3PDDIndex.BillDate = param.billDate;
            fxERPS3PDDIndex.BillCode = erpNumber;
            fxERPS3PDDIndex.BillType = "306";
            fxERPS3PDDIndex.Draft = "true";
            fxERPS3PDDIndex.Maker = configErp.EtypeInfo.Erec;
            fxERPS3PDDIndex.MakerName = configErp.EtypeInfo.EFullName;
            fxERPS3PDDIndex.SID = dtstype.Rows[0]["SID"].ToString();
            fxERPS3PDDIndex.SFullName = dtstype.Rows[0]["FullName"].ToString();
            fxERPS3PDDIndex.EID = fxERPS3PDDIndex.Maker;
            fxERPS3PDDIndex.EFullName = fxERPS3PDDIndex.MakerName;
            fxERPS3PDDIndex.Comment = param.remark;
            fxERPS3PDDIndex.IfSerialCheck = "false";
            fxERPS3PDDIndex.StockQtyEndDate = param.endDate.ToDateTimeIfNull().ToString();
            fxERPS3PDDIndex.KID = dtKtype.Rows[0]["KID"].ToString();
            fxERPS3PDDIndex.KFullName = dtKtype.Rows[0]["FullName"].ToString();
            fxERPS3PDDIndex.Details = new List<FxERPS3PDDDetail>();
            #endregion

            // All sku codes go into one quoted IN list, so products and stock are each loaded with
            // a single query instead of one query per line.
            string pUserCode = ToQuotedSqlList(param.detail.Select(x => x.skuNo));

            // isSetDate is read from the config's ExtInfo. It decides whether produce and valid
            // dates are kept for products without batch tracking.
            bool isSetDate = IsSetDate(cfg.ExtInfo);

            DataTable dtProduct = db.GetDataTable("select * from Bas_PType where UserCode in (" + pUserCode + ");");
            // Stock rows are limited to the request's warehouse KID. Each row keeps its batch
            // number and dates, so a line can be matched to one exact batch.
            DataTable dtStockQty = db.GetDataTable(string.Format("select a.PID,a.KID,a.Qty,a.FloatQty,GoodsNumber,ProduceDate,ValidDate  from Main_GoodsStocks_Qty a inner join Bas_PType b on a.PID = b.PID " +
                " where b.UserCode in ({0}) and a.KID = {1}", pUserCode, dtKtype.Rows[0]["KID"]));

            for (int i = 0; i < param.detail.Count; i++)
            {
                var item = param.detail[i];
                // A line must match on both code and full name. A line with a known code but a
                // different name finds no row and is skipped.
                var dtrs = dtProduct.Select("UserCode='" + (item.skuNo ?? "").Replace("'", "''") + "' and FullName='" + (item.skuName ?? "").Replace("'", "''") + "' ");
                if (dtrs.Length == 0)
                {
                    // Skipped lines are dropped without an error. The bill can hold fewer details
                    // than the request, and a request with no matching line yields a header with
                    // an empty Details list.
                    continue;
                }
                // Book quantities stay "0" when no stock row matches, for example for a batch
                // never stocked in this warehouse.
                string stockQty = "0";
                string stockFloatQty = "0";
                var row = dtrs[0];
                // The match needs the same product, warehouse, batch number, produce date and
                // valid date. Only the first matching row is used.
                var stockRow = dtStockQty.Select(string.Format(" PID = {0} and KID = {1}  and GoodsNumber='{2}' and ProduceDate = '{3}' and ValidDate = '{4}' ", row["PID"],
                    fxERPS3PDDIndex.KID, item.batchNumber, item.manufactureDate, item.validityDate));
                if (stockRow.Length > 0)
                {
                    stockQty = stockRow[0]["Qty"].ToString();
                    stockFloatQty = stockRow[0]["FloatQty"].ToString();
                }
                #region 明细
                FxERPS3PDDDetail Detail = new FxERPS3PDDDetail();
                Detail.__RowIndex = i.ToString();
                Detail.BillNumberID = "-1";
                Detail.KID = fxERPS3PDDIndex.KID;
                // Every line takes the warehouse's default cargo type from the lookup.
                Detail.CargoID = dtKtype.Rows[0]["CargoID"].ToString();
                Detail.CargoFullName = dtKtype.Rows[0]["CFullName"].ToString();
                Detail.PID = row["PID"].ToString();
                Detail.SID = fxERPS3PDDIndex.SID;
                Detail.SFullName = fxERPS3PDDIndex.SFullName;
                Detail.CostingMethod = "0";
                Detail.UserCode = item.skuNo;
                Detail.FullName = item.skuName;
                // Qty and MQty are the counted quantities from the request. The line's own
                // FloatQty is always "0".
                Detail.Qty = item.qty;
                Detail.MQty = item.mqty;
                Detail.FloatQty = "0";
                Detail.ID = "0";
                // Products with IfUseGoodsNum "1" keep the batch number and dates from the
                // request. Other products always get an empty batch number, and keep the dates
                // only when isSetDate is true.
                if (row["IfUseGoodsNum"].ToString() == "1")
                {
                    Detail.GoodsNumber = item.batchNumber;
                    Detail.ProduceDate = item.manufactureDate;
                    Detail.ValidDate = item.validityDate;
                }
                else
                {
                    Detail.GoodsNumber = "";
                    Detail.ProduceDate = isSetDate ? item.manufactureDate : "";
                    Detail.ValidDate = isSetDate ? item.validityDate : "";
                }
                Detail.GoodsCostPrice = "";
                Detail.GoodsCostOrder = "";
                // StockQty and Stockmqty both take the stock row's Qty, and StockFloatQty takes
                // its FloatQty, or "0" when no row matched.
                Detail.StockQty = stockQty;
                Detail.StockFloatQty = stockFloatQty;
                Detail.ItemID = "";
                Detail.Stockmqty = stockQty;
                Detail.Serial = "";
                Detail.IfSerial = "0";
                Detail.SerialLength = "";
                Detail.Remarks1 = "";
                Detail.Remarks2 = "";
                fxERPS3PDDIndex.Details.Add(Detail);
                #endregion
            }
            return fxERPS3PDDIndex;
        }
        /// <summary>
        /// Example: ["A1", "O'K", null] becomes 'A1','O''K',''. An empty input returns '', so the
        /// IN list still has one element and the SQL stays valid.
        /// </summary>
        private static string ToQuotedSqlList(IEnumerable<string> values)
        {
            var quoted = values.Select(v => "'" + (v ?? "").Replace("'", "''") + "'").ToList();
            return quoted.Count == 0 ? "''" : string.Join(",", quoted.ToArray());
        }
        /// <summary>
        /// 检查批次信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dtIndex"></param>
        /// <param name="row"></param>
        /// <param name="detail"></param>
        /// <returns></returns>
        public bool CheckBatch(IDataBase db, DataTable dtIndex, DataRow row, ParamCallBackDetail detail)
        {
            #region 用DataTable做批次数据检查
            // The procedure gets the bill's maker, type, BID and SID from the first index row, and
            // the warehouse, product and cargo type from the detail row. The remaining flags are
            // fixed.
            string sql = string.Format("exec Web_StockGoodsNumber @OperatorID={0},@Kid={1},@PId={2},@isgoodsnumber=0,@billtypeid={3},@bid={4},@cargoid={5},@wxproperty=0,@itemid=0,@iscombined=0,@SID={6},@isall=0,@filter=N'',@UnitRate=1",
                dtIndex.Rows[0]["Maker"], row["KID"], row["PID"], dtIndex.Rows[0]["BillType"], dtIndex.Rows[0]["BID"], row["CargoID"], dtIndex.Rows[0]["SID"]);
            DataTable dt = db.GetDataTable(sql);
            // Both checks throw on failure, so true is the only value this method returns.
            if (dt == null || dt.Rows.Count == 0)
            {
                throw new WMSException(-2, string.Format("ERP单号：{0}的{1}-{2}-{3},批次信息不存在",
                            dtIndex.Rows[0]["BillCode"], detail.manufactureDate, detail.validityDate, detail.batchNumber));
            }
            // A batch is accepted only if one returned row has the same batch number, produce date
            // and valid date as the callback detail.
            if (dt.Select("goodsnumber='" + detail.batchNumber + "' and producedate='" + detail.manufactureDate + "' and validdate='" + detail.validityDate + "'").Length == 0)
            {
                throw new WMSException(-2, string.Format("ERP单号：{0}的{1}，{2}，{3},批次信息不存在", dtIndex.Rows[0]["BillCode"],
                    detail.manufactureDate, detail.validityDate, detail.batchNumber));
            }
            #endregion
            return true;
        }
        /// <summary>
        /// Runs the same check, but the operator, warehouse, business unit, cargo type and SType
        /// come from the ERP config instead of an existing bill. The caller passes pId and
        /// billType.
        /// </summary>
        public bool CheckBatch(IDataBase db, RaldalinConfigErp raldalinConfigErp, ParamCallBackDetail detail, int pId, int billType)
        {
            #region 用DataTable做批次数据检查(erp3.0版本)

            // A missing BtypeInfo.Brec or KtypeInfo.CargoId is passed to the procedure as ''.
            string sql = string.Format("exec Web_StockGoodsNumber @OperatorID={0},@Kid={1},@PId={2},@isgoodsnumber=0,@billtypeid={3},@bid={4},@cargoid={5},@wxproperty=0,@itemid=0,@iscombined=0,@SID={6},@isall=0,@filter=N'',@UnitRate=1",
                raldalinConfigErp.EtypeInfo.Erec, raldalinConfigErp.KtypeInfo.Krec, pId, billType, raldalinConfigErp.BtypeInfo.Brec ?? "''", raldalinConfigErp.KtypeInfo.CargoId ?? "''", raldalinConfigErp.KtypeInfo.SId);
            DataTable dt = db.GetDataTable(sql);
            if (dt == null || dt.Rows.Count == 0)
            {
                // In this overload an empty result is reported as the operator lacking permission
                // or the stock not existing. As in the overload above, failure always throws, so
                // the method only returns true.
                throw new WMSException(-2, detail.manufactureDate + "-" + detail.validityDate + "-" + detail.batchNumber + ",操作人没有权限或库存信息不存在");
            }
            if (dt.Select("goodsnumber='" + detail.batchNumber + "' and producedate='" + detail.manufactureDate + "' and validdate='" + detail.validityDate + "'").Length == 0)
            {
                throw new WMSException(-2, detail.manufactureDate + "，" + detail.validityDate + "，" + detail.batchNumber + ",批次信息不存在");
            }
            #endregion
            return true;
        }

        
        /// <summary>
        /// billType is set from the BillType of the first index row when one is found. The
        /// self-made issue/return and transfer branches return an empty DataSet, with billType "",
        /// when the bill is missing. Other kinds pass on whatever GetDataSet returns.
        /// </summary>
        public override DataSet GetErpBillInfo(IDataBase db, string erpBillBumber, EnumUpOrderType upOderType,out string billType)
        {
            string indexTableName = "";       //表头表名
            string dtailTableName = "";       //明细表名
            string serialTableName = "";
            string prodtailTableName = "";    //生产明细
            string tokOutField = "";          //自制领料单出库字段
            string tokInField = "";           //自置退料单入库字段
            // Single quotes are doubled because the bill code is pasted into the SQL text of every
            // query built in this method.
            string safeBillCode = (erpBillBumber ?? "").Replace("'", "''");
            // Kinds not listed leave the table names empty. Transfers set only the index table,
            // because their detail table depends on the bill's own BillType, which is read later.
            switch (upOderType)
            {
                case EnumUpOrderType.销售订单:
                    indexTableName = "Bill_SaleIndex";
                    dtailTableName = "Bill_SaleBill";
                    break;
                case EnumUpOrderType.销售退货单:
                    indexTableName = "Bill_SaleIndex";
                    dtailTableName = "Bill_SaleBackBill";
                    break;
                case EnumUpOrderType.采购单:
                    indexTableName = "Bill_BuyIndex";
                    dtailTableName = "Bill_BuyBill";
                    break;
                case EnumUpOrderType.采购退货单:
                    indexTableName = "Bill_BuyIndex";
                    dtailTableName = "Bill_BuyBackBill";
                    break;
                case EnumUpOrderType.库存调拨单:
                    indexTableName = "Bill_StockIndex";
                    break;
                case EnumUpOrderType.自制领料单:
                    indexTableName = "Bill_SelfMadeIndex";
                    dtailTableName = "Bill_SelfMadeMaterialBill";
                    serialTableName = "Bill_SelfMadeMaterialBill_Serial";
                    prodtailTableName = "Bill_SelfMadeMaterialBill_Product";
                    // In both self-made branches, tokOutField is the column joined to Bas_Stock
                    // and tokInField the column joined to Bas_Workshop in the header query. The
                    // return bill uses other columns for these roles.
                    tokInField = "WInId";
                    tokOutField = "KOutID";
                    break;
                case EnumUpOrderType.自制退料单:
                    indexTableName = "Bill_SelfMadeIndex";
                    dtailTableName = "Bill_SelfMadeMaterialBackBill";
                    serialTableName = "Bill_SelfMadeMaterialBackBill_Serial";
                    prodtailTableName = "Bill_SelfMadeMaterialBackBill_Product";
                    tokInField = "WOutId";
                    tokOutField = "KInID";
                    break;
                case EnumUpOrderType.自制入库单:
                    indexTableName = "Bill_SelfMadeIndex";
                    dtailTableName = "Bill_SelfMadeReceiveBill";
                    prodtailTableName = "Bill_SelfMadeReceiveBill_Product";
                    break;
                case EnumUpOrderType.其他入库单:
                    indexTableName = "Bill_StockIndex";
                    dtailTableName = "Bill_OtherInOutBill";
                    break;
                case EnumUpOrderType.其他出库单:
                    indexTableName = "Bill_StockIndex";
                    dtailTableName = "Bill_OtherInOutBill";
                    break;

            }

            billType = "";
            // The default is two statements: the header by BillCode, then the lines whose
            // BillNumberID equals that header's, with the product code and name aliased as
            // PUserCode and PFullName. Sales and purchase bills and their returns use it
            // unchanged; the other branches replace it.
            string sql = "select * from " + indexTableName + " where  BillCode = '" + safeBillCode + "';" +
                @"select  b.UserCode as PUserCode,b.FullName as PFullName,a.* FROM " + dtailTableName + @" a left join Bas_PType b on  a.PID = b.PID 
                                where a.BillNumberID = (select BillNumberId from " + indexTableName + " where BillCode = '" + safeBillCode + "');";
            //自制加工
            if (upOderType == EnumUpOrderType.自制领料单 || upOderType == EnumUpOrderType.自制退料单)
            {
                // Issue and return share Bill_SelfMadeIndex, so the BillType is read first and
                // used to filter all three statements that follow.
                DataTable dtSelfIndex = db.GetDataTable("select BillType from " + indexTableName + " where BillCode = '" + safeBillCode + "';");
                if (dtSelfIndex == null || dtSelfIndex.Rows.Count == 0)
                {
                    return new DataSet();
                }
                billType = dtSelfIndex.Rows[0]["BillType"].ToString();
                // The inner joins to Bas_SType and Bas_Stock mean a header without a matching
                // SType or stock row gives an empty first table.
                sql = @"select BillNumberId,BillDate,BillCode,Draft,IfGetLastMatr ,BillType,a.SID,s.FullName SFullName," + tokOutField + @",sk.FullName KFullName," + tokInField + @",w.FullName WFullName,a.EID,e.FullName EFullName,
                                a.DID,d.FullName DFullName,Maker,e2.FullName MakerName,TotalMoney,a.ImportType,TotalQty,Explain,a.Comment,Reviser,e3.FullName ReviserName,OtherInOutType
                                from " + indexTableName + @" a inner join Bas_SType s on a.SID = s.SID 
                                inner join Bas_Stock sk on a." + tokOutField + @" = sk.KID 
                                left join Bas_Workshop w on a." + tokInField + @" = w.WID 
                                left join Bas_Employee e on a.EID = e.EID 
                                left join Bas_Department d on a.DID = d.DID 
                                left join Bas_Employee e2 on a.Maker = e2.EID 
                                left join Bas_Employee e3 on a.Reviser = e3.EID 
                            where a.BillType=" + billType + " and a.BillCode = '" + safeBillCode + "';";
                // Lines are left-joined to the serial table and the task bill. Missing serial rows
                // give null serial columns, and missing task rows give zero task quantities
                // through isnull.
                sql += @"select a.BillNumberId,a.PID,CostingMethod,p.UserCode,p.FullName,p.IfUseGoodsNum,IsService,a.ID,TaskBillNumberID,TaskBillType,TaskBillID,a.SelfMadeType,a.SID,a.ItemID,
                                    isnull(bpi.ItemTypeID,0) ItemTypeid,bpi.FullName ItemName,
                                    a.GoodsNumber,a.ProduceDate,a.ValidDate,a.UID,u.FullName Unit,a.Qty,a.KID,s.FullName KFullName,bct.FullName CargoFullname,a.CargoId,CostPrice,CostTotal,
                                    bw.FullName WFullName,a.WID,a.CostPrice InputCostPrice,a.MUID,um.FullName MUnit,
                                    1 IsInputCostPrice,pec.EntryCode MunitCode,a.IsBaseUnitID,a.MUnitRate,MUnitMsg,a.MQty,isnull(smb.Qty,0) TaskQty,isnull(smb.FloatQty,0) TaskFloatQty,isnull(smb.MaterialFloatQty,0) AddFloatQty,isnull(smb.MaterialQty,0) AddQty,a.FloatUID,
                                    a.FloatUnitRate,FloatUnitMsg,uf.FullName FloatUnit,a.FloatQty,
                                    a.Draft,a.Remarks,a.Remarks Comment,a.RelativeProductRowID,'' MFullName,'' MUserCode,a.BillType,IfSerial,len(bbs.Serial) SerialLength,bbs.Remarks1,bbs.Remarks2,0 IsIni,
                                     MaterialSource,Serial,bp.UserCode ProcedureUsercode,bp.FullName ProcedureFullname,a.ProcedureID 
                                    from " + dtailTableName + @" a 
                                    inner join " + indexTableName + @" m on a.BillNumberId = m.BillNumberId and a.BillType = m.BillType 
                                    inner join Bas_PType p on a.PID = p.PID 
                                    left join Bas_PType_Item bpi on a.ItemID = bpi.ItemID 
                                    left join Bas_CargoType bct on a.CargoID = bct.CargoID 
                                    left join Bas_Stock s on a.KID = s.KID 
                                    left join Bas_Workshop bw on a.WID = bw.WID 
                                    left join " + serialTableName + @" bbs on bbs.BillNumberID=a.BillNumberId and bbs.BillDetailID = a.ID 
                                    left join Bas_PType_Unit u on a.UID = u.UId  
                                    left join Bas_PType_Unit um on a.MUID = um.UId 
                                    left join Bas_PType_Unit uf on a.FloatUID = uf.UId 
                                    left join Bas_PType_EntryCode pec on a.UID = pec.UId and a.PID = pec.PID 
                                    left join Bas_Procedure bp on a.ProcedureID = bp.ProcedureID 
                                    left join Bill_SelfMadeTaskBill smb on a.TaskBillID = smb.BillNumberId and a.TaskBillType = smb.BillType 
                              where a.BillType=" + billType + " and m.BillCode = '" + safeBillCode + "';";
                // A third statement returns the product rows. Only the first two tables are
                // renamed at the end, so this one keeps the name GetDataSet gave it.
                sql += @"select a.BillType,a.BillNumberId,ID,a.PID,a.SID,a.ItemID,bpi.FullName ItemName,CostingMethod,p.UserCode UserCode,p.FullName FullName,Qty,a.UID,a.FloatUID,FloatUnitRate,FloatUnitMsg,FloatQty,
                                    IsService,GoodsNumber,ProduceDate,ValidDate,a.CostPrice GoodsCostPrice,TaskBillNumberID,TaskBillType,TaskBillID,uf.FullName FloatUnit,a.Draft,
                                    Remarks,RelativeProductRowID,ProcedureType,SelfMadeType 
                                    from " + prodtailTableName + @" a inner join Bas_PType p on a.PID = p.PID 
                                    inner join " + indexTableName + @" m on a.BillNumberId = m.BillNumberId and a.BillType = m.BillType 
                                    left join Bas_PType_Unit uf on a.FloatUID = uf.UId  
                                    left join Bas_PType_Item bpi on a.ItemID = bpi.ItemID 
                                 where a.BillType=" + billType + " and m.BillCode = '" + safeBillCode + "';";

            }//自制入库单
            if (upOderType == EnumUpOrderType.自制入库单)
            {
                // For the receive bill, the SQL is built by GetSelfMadeSql from the bill code as
                // passed in.
                sql = GetSelfMadeSql(erpBillBumber);
            }

            //库存调拨单
            if (upOderType == EnumUpOrderType.库存调拨单)
            {
                // Transfers run two separate queries and return their own DataSet, so they skip
                // the common execution at the end.
                sql = @"select BillNumberId,BillDate,BillCode,BillType,a.EID,e.FullName EFullName,KInID,kin.FullName KInFullName,KOutID,kout.FullName KOutFullName,a.DID,d.FullName DFullName,
                                        a.SID,s.FullName SFullName, Maker, Maker, TotalMoney, TotalQty, Explain, a.Comment,Draft,PrePriceNum,'true' SkipVirtualStock,'true' SkipCostPrice
                                       from Bill_StockIndex a left join Bas_Employee e on a.EID = e.EID
                                        left join Bas_Stock kin on a.KInID = kin.KID
                                        left join Bas_Stock kout on a.KOutID = kout.KID
                                        left join Bas_Department d on a.DID = d.DID
                                        left join Bas_SType s on a.SID = s.SID
                                        where BillCode = '" + safeBillCode + "';";


                DataTable dtIndex = db.GetDataTable(sql);
                if (dtIndex == null || dtIndex.Rows.Count == 0)
                {
                    return new DataSet();
                }
                billType = dtIndex.Rows[0]["BillType"].ToString();
                // A BillType equal to TransferOrderBilltype reads Bill_MoveBill, and any other
                // value reads Bill_MoveBjBill.
                dtailTableName = billType == TransferOrderBilltype ? "Bill_MoveBill" : "Bill_MoveBjBill";
                sql = @"select a.ShowOrder,a.BillNumberId,Remarks,a.PID,CostingMethod,p.UserCode,p.FullName,p.IfUseGoodsNum,a.ID,InputCostPrice,GoodsNumber,ProduceDate,ValidDate,GoodsCostPrice,IsInputCostPrice,
                                    a.SID,s.FullName SFullName,Qty,Price,Total,CostPrice,CostTotal,IsBaseUnitID,a.UID,MUID,MQty,MUnitRate,MUnitMsg,MPrice,a.FloatUID,FloatUnitRate,FloatUnitMsg,
                                    uf.FullName FloatUnit,FloatQty,InCargoID,incarg.FullName InCargoFullName,OutCargoID,outcarg.FullName OutCargoFullName,a.ItemID,bpi.FullName ItemName,a.Draft,
                                    a.KInID,kin.FullName KInFullName,a.KOutID,kout.FullName KOutFullName,Serial,Remarks1,Remarks2  
                                    from " + dtailTableName + @" a inner join Bas_PType p on a.PID = p.PID 
                                    inner join Bill_StockIndex m on a.BillNumberId = m.BillNumberId 
                                    left join Bas_SType s on a.SID = s.SID 
                                    left join Bas_PType_Unit uf on a.FloatUID = uf.UId 
                                    left join Bas_Stock kin on a.KInID = kin.KID 
                                    left join Bas_Stock kout on a.KOutID = kout.KID 
                                    left join Bas_CargoType incarg on a.InCargoID = incarg.CargoID 
                                    left join Bas_CargoType outcarg on a.OutCargoID = outcarg.CargoID 
                                    left join Bas_PType_Item bpi on a.ItemID = bpi.ItemID 
                                    left join Bill_MoveBill_Serial ser on a.BillNumberId = ser.BillNumberID and a.ID = ser.BillDetailID 
                                    where m.BillCode = '" + safeBillCode + "'";
                DataTable dtDetail = db.GetDataTable(sql);
                // A header without lines also returns an empty DataSet, even though billType is
                // already set.
                if (dtDetail == null || dtDetail.Rows.Count == 0)
                {
                    return new DataSet();
                }
                DataSet ds = new DataSet();
                dtIndex.TableName = indexTableName;
                // Copy gives detached tables, so adding them cannot fail when the fetched tables
                // already belong to another DataSet.
                ds.Tables.Add(dtIndex.Copy());
                dtDetail.TableName = dtailTableName;
                ds.Tables.Add(dtDetail.Copy());
                return ds;
            }//库存其它出入库
            if (upOderType == EnumUpOrderType.其他出库单 || upOderType == EnumUpOrderType.其他入库单)
            {
                sql = GetStockBillSql(erpBillBumber, billType);

            }


            DataSet dsResult = db.GetDataSet(sql);

            // Tables are renamed only when at least two come back, so callers can look them up by
            // the ERP table names. billType is overwritten from the first index row; for self-made
            // issue/return this repeats the value read earlier.
            if (dsResult != null && dsResult.Tables.Count >= 2)
            {
                if (dsResult.Tables[0].Rows.Count > 0) billType = dsResult.Tables[0].Rows[0]["BillType"].ToString();
                dsResult.Tables[0].TableName = indexTableName;
                dsResult.Tables[1].TableName = dtailTableName;
            }
            return dsResult;
        }
        /// <summary>
        /// 获取表头和明细 数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ERPBillNo"></param>
        /// <param name="billType"></param>
        /// <returns></returns>
        public DataSet GetBillIndex(IDataBase db, string ERPBillNo, string billType)
        {
            string indexTableName = "";       //表头表名
            string dtailTableName = "";       //明细表名
            // A billType not covered by the switch leaves both table names empty.
            switch (billType)
            {
                case BuyBilltype:
                    indexTableName = "Bill_BuyIndex";
                    dtailTableName = "Bill_BuyBill";
                    break;
                case "6":
                    indexTableName = "Bill_BuyIndex";
                    dtailTableName = "Bill_BuyBackBill";
                    break;
                case SaleOrderReturnBilltype:
                    indexTableName = "Bill_SaleIndex";
                    dtailTableName = "Bill_SaleBackBill";
                    break;
                case SaleBilltype:
                    indexTableName = "Bill_SaleIndex";
                    dtailTableName = "Bill_SaleBill";
                    break;
                case OtherInOrderVchtype:
                case OtherOutOrderVchtype:
                    indexTableName = "Bill_StockIndex";
                    dtailTableName = "Bill_OtherInOutBill";
                    break;
                case TransferOrderBilltype:
                    indexTableName = "Bill_StockIndex";
                    dtailTableName = "Bill_MoveBill";
                    break;
                case TransferOrderBilltype2:
                    indexTableName = "Bill_StockIndex";
                    dtailTableName = "Bill_MovebjBill";
                    break;

            }
            // The first statement returns the header, with names of the account, business units,
            // employees, warehouses, department, SType and currency joined in; missing references
            // give null names. Constant columns come before a.*. The second statement inner-joins
            // Bas_PType, so lines whose product is missing are left out.
            string sql = @"select b.FullName AFullName,h.FullName DealBName,b.FullName BFullName,
                                d.FullName EFullName,e.FullName KInFullName,kout.FullName KOutFullName,
                                f.FullName DFullName,g.FullName SFullName,j.FullName CFullName,
                                i.FullName MakerName,NPreferenceMoney,TotalQty,0 IsIni,PrePriceNum,'' AlertDay,'' CheckIndex,'' MultAType,a.*  
                                from " + indexTableName + @" a left join  Ac_Bas_Account b on a.AID = b.Id 
                                left join Bas_BType c on a.BID = c.BID 
                                left join Bas_Employee d on a.EID = d.EID 
                                left join Bas_Stock e on a.KInID = e.KID 
                                left join Bas_Stock kout on a.KOutID = kout.KID 
                                left join Bas_Department f on a.DID = f.DID 
                                left join Bas_SType g on a.SID = g.SID 
                                left join Bas_BType h on a.DealBID = h.BID 
                                left join Bas_Employee i on a.Maker = i.EID 
                                left join Ac_Currency j on a.CID = j.CID 
                                where a.Billcode = @BillCode and a.Billtype = @BillType ;
                               select a.*,c.UserCode,c.FullName,d.FullName KFullName,e.FullName FloatUnit,s.FullName as SaleUnitName,f.FullName CargoFullName,c.EntryCode,c.IfUseGoodsNum,c.IsService from " + dtailTableName + @" a inner join " + indexTableName + @" b on a.BillNumberId = b.BillNumberId 
                                           inner join Bas_PType c on a.PID = c.PID 
                                           left join Bas_Stock d on a.KID = d.KID 
                                           left join Bas_PType_Unit e on a.FloatUID = e.UId 
                                           left join Bas_PType_Unit s on a.MUID = s.UId 
                                           left join Bas_CargoType f on a.CargoID = f.CargoID 
                             where b.BillCode=@BillCode and b.BillType=@BillType";

            // The parameters are added to db before GetDataSet, and both statements share them.
            db.AddInParam("BillCode", ERPBillNo);
            db.AddInParam("BillType", billType);
            DataSet dsResult = db.GetDataSet(sql);

            // Renaming lets callers find the header and detail tables by their ERP table names.
            if (dsResult.Tables != null && dsResult.Tables.Count > 0)
            {
                dsResult.Tables[0].TableName = indexTableName;
                dsResult.Tables[1].TableName = dtailTableName;
            }
            return dsResult;
        }
    }
}
