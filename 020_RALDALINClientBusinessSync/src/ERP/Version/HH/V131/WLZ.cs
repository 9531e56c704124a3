/*
 * Exposes the V130 WLZ behaviour unchanged under the V131 namespace. The class adds no members, so
 * every call resolves to the V130 implementation.
 */
using System;
using System.Web;

using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Model.Common;
using RALDALIN.Client.Infrastructure.Extension;

using RALDALIN.Client.Business.Sync.ERP.Version.HH.Base;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V131
{
    public class WLZ : global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V130.WLZ
    {
        
    }
}
