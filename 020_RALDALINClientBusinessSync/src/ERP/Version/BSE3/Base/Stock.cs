/*
 * Declares Stock as an IStock for this ERP version; it adds no members or overrides, so its
 * behaviour is whatever IStock supplies.
 */
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.SDK;
using RALDALIN.SDK.RENMETRA;
using System.Collections.Immutable;

namespace RALDALIN.Client.Business.Sync.ERP.Version.BSE3.Base
{
    public class Stock : IStock
    {
    }//end
}
