using System;


namespace RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII92
{
    /// <summary>
    /// 业务类型
    /// </summary>
    public class AType:Base.AType
    {

        


    }
}
