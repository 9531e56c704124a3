using System;


namespace RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII92
{
    /// <summary>
    /// 进货
    /// </summary>
    public class Buy:Base.Buy
    {

       
    }
}
