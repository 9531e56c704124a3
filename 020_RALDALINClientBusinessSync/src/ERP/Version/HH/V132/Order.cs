/*
 * Declares two V132 classes, Order and OrderM2, which take over V131.Order and V131.OrderM2
 * without adding or overriding anything.
 */
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Common;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V132
{
    public class Order : V131.Order
    {
    }

    public class OrderM2 : V131.OrderM2
    {
    }
}
