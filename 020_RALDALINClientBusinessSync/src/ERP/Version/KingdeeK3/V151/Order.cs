/*
 * Makes V150 Order available as the V151 Order with no members of its own; through V150 it runs
 * V141's implementation.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeK3.V151
{
    public class Order : V150.Order
    {
    }
}
