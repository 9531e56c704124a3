using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.Result;
using System;
using RALDALIN.Msg.Push;
using System.Linq.Expressions;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV205
{
    /// <summary>
    /// 销售单写入
    /// </summary>
    public class UploadSaleBill : CMSQIIV200.UploadSaleBill
    {

    }
}
