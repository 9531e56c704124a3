/*
 * Receipt-bill import for this version is the T9V210 ABill unchanged. The class declares only an
 * empty public constructor, which implicitly runs the base parameterless constructor.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.M7V210
{
    public class ABill : global::RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V210.ABill
    {
        public ABill()
        {

        }
    }
}
