/*
 * Reuses the V141 Config as the V150 Config; the class declares no members, so all its behaviour
 * is inherited from V141.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Version.KingdeeK3.V141;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.Extension;
using System.Data.SqlClient;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeK3.V150
{
    public class Config : V141.Config
    {
    }
}
