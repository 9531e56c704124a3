/*
 * Empty subclass; every Buy member comes from CMSQIIV180.Buy.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.Utils;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMNET180
{
    public class Buy : CMSQIIV180.Buy
    {
    
    }
}
