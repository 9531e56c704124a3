/*
 * Empty subclass; every Buy member comes from CMSQIIV185.Buy.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.Utils;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C9196
{
    public class Buy : CMSQIIV185.Buy
    {

    }
}
