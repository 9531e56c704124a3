/*
 * Points the base stock extractor at HaoKuaiJi: the per-shop ERP database name from settings, the
 * raldalin_sys_data prefix, and the warehouse list query.
 */
using RALDALIN.Client.Infrastructure;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.HaoKuaiJi
{
    public class ExtractStock : global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base.ExtractStock
    {
        /// <summary>
        /// 从指定的节点获取Erp数据库,在一个下载器里面，订单与Hash文件保存在同一个数据库里面
        /// （eg: raldalin_sys_data..) 
        /// </summary>
        /// <returns></returns>
        protected override string GetErpDbName(int shopId)
        {
            // Takes the dbname value from the settings of the shop identified by shopId.
            return WebConfigHelper.GetappSettings(shopId.ToString(), "dbname");
        }

        protected override string _dbFullName
        {
            get
            {
                return "raldalin_sys_data..";
            }
        }

        /// <summary>
        /// storeid fills both warehouse id and code. DISTINCT collapses duplicate rows, and the
        /// NOLOCK hint reads without taking shared locks.
        /// </summary>
        protected override string _queryWarehouseSql
        {
            get
            {
                return @"      
                  SELECT DISTINCT storeid warehouseId,storeid warehouseCode,store warehouseName  FROM dbo.store (NOLOCK)
           ";
            }
        }

    }
}
