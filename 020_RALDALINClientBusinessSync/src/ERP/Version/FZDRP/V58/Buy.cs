/*
 * Reuses the FZNET10 Buy unchanged under the V58 namespace; adds no members.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.FZDRP.V58
{
    public class Buy : FZ.FZNET10.Buy
    {
        public Buy()
        {
        }
    }
}
