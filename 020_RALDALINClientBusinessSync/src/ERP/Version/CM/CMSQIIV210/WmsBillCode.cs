/*
 * Implements IWmsBillCode with a class that has no fields and only an empty public constructor.
 */
using System;
using RALDALIN.Client.Model;
using RALDALIN.SDK.RENMETRA;
using System.Data.SqlClient;
using RALDALIN.Client.Business.Sync.ERP.Interface;
namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV210
{
    public class WmsBillCode : IWmsBillCode
    {
        #region [构造函数]
        /// <summary>
        /// Performs no setup, so instances need no arguments.
        /// </summary>
        public WmsBillCode()
        {
        }
        #endregion
    }
}
