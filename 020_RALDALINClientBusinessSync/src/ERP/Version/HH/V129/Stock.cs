using RALDALIN.Client.Business.Sync.ERP.Version.HH.V128;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V129
{
    /// <summary>
    /// Adds nothing to V128.Stock; it lets version 129 be selected while the V128 behaviour is
    /// kept.
    /// </summary>
    public class Stock : V128.Stock
    {
        public Stock()
            : base()
        {
        }
    }
}
