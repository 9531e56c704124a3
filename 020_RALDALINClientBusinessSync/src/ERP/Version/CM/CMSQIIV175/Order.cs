/*
 * Extends CMSQIIV170.Order and overrides getPeriod with the same result it already gives: the
 * current local year and month formatted yyyyMM.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV170;
using RALDALIN.Client.Infrastructure.DataBase;
using System;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.Utils;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV175
{
    public class Order : CMSQIIV170.Order
    {

        public override string getPeriod()
        {
            return DateTime.Now.ToString("yyyyMM");
        }

    }
}
