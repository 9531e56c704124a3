namespace RALDALIN.Client.Model
{
    /// <summary>
    /// Adds the ERP-side result of syncing the bill (ERP number, status, message and try count) to
    /// the original bill data.
    /// </summary>
    public class RaldalinOtherBill: RaldalinOtherBillOrigin
    {
        /// <summary>
        /// Erp盘点单编号
        /// </summary>
        public string ErpBillNo { get; set; }

        /// <summary>
        /// 同步状态
        /// </summary>
        public string SyncStatus { get; set; }

        /// <summary>
        /// 同步消息
        /// </summary>
        public string SyncMsg { get; set; }

        /// <summary>
        /// 同步次数
        /// </summary>
        public int SyncCount { get; set; }
    }
}
