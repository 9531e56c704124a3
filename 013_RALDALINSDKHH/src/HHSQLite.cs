/*
 * Points the shared notice store at its own SQLite file and defines the header row that the store
 * reads and writes. HHSQLiteHelper changes only the file name; all tables, queries and
 * transactions come from NoticeSQLiteHelper.
 */
using System.Collections.Generic;
using System.Web;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;

namespace RALDALIN.SDK.HH
{
    /// <summary>
    /// 推送本地存储
    /// </summary>
    public class HHSQLiteHelper : NoticeSQLiteHelper
    {
        public override string dbName
        {
            get
            {
                // The base constructor reads this value through the virtual dbName, before any
                // derived constructor body runs, so it must not depend on state the subclass sets
                // itself.
                return "hh_notice.db";
            }
        }
    }


    #region 实体定义

    public class HH_Notice
    {
        /// <summary>
        /// HH_Notice.Id
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 门店Id
        /// </summary>
        public int ShopId { get; set; }
        /// <summary>
        /// HH_Notice.PushType
        /// </summary>
        public EHHPushModel PushType { get; set; }
        /// <summary>
        /// HH_Notice.PushTypeDesc
        /// </summary>
        public string PushTypeDesc
        {
            get
            {
                // This property has no setter, so it is always recomputed from PushType rather
                // than read back from the stored column. addIndex stores its value in the NOT NULL
                // PushTypeDesc column.
                return EnumHelper.GetMemberDescription<EHHPushModel>(PushType);
            }
        }
        /// <summary>
        /// HH_Notice.CreateTime
        /// </summary>
        public string CreateTime { get; set; }
        /// <summary>
        /// HH_Notice.DatabaseName
        /// </summary>
        public string DatabaseName { get; set; }
        /// <summary>
        /// HH_Notice.CustomerName
        /// </summary>
        public string CustomerName { get; set; }
        /// <summary>
        /// HH_Notice.DataJson
        /// </summary>
        public string DataJson { get; set; }
        /// <summary>
        /// HH_Notice.RawUrl
        /// </summary>
        public string RawUrl { get; set; }
        /// <summary>
        /// HH_Notice.RawBody
        /// </summary>
        public string RawBody { get; set; }

        /// <summary>
        /// 主体表推送数据
        /// </summary>
        public List<HH_Notice_BaseInfo> BaseInfoList { get; set; }
        /// <summary>
        /// 单据表推送数据
        /// </summary>
        public List<HH_Notice_Bill> BillList { get; set; }
    }
    #endregion

}
