/*
 * Imports return bills into the ERP tables, with one database transaction per bill.
 * ImportBuyReturn walks the list, calls AddErpBuyReturn for each bill and tallies the result codes
 * into success, existing and failure counts. AddErpBuyReturn resolves the ERP configuration, the
 * supplier and the warehouse. It then calls addBuyReturnIndex for the DlyNdx header,
 * addBuyReturnDetail for the bakdly lines, addOrderFee for an optional cut-off row and addFcBakdly
 * for the foreign-currency copy, in that order, and records the outcome through
 * AddErpBuyReturnRelation. The helpers signal failure with a non-empty message or a header id
 * below 1, and the caller rolls back at the first one. The resolved supplier and warehouse ids
 * reach the helpers inside the erpcfg object, not as arguments.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.RALDALINClientResult;
using System;
using System.Collections.Generic;
namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V133
{
    /// <summary>
    /// 采购退货单导入功能
    /// </summary>
    public class BuyReturn : IBuyReturn
    {
        /// <summary>
        /// Voucher type written into every VchType/vchtype column of the header and the bakdly
        /// rows. The duplicate lookup and the foreign-currency copy also filter on it, so all of
        /// them must use this one value.
        /// </summary>
        public const String buyBillType = "6";

        /// <summary>
        /// 导入退货单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="JobbatchId"></param>
        /// <param name="bills"></param>
        /// <returns></returns>
        public override ImportOrderResult ImportBuyReturn(RaldalinConfig cfg, int JobbatchId, List<BuyReturnIndexResult> bills)
        {
            // Counts start at zero, so a list where every bill fails reports successCount 0 and
            // failCount equal to the list size.
            ImportOrderResult result = new ImportOrderResult();

            result.successCount = 0;
            result.failCount = 0;
            // A null or empty list returns the zeroed counts without opening any database.
            if (bills == null || bills.Count == 0)
            {
                return result;
            }

            AddErpBuyReturnResult billResult = null;

            // Bills are handled independently, and a failure inside AddErpBuyReturn is rolled back
            // there without stopping the loop. For example, a batch of 5 with one duplicate order
            // number and one unmapped supplier ends with successCount 3, existCount 1 and
            // failCount 1.
            for (int i = 0, l = bills.Count; i < l; i++)
            {
                billResult = AddErpBuyReturn(cfg, JobbatchId, bills[i]);
                // Code 1 is set only after a commit, and code 2 only when the order number already
                // exists in DlyNdx. Every other outcome, including a caught exception, falls to
                // the default branch and counts as a failure.
                switch (billResult.code)
                {
                    case 1:
                        result.successCount = result.successCount + 1;
                        break;
                    case 2:
                        result.existCount = result.existCount + 1;
                        break;
                    default:
                        result.failCount = result.failCount + 1;
                        break;
                }
                // callEvent runs for every bill, whatever its outcome, and receives the bill with
                // the result's success flag.
                callEvent(cfg, bills[i], billResult.success);
            }

            return result;
        }

        /// <summary>
        /// 完成采购退货单导入
        /// </summary>
        /// <param name="cfg">配置参数</param>
        /// <param name="JobbatchId">作业明细ID</param>
        /// <param name="buy">采购退货单</param>
        /// <returns>导入结果</returns>
        public virtual AddErpBuyReturnResult AddErpBuyReturn(RaldalinConfig cfg, int JobbatchId, BuyReturnIndexResult buy)
        {
            // The result leaves this method with code 1 only on the committed path. Every failure
            // path returns it with only a message set, except the duplicate path, which also sets
            // code 2.
            AddErpBuyReturnResult result = new AddErpBuyReturnResult();

            // bllOrder writes the relation record for each outcome, and it always receives the
            // same db as the import steps.
            Business.Sync.RALDALIN.RaldalinOtherBillDal bllOrder = new Business.Sync.RALDALIN.RaldalinOtherBillDal();

            // The database is chosen by the shop id. Every step below, including the relation
            // records, goes through this one connection.
            Infrastructure.DataBase.IDataBase db = Business.Sync.MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());

            try
            {
                // Everything from the header insert to the success relation record runs inside
                // this transaction, so a failure at any later step leaves no partial bill behind.
                db.BeginTransaction();

                RaldalinConfigErp erpcfg = Business.Sync.ERP.Version.SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);

                // Without ERP base configuration nothing can be inserted. The bill is recorded
                // with status 2, the code stays unset, and ImportBuyReturn therefore counts it as
                // a failure.
                if (erpcfg == null)
                {
                    db.RollbackTransaction();
                    result.message = "基础信息未配置,请前往“系统设置”中进行设置";
                    bllOrder.AddBuyReturnRelation(db, cfg.shopID, buy, 2, result.message, "0");
                    return result;
                }

                // Looks up the ERP supplier mapped to the bill's ownerID for this shop.
                BtypeInfo supplierInfo = Business.Sync.ERP.Version.SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpBtypeByEcShopSupplierId(db, cfg.shopID, buy.ownerID);

                string btype = (supplierInfo == null || string.IsNullOrEmpty(supplierInfo.BtypeID)) ? erpcfg.BTypeId : supplierInfo.BtypeID;

                // A missing mapping or an empty BtypeID ends the import here, so only bills with a
                // mapped supplier reach the inserts. The failure message names the supplier by
                // ownerName.
                if (supplierInfo == null || string.IsNullOrEmpty(supplierInfo.BtypeID))
                {
                    db.RollbackTransaction();
                    result.message = "往来单位【" + buy.ownerName + "】未找到对应关系";
                    bllOrder.AddBuyReturnRelation(db, cfg.shopID, buy, 2, result.message, "0");
                    return result;
                }

                // Looks up the ERP warehouse mapped to the bill's storageID for this shop.
                KtypeInfo storageErp = Business.Sync.ERP.Version.SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpKtypeByEcShopStorageId(db, cfg.shopID, buy.storageID);
                string ktype = "";
                // If no warehouse mapping exists, the default warehouse from configuration is
                // used. The value is copied into erpcfg, because the header and line inserts read
                // erpcfg.KTypeId.
                if (storageErp != null && !string.IsNullOrEmpty(storageErp.KtypeID))
                {
                    ktype = storageErp.KtypeID;
                }
                else
                {
                    ktype = erpcfg.KTypeId;
                }
                erpcfg.KTypeId = ktype;

                // The supplier id goes into erpcfg for the same reason as the warehouse: the
                // header, line and fee inserts all read erpcfg.BTypeId.
                erpcfg.BTypeId = btype;

                erpcfg.BTypeId = btype;
                // Rewrites createTime on the bill object itself as a string that keeps only the
                // day, with the time forced to midnight in the "yyyy-MM-dd 00:00:00.000" form. The
                // line dates passed below and the fee row date are both derived from this
                // rewritten value.
                buy.createTime = buy.createTime.ToDateTimeIfNull(default(DateTime)).ToString("yyyy-MM-dd 00:00:00.000");

                // The header insert returns the new identity as a string in erpBillId, or "-1"
                // when the order number already exists.
                AddErpBuyReturnResult indexResult = addBuyReturnIndex(db, cfg, erpcfg, buy);

                // A value that cannot be read as a number becomes 0, which the check at the next
                // failure branch treats as a failed insert.
                int indexId = indexResult.erpBillId.ToInt32IfNull(0);

                // -1 comes only from the duplicate check in addBuyReturnIndex. This is the only
                // failure path that sets code 2 and the only one that writes no relation record,
                // so an already imported bill is reported as existing rather than failed.
                if (indexId == -1)
                {
                    db.RollbackTransaction();
                    result.message = "erp中已存在相同的订单号的订单";
                    result.code = 2;
                    return result;
                }

                // Any other id below 1, such as 0 from a null or unreadable identity, means no
                // header row was created.
                if (indexId < 1)
                {
                    db.RollbackTransaction();
                    result.message = "订单导入失败";
                    bllOrder.AddBuyReturnRelation(db, cfg.shopID, buy, 2, result.message, "0");
                    return result;
                }

                // Lines are linked to the header through indexId and dated with the normalised
                // createTime. A non-empty return is an error message that names the failing
                // product.
                string detailResult = addBuyReturnDetail(db, cfg, erpcfg, indexId, buy.buyItems, buy.createTime.ToDateTimeIfNull(default(DateTime)));

                if (!string.IsNullOrEmpty(detailResult))
                {
                    db.RollbackTransaction();
                    result.message = detailResult;
                    bllOrder.AddBuyReturnRelation(db, cfg.shopID, buy, 2, result.message, "0");
                    return result;
                }

                // addOrderFee returns null on success, which IsNullOrEmpty accepts just like the
                // empty string the other helpers return.
                string feesResult = addOrderFee(db, cfg, erpcfg, indexId, buy);
                if (!string.IsNullOrEmpty(feesResult))
                {
                    db.RollbackTransaction();
                    result.message = feesResult;
                    bllOrder.AddBuyReturnRelation(db, cfg.shopID, buy, 2, result.message, "0");
                    return result;
                }

                // This runs after the line and fee inserts because it copies whatever bakdly rows
                // exist for this header at that moment.
                string fcBakdlyResult = addFcBakdly(db, cfg, erpcfg, indexId);
                if (!string.IsNullOrEmpty(fcBakdlyResult))
                {
                    db.RollbackTransaction();
                    result.message = fcBakdlyResult;
                    bllOrder.AddBuyReturnRelation(db, cfg.shopID, buy, 2, result.message, "0");
                    return result;
                }

                // The success record (status 1) is written inside the transaction, so it commits
                // together with the bill. If writing it fails, the bill is rolled back and a
                // status 2 record is attempted instead.
                if (!bllOrder.AddBuyReturnRelation(db, cfg.shopID, buy, 1, "", ""))
                {
                    db.RollbackTransaction();
                    result.message = "订单导入失败";
                    bllOrder.AddBuyReturnRelation(db, cfg.shopID, buy, 2, result.message, "0");
                    return result;
                }

                db.CommitTransaction();

                // Only this committed path copies the ERP id and number into the returned result.
                result.erpBillId = indexResult.erpBillId;
                result.erpBillNo = indexResult.erpBillNo;
                result.code = 1;
                return result;
            }
            catch (Exception e)
            {
                // Any exception thrown after the connection is obtained ends here. The whole bill
                // is rolled back and recorded with status 3 instead of the 2 used for handled
                // failures, and the exception text is kept in the message.
                db.RollbackTransaction();
                result.message = "导入订单引发异常:" + e.Message;
                bllOrder.AddBuyReturnRelation(db, cfg.shopID, buy, 3, result.message, "0");
            }
            return result;
        }

        /// <summary>
        /// 判断订单是否已存在
        /// </summary>
        /// <param name="db"></param>
        /// <param name="billCode"></param>
        /// <returns></returns>
        public virtual System.Data.DataTable ExistsBill(Infrastructure.DataBase.IDataBase db, String billCode, string billType)
        {
            // Parameters are bound by name before the query runs. The method returns the matching
            // rows rather than a flag, and addBuyReturnIndex treats a non-null table with any row
            // as a duplicate.
            db.AddInParam("Number", billCode);
            db.AddInParam("VchType", billType);
            return db.GetDataTable("select number from Dlyndx where number=@Number and VchType=@VchType");
        }

        /// <summary>
        /// 导入订单头信息
        /// </summary>
        /// <param name="db">数据库</param>
        /// <param name="cfg">配置信息</param>
        /// <param name="index">订单信息</param>
        /// <returns>订单编号,订单ID</returns>
        public virtual AddErpBuyReturnResult addBuyReturnIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, BuyReturnIndexResult index, string ErpOrderNo = "")
        {
            // The header id comes back as a string in erpBillId and the voucher number in
            // erpBillNo. The id is "-1" for a duplicate and "0" when the identity cannot be read.
            AddErpBuyReturnResult result = new AddErpBuyReturnResult();

            // An explicit ErpOrderNo takes precedence. Only when it is null or empty is the number
            // built from the bill's returnID and the shop id.
            string orderCode = ErpOrderNo;
            if (string.IsNullOrEmpty(orderCode))
            {
                orderCode = OrderImportUtil.getBuyReturnNumber(index.returnID, cfg.shopID);
            }

            // The duplicate check runs on the same connection before any insert and is limited to
            // this voucher type. A match answers with "-1" instead of an id, which AddErpBuyReturn
            // turns into code 2.
            System.Data.DataTable dt = ExistsBill(db, orderCode, buyBillType);
            if (dt != null && dt.Rows.Count != 0)
            {
                result.erpBillId = "-1";
                return result;
            }


            // Inserts one header row. uniqueID is filled on the server by NEWID(), not by a
            // parameter.
            string sql = @"insert into [dbo].[DlyNdx] (	 
	                                         [Date],
	                                         [number],
	                                         [VchType],
	                                         [summary],
	                                         [Comment],
	                                         [btypeid],
	                                         [etypeid],
	                                         [ktypeid],
	                                         [ktypeid2],
	                                         [Atypeid],
	                                         [ifcheck],
	                                         [checke],
	                                         [period],
	                                         [accounte],
	                                         [inputno],
	                                         [PostNo],
	                                         [draft],
	                                         [redword],
	                                         Attach,
	                                         BillType,
	                                         GatheringDate,
	                                         DeptID,
	                                         VIPCardID,	 
	                                         VIPDisCount,
	                                         DefDiscount, 
	                                         Total,
                                                 InvoceTag,
	                                         lsRetail,
	                                         lsfull,
	                                         FromOrderCode,
                                                 FeeBtypeid,
	                                         SaveCardID,
	                                         uniqueID
                                        ) 
 
                                        values 
	                                        (	 
	                                         @Date,
	                                         @number,
	                                         @VchType,
	                                         @summary,
	                                         @Comment,
	                                         @btypeid,
	                                         @etypeid,
	                                         @ktypeid,
	                                         @ktypeid2,
	                                         @Atypeid,
	                                         @ifcheck,
	                                         @checke,
	                                         @Period,
	                                         @accounte,	
	                                         @inputno,
	                                         @szPostNo,
	                                         @draft,
	                                         @redword,
	                                         @nAttach,
	                                         @nBillType,
	                                         @szGatheringDate,
	                                         @szProjectid,
	                                         @VIPCardID,
	                                         @VIPDisCount,
	                                         @DefDiscount,
	                                         @nTotal,
	                                         @nInvoceTag,
	                                         @nlsRetail,
	                                         @nlsfull,
	                                         @nFromOrderCode,
                                                 @FeeBtypeid,
	                                         @SaveCardID,
                                            NEWID());";
            // Appending select @@IDENTITY makes the batch return the identity generated by the
            // insert. That value becomes the header id that every bakdly row references through
            // vchcode.
            sql += "select @@IDENTITY;";//返回主键
            string period = "0";
            // The summary combines supplier name and memo. For example, owner "A" with memo "B"
            // gives "供应商信息：A  备注：B".
            string sryd = "供应商信息：" + index.ownerName + "  备注：" + index.memo;
            string CargoID = erpcfg.CargoID;

            // Only the day part of the bill date is stored. An unreadable createTime falls back to
            // the current time here, whereas AddErpBuyReturn normalises it with default(DateTime).
            db.AddInParam("Date", index.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd"));
            db.AddInParam("Number", orderCode);
            db.AddInParam("VchType", buyBillType);
            db.AddInParam("summary", sryd);
            db.AddInParam("Comment", "");
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeid", erpcfg.ETypeId);
            // This reads erpcfg.KTypeId, which holds the warehouse worked out by the caller.
            db.AddInParam("ktypeid", erpcfg.KTypeId);
            db.AddInParam("ktypeid2", "");
            db.AddInParam("Atypeid", "0000100001");
            db.AddInParam("ifcheck", "");
            db.AddInParam("checke", "");
            db.AddInParam("Period", period);
            // The input operator is set to the same ETypeId that fills etypeid.
            db.AddInParam("inputno", erpcfg.ETypeId);
            db.AddInParam("szPostNo", "00000");
            db.AddInParam("draft", "1");
            db.AddInParam("redword", "F");
            db.AddInParam("nAttach", "0");
            db.AddInParam("nBillType", "0");
            // GatheringDate is the day of the import, not the bill date.
            db.AddInParam("szGatheringDate", DateTime.Now.ToString("yyyy-MM-dd"));
            // The DeptID column receives erpcfg.DTypeId through the parameter named szProjectid.
            db.AddInParam("szProjectid", erpcfg.DTypeId);
            db.AddInParam("VIPCardID", "0");
            db.AddInParam("VIPDisCount", "0");
            db.AddInParam("DefDiscount", "0");
            // Total is the bill's taxedMoney as given; it is not summed from the lines.
            db.AddInParam("nTotal", index.taxedMoney);
            db.AddInParam("nInvoceTag", "0");
            db.AddInParam("accounte", "");
            db.AddInParam("nlsRetail", "0");
            db.AddInParam("nlsfull", "0");
            db.AddInParam("nFromOrderCode", "0");
            db.AddInParam("FeeBtypeid", "");
            db.AddInParam("SaveCardID", "0");

            // The scalar returned by the batch is the identity selected after the insert.
            object indexId = db.ExecSQLReturnObj(sql);

            // A null or unreadable scalar becomes "0", which the caller rejects as an id below 1.
            result.erpBillId = indexId.ToInt32IfNull(0).ToString();
            result.erpBillNo = orderCode;

            return result;
        }

        /// <summary>
        /// Exposed as a virtual property, so a derived class can supply a different bakdly
        /// statement. addBuyReturnDetail reads it once per line and binds its parameters by name.
        /// The redword column is fixed to 'F' in the statement text rather than bound.
        /// </summary>
        public virtual string detailSql
        {
            get
            {
                return @"INSERT INTO  [bakdly] 
	                                                                ([vchcode],
	                                                                         [atypeId],
	                                                                         [btypeId],
	                                                                         [etypeId],
	                                                                         [ktypeId],
	                                                                         [ktypeId2],
	                                                                         [PtypeId],
	                                                                         [Qty],
	                                                                         SideQty,
	                                                                         [discount],
	                                                                         [discountprice],
	                                                                         [costtotal],
	                                                                         [costPrice],
	                                                                         [blockno],
	                                                                         [price],
	                                                                         [total],
	                                                                         [Prodate],
	                                                                         [TaxPrice],
	                                                                         [TaxTotal],
	                                                                         [comment],
	                                                                         [date],
	                                                                         [usedtype],
	                                                                         [period],
	                                                                         [tax_total],
	                                                                         [tax],
	                                                                         [discounttotal],
	                                                                         AssQty,
	                                                                         AssPrice,
	                                                                         AssDiscountPrice,
	                                                                         AssTaxPrice,
	                                                                         UnitRate,
	                                                                         [costmode],
	                                                                         [vchtype],
	                                                                         [redword],
	                                                                         [unit],
	                                                                         [Pstutas],
	                                                                         [YearPeriod],
                                                                              pgholqty,
	                                                                         pgholInqty,
                                                                              InPrice,
	                                                                         InTotal
                                                                        ) 
 
                                                                        VALUES 
	                                                                        ( @vchcode,
	                                                                         @atypeId,
	                                                                         @btypeId,
	                                                                         @etypeId,
	                                                                         @ktypeId,
	                                                                         @ktypeId2,
	                                                                         @PtypeId,
	                                                                         @Qty,
	                                                                         @SideQty,
	                                                                         @discount,
	                                                                         @discountprice,
	                                                                         @costtotal,
	                                                                         @costprice,
	                                                                         @Blockno,
	                                                                         @price,
	                                                                         @total,
	                                                                         @ProDate,
	                                                                         @TaxPrice,
	                                                                         @TaxTotal,
	                                                                         @Comment,
	                                                                         @date,
	                                                                         @usedtype,
	                                                                         @period,
	                                                                         @tax_total,
	                                                                         @tax,
	                                                                         @discounttotal,
	                                                                         @dAssQty,
	                                                                         @dAssPrice,
	                                                                         @dAssDiscountPrice,
	                                                                         @dAssTaxPrice,
	                                                                         @dUnitRate,
	                                                                         @nCostMode,
	                                                                         @vchtype,
	                                                                         'F',
	                                                                         @unit,
	                                                                         @nPstatus,
	                                                                         @nYearPeriod,
                                                                             @pgholqty,	
	                                                                         @dpgholInqty,
                                                                             @InPrice,
	                                                                         @InTotal
                                                                        )";
            }
        }

        /// <summary>
        /// 添加采购退货单明细信息
        /// </summary>
        /// <param name="db">数据库</param>
        /// <param name="cfg">配置信息</param>
        /// <param name="erpcfg">ERP基础信息</param>
        /// <param name="indexId">订单主键</param>
        /// <param name="details">订单商品信息</param>
        /// <returns></returns>
        public virtual String addBuyReturnDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<buyItemResult> details, DateTime BillDate)
        {
            // Lines are inserted in list order, and the loop stops at the first product without a
            // mapping or the first failed insert. Rows already inserted remain only until the
            // caller rolls back. An empty list inserts nothing and returns "" as success. A null
            // list throws on Count, and AddErpBuyReturn handles that as an exception.
            for (int i = 0, l = details.Count; i < l; i++)
            {
                string sql = detailSql;
                // Resolves the ERP product id from the line's skuId and skuOwnerID for this shop.
                string ptypeid = Business.Sync.ERP.Version.SyncFactory.GetProduct(cfg.shopID.ToString()).GetPtypeTypeIDBySkuID(db, cfg.shopID, details[i].skuId, details[i].skuOwnerID);

                // An empty id, "-1" and "-2" all count as no mapping. The message names the line
                // by skuName.
                if (string.IsNullOrEmpty(ptypeid) || ptypeid == "-1" || ptypeid == "-2")
                {
                    return "商品：【" + details[i].skuName + "】未设置商品对应关系";
                }
                // vchcode ties every line to the header row inserted by addBuyReturnIndex.
                db.AddInParam("vchcode", indexId);
                db.AddInParam("atypeid", "0000100001");
                db.AddInParam("btypeid", erpcfg.BTypeId);
                db.AddInParam("etypeid", erpcfg.ETypeId);
                db.AddInParam("ktypeid", erpcfg.KTypeId);
                db.AddInParam("ktypeid2", "");
                db.AddInParam("PtypeId", ptypeid);
                db.AddInParam("Qty", details[i].qty);
                db.AddInParam("discount", details[i].discount);
                db.AddInParam("DiscountPrice", details[i].discountPrice);  //折扣价
                // Cost fields are always written as 0; only prices and totals come from the bill
                // line.
                db.AddInParam("CostTotal", 0);
                db.AddInParam("CostPrice", 0);
                db.AddInParam("Blockno", "");
                db.AddInParam("goodsno", 0);
                db.AddInParam("Price", details[i].price);
                db.AddInParam("total", details[i].total);
                db.AddInParam("Prodate", "");
                // The line's tax rate is stored as a fraction: a tax of 13 is written as 0.13, and
                // an unreadable value becomes 0.
                decimal tax = details[i].tax.ToDecimal(0);
                decimal dprice = details[i].price.ToDecimal(0);
                decimal dtotal = details[i].total.ToDecimal(0);
                db.AddInParam("TaxPrice", details[i].taxedPrice);
                // TaxTotal takes the line's taxMoney, while tax_total takes taxedMoney.
                db.AddInParam("TaxTotal", details[i].taxMoney);
                db.AddInParam("Tax_total", details[i].taxedMoney);
                db.AddInParam("tax", tax / 100m);
                db.AddInParam("Comment", "");
                // Every line carries only the day part of the bill date passed in by the caller.
                db.AddInParam("date", BillDate.ToString("yyyy-MM-dd"));
                // usedtype 1 marks product lines. The cut-off row written by addOrderFee uses 2.
                db.AddInParam("usedtype", 1);
                db.AddInParam("period", "0");
                db.AddInParam("discounttotal", details[i].discountTotal);
                // The assist quantity and prices repeat the base values, because the unit rate
                // below is fixed at 1.
                db.AddInParam("dAssQty", details[i].qty);
                db.AddInParam("dAssPrice", details[i].price);
                db.AddInParam("dAssDiscountPrice", details[i].discountPrice);
                db.AddInParam("dAssTaxPrice", details[i].taxedPrice);
                db.AddInParam("dUnitRate", 1);
                db.AddInParam("vchtype", buyBillType);
                db.AddInParam("nCostMode", 0);
                db.AddInParam("unit", 0);
                // Status is 1 for productType "1" or a zero price, otherwise 0. For example,
                // productType "0" with price "12.5" gives 0, while productType "0" with price "0"
                // gives 1. An unreadable price is read as 0 and also gives 1.
                db.AddInParam("nPstatus", (details[i].productType == "1" || details[i].price.ToDecimal(0) == 0) ? 1 : 0);
                db.AddInParam("nYearPeriod", 1);
                db.AddInParam("SideQty", 0);
                db.AddInParam("pgholqty", 0);
                db.AddInParam("dpgholInqty", 0);
                // InPrice and InTotal take the discounted price and discounted total, not the list
                // price and total.
                db.AddInParam("InPrice", details[i].discountPrice);
                db.AddInParam("InTotal", details[i].discountTotal);
                // A false result from ExecSQL stops the loop with a message naming the sku.
                if (!db.ExecSQL(sql))
                {
                    return "导入采购退货单明细失败【" + details[i].skuName + "】";
                }
            }
            // An empty string is the success signal that AddErpBuyReturn checks with
            // IsNullOrEmpty.
            return "";
        }

        /// <summary>
        /// 添加订单的优惠信息
        /// </summary>
        /// <param name="db">数据库</param>
        /// <param name="cfg">配置信息</param>
        /// <param name="erpcfg">erp配置信息</param>
        /// <param name="indexId">订单ID</param>
        /// <param name="index">订单信息</param>
        /// <returns></returns>
        public virtual string addOrderFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, BuyReturnIndexResult index)
        {
            // A row is added only for a positive cutOffMoney. Zero, negative and unreadable values
            // (read as 0) add nothing and return null.
            if (index.cutOffMoney.ToDecimal(0) > 0)
            {
                db.AddInParam("vchcode", indexId);
                // The cut-off row uses its own fixed account id, not the one written on product
                // lines, and it carries no PtypeId.
                db.AddInParam("atypeid", "000040000390000");
                db.AddInParam("btypeid", erpcfg.BTypeId);
                db.AddInParam("etypeid", erpcfg.ETypeId);
                db.AddInParam("ktypeid", erpcfg.KTypeId);
                // The row total is the cut-off money converted to decimal, for example "5.50"
                // becomes 5.50.
                db.AddInParam("total", index.cutOffMoney.ToDecimal(0));
                // Uses the normalised createTime set by AddErpBuyReturn, so only the day is
                // stored.
                db.AddInParam("date", index.createTime.ToDateTimeIfNull(default(DateTime)).ToString("yyyy-MM-dd"));
                // usedtype 2 separates this row from the product lines. It shares vchcode and
                // vchtype with them, so addFcBakdly copies it as well.
                db.AddInParam("usedtype", 2);
                db.AddInParam("vchtype", buyBillType);
                db.AddInParam("dUnitRate", 1);
                db.AddInParam("discount", 0);
                db.AddInParam("unit", 0);
                string addSql = @"INSERT INTO  [bakdly] 
	                                                                ([vchcode],
	                                                                         [atypeId],
	                                                                         [btypeId],
	                                                                         [etypeId],
	                                                                         [ktypeId],
	                                                                         [total],
	                                                                         [date],
	                                                                         [usedtype],
	                                                                         [vchtype],
                                                                             [UnitRate],discount,unit
                                                                        ) 
                                                                        VALUES(@vchcode,@atypeid,@btypeid,@etypeid,@ktypeid,@total,@date,@usedtype,@vchtype,@dUnitRate,@discount,@unit)";
                if (!db.ExecSQL(addSql))
                {
                    return "导入订单优惠金额出错!";
                }
            }

            // null means success here; the caller treats it the same as an empty string.
            return null;
        }

        /// <summary>
        /// 添加订单外币
        /// </summary>
        /// <param name="db">数据库</param>
        /// <param name="index">订单信息</param>
        /// <returns></returns>
        public virtual String addFcBakdly(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId)
        {
            // Looks for the syscon setting named in the query with stats = 1. Rows are copied only
            // when that setting row exists.
            string sql = "select* from syscon where NAME = '启用外币核算' and[stats] = 1";

            System.Data.DataRow dr = db.GetDataRow(sql);

            // Without that row, nothing is copied and "" is returned as success.
            if (dr == null)
            {
                return "";
            }

            // Copies every bakdly row with this vchcode and vchtype into FcBakdly column by
            // column, including the product lines and any cut-off row inserted just before.
            // indexId is an int and buyBillType a constant, so both are formatted straight into
            // the SQL text.
            sql = String.Format(@"
                    insert into FcBakdly (
                    vchcode,atypeid,ptypeid,qty,price,total,discountprice,discounttotal,vchtype,[date],usedtype,
                    taxprice,taxtotal,tax_total,tax,assprice,assdiscountprice,retailprice,
                    costprice,costtotal,feetotal,inprice,intotal,InvoceTotal,fctypeid,fcrate,dlyorder
                    )
                    select 
                    vchcode,atypeid,ptypeid,qty,price,total,discountprice,discounttotal,vchtype,[date],usedtype,
                    taxprice,taxtotal,tax_total,tax,assprice,assdiscountprice,retailprice,
                    costprice,costtotal,feetotal,inprice,intotal,InvoceTotal,fctypeid,fcrate,dlyorder
                    from BakDly  where Vchcode={0} and Vchtype='{1}'", indexId, buyBillType);

            // A false result from ExecSQL becomes an error message, and the caller rolls back the
            // whole bill.
            if (!db.ExecSQL(sql))
            {
                return "插入外币失败";
            }

            return "";
        }

    }
}
