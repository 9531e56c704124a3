/*
 * Sets up the base order extractor for KangRen, where the bill type is written as a Chinese label
 * instead of a short code.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.Enum;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.KangRen
{
    public class ExtractOrder : global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base.ExtractOrder
    {
        protected override Dictionary<string, EnumUpOrderType> _dicBillTypeMapper
        {
            get
            {
                // Only one bill type is mapped. Its key is the literal Chinese label, the same
                // string that _mutitleOrderType lists below.
                return new Dictionary<string, EnumUpOrderType>
                {
                      {"销售单", EnumUpOrderType.Sell_Sheet } //销售单
                };
            }
        }
        /// <summary>
        /// 从指定的节点获取Erp数据库,在一个下载器里面，订单与Hash文件保存在同一个数据库里面
        /// （eg: raldalin_sys_data..) 
        /// </summary>
        /// <returns></returns>
        protected override string GetErpDbName(int shopId)
        {
            // The database name comes from the dbname setting in this shop's own configuration.
            return WebConfigHelper.GetappSettings(shopId.ToString(), "dbname");
        }

        protected override string _dbFullName
        {
            get
            {
                return "raldalin_sys_data..";
            }
        }

        protected override List<string> _mutitleOrderType
        {
            get
            {
                // A single entry, identical to the mapper key above.
                return new List<string>() { "销售单" };
            }
        }
    }
}
