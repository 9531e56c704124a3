/*
 * Settings of the V992 ERP version on top of V991. Changing a store's partner type is reported as
 * supported. Stores are mapped to partner types through their customer mapping and parent btype.
 * The two custom-field helpers are selected by bill type, and a fixed list names the two bill
 * types that accept custom fields.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V992
{
    public class Config : A8.V991.Config
    {
        /// <summary>
        /// 是否支持 修改销售订单的合作伙伴类型
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <returns></returns>
        public override bool IsSupportModifyEcShopStoreType(IDataBase db, int shopID)
        {
            // Returns true for every database and shop.
            return true;
        }
        /// <summary>
        /// 获取门店的合作伙伴类型信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="storeIds"></param>
        /// <returns></returns>
        public override List<EcShopStoreTypeInfo> GetEcShopStoreTypeInfoList(IDataBase db, RaldalinConfig cfg, IEnumerable<int> storeIds)
        {
            // Null or empty input returns an empty list without querying.
            if (storeIds == null || storeIds.Count() == 0)
            {
                return new List<EcShopStoreTypeInfo>();
            }
            // The store type name is the FullName of the parent btype of the customer mapped to
            // each store, limited to the current shop.
            var datas = db.GetDataTable($@"select EcShopStoreID StoreId,(select top 1 FullName from btype p where p.typeId=b.parid) StoreTypeName from RaldalinCustomerRelations r
join btype b on r.ErpBtypeID=b.Bid
where r.EcShopStoreID in ({storeIds.ToJoinSqlString()}) and r.shopid={cfg.shopID}").ToEntitiyList<EcShopStoreTypeInfo>();
            if (datas == null || datas.Count == 0)
            {
                return new List<EcShopStoreTypeInfo>();
            }
            var types = new Customer().GetStoreTypeList(db, cfg);
            // Each row's StoreTypeId comes from the first store type whose name equals its
            // StoreTypeName. For example, a row named "A" with no type named "A" gets "".
            datas.ForEach(s => s.StoreTypeId = types.FirstOrDefault(t => t.storeTypeName == s.StoreTypeName)?.storeTypeID.ToStringIfNull() ?? "");
            return datas;
        }

        public override List<Model.CustomField.CustomFieldData> GetCustomFieldDataHeader(IDataBase db, string billType)
        {
            // Header custom fields depend on the requested bill type.
            A8OrderIndexUserdefinedHelper a8OrderIndexUserdefinedHelper = new A8OrderIndexUserdefinedHelper(db, billType);
            return a8OrderIndexUserdefinedHelper.GetCustomFieldData();
        }

        public override List<Model.CustomField.CustomFieldData> GetCustomFieldDataBody(IDataBase db, string billType)
        {
            A8OrderDetailsUserdefinedHelper a8OrderDetailsUserdefinedHelper = new A8OrderDetailsUserdefinedHelper(db, billType);
            return a8OrderDetailsUserdefinedHelper.GetCustomFieldData();
        }

        public override List<Model.CustomField.CustomFieldData> GetBillCustomBillTypes(IDataBase db)
        {
            // Only these two bill types are offered for custom fields.
            return new List<Model.CustomField.CustomFieldData>() {
                new Model.CustomField.CustomFieldData{DataField="11", Label="销售单"},
                new Model.CustomField.CustomFieldData{DataField="300", Label="销售订单"},
            };
        }
    }
}
