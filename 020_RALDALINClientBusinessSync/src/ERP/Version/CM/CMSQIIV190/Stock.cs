/*
 * Declares no members and uses the CMSQIIV185 Stock behaviour unchanged here.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.CM.Base;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV190
{
    public class Stock : CMSQIIV185.Stock
    {
    }
}
