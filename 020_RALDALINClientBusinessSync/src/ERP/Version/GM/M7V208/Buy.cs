/*
 * Purchase handling for this version is inherited from T9V208.Buy. The class body holds only an
 * empty region, so no method is overridden or added.
 */
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using System;
using System.Data.SqlClient;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.Utils;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.M7V208
{
    public class Buy : global::RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V208.Buy
    {
        #region 采购单

        #endregion

    }
}
