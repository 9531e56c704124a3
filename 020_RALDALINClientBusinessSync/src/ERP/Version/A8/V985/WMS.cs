/*
 * Inherits V984's WMS, which derives from Base.WMS, so V985 keeps the base behavior unchanged.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.A8.Base;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V985
{
    public class WMS: V984.WMS
    {

    }
}
