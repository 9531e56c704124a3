using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using System;
using System.Data.SqlClient;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.ERP.Interface;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JRSPRJ.Base
{
    /// <summary>
    /// 金融软件:库存更新金蝶K3接口类
    /// </summary>
    public class Stock : IStock
    {
    }
}
