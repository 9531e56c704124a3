/*
 * Configures the YouFangF7 order extractor. It turns on the bill change check, maps four ERP bill
 * type names to upload order types, lists the same four for extraction, and reads the shop's ERP
 * database name from app settings.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.YouFangF7
{
    public class ExtractOrder : global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base.ExtractOrder
    {
        /// <summary>
        /// 是否支持检测订单变更
        /// </summary>
        public override bool isSupportCheckBillChange
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// 订单类型映射关系
        /// </summary>
        protected override Dictionary<string, EnumUpOrderType> _dicBillTypeMapper => new Dictionary<string, EnumUpOrderType>() {
            {"销售出库单",EnumUpOrderType.销售出库单 },
            {"销售退货单",EnumUpOrderType.销售退货单 },
            {"入库单",EnumUpOrderType.采购入库单 },
            {"入库退货单",EnumUpOrderType.采购退货单 }
        };

        protected override string GetErpDbName(int shopId)
        {
            return WebConfigHelper.GetappSettings(shopId.ToString(), "dbname");
        }

        protected override string _dbFullName => "raldalin_sys_data..";

        protected override List<string> _mutitleOrderType => new List<string>(){
            "销售出库单",
            "销售退货单",
            "入库单",
            "入库退货单",
        };

    }
}
