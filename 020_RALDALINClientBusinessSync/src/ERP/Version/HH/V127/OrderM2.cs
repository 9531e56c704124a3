using RALDALIN.Client.Business.Sync.ERP.Version.HH.Base;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using System;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V127
{
    /// <summary>
    /// Declared in namespace V127 whatever its folder; adds nothing to Base.OrderM2 and anchors the
    /// version chain.
    /// </summary>
    public class OrderM2 : Base.OrderM2
    {
        public OrderM2()
            : base()
        {
        }
    }
}
