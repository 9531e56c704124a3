/*
 * Declares the V130 Price3 type, inheriting all behavior from Base.Price3 unchanged.
 */
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V130
{
    public class Price3 : ERP.Version.HH.Base.Price3
    {
    }
}
