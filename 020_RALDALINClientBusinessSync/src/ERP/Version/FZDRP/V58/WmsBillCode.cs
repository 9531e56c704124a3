/*
 * Declares the V58 IWmsBillCode implementation; its only shown member is an empty constructor.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.FZDRP.V58
{
    using Sync.ERP.Interface;

    public class WmsBillCode : IWmsBillCode
    {
        public WmsBillCode()
        {
        }
    }
}
