/*
 * Links one ERP ptype, given by ID, number and name, to a group ptype for a shop, with a creation
 * time.
 */
using System;

namespace RALDALIN.Client.Model
{
    public class RaldalinProductSpecAIResult
    {
        public int ID { get; set; }
        public int shopID { get; set; }
        public int ErpPtypeID { get; set; }
        public string ErpPtypeNo { get; set; }
        public string ErpPtypeName { get; set; }
        public int ErpGroupPtypeID { get; set; }
        public string ErpGroupPtypeName { get; set; }
        public string ErpGroupPtypeNo { get; set; }
        public DateTime CreateTime { get; set; }


    }
}
