/*
 * Records one extract-order batch run for a shop: its start and end times and how many rows it
 * handled, failed and succeeded.
 */
using System;

namespace RALDALIN.Client.Model
{
    public class RaldalinExtractOrderJobbatch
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
