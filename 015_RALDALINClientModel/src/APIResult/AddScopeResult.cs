using System;

namespace RALDALIN.Client.Model.APIResult
{
    using System;

    /// <summary>  
    /// 添加经营范围后的返回
    /// </summary>
    /// 
    [Serializable]
    public class AddScopeResult
    {
        /// <summary>
        /// 操作是否成功0失败，1成功
        /// </summary>
        public int state { set; get; }
        /// <summary>
        /// 返回消息
        /// </summary>
        public string msg { set; get; }
    }

    /// <summary>
    /// 添加公司经营性质类别后的返回
    /// 到类别返回
    /// </summary>
    /// 
    [Serializable]
    public class StoreFirmTypeResult
    {
        /// <summary>
        /// Id is an int here, while GetScopeListItemResult returns its Id as a string. Converting
        /// between them needs an explicit parse.
        /// </summary>
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
