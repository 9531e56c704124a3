using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.RALDALINClientResult;
using RALDALIN.SDK.JalveVan;
using RALDALIN.SDK.JalveVan.Param;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V180
{
    /// <summary>
    /// 付款单接口
    /// </summary>
    public class Payment : V160.Payment
    {

    }
}
