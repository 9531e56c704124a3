/*
 * Static lookup that tells whether an account config entry contains a given value.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Interface
{
    public class IUpBillHelper
    {
        /// <summary>
        /// 判断账套配置中是否包含指定的值
        /// </summary>
        /// <param name="raldalinExts">账套配置</param>
        /// <param name="cfgItem">业务账套枚举</param>
        /// <param name="valueKey">账套枚举对应的值</param>
        /// <returns></returns>
        public static bool GetUploadBaseInfoConfig(List<RaldalinExtConfig> raldalinExts, EnumIdentification cfgItem, string valueKey)
        {
            // The first entry whose KeyWord equals the enum's name is used; a missing entry or a
            // null or empty value gives false.
            var curItem = raldalinExts.Find(x => x.KeyWord == cfgItem.ToString());

            if (curItem == null || string.IsNullOrEmpty(curItem.KeyValue))
            {

                return false;
            }

            // This is an ordinal substring test, not a token match: for KeyValue "1,13", both "13"
            // and "3" return true.
            if (curItem.KeyValue.IndexOf(valueKey, StringComparison.Ordinal) > -1)
            {
                return true;
            }
            return false;
        }
    }
}
