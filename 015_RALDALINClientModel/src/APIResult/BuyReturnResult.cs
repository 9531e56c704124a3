/*
 * A paged result: four int paging counters plus a list of rows.
 */
using System.Collections.Generic;

namespace RALDALIN.Client.Model.APIResult
{
    /// <summary>
    /// 获取采购退货单列表
    /// </summary>
    public class BuyReturnResult
    {
        public int total { set; get; }

        public int pageSize { set; get; }

        public int pageCount { set; get; }

        public int currentPage { set; get; }

        public List<BuyReturnIndexResult> buyReturns { set; get; }
    }

    /// <summary>
    /// Inherits every member of BuyIndexResult and adds only returnID.
    /// </summary>
    public class BuyReturnIndexResult : BuyIndexResult
    {
        public string returnID { set; get; }
    }
}
