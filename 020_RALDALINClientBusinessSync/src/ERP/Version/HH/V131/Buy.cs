/*
 * Makes V130.Buy available as the V131 Buy, with no added or overridden members, so it behaves
 * exactly like that base.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V131
{
    public class Buy : V130.Buy
    {

    }
}
