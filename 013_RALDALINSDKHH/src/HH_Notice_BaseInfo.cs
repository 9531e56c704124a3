using RALDALIN.Client.Infrastructure;

namespace RALDALIN.SDK.HH
{
    /// <summary>
    /// 基本信息下发的通知记录表
    /// </summary>
    public class HH_Notice_BaseInfo : HH_Notice_Detail
    {
        /// <summary>
        /// 资料分类
        /// </summary>
        public string CMode { get; set; }

        /// <summary>
        /// 单据ID
        /// </summary>
        public string TypeId { get; set; }

        /// <summary>
        /// 更改前的单据ID
        /// </summary>
        public string OldTypeId { get; set; }
    }

    /// <summary>
    /// 单据下发的通知记录表
    /// </summary>
    public class HH_Notice_Bill : HH_Notice_Detail
    {
        /// <summary>
        /// 单据类型
        /// </summary>
        public int Vchtype { get; set; }

        /// <summary>
        /// 单据号
        /// </summary>
        public int Vchcode { get; set; }

        /// <summary>
        /// 草稿类型（1草稿 0正式）
        /// </summary>
        public int Draft { get; set; }

        /// <summary>
        /// 修改前的单据号
        /// </summary>
        public int OldVchcode { get; set; }

    }

    /// <summary>
    /// Shared fields of one pushed notice row; the base-info and bill notices add only their own
    /// keys. Being abstract, a notice is always one of those two kinds.
    /// </summary>
    public abstract class HH_Notice_Detail
    {
        /// <summary>
        /// 主键
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// 门店ID
        /// </summary>
        public int ShopId { get; set; }

        /// <summary>
        /// 关联主表ID
        /// </summary>
        public int NoticeId { get; set; }

        /// <summary>
        /// 下发账套名称
        /// </summary>
        public string DatabaseName { get; set; }

        /// <summary>
        /// 记录产生时间
        /// </summary>
        public string CreateTime { get; set; }

        /// <summary>
        /// 操作方式（增、删、改）
        /// </summary>
        public EHHOperatorType OperatorType { get; set; }

        /// <summary>
        /// 操作方式描述
        /// </summary>
        public string OperatorTypeDesc
        {
            // Computed on every read from the current OperatorType and never stored, so it cannot
            // drift from it. Enum values with no Description attribute depend on what EnumHelper
            // returns for them.
            get { return EnumHelper.GetMemberDescription<EHHOperatorType>(OperatorType); }
        } 

        /// <summary>
        /// 操作时间
        /// </summary>
        public string OperatorTime { get; set; }

        /// <summary>
        /// 是否已消费（0未被消费 1已被消费 -1已存在，拒绝消费）
        /// </summary>
        public int IsConsume { get; set; }

        /// <summary>
        /// 消费标志
        /// </summary>
        public string ConsumeMsg { get; set; } 
    }
}
