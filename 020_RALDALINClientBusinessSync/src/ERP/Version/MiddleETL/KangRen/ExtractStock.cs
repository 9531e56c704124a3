/*
 * Configures the base stock extractor for KangRen: the per-shop database name, the
 * raldalin_sys_data prefix, and the warehouse query over dm_ck.
 */
using RALDALIN.Client.Infrastructure;
using System;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.KangRen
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
            // Looks up dbname in the configuration of the shop given by shopId.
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
        /// dm serves as both warehouse id and code, and mc as name. The ec warehouse columns are
        /// returned empty. There is no filter or lock hint, so every dm_ck row is listed.
        /// </summary>
        protected override string _queryWarehouseSql
        {
            get
            {
                return @"      
        SELECT a.dm warehouseId ,a.dm warehouseCode,a.mc warehouseName,'' ecWarehouseId,'' ecWarehouseCode,'' ecWarehouseName 
         from dm_ck a 
           ";
            }
        }

    }
}
