/*
 * Supplies the order-sync class for this back-office version, which adds only the billtype
 * constant to what it inherits.
 */
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.ERP.Interface;
namespace RALDALIN.Client.Business.Sync.ERP.Version.ZZRJ.Base
{
    public class Order : global::RALDALIN.Client.Business.Sync.ERP.Interface.IOrder
    {
        #region 订单处理
        /// <summary>
        /// The bill type code for this version; because it is a const, its value is compiled into
        /// any code that reads it.
        /// </summary>
        public const string billtype = "10";
        #endregion
    }
}
