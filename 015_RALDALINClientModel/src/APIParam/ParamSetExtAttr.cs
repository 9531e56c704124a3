/*
 * Sets named extension attributes on one product as a list of string name/value pairs.
 */
using System.Collections.Generic;

namespace RALDALIN.Client.Model.APIParam
{
    public class ParamSetExtAttr
    {
        public string productId { get; set; }

        public List<NameValue> attrs { get; set; }
    }

    public class NameValue
    {
        public string name { get; set; }
        public string value { get; set; }
    }
}
