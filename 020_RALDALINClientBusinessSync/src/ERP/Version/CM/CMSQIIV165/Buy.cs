/*
 * Empty subclass; every Buy member comes from Base.Buy.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.Utils;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV165
{
    public class Buy : Base.Buy
    {
    
    }
}
