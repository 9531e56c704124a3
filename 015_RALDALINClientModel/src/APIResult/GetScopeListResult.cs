/*
 * Paged list of Id and Name items, marked Serializable.
 */
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Model.APIResult
{
    using System;

    /// <summary>  
    /// 获取经营范围列表
    /// </summary>
    /// 
    [Serializable]
    public class GetScopeListResult
    {
        /// <summary>
        /// All four paging values are strings here, unlike the ints in BuyReturnResult, so parse
        /// them before doing arithmetic.
        /// </summary>
        public string total { set; get; }
        public string pageSize { set; get; }
        public string pageCount { set; get; }
        public string currentPage { set; get; }

        public List<GetScopeListItemResult> scope { get; set; }
    }

    /// <summary>
    /// 获取经营范围列表的项
    /// </summary>
    [Serializable]
    public class GetScopeListItemResult
    {
        /// <summary>
        /// Id is a string here, while StoreFirmTypeResult.Id is an int.
        /// </summary>
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
