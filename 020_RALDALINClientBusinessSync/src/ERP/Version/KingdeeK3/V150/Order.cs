/*
 * Makes the V141 Order available as the V150 Order; the class adds and overrides nothing, so every
 * member comes from V141.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.KingdeeK3.V141;
using RALDALIN.Client.Infrastructure.Extension;
using System;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeK3.V150
{
    public class Order : V141.Order
    {
    }
}
