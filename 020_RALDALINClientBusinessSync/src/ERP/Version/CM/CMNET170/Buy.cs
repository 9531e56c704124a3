/*
 * Empty subclass; every Buy member comes from CMSQIIV170.Buy.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.Utils;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMNET170
{
    public class Buy : CMSQIIV170.Buy
    {
     
    }
}
