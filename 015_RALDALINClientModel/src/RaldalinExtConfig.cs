/*
 * A key/value configuration row scoped to one shop, with a description and an untyped extra slot
 * in ext1.
 */
using System;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.Model
{
    public class RaldalinExtConfig
    {
        public int Id { get; set; }
        public string KeyWord { get; set; }
        public string KeyValue { get; set; }
        public string KeyDesc { get; set; }
        public int ShopId { get; set; }
        public Object ext1 { get; set; }
    }
}
