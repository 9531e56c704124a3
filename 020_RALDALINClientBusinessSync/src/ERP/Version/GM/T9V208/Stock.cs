/*
 * Stock here subclasses T9V205.Stock without overriding anything, so callers get exactly the
 * inherited stock behaviour for every method.
 */
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Version.CM;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V208
{
    public class Stock : T9V205.Stock
    {

    }
}
