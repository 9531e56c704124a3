using System;

namespace RALDALIN.Client.Model.APIResult
{
    /// <summary>
    /// Links one shop to the ERP database it syncs with. DBServer, Port, DBName, DBUser and DBPsw
    /// together make up the connection details, so a missing field leaves the link unusable. DBType
    /// is marked as reserved.
    /// </summary>
    [Serializable]
    public class ServerShopRelation
    {
        /// <summary>
        /// A long, unlike the int ShopId and Db_Server_Id, so values from the server beyond the int
        /// range still fit.
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// 关联的店铺ID
        /// </summary>
        public int ShopId { get; set; }

        /// <summary>
        /// 服务器数据库ID
        /// </summary>
        public int Db_Server_Id { get; set; }

        /// <summary>
        /// 地区Id
        /// </summary>
        public int RegionId { get; set; }

        /// <summary>
        /// 数据库名
        /// </summary>
        public string DBName { get; set; }

        /// <summary>
        /// 连接的数据库地址
        /// </summary>
        public string DBServer { get; set; }

        /// <summary>
        /// 数据库类型，保留字段
        /// </summary>
        public string DBType { get; set; }

        /// <summary>
        /// 端口号
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// 数据库帐号
        /// </summary>
        public string DBUser { get; set; }

        /// <summary>
        /// 数据库密码
        /// </summary>
        public string DBPsw { get; set; }

        /// <summary>
        /// 服务器信息
        /// </summary>
        public string ServerRemark { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// ERP类型
        /// </summary>
        public string ErpType { get; set; }

    }
}
