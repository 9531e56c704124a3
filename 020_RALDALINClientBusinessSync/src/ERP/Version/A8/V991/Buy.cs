/*
 * Exposes the V99.Buy behaviour under the V991 namespace through an empty subclass that overrides
 * nothing.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V988;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.Utils;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V991
{
    public class Buy:V99.Buy
    {
    
    }
}
