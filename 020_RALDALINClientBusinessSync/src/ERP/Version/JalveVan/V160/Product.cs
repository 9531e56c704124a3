/*
 * Reads ERP inventory, unit and unit-group tables to match e-shop SKUs to ERP products, and
 * creates missing products through the ERP SDK after writing any needed unit group straight into
 * the database. It overrides the V130 version and delegates the two relation-list queries back to
 * it unchanged. A second set of methods keeps a copy of e-shop products and their SKU details in
 * tables of a separate system database. Those writes go out in batches of 100 rows, with indexed
 * parameter names, and SKU details are rewritten by delete-then-insert. Each query registers its
 * parameters on the caller's IDataBase with AddInParam before the call that runs it.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.SDK.JalveVan.Param;
using System;
using RALDALIN.Client.Model.MethodResult;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.SDK.JalveVan;
using RALDALIN.Client.Model.Request;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V160
{
    public class Product: V130.Product
    {
        /// <summary>
        /// Looks up the ERP product already linked to one e-shop SKU for a shop and owner. It
        /// returns up to three auxiliary units with their exchange rates, and only matches products
        /// flagged for sale.
        /// </summary>
        public override RaldalinProductRelations GetPtypeBySkuID(IDataBase db, int shopId, string skuId, string ownerId)
        {
            // The bigUnitN columns are the first, second and third non-main units of the product's
            // unit group in ascending id order. Each one skips the lower ones through a NOT IN
            // over the top 0, 1 or 2 ids. UnitRateN reads that unit's rateOfExchange for this
            // product, and ISNULL turns a missing price row into 0. barCode is always an empty
            // string and Reason is always '1'.
            var sqlStr = @"select 
                p.id as ErpProductID,
                p.code as ErpProductNo,
                p.name as ErpProductName,
                '' as barCode,
                p.specification as modelType,
                (SELECT c.name FROM AA_Unit c where c.id=p.idunit) as unit,
                (select top 1 c.name from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) as bigUnit1,
                ISNULL((select top 1 up.rateOfExchange from AA_Unit c inner join AA_InventoryUnitPrice up on c.id=up.idunit and up.idinventory=p.id where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id),0) as UnitRate1,
                (select top 1 c.name from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup and c.id not in(
                select top 1 c.id from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) order by c.id) as bigUnit2,
                ISNULL((select top 1 up.rateOfExchange from AA_Unit c inner join AA_InventoryUnitPrice up on c.id=up.idunit and up.idinventory=p.id where isMainUnit!=1 and c.idunitgroup=p.idunitgroup and c.id not in(
                select top 1 c.id from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) order by c.id),0) as UnitRate2,
                (select top 1 c.name from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup and c.id not in(
                select top 2 c.id from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) order by c.id) as bigUnit3,
                ISNULL((select top 1 up.rateOfExchange from AA_Unit c inner join AA_InventoryUnitPrice up on c.id=up.idunit and up.idinventory=p.id where isMainUnit!=1 and c.idunitgroup=p.idunitgroup and c.id not in(
                select top 2 c.id from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) order by c.id),0) as UnitRate3,
                '1' as Reason
                from AA_inventory p
                            INNER JOIN raldalin_sys_data..RaldalinProductRelations qp on qp.ErpProductID=p.id  and qp.shopID=@shopID
                            where p.isSale=1 and qp.EcShopSkuId=@EcShopSkuID and  OwnerID=@OwnerID ";
            // These three parameters bind @EcShopSkuID, @OwnerID and @shopID in the query above,
            // so the names must match the placeholders.
            db.AddInParam("EcShopSkuID", skuId);
            db.AddInParam("OwnerID", ownerId);
            db.AddInParam("shopID", shopId);
            return db.GetEntity<RaldalinProductRelations>(sqlStr);
        }

        /// <summary>
        /// Barcode matching is switched off for this ERP version: it always returns null, so no
        /// product is ever resolved by barcode here.
        /// </summary>
        protected override PtypeInfo GetErpPtypeByEcshopBarcode(IDataBase db, RaldalinConfig cfg, string barcode)
        {
            return null;
        }

        /// <summary>
        /// Matches a sellable product whose name equals the SKU name exactly. The columns are
        /// aliased to PtypeInfo's shape, with the id as prec and ptypeid and soncount fixed at 0.
        /// </summary>
        protected override PtypeInfo GetErpPtypeByEcshopName(IDataBase db, RaldalinConfig cfg, string skuName)
        {
            var sqlStr = @"select p.id prec, p.code pusercode,p.name pfullname,0 ptypeid,0 soncount 
                        from AA_inventory p where p.isSale=1 and p.name=@pfullname";
            db.AddInParam("pfullname", skuName);
            return db.GetDataRow(sqlStr).ToEntity<PtypeInfo>();
        }

        /// <summary>
        /// Same shape as the name lookup, but it matches the sellable product whose code equals the
        /// e-shop SKU number.
        /// </summary>
        protected override PtypeInfo GetErpPtypeByEcshopSkuNo(IDataBase db, RaldalinConfig cfg, string skuNo)
        {
            var sqlStr = @"select  p.id prec, p.code pusercode,p.name pfullname,0 ptypeid,0 soncount
                        from AA_inventory p where  p.isSale=1 and p.code=@pusercode";
            db.AddInParam("pusercode", skuNo);
            return db.GetDataRow(sqlStr).ToEntity<PtypeInfo>();
        }
        /// <summary>
        /// Passes straight through to the V130 implementation.
        /// </summary>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, QueryPageParam query)
        {
            return base.GetRaldalinProductRelations(db, query);
        }
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string EcShopSkuNo, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            return base.GetRaldalinProductRelations(db, EcShopSkuNo, RelationsType, shopID, pageCurrent, pageSize, out rowCount);
        }

        /// <summary>
        /// Creates an ERP product from an e-shop SKU. It builds a single-unit create DTO (unit type
        /// "00") and attaches the first enabled leaf inventory class. It requires a base unit, lets
        /// GetUnitGroup switch the DTO to a multi-unit group, and then calls the SDK. Afterwards it
        /// reads the product back by code to get its ids. A BusinessException becomes a failed
        /// result carrying its code and message; any other exception propagates to the caller.
        /// </summary>
        protected override ImportProductResult AddProductToERP(IDataBase db, RaldalinConfig cfg, Sku sku)
        {
            try
            {
                var sdk = RaldalinConfigHelper.GetSDK(db, cfg.shopID, true);
                var param = new BaseParam<InventoryCreateParam>
                {
                    dto = new InventoryCreateParam
                    {
                        Code = sku.skuNo,
                        Name = sku.skuName,
                        Shorthand = "",
                        Specification = sku.specification,
                        DefaultBarCode = sku.barCode.IsNullOrWhiteSpace() ? null : sku.barCode,
                        IsSale = true,
                        UnitType = new InventoryCreateUnittype { Code = "00" },
                        IsSingleUnit = true
                    }
                };

                // The query has no ORDER BY, so which leaf class is picked when several match is
                // left to the database.
                string sql = "select top 1 code from AA_InventoryClass where isEndNode=1 and disabled=0;";
                string classCode = db.GetString(sql);
                if (classCode.IsNullOrEmpty())
                {
                    throw new BusinessException("存货类别不能为空", -1);
                }
                param.dto.InventoryClass = new InventoryCreateInventoryclass { Code = classCode };
                if (sku.units == null || sku.units.Count == 0)
                {
                    throw new BusinessException("获取商品信息失败,无单位信息，商品typeid=" + sku.skuNo, -1);
                }
                // The base unit is the first unit whose baseUnit flag is the string "1". Units
                // flagged "0" are treated as auxiliary by GetUnitGroup.
                var bunit = sku.units.FirstOrDefault(u => u.baseUnit == "1");
                if (bunit == null)
                {
                    throw new BusinessException("获取商品信息失败,无基本单位信息，商品typeid=" + sku.skuNo, -1);
                }
                // Only the base unit's name is sent. GetUnitGroup may clear this again when the
                // SKU has auxiliary units.
                param.dto.Unit = new InventoryCreateUnit { Code = "", Name = bunit.name };

                // This must run after Unit and IsSingleUnit are set, because it overwrites them
                // when it builds a unit group.
                GetUnitGroup(db, sku, param);

                string jsonParam = param.GetJsonByObj();
                string result = sdk.InventoryCreate(jsonParam);
                // Any response text that contains "message" counts as a failure. The raw response
                // becomes the error message, with code -100.
                if (result.Contains("message"))
                {
                    throw new BusinessException(result, -100);
                }
                // The SDK response is not parsed for the new id, so the product is read back by
                // its code. The ptypeId returned here is the product code, because
                // GetErpPtypeByCode selects p.code as ptypeid.
                var dto = GetErpPtypeByCode(db, sku.skuNo);
                if (dto == null)
                {
                    throw new BusinessException("获取商品信息失败，商品typeid=" + sku.skuNo, -1);
                }
                return new ImportProductResult()
                {
                    IsSuccess = true,
                    code = 0,
                    ptypeId = dto.PtypeID,
                    prec = dto.Prec.ToString(),
                    message = ""
                };
            }
            catch (BusinessException e)
            {
                // IsSuccess is left at its default here, which marks the import as failed.
                return new ImportProductResult()
                {
                    code = e.Code,
                    message = e.Message
                };
            }
        }
        /// <summary>
        /// When the SKU has auxiliary units, it finds or creates a unit group named after its units
        /// and rates and points the create DTO at that group. Otherwise it leaves the single-unit
        /// setup alone. It rewrites the rates on sku.units in place, so the caller's SKU is changed
        /// too.
        /// </summary>
        private static void GetUnitGroup(IDataBase db, Sku sku, BaseParam<InventoryCreateParam> param)
        {
            // Only the count matters here; the ordering has no effect on whether any unit flagged
            // "0" exists.
            if (sku.units.Where(u => u.baseUnit == "0").OrderBy(u => u.rate.ToDecimalIfNull()).ToList().Count == 0)
            {
                return;
            }
            // This is the largest rate across all units, with 1 passed to ToDecimalIfNull as the
            // fallback for a missing rate.
            var maxRate = sku.units.Max(u => u.rate.ToDecimalIfNull(1));
            if (sku.units.Count > 2)
            {
                for (int i = 0; i < sku.units.Count; i++)
                {
                    var u = sku.units[i];
                    // With more than two units, the middle units get maxRate divided by their own
                    // rate, while the first and last keep their rate. For example, piece 1, box
                    // 10, case 60 gives maxRate 60, so box becomes 60/10 = 6 and the rates become
                    // 1, 6, 60. With exactly two units, no rate is changed.
                    var currRate = i > 0 && i <= sku.units.Count - 2 ? maxRate / u.rate.ToDecimalIfNull(1) : u.rate.ToDecimalIfNull(1);
                    u.rate = currRate.ToString();
                }
            }

            // The name joins each unit's name and rate with "-" in list order. The example above
            // gives "piece-1-box-6-case-60". The same string is both the lookup key and the name
            // of a new group, so identical unit sets reuse one group.
            string groupName = string.Join("-", sku.units.Select(u => u.name + "-" + u.rate));
            db.AddInParam("groupName", groupName);
            // If a group with this name already exists, its name is used as-is and no AA_Unit rows
            // are inserted.
            string code = db.GetString("select top 1 name from AA_UnitGroup where name =@groupName");
            if (code.IsNullOrEmpty())
            {
                code = groupName;
                // @@IDENTITY returns the id of the group row just inserted. That id becomes
                // idunitgroup for every unit inserted below.
                string groupSql = @"insert into [AA_UnitGroup]([updated],[disabled],[name],[updatedBy],[createdTime],[madeDate])values(@updated,@disabled,@name,@updatedBy,@createdTime,@madeDate); select @@IDENTITY id;";
                db.AddInParam("updated", DateTime.Now);
                db.AddInParam("disabled", 0);
                db.AddInParam("name", code);
                db.AddInParam("updatedBy", "0");
                db.AddInParam("createdTime", DateTime.Now);
                db.AddInParam("madeDate", DateTime.Now);
                int groupId = db.ExecSQLReturnObj(groupSql).ToInt32IfNull();

                // Units get codes 1, 2, 3… within the new group, following the order of sku.units.
                int opIndex = 1;
                foreach (var u in sku.units)
                {
                    int baseUnit = u.baseUnit == "1" ? 1 : 0;
                    // Each unit row is linked to the new group. The base unit is marked isMainUnit
                    // = 1 and given a null changeType. changeRate stores the rate as rewritten
                    // above.
                    string unitSql = @"insert into [AA_Unit]([createdTime],[name],[changeType],[changeType1],[disabled],[isSingleUnit],[isGroup],[isMainUnit],[madeDate],[updated],[updatedBy],[code],[idunitgroup],[changeRate])values(@createdTime,@name,@changeType,@changeType1,@disabled,@isSingleUnit,@isGroup,@isMainUnit,@madeDate,@updated,@updatedBy,@code,@idunitgroup,@changeRate);; select @@IDENTITY id;";
                    db.AddInParam("createdTime", DateTime.Now);
                    db.AddInParam("name", u.name);
                    db.AddInParam("changeType1", "24");
                    if (baseUnit == 1)
                    {
                        db.AddInParam("changeType", null);
                    }
                    else
                    {
                        db.AddInParam("changeType", "24");
                    }

                    db.AddInParam("disabled", 0);
                    db.AddInParam("isSingleUnit", 0);
                    db.AddInParam("isGroup", 1);
                    db.AddInParam("isMainUnit", baseUnit);
                    db.AddInParam("madeDate", DateTime.Now);
                    db.AddInParam("updated", DateTime.Now);
                    db.AddInParam("updatedBy", "0");
                    db.AddInParam("code", opIndex++);
                    db.AddInParam("idunitgroup", groupId);
                    db.AddInParam("changeRate", u.rate);
                    db.ExecSQLReturnObj(unitSql).ToInt32IfNull();
                }
            }
            // This switches the DTO to unit-group mode: the single Unit is cleared, the unit type
            // becomes "01", and the group is referenced by name instead of id.
            param.dto.Unit = null;
            param.dto.IsSingleUnit = false;
            param.dto.UnitType = new InventoryCreateUnittype { Code = "01" };
            param.dto.UnitGroup = new InventoryCreateUnitgroup { Name = code };
        }


        /// <summary>
        /// Reads the ERP_PARENT_CATID entry from the config's extra settings and returns "00000"
        /// when the entry is missing or its value is empty.
        /// </summary>
        protected string getInsertProductParentId(RaldalinConfig config)
        {
            var parentCatIdConfig = config.ExtInfo.Find(x => x.KeyWord == EnumIdentification.ERP_PARENT_CATID.ToString());
            string result = parentCatIdConfig?.KeyValue;
            if (string.IsNullOrEmpty(result))
            {
                result = "00000";
            }
            return result;
        }



        /// <summary>
        /// Unlike the SKU-number lookup, this one does not filter on isSale. It puts p.code into
        /// ptypeid, so PtypeInfo.PtypeID carries the product code.
        /// </summary>
        protected virtual PtypeInfo GetErpPtypeByCode(IDataBase db, string code)
        {
            var sqlStr = @"select p.id prec, p.code pusercode,p.name pfullname,p.code ptypeid,0 soncount
                        from AA_inventory p where  code=@code";
            db.AddInParam("code", code);
            return db.GetDataRow(sqlStr).ToEntity<PtypeInfo>();
        }


        /// <summary>
        /// Fetches the stored copy of one e-shop product by shop and e-shop product id.
        /// </summary>
        public override RaldalinEcShopOriginalProduct GetEcShopOriginalProduct(IDataBase db, int shopId, string ecShopProductId)
        {
            string sqlStr = "select * from raldalin_sys_data..RaldalinEcShopOriginalProduct where ShopId=@ShopId and EcShopProductId=@EcShopProductId;";
            db.AddInParam("ShopId", shopId);
            db.AddInParam("EcShopProductId", ecShopProductId);
            return db.GetEntity<RaldalinEcShopOriginalProduct>(sqlStr);
        }

        /// <summary>
        /// A null or empty list returns false. Fewer than 100 items go in one batch; larger lists
        /// are split into pages of 100 by pageHelper. True is returned after dispatching, without
        /// consulting each batch's own boolean.
        /// </summary>
        public override bool InsertEcShopOriginalProduct(IDataBase db, List<RaldalinEcShopOriginalProduct> list)
        {
            if (list == null || !list.Any()) return false;
            if (list.Count < 100)
            {
                // A single batch holds fewer than 100 rows here, which keeps the number of bound
                // parameters per command small.
                _InsertEcShopOriginalProduct(db, list);
            }
            else
            {
                var index = 1;
                var skip = 100;
                var pageTotal = pageHelper.getPageCount(list.Count, skip);
                while (index <= pageTotal)
                {
                    var x = list.Skip(pageHelper.getStart(index, skip)).Take(skip)?.ToList();
                    _InsertEcShopOriginalProduct(db, x);
                    index++;
                }
            }
            return true;
        }
        /// <summary>
        /// Builds one command with an INSERT per product and gives each row's parameters a _index
        /// suffix so they don't collide. The detail rows are written only when the product insert
        /// succeeds, because &amp;&amp; short-circuits. The result is false when the batch carries
        /// no SKU details, since the detail writer returns false on an empty list.
        /// </summary>
        private bool _InsertEcShopOriginalProduct(IDataBase db, List<RaldalinEcShopOriginalProduct> list)
        {
            var detailList = new List<RaldalinEcShopOriginalProductDetail>();
            StringBuilder strSql = new StringBuilder(1000);
            // Every row in the batch uses the first item's ShopId, so a batch is assumed to belong
            // to a single shop.
            db.AddInParam("ShopId", list.FirstOrDefault().ShopId);
            for (int index = 0; index < list.Count; index++)
            {
                // The "raldalin_sys_data.." prefix qualifies the table with its database name. The
                // same index fills all four numbered placeholders of the row.
                strSql.Append(@"insert into {0}RaldalinEcShopOriginalProduct (
                                ShopId,
                                EcShopProductId,
                                EcShopProductNo,
                                EcShopProductName,
                                OriginalInfo
                            ) values (
                                @ShopId,
                                @EcShopProductId_{1},
                                @EcShopProductNo_{2},
                                @EcShopProductName_{3},
                                @OriginalInfo_{4}
                            );".FormatWith("raldalin_sys_data..", index, index, index, index));
                db.AddInParam("EcShopProductId_{0}".FormatWith(index), list[index].EcShopProductId);
                db.AddInParam("EcShopProductNo_{0}".FormatWith(index), list[index].EcShopProductNo);
                db.AddInParam("EcShopProductName_{0}".FormatWith(index), list[index].EcShopProductName);
                db.AddInParam("OriginalInfo_{0}".FormatWith(index), list[index].OriginalInfo);
                // SKU details are collected across all products in the batch and written together
                // after the products.
                if (list[index].EcShopSkuList != null && list[index].EcShopSkuList.Any())
                {
                    detailList.AddRange(list[index].EcShopSkuList);
                }
            }
            return db.ExecSQL(strSql.ToString()) && _SetEcShopOriginalProductDetail(db, detailList);
        }
        /// <summary>
        /// Uses the same paging into batches of 100 as the product writers. It also stops early if
        /// a page comes back empty, and returns false only for a null or empty list.
        /// </summary>
        private bool _SetEcShopOriginalProductDetail(IDataBase db, List<RaldalinEcShopOriginalProductDetail> list)
        {
            if (list == null || !list.Any()) return false;
            if (list.Count < 100)
            {
                _setEcShopOriginalProductDetail(db, list);
            }
            else
            {
                var index = 1;
                var skip = 100;
                var pageTotal = pageHelper.getPageCount(list.Count, skip);
                while (index <= pageTotal)
                {
                    var sel = list.Skip(pageHelper.getStart(index, skip)).Take(skip)?.ToList();
                    if (sel == null || !sel.Any()) break;
                    _setEcShopOriginalProductDetail(db, sel);
                    index++;
                }
            }
            return true;
        }
        private bool _setEcShopOriginalProductDetail(IDataBase db, List<RaldalinEcShopOriginalProductDetail> list)
        {
            // The shop id is put into the SQL text directly as an int, while the SKU ids are bound
            // as @EcShopSkuId_i. Those same parameters are reused by the VALUES rows below, so the
            // delete and the insert see identical ids and the pair acts as a replace per SKU.
            int shopId = list.FirstOrDefault().ShopId;
            var ecShopSkuId_list = list.Select(i => i.EcShopSkuId).ToList();
            StringBuilder strSql = new StringBuilder(1000);
            //先删掉 --ShopId在外面写
            strSql.Append(@"delete from {0}RaldalinEcShopOriginalProductDetail where ShopId={1} and EcShopSkuId in ({2});".FormatWith("raldalin_sys_data..", shopId, ecShopSkuId_list.Select((id, i) => "@EcShopSkuId_" + i).ToJoinString(',')));
            //插入
            strSql.Append(@"insert into {0}RaldalinEcShopOriginalProductDetail(
                                                    ShopId,
                                                    EcShopProductId,
                                                    EcShopProductNo,
                                                    EcShopProductName,
                                                    EcShopSkuId,
                                                    EcShopSkuNo,
                                                    EcShopSkuName,
                                                    Specification,
                                                    OwnerId,
                                                    OwnerNo,
                                                    OwnerName
                                                  ) values ".FormatWith("raldalin_sys_data.."));
            // All rows go into one multi-row INSERT … VALUES statement. Each row binds ten
            // parameters plus the shared ShopId, so a batch of 100 rows binds 1001.
            var list_strSql = new List<string>();
            for (int index = 0; index < list.Count; index++)
            {
                list_strSql.Add(@"(
                                @ShopId,
                                @EcShopProductId_{0},
                                @EcShopProductNo_{1},
                                @EcShopProductName_{2},
                                @EcShopSkuId_{3},
                                @EcShopSkuNo_{4},
                                @EcShopSkuName_{5},
                                @Specification_{6},
                                @OwnerId_{7},
                                @OwnerNo_{8},
                                @OwnerName_{9}
                                )".FormatWith(index, index, index, index, index, index, index, index, index, index));
                db.AddInParam("EcShopProductId_{0}".FormatWith(index), list[index].EcShopProductId);
                db.AddInParam("EcShopProductNo_{0}".FormatWith(index), list[index].EcShopProductNo);
                db.AddInParam("EcShopProductName_{0}".FormatWith(index), list[index].EcShopProductName);
                db.AddInParam("EcShopSkuId_{0}".FormatWith(index), list[index].EcShopSkuId);
                db.AddInParam("EcShopSkuNo_{0}".FormatWith(index), list[index].EcShopSkuNo);
                db.AddInParam("EcShopSkuName_{0}".FormatWith(index), list[index].EcShopSkuName);
                // A null specification is stored as an empty string.
                db.AddInParam("Specification_{0}".FormatWith(index), string.IsNullOrEmpty(list[index].Specification) ? "" : list[index].Specification);
                db.AddInParam("OwnerId_{0}".FormatWith(index), list[index].OwnerId);
                db.AddInParam("OwnerNo_{0}".FormatWith(index), list[index].OwnerNo);
                db.AddInParam("OwnerName_{0}".FormatWith(index), list[index].OwnerName);
            }
            strSql.Append(list_strSql.ToJoinString(','));

            // @ShopId is added last, but the command only runs once it has been added, so the
            // order within the batch does not matter.
            db.AddInParam("ShopId", shopId);
            return db.ExecSQL(strSql.ToString());
        }
        /// <summary>
        /// Uses the same empty check and paging into batches of 100 as InsertEcShopOriginalProduct,
        /// and the same true result regardless of how each batch went.
        /// </summary>
        public override bool UpdateEcShopOriginalProduct(IDataBase db, List<RaldalinEcShopOriginalProduct> list)
        {
            if (list == null || !list.Any()) return false;
            if (list.Count < 100)
            {
                _UpdateEcShopOriginalProduct(db, list);
            }
            else
            {
                var index = 1;
                var skip = 100;
                var pageTotal = pageHelper.getPageCount(list.Count, skip);
                while (index <= pageTotal)
                {
                    var sel = list.Skip(pageHelper.getStart(index, skip)).Take(skip)?.ToList();
                    _UpdateEcShopOriginalProduct(db, sel);
                    index++;
                }
            }
            return true;
        }
        /// <summary>
        /// Only items with Id &gt; 0 produce an UPDATE, and only their SKU details are collected.
        /// Items without an id are silently skipped. UpdateTime is stamped by the database with
        /// GETDATE().
        /// </summary>
        private bool _UpdateEcShopOriginalProduct(IDataBase db, List<RaldalinEcShopOriginalProduct> list)
        {
            var detailList = new List<RaldalinEcShopOriginalProductDetail>();
            StringBuilder strSql = new StringBuilder(1000);
            for (int index = 0; index < list.Count; index++)
            {
                if (list[index].Id > 0)
                {
                    strSql.Append(@"update {0}RaldalinEcShopOriginalProduct set
                                EcShopProductNo=@EcShopProductNo_{1},
                                EcShopProductName=@EcShopProductName_{2},
                                OriginalInfo=@OriginalInfo_{3},
                                UpdateTime=GETDATE()
                             where Id=@Id_{4};".FormatWith("raldalin_sys_data..", index, index, index, index));
                    db.AddInParam("Id_{0}".FormatWith(index), list[index].Id);
                    db.AddInParam("EcShopProductNo_{0}".FormatWith(index), list[index].EcShopProductNo);
                    db.AddInParam("EcShopProductName_{0}".FormatWith(index), list[index].EcShopProductName);
                    db.AddInParam("OriginalInfo_{0}".FormatWith(index), list[index].OriginalInfo);
                    if (list[index].EcShopSkuList != null && list[index].EcShopSkuList.Any())
                    {
                        detailList.AddRange(list[index].EcShopSkuList);
                    }
                }
            }
            // Details go through the delete-then-insert writer, so each updated product's SKU rows
            // are replaced rather than merged.
            return db.ExecSQL(strSql.ToString()) && _SetEcShopOriginalProductDetail(db, detailList);
        }
        /// <summary>
        /// Removes every stored product and SKU detail of the shop in one two-statement command.
        /// The int shopId is formatted into the SQL text.
        /// </summary>
        public override bool DeleteEcshopOriginalProduct(IDataBase db, int shopId)
        {
            string strSql = @"delete FROM {0}RaldalinEcShopOriginalProduct WHERE shopId={1};
                            delete FROM {2}RaldalinEcShopOriginalProductDetail WHERE shopId={3};".FormatWith("raldalin_sys_data..", shopId, "raldalin_sys_data..", shopId);
            return db.ExecSQL(strSql);
        }

        /// <summary>
        /// Returns one page of a shop's stored products, optionally filtered by keyword and by a
        /// comma-separated id list. Each product's SKU details are attached with one extra query.
        /// It also writes rowCount and pageCount back onto the query object.
        /// </summary>
        public override PageResult<List<RaldalinEcShopOriginalProduct>> GetEcShopOriginalProductList(IDataBase db, QueryPageParam query)
        {
            // A missing query and a non-positive shopId both raise ArgumentNullException.
            if (query == null || query.shopId <= 0) throw new ArgumentNullException("query");

            string ids = null;
            System.Text.StringBuilder whereSql = new System.Text.StringBuilder();
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                // The keyword matches the product number exactly, or appears anywhere in the
                // product name through LIKE %keyword%.
                whereSql.Append(" and (EcShopProductNo = @Keyword or EcShopProductName like @Keyword_like) ");
                db.AddInParam("Keyword", query.keyword);
                db.AddInParam("Keyword_like", "%{0}%".FormatWith(query.keyword));
            }
            if (query.dicWhere != null && query.dicWhere.TryGetValue("EcShopProductIds", out ids))
            {
                if (!string.IsNullOrWhiteSpace(ids))
                {
                    // The id list is split on commas, then blank entries and duplicates are
                    // dropped. For example, "a,,b,a" binds @EcShopProductIds_0 = a and
                    // @EcShopProductIds_1 = b.
                    var ids_list = ids.Split(',').ToList();
                    ids_list.RemoveAll(i => { return string.IsNullOrWhiteSpace(i); });
                    ids_list = ids_list.Distinct().ToList();
                    if (ids_list.Any())
                    {
                        var ids_params = new List<string>();
                        for (int i = 0; i < ids_list.Count; i++)
                        {
                            ids_params.Add("@EcShopProductIds_{0}".FormatWith(i));
                            db.AddInParam("EcShopProductIds_{0}".FormatWith(i), ids_list[i]);
                        }
                        whereSql.Append(" and p.EcShopProductID in (" + ids_params.ToJoinString(',') + ")");
                    }
                }
            }
            string strSql = string.Format(@"select * from {0}RaldalinEcShopOriginalProduct p where ShopId={1} {2}", "raldalin_sys_data..", query.shopId, whereSql);
            // The filtered query is wrapped as derived table y keyed on y.Id, so the database
            // helper can page over it with PageSize and the requested page index.
            db.AddSelect("(" + strSql + ") y", "y.Id");
            db.PageSize = query.pageSize;
            int rowCount, pageCount;
            var dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            var pageResult = new PageResult<List<RaldalinEcShopOriginalProduct>>
            {
                pageSize = query.pageSize,
                rowCount = rowCount,
                pageCount = pageCount,
                data = dt.ToEntitiyList<RaldalinEcShopOriginalProduct>()
            };
            if (pageResult.data != null && pageResult.data.Any())
            {
                // Details for every product on the page are loaded at once and then matched back
                // by EcShopProductId. Products without details keep whatever EcShopSkuList they
                // already had.
                var detailList = GetEcShopOriginalProductDetailList(db, query.shopId, pageResult.data.Select(i => i.EcShopProductId).ToList());
                if (detailList != null && detailList.Any())
                {
                    pageResult.data.ForEach(i =>
                    {
                        i.EcShopSkuList = detailList.Where(j => j.EcShopProductId == i.EcShopProductId).ToList();
                    });
                }
            }
            return pageResult;
        }
        /// <summary>
        /// Loads the SKU detail rows of a shop for a set of product ids and returns null for a null
        /// or empty id list. RemoveAll strips blank ids from the caller's own list before it is
        /// deduplicated into a new one.
        /// </summary>
        public override List<RaldalinEcShopOriginalProductDetail> GetEcShopOriginalProductDetailList(IDataBase db, int shopId, List<string> ecShopProductIdList)
        {
            if (ecShopProductIdList == null || !ecShopProductIdList.Any()) return null;

            ecShopProductIdList.RemoveAll(i => { return string.IsNullOrWhiteSpace(i); });
            ecShopProductIdList = ecShopProductIdList.Distinct().ToList();

            // The shop id is formatted into the text, while each product id is bound as
            // @EcShopProductId_i in the IN list.
            System.Text.StringBuilder strSql = new System.Text.StringBuilder(@"select * from {0}RaldalinEcShopOriginalProductDetail where ShopId={1}".FormatWith("raldalin_sys_data..", shopId));
            var ids_list = new List<string>();
            for (int i = 0; i < ecShopProductIdList.Count; i++)
            {
                ids_list.Add("@EcShopProductId_{0}".FormatWith(i));
                db.AddInParam("EcShopProductId_{0}".FormatWith(i), ecShopProductIdList[i]);
            }
            strSql.Append(" and EcShopProductId in(" + ids_list.ToJoinString(',') + ") ");
            return db.GetEntityList<RaldalinEcShopOriginalProductDetail>(strSql.ToString());
        }
    }


}
