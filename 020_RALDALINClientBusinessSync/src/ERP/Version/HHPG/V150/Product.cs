/*
 * Serves product synchronisation between an ERP product table (ptype) and an online shop's SKUs
 * for one ERP variant, using PostgreSQL syntax such as ::int casts, limit and temporary tables.
 * Relations between the two are kept in RaldalinProductRelations, and failed sync attempts are
 * kept in RaldalinProductFail, with the state column holding reason 1, 2 or 3. Query methods build
 * SQL text, add any parameters to the passed IDataBase, and then run a paged select or a direct
 * query on that same object. The paged path calls AddSelect, then sets PageSize, then calls
 * GetResultToTable. The product import method calls a stored procedure, reads its output
 * parameters, and clears them before running follow-up queries.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V150;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Model.MethodResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHPG.V150
{
    /// <summary>
    /// Overrides the base V150 Product class with SQL that fits this variant's schema. All shop
    /// scoping is done by formatting shopID or shopId straight into the SQL text, or through a
    /// named parameter where one is added.
    /// </summary>
    public class Product : ERP.Version.HH.V150.Product
    {
        #region 特殊查询重载
        //查询条件
        protected override string GetProductWhereByDicWhere(IDataBase db,Dictionary<string, string> dicWhere)
        {
            // With a null or empty dictionary nothing is added at all, including the isStop=0
            // filter that hides stopped products further down.
            if (dicWhere == null || !dicWhere.Any()) return string.Empty;
            // Declared up front because each is filled by a TryGetValue out parameter.
            string EcShopSkuNo = null, ErpProductId = null, RelationsType = null
                , EcShopState = null, ParID = null, OnlySibling = null, Standard = null, ModelType = null, isShowStop = null;
            StringBuilder strOutput = new StringBuilder();

            //商品编号\名称 % like %
            if (dicWhere.TryGetValue("EcShopSkuNo", out EcShopSkuNo) && !string.IsNullOrWhiteSpace(EcShopSkuNo))
            {
                // Wrapped in % on both sides, so "AB" matches any code or name containing AB, on
                // either the ERP side or the shop side.
                db.AddInParam("EcShopSkuNo", "%" + EcShopSkuNo + "%");
                strOutput.Append(" and (p.pusercode like @EcShopSkuNo or p.pfullname like @EcShopSkuNo or qp.EcShopSkuNo like @EcShopSkuNo or qp.EcShopSkuName like @EcShopSkuNo)");
            }

            //erpproductId 精确
            if (dicWhere.TryGetValue("ErpProductId", out ErpProductId) && !string.IsNullOrWhiteSpace(ErpProductId))
            {
                // Values that ToInt32IfNullOrEmpty cannot use fall back to 0, which is then
                // compared with p.prec.
                db.AddInParam("ErpProductId", ErpProductId.ToInt32IfNullOrEmpty(0));
                strOutput.Append(" and p.prec=@ErpProductId");
            }

            //Qct与Erp产品关系 1:已建立关系的商品 2:未建立关系的商品
            if (dicWhere.TryGetValue("RelationsType", out RelationsType) && !string.IsNullOrWhiteSpace(RelationsType))
            {
                // Values other than "1" and "2" add no clause, so every product matches whatever
                // its relation state.
                switch (RelationsType)
                {
                    case "1": //已关系
                        strOutput.Append(" and qp.ID is not null");
                        break;
                    case "2": //未关系
                        strOutput.Append(" and qp.ID is null");
                        break;
                }
            }

            //商城商品状态
            if (dicWhere.TryGetValue("EcShopState", out EcShopState) && !string.IsNullOrWhiteSpace(EcShopState))
            {
                // Only these three state keys filter anything; any other value is ignored.
                switch (EcShopState)
                {
                    case "IsSpec": //套装
                        strOutput.Append(" and qp.IsSpec > 0");
                        break;
                    case "IsStop": //标记为已失效的商品
                        strOutput.Append(" and p.isStop > 0");
                        break;
                    case "IsEcDelete": //标记为商城已删除的商品
                        strOutput.Append(" and qp.IsEcDelete > 0");
                        break;
                }
            }



            //父级ID ID前面位数
            if (dicWhere.TryGetValue("ParID", out ParID) && !string.IsNullOrWhiteSpace(ParID))
            {
                // ParID is always bound as a parameter. Only the clause chosen below decides
                // whether siblings or all descendants match.
                db.AddInParam("ParID", ParID);
                if (dicWhere.TryGetValue("OnlySibling", out OnlySibling) && !string.IsNullOrWhiteSpace(OnlySibling) && OnlySibling.ToBool())
                {
                    strOutput.Append(" and p.parid=@ParID");
                }
                else
                {
                    // Prefix match on the category path. For example, ParID "00001" gives
                    // left(p.parid,5)=@ParID, which matches "00001" and every deeper id such as
                    // "0000100002".
                    strOutput.Append(string.Format(" and left(p.parid,{0})=@ParID", ParID.Length));
                }
            }

            //规格
            if (dicWhere.TryGetValue("Standard", out Standard) && !string.IsNullOrWhiteSpace(Standard))
            {
                db.AddInParam("Standard", Standard);
                strOutput.Append(" and p.Standard=@Standard");
            }

            //型号
            if (dicWhere.TryGetValue("ModelType", out ModelType) && !string.IsNullOrWhiteSpace(ModelType))
            {
                // Bound under the name "Type" although the dictionary key is ModelType, so the SQL
                // must refer to @Type.
                db.AddInParam("Type", ModelType);
                strOutput.Append(" and p.Type=@Type");
            }

            //是否显示已失效商品
            if (!dicWhere.TryGetValue("isShowStop", out isShowStop) || string.IsNullOrWhiteSpace(isShowStop) || !isShowStop.ToBool())
            {
                strOutput.Append(" and p.isStop=0"); // isStop=0隐藏已失效的商品
            }

            return strOutput.ToString();
        }

        /// <summary>
        /// Paged list of ERP leaf products, those with p.psonnum=0 and not deleted, left-joined to
        /// this shop's relation rows, so products without a relation come back with null qp fields.
        /// The filter clauses are appended after the fixed conditions. The union of all that is
        /// wrapped as derived table y, with y.ErpProductID passed to AddSelect as the key column.
        /// Total rows and pages are written back onto the query object.
        /// </summary>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, global::RALDALIN.Client.Model.QueryParam.QueryPageParam query)
        {
            string joinWhere = GetProductWhereByDicWhere(db, query.dicWhere);
            var sql = string.Format(@"select
                                qp.ID,
                                qp.EcShopProductID,
                                qp.EcShopSkuID,
                                qp.EcShopSkuNo,
                                qp.EcShopSkuName,
                                qp.EcShopSpecification,
                                p.prec as ErpProductID,
                                p.pusercode as ErpProductNo,
                                p.pfullname as ErpProductName,
                                p.isStop as IsStop,
                                qp.CreateTime,
                                qp.OwnerID,
                                qp.OwnerNo,
                                qp.OwnerName,
                                qp.IsSpec,
                                qp.IsEcDelete,
                                p.Standard as package,
                                p.Type as modelType,
                                (SELECT BarCode FROM xw_PtypeBarCode where UnitID=0 and PTypeId=p.ptypeid limit 1) as barCode
                            from ptype p 
                            LEFT JOIN RaldalinProductRelations qp on p.prec=qp.ErpProductID::int and shopID={0}
                            where p.deleted=0 and p.psonnum=0 {1}", query.shopId, joinWhere);

            // The whole select becomes a subquery aliased y, so the paging wrapper sees a plain
            // row set with the column aliases above.
            db.AddSelect(("(" + sql + ")y"), "y.ErpProductID");
            db.PageSize = query.pageSize;
            int pageCount, rowCount;
            DataTable dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            return dt.ToEntitiyList<RaldalinProductRelations>();
        }
        #endregion
        #region 增删改操作

        /// <summary>
        /// 获取能导入ERP的商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpProductNo"></param>
        /// <param name="ErpProductName"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetProductCan(IDataBase db, string ErpProductNo, string ErpProductName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Lists ERP products that already have a relation row. p.prec is not null drops
            // relation rows whose ERP product is missing or whose row fails the join condition.
            string sql = string.Format(@"select 
                            p.prec as ErpProductID,p.pusercode as ErpProductNo,p.pfullname as ErpProductName
                            from RaldalinProductRelations qp
                            LEFT JOIN ptype p on p.prec=qp.ErpProductID::int and qp.shopID={0}
                            where p.prec is not null ", shopID);
            if (!string.IsNullOrWhiteSpace(ErpProductNo))
            {
                // Code filter is a prefix match ("AB%"), while the name filter below matches
                // anywhere in the name.
                db.AddInParam("pusercode", ErpProductNo + "%");
                sql += " and p.pusercode like @pusercode";
            }

            if (!string.IsNullOrWhiteSpace(ErpProductName))
            {
                db.AddInParam("pfullname", "%" + ErpProductName + "%");
                sql += " and p.pfullname like @pfullname";
            }
            db.AddSelect(("(" + sql + ") y"), "y.ErpProductID");

            db.PageSize = pageSize;
            int outRowCount;
            // The page count is read into a local that is then not used. Only the total row count
            // goes back to the caller.
            return db.GetResultToTable(pageCurrent, out rowCount, out outRowCount).ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// Builds one SQL text that joins, with union ALL, a block per reason digit found in
        /// ReasonType. Each block returns the same five columns: id, code, name, Reason and
        /// message. For example, "13" or "1,3" yields the reason 1 and reason 3 blocks. Digits with
        /// no block below add nothing, and an empty result string means no reason matched. Filter
        /// parameters are added to db whether or not any block uses them.
        /// </summary>
        public string GetProductCanNotSQL(IDataBase db, int shopID, string ErpProductNo, string ErpProductName, string ReasonType, bool isPart = false)
        {
            StringBuilder pWhere = new StringBuilder(2000);
            StringBuilder qpWhere = new StringBuilder(2000);
            if (!string.IsNullOrWhiteSpace(ErpProductNo))
            {
                // Prefix match on the code. The same parameter is used by pWhere for ERP-side
                // blocks and by qpWhere for blocks that read names from the relation table.
                db.AddInParam("usercode", ErpProductNo + "%");
                pWhere.Append(" and p.pusercode like @usercode");
                qpWhere.Append(" and qp.ErpProductNo like @usercode");
            }

            if (!string.IsNullOrWhiteSpace(ErpProductName))
            {
                db.AddInParam("fullname", "%" + ErpProductName + "%");
                pWhere.Append(" and p.pfullname like @fullname");
                qpWhere.Append(" and qp.ErpProductName like @fullname");
            }

            StringBuilder strOutPut = new StringBuilder(8000);
            //1 未建立关系：ERP正常商品并且未在QCT建立对应关系的商品
            //2 ERP商品信息和QCT商品信息不一致
            //3 ERP已经删除商品并且QCT已经建立对应关系的商品
            //4 商品编号重复
            //6 新增商品失败
            //7：商品同步至商城失败
            //8 商品下架失败
            // 商品编号重复的不能下载

            if (ReasonType.IndexOf('1') > -1)
            {
                // Reason 1 (new). Active leaf products with no relation for this shop and no
                // reason-1 failure row. Products whose pusercode occurs more than once among
                // active leaves are excluded, so duplicates never appear here.
                strOutPut.Append(string.Format(@"
                            select p.prec as ErpProductID,p.pusercode as ErpProductNo,p.pfullname as ErpProductName,1 as Reason,'新增' as message
                            from ptype p 
                            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID::int=p.prec and qp.shopID={0}
                            left join RaldalinProductFail qpf on qpf.ErpProductID::int=p.prec and qpf.shopID={1} and qpf.state='1'
                            where p.deleted=0 and p.psonnum=0 and p.isStop=0 and qp.ErpProductID is NULL  and qpf.ErpProductID is null
                            and not exists(select 1 from (
                                        select pusercode from ptype 
                                        where deleted=0 and psonnum=0
                                        GROUP BY pusercode HAVING COUNT(*)>1
                            ) p1 where p1.pusercode=p.puserCode)
                            {2}
                        ", shopID, shopID, pWhere));
                // Limits reason 1 to products whose ptypeid is selected in qctproductSelect for
                // this shop, or whose category path starts with a selected id, matched by prefix
                // on ParId.
                if (isPart)
                {
                    strOutPut.Append(@" and exists(
                                         select ID from qctproductSelect where 
                                            (erpProductId = p.ptypeid or erpProductId = LEFT(p.ParId, length(erpProductId)) ) 
                                            and shopId =" + shopID + @"
                                        ) ");
                }
            }
            // Reason 2 (changed). Related products not flagged as deleted in the shop, with no
            // reason-2 failure, whose ptype updateTag differs from the ProductUpdateTime stored at
            // last sync.
            if (ReasonType.IndexOf('2') > -1)
            {
                // union ALL is only inserted between blocks, so the text never starts with it.
                if (strOutPut.Length > 0) strOutPut.Append(" union ALL ");
                strOutPut.Append(string.Format(@"
                        select p.prec as ErpProductID,p.pusercode as ErpProductNo,p.pfullname as ErpProductName,2 as Reason,'修改' as message
	                        from ptype p 
	                        LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID::int=p.prec and qp.shopID={0}
	                        left join RaldalinProductFail qpf on qpf.ErpProductID::int=p.prec and qpf.shopID={1} and qpf.state='2' 
	                        where p.deleted=0 and p.psonnum=0 and p.isStop=0  and qp.ErpProductID is not NULL  and qpf.ErpProductID is null
							and qp.IsEcDelete=0
	                        and p.updateTag<>qp.ProductUpdateTime
                            and not exists(select 1 from (
                                        select pusercode from ptype 
                                        where deleted=0 and psonnum=0
                                        GROUP BY pusercode HAVING COUNT(*)>1
                            ) p1 where p1.pusercode=p.puserCode)
                            {2}
                            ", shopID, shopID, pWhere));
            }
            // Reason 3 (deleted). Relation rows for this shop whose ERP product is gone or marked
            // deleted, with no reason-3 failure. When the product row is missing, p.puserCode is
            // null, so the duplicate-code check cannot exclude it.
            if (ReasonType.IndexOf('3') > -1)
            {
                if (strOutPut.Length > 0) strOutPut.Append(" union ALL ");
                strOutPut.Append(string.Format(@"
                        select qp.ErpProductID::int,qp.ErpProductNo,qp.ErpProductName,3 as Reason,'删除' as message
	                        from RaldalinProductRelations qp 
	                        LEFT JOIN ptype p on qp.ErpProductID::int=p.prec and qp.shopID={0}
	                        left join raldalinProductFail qpf on qpf.ErpProductID=qp.ErpproductID and qpf.shopID={1} and qpf.state='3'
	                        where (p.prec is NULL or p.deleted=1) and qpf.ErpProductID is null and qp.shopID={2}
                            and not exists(select 1 from (
                                        select pusercode from ptype 
                                        where deleted=0 and psonnum=0
                                        GROUP BY pusercode HAVING COUNT(*)>1
                            ) p1 where p1.pusercode=p.puserCode)
                            {3}
                            ", shopID, shopID, shopID, pWhere));
            }
            // Reason 4 (duplicate code). One row per pUserCode shared by more than one active
            // leaf. The id and name come from an arbitrary one of those products (limit 1 with no
            // order).
            if (ReasonType.IndexOf('4') > -1)
            {
                if (strOutPut.Length > 0) strOutPut.Append(" union ALL ");
                strOutPut.Append(string.Format(@" 
                            select (select p1.prec from ptype p1 where p1.pUserCode=p.pUserCode limit 1) as ErpProductID,
	                        p.pUserCode as ErpProductNo,
	                        (select p1.pfullname from ptype p1 where p1.pUserCode=p.pUserCode limit 1) as ErpProductName,
	                        4 as Reason,'编号重复' as message
	                        from ptype p 
	                        where p.deleted=0 and p.psonnum=0 
	                        {0}
	                        GROUP BY p.pUserCode HAVING count(1)>1
                ", pWhere));
            }
            // Reason 6 lists recorded failures to add a product (fail state 1), with the stored
            // failure message instead of a fixed label.
            if (ReasonType.IndexOf('6') > -1)
            {
                if (strOutPut.Length > 0) strOutPut.Append(" union ALL ");
                strOutPut.Append(string.Format(@"
                            select p.prec as ErpProductID,p.pUserCode as ErpProductNo, p.pFullName as ErpProductName,6 as Reason ,qpf.message 
	                        from RaldalinProductFail qpf
	                        LEFT JOIN ptype p on p.prec=qpf.ErpProductID::int 
	                        where qpf.ShopID={0} and qpf.state='1'
	                        {1}
                ", shopID, pWhere));
            }
            // Reason 7 lists failures to push an update (fail state 2), restricted to products
            // still active in ptype.
            if (ReasonType.IndexOf('7') > -1)
            {
                if (strOutPut.Length > 0) strOutPut.Append(" union ALL ");
                strOutPut.Append(string.Format(@"
                            select p.prec as ErpProductID,p.pUserCode as ErpProductNo, p.pFullName as ErpProductName,7 as Reason ,qpf.message 
	                        from RaldalinProductFail qpf
	                        LEFT JOIN ptype p on p.prec=qpf.ErpProductID::int 
	                        where 
							p.deleted=0 and p.psonnum=0 and 
							qpf.ShopID={0} and qpf.state='2'
	                        {1}
                ", shopID, pWhere));
            }
            // Reason 8 lists delete failures (fail state 3). Code and name come from the relation
            // row, which is why qpWhere is used instead of pWhere.
            if (ReasonType.IndexOf('8') > -1)
            {
                if (strOutPut.Length > 0) strOutPut.Append(" union ALL ");
                strOutPut.Append(string.Format(@"
                            select qp.ErpProductID::int,qp.ErpProductNo,qp.ErpProductName,8 as Reason ,qpf.message 
	                        from RaldalinProductFail qpf
	                        LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=qpf.ErpProductID and qp.shopID={0}
	                        where qpf.ShopID={1} and qpf.state='3'
	                        {2}
                ", shopID, shopID, qpWhere));
            }
            return strOutPut.ToString();
        }

        /// <summary>
        /// 获取能否不能导入的产品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinConfig"></param>
        /// <param name="ErpProductNo"></param>
        /// <param name="ErpProductName"></param>
        /// <param name="ReasonType"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinProductRelations> lst = new List<RaldalinProductRelations>();
            int outRowCount = 0; rowCount = 0;
            db.PageSize = pageSize;
            // isPart is left at false here, so the qctproductSelect restriction on reason 1 is
            // never applied through this method.
            string sql = GetProductCanNotSQL(db, shopID, ErpProductNo, ErpProductName, ReasonType);
            if (string.IsNullOrWhiteSpace(sql)) { return lst; }
            db.AddSelect(("(" + sql + ") y"), "y.ErpProductID");
            lst = db.GetResultToTable(pageCurrent, out rowCount, out outRowCount).ToEntitiyList<RaldalinProductRelations>();
            return lst;
        }

        /// <summary>
        /// Builds a three-statement script: create a temporary table of candidate products, select
        /// them with prices, units and barcodes, then drop the table. uploadType 0 picks unrelated
        /// products, and 2 picks unrelated products in selected categories; both use reason "1".
        /// Any other value picks changed related products under reason "2". At most top rows are
        /// taken, ordered by prec.
        /// </summary>
        public string GetUnSyncProductSQL(IDataBase db, RaldalinConfig cfg, int uploadType, int top)
        {
            StringBuilder strOutput = new StringBuilder(8000);
            StringBuilder strWhere = new StringBuilder(2000);
            // Reason doubles as the RaldalinProductFail state to exclude and as the Reason column
            // returned, so failed items of the same kind are skipped.
            string reason = "1";
            if (uploadType == 0) //上传新增 在ptype，不在 qp
            {
                strWhere.Append(@" and qp.ErpProductID is NULL 
                                    and qpf.ErpProductID is null
                ");
            }
            else if (uploadType == 2)
            {
                strWhere.Append(string.Format(@" and qp.ErpProductID is NULL  
			                    and qpf.ErpProductID is null
			                    and exists(
								                select ID from qctproductSelect where ( erpProductId=p.ptypeid or erpProductId=LEFT(p.ParId,length(erpProductId)) ) and shopId={0}
				                )
                ", cfg.shopID));
            }
            else
            {
                reason = "2";
                strWhere.Append(@" and qp.ErpProductID is not NULL  
                                    and qpf.ErpProductID is null
                                    and qp.IsEcDelete=0
                                    and p.updateTag<>qp.ProductUpdateTime
                ");//更新修改
            }
            //临时表
            strOutput.Append(string.Format(@"
                        CREATE TEMPORARY TABLE temp_ptype 
                        ON COMMIT PRESERVE ROWS AS (
                            select p.prec,p.ptypeid,p.pusercode,p.pfullname,p.Standard,p.Type,p.updateTag,p.ParId,p.PJobManCode as PJobManCode,p.UsefulLifeDay,p.SNManCode,0 as nearValidityDay,p.costmode
				            from ptype p
				            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID::int=p.prec and qp.shopID={0}
				            left join RaldalinProductFail qpf on qpf.ErpProductID::int=p.prec and qpf.shopID={1} and qpf.state='{2}'
				            where 
				            p.deleted=0 and p.psonnum=0 and p.isStop=0
				            {3} 
                            order by p.prec limit {4}
                        );
            ", cfg.shopID, cfg.shopID, reason, strWhere.ToString(), top));


            //查价格PriceType
            string priceType = PriceTypeTest.ContainsKey(cfg.PriceType) ? PriceTypeTest[cfg.PriceType] : PriceTypeTest[0];
            // Price type keys from config are mapped through PriceTypeTest. A key that is not
            // present falls back to the entry for key 0.
            string mktPriceType = PriceTypeTest.ContainsKey(cfg.MktPriceType) ? PriceTypeTest[cfg.MktPriceType] : PriceTypeTest[0];

            //主查询
            strOutput.Append(string.Format(@"
                        select 
                        qp.ID,qp.shopID,qp.EcShopProductID,qp.EcShopSkuID,qp.EcShopSkuNo,qp.EcShopSkuName,qp.EcShopSpecification,qp.OwnerID,qp.OwnerNo,qp.OwnerName,
                        p.prec as ErpProductID,p.pusercode as ErpProductNo,p.pfullname as ErpProductName,p.Standard package,p.Type AS modelType,
                        (SELECT BarCode FROM xw_PtypeBarCode where UnitID=0 and PTypeId=p.ptypeid limit 1) as barCode,-1.00 as CostPrice,
                        (select price from xw_P_PtypePrice where PRTypeId='{0}' AND UnitID=0 and Ptypeid=p.ptypeid limit 1) as mktPrice,
                        (select price from xw_P_PtypePrice where PRTypeId='{1}' AND UnitID=0 and Ptypeid=p.ptypeid limit 1) as Price,
                        (SELECT Unit1 FROM xw_PtypeUnit where PTypeId=p.ptypeid and Ordid=0 limit 1) as Unit,
                        (SELECT Unit1 FROM xw_PtypeUnit where PTypeId=p.ptypeid and Ordid=1 limit 1) as bigunit1,
                        (SELECT URate FROM xw_PtypeUnit where PTypeId=p.ptypeid and Ordid=1 limit 1) as UnitRate1,
                        (SELECT BarCode FROM xw_PtypeBarCode where PTypeId=p.ptypeid and unitId=1 limit 1) as bigBarCode1,
                        (SELECT Unit1 FROM xw_PtypeUnit where PTypeId=p.ptypeid and Ordid=2 limit 1) as bigunit2,
                        (SELECT URate FROM xw_PtypeUnit where PTypeId=p.ptypeid and Ordid=2 limit 1) as UnitRate2,
                        (SELECT BarCode FROM xw_PtypeBarCode where PTypeId=p.ptypeid and unitId=2 limit 1) as bigBarCode2,
                        '{2}' as Reason,
                        p.updateTag as ProductUpdateTime,
                        p.ParId as ErpCategoryId,
                        case when PJobManCode=1 or (costmode<>0 and costmode<>4) then 1 else 0 end as IsEnableBatch,
                        p.UsefulLifeDay as ValidityDay,p.nearValidityDay,
                        (select pfullname from ptype where ptypeid=p.ParId and leveal<>0) as ErpCategoryName,
                        p.SNManCode as IsEnableSerial
                        from temp_ptype p 
                        LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID::int=p.prec and qp.shopID={3}
                        order by p.prec;
            ", mktPriceType, priceType, reason, cfg.shopID));

            // 删除临时表语句
            strOutput.Append(@"
                         drop table temp_ptype;
            ");

            return strOutput.ToString();
        }

        /// <summary>
        /// 获取能导入店铺上传的产品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinConfig"></param>
        /// <param name="shopID"></param>
        /// <param name="top"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            // uploadType 0 requests unrelated products. The shopID argument is not used, because
            // the shop comes from raldalinConfig.shopID.
            string sql = GetUnSyncProductSQL(db, raldalinConfig, 0, top);
            return db.GetDataTable(sql).ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// 获取需更新的商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinConfig"></param>
        /// <param name="shopID"></param>
        /// <param name="top"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetUpdateProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            // uploadType 1 falls into the else branch of GetUnSyncProductSQL, giving changed
            // products with reason "2".
            string sql = GetUnSyncProductSQL(db, raldalinConfig, 1, top);
            return db.GetDataTable(sql).ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// 获取需要删除的商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="top"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetDeleteProduct(IDataBase db, int shopID, int top = 0)
        {
            // Same selection as reason 3 in GetProductCanNotSQL, without the duplicate-code
            // exclusion, capped at top rows and returning the shop-side ids needed to remove the
            // item.
            string sql = string.Format(@"select qp.ID,qp.shopID,qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,qp.EcShopProductID,qp.EcShopSkuID,qp.EcShopSkuNo,qp.EcShopSkuName,qp.EcShopSpecification,qp.OwnerID,qp.OwnerNo,qp.OwnerName,'3' as Reason
            from RaldalinProductRelations qp LEFT JOIN ptype p on qp.ErpProductID::int=p.prec and qp.shopID={0}
            left join raldalinProductFail qpf on qpf.ErpProductID=qp.ErpproductID and qpf.shopID={1} and qpf.state='3'
            where (p.prec is NULL or p.deleted=1) and qpf.ErpProductID is null and qp.shopID={2}
            limit {3};", shopID, shopID, shopID, top);
            return db.GetEntityList<RaldalinProductRelations>(sql);
        }

        /// <summary>
        /// 通过平台SkuID获取商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="skuId"></param>
        /// <param name="ownerId"></param>
        /// <returns></returns>
        public override RaldalinProductRelations GetPtypeBySkuID(IDataBase db, int shopId, string skuId, string ownerId)
        {
            // Finds the ERP product related to a shop SKU and owner. Unlike the other unit
            // lookups, these subqueries have no limit 1.
            string sql = @"select
	                            p.ptypeid as ErpType,
	                            p.prec as ErpProductID,
	                            p.pusercode as ErpProductNo,
	                            p.pfullname as ErpProductName,
	                            (SELECT BarCode FROM xw_PtypeBarCode where UnitID=0 and PTypeId=p.ptypeid limit 1) as barCode,
	                            (SELECT Unit1 FROM xw_PtypeUnit where PTypeId=p.ptypeid and Ordid=0) as Unit,
	                            (SELECT Unit1 FROM xw_PtypeUnit where PTypeId=p.ptypeid and Ordid=1) as bigunit1,
	                            (SELECT URate FROM xw_PtypeUnit where PTypeId=p.ptypeid and Ordid=1) as UnitRate1,
	                            (SELECT Unit1 FROM xw_PtypeUnit where PTypeId=p.ptypeid and Ordid=2) as bigunit2,
	                            (SELECT URate FROM xw_PtypeUnit where PTypeId=p.ptypeid and Ordid=2) as UnitRate2,
	                            '1' as Reason
                            from ptype p 
                            INNER JOIN RaldalinProductRelations qp on qp.ErpProductID::int=p.prec and qp.shopID=@shopID
                            where p.deleted=0 and p.psonnum=0 and qp.ErpProductID::int=p.prec  and qp.shopID=@shopID 
                            and qp.EcShopSkuId=@EcShopSkuID and  OwnerID=@OwnerID ";
            // Parameters are added after the SQL text is built. Only their names matter, and they
            // must be on db before GetEntity runs.
            db.AddInParam("EcShopSkuID", skuId);
            db.AddInParam("OwnerID", ownerId.ToInt32IfNullOrEmpty(0));
            db.AddInParam("shopID", shopId);
            return db.GetEntity<RaldalinProductRelations>(sql);
        }
        #endregion

        /// <summary>
        /// Creates an ERP product from a shop SKU through the stored procedure p_hh_BasicInsertP.
        /// It then loads the new row and adds its barcode. Every BusinessException raised along the
        /// way becomes a result carrying its code and message. Other exceptions are not caught here
        /// and reach the caller.
        /// </summary>
        protected override ImportProductResult AddProductToERP(IDataBase db, RaldalinConfig cfg, global::RALDALIN.Client.Model.APIResult.Sku sku)
        {
            // The parent id decides which ERP category the new product is created under.
            string parentId = getInsertProductParentId(cfg);
            db.AddInParam("p_Parid", parentId);//父级ID 商品ID
            db.AddInParam("p_FullName", sku.skuName);
            db.AddInParam("p_UserCode", sku.skuNo);
            // The short name is the SKU name cut by SubOrderCommentLength with 30 passed as the
            // limit. The full name keeps the whole text.
            db.AddInParam("p_Name", OrderImportUtil.SubOrderCommentLength(sku.skuName, 30));
            db.AddInParam("p_NamePy", PinyinHelper.GetPYString(sku.skuName));
            db.AddInParam("p_Replace", "");
            db.AddInParam("p_Type", "");
            db.AddInParam("p_Standard", "");
            db.AddInParam("p_Area", "");
            db.AddInParam("p_CostMode", 0); //先进先出 费用模式
            db.AddInParam("p_property", 0);//默认无属性
            db.AddInParam("p_LifeDay", 0);//保质期（天）
            db.AddInParam("p_Comment", "线上自动下载商品shopId:" + cfg.shopID);
            db.AddInParam("p_IsStop", 0);//是否停用：0不停用；1不允许下单
            db.AddInParam("p_SideUnit", "");//辅单位          
            db.AddInParam("p_pgManCode", 0);//商品是否是赠品
            db.AddInParam("p_snManCode", 0);//商品是否串号管理
            db.AddInParam("p_PJobManCode", 0);//批次管理
            db.AddInParam("p_Pgholunit", "");//赠品关联主单位
            db.AddInParam("p_Pgholunitrate", 1);//赠品关联主单位包换系数
            db.AddInParam("p_PPTypeid", "");//赠品关联主商品（套装时填写）
            db.AddInParam("p_KWManCode", 0);//货位管理
            db.AddInParam("p_IsWeight", 0);
            db.AddInParam("p_DefBtypeID", "");//商品默认供应商
            db.AddInParam("p_PoolDiscount", 0);//客户折扣批价
            db.AddInParam("p_DefaultTax", 0);// 默认税率
            db.AddInParam("p_AllowModifyPrice", 0);// 是否允许销售改价
            db.AddInParam("p_SourceWayZZ", -1);//来源渠道(-1：未知，0：线下 1：淘宝，......)
            db.AddInParam("p_SourceWayWG", -1);//来源渠道(-1：未知，0：线下 1：淘宝，......)
            db.AddInParam("p_SourceWayWW", -1);//来源渠道(-1：未知，0：线下 1：淘宝，......)
            // Output parameters carry the return code, the new ptypeid and an error text.
            db.AddOutParam("po_returnvalue", DbType.Int32, 0);
            db.AddOutParam("p_rlttypeid", DbType.String, 50);
            db.AddOutParam("p_errorvalue", DbType.String, 50);
            db.AddInParam("p_uErueMode", 0);

            // The procedure runs before any check, so a failed insert is only detected through
            // po_returnvalue below.
            db.ExecProc("p_hh_BasicInsertP");
            int rt = db.GetOutParamValue<int>("po_returnvalue");
            string ptypeId = db.GetOutParamValue<string>("p_rlttypeid");
            string errorValue = db.GetOutParamValue<string>("p_errorvalue");

            // Output values are read first, then all parameters are cleared, so the procedure's
            // parameters are not carried into the queries that follow on the same db.
            db.ClearParam();

            try
            {
                // Any negative code is a failure. Known codes get a specific message and all
                // others get a generic retry message.
                if (rt < 0)
                {
                    #region 错误处理
                    //解析rt 成中文汉字错误提示
                    string errorRemark;
                    switch (rt)
                    {
                        case -1847:
                            errorRemark = "此商品在生产模板中已使用，不允许分类！";
                            break;
                        case -1846:
                            errorRemark = "此商品在订单中已使用，不允许分类！";
                            break;
                        case -1133:
                            errorRemark = "此记录已经过账，不能再分类！";
                            break;
                        case -1134:
                            errorRemark = "父ID号不存在！";
                            break;
                        case -1135:
                            errorRemark = "系统行不允许修改！";
                            break;
                        case -1128:
                            errorRemark = "编号与组合套件编号重复";
                            break;
                        case -1129:
                            errorRemark = "名称不能完全相同";
                            break;
                        case -1124:
                            errorRemark = "该记录的编号或全名与其它记录相同，与你的配置不符！";
                            break;
                        default:
                            errorRemark = "数据库操作失败，请稍后重试！";
                            break;
                    }
                    // Raw code and error text are appended for diagnosis. For example, rt=-1134
                    // with an empty errorValue gives "父ID号不存在！;rt=-1134".
                    errorRemark = errorRemark + string.Format(";rt={0}", rt);
                    if (!string.IsNullOrWhiteSpace(errorValue))
                    {
                        errorRemark = errorRemark + ";errorValue=" + errorValue;
                    }
                    throw new BusinessException(errorRemark, -100);
                    #endregion
                }

                // Reloads the new row by its ptypeid to get prec, which the relation table stores
                // as ErpProductID.
                var ptype = GetErpPtypeByTypeId(db, ptypeId);
                if (ptype == null)
                {
                    throw new BusinessException("获取商品信息失败，商品typeid=" + ptypeId, -1);
                }

                // A barcode failure after the procedure has returned success still yields a failed
                // result, while the product row created by the procedure stays in ptype.
                if (!AddProductBarCode(db, ptypeId, sku, cfg))
                {
                    throw new BusinessException("添加条码失败", -100);
                }

                return new ImportProductResult()
                {
                    IsSuccess = true,
                    code = 0,
                    ptypeId = ptypeId,
                    prec = ptype.Prec.ToString(),
                    message = errorValue,
                };
            }
            catch (BusinessException bex)
            {
                // IsSuccess is not set on this failure path, and code takes the exception's code,
                // for example -100 or -1.
                return new ImportProductResult()
                {
                    code = bex.Code,
                    message = bex.Message
                };
            }


        }
        #region 其他方法



        //函数目的：无真正sku ID存在
        public override List<int> GetAllEcShopSkuId(IDataBase db, int shopId)
        {
            string sql = string.Format("select distinct EcShopSkuID from RaldalinProductRelations where shopId={0};", shopId);
            return db.GetDataTable(sql).ToIntList();
        }


        /// <summary>
        /// Loads, as two tables in one DataSet, the ERP products related to the given shop SKUs and
        /// all their unit rows. A null or empty SKU list returns null instead of an empty result.
        /// </summary>
        public override PtypeQuery GetProductByEcshopSkuIds(IDataBase db, global::RALDALIN.Client.Model.QueryParam.QueryPtypeParam queryParam)
        {
            int shopId = queryParam.shopID;
            List<string> skuIds = queryParam.skuIds;
            if (skuIds == null || skuIds.Count == 0) return null;
            string sqlSkuIds = skuIds.ToJoinSqlString();

            string pgManCode = " 0 as pgManCode,";
            //防止数据库中没有加此字段，故增加此判断
            if (db.GetBoolean("SELECT 1 FROM information_schema.columns WHERE table_name = 'ptype' AND column_name = 'pgmancode';"))
            {
                pgManCode = " a.pgManCode,";
            }

            string selectSQL = string.Format(@"
            select a.ptypeid,a.prec,a.pfullname,b.EcShopSkuID,b.EcShopProductID,a.PjobManCode,a.costMode,{0}
            (SELECT BarCode FROM xw_PtypeBarCode where UnitID=0 and PTypeId=a.ptypeid limit 1) as barCode,

            (case 
            when a.DefaultTax>0 then a.DefaultTax
            when a.DefaultTax=0 then COALESCE((select SubValue::int from sysdata where SubName='SysDefTax' and SubValue!='' limit 1),0)
            when a.DefaultTax IS NULL  then COALESCE((select SubValue::int from sysdata where SubName='SysDefTax' and SubValue!='' limit 1),0)
            else COALESCE((select SubValue::int from sysdata where SubName='SysDefTax' and SubValue!='' limit 1),0) end ) as tax

           from 
            ptype a
            left JOIN RaldalinProductRelations b on a.prec=b.ErpProductID::int and b.shopID={1}
            where a.prec=b.ErpProductID::int and b.shopID={2} and b.EcShopSkuID in ({3});
            
           SELECT xwp.Unit1, xwp.URate,xwp.Ordid,xwp.IsBase,xwp.PTypeId,COALESCE(b.price,0) as RetailPrice,
            (SELECT BarCode FROM xw_PtypeBarCode where UnitID=xwp.OrdId and PTypeId=xwp.ptypeid limit 1) as barCode
           FROM xw_PtypeUnit xwp
           left join  xw_P_PtypePrice b on xwp.ptypeid=b.ptypeid and xwp.OrdId=b.UnitId and b.PRtypeid='0001'
           where xwp.PTypeId in (
	            select a.ptypeid from ptype a
	            left JOIN RaldalinProductRelations b on a.prec=b.ErpProductID::int and b.shopID={4}
	            where a.prec=b.ErpProductID::int and b.shopID={5} and b.EcShopSkuID in ({6})
            );"
, pgManCode//0
            , shopId//1
            , shopId//2
, sqlSkuIds//3

            , shopId
            , shopId
            , sqlSkuIds
            );
            DataSet ds = db.GetDataSet(selectSQL);

            // Tables[0] is the product set and Tables[1] the unit set, in the order the two
            // selects appear in the script.
            return new PtypeQuery()
            {
                ptype = ds.Tables[0],
                ptypeUnits = ds.Tables[1],
            };

        }

        /// <summary>
        /// RALDALIN 人工删除产品和商城商品的绑定关系 添加字段 isdelete 为1 判断
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="skuIdList">skuId 集合</param>
        /// <returns></returns>
        public override bool LogicDeleteRaldalinProductRelationByEcShopSkuId(IDataBase db, int shopId, List<int> skuIdList)
        {
            // Returns false for an empty list, or one holding only zero ids, without touching any flags.
            if (skuIdList == null || !skuIdList.Any()) return false;
            // Set only by the ExecSQL result of the update that runs, and returned as is.
            bool isOk = false;

            //去重处理
            skuIdList.RemoveAll(i => i == 0);
            skuIdList = skuIdList.Distinct().ToList();
            if (!skuIdList.Any()) return false;
            // Called before any flag is set, so that the updates below only ever add flags for
            // this list.
            ResetAllIsEcDeleteRaldalinProductRelation(db, shopId);
            //分100条 执行
            if (skuIdList.Count < 100)
            {
                // Under 100 ids, a single update statement covers them all.
                string sql = string.Format("update {0} set IsEcDelete=1 where ShopId={1} and EcShopSkuID::int in ({2});", RelationsTableName, shopId, skuIdList.ToJoinString(','));
                isOk = db.ExecSQL(sql);
                return isOk;
            }
            else
            {
                // From 100 ids up, one update per 100 ids is joined into a single script and run
                // with one ExecSQL call. For example, 250 ids give pages 1–3 of 100, 100 and 50,
                // and page 4 is empty and ends the loop.
                StringBuilder sb = new StringBuilder(1000);
                int pageStart = 1;  //分页从1开始
                int pageSize = 100;  //每页数据
                while (true)
                {
                    List<int> list = skuIdList.Skip((pageStart - 1) * pageSize).Take(pageSize)?.ToList();
                    if (list == null || !list.Any()) break;
                    sb.Append(string.Format("update {0} set IsEcDelete=1 where ShopId={1} and EcShopSkuID::int in ({2});", RelationsTableName, shopId, list.ToJoinString(',')));
                    pageStart++;
                }
                isOk = db.ExecSQL(sb.ToString());
                return isOk;
            }
        }

        #region 商品上架下架
        /// <summary>
        /// Looks up ERP leaf products whose code exactly equals the trimmed SKU code, joined to
        /// this shop's relations. Only the first page of at most 10 rows is returned.
        /// </summary>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string ecShopSkuNo,int shopId)
        {
            int rowCount;
            int pageCount = 1;
            db.PageSize = 10;
            // The table expression and key column go through AddSelect, while the filters and
            // column list are set separately, all on the same db before the paged read.
            db.AddSelect(string.Format("ptype p LEFT JOIN RaldalinProductRelations qp on p.prec=qp.ErpProductID::int and shopID={0}", shopId), "p.prec");
            db.AddFilter("deleted=0");
            db.AddFilter("psonnum=0");
            db.ColumnNames = @"qp.ID,qp.EcShopProductID,qp.EcShopSkuID,qp.EcShopSkuNo,qp.EcShopSkuName,qp.EcShopSpecification,p.prec as ErpProductID,
                               p.pusercode as ErpProductNo,p.pfullname as ErpProductName,qp.CreateTime,qp.OwnerID,qp.OwnerNo,qp.OwnerName";
            db.AddFilter("p.pusercode =@ecShopSkuNo");
            db.AddInParam("ecShopSkuNo", ecShopSkuNo.Trim());
            // pageCount starts at 1 and is passed as the page index, so page 1 is read. The same
            // variable then receives the page count.
            return db.GetResultToTable(pageCount, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// Deletes this shop's relation rows whose ERP product no longer exists in ptype at all.
        /// Products only marked deleted keep their rows.
        /// </summary>
        public override void GetErpDeleteRaldalinProductRelations(IDataBase db, int shopId)
        {
            // The subquery finds orphans across all shops. The outer shopId condition limits the
            // delete to this shop.
            string sql = "delete from RaldalinProductRelations where ID in \r\n                                         (select qp.ID from RaldalinProductRelations qp left join ptype p on p.prec=qp.ErpProductID::int\r\n                                          where p.prec is null) and shopId=" + shopId;
            db.ExecSQL(sql);
        }
        #endregion

        /// <summary>
        /// Returns the ptypeid of the product related to the SKU and owner in this shop, or the
        /// string "-2" when there is no such relation or product.
        /// </summary>
        public override string GetPtypeTypeIDBySkuID(IDataBase db, int shopID, string skuID, string skuOwnerID)
        {
            db.AddInParam("EcShopSkuID", skuID);
            db.AddInParam("OwnerID", skuOwnerID.ToInt32IfNullOrEmpty(0));
            db.AddInParam("shopID", shopID);
            // Only the first matching relation is used, because of limit 1. Its ErpProductID is
            // cast to int to match Prec.
            string sql = "select ptypeid from ptype where Prec in (select ErpProductID::int from RaldalinProductRelations where EcShopSkuID=@EcShopSkuID and OwnerID=@OwnerID and shopID=@shopID limit 1)";
            string ptypeid = db.GetString(sql);
            string res;
            if (string.IsNullOrEmpty(ptypeid))
            {
                res = "-2";
            }
            else
            {
                res = ptypeid;
            }
            return res;
        }
        #endregion


    }
}
