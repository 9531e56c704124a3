/*
 * Compares a shop's ERP stock with the quantities recorded in RaldalinStock to find what must be
 * pushed to mapped SKU and storage pairs, and lists stock that cannot be pushed because a mapping
 * is missing. The upload query and its paged form share a union. Type 1 rows give changed or
 * unrecorded summed quantities, and type 3 rows give 0 for recorded nonzero quantities whose pair
 * has no storage row left. GetStockCanNot reads the storage table directly and keeps only pairs
 * lacking a product or storage mapping. Each paged method sets page size, source and filters on db
 * before GetResultToTable.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.YY.T1;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Msg.Push;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YY.T1126
{
    /// <summary>
    /// 上传库存
    /// </summary>
    public class Stock : T1.Stock
    {
        /// <summary>
        /// Returns the upload rows for shopID. top caps the result, and 0 means no cap.
        /// </summary>
        public override List<UpdateStockParam> GetAllSkuStock(IDataBase db, int shopID, string StorageTime, int top = 0)
        {
            // top = 20 gives "top 20", which is placed in both union branches, so each branch is
            // limited separately and up to 40 rows can return.
            string topstr = "";
            if (top != 0)
            {
                topstr = "top " + top.ToString();
            }
            // The first branch compares the summed prod_Number1 per storage and full product ID
            // with the recorded Qty. For example, a recorded 5 against a live 8 gives Qty 8 with
            // type 1. The second branch's GROUP BY folds repeated RaldalinStock rows for a SKU,
            // storage and owner into one zeroing row.
            string sql = string.Format(
           @"select {0} 
            qp.EcShopSkuID,qs.EcShopStorageID,qp.OwnerID,gs.prod_Number1 as Qty,1 as type
            from (SELECT stor_ID,ProdFullID,SUM(av.prod_Number1) AS prod_Number1 FROM a_vw_StorProdStorage av GROUP BY stor_ID,ProdFullID) gs
            LEFT JOIN product p on p.s_FullID=gs.ProdFullID 
            LEFT JOIN StorHouse s on s.s_ID=gs.stor_ID
            LEFT JOIN {1}RaldalinProductRelations qp on qp.ErpProductID=p.s_ID and qp.shopID={2}
            LEFT JOIN {3}RaldalinStorageRelations qs on qs.ErpStorageID=s.s_ID and qs.shopID={4}
            LEFT join {5}RaldalinStock gsk  on gsk.ErpProductID=p.s_id and gs.Stor_ID=gsk.ErpStorageID and qs.shopID={6} and  gsk.shopId={7}
            where 
            (gsk.Qty!=gs.Prod_Number1 or gsk.qty is null)
            and qp.EcShopSkuID is not NULL
            and qs.EcShopStorageID is not NULL
            UNION ALL
            SELECT {8} qp.EcShopSkuID,qs.EcShopStorageID,qp.OwnerID,0 as Qty,3 as type FROM {9}RaldalinStock gsk 
            LEFT JOIN Product p on p.s_ID=gsk.ErpProductID  and gsk.shopId={10}
            LEFT JOIN StorHouse s on s.s_ID=gsk.ErpStorageID and gsk.shopId={11}
            LEFT JOIN {12}RaldalinProductRelations qp on qp.ErpProductID=p.s_ID and qp.shopID={13}
            LEFT JOIN {14}RaldalinStorageRelations qs on qs.ErpStorageID=s.s_ID and qs.shopID={15}
            LEFT JOIN storage gs on gs.Prod_ID=p.s_ID and gs.stor_ID=s.s_ID
            where qp.EcShopSkuID is not NULL
            and qs.EcShopStorageID is not NULL
            and gs.Prod_ID is NULL
            and gsk.qty!=0
            GROUP BY qp.EcShopSkuID,qs.EcShopStorageID,qp.OwnerID", topstr, "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID,
            shopID, topstr, "raldalin_sys_data..", shopID, shopID, "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID);
            // The aliases in the query, including Qty and type, are the columns the
            // UpdateStockParam list is built from.
            return db.GetEntityList<UpdateStockParam>(sql);
        }

        /// <summary>
        /// Pairs that can be pushed: the same union with ERP codes and names added and no cap,
        /// wrapped as derived table y so the filters and paging cover both row types.
        /// </summary>
        public override List<StockInfo> GetStockCan(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, string StorageTime, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            string sql = string.Format(
           @"(select 
            qp.EcShopSkuID,p.u_Code as ErpProductNo,p.u_Name as ErpProductName,qp.OwnerID,
            qs.EcShopStorageID,s.u_Code as ErpStorageNo,s.u_Name as ErpStorageName,gs.prod_Number1 as Qty,1 as type 
            from  (SELECT stor_ID,ProdFullID,SUM(av.prod_Number1) AS prod_Number1 FROM a_vw_StorProdStorage av GROUP BY stor_ID,ProdFullID) gs
            LEFT JOIN product p on p.s_FullID=gs.ProdFullID 
            LEFT JOIN StorHouse s on s.s_ID=gs.stor_ID
            LEFT JOIN {0}RaldalinProductRelations qp on qp.ErpProductID=p.s_ID and qp.shopID={1}
            LEFT JOIN {2}RaldalinStorageRelations qs on qs.ErpStorageID=s.s_ID and qs.shopID={3}
            LEFT join {4}RaldalinStock gsk  on gsk.ErpProductID=p.s_ID and gs.Stor_ID=gsk.ErpStorageID and qs.shopID={5} and  gsk.shopId={6}
            where 
            (gsk.Qty!=gs.Prod_Number1 or gsk.qty is null)
            and qp.EcShopSkuID is not NULL
            and qs.EcShopStorageID is not NULL
            UNION ALL
            SELECT qp.EcShopSkuID,p.u_Code as ErpProductNo,p.u_Name as ErpProductName,qp.OwnerID,
            qs.EcShopStorageID,s.u_Code as ErpStorageNo,s.u_Name as ErpStorageName,0 as Qty,3 as type
             FROM {7}RaldalinStock gsk 
            LEFT JOIN Product p on p.s_ID=gsk.ErpProductID  and gsk.shopId={8}
            LEFT JOIN StorHouse s on s.s_ID=gsk.ErpStorageID and gsk.shopId={9}
            LEFT JOIN {10}RaldalinProductRelations qp on qp.ErpProductID=p.s_ID and qp.shopID={11}
            LEFT JOIN {12}RaldalinStorageRelations qs on qs.ErpStorageID=s.s_ID and qs.shopID={13}
            LEFT JOIN storage gs on gs.Prod_ID=p.s_ID and gs.stor_ID=s.s_ID
            where qp.EcShopSkuID is not NULL
            and qs.EcShopStorageID is not NULL
            and gs.Prod_ID is NULL
            and gsk.qty!=0
            GROUP BY qp.EcShopSkuID,p.u_Code,p.u_Name,qs.EcShopStorageID,s.u_Code,s.u_Name,qp.OwnerID) y", "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID,
                         shopID, "raldalin_sys_data..", shopID, shopID, "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID);

            // Page size and the y source must be registered on db before the filters and the final
            // read.
            db.PageSize = pageSize;
            db.AddSelect(sql, "y.EcShopSkuID");
            //商家编码
            db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo, QueryOperator.Like);
            // The Like filters target y's aliased columns rather than the base tables, because
            // only the derived table is visible at this level.
            db.AddWhereByTextBox("y.ErpProductName", ErpProductName, QueryOperator.Like);
            db.AddWhereByTextBox("y.ErpStorageNo", ErpStorageNo, QueryOperator.Like);
            db.AddWhereByTextBox("y.ErpStorageName", ErpStorageName, QueryOperator.Like);
            int pageCount;
            // rowCount gets the filtered total, and pageCount is discarded.
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<StockInfo>();
        }

        /// <summary>
        /// Lists ERP stock that cannot be pushed because the product or the storage has no mapping
        /// for shopID.
        /// </summary>
        public override List<StockInfo> GetStockCanNot(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            db.PageSize = pageSize;
            // Unlike the other queries, this one starts from the storage table joined on Prod_ID
            // rather than the summed view.
            db.AddSelect(@"storage gs 
            LEFT JOIN product p on p.s_ID = gs.Prod_ID
            LEFT JOIN StorHouse s on s.s_ID = gs.stor_ID
            LEFT JOIN raldalin_sys_data..RaldalinProductRelations qp on qp.ErpProductID = p.s_ID and qp.shopID=" + shopID + @"
            LEFT JOIN raldalin_sys_data..RaldalinStorageRelations qs on qs.ErpStorageID = s.s_ID and qs.shopID=" + shopID, "p.s_ID");
            // A pair is kept when either mapping is absent, so a mapped product in an unmapped
            // storage still appears.
            db.AddFilter("(qp.EcShopSkuID is NULL or qs.EcShopStorageID is NULL)");
            // Grouping by product and storage ID, code and name makes one row per pair.
            db.Group = "p.s_ID,p.u_Code,p.u_Name,s.s_ID,s.u_Code,s.u_Name";
            // Qty is the sum of prod_Number1 over the grouped storage rows, so two rows of 3 and 4
            // for one pair show 7.
            db.ColumnNames = @"p.s_ID as prec,p.u_Code as ErpProductNo,p.u_Name as ErpProductName,s.s_ID as krec,
            s.u_Code as ErpStorageNo,s.u_Name as ErpStorageName,sum(gs.prod_Number1) as Qty";

            // With no derived table here, the filters name the base columns p.u_Code, p.u_Name,
            // s.u_Code and s.u_Name.
            db.AddWhereByTextBox("p.u_Code", ErpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("p.u_Name", ErpProductName, QueryOperator.Like);
            db.AddWhereByTextBox("s.u_Code", ErpStorageNo, QueryOperator.Like);
            db.AddWhereByTextBox("s.u_Name", ErpStorageName, QueryOperator.Like);
            int pageCount;
            // Only the requested page is mapped to StockInfo, and rowCount carries the total of
            // unmapped pairs.
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<StockInfo>();
        }
    }
}
