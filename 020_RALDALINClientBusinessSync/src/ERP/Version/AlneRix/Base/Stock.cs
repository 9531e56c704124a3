/*
 * Pages through one shop's stock data in three views: quantities already synced in RaldalinStock,
 * linked goods whose actual ERP quantity differs from the last synced one, and goods holding
 * inventory with no shop link. Each method builds an inner SELECT and wraps it as derived table y,
 * registers it on the passed IDataBase with AddSelect, sets PageSize and reads one page through
 * GetResultToTable, so parameters must be added before that call. Every row reports a single fixed
 * default warehouse numbered '01'. Product number and name filters are bound as %-wrapped LIKE
 * parameters.
 */
using RALDALIN.Client.Business;
using RALDALIN.Client.Business.Sync;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.Extension;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.AlneRix.Base
{
    public class Stock : IStock
    {
        public override List<StockInfo> GetStockAlready(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            System.Text.StringBuilder sbSql = new System.Text.StringBuilder();
            // Starts from this shop's synced stock rows. The link join keeps only rows whose
            // relation has a shop SKU id, and the goods join supplies the id and name, with the id
            // reused as prec.
            sbSql.Append(string.Format(@"select 
                qsk.id,p.id as prec ,p.id as ErpProductNo,p.name as ErpProductName,0 as krec,
                '01' as ErpStorageNo,'默认仓库' as ErpStorageName,qsk.qty as Qty,qsk.createtime,qsk.updatetime
            from {0}RaldalinStock qsk
            LEFT JOIN {1}RaldalinProductRelations qp on qsk.ErpProductID=qp.ErpProductID and qsk.ShopID=qp.shopid
            LEFT JOIN t_base_goods_info p on p.id = qsk.ErpProductID and p.id=qp.ErpProductID
            where qsk.shopid={2} and qp.EcShopSkuID is not NULL", "raldalin_sys_data.", "raldalin_sys_data.", shopID));
            if (!string.IsNullOrWhiteSpace(ErpProductNo))
            {
                // Wrapping the value in % makes LIKE a substring match, so "ab" becomes "%ab%".
                // Null or whitespace-only text adds no condition.
                db.AddInParam("ErpProductNo", "%" + ErpProductNo + "%");
                sbSql.Append(" and p.id like @ErpProductNo");
            }
            if (!string.IsNullOrWhiteSpace(ErpProductName))
            {
                db.AddInParam("ErpProductName", "%" + ErpProductName + "%");
                sbSql.Append(" and p.name like @ErpProductName");

            }
            db.AddSelect("(" + sbSql.ToString() + ") y", "y.id");
            db.PageSize = pageSize;
            int execCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out execCount).ToEntitiyList<StockInfo>();
        }
        public override PageResult<List<StockInfo>> GetActualStockCan(IDataBase db, QueryStockCanParam param)
        {
            int execCount;
            int rowCount;
            string filterSql = "";
            if (!string.IsNullOrEmpty(param.ErpProductNo))
            {
                db.AddInParam("ErpProductNo", "%" + param.ErpProductNo + "%");
                filterSql += " and p.id like @ErpProductNo";
            }
            if (!string.IsNullOrEmpty(param.ErpProductName))
            {
                db.AddInParam("ErpProductName", "%" + param.ErpProductName + "%");
                filterSql += " and p.name like @ErpProductName";
            }


            // Sums existingnum in t_storage_summary per goodsid to get each good's actual
            // quantity, using 0 for a good with no summary rows. A linked good is returned when
            // that total differs from its last synced RaldalinStock quantity or when no synced row
            // exists. For example, summaries of 5 and 3 give 8, so a stored 8 is skipped while a
            // stored 6 or a missing row is returned.
            string strSql = string.Format(@"
            SELECT 
                qp.EcShopSkuID,
                p.id as ErpProductNo,
                p.name as ErpProductName,
                qp.OwnerID,
                '0' as EcShopStorageID,
                '01' as ErpStorageNo,
                '默认仓库' as ErpStorageName,
                IFNULL(gs.Qty,0) as Qty,
                1 as type 
            FROM {0}RaldalinProductRelations qp
            inner JOIN t_base_goods_info p on qp.ErpProductID=p.id
            left join
            (
                SELECT  
                    SUM(`existingnum`) AS `qty`,
                    `goodsid`   AS `goodsid` 
                FROM t_storage_summary 
                GROUP BY goodsid
			) gs on gs.goodsid=p.id
            left join {1}RaldalinStock gsk on gsk.ErpProductID=p.id and gsk.ShopID={2}
            where qp.shopID={3}
            and (gsk.Qty!=IFNULL(gs.qty,0) or gsk.Qty is null)
            {4}
            ", "raldalin_sys_data.", "raldalin_sys_data.", param.shopID, param.shopID, filterSql);


            strSql = string.Format(@"({0}) y", strSql);
            db.PageSize = param.pageSize;
            db.AddSelect(strSql, "y.EcShopSkuID");


            List<StockInfo> result = db.GetResultToTable(param.pageCurrent, out rowCount, out execCount).ToEntitiyList<StockInfo>();
            // pageCount is derived by pageHelper.getPageCount from the total rowCount and the
            // requested page size.
            return new PageResult<List<StockInfo>>()
            {
                data = result,
                pageSize = param.pageSize,
                rowCount = rowCount,
                pageCount = pageHelper.getPageCount(rowCount, param.pageSize)
            };
        }
        public override List<StockInfo> GetStockCanNot(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            System.Text.StringBuilder sbSql = new System.Text.StringBuilder();

            // Reads quantities from the nums column of the inventory table and keeps only goods
            // that have no SKU-linked relation for this shop.
            sbSql.Append(string.Format(@"select 
                p.id as prec,p.id as ErpProductNo,p.name as ErpProductName,0 as krec,
                '01' as ErpStorageNo,'默认仓库' as ErpStorageName,gs.nums as Qty
            from inventory gs 
            LEFT JOIN t_base_goods_info p on p.id = gs.goodsid
            LEFT JOIN {0}RaldalinProductRelations qp on qp.ErpProductID = p.id and qp.shopID={1}
            where qp.EcShopSkuID is NULL", "raldalin_sys_data.", shopID));


            if (!string.IsNullOrWhiteSpace(ErpProductNo))
            {
                db.AddInParam("ErpProductNo", "%" + ErpProductNo + "%");
                sbSql.Append(" and p.id like @ErpProductNo");
            }
            if (!string.IsNullOrWhiteSpace(ErpProductName))
            {
                db.AddInParam("ErpProductName", "%" + ErpProductName + "%");
                sbSql.Append(" and p.name like @ErpProductName");
            }
            db.AddSelect("(" + sbSql.ToString() + ") y", "y.prec");
            db.PageSize = pageSize;
            int execCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out execCount).ToEntitiyList<StockInfo>();
        }
    }
}
