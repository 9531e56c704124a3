using System;
using RALDALIN.Client.Business.Sync.Adapter;
using RALDALIN.Client.Business.Sync.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.SDK;
using RALDALIN.SDK.Converts;
using RALDALIN.SDK.Exceptions;
using RALDALIN.SDK.Validates;
using RALDALIN.Client.Infrastructure.Core;
using RALDALIN.Client.Infrastructure.DataBase.ErpEntity;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Infrastructure.DataBase.BaseEntity;
using RALDALIN.Client.Infrastructure.Common;
using RALDALIN.Client.Business.Sync.Model.V2;

using RALDALIN.Client.Business.Sync.ERP.Version.A8.My;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V985
{
    /// <summary>
    /// Purchase sync for this release adds nothing, so every step comes from V984.
    /// </summary>
    public class Buy :V984.Buy
    {
    }
}
