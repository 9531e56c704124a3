using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Price;
using System;
using System.Collections.Generic;
using System.Data;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.Base
{
    /// <summary>
    /// Customer price tracking for the shop: lists customers that can be selected, records
    /// selections, and returns tracked and deleted prices.
    /// </summary>
    public class Price3 : global::RALDALIN.Client.Business.Sync.ERP.Interface.IPrice3
    {
        /// <summary>
        /// Lists active customers under one parent that are not yet selected for price tracking,
        /// paged by BtypeID.
        /// </summary>
        public override QueryListResult<BtypeInfo> GetUnPriceTrackBtypeList(IDataBase db, int shopId, int pageIndex, int pageSize, string pareId, string keyword)
        {
            string sql = "";
            // An empty parent id means the top level, "00000".
            if (pareId.IsNullOrEmpty())
            {
                pareId = "00000";
            }
            sql = " and ParId = @pareId ";
            db.AddInParam("pareId", pareId);
            if (!keyword.IsNullOrEmpty())
            {
                sql += " and bfullname like '%'+@keyword+'%'";
                db.AddInParam("keyword", keyword);
            }

            var temp1 = string.Format(@"select btypeid BtypeID,parid ParID,soncount Soncount,busercode BUserCode,bfullname BFullName 
                                from btype a where a.isStop=0 and a.deleted=0 and 
                                not exists(select erpCustomerId from RaldalinCustomerPriceTrackSelect where a.btypeid=erpCustomerId and shopId = {0}) {1} ", shopId, sql);
            int rowCount = 0, pageCount = 0;
            db.PageSize = pageSize;
            db.AddSelect("(" + temp1 + ")y", "y.BtypeID");
            DataTable dt = db.GetResultToTable(pageIndex, out rowCount, out pageCount);
            return new QueryListResult<BtypeInfo>()
            {
                list = dt.ToEntitiyList<BtypeInfo>(),
                count = rowCount,
                pagecount = pageCount,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }

        /// <summary>
        /// Inserts one selection row for each btype whose id appears in the comma-separated bIds
        /// list.
        /// </summary>
        public override bool AddSyncCustomerPriceTrack(IDataBase db, int shopId, string bIds)
        {
            // Commas are added around both values so CHARINDEX matches whole ids only. For
            // example, id "01" does not match the list "0012,02".
            var temp = "insert into RaldalinCustomerPriceTrackSelect (erpCustomerId, erpCustomerNo, ErpCustomerName, shopId) " +
                " select btypeid, busercode, bfullname,{0} from btype where CHARINDEX(',' + btypeid + ',', ',' + @bIds + ',') > 0";
            temp = string.Format(temp, shopId);
            // A null list becomes empty, so nothing matches and no rows are inserted.
            db.AddInParam("bIds", bIds ?? "");
            return db.ExecSQL(temp);
        }

        /**
         * 根据配置信息获取指定日期的价格
         * 20191031
         */
        public virtual QueryListResult<RaldalinPriceTrace> GetPriceTrackByProc(IDataBase db, string keyword, long priceTraceTime, RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            QueryListResult<RaldalinPriceTrace> result = new QueryListResult<RaldalinPriceTrace>
            {
                pageindex = pageCurrent,
                pagesize = pageSize
            };
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("keyword", keyword);
            db.AddInParam("isPart", "1");
            db.AddInParam("priceTraceTime", priceTraceTime);
            db.AddInParam("pageIndex", pageCurrent);
            db.AddInParam("pageSize", pageSize);
            DataSet ds = db.GetDataSetByProc("Raldalin_GetPriceTrackPageList");
            // An empty page keeps its index and size when the procedure returns no tables.
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0)
            {
                return result;
            }
            List<RaldalinPriceTrace> list = ds.Tables[0].ToEntitiyList<RaldalinPriceTrace>();
            // The second table carries the total row count. pagecount is not set here.
            int rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
            result.list = list;
            result.count = rowCount;
            return result;
        }

        public override QueryListResult<RaldalinPriceTrace> GetPriceTrack(IDataBase db, string keyword, RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            // Tracking starts from the newest trace time stored for this shop, so only changes
            // after it are returned.
            long priceTraceTime =new RaldalinPriceTraceDal().GetPriceTraceMaxTime(db, cfg.shopID);
            var result = GetPriceTrackByProc(db, keyword, priceTraceTime, cfg, pageCurrent, pageSize);
            // The configured price rules are applied after paging, so they affect only the current
            // page's rows.
            result = HHPriceHelper.GetTracePriceByCfg(db, cfg, result);
            return result;
        }

        public override QueryListResult<RaldalinPriceTrace> GetDeletePriceTrack(IDataBase db, string keyword, RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            string where = "";
            // The keyword parameter is added even when empty, but it is referenced only when this
            // clause is present.
            if (!string.IsNullOrEmpty(keyword))
            {
                where = @" and(P.PFullName like '%'+@keyword+'%' or b.bFullName like '%'+@keyword+'%')";
            }

            // Lists traced prices that no longer have a follow price of type '0007', for customers
            // selected directly or through an ancestor prefix. Price and UpdateTime are -1 so they
            // mark a deletion. Rows with special prices from -1 to -4 are excluded.
            string sqlStr = string.Format(@"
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
                  and raldalin.shopId={3}  {4}",
                    cfg.shopID, cfg.shopID, cfg.shopID, cfg.shopID, where);
            int rowCount = 0, pageCount = 0;
            db.ColumnNames = "*";
            db.PageSize = pageSize;
            db.AddSelect("(" + sqlStr + ")y ", "y.ErpProductID");
            db.AddInParam("keyword", keyword);
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return new QueryListResult<RaldalinPriceTrace>()
            {
                list = dt.ToEntitiyList<RaldalinPriceTrace>(),
                pagesize = pageSize,
                count = rowCount,
                pagecount = pageCount
            };
        }

        public override QueryListResult<RaldalinPriceTrace> GetFullPriceTrack(IDataBase db, RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            // Time 0 requests every traced price, with no lower time bound.
            var result = GetPriceTrackByProc(db, "", 0, cfg, pageCurrent, pageSize);
            result = HHPriceHelper.GetTracePriceByCfg(db, cfg, result);
            return result;
        }
    }
}
