/*
 * Makes V150 OrderM2 available as the V151 OrderM2; the class body is empty, so every member is
 * whatever the V150 base class provides.
 */
using System;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeK3.V151
{
    public class OrderM2 : V150.OrderM2
    {
    }
}
