/*
 * The V65 multi-ledger Buy derives from V50.Buy and overrides nothing. Purchase handling runs the
 * V50 code unchanged.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using System;


namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V65Multi
{
    public class Buy : global::RALDALIN.Client.Business.Sync.ERP.Version.S3.V50.Buy
    {
       
    }
}
