/*
 * Base paging parameters: page index and size, a keyword, a where-dictionary created on demand,
 * result counters and a row cap. GetPageStartIndex turns the page number into a zero-based row
 * offset.
 */
using System.Collections.Generic;
using RALDALIN.Client.Model.Enum;

namespace RALDALIN.Client.Model.QueryParam
{
    /// <summary>
    /// 分页查询
    /// </summary>
    public class QueryPageParam : QueryBaseParam
    {        
        public int pageIndex { get; set; }

        public int pageSize { get; set; }


        public string keyword { get; set; }

        public string erpDbName { get; set; }

        private Dictionary<string, string> _dicWhere = null;

        public Dictionary<string, string> dicWhere
        {
            get
            {
                // The first read creates an empty dictionary, so callers can add entries without a
                // null check. Assigning null makes the next read create a fresh one.
                if (this._dicWhere == null)
                {
                    this._dicWhere = new Dictionary<string, string>();
                }
                return this._dicWhere;
            }
            set
            {
                this._dicWhere = value;
            }
        }

        /// <summary>
        /// rowCount and pageCount are only stored here and are never computed.
        /// </summary>
        public int rowCount { get; set; }

        public int pageCount { get; set; }

        /// <summary>
        /// Defaults to 1000 when not set.
        /// </summary>
        public int top { get; set; } = 1000;

        /// <summary>
        /// 获取数据库查询开始行
        /// </summary>
        /// <returns></returns>
        public int GetPageStartIndex()
        {
            int tmpPageNum = this.pageIndex;
            // Pages below 1 count as page 1, so pageIndex 0 or -2 gives offset 0.
            tmpPageNum = tmpPageNum < 1 ? 1 : tmpPageNum;

            // For example, pageIndex 3 with pageSize 50 gives (3-1)*50 = 100. pageSize is not
            // checked, so a value of 0 always yields offset 0.
            return (tmpPageNum - 1) * this.pageSize;
        }
        /// <summary>
        /// 是否同步调用
        /// </summary>
        public bool isSyncTask { get; set; }



        /// <summary>
        /// QCT配置
        /// </summary>
        public RaldalinConfig RaldalinConfig { get; set; }

    }
}
