/*
 * The V65 multi-ledger ABill adds nothing to V53.ABill. Every inherited call runs the V53 code
 * against whichever database the caller passes.
 */
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using System;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync.ERP;
using RALDALIN.SDK.FxS3;
using RALDALIN.SDK.FxS3.ModelParam;
using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V65Multi
{
    /// <summary>
    /// To make a ledger-specific change, override the V53 member here.
    /// </summary>
    public class ABill : global::RALDALIN.Client.Business.Sync.ERP.Version.S3.V53.ABill
    {
       
    }
}
