/*
 * Builds two paged price-trace listings for this ERP version. The first holds head-office sale
 * prices per customer and shop SKU that are new or changed since the last stored trace. The second
 * holds stored traces whose price has vanished from the ERP. Both read the head-office BranchID,
 * splice it and the shop id into SQL text, and pass that text to the db paging helper, which
 * returns one page plus the record and page counts.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.FZ.S_II_topPlus88;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZ.FZNET97
{
    /// <summary>
    /// 返利价格方案同步
    /// </summary>
    public class Price : ERP.Version.FZ.S_II_topPlus88.Price
    {
        public override QueryListResult<RaldalinPriceTrace> GetPriceTrack(IDataBase db, string keyword, RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            db.AddInParam("sid", cfg.Srec);
            // Only the first branch flagged zongbu=1 is used, so PriceTrace rows of other branches
            // never appear in either listing.
            string Branchid = db.GetString("select top 1 BranchID from Branch where zongbu=1");
            string searchDate = "";
            //获取最大更新时间
            long updateTime = new RaldalinPriceTraceDal().GetPriceTraceMaxTime(db, cfg.shopID);
            if (!string.IsNullOrEmpty(keyword))
            {
                // The keyword matches a substring of either the product or the customer full name,
                // and it goes through the @keyword parameter rather than the SQL text.
                searchDate = " and (p.fullname like '%'+@keyword+'%' or b.fullname like '%'+@keyword+'%' )";
                db.AddInParam("keyword", keyword);
            }
            // Each ERP price row is expanded to every SKU of its product through
            // RaldalinProductRelationsDetail, and colour and size names are appended to the
            // product name, with a missing one counted as empty. The id column holds the existing
            // trace id, or 0 when there is none, so callers can tell inserts from updates.
            // Example: with a watermark of 100, a row stamped 90 comes back with id 0 if its SKU
            // and customer have no trace yet, and is left out if they do.
            string sql = string.Format(@"
              select a.ErpBtypeId,a.Price,a.ErpBtypeName,a.ErpProductID,a.ErpProductNo,a.storeId,a.storeName,a.UpdateTime,a.ErpUnit,
                 (a.ErpProductName+iSNULL(d.ErpColorName,'')+ISNULL(d.ErpSizeName,'')) as ErpProductName,
				d.EcShopSkuID as skuId,d.OwnerID as SkuOwnerId,
                d.EcShopProductID as ProductID,d.shopId,a.EcShopSkuNo,a.EcShopSkuName,
				isnull(( select top 1 Id from RaldalinPriceTrace where skuId=d.EcShopSkuID and ErpBtypeId=a.ErpBtypeId and shopId={0} ),0) as id
              from ( 
                    select 
                    a.SalePrice as Price,b.Rec as ErpBtypeId,b.FullName as ErpBtypeName,p.Rec as ErpProductID,p.usercode as ErpProductNo,p.Unit1 as ErpUnit,
                    P.FullName as ErpProductName,c.EcShopStoreID as storeId,b.FullName as storeName,convert(bigint,a.RaldalinUpdateTime) UpdateTime,
                    d.EcShopSkuNo,d.EcShopSkuName
                    from 
                    PriceTrace a
                    inner join ptype p on a.PtypeID=p.typeId
                    inner join btype b on a.BtypeID=b.typeId
                    inner join RaldalinCustomerRelations c on b.Rec=c.ErpBtypeID and c.shopId={1}
                    inner join RaldalinProductRelations  d on p.rec=d.ErpProductID and d.shopId={2}
                    where b.Rec=c.ErpBtypeID and a.SaleDate IS NOT NULL and a.BranchID='{3}'
                    {4}
                ) a
                INNER JOIN RaldalinProductRelationsDetail  d on a.ErpProductID=d.ErpProductID and d.shopId={5}
                where a.ErpProductID=d.ErpProductID  and d.shopId={6}
               and ( a.UpdateTime>{7}
                    or NOT EXISTS( select Id from RaldalinPriceTrace where skuId=d.EcShopSkuID and ErpBtypeId=a.ErpBtypeId  and shopId={8})
                )", cfg.shopID, cfg.shopID, cfg.shopID, Branchid, searchDate, cfg.shopID, cfg.shopID, updateTime, cfg.shopID);
            int recordCount = 0;
            int pageCount = 0;
            db.ColumnNames = "*";
            // Sorting and paging run on the wrapped query y, so the column names set here must be
            // aliases from its select list.
            db.AddSelect("(" + sql + ")y ", "y.ErpProductID");//分页必须要转为临时表，否则无法导出
            db.SortColumnNames = "ErpProductID asc";
            db.PageSize = pageSize;
            var dt = db.GetResultToTable(pageCurrent, out recordCount, out pageCount);
            return new QueryListResult<RaldalinPriceTrace>
            {
                list = dt.ToEntitiyList<RaldalinPriceTrace>(),
                pagesize = pageSize, count = recordCount, pagecount = pageCount
            };
        }

        /// <summary>
        /// Lists the shop's stored traces whose product and customer pair no longer has a
        /// PriceTrace row in the head-office branch, so the shop side can drop them.
        /// </summary>
        public override QueryListResult<RaldalinPriceTrace> GetDeletePriceTrack(IDataBase db, string keyword, RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            db.AddInParam("sid", cfg.Srec);
            string Branchid = db.GetString("select top 1 BranchID from Branch where zongbu=1");
            string searchDate = "";
            if (!string.IsNullOrEmpty(keyword))
            {
                searchDate = " and (p.fullname like '%'+@keyword+'%' or b.fullname like '%'+@keyword+'%')";
                db.AddInParam("keyword", keyword);
            }
            int recordCount = 0;
            int pageCount = 0;
            // Price and UpdateTime are fixed at -1 to mark each row as a deletion. The where
            // clause requires a btype and a ptype match, so a trace whose customer or product
            // record is gone is not listed. SKU owner and product id stay null when no detail row
            // matches. No time watermark applies here.
            string sql = string.Format(@"
            ----同步删除
                select -1 as Price,raldalin.ErpBtypeId,raldalin.ErpBtypeName,raldalin.ErpProductID,raldalin.ErpProductName,
                 raldalin.storeId,raldalin.SkuId,d.OwnerID as SkuOwnerId, d.EcShopProductID as ProductID,b.FullName as storeName,
                  -1 as UpdateTime
                   from RaldalinPriceTrace raldalin
                    left join btype b on b.Rec=raldalin.ErpBtypeId and raldalin.shopId={0}      
                    left join ptype p on p.Rec=raldalin.ErpProductID and raldalin.shopId={1}      
                    left join RaldalinCustomerRelations c on b.Rec=c.ErpBtypeID and c.shopId={2}
                    left join RaldalinProductRelationsDetail  d on p.Rec=d.ErpProductID and raldalin.skuId=d.EcShopSkuID and d.shopId={3}
                  where   		 
                   b.Rec=raldalin.ErpBtypeId and p.Rec=raldalin.ErpProductID
		          and NOT EXISTS(
                      select SalePrice from PriceTrace where PtypeID=p.typeId and BtypeID=b.typeid and BranchID='{4}'
                  )
                 {5}", cfg.shopID, cfg.shopID, cfg.shopID, cfg.shopID, Branchid, searchDate);
            db.ColumnNames = "*";
            db.AddSelect("(" + sql + ")y ", "y.ErpProductID");//分页必须要转为临时表，否则无法导出
            db.SortColumnNames = "ErpProductID asc";
            db.PageSize = pageSize;
            var dt = db.GetResultToTable(pageCurrent, out recordCount, out pageCount);
            return new QueryListResult<RaldalinPriceTrace>
            {
                list = dt.ToEntitiyList<RaldalinPriceTrace>(),
                pagesize = pageSize, count = recordCount, pagecount = pageCount
            };
        }
    }
}
