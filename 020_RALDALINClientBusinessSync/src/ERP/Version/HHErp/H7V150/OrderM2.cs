/*
 * Serves H7V150 with the HH V150 OrderM2 unchanged. Unlike Order in this namespace, which builds
 * on HH V133, it takes its behaviour from the V150 line and declares only an empty constructor.
 */
using System;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V150;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.Base;
using RALDALIN.Client.Model.Price;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H7V150
{
    public class OrderM2 : HH.V150.OrderM2
    {
        public OrderM2() { }
    }
}
