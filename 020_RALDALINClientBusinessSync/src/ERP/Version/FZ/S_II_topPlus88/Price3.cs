/*
 * Picks ERP customers for price tracking and reads the price records to sync for them.
 * AddSyncCustomerPriceTrack copies chosen btype rows into RaldalinCustomerPriceTrackSelect for a
 * shop. GetUnPriceTrackBtypeList pages through the customers under one parent that are not chosen
 * yet. GetPriceTrack reads PriceTrace rows only for chosen customers or their descendants. Each
 * query method sets parameters and paging on the passed IDataBase before calling GetResultToTable,
 * so that one db object carries the state from AddInParam to the result.
 */
using System;
using System.Data;
using System.Linq;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZ.S_II_topPlus88
{      
    public class Price3 : IPrice3
    {
        public override bool AddSyncCustomerPriceTrack(IDataBase db, int shopId, string bIds)
        {
            // Both sides are wrapped in commas so only whole list entries match: with bIds
            // "0001,0002" the list becomes ",0001,0002," and typeid 0002 matches as ",0002,",
            // while 00021 does not.
            var sql = @"insert into RaldalinCustomerPriceTrackSelect (erpCustomerId, erpCustomerNo, ErpCustomerName, shopId) 
                select typeid, usercode, fullname,{0} from btype where CHARINDEX(',' + typeid + ',', ',' + '{1}' + ',') > 0";

            // Single quotes in the list are doubled so the value stays inside the SQL string
            // literal; a null list becomes empty and matches no row.
            sql = string.Format(sql, shopId, (bIds ?? "").Replace("'", "''"));

            return db.ExecSQL(sql);

        }      

        public override QueryListResult<RaldalinPriceTrace> GetPriceTrack(IDataBase db, string keyword, RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            // The returned value is the threshold compared with UpdateTime below; rows newer than
            // it, or with no trace row yet, are returned.
            long maxSaleDate = new RaldalinPriceTraceDal().GetPriceTraceMaxTime(db,cfg.shopID);

            string keywordTerm = "";
            // The keyword is passed as a parameter and wrapped in '%' inside SQL, so it matches
            // product or customer names containing it.
            if (!string.IsNullOrEmpty(keyword)) {
                keywordTerm = " and (p.fullname like '%'+@keyword+'%' or b.fullname like '%'+@keyword+'%')";                
                db.AddInParam("keyword", keyword);
            }

            // A customer qualifies if it was chosen itself or if a chosen id is a prefix of its
            // ParId, e.g. chosen "00001" covers a customer whose ParId starts with "00001".
            string existTerm = string.Format(@" and exists(
                                 select ID from RaldalinCustomerPriceTrackSelect where (erpCustomerId = b.typeid or erpCustomerId = LEFT(b.ParId, len(erpCustomerId)) ) and shopId = {0}
                                )", cfg.shopID);


            //加载待同步商品价格信息 20190522 修改
            var query = string.Format(@"select a.ErpBtypeId,a.Price,a.ErpBtypeName,a.ErpProductID,a.storeId,a.storeName,a.UpdateTime,a.ErpUnit,
                 (a.ErpProductName+iSNULL(d.ErpColorName,'')+ISNULL(d.ErpSizeName,'')) as ErpProductName,
				d.EcShopSkuID as skuId,d.OwnerID as SkuOwnerId,
                d.EcShopProductID as ProductID,d.shopId,
				isnull(( select top 1 Id from RaldalinPriceTrace where skuId=d.EcShopSkuID and ErpBtypeId=a.ErpBtypeId and shopId={0} ),0) as id
              from ( 
                    select 
                    a.SalePrice as Price,b.Rec as ErpBtypeId,b.FullName as ErpBtypeName,p.Rec as ErpProductID,p.Unit1 as ErpUnit,
                    P.FullName as ErpProductName,c.EcShopStoreID as storeId,b.FullName as storeName,convert(bigint,a.RaldalinUpdateTime) UpdateTime
                    from 
                    PriceTrace a
                    left join ptype p on a.PtypeID=p.typeId
                    left join btype b on a.BtypeID=b.typeId
                    left join RaldalinCustomerRelations c on b.Rec=c.ErpBtypeID and c.shopId={1}
                    where b.Rec=c.ErpBtypeID and a.SaleDate IS NOT NULL 
                    {2}
                    {3}
                ) a
                INNER JOIN RaldalinProductRelationsDetail  d on a.ErpProductID=d.ErpProductID and d.shopId={4}
                where a.ErpProductID=d.ErpProductID  and d.shopId={5}
               and ( a.UpdateTime>{6}
                    or NOT EXISTS( select Id from RaldalinPriceTrace where skuId=d.EcShopSkuID and ErpBtypeId=a.ErpBtypeId  and shopId={7})
                )", cfg.shopID, cfg.shopID, keywordTerm, existTerm, cfg.shopID, cfg.shopID, maxSaleDate, cfg.shopID);

            int count = 0;
            int pageCount = 0;
            db.ColumnNames = "*";
            // Each row carries the existing RaldalinPriceTrace id for its sku, customer and shop,
            // or 0 when none exists yet.
            db.AddSelect("(" + query + ")y ", "y.ErpProductID");
            // Sorting by Id puts the rows with no trace row yet (id 0) first.
            db.SortColumnNames = "Id asc";
            db.PageSize = pageSize;
            System.Data.DataTable t = db.GetResultToTable(pageCurrent, out count, out pageCount);
            var lists = t.ToEntitiyList<RaldalinPriceTrace>();
            return new QueryListResult<RaldalinPriceTrace>() { list = lists, pagesize = pageSize, count = count, pagecount = pageCount };
        }

        public override QueryListResult<BtypeInfo> GetUnPriceTrackBtypeList(IDataBase db, int shopId, int pageIndex, int pageSize, string pareId, string keyword)
        {
            string term = "";
            // An empty parent id falls back to "00000", so the first call lists the children of
            // that parent.
            if (pareId.IsNullOrEmpty())
            {
                pareId = "00000";
            }
            term = " and ParId = @pareId ";
            db.AddInParam("pareId", pareId);
            if (!keyword.IsNullOrEmpty())
            {
                term = term + " and fullname like '%' + @keyword + '%'";
                db.AddInParam("keyword", keyword);
            }

            // Only undeleted btype rows with usertype 2 are listed, and customers already chosen
            // for this shop are left out, so a customer is offered only until
            // AddSyncCustomerPriceTrack stores it.
            string sql = string.Format(@"select typeid BtypeID,parid ParID,soncount Soncount,usercode BUserCode,fullname BFullName 
                        from btype a 
                        where  usertype=2 AND a.Deleted=0
                        and not exists(select erpCustomerId from RaldalinCustomerPriceTrackSelect where a.typeid=erpCustomerId and shopId = {0}) {1} ", shopId, term);
            int count = 0;
            int pagecount = 0;
            db.PageSize = pageSize;
            db.AddSelect("(" + sql + ")y", "y.BtypeID");
            DataTable t = db.GetResultToTable(pageIndex, out count, out pagecount);
            // Unlike GetPriceTrack, this result also returns the page index that was requested.
            return new QueryListResult<BtypeInfo>() { list = t.ToEntitiyList<BtypeInfo>(), count = count, pagecount = pagecount, pageindex=pageIndex, pagesize = pageSize };
        }
    }
}
