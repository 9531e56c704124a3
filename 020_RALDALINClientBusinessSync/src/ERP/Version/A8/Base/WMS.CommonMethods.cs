/*
 * Part of the WMS class that reads and writes ERP bill tables (BillIndex, LendIndex, SaleBill and
 * the other detail tables) for exchanges with a warehouse system. It inserts sales bill detail
 * rows, finds bills by code and type, and creates new bill numbers through the Gp_GetBillCode
 * procedure and the BillCode_Seed table. It also checks batch data sent back by the warehouse
 * against batch stock from the Web_StockGoodsNumber procedure, and can write that batch data into
 * the detail rows. Every query binds its values on the shared db object with AddInParam before it
 * runs.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.Base
{
    public partial class WMS : IWMS
    {
        #region 销售单相关操作
        /// <summary>
        /// 添加单据明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="dt"></param>
        /// <returns></returns>
        public virtual string AddSaleBillDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, DataTable dt)
        {
            // A null or empty table returns the message "sales order has no detail" and inserts
            // nothing. Like the other string-returning methods here, an empty string means success
            // and any other text is an error message.
            if (dt == null || dt.Rows.Count < 1)
            {
                return "销售订单无明细信息！";
            }
            DataRowCollection rows = dt.Rows;
            for (int i = 0, ct = rows.Count; i < ct; i++)
            {
                // Every row reuses the one INSERT from detailSql, with its own parameter set bound
                // through db.
                string sql = detailSql;

                // Each column read from dt must exist under these names (KTypeID, ptypeid,
                // entrycode, UnitID, qty and so on). Otherwise the DataRow indexer throws
                // ArgumentException before anything is inserted for that row.
                string ktypeid = rows[i]["KTypeID"].ToString();
                string ptypeid = rows[i]["ptypeid"].ToString();
                string etypeid = rows[i]["etypeid"].ToString();
                db.AddInParam("ProduceDate", rows[i]["ProduceDate"]);
                db.AddInParam("ValidDate", rows[i]["ValidDate"]);
                db.AddInParam("GoodsNumber", rows[i]["GoodsNumber"]);
                db.AddInParam("entryCode", rows[i]["entrycode"]);
                // MUnitID and UnitID both take the UnitID column. MQty and qty both take the qty
                // column, so the two unit fields of a stored row always hold the same value.
                db.AddInParam("MUnitID", rows[i]["UnitID"]);
                db.AddInParam("MQty", rows[i]["qty"]);
                db.AddInParam("MUnitRate", rows[i]["UnitRate"]);
                // Every detail row points at the header through the same indexId. The caller must
                // create the BillIndex row first and pass its id.
                db.AddInParam("billNumberID", indexId);
                db.AddInParam("ptypeid", ptypeid);
                db.AddInParam("qty", rows[i]["qty"]);
                db.AddInParam("discount", rows[i]["Discount"]);
                // costprice, goodsno, InputCostPrice, BackQty, GoodsCostTotal and ShareFee are
                // fixed at 0 and are not read from dt. ClearQty is a literal 0 inside the SQL.
                db.AddInParam("costprice", 0);
                db.AddInParam("goodsno", 0);
                db.AddInParam("TaxMoney", rows[i]["TaxMoney"]);
                db.AddInParam("NTaxMoney", rows[i]["NTaxMoney"]);
                db.AddInParam("total", rows[i]["total"]);
                db.AddInParam("DiscountPrice", rows[i]["DiscountPrice"]);
                // The SalePrice column is filled from the row's "price" column, not from a
                // SalePrice column.
                db.AddInParam("SalePrice", rows[i]["price"]);
                db.AddInParam("NSalePrice", rows[i]["NSalePrice"]);
                db.AddInParam("NSaleTotal", rows[i]["NSaleTotal"]);
                db.AddInParam("NDiscountPrice", rows[i]["NDiscountPrice"]);
                db.AddInParam("NTotal", rows[i]["NTotal"]);
                db.AddInParam("NTaxPrice", rows[i]["NTaxPrice"]);
                db.AddInParam("NTaxTotal", rows[i]["NTaxTotal"]);
                db.AddInParam("MSalePrice", rows[i]["MSalePrice"]);
                db.AddInParam("MDiscountPrice", rows[i]["MDiscountPrice"]);
                db.AddInParam("MTaxPrice", rows[i]["MTaxPrice"]);
                db.AddInParam("CurMSalePrice", rows[i]["CurMSalePrice"]);
                db.AddInParam("CurMDiscountPrice", rows[i]["CurMDiscountPrice"]);
                db.AddInParam("CurMTaxPrice", rows[i]["CurMTaxPrice"]);
                db.AddInParam("TaxPrice", rows[i]["TaxPrice"]);
                db.AddInParam("TaxTotal", rows[i]["TaxTotal"]);
                db.AddInParam("SaleTotal", rows[i]["SaleTotal"]);
                db.AddInParam("Comment", rows[i]["comment"]);
                db.AddInParam("OrderID", rows[i]["OrderID"]);
                db.AddInParam("IsUnit2", rows[i]["IsUnit2"]);
                db.AddInParam("InputCostPrice", 0);
                db.AddInParam("GoodsOrder", rows[i]["GoodsOrder"]);
                db.AddInParam("BackQty", 0);
                db.AddInParam("GoodsCostPrice", rows[i]["GoodsCostPrice"]);
                db.AddInParam("GoodsCostTotal", 0);
                db.AddInParam("Tax", rows[i]["Tax"]);
                db.AddInParam("KTypeID", ktypeid);
                db.AddInParam("Stypeid", rows[i]["Stypeid"]);
                db.AddInParam("ShareFee", 0);
                // OutFactoryDate is the local time of the insert, not a value from the source row.
                db.AddInParam("OutFactoryDate", DateTime.Now);
                db.AddInParam("ItemID", rows[i]["ItemID"]);
                db.AddInParam("IsCombined", rows[i]["IsCombined"]);
                db.AddInParam("CargoID", rows[i]["CargoID"]);
                db.AddInParam("UnitID", rows[i]["UnitID"]);
                db.AddInParam("ETypeID", etypeid);
                db.AddInParam("IsGift", rows[i]["IsGift"]);
                // ShowOrder is the zero-based row position: the first row gets 0 and the third
                // gets 2. UpdateBillDetail and CheckDetailBatch put this value into their
                // row-numbered error messages.
                db.AddInParam("ShowOrder", i);
                // The first failed insert ends the loop with an error. Rows inserted before it are
                // not removed here.
                if (!db.ExecSQL(sql))
                {
                    return "导入订单明细失败!";
                }
            }
            return "";
        }

        /// <summary>
        /// 单据表
        /// </summary>
        public string detailSql
        {
            get
            {
                // The column list and the VALUES list must stay in the same order. Each @name must
                // match a parameter bound in AddSaleBillDetail, and ClearQty is the only column
                // given a literal.
                return @"INSERT  INTO SaleBill ( billNumberID, ptypeid, qty, SalePrice, Discount, DiscountPrice, costprice, total, TaxPrice,
                                                                TaxTotal, Comment, OrderID, IsUnit2, InputCostPrice, GoodsOrder, BackQty, GoodsCostPrice,
                                                                GoodsCostTotal, SaleTotal, Tax, KTypeID, Stypeid, ShareFee, OutFactoryDate, NSalePrice,
                                                                NSaleTotal, NDiscountPrice, NTotal, NTaxPrice, NTaxTotal, MQty, MSalePrice, MDiscountPrice,
                                                                MTaxPrice, CurMSalePrice, CurMDiscountPrice, CurMTaxPrice, ItemID, IsCombined, UnitID, MUnitID,
                                                                CargoID, TaxMoney, NTaxMoney, MUnitRate,ETypeID,ClearQty,IsGift,ProduceDate,ValidDate,GoodsNumber,entryCode,ShowOrder)
                                        VALUES  ( @billNumberID, @ptypeid, @qty, @SalePrice, @Discount, @DiscountPrice, @costprice, @total, @TaxPrice, @TaxTotal,
                                                  @Comment, @OrderID, @IsUnit2, @InputCostPrice, @GoodsOrder, @BackQty, @GoodsCostPrice, @GoodsCostTotal,
                                                  @SaleTotal, @Tax, @KTypeID, @Stypeid, @ShareFee, @OutFactoryDate, @NSalePrice, @NSaleTotal, @NDiscountPrice,
                                                  @NTotal, @NTaxPrice, @NTaxTotal, @MQty, @MSalePrice, @MDiscountPrice, @MTaxPrice, @CurMSalePrice,
                                                  @CurMDiscountPrice, @CurMTaxPrice, @ItemID, @IsCombined, @UnitID, @MUnitID, @CargoID, @TaxMoney, @NTaxMoney,
                                                  @MUnitRate,@ETypeID,0,@IsGift,@ProduceDate,@ValidDate,@GoodsNumber,@entryCode,@ShowOrder)";
            }
        }
        #endregion
        #region 具体平台，子类实现

        /// <summary>
        /// 销售订单是否已经存在
        /// </summary>
        /// <param name="db"></param>
        /// <param name="billCode"></param>
        /// <returns></returns>
        protected bool IsExitBySaleOrder(IDataBase db, string billCode)
        {
            // Looks for a header with this code and the sales bill type. Any match at all, even
            // several rows, counts as existing.
            string querySql = "select BillNumberId from Billindex a where a.Billcode=@Billcode and billtype=@billtype;";
            db.AddInParam("Billcode", billCode);
            db.AddInParam("billtype", WMS.SaleBilltype);
            DataTable dt = db.GetDataTable(querySql);
            // A null result table is treated the same as "not found".
            return dt != null && dt.Rows.Count > 0;
        }

        /// <summary>
        /// 销售退货单回写，审核并更新单据推送信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override string SaleOrderReturnCallBack(IDataBase db, int shopID, ParamCallBack param)
        {
            // Runs BillCallBack first. The push record is marked status 1 with the WMS number only
            // if the callback finishes without throwing.
            try
            {
                //审核
                this.BillCallBack(db, shopID, WMS.SaleOrderReturnBilltype, param);

                //更新单据推送信息
                UpdateUpOrder(db, param.ERPBillNo, param.WMSBillNo, shopID, WMS.SaleOrderReturnBilltype.ToInt32IfNullOrEmpty(0), 1, 1, param.WMSBillNo, "");

                return String.Empty;
            }
            catch (Exception ex)
            {
                //更新单据推送信息
                UpdateUpOrder(db, param.ERPBillNo, param.WMSBillNo, shopID, WMS.SaleOrderReturnBilltype.ToInt32IfNullOrEmpty(0), 1, 3
                    , ex.Message, "");

                // Before the exception goes on, the push record is marked status 3 with the
                // exception text. The bare throw keeps the original stack trace, so the caller
                // still sees the failure.
                throw;
            }
        }
        #endregion
        #region 公共方法
        /// <summary>
        /// 根据indexId添加wms相关信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="indexId"></param>
        /// <param name="billType"></param>
        /// <param name="WMSBillNo"></param>
        /// <param name="TMSBillNo"></param>
        /// <returns></returns>
        public virtual string AddWMSInfoByIndexId(IDataBase db, int indexId, string billType, string WMSBillNo, string TMSBillNo = "")
        {
            // Adds one Custom_BillIndex row keyed by indexId. The WMS number goes into
            // SysDiy17_head and the TMS number into SysDiy18_head, which is an empty string when
            // TMSBillNo is not passed.
            string sql = @"insert into Custom_BillIndex(BillId,BillType,SysDiy17_head,SysDiy18_head)
                              Values(@BillId,@BillType,@SysDiy17_head,@SysDiy18_head)";
            db.AddInParam("BillId", indexId);
            db.AddInParam("BillType", billType);
            db.AddInParam("SysDiy17_head", WMSBillNo);
            db.AddInParam("SysDiy18_head", TMSBillNo);

            if (!db.ExecSQL(sql))
            {
                return "添加wms单号失败！";
            }
            return "";
        }

        /// <summary>
        /// 根据erpcode获取唯一单据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ERPBillNo"></param>
        /// <param name="billType"></param>
        /// <returns></returns>
        protected DataRow GetDraftBillIndexId(IDataBase db, string ERPBillNo, string billType)
        {
            // Matches on code and type. With no ORDER BY, if several headers match, the query does
            // not decide which of them TOP 1 returns.
            string sql = @"select top 1 * from BillIndex where 
                             BillCode=@BillCode and BillType=@BillType";
            db.AddInParam("BillCode", ERPBillNo);
            db.AddInParam("BillType", billType);
            return db.GetDataRow(sql);
        }

        /// <summary>
        /// 判断单据是否存在
        /// </summary>
        /// <param name="db"></param>
        /// <param name="billCode"></param>
        /// <param name="billType"></param>
        /// <returns></returns>
        public virtual DataTable ExistsBill(IDataBase db, string billCode, string billType)
        {
            // The code is matched against BillCode or against explain, so a bill that stores the
            // external code in explain is also found.
            string sql = @"select * from BillIndex 
                              where (BillCode=@billcode or explain=@billcode) and BillType=@BillType";
            // The four borrow and lend bill types are kept in LendIndex, so for them the same
            // filter runs against that table.
            if (billType == BorrowOrderType || billType == BorrowOutOrderType || billType == LoanOutOrderType || billType == LoanOutInOrderType)
            {
                sql = @"select * from LendIndex 
                              where (BillCode=@billcode or explain=@billcode) and BillType=@BillType";
            }
            // The code is trimmed before the match, so surrounding spaces do not stop a match. A
            // null billCode throws NullReferenceException here.
            db.AddInParam("billcode", billCode.Trim());
            db.AddInParam("BillType", billType);

            return db.GetDataTable(sql);
        }

        /// <summary>
        /// 获取单据多账户信息
        /// </summary> 
        /// <param name="db"></param>
        /// <param name="billCode"></param>
        /// <param name="billType"></param>
        /// <returns></returns>
        public virtual DataTable GetMulAccount(IDataBase db, string billCode, string billType)
        {
            // The join uses both billNumberId and BillType. It returns every BillMulAccount row of
            // each header with this code and type.
            string sql = @"select a.* from BillMulAccount a inner join BillIndex b on a.billNumberId=b.billNumberId and a.BillType=b.BillType
                              where b.Billcode=@billcode and b.BillType=@BillType";
            db.AddInParam("billcode", billCode.Trim());
            db.AddInParam("BillType", billType);
            return db.GetDataTable(sql);
        }

        /// <summary>
        /// 获取期初日期
        /// </summary>
        /// <returns></returns>
        public virtual string GetPeriod(IDataBase db)
        {
            // Returns "0" when sysdata has no 'period' row and also when any exception occurs, so
            // a caller cannot tell these cases apart from a stored "0".
            try
            {
                string sql = @"select top 1 SubValue from sysdata where SubName='period'";
                DataTable dt = db.GetDataTable(sql);
                if (dt == null || dt.Rows.Count == 0)
                {
                    return "0";
                }
                return dt.Rows[0]["SubValue"].ToString();
            }
            catch (Exception ex)
            {
                return "0";
            }
        }

        /// <summary>
        /// 获取系统单号
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="billDate"></param>
        /// <param name="billType"></param>
        /// <param name="stypeid"></param>
        /// <returns></returns>
        public virtual string GetBillNumber(IDataBase db, int shopID, string billDate, int billType, string stypeid)
        {
            string billFlag = "";
            // The int type is turned into a string so it can match the string constants. Any type
            // other than the buy or sales type returns an empty string without calling the
            // procedure.
            switch (billType.ToString())
            {
                case BuyBilltype:
                    billFlag = "JK";
                    break;
                case SaleBilltype:
                    billFlag = "XK";
                    break;
                default:
                    return "";
            }
            // A blank billDate is replaced by today's date as yyyy-MM-dd. The value is parsed
            // again below with DateTime.Parse, so text that is not a date throws FormatException
            // there.
            billDate = billDate.IsNullOrWhiteSpace() ? DateTime.Now.ToString("yyyy-MM-dd") : billDate;
            // BCode is the procedure's output, sized to 4000 characters. MONTH and DAY are empty
            // and BillNumberId is "-1".
            db.AddOutParam("BCode", DbType.String, 4000);
            db.AddInParam("BType", billType);
            db.AddInParam("MONTH", "");
            db.AddInParam("DAY", "");
            db.AddInParam("BillDate", billDate);
            db.AddInParam("BillFlag", billFlag);
            db.AddInParam("STypeid", stypeid);
            db.AddInParam("BillNumberId", "-1");
            db.AddReturnParam();
            db.ExecProc("Gp_GetBillCode");
            // An empty output code returns an empty string at once, so the seed table is only
            // touched after a code was produced.
            string BCode = db.GetOutParamValue<string>("BCode");
            if (BCode.IsNullOrEmpty())
            {
                return string.Empty;
            }
            // Removes the procedure's parameters so that the seed statements only bind
            // @SeedSTypeID. A null stypeid is bound as an empty string.
            db.ClearParam();
            db.AddInParam("SeedSTypeID", stypeid ?? "");
            // Adds one to the seed for this bill type, stype and day. The day is billDate
            // rewritten as eight digits in year, month, day order, the same key the insert below
            // uses.
            db.ExecSQL(string.Format("update BillCode_Seed set Seed=Seed+1 where BillType = {0} and STypeID=@SeedSTypeID and FlowDate='{1}'", billType, DateTime.Parse(billDate).ToString("yyyyMMdd")));
            // Inserts a seed of 1 only when no row exists for that key. On the first call for a
            // day, the update above changes nothing and this insert creates Seed 1. On the second
            // call, the update raises it to 2 and the insert is skipped.
            string sqlSeed = string.Format(@"insert into BillCode_Seed (BillType,STypeID,KTypeID,ETypeID,FlowDate,Seed) 
                                select {0},@SeedSTypeID,'','','{1}',1 
                                where not exists(select _ID from BillCode_Seed where BillType = {2} and STypeID=@SeedSTypeID and FlowDate='{3}')", billType, DateTime.Parse(billDate).ToString("yyyyMMdd"), billType, DateTime.Parse(billDate).ToString("yyyyMMdd"));
            // @SeedSTypeID is bound again for the insert statement.
            db.AddInParam("SeedSTypeID", stypeid ?? "");
            db.ExecSQL(sqlSeed);
            // The procedure's code is returned with "EC" in front of it. Callers get an empty
            // string on the two failure paths above.
            return "EC" + BCode;
        }

        /// <summary>
        /// ERP往wms导单是否采用单据模式0：以单据形式导出，1：以批次形式导出
        /// </summary>
        /// <returns></returns>
        public override string IsErpVchType()
        {
            // The value is a constant and does not depend on any shop or ERP setting.
            return "1";
        }

        /// <summary>
        /// 发货之后的订单状态修改，此处不做处理
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="param"></param>
        /// <param name="dataSet"></param>
        /// <param name="orderType"></param>
        /// <param name="upOderType"></param>
        /// <returns></returns>
        public override string UpdateBillRemark(IDataBase db
            , int shopID
            , ParamCallBack param
            , DataSet dataSet
            , int orderType
            , EnumUpOrderType upOderType)
        {
            // Always reports success without touching the bill.
            return "";
        }

        /// <summary>
        /// Checks the warehouse's detail callback against the ERP detail rows of one bill, found by
        /// ERP number and type. With orderType 2 it checks batch numbers. With orderType 1 it
        /// writes the production date, validity date and batch number into the detail rows.
        /// </summary>
        public string UpdateBillDetail(IDataBase db, int shopID, ParamCallBack param, string billType, int orderType)
        {
            List<ParamCallBackDetail> billDetail = param.detail;
            if (billDetail == null || billDetail.Count == 0)
            {
                // The callback must carry at least one detail line ("detail is empty"); otherwise
                // nothing is read or written.
                return "回写单据明细为空";
            }
            try
            {
                string tableName = "";
                // Chooses the detail table from the bill type; the literal "6" maps to
                // buybackbill. For a type not listed, tableName stays empty, the select below
                // fails, and the catch returns the database message.
                switch (billType)
                {
                    case WMS.SaleBilltype:
                        tableName = "salebill";
                        break;
                    case WMS.SaleOrderReturnBilltype:
                        tableName = "salebackbill";
                        break;
                    case WMS.BuyBilltype:
                        tableName = "buybill";
                        break;
                    case "6":
                        tableName = "buybackbill";
                        break;
                    case WMS.OtherInOrderVchtype:
                    case WMS.OtherOutOrderVchtype:
                        tableName = "otherinoutbill";
                        break;
                    case WMS.TransferOrderBilltype:
                        tableName = "movebill";
                        break;
                }
                #region 回写批次信息
                // These two parameters are used by the join query. It returns each detail row with
                // the product's IfUseGoodsNum flag and the header's etypeid, btypeid and Stypeid.
                db.AddInParam("BillType", billType);
                db.AddInParam("BillCode", param.ERPBillNo ?? "");
                DataTable dtDetailInfo = db.GetDataTable("select a.*,p.IfUseGoodsNum,b.etypeid,b.btypeid,b.Stypeid from " + tableName + " a inner join BillIndex b on a.BillNumberId = b.BillNumberId " +
                " inner join ptype p on a.PtypeId = p.typeId  where b.BillType = @BillType and b.BillCode = @BillCode");
                string updateSql = "";
                int updateIndex = 0;
                foreach (ParamCallBackDetail item in billDetail)
                {
                    // Callback lines are matched to detail rows by the Id column equal to
                    // erpdetailId. Lines with no matching row are skipped without an error.
                    DataRow[] rows = dtDetailInfo.Select("Id=" + item.erpdetailId);
                    if (rows.Length == 0)
                    {
                        continue;
                    }
                    // For batch-managed products with orderType 2, an empty batch returns an error
                    // naming the row's ShowOrder. A batch that differs from the stored GoodsNumber
                    // must appear in batch stock, looked up with the batch number as filter.
                    if (rows[0]["IfUseGoodsNum"].ToString() == "1" && orderType == 2)
                    {
                        if (item.batchNumber.IsNullOrEmpty())
                        {
                            return string.Format("第{0}行商品回写批次为空", rows[0]["ShowOrder"]);
                        }
                        if (item.batchNumber != rows[0]["GoodsNumber"].ToString())
                        {
                            DataTable dt = GetStockGoodsNumber(db, rows[0]["etypeid"], rows[0]["Ktypeid"], rows[0]["PtypeId"], 1, billType, rows[0]["btypeid"], rows[0]["CargoID"], rows[0]["Stypeid"], item.batchNumber);
                            if (dt == null || dt.Rows.Count == 0)
                            {
                                return string.Format("第{0}行商品回写的批号不存在", rows[0]["ShowOrder"]);
                            }
                        }
                    }
                    // For batch-managed products with orderType 1, one UPDATE per line is added to
                    // a single batch. Parameter names end in a counter: the first line binds
                    // @ProduceDate0 and @ID0, the second @ProduceDate1 and @ID1, so the names
                    // never clash.
                    if (rows[0]["IfUseGoodsNum"].ToBoolean(false) && orderType == 1)
                    {
                        updateSql += "update " + tableName + " set ProduceDate = @ProduceDate" + updateIndex + ",ValidDate=@ValidDate" + updateIndex + ",GoodsNumber = @GoodsNumber" + updateIndex + " where ID = @ID" + updateIndex + ";";
                        // Appending "" turns null dates and batch numbers into empty strings
                        // instead of binding null.
                        db.AddInParam("ProduceDate" + updateIndex, item.manufactureDate + "");
                        db.AddInParam("ValidDate" + updateIndex, item.validityDate + "");
                        db.AddInParam("GoodsNumber" + updateIndex, item.batchNumber + "");
                        db.AddInParam("ID" + updateIndex, item.erpdetailId);
                        updateIndex++;
                    }
                }
                // The collected updates run as one statement only if at least one line qualified.
                // The result of ExecSQL is not checked, and the method returns "" afterwards.
                if (!updateSql.IsNullOrEmpty())
                {
                    db.ExecSQL(updateSql);
                }
                #endregion
                return "";
            }
            catch (Exception ex)
            {
                // Any exception, including one from the SQL above, is returned as its message
                // instead of being thrown.
                return ex.Message;
            }
        }

        public string CheckDetailBatch(IDataBase db, ParamCallBackDetail item, DataRow row, string billType)
        {
            // msg keeps only the last problem found. A later check can overwrite an earlier one,
            // for example replacing the "batch is empty" text.
            string msg = "";


            if (item.batchNumber.IsNullOrEmpty())
            {
                msg = string.Format("第{0}行商品回写批次为空", row["ShowOrder"]);
            }
            // The stock lookup runs only when the returned batch differs from the row's stored
            // GoodsNumber. It uses an empty filter, so all batches of the product in that
            // warehouse and cargo come back.
            if (item.batchNumber != row["GoodsNumber"].ToString())
            {
                //数据库形式调用
                DataTable dt = GetStockGoodsNumber(db, row["etypeid"], row["Ktypeid"], row["PtypeId"], 1, billType, row["btypeid"], row["CargoID"], row["Stypeid"], "");
                if (dt == null || dt.Rows.Count == 0)
                {
                    msg = "商品" + item.skuName + "未找到批号库存信息";
                }
                // First looks for a stock row with the same batch number and production date. The
                // next step falls back to matching production and validity dates and ignores the
                // batch number.
                DataRow findrow = dt.Select("GoodsNumber='" + item.batchNumber + "' and ProduceDate='" + item.manufactureDate + "'").FirstOrDefault();

                if (findrow == null)
                {
                    findrow = dt.Select("ProduceDate='" + item.manufactureDate + "' and ValidDate='" + item.validityDate + "'").FirstOrDefault();
                }
                if (findrow == null)
                {
                    msg = "商品" + item.skuName + "未找到批号:" + item.batchNumber + "的相关库存信息";
                }
            }
            return msg;
        }

        /// <summary>
        /// 根据Web_StockGoodsNumber计算批次库存信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="row"></param>
        /// <param name="orderTypeCode"></param>
        /// <param name="vchtype"></param>
        /// <param name="backDetail"></param>
        /// <returns></returns>
        public override List<GoodsBatchQuery> GetGoodsBatchInfoList(IDataBase db, int shopId, DataRow row, string orderTypeCode, int vchtype, ParamCallBackDetail backDetail)
        {
            //按批号或序列号计算批次价格，形成GoodsBatchInfo
            RaldalinConfig raldalinConfig = new RALDALIN.RaldalinDal().GetRaldalinConfig(db, shopId.ToString());
            // Builds a minimal ParamConfig (shop id, empty storage number, empNo "无") only to load
            // the ERP settings. The operator for the batch query is taken from EtypeId2.
            ParamConfig paramConfig = new ParamConfig();
            paramConfig.shopId = shopId;
            paramConfig.storageNo = "";
            paramConfig.empNo = "无";
            RaldalinConfigErp raldalinConfigErp = new WMS().GetErpConfig(db, paramConfig, raldalinConfig);

            QueryGoodsBatchParam param = new QueryGoodsBatchParam();
            param.ptypeId = row["PtypeId"].ToString();
            param.ktypeId = row["ktypeid"].ToString();
            param.BillType = vchtype;
            param.etypeid = raldalinConfigErp.EtypeId2;
            param.cargoid = row["cargoid"].ToString();
            param.BtypeId = row["btypeid"].ToString();
            // Batch number, validity date, production date and quantities come from the
            // warehouse's callback line. Product, warehouse, cargo, customer and stype come from
            // the ERP detail row.
            param.jobNumber = backDetail.batchNumber;
            param.usefulEndDate = backDetail.validityDate;
            param.outFactoryDate = backDetail.manufactureDate;
            param.Qty = backDetail.qty.ToDecimalIfNull();
            param.AssQty = backDetail.assQty.ToDecimalIfNull();
            param.stypeid = row["StypeID"].ToString(); ;
            // An order type code that does not parse becomes EnumUpOrderType.none.
            var orderType = orderTypeCode.ToEnum(EnumUpOrderType.none);
            // A sales bill type together with a sales-order code is queried as SaleOrderBilltype.
            // Every other combination passes vchtype unchanged as a string.
            return GetGoodsBatchInfo(db, shopId, vchtype.ToString() == SaleBilltype && orderType == EnumUpOrderType.销售订单 ? SaleOrderBilltype : vchtype.ToString(), 2, param);

        }

        public override List<GoodsBatchQuery> GetGoodsBatchInfoByPtype(IDataBase db, QueryGoodsBatchParam param, int vchtype = 0)
        {
            // Asks for stock with isGoodsNumber 0 and no filter. When nothing comes back the
            // result is null, not an empty list.
            DataTable dt = GetStockGoodsNumber(db, param.etypeid, param.ktypeId, param.ptypeId, 0, param.BillType, param.BtypeId, param.cargoid, param.stypeid, "");
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            List<GoodsBatchQuery> queryList = new List<GoodsBatchQuery>();
            // GoodsOrderID numbers the results 1, 2, 3… in the order the procedure returned the
            // rows.
            int no = 1;
            foreach (DataRow item in dt.Select())
            {
                GoodsBatchQuery result = new GoodsBatchQuery();
                result.JobNumber = item["GoodsNumber"].ToString();
                result.OutFactoryDate = item["ProduceDate"].ToString();
                result.UsefulEndDate = item["ValidDate"].ToString();
                result.price = item["price"].ToDecimalIfNull();
                result.qty = item["Qty"].ToDecimalIfNull();
                result.ptypeId = param.ptypeId;
                result.ktypeId = param.ktypeId;
                result.CargoId = item["cargoid"].ToString();
                result.GoodsOrderID = no.ToString();
                no++;
                queryList.Add(result);
            }

            return queryList;
        }

        /// <summary>
        /// Returns the stock quantity of the batch given in an inventory callback line, or 0 when
        /// there is no stock or no matching batch. The warehouse, operator, cargo and stype come
        /// from the ERP settings, not from a bill row.
        /// </summary>
        public decimal CheckDetailBatch(IDataBase db, ParamInventoryBillDetail item, string ptypeId, RaldalinConfigErp raldalinConfigErp, string billType)
        {
            // An empty batch number throws WMSException with code -2 straight away instead of
            // returning 0.
            if (string.IsNullOrEmpty(item.batchNumber))
            {
                //直接返回错误信息，不再判断其他是否匹配的情况
                throw new WMSException(-2, "商品[" + item.skuNo + "]回写批次为空");
            }

            DataTable dt = GetStockGoodsNumber(db, raldalinConfigErp.ETypeId, raldalinConfigErp.KTypeId, ptypeId, 1, billType, "", raldalinConfigErp.KtypeInfo.CargoId, raldalinConfigErp.KtypeInfo.StypeID, "");
            if (dt == null || dt.Rows.Count == 0)
            {
                return 0;
            }
            // Uses the same matching order as the other CheckDetailBatch: batch number with
            // production date first, then production date with validity date.
            DataRow findrow = dt.Select("GoodsNumber='" + item.batchNumber + "' and ProduceDate='" + item.manufactureDate + "'").FirstOrDefault();

            if (findrow == null)
            {
                findrow = dt.Select("ProduceDate='" + item.manufactureDate + "' and ValidDate='" + item.validityDate + "'").FirstOrDefault();
            }
            if (findrow == null)
            {
                return 0;
            }
            return findrow["Qty"].ToDecimalIfNull();
        }

        /// <summary>
        /// 调用Web_StockGoodsNumber查询批次库存
        /// </summary>
        private DataTable GetStockGoodsNumber(IDataBase db, object operatorId, object ktypeId, object ptypeId, int isGoodsNumber, object billTypeId, object btypeId, object cargoId, object stypeId, string filterStr)
        {
            // The caller's values are passed by name to Web_StockGoodsNumber. wxproperty, itemid,
            // iscombined, isall and AllowNegative are fixed at 0. Convert.ToString turns null ids
            // into empty strings, while billtypeid and cargoid are bound as given, and a null
            // filterStr becomes an empty string.
            db.AddInParam("OperatorID", Convert.ToString(operatorId));
            db.AddInParam("Ktypeid", Convert.ToString(ktypeId));
            db.AddInParam("PtypeId", Convert.ToString(ptypeId));
            db.AddInParam("isgoodsnumber", isGoodsNumber);
            db.AddInParam("billtypeid", billTypeId);
            db.AddInParam("btypeid", Convert.ToString(btypeId));
            db.AddInParam("cargoid", cargoId);
            db.AddInParam("stypeid", Convert.ToString(stypeId));
            db.AddInParam("filterStr", filterStr ?? "");
            return db.GetDataTable(@"exec Web_StockGoodsNumber @OperatorID=@OperatorID,@Ktypeid=@Ktypeid,@PtypeId=@PtypeId,@isgoodsnumber=@isgoodsnumber,@billtypeid=@billtypeid,@btypeid=@btypeid,@cargoid=@cargoid,@wxproperty=0,@itemid = 0, @iscombined = 0, @stypeid = @stypeid, @isall = 0, @filterStr = @filterStr, @AllowNegative = 0");
        }

        #endregion
    }
}
