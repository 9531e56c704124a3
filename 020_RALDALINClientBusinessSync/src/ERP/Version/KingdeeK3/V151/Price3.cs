using System;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeK3.V151
{
    /// <summary>
    /// 商品调价单-用批发价上传
    /// </summary>
    public class Price3 : V150.Price3
    {
    }
}
