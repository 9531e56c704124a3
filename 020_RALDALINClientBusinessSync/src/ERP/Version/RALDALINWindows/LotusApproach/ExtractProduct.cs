/*
 * Overrides product and unit-SKU extraction for this ERP variant so that both methods return new
 * empty page results, without reading the database or the query.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;


namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.LotusApproach
{
    public class ExtractProduct : Base.ExtractProduct
    {

        public override Model.PageResult<List<Model.PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            return new Model.PageResult<List<Model.PtypeInfo>>();
        }

        public override Model.PageResult<List<Model.LANMENEX.ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            return new Model.PageResult<List<Model.LANMENEX.ErpSkuUnitInfo>>();
        }
    }
}
