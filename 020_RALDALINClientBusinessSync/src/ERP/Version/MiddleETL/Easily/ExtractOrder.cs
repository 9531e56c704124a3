/*
 * Supplies the Easily-specific values that the base order extraction reads. These are the
 * bill-code to order-type mapping, the ERP database name per shop, the prefix for the sync
 * database and the order category names.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.Enum;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Easily
{
    public class ExtractOrder : Base.ExtractOrder
    {
        protected override Dictionary<string, EnumUpOrderType> _dicBillTypeMapper
        {
            get
            {
                // A new dictionary is built on every read. "XS" and "XR" both map to the same
                // sales type, so bills with either code are uploaded as that one type.
                return new Dictionary<string, EnumUpOrderType>()
            {
                    { "JT", EnumUpOrderType.E店商_进退货},
                    { "JH",  EnumUpOrderType.E店商_进货},
                    { "XS", EnumUpOrderType.E店商_销售},
                    { "XT",  EnumUpOrderType.E店商_销退},
                    { "XR",  EnumUpOrderType.E店商_销售},
            };

            }
        }

        protected override string GetErpDbName(int shopId)
        {
            // The shop ID, turned into a string, is passed with "dbname" to app settings to find
            // that shop's ERP database.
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
                // A new two-entry list of order category names is built on every read.
                return new List<string>() { "销售类", "采购类" };
            }
        }
    }
}
