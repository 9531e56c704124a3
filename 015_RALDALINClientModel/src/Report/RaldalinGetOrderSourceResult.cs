/*
 * Chart data: a title list and two integer series, one for shop orders and one for ERP orders.
 */
using System.Collections.Generic;

namespace RALDALIN.Client.Model.Report
{
    public class RaldalinGetOrderSourceResult
    {
        //获取数值类型: 7、订单类型来源统计  30、30天订单走势图
        public List<string> Title { get; set; }
        public List<int> EcShopData { get; set; }
        public List<int> ErpData { get; set; }
    }
}
