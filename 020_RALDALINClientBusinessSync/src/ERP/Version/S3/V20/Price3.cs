/*
 * Supports customer price tracking for one shop. It lists ERP customers from Bas_BType that are
 * not yet selected, adds chosen customers to RaldalinCustomerPriceTrackSelect, and pages tracked
 * prices. GetPriceTrack takes its SQL from Price.GetPriceTrackSql. GetDeletePriceTrack builds its
 * own query for tracked entries that no longer have a matching sale track price. Each list method
 * registers parameters on the shared db, wraps its query as derived table y and sets paging fields
 * before calling GetResultToTable.
 */
using System;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using System.Data;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V20
{
    /// <summary>
    /// 价格通知 3
    /// </summary>
    public class Price3 : IPrice3
    {
        /// <summary>
        /// Lists undeleted customers under one parent that this shop has not yet selected,
        /// optionally filtered by a name substring.
        /// </summary>
        public override QueryListResult<BtypeInfo> GetUnPriceTrackBtypeList(IDataBase db, int shopId, int pageIndex, int pageSize, string pareId, string keyword)
        {
            string where = "";
            // A null or empty parent id falls back to the fixed default parent.
            if (pareId.IsNullOrEmpty())
            {
                pareId = "00001";
            }
            where = " and ParId = @pareId ";
            db.AddInParam("pareId", pareId);
            if (!keyword.IsNullOrEmpty())
            {
                where += " and fullname like '%'+@keyword+'%'";
                db.AddInParam("keyword", keyword);
            }
            

            // The NOT EXISTS subquery drops customers already in the shop's selection table, so a
            // customer added through AddSyncCustomerPriceTrack vanishes from later pages.
            string sql = string.Format(
                    @"select typeid BtypeID,parid ParID,soncount Soncount,usercode BUserCode,fullname BFullName 
                                from Bas_BType a 
                                WHERE a.deleted = 0 
                                and not exists(select erpCustomerId from RaldalinCustomerPriceTrackSelect where a.typeid=erpCustomerId and shopId = {0}) {1} ", shopId, where);

            int totalRecord = 0, pagecount = 0;
            db.PageSize = pageSize;
            db.AddSelect("(" + sql + ")y", "y.BtypeID");
            DataTable dt = db.GetResultToTable(pageIndex, out totalRecord, out pagecount);
            return new QueryListResult<BtypeInfo>
            {
                list = dt.ToEntitiyList<BtypeInfo>(),
                count = totalRecord,
                pagecount = pagecount,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }

        public override bool AddSyncCustomerPriceTrack(IDataBase db, int shopId, string bIds)
        {
            // bIds is a comma-separated id list. Wrapping both the list and each typeid in commas
            // makes CHARINDEX match whole ids only. For example, bIds "12,5" becomes ",12,5,", so
            // typeid 5 (",5,") matches while typeid 2 (",2,") does not.
            string sbSql = "insert into RaldalinCustomerPriceTrackSelect (erpCustomerId, erpCustomerNo, ErpCustomerName, shopId) \r\n" +
                "                select typeid, usercode, fullname,{0} from Bas_BType where CHARINDEX(',' + typeid + ',', ',' + '{1}' + ',') > 0";
            // Single quotes in bIds are doubled so the list stays inside its SQL string literal;
            // the return value is whatever db.ExecSQL reports.
            sbSql = string.Format(sbSql, shopId, bIds == null ? null : bIds.Replace("'", "''"));
            return db.ExecSQL(sbSql);
        }

        public override QueryListResult<RaldalinPriceTrace> GetPriceTrack(IDataBase db, string keyword, RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            // Only paging ordered by Id is added here over the SQL returned by
            // Price.GetPriceTrackSql.
            string strsql = new Price().GetPriceTrackSql(db, keyword, cfg, true);
            db.ColumnNames = "*";
            db.AddSelect("(" + strsql + ")y ", "y.ErpProductID");
            db.SortColumnNames = "Id asc";
            db.PageSize = pageSize;

            int totalRecord, pagecount;
            DataTable dt = db.GetResultToTable(pageCurrent, out totalRecord, out pagecount);
            var results = new QueryListResult<RaldalinPriceTrace>
            {
                list = dt.ToEntitiyList<RaldalinPriceTrace>(),
                pagesize = pageSize,
                count = totalRecord,
                pagecount = pagecount
            };

            return results;
        }

        /// <summary>
        /// 查询已不是追价单 获取追价单列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public override QueryListResult<RaldalinPriceTrace> GetDeletePriceTrack(IDataBase db, string keyword, RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            string sid = cfg.Srec;
            // The SaleBtypeFlag setting is compared with Bas_PriceTrack_Sale.BtypeFlag in the join
            // below.
            int btypeFlag = db.GetInt32(" select value from Bas_PriceTrackConfig where Name='SaleBtypeFlag'");

            string where = "";
            if (!string.IsNullOrEmpty(keyword))
            {
                where = " and (p.fullname like '%'+@keyword+'%' or b.fullname like '%'+@keyword+'%')";
                db.AddInParam("keyword", keyword);
            }
            // Keeps this shop's tracked entries whose customer and product still have shop
            // relations but have no sale track row for the same customer, product, unit and sid
            // (a.Price is null). Rows whose stored Price is -1 to -4 are excluded. Price and
            // UpdateTime come back as the constant -1.
            string strSQL = string.Format(@" select  raldalin.Id,-1 as Price,raldalin.ErpBtypeId,raldalin.ErpBtypeName,raldalin.ErpProductID,raldalin.ErpProductName,
                 raldalin.storeId,raldalin.SkuId,d.OwnerID as SkuOwnerId, d.EcShopProductID as ProductID,b.FullName as storeName,
                  -1 as UpdateTime,
                  pu.uid as ErpUnitid,pu.FullName as ErpUnit
                   from RaldalinPriceTrace raldalin
                   inner join Bas_btype b on b.Bid = raldalin.ErpBtypeId and raldalin.shopId ={0}
                   inner join Bas_ptype p on p.Pid = raldalin.ErpProductID and raldalin.shopId ={1}
                   inner join RaldalinCustomerRelations c on b.Bid = c.ErpBtypeID and c.shopId ={2}
                   inner join RaldalinProductRelations d on p.Pid = d.ErpProductID and d.shopId ={3}
                   left JOIN Bas_PType_Unit pu ON raldalin.ErpUnitId = pu.uid
                   left join Bas_PriceTrack_Sale a on a.bid = b.bid and a.pid = p.pid  and raldalin.ErpUnitId = a.UId and a.sid = @sid and a.BtypeFlag = '{5}'
                  where a.Price is null  and raldalin.Price not In(-1, -2, -3, -4) and raldalin.shopId ={6} {7}", cfg.shopID, cfg.shopID, cfg.shopID, cfg.shopID, sid, btypeFlag, cfg.shopID, where);
            // The parameter is registered after the SQL text is built but before GetResultToTable
            // runs; a null Srec is sent as an empty string.
            db.AddInParam("sid", sid ?? "");

            int totalRecord, pagecount;
            db.ColumnNames = "*";
            db.AddSelect("(" + strSQL + ")y ", "y.ErpProductID");
            db.SortColumnNames = "Id asc";
            db.PageSize = pageSize;

            DataTable dt = db.GetResultToTable(pageCurrent, out totalRecord, out pagecount);
            if (!string.IsNullOrEmpty(keyword))
            {
                db.AddInParam("keyword", keyword);
            }

            return new QueryListResult<RaldalinPriceTrace>
            {
                list = dt.ToEntitiyList<RaldalinPriceTrace>(),
                pagesize = pageSize,
                count = totalRecord,
                pagecount = pagecount
            };
        }
    }
}
