/*
 * Configures the shared order extractor for MaiBoETL. It maps bill-type names to upload order
 * types and supplies the ERP database name and prefix; the multi-order type list is left to the
 * base class.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.MaiBoETL
{
    public class ExtractOrder : global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base.ExtractOrder
    {
        /// <summary>
        /// Several names share a target: three map to sale, two to salereturn and two to stock. The
        /// mapping therefore can't be reversed to recover the source name. Keys must match the
        /// stored text exactly.
        /// </summary>
        protected override Dictionary<string, EnumUpOrderType> _dicBillTypeMapper { get { return new Dictionary<string, EnumUpOrderType> { { "进货退出", EnumUpOrderType.purchasereturn }, { "销售", EnumUpOrderType.sale }, { "实物代垫", EnumUpOrderType.appbydelegation }, { "收回委托商品", EnumUpOrderType.salereturn }, { "进货", EnumUpOrderType.purchase }, { "盘亏", EnumUpOrderType.stock }, { "补期初库存", EnumUpOrderType.initialinventory }, { "现款销售", EnumUpOrderType.sale }, { "盘盈", EnumUpOrderType.stock }, { "销货退回", EnumUpOrderType.salereturn }, { "委托出库", EnumUpOrderType.sale } }; } }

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


    }
}
