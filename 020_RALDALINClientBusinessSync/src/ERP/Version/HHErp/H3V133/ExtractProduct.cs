/*
 * Reuses the Base ExtractProduct rather than a V133 one, adding nothing here.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H3V133
{
    public class ExtractProduct : HH.Base.ExtractProduct
    {

    }
}
