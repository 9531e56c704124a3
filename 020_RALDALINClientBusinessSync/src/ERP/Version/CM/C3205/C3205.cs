/*
 * Declares four empty classes, each deriving from the same-named class in the C9205 namespace, so
 * every member here behaves exactly as it does in C9205.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Version.CM;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync.ERP.Version.CM.C9205;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C3205
{
    public class ABill : ERP.Version.CM.C9205.ABill
    {
    }

    public class AType : ERP.Version.CM.C9205.AType
    {
    }

    public class Buy : ERP.Version.CM.C9205.Buy
    {
    }

    public class Config : ERP.Version.CM.C9205.Config
    {
    }
}
