/*
 * Declares the V993 purchase handler, which inherits all of its behaviour from the V992 purchase
 * class without overriding anything.
 */
using System;

using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.RALDALIN;

using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V992;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V993
{
    public class Buy : V992.Buy
   {
   }
}
