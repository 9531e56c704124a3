using System.Collections.Generic;

namespace RALDALIN.Client.Model.QueryResult
{
    /// <summary>
    /// Query for the serial numbers on one bill line. The goods, warehouse, department and customer
    /// are each carried by both id and code.
    /// </summary>
    public class GoodsSerialNoQuery
    {
        /// <summary>
        /// 单据Id
        /// </summary>
        public string BillId { get; set; }

        /// <summary>
        /// 单据编码
        /// </summary>
        public string BillNo { get; set; }

        /// <summary>
        /// 单据类型
        /// </summary>
        public string BillType { get; set; }

        /// <summary>
        /// 单据明细Id
        /// </summary>
        public string BillDetialId { get; set; }

        /// <summary>
        /// 选用字段，表示是否启用商品ID。
        /// 如果启用商品名称(aa)忽略。
        /// 如果启用商品编码(bb)：此字段名称为ptypeNo
        /// 如果单号编码和名称都启用，则以编码为主
        /// </summary>
        public string PtypeId { get; set; }

        /// <summary>
        /// 商品编码
        /// </summary>
        public string PtypeNo { get; set; }

        /// <summary>
        /// 仓库Id
        /// </summary>
        public string KtypeId { get; set; }

        /// <summary>
        /// 仓库编码
        /// </summary>
        public string KtypeNo { get; set; }

        /// <summary>
        /// 出库日期
        /// </summary>
        public string DlyDate { get; set; }

        /// <summary>
        /// 商品的批号
        /// </summary>
        private string _JobNumber = "";
        /// <summary>
        /// Serial numbers attached to the line, one entry per number.
        /// </summary>
        public List<string> SerialNo { get; set; }


        /// <summary>
        /// 部门Id
        /// </summary>
        public string StypeId { get; set; }

        /// <summary>
        /// 客户Id
        /// </summary>
        public string BtypeId { get; set; }

        /// <summary>
        /// 客户编码
        /// </summary>
        public string BtypeNo { get; set; }
    }
}
