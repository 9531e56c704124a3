/*
 * Reuses V150 Config as the V151 Config unchanged, which in turn passes straight through to V141.
 */
using System;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeK3.V151
{
    public class Config : V150.Config
    {
    }
}
