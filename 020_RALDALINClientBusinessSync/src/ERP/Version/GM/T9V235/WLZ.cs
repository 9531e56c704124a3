using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V235
{
    public class WLZ : Version.GM.T9V228.WLZ
    {
        /// <summary>
        /// 物流宝获取销售收款明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public override BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel> GetSaleAccountList(IDataBase db, WLZQueryParam model)

        {
            // This delegates to the RENMETRA V235 implementation instead of the T9V228 base query.
            return new global::RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV235.WLZ().GetSaleAccountList(db, model);
        }
    }
}
