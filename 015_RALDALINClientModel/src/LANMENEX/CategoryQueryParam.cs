/*
 * Query parameter naming the parent id to list under.
 */
using System.Runtime.Serialization;

namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 品牌信息查询参数
    /// </summary>
    [DataContract()]
    public class CategoryQueryParam
    {
        /// <summary>
        /// 父级Id
        /// </summary>
        private string _parId;

        [DataMember]
        public string parId
        {
            get
            {
                // Null, empty or whitespace-only values read back as "00000", while the backing
                // field keeps whatever was set.
                return string.IsNullOrWhiteSpace(this._parId) ? "00000" : this._parId;
            }
            set { this._parId = value; }
        }
    }
}
