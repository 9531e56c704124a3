/*
 * Reuses the FZNET10 AType unchanged under the V58 namespace; adds no members.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.FZDRP.V58
{
    public class AType : FZ.FZNET10.AType
    {
        public AType()
        {
        }
    }
}
