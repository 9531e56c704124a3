/*
 * Overrides two product queries of the base extraction so that product groups and unit SKUs always
 * come back as an empty page. Both pageCount and rowCount are zero, and the caller's requested
 * page size is echoed back.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.YYT
{
    public class ExtractProduct : RALDALINWindows.Base.ExtractProduct
    {
        /// <summary>
        /// 物料分组没有数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            return new PageResult<List<PtypeInfo>>()
            {
                data = new List<PtypeInfo>(),
                pageCount = 0,
                rowCount = 0,
                pageSize = query.pageSize
            }; ;
        }
        /// <summary>
        /// Unit SKU rows likewise return no data, so a caller paging by rowCount or pageCount has
        /// nothing to fetch.
        /// </summary>
        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            return new PageResult<List<ErpSkuUnitInfo>>()
            {
                data = new List<ErpSkuUnitInfo>(),
                pageCount = 0,
                rowCount = 0,
                pageSize = query.pageSize
            }; ;
        }
    }
}
