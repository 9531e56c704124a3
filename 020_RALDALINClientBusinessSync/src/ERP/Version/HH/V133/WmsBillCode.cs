/*
 * Reuses the V132 WmsBillCode implementation as the V133 version, with no overrides or additions.
 * All members are inherited, so changes made to the V132 class apply here as well.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure.DataBase;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V133
{
    using global::RALDALIN.Client.Infrastructure.Extension;
    using System;
    using global::RALDALIN.Client.Model.APIResult;
    using global::RALDALIN.Client.Model;
    using global::RALDALIN.Client.Model.RALDALINClientResult;

    public class WmsBillCode : global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V132.WmsBillCode
    {
    }
}
