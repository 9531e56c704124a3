/*
 * Reuses V131.Buy unchanged as the V132 Buy class.
 */
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V132
{
    public class Buy : V131.Buy
    {

    }
}
