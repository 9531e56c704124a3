/*
 * Records one returned-order batch run per shop, with begin and end times and data, failure and
 * success counts; member casing differs from the other batch records.
 */
using System;

namespace RALDALIN.Client.Model
{
    public class RaldalinReturnedOrderJobbatch
    {
        public int ID { get; set; }       

        public DateTime BeginTime { get; set; }

        public DateTime EndTime { get; set; }

        public int DataCount { get; set; }
        /// <summary>
        /// 电商->店铺
        /// </summary>
        public int shopID { get; set; }

        public int failCount { get; set; }

        public int successCount { get; set; }
    }
}
