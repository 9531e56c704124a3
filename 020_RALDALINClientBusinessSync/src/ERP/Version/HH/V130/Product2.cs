/*
 * Declares the V130 Product2 type, inheriting all behavior from Base.Product2 unchanged.
 */
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V130
{
    public class Product2 : ERP.Version.HH.Base.Product2
    {
    }
}
