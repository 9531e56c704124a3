/*
 * Configures stock extraction for this ERP. A shop's ERP database name comes from application
 * settings, procedure names are prefixed with raldalin_sys_data.., and warehouses are read from
 * b_ckdd.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.HBRJ
{
    public class ExtractStock : Base.ExtractStock
    {
        #region Public Methods

        /// <summary>
        /// 获取erp数据库名称
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        protected override string GetErpDbName(int shopId)
        {
            // Looked up with the shop id as text and the key "dbname".
            return WebConfigHelper.GetappSettings(shopId.ToString(), "dbname");
        }

        /// <summary>
        /// 设置采集数据库名称
        /// </summary>
        protected override string _dbFullName
        {
            get
            {
                // Prefix for procedure names, with the schema left to the default.
                return "raldalin_sys_data..";
            }
        }

        /// <summary>
        /// 查询仓库
        /// </summary>
        protected override string _queryWarehouseSql
        {
            get
            {
                // The dd column fills warehouse id, code and name alike. The ec-side warehouse
                // columns are returned empty.
                return @"      
         SELECT a.dd warehouseId ,a.dd warehouseCode,a.dd warehouseName,'' ecWarehouseId,'' ecWarehouseCode,'' ecWarehouseName 
         from dbo.b_ckdd a   
           ";
            }
        }
        #endregion

    }
}
