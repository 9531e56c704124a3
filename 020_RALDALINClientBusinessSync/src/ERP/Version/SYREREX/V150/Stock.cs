/*
 * Declares Stock for this version. It inherits every member from HH.V133.Stock and defines none of
 * its own, so stock queries such as batch lookups behave exactly as in that base class.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V150;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryResult;
using IStock = RALDALIN.Client.Business.Sync.ERP.Interface.IStock;
using System;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP.Version.HH;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extends;
using System.Data.SqlClient;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SYREREX.V150
{
    public class Stock : HH.V133.Stock
    {
    }
}
