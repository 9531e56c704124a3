/*
 * Sales-order counterpart of the multi-database bill import, using the fixed voucher type "8". A
 * parent order is split into one child bill per database. Each child goes through the inherited
 * order import with its own database's config. Each child result, plus an overall state, is stored
 * in relation tables in the shop's main database. Deletion reads the split rows back and deletes
 * each stored child bill from its database. The detail writer binds one parameter set per line,
 * including department, period and currency values, and then runs the inherited detail SQL.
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
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H7V150Multi
{
    public class OrderM2 : H7V150.OrderM2
    {
        /// <summary>
        /// The state accounting matches the sales bill path. It returns "1" only when all children
        /// import, and an empty child list counts as full success. Partial success is recorded as
        /// Processing, and any exception records Failure with its message and returns "0".
        /// </summary>
        public override string AddErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order)
        {
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());

            RaldalinMultiNewOrderDal oderRelationsDal = new RaldalinMultiNewOrderDal();

            string splitRuleName = MultiHelper.GetBillSplitRuleName(cfg);

            try
            {
                #region 过程中

                //设置拆单单据的状态初始值
                EnumMultiBillSysncState state = EnumMultiBillSysncState.Failure;

                EnumMultiBillSysncState childState = EnumMultiBillSysncState.Success;

                //找到当前配置订单满足拆单规则的账套对象
                List<MultiBillSplitResult> childs = MultiBillSplitHelper.getChildList(db, cfg, order);


                RaldalinMultiNewOrderSplitDal splitDal = new RaldalinMultiNewOrderSplitDal();

                int successCount = 0;

                foreach (var item in childs)
                {
                    string erpNumber = "";

                    // The child database comes from the split result's id, and its own config is
                    // loaded from it, with currentDB pointing there.
                    IDataBase childDB = db.GetMultiDb(item.dbId.ToInt32IfNull(0)).DB;
                    RaldalinConfig childConfig = new RaldalinDal().GetRaldalinConfig(childDB, cfg.shopID.ToString());
                    childConfig.currentDB = childDB;

                    // No ERP order number is passed on this path; "" or "1" from the base import
                    // counts as success.
                    string result = base.AddErpOrder(childConfig, JobbatchId, item.bill);
                    if (result == "" || result == "1")
                    {
                        successCount++;
                        childState = EnumMultiBillSysncState.Success;

                        state = EnumMultiBillSysncState.Processing;

                        // The ERP number is fetched only on success; failed children keep an empty
                        // number.
                        erpNumber = OrderImportUtil.getErpNumber(item.bill.orderID, cfg.shopID);
                    }
                    else
                    {
                        childState = EnumMultiBillSysncState.Failure;
                    }
                    // One row is written per child before the next child is tried, so children
                    // processed before an exception keep their rows.
                    splitDal.addRelation(db, item.dbId.ToInt32IfNull(0), item.dbName, splitRuleName, erpNumber, cfg, childState, item.bill, "8", "销售订单");

                }
                #endregion

                state = successCount == childs.Count ? EnumMultiBillSysncState.Success : state;

                // The parent row is written once, after all children, carrying the combined state.
                oderRelationsDal.addRelation(db, splitRuleName, cfg, state, order, "8", "销售订单");

                return successCount == childs.Count ? "1" : "0";
            }
            catch (BusinessException ex)
            {
                oderRelationsDal.addRelation(db, splitRuleName, cfg, EnumMultiBillSysncState.Failure, order,
                    "8", "销售订单", msg: ex.Message);
                return "0";
            }
            catch (Exception ex)
            {
                // Here the message is passed positionally, with the same Failure record and "0"
                // result as the BusinessException branch.
                oderRelationsDal.addRelation(db, splitRuleName, cfg, EnumMultiBillSysncState.Failure, order, "8", "销售订单", ex.Message);
                return "0";
            }



        }




        /// <summary>
        /// 删除ERP单据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public override bool delErpOrder(IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {
            List<string> vouchIds = new List<string>();
            // The parent order id is the key that finds every split row recorded for this order.
            vouchIds.Add(order.orderID);

            RaldalinMultiNewOrderSplitDal splitDal = new RaldalinMultiNewOrderSplitDal();

            List<RaldalinMultiNewOrderSplit> spitList = splitDal.GetList(db, cfg.shopID, vouchIds);

            bool isSuccess = true;
            foreach (var item in spitList)
            {
                IDataBase childDB = db.GetMultiDb(item.dbInfoId).DB;
                // This changes the caller's cfg; it ends pointing at the last child database
                // processed.
                cfg.currentDB = childDB;
                // Each child is deleted using the bill stored for it, not the parent order.
                OrderIndexResult tmpOrder = item.OriginalInfo.ParseFormJson<OrderIndexResult>();
                bool res = base.delErpOrder(childDB, cfg, tmpOrder);
                // The loop continues past a failed child, and the method reports false at the end.
                // An order with no split rows returns true.
                if (!res)
                {
                    isSuccess = false;
                }

            }

            return isSuccess;
        }

        /// <summary>
        /// This override adds the accounting period supplied by the caller. It returns "" when
        /// every line is written, or a message for the first failing line.
        /// </summary>
        public override string addOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, string period,
           List<OrderDetailResult> details, DateTime BillDate, int lastTimeColRowNum = 0)
        {
            RaldalinDal dal = new RaldalinDal();
            string sSql = detailSql;
            //出库默认为【售出门店仓】
            string DTypeId = string.IsNullOrEmpty(erpcfg.DTypeId) ? "" : erpcfg.DTypeId;
            List<RaldalinStorageRelations> storageList = OrderImportUtil.GetKTypeList(db, cfg, details);

            PtypeQuery Productquery = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details);

            for (int j = 0, k = details.Count; j < k; j++)
            {
                DataTable dtProducts = Productquery.ptype.FilterDataTable("EcShopSkuID='" + details[j].skuId + "'");
                string ptypeid = (dtProducts == null || dtProducts.Rows.Count == 0) ? "" : dtProducts.Rows[0]["ptypeid"].ToString();
                // Lines with no product row, or with the id "-1" or "-2", stop the import as
                // unmapped products.
                if (string.IsNullOrEmpty(ptypeid) || ptypeid == "-1" || ptypeid == "-2")
                {
                    return "商品：【" + details[j].skuName + "】未设置商品对应关系";
                }

                DataTable dtUnits = Productquery.ptypeUnits.FilterDataTable("ptypeid='" + ptypeid + "'");

                // The unit conversion is taken from a new instance of the base HH Order.
                PtypeUnitAdpterResult pUnitResult = new ERP.Version.HH.Base.Order().GetPtypeUnit(db, cfg, dtUnits, ptypeid, details[j]);

                db.AddInParam("vchcode", indexId);
                db.AddInParam("atypeid", "0000100001");
                db.AddInParam("btypeid", erpcfg.BTypeId);
                db.AddInParam("etypeid", erpcfg.ETypeId);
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
                db.AddInParam("DeptID", DTypeId);
                decimal taxprice = default(decimal);
                decimal taxtotal = default(decimal);
                string taxrate = "0";
                taxprice = details[j].price.ToDecimal(0);
                taxtotal = details[j].total.ToDecimal(0);
                // The tax rate of "0" yields "0.00". Unlike the sales bill, both TaxTotal and
                // Tax_total get the line total.
                db.AddInParam("tax", ((Decimal.Parse(taxrate) / 100)).ToString("0.00"));
                db.AddInParam("TaxPrice", taxprice);
                db.AddInParam("TaxTotal", taxtotal);
                db.AddInParam("Tax_total", taxtotal);
                string summary = HHMultiRowSummaryHelper.GetRowSummaryInformation(details[j], cfg);
                db.AddInParam("Comment", summary);
                db.AddInParam("date", BillDate.ToString("yyyy-MM-dd"));
                // date and jhdate both carry the bill date as yyyy-MM-dd, while period comes from
                // the caller.
                db.AddInParam("jhdate", BillDate.ToString("yyyy-MM-dd"));
                db.AddInParam("usedtype", 1);
                db.AddInParam("period", period);
                db.AddInParam("discounttotal", details[j].total);
                db.AddInParam("dAssQty", pUnitResult.maxQty);
                // A rate other than 1, for example 6 pieces per pack, takes the assistant prices
                // from maxPrice; rate 1 reuses the line price.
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
                db.AddInParam("vchtype", "8");
                db.AddInParam("nCostMode", 0);
                db.AddInParam("unit", pUnitResult.unitId);
                // The flag is 1 when productType is "1" or the price is zero, and 0 otherwise.
                db.AddInParam("nPstatus", (string.Equals(details[j].productType, "1") || details[j].price.ToDecimal() == decimal.Zero) ? 1 : 0);
                db.AddInParam("nYearPeriod", 1);
                db.AddInParam("SideQty", 0);
                db.AddInParam("pgholqty", 0);
                db.AddInParam("dpgholInqty", 0);
                // Currency values are fixed: a rate of 1, with the currency total equal to the
                // line total.
                db.AddInParam("fcrate", 1);
                db.AddInParam("fctotal", details[j].total);
                db.AddInParam("fctypeid", "00001");
                // A failed insert returns the SKU name; earlier lines stay written.
                if (!db.ExecSQL(sSql))
                {
                    return "导入订单明细失败【" + details[j].skuName + "】";
                }
            }
            return "";
        }
    }
}
