using RALDALIN.Client.Infrastructure;
using System;

namespace RALDALIN.Client.Model
{
    /// <summary>
    /// 单据原始信息
    /// </summary>
    public class RaldalinOtherBillOrigin
    {
        /// <summary>
        /// Backing field for DataVersion. A null or whitespace value means the version is derived
        /// from Json.
        /// </summary>
        private string dataVersion;

        /// <summary>
        /// 主键Id
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// 店铺ID
        /// </summary>
        public int ShopId { get; set; }

        /// <summary>
        /// 单据类型
        /// </summary>
        public string BillType { get; set; }

        /// <summary>
        /// 单据编号
        /// </summary>
        public string BillNo { get; set; }

        /// <summary>
        /// 交易人编号
        /// </summary>
        public string UserCode { get; set; }

        /// <summary>
        /// 交易人姓名
        /// </summary>
        public string UserName { get; set; }
        
        /// <summary>
        /// 单据总价
        /// </summary>
        public string BillFinalFee { get; set; }

        /// <summary>
        /// 单据状态
        /// </summary>
        public string BillStatus { get; set; }

        /// <summary>
        /// 单据支付状态
        /// </summary>
        public string PayStatus { get; set; }
        
        /// <summary>
        /// 单据Json
        /// </summary>
        public string Json { get; set; }

        /// <summary>
        /// 单据添加时间
        /// </summary>
        public DateTime BillCreateTime { get; set; }

        /// <summary>
        /// 单据修改时间
        /// </summary>
        public DateTime BillUpdateTime { get; set; }

        /// <summary>
        /// 添加时间
        /// </summary>
        public DateTime CreateTime { get; set; }

        /// <summary>
        /// 更新时间
        /// </summary>
        public DateTime UpdateTime { get; set; }

        /// <summary>
        /// 单据描述
        /// </summary>
        public string Desc { get; set; }

        /// <summary>
        /// 获取单据版本号
        /// </summary>
        public string DataVersion
        {
            // A stored version always wins. Otherwise the MD5 of Json is worked out on each read
            // and not kept, so changing Json changes the version that is returned.
            get
            {
                if (!string.IsNullOrWhiteSpace(dataVersion))
                {
                    return dataVersion;
                }

                // Two bills with identical Json text get the same version. Any difference in the
                // text, even in whitespace, gives a different version.
                return EncryptHelper.MD5By32(Json);
            }
            set
            {
                dataVersion = value;
            }
        }
    }
}
