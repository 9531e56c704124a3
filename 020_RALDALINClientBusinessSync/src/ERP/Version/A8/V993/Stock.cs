/*
 * Declares the V993 stock type as a direct subclass of the V992 one with no members, so all stock
 * behaviour is inherited unchanged.
 */
using System;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V993
{
    public class Stock : V992.Stock
    {
    }
}
