using System;

namespace RALDALIN.Client.Model
{
    /// <summary>
    /// Extra sync switches kept beside RaldalinConfig. The int flags carry values the code here does
    /// not restrict to 0 and 1.
    /// </summary>
    [Serializable]
    public class RaldalinConfigExtcfg
    {
        public string dlyFeePrec { get; set; }
        public int isSyncCancel { get; set; }

        public bool isSyncReturnedOrder { get; set; }
        public bool isSyncReturnedOrderCallBack { get; set; }

        public int isSyncPriceTrace { get; set; }
        public string SyncPriceTraceDBS { get; set; }
        public int isSyncBtype { get; set; }
        public int isSyncMember { get; set; }
    }
}
