/*
 * Lists stock that lacks a link to the shop's online listings: a paged query sums quantity per
 * product, storage, size and colour, keeping rows whose product variant or storage has no relation
 * row for this shop. Paging, joins, filter, grouping and columns are set on the passed database
 * object before the result is fetched as StockInfo entities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MY.V31
{
    public class Stock : ERP.Version.FZ.FZNET10.Stock
    {
        public override List<StockInfo> GetStockCanNot(IDataBase db, string ErpProductNo, string ErpProductName,
            string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<StockInfo> model = new List<StockInfo>();

            db.PageSize = pageSize;
            // The shop ID sits inside both relation joins, so a relation that belongs to another
            // shop still counts as missing.
            db.AddSelect("Goodsstockdetail gsd \r\n            LEFT JOIN GoodsStocks gs on gsd.OrderId=gs.OrderId\r\n            LEFT JOIN ptype p on p.typeid = gs.ptypeid\r\n            LEFT JOIN stock s on s.typeid = gs.ktypeid\r\n            LEFT JOIN RaldalinProductRelationsDetail qpd on qpd.ErpProductID = p.rec and qpd.ErpSizeId=gsd.SizeId and qpd.ErpColorID=gsd.ColorID and qpd.shopID=" + shopID + "\r\n            LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID = s.rec and qs.shopID=" + shopID, "p.rec");
            // A row is kept when either relation is missing, not only both.
            db.AddFilter("(qpd.EcShopSkuID is NULL or qs.EcShopStorageID is NULL)");
            db.Group = "p.rec,p.usercode,p.fullname,s.rec,s.usercode,s.fullname,gsd.SizeId,gsd.ColorId";
            // The product name joins full name, size and colour, with missing names becoming
            // empty.
            db.ColumnNames = @"p.rec as prec ,p.usercode as ErpProductNo,
            p.fullname+' '+isnull((select name from [Size] s where s.SizeId=gsd.SizeId),'')+' '+
            isnull((select name from [color] c where c.colorid=gsd.ColorId),'') as ErpProductName,s.rec as Krec,
            s.usercode as ErpStorageNo,s.fullname as ErpStorageName,sum(gsd.Qty) as Qty";
            db.AddWhereByTextBox("p.usercode", ErpProductNo);
            db.AddWhereByTextBox("p.fullname", ErpProductName);
            db.AddWhereByTextBox("s.usercode", ErpStorageNo);
            db.AddWhereByTextBox("s.fullname", ErpStorageName);


            int pCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out pCount).ToEntitiyList<StockInfo>();
        }

    }
}
