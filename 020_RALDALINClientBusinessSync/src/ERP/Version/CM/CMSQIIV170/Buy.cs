/*
 * Base.Buy with only getPeriod replaced, so that it returns the current local year and month
 * formatted as yyyyMM.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.Utils;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV170
{
    public class Buy : Base.Buy
    {
        public override string getPeriod()
        {
            return DateTime.Now.ToString("yyyyMM");
        }



    }
}
