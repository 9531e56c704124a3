/*
 * The order handler for this ERP version adds only the billtype constant and an empty constructor,
 * so the rest of its behaviour comes from the IOrder base.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.QueryParam;
using System;
using RALDALIN.Client.Model.Enum;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JRSPRJ.Base
{
    public class Order : IOrder
    {
        public const string billtype = "10";


        public Order()
        {
        }
    }
}
