/*
 * Reuses the V160 buy-return behaviour unchanged for V170, adding no members or overrides of its
 * own.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.SDK.JalveVan;
using RALDALIN.SDK.JalveVan.Model;


namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V170
{
    public class BuyReturn : V160.BuyReturn
    {
    }
}
