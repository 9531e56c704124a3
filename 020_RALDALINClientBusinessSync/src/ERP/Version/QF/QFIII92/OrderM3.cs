/*
 * Takes every member from the base OrderM3 class, adding or overriding nothing.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Version.QF.Base;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII92
{
    public class OrderM3 : global::RALDALIN.Client.Business.Sync.ERP.Version.QF.Base.OrderM3
    {
    }
}
