/*
 * Plain data holder for one inventory unit record: an id, a unit name, a decimal rate, and the
 * pName/pCode pair.
 */
namespace RALDALIN.SDK.JalveVan.Model
{
    public class JalveVanInventoryAssistUnitInfo
    {
        public string id { get; set; }

        public string unitName { get; set; }
     
        public decimal unitRate { get; set; }

        ///辅助单位
        public string pName { get; set; }
        //辅助单位编码
        public string pCode { get; set; }
    }
} 
