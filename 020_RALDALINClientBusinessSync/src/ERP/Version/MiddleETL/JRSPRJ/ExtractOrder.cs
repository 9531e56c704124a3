/*
 * Configures the JRSPRJ order extractor. Numeric bill type codes map to sales and sales-return
 * orders, one type group is listed for extraction, and the ERP database name comes from app
 * settings for each shop.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.JRSPRJ
{
    public class ExtractOrder : global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base.ExtractOrder
    {

        /// <summary>
        /// 订单类型映射关系
        /// </summary>
        protected override Dictionary<string, EnumUpOrderType> _dicBillTypeMapper => new Dictionary<string, EnumUpOrderType>() {
            {"0",EnumUpOrderType.销售出库单 },
            {"2",EnumUpOrderType.销售退货单 }
        };

        protected override string GetErpDbName(int shopId)
        {
            return WebConfigHelper.GetappSettings(shopId.ToString(), "dbname");
        }

        protected override string _dbFullName => "raldalin_sys_data..";

        protected override List<string> _mutitleOrderType => new List<string>(){
            "销售类",
        };

    }
}
