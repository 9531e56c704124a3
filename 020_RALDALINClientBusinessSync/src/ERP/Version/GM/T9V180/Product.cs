/*
 * Declares this version's product class. It inherits everything from Base.Product and overrides
 * nothing, so all product behavior comes from the base.
 */
using System;
using System.Data.OleDb;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.Utils;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V180
{
    public class Product : Base.Product
    {
    }
}
