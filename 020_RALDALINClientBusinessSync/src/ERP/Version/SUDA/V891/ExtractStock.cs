/*
 * Uses the SUDA base stock extraction unchanged for V891.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.SUDA.Base;
namespace RALDALIN.Client.Business.Sync.ERP.Version.SUDA.V891
{
    public class ExtractStock : Base.ExtractStock
    {
       
    }
}
