/*
 * Defines two paged result shapes for product specifications. EcPlusAPIProductSpecResult holds a
 * list of specs, each with an int id, a name and a list of value strings.
 * EcPlusAPIProductSpecValueResult holds a single spec-value object, not a list, and that object
 * has no id.
 */
using System.Collections.Generic;

namespace RALDALIN.Client.Model.APIResult
{
    /// <summary>
    /// 商品SKU列表
    /// </summary>
    public class EcPlusAPIProductSpecResult
    {
        public int total { get; set; }
        public int pageSize { get; set; }
        public int currentPage { get; set; }

        public List<EcPlusAPIProductSpecModel> productSpecList { get; set; }
    }


    public class EcPlusAPIProductSpecModel
    {
        public int specId { get; set; }
        public string specName { get; set; }

        /// <summary>
        /// The values are plain strings; the property is null when not assigned.
        /// </summary>
        public List<string> specValue { get; set; }
    }

    /// <summary>
    /// 商品SKU列表
    /// </summary>
    public class EcPlusAPIProductSpecValueResult
    {
        public int total { get; set; }
        public int pageSize { get; set; }
        public int currentPage { get; set; }

        public EcPlusAPIProductSpecValueModel productSpecValueList { get; set; }
    }


    public class EcPlusAPIProductSpecValueModel
    {
        public string specName { get; set; }

        public List<string> specValue { get; set; }
    }
}
