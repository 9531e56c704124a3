/*
 * Exposes the V989 Price, Price2 and Price3 types under the V99 namespace unchanged, adding no
 * members of their own.
 */
using RALDALIN.Client.Model;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V99
{
    public class Price : global::RALDALIN.Client.Business.Sync.ERP.Version.A8.V989.Price
    {
    }


    public class Price2 : global::RALDALIN.Client.Business.Sync.ERP.Version.A8.V989.Price2
    {
    }


    public class Price3 : global::RALDALIN.Client.Business.Sync.ERP.Version.A8.V989.Price3
    {

    }
}
