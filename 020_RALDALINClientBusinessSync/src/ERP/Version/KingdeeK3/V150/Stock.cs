/*
 * Reuses the V141 stock logic unchanged for V150; the class adds no members and inherits all
 * behaviour from its base.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using System;
using System.Data.SqlClient;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeK3.V150
{
    public class Stock : global::RALDALIN.Client.Business.Sync.ERP.Version.KingdeeK3.V141.Stock
    {
     
    }
}
