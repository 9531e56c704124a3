/*
 * Serves price-agreement sync for one shop against the ERP tables. GetUnPriceTrackBtypeList pages
 * customers (btype) not yet chosen for tracking, and AddSyncCustomerPriceTrack records chosen ones
 * in RaldalinCustomerPriceTrackSelect. The two track queries then page agreement rows for those
 * customers. The selection table is the shared state: an added customer drops out of the first
 * list and becomes eligible in both track queries. Each paged method sets db.PageSize, wraps its
 * SQL as a derived table "y" with an order column in db.AddSelect, adds parameters, then calls
 * db.GetResultToTable for one page, so that call order on db matters.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.RALDALIN;
using System.Data;
using RALDALIN.Client.Infrastructure.Extension;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SP.V132
{
    public   class Price3:Interface.IPrice3
    {

        /// <summary>
        /// Pages non-deleted, non-stopped customers directly under parent pareId that have no
        /// selection row for shopId; a null or empty pareId falls back to the fixed parent id
        /// "00000".
        /// </summary>
        public override  QueryListResult<BtypeInfo> GetUnPriceTrackBtypeList(IDataBase db, int shopId, int pageIndex, int pageSize, string pareId, string keyword)
        {
            var where = "";
            if (pareId.IsNullOrEmpty())
            {
                pareId = "00000";
            }
            where = " and ParId = @pareId ";
            if (!keyword.IsNullOrEmpty())
            {
                where += " and bfullname like '%'+@keyword+'%'";
            }
            // Only the int shopId and the fixed where text are formatted into the SQL, while
            // pareId and keyword travel as @ parameters.
            var selectSql = string.Format(@"select btypeid BtypeID,parid ParID,soncount Soncount,busercode BUserCode,bfullname BFullName 
                                from btype a 
                                WHERE a.deleted=0 AND a.isStop=0
                               and not exists(select erpCustomerId from RaldalinCustomerPriceTrackSelect where a.btypeid=erpCustomerId and shopId = {0}) {1} ", shopId, where);

            int currentpageindex;
            int count;
            db.PageSize = pageSize;
            // Rows are paged in y.BtypeID order.
            db.AddSelect("(" + selectSql + ")y", "y.BtypeID");
            db.AddInParam("pareId", pareId);
            // @keyword appears in the SQL only when the keyword clause was added, so the parameter
            // is added under the same test.
            if (!keyword.IsNullOrEmpty())
            {
                db.AddInParam("keyword", keyword);
            }


            DataTable dt = db.GetResultToTable(pageIndex, out currentpageindex, out count);
            return new QueryListResult<BtypeInfo>()
            {
                list = dt.ToEntitiyList<BtypeInfo>(),
                count = currentpageindex,
                pagecount = count,
                pageindex = pageIndex,
                pagesize = pageSize,
            };
        }
        /// <summary>
        /// Adds one selection row for each btype whose btypeid is listed in the comma-separated
        /// bIds. Wrapping both sides in commas keeps matches whole: for bIds "001,00102" the search
        /// text is ",001,00102,", which contains ",001," and ",00102," but not ",0010,".
        /// </summary>
        public override bool AddSyncCustomerPriceTrack(IDataBase db, int shopId, string bIds)
        {

            string selectsql = @"insert into RaldalinCustomerPriceTrackSelect (erpCustomerId, erpCustomerNo, ErpCustomerName, shopId) 
 select btypeid, busercode, bfullname,{0} from btype where CHARINDEX(',' + btypeid + ',', ',' + '{1}' + ',') > 0";
            // A null bIds becomes an empty list, and single quotes are doubled so the text stays
            // one SQL string literal.
            selectsql = string.Format(selectsql, shopId, (bIds ?? "").Replace("'", "''"));

       
            return db.ExecSQL(selectsql);
        }

        /// <summary>
        /// 获取上次同步时间后产生的报价单
        /// </summary>
        /// <param name="db">数据访问</param>     
        public override  QueryListResult<RaldalinPriceTrace> GetPriceTrack(IDataBase db, string keyword, RaldalinConfig cfg,
            int pageCurrent = 1, int pageSize = 10)
        {
            string strkeyword = "";

            if (!string.IsNullOrEmpty(keyword))
            {
                strkeyword = " and(P.PFullName like '%'+@keyword+'%' or b.bFullName like '%'+@keyword+'%')";
            }

            // Only price-follow rows with RaldalinUpdateTime above the shop's largest synced time
            // are returned, so each run picks up changes made since the last one.
            long pricetracemaxtime = new RaldalinPriceTraceDal().GetPriceTraceMaxTime(db, cfg.shopID);
            // The EXISTS test accepts a customer selected directly or through an ancestor, by
            // comparing erpCustomerId with the same-length prefix of ParId. For example, a
            // selected "00001" matches a customer whose ParId is "0000100002". The left joins
            // leave storeId, skuId and unit fields null when no relation or unit row exists.
            string Sql = string.Format(@"
               select a.Price as Price,b.brec as ErpBtypeId,b.bFullName as ErpBtypeName,p.prec as ErpProductID,P.PFullName as ErpProductName,
                c.EcShopStoreID as storeId,d.EcShopSkuID as skuId,d.OwnerID as SkuOwnerId,
                d.EcShopProductID as ProductID,b.bFullName as storeName,pu.Unit1 as erpunit,pu.Ordid as erpunitId,
                convert(bigint,a.RaldalinUpdateTime) UpdateTime
                from 
                xw_P_PriceFollow a with(nolock)
                left join btype b with(nolock) on a.BtypeID=b.btypeid
                left join ptype p with(nolock) on a.PtypeID=p.ptypeid
                left join xw_PtypeUnit pu  with(nolock) on p.ptypeid=pu.ptypeid  and a.UnitId=pu.Ordid
                left join RaldalinCustomerRelations c with(nolock) on b.brec=c.ErpBtypeID and c.shopId={0}
                left join RaldalinProductRelations  d  with(nolock) on p.prec=d.ErpProductID and d.shopId={0}
                where   a.PRTypeId='0007'
                and (a.RaldalinUpdateTime>{1} 
                 ) 
               and  EXISTS(  select ID from RaldalinCustomerPriceTrackSelect with(nolock) where ( erpCustomerId=b.btypeId or erpCustomerId=LEFT(b.ParId,len(erpCustomerId)) ) and shopId={0})
                {2}
                ", cfg.shopID, pricetracemaxtime, strkeyword);

            int currentpageindex;
            int count;
            db.ColumnNames = "*";
            db.PageSize = pageSize;
            // Ordering by UpdateTime returns the changes oldest first across pages.
            db.AddSelect("(" + Sql + ")y ", "y.UpdateTime");
            // @keyword is added even when the keyword clause is absent.
            db.AddInParam("keyword", keyword);
            DataTable dt = db.GetResultToTable(pageCurrent, out currentpageindex, out count);
            return new QueryListResult<RaldalinPriceTrace>()
            {
                list = dt.ToEntitiyList<RaldalinPriceTrace>(),
                pagesize = pageSize, count = currentpageindex, pagecount = count
            };
        }

        /// <summary>
        /// 获取被删除的报价单
        /// </summary>
        public override  QueryListResult<RaldalinPriceTrace> GetDeletePriceTrack(IDataBase db, string keyword, RaldalinConfig cfg,
            int pageCurrent = 1, int pageSize = 10)
        {

          
        
            string strkeyword = "";

            if (!string.IsNullOrEmpty(keyword))
            {
                strkeyword = " and(P.PFullName like '%'+@keyword+'%' or b.bFullName like '%'+@keyword+'%')";
            }

            // A deleted agreement is a synced row in RaldalinPriceTrace with no matching
            // xw_P_PriceFollow row for the same customer, product and unit. Price and UpdateTime
            // are sent as -1 to mark it.
            string Sql = string.Format(@"
              select -1 as Price,raldalin.ErpBtypeId,raldalin.ErpBtypeName,raldalin.ErpProductID,raldalin.ErpProductName,
                 raldalin.storeId,raldalin.SkuId,d.OwnerID as SkuOwnerId, d.EcShopProductID as ProductID,b.bFullName as storeName,-1 as UpdateTime,
                pu.Unit1 as erpunit,pu.Ordid as erpunitId
                   from RaldalinPriceTrace raldalin
                    left join btype b on b.brec=raldalin.ErpBtypeId
                    left join ptype p on p.prec=raldalin.ErpProductID
                    left join xw_PtypeUnit pu on p.ptypeid=pu.ptypeid  and raldalin.ErpUnitId=pu.Ordid
                    left join RaldalinCustomerRelations c on b.brec=c.ErpBtypeID and c.shopId={0}
                    left join RaldalinProductRelations  d on p.prec=d.ErpProductID and d.shopId={1}
                  where   		 
                  b.brec=raldalin.ErpBtypeId and p.prec=raldalin.ErpProductID
		          and p.prec=d.ErpProductID and b.brec=c.ErpBtypeID 
                  and Not Exists (
                   select  a.BtypeID from  xw_P_PriceFollow a where a.BtypeID=b.btypeid and a.PtypeID=p.PtypeID and a.unitId=raldalin.ErpUnitId and a.PRTypeId='0007'
                   )
                  and  EXISTS(  select ID from RaldalinCustomerPriceTrackSelect where ( erpCustomerId=b.btypeId or erpCustomerId=LEFT(b.ParId,len(erpCustomerId)) ) and shopId={2})
                  and raldalin.Price not in (-1,-2,-3,-4)
                  and raldalin.shopId={3}  {4}", cfg.shopID, cfg.shopID, cfg.shopID, cfg.shopID, strkeyword);

            int currentpageindex;
            int count;
            db.ColumnNames = "*";
            db.PageSize = pageSize;
            // Pages are ordered by ErpProductID because every row's UpdateTime is the constant -1.
            db.AddSelect("(" + Sql + ")y ", "y.ErpProductID");
            db.AddInParam("keyword", keyword);
            DataTable dt = db.GetResultToTable(pageCurrent, out currentpageindex, out count);
            return new QueryListResult<RaldalinPriceTrace>()
            {
                list = dt.ToEntitiyList<RaldalinPriceTrace>(),
                pagesize = pageSize,
                count = currentpageindex,
                pagecount = count
            };
        }

    }
}
