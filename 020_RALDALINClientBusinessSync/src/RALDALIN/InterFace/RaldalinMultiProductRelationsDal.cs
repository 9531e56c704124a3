/*
 * Maintains links between shop SKUs and ERP products in RaldalinMultiProductRelations, scoped by
 * shop and dbInfoId. SetProductRelations replaces or updates a link, choosing by the Type flag and
 * the config's split mode. The CloseProductRelations overloads and DeleteRaldalinProduct remove
 * links. The read methods list links by SKU, page ERP products with optional filters, or find the
 * same ERP product number under another dbName. Each method binds named parameters on the passed
 * IDataBase before running its SQL.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
    public class RaldalinMultiProductRelationsDal
    {

        public virtual bool SetProductRelations(IDataBase db, RaldalinConfig cfg,RaldalinMultiProductRelations raldalinMultiProductRelations, string Type)
        {
            // Both shop IDs must be numbers of at least 1. Null or empty counts as 0 through the
            // default passed to ToInt32IfNullOrEmpty, so such links are refused before any
            // parameter is bound.
            if (raldalinMultiProductRelations.EcShopSkuID.ToInt32IfNullOrEmpty(0) < 1 || raldalinMultiProductRelations.EcShopProductID.ToInt32IfNullOrEmpty(0) < 1)
            {
                return false;
            }
            db.AddInParam("EcShopProductID", raldalinMultiProductRelations.EcShopProductID);
            db.AddInParam("EcShopSkuID", raldalinMultiProductRelations.EcShopSkuID);
            db.AddInParam("EcShopSkuNo", raldalinMultiProductRelations.EcShopSkuNo);
            db.AddInParam("EcShopSkuName", raldalinMultiProductRelations.EcShopSkuName);
            db.AddInParam("EcShopSpecification", raldalinMultiProductRelations.EcShopSpecification);

            db.AddInParam("ErpProductID", raldalinMultiProductRelations.ErpProductID);
            db.AddInParam("ErpProductNo", raldalinMultiProductRelations.ErpProductNo);
            db.AddInParam("ErpProductName", raldalinMultiProductRelations.ErpProductName);
            db.AddInParam("OwnerID", raldalinMultiProductRelations.OwnerID);
            db.AddInParam("OwnerNo", raldalinMultiProductRelations.OwnerNo);
            db.AddInParam("OwnerName", raldalinMultiProductRelations.OwnerName);

            db.AddInParam("CreateTime", DateTime.Now);
            db.AddInParam("UpdateTime", DateTime.Now);
            db.AddInParam("shopID", raldalinMultiProductRelations.shopId);
            db.AddInParam("RelationId", raldalinMultiProductRelations.RelationId);
            db.AddInParam("dbName", raldalinMultiProductRelations.dbName);
            db.AddInParam("dbInfoId", raldalinMultiProductRelations.dbInfoId);
            string sql;
            // Type "1" replaces a link by deleting and then inserting; any other value only
            // updates rows that already exist and inserts nothing.
            if (Type == "1")
            {
                // In SKU split mode, or for a multi-relation link, the old row is found by shop
                // SKU, so each SKU ends with one link. Otherwise it is found by ERP product and
                // dbInfoId, so each ERP product ends with one link per dbInfoId.
                if (raldalinMultiProductRelations.IsMutiRelation|| cfg.MultiBillSplitType == EnumMultiBillSplitType.按SKU)
                {
                    sql = "delete RaldalinMultiProductRelations where ShopID=@shopID and EcShopSkuID=@EcShopSkuID";
                }
                else
                {
                    sql = "delete RaldalinMultiProductRelations where ShopID=@shopID and ErpProductID=@ErpProductID and dbInfoId=@dbInfoId";
                }
                sql += ";";
                sql += @"INSERT INTO [RaldalinMultiProductRelations]
 (RelationId,dbName,dbInfoId,EcShopProductID,[EcShopSkuID], [EcShopSkuNo], [EcShopSkuName], [EcShopSpecification], [ErpProductID], [ErpProductNo], [ErpProductName], [CreateTime],UpdateTime,OwnerID,OwnerNo,OwnerName,shopID) 
VALUES (@RelationId,@dbName,@dbInfoId,@EcShopProductID,@EcShopSkuID,@EcShopSkuNo,@EcShopSkuName,@EcShopSpecification,@ErpProductID,@ErpProductNo,@ErpProductName,@CreateTime,@UpdateTime,@OwnerID,@OwnerNo,@OwnerName,@shopID);";
            }
            else
            {
                // ErpProductID and dbInfoId only locate rows and are never changed here. For a
                // multi-relation link the SKU joins the match; e.g. if ERP product 12 links SKUs
                // 40 and 41, an update for SKU 41 touches only that row.
                sql = @"update RaldalinMultiProductRelations set RelationId=@RelationId,dbName=@dbName,EcShopProductID=@EcShopProductID,EcShopSkuID=@EcShopSkuID,EcShopSkuNo=@EcShopSkuNo,EcShopSkuName=@EcShopSkuName,
                        EcShopSpecification=@EcShopSpecification,ErpProductNo=@ErpProductNo,ErpProductName=@ErpProductName,OwnerID=@OwnerID,UpdateTime=@UpdateTime,
                        OwnerNo=@OwnerNo,OwnerName=@OwnerName
                        where shopID=@shopID";
                if (raldalinMultiProductRelations.IsMutiRelation)
                {
                    sql += " and ErpProductID=@ErpProductID and dbInfoId=@dbInfoId and EcShopSkuID=@EcShopSkuID ";
                }
                else
                {
                    sql += " and ErpProductID=@ErpProductID and dbInfoId=@dbInfoId";
                }

            }
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Removes every link of one relation within one dbInfoId, across all shops.
        /// </summary>
        public virtual bool CloseProductRelations(IDataBase db, int dbInfoId,string relationId)
        {
            db.AddInParam("RelationId", relationId);
            db.AddInParam("dbInfoId", dbInfoId);
            string sql = "delete RaldalinMultiProductRelations where dbInfoId=@dbInfoId and RelationId=@RelationId";
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// Removes every link to one ERP product within one dbInfoId, whatever shop or relation it
        /// belongs to.
        /// </summary>
        public virtual bool CloseProductRelations(IDataBase db, string erpId,int dbId)
        {
            db.AddInParam("erpId", erpId);
            db.AddInParam("dbId", dbId);
            string sql = "delete RaldalinMultiProductRelations where ErpProductID=@erpId and dbInfoId=@dbId";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Gets one shop's links for the given shop SKU IDs, read from the same table parameter
        /// that addRaldalinParamTable fills.
        /// </summary>
        public List<RaldalinMultiProductRelations> getList(IDataBase db, int shopId, List<string> ecSkuId)
        {
            // The sub-select reads the column named by defaultParamFieldName from the table
            // parameter, so the query text does not grow with the number of SKU IDs.
            string sql = @"select * from  RaldalinMultiProductRelations

                             where ShopID=@shopID 

                             and EcShopSkuID in (select "
                             + RaldalinTableParamHelper.defaultParamFieldName
                                + " from " + RaldalinTableParamHelper.defaultParamNamePrefix + ")\r\n                                ";
            db.AddInParam("shopID", shopId);
            db.addRaldalinParamTable(ecSkuId);
            return db.GetEntityList<RaldalinMultiProductRelations>(sql);

        }
        public virtual bool DeleteRaldalinProduct(IDataBase db,int shopId)
        {
            // The int shopId is formatted directly into the SQL, and every link of that shop is
            // removed across all dbInfoIds.
            string sql = string.Format(@"
                delete from RaldalinMultiProductRelations where shopID={0};", shopId);

            return db.ExecSQL(sql);
        }
        public virtual PageResult<List<RaldalinProductRelations>> GetList(IDataBase db, QueryPageParam param,
        string ErpProductNo, string ErpProductName,
        int shopID)
        {
            // The inner query returns one row per link, so an ERP product linked to several SKUs
            // can appear more than once. Filters are appended first, and the query is then wrapped
            // as derived table y for AddSelect together with y.ErpProductID.
            string sql = string.Format(@"
                            select 
                               qp.ErpProductID,
                               qp.ErpProductNo,
                               qp.ErpProductName,
                                qp.dbName
                            from RaldalinMultiProductRelations qp 
                            where qp.shopID={0} ", shopID);
            // Blank filters are skipped, and non-blank ones match anywhere in the text; e.g. "AB"
            // is bound as %AB% and matches "XABY".
            if (!string.IsNullOrWhiteSpace(ErpProductNo))
            {
                sql += " and qp.ErpProductNo like @ErpProductNo";
                db.AddInParam("ErpProductNo", "%" + ErpProductNo + "%");
            }
            if (!string.IsNullOrWhiteSpace(ErpProductName))
            {
                sql += " and qp.ErpProductName like @ErpProductName";
                db.AddInParam("ErpProductName", "%" + ErpProductName + "%");
            }

            db.AddSelect("(" + sql + ") y", "y.ErpProductID");
            int pageCount;
            int rowCount = 0;
            // PageSize is set before GetResultToTable, which returns the requested page and
            // reports the totals through rowCount and pageCount.
            db.PageSize = param.pageSize;
            List<RaldalinProductRelations> list = db.GetResultToTable(param.pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
            return new PageResult<List<RaldalinProductRelations>>()
            {
                data = list,
                rowCount = rowCount,
                pageCount = pageCount,
                pageSize = param.pageSize,
            };
        }

        /// <summary>
        /// Looks in the same shop for a link with the same ERP product number but a dbName other
        /// than db.MultiDb's, and returns what GetEntity yields for that query.
        /// </summary>
        public virtual RaldalinMultiProductRelations ExistsOtherMultiSyncedAddProduct(IDataBase db, int shopId, RaldalinProductRelations unSyncProduct)
        {
            string sql = @"select * from RaldalinMultiProductRelations where shopId=@shopId and ErpProductNo=@ErpProductNo and dbName!=@dbName";
            db.AddInParam("shopId", shopId);
            db.AddInParam("ErpProductNo", unSyncProduct.ErpProductNo);
            db.AddInParam("dbName", db.MultiDb.dbName);
            return db.GetEntity<RaldalinMultiProductRelations>(sql);
        }
    }
}
