/*
 * Counterparty handling for the multi-account 2.28 variant. It inherits everything from
 * CMSQIIV215Multi.WLZ and changes only one step: the multi-account sale-account list is fetched
 * with the CMSQIIV228 WLZ implementation.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV185;
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV215Multi;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.SDK.RENMETRA.ModelResult;
using RALDALIN.SDK.RENMETRA.ModelParam;
using RALDALIN.SDK.RENMETRA;
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV228;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV228Multi
{
    /// <summary>
    /// 往来单位-CM-SQL-IIV-2.28
    /// </summary>
    public class WLZ : CMSQIIV215Multi.WLZ
    {
        protected override BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel> GetMultiSaleAccountListRENMETRA(IDataBase db, WLZQueryParam model)
        {
            // A new CMSQIIV228.WLZ is created on every call. The global:: qualified name is needed
            // because inside this class the bare name WLZ would resolve to this class itself.
            return new global::RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV228.WLZ().GetSaleAccountListRENMETRA(db, model);
        }
    }
}
