/*
 * Lists ERP stock held for product, size and color combinations in storages that lack a shop
 * mapping, for one shop and one page. The query is built step by step on the shared IDataBase
 * object: page size, joined sources, mapping filter, grouping, output columns and the optional
 * search conditions. Then one page is fetched and mapped to StockInfo objects. This override
 * replaces the FZNET97 query and is otherwise inherited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.ERP.Version.FZ.FZNET97;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZ.FZNET10
{
    public class Stock:FZNET97.Stock
    {
        public override List<StockInfo> GetStockCanNot(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount) {
            List<StockInfo> result = new List<StockInfo>();
            db.PageSize = pageSize;

            // The two relation tables are LEFT JOINed so unmapped rows survive with NULL mapping
            // columns. The product relation matches on product rec, size and color together, so a
            // product mapped for one size still counts as unmapped for another. shopID is an int,
            // so its text is only digits.
            db.AddSelect(@"Goodsstockdetail gsd 
            LEFT JOIN GoodsStocks gs on gsd.OrderId=gs.OrderId
            LEFT JOIN ptype p on p.typeid = gs.ptypeid
            LEFT JOIN stock s on s.typeid = gs.ktypeid
            LEFT JOIN RaldalinProductRelationsDetail qpd on qpd.ErpProductID = p.rec and qpd.ErpSizeId=gsd.SizeId and qpd.ErpColorID=gsd.ColorID and qpd.shopID=" + shopID.ToString() + @"
            LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID = s.rec and qs.shopID=" + shopID.ToString(), "p.rec");

            // A row is kept when either its SKU mapping or its storage mapping is missing, not
            // only when both are.
            db.AddFilter("(qpd.EcShopSkuID is NULL or qs.EcShopStorageID is NULL)");
            // Grouping per product, storage, size and color makes Qty the sum of every stock
            // detail row for that combination. A column added to ColumnNames must be grouped here
            // or be aggregated.
            db.Group = "p.rec,p.usercode,p.fullname,s.rec,s.usercode,s.fullname,gsd.SizeId,gsd.ColorId";
            // isnull turns a missing size or color name into an empty string, so the concatenated
            // name does not become NULL. For example, product "Shirt" with size "M" and no color
            // gives "Shirt M " with a trailing space.
            db.ColumnNames = @"p.rec as prec ,p.usercode as ErpProductNo,
            p.fullname+' '+isnull((select name from [Size] s where s.SizeId=gsd.SizeId),'')+' '+
            isnull((select name from [color] c where c.colorid=gsd.ColorId),'') as ErpProductName,s.rec as Krec,
            s.usercode as ErpStorageNo,s.fullname as ErpStorageName,sum(gsd.Qty) as Qty";

            // Each search field adds a LIKE condition on its product or storage column.
            db.AddWhereByTextBox("p.usercode", ErpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("p.fullname", ErpProductName, QueryOperator.Like);
            db.AddWhereByTextBox("s.usercode", ErpStorageNo, QueryOperator.Like);
            db.AddWhereByTextBox("s.fullname", ErpStorageName, QueryOperator.Like);

            // The page count output is discarded; only rowCount goes back to the caller.
            int count = 0;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out count);
            return dt.ToEntitiyList<StockInfo>();
        }
    }

}
