/*
 * Takes every member from the base Price class, adding or overriding nothing.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Version.QF.Base;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII92
{
    public class Price : global::RALDALIN.Client.Business.Sync.ERP.Version.QF.Base.Price
    {

    }
}
