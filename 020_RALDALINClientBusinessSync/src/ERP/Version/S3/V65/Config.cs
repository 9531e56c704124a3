/*
 * Overrides two lookups from the V50 configuration class and reads their data from ERP tables.
 * GetQtyCustomFieldData turns the displayed user-defined columns of a bill type, limited to those
 * with DataTypeID 3, into label and data field pairs. GetEcShopStoreTypeInfoList maps shop store
 * ids to the names of their linked ERP customer parent types. It then resolves each name to a
 * store type id through the V50 customer store type list.
 */
#region

using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.CustomField;

#endregion

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V65
{
    public class Config : V50.Config
    {
        public override List<CustomFieldData> GetQtyCustomFieldData(IDataBase db, string billType, int inOrOut)
        {
            var data = new List<CustomFieldData>();

            // Registers the bill type as the named parameter that @billtype in the query reads, so
            // it must be added before GetDataTable runs.
            db.AddInParam("billtype", billType);

            var dt =
                db.GetDataTable(
                    @"select a.DisplayName,a.ShowOrder from  Sys_Column_UserDefine a inner join Sys_Column_ConfigMoudle b on a.ConfigModuleID=b.ConfigModuleID where b.BillType=@billtype and a.DataTypeID=3 and  a.IsDisplay=1");
            // A null table or a table with no rows gives an empty list, never null.
            if (dt == null || dt.Rows.Count == 0)
            {
                return data;
            }

            CustomFieldData item = null;
            foreach (var r in dt.Select())
            {
                item = new CustomFieldData
                {
                    Label = r["DisplayName"].ToString(),
                    DataField = "UD" + r["ShowOrder"]
                };
                data.Add(item);
            }
            return data;
        }


        public override List<EcShopStoreTypeInfo> GetEcShopStoreTypeInfoList(IDataBase db, RaldalinConfig cfg, IEnumerable<int> storeIds)
        {
            // A null or empty id set returns an empty list before any query runs, so the IN clause
            // below never gets an empty list.
            if (storeIds == null || storeIds.Count() == 0)
            {
                return new List<EcShopStoreTypeInfo>();

            }

            var list =
                db.GetDataTable(
                    $@"select EcShopStoreID StoreId,(select top 1 FullName from Bas_BType p where p.typeId=b.parid) StoreTypeName from RaldalinCustomerRelations r
join Bas_BType b on r.ErpBtypeID=b.Bid
where r.EcShopStoreID in ({storeIds.ToJoinSqlString()}) and r.shopid={cfg.shopID}")
                    .ToEntitiyList<EcShopStoreTypeInfo>();
            if (list == null || list.Count == 0)
            {
                return new List<EcShopStoreTypeInfo>();
            }

            // Names are matched exactly against the V50 store type list. When no type has that
            // name, the null-conditional and ?? leave StoreTypeId as an empty string.
            var types = new V50.Customer().GetStoreTypeList(db, cfg);
            list.ForEach(s => { s.StoreTypeId = types.FirstOrDefault(t => t.storeTypeName == s.StoreTypeName)?.storeTypeID.ToStringIfNull("") ?? ""; });

            return list;
        }
    }
}
