/*
 * Extends BtypeInfo with five extra settable string properties: ChannelId, OutChannelId, OutCtmid,
 * CusKtypeId and OutKtypeId.
 */
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZDRP
{
    public class FZDRPBtypeInfo : BtypeInfo
    {
        public string ChannelId { get; set; }
        public string OutChannelId { get; set; }
        public string OutCtmid { get; set; }
        public string CusKtypeId { get; set; }
        public string OutKtypeId { get; set; }
    }
}
