/*
 * Declares Product for this version. Unlike most sibling classes here, it derives from
 * HH.V150.Product rather than a V133 class, and it adds no members.
 */
using RALDALIN.Client.Infrastructure.Extension;
using System;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V150;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Infrastructure.Extends;
using System.Data.SqlClient;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SYREREX.V150
{
    public class Product:HH.V150.Product
    {

    }
}
