/*
 * Builds SQL Server query text that finds products in the ERP's Bas_PType tables to upload to a
 * shop, and products that cannot be uploaded. There are three sets of methods. The base S3 set is
 * followed by a set that adds an epoch-seconds ProductUpdateTime, supplier columns and
 * ErpColorIds, and a set whose reason query also LEFT JOINs Bas_PType_Item. Each set pairs an add
 * query with a reason query. The add query lists unmapped products with barcode, units and
 * configured prices; the reason query UNION ALLs one SELECT per requested reason code. Every
 * method makes its own V20 Product object to read its price-column map and repeatUserCodeSql.
 * Nothing is shared between calls and no call order is needed; callers run the returned text.
 */
using RALDALIN.Client.Model;
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3
{
    /// <summary>
    /// Holds only static builders and no fields. Caller-supplied whereSql or sqlWhere text is
    /// spliced in verbatim after the generated conditions, so it must be empty or begin with a
    /// connector such as and.
    /// </summary>
    public class ProductS3Helper
    {

        //S3通用的添加产品SQL
        public static string GetAddProductSql(RaldalinConfig raldalinConfig, string whereSql, int shopID, int top)
        {
            // Starts empty so the select has no row limit; whatever it holds is placed as {0}
            // directly after select.
            string topSql = "";
            
            // Only a positive top limits rows; 0 or a negative value leaves topSql empty and every
            // product matching the filters is returned.
            if (top > 0)
            {
                // For top = 200 this gives "top 200", so the statement begins "select top 200
                // p.pid as ErpProductID ...".
                topSql = "top " + top;
            }

            // A fresh V20 Product supplies two things here: the map from configured price types to
            // Bas_PType_Price column names used as {1} to {3}, and the repeatUserCodeSql fragment
            // placed as {6}.
            global::RALDALIN.Client.Business.Sync.ERP.Version.S3.V20.Product Product = new global::RALDALIN.Client.Business.Sync.ERP.Version.S3.V20.Product();
            // The helper's shop comes from the config, while the NOT EXISTS filters in the query
            // take the shopID argument ({4} and {5}). A caller passing a different shopID
            // therefore gets filters for that shop.
            Product.CurrentShopId = raldalinConfig.shopID;

            //吊牌价格
            string MktPrice = Product.PriceTypeTest[raldalinConfig.MktPriceType];
            //N零售价
            string price = Product.PriceTypeTest[raldalinConfig.PriceType];
            //N成本价
            string CostPrice = Product.PriceTypeTest[raldalinConfig.CostPriceType];

            // unit is the base unit's name. bigUnit1 to bigUnit3 with UnitRate1 to UnitRate3 are
            // the first three non-base units ordered by UId, reached by excluding the top 1 or top
            // 2 earlier UIds with NOT IN. With non-base UIds 5, 8 and 12: bigUnit1 is unit 5,
            // bigUnit2 excludes {5} and gets 8, and bigUnit3 excludes {5, 8} and gets 12. With
            // only two such units, bigUnit3 and UnitRate3 come back NULL. Prices are read from the
            // price row flagged IsBaseUnitID=1, and barCode is the default entry code of the base
            // unit.
            return string.Format(@"select {0} p.pid as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,pe.EntryCode as barCode,[Standard] as package,
                (SELECT x.fullname FROM Bas_PType_Unit x 
										LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
										where y.PID=p.PID and y.IsBaseUnit=1) as unit,
                (select top 1 x.fullname FROM Bas_PType_Unit x 
											 LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
											 where y.PID=p.PID and y.IsBaseUnit=0 order by y.[UId]) as bigUnit1,
                (select top 1 y.UnitRate FROM Bas_PType_Unit x 
											LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
											where y.PID=p.PID and y.IsBaseUnit=0 order by y.[UId]) as UnitRate1,
											
                (select top 1 x.fullname FROM 
				 Bas_PType_Unit x 
                 LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
                 where 
                 y.PID=p.PID and y.IsBaseUnit=0 AND
                 y.[UId] not in (select top 1 y.[UId] FROM Bas_PType_Unit x 
														  LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
														  where y.PID=p.PID and y.IsBaseUnit=0 order by y.[UId]) order by y.[UId]) as bigUnit2,
                (select top 1 y.UnitRate FROM 
                 Bas_PType_Unit x 
                 LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
                 where y.PID=p.PID and y.IsBaseUnit=0 AND
                 y.[UId] not in (select top 1 y.[UId] FROM Bas_PType_Unit x 
														  LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId]
														  where y.PID=p.PID and y.IsBaseUnit=0 order by y.[UId]) order by y.[UId]) as UnitRate2,
                (select top 1 x.fullname FROM 
                Bas_PType_Unit x 
                LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
                where y.PID=p.PID and y.IsBaseUnit=0 AND
                 y.[UId] not in (select top 2 y.[UId] FROM Bas_PType_Unit x 
														  LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
														  where y.PID=p.PID and y.IsBaseUnit=0 order by y.[UId]) order by y.[UId]) as bigUnit3,
                (select top 1 y.UnitRate FROM 
                Bas_PType_Unit x 
                LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
                where y.PID=p.PID and y.IsBaseUnit=0 AND
                 y.[UId] not in (select top 2 y.[UId] FROM Bas_PType_Unit x 
														LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
														where y.PID=p.PID and y.IsBaseUnit=0 order by y.[UId]) order by y.[UId]) as UnitRate3,
                d.{1} as MktPrice,d.{2} as Price,
                d.{3} as CostPrice,'1' as Reason,CONVERT(int,isnull(p.IfUseGoodsNum,0)) as IsEnableBatch,p.UsefulLifeDay as ValidityDay,p.ValidDays as nearValidityDay,
            CONVERT(int,isnull(p.IfSerial,0)) as IsEnableSerial,p.Type modelType,
             p.ParId as ErpCategoryId,
			(select fullname from Bas_PType where typeid=p.ParId and Level<>0) as ErpCategoryName
                from Bas_PType p 
                left join Bas_PType_Price d on  IsBaseUnitID=1 AND d.PID=p.Pid
                left join Bas_PType_Unit_Assist pu on pu.PID=p.PID and pu.IsBaseUnit=1 
                left join Bas_PType_EntryCode pe on pu.UId=pe.UId and p.PID=pe.PID and pe.IsBaseUnitID=1 and pe.IsDefaultEntryCode=1
                where p.deleted=0 and  p.StopBuy=0 and p.sonnum=0 
                and NOT EXists(select Id from RaldalinProductFail qpf where  qpf.ErpProductID=p.pid and qpf.shopID={4} and qpf.state=1)
                and NOT EXists(select Id from RaldalinProductRelations qp where qp.ErpProductID=p.Pid and qp.shopID={5})
                {6}
                {7}
                ", topSql, MktPrice, price, CostPrice, shopID, shopID, Product.repeatUserCodeSql, whereSql);

        }


        /// <summary>
        /// 获取不能上传的商品
        /// </summary>
        /// <param name="ReasonType">1新增 2修改 3删除 4编号重复 6上传失败 7下载失败 8用户修改的</param>

        public static string GetProductCanNotSql(RaldalinConfig raldalinConfig, string ReasonType, string sqlWhere)
        {
            
            // The helper is needed only for repeatUserCodeSql in branches 1 and 2; its shop is set
            // from the config as in the add query.
            global::RALDALIN.Client.Business.Sync.ERP.Version.S3.V20.Product product = new global::RALDALIN.Client.Business.Sync.ERP.Version.S3.V20.Product();
            product.CurrentShopId = raldalinConfig.shopID;
            // Collects one SELECT per requested reason. Every branch returns the same thirteen
            // columns in the same order, filling what it cannot supply with '' literals, because
            // UNION ALL needs equal column counts. The output column names come from whichever
            // branch is first.
            string sqlunion = "";
            
            // ReasonType is scanned for digit characters, not parsed, so "1,6" and "16" both add
            // branches 1 and 6. Branches are always appended in the order 1, 2, 3, 4, 6, 7, 8,
            // whatever order the string uses. A null ReasonType throws at this first IndexOf.
            if (ReasonType.IndexOf('1') > -1)
            {
                // Reason 1 lists products that are not deleted, StopBuy 0 and sonnum 0, with no
                // relation row for the shop and no state 1 fail record. These are found by LEFT
                // JOINs kept only where the joined key is NULL. This mirrors the add query's
                // filters, and it is the only branch that appends sqlWhere.
                sqlunion= string.Format(@"
                            select p.pid as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,1 as Reason,'新增' as message,p.Type modelType,bp.Comment Remark,CONVERT(int,isnull(p.IfUseGoodsNum,0)) as IsEnableBatch,p.UsefulLifeDay as ValidityDay,p.ValidDays as nearValidityDay, CONVERT(int,isnull(p.IfSerial,0)) as IsEnableSerial,p.ParId as ErpCategoryId,
			                 (select fullname from Bas_PType where typeid=p.ParId and Level<>0) as ErpCategoryName
                            from Bas_PType p 
                            LEFT JOIN Bas_PType_Assist bp on p.PID = bp.PID 
                            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.Pid and qp.shopID={0}
                            left join RaldalinProductFail qpf on qpf.ErpProductID=p.pid and qpf.shopID={1} and qpf.state=1
                            where p.deleted=0  and p.StopBuy=0 and p.sonnum=0 and qp.ErpProductID is NULL  and qpf.ErpProductID is null
                          {2}
                          {3}", raldalinConfig.shopID, raldalinConfig.shopID, product.repeatUserCodeSql, sqlWhere);
            }
            if (ReasonType.IndexOf('2') > -1)
            {
                // The separator is added only when an earlier branch produced text, so the union
                // never starts with " union ALL ".
                if (!string.IsNullOrEmpty(sqlunion))
                {
                    sqlunion += " union ALL ";
                }
                // Reason 2 lists products already mapped for the shop whose current usercode or
                // fullname differs from the copy stored in the relation row; products with a state
                // 2 fail record are left out. StopBuy is not tested in this branch, so a mapped
                // product that stops being purchasable can still be reported here.
                sqlunion += string.Format(@"
                            select p.pid as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,2 as Reason,'修改' as message,p.Type modelType,bp.Comment Remark,CONVERT(int,isnull(p.IfUseGoodsNum,0)) as IsEnableBatch,p.UsefulLifeDay as ValidityDay,p.ValidDays as nearValidityDay,CONVERT(int,isnull(p.IfSerial,0)) as IsEnableSerial,p.ParId as ErpCategoryId,
			                 (select fullname from Bas_PType where typeid=p.ParId and Level<>0) as ErpCategoryName 
                            from Bas_PType p
                            LEFT JOIN Bas_PType_Assist bp on p.PID = bp.PID 
                            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.Pid and qp.shopID={0}
                            left join RaldalinProductFail qpf on qpf.ErpProductID=p.pid and qpf.shopID={1} and qpf.state=2
                             where p.deleted=0 and p.sonnum=0 and qp.ErpProductID is not NULL  and qpf.ErpProductID is null
                            and (p.UserCode!=qp.ErpProductNo or p.FullName!=qp.ErpProductName ) 
                        {2}",raldalinConfig.shopID, raldalinConfig.shopID, product.repeatUserCodeSql);
            }

            if (ReasonType.IndexOf('3') > -1)
            {
                if (!string.IsNullOrEmpty(sqlunion))
                {
                    sqlunion += " union ALL ";
                }
                // Reason 3 lists the shop's relation rows whose ERP product no longer exists,
                // detected by p.Pid being NULL after the LEFT JOIN; relations with a state 3 fail
                // record are skipped. Id, code and name come from the relation row because there
                // is no product row left to read them from.
                sqlunion += string.Format(@"
                    select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,3 as Reason,'删除' as message,'' modelType,'' remark,'' IsEnableBatch,'' ValidityDay,'' nearValidityDay,'' IsEnableSerial,'' ErpCategoryId,'' ErpCategoryName 
                   from RaldalinProductRelations qp 
                LEFT JOIN Bas_PType p on qp.ErpProductID = p.Pid and qp.shopID ={0}
                left join raldalinProductFail qpf on qpf.ErpProductID = qp.ErpproductID and qpf.shopID ={1}
                and qpf.state = 3
                where p.Pid is NULL and qpf.ErpProductID is null and qp.shopID ={2}
                ", raldalinConfig.shopID, raldalinConfig.shopID, raldalinConfig.shopID);
            }
            if (ReasonType.IndexOf('4') > -1)
            {
                if (!string.IsNullOrEmpty(sqlunion))
                {
                    sqlunion += " union ALL ";
                }
                // Reason 4 groups products that are not deleted and have sonnum 0 by UserCode, and
                // keeps codes used more than once. Id and name come from top 1 lookups on that
                // code, so a code shared by three products yields one row naming one of them. This
                // text has no placeholders, so it is concatenated without string.Format.
                sqlunion = sqlunion + @" select (select top 1 p1.pid from Bas_PType p1 where p1.UserCode=p.UserCode) as ErpProductID,
                            p.UserCode as ErpProductNo,
                            (select top 1 p1.fullname from Bas_PType p1 where p1.UserCode=p.UserCode) as ErpProductName,
                            4 as Reason,'编号重复' as message,'' modelType,'' remark,'' IsEnableBatch,'' ValidityDay,'' nearValidityDay,'' IsEnableSerial,'' ErpCategoryId,'' ErpCategoryName 
                             from Bas_PType p 
                            where p.deleted=0 and p.sonnum=0 
                            GROUP BY p.UserCode HAVING count(1)>1
                        ";
            }

            if (ReasonType.IndexOf('6') > -1)
            {
                if (!string.IsNullOrEmpty(sqlunion))
                {
                    sqlunion += " union ALL ";
                }
                // Reasons 6, 7 and 8 list the fail records themselves for states 1, 2 and 3. These
                // are the same states that branches 1, 2 and 3 exclude, so a product with a fail
                // record appears in the failure list instead of the pending list. The message
                // comes from the fail record.
                sqlunion += string.Format(@"  select p.pid as ErpProductID,p.UserCode as ErpProductNo, p.FullName as ErpProductName,6 as Reason ,qpf.message,'' modelType,'' remark,'' IsEnableBatch,'' ValidityDay,'' nearValidityDay,'' IsEnableSerial,'' ErpCategoryId,'' ErpCategoryName 
                            from RaldalinProductFail qpf
                            LEFT JOIN Bas_PType p on p.pid=qpf.ErpProductID 
                            where qpf.ShopID={0} and qpf.state=1
                ", raldalinConfig.shopID);
            }
            if (ReasonType.IndexOf('7') > -1)
            {
                if (!string.IsNullOrEmpty(sqlunion))
                {
                    sqlunion += " union ALL ";
                }
                // State 2 fail records. The product columns are NULL when the ERP product row is
                // gone, because Bas_PType is only LEFT JOINed.
                sqlunion += string.Format(@"   select p.pid as ErpProductID,p.UserCode as ErpProductNo, p.FullName as ErpProductName,7 as Reason ,qpf.message,'' modelType,'' remark,'' IsEnableBatch,'' ValidityDay,'' nearValidityDay,'' IsEnableSerial,'' ErpCategoryId,'' ErpCategoryName   
                            from RaldalinProductFail qpf
                            LEFT JOIN Bas_PType p on p.pid=qpf.ErpProductID 
                            where qpf.ShopID={0} and qpf.state=2
                ", raldalinConfig.shopID);
            }
            if (ReasonType.IndexOf('8') > -1)
            {
                if (!string.IsNullOrEmpty(sqlunion))
                {
                    sqlunion += " union ALL ";
                }
                // State 3 fail records are joined to the shop's relation rows instead of
                // Bas_PType. Id, code and name are the values stored at mapping time, and they are
                // NULL when no relation row remains.
                sqlunion += string.Format(@"   select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,8 as Reason ,qpf.message,'' modelType,'' remark,'' IsEnableBatch,'' ValidityDay,'' nearValidityDay,'' IsEnableSerial,'' ErpCategoryId,'' ErpCategoryName   
                            from RaldalinProductFail qpf
                            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=qpf.ErpProductID and qp.shopID={0}
                            where qpf.ShopID={1} and qpf.state=3
                ", raldalinConfig.shopID, raldalinConfig.shopID);
            }

            // Wraps the union in parentheses with alias y so callers can place it in a FROM
            // clause, as in select * from (...)y. If ReasonType contains none of the handled
            // digits, the result is just "()y".
            sqlunion = "(" + sqlunion + ")y"; 
            return sqlunion;
        }

        #region BarManager5.0产品相关
        /// <summary>
        /// S3通用的添加产品SQL
        /// </summary>
        public static string GetAddProductSql_V50(RaldalinConfig raldalinConfig, string whereSql, int shopID, int top = 0)
        {
            string topSql = "";

            // top defaults to 0 in this method, so callers that omit it get no row limit.
            if (top > 0)
            {
                topSql = "top " + top;
            }
            global::RALDALIN.Client.Business.Sync.ERP.Version.S3.V20.Product Product = new global::RALDALIN.Client.Business.Sync.ERP.Version.S3.V20.Product();
            Product.CurrentShopId = raldalinConfig.shopID;

            //吊牌价格
            string MktPrice = Product.PriceTypeTest[raldalinConfig.MktPriceType];
            //N零售价
            string price = Product.PriceTypeTest[raldalinConfig.PriceType];
            //N成本价
            string CostPrice = Product.PriceTypeTest[raldalinConfig.CostPriceType];

            // The product filters are the same as in GetAddProductSql: not deleted, StopBuy 0,
            // sonnum 0, no state 1 fail record and no relation row for shopID, followed by
            // repeatUserCodeSql and whereSql. Supplier code and name are added by a LEFT JOIN on
            // p.BID. ProductUpdateTime is added as seconds from the epoch literal to
            // LastUpdateTime, or to CreateDate when LastUpdateTime is NULL. A timestamp one day
            // after the epoch gives 86400.
            return string.Format(@"select {0} p.pid as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,pe.EntryCode as barCode,[Standard] as package,
                (SELECT x.fullname FROM Bas_PType_Unit x 
										LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
										where y.PID=p.PID and y.IsBaseUnit=1) as unit,
                (select top 1 x.fullname FROM Bas_PType_Unit x 
											 LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
											 where y.PID=p.PID and y.IsBaseUnit=0 order by y.[UId]) as bigUnit1,
                (select top 1 y.UnitRate FROM Bas_PType_Unit x 
											LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
											where y.PID=p.PID and y.IsBaseUnit=0 order by y.[UId]) as UnitRate1,
											
                (select top 1 x.fullname FROM 
				 Bas_PType_Unit x 
                 LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
                 where 
                 y.PID=p.PID and y.IsBaseUnit=0 AND
                 y.[UId] not in (select top 1 y.[UId] FROM Bas_PType_Unit x 
														  LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
														  where y.PID=p.PID and y.IsBaseUnit=0 order by y.[UId]) order by y.[UId]) as bigUnit2,
                (select top 1 y.UnitRate FROM 
                 Bas_PType_Unit x 
                 LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
                 where y.PID=p.PID and y.IsBaseUnit=0 AND
                 y.[UId] not in (select top 1 y.[UId] FROM Bas_PType_Unit x 
														  LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId]
														  where y.PID=p.PID and y.IsBaseUnit=0 order by y.[UId]) order by y.[UId]) as UnitRate2,
                (select top 1 x.fullname FROM 
                Bas_PType_Unit x 
                LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
                where y.PID=p.PID and y.IsBaseUnit=0 AND
                 y.[UId] not in (select top 2 y.[UId] FROM Bas_PType_Unit x 
														  LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
														  where y.PID=p.PID and y.IsBaseUnit=0 order by y.[UId]) order by y.[UId]) as bigUnit3,
                (select top 1 y.UnitRate FROM 
                Bas_PType_Unit x 
                LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
                where y.PID=p.PID and y.IsBaseUnit=0 AND
                 y.[UId] not in (select top 2 y.[UId] FROM Bas_PType_Unit x 
														LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
														where y.PID=p.PID and y.IsBaseUnit=0 order by y.[UId]) order by y.[UId]) as UnitRate3,
                d.{1} as MktPrice,d.{2} as Price,
                d.{3} as CostPrice,'1' as Reason,CONVERT(int,isnull(p.IfUseGoodsNum,0)) as IsEnableBatch,p.UsefulLifeDay as ValidityDay,p.ValidDays as nearValidityDay,
            CONVERT(int,isnull(p.IfSerial,0)) as IsEnableSerial,p.Type modelType,
             p.ParId as ErpCategoryId,
			(select fullname from Bas_PType where typeid=p.ParId and Level<>0) as ErpCategoryName,DATEDIFF(ss, '1970-01-01',ISNULL(LastUpdateTime, CreateDate)) as ProductUpdateTime,
                b.UserCode as SupplierCode,b.FullName as SupplierName
                from Bas_PType p 
                left join Bas_PType_Price d on  IsBaseUnitID=1 AND d.PID=p.Pid
                left join Bas_PType_Unit_Assist pu on pu.PID=p.PID and pu.IsBaseUnit=1 
                left join Bas_PType_EntryCode pe on pu.UId=pe.UId and p.PID=pe.PID and pe.IsBaseUnitID=1 and pe.IsDefaultEntryCode=1
                left join Bas_BType b on b.BID=p.BID
                where p.deleted=0 and  p.StopBuy=0 and p.sonnum=0 
                and NOT EXists(select Id from RaldalinProductFail qpf where  qpf.ErpProductID=p.pid and qpf.shopID={4} and qpf.state=1)
                and NOT EXists(select Id from RaldalinProductRelations qp where qp.ErpProductID=p.Pid and qp.shopID={5})
                {6}
                {7}
                ", topSql, MktPrice, price, CostPrice, shopID, shopID, Product.repeatUserCodeSql, whereSql);

        }


        /// <summary>
        /// 获取不能上传的商品
        /// </summary>
        /// <param name="ReasonType">1新增 2修改 3删除 4编号重复 6上传失败 7下载失败 8用户修改的</param>

        public static string GetProductCanNotSql_V50(RaldalinConfig raldalinConfig, string ReasonType, string sqlWhere = "")
        {
            // Uses the same branch scheme as GetProductCanNotSql, but every branch returns fifteen
            // columns: ProductUpdateTime and ErpColorIds follow ErpCategoryName.
            global::RALDALIN.Client.Business.Sync.ERP.Version.S3.V20.Product product = new global::RALDALIN.Client.Business.Sync.ERP.Version.S3.V20.Product();
            product.CurrentShopId = raldalinConfig.shopID;
            string sqlunion = "";

            if (ReasonType.IndexOf('1') > -1)
            {
                // Branch 1 keeps only products with no relation row, so qp.ErpColorIds is NULL in
                // every row it returns.
                sqlunion = string.Format(@"
                            select p.pid as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,1 as Reason,'新增' as message,p.Type modelType,bp.Comment Remark,CONVERT(int,isnull(p.IfUseGoodsNum,0)) as IsEnableBatch,p.UsefulLifeDay as ValidityDay,p.ValidDays as nearValidityDay, CONVERT(int,isnull(p.IfSerial,0)) as IsEnableSerial,p.ParId as ErpCategoryId,
			                 (select fullname from Bas_PType where typeid=p.ParId and Level<>0) as ErpCategoryName,DATEDIFF(ss, '1970-01-01',ISNULL(LastUpdateTime, CreateDate)) as ProductUpdateTime,qp.ErpColorIds
                            from Bas_PType p 
                            LEFT JOIN Bas_PType_Assist bp on p.PID = bp.PID 
                            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.Pid and qp.shopID={0}
                            left join RaldalinProductFail qpf on qpf.ErpProductID=p.pid and qpf.shopID={1} and qpf.state=1
                            where p.deleted=0  and p.StopBuy=0 and p.sonnum=0 and qp.ErpProductID is NULL  and qpf.ErpProductID is null
                          {2}
                          {3}", raldalinConfig.shopID, raldalinConfig.shopID, product.repeatUserCodeSql, sqlWhere);
            }
            if (ReasonType.IndexOf('2') > -1)
            {
                if (!string.IsNullOrEmpty(sqlunion))
                {
                    sqlunion += " union ALL ";
                }
                // Change detection compares timestamps instead of code and name. A mapped product
                // is reported when its current epoch-seconds value differs from
                // qp.ProductUpdateTime. For example, a stored 1000 and a current 1060 after an
                // edit a minute later reports the product; equal values keep it out.
                sqlunion += string.Format(@"
                            select p.pid as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,2 as Reason,'修改' as message,p.Type modelType,bp.Comment Remark,CONVERT(int,isnull(p.IfUseGoodsNum,0)) as IsEnableBatch,p.UsefulLifeDay as ValidityDay,p.ValidDays as nearValidityDay,CONVERT(int,isnull(p.IfSerial,0)) as IsEnableSerial,p.ParId as ErpCategoryId,
			                 (select fullname from Bas_PType where typeid=p.ParId and Level<>0) as ErpCategoryName,DATEDIFF(ss, '1970-01-01',ISNULL(LastUpdateTime, CreateDate)) as ProductUpdateTime,qp.ErpColorIds
                            from Bas_PType p
                            LEFT JOIN Bas_PType_Assist bp on p.PID = bp.PID 
                            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.Pid and qp.shopID={0}
                            left join RaldalinProductFail qpf on qpf.ErpProductID=p.pid and qpf.shopID={1} and qpf.state=2
                             where p.deleted=0 and p.sonnum=0 and qp.ErpProductID is not NULL  and qpf.ErpProductID is null
                              and DATEDIFF(ss, '1970-01-01',ISNULL(LastUpdateTime, CreateDate))!=qp.ProductUpdateTime
                        {2}", raldalinConfig.shopID, raldalinConfig.shopID, product.repeatUserCodeSql);
            }

            if (ReasonType.IndexOf('3') > -1)
            {
                if (!string.IsNullOrEmpty(sqlunion))
                {
                    sqlunion += " union ALL ";
                }
                // Otherwise matches the base reason 3 branch, with ErpColorIds read from the
                // relation row.
                sqlunion += string.Format(@"
                    select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,3 as Reason,'删除' as message,'' modelType,'' remark,'' IsEnableBatch,'' ValidityDay,'' nearValidityDay,'' IsEnableSerial,'' ErpCategoryId,'' ErpCategoryName,DATEDIFF(ss, '1970-01-01',ISNULL(LastUpdateTime, CreateDate)) as ProductUpdateTime,qp.ErpColorIds 
                   from RaldalinProductRelations qp 
                LEFT JOIN Bas_PType p on qp.ErpProductID = p.Pid and qp.shopID ={0}
                left join raldalinProductFail qpf on qpf.ErpProductID = qp.ErpproductID and qpf.shopID ={1}
                and qpf.state = 3
                where p.Pid is NULL and qpf.ErpProductID is null and qp.shopID ={2}
                ", raldalinConfig.shopID, raldalinConfig.shopID, raldalinConfig.shopID);
            }
            if (ReasonType.IndexOf('4') > -1)
            {
                if (!string.IsNullOrEmpty(sqlunion))
                {
                    sqlunion += " union ALL ";
                }
                // Blank literals for ProductUpdateTime and ErpColorIds keep this grouped branch at
                // fifteen columns.
                sqlunion = sqlunion + @" select (select top 1 p1.pid from Bas_PType p1 where p1.UserCode=p.UserCode) as ErpProductID,
                            p.UserCode as ErpProductNo,
                            (select top 1 p1.fullname from Bas_PType p1 where p1.UserCode=p.UserCode) as ErpProductName,
                            4 as Reason,'编号重复' as message,'' modelType,'' remark,'' IsEnableBatch,'' ValidityDay,'' nearValidityDay,'' IsEnableSerial,'' ErpCategoryId,'' ErpCategoryName,'' as ProductUpdateTime ,'' ErpColorIds 
                             from Bas_PType p 
                            where p.deleted=0 and p.sonnum=0 
                            GROUP BY p.UserCode HAVING count(1)>1
                        ";
            }

            if (ReasonType.IndexOf('6') > -1)
            {
                if (!string.IsNullOrEmpty(sqlunion))
                {
                    sqlunion += " union ALL ";
                }
                // ErpColorIds is blank here because no relation row is joined; ProductUpdateTime
                // is computed from the joined product row.
                sqlunion += string.Format(@"  select p.pid as ErpProductID,p.UserCode as ErpProductNo, p.FullName as ErpProductName,6 as Reason ,qpf.message,'' modelType,'' remark,'' IsEnableBatch,'' ValidityDay,'' nearValidityDay,'' IsEnableSerial,'' ErpCategoryId,'' ErpCategoryName,DATEDIFF(ss, '1970-01-01',ISNULL(LastUpdateTime, CreateDate)) as ProductUpdateTime,'' ErpColorIds 
                            from RaldalinProductFail qpf
                            LEFT JOIN Bas_PType p on p.pid=qpf.ErpProductID 
                            where qpf.ShopID={0} and qpf.state=1
                ", raldalinConfig.shopID);
            }
            if (ReasonType.IndexOf('7') > -1)
            {
                if (!string.IsNullOrEmpty(sqlunion))
                {
                    sqlunion += " union ALL ";
                }
                sqlunion += string.Format(@"   select p.pid as ErpProductID,p.UserCode as ErpProductNo, p.FullName as ErpProductName,7 as Reason ,qpf.message,'' modelType,'' remark,'' IsEnableBatch,'' ValidityDay,'' nearValidityDay,'' IsEnableSerial,'' ErpCategoryId,'' ErpCategoryName,DATEDIFF(ss, '1970-01-01',ISNULL(LastUpdateTime, CreateDate)) as ProductUpdateTime,'' ErpColorIds    
                            from RaldalinProductFail qpf
                            LEFT JOIN Bas_PType p on p.pid=qpf.ErpProductID 
                            where qpf.ShopID={0} and qpf.state=2
                ", raldalinConfig.shopID);
            }
            if (ReasonType.IndexOf('8') > -1)
            {
                if (!string.IsNullOrEmpty(sqlunion))
                {
                    sqlunion += " union ALL ";
                }
                // ProductUpdateTime is blank because this branch joins no Bas_PType row;
                // ErpColorIds comes from the relation row when one exists.
                sqlunion += string.Format(@"   select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,8 as Reason ,qpf.message,'' modelType,'' remark,'' IsEnableBatch,'' ValidityDay,'' nearValidityDay,'' IsEnableSerial,'' ErpCategoryId,'' ErpCategoryName,'' as ProductUpdateTime,qp.ErpColorIds    
                            from RaldalinProductFail qpf
                            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=qpf.ErpProductID and qp.shopID={0}
                            where qpf.ShopID={1} and qpf.state=3
                ", raldalinConfig.shopID, raldalinConfig.shopID);
            }

            // Wrapped as derived table y like the base method. sqlWhere defaults to empty here, so
            // callers may omit it.
            sqlunion = "(" + sqlunion + ")y";
            return sqlunion;
        }

        #endregion

        #region BarManager6.0产品相关
        /// <summary>
        /// S3通用的添加产品SQL(适用BarManager6.0-尺码色码款式）
        /// </summary>
        public static string GetAddProductSql_PtypeItems(RaldalinConfig raldalinConfig, string whereSql, int shopID, int top)
        {
            string topSql = "";

            if (top > 0)
            {
                topSql = "top " + top;
            }
            global::RALDALIN.Client.Business.Sync.ERP.Version.S3.V20.Product Product = new global::RALDALIN.Client.Business.Sync.ERP.Version.S3.V20.Product();
            Product.CurrentShopId = raldalinConfig.shopID;

            //吊牌价格
            string MktPrice = Product.PriceTypeTest[raldalinConfig.MktPriceType];
            //N零售价
            string price = Product.PriceTypeTest[raldalinConfig.PriceType];
            //N成本价
            string CostPrice = Product.PriceTypeTest[raldalinConfig.CostPriceType];
            // The builder receives a single formatted append, so the returned text is exactly that
            // one statement.
            StringBuilder strSql = new StringBuilder();
            // The statement text is the same as GetAddProductSql_V50's, including the supplier and
            // ProductUpdateTime columns; unlike that method, top has no default here.
            strSql.Append(string.Format(@"select {0} p.pid as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,pe.EntryCode as barCode,[Standard] as package,
                (SELECT x.fullname FROM Bas_PType_Unit x 
										LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
										where y.PID=p.PID and y.IsBaseUnit=1) as unit,
                (select top 1 x.fullname FROM Bas_PType_Unit x 
											 LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
											 where y.PID=p.PID and y.IsBaseUnit=0 order by y.[UId]) as bigUnit1,
                (select top 1 y.UnitRate FROM Bas_PType_Unit x 
											LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
											where y.PID=p.PID and y.IsBaseUnit=0 order by y.[UId]) as UnitRate1,
											
                (select top 1 x.fullname FROM 
				 Bas_PType_Unit x 
                 LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
                 where 
                 y.PID=p.PID and y.IsBaseUnit=0 AND
                 y.[UId] not in (select top 1 y.[UId] FROM Bas_PType_Unit x 
														  LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
														  where y.PID=p.PID and y.IsBaseUnit=0 order by y.[UId]) order by y.[UId]) as bigUnit2,
                (select top 1 y.UnitRate FROM 
                 Bas_PType_Unit x 
                 LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
                 where y.PID=p.PID and y.IsBaseUnit=0 AND
                 y.[UId] not in (select top 1 y.[UId] FROM Bas_PType_Unit x 
														  LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId]
														  where y.PID=p.PID and y.IsBaseUnit=0 order by y.[UId]) order by y.[UId]) as UnitRate2,
                (select top 1 x.fullname FROM 
                Bas_PType_Unit x 
                LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
                where y.PID=p.PID and y.IsBaseUnit=0 AND
                 y.[UId] not in (select top 2 y.[UId] FROM Bas_PType_Unit x 
														  LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
														  where y.PID=p.PID and y.IsBaseUnit=0 order by y.[UId]) order by y.[UId]) as bigUnit3,
                (select top 1 y.UnitRate FROM 
                Bas_PType_Unit x 
                LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
                where y.PID=p.PID and y.IsBaseUnit=0 AND
                 y.[UId] not in (select top 2 y.[UId] FROM Bas_PType_Unit x 
														LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
														where y.PID=p.PID and y.IsBaseUnit=0 order by y.[UId]) order by y.[UId]) as UnitRate3,
                d.{1} as MktPrice,d.{2} as Price,
                d.{3} as CostPrice,'1' as Reason,CONVERT(int,isnull(p.IfUseGoodsNum,0)) as IsEnableBatch,p.UsefulLifeDay as ValidityDay,p.ValidDays as nearValidityDay,
            CONVERT(int,isnull(p.IfSerial,0)) as IsEnableSerial,p.Type modelType,
             p.ParId as ErpCategoryId,
			(select fullname from Bas_PType where typeid=p.ParId and Level<>0) as ErpCategoryName,DATEDIFF(ss, '1970-01-01',ISNULL(LastUpdateTime, CreateDate)) as ProductUpdateTime,
                b.UserCode as SupplierCode,b.FullName as SupplierName
                from Bas_PType p 
                left join Bas_PType_Price d on  IsBaseUnitID=1 AND d.PID=p.Pid
                left join Bas_PType_Unit_Assist pu on pu.PID=p.PID and pu.IsBaseUnit=1 
                left join Bas_PType_EntryCode pe on pu.UId=pe.UId and p.PID=pe.PID and pe.IsBaseUnitID=1 and pe.IsDefaultEntryCode=1
                left join Bas_BType b on b.BID=p.BID
                where p.deleted=0 and  p.StopBuy=0 and p.sonnum=0 
                and NOT EXists(select Id from RaldalinProductFail qpf where  qpf.ErpProductID=p.pid and qpf.shopID={4} and qpf.state=1)
                and NOT EXists(select Id from RaldalinProductRelations qp where qp.ErpProductID=p.Pid and qp.shopID={5}) 
                {6}
                {7}
                ", topSql, MktPrice, price, CostPrice, shopID, shopID, Product.repeatUserCodeSql, whereSql));
            
            return strSql.ToString();
        }


        /// <summary>
        /// 获取不能上传的商品(适用BarManager6.0-尺码色码款式）
        /// </summary>
        /// <param name="ReasonType">1新增 2修改 3删除 4编号重复 6上传失败 7下载失败 8用户修改的</param>
        public static string GetProductCanNotSql_S3PtypeItem(RaldalinConfig raldalinConfig, string ReasonType, string sqlWhere)
        {
            
            // Uses the same fifteen-column, seven-branch scheme as GetProductCanNotSql_V50.
            // Several branches also LEFT JOIN Bas_PType_Item, either on the relation's ErpColorIds
            // or on the product's itemtypeid.
            global::RALDALIN.Client.Business.Sync.ERP.Version.S3.V20.Product product = new global::RALDALIN.Client.Business.Sync.ERP.Version.S3.V20.Product();
            product.CurrentShopId = raldalinConfig.shopID;
            string sqlunion = "";

            if (ReasonType.IndexOf('1') > -1)
            {
                // Identical to the V50 branch 1; sqlWhere is appended only here.
                sqlunion = string.Format(@"
                            select p.pid as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,1 as Reason,'新增' as message,p.Type modelType,bp.Comment Remark,CONVERT(int,isnull(p.IfUseGoodsNum,0)) as IsEnableBatch,p.UsefulLifeDay as ValidityDay,p.ValidDays as nearValidityDay, CONVERT(int,isnull(p.IfSerial,0)) as IsEnableSerial,p.ParId as ErpCategoryId,
			                 (select fullname from Bas_PType where typeid=p.ParId and Level<>0) as ErpCategoryName,DATEDIFF(ss, '1970-01-01',ISNULL(LastUpdateTime, CreateDate)) as ProductUpdateTime,qp.ErpColorIds
                            from Bas_PType p 
                            LEFT JOIN Bas_PType_Assist bp on p.PID = bp.PID 
                            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.Pid and qp.shopID={0}
                            left join RaldalinProductFail qpf on qpf.ErpProductID=p.pid and qpf.shopID={1} and qpf.state=1
                            where p.deleted=0  and p.StopBuy=0 and p.sonnum=0 and qp.ErpProductID is NULL  and qpf.ErpProductID is null
                          {2}
                          {3}", raldalinConfig.shopID, raldalinConfig.shopID, product.repeatUserCodeSql, sqlWhere);
            }
            if (ReasonType.IndexOf('2') > -1)
            {
                if (!string.IsNullOrEmpty(sqlunion))
                {
                    sqlunion += " union ALL ";
                }
                // Besides the V50 timestamp comparison, this branch LEFT JOINs Bas_PType_Item on
                // the relation's stored ErpColorIds.
                sqlunion += string.Format(@"
                            select p.pid as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,2 as Reason,'修改' as message,p.Type modelType,bp.Comment Remark,CONVERT(int,isnull(p.IfUseGoodsNum,0)) as IsEnableBatch,p.UsefulLifeDay as ValidityDay,p.ValidDays as nearValidityDay,CONVERT(int,isnull(p.IfSerial,0)) as IsEnableSerial,p.ParId as ErpCategoryId,
			                 (select fullname from Bas_PType where typeid=p.ParId and Level<>0) as ErpCategoryName,DATEDIFF(ss, '1970-01-01',ISNULL(LastUpdateTime, CreateDate)) as ProductUpdateTime,qp.ErpColorIds
                            from Bas_PType p
                            LEFT JOIN Bas_PType_Assist bp on p.PID = bp.PID 
                            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.Pid and qp.shopID={0}
                            LEFT JOIN Bas_PType_Item item on qp.ErpColorIds = item.itemid
                            left join RaldalinProductFail qpf on qpf.ErpProductID=p.pid and qpf.shopID={1} and qpf.state=2
                             where p.deleted=0 and p.sonnum=0 and qp.ErpProductID is not NULL  and qpf.ErpProductID is null
                              and DATEDIFF(ss, '1970-01-01',ISNULL(LastUpdateTime, CreateDate))!=qp.ProductUpdateTime
                        {2}", raldalinConfig.shopID, raldalinConfig.shopID, product.repeatUserCodeSql);
            }

            if (ReasonType.IndexOf('3') > -1)
            {
                if (!string.IsNullOrEmpty(sqlunion))
                {
                    sqlunion += " union ALL ";
                }
                // The item join goes through p.itemtypeid. Every row this branch keeps has p.Pid
                // NULL, so the joined item columns are NULL as well.
                sqlunion += string.Format(@"
                    select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,3 as Reason,'删除' as message,'' modelType,'' remark,'' IsEnableBatch,'' ValidityDay,'' nearValidityDay,'' IsEnableSerial,'' ErpCategoryId,'' ErpCategoryName,DATEDIFF(ss, '1970-01-01',ISNULL(LastUpdateTime, CreateDate)) as ProductUpdateTime,qp.ErpColorIds 
                   from RaldalinProductRelations qp 
                LEFT JOIN Bas_PType p on qp.ErpProductID = p.Pid and qp.shopID ={0}
                            LEFT JOIN Bas_PType_Item item on p.itemtypeid = item.itemid
                left join raldalinProductFail qpf on qpf.ErpProductID = qp.ErpproductID and qpf.shopID ={1}
                and qpf.state = 3
                where p.Pid is NULL and qpf.ErpProductID is null and qp.shopID ={2}
                ", raldalinConfig.shopID, raldalinConfig.shopID, raldalinConfig.shopID);
            }
            if (ReasonType.IndexOf('4') > -1)
            {
                if (!string.IsNullOrEmpty(sqlunion))
                {
                    sqlunion += " union ALL ";
                }
                // Same duplicate-code branch as in the V50 reason query.
                sqlunion = sqlunion + @" select (select top 1 p1.pid from Bas_PType p1 where p1.UserCode=p.UserCode) as ErpProductID,
                            p.UserCode as ErpProductNo,
                            (select top 1 p1.fullname from Bas_PType p1 where p1.UserCode=p.UserCode) as ErpProductName,
                            4 as Reason,'编号重复' as message,'' modelType,'' remark,'' IsEnableBatch,'' ValidityDay,'' nearValidityDay,'' IsEnableSerial,'' ErpCategoryId,'' ErpCategoryName,'' as ProductUpdateTime ,'' ErpColorIds 
                             from Bas_PType p 
                            where p.deleted=0 and p.sonnum=0 
                            GROUP BY p.UserCode HAVING count(1)>1
                        ";
            }

            if (ReasonType.IndexOf('6') > -1)
            {
                if (!string.IsNullOrEmpty(sqlunion))
                {
                    sqlunion += " union ALL ";
                }
                // Items are joined through the product's itemtypeid. A fail record whose product
                // row is gone gets NULL product and item columns.
                sqlunion += string.Format(@"  select p.pid as ErpProductID,p.UserCode as ErpProductNo, p.FullName as ErpProductName,6 as Reason ,qpf.message,'' modelType,'' remark,'' IsEnableBatch,'' ValidityDay,'' nearValidityDay,'' IsEnableSerial,'' ErpCategoryId,'' ErpCategoryName,DATEDIFF(ss, '1970-01-01',ISNULL(LastUpdateTime, CreateDate)) as ProductUpdateTime,'' ErpColorIds 
                            from RaldalinProductFail qpf
                            LEFT JOIN Bas_PType p on p.pid=qpf.ErpProductID 
                            LEFT JOIN Bas_PType_Item item on p.itemtypeid = item.itemid
                            where qpf.ShopID={0} and qpf.state=1
                ", raldalinConfig.shopID);
            }
            if (ReasonType.IndexOf('7') > -1)
            {
                if (!string.IsNullOrEmpty(sqlunion))
                {
                    sqlunion += " union ALL ";
                }
                // Same as branch 6 but for state 2 fail records.
                sqlunion += string.Format(@"   select p.pid as ErpProductID,p.UserCode as ErpProductNo, p.FullName as ErpProductName,7 as Reason ,qpf.message,'' modelType,'' remark,'' IsEnableBatch,'' ValidityDay,'' nearValidityDay,'' IsEnableSerial,'' ErpCategoryId,'' ErpCategoryName,DATEDIFF(ss, '1970-01-01',ISNULL(LastUpdateTime, CreateDate)) as ProductUpdateTime,'' ErpColorIds    
                            from RaldalinProductFail qpf
                            LEFT JOIN Bas_PType p on p.pid=qpf.ErpProductID 
                            LEFT JOIN Bas_PType_Item item on p.itemtypeid = item.itemid
                            where qpf.ShopID={0} and qpf.state=2
                ", raldalinConfig.shopID);
            }
            if (ReasonType.IndexOf('8') > -1)
            {
                if (!string.IsNullOrEmpty(sqlunion))
                {
                    sqlunion += " union ALL ";
                }
                // As in branch 2, the item join here uses the relation's ErpColorIds rather than a
                // product column.
                sqlunion += string.Format(@"   select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,8 as Reason ,qpf.message,'' modelType,'' remark,'' IsEnableBatch,'' ValidityDay,'' nearValidityDay,'' IsEnableSerial,'' ErpCategoryId,'' ErpCategoryName,'' as ProductUpdateTime,qp.ErpColorIds    
                            from RaldalinProductFail qpf
                            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=qpf.ErpProductID and qp.shopID={0}
                            LEFT JOIN Bas_PType_Item item on qp.ErpColorIds = item.itemid
                            where qpf.ShopID={1} and qpf.state=3
                ", raldalinConfig.shopID, raldalinConfig.shopID);
            }

            // Wrapped as derived table y like the other reason queries; the empty-ReasonType case
            // gives "()y" here too.
            sqlunion = "(" + sqlunion + ")y";
            return sqlunion;
        }
        #endregion
    }
}
