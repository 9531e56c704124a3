/*
 * Exposes the V97 SType unchanged under the V98 namespace; the subclass adds and overrides
 * nothing.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V97;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V98
{
    public class SType : V97.SType
    {
    }
}
