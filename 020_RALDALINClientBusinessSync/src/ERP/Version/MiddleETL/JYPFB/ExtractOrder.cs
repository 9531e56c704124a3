/*
 * Supplies the JYPFB values for the base order extraction. These are the mapping from bill names
 * to order types, the ERP database name per shop, the sync database prefix and the order category
 * names.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.Enum;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.JYPFB
{
    public class ExtractOrder : Base.ExtractOrder
    {
        protected override Dictionary<string, EnumUpOrderType> _dicBillTypeMapper
        {
            get
            {
                // Here the keys are bill names rather than codes. They are the same four strings
                // as in _mutitleOrderType, so every category listed below has a mapping.
                return new Dictionary<string, EnumUpOrderType>()
                {
                    { "销售单", EnumUpOrderType.醒目销售管理软件_销售单 },
                    { "销售退货单",EnumUpOrderType.醒目销售管理软件_销售退货单},
                    { "采购单", EnumUpOrderType.醒目销售管理软件_采购单},
                    { "采购退货单",EnumUpOrderType.醒目销售管理软件_采购退货单},
                };
            }
        }

        protected override string GetErpDbName(int shopId)
        {
            // The shop ID, as a string, is passed with "dbname" to app settings to find that
            // shop's ERP database.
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
                // Lists all four bill names, in the same spelling as the mapper keys.
                return new List<string>() { "销售单", "销售退货单", "采购单", "采购退货单" };
            }
        }
    }
}
