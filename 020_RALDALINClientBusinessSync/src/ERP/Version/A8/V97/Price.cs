/*
 * Fetches pages of price-trace rows for a shop through stored procedures and returns the rows with
 * a total count. GetPriceTrack reads the shop's latest recorded trace time and passes it on, while
 * GetFullPriceTrack passes zero instead. Both share GetPriceTrackByProc and differ only in that
 * time value. GetDeletePriceTrack calls a separate procedure for deleted traces and also fills in
 * the page count.
 */
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Data;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V97
{
    public class Price : global::RALDALIN.Client.Business.Sync.ERP.Version.A8.Base.Price
    {
        public override QueryListResult<RaldalinPriceTrace> GetPriceTrack(IDataBase db, string keyword, RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            // Only the maximum trace time is derived here. The procedure always receives an empty
            // keyword, whatever keyword the caller passed.
            long priceTraceTime = new RaldalinPriceTraceDal().GetPriceTraceMaxTime(db, cfg.shopID);
            return GetPriceTrackByProc(db, "", priceTraceTime, cfg, pageCurrent, pageSize);      
        }

       public virtual QueryListResult<RaldalinPriceTrace> GetPriceTrackByProc(IDataBase db, string keyword, long priceTraceTime, RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            QueryListResult<RaldalinPriceTrace> result = new QueryListResult<RaldalinPriceTrace>() { pageindex = pageCurrent, pagesize = pageSize };

            // Parameters accumulate on the shared db object, so they must all be added right
            // before GetDataSetByProc. isPart is always sent as "0".
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("keyword", keyword);
            db.AddInParam("isPart", "0");
            db.AddInParam("sid", cfg.Srec);
            db.AddInParam("priceTraceTime", priceTraceTime);
            db.AddInParam("pageIndex", pageCurrent);
            db.AddInParam("pageSize", pageSize);

            DataSet ds = db.GetDataSetByProc("Raldalin_GetPriceTrackPageList");
 
            // A missing or empty DataSet returns a result that holds only the page index and size.
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0) return result;

            List<RaldalinPriceTrace> list = ds.Tables[0].ToEntitiyList<RaldalinPriceTrace>();
            // The procedure's second table carries the total row count in its first cell. Unlike
            // GetDeletePriceTrack, this method leaves pagecount unset.
            int count = ds.Tables[1].Rows[0][0].ToInt32IfNull();

            result.list = list;
            result.count = count;
            return result;
        }

        public override QueryListResult<RaldalinPriceTrace> GetFullPriceTrack(IDataBase db, RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            // Passing zero instead of the stored maximum trace time is the only difference from
            // GetPriceTrack.
            return GetPriceTrackByProc(db, "", 0, cfg, pageCurrent, pageSize);
        }

        public override QueryListResult<RaldalinPriceTrace> GetDeletePriceTrack(IDataBase db, string keyword, RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("keyword", keyword);
            db.AddInParam("sid", cfg.Srec);
            db.AddInParam("pageIndex", pageCurrent);
            db.AddInParam("pageSize", pageSize);

            DataSet ds = db.GetDataSetByProc("Raldalin_GetDelPriceTrackPageList");
       
            QueryListResult<RaldalinPriceTrace> result = new QueryListResult<RaldalinPriceTrace>();

            List<RaldalinPriceTrace> list = ds.Tables[0].ToEntitiyList<RaldalinPriceTrace>();
            int count = ds.Tables[1].Rows[0][0].ToInt32IfNull();

            result.list = list;
            result.pagesize = pageSize;
            result.count = count;
            result.pageindex = pageCurrent;
            // pageHelper derives the page count from the total count and the page size.
            result.pagecount = pageHelper.getPageCount(count, pageSize);
            return result;
        }
    }
}
