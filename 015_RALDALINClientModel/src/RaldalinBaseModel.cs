/*
 * Common record fields: integer Id, shop Id, and creation and update timestamps.
 */
using System;

namespace RALDALIN.Client.Model
{
    public class RaldalinBaseModel
    {
        public int Id { get; set; }
        public int ShopId { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime UpdateTime { get; set; }
    }
}
