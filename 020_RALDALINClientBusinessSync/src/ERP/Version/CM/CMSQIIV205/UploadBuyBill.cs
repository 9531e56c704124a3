using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.Result;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV205
{
    /// <summary>
    /// 采购单写入
    /// </summary>
    public class UploadBuyBill : CMSQIIV200.UploadBuyBill
    {

    }
}
