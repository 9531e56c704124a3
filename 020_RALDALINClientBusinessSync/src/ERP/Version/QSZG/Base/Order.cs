/*
 * Declares the order sync type with no members of its own, so all its behavior comes from IOrder.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QSZG.Base
{
    public class Order : IOrder
    {
    }
}
