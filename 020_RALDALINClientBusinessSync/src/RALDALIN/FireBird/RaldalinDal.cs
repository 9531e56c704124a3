/*
 * Reads and writes a shop's sync settings in a Firebird database: the RaldalinConfig row for the
 * shop and its keyword/value rows in RaldalinExtConfig. Each method binds named parameters on the
 * IDataBase it is given with AddInParam, then runs its SQL through that same object. SaveExtConfig
 * is the only method here that opens its own transaction, with a lookup followed by either an
 * insert or an update inside it. UpdateConfig writes every RaldalinConfig flag in one statement
 * keyed by shopID.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;

namespace RALDALIN.Client.Business.Sync.RALDALIN.FireBird
{

    public class RaldalinDal : InterFace.RaldalinDal
    {
        /// <summary>
        /// Returns an empty string both when the key is missing and when the check on RaldalinExtConfig
        /// finds nothing, so callers cannot tell the two apart.
        /// </summary>
        public override string TryGetRaldalinExtConfigValue(IDataBase db, int shopId, string key)
        {
            string strSql = "select FIRST 1 keyvalue from RaldalinExtConfig where shopId=@shopId and keyword=@KeyWord";
            // The existence check asks the Firebird system table RDB$RELATION_CONSTRAINTS for any
            // constraint on RALDALINEXTCONFIG, so a table that has no constraint at all is treated
            // as absent.
            string strSql2 = "SELECT  FIRST 1  1  FROM RDB$RELATION_CONSTRAINTS  WHERE RDB$RELATION_NAME = 'RALDALINEXTCONFIG'";
            // The check runs before either parameter is bound, and an empty result returns ""
            // without querying the config table.
            if (string.IsNullOrEmpty(db.GetString(strSql2)))
            {
                return "";
            }
            db.AddInParam("shopId", shopId);
            db.AddInParam("KeyWord", key);
            // With the table present, the first keyvalue for the shop and keyword is returned, and
            // FIRST 1 keeps a duplicated keyword from yielding more than one row.
            return db.GetString(strSql);
        }
        public override RaldalinConfig GetRaldalinConfig(IDataBase db, string shopID)
        {
            // A null db throws ArgumentNullException before any parameter is bound.
            if (db == null)
            {
                throw new ArgumentNullException("db");
            }

            db.AddInParam("shopID", shopID);
            string strsql = "select * from RaldalinConfig where shopID=@shopID";
            // ToEntity, using the inherited ColumnToOjbect mapping, turns the query result into
            // the single RaldalinConfig that is returned.
            RaldalinConfig cfg = db.GetDataTable(strsql).ToEntity<RaldalinConfig>(this.ColumnToOjbect);
            return cfg;

        }

        public override List<RaldalinExtConfig> GetRaldalinExtConfigList(IDataBase db, int shopId)
        {
            // The base result is passed through, with null replaced by an empty list so callers
            // can enumerate it without a null check.
            return base.GetRaldalinExtConfigList(db, shopId) ?? new List<RaldalinExtConfig>();
        }

        public override bool SaveExtConfig(IDataBase db, RaldalinExtConfig model)
        {
            // A null model or an empty KeyWord returns false without touching the database, since
            // KeyWord is part of the lookup key.
            if (model == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(model.KeyWord))
            {
                return false;
            }

            // A null KeyValue is stored as an empty string, and this runs before the reflection
            // step below so the bound value is "" rather than null.
            model.KeyValue = model.KeyValue == null ? "" : model.KeyValue;

            try
            {
                // The lookup and the write share one transaction, and an exception in either rolls
                // it back and returns false.
                db.BeginTransaction();
                string strQuerySql = @" SELECT * FROM RaldalinExtConfig WHERE ShopId=@shopId AND keyWord=@keyWord ";

                db.AddInParam("shopId", model.ShopId);
                db.AddInParam("keyWord", model.KeyWord);

                DataTable dt = db.GetDataTable(strQuerySql);



                // Every public property of the model is bound under its own name, so the @KeyWord,
                // @KeyValue, @KeyDesc and @ShopId placeholders below depend on RaldalinExtConfig
                // keeping those property names.
                model.GetType().GetProperties().ToList().ForEach(x =>
                {
                    db.AddInParam(x.Name, x.GetValue(model, null));
                });

                string strSave = "";
                // No row for this shop and keyword means insert, and one or more rows means an
                // update of the matching rows.
                if (dt.Rows.Count == 0)
                {
                    strSave = @" INSERT INTO RaldalinExtConfig(KEYWORD, KEYVALUE, KEYDESC, SHOPID) VALUES(@KeyWord,@KeyValue,@KeyDesc,@ShopId)";
                }
                else
                {
                    strSave = @" UPDATE RaldalinExtConfig SET KeyWord=@KeyWord,KeyValue=@KeyValue,KeyDesc=@KeyDesc,ShopId=@ShopId WHERE ShopId=@shopId AND keyWord=@keyWord";
                }

                bool result = db.ExecSQL(strSave);

                // The commit runs whatever ExecSQL returned, so a false result is still committed
                // and then returned as false.
                db.CommitTransaction();

                return result;

            }
            catch
            {
                db.RollbackTransaction();
                return false;
            }


        }


        public override bool UpdateConfig(IDataBase db, RaldalinConfig raldalinConfig)
        {
            // Every flag is written in one statement, with extCfg stored as the JSON from
            // GetJsonByObj, and any column added to this SQL also needs its AddInParam below.
            string strSql = @"UPDATE RaldalinConfig  set Erec = @Erec,Brec = @Brec,Krec = @Krec,Drec = @Drec,Srec = @Srec,
                              isSyncOrder=@isSyncOrder,isSyncOrderCallBack=@isSyncOrderCallBack,isSyncStock=@isSyncStock,extCfg=@extCfg,
                              isSyncProduct=@isSyncProduct,InitProduct=@InitProduct,InitStock=@InitStock,isSyncStorage=@isSyncStorage,
                              isSyncCustomer=@isSyncCustomer,IsUpgrade=@IsUpgrade,Authority=@Authority,isSyncUpdateProduct=@isSyncUpdateProduct,
                              isSyncDeleteProduct=@isSyncDeleteProduct,isSyncProductStatus=@isSyncProductStatus,isSyncUpdateStorage=@isSyncUpdateStorage,isSyncDeleteStorage=@isSyncDeleteStorage,
                              isSyncUpdateCustomer=@isSyncUpdateCustomer,isSyncDeleteCustomer=@isSyncDeleteCustomer,isSyncWaveOrder=@isSyncWaveOrder,isSyncBuy=@isSyncBuy,
                              isSyncSupplier=@isSyncSupplier,isSyncUpdateSupplier=@isSyncUpdateSupplier,isSyncDeleteSupplier=@isSyncDeleteSupplier,
                              isSyncEmployee=@isSyncEmployee,isSyncDeleteEmployee=@isSyncDeleteEmployee,isSyncUpdateEmployee=@isSyncUpdateEmployee,
                              PriceType=@PriceType,MktPriceType=@MktPriceType,CostPriceType=@CostPriceType,isSyncProductPrice=@isSyncProductPrice,
                              isSyncProductBasePrice=@isSyncProductBasePrice,orderState=@orderState
                           WHERE shopID = @shopID ";
            db.AddInParam("Erec", raldalinConfig.Erec);
            db.AddInParam("Brec", raldalinConfig.Brec);
            db.AddInParam("Krec", raldalinConfig.Krec);
            db.AddInParam("Drec", raldalinConfig.Drec);
            db.AddInParam("Srec", raldalinConfig.Srec);
            db.AddInParam("isSyncOrder", raldalinConfig.isSyncOrder);
            db.AddInParam("isSyncOrderCallBack", raldalinConfig.isSyncOrderCallBack);
            db.AddInParam("isSyncStock", raldalinConfig.isSyncStock);
            db.AddInParam("shopID", raldalinConfig.shopID);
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

            // Returns ExecSQL's result, and the shopID filter leaves rows for other shops
            // untouched.
            return db.ExecSQL(strSql);

        }
    }
}
