/*
 * Inherits everything from V984 Buy; no member is overridden or added here.
 */
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.SDK;
using RALDALIN.Client.Infrastructure.Log;


namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V985
{
    public class Buy :V984.Buy
    {
    }
}
