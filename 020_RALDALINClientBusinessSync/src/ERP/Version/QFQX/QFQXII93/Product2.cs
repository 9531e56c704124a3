using RALDALIN.Client.Infrastructure.DataBase;
using System;
using System.Web;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP.Version.QF;
using RALDALIN.Client.Model.CustomField;
using RALDALIN.Client.Infrastructure.Log;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QFQX.QFQXII93
{
    /// <summary>
    /// 商品
    /// </summary>
    public class Product2 : QF.QFIII92.Product2
    {
    }
}
