/*
 * Inherits CMSQIIV205's configuration logic and changes only how accounting subjects are fetched:
 * GetAccounting keeps its three-argument public signature but calls a base overload that takes one
 * extra fixed argument.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV205;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV208
{
    public class Config : CMSQIIV205.Config
    {
        /// <summary>
        /// 获取财务科目
        /// </summary>
        /// <param name="dbServer"></param>
        /// <param name="dbUser"></param>
        /// <param name="dbPsw"></param>
        /// <returns></returns>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            // Server, user and password pass through unchanged, and the literal "20.8" is added as
            // the fourth argument.
            return base.GetAccounting(dbServer, dbUser, dbPsw, "20.8");
        }
    }

}
