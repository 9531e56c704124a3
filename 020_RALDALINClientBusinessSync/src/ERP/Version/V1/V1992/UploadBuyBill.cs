using System;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V1.V1992
{
    /// <summary>
    /// 上传采购单
    /// </summary>
    public class UploadBuyBill : A8.V992.UploadBuyBill
    {
    }
}
