/*
 * ClientShopConfig holds the selected ERP type, version, version name and database type, plus a
 * catalogue of supported ERPs. Each SupportErp lists its own versions as SupportErpVersion
 * entries, which makes a two-level tree. The classes have no behaviour, so values are stored and
 * read exactly as they were set.
 */
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Model
{
    public class ClientShopConfig
    {
        /// <summary>
        /// ERP类型
        /// </summary>
        public string Erptype { get; set; }

        /// <summary>
        /// ERP小版本
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// ERP小版本名称
        /// </summary>
        public string VersionName { get; set; }

        /// <summary>
        /// 数据库类型
        /// </summary>
        public string Erpdbtype { get; set; }

        /// <summary>
        /// 支持的ERP列表
        /// </summary>
        public List<SupportErp> SupportErpList { get; set; }
    }

    public class SupportErp
    {
        public string erpType { get; set; }
        public string erpName { get; set; }
        public string erpDBType { get; set; }
        /// <summary>
        /// This flag is a string, not a bool. SupportErpVersion repeats it, along with
        /// skipValidateDBConn, for each version.
        /// </summary>
        public string onlyExtract { get; set; }
        public string skipValidateDBConn { get; set; }
        public List<SupportErpVersion> version { get; set; }
    }

    public class SupportErpVersion
    {
        public string versionName { get; set; }
        public string versionCode { get; set; }
        public string multi { get; set; }
        public string onlyExtract { get; set; }
        public string erpDBType { get; set; }
        public string erpDBType2 { get; set; }
        public string skipValidateDBConn { get; set; }
    }
}
