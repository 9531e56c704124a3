/*
 * Makes V150 Stock available as the V151 Stock; the class declares nothing, so all behaviour is
 * inherited from the V150 base.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeK3.V151
{
    public class Stock : V150.Stock
    {
    }
}
