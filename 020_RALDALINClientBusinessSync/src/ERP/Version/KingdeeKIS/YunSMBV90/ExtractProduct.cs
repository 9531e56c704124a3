/*
 * Carries the YunSMBV80 product extraction over to YunSMBV90 unchanged, with no members added or
 * overridden.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeKIS.YunSMBV90
{
    public class ExtractProduct : YunSMBV80.ExtractProduct
    {
    }
}
