/*
 * Exposes QFIII92.Buy unchanged under the QFIII95 namespace; the class declares no members, so all
 * of its behavior comes from the QFIII92 base.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII92;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Security.Cryptography;
using RALDALIN.Client.Infrastructure.Extends;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII95
{
    public class Buy : QFIII92.Buy
    {

    }
}
