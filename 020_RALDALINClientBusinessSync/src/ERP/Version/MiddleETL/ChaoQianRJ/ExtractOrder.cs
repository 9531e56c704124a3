/*
 * Configures order extraction for one ERP source by overriding Base.ExtractOrder members. The
 * overrides supply the bill-type text to EnumUpOrderType mapping, the database each shop reads
 * from, the fixed database prefix and the list of bill types.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.ChaoQianRJ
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
                // Keys must equal the ERP's bill-type text exactly, so 销售退货单 maps to ErpThOrder
                // but any other spelling finds no entry. A new dictionary is built on each get.
                return new Dictionary<string, EnumUpOrderType>(){
                    { "销售单", EnumUpOrderType.ErpXsOrder },
                  { "销售退货单",EnumUpOrderType.ErpThOrder    },
                  { "采购单",EnumUpOrderType.ErpCgInOrder },
                  {      "采购退货单",EnumUpOrderType.ErpThOutOrder }   
                 };
            }
        }
        protected override string GetErpDbName(int shopId)
        {
            // The shop id is turned into text and used as the key for the dbname setting, so shop
            // 7 is looked up as "7".
            return WebConfigHelper.GetappSettings(shopId.ToString(), "dbname");
        }
        /// <summary>
        /// 数据库名称
        /// </summary>
        protected override string _dbFullName
        {
            get
            {
                // The two trailing dots give SQL Server's database..table form with the default
                // schema, so a table name can follow directly.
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
                // Names the same four bill types as the mapper keys, as a fresh list on each get.
                return new List<string>() { "销售单", "销售退货单", "采购单", "采购退货单"};
            }
        }
    }
}
