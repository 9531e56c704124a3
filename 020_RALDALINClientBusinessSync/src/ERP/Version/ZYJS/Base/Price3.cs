/*
 * Manages price tracking for one shop against an ERP database. It records which customer classes
 * are selected for tracking, pages through customers not yet selected, and pages through sale
 * price history rows whose price is new or differs from the tracked one. Each method builds SQL
 * text and runs it through the given IDataBase. The two list methods first add named parameters to
 * db, then set PageSize and AddSelect, and read with GetResultToTable, so all of this must happen
 * on the same db before the read.
 */
using System;
using System.Data;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.SDK;

namespace RALDALIN.Client.Business.Sync.ERP.Version.ZYJS.Base
{
    public class Price3 : IPrice3
    {
        public override bool AddSyncCustomerPriceTrack(IDataBase db, int shopId, string bIds)
        {
            // Adds one row per Clients row whose class_id is a whole token of the comma-separated
            // bIds; wrapping both sides in commas stops partial matches, e.g. bIds "01,0102"
            // matches class_id "01" but not "010".
            string strSql = @"insert into RaldalinCustomerPriceTrackSelect (erpCustomerId, erpCustomerNo, ErpCustomerName, shopId) 
                select class_id, serial_number, name,{0} from Clients where CHARINDEX(',' + class_id + ',', ',' + '{1}' + ',') > 0";
            // A null bIds becomes an empty list, and single quotes are doubled so the list stays
            // inside the SQL string literal; shopId is an int, so it is formatted in directly.
            strSql = string.Format(strSql, shopId, (bIds ?? "").Replace("'", "''"));

            return db.ExecSQL(strSql);
        }

        public override QueryListResult<RaldalinPriceTrace> GetPriceTrack(IDataBase db, string keyword, RaldalinConfig cfg, int pageCurrent, int pageSize)
        {

            // Parameters added to db build up and are passed along on the later GetResultToTable
            // call.
            db.AddInParam("sid", cfg.Srec);
            new RaldalinPriceTraceDal().GetPriceTraceMaxTime(db, cfg.shopID);
            //搜刮框搜索
            string wherestr = "";
            if (!string.IsNullOrEmpty(keyword))
            {
                // The keyword is matched against product or customer name as a bound parameter,
                // not as SQL text.
                wherestr = " and (p.name like '%'+@keyword+'%' or b.name like '%'+@keyword+'%')";
                db.AddInParam("keyword", keyword);
            }
            // Keeps history rows whose customer and product both map to a store and SKU for this
            // shop and that use one of the product's four units. The price must be untracked or
            // differ from the tracked price, and rows tracked as -1 to -4 are skipped. The
            // customer counts as selected if its class_id equals a selected id or its parent_id
            // starts with one, e.g. a selected "01" covers parent_id "0102".
            string sqlPrice = string.Format(@"
                --更新价格列表
                select a.salePrice as Price,b.client_id as ErpBtypeId,b.Name as ErpBtypeName,p.product_id as ErpProductID,
                     P.Name as ErpProductName,c.EcShopStoreID as storeId,d.EcShopSkuID as skuId,d.OwnerID as SkuOwnerId,
                     d.EcShopProductID as ProductID,b.Name as storeName,a.unit_id as ErpUnitId,pu.name as ErpUnit 
                from 
                salepricehis a
                left join Clients b on a.c_id=b.client_id
                left join Products p on a.P_ID=p.product_id
                left join RaldalinCustomerRelations c on b.client_id=c.ErpBtypeID and c.shopId={0}
                left join RaldalinProductRelations  d on p.product_id=d.ErpProductID and d.shopId={1}
                left JOIN Unit pu ON a.unit_id = pu.unit_id
                left join RaldalinPriceTrace raldalin on raldalin.ErpBtypeId=b.client_id and raldalin.ErpProductID=p.product_id and raldalin.ShopID={2} 
                        and c.EcShopStoreID=raldalin.storeId AND raldalin.ErpUnitId=a.unit_id
                where  b.client_id is not null and p.product_id is not NULL
                and d.EcShopSkuID is not null and c.EcShopStoreID is  not null 
                and (a.unit_id=p.unit1_id OR a.unit_id=p.unit2_id OR a.unit_id=p.unit3_id OR a.unit_id=p.unit4_id) 
                and (
                       (raldalin.Price!=a.SalePrice and raldalin.Price not in ('-1','-2','-3','-4')) 
                        or raldalin.Price is null
                     )
                and  EXISTS(  select ID from RaldalinCustomerPriceTrackSelect where ( erpCustomerId=b.class_id or erpCustomerId=LEFT(b.parent_id,len(erpCustomerId)) ) and shopId={3})
                {4}",
                 cfg.shopID,
                 cfg.shopID,
                 cfg.shopID,
                 cfg.shopID,
                 wherestr);

            int lngCount = 0;
            int pageCount = 0;


            db.ColumnNames = "*";
            // Wraps the query as the derived table y so the paging layer can page it on
            // y.ErpProductID.
            db.AddSelect("(" + sqlPrice + ")y ", "y.ErpProductID");
            db.PageSize = pageSize;
            DataTable dt = db.GetResultToTable(pageCurrent, out lngCount, out pageCount);
            return new QueryListResult<RaldalinPriceTrace>()
            {
                list = dt.ToEntitiyList<RaldalinPriceTrace>(),
                pagesize = pageSize,
                count = lngCount,
                pagecount = pageCount
            };
        }

        public override QueryListResult<BtypeInfo> GetUnPriceTrackBtypeList(IDataBase db, int shopId
            , int pageIndex, int pageSize, string pareId, string keyword)
        {
            string strWhere = "";
            // An empty parent id falls back to "000000".
            if (pareId.IsNullOrEmpty())
            {
                pareId = "000000";
            }
            // The parent filter is always applied, so only direct children of one parent are
            // listed.
            strWhere = " and parent_id = @pareId ";
            db.AddInParam("pareId", pareId);

            if (!keyword.IsNullOrEmpty())
            {
                strWhere += " and name like '%'+@keyword+'%'";
                db.AddInParam("keyword", keyword);
            }

            // Leaves out deleted clients, any csflag other than 0 or 2, and classes already
            // selected for this shop, so classes added by AddSyncCustomerPriceTrack drop out of
            // this list.
            string strSql = string.Format(@"select client_id Brec, class_id BtypeID,parent_id ParID,child_count Soncount,serial_number BUserCode,name BFullName 
                        from Clients b 
                        where b.deleted=0 and (b.csflag=0 or b.csflag=2) and
                        not exists(select erpCustomerId from RaldalinCustomerPriceTrackSelect where b.class_id=erpCustomerId and shopId = {0}) {1} ",
                        shopId, strWhere);
            int lngCount = 0;
            int pageCount = 0;
            db.PageSize = pageSize;
            db.AddSelect("(" + strSql + ")y"
            , "y.BtypeID");
            DataTable dt = db.GetResultToTable(pageIndex, out lngCount, out pageCount);
            // Unlike GetPriceTrack, this result also carries pageindex.
            return new QueryListResult<BtypeInfo>()
            {
                list = dt.ToEntitiyList<BtypeInfo>(),
                count = lngCount,
                pagecount = pageCount,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }
    }
}
