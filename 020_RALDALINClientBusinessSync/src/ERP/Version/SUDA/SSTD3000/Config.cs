/*
 * Uses the Pro3000 account-set lookup unchanged for SSTD3000 and adds no members of its own.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SUDA.SSTD3000
{
    public class Config : Version.SUDA.Pro3000.Config
    {
    }
}
