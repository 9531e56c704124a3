using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV210
{
    /// <summary>
    /// WMS模块接口 of 21.0: the 20.8 behaviour, and the bills' serial numbers as GM reads them from
    /// the same tables.
    /// </summary>
    public class WMS : CMSQIIV208.WMS
    {
        public virtual Dictionary<string, List<string>> GetSerialNoDic(IDataBase db, string vchcode, string vchtype, RaldalinUpOrderBillConfig billConfig = null)
        {
            return new GM.T9V210.WMS().GetSerialNoDic(db, vchcode, vchtype, billConfig);
        }
    }
}
