/*
 * Base.Order with getPeriod returning the current local month as yyyyMM.
 */
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV170
{
    public class Order : Base.Order
    {

        public override string getPeriod()
        {
            return DateTime.Now.ToString("yyyyMM");
        }

    }
}
