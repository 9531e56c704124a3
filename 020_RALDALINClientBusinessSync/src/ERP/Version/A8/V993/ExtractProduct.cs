using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.MethodResult;
using System;
using System.Data.Common;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.Utils;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V993
{
    /// <summary>
    /// 抽取商品
    /// </summary>
    public class ExtractProduct : Base.ExtractProduct
    {

    }
}
