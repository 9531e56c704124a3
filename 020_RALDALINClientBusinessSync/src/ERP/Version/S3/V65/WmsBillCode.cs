/*
 * Declares the V65 bill-code type with no members of its own. Every call is served by what
 * IWmsBillCode itself provides.
 */
using System;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.Utils;

using RALDALIN.SDK.FxS3;
using RALDALIN.SDK.FxS3.ModelParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V65
{
    /// <summary>
    /// Any member added here becomes this version's bill-code behaviour.
    /// </summary>
    public class WmsBillCode : global::RALDALIN.Client.Business.Sync.ERP.Interface.IWmsBillCode
    {
    }
}
