/*
 * Reuses QFIII92.Customer2 unchanged under the QFIII95 namespace; the class adds no members of its
 * own.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII92;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.APIResult;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII95
{
    public class Customer2 : QFIII92.Customer2
    {

    }
}
