/*
 * Configures the shared order extractor for SAPBO. Four bill names map one-to-one to four upload
 * order types, and the ERP database name and prefix are supplied.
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

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.SAPBO
{
    public class ExtractOrder : global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base.ExtractOrder
    {

        protected override Dictionary<string, EnumUpOrderType> _dicBillTypeMapper { get { return new Dictionary<string, EnumUpOrderType> { { "销售单", EnumUpOrderType.sale }, { "销售退货单", EnumUpOrderType.salereturn }, { "采购单", EnumUpOrderType.purchase }, { "采购退货单", EnumUpOrderType.purchasereturn } }; } }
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

        /// <summary>
        /// Lists exactly the four names used as keys in _dicBillTypeMapper; a bill type added to
        /// one should be added to both.
        /// </summary>
        protected override List<string> _mutitleOrderType { get { return new List<string> { "销售单", "销售退货单", "采购单", "采购退货单" }; } }
    }
}
