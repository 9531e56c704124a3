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
    /// Adds nothing to V128.Price2; it lets version 129 be selected with the V128 behaviour.
    /// </summary>
    public class Price2 : V128.Price2
    {
        public Price2()
            : base()
        {
        }
    }

    /// <summary>
    /// Adds nothing to V128.Price; it lets version 129 be selected with the V128 behaviour.
    /// </summary>
    public class Price : V128.Price
    {
        public Price()
            : base()
        {
        }
    }
}
