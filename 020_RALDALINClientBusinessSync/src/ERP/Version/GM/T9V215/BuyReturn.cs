/*
 * Writes purchase-return bills into the DlyNdx header table and BakDly detail table of a per-shop
 * database, each under voucher type buyBillType. ImportBuyReturn loops over a batch, sends each
 * bill to AddErpBuyReturn and tallies the outcomes. AddErpBuyReturn opens a transaction and
 * resolves supplier, warehouse and employee mappings into the RaldalinConfigErp object. It then
 * inserts the header with addBuyIndex, inserts the lines with addBuyDetail and records the outcome
 * through RaldalinOtherBillDal. addErpBuy runs the same header-and-detail sequence but reports its
 * outcome as a string and records success through RaldalinBuyDal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.RALDALINClientResult;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;


namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V215
{
    public class BuyReturn : Interface.IBuyReturn
    {
        /// <summary>
        /// Voucher type written to DlyNdx.VchType and BakDly.vchtype, and used by ExistsBill to
        /// look for duplicates within the same type.
        /// </summary>
        public const string buyBillType = "6";
        /// <summary>
        /// 获取会计期
        /// </summary>
        /// <returns></returns>
        public virtual string getPeriod()
        {
            // Builds the six-digit year-month accounting period from the local clock, not from the
            // bill's date. The header and every detail row call this separately, so a batch that
            // runs across a month boundary could store different periods.
            return DateTime.Now.ToString("yyyyMM");
        }


        public override ImportOrderResult ImportBuyReturn(RaldalinConfig cfg, int JobbatchId, List<BuyReturnIndexResult> bills)
        {

            // successCount and failCount are set explicitly, and existCount keeps the default of
            // the result type. An empty or null batch therefore returns the counters untouched.
            ImportOrderResult result = new ImportOrderResult();
            result.successCount = 0;
            result.failCount = 0;

            if (bills == null || bills.Count == 0)
            {
                return result;
            }

            for (int i = 0, count = bills.Count; i < count; i++)
            {
                // Each bill gets its own connection and transaction inside AddErpBuyReturn. A
                // failure on one bill does not undo bills already committed earlier in the loop.
                var msg = AddErpBuyReturn(cfg, JobbatchId, bills[i]);

                // Only Ok and Exists are counted separately. Any other code, including the value
                // left on paths that never set code, adds to failCount.
                switch (msg.code)
                {
                    case (int)RALDALINEnums.ResultCode.Ok:
                        result.successCount++;
                        break;
                    case (int)RALDALINEnums.ResultCode.Exists:
                        result.existCount++;
                        break;
                    default:
                        result.failCount++;
                        break;
                }
                //调用事件
                callEvent(cfg, bills[i], msg.success);

            }

            return result;
        }

        /// <summary>
        /// 导入订单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="JobbatchId"></param>
        /// <param name="buy"></param>
        public virtual AddErpBuyReturnResult AddErpBuyReturn(RaldalinConfig cfg, int JobbatchId, BuyReturnIndexResult buy)
        {
            // result.code is only assigned on the duplicate path and the success path. Every other
            // exit returns whatever code a new AddErpBuyReturnResult carries, with message set to
            // the reason.
            AddErpBuyReturnResult result = new AddErpBuyReturnResult();

            // dal2 writes the import-status record for the bill: Failure with a message and "0",
            // Success with empty strings, or LocalError from the catch block.
            RALDALIN.RaldalinOtherBillDal dal2 = new RALDALIN.RaldalinOtherBillDal();

            // The database is chosen by shop id, so every lookup and insert below runs against
            // that shop's database.
            IDataBase db =  MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                // Every early exit below rolls back this transaction before returning. The
                // failure-status write then runs after the rollback on the same db object.
                db.BeginTransaction();
                // 基础信息检查
                RaldalinConfigErp erpcfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                // Without an ERP configuration for the shop nothing can be mapped, so the bill is
                // recorded as a Failure with a setup message.
                if (erpcfg == null)
                {
                    db.RollbackTransaction();
                    result.message = "基础信息未配置,请前往“系统设置”中进行设置";
                    dal2.AddBuyReturnRelation(db, cfg.shopID, buy, (int)RALDALINEnums.OrderImportStatus.Failure, result.message, "0");
                    return result;
                }
                //往来单位对应关系
                BtypeInfo btypeInfo = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpBtypeByEcShopSupplierId(db, cfg.shopID, buy.ownerID);
                string btypeid = btypeInfo == null || string.IsNullOrEmpty(btypeInfo.BtypeID) ? erpcfg.BTypeId : btypeInfo.BtypeID;
                // A supplier (ownerID) with no mapped BtypeID rejects the bill, with the
                // supplier's ownerName in the message.
                if (btypeInfo == null || string.IsNullOrEmpty(btypeInfo.BtypeID))
                {
                    db.RollbackTransaction();
                    result.message = "往来单位【" + buy.ownerName + "】未找到对应关系";
                    dal2.AddBuyReturnRelation(db, cfg.shopID, buy, (int)RALDALINEnums.OrderImportStatus.Failure, result.message, "0");
                    return result;
                }

                //仓库对应关系
                KtypeInfo ktypeInfo = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpKtypeByEcShopStorageId(db, cfg.shopID, buy.storageID);
                string ktypeid = ktypeInfo == null || string.IsNullOrEmpty(ktypeInfo.KtypeID) ? erpcfg.KTypeId : ktypeInfo.KtypeID;
                // A storage id with no mapped KtypeID rejects the bill in the same way.
                if (ktypeInfo == null || string.IsNullOrEmpty(ktypeInfo.KtypeID))
                {
                    db.RollbackTransaction();
                    result.message = "未找到仓库的对应关系";
                    dal2.AddBuyReturnRelation(db, cfg.shopID, buy, (int)RALDALINEnums.OrderImportStatus.Failure, result.message, "0");
                    return result;
                }

                //经手人对应关系 
                EtypeInfo etypeInfo = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpEtypeByEcShopEmployeeId(db, cfg.shopID, buy.employeeID);
                // The employee mapping is optional. When it is missing or empty, the configured
                // default ETypeId is kept.
                string etypeid = etypeInfo == null || string.IsNullOrEmpty(etypeInfo.EtypeID) ? erpcfg.ETypeId : etypeInfo.EtypeID;


                // The resolved ids are written onto erpcfg because addBuyIndex and addBuyDetail
                // read supplier, employee and warehouse only from this object.
                erpcfg.BTypeId = btypeid;
                erpcfg.KTypeId = ktypeid;
                erpcfg.ETypeId = etypeid;


                // createTime is normalised to a midnight timestamp string, with DateTime.Now
                // passed as the fallback. Both the header date and the detail date are later
                // derived from this string.
                buy.createTime = buy.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd 00:00:00.000");
                int raiseId = addBuyIndex( db, cfg, erpcfg, buy);
                // -1 comes only from the duplicate check in addBuyIndex. This path sets code to
                // Exists and writes no failure record.
                if (raiseId == -1)
                {
                    db.RollbackTransaction();
                    result.message = "erp中已存在相同的订单号的订单";
                    result.code = (int)RALDALINEnums.ResultCode.Exists;
                    return result;
                }
                else if (raiseId < 1)
                {
                    db.RollbackTransaction();
                    result.message = "订单导入失败";
                    dal2.AddBuyReturnRelation(db, cfg.shopID, buy, (int)RALDALINEnums.OrderImportStatus.Failure, result.message, "0");
                    return result;
                }

                // The detail date is parsed back from the normalised createTime, so lines carry
                // the same day as the header.
                string msg = addBuyDetail(db, cfg, erpcfg, raiseId, buy.buyItems, buy.createTime.ToDateTimeIfNull());

                // A non-empty string from addBuyDetail names the first line that could not be
                // mapped or inserted. Rolling back discards the header and any lines already
                // inserted.
                if (!string.IsNullOrEmpty(msg))
                {
                    db.RollbackTransaction();
                    result.message = msg;
                    dal2.AddBuyReturnRelation(db, cfg.shopID, buy, (int)RALDALINEnums.OrderImportStatus.Failure, result.message, "0");
                    return result;
                }

                //更新导入记录
                if (!dal2.AddBuyReturnRelation(db, cfg.shopID, buy, (int)RALDALINEnums.OrderImportStatus.Success, "", ""))
                {
                    db.RollbackTransaction();
                    result.message = "订单导入失败";
                    dal2.AddBuyReturnRelation(db, cfg.shopID, buy, (int)RALDALINEnums.OrderImportStatus.Failure, result.message, "0");
                    return result;
                }
                dal2.AddBuyReturnRelation(db, cfg.shopID, buy, (int)RALDALINEnums.OrderImportStatus.Success, "", "");

                // The number is read back inside the open transaction, so it sees the header row
                // that has not yet been committed.
                string number = GetErpOrderNoById(db, raiseId);


                // erpBillId is the new DlyNdx Vchcode returned by addBuyIndex.
                result.erpBillId = raiseId.ToString();
                result.erpBillNo = number;
                result.code = (int)RALDALINEnums.ResultCode.Ok;

                // The commit happens only after the header, all lines and the status record have
                // succeeded.
                db.CommitTransaction();
            }
            catch (Exception ex)
            {
                // Any exception, such as a null buyItems list hitting details.Count, rolls back
                // and records LocalError with the exception text. result.code is left unset.
                db.RollbackTransaction();
                dal2.AddBuyReturnRelation(db, cfg.shopID, buy, (int)RALDALINEnums.OrderImportStatus.LocalError, "导入订单引发异常:" + ex.Message, "0");
            }
            return result;
        }

        public virtual string GetErpOrderNoById(IDataBase db, int vchcode)
        {
            // Returns the Number column of the DlyNdx row whose Vchcode matches.
            db.AddInParam("Vchcode", vchcode);
            return db.GetString("select Number from DlyNdx where Vchcode=@Vchcode");
        }

        /// <summary>
        /// 检查单据是否已导入过
        /// </summary>
        /// <param name="db"></param>
        /// <param name="billCode">单号或者传说中的商城单号-对应自定义项3</param>
        /// <param name="billType"></param>
        /// <returns></returns>
        public virtual DataTable ExistsBill(IDataBase db, string billCode, string billType)
        {
            // The same value is compared with both Number and UserDefined03. Because addBuyIndex
            // stores the bill number in both columns, a repeat import is found through either
            // column, but only within the given VchType.
            db.AddInParam("Number", billCode);
            db.AddInParam("VchType", billType);
            return db.GetDataTable("select Number from DlyNdx where (Number=@Number or UserDefined03=@Number) and VchType=@VchType");
        }


        /// <summary>
        /// 添加退货单主表
        /// </summary>
        /// <returns></returns>
        public virtual int addBuyIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, BuyReturnIndexResult index, string ErpOrderNo = "")
        {
            // A caller-supplied ErpOrderNo is used as-is. When it is empty, the number is
            // generated by OrderImportUtil from the bill's returnID and the shop id.
            string number = ErpOrderNo;
            if (string.IsNullOrEmpty(number))
            {
                number = OrderImportUtil.getBuyReturnNumber(index.returnID, cfg.shopID);
            }
            DataTable existing = ExistsBill(db, number, buyBillType);
            // A matching row means the bill is already in the database, so -1 is returned before
            // anything is inserted. Callers rely on -1 to tell a duplicate apart from a failed
            // insert.
            if (existing != null && existing.Rows.Count != 0)
            {
                return -1;
            }

            //添加主表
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
                                                                     [settlebtypeid],
                                                                     [SaveTime],[Appoint]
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
                                                                     @settlebtypeid,@SaveTime,@Appoint
                                                                );";
            // The insert and the identity read run as one batch. @@IDENTITY returns the last
            // identity value created on the connection, which becomes the header's Vchcode.
            sql += "select @@IDENTITY;";

            string period = getPeriod();
            // The summary combines the supplier name and the bill memo, so both appear on the
            // voucher header.
            string summary = "供应商信息：" + index.ownerName + "  备注：" + index.memo;
            // Only the date part is stored, with DateTime.Now passed as the fallback for an empty
            // createTime.
            db.AddInParam("Date", index.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd"));
            db.AddInParam("Number", number);
            db.AddInParam("VchType", buyBillType);
            db.AddInParam("Summary", summary);
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeid", erpcfg.ETypeId);
            db.AddInParam("ktypeid", erpcfg.KTypeId);
            db.AddInParam("ktypeid2", "");
            db.AddInParam("Period", period);
            // inputno takes the resolved employee id, the same value as etypeid.
            db.AddInParam("inputno", erpcfg.ETypeId);
            db.AddInParam("draft", 1);
            db.AddInParam("redword", "F");
            db.AddInParam("RedOld", "F");

            decimal cutOffMoney = index.cutOffMoney.ToDecimalIfNull();
            // Total adds the cut-off amount back onto the final fee, and BillTotal keeps the raw
            // finalFee. For example, finalFee 95 with cutOffMoney 5 stores Total 100 and BillTotal
            // 95.
            decimal total = index.finalFee.ToDecimalIfNull() + cutOffMoney;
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
            // The bill number is repeated here so that ExistsBill can match on UserDefined03.
            db.AddInParam("UserDefined03", number);
            db.AddInParam("AuditLeveal", 0);
            db.AddInParam("BTypeID2", "");
            db.AddInParam("Acc", 1);
            // Settlement uses the same supplier as btypeid.
            db.AddInParam("settlebtypeid", erpcfg.BTypeId);
            db.AddInParam("SaveTime", DateTime.Now);
            db.AddInParam("Appoint", 1);

            // The scalar from the identity select is converted to int with 0 as the fallback. Both
            // callers treat anything below 1 as a failed insert.
            return db.ExecSQLReturnObj(sql).ToInt32IfNull(0);
        }

        /// <summary>
        /// 插入单据明细sql
        /// </summary>
        public virtual string detailSql
        {
            // The detail INSERT is exposed as a virtual property so a derived class can change the
            // column set that addBuyDetail executes.
            get
            {
                return @"insert into BakDly
                              (vchcode,atypeid,btypeid,etypeid,ktypeid,
                               ptypeId, Qty,discount,DiscountPrice,Discounttotal,
                               CostTotal,CostPrice,Blockno, goodsno,Price,total,
                               TaxPrice,TaxTotal,Comment,date,usedtype,period,
                               Tax_total,tax,vchtype,Projectid,Costmode,Redword,unit,DetailSign,BOMType,HaveBOM
                              )values(
                               @vchcode,@atypeid,@btypeid,@etypeid,@ktypeid,
                               @ptypeId,@Qty,@discount,@DiscountPrice,@Discounttotal,
                               @CostTotal,@CostPrice,@Blockno,@goodsno,@Price,@total,
                               @TaxPrice,@TaxTotal,@Comment,@date,@usedtype,@period,
                               @Tax_total,@tax,@vchtype,@Projectid,@Costmode,@Redword,@unit,@DetailSign,@BOMType,@HaveBOM)";
            }
        }

        /// <summary>
        /// 添加退单明细
        /// </summary>
        /// <returns></returns>
        public virtual string addBuyDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<buyItemResult> details, DateTime BillDate)
        {
            // Lines are inserted in list order, and the first problem stops the loop. An empty
            // list returns "" at once, leaving a header with no lines for the caller to commit.
            for (int i = 0, count = details.Count; i < count; i++)
            {
                string sql = detailSql;
                // The product id is looked up from the line's skuId together with its skuOwnerID.
                string ptypeId = SyncFactory.GetProduct(cfg.shopID.ToString()).GetPtypeTypeIDBySkuID(db, cfg.shopID, details[i].skuId, details[i].skuOwnerID);

                // An empty id, "-1" or "-2" are all treated as unmapped. The message names the
                // SKU, and nothing further is inserted.
                if (string.IsNullOrEmpty(ptypeId) || ptypeId == "-1" || ptypeId == "-2")
                {
                    return  "商品：【" + details[i].skuName  + "】未设置商品对应关系" ;
                }

                // Every line points at the header through vchcode and repeats the header's
                // supplier, employee and warehouse ids.
                db.AddInParam("vchcode", indexId);
                db.AddInParam("atypeid", "");
                db.AddInParam("btypeid", erpcfg.BTypeId);
                db.AddInParam("etypeid", erpcfg.ETypeId);
                db.AddInParam("ktypeid", erpcfg.KTypeId);
                db.AddInParam("ptypeId", ptypeId);
                db.AddInParam("Qty", details[i].qty);
                db.AddInParam("discount", details[i].discount);
                db.AddInParam("DiscountPrice", details[i].discountPrice);// 折扣单价
                db.AddInParam("Discounttotal", details[i].discountTotal);
                // The cost columns are filled with the discounted total and discounted price of
                // the line.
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
                db.AddInParam("usedtype", (int)RALDALINEnums.ProductType.SINGLE);
                db.AddInParam("period", getPeriod());
                db.AddInParam("vchtype", buyBillType);
                db.AddInParam("Projectid", "");
                db.AddInParam("Costmode", 0);
                db.AddInParam("Redword", "F");
                db.AddInParam("unit", 1);
                // DetailSign is 1 only when productType converts to 1, with a null value
                // converting to 0. For example, productType "1" stores 1, and "2" or null stores
                // 0.
                db.AddInParam("DetailSign", details[i].productType.ToInt32IfNull(0) == 1 ? 1 : 0);
                db.AddInParam("BOMType", "");
                db.AddInParam("HaveBOM", 0);

                // A failed insert returns a message naming the SKU. Lines already inserted stay
                // until the caller rolls back.
                if (!db.ExecSQL(sql))
                {
                    return "导入采购单明细失败【" + details[i].skuName + "】";
                }
            }
            // An empty string is the success signal that both callers check with
            // string.IsNullOrEmpty.
            return "";
        }


        /// <summary>
        /// Runs the same mapping, header and detail steps as AddErpBuyReturn, but returns "0" on
        /// success and a message otherwise. It writes no failure-status records and takes its dates
        /// from billDate.
        /// </summary>
        public virtual string addErpBuy(RaldalinConfig cfg, BuyReturnIndexResult buy)
        {
            IDataBase db =  MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString()); 
            try
            {
                // Each early return below rolls back first, so a rejected bill leaves no header or
                // lines behind.
                db.BeginTransaction();
                // 基础信息检查
                RaldalinConfigErp erpcfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                if (erpcfg == null)
                {
                    db.RollbackTransaction();
                    return "基础信息未配置,请前往“系统设置”中进行设置";
                }
                //往来单位对应关系
                BtypeInfo btypeInfo = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpBtypeByEcShopSupplierId(db, cfg.shopID, buy.ownerID);
                string btypeid = btypeInfo == null || string.IsNullOrEmpty(btypeInfo.BtypeID) ? erpcfg.BTypeId : btypeInfo.BtypeID;
                if (btypeInfo == null || string.IsNullOrEmpty(btypeInfo.BtypeID))
                {
                    db.RollbackTransaction();
                    return "往来单位【" + buy.ownerName + "】未找到对应关系";
                }

                //仓库对应关系
                KtypeInfo ktypeInfo = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpKtypeByEcShopStorageId(db, cfg.shopID, buy.storageID);
                string ktypeid = ktypeInfo == null || string.IsNullOrEmpty(ktypeInfo.KtypeID) ? erpcfg.KTypeId : ktypeInfo.KtypeID;
                if (ktypeInfo == null || string.IsNullOrEmpty(ktypeInfo.KtypeID))
                {
                    db.RollbackTransaction();
                    return "未找仓库到对应关系";
                }

                //经手人对应关系 
                EtypeInfo etypeInfo = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpEtypeByEcShopEmployeeId(db, cfg.shopID, buy.employeeID);
                string etypeid = etypeInfo == null || string.IsNullOrEmpty(etypeInfo.EtypeID) ? erpcfg.ETypeId : etypeInfo.EtypeID;


                erpcfg.BTypeId = btypeid;
                erpcfg.KTypeId = ktypeid;
                erpcfg.ETypeId = etypeid;

                //创建时间为空
                if (string.IsNullOrEmpty(buy.createTime))
                {
                    // An empty createTime is filled from billDate before the header insert, which
                    // reads createTime for its Date column.
                    buy.createTime = buy.billDate;
                }

                //修改时间为空
                if (string.IsNullOrEmpty(buy.modifyTime))
                {
                    // modifyTime is filled the same way, so the buy record written later carries a
                    // value in both timestamps.
                    buy.modifyTime = buy.billDate;
                }

                int raiseId = addBuyIndex(db, cfg, erpcfg, buy);
                if (raiseId < 1)
                {
                    db.RollbackTransaction();
                    // A duplicate and a failed insert are told apart only by the returned text,
                    // which is "单据已存在" for -1.
                    if (raiseId == -1)
                    {
                        return "单据已存在";
                    }
                    return "导入失败";
                }


                // Unlike AddErpBuyReturn, the detail date here is parsed from billDate.
                string msg = addBuyDetail(db, cfg, erpcfg, raiseId, buy.buyItems, buy.billDate.ToDateTimeIfNull());

                if (!string.IsNullOrEmpty(msg))
                {
                    db.RollbackTransaction();
                    return msg;
                }





                // The relation record goes through RaldalinBuyDal within the same transaction. A
                // false result rolls everything back.
                if (!new RALDALIN.RaldalinBuyDal().addRelation(db, cfg.shopID, buy, ""))
                {
                    db.RollbackTransaction();
                    return "导入失败";
                }

                db.CommitTransaction();

                // "0" is the success value, and any other string is an error message from one of
                // the exits above.
                return "0";



            }
            catch (Exception e)
            {
                db.RollbackTransaction();
                // The exception message is returned as the error text after the rollback, so
                // callers get it as an ordinary failure string.
                return e.Message;
            }
        }
    }
}
