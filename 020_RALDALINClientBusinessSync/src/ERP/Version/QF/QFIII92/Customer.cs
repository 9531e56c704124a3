using System;


namespace RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII92
{
    /// <summary>
    /// 客户
    /// </summary>
    public class Customer:Base.Customer
    {
        

    }
}
