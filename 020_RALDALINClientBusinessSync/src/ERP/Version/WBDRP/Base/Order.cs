/*
 * Declares the Order class for this ERP version. Beyond what it inherits from IOrder, it adds only
 * a billtype constant with the value 10.
 */
using System;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.Enum;

namespace RALDALIN.Client.Business.Sync.ERP.Version.WBDRP.Base
{
    public class Order : IOrder
    {
        #region 策略
       
        public const string billtype = "10";
        #endregion
    }
}
