/*
 * Declares this version's stock class as a plain subclass of Base.Stock, with no overrides or
 * members.
 */
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V180
{
    public class Stock : Base.Stock
    {
    }
}
