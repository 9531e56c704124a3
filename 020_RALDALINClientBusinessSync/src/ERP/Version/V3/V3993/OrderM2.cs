/*
 * Inherits the A8 V993 OrderM2 implementation without overriding anything, so behaviour matches
 * that base exactly.
 */
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V993;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V3.V3993
{
    public class OrderM2 : ERP.Version.A8.V993.OrderM2
    {
    }
}
