/*
 * Overrides product and unit-SKU extraction for this ERP variant so that both methods return new
 * empty page results, with neither method reading the database or using the query passed in.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;


namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.SQSMGLXT
{
    public class ExtractProduct : Base.ExtractProduct
    {

        public override Model.PageResult<List<Model.PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            return new Model.PageResult<List<Model.PtypeInfo>>();
        }

        public override Model.PageResult<List<Model.LANMENEX.ErpSkuUnitInfo>> GetPageUnitSkuList(Infrastructure.DataBase.IDataBase db, Model.QueryParam.QueryPageParam query)
        {
            return new Model.PageResult<List<Model.LANMENEX.ErpSkuUnitInfo>>();
        }
    }
}
