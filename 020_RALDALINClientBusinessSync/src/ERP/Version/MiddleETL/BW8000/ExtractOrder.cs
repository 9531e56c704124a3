/*
 * Configures the BW8000 order extractor. It maps the ERP's bill type names to upload order types,
 * lists the bill types to extract, and reads each shop's ERP database name from app settings.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.BW8000
{
    public class ExtractOrder : global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base.ExtractOrder
    {

        /// <summary>
        /// 订单类型映射关系
        /// </summary>
        protected override Dictionary<string, EnumUpOrderType> _dicBillTypeMapper => new Dictionary<string, EnumUpOrderType>() {
            {"销售单",EnumUpOrderType.销售出库单 },
            {"销售退货单",EnumUpOrderType.销售退货单 },
            {"采购单",EnumUpOrderType.采购入库单 },
            {"采购退货单",EnumUpOrderType.采购退货单 }
        };

        /// <summary>
        /// The shop id is passed as text, so 12 becomes "12", together with the fixed name
        /// "dbname".
        /// </summary>
        protected override string GetErpDbName(int shopId)
        {
            return WebConfigHelper.GetappSettings(shopId.ToString(), "dbname");
        }

        protected override string _dbFullName => "raldalin_sys_data..";

        /// <summary>
        /// A new list is built on every read. Its four names match the four keys of
        /// _dicBillTypeMapper one for one.
        /// </summary>
        protected override List<string> _mutitleOrderType => new List<string>(){
            "销售单",
            "销售退货单",
            "采购单",
            "采购退货单",
        };

    }
}
