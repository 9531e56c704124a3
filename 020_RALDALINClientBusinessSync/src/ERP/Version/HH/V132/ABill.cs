/*
 * Reuses V131.ABill unchanged as the V132 ABill class.
 */
using System;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V132
{
    public class ABill : V131.ABill
    {

    }
}
