using System;
using RALDALIN.Client.Business.Sync;
using RALDALIN.Client.Infrastructure.DataBase;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V210
{
    /// <summary>
    /// T9系列版本（本地部署）
    /// </summary>
    public class UploadSaleBill : T9V208.UploadSaleBill
{
}
}
