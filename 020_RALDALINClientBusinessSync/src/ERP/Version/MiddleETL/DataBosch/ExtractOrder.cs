/*
 * Configures order extraction for one ERP source through Base.ExtractOrder overrides. These give
 * the mapping of bill-type codes to EnumUpOrderType, the per-shop database name, the database
 * prefix and a list of bill-type names.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.DataBosch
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
                // Keys are bill-type codes held as strings, so a lookup must pass the code as
                // text, such as "14" rather than the number 14.
                return new Dictionary<string, EnumUpOrderType>(){
                    { "14", EnumUpOrderType.ErpXsOrder },
                  { "16",EnumUpOrderType.ErpThOrder    },
                  { "2",EnumUpOrderType.ErpCgInOrder },
                  {      "10",EnumUpOrderType.ErpThOutOrder }   
                 };
            }
        }
        protected override string GetErpDbName(int shopId)
        {
            // Uses the shop id as text for the dbname setting key, so shop 9 reads "9".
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
                // Returns a fresh list of four bill-type names on each get.
                return new List<string>() { "销售开单", "销售退货", "采购开单", "采购退货" };
            }
        }
    }
}
