/*
 * Plain property bag with no logic. It groups a shop id, a new ERP number, an upload order with
 * its type and in/out direction, callback parameters, an ERP DataSet, a voucher type, two flags, a
 * bill count and a message.
 */
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.Enum;
using System.Data;

namespace RALDALIN.Client.Business.Sync.ERP.Interface
{
    /// <summary>
    /// 新增时所需参数
    /// </summary>
    public class AddDataParam
    {
        public int ShopId { get; set; }
        public string NewErpNumber { get; set; }
        public RaldalinUpOrderBase RaldalinUpOrder { get; set; }
        public EnumUpOrderType UpOderType { get; set; }
        public ParamCallBack ParamCallBack { get; set; }
        public DataSet ErpDataSet { get; set; }
        public EnumUpInOrOut OrderInOrOut { get; set; }
        public string ErpVchType { get; set; }
        public bool IsUpdateProuct { get; set; }
        public bool IsSyncWaveOrder { get; set; }
        public int ErpBillCount { get; set; }

        public string Message { get; set; }
    }
}
