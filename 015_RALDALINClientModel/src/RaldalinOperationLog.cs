/*
 * Records one logged operation: module, keyword, web path, raw URL, request body and IP. Two
 * read-only display strings are worked out again on every read, one from module and one from
 * createTime.
 */
using System;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.Enum;

namespace RALDALIN.Client.Model
{
    public class RaldalinOperationLog
    {
        public int ID { get; set; }
        public int shopId { get; set; }
        public string keyword { get; set; }
        public string module { get; set; }
        public string moduleStr
        {
            // Converts module through ToEnum with EnumModule.order as the fallback argument, then
            // returns that member's description text.
            get { return EnumHelper.GetMemberDescription<EnumModule>(module.ToEnum<EnumModule>(EnumModule.order)); }
        }

        public DateTime createTime { get; set; }
        public string createTimeStr
        {
            // HH is 24-hour, so 2 pm shows as 14. Seconds are kept and fractions are dropped.
            get { return createTime.ToString("yyyy-MM-dd HH:mm:ss"); }
        }
        public string OperationInfo { get; set; }
        public string webPath { get; set; }
        public string rawUrl { get; set; }
        public string reqbody { get; set; }
        public string IP { get; set; }

    }
}
