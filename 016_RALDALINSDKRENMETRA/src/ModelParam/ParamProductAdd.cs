/*
 * Plain data models for adding a product: a main record with text and integer settings, plus a
 * list of unit entries, each with its own prices and barcode. The documented string fields further
 * down start as empty strings, so they are never null unless a caller assigns null. The first
 * block of strings and the units list have no initializer and stay null until set. Neither class
 * has behaviour or validation; callers fill them in and pass them on.
 */
using System.Collections.Generic;

namespace RALDALIN.SDK.RENMETRA.ModelParam
{
    public class ParamProductAdd
    {
        /// <summary>
        /// Strings in this first group have no initializer and are null until assigned, unlike the
        /// later fields that default to empty strings.
        /// </summary>
        public string usercode { get; set; }
        public string fullname { get; set; }
        public string name { get; set; }
        public string namepy { get; set; }
        public string standard { get; set; }
        public string type { get; set; }
        public string area { get; set; }
        public string gpfullname { get; set; }
        /// <summary>
        /// Integer fields start at 0 when not assigned, and nothing here checks their range.
        /// </summary>
        public int bblockno { get; set; }
        public int bcustom1 { get; set; }
        public int bcustom2 { get; set; }
        public int bcustom3 { get; set; }
        public int bcustom4 { get; set; }
        public int costmode { get; set; }
        public int bpurchase { get; set; }
        public int bproduce { get; set; }
        public int bconsign { get; set; }
        public int definunit { get; set; }
        public int defoutunit { get; set; }
        public int defpandianunit { get; set; }
        public int manserialnum { get; set; }
        public int takeout { get; set; }
        public int istaxprice { get; set; }
        /// <summary>
        /// This is the only decimal on the main record; the other numeric settings in this class
        /// are int.
        /// </summary>
        public decimal safeqty { get; set; }
        public int safedaycount { get; set; }
        public int beforedate { get; set; }
        public int producebeforeday { get; set; }
        public int ConsignBeforeDay { get; set; }
        /// <summary>
        /// Null unless assigned; each entry describes one unit by name, rate, barcode and a set of
        /// decimal prices.
        /// </summary>
        public List<ParamProductAddUnits> units { get; set; }

        /// 父物料编码
        public string parusercode { get; set; } = "";
        /// 父物料名称
        public string parfullname { get; set; } = "";
        /// 辅计量单位
        public string unitother { get; set; } = "";
        /// 品牌编码
        public string brusercode { get; set; } = "";
        /// 品牌名称
        public string brfullname { get; set; } = "";
        /// 供应商编码
        public string busercode { get; set; } = "";
        /// 供应商全称
        public string bfullname { get; set; } = "";
        /// 仓库编码
        public string kusercode { get; set; } = "";
        /// 仓库全称
        public string kfullname { get; set; } = "";
        /// 默认库区
        public string wusercode { get; set; } = "";
        /// 默认库区
        public string wfullname { get; set; } = "";
        /// 参考售价
        public string refprice { get; set; } = "";
        /// 参考成本
        public string costprice { get; set; } = "";
        /// 自定义项1编码
        public string c1usercode { get; set; } = "";
        /// 自定义项1名称
        public string c1fullname { get; set; } = "";
        /// 自定义项2编码
        public string c2usercode { get; set; } = "";
        /// 自定义项2全称
        public string c2fullname { get; set; } = "";
        /// 自定义项3编码
        public string c3usercode { get; set; } = "";
        /// 自定义项3名称
        public string c3fullname { get; set; } = "";
        /// 自定义项4编码
        public string c4usercode { get; set; } = "";
        /// 自定义项4名称
        public string c4fullname { get; set; } = "";
        /// 备注
        public string comment { get; set; } = "";
        /// 备注1
        public string comment1 { get; set; } = "";
        /// 备注2
        public string comment2 { get; set; } = "";
        /// 备注3
        public string comment3 { get; set; } = "";
        /// 备注4
        public string comment4 { get; set; } = "";
        /// 备注5
        public string comment5 { get; set; } = "";
        /// 备注6
        public string comment6 { get; set; } = "";
        /// 备注7
        public string comment7 { get; set; } = "";
        /// 备注8
        public string comment8 { get; set; } = "";
    }
    /// <summary>
    /// One unit entry for a product; every numeric field is a decimal that is 0 when not set.
    /// </summary>
    public class ParamProductAddUnits
    {
        public string unitname { get; set; }
        /// <summary>
        /// As a decimal, the rate can be fractional as well as whole.
        /// </summary>
        public decimal unitrate { get; set; }
        public decimal retailprice { get; set; }
        public decimal minsaleprice { get; set; }
        public decimal defaultprice { get; set; }
        /// <summary>
        /// Besides unitname, this is the only string in the class; both are null when unassigned.
        /// </summary>
        public string barcode { get; set; }
        /// <summary>
        /// Fifteen separate numbered trade prices, tradeprice1 through tradeprice15, follow; none
        /// is filled from another.
        /// </summary>
        public decimal tradeprice1 { get; set; }
        public decimal tradeprice2 { get; set; }
        public decimal tradeprice3 { get; set; }
        public decimal tradeprice4 { get; set; }
        public decimal tradeprice5 { get; set; }
        public decimal tradeprice6 { get; set; }
        public decimal tradeprice7 { get; set; }
        public decimal tradeprice8 { get; set; }
        public decimal tradeprice9 { get; set; }
        public decimal tradeprice10 { get; set; }
        public decimal tradeprice11 { get; set; }
        public decimal tradeprice12 { get; set; }
        public decimal tradeprice13 { get; set; }
        public decimal tradeprice14 { get; set; }
        public decimal tradeprice15 { get; set; }
    }
}
