/*
 * Declares UpOutOrder for this version. It inherits every member from HH.V133.UpOutOrder and
 * defines none of its own, so its behaviour is the base class's.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V133;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.Extension;
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extends;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SYREREX.V150
{
    public class UpOutOrder : HH.V133.UpOutOrder
    {

    }
}
