/*
 * Configures the shared order extractor for KmYdPfw. It maps bill-type codes to upload order
 * types, takes the ERP database name from app settings per shop, and supplies the database prefix
 * and the multi-order type names.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Web;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.KmYdPfw
{
    public class ExtractOrder : global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base.ExtractOrder
    {

        /// <summary>
        /// A new dictionary is built on every read. Keys are the ERP's two-letter bill codes and
        /// must match exactly, so an unlisted code has no mapping.
        /// </summary>
        protected override Dictionary<string, EnumUpOrderType> _dicBillTypeMapper { get { return new Dictionary<string, EnumUpOrderType> { { "SO", EnumUpOrderType.sale }, { "RI", EnumUpOrderType.salereturn }, { "PI", EnumUpOrderType.purchase }, { "RO", EnumUpOrderType.purchasereturn }, { "PQ", EnumUpOrderType.stock } }; } }

        protected override string GetErpDbName(int shopId)
        {
            return WebConfigHelper.GetappSettings(shopId.ToString(), "dbname");
        }

        protected override string _dbFullName
        {
            get
            {
                return "raldalin_sys_data..";
            }
        }

        protected override List<string> _mutitleOrderType { get { return new List<string> { "销售单", "其他单据", "盘点单" }; } }


    }
}
