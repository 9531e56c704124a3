/*
 * Empty subclass; every Buy member comes from CMSQIIV175.Buy.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.Utils;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMNET175
{
    public class Buy : CMSQIIV175.Buy
    {
    
    }
}
