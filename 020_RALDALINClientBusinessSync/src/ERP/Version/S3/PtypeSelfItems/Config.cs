/*
 * Overrides two V65 configuration queries. GetQtyCustomFieldData turns the displayed user-defined
 * columns of a bill type into label and field-name pairs. GetEcShopStoreTypeInfoList finds each
 * mapped store's parent customer-type name, then looks up the matching remote store type ID by
 * that name.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.CustomField;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.PtypeSelfItems
{
    public class Config : V65.Config
    {
        public override List<CustomFieldData> GetQtyCustomFieldData(IDataBase db, string billType, int inOrOut)
        {
            var res = new List<CustomFieldData>();
            db.AddInParam("billtype", billType);
            // Only columns with DataTypeID 3 and IsDisplay 1 are read, and only those whose config
            // module belongs to the given bill type, which is passed as a parameter.
            var dt = db.GetDataTable("select a.DisplayName,a.ShowOrder from  Sys_Column_UserDefine a inner join Sys_Column_ConfigMoudle b on a.ConfigModuleID=b.ConfigModuleID where b.BillType=@billtype and a.DataTypeID=3 and  a.IsDisplay=1");
            // A null or empty table gives an empty list, never null.
            if (dt == null || dt.Rows.Count == 0)
            {
                return res;
            }
            CustomFieldData field;
            foreach (DataRow item in dt.Select())
            {
                field = new CustomFieldData()
                {
                    Label = item["DisplayName"].ToString(),
                    DataField = "UD" + item["ShowOrder"]?.ToString()
                };
                res.Add(field);
            }
            return res;
        }

        /// <summary>
        /// 获取客户的价格类型
        /// </summary>
        /// <param name="db"></param>
        /// <param name="storeIds"></param>
        /// <returns></returns>
        public override List<EcShopStoreTypeInfo> GetEcShopStoreTypeInfoList(IDataBase db, RaldalinConfig cfg, IEnumerable<int> storeIds)
        {
            // Without store IDs no query runs and an empty list comes back.
            if (storeIds == null || storeIds.Count() == 0)
            {
                return new List<EcShopStoreTypeInfo>();
            }
            var idString = storeIds.ToJoinSqlString();
            // StoreTypeName is the FullName of the customer type whose typeId equals the mapped
            // customer's parid. shopID is formatted straight into the SQL text.
            string sql=$@"select EcShopStoreID StoreId,(select top 1 FullName from Bas_BType p where p.typeId=b.parid) StoreTypeName from RaldalinCustomerRelations r
join Bas_BType b on r.ErpBtypeID=b.Bid
where r.EcShopStoreID in ({idString}) and r.shopid={cfg.shopID}";

            var list = db.GetDataTable(sql).ToEntitiyList<EcShopStoreTypeInfo>();
            if (list == null || list.Count == 0)
            {
                return new List<EcShopStoreTypeInfo>();
            }

            // Store types come from a new V50.Customer, not from this namespace's Customer
            // override.
            var types = new V50.Customer().GetStoreTypeList(db,cfg);
            //获取不到开店宝的类型至为空""
            list.ForEach(s =>
            {
                // Matching is by exact name, and when several types share a name the first one
                // wins.
                s.StoreTypeId = types.FirstOrDefault(t=>t.storeTypeName==s.StoreTypeName)?.storeTypeID.ToStringIfNull("")??"";
            });

            return list;
        }
    }
}
