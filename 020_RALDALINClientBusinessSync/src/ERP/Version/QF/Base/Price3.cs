/*
 * Manages which ERP customers a shop tracks sale prices for, and reads those tracked prices back.
 * It lists customers not yet selected, inserts chosen ones into the selection table, and builds
 * one shared price query for both incremental and full reads. Every paged read sets PageSize and
 * passes AddSelect a derived table named y with its sort column before it calls GetResultToTable.
 */
using System;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.SDK;
using RALDALIN.Client.Business.Sync.RALDALIN;
namespace RALDALIN.Client.Business.Sync.ERP.Version.QF.Base
{
    public class Price3 : IPrice3
    {
        public override QueryListResult<BtypeInfo> GetUnPriceTrackBtypeList(IDataBase db, int shopId, int pageIndex, int pageSize, string pareId, string keyword)
        {
            string where = "";
            // An empty parent falls back to "00000", so the list then shows the children of that
            // id.
            if (pareId.IsNullOrEmpty())
                pareId = "00000";

            where = " and ParId = @pareId ";
            db.AddInParam("pareId", pareId);

            // The keyword is matched anywhere in the full name through a parameter, not by
            // splicing it into the SQL.
            if (!keyword.IsNullOrEmpty())
            {
                where += " and fullname like @keyword";
                db.AddInParam("keyword", "%" + keyword + "%");
            }
            // Customers already selected for this shop are left out, as are deleted, unit-type,
            // stopped-sale rows and ids not starting with '0'. The shopId is formatted straight
            // into the text, while the parent and keyword go in as parameters.
            string sql = string.Format(@"select typeid BtypeID,parid ParID,soncount Soncount,usercode BUserCode,fullname BFullName 
                        from btype a 
                        where not exists(select erpCustomerId from RaldalinCustomerPriceTrackSelect where a.typeid=erpCustomerId and shopId = {0}) 
                        {1} 
                        and a.deleted=0 and a.ifUnitType<>1 and left(a.typeid,1)='0' and a.StopSale=0
        ", shopId, where);

            int _count = 0; int _pageCount = 0;
            db.PageSize = pageSize;
            // The query is wrapped as derived table y and paged in BtypeID order.
            db.AddSelect("(" + sql + ")y", "y.BtypeID");
            var dt = db.GetResultToTable(pageIndex, out _count, out _pageCount);
            return new QueryListResult<BtypeInfo>
            {
                list = dt.ToEntitiyList<BtypeInfo>(),
                count = _count,
                pagecount = _pageCount,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }

        public override bool AddSyncCustomerPriceTrack(IDataBase db, int shopId, string bIds)
        {
            // Wrapping both the list and each typeid in commas matches whole ids only. For
            // example, "001,00203" becomes ",001,00203,", which contains ",001," but not ",002,".
            string sql = @"insert into RaldalinCustomerPriceTrackSelect (erpCustomerId, erpCustomerNo, ErpCustomerName, shopId) 
                select typeid, usercode, fullname,{0} from btype where CHARINDEX(',' + typeid + ',', ',' + '{1}' + ',') > 0";
            // A null list is treated as empty. Quotes are doubled so the list stays inside the SQL
            // string literal.
            sql = string.Format(sql, shopId, (bIds ?? string.Empty).Replace("'", "''"));
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// The same shopID fills {0}, {1} and {3}. The time is formatted as a number and compared
        /// against RaldalinUpdateTime.
        /// </summary>
        public virtual StringBuilder GetPriceTrackSQL(RaldalinConfig cfg, long priceTraceTime = 0)
        {
            // A customer qualifies if its own typeid is selected, or if a selected id is the
            // leading part of its ParId. For example, selecting "00001" includes a customer whose
            // ParId is "0000100002", because LEFT returns "00001". The inner joins keep only
            // prices whose customer and product both have relations for the shop.
            return new StringBuilder(string.Format(@"
               select a.Price as Price,a.brec as ErpBtypeId,c.ErpBtypeName as ErpBtypeName,a.prec as ErpProductID,d.ErpProductName as ErpProductName,
                c.EcShopStoreID as storeId,d.EcShopSkuID as skuId,d.OwnerID as SkuOwnerId,
                d.EcShopProductID as ProductID,c.ErpBtypeName as storeName,
                convert(bigint,a.RaldalinUpdateTime) UpdateTime,d.unit as ErpUnit,d.EcShopSkuNo,d.EcShopSkuName,p.UserCode as ErpProductNo
                from 
                TrackSalePrice a
                inner join ptype p on a.prec=p.rec
                inner join btype b on a.brec=b.rec
                inner join RaldalinCustomerRelations c on a.brec=c.ErpBtypeID and c.shopId={0}
                inner join RaldalinProductRelations  d on a.prec=d.ErpProductID and d.shopId={1}
                where 1=1 and a.RaldalinUpdateTime>{2}
                and EXISTS(  select ID from RaldalinCustomerPriceTrackSelect where ( erpCustomerId=b.typeId or erpCustomerId=LEFT(b.ParId,len(erpCustomerId)) ) and shopId={3}) ", cfg.shopID, cfg.shopID, priceTraceTime, cfg.shopID));
        }

        public override QueryListResult<RaldalinPriceTrace> GetPriceTrack(IDataBase db, string keyword, RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            // Incremental read: only prices whose RaldalinUpdateTime is later than the newest trace
            // time already stored for this shop are returned.
            var priceTraceTime = new RaldalinPriceTraceDal().GetPriceTraceMaxTime(db, cfg.shopID);
            StringBuilder builder = GetPriceTrackSQL(cfg, priceTraceTime);
            if (!string.IsNullOrEmpty(keyword))
            {
                // This is appended after the base filter, so it narrows the result with AND.
                builder.Append(" and(d.ErpProductName like @keyword or c.ErpBtypeName like @keyword)");
                db.AddInParam("keyword", "%" + keyword + "%");
            }
            int dataCount = 0;
            int pageCount = 0;

            db.ColumnNames = "*";
            db.PageSize = pageSize;
            // Pages are ordered by UpdateTime over the wrapped query.
            db.AddSelect(string.Format("({0})y ", builder), "y.UpdateTime");
            var dt = db.GetResultToTable(pageCurrent, out dataCount, out pageCount);

            return new QueryListResult<RaldalinPriceTrace>
            {
                list = dt.ToEntitiyList<RaldalinPriceTrace>(),
                pagesize = pageSize,
                count = dataCount,
                pagecount = pageCount
            };
        }

        public override QueryListResult<RaldalinPriceTrace> GetFullPriceTrack(IDataBase db, RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            // A time of 0 ignores the stored trace time, so every tracked price with a positive
            // update time is returned. No keyword filter is applied here.
            StringBuilder builder = GetPriceTrackSQL(cfg, 0);
            int dataCount = 0;
            int pageCount = 0;

            db.ColumnNames = "*";
            db.PageSize = pageSize;
            db.AddSelect(string.Format("({0})y ", builder), "y.UpdateTime");
            var dt = db.GetResultToTable(pageCurrent, out dataCount, out pageCount);

            return new QueryListResult<RaldalinPriceTrace>
            {
                list = dt.ToEntitiyList<RaldalinPriceTrace>(),
                pagesize = pageSize,
                count = dataCount,
                pagecount = pageCount
            };
        }
    }
}
