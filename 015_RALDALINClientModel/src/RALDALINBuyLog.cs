using System;

namespace RALDALIN.Client.Model
{
    /// <summary>
    /// 订单关系表
    /// </summary>
    public class RALDALINBuyLog
    {
        /// <summary>
        /// Empty constructor. The timestamps stay DateTime.MinValue and syncCount stays 0 until
        /// they are set.
        /// </summary>
        public RALDALINBuyLog()
        {

        }
        /// <summary>
        /// 表记录Id
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// 网店编号
        /// </summary>
        public int shopID { get; set; }

        /// <summary>
        /// 订单编号
        /// </summary>
        public string OrderId { get; set; }

        /// <summary>
        /// erp订单编号
        /// </summary>
        public string ErpOrderId { get; set; }

        /// <summary>
        /// erp创建订单状态
        /// </summary>
        public int status { get; set; }

        /// <summary>
        /// 是否同步成功
        /// </summary>
        public int syncStatus { get; set; }

        /// <summary>
        /// 当前订单的同步内容
        /// </summary>
        public string content { get; set; }

        /// <summary>
        /// 对此日志的描述
        /// </summary>
        public string desc { get; set; }

        /// <summary>
        /// 添加日志的时间，方便管理
        /// </summary>
        public DateTime createTime { get; set; }

        /// <summary>
        /// 订单同步批次id
        /// </summary>
        public int JobbatchId { get; set; }

        /// <summary>
        /// 订单同步次数
        /// </summary>
        public int syncCount { get; set; }
        /// <summary>
        /// 订单更新时间（只有当订单完成时候才需去修改   优化）
        /// </summary>
        public DateTime updateTime { get; set; }

        /// <summary>
        /// 同步反馈信息
        /// </summary>
        public string  message { get; set; }

        /// <summary>
        /// 日志状态（status）：成功为1，失败和异常为2、3（重新导入时删除）
        /// </summary>
        public enum LogState
        {
            ImportSuccess = 1,
            ImportFailed = 2,
            ImportException = 3,
        }
    }
}
