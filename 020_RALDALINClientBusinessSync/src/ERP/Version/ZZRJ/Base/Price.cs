/*
 * Supplies the price-sync class for this back-office version; it declares no members and relies
 * only on what it inherits.
 */
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.RALDALIN;
using System.Data.SqlClient;

namespace RALDALIN.Client.Business.Sync.ERP.Version.ZZRJ.Base
{
    public class Price : global::RALDALIN.Client.Business.Sync.ERP.Interface.IPrice
    {
    }
}
