/*
 * Defines callback payloads that extend ParamCallBack with customer, employee and
 * operating-organization fields. Two result types in the APIResult namespace reuse the bill keys
 * of ParamUpIsUpdate.
 */
using System;

namespace RALDALIN.Client.Model.APIParam
{
    public class ParamAddCallBack : ParamCallBack
    {
        /// <summary>
        /// 客户ID
        /// </summary>
        public string userID { get; set; }

        /// <summary>
        /// 客户编号
        /// </summary>
        public string userNo { get; set; }

        /// <summary>
        /// 客户名称
        /// </summary>
        public string userName { get; set; }

        /// <summary>
        /// 员工编号
        /// </summary>
        public string empNo { get; set; }

        /// <summary>
        /// 员工名称
        /// </summary>
        public string empName { get; set; }
        /// <summary>
        /// 营运机构名称
        /// </summary>
        public string OwnerName { get; set; }
    }
}

namespace RALDALIN.Client.Model.APIResult
{
    public class ResultIsUpdate : APIParam.ParamUpIsUpdate
    {
        /// <summary>
        /// Defaults to the name of EnumErpOrderStatus.Default as text, so an unset value is that
        /// name rather than null.
        /// </summary>
        public string orderChanged { get; set; } = Enum.EnumErpOrderStatus.Default.ToString();
    }

    public class ResultPushOrder : APIParam.ParamUpIsUpdate
    {
        public bool success { get; set; } 

        /// <summary>
        /// Starts empty rather than null; success starts false.
        /// </summary>
        public string message { get; set; }  = "";
    }
}
