/*
 * Writes transfer bill lines for shops that sync products only by side unit; other shops fall
 * through to the V133 base method. Warehouse mappings for every out and in warehouse, and product
 * rows for every SKU, are loaded once before the loop. Each line then binds its parameters on db
 * and runs detailSql, stopping at the first error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.APIResult;
using System.Data;
using RALDALIN.Client.Model.QueryResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SYREREX.V150
{
    public class MoveBill : global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V133.MoveBill
    {
        /// <summary>
        /// Returns an empty string when every line is written, or otherwise a message naming the
        /// first failing product; lines executed before that failure are not reversed by this
        /// method.
        /// </summary>
        public override string addMoveBillDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<MoveBillDetailResult> details,DateTime BillDate)
        {
            if (!cfg.IsProductOnlySyncSideUnit) {
                return base.addMoveBillDetail(db, cfg, erpcfg, indexId, details, BillDate);
            }

            // Without automatic warehouse matching, the method returns this message before writing
            // anything.
            if (!OrderImportUtil.isMatchWarehouse(cfg))
                return "移库单同步必须开启自动匹配仓库";

            // Ids are collected from all lines, so each direction's mappings take one lookup call.
            List<string> warehouseIds = details.Select(s => s.outWareHouseID).ToList();
            List<string> warehouseIdIn = details.Select(s => s.inWareHouseID).ToList();

            //获取出库仓库列表
            List<RaldalinStorageRelations> ktypeList = OrderImportUtil.GetKTypeList(db, cfg, warehouseIds);
            //获取入库仓库列表
            List<RaldalinStorageRelations> ktypeInList = OrderImportUtil.GetKTypeList(db, cfg, warehouseIdIn);

            // Uses this shop's Product implementation through SyncFactory; only its ptype table is
            // read.
            List<PtypeInfo> p = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details).ptype.ToEntitiyList<PtypeInfo>();

            for (int i = 0; i < details.Count; i++)
            {
                string detailSqls = detailSql;

                // No row means the SKU has no mapping; a row with an empty PtypeID has no ERP
                // product behind it.
                PtypeInfo ptype = p.Find(x => x.EcShopSkuID == details[i].skuID);

                if (ptype == null)
                {
                    return "商品：【" + details[i].skuName + "】未设置商品对应关系";
                }
                string ptypeId = ptype.PtypeID;
                if (string.IsNullOrEmpty(ptypeId))
                {
                    return "商品：【" + details[i].skuName + "】未在erp中查询到";
                }

                string ktypeId=OrderImportUtil.GetKType(cfg, erpcfg, ktypeList, details[i].outWareHouseID);
                string ktypeinId= OrderImportUtil.GetKTypeIn(cfg, erpcfg, ktypeInList, details[i].inWareHouseID);

                db.AddInParam("vchcode", indexId);
                db.AddInParam("atypeid", "0000100001");
                db.AddInParam("btypeid", erpcfg.BTypeId);
                db.AddInParam("etypeid", erpcfg.ETypeId);
                // The in warehouse goes into ktypeid and the out warehouse into ktypeid2.
                db.AddInParam("ktypeid", ktypeinId);
                db.AddInParam("ktypeid2", ktypeId);
                db.AddInParam("PtypeId", ptypeId);
                // Each line is posted as one unit priced at the line total, with the real quantity
                // only in SideQty: qty 12 and total 30 give Qty 1, Price 30, total 30 and SideQty
                // 12.
                db.AddInParam("Qty", 1);
                db.AddInParam("discount", 0);
                db.AddInParam("DiscountPrice", details[i].total);
                db.AddInParam("CostTotal", 0);
                db.AddInParam("CostPrice", 0);
                db.AddInParam("Blockno", "");
                db.AddInParam("goodsno", 0);
                db.AddInParam("Price", details[i].total);
                db.AddInParam("total", details[i].total);
                db.AddInParam("Prodate", "");

                //TaxTotal  --含税金额
                //TaxPrice  --含税价格
                //Tax       --税率


                decimal TaxPrice = 0;
                // TaxRate stays 0, so tax is sent as 0, while TaxPrice and Tax_total both carry
                // the line total parsed with a fallback of 0.
                decimal TaxRate = 0;
                decimal price = details[i].price.ToDecimal(0);

                decimal pay = details[i].total.ToDecimal(0);

                TaxPrice = pay;
                db.AddInParam("TaxPrice", TaxPrice);
                db.AddInParam("TaxTotal", 0);
                db.AddInParam("Tax_total", TaxPrice);
                decimal Tax = TaxRate;
                db.AddInParam("tax", Tax / 100);

                db.AddInParam("Comment", "");
                db.AddInParam("date", BillDate.ToString("yyyy-MM-dd"));
                db.AddInParam("usedtype", 1);
                db.AddInParam("period", "0");
                db.AddInParam("discounttotal", details[i].total);
                db.AddInParam("dAssQty", 1);
                db.AddInParam("dAssPrice", details[i].total);
                db.AddInParam("dAssDiscountPrice", details[i].total);
                db.AddInParam("dAssTaxPrice", details[i].total);
                db.AddInParam("dUnitRate", 1);
                db.AddInParam("vchtype", billType);
                db.AddInParam("nCostMode", 0);
                db.AddInParam("unit", 0);
                db.AddInParam("nPstatus", 0);
                db.AddInParam("nYearPeriod", 1);
                db.AddInParam("SideQty", details[i].qty);
                db.AddInParam("pgholqty", 0);
                db.AddInParam("dpgholInqty", 0);
                db.AddInParam("InPrice", details[i].total);
                db.AddInParam("InTotal", details[i].total);

                if (!db.ExecSQL(detailSqls))
                {
                    return "导入同价调拨明细失败【" + details[i].skuName + "】"; 
                }
            }
            return "";
        }
    }
}
