using System.Data;

namespace RALDALIN.Client.Model.QueryResult
{
    /// <summary>
    /// 商品表主档ptype
    /// </summary>
    public class PtypeQuery
    {
        /// <summary>
        /// Main product table. The other tables hold the units and the extension data of the same
        /// products.
        /// </summary>
        public DataTable ptype { get; set; }
        /// <summary>
        /// 商品辅单位
        /// </summary>
        public DataTable ptypeUnits { get; set; }
        /// <summary>
        /// 商品扩展1
        /// </summary>
        public DataTable Ext1 { get; set; }
        /// <summary>
        /// 商品扩展2
        /// </summary>
        public DataTable Ext2 { get; set; }
    }
}
