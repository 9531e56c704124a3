/*
 * Takes every member from the base OrderM2 class, adding or overriding nothing.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Version.QF.Base;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII92
{
    public class OrderM2 : global::RALDALIN.Client.Business.Sync.ERP.Version.QF.Base.OrderM2
    {

    }
}
