using System;


namespace RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII92
{
    /// <summary>
    /// 标准基础资料（往来帐）
    /// </summary>
    public class WLZ:Base.WLZ
    {

        


    }
}
