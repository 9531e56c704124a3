/*
 * Makes product and unit extraction for this ERP variant return empty pages without querying the
 * database. Each result echoes the caller's page size and reports zero rows and zero pages.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.DALBERIO
{
    public class ExtractProduct : global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base.ExtractProduct
    {
        /// <summary>
        /// data is a new empty list rather than null, so callers can iterate it safely.
        /// </summary>
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            return new PageResult<List<PtypeInfo>>()
            {
                data = new List<PtypeInfo>(),
                pageCount = 0,
                rowCount = 0,
                pageSize = query.pageSize
            };
        }

        /// <summary>
        /// Same empty shape for unit SKUs; only query.pageSize is read.
        /// </summary>
        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            return new PageResult<List<ErpSkuUnitInfo>>()
            {
                data = new List<ErpSkuUnitInfo>(),
                pageCount = 0,
                rowCount = 0,
                pageSize = query.pageSize
            };
        }
    }
}
