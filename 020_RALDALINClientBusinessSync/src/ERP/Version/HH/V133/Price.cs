/*
 * Makes V133 Price a subclass of V132 Price that adds no members of its own.
 */
using System;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V132;


namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V133
{
    public class Price : global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V132.Price
    {
    }
}
