/*
 * Makes the YunSMBV80 order extraction available as the YunSMBV90 version, inheriting all of its
 * behaviour without any overrides.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeKIS.YunSMBV90
{
    public class ExtractOrder : YunSMBV80.ExtractOrder
    {
    }
}
