/*
 * Builds SQL Server queries over the ERP product table ptype for one shop and maps each result
 * DataTable to RaldalinProductRelations or PtypeInfo lists through ToEntitiyList. Where prices are
 * selected, the shop's RaldalinConfig (loaded through RaldalinDal or passed in) supplies the
 * market, sale and cost price types, and GetPriceColumn's text for each is spliced into the select
 * list. Paged methods wrap the finished query as derived table y, hand it to the shared IDataBase,
 * set PageSize and read totals back from GetResultToTable. Parameters, filters and page size must
 * therefore be placed on db before that call. Link state comes from left joins to
 * RaldalinProductRelations, and failure state from RaldalinProductFail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.Extension;
using NLog;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V98
{
    /// <summary>
    /// Product queries for this ERP release; each method overrides the V97 version and reads ptype
    /// joined to the shop's link rows in RaldalinProductRelations.
    /// </summary>
    public class Product : V97.Product
    {
        /// <summary>
        /// Convenience overload: packs the two filters and the paging values into a QueryPageParam
        /// and runs the paged overload. For example, pageCurrent 2 and pageSize 20 ask for the
        /// second block of 20 rows.
        /// </summary>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string EcShopSkuNo, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // The dictionary becomes query.dicWhere, which the paged overload turns into SQL
            // through GetProductWhereByDicWhere. Null or empty values are passed through as given.
            Dictionary<string, string> where = new Dictionary<string, string>();
            where.Add("EcShopSkuNo", EcShopSkuNo);
            where.Add("RelationsType", RelationsType);

            QueryPageParam param = new QueryPageParam() { shopId = shopID, pageIndex = pageCurrent, pageSize = pageSize, dicWhere = where };

            // The paged overload writes the row and page totals back into param, so rowCount is
            // copied out of param afterwards instead of being computed here.
            var result = GetRaldalinProductRelations(db, param);

            rowCount = param.rowCount;
            return result;
        }

        /// <summary>
        /// Returns one page of ERP products with their link to this shop. Starting from ptype with
        /// left joins, every product with sonnum=0 appears even without a link row; the qp columns
        /// are then null. Totals are written back into query.rowCount and query.pageCount.
        /// </summary>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, QueryPageParam query)
        {
            RaldalinDal j = new RaldalinDal();
            // Config is loaded per call from the shop id. Its price types decide which expressions
            // fill MktPrice, Price and CostPrice.
            RaldalinConfig raldalinConfig = j.GetRaldalinConfig(db, query.shopId.ToString());

            // sWhere is appended directly after "where sonnum=0", so it must be empty or begin
            // with a connective such as and.
            string sWhere = GetProductWhereByDicWhere(db, query.dicWhere);

            // Placeholders: {0}, {1} and {2} are the market, sale and cost price expressions, {3}
            // is the shop id and {4} is the extra filter. The price expressions must resolve
            // against ptype p or PType_Price d, the default-unit price row. p.deleted is exposed
            // as IsStop, so deleted products are listed too.
            string proSql = string.Format(@"select
                                qp.ID,
                                qp.EcShopProductID,
                                qp.EcShopSkuID,
                                qp.EcShopSkuNo,
                                qp.EcShopSkuName,
                                qp.EcShopSpecification,
                                p.pid as ErpProductID,
                                p.usercode as ErpProductNo,
                                p.fullname as ErpProductName,
                                p.deleted as IsStop,
                                qp.CreateTime,
                                qp.OwnerID,
                                qp.OwnerNo,
                                qp.OwnerName, 
                                {0} as MktPrice,
                                {1} as Price,
                                {2} as CostPrice,
                                qp.IsSpec,
                                qp.SpecJson,
                                qp.IsEcDelete,
                                p.Standard as package,
                                p.Type as modelType,
                                p.EntryCode as barCode
                            from ptype p 
                            left join PType_Price d on d.ptypeid=p.typeId and d.IsDefaultUnit=1
                            LEFT JOIN RaldalinProductRelations qp on p.pid=qp.ErpProductID and qp.shopID={3}
                            where sonnum=0 {4}", GetPriceColumn(raldalinConfig.MktPriceType),
                                                 GetPriceColumn(raldalinConfig.PriceType),
                                                 GetPriceColumn(raldalinConfig.CostPriceType), query.shopId, sWhere);
            // The query is wrapped as derived table y so the paging helper can treat it as one
            // source, with y.ErpProductID passed alongside it.
            db.AddSelect("(" + proSql + ")y", "y.ErpProductID");
            db.PageSize = query.pageSize;
            int tatalPage = 0;
            int totalSite = 0;
            // The second out value is the total row count and the third is the page count. Both
            // are copied into query for the caller.
            DataTable proTable = db.GetResultToTable(query.pageIndex, out totalSite, out tatalPage);
            query.rowCount = totalSite;
            query.pageCount = tatalPage;

            return proTable.ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// Unpaged lookup of this shop's non-deleted products with sonnum=0, including products
        /// that have no link row. With a keyword, a row matches only when the ERP code, the ERP
        /// name, the shop SKU number or the shop SKU name equals it exactly.
        /// </summary>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string ecShopSkuNo, int shopId)
        {
            string proSql = string.Format(@"select  qp.ID,qp.EcShopProductID,qp.EcShopSkuID,qp.EcShopSkuNo,qp.EcShopSkuName,qp.EcShopSpecification,p.pid as ErpProductID,
                    p.usercode as ErpProductNo,p.fullname as ErpProductName,qp.CreateTime,qp.OwnerID,qp.OwnerNo,qp.OwnerName,qp.IsSpec,qp.SpecJson
                from ptype p 
                left join PType_Price d on d.ptypeid=p.typeId  and d.IsDefaultUnit=1
                LEFT JOIN RaldalinProductRelations qp on p.pid=qp.ErpProductID and qp.shopID={0}
                where deleted=0 and sonnum=0", shopId);
            // A null or empty ecShopSkuNo adds no condition and returns every matching product.
            // The parameter is registered on db before GetDataTable runs the text that refers to
            // @ecShopSkuNo.
            if (!string.IsNullOrEmpty(ecShopSkuNo))
            {
                db.AddInParam("ecShopSkuNo", ecShopSkuNo);
                proSql += " and (p.usercode = @ecShopSkuNo or p.fullname = @ecShopSkuNo or qp.EcShopSkuNo = @ecShopSkuNo or qp.EcShopSkuName = @ecShopSkuNo)";
            }

            return db.GetDataTable(proSql).ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// Products still to be added to the shop, from stored procedure Raldalin_GetUnSyncProduct
        /// with uploadType 0. Page 1 of size top is requested; what top = 0 means is decided by the
        /// procedure.
        /// </summary>
        public override List<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            // shopId is sent as text. The three price fields are sent as expression text for the
            // procedure to use.
            db.AddInParam("shopId", shopID.ToString());
            db.AddInParam("PriceField", GetPriceColumn(raldalinConfig.PriceType));
            db.AddInParam("MktPriceField", GetPriceColumn(raldalinConfig.MktPriceType));
            db.AddInParam("costPriceField", GetPriceColumn(raldalinConfig.CostPriceType));
            // uploadType 0 requests products to add. GetUpdateProduct sends 1 and is otherwise
            // identical.
            db.AddInParam("uploadType", 0);
            db.AddInParam("pageIndex", 1);
            db.AddInParam("size", top);

            return db.GetDataTableByProc("Raldalin_GetUnSyncProduct").ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// Same call as GetAddProduct except uploadType 1, which requests products whose shop copy
        /// needs updating. Page 1 of size top is requested.
        /// </summary>
        public override List<RaldalinProductRelations> GetUpdateProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            db.AddInParam("shopId", shopID.ToString());
            db.AddInParam("PriceField", GetPriceColumn(raldalinConfig.PriceType));
            db.AddInParam("MktPriceField", GetPriceColumn(raldalinConfig.MktPriceType));
            db.AddInParam("costPriceField", GetPriceColumn(raldalinConfig.CostPriceType));
            db.AddInParam("uploadType", 1);
            db.AddInParam("pageIndex", 1);
            db.AddInParam("size", top);

            return db.GetDataTableByProc("Raldalin_GetUnSyncProduct").ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// Lists products that cannot or did not sync, by reason. ReasonType is a string of reason
        /// digits, and each digit found adds one select, joined with union ALL. For example, "13"
        /// yields reasons 1 and 3, and 5 or any other digit adds nothing. ReasonType must not be
        /// null, since IndexOf is called on it directly.
        /// </summary>
        public override List<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinProductRelations> list = new List<RaldalinProductRelations>();
            
            int totalSite = 0;
            rowCount = 0;
            db.PageSize = pageSize;
            string sqlReason = "";
            // Reason 1 covers live, purchasable products with no link row in this shop and no add
            // failure (state 1) whose usercode is not shared by another live product. Each row
            // carries a fixed text label.
            if (ReasonType.IndexOf('1') > -1)
            {
                sqlReason = @"
                            select p.pid as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,1 as Reason,'新增' as message
                            from ptype p 
                            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.Pid and qp.shopID={0}
                            left join RaldalinProductFail qpf on qpf.ErpProductID=p.pid and qpf.shopID={0} and qpf.state=1
                            left join (
	                            select usercode from ptype p1 where p1.deleted=0 and p1.sonnum=0 GROUP BY p1.UserCode having COUNT(*)>1 
                            ) repet on repet.UserCode=p.UserCode
                            where p.deleted=0  and p.StopBuy=0 and p.sonnum=0 and qp.ErpProductID is NULL  and qpf.ErpProductID is null
                            and repet.UserCode is null
                   ";
            }

            // Reason 2 covers linked products that are not marked deleted on the shop side, whose
            // PosDataVersion differs from the stored ProductUpdateTime, that have no update
            // failure (state 2) and whose usercode is unique.
            if (ReasonType.IndexOf('2') > -1)
            {
                if (!string.IsNullOrEmpty(sqlReason))
                {
                    sqlReason += " union ALL ";
                }
                sqlReason += @"
                            select p.pid as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,2 as Reason,'修改' as message
                            from ptype p LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.Pid and qp.shopID={0}
                            left join PType_Price d on d.ptypeid=p.typeId  and d.IsDefaultUnit=1
                            left join RaldalinProductFail qpf on qpf.ErpProductID=p.pid and qpf.shopID={0} and qpf.state=2
                            left join (
	                            select usercode from ptype p1 where p1.deleted=0 and p1.sonnum=0 GROUP BY p1.UserCode having COUNT(*)>1 
                            ) repet on repet.UserCode=p.UserCode
                             where p.deleted=0 and p.sonnum=0 
                            and qp.ErpProductID is not NULL  
			                and qpf.ErpProductID is null
                            and p.PosDataVersion<>qp.ProductUpdateTime
                            and qp.IsEcDelete=0
                            and repet.UserCode is null
                          ";
            }

            // Reason 3 covers link rows in this shop whose ERP product no longer exists, excluding
            // those with a delete failure (state 3). Names come from the link row, because the
            // ptype side is null.
            if (ReasonType.IndexOf('3') > -1)
            {
                if (!string.IsNullOrEmpty(sqlReason))
                {
                    sqlReason += " union ALL ";
                }
                sqlReason += @"
                    select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,3 as Reason,'删除' as message
                   from RaldalinProductRelations qp LEFT JOIN ptype p on qp.ErpProductID = p.Pid and qp.shopID ={0}
                left join raldalinProductFail qpf on qpf.ErpProductID = qp.ErpproductID and qpf.shopID ={0}
                and qpf.state = 3
                where p.Pid is NULL and qpf.ErpProductID is null and qp.shopID ={0}
                ";
            }

            // Reason 4 gives one row per usercode shared by more than one live product. The
            // product id and name come from top 1 subqueries, so which duplicate they show is left
            // to the database.
            if (ReasonType.IndexOf('4') > -1)
            {
                if (!string.IsNullOrEmpty(sqlReason))
                {
                    sqlReason += " union ALL ";
                }
                sqlReason += @" select (select top 1 p1.pid from ptype p1 where p1.UserCode=p.UserCode) as ErpProductID,
                            p.UserCode as ErpProductNo,
                            (select top 1 p1.fullname from ptype p1 where p1.UserCode=p.UserCode) as ErpProductName,
                            4 as Reason,'编号重复' as message
                             from ptype p 
                            where p.deleted=0 and p.sonnum=0 GROUP BY p.UserCode HAVING count(1)>1
                ";
            }

            // Reasons 6, 7 and 8 list recorded failures with states 1, 2 and 3 respectively,
            // together with their stored message. Reasons 6 and 7 take names from ptype, and 8
            // takes them from the link row.
            if (ReasonType.IndexOf('6') > -1)
            {
                if (!string.IsNullOrEmpty(sqlReason))
                {
                    sqlReason += " union ALL ";
                }
                sqlReason += @"  select p.pid as ErpProductID,p.UserCode as ErpProductNo, p.FullName as ErpProductName,6 as Reason ,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN ptype p on p.pid=qpf.ErpProductID 
                            where qpf.ShopID={0} and qpf.state=1
                ";
            }

            if (ReasonType.IndexOf('7') > -1)
            {
                if (!string.IsNullOrEmpty(sqlReason))
                {
                    sqlReason += " union ALL ";
                }
                sqlReason += @"   select p.pid as ErpProductID,p.UserCode as ErpProductNo, p.FullName as ErpProductName,7 as Reason ,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN ptype p on p.pid=qpf.ErpProductID 
                            where qpf.ShopID={0} and qpf.state=2
                ";
            }

            if (ReasonType.IndexOf('8') > -1)
            {
                if (!string.IsNullOrEmpty(sqlReason))
                {
                    sqlReason += " union ALL ";
                }
                sqlReason += @"   select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,8 as Reason ,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=qpf.ErpProductID and qp.shopID={0}
                            where qpf.ShopID={0} and qpf.state=3
                ";
            }

            // When no digit matched, the method returns an empty list with rowCount 0 and runs no
            // query.
            if (String.IsNullOrWhiteSpace(sqlReason))
                return list;

            sqlReason = "(" + sqlReason + ")y";

            // Every {0} in the combined text becomes shopID, so all selects are scoped to this
            // shop.
            db.AddSelect(string.Format(sqlReason, shopID, GetPriceColumn(raldalinConfig.PriceType), GetPriceColumn(raldalinConfig.MktPriceType), GetPriceColumn(raldalinConfig.CostPriceType)), "y.ErpProductID");
            // Besides choosing which selects are built, ReasonType also restricts y.Reason through
            // the helper.
            db.AddInWhere("y.Reason", ReasonType);
            // Code and name are applied as Like filters from text-box input.
            db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("y.ErpProductName", ErpProductName, QueryOperator.Like);

            // rowCount receives the total row count. totalSite receives the page count here and is
            // not used.
            DataTable dtT = db.GetResultToTable(pageCurrent, out rowCount, out totalSite);
            list = dtT.ToEntitiyList<RaldalinProductRelations>();

            return list;
        }

        /// <summary>
        /// Returns the ERP products that RaldalinProductSpecAIResult groups under ErpGroupPtypeId =
        /// prec, with prices from the shop's config. Unless haveSetRelation is true, products
        /// already linked in this shop are left out. No deleted or stop filter is applied.
        /// </summary>
        public override List<RaldalinProductRelations> GetErpProductSpecResultListByPrec(IDataBase db, int shopID, int prec, bool haveSetRelation = false)
        {
            RaldalinDal j = new RaldalinDal();
            RaldalinConfig raldalinConfig = j.GetRaldalinConfig(db, shopID.ToString());

            // Placeholders: {0} is prec, and {1}, {2} and {3} are the market, sale and cost price
            // expressions, matching their aliases.
            string SqlT = string.Format(@"
                select p.pid as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName
                ,{1} as MktPrice,{2} as Price,{3} as CostPrice,
                p.[Standard] as package ,p.[Type] as modelType
                from  ptype p
                left join PType_Price d on d.ptypeid=p.typeId  and d.IsDefaultUnit=1
                where p.pid in
                (
                select ErpPtypeId from RaldalinProductSpecAIResult  where ErpGroupPtypeId={0}
                )
               
               ", prec, GetPriceColumn(raldalinConfig.MktPriceType), GetPriceColumn(raldalinConfig.PriceType), GetPriceColumn(raldalinConfig.CostPriceType));
            if (!haveSetRelation)
            {
                SqlT += string.Format(" AND Not EXISTS (select ErpProductID from RaldalinProductRelations where ErpProductID=p.Pid and shopId={0}) ", shopID);

            }

            List<RaldalinProductRelations> list = new List<RaldalinProductRelations>();

            DataTable dtCompate = db.GetDataTable(SqlT);

            return dtCompate.ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// Pages ERP products grouped by FullName, where each group is treated as one product with
        /// specifications. rec is the smallest pid, specNum counts the rows in the group, and
        /// syncNum counts every ptype row with that FullName that has a link in this shop. For
        /// example, 3 rows with 2 linked give specNum 3 and syncNum 2.
        /// </summary>
        public override QueryListResult<PtypeInfo> GetErpProductSpecByNameList(IDataBase db,QueryPageParam param)
        {          
            string searchkey=param.keyword;
            int shopID=param.shopId;
            int pageIndex = param.pageIndex;
            int pageSize=param.pageSize;
            int rowCount = 0;
            db.PageSize = pageSize;
            int pageCount ;

            string sWhere = "";
            // The keyword is bound as a parameter and matched as a substring of code or name.
            if(!string.IsNullOrEmpty(searchkey))
            {
                db.AddInParam("keyword",searchkey );
                sWhere=" and (p.usercode like '%'+@keyword+'%' or p.fullname like '%'+@keyword+'%')" ;
            }

            // extParam must not be null. SyncState "0" keeps groups with nothing linked, "1" keeps
            // fully linked groups, "2" keeps partly linked groups, and any other value keeps all
            // groups. The filters name the columns of the grouped result.
            if (param.extParam.ContainsKey("SyncState"))
            {
                switch (param.extParam["SyncState"].ToString())
                {
                    case "0":                        
                        db.AddFilter("SyncNum=0");
                        break;
                    case "1":
                        db.AddFilter("specNum = SyncNum");
                        break;
                    case "2":
                        db.AddFilter("specNum >SyncNum and SyncNum > 0 ");
                        break;
                }
            }

            string sHaving = "";
            string sval;
            // dicWhere must not be null; the key is read as spelled. "0" keeps names with exactly
            // one product row, "1" keeps names with several, and "-1" or any other value applies
            // no having clause.
            if (param.dicWhere.TryGetValue("IsSepc", out sval) && !String.IsNullOrWhiteSpace(sval))
            {

                switch (sval)
                {
                    case "-1":
                        break;
                    case "0":
                        sHaving = " having COUNT(0)=1";
                        break;
                    case "1":
                        sHaving = " having COUNT(0)>1";
                        break;
                }
            }

            // Placeholders: {0} is the shop id for syncNum, {1} is the keyword filter and {2} is
            // the having clause. The rows used here have soncount=0 and deleted=0.
            string selectT = string.Format(@"
                       select * from (  select min(pid) as rec,FullName as PFullName,MIN(UserCode) as PUserCode,COUNT(0) as specNum,
                          (
                             SELECT COUNT(0) FROM ptype a  
                             INNER JOIN RaldalinProductRelations b ON a.pid=b.erpProductId AND b.shopId={0}
                             WHERE a.FullName=p.FullName
                           ) AS syncNum
                        from ptype p
                        where  soncount=0 and deleted=0  {1}
                        group  by  FullName {2} ) c

                    ", shopID, sWhere, sHaving);

            
            // The grouped query becomes derived table y and is paged with y.rec alongside it.
            db.AddSelect("("+selectT+ ")y", "y.rec");
            
            // rowCount receives the total number of groups and pageCount receives the number of
            // pages. Both are returned with the page.
            DataTable dtRes = db.GetResultToTable(pageIndex, out rowCount, out pageCount);

            return new QueryListResult<PtypeInfo>() {
                pagesize = pageSize,
                count = rowCount,
                pageindex = pageIndex,
                list = dtRes.ToEntitiyList<PtypeInfo>(),
                pagecount = pageCount
            };
        }

        /// <summary>
        /// Returns the live, purchasable products with sonnum=0 whose full name equals
        /// ErpProductName exactly, with config-driven prices and unit data. When HaveSetRelation is
        /// false, products already linked in this shop are excluded.
        /// </summary>
        public override List<RaldalinProductRelations> GetErpProductSpecResultListByName(IDataBase db, QuerySpecParam param)
        {
            int shopID = param.ShopId;
            string ErpProductName = param.ErpProductName;
            bool HaveSetRelation = param.HaveSetRelation;

            RaldalinDal j = new RaldalinDal();
            RaldalinConfig raldalinConfig = j.GetRaldalinConfig(db, shopID.ToString());

            // unit is the default unit's name. bigUnit1 and UnitRate1 come from one non-default
            // unit. bigUnit2 and UnitRate2 come from a non-default unit whose id differs from that
            // first one. None of these top 1 subqueries is ordered, so the database chooses which
            // unit is first.
            string SqlT = @"
                select p.pid as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,[Standard] package,p.[Type] as modelType,p.EntryCode as barCode,
                  " + GetPriceColumn(raldalinConfig.MktPriceType) + " as MktPrice," + GetPriceColumn(raldalinConfig.PriceType) + " as Price," + GetPriceColumn(raldalinConfig.CostPriceType) + @" as CostPrice,
                (SELECT x.fullname FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId where y.ptypeid=p.typeId and y.isdefaultunit=1) as unit,
                (select top 1 x.fullname FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId where y.ptypeid=p.typeId and y.isdefaultunit=0) as bigUnit1,
                (select top 1 y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId where y.ptypeid=p.typeId and y.isdefaultunit=0) as UnitRate1,
                (select top 1 x.fullname FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId where y.ptypeid=p.typeId and y.isdefaultunit=0 AND
                 y.UnitsId not in (select top 1 y.UnitsId FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId where y.ptypeid=p.typeId and y.isdefaultunit=0)) as bigUnit2,
                (select top 1 y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId where y.ptypeid=p.typeId and y.isdefaultunit=0 AND
                 y.UnitsId not in (select top 1 y.UnitsId FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId where y.ptypeid=p.typeId and y.isdefaultunit=0)) as UnitRate2
                from  ptype p
                left join PType_Price d on d.ptypeid=p.typeId and d.IsDefaultUnit=1
                where p.fullname=@pfullname  and  p.deleted=0 and p.StopBuy=0 and p.sonnum=0
               ";
            if (!HaveSetRelation)
            {
                SqlT += string.Format(" AND Not EXISTS (select ErpProductID from RaldalinProductRelations where ErpProductID=p.pid and shopId={0}) ", shopID);

            }

            // The name is bound as @pfullname before GetDataTable executes SqlT.
            db.AddInParam("pfullname", ErpProductName);
            List<RaldalinProductRelations> list = new List<RaldalinProductRelations>();

            DataTable dtCompate = db.GetDataTable(SqlT);

            return dtCompate.ToEntitiyList<RaldalinProductRelations>();
        }

    }
}
