/*
 * Models a paged price listing. GoodsPriceResult holds the page counters and a list of
 * GoodsPriceResultDetail rows. Each row gives an item number, a name and twenty-six price slots
 * lettered A through Z. The detail rows bind to Chinese-named keys through DataMember, while the
 * outer page class uses its own property names as keys.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RALDALIN.SDK.BelvaLix.Model
{
    /// <summary>
    /// Has no DataContract attributes, so the lowercase property names themselves are the keys when
    /// this is serialized.
    /// </summary>
    public class GoodsPriceResult
    {
        public int datacount { get; set; }
        public int currentpage { get; set; }
        public int totalpage { get; set; }
        public List<GoodsPriceResultDetail> details { get; set; }
    }
    /// <summary>
    /// Serializable permits formatter-based copying, while DataContract with DataMember fixes the
    /// key names. Every price is a string, so empty or non-numeric values pass through unchanged.
    /// </summary>
    [Serializable]
    [DataContract]
    public class GoodsPriceResultDetail
    {
        [DataMember(Name = "商品编号")]
        public string skuNo { get; set; }
        [DataMember(Name = "商品名称")]

        public string skuName { get; set; }
        /// <summary>
        /// Slots A to Z map one to one onto keys ending in the same letter, and this code treats
        /// each letter as an independent column.
        /// </summary>
        [DataMember(Name = "价A")]

        public string priceA { get; set; }
        [DataMember(Name = "价B")]

        public string priceB { get; set; }
        [DataMember(Name = "价C")]

        public string priceC { get; set; }
        [DataMember(Name = "价D")]

        public string priceD { get; set; }
        [DataMember(Name = "价E")]

        public string priceE { get; set; }
        [DataMember(Name = "价F")]

        public string priceF { get; set; }
        [DataMember(Name = "价G")]

        public string priceG { get; set; }
        [DataMember(Name = "价H")]

        public string priceH { get; set; }
        [DataMember(Name = "价I")]

        public string priceI { get; set; }
        [DataMember(Name = "价J")]

        public string priceJ { get; set; }
        [DataMember(Name = "价K")]

        public string priceK { get; set; }
        [DataMember(Name = "价L")]

        public string priceL { get; set; }
        [DataMember(Name = "价M")]

        public string priceM { get; set; }
        [DataMember(Name = "价N")]

        public string priceN { get; set; }
        [DataMember(Name = "价O")]

        public string priceO { get; set; }
        [DataMember(Name = "价P")]

        public string priceP { get; set; }
        [DataMember(Name = "价Q")]

        public string priceQ { get; set; }
        [DataMember(Name = "价R")]

        public string priceR { get; set; }
        [DataMember(Name = "价S")]

        public string priceS { get; set; }
        [DataMember(Name = "价T")]

        public string priceT { get; set; }
        [DataMember(Name = "价U")]

        public string priceU { get; set; }
        [DataMember(Name = "价V")]

        public string priceV { get; set; }
        [DataMember(Name = "价W")]

        public string priceW { get; set; }
        [DataMember(Name = "价X")]

        public string priceX { get; set; }
        [DataMember(Name = "价Y")]

        public string priceY { get; set; }
        [DataMember(Name = "价Z")]

        public string priceZ { get; set; }
    }
}
