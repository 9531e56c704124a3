/*
 * Extends the paged query with extraction options: redo and full-fetch flags, a distributor code,
 * redo parameters and a start/end time pair. Each time is kept in two places: a private string
 * cache and the inherited dicWhere under the BeginTime or EndTime key. The setter writes a
 * yyyy-MM-dd HH:mm:ss string to both. The getter reads the cache and fills it from dicWhere on
 * first use.
 */
using RALDALIN.Client.Model.LANMENEX;
using System;
using System.Linq;

namespace RALDALIN.Client.Model.QueryParam
{
    public class ExtractQueryPageParam : QueryPageParam
    {
        //是否需要重抽
        public bool isRedo { get; set; } = false;
        //是否获取全量（获取全量数据且走重抽流程。由于目前没有找到较好的获取ERP总数的方式，于是直接通过条件拉取中台数据总数来实现）
        public bool isGetFull { get; set; } = false;
        private const string beginTimeKey = "BeginTime";
        private const string endTimeKey = "EndTime";

        private string _stime;
        /// <summary>
        /// 查询开始时间
        /// </summary>
        public DateTime startTime
        {
            get
            {
                if (string.IsNullOrEmpty(_stime) && dicWhere.Keys.Contains(beginTimeKey))
                {
                    // The value is cached once. A later direct write to dicWhere["BeginTime"] is
                    // not seen once _stime is filled, so change the time through the setter.
                    _stime = dicWhere[beginTimeKey].ToString();
                }
                // If the setter never ran and dicWhere lacks BeginTime, _stime is still null and
                // DateTime.Parse throws. Check IsQueryTimeRange first.
                return DateTime.Parse(_stime);
            }
            set
            {
                _stime = value.ToString("yyyy-MM-dd HH:mm:ss");
                dicWhere[beginTimeKey] = _stime;
            }
        }

        private string _etime;
        /// <summary>
        /// 查询结束时间
        /// </summary>
        public DateTime endTime
        {
            get
            {
                if (string.IsNullOrEmpty(_etime) && dicWhere.Keys.Contains(endTimeKey))
                {
                    _etime = dicWhere[endTimeKey].ToString();
                }
                return DateTime.Parse(_etime);
            }
            set
            {
                _etime = value.ToString("yyyy-MM-dd HH:mm:ss");
                dicWhere[endTimeKey] = _etime;
            }
        }

        public bool IsQueryTimeRange()
        {
            return dicWhere.Keys.Contains(endTimeKey) && dicWhere.Keys.Contains(beginTimeKey);
        }
        public string DistributorCode;
        //重抽的时间参数、
        public ErpExtractRedoParam erpExtractRedoParam;
        public bool isAutoFullRedo { get; set; } = false;
    }
}
