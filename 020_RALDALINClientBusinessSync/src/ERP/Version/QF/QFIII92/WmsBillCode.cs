/*
 * Adds no members to IWmsBillCode, so the QFIII92 behaviour comes entirely from that base type.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII92
{
    public class WmsBillCode : IWmsBillCode
    {

    }
}
