/*
 * Imports a shop's move bill into the ERP database as a draft transfer bill of type 17, all inside
 * one transaction on that shop's database. AddErpMoveBill drives the sequence: it resolves the ERP
 * configuration, writes the header through addMoveBillIndex, writes one detail row per item
 * through addMoveBillDetail, runs QtyCalc, then records the sync relation and commits. A duplicate
 * bill number, a failed header or detail insert, or a thrown exception rolls the transaction back
 * and returns a message instead of throwing. Apart from the constant, every member is virtual or
 * an override, so a version-specific subclass can replace the SQL or single steps.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.RALDALINClientResult;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V993
{
    public class MoveBill : global::RALDALIN.Client.Business.Sync.ERP.Interface.IMoveBill
    {
        /// <summary>
        /// Bill type passed to QtyCalc. addMoveBillIndex and its ExistsBill call use the literal
        /// "17" for the same type, so all of them must change together.
        /// </summary>
        public const string billType = "17";
        /// <summary>
        /// Returns the rows of any bill of the given type whose BillCode, explain or UF5 equals the
        /// trimmed number. addMoveBillIndex treats any returned row as a duplicate. Matching all
        /// three columns works because the header insert writes the same number into each of them.
        /// </summary>
        public virtual DataTable ExistsBill(IDataBase db, string billNo, string billType)
        {
            db.AddInParam("billcode", billNo.Trim());
            db.AddInParam("BillType", billType);
            return db.GetDataTable("select billcode,BillNumberId,etypeId from BillIndex where (BillCode=@billcode or explain=@billcode or UF5=@billcode) and BillType=@BillType");
        }

        /// <summary>
        /// Returns a result rather than throwing. Success sets code 1 with the new id and number,
        /// and a duplicate number sets code 2. Any other failure sets only a message. Apart from
        /// the duplicate case, a failure writes a relation row with status 2 for handled failures
        /// or status 3 for unexpected exceptions.
        /// </summary>
        public override AddErpMoveBillResult AddErpMoveBill(RaldalinConfig cfg, int JobbatchId, MoveBillIndexResult bill)
        {
            AddErpMoveBillResult result = new AddErpMoveBillResult();
            RaldalinOtherBillDal raldalinOtherBillDal = new RaldalinOtherBillDal();
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                // Everything from the header insert to the relation record runs in this one
                // transaction, so a failed detail also removes the header that was already
                // inserted.
                db.BeginTransaction();
                RaldalinConfigErp erpcfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                if (erpcfg == null)
                {
                    // Thrown rather than returned, so the BusinessException handler below does the
                    // rollback and records status 2 with this message.
                    throw new BusinessException("基础信息未配置,请前往“系统设置”中进行设置", -1);
                }
                BtypeInfo btypeInfo = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg.shopID, bill.customerID);
                // Normalises createTime to midnight of its own day as a string, so the header's
                // BillDate carries no time of day. The current clock time is stored separately in
                // BillTime.
                bill.createTime = bill.createTime.ToDateTimeIfNull(default(DateTime)).ToString("yyyy-MM-dd 00:00:00.000");
                erpcfg = OrderImportUtil.GetOrderErpCfg(db, erpcfg, btypeInfo, cfg, bill);
                // Cargo id for the configured main warehouse. Detail rows look up their own cargo
                // ids per source and target warehouse.
                erpcfg.CargoID = new Order().GetCurrentCargoID(db, erpcfg.KTypeId);
                AddErpMoveBillResult indexResult = addMoveBillIndex(db, cfg, erpcfg, bill);
                // A value of -1 means addMoveBillIndex found the number already present. A value
                // of 0 means the INSERT returned no identity.
                int indexId = indexResult.erpBillId.ToInt32IfNull(0);
                // Duplicate case: the transaction is rolled back with code 2 and, unlike the other
                // failures, no relation row is written.
                if (indexId == -1)
                {
                    db.RollbackTransaction();
                    result.message = "erp中已存在相同的订单号的订单";
                    result.code = 2;
                    return result;
                }
                if (indexId < 1)
                {
                    db.RollbackTransaction();
                    result.message = "订单导入失败";
                    // The failure is recorded after RollbackTransaction, so this row is not part
                    // of the work that was rolled back.
                    raldalinOtherBillDal.AddMoveBillRelation(db, cfg.shopID, bill, 2, result.message, "0");
                    return result;
                }
                // Detail rows need the new header id as BillNumberId, which is why the header is
                // inserted first. An empty string back means every line was written.
                string msg = addMoveBillDetail(db, cfg, erpcfg, indexId, bill.moveBillItems, bill.createTime.ToDateTimeIfNull(default(DateTime)));
                if (!string.IsNullOrEmpty(msg))
                {
                    db.RollbackTransaction();
                    result.message = msg;
                    raldalinOtherBillDal.AddMoveBillRelation(db, cfg.shopID, bill, 2, msg, "0");
                    return result;
                }
                // Runs only after all detail rows exist, since the stored procedure is given the
                // bill id.
                QtyCalc(db, indexId, billType, "+");
                // The bill is committed only if the status-1 relation row is written. Otherwise
                // the header and all details are rolled back.
                if (!raldalinOtherBillDal.AddMoveBillRelation(db, cfg.shopID, bill, 1, "", ""))
                {
                    db.RollbackTransaction();
                    result.message = "添加关联关系失败";
                    return result;
                }
                db.CommitTransaction();
                result.code = 1;
                result.message = "导入订单成功";
                result.erpBillId = indexResult.erpBillId;
                result.erpBillNo = indexResult.erpBillNo;
                return result;
            }
            catch (BusinessException ex)
            {
                db.RollbackTransaction();
                result.message = ex.Message;
                raldalinOtherBillDal.AddMoveBillRelation(db, cfg.shopID, bill, 2, ex.Message, "0");
            }
            catch (Exception ex2)
            {
                // Unexpected errors get a prefix and status 3, which keeps them apart from
                // business failures recorded with status 2.
                db.RollbackTransaction();
                result.message = "导入订单引发异常:" + ex2.Message;
                raldalinOtherBillDal.AddMoveBillRelation(db, cfg.shopID, bill, 3, result.message, "0");
            }
            return result;
        }

        /// <summary>
        /// Inserts the bill header and returns its identity as text in erpBillId, together with the
        /// bill number used. A non-empty ErpOrderNo is used as the number unchanged; otherwise a
        /// number is generated from the shop's move bill number and shop id.
        /// </summary>
        public virtual AddErpMoveBillResult addMoveBillIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, MoveBillIndexResult index, string ErpOrderNo = "")
        {
            AddErpMoveBillResult addReceiptResult = new AddErpMoveBillResult();
            string billCode = ErpOrderNo;
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                billCode = OrderImportUtil.getErpMoveBillNumber(index.moveBillNo, cfg.shopID);
            }
            // Early duplicate check on BillCode, explain or UF5. The SQL below repeats a check on
            // BillCode and UF5 inside the INSERT itself.
            DataTable existsBill = this.ExistsBill(db, billCode, "17");
            if (existsBill != null && existsBill.Rows.Count > 0)
            {
                addReceiptResult.erpBillId = "-1";
                return addReceiptResult;
            }
            // The INSERT ... SELECT with WHERE NOT EXISTS never inserts a second row with the same
            // BillCode or UF5 for this bill type, even if one appeared after the check above.
            // Columns are matched by position, not by alias, so the select list must stay in the
            // same order as the column list.
            string str = $@"
                        INSERT  INTO [BillIndex] ( [btypeid], [etypeid], [ktypeid], [BillDate], [Billcode], [billtype], [totalmoney],
                                                   [totalinmoney], [totalqty], [period], [Checke], [RedWord], [comment], [explain], [Tax],
                                                   [OrderId], [waybillcode], [TEL], [DtypeId], STypeID, ifcheck, ptypeid, ktypeid2, vipCZMoney, VipCardID,
                                                   ktypeid3, checkTime, IfAudit, Assessor, Audit_explain, OtherInOutType, alertday, atypeid,
                                                   draft, CID, DealBTypeID, Ntotalmoney, ATypeID1, Rate,preferencemoney,NPreferenceMoney,ntotalinmoney,UF5,
                                                   AssetBusinessTypeId,BillTime,Transporterid,PosId,
                                                   FeeDeductType,IsNeedTransport,TransportId)
                        select * from ( select @btypeid as c1, @etypeid as c2, @ktypeid as c3, @BillDate as c4, @Billcode as c5, @billtype as c6, @totalmoney as c7, 
                                    @totalinmoney as c8, @totalqty as c9, @period as c10,
                                  @Checke as c11, @RedWord as c12, @Comment as c13, @explain as c14, @Tax as c15, @OrderId as c16, @WayBillCode as c17, @TEL as c18,
                                @DtypeId as c19, @STypeID as c20, @ifcheck as c21,
                                  @ptypeid as c22, @ktypeid2 as c23, @vipCZMoney  as c24, @VipCardID as c24_1, @ktypeid3  as c25, @checkTime  as c26, @IfAudit  as c27, @Assessor  as c28, @Audit_explain  as c29, @OtherInOutType  as c30,
                                  9999  as c31, @atypeid  as c32, @draft  as c33, @CID  as c34, @DealBTypeID  as c35, @Ntotalmoney  as c36, @atypeid1  as c37, 1  as c38,@preferencemoney  as c39,@NPreferenceMoney  as c40,@ntotalinmoney  as c41,@UF5 as c42,
                                  0 as AssetBusinessTypeId,@BillTime as c44,null as Transporterid,@PosId as c46,
                                  @FeeDeductType as c47,@IsNeedTransport as c48,@TransportId as c49)a
                        where Not EXISTS(select billcode from BillIndex where (BillCode=@Billcode or UF5=@UF5) and BillType=@billtype);";
            // When NOT EXISTS stops the insert, SCOPE_IDENTITY() returns null, read as 0 below.
            str += "select SCOPE_IDENTITY();";
            Order order = new Order();
            string period = order.GetPeriod(db);
            // The remark is passed through SubOrderCommentLength with a limit of 255 before it is
            // stored as the header comment.
            string comment = OrderImportUtil.SubOrderCommentLength(index.remark, 255);
            string atypeid = order.GetAtypeid(db, erpcfg.STypeId, "17");
            // Money totals are written as zero. Only the quantity total comes from the bill,
            // through itemsQty.
            db.AddInParam("totalinmoney", 0);
            db.AddInParam("ntotalinmoney", 0);
            db.AddInParam("atypeid", "");
            // The same bill number goes into BillCode, Explain, UF5 and Audit_explain, which lets
            // ExistsBill find it by any of those columns.
            db.AddInParam("BillCode", billCode);
            db.AddInParam("BillDate", index.createTime);
            db.AddInParam("BillType", "17");
            db.AddInParam("Explain", billCode);
            db.AddInParam("Comment", comment);
            db.AddInParam("BtypeId", "");
            db.AddInParam("EtypeId", erpcfg.ETypeId);
            db.AddInParam("Ktypeid", erpcfg.KTypeId);
            db.AddInParam("STypeID", erpcfg.STypeId);
            db.AddInParam("Checke", erpcfg.EtypeId2);
            db.AddInParam("Period", period);
            db.AddInParam("RedWord", "0");
            db.AddInParam("DtypeId", erpcfg.DTypeId);
            // The header is stored as a draft, with draft true and ifcheck set to "f".
            db.AddInParam("draft", true);
            db.AddInParam("TEL", "");
            db.AddInParam("PackWay", "");
            db.AddInParam("Tax", "0");
            db.AddInParam("OrderId", 0);
            db.AddInParam("waybillcode", "");
            db.AddInParam("preferencemoney", 0);
            db.AddInParam("NPreferenceMoney", 0);
            db.AddInParam("totalmoney", 0);
            db.AddInParam("Ntotalmoney", 0);
            db.AddInParam("totalqty", index.itemsQty);
            db.AddInParam("ifcheck", "f");
            db.AddInParam("ptypeid", "");
            db.AddInParam("ktypeid2", erpcfg.KTypeId2);
            db.AddInParam("ktypeid3", "");
            db.AddInParam("vipCZMoney", 0);
            // Card ids that are not positive are stored as -1: a configured 0 becomes -1, while 12
            // stays 12.
            int vipCardID = erpcfg.VipCardID > 0 ? erpcfg.VipCardID : (-1);
            db.AddInParam("VipCardID", vipCardID);
            db.AddInParam("checkTime", DateTime.Now);
            db.AddInParam("IfAudit", "");
            db.AddInParam("Assessor", "");
            db.AddInParam("Audit_explain", billCode);
            db.AddInParam("OtherInOutType", "-1");
            db.AddInParam("CID", 1);
            db.AddInParam("DealBTypeID", "");
            db.AddInParam("atypeid1", atypeid);
            db.AddInParam("UF5", billCode);
            // BillTime holds the current clock time as HH:mm:ss, while BillDate keeps the midnight
            // date prepared by the caller.
            db.AddInParam("BillTime", DateTime.Now.ToString("HH:mm:ss"));
            db.AddInParam("PosId", 0);
            db.AddInParam("FeeDeductType", 0);
            db.AddInParam("IsNeedTransport", 0);
            db.AddInParam("TransportId", "");
            object obj = db.ExecSQLReturnObj(str);
            // AddErpMoveBill parses this text back to a number and treats anything below 1 as a
            // failed insert.
            addReceiptResult.erpBillId = obj.ToInt32IfNull(0).ToString();
            addReceiptResult.erpBillNo = billCode;
            return addReceiptResult;
        }

        /// <summary>
        /// Parameterised INSERT for one MoveBill detail row, exposed as a virtual property so a
        /// subclass can supply a different statement. addMoveBillDetail binds a value for each
        /// placeholder before every execution.
        /// </summary>
        public virtual string detailSql => "INSERT  INTO MoveBill (\r\n\t                             BillNumberId\r\n\t                            ,PtypeId\r\n\t                            ,Qty\r\n\t                            ,Price\r\n\t                            ,Total\r\n\t                            ,Comment\t\r\n\t                            ,isUnit2\r\n\t                            ,Serial\r\n\t                            ,InputCostPrice\r\n\t                            ,GoodsNumber\r\n\t                            ,ProduceDate\r\n\t                            ,ValidDate\r\n\t                            ,GoodsBTypeID\r\n\t                            ,GoodsCostPrice\r\n\t                            ,HandZeroCost\r\n\t                            ,STypeID\r\n\t                            ,KTypeId\r\n\t                            ,KTypeId2\r\n\t                            ,UnitId\r\n\t                            ,NUnitId\r\n\t                            ,NQty\r\n\t                            ,UnitRate\r\n\t                            ,MUnitId\r\n\t                            ,MQty\r\n\t                            ,MUnitRate\r\n\t                            ,Incargoid\r\n\t                            ,Outcargoid\r\n\t                            ,ItemId\r\n\t                            ,IsCombined\r\n\t                            ,ShowOrder\r\n\t                            ,AllotID\r\n                             ) VALUES ( \r\n                                @BillNumberId\r\n\t                            ,@PtypeId\r\n\t                            ,@Qty\r\n\t                            ,@Price\r\n\t                            ,@Total\r\n\t                            ,@Comment\t\r\n\t                            ,@isUnit2\r\n\t                            ,@Serial\r\n\t                            ,@InputCostPrice\r\n\t                            ,@GoodsNumber\r\n\t                            ,@ProduceDate\r\n\t                            ,@ValidDate\r\n\t                            ,@GoodsBTypeID\r\n\t                            ,@GoodsCostPrice\r\n\t                            ,@HandZeroCost\r\n\t                            ,@STypeID\r\n\t                            ,@KTypeId\r\n\t                            ,@KTypeId2\r\n\t                            ,@UnitId\r\n\t                            ,@NUnitId\r\n\t                            ,@NQty\r\n\t                            ,@UnitRate\r\n\t                            ,@MUnitId\r\n\t                            ,@MQty\r\n\t                            ,@MUnitRate\r\n\t                            ,@Incargoid\r\n\t                            ,@Outcargoid\r\n\t                            ,@ItemId\r\n\t                            ,@IsCombined\r\n\t                            ,@ShowOrder\r\n\t                            ,@AllotID\r\n                              )";

        /// <summary>
        /// Writes one detail row per item and returns an empty string on success or the first error
        /// message, stopping at that item. Rows already written are left for the caller's rollback.
        /// Warehouse relations and product mappings are fetched once for all items before the loop.
        /// </summary>
        public virtual string addMoveBillDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<MoveBillDetailResult> details, DateTime BillDate)
        {
            List<string> cktypeId = details.Select((MoveBillDetailResult s) => s.outWareHouseID).ToList();
            List<string> rktypeId = details.Select((MoveBillDetailResult s) => s.inWareHouseID).ToList();
            List<RaldalinStorageRelations> storeRelationK = OrderImportUtil.GetKTypeList(db, cfg, cktypeId);
            List<RaldalinStorageRelations> rstoreRelationR = OrderImportUtil.GetKTypeList(db, cfg, rktypeId);
            global::RALDALIN.Client.Model.QueryResult.PtypeQuery productRes = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details);
            List<PtypeInfo> ptypeInfoList = productRes.ptype.ToEntitiyList<PtypeInfo>();
            SyncFactory.GetStock(cfg.shopID.ToString());
            Order orderService = new Order();
            // With an empty list the loop never runs, so success is returned without the
            // warehouse-matching check.
            for (int i = 0; i < details.Count; i++)
            {
                string detailSql = this.detailSql;
                // Products are matched by shop SKU id. A missing mapping or an empty ERP product
                // id aborts the whole bill with the item's name in the message.
                PtypeInfo ptypeInfo = ptypeInfoList.Find((PtypeInfo x) => x.EcShopSkuID == details[i].skuID);
                if (ptypeInfo == null)
                {
                    return "商品：【" + details[i].skuName + "】未设置商品对应关系";
                }
                string ptypeId = ptypeInfo.PtypeID;
                if (string.IsNullOrEmpty(ptypeId))
                {
                    return "商品：【" + details[i].skuName + "】未在erp中查询到";
                }
                // Narrows the product's unit data to this ptypeid so GetCurrentPtypeUnitID picks
                // the unit id for this product.
                DataTable currentProduct = productRes.Ext1.FilterDataTable("ptypeid='" + ptypeId + "'");
                string unitId = orderService.GetCurrentPtypeUnitID(currentProduct);
                // A transfer can only be written when automatic warehouse matching is on. Because
                // the check sits inside the loop, it rejects the bill at the first item.
                if (!OrderImportUtil.isMatchWarehouse(cfg))
                {
                    return "移库单同步必须开启自动匹配仓库";
                }
                // KTypeId is the source warehouse and KTypeId2 the target. Each gets its own cargo
                // id, bound below as Outcargoid and Incargoid.
                string currentkTypeId = OrderImportUtil.GetKType(cfg, erpcfg, storeRelationK, details[i].outWareHouseID);
                string currentkTypeIn = OrderImportUtil.GetKTypeIn(cfg, erpcfg, rstoreRelationR, details[i].inWareHouseID);
                string currentCargoId = orderService.GetCurrentCargoID(db, currentkTypeId);
                string currentCargoIn = orderService.GetCurrentCargoID(db, currentkTypeIn);
                db.AddInParam("BillNumberId", indexId);
                db.AddInParam("PtypeId", ptypeId);
                db.AddInParam("Qty", details[i].qty);
                db.AddInParam("Price", details[i].price);
                db.AddInParam("Total", details[i].total);
                db.AddInParam("comment", details[i].remark);
                db.AddInParam("IsUnit2", 0);
                db.AddInParam("Serial", "");
                db.AddInParam("InputCostPrice", "0");
                db.AddInParam("GoodsNumber", "");
                db.AddInParam("ProduceDate", "");
                db.AddInParam("ValidDate", "");
                db.AddInParam("GoodsBTypeID", "");
                db.AddInParam("GoodsCostPrice", details[i].price);
                db.AddInParam("HandZeroCost", "0");
                db.AddInParam("Stypeid", erpcfg.STypeId);
                db.AddInParam("KTypeID", currentkTypeId);
                db.AddInParam("KTypeId2", currentkTypeIn);
                db.AddInParam("UnitID", unitId);
                db.AddInParam("NUnitID", "0");
                db.AddInParam("NQty", "0");
                db.AddInParam("UnitRate", "0");
                // MQty equals Qty with an MUnitRate of 1, while NUnitID, NQty and UnitRate are
                // bound as zero.
                db.AddInParam("MUnitID", unitId);
                db.AddInParam("MQty", details[i].qty);
                db.AddInParam("MUnitRate", "1");
                db.AddInParam("Incargoid", currentCargoIn);
                db.AddInParam("Outcargoid", currentCargoId);
                db.AddInParam("ItemID", "0");
                db.AddInParam("IsCombined", "0");
                // ShowOrder is 1-based, so the third item gets 3.
                db.AddInParam("ShowOrder", i + 1);
                db.AddInParam("AllotID", "-1");
                // A failed insert returns at once with the item name. The caller then rolls back
                // the header and the earlier rows.
                if (!db.ExecSQL(detailSql))
                {
                    return "导入移库单明细失败【" + details[i].skuName + "】";
                }
            }
            return "";
        }

        /// <summary>
        /// Runs the GP_Deal_DraftQTY stored procedure with the bill id as text, the bill type and
        /// the direction ("+" when called from AddErpMoveBill). Any exception is swallowed, so the
        /// caller goes on to the relation step and the commit even if the procedure fails.
        /// </summary>
        public virtual void QtyCalc(IDataBase db, int indexId, string billtype = "17", string way = "+")
        {
            try
            {
                db.AddInParam("indexId", indexId.ToString());
                db.AddInParam("billtype", billtype);
                db.AddInParam("way", way);
                string sSql = "exec GP_Deal_DraftQTY @indexId,@billtype,@way;";
                db.ExecSQL(sSql);
            }
            catch
            {
            }
        }
    }
}
