using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.ERP.ErpReturnInfo;
using RALDALIN.Client.Model.zwcAPI;
using RALDALIN.Msg.Push;
using RALDALIN.Msg.Push.Params;
using RALDALIN.SDK;
using RALDALIN.SDK.HH.ModelParam;
using RALDALIN.SDK.SymeVia;
using RALDALIN.SDK.BelvaLix;
using RALDALIN.SDK.RALDALINModel;
using System;
using RALDALIN.SDK.FxS3;
using RALDALIN.SDK.FxS3.ModelResult;
using RALDALIN.SDK.FxS3.ModelParam;
using RALDALIN.SDK.FxS3.ModelEnum;
using RALDALIN.SDK.RENMETRA;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.ERP.Base;
using RALDALIN.Client.Model.ERP.ErpTransferInfo;
using LitJson;
using RALDALIN.SDK.AlneRix;
using RALDALIN.SDK.JalveVan;
using RALDALIN.SDK.SELDAZO;
using RALDALIN.SDK.SELDAZO.ModelParam;
using RALDALIN.SDK.SELDAZO.Dtos;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V50
{
    /// <summary>
    /// Sales inherit V20 here; V53 overrides the posting calls.
    /// </summary>
    public class Order : V20.Order
    {
    }
}
