/*
 * Configures the FKSWGLXT order extractor with a bill type mapping keyed by two-letter codes, a
 * list of bill types to extract, and a per-shop ERP database name read from app settings.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.FKSWGLXT
{
    public class ExtractOrder : global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base.ExtractOrder
    {

        /// <summary>
        /// 订单类型映射关系
        /// </summary>
        protected override Dictionary<string, EnumUpOrderType> _dicBillTypeMapper => new Dictionary<string, EnumUpOrderType>() {
            {"XS",EnumUpOrderType.销售出库单 },
            {"XT",EnumUpOrderType.销售退货单 },
            {"CD",EnumUpOrderType.采购入库单 },
            {"CT",EnumUpOrderType.采购退货单 }
        };

        protected override string GetErpDbName(int shopId)
        {
            return WebConfigHelper.GetappSettings(shopId.ToString(), "dbname");
        }

        protected override string _dbFullName => "raldalin_sys_data..";

        /// <summary>
        /// A fresh list is created on every read, so a caller that changes it does not affect later
        /// reads.
        /// </summary>
        protected override List<string> _mutitleOrderType => new List<string>(){
            "销售单",
            "采购单",
        };

    }
}
