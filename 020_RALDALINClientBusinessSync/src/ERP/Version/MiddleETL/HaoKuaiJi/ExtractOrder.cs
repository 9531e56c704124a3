/*
 * Configures the base order extractor for HaoKuaiJi: which ERP bill-type codes are extracted,
 * which upload order type each maps to, and where the per-shop database name and the sync database
 * prefix come from.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.Enum;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.HaoKuaiJi
{
    public class ExtractOrder : global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base.ExtractOrder
    {
        /// <summary>
        /// The keys are the same codes listed in _mutitleOrderType below, so keep the two in step.
        /// A new dictionary is built on every read.
        /// </summary>
        protected override Dictionary<string, EnumUpOrderType> _dicBillTypeMapper
        {
            get
            {
                return new Dictionary<string, EnumUpOrderType>
                {
                      {"XSD", EnumUpOrderType.Sell_Sheet } ,//销售单
                      {"CGD", EnumUpOrderType.Purchase_Order } //采购单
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
            // Reads the dbname setting from the given shop's own configuration, so each shop id
            // can point at a different ERP database.
            return WebConfigHelper.GetappSettings(shopId.ToString(), "dbname");
        }

        protected override string _dbFullName
        {
            get
            {
                // The two-dot prefix names the raldalin_sys_data database with its default schema,
                // ready to be put in front of a table name.
                return "raldalin_sys_data..";
            }
        }

        protected override List<string> _mutitleOrderType
        {
            get
            {
                return new List<string>() {"XSD", "CGD" };
            }
        }
    }
}
