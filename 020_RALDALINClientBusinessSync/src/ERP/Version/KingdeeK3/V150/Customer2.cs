/*
 * Makes the V141 Customer2 available as the V150 Customer2; the body is empty, so all behaviour is
 * inherited from V141.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Version.KingdeeK3.V141;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeK3.V150
{
    public class Customer2 : V141.Customer2
    {
    }
}
