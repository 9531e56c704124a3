using RALDALIN.Client.Business.Interface.ISync;
using System;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.ERP;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Logging;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP.Version.UFT.V126;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V130
{
    /// <summary>
    /// Adds nothing of its own; all price behaviour comes from the V129 class.
    /// </summary>
    public class Price : V129.Price
    {
        public Price()
            : base()
        {

        }
    }
}
