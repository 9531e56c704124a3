/*
 * Maps LaLaGou bill types for the shared order extractor and gives the base two order type names
 * for its multi-order setting.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.LaLaGou
{
    public class ExtractOrder : global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base.ExtractOrder
    {
        /// <summary>
        /// Keys are numeric codes held as strings, so a lookup must use "34", not the number 34.
        /// Both getters build a new collection on each read.
        /// </summary>
        protected override Dictionary<string, EnumUpOrderType> _dicBillTypeMapper { get { return new Dictionary<string, EnumUpOrderType> { { "34", EnumUpOrderType.purchase }, { "6", EnumUpOrderType.purchasereturn }, { "11", EnumUpOrderType.sale }, { "45", EnumUpOrderType.salereturn } }; } }
        protected override List<string> _mutitleOrderType { get { return new List<string> { "采购单", "销售单" }; } }
    }
}
