using RALDALIN.Client.Model;
using Com.KingdeeQuoteParams;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using System.Xml.Serialization;
using RALDALIN.Client.Infrastructure.Extends;
using Com.KingdeePurchaseParams;
using System;
using RALDALIN.Client.Infrastructure.Logger;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Business.Sync.MyConfig;
using RALDALIN.Client.Infrastructure.Utils;
using RALDALIN.Client.Model.APIResult;
using Com.KingdeeReturnbParams;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.LANMENEX;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QFQX.QFQXII93
{
    /// <summary>
    /// Inherits all purchase behaviour from the base class unchanged.
    /// </summary>
    public class Buy : Sync.ERP.Version.QF.QFIII92.Buy
    {
    }
}
