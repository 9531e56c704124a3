/*
 * Configures stock extraction for this ERP. A shop's ERP database name comes from application
 * settings, procedure names are prefixed with raldalin_sys_data.., and warehouses are read from
 * t_BD_Stock joined to its name table.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.KingdeeYXK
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
                // Prefix for procedure names. The two dots leave the schema to the default.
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
                // FSTOCKID and FNUMBER give the warehouse id and code, and T_BD_STOCK_L gives the
                // name. A stock with no name row is dropped by the inner join.
                return @"      
         SELECT a.FSTOCKID warehouseId ,a.FNUMBER warehouseCode,b.FNAME warehouseName,'' ecWarehouseId,'' ecWarehouseCode,'' ecWarehouseName 
         from t_BD_Stock a inner join dbo.T_BD_STOCK_L b on a.FSTOCKID =b.FSTOCKID   
           ";
            }
        }
        #endregion

    }
}
