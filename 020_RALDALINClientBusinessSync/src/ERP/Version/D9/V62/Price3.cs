/*
 * Manages customer price tracking for a shop. It lists ERP customers not yet chosen for tracking,
 * records chosen customers in RaldalinCustomerPriceTrackSelect, and returns pages of price tracks
 * to upsert or delete. A customer selected through AddSyncCustomerPriceTrack drops out of
 * GetUnPriceTrackBtypeList and becomes eligible in GetPriceTrack. GetPriceTrack and
 * GetDeletePriceTrack take their base SQL from PriceD9Helper and append customer and keyword
 * filters. Every query adds its parameters to db first, then calls AddSelect, sets PageSize and
 * calls GetResultToTable.
 */
using System;
using System.Linq;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.D9.V62
{
    /// <summary>
    /// 聚水潭版本 客户价格轨迹 ——62版
    /// </summary>
    public class Price3 : Interface.IPrice3
    {
        #region 销售价格


        /// <summary>
        ///  获取未配置价格轨迹的客户
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="pareId">父级ID</param>
        /// <param name="keyword">关键字</param>
        /// <returns></returns>
        public override Model.QueryListResult<BtypeInfo> GetUnPriceTrackBtypeList(IDataBase db, int shopId, int pageIndex, int pageSize, string pareId, string keyword)
        {
            var tempSql = "";
            // A non-empty keyword becomes a substring match on the customer name.
            if (!keyword.IsNullOrEmpty())
            {
                db.AddInParam("keyword", keyword);
                tempSql += " and BTypeName like '%'+@keyword+'%'";
            }
            // Only non-deleted customers not already selected for this shop are returned. Every
            // row gets the same constant ParID and a Soncount of 0.
            var sql = string.Format(@"select BTypeID ,'00001' ParID,0 Soncount,BTypeCode BUserCode,BTypeName BFullName 
                                from BD_Btype a 
                                WHERE a.deleted =0
                                and not exists(select erpCustomerId from RaldalinCustomerPriceTrackSelect where a.BTypeID=erpCustomerId and shopId = {0}) {1} ", shopId, tempSql);
            int r = 0, p = 0;
            db.PageSize = pageSize;
            // Paged over derived table y, keyed by BtypeID.
            db.AddSelect("(" + sql + ")y", "y.BtypeID");
            var dt = db.GetResultToTable(pageIndex, out r, out p);
            return new QueryListResult<Model.BtypeInfo>()
            {
                list = dt.ToEntitiyList<BtypeInfo>(),
                count = r,
                pagecount = p,
                pageindex = pageIndex,
                pagesize = pageSize,
            };
        }

        /// <summary>
        /// 同步客户端添加需要计算价格轨迹的客户
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="bIds">10进制字符串,逗号隔开</param>
        /// <returns></returns>
        public override bool AddSyncCustomerPriceTrack(IDataBase db, int shopId, string bIds)
        {
            // A null, empty or whitespace-only input returns false without touching the database.
            if (string.IsNullOrWhiteSpace(bIds)) return false;

            // Duplicates and non-positive ids are dropped. For example, "5,5,-1,7" gives [5,7].
            var bidList = bIds.ToInt64List()?.Distinct().Where(i => i > 0).ToList();

            if (bidList == null || !bidList.Any()) return false;
            var idsss = " in (" + bidList.ToJoinString() + ")";
            // A single id uses equality instead of IN. For example, "9" gives " = 9".
            if (bidList.Count == 1)
            {
                idsss = string.Format(" = {0}", bidList[0]);
            }

            // Customer number and name are copied from BD_Btype, so an id with no BD_Btype row
            // inserts nothing.
            var sql = string.Format(@"insert into RaldalinCustomerPriceTrackSelect (erpCustomerId, erpCustomerNo, ErpCustomerName, shopId) 
                select BTypeID, BTypeCode, BTypeName,{0} from BD_Btype where BTypeID {1}", shopId, idsss);

            // The result is whatever ExecSQL reports for the insert.
            return db.ExecSQL(sql);
        }


        #endregion

        #region 价格列表
        /// <summary>
        /// 分页获取价格列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public override QueryListResult<RaldalinPriceTrace> GetPriceTrack(
            IDataBase db, string keyword, RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            db.AddInParam("sid", cfg.Srec);
            // The latest trace time for the shop is passed to the helper SQL so that only price
            // trail rows changed after it, or never traced, are returned.
            long minPriceTraceTime =
                new RaldalinPriceTraceDal().GetPriceTraceMaxTime(db, cfg.shopID);

            string where = "";
            // The keyword matches either the goods name or the customer name, through aliases p
            // and b defined in the helper SQL.
            if (!string.IsNullOrEmpty(keyword))
            {
                where = " and (p.GoodsName like '%'+@keyword+'%' or b.BTypeName like '%'+@keyword+'%')";
                db.AddInParam("keyword", keyword);
            }
            // Only customers selected for this shop through RaldalinCustomerPriceTrackSelect are
            // returned.
            var sql = string.Format(@"{0}
            and  EXISTS(  select ID from RaldalinCustomerPriceTrackSelect where erpCustomerId=b.BtypeID and shopId={1})
            {2}", PriceD9Helper.GetPriceTrackSql(cfg, minPriceTraceTime), cfg.shopID, where);
            int cnt = 0, tmpint = 0;
            // Selects every column of y, which the helper aliases to RaldalinPriceTrace property
            // names for ToEntitiyList.
            db.ColumnNames = "*";
            db.AddSelect("(" + sql + ")y ", "y.ErpProductID");
            // Id is RaldalinPriceTrace.Id, null for tracks never synced.
            db.SortColumnNames = "Id asc";
            db.PageSize = pageSize;
            var dt = db.GetResultToTable(pageCurrent, out cnt, out tmpint);
            var list = dt.ToEntitiyList<RaldalinPriceTrace>();
            // pageindex is not set in this result.
            return new QueryListResult<RaldalinPriceTrace>()
            {
                list = list,
                pagesize = pageSize,
                count = cnt,
                pagecount = tmpint
            };
        }

        /// <summary>
        /// 分页获取需要删除的价格跟踪
        /// </summary>
        /// <param name="db"></param>
        /// <param name="keyword"></param>
        /// <param name="cfg"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public override QueryListResult<RaldalinPriceTrace> GetDeletePriceTrack(
            IDataBase db, string keyword, RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            db.AddInParam("sid", cfg.Srec);
            string where = "";
            if (!string.IsNullOrEmpty(keyword))
            {
                where = " and (p.GoodsName like '%'+@keyword+'%' or b.BTypeName like '%'+@keyword+'%')";
                db.AddInParam("keyword", keyword);
            }
            // The delete SQL ends inside its WHERE clause, so the keyword filter is appended with
            // a plain space.
            var sql = PriceD9Helper.GetSyncDeleteSql(cfg.shopID) + " " + where;
            int cnt = 0, tmpint = 0;
            db.ColumnNames = "*";
            db.AddSelect("(" + sql + ")y ", "y.ErpProductID");
            // Orders by the existing trace Id, which is never null here because rows come from
            // RaldalinPriceTrace.
            db.SortColumnNames = "Id asc";
            db.PageSize = pageSize;
            var dt = db.GetResultToTable(pageCurrent, out cnt, out tmpint);
            if (!string.IsNullOrEmpty(keyword))
            {
                db.AddInParam("keyword", keyword);
            }
            return new QueryListResult<RaldalinPriceTrace>()
            {
                list = dt.ToEntitiyList<RaldalinPriceTrace>(),
                pagesize = pageSize,
                count = cnt,
                pagecount = tmpint
            };
        }
        #endregion
    }
}
