using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM
{
    /// <summary>
    /// Row of the difatype table that holds the rounding-off account entry for a document type.
    /// </summary>
    public class CMdifatype
    {
        /// <summary>
        /// 记录序号
        /// </summary>
        public int Rec { get; set; }

        /// <summary>
        /// 类型 此值等于该科目数据所属单据单据类型
        /// </summary>
        public int VchType { get; set; }

        /// <summary>
        /// 抹零 抹零99 抹零销售
        /// </summary>
        public string Memo { get; set; }

        /// <summary>
        /// 科目类型
        /// </summary>
        public string Atype { get; set; }

        /// <summary>
        /// 科目类别
        /// </summary>
        public string DefaultTag { get; set; }

        /// <summary>
        /// 收支类别ID 所属费用科目
        /// </summary>
        public string FeeTypeID { get; set; }

        /// <summary>
        ///   UpdateTag 是否与在线通信记录
        /// </summary>
        public int UpdateTag { get; set; }
    }
}
