/*
 * Buy operations for this ERP version, inheriting all behaviour unchanged from the QFIII92 Buy
 * class, with no members of its own.
 */
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using System.Xml.Serialization;
using RALDALIN.Client.Infrastructure.Extends;
using System;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.LANMENEX;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QFQX.QFQXII93
{
    public class Buy : Sync.ERP.Version.QF.QFIII92.Buy
    {
    }
}
