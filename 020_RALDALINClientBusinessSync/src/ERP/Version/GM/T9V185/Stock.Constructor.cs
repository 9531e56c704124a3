using System;
using RALDALIN.Client.Model;
using System.Data.SqlClient;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V185
{
    /// <summary>
    /// 库存相关操作类
    /// </summary>
    public partial class Stock : T9V180.Stock
    {
        /// <summary>
        /// 构造方法
        /// </summary>
        public Stock()
        {
            
        }
     
    }
}
