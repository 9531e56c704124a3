/*
 * Reads and writes per-shop sync settings in PostgreSQL, and maintains the tables that pair
 * shop-side records (EcShop… ids) with ERP records for products, customers, suppliers, employees,
 * salesmen, storages and price types. It also keeps failure logs, stock rows and price rows. Every
 * method follows one pattern: it queues named values on the passed IDataBase with AddInParam, then
 * runs one SQL batch through ExecSQL, GetInt32, GetString, GetDataRow or GetDataTable. Each @name
 * in the SQL text therefore needs a value added under that name before the executing call. Most
 * relation setters delete rows that share a key and then insert, and AddProduct and
 * SetProductRelations finish by calling ClearStockPriceSql to drop the product's stored stock and
 * price rows for the shop.
 */
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.ErpStore;
using RALDALIN.Client.Model.ShopProduct;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;

namespace RALDALIN.Client.Business.Sync.RALDALIN.PostgreSQL
{
    /// <summary>
    /// Qct数据存取类
    /// </summary>
    public class RaldalinDal : RALDALIN.InterFace.RaldalinDal
    {
        /// <summary>
        /// 获取配置项内的值
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public override string TryGetRaldalinExtConfigValue(IDataBase db, int shopId, string key)
        {
            // PostgreSQL lists unquoted table names in pg_tables in lower case, so the probe
            // compares with the lower-case name. It looks in every schema the view shows.
            string sql = $@"select 1 from pg_tables where tablename = 'raldalinextconfig' limit 1";
            // Unless the probe returns a positive number, the method returns an empty string and
            // never queries the config table, so databases without the table simply yield "".
            if (db.GetInt32(sql) <= 0) return "";

            // The key is the pair shopId and keyword, and the value comes back through GetString
            // as the first column of the result.
            string sqlStrings = @"select keyvalue from RaldalinExtConfig where shopId=@shopId and keyword=@KeyWord";
            db.AddInParam("shopId", shopId);
            db.AddInParam("KeyWord", key);
            return db.GetString(sqlStrings);
        }

        /// <summary>
        /// 保存QCT扩展配置项
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override bool SaveExtConfig(IDataBase db, RaldalinExtConfig model)
        {
            string sql = string.Empty;

            // This first query only decides between insert and update. It binds shopId and
            // keyWord, the two names added just below it.
            string sqlgetSel = " SELECT * FROM RaldalinExtConfig WHERE ShopId=@shopId AND keyWord=@keyWord ";
            db.AddInParam("shopId", model.ShopId);
            db.AddInParam("keyWord", model.KeyWord);
            DataTable dt = db.GetDataTable(sqlgetSel);

            // Reflection adds one parameter per public property of the model, named exactly as the
            // property (KeyWord, KeyValue, KeyDesc, ShopId and any others). The INSERT and UPDATE
            // placeholders depend on those names matching the property names.
            model.GetType().GetProperties().ToList().ForEach(x => { db.AddInParam(x.Name, x.GetValue(model, null)); });
            // When no row exists for this shop and keyword, a new row is inserted. When one or
            // more rows match, they are updated in place. For example, saving keyword "X" twice
            // for shop 3 inserts on the first call and updates on the second.
            if (dt.Rows.Count == 0)//无记录新增
            {
                sql = " INSERT INTO RaldalinExtConfig(KeyWord,KeyValue,KeyDesc,ShopId) VALUES(@KeyWord,@KeyValue,@KeyDesc,@ShopId)";
                return db.ExecSQL(sql);
            }
            else
            {
                // The WHERE clause uses the same shop and keyword the row is found by, so KeyWord
                // and ShopId are rewritten with the values they already hold. Only KeyValue and
                // KeyDesc actually change.
                sql = " UPDATE RaldalinExtConfig SET KeyWord=@KeyWord,KeyValue=@KeyValue,KeyDesc=@KeyDesc,ShopId=@ShopId WHERE ShopId=@shopId AND keyWord=@keyWord";
                return db.ExecSQL(sql);
            }
        }

        /// <summary>
        /// 获取商店上传和订单下载设置
        /// </summary>
        /// <param name="shopID"></param>
        /// <returns></returns>
        public override RaldalinConfig GetRaldalinConfig(IDataBase db, string shopID)
        {
            // Only db is checked here. A null or empty shopID is handled by the conversion below
            // rather than by an exception.
            if (db == null)
            {
                throw new System.ArgumentNullException(nameof(db));
            }

            // shopID arrives as text and is converted with ToInt32IfNullOrEmpty, which is passed 0
            // as its fallback argument before binding.
            db.AddInParam("shopID", shopID.ToInt32IfNullOrEmpty(0));
            string sql = @"select * from RaldalinConfig where shopID=@shopID";
            DataTable dt = db.GetDataTable(sql);
            // The whole result table is turned into a single RaldalinConfig through ToEntity,
            // using the ColumnToOjbect mapper for column-to-property conversion.
            return dt.ToEntity<RaldalinConfig>(ColumnToOjbect);
        }

        /// <summary>
        /// Writes only the sync switches and extCfg, as the base class does.
        /// </summary>
        public override bool updateSyncConfig(IDataBase db, RaldalinConfig raldalinConfig)
        {
            // The base class's statement without its bracketed names, which PostgreSQL refuses.
            string sql = @"UPDATE RaldalinConfig  set
                              isSyncOrder=@isSyncOrder,
                              isSyncOrderCallBack=@isSyncOrderCallBack,isSyncStock=@isSyncStock,extCfg=@extCfg,
                              isSyncProduct=@isSyncProduct,isSyncStorage=@isSyncStorage,
                              isSyncCustomer=@isSyncCustomer,isSyncUpdateProduct=@isSyncUpdateProduct,
                              isSyncDeleteProduct=@isSyncDeleteProduct,isSyncProductStatus=@isSyncProductStatus,isSyncUpdateStorage=@isSyncUpdateStorage,isSyncDeleteStorage=@isSyncDeleteStorage,
                              isSyncUpdateCustomer=@isSyncUpdateCustomer,isSyncDeleteCustomer=@isSyncDeleteCustomer,isSyncWaveOrder=@isSyncWaveOrder,isSyncBuy=@isSyncBuy,
                              isSyncSupplier=@isSyncSupplier,isSyncUpdateSupplier=@isSyncUpdateSupplier,isSyncDeleteSupplier=@isSyncDeleteSupplier,
                              isSyncEmployee=@isSyncEmployee,isSyncDeleteEmployee=@isSyncDeleteEmployee,isSyncUpdateEmployee=@isSyncUpdateEmployee,
                              isSyncProductPrice=@isSyncProductPrice,isSyncProductBasePrice=@isSyncProductBasePrice
                           WHERE(shopID = @shopID);";
            // Parameters bind by name, so the order of these calls does not matter. Each
            // placeholder in the statement above still needs exactly one matching call here.
            db.AddInParam("isSyncOrder", raldalinConfig.isSyncOrder);
            db.AddInParam("isSyncOrderCallBack", raldalinConfig.isSyncOrderCallBack);
            db.AddInParam("isSyncStock", raldalinConfig.isSyncStock);
            db.AddInParam("shopID", raldalinConfig.shopID);
            // extCfg is an object on the model. It is serialized to JSON text with GetJsonByObj
            // before binding, so the column holds the JSON form.
            db.AddInParam("extCfg", raldalinConfig.extCfg.GetJsonByObj());
            db.AddInParam("isSyncProduct", raldalinConfig.isSyncProduct);
            db.AddInParam("isSyncStorage", raldalinConfig.isSyncStorage);
            db.AddInParam("isSyncCustomer", raldalinConfig.isSyncCustomer);
            db.AddInParam("isSyncUpdateProduct", raldalinConfig.isSyncUpdateProduct);
            db.AddInParam("isSyncDeleteProduct", raldalinConfig.isSyncDeleteProduct);
            db.AddInParam("isSyncProductStatus", raldalinConfig.isSyncProductStatus);
            db.AddInParam("isSyncUpdateStorage", raldalinConfig.isSyncUpdateStorage);
            db.AddInParam("isSyncDeleteStorage", raldalinConfig.isSyncDeleteStorage);
            db.AddInParam("isSyncUpdateCustomer", raldalinConfig.isSyncUpdateCustomer);
            db.AddInParam("isSyncDeleteCustomer", raldalinConfig.isSyncDeleteCustomer);
            db.AddInParam("isSyncWaveOrder", raldalinConfig.isSyncWaveOrder);
            db.AddInParam("isSyncBuy", raldalinConfig.isSyncBuy);
            db.AddInParam("isSyncSupplier", raldalinConfig.isSyncSupplier);
            db.AddInParam("isSyncDeleteSupplier", raldalinConfig.isSyncDeleteSupplier);
            db.AddInParam("isSyncUpdateSupplier", raldalinConfig.isSyncUpdateSupplier);
            db.AddInParam("isSyncDeleteEmployee", raldalinConfig.isSyncDeleteEmployee);
            db.AddInParam("isSyncUpdateEmployee", raldalinConfig.isSyncUpdateEmployee);
            db.AddInParam("isSyncEmployee", raldalinConfig.isSyncEmployee);
            db.AddInParam("isSyncProductPrice", raldalinConfig.isSyncProductPrice);
            db.AddInParam("isSyncProductBasePrice", raldalinConfig.isSyncProductBasePrice);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 更新商店设置信息
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public override bool UpdateConfig(IDataBase db, RaldalinConfig raldalinConfig)
        {
            // Unlike updateSyncConfig, this statement also writes Erec, Brec, Krec, Drec, Srec,
            // InitProduct, InitStock, IsUpgrade, Authority, PriceType, MktPriceType, CostPriceType
            // and orderState. Callers must therefore pass a fully populated config, or those
            // columns are overwritten with whatever the model holds.
            string sql = @"UPDATE RaldalinConfig  set Erec = @Erec,Brec = @Brec,Krec = @Krec,Drec = @Drec,Srec = @Srec,
                              isSyncOrder=@isSyncOrder,isSyncOrderCallBack=@isSyncOrderCallBack,isSyncStock=@isSyncStock,extCfg=@extCfg,
                              isSyncProduct=@isSyncProduct,InitProduct=@InitProduct,InitStock=@InitStock,isSyncStorage=@isSyncStorage,
                              isSyncCustomer=@isSyncCustomer,IsUpgrade=@IsUpgrade,Authority=@Authority,isSyncUpdateProduct=@isSyncUpdateProduct,
                              isSyncDeleteProduct=@isSyncDeleteProduct,isSyncProductStatus=@isSyncProductStatus,isSyncUpdateStorage=@isSyncUpdateStorage,isSyncDeleteStorage=@isSyncDeleteStorage,
                              isSyncUpdateCustomer=@isSyncUpdateCustomer,isSyncDeleteCustomer=@isSyncDeleteCustomer,isSyncWaveOrder=@isSyncWaveOrder,isSyncBuy=@isSyncBuy,
                              isSyncSupplier=@isSyncSupplier,isSyncUpdateSupplier=@isSyncUpdateSupplier,isSyncDeleteSupplier=@isSyncDeleteSupplier,
                              isSyncEmployee=@isSyncEmployee,isSyncDeleteEmployee=@isSyncDeleteEmployee,isSyncUpdateEmployee=@isSyncUpdateEmployee,
                              PriceType=@PriceType,MktPriceType=@MktPriceType,CostPriceType=@CostPriceType,isSyncProductPrice=@isSyncProductPrice,
                              isSyncProductBasePrice=@isSyncProductBasePrice,orderState=@orderState
                           WHERE(shopID = @shopID);";
            db.AddInParam("Erec", raldalinConfig.Erec);
            db.AddInParam("Brec", raldalinConfig.Brec);
            db.AddInParam("Krec", raldalinConfig.Krec);
            db.AddInParam("Drec", raldalinConfig.Drec);
            db.AddInParam("Srec", raldalinConfig.Srec);
            db.AddInParam("isSyncOrder", raldalinConfig.isSyncOrder);
            db.AddInParam("isSyncOrderCallBack", raldalinConfig.isSyncOrderCallBack);
            db.AddInParam("isSyncStock", raldalinConfig.isSyncStock);
            db.AddInParam("shopID", raldalinConfig.shopID);
            // As in updateSyncConfig, extCfg is stored as the JSON produced by GetJsonByObj.
            db.AddInParam("extCfg", raldalinConfig.extCfg.GetJsonByObj());
            db.AddInParam("isSyncProduct", raldalinConfig.isSyncProduct);
            db.AddInParam("InitProduct", raldalinConfig.InitProduct);
            db.AddInParam("InitStock", raldalinConfig.InitStock);
            db.AddInParam("isSyncStorage", raldalinConfig.isSyncStorage);
            db.AddInParam("isSyncCustomer", raldalinConfig.isSyncCustomer);
            db.AddInParam("IsUpgrade", raldalinConfig.IsUpgrade);
            db.AddInParam("Authority", raldalinConfig.Authority);
            db.AddInParam("isSyncUpdateProduct", raldalinConfig.isSyncUpdateProduct);
            db.AddInParam("isSyncDeleteProduct", raldalinConfig.isSyncDeleteProduct);
            db.AddInParam("isSyncProductStatus", raldalinConfig.isSyncProductStatus);
            db.AddInParam("isSyncUpdateStorage", raldalinConfig.isSyncUpdateStorage);
            db.AddInParam("isSyncDeleteStorage", raldalinConfig.isSyncDeleteStorage);
            db.AddInParam("isSyncUpdateCustomer", raldalinConfig.isSyncUpdateCustomer);
            db.AddInParam("isSyncDeleteCustomer", raldalinConfig.isSyncDeleteCustomer);
            db.AddInParam("isSyncWaveOrder", raldalinConfig.isSyncWaveOrder);
            db.AddInParam("PriceType", raldalinConfig.PriceType);
            db.AddInParam("MktPriceType", raldalinConfig.MktPriceType);
            db.AddInParam("CostPriceType", raldalinConfig.CostPriceType);
            db.AddInParam("isSyncBuy", raldalinConfig.isSyncBuy);
            db.AddInParam("isSyncSupplier", raldalinConfig.isSyncSupplier);
            db.AddInParam("isSyncDeleteSupplier", raldalinConfig.isSyncDeleteSupplier);
            db.AddInParam("isSyncUpdateSupplier", raldalinConfig.isSyncUpdateSupplier);
            db.AddInParam("isSyncDeleteEmployee", raldalinConfig.isSyncDeleteEmployee);
            db.AddInParam("isSyncUpdateEmployee", raldalinConfig.isSyncUpdateEmployee);
            db.AddInParam("isSyncEmployee", raldalinConfig.isSyncEmployee);
            db.AddInParam("isSyncProductPrice", raldalinConfig.isSyncProductPrice);
            db.AddInParam("isSyncProductBasePrice", raldalinConfig.isSyncProductBasePrice);
            db.AddInParam("orderState", raldalinConfig.orderState);
            // The update touches only the row or rows with this shopID; a shop with no config row
            // changes nothing.
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 获取上传数据库时间，默认商品表
        /// </summary>
        /// <returns></returns>
        public override string GetDBTS(IDataBase db, string table = "")
        {
            // Neither db nor table is read. The timestamp is the local clock of the machine
            // running this code, formatted with a 24-hour clock as year-month-day
            // hour:minute:second.
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// 删除已选择的同步单据
        /// </summary>
        /// <param name="shopId"></param>
        /// <param name="pIds"></param>
        /// <returns></returns>
        public override bool DeleteRaldalinSyncProduct(IDataBase db, int shopId, string pIds)
        {
            db.AddInParam("pIds", pIds);
            // Both sides are wrapped in commas before POSITION searches ',' || pIds || ',' inside
            // ',' || erpProductId || ','. For example, pIds "12" matches a row whose erpProductId
            // is "12" (",12," is found in ",12,") but not one holding "123", because the trailing
            // comma must also match. shopId is an int written into the text.
            string sql = $"delete from RaldalinProductSelect where shopId = {shopId} and POSITION(',' || @pIds || ',' in ',' || erpProductId || ',') > 0 ;";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 新增成功商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="product"></param>
        /// <param name="qctconfig"></param>
        /// <returns></returns>
        public override bool AddProduct(IDataBase db, RaldalinProductRelations product, RaldalinConfig qctconfig)
        {
            // A relation without a shop sku id is rejected before any SQL runs, and the method
            // returns false.
            if (string.IsNullOrWhiteSpace(product.EcShopSkuID))
            {
                return false;
            }
            // The DELETE removes every row in this shop that shares either the sku id or the ERP
            // product id, and the INSERT then writes the new pair. After the batch, neither key is
            // left attached to an older partner in this shop.
            string sql = @"
            DELETE FROM RaldalinProductRelations where (EcShopSkuID=@EcShopSkuID or ErpProductID=@ErpProductID) and shopID=@shopID;
            INSERT INTO RaldalinProductRelations (EcShopSkuID, EcShopSkuNo, EcShopSkuName, EcShopSpecification,
            OwnerID, OwnerNo, OwnerName, ErpProductID, ErpProductNo, ErpProductName, CreateTime, shopID, EcShopProductID,
            barCode, unit, bigUnit1, UnitRate1, bigUnit2, UnitRate2, bigUnit3, UnitRate3, MktPrice, CostPrice, Price,
            UpdateTime, state, message,IsSpec,SpecJson,GeneralName,ApprovalNumber,PackSpec,ExpireMonth,
            Factory,GSPAttr,MedType,ProductUpdateTime) 
                                                      VALUES (@EcShopSkuID,@EcShopSkuNo,@EcShopSkuName,@EcShopSpecification,
            @OwnerID,@OwnerNo,@OwnerName,@ErpProductID,@ErpProductNo,@ErpProductName,@CreateTime,@shopID,@EcShopProductID,
            @barCode,@unit,@bigUnit1,@UnitRate1,@bigUnit2,@UnitRate2,@bigUnit3,@UnitRate3,@MktPrice,@CostPrice,@Price,
            @UpdateTime,@state,@message,@IsSpec,@SpecJson,@GeneralName,@ApprovalNumber,@PackSpec,@ExpireMonth,
                @Factory,@GSPAttr,@MedType,@ProductUpdateTime);";

            db.AddInParam("EcShopSkuID", product.EcShopSkuID);
            db.AddInParam("EcShopSkuNo", product.EcShopSkuNo);
            db.AddInParam("EcShopSkuName", product.EcShopSkuName);
            db.AddInParam("EcShopSpecification", product.EcShopSpecification);

            db.AddInParam("OwnerID", product.OwnerID);
            db.AddInParam("OwnerNo", product.OwnerNo);
            db.AddInParam("OwnerName", product.OwnerName);
            db.AddInParam("ErpProductID", product.ErpProductID);
            db.AddInParam("ErpProductNo", product.ErpProductNo);
            db.AddInParam("ErpProductName", product.ErpProductName);
            // CreateTime and UpdateTime are both set to the current local time rather than taken
            // from the product, so a re-added relation always looks newly created.
            db.AddInParam("CreateTime", DateTime.Now);
            // The shop comes from the config argument, not from product.shopID.
            db.AddInParam("shopID", qctconfig.shopID);
            db.AddInParam("EcShopProductID", product.EcShopProductID);

            db.AddInParam("barCode", product.barCode);
            db.AddInParam("unit", product.unit.ToString("", "", 0));
            db.AddInParam("bigUnit1", product.bigUnit1);
            db.AddInParam("UnitRate1", product.UnitRate1);
            db.AddInParam("bigUnit2", product.bigUnit2);
            db.AddInParam("UnitRate2", product.UnitRate2);
            db.AddInParam("bigUnit3", product.bigUnit3);
            db.AddInParam("UnitRate3", product.UnitRate3);
            db.AddInParam("MktPrice", product.MktPrice);
            db.AddInParam("CostPrice", product.CostPrice);
            db.AddInParam("Price", product.Price);
            db.AddInParam("UpdateTime", DateTime.Now);
            db.AddInParam("ProductUpdateTime", product.ProductUpdateTime);
            db.AddInParam("state", product.state);
            db.AddInParam("message", product.message);
            db.AddInParam("IsSpec", product.IsSpec);
            db.AddInParam("SpecJson", product.SpecJson);
            db.AddInParam("GeneralName", product.GeneralName);
            db.AddInParam("ApprovalNumber", product.ApprovalNumber);
            db.AddInParam("PackSpec", product.PackSpec);
            db.AddInParam("ExpireMonth", product.ExpireMonth);
            db.AddInParam("Factory", product.Factory);
            db.AddInParam("GSPAttr", product.GSPAttr);
            db.AddInParam("MedType", product.MedType);

            // The insert result is kept before the clean-up call. ClearStockPriceSql runs whether
            // or not the insert succeeded, and its own outcome does not affect the returned value.
            var opres = db.ExecSQL(sql);
            ////添加完毕后将将清理库存、价格信息,避免修改了计量单位却只拉取了价格的情况
            ClearStockPriceSql(db, qctconfig.shopID, product.ErpProductID);
            return opres;
        }

        /// <summary>
        /// 清除商品的库存和价格信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopid"></param>
        /// <param name="erpProductId"></param>
        public override void ClearStockPriceSql(IDataBase db, int shopid, string erpProductId)
        {
            // Four deletes for one ERP product in one shop run as a single batch: unit prices,
            // base prices, price trace rows and stock rows. In the first table the id column is
            // cast to varchar so it compares as text with the string parameter.
            string sql = @"
                            delete from RaldalinProductPrice where ErpProductId::varchar=@ErpProductID and shopId=@shopID;
                            delete from RaldalinProductBasePrice where ErpProductID=@ErpProductID and ShopID=@shopID;
                            delete from RaldalinPriceTrace where ErpProductID=@ErpProductID and ShopID=@shopID;
                            delete from RaldalinStock where ErpProductID=@ErpProductID and ShopID=@shopID;
            ";
            db.AddInParam("shopID", shopid);
            db.AddInParam("ErpProductID", erpProductId);
            // Nothing is returned, so a failed delete is not reported to AddProduct or
            // SetProductRelations.
            db.ExecSQL(sql);
        }

        /// <summary>
        /// 删除商品失败信息
        /// </summary>
        /// <param name="ErpProductID"></param>
        /// <returns></returns>
        public override bool DeleteProductFail(IDataBase db, string ErpProductID, int shopID)
        {
            // This overload removes the failure rows of one ERP product in the shop. The overload
            // below removes every failure row of the shop.
            string sql = "delete from RaldalinProductFail where ErpProductID=@ErpProductID and shopID=@shopID";
            db.AddInParam("ErpProductID", ErpProductID);
            db.AddInParam("shopID", shopID);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 删除商品失败信息
        /// </summary>
        /// <returns></returns>
        public override bool DeleteProductFail(IDataBase db, int shopID)
        {
            string sql = "delete from RaldalinProductFail where shopID=@shopID";
            db.AddInParam("shopID", shopID);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 触发商品更新
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="ErpProductID"></param>
        /// <returns></returns>
        public override bool TriggerProductUpdate(IDataBase db, int shopId, string ErpProductID = null)
        {
            // Each call appends one more underscore to the stored ERP product number and sets
            // ProductUpdateTime to -1. For example, "A100" becomes "A100_" and a second call makes
            // it "A100__". Without an ERP id, every relation in the shop is changed.
            string sql = $"update RaldalinProductRelations set ErpProductNo=ErpProductNo||'_',ProductUpdateTime=-1 where shopID={shopId}";
            // A blank or null id keeps the shop-wide form. Otherwise the filter is narrowed to one
            // product, bound as a parameter while shopId stays in the text.
            if (!string.IsNullOrWhiteSpace(ErpProductID))
            {
                db.AddInParam("ErpProductID", ErpProductID);
                sql += " and ErpProductID=@ErpProductID";
            }
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 修改成功商品
        /// </summary>
        /// <param name="product"></param>
        /// <param name="qctconfig"></param>
        /// <returns></returns>
        public override bool UpdateProductSuccess(IDataBase db, RaldalinProductRelations product, RaldalinConfig qctconfig, string msg)
        {
            // {0} is filled by string.Format in the final line, either with nothing or with the
            // two EcShopSku assignments and their trailing comma. Any literal brace later added to
            // this SQL must be doubled, or string.Format throws.
            string sql = @"UPDATE RaldalinProductRelations SET {0}
                ErpProductNo=@ErpProductNo, ErpProductName=@ErpProductName,
                barCode=@barCode, unit=@unit, bigUnit1=@bigUnit1, UnitRate1=@UnitRate1, bigUnit2=@bigUnit2, UnitRate2=@UnitRate2, bigUnit3=@bigUnit3,
                UnitRate3=@UnitRate3, MktPrice=@MktPrice, CostPrice=@CostPrice, Price=@Price, UpdateTime=@UpdateTime, state=@state, message=@message,
                PackSpec=@PackSpec,Factory=@Factory,MedType=@MedType,GeneralName=@GeneralName,ApprovalNumber=@ApprovalNumber,
                ApprovalNumberExpire=@ApprovalNumberExpire,ExpireMonth=@ExpireMonth,GSPAttr=@GSPAttr,IsStop=@IsStop,ProductUpdateTime=@ProductUpdateTime
                WHERE (shopID=@shopID and ErpProductID=@ErpProductID);";

            string skuStr = "";
            // Only when msg is exactly the price-update success text are the shop-side sku number
            // and name left untouched. For any other msg, including null, they are overwritten
            // from the ERP values.
            if (msg != "价格更新成功")
            {
                skuStr = "EcShopSkuNo=@EcShopSkuNo, EcShopSkuName=@EcShopSkuName,";
                // The shop-side sku number and name are filled from the ERP number and name, not
                // from the EcShopSku properties of the product.
                db.AddInParam("EcShopSkuNo", product.ErpProductNo);
                db.AddInParam("EcShopSkuName", product.ErpProductName);
            }

            db.AddInParam("ErpProductNo", product.ErpProductNo);
            db.AddInParam("ErpProductName", product.ErpProductName);
            db.AddInParam("barCode", product.barCode);
            db.AddInParam("unit", product.unit);
            db.AddInParam("bigUnit1", product.bigUnit1);
            db.AddInParam("UnitRate1", product.UnitRate1);
            db.AddInParam("bigUnit2", product.bigUnit2);
            db.AddInParam("UnitRate2", product.UnitRate2);
            db.AddInParam("bigUnit3", product.bigUnit3);
            db.AddInParam("UnitRate3", product.UnitRate3);
            db.AddInParam("MktPrice", product.MktPrice);
            db.AddInParam("CostPrice", product.CostPrice);
            db.AddInParam("Price", product.Price);
            db.AddInParam("UpdateTime", DateTime.Now);
            db.AddInParam("state", product.state);
            db.AddInParam("message", product.message);
            db.AddInParam("shopID", qctconfig.shopID);
            db.AddInParam("ErpProductID", product.ErpProductID);
            db.AddInParam("PackSpec", product.PackSpec);
            db.AddInParam("Factory", product.Factory);
            db.AddInParam("MedType", product.MedType);
            db.AddInParam("GeneralName", product.GeneralName);
            db.AddInParam("ApprovalNumber", product.ApprovalNumber);
            // An empty expiry, or one whose text form is exactly "0001-01-01 00:00:00", is stored
            // as an empty string. Any other value is stored as its ToString text, so the stored
            // form follows that text.
            db.AddInParam("ApprovalNumberExpire", product.ApprovalNumberExpire.IsNullOrEmpty() || product.ApprovalNumberExpire.ToString() == "0001-01-01 00:00:00" ? "" : product.ApprovalNumberExpire.ToString());
            db.AddInParam("ExpireMonth", product.ExpireMonth);
            db.AddInParam("GSPAttr", product.GSPAttr);
            db.AddInParam("IsStop", product.IsStop);
            db.AddInParam("ProductUpdateTime", product.ProductUpdateTime);
            // The WHERE clause matches on shop and ERP product only. When several sku rows share
            // the ERP product, all of them receive the same values.
            return db.ExecSQL(string.Format(sql, skuStr));
        }

        /// <summary>
        /// 添加或更新业务单位关联品名信息
        /// </summary>
        /// <param name="goods"></param>
        /// <param name="Type">移动类型 0:修改 1:移动</param>
        /// <returns></returns>
        public override bool SetProductRelations(IDataBase db, RaldalinProductRelations raldalinProductRelations, string Type)
        {
            // A blank shop sku id rejects the call with false before any parameter is added.
            if (string.IsNullOrWhiteSpace(raldalinProductRelations.EcShopSkuID))
            {
                return false;
            }
            db.AddInParam("EcShopProductID", raldalinProductRelations.EcShopProductID);
            db.AddInParam("EcShopSkuID", raldalinProductRelations.EcShopSkuID);
            db.AddInParam("EcShopSkuNo", raldalinProductRelations.EcShopSkuNo);
            db.AddInParam("EcShopSkuName", raldalinProductRelations.EcShopSkuName);
            db.AddInParam("EcShopSpecification", raldalinProductRelations.EcShopSpecification);

            db.AddInParam("ErpProductID", raldalinProductRelations.ErpProductID);
            db.AddInParam("ErpProductNo", raldalinProductRelations.ErpProductNo);
            db.AddInParam("ErpProductName", raldalinProductRelations.ErpProductName);
            db.AddInParam("OwnerID", raldalinProductRelations.OwnerID);
            db.AddInParam("OwnerNo", raldalinProductRelations.OwnerNo);
            db.AddInParam("OwnerName", raldalinProductRelations.OwnerName);
            db.AddInParam("CreateTime", DateTime.Now);
            db.AddInParam("UpdateTime", DateTime.Now);
            db.AddInParam("shopID", raldalinProductRelations.shopID);
            // Both the insert and the update branch write zero for the three prices. Relinking
            // therefore discards any price held on the relation row until a later price update
            // fills it again.
            db.AddInParam("Price", 0);
            db.AddInParam("CostPrice", 0);
            db.AddInParam("MktPrice", 0);

            string sql;
            // Type "1" replaces the relation through delete and insert. Any other value, including
            // null, updates rows in place.
            if (Type == "1")
            {
                // With IsMutiRelation the old row is found by sku id, so other skus already tied
                // to the same ERP product survive and one ERP product can hold several sku rows.
                // Without it, every row of the ERP product is removed, leaving one row per
                // product.
                if (raldalinProductRelations.IsMutiRelation)
                {
                    sql = "delete from RaldalinProductRelations where ShopID=@shopID and EcShopSkuID=@EcShopSkuID;";
                }
                else
                {
                    sql = "delete from RaldalinProductRelations where ShopID=@shopID and ErpProductID=@ErpProductID;";
                }

                // The \r\n sequences are only whitespace inside the SQL. RETURNING id makes the
                // batch yield the new row's id, which GetInt32 reads and stores back on the model.
                sql += "INSERT INTO RaldalinProductRelations\r\n                     (EcShopProductID,EcShopSkuID, EcShopSkuNo, EcShopSkuName, EcShopSpecification, ErpProductID, ErpProductNo, ErpProductName, CreateTime,UpdateTime,OwnerID,OwnerNo,OwnerName,shopID,Price,CostPrice,MktPrice) \r\n                    VALUES (@EcShopProductID,@EcShopSkuID,@EcShopSkuNo,@EcShopSkuName,@EcShopSpecification,@ErpProductID,@ErpProductNo,@ErpProductName,@CreateTime,@UpdateTime,@OwnerID,@OwnerNo,@OwnerName,@shopID,@Price,@CostPrice,@MktPrice)\r\n                    RETURNING id\r\n                    ;";
                raldalinProductRelations.ID = db.GetInt32(sql);
            }
            else
            {
                sql = @"update RaldalinProductRelations set EcShopProductID=@EcShopProductID,EcShopSkuID=@EcShopSkuID,EcShopSkuNo=@EcShopSkuNo,EcShopSkuName=@EcShopSkuName,
                        EcShopSpecification=@EcShopSpecification,ErpProductNo=@ErpProductNo,ErpProductName=@ErpProductName,OwnerID=@OwnerID,UpdateTime=@UpdateTime,
                        OwnerNo=@OwnerNo,OwnerName=@OwnerName,Price=@Price,CostPrice=@CostPrice,MktPrice=@MktPrice
                        where shopID=@shopID";
                // In the update branch the ERP product id is the key and is not changed. With
                // IsMutiRelation only the row for this sku is updated; otherwise every row of the
                // ERP product gets the new shop-side values.
                if (raldalinProductRelations.IsMutiRelation)
                {
                    sql += " and ErpProductID=@ErpProductID and EcShopSkuID=@EcShopSkuID";
                }
                else
                {
                    sql += " and ErpProductID=@ErpProductID";
                }
                // The update's result is not checked. The method goes on to clear stock and price
                // rows and returns true in both branches once the sku check has passed.
                db.ExecSQL(sql);
            }
            // Clearing runs after either branch, so any relink or edit drops the product's stored
            // stock, prices and price trace for this shop.
            ClearStockPriceSql(db, raldalinProductRelations.shopID, raldalinProductRelations.ErpProductID);
            return true;
        } 

        /// <summary>
        /// 获取商品对应的ERP的GoodsID
        /// </summary>
        /// <param name="EcShopSkuID"></param>
        /// <param name="OwnerID"></param>
        /// <returns></returns>
        public override string GetErpGoodsId(IDataBase db, string EcShopSkuID, string OwnerID, int shopId)
        {
            db.AddInParam("EcShopSkuID", EcShopSkuID);
            // OwnerID is converted to an int before binding. The lookup needs sku, owner and shop
            // to match together, and `limit 1` returns a single ERP id even if several rows
            // qualify.
            db.AddInParam("OwnerID", OwnerID.ToInt32IfNullOrEmpty());
            db.AddInParam("shopId", shopId);
            string sql = "select ErpProductID from RaldalinProductRelations where EcShopSkuID=@EcShopSkuID and OwnerID=@OwnerID and shopId=@shopId limit 1";
            return db.GetString(sql);
        }

        #region 商品价格信息管理

        /// <summary>
        /// 设置价格基础信息
        /// </summary>
        /// <param name="raldalinProductRelations"></param>
        /// <returns></returns>
        public override bool SetProductPrice(IDataBase db, RaldalinProductRelations raldalinProductRelations)
        {
            // Both the sku id and the shop product id must be non-blank, otherwise false is
            // returned and no price row is written.
            if (string.IsNullOrWhiteSpace(raldalinProductRelations.EcShopSkuID) ||
                string.IsNullOrWhiteSpace(raldalinProductRelations.EcShopProductID))
            {
                return false;
            }
            db.AddInParam("ErpProductID", raldalinProductRelations.ErpProductID);
            // The sku id is bound as an int here, while the relation methods above bind it as a
            // string.
            db.AddInParam("EcShopSkuID", raldalinProductRelations.EcShopSkuID.ToInt32IfNullOrEmpty());
            db.AddInParam("PriceUpdateTime", raldalinProductRelations.PriceUpdateTime);
            db.AddInParam("shopID", raldalinProductRelations.shopID);
            db.AddInParam("Price", raldalinProductRelations.Price);
            db.AddInParam("CostPrice", raldalinProductRelations.CostPrice);
            db.AddInParam("MktPrice", raldalinProductRelations.MktPrice);
            db.AddInParam("unit", raldalinProductRelations.unit);
            db.AddInParam("unitId", raldalinProductRelations.unitId);
            db.AddInParam("remark", raldalinProductRelations.remark);
            db.AddInParam("state", raldalinProductRelations.state.ToInt32IfNullOrEmpty());

            // The SELECT supplies the insert values by position. The aliases c1 to c11 are
            // ignored, so their order must match the column list. The NOT EXISTS guard inserts
            // only when no row has the same ERP product, shop, unitId and sku.
            string sql = @"insert into raldalinProductBasePrice(ErpProductID,unit,unitId,Price,CostPrice,MktPrice,PriceUpdateTime,shopID,remark,state,EcShopSkuID)
                       select * from (select @ErpProductID as c1,@unit as c2,@unitId as c3,@Price as c4,@CostPrice as c5,@MktPrice as c6,
                    @PriceUpdateTime as c7,@shopID as c8,@remark as c9,@state as c10,@EcShopSkuID as c11) a
                    where NOT Exists(select Id from raldalinProductBasePrice where ErpProductID=@ErpProductID and shopID=@shopID and unitId=@unitId and EcShopSkuID=@EcShopSkuID);";

            // The update always runs after the conditional insert. A new row is rewritten with
            // identical values and an existing row gets the new ones, so each key ends with its
            // current prices either way.
            sql += @" update raldalinProductBasePrice set Price=@Price,CostPrice=@CostPrice,MktPrice=@MktPrice,PriceUpdateTime=@PriceUpdateTime,unit=@unit,remark=@remark,state=@state
                        where ErpProductID=@ErpProductID and shopID=@shopID and unitId=@unitId and EcShopSkuID=@EcShopSkuID;";
            return db.ExecSQL(sql);
        }


        #endregion

        #region 删除商品关联信息的存储过程

        /// <summary>
        /// 删除商品关联信息
        /// </summary>
        /// <returns></returns>
        public override bool DeleteProductSuccess(IDataBase db, RaldalinProductRelations product, RaldalinConfig raldalinConfig)
        {
            // The relation rows of the ERP product in the shop are deleted first. The DO block
            // then checks pg_tables for the lower-case detail table name, so the detail delete is
            // attempted only in databases where that table exists.
            string sql = @"delete from RaldalinProductRelations where shopID=@shopID and ErpProductID=@ErpProductID;
                            DO $$
                            BEGIN
                                IF EXISTS (SELECT 1 FROM pg_tables WHERE tablename = 'raldalinproductrelationsdetail') THEN
                                    DELETE FROM RaldalinProductRelationsDetail where shopID=@shopID and ERPProductId=@ErpProductID;
                                END IF;
                            END $$;
                            ";
            db.AddInParam("ErpProductID", product.ErpProductID);
            db.AddInParam("shopID", raldalinConfig.shopID);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 保存修改或是新增商品失败信息
        /// </summary>
        /// <param name="product"></param>
        /// <param name="raldalinConfig"></param>
        /// <returns></returns>
        public override bool AddProductFail(IDataBase db, RaldalinProductRelations product, RaldalinConfig raldalinConfig)
        {
            // The column is written quoted as "state" and its value binds through a parameter
            // named state1. Each call appends a new failure row; nothing from earlier failures of
            // the same product is removed here.
            string sql = @"INSERT INTO RaldalinProductFail (ErpProductID, ShopID, CreateTime, ""state"", message) 
                           VALUES (@ErpProductID,@ShopID,@CreateTime,@state1,@message);
";
            db.AddInParam("ErpProductID", product.ErpProductID);
            db.AddInParam("ShopID", raldalinConfig.shopID);
            db.AddInParam("CreateTime", DateTime.Now);
            db.AddInParam("state1", product.state);
            db.AddInParam("message", product.message);
            return db.ExecSQL(sql);
        }

        #endregion

        #region 删除关联信息的存储过程

        /// <summary>
        /// 获取品名关联信息
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public override RaldalinProductRelations GetProductRelations(IDataBase db, string ID)
        {
            db.AddInParam("ID", ID.ToInt32IfNullOrEmpty());
            // Only the listed columns are selected. Properties of RaldalinProductRelations outside
            // this list keep their default values on the returned entity.
            string sql = "select Id,EcShopSkuID,EcShopSkuNo,EcShopSkuName,EcShopSpecification,OwnerID,OwnerNo,ErpProductID,ErpProductName,ErpProductNo,shopID  from  RaldalinProductRelations where ID=@ID";
            return db.GetEntity<RaldalinProductRelations>(sql);
        } 

        /// <summary>
        /// 删除品名对应信息
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public override bool CloseProductRelations(IDataBase db, string ID)
        {
            db.AddInParam("ID", ID.ToInt32IfNullOrEmpty());
            // The row is found by ID alone, converted from text to int, with no shop condition.
            string sql = "delete from RaldalinProductRelations where ID=@ID";
            return db.ExecSQL(sql);
        }

        #endregion

        #region 商品管理

        /// <summary>
        /// 查询商品关联信息
        /// </summary>
        /// <param name="EcShopSkuID"></param>
        /// <returns></returns>
        public override DataRow CheckEcShopProduct(IDataBase db, string EcShopSkuID, string ownerID, int shopID)
        {
            db.AddInParam("EcShopSkuID", EcShopSkuID);
            // The owner id is converted to an int, so sku, owner and shop must all match. The
            // returned row comes from GetDataRow.
            db.AddInParam("ownerID", ownerID.ToInt32IfNullOrEmpty());
            db.AddInParam("shopID", shopID);
            string sql = "select EcShopSkuID,EcShopSkuNo,EcShopSkuName,ErpProductNo,ErpProductName,ID from RaldalinProductRelations where EcShopSkuID=@EcShopSkuID and ownerID=@ownerID and shopID=@shopID";
            return db.GetDataRow(sql);
        }

        /// <summary>
        /// 查询未操作过的电商商品，既在商品关联信息表中没有电商侧商品ID
        /// </summary>
        /// <param name="shopSkus">电商侧商品 各单位电商侧商品编码不可为空</param>
        /// <param name="shopId">关联表商品</param>
        /// <returns></returns>
        public override List<ShopProductInfoDto> GetNoOperationSku(IDataBase db, List<ShopProductInfoDto> shopSkus, int shopId)
        {
            // The sku ids are written into the SQL text through ToJoinSqlString rather than bound
            // as parameters.
            var ecShopSkuIds = shopSkus.Select(x => x.EcShopSkuID);
            string sql = $"SELECT EcShopSkuID FROM RaldalinProductRelations WHERE EcShopSkuID in ({ecShopSkuIds.ToJoinSqlString()}) AND shopID=@shopID";
            db.AddInParam("shopID", shopId);
            // The result holds only the EcShopSkuID values from the input that already have a
            // relation row in this shop. Other fields of each ShopProductInfoDto keep their
            // defaults because only that column is selected.
            return db.GetDataTable(sql).ToEntitiyList<ShopProductInfoDto>();
        }

        #endregion

        #region 客户管理

        /// <summary>
        /// This uses the same comma-bracketed POSITION match as DeleteRaldalinSyncProduct, but
        /// against erpCustomerId in the customer selection table. For example, bIds "7" matches "7"
        /// but not "77".
        /// </summary>
        public override bool DeleteRaldalinSyncCustomer(IDataBase db, int shopId, string bIds)
        {
            db.AddInParam("bIds", bIds);
            string sql = $"delete from RaldalinCustomerSelect where shopId = {shopId} and POSITION(',' || @bIds || ',' in ',' || erpCustomerId || ',') > 0 ;";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 查询已经关联的商店
        /// </summary>
        /// <param name="EcShopStoreID"></param>
        /// <returns></returns>
        public override DataRow CheckEcShopStore(IDataBase db, string EcShopStoreID, int shopID)
        {
            // The store id is converted to an int before binding. The selected columns include the
            // relation Id, which callers can use with ClearCustomerRelations.
            db.AddInParam("EcShopStoreID", EcShopStoreID.ToInt32IfNullOrEmpty());
            db.AddInParam("shopID", shopID);
            string sql = "select Id,ErpBtypeName,ErpBtypeNo,ErpBtypeID,EcShopStoreID,EcShopStoreName,EcShopStoreNo from RaldalinCustomerRelations where EcShopStoreID=@EcShopStoreID and shopID=@shopID";
            return db.GetDataRow(sql);
        }

        /// <summary>
        /// 添加或更新仓库关联信息
        /// </summary>
        /// <param name="store"></param>
        /// <param name="Type">移动类型 1:修改 2:移动 </param>
        /// <returns></returns>
        public override bool SetStoreRelations(IDataBase db, RaldalinCustomerRelations raldalinCustomerRelations, string Type)
        {
            //如果店编码、或商家编码为空 直接返回False
            if (raldalinCustomerRelations.EcShopStoreID < 1 || string.IsNullOrWhiteSpace(raldalinCustomerRelations.ErpBtypeID))
            {
                return false;
            }

            db.AddInParam("EcShopStoreID", raldalinCustomerRelations.EcShopStoreID);
            db.AddInParam("EcShopStoreNo", raldalinCustomerRelations.EcShopStoreNo);
            db.AddInParam("EcShopStoreName", raldalinCustomerRelations.EcShopStoreName);
            db.AddInParam("ErpBtypeID", raldalinCustomerRelations.ErpBtypeID);
            db.AddInParam("ErpBtypeNo", raldalinCustomerRelations.ErpBtypeNo);
            db.AddInParam("ErpBtypeName", raldalinCustomerRelations.ErpBtypeName);
            db.AddInParam("CreateTime", DateTime.Now);
            db.AddInParam("shopID", raldalinCustomerRelations.shopID);
            // The two totals are converted with ToDecimalIfNull before binding, so the columns
            // receive decimal values.
            db.AddInParam("YsTotal", raldalinCustomerRelations.YsTotal.ToDecimalIfNull());
            db.AddInParam("YfTotal", raldalinCustomerRelations.YfTotal.ToDecimalIfNull());

            string sql = "";
            // Price trace rows tied to either the ERP customer or the store are removed before
            // relinking, so trace data from an old pairing is not kept for the new one.
            sql = "delete from RaldalinPriceTrace where (ErpBtypeId=@ErpBtypeID or storeId=@EcShopStoreID) and ShopID=@shopID;";
            //如果原来商家编码或电商仓库ID已经关联了其它的 则删除
            sql += "delete from  RaldalinCustomerRelations where( ErpBtypeID=@ErpBtypeID or EcShopStoreID=@EcShopStoreID) and shopID=@shopID;";
            //插入
            sql += @"INSERT INTO RaldalinCustomerRelations
                    (EcShopStoreID, EcShopStoreNo, EcShopStoreName, ErpBtypeID, ErpBtypeNo, ErpBtypeName, CreateTime,shopID,YsTotal,YfTotal) 
                     VALUES (@EcShopStoreID,@EcShopStoreNo,@EcShopStoreName,@ErpBtypeID,@ErpBtypeNo,@ErpBtypeName,@CreateTime,@shopID,@YsTotal,@YfTotal)
                    RETURNING id;";
            // The delete, delete and insert statements run as one batch through GetInt32, so the
            // value read is the id from the insert's RETURNING. For example, relinking store 7
            // from customer B1 to B2 removes the (B1, 7) row and any row holding B2, then inserts
            // (B2, 7) and stores its new id on the model.
            raldalinCustomerRelations.ID = db.GetInt32(sql);

            return true;
        }

        /// <summary>
        /// 保存修改或是新增商家失败信息
        /// </summary>
        /// <param name="btype"></param>
        /// <param name="raldalinConfig"></param>
        /// <returns></returns>
        public override bool AddBtypeFail(IDataBase db, RaldalinCustomerRelations btype, RaldalinConfig raldalinConfig)
        {
            string sql = @"INSERT INTO RaldalinCustomerFail (ErpBtypeID, ShopID, CreateTime, state, message) 
                           VALUES (@ErpBtypeID,@ShopID,@CreateTime,@state,@message);";
            db.AddInParam("ErpBtypeID", btype.ErpBtypeID);
            db.AddInParam("ShopID", raldalinConfig.shopID);
            db.AddInParam("CreateTime", DateTime.Now);
            // state is converted to text before binding. Each call appends a failure row without
            // removing earlier ones.
            db.AddInParam("state", btype.state.ToString());
            db.AddInParam("message", btype.message);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 删除商家失败信息
        /// </summary>
        /// <param name="ErpBtypeID"></param>
        /// <returns></returns>
        public override bool DeleteBtypeFail(IDataBase db, string ErpBtypeID, int shopID)
        {
            // This overload removes one ERP customer's failure rows in the shop. The overload
            // below clears every customer failure row of the shop.
            string sql = "delete from RaldalinCustomerFail where ErpBtypeID=@ErpBtypeID and shopID=@shopID";
            db.AddInParam("ErpBtypeID", ErpBtypeID);
            db.AddInParam("shopID", shopID);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 删除商家失败信息
        /// </summary>
        /// <returns></returns>
        public override bool DeleteBtypeFail(IDataBase db, int shopID)
        {
            string sql = "delete from RaldalinCustomerFail where shopID=@shopID";
            db.AddInParam("shopID", shopID);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 触发客户更新
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override bool TriggerCustomerUpdate(IDataBase db, int shopId)
        {
            // Every customer relation in the shop gets one more underscore on its ERP number per
            // call. For example, "C01" becomes "C01_". Unlike TriggerProductUpdate, there is no
            // single-record form.
            string sql = $"update RaldalinCustomerRelations set ErpBtypeNo=ErpBtypeNo || '_' where shopID={shopId}";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 删除门店关联信息
        /// </summary>
        /// <param name="EcShopStoreID"></param>
        /// <param name="shopID"></param>
        /// <returns></returns>
        public override bool CloseCustomerRelations(IDataBase db, string EcShopStoreID, int shopID)
        {
            // The store id text is converted to an int, and only the row for that store in this
            // shop is removed.
            db.AddInParam("EcShopStoreID", EcShopStoreID.ToInt32IfNullOrEmpty());
            db.AddInParam("shopID", shopID);
            string sql = "delete from RaldalinCustomerRelations where EcShopStoreID=@EcShopStoreID and shopID=@shopID";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 根据Id删除客户关联信息
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public override bool ClearCustomerRelations(IDataBase db, string ID, int shopId)
        {
            db.AddInParam("ID", ID.ToInt32IfNullOrEmpty());
            // Only ID is used to find the row.
            string sql = "delete from RaldalinCustomerRelations where ID=@ID";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 查询本地未操作过的电商店，即系统中没有电商关联的店/客商
        /// </summary>
        /// <param name="shopStores"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override List<StoreInfoDto> GetNoOperationStore(IDataBase db, List<StoreInfoDto> shopStores, int shopId)
        {
            string tempStr = string.Empty;
            // Only non-blank ERP numbers are gathered. When at least one exists, an OR condition
            // is added so that relations matching by ERP number are returned as well as those
            // matching by store id.
            var erpBtypeNos = shopStores.Where(x => !x.ErpBtypeNo.IsNullOrWhiteSpace()).Select(x => x.ErpBtypeNo);
            if (erpBtypeNos.Any())
            {
                tempStr = $" or ErpBtypeNo in ({erpBtypeNos.ToJoinSqlString()}) ";
            }

            // Store ids are converted to ints and joined with commas into the IN list, and shopId
            // is written into the text. For example, stores "5" and "9" in shop 3 give
            // `EcShopStoreID in (5,9)` plus the optional OR and `AND shopID=3`.
            string sql = $@"SELECT EcShopStoreID,EcShopStoreNo,EcShopStoreName 
                                FROM RaldalinCustomerRelations 
                                WHERE (EcShopStoreID in ({ shopStores.Select(x => x.EcShopStoreID.ToInt32IfNullOrEmpty()).ToJoinString(',')}) {tempStr}) 
                                AND shopID={shopId}";
            // The result lists the relations already present that match either condition, mapped
            // to StoreInfoDto with only the three selected columns filled.
            return db.GetDataTable(sql).ToEntitiyList<StoreInfoDto>();
        }

        /// <summary>
        /// 删除客户关联信息
        /// </summary>
        /// <returns></returns>
        public override bool DeleteRaldalinCustomer(IDataBase db, int shopId)
        {
            // The batch first switches off customer sync in the shop's config (isSyncCustomer is
            // set to 0, the update and delete switches to false). It then removes all customer
            // relations and customer failure rows for the shop.
            string sql = $@"
                update RaldalinConfig set isSyncCustomer=0,isSyncDeleteCustomer=false,isSyncUpdateCustomer=false where shopID={shopId};
                delete from RaldalinCustomerRelations where shopID={shopId};
                delete from RaldalinCustomerFail where ShopID={shopId};";
            return db.ExecSQL(sql);
        }

        #endregion

        #region 供应商管理


        /// <summary>
        /// 删除供应商对应信息
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public override bool ClearSupplierRelations(IDataBase db, string ID)
        {
            // The row is found by ID alone, converted from text to int.
            db.AddInParam("ID", ID.ToInt32IfNullOrEmpty());
            string sql = "delete from RaldalinSupplierRelations where ID=@ID";
            return db.ExecSQL(sql);
        }



        /// <summary>
        /// 删除供应商关联信息
        /// </summary>
        /// <param name="EcShopSupplierID"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override bool CloseSupplierRelations(IDataBase db, string EcShopSupplierID, int shopId)
        {
            // Unlike store relations, the supplier id is bound as a string without conversion.
            db.AddInParam("EcShopSupplierID", EcShopSupplierID);
            db.AddInParam("shopID", shopId);
            string sql = "delete from RaldalinSupplierRelations where EcShopSupplierID=@EcShopSupplierID and shopID=@shopID";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 添加或更新供应商关联信息
        /// </summary>
        /// <param name="raldalinSuppRelations"></param>
        /// <param name="Type">移动类型 1:修改 2:移动 </param>
        /// <returns></returns>
        public override bool SetSupplierRelations(IDataBase db, RaldalinSupplierRelations raldalinSuppRelations, string Type)
        {
            db.AddInParam("EcShopSupplierID", raldalinSuppRelations.EcShopSupplierID);
            db.AddInParam("EcShopSupplierNo", raldalinSuppRelations.EcShopSupplierNo);
            db.AddInParam("EcShopSupplierName", raldalinSuppRelations.EcShopSupplierName);
            db.AddInParam("ErpBtypeID", raldalinSuppRelations.ErpBtypeID);
            db.AddInParam("ErpBtypeNo", raldalinSuppRelations.ErpBtypeNo);
            db.AddInParam("ErpBtypeName", raldalinSuppRelations.ErpBtypeName);
            db.AddInParam("CreateTime", DateTime.Now);
            db.AddInParam("shopID", raldalinSuppRelations.shopID);
            db.AddInParam("YsTotal", raldalinSuppRelations.YsTotal.ToDecimalIfNull());
            db.AddInParam("YfTotal", raldalinSuppRelations.YfTotal.ToDecimalIfNull());
            string sql = "";
            // Any row in the shop sharing either the ERP id or the supplier id is removed before
            // the insert, so each key ends up linked only to its new partner. This batch has no
            // RETURNING, so the model's ID is not set.
            sql = "delete from RaldalinSupplierRelations where shopID=@shopID and (ErpBtypeID=@ErpBtypeID or EcShopSupplierID=@EcShopSupplierID);";
            sql += @"INSERT INTO RaldalinSupplierRelations
 (EcShopSupplierID, EcShopSupplierNo, EcShopSupplierName, ErpBtypeID, ErpBtypeNo, ErpBtypeName, CreateTime,shopID,YsTotal,YfTotal) 
VALUES (@EcShopSupplierID,@EcShopSupplierNo,@EcShopSupplierName,@ErpBtypeID,@ErpBtypeNo,@ErpBtypeName,@CreateTime,@shopID,@YsTotal,@YfTotal);";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 查询已经关联的供应商
        /// </summary>
        /// <param name="EcShopSupplierID"></param>
        /// <returns></returns>
        public override string CheckEcShopSupplier(IDataBase db, string EcShopSupplierID, int shopID)
        {
            db.AddInParam("EcShopSupplierID", EcShopSupplierID);
            db.AddInParam("shopID", shopID);
            // The count comes back as text, for example "0" or "1"; callers have to parse it to
            // test for an existing relation.
            string sql = "select count(1) " +
                "from RaldalinSupplierRelations where EcShopSupplierID=@EcShopSupplierID and shopID=@shopID";
            return db.GetString(sql);
        }

        /// <summary>
        /// 保存修改或是新增供应商失败信息
        /// </summary>
        /// <param name="btype"></param>
        /// <param name="raldalinConfig"></param>
        /// <returns></returns>
        public override bool AddSupplierFail(IDataBase db, RaldalinSupplierRelations btype, RaldalinConfig raldalinConfig)
        {
            string sql = @"INSERT INTO RaldalinSupplierFail (ErpBtypeID, ShopID, CreateTime, state, message) 
                           VALUES (@ErpBtypeID,@ShopID,@CreateTime,@state,@message);
";
            db.AddInParam("ErpBtypeID", btype.ErpBtypeID);
            db.AddInParam("ShopID", raldalinConfig.shopID);
            db.AddInParam("CreateTime", DateTime.Now);
            // state is bound as it is, unlike the customer and employee failure methods, which
            // convert it with ToString first. Each call appends a row.
            db.AddInParam("state", btype.state);
            db.AddInParam("message", btype.message);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 删除供应商失败信息
        /// </summary>
        /// <param name="ErpBtypeID"></param>
        /// <returns></returns>
        public override bool DeleteSupplierFail(IDataBase db, string ErpBtypeID, int shopID)
        {
            // This overload removes one ERP supplier's failures in the shop. The overload below
            // clears all supplier failures of the shop.
            string sql = "delete from RaldalinSupplierFail where ErpBtypeID=@ErpBtypeID and shopID=@shopID";
            db.AddInParam("ErpBtypeID", ErpBtypeID);
            db.AddInParam("shopID", shopID);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 删除供应商失败信息
        /// </summary>
        /// <returns></returns>
        public override bool DeleteSupplierFail(IDataBase db, int shopID)
        {
            string sql = "delete from RaldalinSupplierFail where  shopID=@shopID";
            db.AddInParam("shopID", shopID);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 获取本地未操作过的供应商
        /// </summary>
        /// <param name="shopStores"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override List<SupplierInfoDto> GetNoOperationSupplier(IDataBase db, List<SupplierInfoDto> shopStores, int shopId)
        {
            string tempStr = string.Empty;
            // As for stores, non-blank ERP numbers add an OR condition to the lookup.
            var erpBtypeNos = shopStores.Where(x => !x.ErpBtypeNo.IsNullOrWhiteSpace()).Select(x => x.ErpBtypeNo);
            if (erpBtypeNos.Any())
            {
                tempStr = $" or ErpBtypeNo in ({erpBtypeNos.ToJoinSqlString()}) ";
            }

            // Supplier ids are placed in the IN list through ToJoinSqlString as given, not
            // converted to ints as store ids are. The result holds only the matching relations
            // already stored for the shop.
            string sql = $@"SELECT EcShopSupplierID,EcShopSupplierNo,EcShopSupplierName 
FROM RaldalinSupplierRelations WHERE (EcShopSupplierID in ({ shopStores.Select(x => x.EcShopSupplierID).ToJoinSqlString()}) {tempStr}) AND shopID={shopId}";
            return db.GetDataTable(sql).ToEntitiyList<SupplierInfoDto>();
        }

        #endregion

        #region 商品基础信息

        /// <summary>
        /// 删除职员关联信息
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public override bool ClearEmployeeRelations(IDataBase db, string ID)
        {
            // The row is found by ID alone, converted from text to int.
            db.AddInParam("ID", ID.ToInt32IfNullOrEmpty());
            string sql = "delete from RaldalinEmployeeRelations where ID=@ID";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 删除职员关联信息
        /// </summary>
        /// <param name="EcShopEmployeeID"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override bool CloseEmployeeRelations(IDataBase db, string EcShopEmployeeID, int shopId)
        {
            // The employee id is bound as a string, and only that employee's relation in the shop
            // is removed.
            db.AddInParam("EcShopEmployeeID", EcShopEmployeeID);
            db.AddInParam("shopID", shopId);
            string sql = "delete from RaldalinEmployeeRelations where EcShopEmployeeID=@EcShopEmployeeID and shopID=@shopID";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 查询已经关联的职员
        /// </summary>
        /// <param name="EcShopEmployeeID"></param>
        /// <param name="shopID"></param>
        /// <returns></returns>
        public override DataRow CheckEcShopEmployee(IDataBase db, string EcShopEmployeeID, int shopID)
        {
            db.AddInParam("EcShopEmployeeID", EcShopEmployeeID);
            db.AddInParam("shopID", shopID);
            // Every column of the matching relation is returned through GetDataRow.
            string sql = "select * from RaldalinEmployeeRelations where EcShopEmployeeID=@EcShopEmployeeID and shopID=@shopID";
            return db.GetDataRow(sql);
        }

        /// <summary>
        /// 添加或更新业务单位关联职员
        /// </summary>
        /// <param name="ecEmp"></param>
        /// <returns></returns>
        public override bool SetEmployeeRelations(IDataBase db, RaldalinEmployeeRelations raldalinEmpRelations, string Type)
        {
            // A blank shop employee id rejects the call with false before any SQL runs.
            if (string.IsNullOrWhiteSpace(raldalinEmpRelations.EcShopEmployeeID))
            {
                return false;
            }
            db.AddInParam("EcShopEmployeeID", raldalinEmpRelations.EcShopEmployeeID);
            // When the shop-side number is blank, the ERP number is stored in its place. For
            // example, a blank EcShopEmployeeNo with ErpEtypeNo "E07" stores "E07".
            db.AddInParam("EcShopEmployeeNo", string.IsNullOrWhiteSpace(raldalinEmpRelations.EcShopEmployeeNo) ? raldalinEmpRelations.ErpEtypeNo : raldalinEmpRelations.EcShopEmployeeNo);
            db.AddInParam("EcShopEmployeeName", raldalinEmpRelations.EcShopEmployeeName);
            db.AddInParam("ErpEtypeID", raldalinEmpRelations.ErpEtypeID);
            db.AddInParam("ErpEtypeNo", raldalinEmpRelations.ErpEtypeNo);
            db.AddInParam("ErpEtypeName", raldalinEmpRelations.ErpEtypeName);
            db.AddInParam("CreateTime", DateTime.Now);
            db.AddInParam("shopID", raldalinEmpRelations.shopID);
            string sql = "";
            // Type "1" deletes by ERP employee id and reinserts. Any other value updates the row
            // of that ERP employee, leaving ErpEtypeID and CreateTime unchanged. The delete keys
            // only on the ERP id, so another row already holding the same shop employee id is not
            // removed.
            if (Type == "1")
            {
                sql = "delete from RaldalinEmployeeRelations where shopID=@shopID and ErpEtypeID=@ErpEtypeID;";
                sql += @"INSERT INTO RaldalinEmployeeRelations
 (EcShopEmployeeID, EcShopEmployeeNo, EcShopEmployeeName, ErpEtypeID, ErpEtypeNo, ErpEtypeName, CreateTime,shopID) 
VALUES (@EcShopEmployeeID,@EcShopEmployeeNo,@EcShopEmployeeName,@ErpEtypeID,@ErpEtypeNo,@ErpEtypeName,@CreateTime,@shopID);";
            }
            else
            {
                sql = @"update RaldalinEmployeeRelations set EcShopEmployeeID=@EcShopEmployeeID,EcShopEmployeeNo=@EcShopEmployeeNo,
EcShopEmployeeName=@EcShopEmployeeName,ErpEtypeNo=@ErpEtypeNo,ErpEtypeName=@ErpEtypeName
where ErpEtypeID=@ErpEtypeID and shopID=@shopID";
            }
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 添加或更新销售人员关联关系
        /// </summary>
        /// <param name="ecEmp"></param>
        /// <returns></returns>
        public override bool SetSalesManRelations(IDataBase db, RaldalinEmployeeSalesManRelations raldalinEmpRelations, string Type)
        {
            // Unlike the other setters, this check uses IsNullOrEmpty, so an id made only of
            // spaces passes and is stored.
            if (string.IsNullOrEmpty(raldalinEmpRelations.EcShopSalesManID))
            {
                return false;
            }
            db.AddInParam("EcShopSalesManID", raldalinEmpRelations.EcShopSalesManID);
            db.AddInParam("EcShopSalesManNo", raldalinEmpRelations.EcShopSalesManNo);
            db.AddInParam("EcShopSalesManName", raldalinEmpRelations.EcShopSalesManName);
            db.AddInParam("ErpEtypeID", raldalinEmpRelations.ErpEtypeID);
            db.AddInParam("ErpEtypeNo", raldalinEmpRelations.ErpEtypeNo);
            db.AddInParam("ErpEtypeName", raldalinEmpRelations.ErpEtypeName);
            db.AddInParam("CreateTime", DateTime.Now);
            db.AddInParam("shopID", raldalinEmpRelations.shopID);
            string sql = "";
            // The delete keys on the ERP employee in the shop, so each ERP employee keeps one
            // salesman relation after the insert.
            sql = "delete from RaldalinEmployeeSalesManRelations where shopID=@shopID and ErpEtypeID=@ErpEtypeID;";
            sql += @"INSERT INTO RaldalinEmployeeSalesManRelations
 (EcShopSalesManID, EcShopSalesManNo, EcShopSalesManName, ErpEtypeID, ErpEtypeNo, ErpEtypeName, CreateTime,shopID) 
VALUES (@EcShopSalesManID,@EcShopSalesManNo,@EcShopSalesManName,@ErpEtypeID,@ErpEtypeNo,@ErpEtypeName,@CreateTime,@shopID);";

            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 查询已经关联的业务人员
        /// </summary>
        /// <param name="EcShopSaleManID"></param>
        /// <param name="shopID"></param>
        /// <returns></returns>
        public override DataRow CheckEcShopSaleManEmployee(IDataBase db, string EcShopSaleManID, int shopID)
        {
            // The argument is bound under the name EcShopSalesManID, the spelling the SQL
            // placeholder uses.
            db.AddInParam("EcShopSalesManID", EcShopSaleManID);
            db.AddInParam("shopID", shopID);
            string sql = "select * from RaldalinEmployeeSalesManRelations where EcShopSalesManID=@EcShopSalesManID and shopID=@shopID";
            return db.GetDataRow(sql);
        }

        /// <summary>
        /// 删除业务人员对应信息
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public override bool ClearSaleManRelations(IDataBase db, string ID)
        {
            db.AddInParam("ID", ID.ToInt32IfNullOrEmpty());
            // The upload log rows are deleted first because their ERP employee id is read from the
            // relation row. Deleting the relation first would leave the subquery without a row. If
            // ID matches no relation, the subquery yields NULL and the first delete removes
            // nothing.
            string sql = "delete from RaldalinCustomerSalesManRelationUploadLog where ErpEtypeID=(select ErpEtypeID::varchar from RaldalinEmployeeSalesManRelations where ID=@ID);delete from RaldalinEmployeeSalesManRelations where ID=@ID;";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 保存修改或是新增业务员失败信息
        /// </summary>
        /// <param name="etype"></param>
        /// <param name="raldalinConfig"></param>
        /// <returns></returns>
        public override bool AddEmployeeFail(IDataBase db, RaldalinEmployeeRelations etype, RaldalinConfig raldalinConfig)
        {
            string sql = @"INSERT INTO RaldalinEmployeeFail (ErpEtypeID, ShopID, CreateTime, state, message) 
                           VALUES (@ErpEtypeID,@ShopID,@CreateTime,@state,@message);
";
            db.AddInParam("ErpEtypeID", etype.ErpEtypeID);
            db.AddInParam("ShopID", raldalinConfig.shopID);
            db.AddInParam("CreateTime", DateTime.Now);
            // state is converted to text before binding. Each call appends a failure row.
            db.AddInParam("state", etype.state.ToString());
            db.AddInParam("message", etype.message);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 删除职员失败信息
        /// </summary>
        /// <param name="ErpEtypeID"></param>
        /// <returns></returns>
        public override bool DeleteEmployeeFail(IDataBase db, string ErpEtypeID, int shopID)
        {
            string sql = "delete from RaldalinEmployeeFail where ErpEtypeID=@ErpEtypeID and shopID=@shopID";
            // The ERP employee id is converted to an int here before binding. The overload below
            // clears all employee failures of the shop.
            db.AddInParam("ErpEtypeID", ErpEtypeID.ToInt32IfNullOrEmpty());
            db.AddInParam("shopID", shopID);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 删除职员失败信息
        /// </summary>
        /// <returns></returns>
        public override bool DeleteEmployeeFail(IDataBase db, int shopID)
        {
            string sql = "delete from RaldalinEmployeeFail where shopID=@shopID";
            db.AddInParam("shopID", shopID);
            return db.ExecSQL(sql);
        }


        #endregion

        #region 商品仓库管理

        /// <summary>
        /// 获取商品对应的ERP的StorageID
        /// </summary>
        /// <param name="EcShopStorageID"></param>
        /// <returns></returns>
        public override string GetErpStorageID(IDataBase db, string EcShopStorageID, int shopId)
        {
            db.AddInParam("EcShopStorageID", EcShopStorageID);
            db.AddInParam("shopId", shopId);
            // The shop storage id is bound as a string, and `limit 1` returns one ERP storage id
            // even if several rows match.
            string sql = "select ErpStorageID from RaldalinStorageRelations where EcShopStorageID=@EcShopStorageID and shopId=@shopId limit 1";
            return db.GetString(sql);
        }

        /// <summary>
        /// 获取商店对应的仓库中的商店编码
        /// </summary>
        /// <param name="ErpStorageID"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override string GetEcShopStorageID(IDataBase db, string ErpStorageID, int shopId)
        {
            // The ERP storage id is converted to an int before binding, and `limit 1` returns a
            // single shop storage id.
            db.AddInParam("ErpStorageID", ErpStorageID.ToInt32IfNullOrEmpty());
            db.AddInParam("shopId", shopId);
            string sql = "select EcShopStorageID " +
                "from RaldalinStorageRelations where ErpStorageID=@ErpStorageID and shopId=@shopId limit 1";
            return db.GetString(sql);
        }

        /// <summary>
        /// 删除仓库关联信息
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public override bool ClearStorageRelations(IDataBase db, string ID)
        {
            // The row is found by ID alone, converted from text to int.
            db.AddInParam("ID", ID.ToInt32IfNullOrEmpty());
            string sql = "delete from RaldalinStorageRelations where ID=@ID";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 删除仓库关联信息
        /// </summary>
        /// <param name="EcShopStorageID"></param>
        /// <returns></returns>
        public override bool CloseStorageRelations(IDataBase db, string EcShopStorageID, int shopID)
        {
            db.AddInParam("EcShopStorageID", EcShopStorageID);
            db.AddInParam("shopID", shopID);
            // Only the relation of this shop storage id in the given shop is removed.
            string sql = "delete from RaldalinStorageRelations where EcShopStorageID=@EcShopStorageID and shopID=@shopID";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 查询已经关联的仓库
        /// </summary>
        /// <param name="EcShopStorageID"></param>
        /// <returns></returns>
        public override string CheckEcShopStorage(IDataBase db, string EcShopStorageID, int shopID)
        {
            db.AddInParam("EcShopStorageID", EcShopStorageID);
            db.AddInParam("shopID", shopID);
            // The count comes back as text, for example "0" or "1".
            string sql = "select count(1) " +
                "from RaldalinStorageRelations where EcShopStorageID=@EcShopStorageID and shopID=@shopID";
            return db.GetString(sql);
        }

        /// <summary>
        /// 添加或更新仓库关联信息
        /// </summary>
        /// <param name="raldalinStorageRelations"></param>
        /// <param name="Type">移动类型 1:新增 其它:修改 </param>
        /// <returns></returns>
        public override bool SetStorageRelations(IDataBase db, RaldalinStorageRelations raldalinStorageRelations, string Type)
        {
            //如果仓库编码为空 直接返回False
            if (string.IsNullOrWhiteSpace(raldalinStorageRelations.EcShopStorageID)
                || raldalinStorageRelations.ErpStorageID < 1)
            {
                return false;
            }

            db.AddInParam("EcShopStorageID", raldalinStorageRelations.EcShopStorageID);
            db.AddInParam("EcShopStorageNo", raldalinStorageRelations.EcShopStorageNo);
            db.AddInParam("EcShopStorageName", raldalinStorageRelations.EcShopStorageName);
            db.AddInParam("ErpStorageID", raldalinStorageRelations.ErpStorageID);
            db.AddInParam("ErpStorageNo", raldalinStorageRelations.ErpStorageNo);
            db.AddInParam("ErpStorageName", raldalinStorageRelations.ErpStorageName);
            db.AddInParam("CreateTime", DateTime.Now);
            // The shop comes from the ShopID property of the storage relation.
            db.AddInParam("shopID", raldalinStorageRelations.ShopID);

            // Type "1" replaces the relation for this ERP storage and reads the new id from
            // RETURNING into the model. Any other value updates the shop-side fields of the row
            // keyed by ERP storage and shop, leaving ID unchanged.
            if (Type == "1")
            {
                string sql = "delete from RaldalinStorageRelations where shopID=@shopID and ErpStorageID=@ErpStorageID;";
                sql += @"INSERT INTO RaldalinStorageRelations
 (EcShopStorageID, EcShopStorageNo, EcShopStorageName, ErpStorageID, ErpStorageNo, ErpStorageName, CreateTime,shopID)
VALUES (@EcShopStorageID,@EcShopStorageNo,@EcShopStorageName,@ErpStorageID,@ErpStorageNo,@ErpStorageName,@CreateTime,@shopID)
RETURNING id;";
                raldalinStorageRelations.ID = db.GetInt32(sql);
            }
            else
            {
                string sql = @"update RaldalinStorageRelations set EcShopStorageID=@EcShopStorageID,EcShopStorageNo=@EcShopStorageNo,
EcShopStorageName=@EcShopStorageName,ErpStorageNo=@ErpStorageNo,ErpStorageName=@ErpStorageName 
where ErpStorageID=@ErpStorageID and shopID=@shopID";
                // The update's result is not checked. After the guard passes, the method returns
                // true for both branches.
                db.ExecSQL(sql);
            }
            return true;
        }

        /// <summary>
        /// 保存修改或是新增仓库失败信息
        /// </summary>
        /// <param name="Storage"></param>
        /// <param name="raldalinConfig"></param>
        /// <returns></returns>
        public override bool AddStorageFail(IDataBase db, RaldalinStorageRelations Storage, RaldalinConfig raldalinConfig)
        {
            // The earlier failure row for the same storage and shop is deleted first, so each
            // storage keeps at most one failure row. The other failure methods in this class
            // append instead.
            string sql = @"
                delete from RaldalinStorageFail where shopID=@ShopID and ErpStorageID=@ErpStorageID;
                INSERT INTO RaldalinStorageFail (ErpStorageID, ShopID, CreateTime, state, message) 
                           VALUES (@ErpStorageID,@ShopID,@CreateTime,@state,@message);";
            db.AddInParam("ErpStorageID", Storage.ErpStorageID);
            db.AddInParam("ShopID", raldalinConfig.shopID);
            db.AddInParam("CreateTime", DateTime.Now);
            // state is always written as "0" here; the model's state is not read.
            db.AddInParam("state", "0");
            db.AddInParam("message", Storage.message);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 删除仓库失败信息
        /// </summary>
        /// <param name="ErpStorageID"></param>
        /// <returns></returns>
        public override bool DeleteStorageFail(IDataBase db, string ErpStorageID, int shopID)
        {
            string sql = "delete from RaldalinStorageFail where ErpStorageID=@ErpStorageID and shopID=@shopID";
            // The ERP storage id is converted to an int before binding, so the match is on the
            // numeric value.
            db.AddInParam("ErpStorageID", ErpStorageID.ToInt32IfNullOrEmpty());
            db.AddInParam("shopID", shopID);
            return db.ExecSQL(sql);
        }
        #endregion

        #region 商品管理库存

        public override List<RaldalinStorageRelations> GetStoreage(IDataBase db, int shopId)
        {
            // The relation Id is not among the selected columns, so the ID of each returned
            // RaldalinStorageRelations keeps its default value.
            string sql = "select EcshopStorageID,EcShopStorageNO,EcShopStorageName,ErpStorageID,ErpStorageNO,ErpStorageName,CreateTime,ShopId from RaldalinStorageRelations where shopId=@shopID";
            db.AddInParam("shopID", shopId);
            return db.GetDataTable(sql).ToEntitiyList<RaldalinStorageRelations>();
        }

        /// <summary>
        /// 重置所有是否电商删除的仓库
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override bool ResetAllIsEcDeleteRaldalinStorageRelation(IDataBase db, int shopId)
        {
            // Only rows currently flagged 1 are touched, and they are all set back to 0 for the
            // shop.
            var sql = $"update RaldalinStorageRelations set IsEcDelete=0 where ShopId={shopId} and IsEcDelete=1;";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 逻辑删除库存关联信息中EcShopStorageId包含的门店信息
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override bool LogicDeleteRaldalinStorageRelationByEcShopStorageId(IDataBase db, int shopId, List<int> storageIdList)
        {
            // A null or empty list returns false before any SQL runs.
            if (storageIdList == null || !storageIdList.Any()) return false;

            var opRes = false;
            //移除无效id
            storageIdList.RemoveAll(i => i == 0);
            //对ID过滤
            storageIdList = storageIdList.Distinct().ToList();
            // A list that held only zeros also returns false, and in that case the flags are not
            // reset.
            if (!storageIdList.Any()) return false;
            //重置删除标记
            var skuStr = $"update RaldalinStorageRelations set IsEcDelete=0 where ShopId={shopId} and IsEcDelete=1;";
            db.ExecSQL(skuStr);

            // Fewer than 100 ids go into one UPDATE. Larger lists are split into IN lists of at
            // most 100 ids, each written as its own statement.
            if (storageIdList.Count < 100)
            {
                skuStr = $"update RaldalinStorageRelations set IsEcDelete=1 where ShopId={shopId} and EcShopStorageID in ({storageIdList.ToJoinSqlString()});";
                opRes = db.ExecSQL(skuStr);
            }
            else
            {
                StringBuilder tmpSb = new StringBuilder(1000);
                var pIndex = 1;
                var pSize = 100;
                // For example, 250 ids give pages 1 to 3 with 100, 100 and 50 ids. Page 4 is empty
                // and ends the loop, so three UPDATE statements are sent together in one ExecSQL
                // call.
                while (true)
                {
                    var batchIds = storageIdList.Skip((pIndex - 1) * pSize).Take(pSize)?.ToList();
                    if (batchIds == null || !batchIds.Any()) break;

                    tmpSb.Append($"update RaldalinStorageRelations set IsEcDelete=1 where ShopId={shopId} and EcShopStorageID in ({batchIds.ToJoinSqlString()});");
                    pIndex++;
                }
                // The returned value is the result of the batched update alone.
                opRes = db.ExecSQL(tmpSb.ToString());
            }

            return opRes;
        }


        public override List<int> GetAllEcShopStorageId(IDataBase db, int shopId)
        {
            // Duplicates are removed by the query, and ToIntList converts the single-column result
            // to integers.
            var sql = $@"select distinct EcShopStorageID from RaldalinStorageRelations where shopId={shopId};";
            var ids = db.GetDataTable(sql).ToIntList();
            return ids;
        }

        /// <summary>
        /// 新增库存信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="stock"></param>
        /// <param name="state"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public override bool AddRaldalinStock(IDataBase db, StockInfo stock, int state, string msg)
        {
            string ErpProductID = stock.ErpProductID;
            string ErpStorageID = stock.ErpStorageID;
            // Quantity arrives as text and is converted with ToDecimalIfNull when bound, as is the
            // ERP cost price.
            string Qty = stock.Qty;

            db.AddInParam("ErpProductID", ErpProductID);
            db.AddInParam("ErpStorageID", ErpStorageID.ToInt32IfNullOrEmpty());
            db.AddInParam("EcShopSkuID", stock.EcShopSkuID);
            db.AddInParam("Qty", Qty.ToDecimalIfNull());
            db.AddInParam("ShopID", stock.shopId);
            db.AddInParam("CreateTime", DateTime.Now);
            db.AddInParam("UpdateTime", DateTime.Now);
            db.AddInParam("state", state);
            db.AddInParam("msg", msg);
            db.AddInParam("RaldalinUpdateTime", stock.RaldalinUpdateTime);
            db.AddInParam("ErpCostPrice", stock.ErpCostPrice.ToDecimalIfNull());
            // Placeholder rows with sku '0' or NULL for the same product, storage and shop are
            // deleted first, then the row with this exact sku, and a single row is inserted. For
            // example, rows (P1, S2, NULL) and (P1, S2, 88) both disappear when stock for sku 88
            // is added, leaving one (P1, S2, 88) row.
            string sql = $@"delete from  RaldalinStock where ErpProductID=@ErpProductID and ErpStorageID=@ErpStorageID and (EcShopSkuID='0' or EcShopSkuID is null) and ShopID=@ShopID ;";
            sql += $@"delete from  RaldalinStock where ErpProductID=@ErpProductID and ErpStorageID=@ErpStorageID and EcShopSkuID=@EcShopSkuID and ShopID=@ShopID ;";
            sql += @"INSERT INTO RaldalinStock ( ErpProductID, ErpStorageID, EcShopSkuID, Qty, ShopID, CreateTime, UpdateTime,state,msg,RaldalinUpdateTime,ErpCostPrice) 
                                           VALUES (@ErpProductID, @ErpStorageID, @EcShopSkuID, @Qty, @ShopID, @CreateTime, @UpdateTime,@state,@msg,@RaldalinUpdateTime,@ErpCostPrice);";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 修改库存信息
        /// </summary>
        /// <param name="stock"></param>
        /// <returns></returns>
        public override bool UpdateRaldalinStock(IDataBase db, RaldalinStock stock, string Qty, int state, long RaldalinUpdateTime, string msg)
        {
            // The row is identified by stock.ID. Quantity, state, message and RaldalinUpdateTime
            // come from the separate arguments, while the cost price is taken from the stock
            // object.
            db.AddInParam("ID", stock.ID);
            db.AddInParam("Qty", Qty.ToDecimalIfNull());
            db.AddInParam("UpdateTime", DateTime.Now);
            db.AddInParam("RaldalinUpdateTime", RaldalinUpdateTime);
            db.AddInParam("state", state);
            db.AddInParam("msg", msg);
            db.AddInParam("ErpCostPrice", stock.ErpCostPrice.ToDecimalIfNull());

            //多个库存被汇总到一个库存时，这里需要删除没修改的那个
            string sql = @"delete from  RaldalinStock where 
                        ErpProductID=COALESCE((select ErpProductID from  RaldalinStock where Id=@ID limit 1),'-9999') 
                    and ErpStorageID=COALESCE((select ErpStorageID from  RaldalinStock where Id=@ID limit 1),-9999) 
                    and (EcShopSkuID='0' or EcShopSkuID is null)
                    and ShopID=(select ShopID from  RaldalinStock where Id=@ID limit 1)
                    and ID!=@ID;";
            // This removes any other row with the same shop, product, storage and sku as row @ID. After
            // this, only row @ID is left for that key when the update below runs.
            sql += @"delete from  RaldalinStock where 
                    ErpProductID=COALESCE((select ErpProductID from  RaldalinStock where Id=@ID limit 1),'-9999') 
                and ErpStorageID=COALESCE((select ErpStorageID from  RaldalinStock where Id=@ID limit 1),-9999) 
                and EcShopSkuID=COALESCE((select EcShopSkuID from  RaldalinStock where Id=@ID limit 1),'-9999') 
                and ShopID=(select ShopID from  RaldalinStock where Id=@ID limit 1)
                and ID!=@ID;";
            // Both deletes read their key values from row @ID and keep that row through ID!=@ID.
            // If no row has @ID, the ShopID subquery gives NULL and neither delete matches
            // anything. When row @ID has a NULL sku, the COALESCE turns it into '-9999' for the
            // second delete, and the first delete handles the NULL-sku duplicates instead.
            sql += "update RaldalinStock set Qty=@Qty,UpdateTime=@UpdateTime,RaldalinUpdateTime=@RaldalinUpdateTime,state=@state,msg=@msg,ErpCostPrice=@ErpCostPrice where ID=@ID;";

            return db.ExecSQL(sql);
        }

        #endregion

        #region 价格类型管理接口

        /// <summary>
        /// 删除价格类型关联信息
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public override bool ClosePriceRelations(IDataBase db, string ID)
        {
            // The row is found by ID alone, converted from text to int.
            db.AddInParam("ID", ID.ToInt32IfNullOrEmpty());
            string sql = "delete from RaldalinPriceRelations where ID=@ID";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 查询已经关联的价格类型
        /// </summary>
        /// <param name="EcshopPriceID"></param>
        /// <param name="shopID"></param>
        /// <returns></returns>
        public override string CheckEcShopPrice(IDataBase db, string EcshopPriceID, int shopID)
        {
            // The shop price id is converted to an int before binding, and the count comes back as
            // text.
            db.AddInParam("EcshopPriceID", EcshopPriceID.ToInt32IfNullOrEmpty());
            db.AddInParam("shopID", shopID);
            string sql = "select count(1) " +
                "from RaldalinPriceRelations where EcshopPriceID=@EcshopPriceID and shopID=@shopID";
            return db.GetString(sql);
        }

        /// <summary>
        /// 添加或更新业务单位关联价格类型
        /// </summary>
        /// <param name="raldalinPriceRelations"></param>
        /// <returns></returns>
        public override bool SetPriceRelations(IDataBase db, RaldalinPriceRelations raldalinPriceRelations)
        {
            db.AddInParam("ErpPriceID", raldalinPriceRelations.ErpPriceID);
            db.AddInParam("ErpPriceCode", raldalinPriceRelations.ErpPriceCode);
            db.AddInParam("ErpPriceOldName", raldalinPriceRelations.ErpPriceOldName);
            db.AddInParam("ErpPriceNewName", raldalinPriceRelations.ErpPriceNewName);
            db.AddInParam("EcshopPriceID", raldalinPriceRelations.EcshopPriceID);
            db.AddInParam("EcshopPriceName", raldalinPriceRelations.EcshopPriceName);
            db.AddInParam("CreateTime", DateTime.Now);
            db.AddInParam("shopID", raldalinPriceRelations.ShopID);
            // The delete keys on the ERP price code in the shop, so each code keeps one relation
            // after the insert. The shop price id is not part of the delete, so one shop price id
            // can stay linked to several ERP codes.
            string sql = "delete from RaldalinPriceRelations where shopID=@shopID and ErpPriceCode=@ErpPriceCode;";
            sql += @"INSERT INTO RaldalinPriceRelations
 (ErpPriceID, ErpPriceCode, ErpPriceOldName, ErpPriceNewName, EcshopPriceID, EcshopPriceName, CreateTime,shopID) 
VALUES (@ErpPriceID,@ErpPriceCode,@ErpPriceOldName,@ErpPriceNewName,@EcshopPriceID,@EcshopPriceName,@CreateTime,@shopID);";
            return db.ExecSQL(sql);
        }
        #endregion
    }
}
