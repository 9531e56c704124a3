/*
 * Reuses V130.WmsBillCode unchanged as the V131 WmsBillCode class.
 */
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V131
{
    public class WmsBillCode : V130.WmsBillCode
    {
    }
}
