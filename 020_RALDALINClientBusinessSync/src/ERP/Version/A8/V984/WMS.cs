/*
 * Derives directly from Base.WMS rather than from a V98 class and adds nothing; V985's WMS builds
 * on it.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.A8.Base;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V984
{
    public class WMS: Base.WMS
    {
    }
}
