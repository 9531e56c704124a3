/*
 * Order import for this version is T9V210.Order unchanged. The class declares no members, so all
 * order behaviour is inherited.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.M7V210
{
    public class Order : global::RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V210.Order
    {

    }
}
