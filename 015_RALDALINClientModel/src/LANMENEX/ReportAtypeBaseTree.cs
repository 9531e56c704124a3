using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 财务报表基类 
    /// </summary>
    public class ReportAtypeBaseTree
    {
        /// <summary>
        /// Account id of this tree node.
        /// </summary>
        public string atypeId { get; set; }

        /// <summary>
        /// 名称 
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 帐套级别
        /// </summary>
        public int level { get; set; }

        /// <summary>
        /// 期初余额
        /// </summary>
        public decimal months { get; set; }

        /// <summary>
        /// 期末余额期初余额
        /// </summary>
        public decimal total { get; set; }

        /// <summary>
        /// Children  
        /// </summary>
        public List<ReportAtypeBaseTree> children { get; set; }
    }
}
