/*
 * Supplies the JIARISOFT values for the base order extraction. These are the mapping from numeric
 * bill codes to order types, the ERP database name per shop, the sync database prefix and two
 * order category names.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.Enum;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.JIARISOFT
{
    public class ExtractOrder : Base.ExtractOrder
    {
        /*
            34	采购单 JH进货
            6	采购退货 JT进货退货
            11	销售单 XS销售
            45	销售退货 XT销售退货
*/
        protected override Dictionary<string, EnumUpOrderType> _dicBillTypeMapper
        {
            get
            {
                // The keys are the numeric bill codes written as strings, so a lookup must use
                // "11" rather than the number 11. A new dictionary is built on every read.
                return new Dictionary<string, EnumUpOrderType>()
            {
                    { "34", EnumUpOrderType.家日软件_采购单},
                    { "6",  EnumUpOrderType.家日软件_采购退货单},
                    { "11", EnumUpOrderType.家日软件_销售单},
                    { "45",  EnumUpOrderType.家日软件_销售退货单},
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
                return new List<string>() { "采购单", "销售单" };//售后单此处不同步。
            }
        }
    }
}
