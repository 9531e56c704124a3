/*
 * Declares no members of its own, so all behaviour comes from the V120 ExtractProduct base.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V130
{
    public class ExtractProduct : V120.ExtractProduct
    {
    }
}
