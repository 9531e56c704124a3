/*
 * Exposes the A8 V993 ABill, AType and Buy types under the V3995Multi namespace as subclasses that
 * add no members.
 */
using System;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using System.Collections.Immutable;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V993;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V3.V3995Multi
{
    public class ABill : A8.V993.ABill
    {
    }

    public class AType : A8.V993.AType
    {
    }

    public class Buy : A8.V993.Buy
    {
    }
}
