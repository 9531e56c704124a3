using System;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using Com.KingdeeSaleParams;
using System.Xml.Serialization;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure.Logger;
using Com.KingdeeInventoryOthParams;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.QueryParam;
using Com.KingdeeCheckParams;
using RALDALIN.Client.Infrastructure.Extends;
using Com.KingdeeReturneParams;
using Com.KingdeeQuoteParams;
using Com.KingdeePurchaseParams;
using RALDALIN.Client.Business.Sync.MyConfig;
using Com.KingdeeReturnbParams;
using RALDALIN.Client.Infrastructure.Utils;
using RALDALIN.Client.Model.APIParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QFQX.QFQXII93
{
    /// <summary>
    /// ABill表相关
    /// </summary>
    public class ABill : Sync.ERP.Version.QF.QFIII92.ABill
    {
    }
}
