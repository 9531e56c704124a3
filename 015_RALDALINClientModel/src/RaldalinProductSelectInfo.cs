/*
 * Extends the product record with selection details: when and how the product was chosen, whether
 * dropped items are included, and a remark, plus a display label for the operation type.
 */
using System;

namespace RALDALIN.Client.Model
{
    /// <summary>
    /// 选品数据信息
    /// </summary>
    public class RaldalinProductSelectInfo : PtypeInfo
    {
        public RaldalinProductSelectInfo()
        {

        }

        /// <summary>
        /// 操作时间
        /// </summary>
        public DateTime OperateTime { get; set; }

        /// <summary>
        /// 操作类型 （1.正常选品，2手动根据预警设置选品）
        /// </summary>
        public int OperateType { get; set; }

        public string OpTypeText {
            get {
                // Only 1 and 2 have labels; any other value, including the default 0, gives the
                // unknown-type label.
                switch (OperateType)
                {
                    case 1:
                        return "正常选择";
                    case 2:
                        return "根据预警手动设置";
                    default:
                        return "未知操作类型"; ;
                }
            }
        }

        /// <summary>
        /// 是否包含已删除(不再选择的商品)
        /// </summary>
        public int IsIncludeReverse { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }
    }
}
