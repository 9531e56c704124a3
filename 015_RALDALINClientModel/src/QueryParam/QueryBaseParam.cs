/*
 * Base parameters for the derived query filters. The shop ID follows the attached config whenever
 * one is set, extParam is created on first read, and MultiDbId is optional. Clone is shallow:
 * copies share cfg and, once it exists, the extParam dictionary.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Model.QueryParam
{
    public class QueryBaseParam : ICloneable
    {
        /// <summary>
        /// 本地同步库（SQL Server）表名前缀
        /// </summary>
        public const string dbName = "raldalin_sys_data..";

        private int _shopId = 0;
        public int shopId
        {
            get
            {
                // A non-null cfg overrides any value set earlier, and this read also stores that
                // value. A shop ID read while cfg was set therefore remains after cfg is cleared.
                if (cfg != null)
                    _shopId = cfg.shopID;
                return _shopId;
            }
            set => _shopId = value;
        }

        public RaldalinConfig cfg { get; set; }

        public int? MultiDbId { get; set; }

        private Dictionary<string, object> _extParam;

        /// <summary>
        /// 业务参数
        /// </summary>
        public Dictionary<string, object> extParam
        {
            get
            {
                if (_extParam == null)
                {
                    _extParam = new Dictionary<string, object>();
                }
                return _extParam;
            }
            set => _extParam = value;
        }

        /// <summary>
        /// 浅拷贝
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
