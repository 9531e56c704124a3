using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.Utils;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV165
{
    /// <summary>
    /// 商品表结构
    /// </summary>
    public class Product 
        : Base.Product
    {
    
    }
}
