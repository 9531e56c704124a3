/*
 * Reads and writes the links between e-commerce store customers and ERP customer records in the
 * RaldalinMultiCustomerRelations table. Each method first registers named parameters on the
 * IDataBase object it is given, then runs SQL that refers to them by @name. SetStoreRelationsMulti
 * removes any links that clash with a new link and then inserts it. ClearCustomerRelations deletes
 * links by relation id. The two lookups find links either by store id or by an ERP number held in
 * another database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;

namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
    public class RaldalinMultiCustomerRelationsDal
    {
        public virtual bool SetStoreRelationsMulti(IDataBase db,RaldalinConfig cfg,RaldalinMultiCustomerRelations qctmultiCustomerRelations, string Type)
        {
            // The store id is parsed as an integer, with 0 as the fallback for null or empty text,
            // so this flag is true when the id is unusable or below 1, such as "0" or "-3".
            var ecShopNoExists = qctmultiCustomerRelations.EcShopStoreID.ToInt32IfNullOrEmpty(0) < 1;
            var erpCustomerNoNotExists = string.IsNullOrWhiteSpace(qctmultiCustomerRelations.ErpBtypeID);
            // A link needs both a usable store id and a non-blank ERP id; otherwise false is
            // returned before any parameter is added or SQL is run.
            if (ecShopNoExists || erpCustomerNoNotExists)
            {
                return false;
            }

            db.AddInParam("RelationId", qctmultiCustomerRelations.RelationId);
            db.AddInParam("dbName", qctmultiCustomerRelations.dbName);
            db.AddInParam("dbInfoId", qctmultiCustomerRelations.dbInfoId);
            db.AddInParam("EcShopStoreID", qctmultiCustomerRelations.EcShopStoreID);
            db.AddInParam("EcShopStoreNo", qctmultiCustomerRelations.EcShopStoreNo);
            db.AddInParam("EcShopStoreName", qctmultiCustomerRelations.EcShopStoreName);
            db.AddInParam("ErpBtypeID", qctmultiCustomerRelations.ErpBtypeID);
            db.AddInParam("ErpBtypeNo", qctmultiCustomerRelations.ErpBtypeNo);
            db.AddInParam("ErpBtypeName", qctmultiCustomerRelations.ErpBtypeName);
            // Both timestamps take the local clock at call time, because the row is always newly
            // inserted after the delete below.
            db.AddInParam("CreateTime", DateTime.Now);
            db.AddInParam("updateTime", DateTime.Now);
            db.AddInParam("shopID", qctmultiCustomerRelations.shopId);
            //以公司为主，只能存在一个ErpBtypeID和EcshopNo的关系

            string sql =
@"delete from  [RaldalinMultiCustomerRelations] where (ErpBtypeID=@ErpBtypeID or EcShopStoreID=@EcShopStoreID) and shopID=@shopID and dbInfoId=@dbInfoId;";
            // The default delete removes any link sharing the ERP id or the store id within this
            // shopID and dbInfoId. In Both split mode the ERP id match stays limited to the same
            // dbInfoId, but a store id match is removed across every dbInfoId of the shop. In that
            // mode a store ends up linked to one ERP customer overall, while an ERP id can still
            // be linked once per database.
            if (cfg.MultiBillSplitType == EnumMultiBillSplitType.Both)
            {
                sql =
@"delete from  [RaldalinMultiCustomerRelations] where ((ErpBtypeID=@ErpBtypeID and dbInfoId=@dbInfoId) or EcShopStoreID=@EcShopStoreID) and shopID=@shopID;";
            }
            // The delete and the insert go to the database as one batch in a single ExecSQL call,
            // so clashing links are gone before the new row is written.
            sql +=
    @"INSERT INTO [RaldalinMultiCustomerRelations]
                    ([RelationId],[dbName],[dbInfoId],[EcShopStoreID], [EcShopStoreNo], [EcShopStoreName], [ErpBtypeID], [ErpBtypeNo], [ErpBtypeName], [CreateTime],[updateTime],[shopID]) 
                     VALUES (@RelationId,@dbName,@dbInfoId,@EcShopStoreID,@EcShopStoreNo,@EcShopStoreName,@ErpBtypeID,@ErpBtypeNo,@ErpBtypeName,@CreateTime,@updateTime,@shopID);";
            return db.ExecSQL(sql);

        }

        /// <summary>
        /// Removes every link with this relation id within the given dbInfoId.
        /// </summary>
        public virtual bool ClearCustomerRelations(IDataBase db,int dbInfoId, string relationId,int shopId)
        {
            db.AddInParam("RelationId", relationId);
            db.AddInParam("dbInfoId", dbInfoId);
            string sql = "delete RaldalinMultiCustomerRelations where RelationId=@RelationId and dbInfoId=@dbInfoId";
            return db.ExecSQL(sql);

        }



        /// <summary>
        /// 根据电商客户id获取对应关系列表
        /// </summary>
        public virtual List<RaldalinMultiCustomerRelations> getRelations(IDataBase db, string ecCustomerId,int shopId)
        {
            // Returns the links of one store customer within the shop, across all databases.
            string sql = @"select * from RaldalinMultiCustomerRelations where shopId=@shopId and EcShopStoreID=@EcShopStoreID";
            db.AddInParam("EcShopStoreID", ecCustomerId);
            db.AddInParam("shopId", shopId);
            return db.GetEntityList<RaldalinMultiCustomerRelations>(sql);

        }

        /// <summary>
        /// Looks for a link in this shop with the same ERP number that belongs to a database other
        /// than the one db is currently bound to (db.MultiDb.dbName); GetEntity yields a single row
        /// even when several match.
        /// </summary>
        public virtual RaldalinMultiCustomerRelations ExistsOtherMultiSyncedAddCustomer(IDataBase db, int shopId, RaldalinCustomerRelations unSyncCustomer)
        {
            string sql = "select * from RaldalinMultiCustomerRelations where shopId=@shopId and ErpBtypeNo=@ErpBtypeNo and dbName!=@dbName";
            db.AddInParam("shopId", shopId);
            db.AddInParam("ErpBtypeNo", unSyncCustomer.ErpBtypeNo);
            db.AddInParam("dbName", db.MultiDb.dbName);
            return db.GetEntity<RaldalinMultiCustomerRelations>(sql);
        }

    }
}
