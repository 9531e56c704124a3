/*
 * Reuses the FZNET10 ABill unchanged under the V58 namespace; adds no members.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.FZDRP.V58
{
    public class ABill : FZ.FZNET10.ABill
    {
        public ABill()
        {
        }
    }
}
