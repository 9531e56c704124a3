using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SUDA.XP3000
{
    /// <summary>
    /// sqlserver
    /// </summary>
    public class ExtractProduct:Base.ExtractProduct
    {

         
    }
}
