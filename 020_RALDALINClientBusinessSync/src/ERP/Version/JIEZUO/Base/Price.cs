using System;
using RALDALIN.Client.Business.Sync.ERP.Interface;
namespace RALDALIN.Client.Business.Sync.ERP.Version.JIEZUO.Base
{
    /// <summary>
    /// 价格属性
    /// </summary>
    public class Price : IPrice
    {
    }
}
