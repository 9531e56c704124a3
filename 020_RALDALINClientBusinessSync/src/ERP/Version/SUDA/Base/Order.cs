/*
 * Adds no members to IOrder, so the SUDA base order type has only what IOrder itself provides.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using System;
using System.Transactions;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.DataBase;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SUDA.Base
{
    public class Order : IOrder
    {
    }
}
