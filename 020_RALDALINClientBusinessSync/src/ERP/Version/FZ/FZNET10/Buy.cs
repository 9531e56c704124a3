using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.Utils;
using System;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.RALDALIN;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZ.FZNET10
{
    /// <summary>
    /// 采购入库
    /// </summary>
    public class Buy : FZNET97.Buy
    {

    }
}
