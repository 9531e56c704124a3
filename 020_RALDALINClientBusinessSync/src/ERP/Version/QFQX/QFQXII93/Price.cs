using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using System;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Business.Sync.ERP.Version.QF;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.SDK.FxS3;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QFQX.QFQXII93
{
    /// <summary>
    /// 价格
    /// </summary>
    public class Price : QF.QFIII92.Price
    {
    }

    /// <summary>
    /// 价格
    /// </summary>
    public class Price3 : QF.QFIII92.Price3
    {
    }
}
