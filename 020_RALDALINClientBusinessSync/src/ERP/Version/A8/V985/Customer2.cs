using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.Adapter;
using RALDALIN.Client.Infrastructure.Core;
using RALDALIN.Client.Infrastructure.DataBase.BaseEntity;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Infrastructure.DataBase.ErpEntity;
using RALDALIN.SDK;
using RALDALIN.SDK.Converts;
using RALDALIN.Client.Infrastructure.Common;
using RALDALIN.Client.Business.Sync.Model;

using RALDALIN.Client.Business.Sync.ERP.Version.A8.My;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V985
{
    /// <summary>
    /// Inherits all V984 behaviour with no changes for this release.
    /// </summary>
    public class Customer2 : V984.Customer2
    {
    }
}
