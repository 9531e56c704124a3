/*
 * Declares the V130 Price2 type, inheriting all behavior from V129.Price2 unchanged.
 */
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V130
{
    public class Price2 : ERP.Version.HH.V129.Price2
    {
    }
}
