/*
 * Empty subclass; every Buy member comes from CMSQIIV200.Buy.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.Utils;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C9200
{
    public class Buy : CMSQIIV200.Buy
    {

    }
}
