/*
 * Data access for the Raldalin sync tables: upload-order bill configs, uploaded in/out orders and
 * their items, a dashboard statistics query, and product mappings kept in RaldalinProductRelations
 * and its detail table RaldalinProductRelationsDetail. Each method binds named parameters on the
 * IDataBase it is given, builds SQL whose placeholders must match those names, and runs it through
 * that same object. An orderType of 2 selects the out-order table and any other value selects the
 * in-order table. SetProductRelations writes a mapping and then calls ClearStockPriceSql, which
 * deletes the stock and price records for that ERP product in the shop.
 */
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using System.Data;
using System.Collections.Generic;
using RALDALIN.Client.Model.QueryResult;
using System.Text;
using System;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
    /// <summary>
    /// 沟通对应数据库操作
    /// </summary>
    public abstract partial class RaldalinDal
    {
        ///<summary>
        ///获取相关条码映射信息
        ///</summary>
        public virtual List<RaldalinUpOrderBillConfig> GetRaldalinUpOrderBillConfigByOrderCode(IDataBase db, int shopId, string[] orderCode, int orderType = -1)
        {
            // The IN list holds one placeholder per order code, built by AddOrderCodeParams; for
            // example, codes {"A","B"} become "@OrderCode_0,@OrderCode_1", each bound to its code.
            string sql = "SELECT * from RaldalinUpOrderBillConfig WHERE ShopId=@shopId and OrderCode in (" + AddOrderCodeParams(db, orderCode) + ")";
            // Only a positive orderType narrows the query; the default -1 (or 0) returns configs
            // of every order type for the codes.
            if (orderType > 0)
            {
                sql += " and OrderType=@OrderType";
                db.AddInParam("OrderType", orderType);
            }
            db.AddInParam("shopId", shopId);
            DataTable dt = db.GetDataTable(sql);
            // A null table or a table with no rows gives an empty list instead of null, so callers
            // can iterate the result directly.
            if (dt != null && dt.Rows.Count > 0)
            {
                return dt.ToEntitiyList<RaldalinUpOrderBillConfig>();
            }
            else
                return new List<RaldalinUpOrderBillConfig>();
        }

        /// <summary>
        /// *新
        /// PDA
        /// </summary>
        public virtual List<RaldalinUpOrderBillConfig> GetRaldalinUpOrderBillConfig(IDataBase db, int userId, string[] orderCode, int orderType = -1)
        {
            // The shop is resolved as the ShopId of the first PDA-type RaldalinConfig row for the
            // user; if the user has no such row, the subquery yields NULL, ShopId=NULL matches
            // nothing, and an empty list is returned.
            string sql = $"SELECT * from RaldalinUpOrderBillConfig WHERE ShopId=(select top 1 ShopId from RaldalinConfig where userID=@userId and ecshopType={(int)Model.Enum.EnumShopType.PDA}) and OrderCode in (" + AddOrderCodeParams(db, orderCode) + ")";
            if (orderType > 0)
            {
                sql += " and OrderType=@OrderType";
                db.AddInParam("OrderType", orderType);
            }
            db.AddInParam("userId", userId);
            DataTable dt = db.GetDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                return dt.ToEntitiyList<RaldalinUpOrderBillConfig>();
            }
            else
                return new List<RaldalinUpOrderBillConfig>();
        }

        /// <summary>
        /// Binds each code as OrderCode_0 … OrderCode_{n-1} on db and returns the placeholders
        /// joined by commas. A null array throws on .Length before anything is bound.
        /// </summary>
        private static string AddOrderCodeParams(IDataBase db, string[] orderCode)
        {
            List<string> names = new List<string>();
            for (int i = 0; i < orderCode.Length; i++)
            {
                string key = $"OrderCode_{i}";
                db.AddInParam(key, orderCode[i]);
                names.Add("@" + key);
            }
            return string.Join(",", names);
        }

        /// <summary>
        /// 保存高级配置
        /// </summary>
        /// <param name="shopId"></param>
        /// <param name="id"></param>
        /// <param name="orderSetup"></param>
        /// <returns></returns>
        public virtual bool SetUpSeniorConfing(IDataBase db, int shopId, int id, UpOrderSetup orderSetup)
        {
            // Condition stores the whole UpOrderSetup as JSON, which GetUpOrderSetupByOrderCode
            // later parses back. CreateTime is overwritten with the current time on each save, and
            // the row must already exist because this is an update only.
            db.AddInParam("shopID", shopId);
            db.AddInParam("ID", id);
            db.AddInParam("Condition", orderSetup.GetJsonByObj());
            db.AddInParam("CreateTime", DateTime.Now);
            string sql = "update RaldalinUpOrderBillConfig set Condition=@Condition,CreateTime=@CreateTime where ShopId=@shopId and ID=@ID";
            return db.ExecSQL(sql);
        }


        public virtual UpOrderSetup GetUpOrderSetupByOrderCode(IDataBase db, int shopId, string orderCode, int orderType)
        {
            // Reads the saved JSON setup for one shop, order code and order type.
            string sql = $"SELECT Condition from RaldalinUpOrderBillConfig WHERE ShopId='{shopId}' and OrderCode=@OrderCode  and OrderType=@OrderType";
            db.AddInParam("OrderCode", orderCode);
            db.AddInParam("OrderType", orderType);
            string str = db.GetString(sql);
            // When no setup has been saved, a default UpOrderSetup is returned, so callers get an
            // object without parsing anything.
            if (str.IsNullOrEmpty())
            {
                return new UpOrderSetup();
            }
            else
            {
                return str.ParseFormJson<UpOrderSetup>();
            }

        }


        /// <summary>
        /// Finds an uploaded order whose CallBackOrderNo contains the WMS bill number anywhere. It
        /// returns the ERP new order number from the first row, or an empty string when nothing
        /// matches.
        /// </summary>
        public virtual string IsExitByWMSNumber(IDataBase db, string wmsBillNo, int shopId, int orderType)
        {
            string tabe = "[RaldalinUpInOrder]";
            if (orderType == 2)
            {
                tabe = "[RaldalinUpOutOrder]";
            }

            string sql = $"select CallBackErpNewOrderNo from {tabe} where CallBackOrderNo like @Number and ShopId={shopId};";


            db.ClearParam();
            // The number is wrapped as %number%, so "123" also matches "A1234".
            db.AddInParam("Number", "%" + wmsBillNo + "%");

            DataTable dt = db.GetDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                // A NULL CallBackErpNewOrderNo becomes "" through DBNull.ToString, which is the
                // same result as no match.
                return dt.Rows[0][0].ToString();
            }
            else
            {

                return "";
            }


        }

        /// <summary>
        /// 获取上传的单据
        /// </summary>
        /// <returns></returns>
        public virtual RaldalinUpOrderBase GetUploadOrder(IDataBase db, string erpOrderNo, int shopId, int vchType, int orderType)
        {
            string tabe = "[RaldalinUpInOrder]";
            if (orderType == 2)
            {
                tabe = "[RaldalinUpOutOrder]";
            }

            // One parameter is compared against both ErpOrderNo and ThirdOrderNo, so a third-party
            // number finds the order too. Rows with a negative IsSync are excluded, and vchType is
            // compared as quoted text with ErpOrderType.
            string sql = $"select top  1 * from {tabe} where (ErpOrderNo=@ErpOrderNo or ThirdOrderNo=@ErpOrderNo) and ShopId={shopId} and ErpOrderType='{vchType}'  and IsSync>=0";

            db.ClearParam();
            db.AddInParam("ErpOrderNo", erpOrderNo);
            return db.GetEntity<RaldalinUpOrderBase>(sql);
        }
        /// <summary>
        /// 获取上传的单据
        /// </summary>
        /// <returns></returns>
        public virtual List<RaldalinUpOrderBase> GetUploadOrderList(IDataBase db, string erpOrderNo, int shopId, int vchType, int orderType)
        {
            string tabe = "[RaldalinUpInOrder]";
            if (orderType == 2)
            {
                tabe = "[RaldalinUpOutOrder]";
            }

            // This is a prefix match rather than equality: with the trailing % added below,
            // "SO001" returns "SO001" as well as "SO001-2".
            string sql = $"select * from {tabe} where ErpOrderNo like @ErpOrderNo and ShopId={shopId} and ErpOrderType='{vchType}'  and IsSync>=0";

            db.ClearParam();
            db.AddInParam("ErpOrderNo", erpOrderNo+"%");
            return db.GetEntityList<RaldalinUpOrderBase>(sql);
        }
        /// <summary>
        /// 获取上传的单据明细
        /// </summary>
        /// <returns></returns>
        public virtual List<RaldalinUpOrderItem> GetRaldalinUpOrderItem(IDataBase db, int ShopId, string erpOrderNo, string erpOrderType)
        {
            db.AddInParam("ErpOrderNo", erpOrderNo);
            db.AddInParam("ErpOrderType", erpOrderType);
            // Items are keyed by shop, ERP order number and ERP order type. The type is passed as
            // a string here, while the order lookups take an int vchType.
            return db.GetEntityList<RaldalinUpOrderItem>($"select * from  RaldalinUpOrderItem where ShopId={ShopId} and ErpOrderNo=@ErpOrderNo and ErpOrderType=@ErpOrderType");

        }
        /// <summary>
        /// Computes five dashboard counts for a shop. Each runs in its own try block, so a failing
        /// query leaves only its field at the default and the others still run.
        /// </summary>
        public virtual WechatIndexStatisticsResult WechatIndexStatistics(IDataBase db, int shopId, string startTime, string endTime)
        {
            // These queries build placeholders with the prefix reported by db, instead of the
            // literal "@" used by the other methods.
            string prefix = db.GetParameterPrefix();
            // Only the order log and product fail tables are qualified with the space name from
            // FactoryQCTDB; the other three tables are queried unqualified.
            string spaceName = FactoryQCTDB.GetDBSpaceName(shopId.ToString()).QCTDBFullName;
            // endTime is parsed outside every try block, so an unparsable value throws out of the
            // method. One day is added and the result formatted as yyyy-MM-dd, and the queries use
            // "< end", so the whole end day is included. startTime is passed through as the raw
            // string.
            DateTime endTimeD = DateTime.Parse(endTime);
            endTimeD = endTimeD.AddDays(1);
            string endTimeN = endTimeD.ToString("yyyy-MM-dd");
            var result = new WechatIndexStatisticsResult();
            try
            {
                // Counts distinct orders that have at least one log row with status other than 1,
                // updated in the window.
                string sql = $@"select count(1) from (select distinct OrderId
                         from {spaceName}RALDALINOrderLog p
                          where status != 1 and shopId={shopId}
                        and updateTime >={prefix}startTime AND updateTime<{prefix}endTime ) as a";

                db.AddInParam("startTime", startTime);
                db.AddInParam("endTime", endTimeN);
                result.failBilLCount = db.GetInt32(sql);
            }
            catch (Exception)
            {

            }
            try
            {

                // This count has no time filter; it covers every failed-product row of the shop.
                string sql = $@"select count(1) from {spaceName}RaldalinProductFail  where  shopId={shopId}";
                result.failProductCount = db.GetInt32(sql);
            }
            catch (Exception)
            {

            }
            try
            {

                // Totals SharedSkuCount over extract orders created in the window, rather than
                // counting rows.
                string sql = $@"select sum(SharedSkuCount) from RaldalinExtractOrder where   shopId={shopId} and CreateTime >={prefix}startTime AND CreateTime<{prefix}endTime";

                db.AddInParam("startTime", startTime);
                db.AddInParam("endTime", endTimeN);
                result.sharedSkuRowCount = db.GetInt32(sql);
            }
            catch (Exception)
            {

            }
            try
            {

                // UNION merges the distinct ERP product numbers from the stock-share log and the
                // order-item-share log, so a product in both logs is counted once.
                string sql = $@"SELECT COUNT(1)
                        FROM (SELECT DISTINCT ErpProductNo
                              FROM RaldalinExtractStockShareLog
                              WHERE   shopId={shopId} and CreateTime >={prefix}startTime AND CreateTime<{prefix}endTime
                              UNION
                              SELECT DISTINCT ErpProductNo
                              FROM RaldalinExtractOrderItemShareLog
                              WHERE  shopId={shopId} and CreateTime >={prefix}startTime AND CreateTime<{prefix}endTime ) AS A";
                db.AddInParam("startTime", startTime);
                db.AddInParam("endTime", endTimeN);
                result.sharedProductCount = db.GetInt32(sql);
            }
            catch (Exception)
            {

            }
            try
            {

                // Counts extract stock rows of the shop updated in the window.
                string sql = $@"select count(1)
                            from RaldalinExtractStock
                            where  shopId={shopId} and updateTime >={prefix}startTime AND updateTime<{prefix}endTime ";

                db.AddInParam("startTime", startTime);
                db.AddInParam("endTime", endTimeN);
                result.sharedStockRowCount = db.GetInt32(sql);
            }
            catch (Exception)
            {

            }

            // Fields whose query failed keep their default values.
            return result;
        }
        /// <summary>
        /// 商品映射（新增，修改）
        /// </summary>
        /// <param name="raldalinProductRelations"></param>
        /// <returns></returns>
        public virtual bool SetProductRelations(IDataBase db, RaldalinProductRelations raldalinProductRelations, string Type)
        {
            // A blank platform SKU id writes nothing and returns false. Every other path returns
            // true, whatever the number of rows affected.
            if (string.IsNullOrWhiteSpace(raldalinProductRelations.EcShopSkuID))
            {
                return false;
            }
            // All parameters are bound up front for both branches. Price, CostPrice and MktPrice
            // are always written as 0.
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
            db.AddInParam("Price", 0);
            db.AddInParam("CostPrice", 0);
            db.AddInParam("MktPrice", 0);
            db.AddInParam("ErpColorIds", raldalinProductRelations.ErpColorIds);

            string deletSql;
            // Type "1" replaces the mapping by delete-then-insert; any other value updates the
            // existing row in place.
            if (Type == "1")
            {
                // With IsMutiRelation, only rows for this platform SKU are removed, so the ERP
                // product keeps its other SKU mappings. Otherwise, every row with the same ERP
                // product and color set is removed, leaving just the new one for that pair.
                if (raldalinProductRelations.IsMutiRelation)
                {
                    deletSql = "delete RaldalinProductRelations where ShopID=@shopID and EcShopSkuID=@EcShopSkuID;";
                }
                else
                {
                    deletSql = "delete RaldalinProductRelations where ShopID=@shopID and ErpProductID=@ErpProductID and ErpColorIds = @ErpColorIds;";
                }
                // The delete and insert run as one batch. OUTPUT INSERTED.ID returns the new
                // identity, which is written back to the entity's ID.
                deletSql += @"INSERT INTO [RaldalinProductRelations]
 (EcShopProductID,[EcShopSkuID], [EcShopSkuNo], [EcShopSkuName], [EcShopSpecification], [ErpProductID], [ErpProductNo], [ErpProductName], [CreateTime],UpdateTime,OwnerID,OwnerNo,OwnerName,shopID,Price,CostPrice,MktPrice,ErpColorIds) 
OUTPUT INSERTED.ID
VALUES (@EcShopProductID,@EcShopSkuID,@EcShopSkuNo,@EcShopSkuName,@EcShopSpecification,@ErpProductID,@ErpProductNo,@ErpProductName,@CreateTime,@UpdateTime,@OwnerID,@OwnerNo,@OwnerName,@shopID,@Price,@CostPrice,@MktPrice,@ErpColorIds);";
                raldalinProductRelations.ID = db.GetInt32(deletSql);
            }
            else
            {
                // The update leaves ErpProductID, shopID and CreateTime unchanged, because
                // ErpProductID and shopID identify the row and CreateTime keeps the original
                // creation time.
                deletSql = @"update RaldalinProductRelations set EcShopProductID=@EcShopProductID,EcShopSkuID=@EcShopSkuID,EcShopSkuNo=@EcShopSkuNo,EcShopSkuName=@EcShopSkuName,
                        EcShopSpecification=@EcShopSpecification,ErpProductNo=@ErpProductNo,ErpProductName=@ErpProductName,OwnerID=@OwnerID,UpdateTime=@UpdateTime,
                        OwnerNo=@OwnerNo,OwnerName=@OwnerName,Price=@Price,CostPrice=@CostPrice,MktPrice=@MktPrice,ErpColorIds=@ErpColorIds
                        where shopID=@shopID";
                // The row key mirrors the delete branch: the platform SKU for multi mappings, and
                // ErpColorIds for single ones.
                if (raldalinProductRelations.IsMutiRelation)
                {
                    deletSql += " and ErpProductID=@ErpProductID and EcShopSkuID=@EcShopSkuID";
                }
                else
                {
                    deletSql += " and ErpProductID=@ErpProductID and ErpColorIds = @ErpColorIds ";
                }
                db.ExecSQL(deletSql);
            }
            // On both paths, the stock and price records for the mapped ERP product are then
            // deleted for the shop.
            ClearStockPriceSql(db, raldalinProductRelations.shopID, raldalinProductRelations.ErpProductID);
            return true;
        }

        /// <summary>
        /// Passes the mapping and Type straight to SetProductRelations and returns its result.
        /// </summary>
        public virtual bool SetProductRelationsMulti(IDataBase db, RaldalinConfig cfg, RaldalinProductRelations raldalinProductRelations, string Type)
        {
            var result = false;
         
            result= SetProductRelations(db, raldalinProductRelations, Type);
            return result;
        }

        #region 清除库存和价格同步记录
        /// <summary>
        /// Removes the price, base price, price trace and stock rows of one ERP product in one
        /// shop, in one batch.
        /// </summary>
        public virtual void ClearStockPriceSql(IDataBase db, int shopid, string erpProductId)
        {
            // RaldalinProductPrice may not exist in every database, so its delete is guarded by an
            // existence check; the other three tables are expected to be there.
            string sql = @"IF EXISTS(SELECT * FROM   sysobjects WHERE  id = OBJECT_ID('[RaldalinProductPrice]') AND OBJECTPROPERTY(id, 'IsUserTable')= 1) 
                        begin
                        delete from RaldalinProductPrice where ErpProductId=@ErpProductID and shopId=@shopID
                        end;
                    delete RaldalinProductBasePrice where ErpProductID=@ErpProductID and ShopID=@shopID;
                    delete RaldalinPriceTrace where ErpProductID=@ErpProductID and ShopID=@shopID;
                    delete RaldalinStock where ErpProductID=@ErpProductID and ShopID=@shopID;";
            db.AddInParam("shopID", shopid);
            db.AddInParam("ErpProductID", erpProductId);
            db.ExecSQL(sql);
        }
        #endregion

        /// <summary>
        /// 删除商品映射
        /// </summary>
        /// <returns></returns>
        public virtual bool CloseProductRelations(IDataBase db, string ID)
        {
            // Deletes by row ID alone, with no shop filter and without touching detail rows.
            db.AddInParam("ID", ID);
            string deletSql = "delete RaldalinProductRelations where ID=@ID";
            return db.ExecSQL(deletSql);
        }
        /// <summary>
        /// 删除商品映射 双表
        /// </summary>
        /// <returns></returns>
        public virtual bool CloseProductRelationsSP(IDataBase db, string ID)
        {
            // Loads the mapping first to learn its shop, ERP product and owner, then deletes the
            // matching detail rows and the mapping itself. When no row has that ID, nothing is
            // deleted and true is returned.
            bool rs = true;
            string deletSql = @"select * from RaldalinProductRelations where ID=@ID";
            db.AddInParam("ID", ID);
            var sr = db.GetEntity<RaldalinProductRelations>(deletSql);
            if (sr != null)
            {
                // The Rel-prefixed names are distinct from the ID parameter bound above for the
                // lookup.
                db.AddInParam("RelShopId", sr.shopID);
                db.AddInParam("RelErpProductId", sr.ErpProductID);
                db.AddInParam("RelOwnerID", sr.OwnerID);
                db.AddInParam("RelID", sr.ID);
                deletSql = @"delete from RaldalinProductRelationsDetail where ShopId=@RelShopId and ErpProductId=@RelErpProductId and OwnerID=@RelOwnerID;
                         delete from RaldalinProductRelations where ID=@RelID";
                rs = db.ExecSQL(deletSql);
            }
            return rs;
        }
        /// <summary>
        /// 删除商品明细映射 双表
        /// </summary>
        /// <returns></returns>
        public virtual bool CloseProductRelationsDetailSP(IDataBase db, string detailID)
        {
            // Deletes a single detail row by its Id and leaves the main mapping in place.
            string deletSql = "delete from RaldalinProductRelationsDetail where Id=@Id";
            db.AddInParam("Id", detailID);
            return db.ExecSQL(deletSql);
        }
        /// <summary>
        /// 删除商品映射 按分组
        /// </summary>
        /// <returns></returns>
        public virtual bool CloseProductRelationsFz(IDataBase db, string ID)
        {
            db.AddInParam("ID", ID);
            // This also deletes from the detail table by ID, the same rows that
            // CloseProductRelationsDetailSP targets.
            string deletSql = "delete RaldalinProductRelationsDetail where ID=@ID";
            return db.ExecSQL(deletSql);
        }

        public virtual bool CloseProductRelationsBySkuId(IDataBase db, string EcShopSkuId, string shopId)
        {
            db.AddInParam("EcShopSkuId", EcShopSkuId);
            db.AddInParam("shopId", shopId);
            // Removes every mapping of the platform SKU in the shop; shopId arrives here as a
            // string.
            string deletSql = "delete RaldalinProductRelations where EcShopSkuId=@EcShopSkuId and shopId=@shopId";
            return db.ExecSQL(deletSql);
        }

        /// <summary>
        /// 查询商品映射关系
        /// </summary>
        /// <returns></returns>
        public virtual RaldalinProductRelations GetProductRelations(IDataBase db, string ID)
        {
            db.AddInParam("ID", ID);
            // Only the listed columns are read, so other properties of the returned entity keep
            // their defaults.
            string mapSql = "select Id,EcShopSkuID,EcShopSkuNo,EcShopSkuName,EcShopSpecification,OwnerID,OwnerNo,ErpProductID,ErpProductName,ErpProductNo,shopID  from  RaldalinProductRelations where ID=@ID";
            return db.GetEntity<RaldalinProductRelations>(mapSql);
        }

        public virtual List<RaldalinProductRelations> GetMutiProductRelations(IDataBase db, int shopId, string erpProductID)
        {
            // Returns every mapping row of the ERP product in the shop; a product mapped to
            // several SKUs yields several rows.
            string mapSql = @"select * from RaldalinProductRelations where ShopId=@ShopId and ErpProductID=@ErpProductID";
            db.AddInParam("ShopId", shopId);
            db.AddInParam("ErpProductID", erpProductID);
            return db.GetEntityList<RaldalinProductRelations>(mapSql);
        }


        public virtual QueryListResult<RaldalinProductRelations> GetMutiProductRelationsPageList(IDataBase db, QueryPageParam query)
        {
            // Optional filters are appended to the base query: erpProductId from dicWhere when it
            // is non-blank, and keyword as either an exact SKU number or a substring of the SKU
            // name.
            string sqlWhere = @"select * from RaldalinProductRelations where ShopId=@ShopId ";
            db.AddInParam("ShopId", query.shopId);
            if (query.dicWhere != null)
            {
                string erpProductId;
                if (query.dicWhere.TryGetValue("erpProductId", out erpProductId)&&!string.IsNullOrWhiteSpace(erpProductId))
                {
                    sqlWhere += " and ErpProductID=@ErpProductID";
                    db.AddInParam("ErpProductID", erpProductId);
                }
            }

            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                sqlWhere += " and( EcShopSkuNo=@keyword or EcShopSkuName like @keyword_like )";
                db.AddInParam("keyword", query.keyword);
                db.AddInParam("keyword_like", "%" + query.keyword + "%");
            }
            int pagecount = 0; int pagesize = 0;
            db.PageSize = query.pageSize;
            // The filtered query is wrapped as derived table y, and paging is keyed on y.Id.
            db.AddSelect("(" + sqlWhere + ") y", "y.Id");
            var dt = db.GetResultToTable(query.pageIndex, out pagecount, out pagesize);
            // The first out value of GetResultToTable goes into count and the second into
            // pagecount; pageindex and pagesize echo the request.
            return new QueryListResult<RaldalinProductRelations>()
            {
                list = dt.ToEntitiyList<RaldalinProductRelations>(),
                count = pagecount,
                pagecount = pagesize,
                pageindex = query.pageIndex,
                pagesize = query.pageSize
            };
        }

        /// <summary>
        /// 删除多主商品映射
        /// </summary>
        /// <param name="db"></param>
        /// <param name="erpProductIdList"></param>
        /// <returns></returns>
        public virtual bool DeleteProductRelations(IDataBase db, int shopId, List<string> erpProductIdList)
        {
            // Builds one placeholder per ERP product id, ErpProductID_0, ErpProductID_1 and so on,
            // and binds each to its id before the IN list is joined.
            List<string> erpProdouctIdStrList = new List<string>();
            for (int i = 0; i < erpProductIdList.Count; i++)
            {
                string key = $"ErpProductID_{i}";
                db.AddInParam($"ErpProductID_{i}", erpProductIdList[i]);
                erpProdouctIdStrList.Add("@"+key);
            }
            db.AddInParam("ShopId", shopId);
            string deleteSql = "delete RaldalinProductRelations where ShopID=@shopID and ErpProductID in(" + erpProdouctIdStrList.ToJoinSqlString() + ");";
            return db.ExecSQL(deleteSql);
        }

        public virtual List<string> GetMutiProductErpProductIdList(IDataBase db, int shopId)
        {            
            // Returns the ERP product ids that have more than one mapping row in the shop, which
            // are the multi-mapped products.
            string mapSql = "select ErpProductId from RaldalinProductRelations where ShopId=@ShopId group by ErpProductId having count(0) > 1";
            db.AddInParam("ShopId", shopId);
            return db.GetDataTable(mapSql).ToStringList("ErpProductId");
        }

        /// <summary>
        /// This overload reads RaldalinMultiProductRelations and returns an entity; the overload
        /// below reads RaldalinProductRelations and returns a raw DataRow.
        /// </summary>
        public virtual RaldalinMultiProductRelations CheckEcShopProduct(IDataBase db, RaldalinConfig cfg, string EcShopSkuID, string ownerID)
        {
            db.AddInParam("EcShopSkuID", EcShopSkuID);
            // OwnerID is an integer column, and PostgreSQL compares no integer with text.
            db.AddInParam("ownerID", ownerID.ToInt32IfNullOrEmpty());
            db.AddInParam("shopID", cfg.shopID);
            string sql = "select * from RaldalinMultiProductRelations where EcShopSkuID=@EcShopSkuID and ownerID=@ownerID and shopID=@shopID";
            return db.GetEntity<RaldalinMultiProductRelations>(sql);
        }

        public virtual DataRow CheckEcShopProduct(IDataBase db, string EcShopSkuID, string ownerID, int shopID)
        {
            db.AddInParam("EcShopSkuID", EcShopSkuID);
            db.AddInParam("ownerID", ownerID);
            db.AddInParam("shopID", shopID);
            // Looks up a mapping by platform SKU, owner and shop, returning just the SKU and ERP
            // product identity columns plus ID.
            string sql = "select EcShopSkuID,EcShopSkuNo,EcShopSkuName,ErpProductNo,ErpProductName,ID from RaldalinProductRelations where EcShopSkuID=@EcShopSkuID and ownerID=@ownerID and shopID=@shopID";
            return db.GetDataRow(sql);
        }

        public virtual DataRow CheckErpProduct(IDataBase db, string ErpPId, string ownerID, int shopID)
        {
            db.AddInParam("ErpPId", ErpPId);
            db.AddInParam("ownerID", ownerID);
            db.AddInParam("shopID", shopID);
            // The reverse lookup matches on the ERP product id instead of the platform SKU, under
            // the same owner and shop.
            string sql = "select EcShopSkuID,EcShopSkuNo,EcShopSkuName,ErpProductNo,ErpProductName,ID from RaldalinProductRelations where ErpProductID=@ErpPId and ownerID=@ownerID and shopID=@shopID";
            return db.GetDataRow(sql);
        }

        /// <summary>
        /// 双表-根据平台SkuId获取映射
        /// </summary>
        /// <param name="EcShopSkuID"></param>
        /// <param name="ownerID"></param>
        /// <param name="shopID"></param>
        /// <returns></returns>
        public virtual DataRow CheckEcShopProductSP(IDataBase db, string EcShopSkuID, string ownerID, int shopID)
        {
            db.AddInParam("shopID", shopID);
            db.AddInParam("EcShopSkuID", EcShopSkuID);
            db.AddInParam("ownerID", ownerID);
            // Reads the detail table and also returns the ErpKW id, code and name columns of the
            // mapping.
            string sql = @"select EcShopSkuID,EcShopSkuNo,EcShopSkuName,ErpProductNo,ErpProductName,ErpKWId,ErpKWCode,ErpKWName,ID from RaldalinProductRelationsDetail
                where EcShopSkuID=@EcShopSkuID and shopID=@shopID and ownerID=@ownerID ";
            return db.GetDataRow(sql);
        }
        /// <summary>
        /// 双表-根据ERP商品Id_ERP颜色Id_ERPSizeId获取映射关系
        /// </summary>
        /// <param name="ErpPId"></param>
        /// <param name="ownerID"></param>
        /// <param name="shopID"></param>
        /// <returns></returns>
        public virtual DataRow CheckErpProductFZ(IDataBase db, string ErpPId, string colorId, string sizeId, string ownerID, int shopID)
        {
            db.AddInParam("ErpPId", ErpPId);
            db.AddInParam("ownerID", ownerID);
            db.AddInParam("shopID", shopID);
            db.AddInParam("colorId", colorId);
            db.AddInParam("sizeId", sizeId);
            // Matches a detail row on ERP product, color and size together, and returns their
            // names alongside the SKU fields.
            string sql = @"select EcShopSkuID,EcShopSkuNo,EcShopSkuName,ErpProductNo,ErpProductName,ErpColorName,ErpSizeName,ID from RaldalinProductRelationsDetail
                where ErpProductID=@ErpPId and ErpColorId=@colorId and ErpSizeId=@sizeId and ownerID=@ownerID and shopID=@shopID";
            return db.GetDataRow(sql);
        }
        /// <summary>
        /// 双表-根据平台SKUID和OWNER获取映射关系
        /// </summary>
        /// <param name="EcShopSkuID"></param>
        /// <param name="ownerID"></param>
        /// <param name="shopID"></param>
        /// <returns></returns>
        public virtual DataRow CheckEcShopProductFz(IDataBase db, string EcShopSkuID, string ownerID, int shopID)
        {
            db.AddInParam("shopID", shopID);
            db.AddInParam("EcShopSkuID", EcShopSkuID);
            db.AddInParam("ownerID", ownerID);
            // Uses the same filter as CheckEcShopProductSP, but returns color and size names
            // instead of the ErpKW columns.
            string sql = @"select EcShopSkuID,EcShopSkuNo,EcShopSkuName,ErpProductNo,ErpProductName,ErpColorName,ErpSizeName,ID from RaldalinProductRelationsDetail
                where EcShopSkuID=@EcShopSkuID and shopID=@shopID and ownerID=@ownerID ";
            return db.GetDataRow(sql);
        }
        /// <summary>
        /// 双表-根据平台SKUID和OWNER获取映射关系
        /// </summary>
        /// <param name="ecShopSkuId"></param>
        /// <param name="ownerId"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public virtual DataRow CheckEcShopProductNormal(IDataBase db, int shopId, string ownerId, string ecShopSkuId)
        {
            db.AddInParam("shopID", shopId);
            db.AddInParam("EcShopSkuID", ecShopSkuId);
            db.AddInParam("ownerID", ownerId);
            // Uses the same filter again, returning only the SKU, ERP product and ID columns; note
            // that shopId comes first in this overload's parameter list.
            string sql = @"select EcShopSkuID,EcShopSkuNo,EcShopSkuName,ErpProductNo,ErpProductName,ID from RaldalinProductRelationsDetail
                where EcShopSkuID=@EcShopSkuID and shopID=@shopID and ownerID=@ownerID ";
            return db.GetDataRow(sql);
        }
    }

}
