/*
 * Inherits V98's Stock unchanged for V984; V985's Stock subclasses it and overrides the three
 * batch-selection lookups.
 */
using System;

using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V98;

using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Model;


namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V984
{
    public class Stock : V98.Stock
    {
    }
}
