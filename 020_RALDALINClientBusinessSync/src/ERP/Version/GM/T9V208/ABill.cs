/*
 * ABill here is a subclass of T9V205.ABill with an empty body, so every call made on it runs the
 * T9V205 implementation without change.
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
using RALDALIN.Client.Business.Sync.Utils;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V208
{
    public class ABill : T9V205.ABill
    {

    }
}
