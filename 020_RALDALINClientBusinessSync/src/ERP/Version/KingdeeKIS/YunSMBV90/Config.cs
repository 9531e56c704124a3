/*
 * Reuses the YunSMBV80 configuration unchanged for the YunSMBV90 version.
 */
using RALDALIN.Client.Infrastructure;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeKIS.YunSMBV90
{
    public class Config : YunSMBV80.Config
    {
    }
}
