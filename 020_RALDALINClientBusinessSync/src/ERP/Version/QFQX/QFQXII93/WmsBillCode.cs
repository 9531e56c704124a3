/*
 * WMS bill code handling, inherited unchanged from the QFIII92 WmsBillCode class.
 */
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QFQX.QFQXII93
{
    public class WmsBillCode : global::RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII92.WmsBillCode
    {
    }
}
