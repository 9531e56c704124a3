using RALDALIN.Client.Business.Sync.ERP.Version.HH.Base;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V127
{
    /// <summary>
    /// Declared in namespace V127 whatever its folder; adds nothing to Base.Stock and anchors the
    /// chain.
    /// </summary>
    public class Stock : Base.Stock
    {
        public Stock()
            : base()
        {
        }
    }
}
