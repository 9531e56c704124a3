namespace RALDALIN.SDK.HH
{
    /// <summary>
    /// 推送参数-辉煌
    /// </summary>
    public class HHPushParam
    {
        /// <summary>
        /// 推送类型 base:监听主体表消息 bill:监听单据表消息
        /// </summary>
        public string mode { get; set; }

        /// <summary>
        /// 数据库名
        /// </summary>
        public string database { get; set; }

        /// <summary>
        /// 客户名称
        /// </summary>
        public string customername { get; set; }

        /// <summary>
        /// 消息集合 待解密
        /// </summary>
        public string data { get; set; }
    }

    /// <summary>
    /// 主体表推送内容
    /// </summary>
    public class HHPushBaseInfo
    {
        /// <summary>
        /// 操作模式 i(insert) d(delete) u(update)
        /// </summary>
        public string cmode { get; set; }

        /// <summary>
        /// 表名标识TYPEID
        /// </summary>
        public string typeid { get; set; }

        /// <summary>
        /// 修改前的TYPEID
        /// </summary>
        public string oldtypeid { get; set; }

        /// <summary>
        /// 操作类型 0：增加	1：修改	-1：删除(不需要特殊过滤)
        /// </summary>
        public string operatortype { get; set; }

        /// <summary>
        /// 操作时间 yyyy-MM-dd HH:mm:ss
        /// </summary>
        public string addtime { get; set; }
    }

    /// <summary>
    /// 单据表推送内容
    /// </summary>
    public class HHPushBillInfo
    {
        /// <summary>
        /// 单据类型编码
        /// </summary>
        public int vchtype { get; set; }

        /// <summary>
        /// 单据编号
        /// </summary>
        public int vchcode { get; set; }

        /// <summary>
        /// 表示是否为草稿
        /// </summary>
        public int draft { get; set; }

        /// <summary>
        /// 单据修改前的编号 保存前和保存后数据流水号不一样情况
        /// </summary>
        public int oldvchcode { get; set; }

        /// <summary>
        /// 操作类型 0：增加	1：修改	-1：删除(不需要特殊过滤)
        /// </summary>
        public string operatortype { get; set; }

        /// <summary>
        /// 操作时间 yyyy-MM-dd HH:mm:ss
        /// </summary>
        public string addtime { get; set; }
    }
}
