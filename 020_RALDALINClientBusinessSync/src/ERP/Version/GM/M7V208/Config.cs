/*
 * Configuration for this version inherits T9V208.Config and overrides only the three-argument
 * GetAccounting. That override forwards to the inherited four-argument overload with a fixed extra
 * string.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.M7V208
{
    public class Config : global::RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V208.Config
    {


        #region 查询系统设置科目列表
        /// <summary>
        /// Need override
        /// </summary>
        /// <param name="dbServer"></param>
        /// <param name="dbUser"></param>
        /// <param name="dbPsw"></param>
        /// <returns></returns>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            // Forwards the same server, user and password, adding the constant "20.8" as the
            // fourth argument.
            return GetAccounting(dbServer, dbUser, dbPsw, "20.8");
        }
        #endregion
    }
}
