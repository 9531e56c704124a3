/*
 * Records one full-order batch run for a shop, with its start and end times and its data, failure
 * and success counts.
 */
using System;

namespace RALDALIN.Client.Model
{
    public class RaldalinOrderFullJobbatch
    {
        public int Id { get; set; }
        public int ShopId { get; set; }

        public DateTime BeginTime { get; set; }

        public DateTime EndTime { get; set; }

        public int DataCount { get; set; }

        public int FailCount { get; set; }

        public int SuccessCount { get; set; }
    }
}
