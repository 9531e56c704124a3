/*
 * Carries the V120 configuration into V190 by deriving from V120 rather than V170, so the V170
 * CheckSDK token exchange does not apply; the constructor does nothing.
 */
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.SDK.JalveVan;
using RALDALIN.SDK.JalveVan.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V190
{
    public class Config : V120.Config
    {
        public Config()
        {

        }
    }
}
