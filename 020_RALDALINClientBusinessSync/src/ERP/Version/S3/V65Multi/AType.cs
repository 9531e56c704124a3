/*
 * The V65 multi-ledger AType derives from V50.AType and overrides nothing. Every call runs the V50
 * code unchanged.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using System;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V65Multi
{
    public class AType : global::RALDALIN.Client.Business.Sync.ERP.Version.S3.V50.AType
    {
       
    }
}
