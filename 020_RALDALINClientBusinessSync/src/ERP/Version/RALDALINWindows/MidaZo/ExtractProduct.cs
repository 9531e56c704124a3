/*
 * Product extraction for this ERP version; both overridden lookups return an empty page result, so
 * no product types or unit SKUs are read.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.LANMENEX;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.MidaZo
{
    public class ExtractProduct : Base.ExtractProduct
    {
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            // Returns a new, empty result without querying db.
            return new PageResult<List<PtypeInfo>>();
        }

        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            return new PageResult<List<ErpSkuUnitInfo>>();
        }
    }
}
