/*
 * Overrides the base product extractor's product list query, SKU unit page query and a private SKU
 * result helper for this ERP variant, and each of them throws NotImplementedException with a short
 * message as soon as it is called, so callers have to handle or avoid that exception.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.GRASP_ZENTALIX.Model;
using RALDALIN.Client.Infrastructure.Excel;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.HSYPT.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.Enum;
using NPOI.SS.Formula;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.LANMENEX;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.GRASP_ZENTALIX
{
    public class ExtractProduct : RALDALINWindows.Base.ExtractProduct
    {
        /// <summary>
        /// Callers receive an exception here instead of a page result.
        /// </summary>
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            throw new NotImplementedException("暂不实现");
        }

        /// <summary>
        /// psku信息
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            throw new NotImplementedException("暂不实现");
        }

        private List<ErpSkuUnitInfo> GetResultSkuUnit(List<DmsDataProduct> productinfos)
        {
            throw new NotImplementedException("暂不实现");
        }
    }
}
