/*
 * Declares the A8 V97 order class, which inherits everything from Base.OrderM2 and overrides
 * nothing.
 */
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.Extension;


namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V97
{
    public class OrderM2:Base.OrderM2
    {
        #region override
        #endregion
    }
}
