using System;


namespace RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII92
{
    /// <summary>
    /// 商品接口
    /// </summary>
    public class Product2:Base.Product2
    {

        


    }
}
