/*
 * Declares WMS for this version. It derives from HH.V133.WMS and adds only an explicit empty
 * public constructor.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using System;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.ERP.Version.HH;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SYREREX.V150
{
    public class WMS : HH.V133.WMS
    {
        public WMS()
        {
        }
    }
}
