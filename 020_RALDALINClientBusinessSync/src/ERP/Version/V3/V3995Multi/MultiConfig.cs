/*
 * Provides the ledger list for a master ledger. It rejects a null master or a shopId of zero or
 * less, and otherwise returns a newly created empty list.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V3.V3995Multi
{
    /// <summary>
    /// 第三方开放平台多账套接口
    /// (Hopson、J6、OpenPlant、奕阳通)多账套版本
    /// </summary>
    [global::RALDALIN.Client.Infrastructure.Version("3.9.9.5")]
    public class MultiConfig : IMultiConfig
    {
        public override List<RaldalinMultiDBInfo> GetMultiDbList(RaldalinMultiDBInfo masterDb)
        {
            // A shopId of 0 or below counts the same as a missing master.
            if (masterDb == null || masterDb.shopId <= 0)
            {
                throw new BusinessException("主账套信息不能为空");
            }

            var list = new List<RaldalinMultiDBInfo>();

            return list;
        }
    }
}
