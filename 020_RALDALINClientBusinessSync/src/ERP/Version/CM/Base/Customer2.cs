/*
 * Declares the base partial class Customer2, which holds only an empty public constructor and is
 * the parent of the version-specific Customer2 further down.
 */
using System;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.SDK.RENMETRA;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.Base
{
    public partial class Customer2
    {
        public Customer2()
        { }

    }
}
