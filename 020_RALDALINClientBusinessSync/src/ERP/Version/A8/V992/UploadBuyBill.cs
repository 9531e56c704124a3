/*
 * Declares the V992 purchase-bill upload class, which adds nothing to V991.UploadBuyBill, so
 * uploads run through the V991 logic as it is.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryResult;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V992
{
    /// <summary>
    /// 上传采购单业务
    /// </summary>
    public class UploadBuyBill : V991.UploadBuyBill
    {
        public UploadBuyBill() : base()
        {
        }
    }
}
