using System.Collections.Generic;

namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 草稿发货单
    /// </summary>
    public class StockDelivery
    {
        /// <summary>
        /// 是否保存成草稿单
        /// </summary>
        public int isDraft { get; set; }

        /// <summary>
        /// 单据日期
        /// </summary>
        public string billDate { get; set; }

        /// <summary>
        /// 单据编号
        /// </summary>
        public string billNo { get; set; }

        /// <summary>
        /// 摘要 描述
        /// </summary>
        public string remark { get; set; }

        /// <summary>
        /// 上传人
        /// </summary>
        public string userId { get; set; }

        /// <summary>
        /// 仓库id
        /// </summary>
        public string storageId { get; set; }

        /// <summary>
        /// 业务员id
        /// </summary>
        public string empId { get; set; }

        /// <summary>
        /// 明细行
        /// </summary>
        public List<StockDeliveryDetail> billDetail { get; set; }
    }
}
