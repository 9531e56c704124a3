/*
 * Declares the order type for this ERP version, holding only a bill-type constant.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YSRJ.Base
{
    public class Order : IOrder
    {
        /// <summary>
        /// Fixed bill-type code, kept as a string.
        /// </summary>
        public const String billtype = "10";

    }
}
