/*
 * Maps order-type codes to upload bill types and builds SQL Server queries that resolve product
 * ids, tax rates, warehouse codes and unit data for imported orders, returns and purchases. The
 * three public GetErpPidAndTaxRate overloads gather distinct sku, owner and warehouse ids from
 * their item lists. They pass them to one private query that unions product, partner, company and
 * warehouse rows into JalveVanErpEntityRates tagged by type 1 to 4. getProductTaxRate and
 * GetErpWarehouseCode then search that list. getPtype loads product rows and, when the isMatchUnit
 * setting is on, attaches assist-unit lists that getPtypeUnit reads to pick the ERP unit.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.DataBase;
using System.Linq;
using System.Data;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Infrastructure;
using RALDALIN.SDK.JalveVan.Param;
using RALDALIN.Client.Business.Sync;
using RALDALIN.SDK.JalveVan.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.APIResult;
#region 云云通相关

namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan
{
    /// <summary>
    /// Every member is static, so the class keeps no instance state; the only shared data are the
    /// three read-only lookup dictionaries at the end, built once when the type is first used.
    /// </summary>
    public class JalveVanOrderIndexHelper
    {
        #region 处理订单需要

        /// <summary>
        /// Looks up a numeric source code in _orderTypeCode, so "65" returns the integer of
        /// SaleDelivery15 as text; any unmapped code such as "99" comes back unchanged.
        /// </summary>
        public static string UpOrderCode(string orderCode)
        {
            return _orderTypeCode.ContainsKey(orderCode) ? _orderTypeCode[orderCode] : orderCode;

        }
        /// <summary>
        /// Same keys as UpOrderCode but returns the enum member description, again passing unknown
        /// codes through unchanged.
        /// </summary>
        public static string UpOrderName(string orderCode)
        {
            return _orderTypeName.ContainsKey(orderCode) ? _orderTypeName[orderCode] : orderCode;

        }
        //上传单据编号
        public static string UploadBillCode(string orderCode)
        {
            // Here the key is the enum member name, not the numeric code: "TransVoucher" yields
            // its integer value, while names absent from _EnumUpOderType, such as
            // ExpressStorageEntry, are returned as given.
            return _EnumUpOderType.ContainsKey(orderCode) ? ((int)_EnumUpOderType[orderCode]).ToString() : orderCode;
        }
        //上传单据名称
        public static string UploadBillName(string orderCode)
        {
            return _EnumUpOderType.ContainsKey(orderCode) ? EnumHelper.GetMemberDescription<EnumUpOrderType>(_EnumUpOderType[orderCode]) : orderCode;
        }
        /// <summary>
        /// Reverse lookup from enum value to member-name key; Single finds exactly one entry
        /// because each value sits under one key, and values not in the dictionary give an empty
        /// string.
        /// </summary>
        public static string GetErpVchType(EnumUpOrderType enumUp)
        {
            return _EnumUpOderType.ContainsValue(enumUp) ? _EnumUpOderType.Single(x => x.Value == enumUp).Key : "";
        }
        internal static string getSysDbName(IDataBase db, string shopId)
        {
            // Lists databases in the SQL Server master catalog whose names start with UFTSystem,
            // sorted by name, and takes the first one as the system database.
            var dt = db.GetDataTable("SELECT Name FROM Master..SysDatabases  where name like 'UFTSystem%' ORDER BY Name");
            if (dt == null || dt.Rows.Count <= 0)
            {
                // A null or empty result falls back to this fixed database name.
                return "UFTSystem1300Std";
            }
            return dt.Rows[0]["name"].ToString();
        }
        /// <summary>
        /// 获取子表需要的信息
        /// </summary>
        /// <returns></returns>
        internal static List<JalveVanErpEntityRates> GetErpPidAndTaxRate(IDataBase db, string shopId, string btypeId, OrderIndexResult index)
        {
            // A null owner becomes "0" so the OwnerID filter still receives a value, and items
            // with an empty StorageId are dropped so the warehouse branch only queries real ids.
            var ecSkuIds = index.orderItems.Select(N => N.skuId).Distinct().ToList();
            var ecOwnerIds = index.orderItems.Select(N => N.skuOwnerID ?? "0").Distinct().ToList();
            var warehouseIds = index.orderItems.Where(n => !string.IsNullOrEmpty(n.StorageId)).Select(n => n.StorageId).Distinct().ToList();
            return GetErpPidAndTaxRate(db, shopId, btypeId, ecSkuIds, ecOwnerIds, warehouseIds);
        }

        /// <summary>
        /// 获取子表需要的信息
        /// </summary>
        /// <returns></returns>
        internal static List<JalveVanErpEntityRates> GetErpPidAndTaxRate(IDataBase db, string shopId, string btypeId, returnedOrderListResult index)
        {
            // Same collection as the order overload, reading the return items, whose warehouse
            // field is warehouseId.
            var ecSkuIds = index.returnedItems.Select(N => N.skuId).Distinct().ToList();
            var ecOwnerIds = index.returnedItems.Select(N => N.skuOwnerID ?? "0").Distinct().ToList();
            var warehouseIds = index.returnedItems.Where(n => !string.IsNullOrEmpty(n.warehouseId)).Select(N => N.warehouseId).Distinct().ToList();
            return GetErpPidAndTaxRate(db, shopId, btypeId, ecSkuIds, ecOwnerIds, warehouseIds);
        }

        /// <summary>
        /// 获取子表需要的信息
        /// </summary>
        /// <returns></returns>
        internal static List<JalveVanErpEntityRates> GetErpPidAndTaxRate(IDataBase db, string shopId, string btypeId, BuyIndexResult index)
        {
            // Same collection again for purchase items, whose warehouse field is storageID.
            var ecSkuIds = index.buyItems.Select(N => N.skuId).Distinct().ToList();
            var ecOwnerIds = index.buyItems.Select(N => N.skuOwnerID ?? "0").Distinct().ToList();
            var warehouseIds = index.buyItems.Where(n => !string.IsNullOrEmpty(n.storageID)).Select(n => n.storageID).Distinct().ToList();
            return GetErpPidAndTaxRate(db, shopId, btypeId, ecSkuIds, ecOwnerIds, warehouseIds);
        }
        /// <summary>
        /// 获取子表需要的信息
        /// </summary>
        /// <returns></returns>
        private static List<JalveVanErpEntityRates> GetErpPidAndTaxRate(IDataBase db, string shopId, string btypeId, List<string> ecSkuIds, List<string> ecOwnerIds, List<string> warehouseIds)
        {
            ///第三方当前配置数据库
            var dbName = WebConfigHelper.GetappSettings(shopId, "dbname");
            ///系统账套
            var sysDbName = getSysDbName(db, shopId);
            // Only enabled inventory is returned. The sku and owner filters below are appended
            // only when their lists have entries, so an empty sku list leaves product rows
            // unfiltered by sku.
            string wherestr = " A.disabled=0 ";
            if (ecSkuIds != null && ecSkuIds.Any())
            {
                var sqparam = new List<string>();
                for (int i = 0; i < ecSkuIds.Count; i++)
                {
                    // Each id gets its own parameter, so two skus produce "T.EcShopSkuID in
                    // (@ecskuid0,@ecskuid1)". Every parameter has to be added to db before the
                    // single GetDataTable call at the end.
                    string pname = string.Format("ecskuid{0}", i);
                    db.AddInParam(pname, ecSkuIds[i]);
                    sqparam.Add("@" + pname);
                }
                wherestr += " and T.EcShopSkuID in (" + string.Join(",", sqparam) + ")";
            }
            if (ecOwnerIds != null && ecOwnerIds.Any())
            {
                var sqparam = new List<string>();
                for (int i = 0; i < ecOwnerIds.Count; i++)
                {
                    string pname = string.Format("ownerid{0}", i);
                    db.AddInParam(pname, ecOwnerIds[i]);

                    sqparam.Add("@" + pname);
                }
                wherestr += " and T.OwnerID in (" + string.Join(",", sqparam) + ")";
            }
            // Bound for the partner branch, which matches AA_Partner.code against btypeId.
            db.AddInParam("btypeId", btypeId);
            // The type column tells rows apart. Type 1 is a product: keyId is the inventory id,
            // ecKeyId1 the shop sku, ecKeyId2 the owner. Type 2 is the partner found by code. Type
            // 3 is the company tax rate from EAP_Account in the system database whose DsName
            // equals the configured dbname. Type 4, warehouses, is appended below. Relation tables
            // come from raldalin_sys_data, and shopId, sysDbName and dbName are formatted into the
            // text.
            string sql = string.Format(@"
                    select {0} type, cast(A.id as varchar(10)) AS keyId, b.Name as taxRate,EcShopSkuID ecKeyId1,OwnerID  ecKeyId2
                    from AA_Inventory a with (nolock)
                        left join (select ID, name, code, position, customuse, DefaultValue
                                from eap_enumItem
                                where idenum = (select id
                                                from eap_enum
                                                where name = N'TaxRate')
                                    and (isdeleted = 0 and CustomUse = 0)) b on a.taxRate = b.Id
                    inner join  {1}RaldalinProductRelations  T with (nolock) on A.id=T.ErpProductID AND T.shopId={2}
                    WHERE {3} 
                    UNION ALL
                    select {4} type,A.code AS keyId, b.Name as taxRate,'',''
                    from AA_Partner a with (nolock)
                        left join (select ID, name, code, position, customuse, DefaultValue
                                    from eap_enumItem
                                    where idenum = (select id
                                                    from eap_enum
                                                    where name = N'TaxRate')
                                    and (isdeleted = 0 and CustomUse = 0)) b on a.taxRate = b.Id
                    where A.code = @btypeId
                    UNION ALL
                    SELECT {5} type, '0' AS keyId, CompanyTaxRate as taxRate,'',''
                    FROM {6}..EAP_Account
                    where DsName='{7}' ", 1, "raldalin_sys_data..", shopId, wherestr, 2, 3, sysDbName, dbName);
            // The warehouse branch is added only when warehouse ids exist. Its keyId is the ERP
            // warehouse code and ecKeyId1 the shop storage id that GetErpWarehouseCode matches on.
            if (warehouseIds != null && warehouseIds.Any())
            {
                var sqparam = new List<string>();
                for (int i = 0; i < warehouseIds.Count; i++)
                {
                    string pname = string.Format("warehouseId{0}", i);
                    db.AddInParam(pname, warehouseIds[i]);

                    sqparam.Add("@" + pname);
                }
                sql += string.Format(@"
                    UNION ALL
                    select  {0}  type, A.code AS keyId, '' as taxRate, T.EcShopStorageID ecKeyId1, '' ecKeyId2
                    from AA_Warehouse a with (nolock)
                        inner join raldalin_sys_data..RaldalinStorageRelations T with (nolock) on A.id = T.ErpStorageID AND T.shopId = {1}
                    where a.disabled = 0  and T.EcShopStorageID in  ({2})", 4, shopId, string.Join(",", sqparam));
            }
            // All four branches run as one UNION ALL query using the parameters registered above.
            return db.GetDataTable(sql).ToList<JalveVanErpEntityRates>();
        }


        /// <summary>
        /// The tax rate comes from the first non-empty source in this order: the product's own
        /// rate, then the type 2 partner row whose keyId equals btypeId, then the type 3 company
        /// row. If all are empty the result is null. Rates are stored as percentages, so "13"
        /// becomes 0.13.
        /// </summary>
        internal static decimal? getProductTaxRate(List<JalveVanErpEntityRates> allDatas, JalveVanErpEntityRates curProduct, string btypeId)
        {
            if (!string.IsNullOrEmpty(curProduct.taxRate))
            {
                return curProduct.taxRate.ToDecimalIfNull() / 100;
            }
            if (!string.IsNullOrEmpty(btypeId))
            {
                var customer = allDatas.FirstOrDefault(n => n.keyId == btypeId && n.type == 2);
                if (customer != null && !string.IsNullOrEmpty(customer.taxRate))
                {
                    return customer.taxRate.ToDecimalIfNull() / 100;
                }
            }

            var company = allDatas.FirstOrDefault(n => n.type == 3);
            if (company != null && !string.IsNullOrEmpty(company.taxRate))
            {
                return company.taxRate.ToDecimalIfNull() / 100;
            }
            return null;
        }

        /// <summary>
        /// 获取商品信息
        /// </summary>
        /// <returns></returns>
        public static DataRow getPtype(IDataBase db, string InventoryId, RaldalinConfig cfg = null)
        {
            // Loads a single product through the list overload, then picks its row by ID. Products
            // the query excludes, for example disabled or suite items, give null.
            return getPtype(db, new List<string> { InventoryId }, cfg).Select(" ID = '" + InventoryId + "'").FirstOrDefault();
        }
        /// <summary>
        /// 获取商品信息
        /// </summary>
        /// <returns></returns>
        public static DataRow getPtype(DataTable tables, string InventoryId)
        {
            // Same ID filter over a table already loaded by the list overload, so many items can
            // share one query.
            return tables.Select(" ID = '" + InventoryId + "'").FirstOrDefault();
        }

        /// <summary>
        /// Starts from the main unit with isUseDefault true. The unit only changes when the
        /// isMatchUnit setting is on, the assistUnits column exists, the bill unit differs from the
        /// main unit and assist units are present.
        /// </summary>
        public static void getPtypeUnit(DataRow dr, string assitsUnit, RaldalinConfig cfg, decimal? billUnitRate, out string invCode, out string erpUnit, out bool isUseDefault)
        {
            invCode = dr["Code"].ToString();
            erpUnit = dr["Unit_Name"].ToString();
            isUseDefault = true;
            // A missing config, ExtInfo list or isMatchUnit entry all count as "0", meaning off.
            var sv = cfg?.ExtInfo?.FirstOrDefault(n => n.KeyWord == "isMatchUnit")?.KeyValue ?? "0";
            var ISUse = sv.ToBoolean(false);//配置是否开启多单位
            if (!dr.Table.Columns.Contains("assistUnits"))
            {
                return;
            }
            // The column holds DBNull for products without assist units; the as cast turns that
            // into null, which keeps the default unit.
            List<JalveVanInventoryAssistUnitInfo> units = dr["assistUnits"] as List<JalveVanInventoryAssistUnitInfo>;
            if (ISUse && assitsUnit.Trim() != erpUnit.Trim() && units != null && units.Count > 0)
            {
                // Rate match is tried first. With billUnitRate 12 and an assist unit whose
                // unitRate is 12, that unit becomes erpUnit. A null billUnitRate counts as 1 in
                // the check below, so it falls through to name matching.
                var curUnitInventory = units.FirstOrDefault(N => N.unitRate == billUnitRate.GetValueOrDefault());
                //当按大单位下载是且系统单据对应的为大单位
                if ((billUnitRate.GetValueOrDefault(1) > 1) && curUnitInventory != null)
                {
                    erpUnit = curUnitInventory.unitName;
                    isUseDefault = false;

                }
                else
                {
                    // Otherwise the unit is matched by trimmed name; no match leaves the main unit
                    // and isUseDefault true.
                    var curUnit = units.FirstOrDefault(N => N.unitName.Trim() == assitsUnit.Trim());
                    if (curUnit != null)
                    {
                        erpUnit = curUnit.unitName;
                        isUseDefault = false;
                    }
                }
            }
        }

        public static DataTable getPtype(IDataBase db, List<string> InventoryIds, RaldalinConfig cfg)
        {
            // Returns only enabled, non-suite products that are sellable or labor-cost. Quantity
            // and ATPQuantity are summed over warehouses that take part in ATP or have no
            // warehouse. Retail price is kept only for single-unit items or main-unit price rows,
            // and the barcode prefers one tied to the main unit over the default barcode. Ids are
            // inlined after numeric filtering.
            string sql = @"
                    select   [InventoryDTO].id as ID,[InventoryDTO].code as Code,[InventoryDTO].name as Name,
                    [InventoryDTO].specification AS Specification,[InventoryDTO].disabled AS Disabled,
                    [Unit].name AS Unit_Name,[InventoryDTO].isWeigh AS IsWeigh,isnull([CurrentStock].Quantity,0) as Quantity,
                    (case [InventoryDTO].isSingleUnit when 1 then [InventoryPriceDTOs].RetailPriceNew else case [inventorypricedtos.unit].isMainUnit when 1 then [InventoryPriceDTOs].RetailPriceNew else null end end)AS InventoryPriceDTOs_RetailPriceNew,
                    isnull([CurrentStock].ATPQuantity,0) as ATPQuantity,[InventoryDTO].madeDate AS Madedate,[InventoryDTO].isSingleUnit AS isSingleUnit,[UnitGroup].name AS UnitGroup_Name,[InventoryDTO].idinventoryclass AS InventoryDTO_IdinventoryClass,
                    [UnitGroup].id as UnitGroup_id,[Unit].id as Unit_id,
                    b.LatestSalePrice,
                    b.LatestPPrice,
                    (select TOP 1 barCode
                     from (select barCode
                           from AA_InventoryBarCode AS T
                           where (T.idunit is not null and T.idunit = [Unit].id AND T.idinventoryDTO = [InventoryDTO].id)
                           union
                           select barCode
                           from AA_InventoryBarCode AS T
                           where (T.idunit is null and T.IsDefault = 1 AND T.idinventoryDTO = [InventoryDTO].id)) A) AS barCode
 
                                                    from [AA_Inventory] [InventoryDTO]
                                                    LEFT OUTER JOIN (select idinventory ,sum(baseQuantity) as Quantity,sum(ISNULL(BaseQuantity,0)  + ISNULL(PurchaseArrivalBaseQuantity,0) + ISNULL(PurchaseForReceiveBaseQuantity,0) + ISNULL(ProductForReceiveBaseQuantity,0) + ISNULL(TransOnWayBaseQuantity,0) + ISNULL(OtherOnWayBaseQuantity,0) - (ISNULL(SaleDeliveryBaseQuantity,0) + ISNULL(ForSaleDispatchBaseQuantity,0) + ISNULL(MaterialForSendBaseQuantity,0) + ISNULL(TransForDispatchBaseQuantity,0) + ISNULL(OtherForDispatchBaseQuantity,0)) ) as ATPQuantity  
                                                    From ST_CurrentStock CurrentStock
                                                    where ((CurrentStock.idwarehouse in (select id from AA_WareHouse where involveatp = 1))  or CurrentStock.idwarehouse is null)
                                                    group by idinventory  ) [CurrentStock] ON [CurrentStock].idinventory=[InventoryDTO].id  LEFT OUTER JOIN (select AA_InventoryPrice.id,idinventory, tmpUnit.idunitgroup from AA_InventoryPrice inner join AA_Unit tmpUnit on tmpUnit.id = AA_InventoryPrice.idunit
                                                    where tmpUnit.isMainUnit=1) mainUnitInventoryPrice on mainUnitInventoryPrice.idinventory = [InventoryDTO].id and mainUnitInventoryPrice.idunitgroup = [InventoryDTO].idunitgroup
                     LEFT OUTER JOIN [AA_InventoryPrice] [InventoryPriceDTOs] on [InventoryDTO].id=[InventoryPriceDTOs].idinventory
                     LEFT OUTER JOIN [AA_Unit] [InventoryPriceDTOs.Unit] on [InventoryPriceDTOs].idunit=[InventoryPriceDTOs.Unit].id
                     LEFT OUTER JOIN [AA_InventoryUnitPrice] [InvUnitPriceDTOs] on [InventoryDTO].id=[InvUnitPriceDTOs].idinventory
                     LEFT OUTER JOIN [AA_Unit] [InvUnitPriceDTOs.Unit] on [InvUnitPriceDTOs].idunit=[InvUnitPriceDTOs.Unit].id
                     LEFT OUTER JOIN [AA_UnitGroup] [UnitGroup] on [InventoryDTO].idunitgroup=[UnitGroup].id
                     LEFT OUTER JOIN [AA_Unit] [Unit] on [InventoryDTO].idunit=[Unit].id
                     LEFT OUTER JOIN AA_InventoryPriceTrace b on [InventoryDTO].id = b.idinventory and Unit.id = b.idunit
                     where 
                     (( (([InvUnitPriceDTOs.Unit].isMainUnit=1) or (InventoryDTO.UnitType= N'595')) 
                     and InventoryDTO.Disabled = 0 and
                      (InventoryDTO.IsSale=1 or InventoryDTO.IsLaborCost=1) 
                      and [InventoryDTO].IsSuite=0 )) 
                      AND (InventoryDTO.disabled = 0 ) 
                      and ([inventorypricedtos.unit].ismainunit is null or ([inventorypricedtos.unit].ismainunit is not null and ( inventorydto.unittype= N'595') 
                      or [inventorypricedtos.unit].ismainunit=1 or([inventorypricedtos.unit].ismainunit=0 
                      and [InventoryPriceDTOs].idinventory <> isnull(mainUnitInventoryPrice.idinventory, N'0') 
                      and [InventoryPriceDTOs].idunit=(
                      select top 1 idunit from AA_InventoryPrice tmpInvPrice where tmpInvPrice.idinventory=InventoryDTO.id )) )) 
                      and InventoryDTO.id in (" + JoinNumericIds(InventoryIds) + ")";
            // Assist units are loaded only when the setting is on and at least one product row
            // came back.
            var sv = cfg?.ExtInfo?.FirstOrDefault(n => n.KeyWord == "isMatchUnit")?.KeyValue ?? "0";
            var ISUse = sv.ToBoolean(false);//配置是否开启多单位
            var dataTable = db.GetDataTable(sql);
            if (ISUse && dataTable != null && dataTable.Rows.Count > 0)
            {
                GetMultiUnitsInfos(db, InventoryIds, dataTable);
            }
            return dataTable;
        }

        /// <summary>
        /// 获取多单位信息
        /// </summary>
        /// <param name="db">数据库</param>
        /// <param name="InventoryIds">商品ID</param>
        /// <param name="dataTable">商品基本信息</param>
        private static void GetMultiUnitsInfos(IDataBase db, List<string> InventoryIds, DataTable dataTable)
        {
            // The column is added before querying, so it exists even when no assist units are
            // found and its cells stay DBNull.
            dataTable.Columns.Add("assistUnits", typeof(List<JalveVanInventoryAssistUnitInfo>));
            // Selects every non-main unit in each product's unit group, with changeRate exposed as
            // unitRate and the id cast to text for matching against the product rows.
            string unitssql = $@"
                        select *
                        from (select CAST( a.id AS VARCHAR) id,un.name as unitName, un.changeRate as unitRate, 0 as isMainUnit, a.name as pName, a.code as pCode
                              from AA_Inventory a with(nolock)
                                       inner join
                                   AA_Unit un with(nolock) on un.idunitgroup = a.idunitgroup and un.isMainUnit != 1) p
                        where id  IN  ({JoinNumericIds(InventoryIds)})";
            var assistUnitData = db.GetDataTable(unitssql);
            var assistUnits = assistUnitData.ToEntitiyList<JalveVanInventoryAssistUnitInfo>();
            // With no assist-unit rows every product keeps a DBNull cell, which getPtypeUnit
            // treats as having no assist units.
            if (assistUnitData == null || assistUnitData.Rows.Count <= 0)
            {
                return;
            }

            //循环匹配数据，实现多行数据赋值同一值
            foreach (DataRow dataRow in dataTable.Rows)
            {
                // DataTable column lookup ignores case, so "id" reads the column aliased ID; each
                // product row gets its own filtered list.
                var inventoryId = dataRow["id"].ToString();
                var assistUnitLists = assistUnits.Where(n => n.id == inventoryId).ToList();
                if (assistUnitLists.Any())
                {
                    dataRow["assistUnits"] = assistUnitLists;
                }

            }
        }

        /// <summary>
        /// 只保留数字形式的商品ID
        /// </summary>
        private static string JoinNumericIds(List<string> ids)
        {
            // Ids that do not parse as long are dropped, so ["12","ab","7"] becomes "12,7"; this
            // keeps the values inlined into IN lists numeric.
            return string.Join(",", ids.Where(n =>
            {
                long id;
                return long.TryParse(n, out id);
            }));
        }

        /// <summary>
        /// Warehouse matching applies only when isMatchWarehouse is enabled and ecStorageId is
        /// non-empty and not "0". It then takes the type 4 row whose ecKeyId1 equals ecStorageId.
        /// In every other case defaultCode is used, and only Code is set on the result.
        /// </summary>
        internal static WarehouseDTO GetErpWarehouseCode(RaldalinConfig cfg, List<JalveVanErpEntityRates> yYTs, string ecStorageId, string defaultCode)
        {
            //启用仓库匹配则从子表里取值
            if (OrderImportUtil.isMatchWarehouse(cfg) && !string.IsNullOrEmpty(ecStorageId) && ecStorageId != "0")
            {
                var curis = yYTs.FirstOrDefault(N => N.ecKeyId1 == ecStorageId && N.type == 4);
                defaultCode = curis?.keyId ?? defaultCode;
            }
            return new WarehouseDTO { Code = defaultCode };
        }
        #endregion

        #region 处理订单需要
        /// <summary>
        /// Numeric source codes mapped to enum integers as text; UpOrderCode reads it.
        /// </summary>
        public static readonly Dictionary<string, string> _orderTypeCode = new Dictionary<string, string>
        {
            {"1", ((int)EnumUpOrderType.PurchaseArrival01).ToString()},
            {"2", ((int)EnumUpOrderType.PurchaseArrival02).ToString()},
            {"65", ((int)EnumUpOrderType.SaleDelivery15).ToString()},
            {"66", ((int)EnumUpOrderType.SaleDelivery16).ToString()},
            {"33", ((int)EnumUpOrderType.TransVoucher).ToString()},
            {"17", ((int)EnumUpOrderType.ExpressStorageEntry).ToString()},
            {"30", ((int)EnumUpOrderType.SaleOutStorageEntry).ToString()}
        };

        /// <summary>
        /// Same seven keys as _orderTypeCode mapped to enum descriptions; UpOrderName reads it.
        /// </summary>
        public static readonly Dictionary<string, string> _orderTypeName = new Dictionary<string, string>
        {
            {
                "1",
                EnumHelper.GetMemberDescription<EnumUpOrderType>(EnumUpOrderType.PurchaseArrival01)
            },
            {
                "2",
                EnumHelper.GetMemberDescription<EnumUpOrderType>(EnumUpOrderType.PurchaseArrival02)
            },
            {
                "65",
                EnumHelper.GetMemberDescription<EnumUpOrderType>(EnumUpOrderType.SaleDelivery15)
            },
            {
                "66",
                EnumHelper.GetMemberDescription<EnumUpOrderType>(EnumUpOrderType.SaleDelivery16)
            },
            {
                "33",
                EnumHelper.GetMemberDescription<EnumUpOrderType>(EnumUpOrderType.TransVoucher)
            },
            {
                "17",
                EnumHelper.GetMemberDescription<EnumUpOrderType>(EnumUpOrderType.ExpressStorageEntry)
            },
            {
                "30",
                EnumHelper.GetMemberDescription<EnumUpOrderType>(EnumUpOrderType.SaleOutStorageEntry)
            }
        };
        /// <summary>
        /// Keyed by member name and holding five of the seven types; UploadBillCode, UploadBillName
        /// and GetErpVchType all depend on it.
        /// </summary>
        public static readonly Dictionary<string, EnumUpOrderType> _EnumUpOderType = new Dictionary<string, EnumUpOrderType>
        {
            {"PurchaseArrival01",EnumUpOrderType.PurchaseArrival01},//采购订单
            {"PurchaseArrival02",EnumUpOrderType.PurchaseArrival02},//采购到货单
            {"SaleDelivery15",EnumUpOrderType.SaleDelivery15},//销售发货单
            {"SaleDelivery16",EnumUpOrderType.SaleDelivery16},//销售退货单
            {"TransVoucher",EnumUpOrderType.TransVoucher},//调拨单
        };

        #endregion
    }
}

#endregion
