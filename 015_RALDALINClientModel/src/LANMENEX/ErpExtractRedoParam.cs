using Newtonsoft.Json;
using RALDALIN.Client.Model.Enum;

namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 商转详
    /// </summary>
    public class ErpExtractRedoParam
    {
        /// <summary>
        /// limitParam is created in the constructor so its filters can be set without a null check;
        /// a deserializer may still replace it.
        /// </summary>
        public ErpExtractRedoParam()
        {
            this.limitParam = new ExtractLimitRedoParam();
        }

        /// <summary>
        /// 店铺Id
        /// </summary>
        public int shopId { get; set; }

        /// <summary>
        /// 是否全量重提
        /// </summary>
        public bool isFullRedo { get; set; }

        /// <summary>
        /// 重提类型 1 以单据为维度同步到中间表
        /// 2 以货品为维度同步到中间表
        /// 3 查询ERP单据状态
        /// 4 查询WMS货品转仓库状态（暂时不用）
        /// </summary>
        public int redoType { get; set; }

        /// <summary>
        /// 是否强制重提
        /// 强制重提会重建QCT端的单据,
        /// 如果ERP端不存在单据或其状态为已删除
        /// 则会将QCT端的记录置为删除状态
        /// 不强制重提,则只会重提QCT端作废于草稿以外的状态单据
        /// 强制重提慎用!
        /// </summary>
        public bool isForceRedo { get; set; }

        /// <summary>
        /// 单据类型
        /// </summary>
        public EnumUpOrderType? billType { get; set; }

        /// <summary>
        /// Narrows a redo; its fields are strings, with dates passed as text.
        /// </summary>
        public class ExtractLimitRedoParam
        {
            /// <summary>
            /// 单据日期开始时间
            /// </summary>
            public string billDateStartTime { get; set; }

            /// <summary>
            /// 单据日期结束时间
            /// </summary>
            public string billDateEndTime { get; set; }

            /// <summary>
            /// 单据编号
            /// </summary>
            public string erpOrderNo { get; set; }

            /// <summary>
            /// 订单取货仓库编码
            /// </summary>
            public string wareHouseNo { get; set; }

            /// <summary>
            /// ERP货品编码
            /// </summary>
            public string erpProductNo { get; set; }
        }


        /// <summary>
        /// 是否只查非品牌共享数据
        /// true:只查非品牌共享，因为用户执行的设置供应商方法，主要执行目标就是非共享数据的重整
        /// false:全部校验哈
        ///主要用在用户执行完设置供应商操作后，通知客户将涉及数据重提的操作
        /// </summary>
        public bool isLoadNoShareData { get; set; }

        /// <summary>
        /// 要修改的货品范围参数
        /// </summary>
        public ExtractLimitRedoParam limitParam { get; set; }
    }
}
