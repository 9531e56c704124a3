/*
 * Overrides three order operations of the inherited HH.V133 order class, and each one runs its own
 * logic only when cfg.IsProductOnlySyncSideUnit is set, otherwise it defers to the base method.
 * addOrderDetail walks the shop order lines and fills a dictionary of column strings, one segment
 * per line. It sends every column as a parameter to the stored procedure z_insertbakdlyorder, then
 * writes the user-defined fields and the foreign-currency detail. The two callback readers each
 * run a two-statement query whose results become ErpDt and ecdt. The readers that call a helper to
 * build ecdt hand back a copy of the ERP table taken before that helper ran.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.HH;
using System;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using System.Transactions;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.ERP.Interface;
namespace RALDALIN.Client.Business.Sync.ERP.Version.SYREREX.V150
{
    /// <summary>
    /// Order importer for this ERP version. All members not overridden here come unchanged from
    /// HH.V133.OrderM2.
    /// </summary>
    public class OrderM2 : HH.V133.OrderM2
    {
        /// <summary>
        /// Returns an error message on the first failure, or otherwise whatever addOrderFcDetail
        /// returns. lastTimeColRowNum offsets the row numbers, so a value of 3 with three lines
        /// gives colrowno segments 3, 4 and 5.
        /// </summary>
        public override string addOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, string period,
          List<OrderDetailResult> details, DateTime BillDate, int lastTimeColRowNum = 0)
        {
            //不需要转换成主单位数量
            if (!cfg.IsProductOnlySyncSideUnit)
                return base.addOrderDetail(db, cfg, erpcfg, indexId, period, details, BillDate, lastTimeColRowNum);

            //查询对照关系--查询明细对应的商品id及该商品的默认发货仓库
            //商品对照关系
            List<RaldalinStorageRelations> kTypeList = OrderImportUtil.GetKTypeList(db, cfg, details);  //获取该订单中所有的仓库对照
            // Resolves product relations for all lines in one call. The loop filters run.ptype per
            // line, and run.ptypeUnits goes into each line's tax helper.
            var run = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details);
            IStock stockRun = SyncFactory.GetStock(cfg.shopID.ToString());
            QueryGoodsBatchParam param;
            // Every key appended to with += below must already exist in the dictionary
            // GetDetailDic returns, otherwise the indexer throws.
            Dictionary<string, string> head = GetDetailDic();
            // Starts with only szrowid. Keys from the user-defined helper are added as they first
            // appear.
            Dictionary<string, string> HHDefinedHead = new Dictionary<string, string>
            {
                {"szrowid",""}
            };
            // Nothing reaches the database inside this loop, so an early return leaves no line of
            // this order written.
            for (int i = 0, j = details.Count; i < j; i++)
            {
                // Takes the first product row whose EcShopSkuID matches the line's sku. Its
                // ptypeid, tax, PjobManCode, pgManCode and barCode feed the columns below.
                var productDataTable = run.ptype.FilterDataTable("EcShopSkuID='" + details[i].skuId + "'");
                var pid = productDataTable == null || productDataTable.Rows.Count == 0 ? "" : productDataTable.Rows[0]["ptypeid"].ToString();
                // A missing row, an empty id, or the ids -1 and -2 all count as unmapped, and the
                // message names the product.
                if (string.IsNullOrEmpty(pid) || pid == "-1" || pid == "-2")
                {
                    return "商品：【" + details[i].skuName + "】未设置商品对应关系";
                }
                //***获取商品销项税*** 
                decimal tax = productDataTable.Rows[0]["tax"].ToString().ToDecimalIfNull(0);
                // Supplies the money, tax, discount, unit, barcode and comment values used for
                // this line from the product id, the line, the tax rate and the unit table.
                HHOrderTaxHelper taxHelper = new HHOrderTaxHelper(pid, details[i], tax, cfg, run.ptypeUnits);
                //仓库
                string kType = OrderImportUtil.GetKType(cfg, erpcfg, kTypeList, details[i].StorageId);
                //订单详情批次号
                param = new QueryGoodsBatchParam()
                {
                    cfg = cfg,
                    ptypeId = pid,
                    ktypeId = kType
                };
                // Looks up batch data for this product in this warehouse. It supplies the dates,
                // batch id, order id and job number for the line.
                var queryGoodsBatchResult = stockRun.GetGoodsBatchInfo(db, param);

                // Each column grows by one piece per line, so after three lines szrowid holds
                // segments for 0, 1 and 2.
                head["szrowid"] += detailSplitCode + i;
                //订单主表编号
                head["vchcode"] = indexId.ToString();
                //订单行号
                head["colrowno"] += detailSplitCode + (lastTimeColRowNum + i).ToString();
                // Some columns append a fixed literal per line instead of a computed value.
                head["atypeid"] += "ǒǜ0000100001";
                //业务员
                head["btypeid"] += detailSplitCode + erpcfg.BTypeId;
                //客户
                head["etypeid"] += detailSplitCode + erpcfg.ETypeId;
                //汇率
                head["fcrate"] += "ǒǜ1";
                // fctotal, dassprice, price and total all carry taxHelper.Money.
                head["fctotal"] += detailSplitCode + taxHelper.Money;

                //客户
              head["customer"] += detailSplitCode;
              head["bomtype"] += detailSplitCode;
              head["bomvchcode"] += "ǒǜ0";
              head["sltypeid"] += detailSplitCode;
              head["fctypeid"] += "ǒǜ00001";//初始状态为1
              head["pjobmancode"] += detailSplitCode + productDataTable.Rows[0]["PjobManCode"].ToString();
              head["pgholqty"] += "ǒǜ0"; //已挂账数量为0
              head["dpgholinqty"] += "ǒǜ0"; //已挂账数量为0
              // Uses the tax helper's unit barcode, with the product row's barCode passed as the
              // fallback to ToStringIfNull.
              string barCode = taxHelper.UBarCode.ToStringIfNull(productDataTable.Rows[0]["barCode"].ToString());
              {
                  //生产日期
                 head["prodate"] += detailSplitCode + queryGoodsBatchResult.OutFactoryDate;
                 head["usefulenddate"] += detailSplitCode + queryGoodsBatchResult.UsefulEndDate;
                 head["goodsbatchid"] += detailSplitCode + queryGoodsBatchResult.GoodsBatchID;
                 head["szubarcode"] += detailSplitCode + barCode;
                 head["npstatus"] += detailSplitCode + taxHelper.nPstatus.ToString();
                 head["nyearperiod"] += detailSplitCode + period;
                 // sideqty takes the line's maxQty, while qty and dassqty are written as 1.
                 head["sideqty"] += detailSplitCode + details[i].maxQty;
                 head["pgmancode"] += detailSplitCode + productDataTable.Rows[0]["pgManCode"].ToString();
                 head["snmancode"] += "ǒǜ0";
                 head["kwmancode"] += detailSplitCode;
               
                  // Assigned rather than appended, like vchcode, so it is one value for the whole
                  // call. The same type 8 is passed to the user-defined helper below.
                  head["vchtype"] = "8";
                  head["ncostmode"] += "ǒǜ0";
                  head["unit"] += detailSplitCode + taxHelper.unitId;
                  //订单编码
                  head["ordercode"] += "ǒǜ0";
                  head["orderdlycode"] += "ǒǜ0";
                  head["ordervchtype"] += "ǒǜ0";
                  // discounttotal and dassdiscountprice both carry taxHelper.disMoney.
                  head["discounttotal"] += detailSplitCode + taxHelper.disMoney;
                  head["dassqty"] += detailSplitCode + "1";
                  head["dassprice"] += detailSplitCode + taxHelper.Money;

                  //订单税后折扣
                  head["dassdiscountprice"] += detailSplitCode + taxHelper.disMoney;

                  // dasstaxprice and tax_total both carry taxHelper.TaxedMoney.
                  head["dasstaxprice"] += detailSplitCode + taxHelper.TaxedMoney;

                  head["dunitrate"] += detailSplitCode + taxHelper.unitRate;

                  head["comment"] += detailSplitCode + taxHelper.comment;

                  // date and jhdate both use the bill date in yyyy-MM-dd form.
                  head["date"] += detailSplitCode + BillDate.ToString("yyyy-MM-dd");

                  head["usedtype"] += "ǒǜ1";
                  head["period"] += "ǒǜ0";

                  head["tax_total"] += detailSplitCode + taxHelper.TaxedMoney;
                  head["tax"] += detailSplitCode + taxHelper.tax;
                  head["price"] += detailSplitCode + taxHelper.Money;
                  head["total"] += detailSplitCode + taxHelper.Money;
                  head["jhdate"] += detailSplitCode + BillDate.ToString("yyyy-MM-dd");
                  head["taxprice"] += detailSplitCode + taxHelper.TaxedPrice;

                  // taxtotal carries TaxMoney, unlike tax_total above.
                  head["taxtotal"] += detailSplitCode + taxHelper.TaxMoney;

                  // discount and discountprice both carry taxHelper.disCount.
                  head["discount"] += detailSplitCode + taxHelper.disCount;
                  head["discountprice"] += detailSplitCode + taxHelper.disCount;

                  head["costtotal"] += "ǒǜ0";

                  // A batch result without a GoodsOrderID is written as order id 0.
                  string orderId = string.IsNullOrEmpty(queryGoodsBatchResult.GoodsOrderID) ? "0" : queryGoodsBatchResult.GoodsOrderID;
                  head["costprice"] += "ǒǜ0";
                  head["blockno"] += detailSplitCode + queryGoodsBatchResult.JobNumber;

                  //订单ID
                  head["goodsorderid"] += detailSplitCode + orderId;

                  head["szprojectid"] += detailSplitCode;
                  //ktypeid
                  head["ktypeid"] += detailSplitCode + kType;
                  //ktypeid2
                  head["ktypeid2"] += detailSplitCode;
                  head["kwtypeid"] += detailSplitCode;
                  //商品编号
                  head["ptypeid"] += detailSplitCode + pid;
                  //商品数量
                  head["qty"] += detailSplitCode + "1";
              }
              // Builds the user-defined field values for this line under bill type 8. Its keys are
              // merged into HHDefinedHead.
              HHOrderDetailsUserdefinedHelper ConfigHelper = new HHOrderDetailsUserdefinedHelper(db, details[i], cfg, "8");
              // Uses the same index as head["szrowid"], so the user-defined rows can be matched to
              // the detail rows.
              HHDefinedHead["szrowid"] += detailSplitCode + i;
              foreach (var key in ConfigHelper.DicData.Keys)
              {
                  // A key already seen gets another segment, and a key first seen on a later line
                  // starts there with a single segment.
                  if (HHDefinedHead.ContainsKey(key))
                  {
                      HHDefinedHead[key] += detailSplitCode + ConfigHelper.DicData[key];
                  }
                  else
                  {
                      HHDefinedHead[key] = detailSplitCode + ConfigHelper.DicData[key];
                  }
              }

            }
            // Checked after all lines are built but before any parameter is added, so an oversized
            // order sends nothing to the procedure.
            if (head["ptypeid"].Length > 7500)
            {
                return string.Format("商品ptypeid长度{0}超出ERP明细保存最大长度", head["ptypeid"].Length);
            }

            // Each column name becomes an input parameter of the same name carrying the joined
            // segments.
            foreach (var key in head.Keys)
            {
                db.AddInParam(key, head[key]);
            }
            db.AddReturnParam();
            db.ExecProc("z_insertbakdlyorder");
            // Any non-zero return code from the procedure counts as failure, and the user-defined
            // fields and currency detail are then skipped.
            if (db.GetReturnValue<int>() != 0)
                return "导入订单明细失败";

            // Runs only after the insert succeeded, keyed by indexId.
            XW_BS_UpdateXwDsf(db, indexId, HHDefinedHead, cfg, erpcfg);
            return addOrderFcDetail(db, head);
        }

        /// <summary>
        /// Reads ERP sales lines (type 11) and shop items for a callback. Only finished sales bills
        /// are included, with draft=2, not red-word, and not already recorded in
        /// RaldalinOrderM2CallBack, and only those that come from the given order bill (type 8).
        /// </summary>
        public override OrderCallBackParam GetErpOrderInfoAndEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            //不需要转换成主单位数量
            if (!cfg.IsProductOnlySyncSideUnit)
                return base.GetErpOrderInfoAndEshopOrderDetailItem(db, cfg, orderId, erpOrder);

            // The where condition p.prec=q.ErpProductID drops ERP lines whose product has no
            // relation for this shop, despite the left join. IsGift is 1 only when Pstutas is 1.
            string sql = @"select 
                            a.PtypeId,
                            a.SideQty,
                            p.prec as Pid,
                            p.pusercode,
                            p.pfullname,
                            q.EcShopSkuID,
                            case 
                                when a.Pstutas=1 then 1 
                                else 0
                            end AS IsGift,
                            q.OwnerID,
                            0 as itemID,
                            bill.Number as ErpOrderId
                        from dlysale a
                        left JOIN dlyndx bill on  a.vchcode=bill.vchcode and bill.vchtype=11
                        left join ptype p on  a.PtypeId=p.ptypeid
                        left join RaldalinProductRelations q on p.prec=q.ErpProductID  and q.shopID=@shopID
                        where  p.prec=q.ErpProductID
                        and  a.vchcode in(
                            select a1.vchcode
                            from dlysale  a1
                            inner JOIN dlyndx b1 on  a1.vchcode=b1.vchcode and b1.vchtype=11
                            inner join DlyNdxOrder o1 on a1.ordercode=o1.Vchcode and o1.vchtype=8
                            where b1.vchtype=11 and b1.draft=2 and a1.redword='F'
                            and Not EXISTS(select id from RaldalinOrderM2CallBack where erpOrderNo=b1.number)
                            and o1.Number=@erpBillcode
                        );";
            // The second statement returns the shop items ordered by itemID and then goodsType.
            // The two statements arrive as Tables[0] and Tables[1].
            sql += " select * from  RaldalinNewOrderItems where  orderID=@orderId and shopID=@shopID order BY itemID asc,goodsType asc;";
            // These three parameters are shared by both statements in the batch.
            db.AddInParam("shopID", cfg.shopID);
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);
            var dataReader = db.GetDataSet(sql);
            return new OrderCallBackParam
            {
                ErpDt = dataReader.Tables[0],
                ecdt = dataReader.Tables[1]
            };
        }

        /// <summary>
        /// Reads the order lines of ERP bill erpOrder and the shop items, then builds ecdt with
        /// OrderCallBackUtil.GetOrderItemsM2.
        /// </summary>
        public override OrderCallBackParam GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            //不需要转换成主单位数量
            if (!cfg.IsProductOnlySyncSideUnit)
                return base.GetEshopOrderDetailItem(db, cfg, orderId, erpOrder);

            #region 
            // Sums toSideQty per product, gift flag and voucher of the matching type 8 order. For
            // example, rows of 2 and 3 for one product give a single row of 5. The joined c
            // subquery yields erpQty 0, so Qty equals that sum, and rows with Qty not above 0 are
            // dropped.
            var sql = @"
                select * from (
                        select  
	                        a.Number as ErpOrderId,
                            a.PtypeId,
	                        (a.toSideQty - ISNULL(c.erpQty, 0))as Qty,
	                        p.prec as Pid,
	                        q.EcShopSkuID,
	                        a.IsGift,
	                        q.OwnerID,
	                        0 as itemID
                        from(
                            select a.PtypeId,case when a.Pstutas=1 then 1 else 0 end AS IsGift,a.Vchcode,b.Number,SUM(a.toSideQty) as toSideQty
                            from BakDlyOrder a
                            left join DlyNdxOrder b on a.vchcode=b.vchcode and b.vchtype='8'
                            where b.Number = @erpBillcode
                            group by a.PtypeId,a.Pstutas,a.Vchcode,b.Number
                        ) a
                        left join ptype p on  a.PtypeId=p.ptypeid
                        left join RaldalinProductRelations q on p.prec=q.ErpProductID  and q.shopID=@shopID
                        left join(
                            select goodsID, goodsOwnerID, goodsType, 0 erpQty
                            from RaldalinNewOrderItems
                            where orderID = @orderId and shopID = @shopID
                            group by goodsID,goodsOwnerID,goodsType
                        ) c on c.goodsID = q.EcShopSkuID and c.goodsOwnerID = q.OwnerID and c.goodsType = a.IsGift
                ) y where qty>0;";
            // Only shop items whose erpQty is 0 are read.
            sql += " select * from  RaldalinNewOrderItems where  orderID=@orderId and erpQty=0  and shopID=@shopID order BY itemID asc,goodsType asc;";

            db.AddInParam("shopID", cfg.shopID);
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);
            var dataReader = db.GetDataSet(sql);
            var OrderCallBack = new OrderCallBackParam
            {
                ErpDt = dataReader.Tables[0],
                ecdt = dataReader.Tables[1]
            };
            // The copy is taken before the helper runs, and it is what the caller receives as
            // ErpDt.
            var tab = dataReader.Tables[0].Copy();
            OrderCallBack.ecdt = OrderCallBackUtil.GetOrderItemsM2(OrderCallBack);
            OrderCallBack.ErpDt = tab;

            return OrderCallBack;
            #endregion

        }
        
        /// <summary>
        /// Same flow as GetEshopOrderDetailItem but through GetOrderItemsMultiM2, with a different
        /// pair of queries.
        /// </summary>
        public override OrderCallBackParam GetEshopOrderDetailItemMulti(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            if (!cfg.IsProductOnlySyncSideUnit)
                return base.GetEshopOrderDetailItemMulti(db, cfg, orderId, erpOrder);

            // Unlike the single version, no grouping is applied. Each BakDlyOrder row of the bill
            // gives its own row with its toSideQty, and rows with Qty not above 0 are dropped.
            var sql = @"
                select * from (
                    select 
                        bill.Number as ErpOrderId,
                        a.PtypeId,
                        a.toSideQty as Qty,
                        b.prec as Pid,
                        case when a.Pstutas=1 then 1 else 0 end AS IsGift,
                        0 as itemID
                    from BakDlyOrder a
                    left JOIN DlyNdxOrder bill on  a.vchcode=bill.vchcode and bill.vchtype='8'
                    left join ptype b on  a.PtypeId=b.ptypeid
                    where bill.Number=@erpBillcode
                ) y where qty>0;";
            // The inner join adds ErpProductID and drops shop items that have no product relation
            // for this shop and owner.
            sql += @" select 
                            a.*,
                            b.ErpProductID 
                        from  RaldalinNewOrderItems a
                        inner join RaldalinProductRelations b on a.shopID=b.shopID and a.goodsOwnerID=b.OwnerID and a.goodsID=b.EcShopSkuID
                        where orderID=@orderId and a.shopID=@shopID
                        order BY itemID asc,goodsType asc;";

            db.AddInParam("shopID", cfg.shopID);
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);
            var dataReader = db.GetDataSet(sql);
            var OrderCallBack = new OrderCallBackParam
            {
                ErpDt = dataReader.Tables[0],
                ecdt = dataReader.Tables[1]
            };
            // The returned ErpDt is the table as queried, copied before GetOrderItemsMultiM2
            // receives OrderCallBack.
            var tab = dataReader.Tables[0].Copy();
            OrderCallBack.ecdt = OrderCallBackUtil.GetOrderItemsMultiM2(OrderCallBack);
            OrderCallBack.ErpDt = tab;

            return OrderCallBack;
        }
    }
}
