using RALDALIN.Client.Business.Sync.ERP.Version.A8.V989;
using RALDALIN.Client.Infrastructure;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V1.V989
{
    /// <summary>
    /// 单据处理
    /// </summary>
    public class ABill : A8.V989.ABill
    {

    }

    /// <summary>
    /// 类型处理
    /// </summary>
    public class AType : A8.V989.AType
    {
    }

    /// <summary>
    /// 采购处理
    /// </summary>
    public class Buy : A8.V989.Buy
    {

    }
}
