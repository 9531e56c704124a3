using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Data.SqlClient;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V180
{
    /// <summary>
    /// 价格
    /// </summary>
    public class Price : Base.Price
    {

    }
}
