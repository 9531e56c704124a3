/*
 * Configures order extraction for this ERP. It maps the ERP's bill type names to EnumUpOrderType,
 * lists the four bill types to extract and prefixes procedure names with raldalin_sys_data. A
 * shop's ERP database name is read from application settings.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.FXSMT
{
    public class ExtractOrder : Base.ExtractOrder
    {
        /// <summary>
        /// 与erp的单据类型(电商单据类型映射表)
        /// 注:以erp的单据类型类型为排序
        /// </summary>
        protected override Dictionary<string, EnumUpOrderType> _dicBillTypeMapper
        {
            get
            {
                // A new dictionary is built on every read. The purchase bill 采购单 maps to
                // EnumUpOrderType.进货单, and the other three map to enum members of the same name.
                return new Dictionary<string, EnumUpOrderType>()
                {
                    { "销售单",EnumUpOrderType.销售单},  {"销售退货单",EnumUpOrderType.销售退货单}, { "采购单",EnumUpOrderType.进货单},
                    { "采购退货单",EnumUpOrderType.采购退货单}
                };
            }
        }

        #region Public Methods

        /// <summary>
        /// 获取erp数据库名称
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        protected override string GetErpDbName(int shopId)
        {
            // The setting is looked up with the shop id as text and the key "dbname".
            return WebConfigHelper.GetappSettings(shopId.ToString(), "dbname");
        }

        /// <summary>
        /// 设置采集数据库名称
        /// </summary>
        protected override string _dbFullName
        {
            get
            {
                // Prefix for procedure names. The two dots leave the schema to the default, e.g.
                // raldalin_sys_data..RALDALIN_Extract_OrderIndexList.
                return "raldalin_sys_data..";
            }
        }

        /// <summary>
        /// erp多个单据类型号
        /// </summary>
        protected override List<string> _mutitleOrderType
        {
            get
            {
                // Holds the same four names as the mapper's keys, so each listed type has a
                // mapping.
                return new List<string>() { "销售单", "销售退货单", "采购单", "采购退货单" };//一个值的时候返回null或者空set
            }
        }
        #endregion

    }
}
