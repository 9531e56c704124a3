using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.Result;
using RALDALIN.Msg.Push;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV208
{
    /// <summary>
    /// 销售单写入
    /// </summary>
    public class UploadSaleBill : CMSQIIV205.UploadSaleBill
    {

    }
}
