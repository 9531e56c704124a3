namespace RALDALIN.Socket.Message
{
    /// <summary>
    /// 消息协议体
    /// </summary>
    public class Message
    {
        /// <summary>
        /// 来自谁？
        /// </summary>
        public string f { get; set; }

        /// <summary>
        /// 发送给谁
        /// </summary>
        public string t { get; set; }

        /// <summary>
        /// 消息类型
        /// </summary>
        public string tp { get; set; }

        /// <summary>
        /// 消息内容
        /// </summary>
        public string ctx { get; set; }
    }

    /// <summary>
    /// 消息类型
    /// </summary>
    public enum MessageType
    {
        /// <summary>
        /// 长连接客户端维护SESSION
        /// </summary>
        ping=0,
        /// <summary>
        /// 同步订单
        /// </summary>
        order=1,
        /// <summary>
        /// 同步订单通知
        /// </summary>
        orderRecived=2,
        /// <summary>
        /// 删除sku协议90秒后
        /// </summary>
        deletesku=3,
        /// <summary>
        /// 支付协议
        /// </summary>
        pay=4,
        /// <summary>
        /// 支付协议通知
        /// </summary>
        payRecived=5,
        /// <summary>
        /// 订单不存在，通知清除
        /// </summary>
        Clear=6,
        /// <summary>
        /// 支付完成确认
        /// </summary>
        Finish=7,
    }
}
