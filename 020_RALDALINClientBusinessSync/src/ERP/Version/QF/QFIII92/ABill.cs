using System;


namespace RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII92
{
    /// <summary>
    /// 单据附件表
    /// </summary>
    public class ABill:Base.ABill
    {

        


    }
}
