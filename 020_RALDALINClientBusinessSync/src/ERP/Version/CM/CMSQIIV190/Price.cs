/*
 * Declares no members and keeps the CMSQIIV185 Price behaviour.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.CM.Base;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV190
{
    public class Price : CMSQIIV185.Price
    {

    }
}
