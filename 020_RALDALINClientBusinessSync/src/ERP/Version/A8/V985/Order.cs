/*
 * Imports sales orders and return orders from an online shop into an ERP database as draft bills,
 * overriding the V984 order importer. AddErpOrder resolves ERP settings and the customer, then
 * opens one transaction that writes a BillIndex header (addOrderIndex), SaleBill item lines
 * (addOrderDetail), an optional freight line (addOrderDetailDlyFee) and an order relation. Any
 * failed step rolls the whole transaction back and logs the reason. addErpReturnedOrder follows
 * the same pattern with addReturnedOrderIndex and addReturnedOrderDetail writing into
 * saleBackBill. Both paths pass one IDataBase object through every helper, so parameters and the
 * transaction stay on a single connection. QtyCalc and GetProductDefaultCargo are shared helpers
 * for draft stock and per-product cargo defaults.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V985
{
    /// <summary>
    /// 订单
    /// </summary>
    public class Order : V984.Order
    {
        /// <summary>
        /// 导订单("1":成功,"0":失败或已存在,""为取消订单)
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="JobbatchId"></param>
        /// <param name="order"></param>
        /// <param name="ErpOrderNo">指定导入订单单号</param>
        /// <returns></returns>
        public override string AddErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order, string ErpOrderNo)
        {
            // The log and order DALs are created outside the try block so that the catch block can
            // still write a failure log.
            RALDALINOrderLogDal logDal = new RALDALINOrderLogDal();
            RaldalinOrderDal orderDal = new RaldalinOrderDal();
            // The database object is created per shop and passed to every helper below, so all SQL
            // in this import runs on this one connection and its transaction.
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                // A null ERP config means the shop's basic ERP settings cannot be resolved, so the
                // order is logged as failed and "0" is returned before any transaction is opened.
                RaldalinConfigErp erpcfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                if (erpcfg == null)
                {
                    logDal.addLog(cfg.shopID, JobbatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", (int)ConstData.SyncLogType.Order, "0");
                    return "0";
                }
                //获取ERP客户基本信息
                BtypeInfo cusInfo = SyncFactory.GetCustomer(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg, order);
                //判断是否存在指定往来单位,使用绑定的往来单位
                if (cusInfo != null && !string.IsNullOrEmpty(cusInfo.BtypeID))
                {
                    // A customer bound to the shop user replaces both configured customer ids.
                    // BTypeId2 later fills the header's BtypeId column and BTypeId fills
                    // DealBTypeID.
                    erpcfg.BTypeId = cusInfo.BtypeID;
                    erpcfg.BTypeId2 = cusInfo.BtypeID2;
                }
                // The order date is cut to midnight of its own day. new DateTime() is the fallback
                // passed in for a missing or unparsable value. The rewritten string is later used
                // as BillDate and parsed again for the detail helpers.
                order.createTime = order.createTime.ToDateTimeIfNull(new DateTime()).ToString("yyyy-MM-dd 00:00:00.000");
                // Without a bound customer the VIP card id is -1. A customer whose card id does
                // not convert also gets -1.
                erpcfg.VipCardID = cusInfo != null ? cusInfo.VipCardID.ToInt32IfNull(-1) : -1;
                //店铺特殊处理,不存在具体业务,直接配置
                erpcfg = OrderImportUtil.GetOrderErpCfg(db, erpcfg, cusInfo, cfg, order);
                erpcfg.CargoID = GetCurrentCargoID(db, erpcfg.KTypeId);
                // The transaction starts only after all read-only lookups. Every write from here
                // until CommitTransaction is undone together on any failure.
                db.BeginTransaction();
                //判断此订单信息中是否已经被接单中取消,已经取消过的订单,直接删除订单信息
                if (orderDal.IsCancel(db, order.orderID, cfg.shopID))
                {
                    db.RollbackTransaction();
                    return "";
                }
                //申明指定业务类型
                int indexId = addOrderIndex(db, cfg, erpcfg, order, ErpOrderNo);
                // An existing bill is treated like a cancelled order: return "" with nothing
                // logged, so a repeated import does not produce a failure entry.
                if (indexId == -1)
                {
                    db.RollbackTransaction();
                    return "";
                }
                if (indexId < 1)
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", (int)ConstData.SyncLogType.Order, "0");
                    return "0";
                }
                //添加自定义表头
                if (!AddOrderIndexCustom(db, cfg, indexId, order))
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, JobbatchId, order, "导入自定义表头失败", (int)ConstData.SyncLogType.Order, "0");
                    return "0";
                }
                //插入单据明细
                string error = addOrderDetail(db, cfg, erpcfg, indexId, order.orderItems, order.createTime.ToDateTimeIfNull());
                if (!string.IsNullOrEmpty(error))
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, JobbatchId, order, error, (int)ConstData.SyncLogType.Order, "0");
                    return "0";
                }
                // The freight line is added after the item lines so that its ShowOrder can follow
                // them. It reports errors the same way as addOrderDetail.
                error = addOrderDetailDlyFee(db, cfg, erpcfg, indexId, order, order.createTime.ToDateTimeIfNull());
                if (!string.IsNullOrEmpty(error))
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, JobbatchId, order, error, (int)ConstData.SyncLogType.Order, "0");
                    return "0";
                }
                //生成订单关系
                if (!orderDal.addRelation(db, cfg, order, ErpOrderNo))
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", (int)ConstData.SyncLogType.Order, "0");
                    return "0";
                }
                // The success log is the only log call in this method that is passed db, and it is
                // made before the commit.
                logDal.addLog(cfg.shopID, JobbatchId, order, "导入订单成功", (int)ConstData.SyncLogType.Order, ErpOrderNo, db);
                // After the commit, QtyCalc, toPass and toSendMsg run outside the order
                // transaction. Their effects are not rolled back with the order rows. QtyCalc also
                // catches its own exceptions.
                db.CommitTransaction();
                //计算虚拟库存
                QtyCalc(db, indexId, "+", billtype);//销售出库
                //审核
                toPass(db, cfg, "", indexId);
                //发冻结手机短信给客户
                toSendMsg(db, cfg, indexId, order);
                return "1";
            }
            catch (Exception e)
            {
                // Any exception thrown after BeginTransaction lands here. The transaction is
                // rolled back and the message is logged with the "导入订单引发异常:" prefix.
                db.RollbackTransaction();
                logDal.addLog(cfg.shopID, JobbatchId, order, "导入订单引发异常:" + e.Message, (int)ConstData.SyncLogType.Order, "0");
            }
            finally
            {
                // DestroyTransaction runs on every exit path, including the early returns inside
                // the try block.
                db.DestroyTransaction();
            }
            // This line is reached only after the catch block has handled an exception.
            return "0";
        }

        /// <summary>
        /// 执行插入订单主表操作
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="index"></param>
        /// <returns>返回indexId,小于1失败</returns>
        public override int addOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index, string ErpOrderNo = "")
        {
            // A caller-supplied ERP order number is used as the bill code as given. Only when it
            // is null or empty is a code generated from the shop order id and shop id.
            string BillCode = ErpOrderNo;
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                BillCode = OrderImportUtil.getErpNumber(index.orderID, cfg.shopID);
            }
            //判断是否已经存在单号记录
            var dt = ExistsBill(db, BillCode, billtype);
            if (dt != null && dt.Rows.Count > 0)
            {
                return -1;
            }

            // INSERT…SELECT with NOT EXISTS guards the insert a second time inside the statement.
            // An existing row whose BillCode or UF5 equals this bill code blocks it, because UF5
            // is also filled with the bill code below. alertday (9999) and Rate (1) are literals,
            // not parameters. The alias list must stay aligned with the column list position by
            // position.
            string sql = @"
                        INSERT  INTO [BillIndex] ( [btypeid], [etypeid], [ktypeid], [BillDate], [Billcode], [billtype], [totalmoney],
                                                   [totalinmoney], [totalqty], [period], [Checke], [RedWord], [comment], [explain], [Tax],
                                                   [OrderId], [waybillcode], [TEL], [DtypeId], STypeID, ifcheck, ptypeid, ktypeid2, vipCZMoney,VipCardID,
                                                   ktypeid3, checkTime, IfAudit, Assessor, Audit_explain, OtherInOutType, alertday, atypeid,
                                                   draft, CID, DealBTypeID, Ntotalmoney, ATypeID1, Rate,preferencemoney,NPreferenceMoney,ntotalinmoney,UF5)
                        select * from ( select @btypeid as c1, @etypeid as c2, @ktypeid as c3, @BillDate as c4, @Billcode as c5, @billtype as c6, @totalmoney as c7, 
                                    @totalinmoney as c8, @totalqty as c9, @period as c10,
                                  @Checke as c11, @RedWord as c12, @Comment as c13, @explain as c14, @Tax as c15, @OrderId as c16, @WayBillCode as c17, @TEL as c18,
                                @DtypeId as c19, @STypeID as c20, @ifcheck as c21,
                                  @ptypeid as c22, @ktypeid2 as c23, @vipCZMoney  as c24, @VipCardID as c24_1, @ktypeid3  as c25, @checkTime  as c26, @IfAudit  as c27, @Assessor  as c28, @Audit_explain  as c29, @OtherInOutType  as c30,
                                  9999  as c31, @atypeid  as c32, @draft  as c33, @CID  as c34, @DealBTypeID  as c35, @Ntotalmoney  as c36, @atypeid1  as c37, 1  as c38,@preferencemoney  as c39,@NPreferenceMoney  as c40,@ntotalinmoney  as c41,@UF5 as c42)a
                        where Not EXISTS(select billcode from BillIndex where (BillCode=@Billcode or UF5=@UF5) and BillType=@billtype);";

            // When NOT EXISTS stops the insert, SCOPE_IDENTITY() returns null. The caller treats
            // null or 0 as failure through ToInt32IfNull(0).
            sql += "select SCOPE_IDENTITY();";


            // The accounting period is read from the database at insert time and is not taken from
            // the order date.
            string period = GetPeriod(db);
            //插入单据主表
            string comment = OrderImportUtil.GetCommentStr(index, cfg, 255);
            string atypeid = GetAtypeid(db, erpcfg.STypeId, billtype);
            db.AddInParam("totalinmoney", 0);
            db.AddInParam("ntotalinmoney", 0);
            // The account id is filled only when payStatus is "1". Unpaid orders get an empty
            // string, while the separate atypeid1 column always gets the value looked up above.
            db.AddInParam("atypeid", index.payStatus == "1" ? erpcfg.AtypeId : "");
            db.AddInParam("BillCode", BillCode);
            db.AddInParam("BillDate", index.createTime);
            db.AddInParam("BillType", billtype);
            db.AddInParam("Explain", BillCode);
            db.AddInParam("Comment", comment);
            // BtypeId and DealBTypeID take two different customer ids, BTypeId2 and BTypeId.
            // AddErpOrder sets both from the bound customer when one exists.
            db.AddInParam("BtypeId", erpcfg.BTypeId2);
            db.AddInParam("EtypeId", erpcfg.ETypeId);
            db.AddInParam("Ktypeid", erpcfg.KTypeId);
            db.AddInParam("STypeID", erpcfg.STypeId);
            // The Checke column takes EtypeId2 here, whereas the return-order header uses ETypeId
            // for it.
            db.AddInParam("Checke", erpcfg.EtypeId2);
            db.AddInParam("Period", period);
            db.AddInParam("RedWord", "0");
            db.AddInParam("DtypeId", erpcfg.DTypeId);
            db.AddInParam("draft", true);
            // The TEL column receives the delivery company name, and waybillcode receives the
            // waybill number from the order.
            db.AddInParam("TEL", index.dlyCorpName);
            db.AddInParam("PackWay", "");
            db.AddInParam("Tax", "0");
            db.AddInParam("OrderId", 0);
            db.AddInParam("waybillcode", index.waybill);

            // IxsaVanOrderIndexHelper derives the discount amount, the total and the item quantity
            // from the order. Each value is written twice, to the plain and to the N-prefixed
            // column.
            IxsaVanOrderIndexHelper IndexHelper = new IxsaVanOrderIndexHelper(cfg, erpcfg, index);
            //vip优惠金额
            db.AddInParam("preferencemoney", IndexHelper.fee);
            db.AddInParam("NPreferenceMoney", IndexHelper.fee);
            //总金额
            db.AddInParam("totalmoney", IndexHelper.totalmoney);
            db.AddInParam("Ntotalmoney", IndexHelper.totalmoney);
            //总数量
            db.AddInParam("totalqty", IndexHelper.itemsQty);
            db.AddInParam("ifcheck", "f");
            db.AddInParam("ptypeid", "");
            db.AddInParam("ktypeid2", "");
            db.AddInParam("ktypeid3", "");
            db.AddInParam("vipCZMoney", 0);
            // Any card id of zero or below becomes -1. For example, a parsed 0 is stored as -1 and
            // a card id of 57 is kept.
            var VipCardID = erpcfg.VipCardID > 0 ? erpcfg.VipCardID : -1;
            db.AddInParam("VipCardID", VipCardID);
            db.AddInParam("checkTime", DateTime.Now);
            db.AddInParam("IfAudit", "");
            db.AddInParam("Assessor", "");
            db.AddInParam("Audit_explain", BillCode);
            db.AddInParam("OtherInOutType", "-1");
            db.AddInParam("CID", 1);
            db.AddInParam("DealBTypeID", erpcfg.BTypeId);
            db.AddInParam("atypeid1", atypeid);
            // UF5 must equal the bill code so that the NOT EXISTS clause also catches bills
            // matched by UF5.
            db.AddInParam("UF5", BillCode);
            // The batch ends with the identity select, so this object is the new header id.
            return db.ExecSQLReturnObj(sql).ToInt32IfNull(0);
        }

        /// <summary>
        /// One INSERT statement shared by addOrderDetail and addOrderDetailDlyFee, so both must add
        /// every parameter it names. ClearQty is fixed at 0 in the VALUES list.
        /// </summary>
        public override string detailSql
        {
            get
            {
                return @"INSERT  INTO SaleBill ( billNumberID, ptypeid, qty, SalePrice, Discount, DiscountPrice, costprice, total, TaxPrice,
                                                                TaxTotal, Comment, OrderID, IsUnit2, InputCostPrice, GoodsOrder, BackQty, GoodsCostPrice,
                                                                GoodsCostTotal, SaleTotal, Tax, KTypeID, Stypeid, ShareFee, OutFactoryDate, NSalePrice,
                                                                NSaleTotal, NDiscountPrice, NTotal, NTaxPrice, NTaxTotal, MQty, MSalePrice, MDiscountPrice,
                                                                MTaxPrice, CurMSalePrice, CurMDiscountPrice, CurMTaxPrice, ItemID, IsCombined, UnitID, MUnitID,
                                                                CargoID, TaxMoney, NTaxMoney, MUnitRate,ETypeID,ClearQty,IsGift,ProduceDate,ValidDate,GoodsNumber,entryCode,ShowOrder,
                                                                NUnitID,NQty,UnitRate,IsPromotion,IsVipPoint,PriceSource,PromoType)
                                        VALUES  ( @billNumberID, @ptypeid, @qty, @SalePrice, @Discount, @DiscountPrice, @costprice, @total, @TaxPrice, @TaxTotal,
                                                  @Comment, @OrderID, @IsUnit2, @InputCostPrice, @GoodsOrder, @BackQty, @GoodsCostPrice, @GoodsCostTotal,
                                                  @SaleTotal, @Tax, @KTypeID, @Stypeid, @ShareFee, @OutFactoryDate, @NSalePrice, @NSaleTotal, @NDiscountPrice,
                                                  @NTotal, @NTaxPrice, @NTaxTotal, @MQty, @MSalePrice, @MDiscountPrice, @MTaxPrice, @CurMSalePrice,
                                                  @CurMDiscountPrice, @CurMTaxPrice, @ItemID, @IsCombined, @UnitID, @MUnitID, @CargoID, @TaxMoney, @NTaxMoney,
                                                  @MUnitRate,@ETypeID,0,@IsGift,@ProduceDate,@ValidDate,@GoodsNumber,@entryCode,@ShowOrder,
                                                  @NUnitID,@NQty,@UnitRate,@IsPromotion,@IsVipPoint,@PriceSource,@PromoType)";
            }
        }

        /// <summary>
        /// 执行插入订单明细表操作(引号的判断)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="details"></param>
        /// <returns>返回空表示成功,否则返回失败信息</returns>
        public override string addOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<OrderDetailResult> details, DateTime BillDate)
        {
            // Shop-warehouse-to-ERP-warehouse mappings are loaded once for all lines and resolved
            // per line through GetKType.
            List<RaldalinStorageRelations> StorageRelations = OrderImportUtil.GetKTypeList(db, cfg, details);
            //获取ERP商品信息
            PtypeQuery pquery = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details);
            List<PtypeInfo> plist = pquery.ptype.ToEntitiyList<PtypeInfo>();
            //需要获取默认仓库信息的商品编码
            List<string> productList = plist.Select(p => p.PtypeID).Distinct().ToList();
            //判断是否开放指定商品缺省仓库明细
            List<ProductDefaultCargoModel> productDefaultCargoList = GetProductDefaultCargo(db, cfg.IsOpenProductCargo, erpcfg.STypeId, productList);

            IStock stock = SyncFactory.GetStock(cfg.shopID.ToString());
            //插入单据明细
            for (int i = 0, icount = details.Count; i < icount; i++)
            {
                string sql = detailSql;
                // The product is matched on the shop SKU id. Find takes the first match if the
                // lookup returned the SKU twice.
                var p = plist.Find(x => x.EcShopSkuID == details[i].skuId);
                if (p == null)
                {
                    return "商品：【" + details[i].skuName + "】未设置商品对应关系";
                }
                string ptypeid = p.PtypeID;
                if (String.IsNullOrEmpty(ptypeid))
                {
                    return "商品：【" + details[i].skuName + "】未在erp中查询到";
                }
                //获取商品单位，使用指定的单位
                System.Data.DataTable dt = pquery.Ext1.FilterDataTable("ptypeid='" + ptypeid + "'");

                string unitid = GetCurrentPtypeUnitID(dt);

                // The tax helper converts the shop line into quantities, prices and units. A unit
                // rate of 0 is rejected before any insert, because the M-unit values are derived
                // from that rate.
                IxsaVanOrderTaxHelper ftool = new IxsaVanOrderTaxHelper(details[i], pquery, p, cfg, unitid);
                if (ftool.unitRate == 0)
                {
                    return "商品：【" + details[i].skuName + "】的单位换算关系为0";
                }
                // The line's StorageId selects the ERP warehouse through the mappings, so lines of
                // one order can go to different warehouses.
                var ktypeId = OrderImportUtil.GetKType(cfg, erpcfg, StorageRelations, details[i].StorageId);

                // 设置指定商品常规出库仓库
                string cargoId = productDefaultCargoList?.FirstOrDefault(d => d.KtypeId == ktypeId && d.PtypeId == ptypeid)?.CargoId;
                //如果不存在常规出货仓库，则使用系统默认CargoID
                if (cargoId.IsNullOrWhiteSpace())
                {
                    cargoId = GetCurrentCargoID(db, ktypeId);
                }
                // 批次
                QueryGoodsBatchParam goodsBacthParam = new QueryGoodsBatchParam
                {
                    cfg = cfg,
                    ptypeId = ptypeid,
                    ktypeId = ktypeId,
                    stypeid = erpcfg.STypeId
                };
                // Batch data is queried per line for the line's own warehouse. It supplies the
                // production date, expiry date, batch number, cost price and possibly a cargo id.
                GoodsBatchQuery goodsBacthInfo = stock.GetGoodsBatchInfo(db, goodsBacthParam);



                db.AddInParam("ProduceDate", goodsBacthInfo.OutFactoryDate);
                db.AddInParam("ValidDate", goodsBacthInfo.UsefulEndDate);
                db.AddInParam("GoodsNumber", goodsBacthInfo.JobNumber);
                // A missing batch cost price is stored as -1, the same marker the freight and
                // return lines use.
                db.AddInParam("GoodsCostPrice", goodsBacthInfo.GoodsCostPrice.ToDecimalIfNull(-1));
                cargoId = string.IsNullOrEmpty(goodsBacthInfo.CargoId) ? cargoId : goodsBacthInfo.CargoId;
                db.AddInParam("CargoID", cargoId);

                db.AddInParam("entryCode", "");

                db.AddInParam("MUnitID", ftool.MUnitID);
                db.AddInParam("MQty", ftool.MQty);
                db.AddInParam("MUnitRate", ftool.unitRate);
                db.AddInParam("billNumberID", indexId);
                db.AddInParam("ptypeid", ptypeid);
                db.AddInParam("costprice", 0);
                db.AddInParam("goodsno", 0);
                db.AddInParam("qty", ftool.qty);
                db.AddInParam("discount", ftool.disCount);
                db.AddInParam("TaxMoney", ftool.TaxMoney);
                db.AddInParam("NTaxMoney", ftool.TaxMoney);
                // total and NTotal take the discounted amount, while SaleTotal and NSaleTotal take
                // the amount before discount.
                db.AddInParam("total", ftool.disMoney);
                db.AddInParam("DiscountPrice", ftool.disPrice);
                db.AddInParam("SalePrice", ftool.Price);
                db.AddInParam("NSalePrice", ftool.Price);
                db.AddInParam("NSaleTotal", ftool.Money);
                db.AddInParam("NDiscountPrice", ftool.disPrice);
                db.AddInParam("NTotal", ftool.disMoney);
                db.AddInParam("NTaxPrice", ftool.TaxedPrice);
                db.AddInParam("NTaxTotal", ftool.TaxedMoney);
                db.AddInParam("MSalePrice", ftool.MPrice);
                db.AddInParam("MDiscountPrice", ftool.MdisPrice);
                db.AddInParam("MTaxPrice", ftool.MTaxedPrice);
                db.AddInParam("CurMSalePrice", ftool.MPrice);
                db.AddInParam("CurMDiscountPrice", ftool.MdisPrice);
                db.AddInParam("CurMTaxPrice", ftool.MTaxedPrice);
                db.AddInParam("TaxPrice", ftool.TaxedPrice);
                db.AddInParam("TaxTotal", ftool.TaxedMoney);
                db.AddInParam("SaleTotal", ftool.Money);
                db.AddInParam("Comment", ftool.remark);
                db.AddInParam("OrderID", -1);
                db.AddInParam("IsUnit2", 0);
                db.AddInParam("InputCostPrice", 0);
                db.AddInParam("GoodsOrder", -1);
                db.AddInParam("BackQty", 0);
                db.AddInParam("GoodsCostTotal", 0);
                db.AddInParam("Tax", ftool.tax);
                db.AddInParam("KTypeID", ktypeId);
                db.AddInParam("Stypeid", erpcfg.STypeId);
                db.AddInParam("ShareFee", 0);
                // OutFactoryDate is set to the current time, while ProduceDate comes from the
                // batch record.
                db.AddInParam("OutFactoryDate", DateTime.Now);
                db.AddInParam("ItemID", 0);
                db.AddInParam("IsCombined", 0);
                db.AddInParam("UnitID", ftool.baseUnitId);
                db.AddInParam("ETypeID", erpcfg.ETypeId);
                // A shop line with productType "1" is stored as a gift line (IsGift 1). Any other
                // value gives 0.
                int IsGift = details[i].productType == "1" ? 1 : 0;
                db.AddInParam("IsGift", IsGift);
                // ShowOrder is the zero-based index of the line in the shop order.
                db.AddInParam("ShowOrder", i);
                db.AddInParam("NUnitID", ftool.nUnitID);
                db.AddInParam("NQty", ftool.nQty);
                db.AddInParam("UnitRate", ftool.nUnitRate);
                db.AddInParam("IsPromotion", 0);
                db.AddInParam("IsVipPoint", 0);
                db.AddInParam("PriceSource", "线上价格");
                db.AddInParam("PromoType", ftool.promoType);
                if (!db.ExecSQL(sql))
                {
                    return "导入订单明细失败【" + details[i].skuName + "】";
                }
            }
            return "";
        }

        /// <summary>
        /// 执行插入订单明细表操作(运费)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="details"></param>
        /// <returns>返回空表示成功,否则返回失败信息</returns>
        public override string addOrderDetailDlyFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult index, DateTime BillDate)
        {
            // A missing or unparsable freight amount counts as 0.
            decimal DlyFee = index.dlyFee.ToDecimalIfNull(0);
            // Freight is skipped, and treated as success, when there is no extended config, when
            // dlyFeePrec is empty, or when the amount is zero or negative.
            if (cfg.extCfg == null || String.IsNullOrEmpty(cfg.extCfg.dlyFeePrec) || DlyFee <= 0)
            {
                return "";
            }
            // Freight is booked as the configured freight product, so its base unit and any second
            // unit are looked up for that product id.
            string unitid = GetCurrentPtypeUnitID(db, erpcfg.DlyFeePTypeId);
            DataTable dt = GetCurrentPtypeMUnitID(db, erpcfg.DlyFeePTypeId);
            string MUnitID = "0";
            string MQty = "1";
            decimal MUnitRate = 1;
            // Without a second-unit row, the freight line uses the base unit with quantity 1 and
            // rate 1.
            if (dt == null || dt.Rows.Count == 0)
            {
                MUnitID = unitid;
                MQty = "1";
                MUnitRate = 1;
            }
            else
            {
                // With a second unit, the first row's unit and rate are used. MQty is 1/rate shown
                // to two decimals, so rate 12 gives 0.08 and rate 4 gives 0.25. The same rate text
                // is parsed again for MUnitRate, with 0 as fallback.
                MUnitID = dt.Rows[0]["unitsid"].ToString();
                MQty = (1 / decimal.Parse(dt.Rows[0]["rate"].ToString())).ToString("0.00");
                MUnitRate = dt.Rows[0]["rate"].ToString().ToDecimalIfNull(0);
            }
            // The freight line uses the order-level warehouse and its current cargo. It does not
            // consult storage mappings or product cargo defaults.
            string cargoId = GetCurrentCargoID(db, erpcfg.KTypeId);
            //批次
            QueryGoodsBatchParam goodsBacthParam = new QueryGoodsBatchParam
            {
                cfg = cfg,
                ptypeId = erpcfg.DlyFeePTypeId,
                ktypeId = erpcfg.KTypeId,
                stypeid = erpcfg.STypeId
            };
            GoodsBatchQuery goodsBacthInfo = SyncFactory.GetStock(cfg.shopID.ToString()).GetGoodsBatchInfo(db, goodsBacthParam);
            db.AddInParam("ProduceDate", goodsBacthInfo.OutFactoryDate);
            db.AddInParam("ValidDate", goodsBacthInfo.UsefulEndDate);
            db.AddInParam("GoodsNumber", goodsBacthInfo.JobNumber);
            db.AddInParam("entryCode", "");
            db.AddInParam("MUnitID", MUnitID);
            db.AddInParam("MQty", MQty);
            db.AddInParam("MUnitRate", MUnitRate);
            db.AddInParam("billNumberID", indexId);
            db.AddInParam("ptypeid", erpcfg.DlyFeePTypeId);
            db.AddInParam("qty", 1);
            db.AddInParam("discount", 1);
            db.AddInParam("costprice", 0);
            db.AddInParam("goodsno", 0);
            decimal disPrice;//折扣后单价
            decimal conversionQty;
            // Freight is one unit with no tax, so unit price, discounted price, tax-inclusive
            // price and totals all equal the freight amount.
            disPrice = conversionQty = DlyFee;
            string TaxType = "0";
            db.AddInParam("TaxMoney", 0);
            db.AddInParam("NTaxMoney", 0);
            db.AddInParam("total", DlyFee);
            db.AddInParam("DiscountPrice", DlyFee);
            db.AddInParam("SalePrice", DlyFee);
            db.AddInParam("NSalePrice", DlyFee);
            db.AddInParam("NSaleTotal", DlyFee);
            db.AddInParam("NDiscountPrice", DlyFee);
            db.AddInParam("NTotal", DlyFee);
            db.AddInParam("NTaxPrice", disPrice);
            db.AddInParam("NTaxTotal", conversionQty);
            // The second-unit price scales the freight by the unit rate. A freight of 10 with rate
            // 12 gives 120, and with no second unit the rate 1 keeps it at 10.
            decimal MTaxPrice = DlyFee * MUnitRate;
            db.AddInParam("MSalePrice", MTaxPrice);
            db.AddInParam("MDiscountPrice", MTaxPrice);
            db.AddInParam("MTaxPrice", MTaxPrice);
            db.AddInParam("CurMSalePrice", MTaxPrice);
            db.AddInParam("CurMDiscountPrice", MTaxPrice);
            db.AddInParam("CurMTaxPrice", MTaxPrice);
            db.AddInParam("TaxPrice", disPrice);
            db.AddInParam("TaxTotal", conversionQty);
            db.AddInParam("SaleTotal", DlyFee);
            db.AddInParam("Comment", "");
            db.AddInParam("OrderID", -1);
            db.AddInParam("IsUnit2", 0);
            db.AddInParam("InputCostPrice", 0);
            db.AddInParam("GoodsOrder", -1);
            db.AddInParam("BackQty", 0);
            db.AddInParam("GoodsCostPrice", -1);
            db.AddInParam("GoodsCostTotal", 0);
            db.AddInParam("Tax", TaxType);
            db.AddInParam("KTypeID", erpcfg.KTypeId);
            db.AddInParam("Stypeid", erpcfg.STypeId);
            db.AddInParam("ShareFee", 0);
            db.AddInParam("OutFactoryDate", DateTime.Now);
            db.AddInParam("ItemID", 0);
            db.AddInParam("IsCombined", 0);
            db.AddInParam("CargoID", cargoId);
            db.AddInParam("UnitID", unitid);
            db.AddInParam("ETypeID", erpcfg.ETypeId);
            db.AddInParam("IsGift", "0");
            // The freight line is placed after the item lines. Three items have ShowOrder 0, 1 and
            // 2, and the freight line gets 4.
            db.AddInParam("ShowOrder", index.orderItems.Count + 1);
            // Unlike item lines, the N-unit fields are all written as 0.
            db.AddInParam("NUnitID", 0);
            db.AddInParam("NQty", 0);
            db.AddInParam("UnitRate", 0);
            db.AddInParam("IsPromotion", 0);
            db.AddInParam("IsVipPoint", 0);
            db.AddInParam("PriceSource", "线上价格");
            db.AddInParam("PromoType", 0);
            if (!db.ExecSQL(detailSql))
            {
                return "导入订单明细运费失败";
            }
            return "";
        }

        /// <summary>
        /// 导退货单("1":成功,"0":失败或已存在,""为取消订单)
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="JobbatchId"></param>
        /// <param name="returnedOrder"></param>
        /// <returns></returns>
        public override string addErpReturnedOrder(RaldalinConfig raldalinConfig, int JobbatchId, returnedOrderListResult returnedOrder)
        {
            // Unlike AddErpOrder, this method has no finally block, so each exit path handles the
            // transaction itself.
            IDataBase db = DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());
            try
            {
                RaldalinConfigErp erpcfg = SyncFactory.GetConfig(raldalinConfig.shopID.ToString()).GetErpType(db, raldalinConfig);
                if (erpcfg == null)
                {
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", (int)ConstData.SyncReturnedLogType.NoConfig, "");
                    return "0";
                }

                // The customer is found by the return order's shop user id. A missing customer, or
                // one without a BtypeID, falls back to the configured BTypeId.
                var cust = CustomerMemberRouter.GetErpBtypeByEcShopUserId(db, raldalinConfig, returnedOrder.userID);
                string btypeid = cust == null || String.IsNullOrEmpty(cust.BtypeID) ? erpcfg.BTypeId : cust.BtypeID;
                erpcfg.BTypeId = btypeid;
                // A found customer's card id converts with 0 as fallback and no customer gives -1.
                // addReturnedOrderIndex later maps every value of zero or below to -1.
                erpcfg.VipCardID = cust != null ? cust.VipCardID.ToInt32IfNull(0) : -1;
                erpcfg = OrderImportUtil.GetOrderErpCfg(db, erpcfg, cust, raldalinConfig, returnedOrder);
                // The return date keeps only the day. A missing or unparsable value falls back to
                // today's date.
                returnedOrder.createTime = (returnedOrder.createTime.ToDateTimeIfNull(DateTime.Now)).ToString("yyyy-MM-dd");
                db.BeginTransaction();
                int indexId = addReturnedOrderIndex(db, raldalinConfig, erpcfg, returnedOrder);
                // -1 means a return bill with this code already exists, so "" is returned without
                // a log entry.
                if (indexId == -1)
                {//已经执行过相同操作
                    db.RollbackTransaction();
                    return "";
                }
                // Header failures are logged with type 4 and detail failures with type 5. These
                // are numeric literals here rather than ConstData members.
                if (indexId < 1)
                {
                    db.RollbackTransaction();
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "退货单导入失败,主表操作错误", 4, "");
                    return "0";
                }
                string error = addReturnedOrderDetail(db, raldalinConfig, erpcfg, indexId, returnedOrder.returnedItems, returnedOrder.createTime.ToDateTimeIfNull());
                if (!string.IsNullOrEmpty(error))
                {
                    db.RollbackTransaction();
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "退货单导入失败,明细表操作错误," + error, 5, "");
                    return "0";
                }
                // Draft stock is adjusted inside the transaction, before the return record is
                // written. This differs from the sales path, where QtyCalc runs after the commit.
                QtyCalc(db, indexId, "+", returnedBilltype);//退货单入库
                // The return is recorded in the shop's return table within the same transaction.
                // If that fails, the ERP bill and lines are discarded as well.
                if (!new RaldalinReturnedOrderDal().AddReturned(db, raldalinConfig.shopID, returnedOrder, ""))
                {
                    db.RollbackTransaction();
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "导入退货单记录临时表出错", (int)ConstData.SyncReturnedLogType.Other, "");
                    return "0";
                }
                // The success log is written before the commit.
                new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "导入退货单成功", ((int)ConstData.SyncReturnedLogType.ReturnedLogSucess), "");
                db.CommitTransaction();
                return "1";
            }
            catch (Business.Sync.CustomEx.BusinessException eb)
            {
                db.RollbackTransaction();
                new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, eb.Message, 5, "");
                return "0";
            }
            catch (Exception e)
            {
                db.RollbackTransaction();
                new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "导入退货单引发异常:" + e.Message, (int)ConstData.SyncReturnedLogType.Other, "");

            }
            // This line is reached only after the general catch block.
            return "0";
        }

        /// <summary>
        /// 执行插入退货单主表操作
        /// </summary>
        /// <param name="db"></param>
        /// <param name="erpcfg"></param>
        /// <param name="index"></param>
        /// <returns>返回index,小于1失败</returns>
        public override int addReturnedOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, returnedOrderListResult index)
        {
            // Return bill codes come from getTH_ErpNumber, so they are built separately from sales
            // order codes and checked against the return bill type.
            string BillCode = OrderImportUtil.getTH_ErpNumber(index.returnedOrderID, cfg.shopID);
            var dt = ExistsBill(db, BillCode, returnedBilltype);
            if (dt != null && dt.Rows.Count > 0)
            {
                return -1;
            }
            // A plain INSERT…VALUES without a NOT EXISTS guard, so ExistsBill above is the only
            // duplicate check. Ntotalmoney reuses @totalmoney and alertday is the literal '9999'.
            string sql = @"INSERT INTO [BillIndex] ([btypeid],[etypeid],[ktypeid],[BillDate],[Billcode],[billtype],[atypeid],[totalmoney],
	                                                   [totalinmoney],[totalqty],[period],[Checke],[RedWord],[comment],[explain],[Tax],[OrderId],
	                                                   [waybillcode],[TEL],[DtypeId],STypeID,ifcheck,ptypeid,ktypeid2,vipCZMoney,VipCardID,ktypeid3,
                                                       checkTime,IfAudit,Assessor,Audit_explain,OtherInOutType,alertday,draft,atypeid1,Dealbtypeid,Ntotalmoney,CID,
                                                       Rate,FeeDeductType,IsNeedTransport)
                                           VALUES(
		                                           @btypeid,@etypeid,@ktypeid,@BillDate,@Billcode,@billtype,@atypeid,@totalmoney,
                                                   @totalinmoney,@totalqty,@period,@Checke,@RedWord,@Comment,@explain,@Tax,@OrderId,
                                                   @WayBillCode,@TEL,@DtypeId,@STypeID,@ifcheck,@ptypeid,@ktypeid2,@vipCZMoney,@VipCardID,@ktypeid3,
                                                   @checkTime,@IfAudit,@Assessor,@Audit_explain,@OtherInOutType,'9999',@draft,@atypeid1,@Dealbtypeid,@totalmoney,@CID,
                                                 @Rate,@FeeDeductType,@IsNeedTransport);";

            // The identity select is parsed as the new header id, and a null result becomes 0 at
            // the return statement.
            sql += "select @@IDENTITY;";
            //插入单据主表

            string atypeid = GetAtypeid(db, erpcfg.STypeId, billtype);
            string period = GetPeriod(db);
            db.AddInParam("BillCode", BillCode);
            db.AddInParam("BillDate", index.createTime);
            db.AddInParam("BillType", returnedBilltype);
            db.AddInParam("atypeid", "");
            // The return description, passed through SubOrderCommentLength with 250, fills the
            // explain column.
            db.AddInParam("Explain", SubOrderCommentLength(index.description, 250));
            string comment = SaleReturnUtil.GetCommentStr(index, cfg, 255);
            db.AddInParam("Comment", comment);
            db.AddInParam("BtypeId", erpcfg.BTypeId2);
            db.AddInParam("EtypeId", erpcfg.ETypeId);
            db.AddInParam("Ktypeid", erpcfg.KTypeId);
            db.AddInParam("STypeID", erpcfg.STypeId);
            // Checke takes ETypeId here, whereas the sales header uses EtypeId2.
            db.AddInParam("Checke", erpcfg.ETypeId);
            db.AddInParam("Period", period);
            db.AddInParam("RedWord", "0");
            db.AddInParam("DtypeId", erpcfg.DTypeId);
            db.AddInParam("draft", true);
            db.AddInParam("TEL", "");
            db.AddInParam("PackWay", "");
            db.AddInParam("Tax", "0");
            db.AddInParam("OrderId", 0);
            db.AddInParam("waybillcode", "");

            // Only items whose returnedItemID is not "0" count toward the header totals. Items (id
            // "5", total 30, qty 2) and (id "0", total 10, qty 1) give totalmoney 30 and totalqty
            // 2.
            db.AddInParam("totalmoney", index.returnedItems.Where(x => x.returnedItemID != "0").Sum(x => x.returnedTotal.ToDecimal()));
            db.AddInParam("totalinmoney", 0);
            db.AddInParam("totalqty", index.returnedItems.Where(x => x.returnedItemID != "0").Sum(x => x.returnedQty.ToDecimal()));
            db.AddInParam("ifcheck", "f");
            db.AddInParam("ptypeid", "");
            db.AddInParam("ktypeid2", "");
            db.AddInParam("ktypeid3", "");
            db.AddInParam("vipCZMoney", 0);
            var VipCardID = erpcfg.VipCardID > 0 ? erpcfg.VipCardID : -1;
            db.AddInParam("VipCardID", VipCardID);
            db.AddInParam("checkTime", DateTime.Now);
            db.AddInParam("IfAudit", "");
            db.AddInParam("Assessor", "");
            db.AddInParam("Audit_explain", "");
            db.AddInParam("OtherInOutType", "-1");
            db.AddInParam("atypeid1", atypeid);
            db.AddInParam("CID", 1);
            db.AddInParam("DealBTypeID", erpcfg.BTypeId);
            db.AddInParam("Rate", 1);
            db.AddInParam("FeeDeductType", 0);
            db.AddInParam("IsNeedTransport", 0);
            return db.ExecSQLReturnObj(sql).ToInt32IfNull(0);
        }

        /// <summary>
        /// 执行插入退货单明细表操作
        /// </summary>
        /// <param name="db"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="details"></param>
        /// <returns>返回空表示成功,否则返回失败信息</returns>
        public override string addReturnedOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<returnedItemsResult> details, DateTime BillDate)
        {
            List<RaldalinStorageRelations> StorageRelations = OrderImportUtil.GetKTypeList(db, cfg, details);
            // Most N-prefixed and CurM columns reuse the same parameters as their plain
            // counterparts, so one value fills both columns of each pair.
            string sql = @"INSERT INTO saleBackBill (billNumberID,ptypeid,qty,SalePrice,Discount,DiscountPrice,costprice,total,TaxPrice,
	                                                     TaxTotal,Comment,IsUnit2,InputCostPrice,GoodsOrder,GoodsCostPrice,GoodsCostTotal,
                                                         SaleTotal,Tax,KTypeID,Stypeid,OutFactoryDate,NSalePrice,NSaleTotal,NDiscountPrice,
                                                         Ntotal,NTaxPrice,NTaxTotal,Mqty,MSalePrice,MDiscountPrice,MTaxPrice,CurMSalePrice,
                                                         CurMDiscountPrice,CurMTaxPrice,cargoID,unitid,Munitid,IsGift,ETypeID,ItemID,IsCombined,
                                                        jobnumber,FromBillID,FromBillNumberID,PriceSource,MUnitRate)
                               VALUES(
		                                  @billNumberID,@ptypeid,@qty,@SalePrice,@Discount,@DiscountPrice,@costprice,@total,@TaxPrice,
		                                  @TaxTotal,@Comment,@IsUnit2,@InputCostPrice,@GoodsOrder,@GoodsCostPrice,@GoodsCostTotal,
		                                  @SaleTotal,@Tax,@KTypeID,@Stypeid,@OutFactoryDate,@SalePrice,@SaleTotal,@DiscountPrice,
                                          @total,@TaxPrice,@TaxTotal,@Mqty,@MSalePrice,@MDiscountPrice,@MTaxPrice,@MSalePrice,
                                          @MDiscountPrice,@MTaxPrice,@cargoID,@unitid,@Munitid,@IsGift,@ETypeID,@ItemID,@IsCombined,
                                          @jobnumber,@FromBillID,@FromBillNumberID,@PriceSource,@MUnitRate)";
            // All return SKUs are resolved in a single product query before the loop.
            List<string> skuIds = details.Select(x => x.skuId).ToList();
            //获取ERP商品信息
            PtypeQuery prodinfo = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, new QueryPtypeParam { shopID = cfg.shopID, skuIds = skuIds });
            for (int i = 0, icount = details.Count; i < icount; i++)
            {
                // IxsaVanSaleBackDetailHelper derives product id, store id, units, prices and the
                // gift flag from the return line and the product query.
                IxsaVanSaleBackDetailHelper ftool = new IxsaVanSaleBackDetailHelper(details[i], prodinfo, erpcfg, cfg);
                //如果自定义了erp仓库，则优先使用自定义的ERP仓库
                string ktypeId = OrderImportUtil.GetKType(cfg, erpcfg, StorageRelations, details[i].warehouseId);
                // Return lines always take the warehouse's current cargo. There is no batch or
                // product-default lookup here.
                string cargoid = GetCurrentCargoID(db, ktypeId);
                db.AddInParam("billNumberID", indexId);
                db.AddInParam("ptypeid", ftool.ptypeId);
                db.AddInParam("qty", ftool.qty);
                db.AddInParam("SalePrice", ftool.Price);
                db.AddInParam("discount", ftool.disCount);
                db.AddInParam("DiscountPrice", ftool.disPrice);
                db.AddInParam("costprice", 0);
                db.AddInParam("goodsno", 0);
                // total takes the plain amount, while SaleTotal and TaxTotal take the
                // tax-inclusive amount.
                db.AddInParam("total", ftool.Money);
                db.AddInParam("TaxPrice", ftool.TaxedPrice);
                db.AddInParam("TaxTotal", ftool.TaxedMoney);
                db.AddInParam("Comment", "");
                db.AddInParam("IsUnit2", 0);
                db.AddInParam("InputCostPrice", 0);
                db.AddInParam("GoodsOrder", -1);
                db.AddInParam("GoodsCostPrice", -1);
                db.AddInParam("GoodsCostTotal", 0);
                db.AddInParam("SaleTotal", ftool.TaxedMoney);
                db.AddInParam("Tax", "0");
                db.AddInParam("KTypeID", ktypeId);
                db.AddInParam("Stypeid", ftool.stypeId);
                // OutFactoryDate is the return bill date passed in by the caller, not the current
                // time.
                db.AddInParam("OutFactoryDate", BillDate);
                db.AddInParam("cargoID", cargoid);
                db.AddInParam("unitid", ftool.baseUnitId);
                db.AddInParam("Munitid", ftool.MUnitID);
                db.AddInParam("MUnitRate", ftool.unitRate);
                db.AddInParam("Mqty", ftool.MQty);
                db.AddInParam("MSalePrice", ftool.MPrice);
                db.AddInParam("MDiscountPrice", ftool.MdisPrice);
                db.AddInParam("MTaxPrice", ftool.MTaxedPrice);
                db.AddInParam("IsGift", ftool.IsGift);
                db.AddInParam("ETypeID", erpcfg.ETypeId);
                db.AddInParam("ItemID", 0);
                db.AddInParam("IsCombined", 0);
                db.AddInParam("jobnumber", "");
                // FromBillID and FromBillNumberID are "0", so the return line is not linked to any
                // source sales bill.
                db.AddInParam("FromBillID", "0");
                db.AddInParam("FromBillNumberID", "0");
                db.AddInParam("PriceSource", "");
                if (!db.ExecSQL(sql))
                {
                    return "导入退货单明细失败【" + details[i].skuName + "】";
                }
            }
            return "";
        }

        public override void QtyCalc(IDataBase db, int indexId, string way = "+", string _billtype = "11")
        {
            try
            {
                // Draft stock is adjusted by the stored procedure GP_Deal_DraftQTY, called with
                // the bill id, the bill type and the direction "+" or "-".
                string sql = "exec GP_Deal_DraftQTY @qtyIndexId,@qtyBillType,@qtyWay;";
                db.AddInParam("qtyIndexId", indexId.ToString());
                db.AddInParam("qtyBillType", _billtype);
                db.AddInParam("qtyWay", way);

                // The boolean result of ExecSQL is not checked, so a false result goes unreported.
                db.ExecSQL(sql);
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so a stock-adjustment error never fails
                // the calling import.
                writeLog("计算虚拟库存失败", ex);
            }
        }

        /// <summary>
        ///  获取指定商品信息的默认仓库信息
        ///  如果是自定义的erp授权客户端，需要重写此方法
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ptypeid"></param>
        /// <returns></returns>
        public virtual List<ProductDefaultCargoModel> GetProductDefaultCargo(IDataBase db, bool isOpenProductCargo, string stypeid, List<string> ptypeids)
        {
            //如果不开货位订单明细，则不查询商品的默认仓库
            if (!isOpenProductCargo)
            {
                // With per-product cargo switched off, an empty list is returned and callers fall
                // back to the warehouse default cargo.
                return new List<ProductDefaultCargoModel>();
            }
            try
            {
                List<string> ptypeParams = new List<string>();
                // One named parameter is added per product id. Two ids produce
                // "in(@cargoPtypeid0,@cargoPtypeid1)".
                for (int i = 0; i < ptypeids.Count; i++)
                {
                    ptypeParams.Add("@cargoPtypeid" + i);
                    db.AddInParam("cargoPtypeid" + i, ptypeids[i]);
                }
                db.AddInParam("cargoStypeid", stypeid);
                // The INNER JOIN keeps only defaults whose store type has sonnum 0. The LEFT JOINs
                // add warehouse and cargo names without dropping rows.
                string sql = @"SELECT distinct
					a.stypeid,
					b.fullname as sfullname,
					a.ktypeid,
					c.fullname as kfullname,
					b.usercode,
					a.cargoid,
					a.Ptypeid ptypeid,
					CT.fullname as cargofullname
				FROM DefaultStock a
				INNER JOIN SType b ON a.Stypeid=b.typeid AND b.sonnum=0
				LEFT JOIN Stock c ON a.Ktypeid=c.typeid
				LEFT JOIN CargoType CT ON a.CargoId=CT.CargoId
				WHERE  a.Stypeid=@cargoStypeid and a.Ptypeid in(" + string.Join(",", ptypeParams) + ") ";
                // Rows are mapped to ProductDefaultCargoModel, which addOrderDetail matches on
                // KtypeId and PtypeId.
                return db.GetDataTable(sql).ToEntitiyList<ProductDefaultCargoModel>();
            }
            catch (Exception)
            {
            }
            // Any query error is swallowed and this empty list is returned. An empty id list gives
            // "in()", which SQL Server rejects, so it also ends here.
            return new List<ProductDefaultCargoModel>();
        }

    }
}
