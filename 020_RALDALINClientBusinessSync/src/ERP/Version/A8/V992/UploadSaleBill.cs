/*
 * Declares the V992 sale-order upload class, which adds no members to V991.UploadSaleBill, so
 * every upload step is inherited from that base unchanged.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryResult;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V992
{
    /// <summary>
    /// 上传销售订单
    /// </summary>
    public class UploadSaleBill : V991.UploadSaleBill
    {
        public UploadSaleBill()
        {
        }

        
    }
}
