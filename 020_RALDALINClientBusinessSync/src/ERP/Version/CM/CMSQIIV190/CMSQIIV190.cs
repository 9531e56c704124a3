using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV190
{

    /// <summary>
    /// These classes inherit V185 behaviour unchanged.
    /// </summary>
    public class ABill : ERP.Version.CM.CMSQIIV185.ABill { }

    // <summary>
    /// 往来单位类型
    /// </summary>
    public class AType : ERP.Version.CM.CMSQIIV185.AType { }

    // <summary>
    /// 采购任务单 录入 审核 列表 详情接口
    /// </summary>
    public class Buy : ERP.Version.CM.CMSQIIV185.Buy { }

    public class Config : ERP.Version.CM.CMSQIIV185.Config
    {
        /// <summary>
        /// 获取认证信息 
        /// </summary>
        /// <param name="dbServer"></param>
        /// <param name="dbUser"></param>
        /// <param name="dbPsw"></param>
        /// <returns></returns>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            // "19.0" is the version tag passed to the base account lookup. V200 overrides this
            // method with "20.0".
            return GetAccounting(dbServer, dbUser, dbPsw, "19.0");
        }
    }
    
}
