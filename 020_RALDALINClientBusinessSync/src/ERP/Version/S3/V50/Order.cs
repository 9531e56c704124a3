/*
 * Declares V50 Order with no members of its own, so everything comes from V20.Order. V53.Order
 * builds on it and overrides toS3API, ToS3APISaleBack and GetErpOrderCustomFields.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Msg.Push;
using RALDALIN.SDK;
using RALDALIN.SDK.SymeVia;
using RALDALIN.SDK.BelvaLix;
using System;
using RALDALIN.SDK.FxS3;
using RALDALIN.SDK.FxS3.ModelResult;
using RALDALIN.SDK.FxS3.ModelParam;
using RALDALIN.SDK.RENMETRA;
using RALDALIN.Client.Model.QueryParam;
using LitJson;
using RALDALIN.SDK.AlneRix;
using RALDALIN.SDK.JalveVan;
using RALDALIN.SDK.SELDAZO;
using RALDALIN.SDK.SELDAZO.ModelParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V50
{
    public class Order : V20.Order
    {
    }
}
