using System;


namespace RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII92
{
    /// <summary>
    /// 价格体系接口
    /// </summary>
    public class Price3:Base.Price3
    {

      


    }
}
