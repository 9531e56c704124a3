/*
 * Configures order extraction for one ERP source through Base.ExtractOrder overrides: the mapping
 * of bill-type text to EnumUpOrderType, the per-shop database name, the database prefix and the
 * bill-type list.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.JSMRJJY
{
    /// <summary>
    /// 单据
    /// </summary>
    public class ExtractOrder : Base.ExtractOrder
    {
        /// <summary>
        /// 单据类型映射
        /// </summary>
        protected override Dictionary<string, EnumUpOrderType> _dicBillTypeMapper
        {
            get
            {
                // Maps only the two sales bill types. Any other bill-type text has no entry.
                return new Dictionary<string, EnumUpOrderType>(){
                    { "销售单", EnumUpOrderType.ErpXsOrder },
                  { "销售退货单",EnumUpOrderType.ErpThOrder    }
                 };
            }
        }
        protected override string GetErpDbName(int shopId)
        {
            // Uses the shop id as text for the dbname setting key, so shop 4 reads "4".
            return WebConfigHelper.GetappSettings(shopId.ToString(), "dbname");
        }
        /// <summary>
        /// 数据库名称
        /// </summary>
        protected override string _dbFullName
        {
            get
            {
                // The two trailing dots give a database..table prefix with the default schema.
                return "raldalin_sys_data..";
            }
        }
        /// <summary>
        /// 获取多维订单单据类型（业务类型）多目标关系
        /// </summary>
        protected override List<string> _mutitleOrderType
        {
            get
            {
                // Holds the same two names as the mapper keys.
                return new List<string>() { "销售单","销售退货单" };
            }
        }
    }
}
