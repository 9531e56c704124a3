/*
 * Declares the KmJxc order class with an empty body, so it adds nothing of its own to
 * ERP.Interface.IOrder.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.D9;
using System;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
namespace RALDALIN.Client.Business.Sync.ERP.Version.KmJxc.Base
{
    public class Order : ERP.Interface.IOrder
    {
    }
}
