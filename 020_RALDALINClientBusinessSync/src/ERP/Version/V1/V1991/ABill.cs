using System;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V1.V1991
{
    /// <summary>
    /// 收付款单
    /// </summary>
    public class ABill : A8.V991.ABill
    {
       
    }
}
