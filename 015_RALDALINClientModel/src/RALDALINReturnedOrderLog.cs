using System;

namespace RALDALIN.Client.Model
{
    public class RALDALINReturnedOrderLog
    {
        /// <summary>
        /// Log row tracking the send and handling state of one returned order.
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// 电商店铺ID
        /// </summary>
        public int shopID { get; set; }

        /// <summary>
        /// 电商退货单主键号
        /// </summary>
        public string ReturnedOrderId { get; set; }

        /// <summary>
        /// ERP退货单ID
        /// </summary>
        public string ErpReturnedOrderId { get; set; }

        /// <summary>
        /// 状态 0待发送、1失败，2成功
        /// </summary>
        public int status { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime createTime { get; set; }

        /// <summary>
        /// 修改时间
        /// </summary>
        public DateTime updateTime { get; set; }

        /// <summary>
        /// 类型:保存内容或描述
        /// </summary>
        public string content { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string desc { get; set; }

        /// <summary>
        /// -1，为不存在同步次数
        /// </summary>
        public int syncCount { get; set; }

        /// <summary>
        /// 处理关联任务ID
        /// </summary>
        public int JobbatchId { get; set; }

        /// <summary>
        /// 处理状态 0待处理 1正在处理 2处理成功 -1处理失败
        /// </summary>
        public int syncStatus { get; set; }
    }

}
