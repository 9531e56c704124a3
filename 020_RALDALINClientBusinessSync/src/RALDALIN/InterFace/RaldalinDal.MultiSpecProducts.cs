/*
 * Binds e-commerce shop SKUs to ERP products in two tables: a master table,
 * RaldalinProductRelations, with one row per ERP product, owner and shop, and a detail table,
 * RaldalinProductRelationsDetail, with one row per variant. It also refreshes the master row's
 * product data. SetMoreSpecProductNorm keys variants by ErpKWId and reports failures by logging
 * and rethrowing. SetMoreSpecProduct keys variants by colour and size and reports failures by
 * returning false. Both run inside one transaction on the caller's IDataBase, insert a master row
 * only when CheckErpProduct finds none, and then write the details. Each statement's parameters
 * are staged with AddInParam just before the ExecSQL or GetDataTable call that uses them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;


namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
    public abstract partial class RaldalinDal
    {
        #region 商品指定关系
        /// <summary>
        /// 新增商品对应关系(增加口味同步)
        /// </summary>
        /// <param name="product"></param>
        /// <returns></returns>
        public virtual bool SetMoreSpecProductNorm(IDataBase db, RaldalinProductRelations product,RaldalinConfig qctconfig)
        {
            // The transaction starts before the lookups, so the checks and every write share it.
            // Each path ends in either CommitTransaction or the RollbackTransaction in the catch
            // block.
            db.BeginTransaction();
            try
            {
                // 判断商城货品是否已经绑定
                var Exists1 = CheckEcShopProductNormal(db, qctconfig.shopID, product.OwnerID.ToString(), product.EcShopSkuID.ToString());
                // A non-null row means this shop SKU is already bound for this owner and shop.
                // Throwing aborts the whole binding, and the message names the ERP product taken
                // from the row's ErpProductName column.
                if (Exists1 != null)
                {
                    throw new Exception(string.Format("该商城货品已对应Erp商品：[{0}]", Exists1["ErpProductName"]));
                }
                //验证商品品是否已经绑定(主表)
                var Exists2 = CheckErpProduct(db, product.ErpProductID.ToString(), product.OwnerID.ToString(), qctconfig.shopID);
                // A master row is inserted only when none exists for this ERP product, owner and
                // shop. An existing master row is left as it is, and its ErpKWIds column is
                // rebuilt after the detail rows are written.
                if (Exists2 == null)
                {
                    #region 新增商品主对应关系表
                    // Unlike the colour/size insert in SetMoreSpecProduct, this master insert also
                    // stores ErpKWIds, a comma-joined list of variant value ids.
                    string sql1 = @"INSERT INTO [RaldalinProductRelations] ([EcShopSkuID], [EcShopSkuNo], [EcShopSkuName], [EcShopSpecification],
                                    [OwnerID], [OwnerNo], [OwnerName], [ErpProductID], [ErpProductNo], [ErpProductName], [CreateTime], [shopID], [EcShopProductID],
                                    [barCode], [unit], [bigUnit1], [UnitRate1], [bigUnit2], [UnitRate2], [bigUnit3], [UnitRate3], [MktPrice], [CostPrice], [Price],
                                    [UpdateTime], [state], [message],[ErpColorIds],[ErpSizeIds],[ErpKWIds]) 
                                                                              VALUES (@EcShopSkuID,@EcShopSkuNo,@EcShopSkuName,@EcShopSpecification,
                                    @OwnerID,@OwnerNo,@OwnerName,@ErpProductID,@ErpProductNo,@ErpProductName,@CreateTime,@shopID,@EcShopProductID,
                                    @barCode,@unit,@bigUnit1,@UnitRate1,@bigUnit2,@UnitRate2,@bigUnit3,@UnitRate3,@MktPrice,@CostPrice,@Price,
                                    @UpdateTime,@state,@message,@ErpColorIds,@ErpSizeIds,@ErpKWIds);";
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
                    db.AddInParam("CreateTime", DateTime.Now);
                    db.AddInParam("shopID", qctconfig.shopID);
                    db.AddInParam("EcShopProductID", product.EcShopProductID);
                    db.AddInParam("barCode", product.barCode);
                    // Unlike UpdateProductSuccess, unit goes through StringExtension.ToString with
                    // the extra arguments shown before it is bound.
                    db.AddInParam("unit", StringExtension.ToString(product.unit, "", "", 0));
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
                    db.AddInParam("ErpSizeIds", product.ErpSizeIds);
                    db.AddInParam("ErpColorIds", product.ErpColorIds);
                    // ErpKWIds collects the valId of every val in every sku attribute. When
                    // skuAttributes is null, the list stays empty and an empty string is stored.
                    List<string> ids = new List<string>();
                    if (product.skuAttributes != null)
                    {
                        foreach (RaldalinProductskuAttributes s in product.skuAttributes)
                        {
                            foreach (RaldalinProductskuAttributesVal v in s.vals)
                            {
                                ids.Add(v.valId);
                            }
                        }
                        // Duplicates are dropped and the ids are sorted numerically. For example,
                        // vals "12", "3", "12" become "3,12", not the text order "12,3". A valId
                        // that Convert.ToInt64 cannot parse throws, which triggers the rollback,
                        // logging and rethrow in the catch block.
                        ids = ids.Distinct().OrderBy(i => Convert.ToInt64(i)).ToList();
                    }
                    db.AddInParam("ErpKWIds", string.Join(",", ids));
                    if (!db.ExecSQL(sql1))
                    {
                        throw new Exception("新增云汇商品主表失败");
                    }
                    #endregion
                }
                #region 插入商品对应关系表
                // With null or empty items no detail work runs, and the transaction commits with
                // only the master row, if one was inserted.
                if (product.items != null && product.items.Count > 0)
                {
                    // This first pass deletes every existing detail row for each ErpKWId in items
                    // before any insert runs, so re-binding a flavour replaces its rows instead of
                    // adding to them. Because all deletes come first, two items sharing an ErpKWId
                    // are both inserted.
                    foreach (var item in product.items)
                    {
                        var del_sql = "delete from RaldalinProductRelationsDetail where ShopId=@shopId and ErpProductId=@ErpProductID and OwnerID=@OwnerID and ErpKWId=@ErpKWId";
                        db.AddInParam("shopId", product.shopID);
                        db.AddInParam("ErpProductID", product.ErpProductID);
                        db.AddInParam("OwnerID", product.OwnerID);
                        db.AddInParam("ErpKWId", item.ErpKWId);
                        // The delete's result is not checked, because deleting zero rows is the
                        // normal case for a new flavour.
                        db.ExecSQL(del_sql);
                    }
                    string sql2 = @"INSERT INTO [RaldalinProductRelationsDetail] ([EcShopSkuID], [EcShopSkuNo], [EcShopSkuName], [OwnerID], [OwnerNo],
                                    [OwnerName], [ErpProductID], [ErpProductNo], [ErpProductName], [ErpKWId], [ErpKWCode], [ErpKWName], 
                                    [CreateTime], [shopId],EcShopProductID) 
                                     VALUES (@EcShopSkuID,@EcShopSkuNo,@EcShopSkuName,@OwnerID,@OwnerNo,@OwnerName,@ErpProductID,@ErpProductNo,@ErpProductName,
                                      @ErpKWId,@ErpKWCode,@ErpKWName,@CreateTime,@shopId,@EcShopProductID);";
                    // Each item must carry a non-blank EcShopSkuID. A blank one throws, which
                    // undoes the deletes, the earlier detail inserts and the master insert.
                    foreach (var item in product.items)
                    {
                        if (string.IsNullOrWhiteSpace(item.EcShopSkuID))
                        {
                            throw new Exception("EcShopSkuID值非法");
                        }
                        db.AddInParam("EcShopSkuID", item.EcShopSkuID);
                        db.AddInParam("EcShopSkuNo", item.EcShopSkuNo);
                        db.AddInParam("EcShopSkuName", item.EcShopSkuName);
                        db.AddInParam("OwnerID", product.OwnerID);
                        db.AddInParam("OwnerNo", product.OwnerNo);
                        db.AddInParam("OwnerName", product.OwnerName);
                        db.AddInParam("ErpProductID", product.ErpProductID);
                        db.AddInParam("ErpProductNo", product.ErpProductNo);
                        db.AddInParam("ErpProductName", product.ErpProductName);
                        db.AddInParam("ErpKWId", item.ErpKWId);
                        db.AddInParam("ErpKWCode", item.ErpKWCode);
                        db.AddInParam("ErpKWName", item.ErpKWName);
                        db.AddInParam("CreateTime", DateTime.Now);
                        db.AddInParam("shopId", qctconfig.shopID);
                        db.AddInParam("EcShopProductID", item.EcShopProductID);
                        if (!db.ExecSQL(sql2))
                        {
                            throw new Exception("新增商品明细失败");
                        }
                    }
                    // This runs only when the master row already existed. A newly inserted master
                    // row already took its ErpKWIds from skuAttributes.
                    if (Exists2 != null)
                    {
                        #region 更新口味字段
                        // The shop, product and owner ids are written into the query text rather
                        // than passed as parameters. The query runs inside the same transaction,
                        // so it also sees the detail rows inserted just above.
                        var sql4 = string.Format("select ErpKWId from RaldalinProductRelationsDetail where ShopId={0} and ErpProductId={1} and OwnerID={2} order by ErpKWId", product.shopID, product.ErpProductID, product.OwnerID);
                        var ids = db.GetDataTable(sql4).ToStringList("ErpKWId", false);
                        // When no detail rows exist, the master row's ErpKWIds is left unchanged.
                        if (ids.Any())
                        {
                            var sql5 = "update RaldalinProductRelations set ErpKWIds=@ErpKWIds where ShopId=@shopId and ErpProductId=@ErpProductID and OwnerID=@OwnerID";
                            // The stored list follows the SQL ordering of ErpKWId from the query
                            // above, joined with commas.
                            db.AddInParam("ErpKWIds", string.Join(",", ids));
                            db.AddInParam("shopId", product.shopID);
                            db.AddInParam("ErpProductID", product.ErpProductID);
                            db.AddInParam("OwnerID", product.OwnerID);
                            if (!db.ExecSQL(sql5))
                            {
                                throw new Exception("更新口味字段失败");
                            }
                        }
                        #endregion
                    }
                }
                #endregion

                // The commit is reached only after the master row and all detail rows have been
                // written without an exception.
                db.CommitTransaction();
                return true;
            }
            catch (Exception ex)
            {
                // The rollback runs before logging, and the exception is then rethrown. Callers
                // therefore see failures as exceptions, unlike SetMoreSpecProduct, which returns
                // false.
                db.RollbackTransaction();
                ILog log = LogHelper.GetLogger();
                log.Caption = "=授权失败=";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.Error);
                throw ex;
            }
        }
    
        /// <summary>
        /// 新增一款多规格款色尺码商品对应关系
        /// </summary>
        /// <param name="product"></param>
        /// <returns></returns>
        public virtual bool SetMoreSpecProduct(IDataBase db, RaldalinProductRelations product, RaldalinConfig qctconfig)
        {
            // Colour/size variant of the binding. Every failure path rolls back and returns false,
            // nothing is logged, and any exception message is discarded.
            db.BeginTransaction();
            try
            {
                //验证商品品是否已经绑定(主表)
                var Exists1 = CheckErpProduct(db, product.ErpProductID.ToString(), product.OwnerID.ToString(), qctconfig.shopID);
                //验证明细是否已经重复绑定
                var Exists2 = CheckEcShopProductFz(db, product.EcShopSkuID.ToString(), product.OwnerID.ToString(),qctconfig.shopID);
                // Exists2 is checked first. A non-null result means this shop SKU is already
                // bound, so the method rolls back and returns false before any write. Exists1 is
                // used further down.
                if (Exists2 != null)
                {
                    db.RollbackTransaction();
                    return false;
                }
                #region 新增商品主对应关系表
                string sql1 = @"
             ---设置关系信息
            INSERT INTO [RaldalinProductRelations] ([EcShopSkuID], [EcShopSkuNo], [EcShopSkuName], [EcShopSpecification],
            [OwnerID], [OwnerNo], [OwnerName], [ErpProductID], [ErpProductNo], [ErpProductName], [CreateTime], [shopID], [EcShopProductID],
            [barCode], [unit], [bigUnit1], [UnitRate1], [bigUnit2], [UnitRate2], [bigUnit3], [UnitRate3], [MktPrice], [CostPrice], [Price],
            [UpdateTime], [state], [message],[ErpColorIds],[ErpSizeIds]) 
                                                      VALUES (@EcShopSkuID,@EcShopSkuNo,@EcShopSkuName,@EcShopSpecification,
            @OwnerID,@OwnerNo,@OwnerName,@ErpProductID,@ErpProductNo,@ErpProductName,@CreateTime,@shopID,@EcShopProductID,
            @barCode,@unit,@bigUnit1,@UnitRate1,@bigUnit2,@UnitRate2,@bigUnit3,@UnitRate3,@MktPrice,@CostPrice,@Price,
            @UpdateTime,@state,@message,@ErpColorIds,@ErpSizeIds);";
                // For a new master row, the EcShopSku id, number and name columns receive the ERP
                // product's id, number and name, not product.EcShopSkuID. This insert has no
                // ErpKWIds column.
                if (Exists1 == null)
                {
                    db.AddInParam("EcShopSkuID", product.ErpProductID);
                    db.AddInParam("EcShopSkuNo", product.ErpProductNo);
                    db.AddInParam("EcShopSkuName", product.ErpProductName);
                    db.AddInParam("EcShopSpecification", product.EcShopSpecification);
                    db.AddInParam("OwnerID", product.OwnerID);
                    db.AddInParam("OwnerNo", product.OwnerNo);
                    db.AddInParam("OwnerName", product.OwnerName);
                    db.AddInParam("ErpProductID", product.ErpProductID);
                    db.AddInParam("ErpProductNo", product.ErpProductNo);
                    db.AddInParam("ErpProductName", product.ErpProductName);
                    db.AddInParam("CreateTime", DateTime.Now);
                    db.AddInParam("shopID", qctconfig.shopID);
                    db.AddInParam("EcShopProductID", product.EcShopProductID);
                    db.AddInParam("barCode", product.barCode);
                    db.AddInParam("unit", StringExtension.ToString(product.unit, "", "", 0));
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
                    db.AddInParam("ErpSizeIds", product.ErpSizeIds);
                    db.AddInParam("ErpColorIds", product.ErpColorIds);
                }
                // The && short-circuits, so ExecSQL runs only when Exists1 is null, which is
                // exactly the case where the parameters above were staged. When a master row
                // exists, nothing is staged and the insert is skipped.
                if (Exists1 == null && !db.ExecSQL(sql1))
                {
                    db.RollbackTransaction();
                    return false;
                }
                #endregion

                #region 插入商品对应关系表
                // This batch runs once per item. The two deletes keep one detail row per shop,
                // colour, size and ERP product, and one per shop, shop SKU and shop product. Then
                // the new row is inserted. Finally the batch removes the stock row for that
                // variant and, only if a user table named RaldalinProductBasePrice exists, that
                // product's base price rows; the comment says this is so stock and base price are
                // written again.
                string sql2 = @"
                 -- 强制设置对应关系保证数据唯一
                    delete from RaldalinProductRelationsDetail where shopId=@shopId and ErpColorId=@ErpColorId and ErpSizeId=@ErpSizeId and ErpProductID=@ErpProductID;
                    delete from RaldalinProductRelationsDetail where shopId=@shopId and EcShopSkuID=@EcShopSkuID and EcShopProductID=@EcShopProductID;

                 --- 设置关系
                 INSERT INTO [RaldalinProductRelationsDetail] ([EcShopSkuID], [EcShopSkuNo], [EcShopSkuName], [OwnerID], [OwnerNo],
                [OwnerName], [ErpProductID], [ErpProductNo], [ErpProductName], [ErpColorId], [ErpColorCode], [ErpColorName], [ErpSizeId], 
                [ErpSizeCode], [ErpSizeName], [CreateTime], [shopId],EcShopProductID) 
                 VALUES (@EcShopSkuID,@EcShopSkuNo,@EcShopSkuName,@OwnerID,@OwnerNo,@OwnerName,@ErpProductID,@ErpProductNo,@ErpProductName,
                  @ErpColorId,@ErpColorCode,@ErpColorName,@ErpSizeId,@ErpSizeCode,@ErpSizeName,@CreateTime,@shopId,@EcShopProductID);

                 -- 保证库存重新触发同步、基础价格                         
                    delete from RaldalinStock where ShopID=@shopId and ErpSizeId=@ErpSizeId and ErpColorId=@ErpColorId and ErpProductID=@ErpProductID;
                    IF EXISTS(SELECT * FROM   sysobjects WHERE  id = OBJECT_ID('[RaldalinProductBasePrice]') AND OBJECTPROPERTY(id, 'IsUserTable')= 1) 
                    begin
                        delete from RaldalinProductBasePrice where ErpProductId=@ErpProductID and shopId=@shopID
                    end;
                    ";
                // With null or empty items the method still commits and returns true, keeping only
                // the master row, if one was inserted.
                if (product.items != null && product.items.Count > 0)
                {
                    foreach (var item in product.items)
                    {
                        // A blank EcShopSkuID rolls back everything done so far, including rows
                        // written for earlier items, and returns false.
                        if (string.IsNullOrWhiteSpace(item.EcShopSkuID))
                        {
                            db.RollbackTransaction();
                            return false;
                        }
                        db.AddInParam("EcShopSkuID", item.EcShopSkuID);
                        db.AddInParam("EcShopSkuNo", item.EcShopSkuNo);
                        db.AddInParam("EcShopSkuName", item.EcShopSkuName);
                        db.AddInParam("OwnerID", product.OwnerID);
                        db.AddInParam("OwnerNo", product.OwnerNo);
                        db.AddInParam("OwnerName", product.OwnerName);
                        db.AddInParam("ErpProductID", product.ErpProductID);
                        db.AddInParam("ErpProductNo", product.ErpProductNo);
                        db.AddInParam("ErpProductName", product.ErpProductName);
                        db.AddInParam("ErpColorId", item.ErpColorId);
                        db.AddInParam("ErpColorCode", item.ErpColorCode);
                        db.AddInParam("ErpColorName", item.ErpColorName);
                        db.AddInParam("ErpSizeId", item.ErpSizeId);
                        db.AddInParam("ErpSizeCode", item.ErpSizeCode);
                        db.AddInParam("ErpSizeName", item.ErpSizeName);
                        db.AddInParam("CreateTime", DateTime.Now);
                        db.AddInParam("shopId", qctconfig.shopID);
                        db.AddInParam("EcShopProductID", item.EcShopProductID);
                        // The second delete in sql2 means that if item B's shop SKU was bound
                        // earlier to a different colour/size, that older detail row is removed and
                        // B's row replaces it.
                        if (!db.ExecSQL(sql2))
                        {
                            db.RollbackTransaction();
                            return false;
                        }
                    }
                }
                #endregion

                // The commit happens only after every item's batch has succeeded.
                db.CommitTransaction();
                return true;
            }
            catch (Exception)
            {
                // Any exception, including one thrown by the check helpers, is rolled back and
                // reported only as false.
                db.RollbackTransaction();
                return false;
            }
        }
        #endregion

        #region 商品信息更新

        /// <summary>
        /// Overwrites the master row's product, unit, price, status and drug-registration fields
        /// for the configured shop and ERP product. It filters by shopID and ErpProductID only, not
        /// by OwnerID, and opens no transaction of its own. It returns whatever ExecSQL returns.
        /// </summary>
        public virtual bool UpdateProductSuccess(IDataBase db, RaldalinProductRelations product, RaldalinConfig qctconfig, string msg)
        {
            // The {0} placeholder receives either an empty string or the shop SKU number/name
            // assignments built below.
            string sql = @"UPDATE [RaldalinProductRelations] SET {0}
                [ErpProductNo]=@ErpProductNo, [ErpProductName]=@ErpProductName,
                [barCode]=@barCode, [unit]=@unit, [bigUnit1]=@bigUnit1, [UnitRate1]=@UnitRate1, [bigUnit2]=@bigUnit2, [UnitRate2]=@UnitRate2, [bigUnit3]=@bigUnit3,
                [UnitRate3]=@UnitRate3, [MktPrice]=@MktPrice, [CostPrice]=@CostPrice, [Price]=@Price, [UpdateTime]=@UpdateTime, [state]=@state, [message]=@message,
                [PackSpec]=@PackSpec,[Factory]=@Factory,[MedType]=@MedType,[GeneralName]=@GeneralName,[ApprovalNumber]=@ApprovalNumber,
                [ApprovalNumberExpire]=@ApprovalNumberExpire,[ExpireMonth]=@ExpireMonth,[GSPAttr]=@GSPAttr,[IsStop]=@IsStop,ProductUpdateTime=@ProductUpdateTime
                WHERE (shopID=@shopID and ErpProductID=@ErpProductID);";
            string s = "";
            // Only when msg is exactly "价格更新成功" (price updated successfully) are the shop SKU
            // number and name left untouched. Any other msg overwrites them with the ERP product
            // number and name. Their parameters are staged only when that clause is used.
            if (msg != "价格更新成功")
            {
                // The clause ends with a comma so it joins the assignment list that follows the
                // placeholder.
                s = "[EcShopSkuNo]=@EcShopSkuNo, [EcShopSkuName]=@EcShopSkuName,";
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
            // An expiry value that is null or empty, or whose ToString gives "0001-01-01
            // 00:00:00", is stored as an empty string. Any other value is stored as its ToString
            // text.
            db.AddInParam("ApprovalNumberExpire", product.ApprovalNumberExpire.IsNullOrEmpty() || product.ApprovalNumberExpire.ToString() == "0001-01-01 00:00:00" ? "" : product.ApprovalNumberExpire.ToString());
            db.AddInParam("ExpireMonth", product.ExpireMonth);
            db.AddInParam("GSPAttr", product.GSPAttr);
            db.AddInParam("IsStop", product.IsStop);
            db.AddInParam("ProductUpdateTime", product.ProductUpdateTime);
            // string.Format inserts s at {0}. The SQL text has no other braces, so the formatting
            // changes nothing else in the statement.
            return db.ExecSQL(string.Format(sql, s));
        }


        #endregion

 
    }
}
