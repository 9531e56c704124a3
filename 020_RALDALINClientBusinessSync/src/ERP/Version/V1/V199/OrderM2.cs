using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V1.V199
{
    /// <summary>
    ///     The order m2.
    /// </summary>
    public class OrderM2 : A8.V99.OrderM2
    {
    }
}
