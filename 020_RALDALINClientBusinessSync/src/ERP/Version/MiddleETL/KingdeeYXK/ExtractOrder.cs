/*
 * Kingdee YXK settings for the base order extractor: the three bill types to read, how each maps
 * to an upload order type, and where the database name and procedures are found.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.Enum;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.KingdeeYXK
{
    public class ExtractOrder:Base.ExtractOrder
    {
        /// <summary>
        /// Each read builds a new dictionary. Its keys match the _mutitleOrderType entries, so
        /// every bill type fetched passes the base's mapper filter.
        /// </summary>
        protected override Dictionary<string, EnumUpOrderType> _dicBillTypeMapper => new Dictionary<string, EnumUpOrderType>() {
            { "销售出库单",EnumUpOrderType.SALE},
            { "销售退货单",EnumUpOrderType.SALEREJECTION},
            { "采购单",EnumUpOrderType.RECEIPT }
        };

        protected override string GetErpDbName(int shopId)
        {
            // The shop's dbname setting becomes the dbName parameter of the header and detail
            // procedures.
            return WebConfigHelper.GetappSettings(shopId.ToString(), "dbname");
        }

        /// <summary>
        /// Procedures live in the raldalin_sys_data database under the default schema.
        /// </summary>
        protected override string _dbFullName => "raldalin_sys_data..";

        /// <summary>
        /// A non-empty list makes the base read every page of each type and return them merged as
        /// one page.
        /// </summary>
        protected override List<string> _mutitleOrderType => new List<string>() { "销售出库单", "销售退货单", "采购单" };
    }
}
