/*
 * Holds one message as five strings with public setters, all null by default; nothing here fills,
 * checks or verifies any of them, including sign.
 */
namespace RALDALIN.Message
{
    public class RaldalinMessage
    {
        /**
         * 来自哪里
         */
        public string fromId { get; set;}

        /// <summary>
        /// e商铺ID
        /// </summary>
        public string shopId { get; set; }
        /**
         * 消息类型
         */
        public string msgType { get; set; }

        /**
         * 消息的主要部分
         */
        public string msgContent { get; set; }
        /// <summary>
        /// 消息校验
        /// </summary>
        public string sign { get; set; }
    }
}
