/*
 * Imports a sales bill into several ERP databases at once. The parent order is split by the shop's
 * configured rule into child bills. Each child is written into its own database through the
 * inherited single-database import, using that database's own config. Every child outcome, plus
 * one overall outcome, is recorded in relation tables kept in the shop's main database. Deletion
 * reads those split rows back, rebuilds each stored child bill and deletes it from its database.
 * Detail writing binds one parameter set per line and runs the inherited detail SQL, stopping at
 * the first line that fails.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.Base;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.SDK;
using RALDALIN.SDK.HH;
using System;
using System.Collections.Generic;
using System.Data;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H7V150Multi
{
    public class Order : H7V150.Order
    {
        /// <summary>
        /// Returns "1" only when every child bill imports, otherwise "0". The overall state starts
        /// at Failure, becomes Processing after the first child success, and becomes Success when
        /// all children succeed. So 2 of 3 succeeding records Processing and returns "0". With no
        /// matching children, 0 == 0 gives Success and "1".
        /// </summary>
        public override string addErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order,string ErpOrderNo)
        {
            // This is the shop's main database: the split rows and the parent relation row are
            // written here, not into the child databases.
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());

            RaldalinMultiNewOrderDal oderRelationsDal = new RaldalinMultiNewOrderDal();

            string splitRuleName = MultiHelper.GetBillSplitRuleName(cfg);

            try
            {
                #region 过程度
                //设置拆单单据的状态初始值
                EnumMultiBillSysncState state = EnumMultiBillSysncState.Failure;

                // This value is overwritten on every iteration, in both branches, so this initial
                // value is never recorded.
                EnumMultiBillSysncState childState = EnumMultiBillSysncState.Success;

                //找到当前配置订单满足拆单规则的账套对象
                List<MultiBillSplitResult> childs = MultiBillSplitHelper.getChildList(db, cfg, order);


                RaldalinMultiNewOrderSplitDal splitDal = new RaldalinMultiNewOrderSplitDal();

                int successCount = 0;

                foreach (var item in childs)
                {
                    string erpNumber = "";
                    // Each child carries its own database id. The config is reloaded from that
                    // database, and currentDB points the child config at it before the base import
                    // runs.
                    IDataBase childDB = db.GetMultiDb(item.dbId.ToInt32IfNull(0)).DB;
                    RaldalinConfig childConfig = new RaldalinDal().GetRaldalinConfig(childDB, cfg.shopID.ToString());
                    childConfig.currentDB = childDB;
                    // The same JobbatchId and ErpOrderNo are passed to every child. Both "" and
                    // "1" from the base import count as success.
                    string result = base.addErpOrder(childConfig, JobbatchId, item.bill, ErpOrderNo);
                    if (result == "" || result == "1")
                    {
                        successCount++;
                        childState = EnumMultiBillSysncState.Success;

                        state = EnumMultiBillSysncState.Processing;

                        // The ERP number is looked up only for a successful child; a failed child
                        // is recorded with an empty number.
                        erpNumber = OrderImportUtil.getErpNumber(item.bill.orderID, cfg.shopID);
                    }
                    else
                    {
                        childState = EnumMultiBillSysncState.Failure;
                    }
                    // A relation row is written for every child, success or failure, before the
                    // next child is tried. A later exception therefore leaves the earlier rows in
                    // place.
                    splitDal.addRelation(db, item.dbId.ToInt32IfNull(0), item.dbName, splitRuleName, erpNumber, cfg, childState, item.bill, VchType, "销售单");

                }
                #endregion

                // Processing stays for a partial success, and Failure stays when no child
                // succeeded.
                state = successCount == childs.Count ? EnumMultiBillSysncState.Success : state;

                oderRelationsDal.addRelation(db, splitRuleName, cfg, state, order, VchType, "销售单");

                return successCount == childs.Count ? "1" : "0";
            }
            catch (BusinessException ex)
            {
                // The parent is recorded as Failure with the exception message and "0" is
                // returned. Child rows already written are not removed here.
                oderRelationsDal.addRelation(db, splitRuleName, cfg, EnumMultiBillSysncState.Failure, order,
                    VchType, "销售单", msg: ex.Message);
                return "0";
            }
            catch (Exception ex)
            {
                // Any other exception is handled the same way as a BusinessException, so callers
                // only ever see "0" rather than a thrown error.
                oderRelationsDal.addRelation(db, splitRuleName, cfg, EnumMultiBillSysncState.Failure, order,
                    VchType, "销售单", msg: ex.Message);
                return "0";
            }



        }

        /// <summary>
        /// 1.2.1.1获取汉和已导入成功的数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetRepairList(IDataBase db, int shopId)
        {
            // Repair rows come from the multi-database relation table rather than from the base
            // lookup.
            RaldalinMultiNewOrderDal oderRelationsDal = new RaldalinMultiNewOrderDal();
            List<RaldalinNewOrder> list = oderRelationsDal.GetRepairList(db, shopId);
            return list;
        }

        /// <summary>
        /// 获取冲红单据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetRepairSaleOrderList(IDataBase db, int shopId)
        {
            // Sale-order repair uses the same list, so both repair paths see identical rows.
            return GetRepairList(db, shopId);
        }



        /// <summary>
        /// 删除ERP单据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public override bool delErpOrder(IDataBase db,RaldalinConfig cfg, OrderIndexResult order)
        {
            List<string> vouchIds = new List<string>();
            // Split rows are keyed by the parent order id, so this single id finds the child rows
            // recorded for the order.
            vouchIds.Add(order.orderID);

            RaldalinMultiNewOrderSplitDal splitDal = new RaldalinMultiNewOrderSplitDal();

            List<RaldalinMultiNewOrderSplit> spitList = splitDal.GetList(db, cfg.shopID, vouchIds);

            bool isSuccess = true;
            foreach (var item in spitList)
            {
                IDataBase childDB = db.GetMultiDb(item.dbInfoId).DB;
                // cfg is the caller's object; after the loop its currentDB is left on the last
                // child database processed.
                cfg.currentDB = childDB;
                // The child bill is rebuilt from its stored JSON rather than reusing the parent
                // order passed in, because each child holds only its share of the lines.
                OrderIndexResult tmpOrder = item.OriginalInfo.ParseFormJson<OrderIndexResult>();
                bool res = base.delErpOrder(childDB, cfg, tmpOrder);
                // A failure does not stop the loop: remaining children are still deleted and the
                // method returns false. With no split rows it returns true.
                if (!res)
                {
                    isSuccess = false;
                }

            }

            return isSuccess;
        }


        /// <summary>
        /// Writes one detail row per line through detailSql. Returns "" when all lines succeed, or
        /// a message naming the first failing SKU; rows executed before that point are not rolled
        /// back here.
        /// </summary>
        public virtual string addOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId,
           List<OrderDetailResult> details, DateTime BillDate, int lastTimeColRowNum = 0)
        {
            RaldalinDal dal = new RaldalinDal();
            string sSql = detailSql;
            // Warehouse mappings and product data are fetched once for all lines and then filtered
            // per line by SKU or product id.
            List<RaldalinStorageRelations> storageList = OrderImportUtil.GetKTypeList(db, cfg, details);

            PtypeQuery Productquery = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details);

            for (int j = 0, k = details.Count; j < k; j++)
            {
                DataTable dtProducts = Productquery.ptype.FilterDataTable("EcShopSkuID='" + details[j].skuId + "'");
                string ptypeid = (dtProducts == null || dtProducts.Rows.Count == 0) ? "" : dtProducts.Rows[0]["ptypeid"].ToString();
                // A missing product row, or an id of "-1" or "-2", counts as unmapped and ends the
                // import with a message.
                if (string.IsNullOrEmpty(ptypeid) || ptypeid == "-1" || ptypeid == "-2")
                {
                    return "商品：【" + details[j].skuName + "】未设置商品对应关系";
                }

                DataTable dtUnits = Productquery.ptypeUnits.FilterDataTable("ptypeid='" + ptypeid + "'");

                // The unit result supplies the unit id, the conversion rate and the assistant
                // quantity, and its ext1 value is converted into the retail price.
                PtypeUnitAdpterResult pUnitResult = this.GetPtypeUnit(db, cfg, dtUnits, ptypeid, details[j]);

                decimal retailPrice = Convert.ToDecimal(pUnitResult.ext1);

                db.AddInParam("vchcode", indexId);
                db.AddInParam("atypeid", "0000100001");
                db.AddInParam("btypeid", erpcfg.BTypeId);
                db.AddInParam("etypeid", erpcfg.ETypeId);
                // The warehouse is resolved from the line's StorageId through the fetched mappings
                // and the ERP config.
                string ktypeid = OrderImportUtil.GetKType(cfg, erpcfg, storageList, details[j].StorageId);

                db.AddInParam("ktypeid", ktypeid);
                db.AddInParam("ktypeid2", "");
                db.AddInParam("PtypeId", ptypeid);
                string barcode = dtProducts.Rows[0]["barCode"].ToString();
                db.AddInParam("UBarCode", barcode);
                db.AddInParam("Qty", details[j].qty);
                db.AddInParam("discount", 1);
                db.AddInParam("DiscountPrice", details[j].price);
                db.AddInParam("CostTotal", 0);
                db.AddInParam("CostPrice", 0);
                db.AddInParam("Blockno", "");
                db.AddInParam("goodsno", 0);
                db.AddInParam("Price", details[j].price);
                db.AddInParam("total", details[j].total);
                db.AddInParam("Prodate", "");
                decimal taxprice = default(decimal);
                decimal taxtotal = default(decimal);
                // With the rate fixed at "0", tax is 0 / 100 formatted as "0.00". TaxTotal is
                // bound as 0, while Tax_total gets the line total.
                string taxrate = "0";
                taxprice = details[j].price.ToDecimal(0);
                taxtotal = details[j].total.ToDecimal(0);
                db.AddInParam("TaxPrice", taxprice);
                db.AddInParam("TaxTotal", 0);
                db.AddInParam("Tax_total", taxtotal);
                db.AddInParam("tax", ((Decimal.Parse(taxrate) / 100)).ToString("0.00"));
                string summary = HHMultiRowSummaryHelper.GetRowSummaryInformation(details[j], cfg);
                db.AddInParam("Comment", summary);
                db.AddInParam("date", BillDate.ToString("yyyy-MM-dd"));
                db.AddInParam("usedtype", 1);
                db.AddInParam("period", "0");
                db.AddInParam("discounttotal", details[j].total);
                db.AddInParam("dAssQty", pUnitResult.maxQty);
                // When the unit rate is not 1, for example a box of 12, the assistant prices use
                // the line's maxPrice. At rate 1 they equal the line price.
                if (pUnitResult.Rate != 1)
                {
                    db.AddInParam("dAssPrice", details[j].maxPrice);
                    db.AddInParam("dAssDiscountPrice", details[j].maxPrice);
                    db.AddInParam("dAssTaxPrice", details[j].maxPrice);
                }
                else
                {
                    db.AddInParam("dAssPrice", taxprice);
                    db.AddInParam("dAssDiscountPrice", taxprice);
                    db.AddInParam("dAssTaxPrice", taxprice);
                }
                db.AddInParam("dUnitRate", pUnitResult.Rate);
                db.AddInParam("vchtype", VchType);
                db.AddInParam("nCostMode", 0);
                db.AddInParam("unit", pUnitResult.unitId);
                // The flag is 1 for productType "1" or a zero price, such as a line priced "0";
                // otherwise it is 0.
                db.AddInParam("nPstatus", (string.Equals(details[j].productType, "1") || details[j].price.ToDecimal() == decimal.Zero) ? 1 : 0);
                db.AddInParam("nYearPeriod", 1);
                db.AddInParam("SideQty", 0);
                db.AddInParam("pgholqty", 0);
                db.AddInParam("dpgholInqty", 0);
                db.AddInParam("RetailPrice", retailPrice);

                // Every parameter above is bound on db before this call. A false result ends the
                // import with this line's SKU in the message.
                if (!db.ExecSQL(sSql))
                {
                    return "导入订单明细失败【" + details[j].skuName + "】";
                }
            }
            return "";
        }

    }
}
